/*
 * Shows a party's members in fixed slots, lets the player enter an edit state to drag recruited
 * characters in and out, and then commits or discards those edits. InitWindow must run before
 * anything else, because it stores the party, event manager and parent window that the rest of the
 * methods read. While editing, only the slot UIs change; AcceptChange reconciles the party with
 * the slots, and Cancel reloads the slots from the unchanged party. A leader change either applies
 * at once or waits on a message box, with LeaderChange and CurrentMessageState holding the pending
 * choice until HandleOption runs. Controller input arrives through the handler callbacks near the
 * end.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Localization;
using System.Linq;

public class PartyOverviewMembers : MonoBehaviour, IDropAdventurerAreaUIHandler, IMessageBoxHandler, DraggableAdventurersOverview.IDraggableAdventurersOverviewHandler, ControllerAdventurerAssignArea.IControllerAdventurerAssignAreaHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    /// <summary>
    /// OnNorthButton and HandleOption use an index into this window's ControllerSelectables
    /// directly as an index into LeaderButtons.
    /// </summary>
    public ControllerInputWindow ControllerInputWindow;
    public SimpleToolTipUIV2 LeaderControllerTooltip;
    public ControllerPrompt DismissPrompt;
    public ControllerPrompt SetLeaderPrompt;
    public ControllerPrompt LeaderInfoPrompt;
    public ControllerPrompt AssignPrompt;
    private AdventurerParty CurrentParty;
    public PartyOverviewUI PartyOverviewUI;
    /// <summary>
    /// Slots in display order. LoadMembers indexes LeaderButtons and UnavailableObjects with the
    /// same index, so LeaderButtons needs at least as many entries as this list.
    /// </summary>
    public List<DropAdventurerAreaUI> PartyMemberUIs;
    /// <summary>
    /// One entry per slot, shown for slots at or beyond the database's MaxPartySize.
    /// </summary>
    public List<GameObject> UnavailableObjects;
    public List<Button> LeaderButtons;
    public DraggableAdventurersOverview DraggableAdventurersOverview;
    public AdventurerOverviewUI AdventurerOverviewUI;
    public HubManager HubManager;

    public LocalizedString LeaderChangeWarningKey;
    public LocalizedString LeaderChangeWarningTitleKey;
    public GameText.GameTextStruct LeaderChangeWarning;
    public GameText.GameTextStruct LeaderChangeWarningTitle;
    public MessageBox MessageBox;

    public GameObject EditButtonGroup;
    public GameObject AcceptChangesButtonGroup;

    private EventManager EventManager;
    public GameObject EditBlocker;
    /// <summary>
    /// True while the player rearranges slots. PublicUpdateUI skips refreshing while it is set, so
    /// an outside update cannot overwrite unsaved slot edits with party data.
    /// </summary>
    public bool EditState;

    private enum MessageStates
    {
        NONE,
        LEADER_CHANGE_WARNING
    }
    
    /// <summary>
    /// Stays LEADER_CHANGE_WARNING only between SetLeader opening the message box and HandleOption
    /// receiving the answer.
    /// </summary>
    private MessageStates CurrentMessageState;
    /// <summary>
    /// The character chosen to become leader, held until the message box is answered and cleared
    /// afterwards.
    /// </summary>
    private Character LeaderChange;

    public LocalizedString CharacterAlreadyInPartyKey;
    public GameText.GameTextStruct CharacterAlreadyInParty;

    /// <summary>
    /// Registers this object as handler for the controller window and for each assign area, so
    /// ControllerAdventurerAssignAreas must already be filled when this runs.
    /// </summary>
    public void Init()
    {
        ControllerInputWindow.SetHandler(this);
        foreach(ControllerAdventurerAssignArea controllerAdventurerAssignArea in ControllerAdventurerAssignAreas)
        {
            controllerAdventurerAssignArea.ControllerInit(this);
        }
    }

    /// <summary>
    /// Resetting EditState first means reopening the window always leaves edit mode. CurrentParty
    /// must be set before UpdateUI, because LoadMembers reads it.
    /// </summary>
    public void InitWindow(AdventurerParty adventurerParty, EventManager eventManager, PartyOverviewUI partyOverviewUI)
    {
        PartyOverviewUI = partyOverviewUI;
        EditState = false;
        UpdateEditState();
        EventManager = eventManager;
        CurrentParty = adventurerParty;
        CurrentMessageState = MessageStates.NONE;
        UpdateUI();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Entering edit mode hands the slots, an empty list of party drop areas and this handler to
    /// the draggable list. Leaving edit mode moves that list out. Either way, the edit and accept
    /// button groups swap visibility.
    /// </summary>
    private void UpdateEditState()
    {
        EditBlocker.SetActive(EditState);
        if (EditState)
        {
            DraggableAdventurersOverview.Init(0, PartyMemberUIs, new List<DropAdventurerPartyAreaUI>(), HubManager, this);
            EditButtonGroup.SetActive(false);
            AcceptChangesButtonGroup.SetActive(true);
        }
        else
        {
            DraggableAdventurersOverview.MoveOut();
            EditButtonGroup.SetActive(true);
            AcceptChangesButtonGroup.SetActive(false);
        }
    }

    void Update()
    {
        // Escape discards slot edits, but only in edit mode; outside it the key is ignored here.
        if (Input.GetKeyUp(KeyCode.Escape) && EditState)
        {
            Cancel();
        }
    }

    private void UpdateUI()
    {
        LoadMembers();
        DraggableAdventurersOverview.UpdateUI();
    }

    /// <summary>
    /// Refreshes only while the window is active and not editing, so pending edits survive outside
    /// UI updates.
    /// </summary>
    public void PublicUpdateUI()
    {
        if(gameObject.activeSelf && !EditState)
        {
            UpdateUI();
        }
    }

    public bool IsDragging()
    {
        return DraggableAdventurersOverview.IsDragging;
    }

    /// <summary>
    /// Reads the character on the UI currently being dragged. It does not check IsDragging itself.
    /// </summary>
    public Character GetDraggedCharacter()
    {
        return DraggableAdventurersOverview.CurrentDraggedAdventurerUI.AdventurerUICircle.Character;
    }

    /// <summary>
    /// Fills slots from the party in member order. A member past the last slot is skipped, but
    /// memberIndex still counts it, so the trailing loop does not run in that case.
    /// </summary>
    public void LoadMembers()
    {
        int memberIndex = 0;

        // With MaxPartySize 3 and five UnavailableObjects, entries 0 to 2 are hidden and entries 3
        // and 4 are shown.
        int maxPartySize = HubManager.Database.MaxPartySize;
        for(int i = 0; i < UnavailableObjects.Count; i ++)
        {
            if(i < maxPartySize)
            {
                UnavailableObjects[i].gameObject.SetActive(false);
            }
            else
            {
                UnavailableObjects[i].gameObject.SetActive(true);
            }
        }


        foreach (Character member in CurrentParty.Members)
        {
            if (memberIndex < PartyMemberUIs.Count)
            {
                PartyMemberUIs[memberIndex].SetCharacter(member, this, HubManager, DraggableAdventurersOverview, false, 0, EditState);
                PartyMemberUIs[memberIndex].gameObject.SetActive(true);
                // A slot's leader button group is shown only when the database's LeaderUpgrade is
                // set. The current leader's own button is disabled so it cannot be chosen again.
                LeaderButtons[memberIndex].transform.parent.gameObject.SetActive(HubManager.Database.LeaderUpgrade);
                if (CurrentParty.Leader == member)
                {
                    LeaderButtons[memberIndex].interactable = false;
                }
                else
                {
                    LeaderButtons[memberIndex].interactable = true;
                }
            }
            memberIndex++;
        }

        // Slots left without a member are shown empty as drop targets in edit mode and hidden
        // otherwise. Their leader buttons are hidden in both cases.
        if (memberIndex < PartyMemberUIs.Count)
        {
            for(int i = memberIndex; i < PartyMemberUIs.Count; i ++)
            {
                if (EditState)
                {

                    PartyMemberUIs[i].gameObject.SetActive(true);
                    PartyMemberUIs[i].SetCharacter(null, this, HubManager, DraggableAdventurersOverview, false, 0, EditState);
                }
                else
                {
                    PartyMemberUIs[i].gameObject.SetActive(false);
                }
                LeaderButtons[i].transform.parent.gameObject.SetActive(false);
            }

        }

    }

    /// <summary>
    /// Ignores an index past the slots or an empty slot. With no current leader, the change applies
    /// at once with the leadership mood bonus and an UPDATE_UI event. Otherwise it stores the
    /// candidate and asks for confirmation.
    /// </summary>
    public void SetLeader(int i)
    {        
        if (i < PartyMemberUIs.Count && PartyMemberUIs[i].Character != null)
        {
            if (CurrentParty.Leader == null)
            {
                // With a controller connected, the leader buttons are updated here directly: every
                // button except the new leader's becomes interactable.
                if (ControllerInputWindow.ControllerInputManager.GetConnectState())
                {
                    for (int j = 0; j < LeaderButtons.Count; j++)
                    {
                        LeaderButtons[j].interactable = j != i;
                    }
                }
                CurrentParty.SetLeader(PartyMemberUIs[i].Character);
                PartyMemberUIs[i].Character.AddMoodChange(GlobalVariableTable.GetInstance().LeadershipMoodChange);
                EventManager.triggerEvent(Event.EventTypes.UPDATE_UI);
            }
            else
            {
                CurrentMessageState = MessageStates.LEADER_CHANGE_WARNING;
                LeaderChange = PartyMemberUIs[i].Character;

                // Option order matters, because HandleOption treats index 0 as CONFIRM and any
                // other index as cancel.
                List<string> options = new List<string>();
                options.Add(HubManager.TextManager.GetTextByID("CONFIRM"));
                options.Add(HubManager.TextManager.GetTextByID("CANCEL"));

                List<VariableReplacer> variableReplacers = new List<VariableReplacer>();
                // The warning names the current leader through #CHARACTER1 and uses that leader's
                // pronoun replacers.
                variableReplacers.Add(new VariableReplacer("#CHARACTER1", CurrentParty.Leader.GetName(HubManager.TextManager)));
                variableReplacers.AddRange(HubManager.TextManager.GetPronounReplacers(CurrentParty.Leader.Gender, 1));

                string LeaderChangeWarningLocalized = UtilityClass.GetLocalizedStringTextWithVariables(LeaderChangeWarningKey, LeaderChangeWarning, variableReplacers);                

                MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(LeaderChangeWarningTitleKey, LeaderChangeWarningTitle), LeaderChangeWarningLocalized, options, this);
            }
        }       
    }

    /// <summary>
    /// First clears any slot that already holds the character, so dragging between slots moves it
    /// instead of duplicating it.
    /// </summary>
    public void HandleDrop(DropAdventurerBaseAreaUI dropAdventurerAreaUI, Character character)
    {
        foreach(DropAdventurerAreaUI partyMemberUI in PartyMemberUIs)
        {

            if (partyMemberUI.Character == character)
            {
                partyMemberUI.SetCharacter(null, this, false, 0, EditState, HubManager.TextManager);
            }
        }
        dropAdventurerAreaUI.SetCharacter(character, this, false, 0, EditState, HubManager.TextManager);
    }

    public void AcceptChange()
    {
        List<Character> charactersNoLongerPresent = new List<Character>();
        // Iterates a copy, because RemoveMember changes CurrentParty.Members during the loop.
        charactersNoLongerPresent.AddRange(CurrentParty.Members);
        foreach(Character character in charactersNoLongerPresent)
        {
            if(PartyMemberUIs.FirstOrDefault(ui => ui.Character == character) == null)
            {
                CurrentParty.RemoveMember(character, true);
            }
        }


        // Party members A and B with slots holding B and C gives: A removed in the first loop,
        // then C added here. Empty slots are skipped.
        foreach(DropAdventurerAreaUI partyMember in PartyMemberUIs)
        {
            if(partyMember.Character != null && !CurrentParty.Members.Contains(partyMember.Character))
            {
                CurrentParty.AddMember(partyMember.Character);
            }
        }

        // Leaves edit mode before asking the parent window to refresh, so this view's
        // PublicUpdateUI is no longer blocked by EditState.
        EditState = false;
        UpdateEditState();
        PartyOverviewUI.PublicUpdateUI();
    }


    /// <summary>
    /// Leaving edit mode and then reloading from the untouched party drops all slot edits.
    /// </summary>
    public void Cancel()
    {
        EditState = false;
        UpdateEditState();
        UpdateUI();
    }

    /// <summary>
    /// Rejects slots at or beyond MaxPartySize and slots that are already occupied. An area not in
    /// PartyMemberUIs gives IndexOf -1, which passes the size check.
    /// </summary>
    public bool Droppable(DropAdventurerBaseAreaUI dropAdventurerAreaUI)
    {
        if(PartyMemberUIs.IndexOf(dropAdventurerAreaUI as DropAdventurerAreaUI) >= HubManager.Database.MaxPartySize)
        {
            return false;
        }
        else if(dropAdventurerAreaUI.Character != null)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Empties the slot, then refreshes the draggable list's statuses and display.
    /// </summary>
    public void OnDismiss(DropAdventurerBaseAreaUI dropAdventurerAreaUI)
    {
        dropAdventurerAreaUI.SetCharacter(null, this, false, 0, EditState, HubManager.TextManager);
        DraggableAdventurersOverview.UpdateDraggableStatuses();
        DraggableAdventurersOverview.UpdateUI();
    }

    /// <summary>
    /// Only the leader warning is handled. Confirming gives the old leader the lost-leadership mood
    /// change before replacing it. Any answer clears the pending state.
    /// </summary>
    public void HandleOption(int index)
    {
        if (CurrentMessageState == MessageStates.LEADER_CHANGE_WARNING)
        {
            if (index == 0)
            {
                CurrentParty.Leader.AddMoodChange(GlobalVariableTable.GetInstance().LeadershipLostMoodChange);
                CurrentParty.SetLeader(LeaderChange);

                // Uses the currently selected controller element's index as the new leader's
                // button, so it is the one left non-interactable.
                if (ControllerInputWindow.ControllerInputManager.GetConnectState())
                {
                    int currentSelected = ControllerInputWindow.ControllerSelectables.IndexOf(ControllerInputWindow.CurrentSelected);
                    for (int i = 0; i < LeaderButtons.Count; i++)
                    {
                        LeaderButtons[i].interactable = i != currentSelected;
                    }
                }
                LeaderChange.AddMoodChange(GlobalVariableTable.GetInstance().LeadershipMoodChange);
                EventManager.triggerEvent(Event.EventTypes.UPDATE_UI);
            }
            LeaderChange = null;
            CurrentMessageState = MessageStates.NONE;
        }
    }

    /*
     *  BUTTONS
     */

    #region Buttons

    public void ChangeParty()
    {
        EditState = true;
        UpdateEditState();
        UpdateUI();
    }

    #endregion Buttons

    public void HandleConfirm()
    {
        
    }

    /// <summary>
    /// Any character already in a slot cannot be dragged again and shows a localized reason.
    /// Inactive entries are left untouched.
    /// </summary>
    public void UpdateDraggableAdventurerStatus(DraggableAdventurerUI draggableAdventurerUI)
    {
        if (draggableAdventurerUI.gameObject.activeSelf)
        {
            if (PartyMemberUIs.FirstOrDefault(member => member.Character == draggableAdventurerUI.AdventurerUICircle.Character) != null)
            {
                draggableAdventurerUI.SetCanBeDragged(false, UtilityClass.GetLocalizedStringTextWithVariables(CharacterAlreadyInPartyKey, CharacterAlreadyInParty));
            }
            else
            {
                draggableAdventurerUI.SetCanBeDragged(true, "");
            }
        }
    }

    /// <summary>
    /// Every recruited character is offered as a drag source.
    /// </summary>
    public List<Character> GetAvailableCharacters()
    {
        return HubManager.Database.GetRecruitedCharacters();
    }

    /// <summary>
    /// Whole parties are always refused as drag sources here, with the PARTIES_NOT_ALLOWED text as
    /// the reason.
    /// </summary>
    public void UpdateDraggableAdventurerPartiesStatus(DraggableAdventurerPartyUI draggableAdventurerPartyUI)
    {
        string reason = HubManager.TextManager.GetTextByID("PARTIES_NOT_ALLOWED");
        draggableAdventurerPartyUI.SetCanBeDragged(false, reason);
    }

    /// <summary>
    /// Returns slot characters in slot order, skipping empty slots. This reflects unsaved edits,
    /// not CurrentParty.
    /// </summary>
    public List<Character> GetSelectedCharacters()
    {
        List<Character> selectedCharacters = new List<Character>();
        foreach(DropAdventurerAreaUI partyMemberUI in PartyMemberUIs)
        {
            if(partyMemberUI.Character != null)
            {
                selectedCharacters.Add(partyMemberUI.Character);
            }
        }
        return selectedCharacters;
    }

    public AdventurerParty GetSelectedParty()
    {
        return null;
    }

    /// <summary>
    /// Updates the controller prompts for the selected slot, using its position in
    /// ControllerAdventurerAssignAreas to find its leader button. Set-leader needs that button to
    /// be interactable and active, dismiss needs an occupied slot, and assign needs an empty one.
    /// </summary>
    public void HandleOnSelect(ControllerAdventurerAssignArea controllerAdventurerAssignArea)
    {
        SetLeaderPrompt.gameObject.SetActive(PartyOverviewUI.Database.LeaderUpgrade);
        LeaderInfoPrompt.gameObject.SetActive(PartyOverviewUI.Database.LeaderUpgrade);
        Button currentLeaderButton = LeaderButtons[ControllerAdventurerAssignAreas.IndexOf(controllerAdventurerAssignArea)];
        SetLeaderPrompt.SetInteractable(currentLeaderButton.interactable && currentLeaderButton.gameObject.activeInHierarchy);
        DismissPrompt.SetInteractable(controllerAdventurerAssignArea.DropAdventurerAreaUI.Character != null);
        AssignPrompt.SetInteractable(controllerAdventurerAssignArea.DropAdventurerAreaUI.Character == null);
    }

    public void OnContinueInput()
    {
        
    }

    /// <summary>
    /// The controller start input enters edit mode through the same path as the edit button.
    /// </summary>
    public void OnStartInput()
    {
        ChangeParty();
    }

    public void OnSouthButton()
    {
                    
    }

    /// <summary>
    /// Discards edits and leaves controller input mode.
    /// </summary>
    public void OnEastButton()
    {
        Cancel();
        ControllerInputWindow.StopControllerInput();
    }

    /// <summary>
    /// Clicks the selected slot's leader button, so it follows the same SetLeader path as the
    /// mouse. This happens only with LeaderUpgrade on, a selection present, and the button
    /// interactable and active.
    /// </summary>
    public void OnNorthButton()
    {
        if (PartyOverviewUI.Database.LeaderUpgrade)
        {
            if (ControllerInputWindow.CurrentSelected != null)
            {
                int selectedIndex = ControllerInputWindow.ControllerSelectables.IndexOf(ControllerInputWindow.CurrentSelected);
                if (LeaderButtons[selectedIndex].interactable && LeaderButtons[selectedIndex].gameObject.activeInHierarchy)
                {
                    LeaderButtons[ControllerInputWindow.ControllerSelectables.IndexOf(ControllerInputWindow.CurrentSelected)].onClick.Invoke();
                }
            }
        }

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

    /// <summary>
    /// Commits the slot edits, then leaves controller input mode.
    /// </summary>
    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        AcceptChange();
        ControllerInputWindow.StopControllerInput();
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {

    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {

    }

    /// <summary>
    /// Toggles the leader tooltip, anchoring it at the tooltip object's own transform when shown.
    /// </summary>
    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
        if (PartyOverviewUI.Database.LeaderUpgrade)
        {
            if (LeaderControllerTooltip.ToolTip.IsShowingTooltip())
            {
                LeaderControllerTooltip.ToolTip.HideToolTip();
            }
            else
            {
                LeaderControllerTooltip.ToolTip.ControllerPosition = LeaderControllerTooltip.transform;
                LeaderControllerTooltip.ShowTooltip();
            }
        }
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnDraggableAdventurerOverviewOpenend(ControllerAdventurerAssignArea controllerAdventurerAssignArea)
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

    /// <summary>
    /// Order must match LeaderButtons, since HandleOnSelect uses an index from this list to pick a
    /// leader button.
    /// </summary>
    public List<ControllerAdventurerAssignArea> ControllerAdventurerAssignAreas = new List<ControllerAdventurerAssignArea>();
}
