/*
 * Dormitory panel that lists adventurer parties against the party limit, with buttons to create,
 * manage and disband them. Init registers this class as handler of the controller input window and
 * the grid layout, and prepares every pooled row. InitWindow resets the selection each time the
 * panel opens. GetItemsSize and SetItems answer the grid layout's handler interface by binding a
 * fixed pool of row UIs to a scrolling window of the database's party list. Rows report selection
 * back through OnLineSelected. The selected row and the selected party are tracked separately
 * because a row is rebound to other parties while the chosen party stays the same.
 */
using static GameText;
using MyBox;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;

public class DormitoryAdventurerPartySide : MonoBehaviour, IMessageBoxHandler, ControllerInputWindow.IControllerInputWindowHandler, OptimizedGridlayout.IOptimizedGridlayoutHandler
{
    public Dormitory Dormitory;

    public List<ControllerPrompt> ControllerPrompts = new List<ControllerPrompt>();
    public ControllerInputWindow ControllerInputWindow;
    public OptimizedGridlayout OptimizedGridlayout;
    public LocalizedString DormitoryWarningTitleGameTextKey;
    public LocalizedString DormitoryWarningGameTextKey;
    [HideInInspector]
    public GameTextStruct DormitoryWarningTitleGameText;
    [HideInInspector]
    public GameTextStruct DormitoryWarningGameText;
    public PartyCreationWindow PartyCreationWindow;
    public Button ManageButton;
    public Button DisbandButton;
    public Button CreateButton;
    public PartyOverviewUI PartyOverviewUI;
    public GameObject DormitoryAdventurerLinePrefab;
    public List<DormitoryAdventurerPartyLineUI> DormitoryAdventurerPartyLineUIs;
    public Transform DormitoryAdventurerPartyGroup;
    public HubManager HubManager;
    /// <summary>
    /// The row UI that was last selected. Rows are pooled, so the selected party itself is held in
    /// CurrentSelectedParty.
    /// </summary>
    private DormitoryAdventurerPartyLineUI CurrentSelectedLine;
    private AdventurerParty CurrentSelectedParty;
    public PartyInformationUI PartyInformationUI;

    public TextMeshProUGUI PartyCountText;

    private EventManager EventManager;

    public void Init()
    {
        ControllerInputWindow.SetHandler(this);
        OptimizedGridlayout.SetHandler(this);
        foreach (DormitoryAdventurerPartyLineUI dormitoryAdventurerPartyLineUI in DormitoryAdventurerPartyLineUIs)
        {
            dormitoryAdventurerPartyLineUI.ControllerInit();
        }
        PartyCreationWindow.Init();
    }

    public void InitWindow(EventManager eventManager)
    {
        this.EventManager = eventManager;
        // Both buttons stay disabled until a row is selected, since Manage and Disband act on
        // CurrentSelectedParty.
        ManageButton.interactable = false;
        DisbandButton.interactable = false;

        if (CurrentSelectedLine != null)
        {
            CurrentSelectedLine.UnSelect();
            CurrentSelectedLine = null;
        }

        CurrentSelectedParty = null;
        UpdateUI();
        UpdatePrompts();
        gameObject.SetActive(true);
    }

    void UpdatePrompts()
    {
        foreach (ControllerPrompt controllerPrompt in ControllerPrompts)
        {
            controllerPrompt.UpdateUI();
        }
    }

    public void UpdateUI()
    {
        // Creation is allowed only while the party count is below the limit. With a limit of 4,
        // three parties give "3/4" and an enabled button; four give "4/4" and a disabled one.
        CreateButton.interactable = HubManager.Database.AdventurerParties.Count < HubManager.Database.PartyLimit;
        PartyCountText.text = HubManager.Database.AdventurerParties.Count.ToString() + "/" + HubManager.Database.PartyLimit.ToString();
        OptimizedGridlayout.Init();
        UpdatePrompts();
    }

    public void OnLineSelected(DormitoryAdventurerPartyLineUI dormitoryAdventurerPartyLineUI)
    {
        DisbandButton.interactable = true;
        ManageButton.interactable = true;

        // Only a different previous row is unselected. Unselecting the same row would wipe the
        // selected colour its OnSelect has just applied.
        if (CurrentSelectedLine != null && CurrentSelectedLine != dormitoryAdventurerPartyLineUI)
        {
            CurrentSelectedLine.UnSelect();
            CurrentSelectedLine = null;
        }

        CurrentSelectedParty = dormitoryAdventurerPartyLineUI.GetParty();
        CurrentSelectedLine = dormitoryAdventurerPartyLineUI;

        // The details panel takes the party from the row's group UI, which the row's SetParty
        // filled with this same party.
        PartyInformationUI.setParty(dormitoryAdventurerPartyLineUI.AdventurerGroupUI.Party, HubManager.TextManager, HubManager.Database);
        PartyInformationUI.gameObject.SetActive(true);
        UpdatePrompts();
    }

