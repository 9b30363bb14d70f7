/*
 * Lists every recruited character in a scrolling confession window and lets each one be respecced
 * for gold. Init must run first: it readies each ConfessionLineUI in the pool for controller input
 * and registers this booth as the handler of both the OptimizedGridlayout and the
 * ControllerInputWindow. InitWindow then starts the layout, which works through GetItemsSize,
 * SetItems and GetItemIndexOfSelectedIndex, all of which read the recruited list from
 * HubManager.Database. When a line spends gold it calls back into UpdateConfessionsButtons, so
 * every visible line rechecks what it can afford.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConfessionBooth : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler, OptimizedGridlayout.IOptimizedGridlayoutHandler
{
    public Church Church;
    public HubManager HubManager;
    public Transform ConfessionTable;
    public GameObject ConfessionLinePrefab;
    public List<ConfessionLineUI> ConfessionLineUIs = new List<ConfessionLineUI>();
    public ControllerInputWindow ControllerInputWindow;
    public OptimizedGridlayout OptimizedGridlayout;
    public void Init()
    {
        foreach (ConfessionLineUI confessionLineUI in ConfessionLineUIs)
        {
            confessionLineUI.ControllerInit();
        }
        OptimizedGridlayout.SetHandler(this);
        ControllerInputWindow.SetHandler(this);
    }
    
    public void InitWindow()
    {
        LoadCharacters();
        gameObject.SetActive(true);
    }
    
    public void LoadCharacters()
    {
        OptimizedGridlayout.Init();
    }
    
    public void UpdateConfessionsButtons()
    {
        // Only active rows are refreshed. Hidden rows may still hold the Character of an earlier
        // binding, and SetItems rebinds them before they show again.
        foreach (ConfessionLineUI confessionLineUI in ConfessionLineUIs)
        {
            if (confessionLineUI.gameObject.activeSelf)
            {
                confessionLineUI.UpdateButton();
            }
        }
    }

    public void OnContinueInput()
    {
        
    }

    public void OnStartInput()
    {
        
    }

    public void OnSouthButton()
    {
    }

    public void OnEastButton()
    {
        // East works as the back button and leaves the church location. All the other window-level
        // input handlers in this class are empty.
        Church.ControllerExitLocation();
    }

    public void OnNorthButton()
    {
    }

    public void OnWestButton()
    {
    }

    public void OnMoveRight()
    {
    }

    public void OnMoveLeft()
    {
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return HubManager.Database.GetRecruitedCharacters().Count;
    }

    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        // The rows are a fixed pool: row i shows recruited character lowerIndex + i, or is hidden
        // when that index runs past the list. With 10 recruits, 6 rows and lowerIndex 8, rows 0
        // and 1 show characters 8 and 9, and rows 2 to 5 are hidden.
        for (int i = 0; i < ConfessionLineUIs.Count; i++)
        {
            if (lowerIndex + i < HubManager.Database.GetRecruitedCharacters().Count)
            { 
                ConfessionLineUIs[i].gameObject.SetActive(true);
                ConfessionLineUIs[i].SetCharacter(HubManager.Database.GetRecruitedCharacters()[lowerIndex + i], this);
            }
            else
            {
                ConfessionLineUIs[i].gameObject.SetActive(false);
            }
        }
    }
    
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        // Maps a row index back to that character's position in the recruited list. A negative
        // index means nothing is selected and returns -1, and IndexOf also gives -1 if the row's
        // character is not in the list.
        if (index < 0) return -1;
        return HubManager.Database.GetRecruitedCharacters().IndexOf(ConfessionLineUIs[index].Character);
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnMoveUp()
    {
    }

    public void OnMoveDown()
    {
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
    }
}
