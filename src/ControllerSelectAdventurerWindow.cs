/*
 * Shows a pooled list of character lines for choosing an adventurer for one assign area. Init must
 * run first: it subscribes to UPDATE_UI events, makes this the grid layout's handler and prepares
 * each line. InitWindow stores the character list and the target area and then rebuilds. The grid
 * asks for the item count and calls SetItems with the first visible index. Picking a line hands
 * its character to the stored area and closes the window.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControllerSelectAdventurerWindow : MonoBehaviour, OptimizedGridlayout.IOptimizedGridlayoutHandler, IListener
{
    public OptimizedGridlayout OptimizedGridlayout;
    public HubManager HubManager;
    private ControllerAdventurerAssignArea CurrentAdventurerAssignArea;
    public List<ControllerAdventurerSelectionLineUI> ControllerAdventurerSelectionLineUIs = new List<ControllerAdventurerSelectionLineUI>();
    private List<Character> Characters = new List<Character>();

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return Characters.Count;
    }

    /// <summary>
    /// Maps a line slot to the position of its character in the list. It returns -1 for a negative
    /// slot or for a character that is not in the list.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if(index < 0)
        {
            return -1;
        }
        return Characters.IndexOf(ControllerAdventurerSelectionLineUIs[index].AdventurerUICircle.Character);
    }

    public void Init(EventManager eventManager)
    {
        eventManager.addListener(this, Event.EventTypes.UPDATE_UI);
        OptimizedGridlayout.SetHandler(this);
        foreach(ControllerAdventurerSelectionLineUI controllerAdventurerSelectionLine in ControllerAdventurerSelectionLineUIs)
        {
            controllerAdventurerSelectionLine.ControllerInit();
        }
    }

    public void InitWindow(List<Character> characters, ControllerAdventurerAssignArea controllerAdventurerAssignArea)
    {
        // The list is kept by reference, so later changes by the caller show up on the next
        // rebuild.
        Characters = characters;
        CurrentAdventurerAssignArea = controllerAdventurerAssignArea;
        UpdateUI();
        gameObject.SetActive(true);
    }

    public void UpdateUI()
    {
        OptimizedGridlayout.Init();
    }

    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        for (int i = 0; i < ControllerAdventurerSelectionLineUIs.Count; i++)
        {
            if (lowerIndex + i < Characters.Count)
            {
                ControllerAdventurerSelectionLineUIs[i].gameObject.SetActive(true);
                ControllerAdventurerSelectionLineUIs[i].SetCharacter(Characters[lowerIndex + i], HubManager);
            }
            else
            {
                ControllerAdventurerSelectionLineUIs[i].gameObject.SetActive(false);
            }
        }
    }

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_UI && gameObject.activeInHierarchy)
        {
            UpdateUI();
        }
    }

    public void OnSelectAdventurer(ControllerAdventurerSelectionLineUI controllerAdventurerSelectionLineUI)
    {
        CurrentAdventurerAssignArea.SetCharacter(controllerAdventurerSelectionLineUI.AdventurerUICircle.Character);
        gameObject.SetActive(false);
    }
}
