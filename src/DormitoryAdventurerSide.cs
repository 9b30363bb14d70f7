/*
 * Dormitory panel that lists recruited adventurers against the adventurer limit and opens the
 * adventurer overview for the selected one. Init registers this class as handler of the input
 * window and the grid layout, and prepares every pooled row. InitWindow clears the selection each
 * time the panel opens. The grid layout handler methods bind a fixed set of row UIs to a window of
 * the recruited character list. Rows report selection through OnLineSelected, and the selected
 * character is kept apart from its row because rows are rebound as the list scrolls.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class DormitoryAdventurerSide : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler, OptimizedGridlayout.IOptimizedGridlayoutHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public OptimizedGridlayout OptimizedGridlayout;
    public Dormitory Dormitory;
    public Button ManageButton;
    public GameObject DormitoryAdventurerLinePrefab;
    public List<DormitoryAdventurerLineUI> DormitoryAdventurerLineUIs;
    public Transform DormitoryAdventurerGroup;
    public HubManager HubManager;
    public AdventurerInformationUI AdventurerInformationUI;
    private DormitoryAdventurerLineUI CurrentSelectedLine;
    /// <summary>
    /// Kept separately from CurrentSelectedLine so the selection survives rows being rebound to
    /// other characters.
    /// </summary>
    private Character CurrentSelectedCharacter;

    public TextMeshProUGUI AdventurerCounterText;

    public void Init()
    {
        ControllerInputWindow.SetHandler(this);
        OptimizedGridlayout.SetHandler(this);
        foreach (DormitoryAdventurerLineUI dormitoryAdventurerLineUI in DormitoryAdventurerLineUIs)
        {
            dormitoryAdventurerLineUI.ControllerInit();
        }
    }

    public void InitWindow()
    {
        // Manage stays disabled until a row is selected, because it acts on
        // CurrentSelectedCharacter.
        ManageButton.interactable = false;

        if (CurrentSelectedLine != null)
        {
            CurrentSelectedLine.UnSelect();
            CurrentSelectedLine = null;
        }

        CurrentSelectedCharacter = null;
        UpdateUI();
        gameObject.SetActive(true);
    }

    public void UpdateUI()
    {
        // Shows the recruited count against the limit, for example "5/8" for five recruits and a
        // limit of eight.
        AdventurerCounterText.text = HubManager.Database.GetRecruitedCharacters().Count.ToString() + "/" + HubManager.Database.AdventurerLimit.ToString();
        OptimizedGridlayout.Init();
    }

    public void OnLineSelected(DormitoryAdventurerLineUI dormitoryAdventurerLineUI)
    {
        ManageButton.interactable = true;
        // Reselecting the same row must not unselect it, or the colour its OnSelect just applied
        // would be lost.
        if (CurrentSelectedLine != null && CurrentSelectedLine != dormitoryAdventurerLineUI)
        {
            CurrentSelectedLine.UnSelect();
            CurrentSelectedLine = null;
        }

        CurrentSelectedCharacter = dormitoryAdventurerLineUI.GetCharacter();
        CurrentSelectedLine = dormitoryAdventurerLineUI;
        // The details come from the row's circle UI, which SetCharacter filled with the same
        // character.
        AdventurerInformationUI.SetCharacter(dormitoryAdventurerLineUI.AdventurerUICircle.Character, HubManager.TextManager, HubManager.Database);
        AdventurerInformationUI.gameObject.SetActive(true);
    }

    public void Manage()
    {
        if (CurrentSelectedCharacter != null)
        {
            HubManager.AdventurerOverviewUI.InitWindow(CurrentSelectedCharacter);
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

    /// <summary>
    /// East leaves the dormitory location.
    /// </summary>
    public void OnEastButton()
    {
        Dormitory.ControllerExitLocation();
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

    /// <summary>
    /// Row i shows recruited character lowerIndex + i, and rows past the end of the list are
    /// hidden. For example, with 3 recruits and lowerIndex 0, every row from index 3 on is hidden.
    /// </summary>
    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        // Without a controller, the selection is re-applied below to whichever row now holds the
        // selected character.
        if (CurrentSelectedLine != null && !ControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            CurrentSelectedLine.UnSelect();
            CurrentSelectedLine = null;
        }

        for (int i = 0; i < DormitoryAdventurerLineUIs.Count; i++)
        {
            if (lowerIndex + i < HubManager.Database.GetRecruitedCharacters().Count)
            {
                DormitoryAdventurerLineUIs[i].gameObject.SetActive(true);
                DormitoryAdventurerLineUIs[i].SetCharacter(HubManager.Database.GetRecruitedCharacters()[lowerIndex + i], HubManager.TextManager, HubManager.Database, this, HubManager.GlobalSoundManager);
                if (!ControllerInputWindow.ControllerInputManager.GetConnectState() && HubManager.Database.GetRecruitedCharacters()[lowerIndex + i] == CurrentSelectedCharacter)
                {
                    CurrentSelectedLine = DormitoryAdventurerLineUIs[i];
                    CurrentSelectedLine.OnSelect();
                }
            }
            else
            {
                DormitoryAdventurerLineUIs[i].gameObject.SetActive(false);
            }
        }
        // After rebinding, Manage is enabled exactly when a character is still selected, even if
        // that character's row is out of view.
        ManageButton.interactable = CurrentSelectedCharacter != null;
    }

    /// <summary>
    /// Maps a row slot to its character's index in the recruited list, or -1 if the character is no
    /// longer in it.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        return HubManager.Database.GetRecruitedCharacters().IndexOf(DormitoryAdventurerLineUIs[index].GetCharacter());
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
