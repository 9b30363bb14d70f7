/*
 * Runs the detail window where the player chooses adventurers for one assignment and sends them
 * out. Init registers for UPDATE_UI events and wires up the controller handlers. InitWindow then
 * loads an AssignmentState, fills SelectedCharacters from the characters already assigned, sets
 * the prompts and shows the window. Drops and dismissals edit SelectedCharacters, and every
 * UpdateUI redraws the slots, stats and chances from that list. Send commits the list to the state
 * and takes the assignment cost from the hub. While the window is open, UPDATE_UI events prune
 * characters who are no longer available or recruited.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Linq;

public class AssignmentWindowUI : MonoBehaviour, IDropAdventurerAreaUIHandler, DraggableAdventurersOverview.IDraggableAdventurersOverviewHandler, IListener, ControllerInputWindow.IControllerInputWindowHandler, ControllerAdventurerAssignArea.IControllerAdventurerAssignAreaHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public GameObject SendPossiblePrompts;
    public GameObject AlreadyAssignedPrompts;
    public ControllerPrompt SendPrompt;
    public ControllerPrompt DismissPrompt;
    public ControllerPrompt AssignPrompt;
    public AudioClip SendSound;
    /// <summary>
    /// Each area is given this window as its handler in Init. InitWindow locks all of them when the
    /// assignment is already underway.
    /// </summary>
    public List<ControllerAdventurerAssignArea> ControllerAdventurerAssignAreas = new List<ControllerAdventurerAssignArea>();


    public AssignmentBoardUI AssignmentBoardUI;
    public RectTransform WindowObject;

    public Assignment Assignment;
    public Assignment.AssignmentState AssignmentState;
    public Image AssignmentImage;
    public TextMeshProUGUI Description;
    public GameText MinimumCharacterText;
    public TextMeshProUGUI MinimumCharacters;
    public GameText AssignmentTitleText;
    public TextMeshProUGUI AssignmentTitle;
    public GameText AssignmentExpireText;
    public TextMeshProUGUI AssignmentExpire;
    public List<DropAdventurerAreaUI> DropAdventurerAreaUIs;
    /// <summary>
    /// List order decides which drop slot shows which character: UpdateUI puts entry i in slot i.
    /// The list is recreated by every InitWindow call.
    /// </summary>
    public List<Character> SelectedCharacters;
    public List<AssignmentRelevantStatUI> AssignmentRelevantStatUIs;
    public GameObject AssignmentRelevantStatUIPrefab;
    public Transform RelevantStatsTransform;
    public GameObject NoRelevantStatObject;
    public DraggableAdventurersOverview DraggableAdventurersOverview;
    public HubManager HubManager;
    public UnityEngine.Localization.LocalizedString AssignmentOutcomeExperienceTextKey;
    public GameText.GameTextStruct AssignmentOutcomeExperienceText;
    public TextMeshProUGUI SuccessChanceText;
    public TextMeshProUGUI InjuryChanceText;
    public TextMeshProUGUI MoodLossText;
    public TextMeshProUGUI CompletionTimeText;
    public TextMeshProUGUI ExperienceOutcomeDescription;
    public AssignmentOutcomeUI AssignmentOutcomeUI;
    public GameObject NoHealingHint;
    public Button SendButton;
    TextManager TextManager;

    public UnityEngine.Localization.LocalizedString CharacterIsBusyGameTextKey;
    public GameText.GameTextStruct CharacterIsBusyGameText;

    /// <summary>
    /// A drop is refused if the dragged character is not in the NORMAL state, fails the
    /// assignment's requirements, or targets a slot that already holds someone. This reads the
    /// overview's current drag, so it only makes sense while a drag is active.
    /// </summary>
    public bool Droppable(DropAdventurerBaseAreaUI dropAdventurerAreaUI)
    {
        if (DraggableAdventurersOverview.CurrentDraggedAdventurerUI.AdventurerUICircle.Character.GetCurrentCharacterState() != Character.CharacterStates.NORMAL
                || !Assignment.CharacterRequirement.DoesCharacterFulfillRequirements(DraggableAdventurersOverview.CurrentDraggedAdventurerUI.AdventurerUICircle.Character))
        {
            return false;
        }

        if (dropAdventurerAreaUI.Character != null)
        {
            return false;
        }

        return true;
    }

    private void OnEnable()
    {
        // Slides the window in from x = 750 to x = 65 over half a second each time it is enabled,
        // keeping its current y.
        LeanTween.value(750, 65, 0.5f).setOnUpdate((float value) =>
        {
            WindowObject.anchoredPosition = new Vector2(value, WindowObject.anchoredPosition.y);
        });
    }

    public void HandleDrop(DropAdventurerBaseAreaUI dropAdventurerAreaUI, Character character)
    {
        // The Contains check stops a character from being listed twice. The character's slot comes
        // from list order in UpdateUI, not from the drop area passed in.
        if (!SelectedCharacters.Contains(character))
        {
            SelectedCharacters.Add(character);
        }

        UpdateUI();
    }

    public void Init(EventManager eventManager)
    {
        // Init must run before InitWindow, because InitWindow starts controller input, which
        // relies on the handler set here.
        eventManager.addListener(this, Event.EventTypes.UPDATE_UI);
        ControllerInputWindow.SetHandler(this);

        foreach (ControllerAdventurerAssignArea controllerAdventurerAssignArea in ControllerAdventurerAssignAreas)
        {
            controllerAdventurerAssignArea.ControllerInit(this);
        }
    }

    public void InitWindow(Assignment.AssignmentState assignmentState, TextManager textManager)
    {
        TextManager = textManager;
        AssignmentState = assignmentState;
        Assignment = AssignmentState.Assignment;
        // A fresh list on each opening drops the picks from the previous opening. For an
        // assignment already underway, AddRange copies the state's characters instead of sharing
        // the state's list.
        SelectedCharacters = new List<Character>();
        // Passes no party drop areas, which matches UpdateDraggableAdventurerPartiesStatus
        // refusing every party.
        DraggableAdventurersOverview.Init(0, DropAdventurerAreaUIs, new List<DropAdventurerPartyAreaUI>(), HubManager, this);
        if (AssignmentState.Assigned)
        {
            SelectedCharacters.AddRange(assignmentState.AssignedCharacters);
        }

        foreach (var controllerAdventurerAssignArea in ControllerAdventurerAssignAreas)
        {
            controllerAdventurerAssignArea.SetBlocked(AssignmentState.Assigned);
        }

        ControllerInputWindow.StartControllerInput();
        // The prompt groups and the send button depend only on whether the assignment is underway,
        // so they are set once per opening rather than in UpdateUI.
        SendPossiblePrompts.SetActive(!AssignmentState.Assigned);
        AlreadyAssignedPrompts.SetActive(AssignmentState.Assigned);
        NoHealingHint.SetActive(!assignmentState.Assignment.HealInjuries);
        SendButton.gameObject.SetActive(!AssignmentState.Assigned);

        UpdateUI();
        gameObject.SetActive(true);
    }

    public void OnDismiss(DropAdventurerBaseAreaUI dropAdventurerAreaUI)
    {
        SelectedCharacters.Remove(dropAdventurerAreaUI.Character);
        UpdateUI();
    }

    public void UpdateUI()
    {
        bool assignmentIsUnderway = AssignmentState.Assigned;

        // Japanese and Chinese locales get bold only. Every other locale gets bold italic.
        if (UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code == "ja" || UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code == "zh")
        {
            ExperienceOutcomeDescription.fontStyle = FontStyles.Bold;
        } else
        {
            ExperienceOutcomeDescription.fontStyle = FontStyles.Bold | FontStyles.Italic;
        }

        ExperienceOutcomeDescription.text =
            UtilityClass.GetLocalizedStringTextWithVariables(
                AssignmentOutcomeExperienceTextKey,
                AssignmentOutcomeExperienceText,
                new List<VariableReplacer>()
                {
                    new VariableReplacer("#EXPERIENCE_POINTS", Assignment.ExperienceReward.ToString())
                });

        AssignmentImage.sprite = Assignment.Image;
        Description.text = UtilityClass.GetLocalizedStringTextWithVariables(Assignment.DescriptionString, Assignment.DescriptionText);
        AssignmentTitle.text = AssignmentTitleText.GetText(TextManager.CurrentLanguage,
            new List<VariableReplacer>() { new VariableReplacer("#TITLE",
            UtilityClass.GetLocalizedStringTextWithVariables(Assignment.NameLocalizedString, Assignment.NameText))
            });
        // A TimeLimit of -1 or lower means the assignment never expires. Otherwise the remaining
        // turns come from the state, not from the assignment.
        if (Assignment.TimeLimit > -1)
        {
            AssignmentExpire.text = AssignmentExpireText.GetText(TextManager.CurrentLanguage,
                new List<VariableReplacer>() { new VariableReplacer("#DURATION",
                AssignmentState.TurnsUntilExpired.ToString())
                });
            AssignmentExpire.gameObject.SetActive(true);
        } else
        {
            AssignmentExpire.gameObject.SetActive(false);
        }

        // Slot i shows SelectedCharacters[i], or is emptied once the list runs out. Slots at or
        // past MaxAmountOfAdventurers are hidden. With 4 slots, a maximum of 2 and 1 pick, slot 0
        // is filled, slot 1 is empty and slots 2 and 3 are hidden. The last argument allows
        // editing only while the assignment is not underway.
        for (int i = 0; i < DropAdventurerAreaUIs.Count; i++)
        {
            if (i < SelectedCharacters.Count)
            {
                DropAdventurerAreaUIs[i].SetCharacter(SelectedCharacters[i], this, HubManager, DraggableAdventurersOverview, false, 0, !assignmentIsUnderway);
            } else
            {
                DropAdventurerAreaUIs[i].SetCharacter(null, this, HubManager, DraggableAdventurersOverview, false, 0, !assignmentIsUnderway);
            }

            if (i >= Assignment.MaxAmountOfAdventurers)
            {
                DropAdventurerAreaUIs[i].gameObject.SetActive(false);
            } else
            {
                DropAdventurerAreaUIs[i].gameObject.SetActive(true);
            }
        }

        int countUISlot = 0;
        // Reuses existing stat rows and instantiates a new row whenever there are more stats than
        // rows. The row list grows but never shrinks. With 3 rows and 5 stats, 2 rows are added. A
        // later assignment with 2 stats then hides rows 2 to 4.
        foreach (Assignment.BattleStatImpact battleStatImpact in Assignment.RelevantStats)
        {
            if (countUISlot < AssignmentRelevantStatUIs.Count)
            {
                AssignmentRelevantStatUIs[countUISlot].SetBattleStatImpact(battleStatImpact, TextManager);
                AssignmentRelevantStatUIs[countUISlot].gameObject.SetActive(true);
            } else
            {
                AssignmentRelevantStatUI newBattleStatImpactUI = Instantiate(AssignmentRelevantStatUIPrefab, RelevantStatsTransform).GetComponent<AssignmentRelevantStatUI>();
                newBattleStatImpactUI.SetBattleStatImpact(battleStatImpact, TextManager);
                AssignmentRelevantStatUIs.Add(newBattleStatImpactUI);
            }
            countUISlot++;
        }

        // With no relevant stats, the whole stat container is swapped for the placeholder object.
        if (countUISlot == 0)
        {
            RelevantStatsTransform.gameObject.SetActive(false);
            NoRelevantStatObject.SetActive(true);
        }
        else
        {
            NoRelevantStatObject.SetActive(false);
            RelevantStatsTransform.gameObject.SetActive(true);

            if (countUISlot < AssignmentRelevantStatUIs.Count)
            {
                for (int i = countUISlot; i < AssignmentRelevantStatUIs.Count; i++)
                {
                    AssignmentRelevantStatUIs[i].gameObject.SetActive(false);
                }
            }
        }



        // The send button and the controller send prompt always share one enabled state.
        SendButton.interactable = AssignmentStartable();
        SendPrompt.SetInteractable(SendButton.interactable);

        MinimumCharacters.text = MinimumCharacterText.GetText(TextManager.CurrentLanguage,
                new List<VariableReplacer>() { new VariableReplacer("#AMOUNT",
                Assignment.MinAmountOfAdventurers.ToString())
                });

        // Both chances are worked out from the current picks, so they change after every drop or
        // dismissal.
        SuccessChanceText.text = Assignment.GetSuccessChance(SelectedCharacters).ToString() + "%";
        InjuryChanceText.text = Assignment.GetInjuryChance(SelectedCharacters).ToString() + "%";
        // An assignment with no MoodLoss shows a loss of 0.
        if (Assignment.MoodLoss != null)
        {
            MoodLossText.text = Assignment.MoodLoss.GetMoodValue().ToString();
        } else
        {
            MoodLossText.text = "0";
        }
        CompletionTimeText.text = Assignment.CompletionTime.ToString();

        AssignmentOutcomeUI.SetAssignmentOutcome(Assignment.AssignmentOutcome, TextManager);
    }

    /// <summary>
    /// Too few picks return false without asking the assignment. With a minimum of 2 and 1 pick,
    /// the result is false. Otherwise Assignment.AssignmentCanBeStarted decides.
    /// </summary>
    public bool AssignmentStartable()
    {
        if (SelectedCharacters.Count < Assignment.MinAmountOfAdventurers)
        {
            return false;
        }

        return Assignment.AssignmentCanBeStarted(HubManager);
    }

    public void Send()
    {
        // Hiding the window first runs OnDisable, which moves the overview out and stops
        // controller input.
        gameObject.SetActive(false);
        HubManager.GlobalSoundManager.PlayEffectSound(SendSound, false);
        // The state receives this same list object, not a copy. The next InitWindow builds a new
        // list, so later edits in the window do not reach it.
        AssignmentState.AssignedCharacters = SelectedCharacters;
        AssignmentState.CompletionTImeLeft = Assignment.CompletionTime;
        AssignmentState.Assigned = true;
        // Each sent character is linked back to the state and switched to ON_ASSIGNMENT. That
        // takes the character out of the NORMAL-only filters used for dragging and for the
        // available list.
        foreach (Character character in SelectedCharacters)
        {
            character.CurrentAssignment = AssignmentState;
            character.SetCharacterState(Character.CharacterStates.ON_ASSIGNMENT, -1);
        }

        // Takes away every cost item stack in the stated amount once the assignment has been
        // committed.
        foreach (var itemStack in Assignment.AssignmentCost)
        {
            HubManager.RemoveItemStackless(itemStack.BaseItem, itemStack.Amount);
        }

        HubManager.Database.StoryManager.OnAssignmentStarted(Assignment);
        AssignmentBoardUI.UpdateUI();
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // Escape is ignored while the hub's adventurer overview is open.
            if (!HubManager.AdventurerOverviewUI.gameObject.activeSelf)
            {
                HubManager.GlobalSoundManager.PlayButtonClickedSound();
                Cancel();
            }
        }
    }

    public void Cancel()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Every way of closing the window ends here: Send, Cancel, Escape and the east button.
    /// </summary>
    private void OnDisable()
    {
        DraggableAdventurersOverview.MoveOut();
        ControllerInputWindow.StopControllerInput();
    }

    #region DraggableAdventurersOverview.IDraggableAdventurersOverviewHandler
    public bool IsDragging()
    {
        return DraggableAdventurersOverview.IsDragging;
    }

    public Character GetDraggedCharacter()
    {
        return DraggableAdventurersOverview.CurrentDraggedAdventurerUI.AdventurerUICircle.Character;
    }
    public void UpdateDraggableAdventurerStatus(DraggableAdventurerUI draggableAdventurerUI)
    {
        // Only active entries are updated. The busy message outranks the requirement message, so a
        // character who is busy and also fails the requirements shows the busy text.
        if (draggableAdventurerUI.gameObject.activeSelf)
        {
            if (draggableAdventurerUI.AdventurerUICircle.Character.GetCurrentCharacterState() != Character.CharacterStates.NORMAL)
            {
                draggableAdventurerUI.SetCanBeDragged(false, UtilityClass.GetLocalizedStringTextWithVariables(CharacterIsBusyGameTextKey, CharacterIsBusyGameText));
            } else if (!Assignment.CharacterRequirement.DoesCharacterFulfillRequirements(draggableAdventurerUI.AdventurerUICircle.Character))
            {
                draggableAdventurerUI.SetCanBeDragged(false, UtilityClass.GetLocalizedStringTextWithVariables(Assignment.CharacterNotFullfilledTextKey, Assignment.CharacterNotFullfilledText));
            } else
            {
                draggableAdventurerUI.SetCanBeDragged(true, "");
            }
        }
    }

    /// <summary>
    /// Assignments never take parties, so every party entry is locked with the same localized text.
    /// </summary>
    public void UpdateDraggableAdventurerPartiesStatus(DraggableAdventurerPartyUI draggableAdventurerPartyUI)
    {
        string text = HubManager.TextManager.GetTextByID("PARTIES_NOT_ALLOWED");
        draggableAdventurerPartyUI.SetCanBeDragged(false, text);
    }

    public List<Character> GetSelectedCharacters()
    {
        return SelectedCharacters;
    }

    public AdventurerParty GetSelectedParty()
    {
        return null;
    }

    public List<Character> GetAvailableCharacters()
    {
        // Uses the same test as Droppable: recruited characters in the NORMAL state who meet the
        // assignment's requirements.
        return HubManager.Database.GetRecruitedCharacters().Where(character => character.GetCurrentCharacterState() == Character.CharacterStates.NORMAL && Assignment.CharacterRequirement.DoesCharacterFulfillRequirements(character)).ToList();
    }
    #endregion

    #region IListener
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        // Events that arrive while the window is hidden are ignored. The next InitWindow redraws
        // everything anyway.
        if (eventType == Event.EventTypes.UPDATE_UI && gameObject.activeSelf)
        {
            OnUpdateUIEvent();
        }
    }

    private void OnUpdateUIEvent()
    {
        // Pruning only happens before sending. A running assignment keeps its characters even if
        // they become unavailable.
        bool havingToRemoveCharacter = false;
        if (!AssignmentState.Assigned)
        {
            //Remove all unavailable characters
            List<Character> removableBefehls = new List<Character>();
            // Loops over a copy, so removing from SelectedCharacters during the loop is allowed.
            removableBefehls.AddRange(SelectedCharacters);

            foreach (Character character in removableBefehls)
            {
                if (!character.IsCharacterAvailable() || !HubManager.Database.GetRecruitedCharacters().Contains(character))
                {
                    havingToRemoveCharacter = true;
                    SelectedCharacters.Remove(character);
                }
            }
        }

        UpdateUI();
        // When someone was removed, the overview is rebuilt with the drop areas. Otherwise only
        // its lines are refreshed.
        if (!havingToRemoveCharacter)
        {
            DraggableAdventurersOverview.UpdateLines();
        } else
        {
            DraggableAdventurersOverview.Init(0, DropAdventurerAreaUIs, new List<DropAdventurerPartyAreaUI>(), HubManager, this);
        }
    }
    #endregion

    #region ControllerInputWindow.IControllerInputWindowHandler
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
    /// The east button acts like Escape: click sound, then close.
    /// </summary>
    public void OnEastButton()
    {
        HubManager.GlobalSoundManager.PlayButtonClickedSound();
        Cancel();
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

    /// <summary>
    /// Sends only when the on-screen send button is visible and enabled. This keeps the controller
    /// path under the same minimum-count and AssignmentCanBeStarted checks as the button.
    /// </summary>
    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        if (!AssignmentState.Assigned)
        {
            if (SendButton.interactable && SendButton.gameObject.activeSelf)
            {
                Send();
            }
        }
    }

    /// <summary>
    /// A filled slot offers dismiss and an empty slot offers assign. Exactly one of the two prompts
    /// is active at any time.
    /// </summary>
    public void HandleOnSelect(ControllerAdventurerAssignArea controllerAdventurerAssignArea)
    {
        DismissPrompt.SetInteractable(controllerAdventurerAssignArea.DropAdventurerAreaUI.Character != null);
        AssignPrompt.SetInteractable(controllerAdventurerAssignArea.DropAdventurerAreaUI.Character == null);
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

    public void OnDraggableAdventurerOverviewOpenend(ControllerAdventurerAssignArea controllerAdventurerAssignArea)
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
    #endregion
}