    public void Disband()
    {
        // The choices are listed with CONFIRM at index 0 and CANCEL at index 1. This class is
        // passed as the message box handler, and HandleOption acts on the chosen index, so removal
        // waits for confirmation.
        HubManager.MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(DormitoryWarningTitleGameTextKey, DormitoryWarningTitleGameText), UtilityClass.GetLocalizedStringTextWithVariables(DormitoryWarningGameTextKey, DormitoryWarningGameText), new List<string> { HubManager.TextManager.GetTextByID("CONFIRM", null), HubManager.TextManager.GetTextByID("CANCEL", null) }, this);
    }

    private void DisbandParty()
    {
        // Without a selected party nothing is removed, but the event UI below is still refreshed.
        if (CurrentSelectedParty != null)
        {
            HubManager.RemoveParty(CurrentSelectedParty);
            if (CurrentSelectedLine != null)
            {
                CurrentSelectedLine.UnSelect();
            }
            CurrentSelectedLine = null;
            CurrentSelectedParty = null;
            ManageButton.interactable = false;
            // The details panel is deactivated only in the completion callback of the blend-out,
            // so it stays visible while fading.
            UtilityClass.BlendOutWindow(PartyInformationUI.CanvasGroup, PartyInformationUI.RectTransform, 100).setOnComplete(() =>
            {
                PartyInformationUI.gameObject.SetActive(false);
            });
            UpdatePrompts();
        }
        EventManager.UpdateUI();
    }

    public void Manage()
    {
        if (CurrentSelectedParty != null)
        {
            PartyOverviewUI.InitWindow(CurrentSelectedParty);
        }
    }

    public void AddParty()
    {
        PartyCreationWindow.InitWindow(EventManager, HubManager);
    }

    public void HandleOption(int index)
    {
        switch (index)
        {
            // Index 0 is the CONFIRM entry built in Disband. CANCEL (index 1) matches no case and
            // leaves the party in place.
            case 0:
                DisbandParty();
                break;
        }
    }

    public void HandleConfirm()
    {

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
        Dormitory.ControllerExitLocation();
    }

    public void OnNorthButton()
    {
        // Controller shortcuts act only when the matching on-screen button is enabled, so they
        // respect both the party limit and the current selection.
        if (CreateButton.interactable)
        {
            Dormitory.GlobalSoundManager.PlayButtonClickedSound();
            AddParty();
        }
    }

    public void OnWestButton()
    {
        if (DisbandButton.interactable)
        {
            Dormitory.GlobalSoundManager.PlayButtonClickedSound();
            Disband();
        }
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
        return HubManager.Database.AdventurerParties.Count;
    }

    /// <summary>
    /// Binds row i to party lowerIndex + i. With 7 parties, 5 rows and lowerIndex 4, rows 0 to 2
    /// show parties 4, 5 and 6, and rows 3 and 4 are hidden.
    /// </summary>
    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        // Without a controller, the old row is unselected here and the selection is re-applied
        // below to whichever row now shows the selected party. This makes the highlight follow the
        // party rather than the row slot.
        if (CurrentSelectedLine != null && !ControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            CurrentSelectedLine.UnSelect();
            CurrentSelectedLine = null;
        }

        for (int i = 0; i < DormitoryAdventurerPartyLineUIs.Count; i++)
        {
            if (lowerIndex + i < HubManager.Database.AdventurerParties.Count)
            {
                DormitoryAdventurerPartyLineUIs[i].gameObject.SetActive(true);
                DormitoryAdventurerPartyLineUIs[i].SetParty(HubManager.Database.AdventurerParties[lowerIndex + i], HubManager.TextManager, this, HubManager.GlobalSoundManager, HubManager.Database);
                if (!ControllerInputWindow.ControllerInputManager.GetConnectState() && HubManager.Database.AdventurerParties[lowerIndex + i] == CurrentSelectedParty)
                {
                    CurrentSelectedLine = DormitoryAdventurerPartyLineUIs[i];
                    // OnSelect calls back into OnLineSelected, which enables the buttons again and
                    // refreshes the details panel.
                    CurrentSelectedLine.OnSelect();
                }
            }
            else
            {
                DormitoryAdventurerPartyLineUIs[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Maps a row slot to its party's position in the database list. A negative slot gives -1, and
    /// so does a party that is no longer in the list.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0)
        {
            return -1;
        }
        return HubManager.Database.AdventurerParties.IndexOf(DormitoryAdventurerPartyLineUIs[index].GetParty());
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
