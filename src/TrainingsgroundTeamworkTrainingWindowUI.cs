/*
 * Drives the teamwork training screen in two steps: first an adventurer party is picked from a
 * scrolling list, then a skill slot and a learnable teamwork skill are chosen for that party. Init
 * registers this component as the handler for its three controller windows, the grid and each
 * pooled line and slot; InitWindow resets the selection and opens the party list. Selecting a line
 * sets CurrentSelectedTeam and CurrentSelectedParty. OpenTeachTeamworkSkillWindow then fills the
 * slots and member circles, and a coroutine fills three tiers of skill entries linked for
 * controller navigation. TrainSkill charges gold, queues a PartyTraining in the database and puts
 * each party member into teamwork training.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using static Character;
using static ControllerInputWindow;
using static OptimizedGridlayout;

public class TrainingsgroundTeamworkTrainingWindowUI : MonoBehaviour, IControllerInputWindowHandler, IOptimizedGridlayoutHandler
{
    public Trainingsground Trainingsground;
    public ControllerInputWindow SelectPartyControllerInputWindow;
    public ControllerInputWindow SelectTeamworkSkillSlotInputWindow;
    public ControllerInputWindow SelectTeamworkSkillInputWindow;
    public ControllerScrollviewSupport SelectTeamworkSkillControllerScrollviewSupport;
    public ControllerPrompt TeachPartyPrompt;
    public ControllerPrompt TeachTeamworkSkillPrompt;
    public ControllerPrompt RemoveTeamworkSkillPrompt;
    public ControllerPrompt SelectSlotPrompt;
    public OptimizedGridlayout OptimizedGridlayout;

    private TextManager TextManager;
    /// <summary>
    /// Besides holding the parties, Database hosts the skill-loading coroutine.
    /// </summary>
    private Database Database;
    GlobalSoundManager GlobalSoundManager;
    public HubManager HubManager;

    /// <summary>
    /// Pooled party rows that the grid rebinds while scrolling; each gets this window as its
    /// handler in Init.
    /// </summary>
    public List<TeamworkSkillTrainingLineUI> TeamworkSkillTrainingLineUIs;
    /// <summary>
    /// Highlighted party row; SetItems may clear it and pick another row when rows are rebound
    /// during scrolling.
    /// </summary>
    public TeamworkSkillTrainingLineUI CurrentSelectedTeam;
    /// <summary>
    /// The party being trained, kept apart from the row because rows are rebound to other parties
    /// as the list scrolls.
    /// </summary>
    public AdventurerParty CurrentSelectedParty;
    public Transform TeamworkSkillTrainingLineGroup;
    public GameObject TeamworkSkillTrainingPrefab;
    public Button TrainButton;
    public Button SelectPartyButton;
    public GameObject SelectPartyWindow;
    public TextMeshProUGUI PartyNameText;
    public List<AdventurerUICircle> AdventurerUICircles;
    public List<SelectableTeamworkSkillSlot> SelectableTeamworkSkillSlots;

    /// <summary>
    /// Selected skill entry and slot; both must be set, and the slot must show no skill line,
    /// before TrainSkillButton is enabled.
    /// </summary>
    public LearnableTeamworkSkillGroupUI CurrentSelectedTeamworkSkill;
    public SelectableTeamworkSkillSlot CurrentSelectedTeamworkSkillSpot;

    /// <summary>
    /// Each tier pairs a list of skills with a pool of entry UIs; the pool grows by cloning its
    /// first entry when the tier has more skills than entries.
    /// </summary>
    public List<BaseSkill> FirstTierTeamworkSkills;
    public List<LearnableTeamworkSkillGroupUI> FirstTierLearnableTeamworkSkillsUI;

    public List<BaseSkill> SecondTierTeamworkSkills;
    public List<LearnableTeamworkSkillGroupUI> SecondTierLearnableTeamworkSkillsUI;

    public List<BaseSkill> ThirdTierTeamworkSkills;
    public List<LearnableTeamworkSkillGroupUI> ThirdTierLearnableTeamworkSkillsUI;

    public GameObject TeachTeamworkSkillWindow;
    public Button TrainSkillButton;
    public TextMeshProUGUI TrainButtonText;
    public UnityEngine.Localization.LocalizedString TrainDurationGameTextKey;
    public GameText.GameTextStruct TrainDurationGameText;
    public Button RemoveSkillButton;

    
    public RectTransform FirstTierRectTransform;
    public RectTransform SecondTierRectTransform;
    public RectTransform ThirdTierRectTransform;

    /// <summary>
    /// Running skill-loading coroutine, kept so that a new load can stop the previous one first.
    /// </summary>
    private Coroutine TeamworkSkillsCoroutine;

    /// <summary>
    /// Stores the shared services and registers this component with each input window, the grid,
    /// each party line and each slot; it must run before InitWindow or any selection callback.
    /// </summary>
    public void Init(TextManager textManager, Database database, GlobalSoundManager globalSoundManager)
    {
        TextManager = textManager;
        Database = database;
        GlobalSoundManager = globalSoundManager;

        SelectPartyControllerInputWindow.SetHandler(this);
        SelectTeamworkSkillInputWindow.SetHandler(this);
        SelectTeamworkSkillSlotInputWindow.SetHandler(this);
        OptimizedGridlayout.SetHandler(this);

        foreach(TeamworkSkillTrainingLineUI teamworkSkillTrainingLineUI in TeamworkSkillTrainingLineUIs)
        {
            teamworkSkillTrainingLineUI.Init(this);
        }

        foreach(SelectableTeamworkSkillSlot selectableTeamworkSkillSlot in SelectableTeamworkSkillSlots)
        {
            selectableTeamworkSkillSlot.Init(this);
        }
    }

    /// <summary>
    /// Clears any earlier party selection, so reopening the screen starts at the party list with
    /// training disabled; #DURATION in the button text becomes the global teamwork training
    /// duration.
    /// </summary>
    public void InitWindow()
    {
        if (CurrentSelectedTeam!=null)
        {
            CurrentSelectedTeam.UnSelect();
            CurrentSelectedTeam = null;
        }        
        CurrentSelectedParty = null;
        TrainButton.interactable = false;
        OpenSelectPartyWindow();
        TrainButtonText.text = UtilityClass.GetLocalizedStringTextWithVariables(TrainDurationGameTextKey, TrainDurationGameText, new List<VariableReplacer>() { new VariableReplacer("#DURATION", GlobalVariableTable.GetInstance().TeamworkSkillTrainingDuration.ToString()) });
        TeachTeamworkSkillPrompt.UpdateUI();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Reinitialising the grid makes it call back GetItemsSize and SetItems, so the party list is
    /// rebuilt each time it is shown.
    /// </summary>
    public void OpenSelectPartyWindow()
    {
        TeachTeamworkSkillWindow.SetActive(false);
        OptimizedGridlayout.Init();
        SelectPartyWindow.gameObject.SetActive(true);        
    }

    public GlobalSoundManager GetGlobalSoundManager()
    {
        return GlobalSoundManager;
    }

    /// <summary>
    /// Unselects the previous row only when a different row is picked, so choosing the same row
    /// again keeps it highlighted; the train button follows whether that party can be trained.
    /// </summary>
    public void OnSelectPartyLine(TeamworkSkillTrainingLineUI teamworkSkillTrainingLineUI)
    {
        if(CurrentSelectedTeam != null && CurrentSelectedTeam != teamworkSkillTrainingLineUI)
        {
            CurrentSelectedTeam.UnSelect();
        }
        CurrentSelectedParty = teamworkSkillTrainingLineUI.AdventurerParty;        
        CurrentSelectedTeam = teamworkSkillTrainingLineUI;
        TrainButton.interactable = teamworkSkillTrainingLineUI.CanBeTrained();
        TeachPartyPrompt.UpdateUI();
    }

    /// <summary>
    /// Does nothing without a chosen party. Otherwise it clears skill and slot selections left from
    /// an earlier visit, swaps the party list for the teach window, disables both action buttons,
    /// and fills the slots and member circles.
    /// </summary>
    public void OpenTeachTeamworkSkillWindow()
    {
        if (CurrentSelectedTeam == null)
        {
            return;
        }

        if (CurrentSelectedTeamworkSkill != null)
        {
            CurrentSelectedTeamworkSkill.UnSelect();
            CurrentSelectedTeamworkSkill= null;
        }
        if (CurrentSelectedTeamworkSkillSpot != null)
        {
            CurrentSelectedTeamworkSkillSpot.UnSelect();
            CurrentSelectedTeamworkSkillSpot = null;
        }

        PartyNameText.text = CurrentSelectedTeam.AdventurerParty.Name;
        SelectPartyWindow.SetActive(false);        
        TeachTeamworkSkillWindow.SetActive(true);
        TrainSkillButton.interactable = false;
        RemoveSkillButton.interactable = false;
        RemoveTeamworkSkillPrompt.UpdateUI();

        LoadTeamworkSkillSpots();
        LoadAdventurers();

        // An earlier, unfinished load is stopped so that it does not keep filling the same entry
        // pools alongside the new one; the coroutine runs on Database rather than on this object.
        if (TeamworkSkillsCoroutine!=null)
        {
            Database.StopCoroutine(TeamworkSkillsCoroutine);
        }
        TeamworkSkillsCoroutine = Database.StartCoroutine(LoadLearnableTeamworkSkills());
    }

    /// <summary>
    /// Replaces the highlighted skill entry; training becomes possible only when a slot is also
    /// chosen and that slot's skill line is not active.
    /// </summary>
    public void OnSelectLearnableTeamworkSkill(LearnableTeamworkSkillGroupUI learnableTeamworkSkillGroupUI)
    {
        if (CurrentSelectedTeamworkSkill != null)
        {
            CurrentSelectedTeamworkSkill.UnSelect();            
        }
        CurrentSelectedTeamworkSkill = learnableTeamworkSkillGroupUI;
        TrainSkillButton.interactable = (CurrentSelectedTeamworkSkillSpot != null && !CurrentSelectedTeamworkSkillSpot.TeamWorkSkillGroupUI.SkillLineUI.gameObject.activeSelf && CurrentSelectedTeamworkSkill != null);
    }

    /// <summary>
    /// A chosen slot with an active skill line enables Remove, and one without it allows Train, so
    /// the two buttons are never both enabled.
    /// </summary>
    public void OnSelectTeamworkSkillSpot(SelectableTeamworkSkillSlot selectableTeamworkSkillSlot)
    {
        if (CurrentSelectedTeamworkSkillSpot != null)
        {
            CurrentSelectedTeamworkSkillSpot.UnSelect();
        }
        CurrentSelectedTeamworkSkillSpot = selectableTeamworkSkillSlot;
        TrainSkillButton.interactable = (CurrentSelectedTeamworkSkillSpot != null && !CurrentSelectedTeamworkSkillSpot.TeamWorkSkillGroupUI.SkillLineUI.gameObject.activeSelf && CurrentSelectedTeamworkSkill != null);
        RemoveSkillButton.interactable = (CurrentSelectedTeamworkSkillSpot != null && CurrentSelectedTeamworkSkillSpot.TeamWorkSkillGroupUI.SkillLineUI.gameObject.activeSelf);
        RemoveTeamworkSkillPrompt.UpdateUI();
    }

    /// <summary>
    /// Shows one circle per party member in order and hides the rest; with 4 circles and a 3-member
    /// party, circle 3 is hidden.
    /// </summary>
    public void LoadAdventurers()
    {
        for (int i = 0; i < AdventurerUICircles.Count; i++)
        {
            if (i < CurrentSelectedTeam.AdventurerParty.Members.Count)
            {
                AdventurerUICircles[i].gameObject.SetActive(true);
                AdventurerUICircles[i].SetCharacter(CurrentSelectedTeam.AdventurerParty.Members[i], TextManager, null, null);
            }
            else
            {
                AdventurerUICircles[i].gameObject.SetActive(false);
            }

        }
    }

    /// <summary>
    /// Rebinds each slot to the selected party; this runs when the teach window opens and again
    /// after a skill is removed.
    /// </summary>
    public void LoadTeamworkSkillSpots()
    {
        foreach (SelectableTeamworkSkillSlot selectableTeamworkSkillSlot in SelectableTeamworkSkillSlots)
        {
            selectableTeamworkSkillSlot.SetAdventurerParty(CurrentSelectedTeam.AdventurerParty, TextManager, GlobalSoundManager, Database);
        }
    }

    /// <summary>
    /// Coroutine that lays out the three tiers of learnable skills and links their entries for
    /// controller navigation: left and right within a tier, up and down between tiers.
    /// </summary>
    private IEnumerator LoadLearnableTeamworkSkills()
    {
        // Widths fit the skill count: an 8 margin, 45 per entry and 5 between entries, so 3 skills
        // give 8+135+10=153. The height stays the same.
        FirstTierRectTransform.sizeDelta = new Vector2(8 + FirstTierTeamworkSkills.Count*45 + (FirstTierTeamworkSkills.Count - 1)*5, FirstTierRectTransform.sizeDelta.y);
        SecondTierRectTransform.sizeDelta = new Vector2(8 + SecondTierTeamworkSkills.Count*45 + (SecondTierTeamworkSkills.Count - 1)*5, SecondTierRectTransform.sizeDelta.y);
        ThirdTierRectTransform.sizeDelta = new Vector2(8 + ThirdTierTeamworkSkills.Count*45 + (ThirdTierTeamworkSkills.Count - 1)*5, ThirdTierRectTransform.sizeDelta.y);

        // Every pooled entry is hidden and its running LeanTween tweens are cancelled; the loops
        // below reactivate one entry per skill.
        for (int i = 0; i < FirstTierLearnableTeamworkSkillsUI.Count; i++)
        {
            LeanTween.cancel(FirstTierLearnableTeamworkSkillsUI[i].gameObject);
            FirstTierLearnableTeamworkSkillsUI[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < SecondTierLearnableTeamworkSkillsUI.Count; i++)
        {
            LeanTween.cancel(SecondTierLearnableTeamworkSkillsUI[i].gameObject);
            SecondTierLearnableTeamworkSkillsUI[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < ThirdTierLearnableTeamworkSkillsUI.Count; i++)
        {
            LeanTween.cancel(ThirdTierLearnableTeamworkSkillsUI[i].gameObject);
            ThirdTierLearnableTeamworkSkillsUI[i].gameObject.SetActive(false);
        }

        int count = 0;
        foreach (BaseSkill baseSkill in FirstTierTeamworkSkills)
        {
            LearnableTeamworkSkillGroupUI learnableTeamworkSkillGroupUI = null;
            // Reuses the pooled entry at this index if there is one. Otherwise it clones entry 0
            // under the same parent and registers the clone with the input window and the scroll
            // support, so controller navigation can reach it. This needs at least one pre-made
            // entry per tier.
            if (count<FirstTierLearnableTeamworkSkillsUI.Count)
            {
                learnableTeamworkSkillGroupUI = FirstTierLearnableTeamworkSkillsUI[count];
                FirstTierLearnableTeamworkSkillsUI[count].gameObject.SetActive(true);
                FirstTierLearnableTeamworkSkillsUI[count].SetSkill(baseSkill, this, TextManager, CurrentSelectedTeam.AdventurerParty);
            }
            else
            {
                learnableTeamworkSkillGroupUI = Instantiate(FirstTierLearnableTeamworkSkillsUI[0].gameObject, FirstTierLearnableTeamworkSkillsUI[0].transform.parent).GetComponent<LearnableTeamworkSkillGroupUI>();
                SelectTeamworkSkillInputWindow.AddControllerSelectable(learnableTeamworkSkillGroupUI.ControllerSelectable);
                SelectTeamworkSkillControllerScrollviewSupport.AddControllerSelectable(learnableTeamworkSkillGroupUI.ControllerSelectable);
                learnableTeamworkSkillGroupUI.SetSkill(baseSkill, this, TextManager, CurrentSelectedTeam.AdventurerParty);
                FirstTierLearnableTeamworkSkillsUI.Add(learnableTeamworkSkillGroupUI);
            }

            // Links each entry to the previous entry of the same tier for left and right moves.
            if(learnableTeamworkSkillGroupUI != null && count>0)
            {
                learnableTeamworkSkillGroupUI.ControllerSelectable.LeftNeighbor = FirstTierLearnableTeamworkSkillsUI[count-1].ControllerSelectable;
                FirstTierLearnableTeamworkSkillsUI[count - 1].ControllerSelectable.RightNeighbor = learnableTeamworkSkillGroupUI.ControllerSelectable;
            }

            count++;
            // Yields after each entry, so the work is spread over fixed-update steps.
            yield return new WaitForFixedUpdate();
        }

        count = 0;
        foreach (BaseSkill baseSkill in SecondTierTeamworkSkills)
        {
            LearnableTeamworkSkillGroupUI learnableTeamworkSkillGroupUI = null;
            if (count < SecondTierLearnableTeamworkSkillsUI.Count)
            {
                learnableTeamworkSkillGroupUI = SecondTierLearnableTeamworkSkillsUI[count];
                SecondTierLearnableTeamworkSkillsUI[count].gameObject.SetActive(true);
                SecondTierLearnableTeamworkSkillsUI[count].SetSkill(baseSkill, this, TextManager, CurrentSelectedTeam.AdventurerParty);
            }
            else
            {
                learnableTeamworkSkillGroupUI = Instantiate(SecondTierLearnableTeamworkSkillsUI[0].gameObject, SecondTierLearnableTeamworkSkillsUI[0].transform.parent).GetComponent<LearnableTeamworkSkillGroupUI>();
                SelectTeamworkSkillInputWindow.AddControllerSelectable(learnableTeamworkSkillGroupUI.ControllerSelectable);
                SelectTeamworkSkillControllerScrollviewSupport.AddControllerSelectable(learnableTeamworkSkillGroupUI.ControllerSelectable);
                learnableTeamworkSkillGroupUI.SetSkill(baseSkill, this, TextManager, CurrentSelectedTeam.AdventurerParty);
                SecondTierLearnableTeamworkSkillsUI.Add(learnableTeamworkSkillGroupUI);
            }

            // Up and down links: a second-tier entry points up to the first-tier entry at the same
            // index, or to the last first-tier entry when the first-tier list is shorter; the
            // reverse link is set only in the same-index case.
            if (learnableTeamworkSkillGroupUI != null)
            {
                if(count < FirstTierLearnableTeamworkSkillsUI.Count)
                {
                    learnableTeamworkSkillGroupUI.ControllerSelectable.TopNeighbor = FirstTierLearnableTeamworkSkillsUI[count].ControllerSelectable;
                    FirstTierLearnableTeamworkSkillsUI[count].ControllerSelectable.BottomNeighbor = learnableTeamworkSkillGroupUI.ControllerSelectable;
                }
                else
                {
                    if(FirstTierLearnableTeamworkSkillsUI.Count>0)
                    {
                        learnableTeamworkSkillGroupUI.ControllerSelectable.TopNeighbor = FirstTierLearnableTeamworkSkillsUI[FirstTierLearnableTeamworkSkillsUI.Count-1].ControllerSelectable;
                    }
                }

                if (count>0)
                {
                    learnableTeamworkSkillGroupUI.ControllerSelectable.LeftNeighbor = SecondTierLearnableTeamworkSkillsUI[count - 1].ControllerSelectable;
                    SecondTierLearnableTeamworkSkillsUI[count - 1].ControllerSelectable.RightNeighbor = learnableTeamworkSkillGroupUI.ControllerSelectable;
                }
            }

            count++;
            yield return new WaitForFixedUpdate();
        }

        // First-tier entries past the second tier's length get a down link to the last second-tier
        // entry. With exactly 5 first-tier and 3 second-tier entries, first-tier entries 3 and 4
        // point down to second-tier entry 2.
        for(int i = count; i< FirstTierLearnableTeamworkSkillsUI.Count; i++)
        {
            if(SecondTierLearnableTeamworkSkillsUI.Count>0)
            {
                FirstTierLearnableTeamworkSkillsUI[i].ControllerSelectable.BottomNeighbor = SecondTierLearnableTeamworkSkillsUI[SecondTierLearnableTeamworkSkillsUI.Count-1].ControllerSelectable;
            }
        }

        count = 0;
        foreach (BaseSkill baseSkill in ThirdTierTeamworkSkills)
        {
            LearnableTeamworkSkillGroupUI learnableTeamworkSkillGroupUI = null;
            if (count < ThirdTierLearnableTeamworkSkillsUI.Count)
            {
                learnableTeamworkSkillGroupUI = ThirdTierLearnableTeamworkSkillsUI[count];
                ThirdTierLearnableTeamworkSkillsUI[count].gameObject.SetActive(true);
                ThirdTierLearnableTeamworkSkillsUI[count].SetSkill(baseSkill, this, TextManager, CurrentSelectedParty);
            }
            else
            {
                learnableTeamworkSkillGroupUI = Instantiate(ThirdTierLearnableTeamworkSkillsUI[0].gameObject, ThirdTierLearnableTeamworkSkillsUI[0].transform.parent).GetComponent<LearnableTeamworkSkillGroupUI>();
                SelectTeamworkSkillInputWindow.AddControllerSelectable(learnableTeamworkSkillGroupUI.ControllerSelectable);
                SelectTeamworkSkillControllerScrollviewSupport.AddControllerSelectable(learnableTeamworkSkillGroupUI.ControllerSelectable);
                learnableTeamworkSkillGroupUI.SetSkill(baseSkill, this, TextManager, CurrentSelectedParty);
                ThirdTierLearnableTeamworkSkillsUI.Add(learnableTeamworkSkillGroupUI);
            }

            // Same linking as in the second tier, one tier lower.
            if (learnableTeamworkSkillGroupUI != null)
            {
                if (count < SecondTierLearnableTeamworkSkillsUI.Count)
                {
                    learnableTeamworkSkillGroupUI.ControllerSelectable.TopNeighbor = SecondTierLearnableTeamworkSkillsUI[count].ControllerSelectable;
                    SecondTierLearnableTeamworkSkillsUI[count].ControllerSelectable.BottomNeighbor = learnableTeamworkSkillGroupUI.ControllerSelectable;
                }
                else
                {
                    if (SecondTierLearnableTeamworkSkillsUI.Count > 0)
                    {
                        learnableTeamworkSkillGroupUI.ControllerSelectable.TopNeighbor = SecondTierLearnableTeamworkSkillsUI[SecondTierLearnableTeamworkSkillsUI.Count-1].ControllerSelectable;
                    }
                }

                if (count > 0)
                {
                    learnableTeamworkSkillGroupUI.ControllerSelectable.LeftNeighbor = ThirdTierLearnableTeamworkSkillsUI[count - 1].ControllerSelectable;
                    ThirdTierLearnableTeamworkSkillsUI[count - 1].ControllerSelectable.RightNeighbor = learnableTeamworkSkillGroupUI.ControllerSelectable;
                }
            }

            count++;
            yield return new WaitForFixedUpdate();
        }

        // Second-tier entries past the third tier's length point down to the last third-tier
        // entry.
        for (int i = count; i < SecondTierLearnableTeamworkSkillsUI.Count; i++)
        {
            if (ThirdTierLearnableTeamworkSkillsUI.Count > 0)
            {
                SecondTierLearnableTeamworkSkillsUI[i].ControllerSelectable.BottomNeighbor = ThirdTierLearnableTeamworkSkillsUI[ThirdTierLearnableTeamworkSkillsUI.Count - 1].ControllerSelectable;
            }
        }
    }

    /// <summary>
    /// Expects a selected skill and a free selected slot, which the enabled train button implies.
    /// It charges gold by the skill's cost, and a PartyTraining records the party, the duration,
    /// the skill and the slot's tier. Each member then enters TEAMWORK_TRAINING for the same
    /// duration.
    /// </summary>
    public void TrainSkill()
    {
        HubManager.RemoveGold(UtilityClass.GetTeamworkSkillCost(CurrentSelectedTeamworkSkill.TeamworkSkill));
        Database.PartyTrainings.Add(new Database.PartyTraining(CurrentSelectedParty, GlobalVariableTable.GetInstance().TeamworkSkillTrainingDuration, CurrentSelectedTeamworkSkill.TeamworkSkill, CurrentSelectedTeamworkSkillSpot.TeamWorkSkillGroupUI.Tier));
        foreach(Character character in CurrentSelectedParty.Members)
        {
            character.SetCharacterState(CharacterStates.TEAMWORK_TRAINING, GlobalVariableTable.GetInstance().TeamworkSkillTrainingDuration);
        }
        // With the party cleared, the rebuilt party list highlights no row, and training stays
        // disabled until a new pick.
        CurrentSelectedParty = null;
        TrainButton.interactable = false;
        TeachPartyPrompt.UpdateUI();
        OpenSelectPartyWindow();
    }

    public void RemoveTeamworkSkill()
    {
        // Empties the party's teamwork skill at the slot's tier index, then restarts the
        // learnable-skill load and rebinds the slots.
        CurrentSelectedParty.TeamworkSkills[CurrentSelectedTeamworkSkillSpot.TeamWorkSkillGroupUI.Tier] = null;
        if (TeamworkSkillsCoroutine != null)
        {
            Database.StopCoroutine(TeamworkSkillsCoroutine);
        }
        TeamworkSkillsCoroutine = Database.StartCoroutine(LoadLearnableTeamworkSkills());
        LoadTeamworkSkillSpots();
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
    /// East works as back, depending on which window has controller input: from the party list it
    /// leaves the location, from the slot window it returns to the party list, and from the skill
    /// window it stops that window's input and drops the selected skill.
    /// </summary>
    public void OnEastButton()
    {
        if (SelectPartyControllerInputWindow.IsActive())
        {
            Trainingsground.ControllerExitLocation();
        }
        else if (SelectTeamworkSkillSlotInputWindow.IsActive())
        {
            HubManager.GlobalSoundManager.PlayButtonClickedSound();
            OpenSelectPartyWindow();
        }
        else if (SelectTeamworkSkillInputWindow.IsActive())
        {
            HubManager.GlobalSoundManager.PlayButtonClickedSound();
            SelectTeamworkSkillInputWindow.StopControllerInput();
            if (CurrentSelectedTeamworkSkill != null)
            {
                CurrentSelectedTeamworkSkill.UnSelect();
                CurrentSelectedTeamworkSkill = null;
            }
        }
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

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {

    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {

    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {

    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {

    }

    /// <summary>
    /// The grid holds every adventurer party in the database, not only the trainable ones.
    /// </summary>
    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return Database.AdventurerParties.Count;
    }

    /// <summary>
    /// Without a connected controller the highlight follows the party rather than the row: the old
    /// row is unselected, and whichever row now shows CurrentSelectedParty is selected again. If
    /// scrolling moves the chosen party from row 2 to row 0, the highlight moves to row 0.
    /// </summary>
    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        if (CurrentSelectedTeam != null && !SelectPartyControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            CurrentSelectedTeam.UnSelect();
            CurrentSelectedTeam = null;
        }

        for (int i = 0; i < TeamworkSkillTrainingLineUIs.Count; i++)
        {
            if (lowerIndex + i < Database.AdventurerParties.Count)
            {
                TeamworkSkillTrainingLineUIs[i].gameObject.SetActive(true);
                TeamworkSkillTrainingLineUIs[i].SetAdventurerParty(Database.AdventurerParties[lowerIndex + i], TextManager, Database);
                
                if(!SelectPartyControllerInputWindow.ControllerInputManager.GetConnectState() && Database.AdventurerParties[lowerIndex + i] == CurrentSelectedParty)
                {
                    CurrentSelectedTeam = TeamworkSkillTrainingLineUIs[i];
                    CurrentSelectedTeam.OnSelect();
                }
            }
            else
            {
                TeamworkSkillTrainingLineUIs[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Maps a row index to its party's index in the database list; returns -1 for negative or
    /// out-of-range rows, or when there are no parties.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index<0 || Database.AdventurerParties.Count <= 0 || index >= TeamworkSkillTrainingLineUIs.Count)
        {
            return -1;
        }

        return Database.AdventurerParties.IndexOf(TeamworkSkillTrainingLineUIs[index].AdventurerParty);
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
