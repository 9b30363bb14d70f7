/*
 * Coordinates the city hub scene. It holds the scene's UI references and drives quest and
 * assignment generation, random hub events, event dialogues, objectives, inventory, gold and day
 * progression, all kept in the shared Database. Init must run first: it stores the injected
 * managers, registers with EventManager for the events that handleEvent dispatches, and sets up
 * location buttons, objectives and day gems. OnEndTurn checks for warnings and hands the end of
 * the day to HubsceneGlobalLightUI, either directly or after confirmation through HandleOption.
 * ProgressDays, also reached from CompleteQuest and ProgressASingleDay, ages quests and
 * assignments, runs hub events, updates characters, pays wages at period boundaries, redraws and
 * saves. UILocks and MandatoryDialogue are shared state: a pending mandatory dialogue blocks
 * OnEndTurn and holds a UI lock until HandleOnEndEventDialogue releases it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Localization;

// connects all the different systems of the city hub like assignments, guild, quests, etc.
public class HubManager : MonoBehaviour, IListener, IMessageBoxHandler, DialogueSystem.IDialogueSystemHandler
{
    /// <summary>
    /// Records which prompt the shared MessageBox is showing, so HandleOption knows how to read the
    /// chosen index. OnEndTurn sets BROKE_WARNING or END_DAY_WARNING, and EndDemo sets END_DEMO.
    /// </summary>
    public enum MessageStates
    {
        NONE,
        BROKE_WARNING,
        END_DEMO,
        END_DAY_WARNING
    }

    /// <summary>
    /// Community invite address that HandleOption opens when index 1 is chosen while the END_DEMO
    /// message is showing.
    /// </summary>
    private const string DiscordLink = "https://community.example/invite";

    public HubAdventurersOverviewUI HubAdventurersOverviewUI;
    public AdventurerOverviewUI AdventurerOverviewUI;
    public HintsUI HintsUI;
    public GameText DayText;

    public DialogueSystem DialogueSystem;
    public SideStoryWindowUI SideStoryWindowUI;

    public RelationshipManager RelationshipManager;

    public Database Database;

    public GameObject OverviewHint;

    public TextMeshProUGUI GoldText;
    public TextMeshProUGUI GoldChangeText;

    public TextMeshProUGUI AssignmentCounterText;


    public TextMeshProUGUI CurrentDayText;
    /// <summary>
    /// One gem per day of the merchandise refresh period. Init and UpdateGemLight light a leading
    /// run of this list based on where CurrentDay falls in that period.
    /// </summary>
    public List<DayGem> DayLightGem;

    public HubsceneGlobalLightUI HubsceneGlobalLightUI;

    public GuildUpgradeWindowUI GuildUpgradeWindowUI;

    public GameObject ProposalButton;
    public GameObject ProposalNewButtonGlow;
    public GameObject ProposalCounter;
    public GameObject ProposalAttentionIcon;
    public TextMeshProUGUI ProposalCounterText;

    public GameObject InteractionBlocker;

    public GameObject EnemyStrengthModifierObject;
    public Image EnemyStrengthBar;
    public TextMeshProUGUI EnemyStrengthText;
    public LocalizedString EnemyStrengthGameTextKey;
    public GameText.GameTextStruct EnemyStrengthGameText;

    public GameObject LevelCapObject;
    public TextMeshProUGUI LevelCapText;
    public LocalizedString LevelCapGameTextKey;
    public GameText.GameTextStruct LevelCapGameText;

    public MessageStates CurrentMessageState;
    public LocalizedString EndDaySettingWarningTitleKey;
    public LocalizedString EndDaySettingWarningKey;

    public LocalizedString EndDayWarningTitleKey;
    public LocalizedString EndDayWarningDescriptionKey;
    public LocalizedString BrokeWarningDescriptionKey;
    public LocalizedString BadMoodWarningDescriptionKey;


    public GameText.GameTextStruct EndDayWarningTitle;
    public GameText.GameTextStruct EndDayWarningDescription;
    public GameText.GameTextStruct BrokeWarningDescription;
    public GameText.GameTextStruct BadMoodWarningDescription;

    public MessageBox MessageBox;

    public Marketplace Marketplace;

    public Blacksmith Blacksmith;
    public Tavern Tavern;

    public GameObject CityBaseMap;
    public HubMapUI MapObject;

    public Transform MapTransform;

    public GameObject AssignmentUIPrefab;

    public AssignmentBoardUI AssignmentBoardUI;

    public GlobalSceneManager GlobalSceneManager;
    public EventManager EventManager;
    public AudioSource RecruitSound;
    public GlobalSoundManager GlobalSoundManager;
    public TextManager TextManager;
    public AchievementManager AchievementManager;

    public DraggableAdventurersOverview DraggableAdventurersOverview;


    public List<GuildEffectUI> GuildEffectUIs;

    public ReportBoardUI ReportBoardUI;

    /// <summary>
    /// Receives the generated hub events and executes them. It is private and assigned only in
    /// Init, so event generation, ProgressDays and RemoveCharacterFromGuild all need Init to have
    /// run first.
    /// </summary>
    private HubsceneEventManager HubsceneEventManager;

    /// <summary>
    /// Hides the static city map before the interactive map window is initialised with the current
    /// TextManager.
    /// </summary>
    public void OpenMap()
    {
        CityBaseMap.SetActive(false);
        MapObject.InitWindow(TextManager);
    }
    /// <summary>
    /// Objects currently holding the hub UI busy; IsUIBusy is true while any remain. AddUILock
    /// ignores duplicates, so one RemoveUILock per object is enough to release it, and Init starts
    /// from an empty list.
    /// </summary>
    [SerializeField]
    private List<GameObject> UILocks = new List<GameObject>();

    public AssignmentReport AssignmentFailedReport;
    public AssignmentReport AssignmentSuccededReport;
    public Report NewMerchandiseReport;

    public RelationshipReport RelationshipReport;
    /// <summary>
    /// Gathers the relationship changes from RELATIONSHIP_CHANGE_ADDED events during a day.
    /// ProgressDays sends it as a single report and sets it back to null, and the next change then
    /// creates a fresh instance.
    /// </summary>
    private RelationshipReport RelationshipReportInstance;

    public InteractableBuilding AlchemistLocation;
    public GameObject AlchemistNewButtonGlow;
    public InteractableBuilding BlacksmithLocation;
    public GameObject BlacksmithNewButtonGlow;
    public InteractableBuilding ChurchLocation;
    public GameObject ChurchNewButtonGlow;
    public InteractableBuilding DormitoryLocation;
    public GameObject DormitoryNewButtonGlow;
    public InteractableBuilding MarketplaceLocation;
    public GameObject MarketplaceNewButtonGlow;
    public InteractableBuilding MemorialLocation;
    public InteractableBuilding TavernLocation;
    public GameObject TavernNewButtonGlow;
    public InteractableBuilding TrainingsgroundLocation;
    public GameObject TrainingsgroundNewButtonGlow;

    /// <summary>
    /// While true, UpdateObjectives skips the objective checks and only redraws the UI.
    /// </summary>
    public bool LocationOpen;

    public LocalizedString EndDayError_EventDialogueExistKey;
    public LocalizedString EndDayNot_PendingObjectiveKey;
    public GameText.GameTextStruct EndDayError_EventDialogueExist;
    public GameText.GameTextStruct EndDayNot_PendingObjective;
    public SimpleToolTipUIV2 EndTurnTooltip;

    public Button EndTurnButton;
    public Button QuestButton;
    public GameObject QuestButtonNewButtonGlow;
    public Button AssignmentButton;
    public GameObject AssignmentButtonNewButtonGlow;

    public ReputationMeterUI ReputationMeterUI;
    public Button SideStoryButton;

    public ObjectiveUI MainObjective;
    public List<ObjectiveUI> SideObjectives;

    public QuestWindow QuestWindow;

    /// <summary>
    /// Quest templates for difficulties 0 to 9, used by UpdateQuestList for both the guaranteed
    /// quests and the weighted rolls. SetInitialQuests uses Difficulty0Quests directly, without a
    /// null check.
    /// </summary>
    public QuestTemplate Difficulty0Quests;
    public QuestTemplate Difficulty1Quests;
    public QuestTemplate Difficulty2Quests;
    public QuestTemplate Difficulty3Quests;
    public QuestTemplate Difficulty4Quests;
    public QuestTemplate Difficulty5Quests;
    public QuestTemplate Difficulty6Quests;
    public QuestTemplate Difficulty7Quests;
    public QuestTemplate Difficulty8Quests;
    public QuestTemplate Difficulty9Quests;

    public ForceLayoutRefresh ForceLayoutRefreshSideObjectiveSubObjectives;
    public HubEffectScreenUI HubEffectScreenUI;

    /// <summary>
    /// Highest-priority dialogue with location MANDATORY, chosen by UpdateEventDialogues. It stays
    /// set until PlayMandatoryEventDialogue opens it, and while it is set OnEndTurn does nothing.
    /// </summary>
    public EventDialogue MandatoryDialogue;

    public Sprite EndDemoImage;
    public LocalizedString EndDemoTitleGameTextKey;
    public LocalizedString EndDemoDescriptionGameTextKey;
    public LocalizedString EndDemoReturnToMainMenuGameTextKey;
    public LocalizedString JoinDiscordLinkGameTextKey;
    public GameText.GameTextStruct EndDemoTitleGameText;
    public GameText.GameTextStruct EndDemoDescriptionGameText;
    public GameText.GameTextStruct EndDemoReturnToMainMenuGameText;
    public GameText.GameTextStruct JoinDiscordLinkGameText;

    public GameMenu GameMenu;
    public ControllerButtonLinkGroup ControllerButtonLinkGroup;
    public GameObject ControllerQuestsNewButtonGlow;
    public GameObject ControllerProposalNewButtonGlow;
    public GameObject ControllerAssignmentNewButtonGlow;

    private void OnDestroy()
    {
        UtilityClass.NullifyAllReferences(this);
    }

    /// <summary>
    /// Stores the injected managers before UpdateLocationButtons runs, because that call and nearly
    /// every other method read Database, EventManager or HubsceneEventManager. Each addListener
    /// call makes handleEvent receive that event type. UILocks is cleared first, so a
    /// re-initialised hub starts with no busy locks.
    /// </summary>
    public void Init(GlobalSoundManager globalSoundManager, TextManager textManager, EventManager eventManager, HubsceneEventManager hubsceneEventManager, AchievementManager achievementManager, Database database, GlobalSceneManager globalSceneManager)
    {
        UILocks.Clear();
        this.GlobalSceneManager = globalSceneManager;
        this.Database = database;
        this.AchievementManager = achievementManager;
        this.GlobalSoundManager = globalSoundManager;
        this.TextManager = textManager;
        this.EventManager = eventManager;
        this.HubsceneEventManager = hubsceneEventManager;
        EventManager.addListener(this, Event.EventTypes.EQUIP_ITEM);
        EventManager.addListener(this, Event.EventTypes.UNEQUIP_ITEM);
        EventManager.addListener(this, Event.EventTypes.UPDATE_UI);
        EventManager.addListener(this, Event.EventTypes.RELATIONSHIP_CHANGE_ADDED);
        EventManager.addListener(this, Event.EventTypes.UPDATE_ASSIGNMENTS);
        EventManager.addListener(this, Event.EventTypes.TRAINER_UNLOCKED);
        EventManager.addListener(this, Event.EventTypes.END_DEMO);
        EventManager.addListener(this, Event.EventTypes.QUEST_TUTORIAL_DONE);
        EventManager.addListener(this, Event.EventTypes.ASSIGNMENT_TUTORIAL_DONE);
        EventManager.addListener(this, Event.EventTypes.FIOLA_GREETING_DONE);
        EventManager.addListener(this, Event.EventTypes.FIOLA_PREPARING_DIALOGUE_DONE);
        EventManager.addListener(this, Event.EventTypes.LEVEL_UP_TUTORIAL_DONE);
        EventManager.addListener(this, Event.EventTypes.CHARACTER_UNLOCKED);
        EventManager.addListener(this, Event.EventTypes.CHURCH_UNLOCKED);
        EventManager.addListener(this, Event.EventTypes.BLACKSMITH_UNLOCKED);
        EventManager.addListener(this, Event.EventTypes.TRAININGSGROUND_UNLOCKED);
        EventManager.addListener(this, Event.EventTypes.ALCHEMIST_UNLOCKED);
        EventManager.addListener(this, Event.EventTypes.PROPOSAL_TUTORIAL_DONE);
        EventManager.addListener(this, Event.EventTypes.UPDATE_MAXLEVEL_UI);
        EventManager.addListener(this, Event.EventTypes.UPDATE_ENEMYSTRENGTH_UI);
        EventManager.addListener(this, Event.EventTypes.UPDATE_LANGUAGE);
        UpdateLocationButtons();

        MainObjective.Init(textManager, globalSoundManager, globalSceneManager.ControllerInputManager);
        // The side story button follows the unlock flag only here; nothing else in this class
        // changes it later.
        SideStoryButton.interactable = this.Database.SideStoriesUnlocked;
        foreach (var objective in SideObjectives)
        {
            objective.Init(textManager, globalSoundManager, globalSceneManager.ControllerInputManager);
        }

        // The gem count is the day's position in the merchandise period. Example with a period of
        // 5: day 7 gives 7 % 5 = 2 lit gems, and day 10 gives 0, which is mapped to five so the
        // last day of a period shows five lit gems instead of none.
        int litGemCount = Database.CurrentDay % GlobalVariableTable.GetInstance().RefreshMerchandisePeriod;
        if (litGemCount == 0)
        {
            litGemCount = 5;
        }
        for (int i = 0; i < DayLightGem.Count; i++)
        {
            // Sets the starting state of every gem: indices below litGemCount start lit, the rest
            // start dark.
            DayLightGem[i].Init(i < litGemCount);
        }
    }

    // called from the controller button links to update the ui as required
    public void ControllerSupportUpdateUI(bool connected)
    {
    }

    /// <summary>
    /// Sets each building's button from story progress. The dormitory and the training ground share
    /// TRAININGSGROUND_UNLOCKED, and the marketplace waits for FIVE_ADVENTURERS_REACHED. UpdateUI
    /// later overwrites the tavern and memorial buttons with HubSceneIntroductionPlayed, and the
    /// unlock cases in handleEvent enable buttons directly, so whichever of these runs last decides
    /// the state.
    /// </summary>
    public void UpdateLocationButtons()
    {
        BlacksmithLocation.ButtonPart.interactable = Database.StoryPointReached(StoryManager.StoryPoints.BLACKSMITH_UNLOCKED);
        DormitoryLocation.ButtonPart.interactable = Database.StoryPointReached(StoryManager.StoryPoints.TRAININGSGROUND_UNLOCKED);
        TrainingsgroundLocation.ButtonPart.interactable = Database.StoryPointReached(StoryManager.StoryPoints.TRAININGSGROUND_UNLOCKED);
        AlchemistLocation.ButtonPart.interactable = Database.StoryPointReached(StoryManager.StoryPoints.ALCHEMIST_UNLOCKED);
        MarketplaceLocation.ButtonPart.interactable = Database.StoryPointReached(StoryManager.StoryPoints.FIVE_ADVENTURERS_REACHED);
        ChurchLocation.ButtonPart.interactable = Database.StoryPointReached(StoryManager.StoryPoints.CHURCH_UNLOCKED);
        TavernLocation.ButtonPart.interactable = Database.StoryPointReached(StoryManager.StoryPoints.GUILD_INTRODUCTION_DONE);
        MemorialLocation.ButtonPart.interactable = Database.StoryPointReached(StoryManager.StoryPoints.GUILD_INTRODUCTION_DONE);

        ProposalButton.SetActive(Database.ProposalUnlocked);
    }

    /// <summary>
    /// Moves the gems toward the count for CurrentDay. LightGem is called only on gems whose light
    /// alpha is 0, and UnlightGem or RestartLightGem only on gems whose alpha is 1, so repeated
    /// UpdateUI calls on the same day do not re-trigger gems already in the target state.
    /// </summary>
    private void UpdateGemLight()
    {
        int litGemCount = Database.CurrentDay % GlobalVariableTable.GetInstance().RefreshMerchandisePeriod;
        if (litGemCount == 0)
        {
            litGemCount = 5;
        }
        // A count above one means the period is still running, so the first litGemCount gems are
        // lit and the later ones are left as they are. A count of one is the first day of a new
        // period: every lit gem except the first is turned off, and the first gets
        // RestartLightGem. Example with a period of 5: day 11 gives 1, so gems 1 to 4 go dark.
        if (litGemCount > 1)
        {
            for (int i = 0; i < litGemCount; i++)
            {
                if (DayLightGem[i].GemLight.color.a == 0)
                {
                    DayLightGem[i].LightGem();
                }
            }
        }
        else
        {
            for (int i = 0; i < DayLightGem.Count; i++)
            {
                if (DayLightGem[i].GemLight.color.a == 1)
                {
                    if (i > 0)
                    {
                        DayLightGem[i].UnlightGem();
                    }
                    else
                    {
                        DayLightGem[i].RestartLightGem();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Brings every remaining special quest whose requirement now holds into play, announcing each
    /// with NEW_STORYQUEST_AVAILABLE before AddSpecialQuestToList. The loop runs over a copy, so
    /// SpecialQuestsLeft can change inside the loop without breaking the enumeration.
    /// </summary>
    public void UpdateSpecialQuests()
    {
        List<SpecialQuest> tempList = new List<SpecialQuest>();
        tempList.AddRange(Database.SpecialQuestsLeft);
        foreach (SpecialQuest specialQuest in tempList)
        {
            if (specialQuest.ObjectRequirement.DoesStateFulfillRequirements(Database))
            {
                EventManager.triggerEvent(Event.EventTypes.NEW_STORYQUEST_AVAILABLE, new List<InfoObject>() { new InfoObject(InfoObject.InfoTypes.STORYQUEST, specialQuest) });
                Database.AddSpecialQuestToList(specialQuest);
            }
        }
    }

    public bool IsUIBusy()
    {
        return UILocks.Count > 0;
    }

    /// <summary>
    /// Any injury state other than UNINJURED counts as injured.
    /// </summary>
    public List<Character> GetInjuredCharacters()
    {
        return Database.GetRecruitedCharacters().Where(character => character.GetInjuryState() != Character.InjuryStates.UNINJURED).ToList();
    }

    public void OpenAssigmentBoard()
    {
        AssignmentBoardUI.InitWindow();
    }

    /// <summary>
    /// Seeds PossibleHubsceneEvents with a new instance of each event that is not flagged
    /// NotRandomlyTriggerable. GeneratePossibleEvents rolls only from that list, so flagged events
    /// never arise at random.
    /// </summary>
    public void SetInitialHubsceneEvents()
    {
        foreach (HubsceneEvent allHubsceneEvent in Database.MiscDatabase.AllHubsceneEvents)
        {
            if (!allHubsceneEvent.NotRandomlyTriggerable)
            {
                Database.PossibleHubsceneEvents.Add(allHubsceneEvent.GetNewInstance() as HubsceneEvent);
            }
        }
    }

    /// <summary>
    /// Ages the quest board by days, then refills it. The number of random new quests comes from
    /// the configured minimum and maximum and the reputation rank. The mix of difficulties comes
    /// from rank-based weights raised by the recruited characters' levels, and every difficulty
    /// with positive weight is guaranteed at least one quest on the board. A value of 0 or less
    /// returns before anything changes.
    /// </summary>
    public void UpdateQuestList(int days)
    {
        if (days <= 0)
        {
            return;
        }

        float level0Weight = 10;
        float level1Weight = 0;
        float level2Weight = 0;
        float level3Weight = 0;
        float level4Weight = 0;
        float level5Weight = 0;
        float level6Weight = 0;
        float level7Weight = 0;
        float level8Weight = 0;
        float level9Weight = 0;

        // Every quest loses the elapsed days, including ones already at or below zero. The
        // RemoveAll that follows drops only quests that cross from positive to zero or below in
        // this call. A quest at 2 with days 3 goes to -1 and is removed, since -1 + 3 > 0. A quest
        // already at 0 goes to -3 and stays, since -3 + 3 = 0.
        foreach (BaseQuest quest in Database.CurrentAvailableQuests)
        {
            quest.DaysUntilExpired -= days;
        }
        // remove expired quests
        Database.CurrentAvailableQuests.RemoveAll(quest => quest.DaysUntilExpired <= 0 && quest.DaysUntilExpired + days > 0);

        // Lower bound: how many quests are missing to reach the configured minimum, floored at 0.
        // Example: a minimum of 3 with 1 quest on the board gives 2.
        int minQuests = GlobalVariableTable.GetInstance().MinMaxQuestPerQuestGiver.MinValue - Database.CurrentAvailableQuests.Count;
        if (minQuests < 0)
        {
            minQuests = 0;
        }

        // The upper bound is exclusive, because Random.Range with int arguments never returns its
        // maximum. It grows with the reputation rank's enum value and shrinks by the board size
        // plus one. Example: MaxExclValue 5, rank value 2 and a board of 1 give 5 + 2 - 2 = 5, so
        // with the minimum of 2 above the roll yields 2, 3 or 4 new quests.
        int maxQuests = GlobalVariableTable.GetInstance().MinMaxQuestPerQuestGiver.MaxExclValue + (int)UtilityClass.GetReputationRank(Database.Reputation) - (Database.CurrentAvailableQuests.Count + 1);
        if (maxQuests < 0)
        {
            maxQuests = 0;
        }

        // generates between minQuests and maxQuests
        int newQuestAmount = UnityEngine.Random.Range(minQuests, maxQuests);

        // Base weights per difficulty. From RECOGNIZED upward each rank puts 60 on its highest
        // difficulty and 20 and 10 on the two below it; for RECOGNIZED the 10 is the default on
        // difficulty 0. From ACKNOWLEDGED upward difficulty 0 is set to 0. BARELY_KNOWN only adds
        // 20 on difficulty 1, and a rank missing from the switch keeps only difficulty 0 at 10.
        UtilityClass.ReputationRanks rank = UtilityClass.GetReputationRank(Database.Reputation);
        switch (rank)
        {
            case UtilityClass.ReputationRanks.BARELY_KNOWN:
                level1Weight = 20;
                break;
            case UtilityClass.ReputationRanks.RECOGNIZED:
                level1Weight = 20;
                level2Weight = 60;
                break;
            case UtilityClass.ReputationRanks.ACKNOWLEDGED:
                level0Weight = 0;
                level1Weight = 10;
                level2Weight = 20;
                level3Weight = 60;
                break;
            case UtilityClass.ReputationRanks.RESPECTED:
                level0Weight = 0;
                level1Weight = 0;
                level2Weight = 10;
                level3Weight = 20;
                level4Weight = 60;
                break;
            case UtilityClass.ReputationRanks.WELL_KNOWN:
                level0Weight = 0;
                level1Weight = 0;
                level2Weight = 0;
                level3Weight = 10;
                level4Weight = 20;
                level5Weight = 60;
                break;
            case UtilityClass.ReputationRanks.WIDELY_KNOWN:
                level0Weight = 0;
                level1Weight = 0;
                level2Weight = 0;
                level3Weight = 0;
                level4Weight = 10;
                level5Weight = 20;
                level6Weight = 60;
                break;
            case UtilityClass.ReputationRanks.GLORIOUS:
                level0Weight = 0;
                level1Weight = 0;
                level2Weight = 0;
                level3Weight = 0;
                level4Weight = 0;
                level5Weight = 10;
                level6Weight = 20;
                level7Weight = 60;
                break;
            case UtilityClass.ReputationRanks.LEGENDARY:
                level0Weight = 0;
                level1Weight = 0;
                level2Weight = 0;
                level3Weight = 0;
                level4Weight = 0;
                level5Weight = 0;
                level6Weight = 10;
                level7Weight = 20;
                level8Weight = 60;
                break;
            case UtilityClass.ReputationRanks.EXALTED:
                level0Weight = 0;
                level1Weight = 0;
                level2Weight = 0;
                level3Weight = 0;
                level4Weight = 0;
                level5Weight = 0;
                level6Weight = 0;
                level7Weight = 10;
                level8Weight = 20;
                level9Weight = 60;
                break;
        }

        // Each recruited character adds 1 to one band based on level, but only if the rank,
        // compared by enum order, already opens that band. A level-1 character always raises
        // difficulty 0. Levels 2 to 3 raise difficulty 1 only above BARELY_KNOWN, and so on. A
        // character whose band is closed matches no condition and adds nothing. Example at
        // RECOGNIZED with levels 1, 1 and 3: difficulty 0 becomes 12, difficulty 1 becomes 21 and
        // difficulty 2 stays at 60. Difficulty 9 never gets a character bonus.
        foreach (Character character in Database.GetRecruitedCharacters())
        {
            if (character.GetLevel() == 1)
            {
                level0Weight++;
            }
            else if (character.GetLevel() <= 3 && rank > UtilityClass.ReputationRanks.BARELY_KNOWN)
            {
                level1Weight++;
            }
            else if (character.GetLevel() <= 5 && rank > UtilityClass.ReputationRanks.RECOGNIZED)
            {
                level2Weight++;
            }
            else if (character.GetLevel() <= 8 && rank > UtilityClass.ReputationRanks.ACKNOWLEDGED)
            {
                level3Weight++;
            }
            else if (character.GetLevel() <= 11 && rank > UtilityClass.ReputationRanks.RESPECTED)
            {
                level4Weight++;
            }
            else if (character.GetLevel() <= 14 && rank > UtilityClass.ReputationRanks.WELL_KNOWN)
            {
                level5Weight++;
            }
            else if (character.GetLevel() <= 17 && rank > UtilityClass.ReputationRanks.WIDELY_KNOWN)
            {
                level6Weight++;
            }
            else if (character.GetLevel() <= 21 && rank > UtilityClass.ReputationRanks.GLORIOUS)
            {
                level7Weight++;
            }
            else if (character.GetLevel() > 21 && rank > UtilityClass.ReputationRanks.LEGENDARY)
            {
                level8Weight++;
            }
        }

        // Guarantee pass, from difficulty 9 down to 0: for each difficulty with positive weight
        // and no quest of that difficulty on the board, one quest is added from its template if
        // the template exists. These additions come on top of newQuestAmount, and the bounds
        // computed earlier do not count them.
        if (level9Weight > 0)
        {
            if (Database.CurrentAvailableQuests.FirstOrDefault(quest => quest.Difficulty == 9) == null)
            {
                if (Difficulty9Quests != null)
                {
                    Database.CurrentAvailableQuests.Add(Difficulty9Quests.InstantiateARandomQuest(Database));
                }
            }
        }

        if (level8Weight > 0)
        {
            if (Database.CurrentAvailableQuests.FirstOrDefault(quest => quest.Difficulty == 8) == null)
            {
                if (Difficulty8Quests != null)
                {
                    Database.CurrentAvailableQuests.Add(Difficulty8Quests.InstantiateARandomQuest(Database));
                }
            }
        }

        if (level7Weight > 0)
        {
            if (Database.CurrentAvailableQuests.FirstOrDefault(quest => quest.Difficulty == 7) == null)
            {
                if (Difficulty7Quests != null)
                {
                    Database.CurrentAvailableQuests.Add(Difficulty7Quests.InstantiateARandomQuest(Database));
                }
            }
        }

        if (level6Weight > 0)
        {
            if (Database.CurrentAvailableQuests.FirstOrDefault(quest => quest.Difficulty == 6) == null)
            {
                if (Difficulty6Quests != null)
                {
                    Database.CurrentAvailableQuests.Add(Difficulty6Quests.InstantiateARandomQuest(Database));
                }
            }
        }

        if (level5Weight > 0)
        {
            if (Database.CurrentAvailableQuests.FirstOrDefault(quest => quest.Difficulty == 5) == null)
            {
                if (Difficulty5Quests != null)
                {
                    Database.CurrentAvailableQuests.Add(Difficulty5Quests.InstantiateARandomQuest(Database));
                }
            }
        }

        if (level4Weight > 0)
        {
            if (Database.CurrentAvailableQuests.FirstOrDefault(quest => quest.Difficulty == 4) == null)
            {
                if (Difficulty4Quests != null)
                {
                    Database.CurrentAvailableQuests.Add(Difficulty4Quests.InstantiateARandomQuest(Database));
                }
            }
        }

        if (level3Weight > 0)
        {
            if (Database.CurrentAvailableQuests.FirstOrDefault(quest => quest.Difficulty == 3) == null)
            {
                if (Difficulty3Quests != null)
                {
                    Database.CurrentAvailableQuests.Add(Difficulty3Quests.InstantiateARandomQuest(Database));
                }
            }
        }

        if (level2Weight > 0)
        {
            if (Database.CurrentAvailableQuests.FirstOrDefault(quest => quest.Difficulty == 2) == null)
            {
                if (Difficulty2Quests != null)
                {
                    Database.CurrentAvailableQuests.Add(Difficulty2Quests.InstantiateARandomQuest(Database));
                }
            }
        }

        if (level1Weight > 0)
        {
            if (Database.CurrentAvailableQuests.FirstOrDefault(quest => quest.Difficulty == 1) == null)
            {
                if (Difficulty1Quests != null)
                {
                    Database.CurrentAvailableQuests.Add(Difficulty1Quests.InstantiateARandomQuest(Database));
                }
            }
        }

        if (level0Weight > 0)
        {
            if (Database.CurrentAvailableQuests.FirstOrDefault(quest => quest.Difficulty == 0) == null)
            {
                if (Difficulty0Quests != null)
                {
                    Database.CurrentAvailableQuests.Add(Difficulty0Quests.InstantiateARandomQuest(Database));
                }
            }
        }

        // Sum of every weight. With the example weights 12, 21 and 60 it is 93.
        float totalWeight = level0Weight + level1Weight + level2Weight + level3Weight + level4Weight + level5Weight + level6Weight + level7Weight + level8Weight + level9Weight;

        // One entry per difficulty in ascending order; the roll below walks them as consecutive
        // bands of the cumulative weight.
        RollWeight[] rollWeights = new RollWeight[10];
        rollWeights[0] = new RollWeight() { Weight = level0Weight, QuestTemplates = Difficulty0Quests };
        rollWeights[1] = new RollWeight() { Weight = level1Weight, QuestTemplates = Difficulty1Quests };
        rollWeights[2] = new RollWeight() { Weight = level2Weight, QuestTemplates = Difficulty2Quests };
        rollWeights[3] = new RollWeight() { Weight = level3Weight, QuestTemplates = Difficulty3Quests };
        rollWeights[4] = new RollWeight() { Weight = level4Weight, QuestTemplates = Difficulty4Quests };
        rollWeights[5] = new RollWeight() { Weight = level5Weight, QuestTemplates = Difficulty5Quests };
        rollWeights[6] = new RollWeight() { Weight = level6Weight, QuestTemplates = Difficulty6Quests };
        rollWeights[7] = new RollWeight() { Weight = level7Weight, QuestTemplates = Difficulty7Quests };
        rollWeights[8] = new RollWeight() { Weight = level8Weight, QuestTemplates = Difficulty8Quests };
        rollWeights[9] = new RollWeight() { Weight = level9Weight, QuestTemplates = Difficulty9Quests };

        for (int i = 0; i < newQuestAmount; i++)
        {
            BaseQuest newQuest = null;
            // Bands are half-open: with weights 12, 21 and 60, a roll of 15 skips [0,12) and lands
            // in [12,33), which gives a difficulty 1 quest. Zero-weight bands are empty and never
            // match. The float overload of Random.Range can return totalWeight itself, and that
            // roll matches no band.
            float randomResult = UnityEngine.Random.Range(0, totalWeight);
            float weight = 0;
            foreach (RollWeight rollWeight in rollWeights)
            {
                if (weight <= randomResult && randomResult < (rollWeight.Weight + weight))
                {
                    newQuest = rollWeight.QuestTemplates.InstantiateARandomQuest(Database);
                    break;
                }
                weight += rollWeight.Weight;
            }

            // newQuest stays null when no band matched or the chosen template produced no quest.
            // The fallback then adds a quest from the lowest existing template among difficulties
            // 0 to 4, so each pass of the loop adds at most one quest.
            if (newQuest != null)
            {
                Database.CurrentAvailableQuests.Add(newQuest);
                continue;
            }

            // as a backup in case it didn't record a viable difficulty
            if (Difficulty0Quests != null)
            {
                Database.CurrentAvailableQuests.Add(Difficulty0Quests.InstantiateARandomQuest(Database));
                continue;
            }
            if (Difficulty1Quests != null)
            {
                Database.CurrentAvailableQuests.Add(Difficulty1Quests.InstantiateARandomQuest(Database));
                continue;
            }
            if (Difficulty2Quests != null)
            {
                Database.CurrentAvailableQuests.Add(Difficulty2Quests.InstantiateARandomQuest(Database));
                continue;
            }
            if (Difficulty3Quests != null)
            {
                Database.CurrentAvailableQuests.Add(Difficulty3Quests.InstantiateARandomQuest(Database));
                continue;
            }
            if (Difficulty4Quests != null)
            {
                Database.CurrentAvailableQuests.Add(Difficulty4Quests.InstantiateARandomQuest(Database));
                continue;
            }
        }
    }

    /// <summary>
    /// Binds the saved objectives to the UI slots. Slot i shows Database.SideObjectives[i], and
    /// slots past the end of that list are hidden. Side objectives beyond the number of slots are
    /// not shown here.
    /// </summary>
    public void LoadObjectives()
    {
        if (Database.CurrentMainObject != null)
        {
            MainObjective.SetObjective(Database.CurrentMainObject);
        }

        for (int i = 0; i < SideObjectives.Count; i++)
        {
            if (i < Database.SideObjectives.Count)
            {
                SideObjectives[i].gameObject.SetActive(true);
                SideObjectives[i].SetObjective(Database.SideObjectives[i]);
                continue;
            }
            SideObjectives[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the guild effect slots in order and hides the unused ones; effects beyond the number
    /// of slots are not shown. Only when a controller is connected is the overview told whether at
    /// least one effect is displayed.
    /// </summary>
    public void LoadGuildEffects()
    {
        bool atLeastOnePassive = false;
        for (int i = 0; i < GuildEffectUIs.Count; i++)
        {
            if (i < Database.GuildEffects.Count)
            {
                atLeastOnePassive = true;
                GuildEffectUIs[i].SetGuildEffect(Database.GuildEffects[i], TextManager);
                GuildEffectUIs[i].gameObject.SetActive(true);
            }
            else
            {
                GuildEffectUIs[i].gameObject.SetActive(false);
            }
        }

        if (GlobalSceneManager.ControllerInputManager.GetConnectState())
        {
            HubAdventurersOverviewUI.OnGuildEffectsChanged(atLeastOnePassive);
        }
    }

    /// <summary>
    /// Rolls the day's random hub events and queues them on HubsceneEventManager. Characters,
    /// events, relationships and parties are shuffled, so when several could qualify the pick is
    /// random. A character taken by a character, multi-character, party or relationship event
    /// leaves the pool, so later character-based events in the same call pass over them. Guild
    /// events use no character.
    /// </summary>
    public void GeneratePossibleEvents(List<Character> charactersInHub)
    {
        // before adding an event to the list, check if there are characters in the list that can fulfill that. if yes remove from list
        List<Character> charactersNotAddedToAnEvent = new List<Character>();
        charactersNotAddedToAnEvent.AddRange(charactersInHub);
        UtilityClass.Shuffle(ref charactersNotAddedToAnEvent);

        List<HubsceneEvent> possibleHubSceneEvents = new List<HubsceneEvent>();
        possibleHubSceneEvents.AddRange(Database.PossibleHubsceneEvents);
        UtilityClass.Shuffle(ref possibleHubSceneEvents);

        List<AdventurerParty> availableParties = new List<AdventurerParty>();
        List<RelationShip> unaddedRelationships = new List<RelationShip>();
        // relationship
        for (int i = 0; i < charactersInHub.Count; i++)
        {
            // party events will only be generated for characters in the hubscene, so it needs to be calculated here
            if (charactersInHub[i].Party != null)
            {
                // Parties are collected without duplicates, and only from characters in the hub,
                // so party events never pick a party whose members are all away.
                if (!availableParties.Contains(charactersInHub[i].Party))
                {
                    availableParties.Add(charactersInHub[i].Party);
                }
            }

            for (int j = i + 1; j < charactersInHub.Count; j++)
            {
                // Every unordered pair is visited once because j starts after i: four characters
                // give six relationships.
                unaddedRelationships.Add(UtilityClass.GetOrCreateRelationship(charactersInHub[i], charactersInHub[j], Database));
            }
        }

        UtilityClass.Shuffle(ref unaddedRelationships);
        UtilityClass.Shuffle(ref availableParties);

        foreach (var hubsceneEvent in possibleHubSceneEvents)
        {
            // An event on cooldown only counts down in this call and cannot fire; one that reaches
            // 0 here still waits until the next call. Example: an event with cooldown 2 fires at
            // the earliest on the third call.
            if (hubsceneEvent.CurrentCooldown > 0)
            {
                hubsceneEvent.CurrentCooldown--;
                continue;
            }

            // An eligible event fires with probability Chance, and its type decides how
            // participants are picked.
            if (hubsceneEvent.CurrentCooldown == 0 && UtilityClass.RandomChance(hubsceneEvent.Chance))
            {
                switch (hubsceneEvent.GetEventType())
                {
                    case HubsceneEvent.EventTypes.CHARACTER_EVENT:
                        CharacterEvent characterEvent = (hubsceneEvent as CharacterEvent);
                        Character chosenCharacter = null;
                        foreach (Character character in charactersNotAddedToAnEvent)
                        {
                            // Ordinary character events take the first shuffled pool character
                            // that meets the requirements. Events tied to a dead character instead
                            // test each pool character against each entry in DeadCharacters and
                            // take the first fitting pair; breakOut carries that success out of
                            // the inner loop.
                            if (!characterEvent.RelatedToDeadCharacter)
                            {
                                if (characterEvent.DoesCharacterFullfillRequirements(character, Database))
                                {
                                    HubsceneEventManager.AddCharacterEvent(characterEvent, character);
                                    chosenCharacter = character;
                                    break;
                                }
                            }
                            else
                            {
                                bool breakOut = false;
                                foreach (Character deadCharacter in Database.DeadCharacters)
                                {
                                    if (characterEvent.DoesDeadCharacterFullfillRequirements(character, deadCharacter, Database))
                                    {
                                        HubsceneEventManager.AddCharacterEvent(characterEvent, character, deadCharacter);
                                        chosenCharacter = character;
                                        breakOut = true;
                                        break;
                                    }
                                }
                                if (breakOut)
                                {
                                    break;
                                }
                            }
                        }

                        // only remove now so that two conversations cant be added for one character
                        if (chosenCharacter != null)
                        {
                            // Dropping the character's party as well keeps any later party event
                            // from pulling this character into a second event.
                            charactersNotAddedToAnEvent.Remove(chosenCharacter);
                            if (chosenCharacter.Party != null)
                            {
                                availableParties.Remove(chosenCharacter.Party);
                            }
                        }
                        break;
                    case HubsceneEvent.EventTypes.MULTIPLE_CHARACTER_EVENT:
                        MultipleCharacterEvent multipleCharEvent = (hubsceneEvent as MultipleCharacterEvent);
                        // The event needs at least MinRelated qualifying characters. Every
                        // returned character is assigned to it and leaves the pool together with
                        // their party.
                        List<Character> characters = multipleCharEvent.GetCharactersWhoFullfillRequirements(charactersNotAddedToAnEvent, Database);
                        if (characters.Count >= multipleCharEvent.MinRelated)
                        {
                            HubsceneEventManager.AddMultipleCharacterEvent(multipleCharEvent, characters);
                            // only remove now so that two conversations cant be added for one character
                            foreach (Character character in characters)
                            {
                                charactersNotAddedToAnEvent.Remove(character);
                                if (character.Party != null)
                                {
                                    availableParties.Remove(character.Party);
                                }
                            }
                        }
                        break;
                    case HubsceneEvent.EventTypes.ADVENTURERPARTY_EVENT:
                        AdventurerPartyEvent partyEvent = (hubsceneEvent as AdventurerPartyEvent);

                        AdventurerParty choosenParty = null;
                        foreach (AdventurerParty party in availableParties)
                        {
                            // The first shuffled party that meets the requirements gets the event,
                            // and all of its members then leave the character pool.
                            if (partyEvent.RequirementsFullfilled(party))
                            {
                                choosenParty = party;
                                HubsceneEventManager.AddAdventurerPartyEvent(partyEvent, party);
                                break;
                            }
                        }

                        if (choosenParty != null)
                        {
                            // only remove now so that two conversations cant be added for one character
                            availableParties.Remove(choosenParty);
                            // also remove adventurers from pool of possible adventurers in these events
                            foreach (Character character in choosenParty.Members)
                            {
                                charactersNotAddedToAnEvent.Remove(character);
                            }
                        }
                        break;
                    case HubsceneEvent.EventTypes.RELATIONSHIP_EVENT:
                        RelationshipEvent relationshipEvent = (hubsceneEvent as RelationshipEvent);
                        RelationShip chosenRelationship = null;
                        // Relationships are drawn from every pair built from charactersInHub.
                        // After a pick, that relationship and both of its characters leave their
                        // pools.
                        foreach (RelationShip relationship in unaddedRelationships)
                        {
                            if (relationshipEvent.RequirementsFullfilled(relationship))
                            {
                                HubsceneEventManager.AddRelationshipEvent(relationshipEvent, relationship);
                                chosenRelationship = relationship;
                                break;
                            }
                        }
                        // only remove now so that two conversations cant be added for one character
                        if (chosenRelationship != null)
                        {
                            unaddedRelationships.Remove(chosenRelationship);
                            charactersNotAddedToAnEvent.Remove(chosenRelationship.RelatedCharacter1);
                            charactersNotAddedToAnEvent.Remove(chosenRelationship.RelatedCharacter2);
                        }
                        break;
                    case HubsceneEvent.EventTypes.GUILD_EVENT:
                        HubsceneGuildEvent guildEvent = (hubsceneEvent as HubsceneGuildEvent);
                        // Guild events depend only on the guild's state and use no character or
                        // party.
                        if (guildEvent.GuildStateRequirement.DoesStateFulfillRequirements(Database))
                        {
                            HubsceneEventManager.AddGuildEvent(guildEvent);
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// A new game starts with three difficulty-0 quests.
    /// </summary>
    public void SetInitialQuests()
    {
        for (int i = 0; i < 3; i++)
        {
            Database.CurrentAvailableQuests.Add(Difficulty0Quests.InstantiateARandomQuest(Database));
        }
    }

    /// <summary>
    /// Every event dialogue starts open; UpdateEventDialogues promotes each one once its
    /// requirements hold.
    /// </summary>
    public void SetInitialDialogues()
    {
        Database.OpenEventDialogues.AddRange(Database.MiscDatabase.AllEventDialogues);
    }

    /// <summary>
    /// Registers an open state for every assignment, then calls UpdateAssignmentList with 0 days.
    /// States that already qualify become active at once, and the rest have their cooldown counter
    /// lowered by one.
    /// </summary>
    public void SetInitialAssignments()
    {
        foreach (Assignment assignment in Database.MiscDatabase.AllAssignments)
        {
            Database.OpenAssignments.Add(assignment.GetAssignmentState());
        }
        UpdateAssignmentList(0);
    }

    /// <summary>
    /// Creates a map marker under MapTransform for each active assignment. States are forced Active
    /// so the flag matches their presence in ActiveAssignments.
    /// </summary>
    public void LoadAssignmentUIs()
    {
        foreach (Assignment.AssignmentState assignmentState in Database.ActiveAssignments)
        {
            if (!assignmentState.Active)
            {
                assignmentState.Active = true;
            }
            AssignmentUI assignmentUI = Instantiate(AssignmentUIPrefab, MapTransform).GetComponent<AssignmentUI>();
            assignmentUI.SetAssignmentState(assignmentState, this, MapObject);
        }
    }


    /// <summary>
    /// Works in three stages. Open dialogues whose requirements hold become active, and open ones
    /// that ShouldBeRemoved reports are finished. Active dialogues are then checked again: those
    /// still valid are grouped by location and handed to the buildings, and those no longer valid
    /// go back to open. Finally a pending mandatory dialogue is started if the UI is free, or else
    /// the party tutorial may fire.
    /// </summary>
    public void UpdateEventDialogues()
    {
        SideStoryWindowUI.CheckNewSideStoriesAvailable();
        List<EventDialogue> openDialogues = new();
        openDialogues.AddRange(Database.OpenEventDialogues);
        // Iterates a copy because the loop removes entries from OpenEventDialogues.
        foreach (EventDialogue dialogue in openDialogues)
        {
            if (dialogue.RequirementsFullfilled(this))
            {
                Database.OpenEventDialogues.Remove(dialogue);
                Database.ActiveEventDialogues.Add(dialogue);

            }
            else
            {
                if (dialogue.ShouldBeRemoved(Database))
                {
                    Database.OpenEventDialogues.Remove(dialogue);
                    Database.FinishedEventDialogues.Add(dialogue);
                }
            }
        }

        List<EventDialogue> alchemistDialogue = new List<EventDialogue>();
        List<EventDialogue> blacksmithDialogue = new List<EventDialogue>();
        List<EventDialogue> churchDialogue = new List<EventDialogue>();
        List<EventDialogue> marketplaceDialogue = new List<EventDialogue>();
        List<EventDialogue> memorialDialogue = new List<EventDialogue>();
        List<EventDialogue> tavernDialogue = new List<EventDialogue>();
        List<EventDialogue> trainingsgroundsDialogue = new List<EventDialogue>();
        List<EventDialogue> dormitoryDialogue = new List<EventDialogue>();

        List<EventDialogue> activeDialoguesCopy = new List<EventDialogue>();
        activeDialoguesCopy.AddRange(Database.ActiveEventDialogues);
        // Dialogues promoted just above are checked again here with the same requirements, and a
        // dialogue that fails goes back to the open list.
        foreach (EventDialogue activeDialogue in activeDialoguesCopy)
        {
            if (activeDialogue.RequirementsFullfilled(this))
            {
                switch (activeDialogue.Location)
                {
                    case EventDialogue.Locations.ALCHEMIST:
                        alchemistDialogue.Add(activeDialogue);
                        break;
                    case EventDialogue.Locations.BLACKSMITH:
                        blacksmithDialogue.Add(activeDialogue);
                        break;
                    case EventDialogue.Locations.CHURCH:
                        churchDialogue.Add(activeDialogue);
                        break;
                    case EventDialogue.Locations.MARKETPLACE:
                        marketplaceDialogue.Add(activeDialogue);
                        break;
                    case EventDialogue.Locations.MEMORIAL:
                        memorialDialogue.Add(activeDialogue);
                        break;
                    case EventDialogue.Locations.TAVERN:
                        tavernDialogue.Add(activeDialogue);
                        break;
                    case EventDialogue.Locations.TRAININGSGROUND:
                        trainingsgroundsDialogue.Add(activeDialogue);
                        break;
                    case EventDialogue.Locations.MANDATORY:
                        // Among mandatory dialogues the higher Priority wins. A MandatoryDialogue
                        // left over from an earlier call also takes part in the comparison, so a
                        // lower-priority one cannot replace it.
                        if (MandatoryDialogue == null || MandatoryDialogue.Priority < activeDialogue.Priority)
                        {
                            MandatoryDialogue = activeDialogue;
                        }
                        break;
                    case EventDialogue.Locations.DORMITORY:
                        dormitoryDialogue.Add(activeDialogue);
                        break;
                }
                // Assets are loaded only for dialogues that stay active.
                activeDialogue.LoadAssets(GlobalSceneManager);
            }
            else
            {
                Database.ActiveEventDialogues.Remove(activeDialogue);
                Database.OpenEventDialogues.Add(activeDialogue);
            }
        }

        AlchemistLocation.SetEventDialogues(alchemistDialogue);
        BlacksmithLocation.SetEventDialogues(blacksmithDialogue);
        ChurchLocation.SetEventDialogues(churchDialogue);
        DormitoryLocation.SetEventDialogues(dormitoryDialogue);
        MarketplaceLocation.SetEventDialogues(marketplaceDialogue);
        MemorialLocation.SetEventDialogues(memorialDialogue);
        TavernLocation.SetEventDialogues(tavernDialogue);
        TrainingsgroundLocation.SetEventDialogues(trainingsgroundsDialogue);

        // Before assignments are unlocked, the assignment button is hidden.
        AssignmentButton.gameObject.SetActive(Database.AssignmentsUnlocked);

        // Input is locked before the coroutine's one-second wait: controller input by adding this
        // object as a lock, mouse input by hiding and locking the cursor.
        // PlayMandatoryEventDialogue releases the same kind of lock. If the UI is busy,
        // MandatoryDialogue stays set for a later call.
        if (MandatoryDialogue != null && !IsUIBusy())
        {
            if (GlobalSceneManager.ControllerInputManager.GetConnectState())
            {
                GlobalSceneManager.ControllerInputManager.AddLock(gameObject);
            }
            else
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
            StartCoroutine(PlayMandatoryEventDialogue());
        }
        else if (MandatoryDialogue == null && !IsUIBusy() && !Database.PartyTutorialPlayed && Database.PartyUnlocked)
        {
            // The party tutorial fires once: the flag is set before the event is raised, and it
            // only fires when no mandatory dialogue is pending, the UI is free and parties are
            // unlocked.
            Database.PartyTutorialPlayed = true;
            EventManager.triggerEvent(Event.EventTypes.PARTY_TUTORIAL, null);
        }
    }

    /// <summary>
    /// A duplicate object is not added again, so locks do not stack per object.
    /// </summary>
    public void AddUILock(GameObject obj)
    {
        if (!UILocks.Contains(obj))
        {
            UILocks.Add(obj);
        }
    }

    /// <summary>
    /// Removing an object that holds no lock does nothing.
    /// </summary>
    public void RemoveUILock(GameObject obj)
    {
        UILocks.Remove(obj);
    }

    /// <summary>
    /// Releases every lock at once, whichever objects added them.
    /// </summary>
    public void RemoveAllLocks()
    {
        UILocks.Clear();
    }

    /// <summary>
    /// Holds a UI lock for the whole dialogue; it is added here and removed in
    /// HandleOnEndEventDialogue. After the one-second wait it undoes the input lock set by
    /// UpdateEventDialogues, opens the dialogue with this object as handler, and clears
    /// MandatoryDialogue so OnEndTurn works again.
    /// </summary>
    public IEnumerator PlayMandatoryEventDialogue()
    {
        if (MandatoryDialogue != null)
        {
            AddUILock(gameObject);
            yield return new WaitForSeconds(1f);

            if (GlobalSceneManager.ControllerInputManager.GetConnectState())
            {
                GlobalSceneManager.ControllerInputManager.RemoveLock(gameObject);
            }
            else
            {
                // unlock cursor
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }
            DialogueSystem.InitWindow(MandatoryDialogue, this);
            MandatoryDialogue = null;
        }
    }

    /// <summary>
    /// Advances assignments by days in two passes. First, active assignments: assigned ones count
    /// down to completion and unassigned ones count down to expiry. Second, open assignments that
    /// meet their requirements, have no cooldown left and are not active become active. Several
    /// refresh paths call it with 0, which completes no work but still runs the second pass.
    /// </summary>
    public void UpdateAssignmentList(int days)
    {
        List<Assignment.AssignmentState> assignmentsCopy = new List<Assignment.AssignmentState>();
        assignmentsCopy.AddRange(Database.ActiveAssignments);
        foreach (Assignment.AssignmentState assignmentState in assignmentsCopy)
        {
            if (assignmentState.Assigned)
            {
                // Example: an assigned state with 3 left and days 1 drops to 2. When it reaches 0
                // or below, OnAssignmentCompleted decides success and a report is raised.
                assignmentState.CompletionTImeLeft -= days;
                if (assignmentState.CompletionTImeLeft <= 0)
                {
                    bool succeded = assignmentState.OnAssignmentCompleted(this);
                    // trigger report and remove from active
                    AssignmentReport assignmentReport = AssignmentFailedReport.GetNewInstance() as AssignmentReport;
                    if (succeded)
                    {
                        assignmentReport = AssignmentSuccededReport.GetNewInstance() as AssignmentReport;
                    }
                    assignmentReport.AssignmentState = assignmentState.GetAssignmentStateCopy();
                    // ReportImmediately from the assignment definition sets the report's Important
                    // flag.
                    assignmentReport.Important = assignmentState.Assignment.ReportImmediately;

                    InfoObject infoObject = new InfoObject(InfoObject.InfoTypes.REPORT, assignmentReport);
                    EventManager.triggerEvent(Event.EventTypes.REPORT, new List<InfoObject>() { infoObject });

                    Database.ActiveAssignments.Remove(assignmentState);

                    // Repeatable assignments are reset to their definition's completion time,
                    // cooldown and time limit and go back to open. Example with CooldownPeriod 2:
                    // the second pass of this same call lowers it to 1, the next call lowers it to
                    // 0, and the call after that activates it if its requirements hold.
                    if (assignmentState.Assignment.Repeatable)
                    {
                        assignmentState.Active = false;
                        assignmentState.CompletionTImeLeft = assignmentState.Assignment.CompletionTime;
                        assignmentState.CurrentCooldown = assignmentState.Assignment.CooldownPeriod;
                        assignmentState.AssignedCharacters.Clear();
                        assignmentState.InjuredCharacters.Clear();
                        assignmentState.TurnsUntilExpired = assignmentState.Assignment.TimeLimit;
                        assignmentState.GainedItems.Clear();
                        assignmentState.Succeded = false;
                        assignmentState.Assigned = false;
                        Database.OpenAssignments.Add(assignmentState);
                    }
                    else
                    {
                        Database.CompletedAssignments.Add(assignmentState);
                    }

                }
            }
            else
            {
                // Unassigned active assignments expire only when their definition's TimeLimit is
                // above 0; with TimeLimit 0 the counter goes negative and the assignment stays. An
                // expired one leaves ActiveAssignments without being added to any other list.
                assignmentState.TurnsUntilExpired -= days;
                if (assignmentState.TurnsUntilExpired <= 0 && assignmentState.Assignment.TimeLimit > 0)
                {
                    Database.ActiveAssignments.Remove(assignmentState);
                }
            }
        }

        List<Assignment.AssignmentState> openAssignmentsCopy = new List<Assignment.AssignmentState>();
        openAssignmentsCopy.AddRange(Database.OpenAssignments);
        foreach (Assignment.AssignmentState assignmentState in openAssignmentsCopy)
        {
            // Cooldown drops by one per call, whatever the days, including calls made with 0. It
            // also drops for states whose requirements fail, so CurrentCooldown can go below 0 and
            // such a state activates as soon as its requirements hold.
            if (assignmentState.Assignment.RequirementsFullfilled(this) && assignmentState.CurrentCooldown <= 0 && !assignmentState.Active)
            {
                Database.OpenAssignments.Remove(assignmentState);
                assignmentState.Active = true;
                // The state is reset before it joins ActiveAssignments.
                assignmentState.ResetState();
                Database.ActiveAssignments.Add(assignmentState);
            }
            else
            {
                assignmentState.CurrentCooldown--;
            }
        }
    }

    /// <summary>
    /// Invalidates the guild upgrade cache on every call, even when no research runs. Example:
    /// ResearchLength 2 with days 1 becomes 1; the next day it reaches 0, HandleOutCome runs,
    /// PROPOSAL_COMPLETETED is raised with the finished research, and CurrentResearch becomes null.
    /// </summary>
    public void UpdateResearch(int days)
    {
        InvalidateGuildUpgradeCache();

        if (Database.CurrentResearch != null)
        {
            Database.CurrentResearch.ResearchLength -= days;
            if (Database.CurrentResearch.ResearchLength <= 0)
            {
                Database.CurrentResearch.HandleOutCome(this);
                EventManager.triggerEvent(Event.EventTypes.PROPOSAL_COMPLETETED, new List<InfoObject>() { new InfoObject(InfoObject.InfoTypes.GUILD_PROPOSAL, Database.CurrentResearch) });
                Database.CurrentResearch = null;
            }
        }
    }

    public List<BaseQuest> GetAvailableQuests()
    {
        return Database.CurrentAvailableQuests;
    }

    public void AddParty(AdventurerParty adventurerParty)
    {
        Database.AdventurerParties.Add(adventurerParty);
    }

    /// <summary>
    /// Finds the training by character ID rather than by reference, and clears the character's
    /// CurrentClassTraining even when no training entry was found.
    /// </summary>
    public void RemoveCharacterFromRetraining(Character character)
    {
        Database.ClassTraining classTraining = Database.ClassTrainings.FirstOrDefault(training => training.Character.GetID() == character.GetID());
        if (classTraining != null)
        {
            Database.ClassTrainings.Remove(classTraining);
        }
        character.CurrentClassTraining = null;
    }

    public List<BaseSkill> GetLearnableSkills()
    {
        return null;
    }

    public List<CharacterClass> GetRetrainableClasses()
    {
        return null;
    }

    /// <summary>
    /// Only characters in state NORMAL count as free; retraining, on-assignment, tavern and other
    /// states are left out.
    /// </summary>
    public List<Character> GetAllFreeCharacters()
    {
        return Database.GetRecruitedCharacters().Where(character => character.GetCurrentCharacterState() == Character.CharacterStates.NORMAL).ToList();
    }

    /// <summary>
    /// Fixed gold price per skill tier; a tier not listed returns 0.
    /// </summary>
    public int GetSkillLearnCost(BaseSkill baseSkill)
    {
        int goldCost = 0;
        switch (baseSkill.Tier)
        {
            case UtilityClass.Tiers.COMMON:
                goldCost = 100;
                break;
            case UtilityClass.Tiers.UNCOMMON:
                goldCost = 300;
                break;
            case UtilityClass.Tiers.RARE:
                goldCost = 500;
                break;
            case UtilityClass.Tiers.EPIC:
                goldCost = 800;
                break;
            case UtilityClass.Tiers.LEGENDARY:
                goldCost = 1500;
                break;
            case UtilityClass.Tiers.DIVINE:
                goldCost = 2500;
                break;
        }

        return goldCost;
    }

    /// <summary>
    /// Class prices by tier; DIVINE and any other tier not listed cost 0.
    /// </summary>
    public int GetClassLearnCost(CharacterClass characterClass)
    {
        int goldCost = 0;
        switch (characterClass.Tier)
        {
            case UtilityClass.Tiers.COMMON:
                goldCost = 300;
                break;
            case UtilityClass.Tiers.UNCOMMON:
                goldCost = 800;
                break;
            case UtilityClass.Tiers.RARE:
                goldCost = 1000;
                break;
            case UtilityClass.Tiers.EPIC:
                goldCost = 1500;
                break;
            case UtilityClass.Tiers.LEGENDARY:
                goldCost = 2000;
                break;
        }
        return goldCost;
    }

    /// <summary>
    /// Every class takes the same global retrain duration; the argument is not read.
    /// </summary>
    public int GetRetrainDuration(CharacterClass characterClass)
    {
        return GlobalVariableTable.GetInstance().ClassRetrainDuration;
    }

    /// <summary>
    /// Takes the base rest factor, adds 999 for characters in FORCED_HEALING, then doubles the
    /// result if the medical supplies guild effect is present. Example with a factor of 10: 10, or
    /// 20 with the effect, and 1009 or 2018 under forced healing.
    /// </summary>
    public float GetHealingRate(Character character)
    {
        float healingFactor = Database.RestHealingFactor;
        if (character.GetCurrentCharacterState() == Character.CharacterStates.FORCED_HEALING)
        {
            healingFactor += 999f;
        }

        if (Database.HasGuildEffect(GeneralIDListClass.GE_MedicalSupplies))
        {
            healingFactor *= 2;
        }
        return healingFactor;
    }

    /// <summary>
    /// Handles every event type registered in Init; types without a case are ignored. Cases that
    /// read payloads take only InfoObjects of the expected InfoType and skip the rest.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        switch (eventType)
        {
            case Event.EventTypes.EQUIP_ITEM:
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.ITEM)
                    {
                        ItemStack item = (ItemStack)infoObject.infoObject;
                        // Equipping takes one item from the guild inventory. Skill and class books
                        // play the reading sound instead of the equip sound.
                        RemoveItem(item, 1);
                        switch (item.BaseItem.GetItemType())
                        {
                            case BaseItem.ItemTypes.SKILLBOOK:
                                GlobalSoundManager.PlayReadBookSound();
                                break;
                            case BaseItem.ItemTypes.CLASSBOOK:
                                GlobalSoundManager.PlayReadBookSound();
                                break;
                            default:
                                GlobalSoundManager.PlayEquipSound();
                                break;
                        }
                    }
                }
                break;
            case Event.EventTypes.UNEQUIP_ITEM:
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.ITEM)
                    {
                        ItemStack itemStack = (ItemStack)infoObject.infoObject;
                        // An unequipped stack goes back into the inventory as a whole stack, while
                        // OnItemAdded is told of 1 item. The equip sound plays once per event, not
                        // once per item.
                        Database.GuildInventory.Add(itemStack);
                        Database.OnItemAdded(itemStack.BaseItem, 1);
                    }
                }
                GlobalSoundManager.PlayEquipSound();
                break;
            case Event.EventTypes.UPDATE_UI:
                UpdateUI();
                break;
            case Event.EventTypes.UPDATE_ASSIGNMENTS:
                UpdateAssignmentList(0);
                break;
            case Event.EventTypes.UPDATE_LANGUAGE:
                UpdateText();
                break;
            case Event.EventTypes.RELATIONSHIP_CHANGE_ADDED:
                // Creates the day's relationship report on first use and appends a new instance of
                // each change; ProgressDays sends the report and clears it.
                if (RelationshipReportInstance == null)
                {
                    RelationshipReportInstance = RelationshipReport.GetNewInstance() as RelationshipReport;
                }
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.RELATIONSHIP_CHANGE)
                    {
                        RelationShipChange relationshipChange = infoObject.infoObject as RelationShipChange;
                        RelationshipReportInstance.RelationShipChanges.Add(relationshipChange.GetNewInstance() as RelationShipChange);
                    }
                }
                break;
            case Event.EventTypes.TRAINER_UNLOCKED:
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.TRAINER)
                    {
                        Trainer trainer = infoObject.infoObject as Trainer;
                        HubEffectScreenUI.TriggerTrainerUnlocked(trainer, TextManager, Database);
                    }
                }
                break;
            case Event.EventTypes.CHARACTER_UNLOCKED:
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.CHARACTER1)
                    {
                        Character character = infoObject.infoObject as Character;
                        HubEffectScreenUI.TriggerCharacterUnlocked(character, TextManager);
                    }
                }
                break;
            case Event.EventTypes.END_DEMO:
                // The story point is recorded first, and the end-of-demo box opens one second
                // later through Invoke.
                Database.OnStoryPointReached(StoryManager.StoryPoints.DEMO_DONE);
                Invoke(nameof(EndDemo), 1f);
                break;
            case Event.EventTypes.ASSIGNMENT_TUTORIAL_DONE:
                // The new-button glow goes on the controller button when a controller is connected
                // and on the mouse button otherwise.
                if (GlobalSceneManager.ControllerInputManager.GetConnectState())
                {
                    ControllerAssignmentNewButtonGlow.SetActive(true);
                }
                else
                {
                    AssignmentButtonNewButtonGlow.SetActive(true);
                }
                break;
            case Event.EventTypes.QUEST_TUTORIAL_DONE:
                if (GlobalSceneManager.ControllerInputManager.GetConnectState())
                {
                    ControllerQuestsNewButtonGlow.SetActive(true);
                    // When a controller is connected, the quest tutorial also stops controller
                    // input on the location window.
                    HubAdventurersOverviewUI.LocationControllerInputWindow.StopControllerInput();
                }
                else
                {
                    QuestButtonNewButtonGlow.SetActive(true);
                }
                break;
            case Event.EventTypes.FIOLA_GREETING_DONE:
                // Story dialogue events unlock a building directly and light its new-button glow,
                // without waiting for UpdateLocationButtons.
                TavernLocation.ButtonPart.interactable = true;
                TavernNewButtonGlow.SetActive(true);
                break;
            case Event.EventTypes.FIOLA_PREPARING_DIALOGUE_DONE:
                MarketplaceLocation.ButtonPart.interactable = true;
                MarketplaceNewButtonGlow.SetActive(true);
                break;
            case Event.EventTypes.BLACKSMITH_UNLOCKED:
                BlacksmithLocation.ButtonPart.interactable = true;
                BlacksmithNewButtonGlow.SetActive(true);
                break;
            case Event.EventTypes.TRAININGSGROUND_UNLOCKED:
                // The training ground unlock also enables the dormitory, matching
                // UpdateLocationButtons, but only the training ground gets a glow.
                TrainingsgroundLocation.ButtonPart.interactable = true;
                DormitoryLocation.ButtonPart.interactable = true;
                TrainingsgroundNewButtonGlow.SetActive(true);
                break;
            case Event.EventTypes.ALCHEMIST_UNLOCKED:
                AlchemistLocation.ButtonPart.interactable = true;
                AlchemistNewButtonGlow.SetActive(true);
                break;
            case Event.EventTypes.CHURCH_UNLOCKED:
                ChurchLocation.ButtonPart.interactable = true;
                ChurchNewButtonGlow.SetActive(true);
                break;
            case Event.EventTypes.PROPOSAL_TUTORIAL_DONE:
                UnlockProposals();
                break;
            case Event.EventTypes.UPDATE_MAXLEVEL_UI:
                // The level cap label is shown only under a difficulty setting with LevelCap, and
                // it shows the maximum level for the current reputation rank.
                LevelCapObject.SetActive(Database.CurrentDifficultySetting.LevelCap);
                if (LevelCapObject.activeSelf)
                {
                    LevelCapText.text = UtilityClass.GetLocalizedStringTextWithVariables(LevelCapGameTextKey, LevelCapGameText, new List<VariableReplacer>() { new VariableReplacer("#LEVEL_CAP", GlobalVariableTable.GetInstance().GetMaxLevelForReputationRank(UtilityClass.GetReputationRank(Database.Reputation)).ToString()) });
                }
                break;
            case Event.EventTypes.UPDATE_ENEMYSTRENGTH_UI:
                UpdateEnemyStrengthGrowthUI();
                break;
        }
    }

    /// <summary>
    /// Shows the proposal button and stores ProposalUnlocked, so UpdateLocationButtons and
    /// ProgressDays keep it shown afterwards. With a controller, the glow goes on the controller
    /// button and the button links are refreshed.
    /// </summary>
    private void UnlockProposals()
    {
        ProposalButton.SetActive(true);
        Database.ProposalUnlocked = true;

        if (GlobalSceneManager.ControllerInputManager.GetConnectState())
        {
            ControllerProposalNewButtonGlow.SetActive(true);
            ControllerButtonLinkGroup.UpdateUI();
        }
        else
        {
            ProposalNewButtonGlow.SetActive(true);
        }
    }

    /// <summary>
    /// Opens the end-of-demo box with a single return-to-main-menu option. It sets END_DEMO so
    /// HandleOption reads index 0 as a return to the menu.
    /// </summary>
    private void EndDemo()
    {
        CurrentMessageState = MessageStates.END_DEMO;
        MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(EndDemoTitleGameTextKey, EndDemoTitleGameText), EndDemoImage, UtilityClass.GetLocalizedStringTextWithVariables(EndDemoDescriptionGameTextKey, EndDemoDescriptionGameText), new List<string> { UtilityClass.GetLocalizedStringTextWithVariables(EndDemoReturnToMainMenuGameTextKey, EndDemoReturnToMainMenuGameText) }, this);
    }

    /// <summary>
    /// Characters already recruited are ignored, so a repeated call changes no list and plays no
    /// sound. A new recruit leaves CurrentlyAvailableRecruits, UPDATE_UI is raised for the
    /// listeners, and this hub also redraws directly.
    /// </summary>
    public void RecruitCharacter(Character character)
    {
        if (!Database.GetRecruitedCharacters().Contains(character))
        {
            Database.CurrentlyAvailableRecruits.Remove(character);
            Database.RecruitCharacter(character);

            GlobalSoundManager.PlayPurchaseSound();
            EventManager.triggerEvent(Event.EventTypes.UPDATE_UI);
            UpdateUI();
        }
    }

    /// <summary>
    /// Sum of the recruited characters' wages. OnNewWeek charges it, UpdateUI shows it beside the
    /// gold, and OnEndTurn compares gold against it.
    /// </summary>
    public int GetTotalExpenses()
    {
        int totalWages = 0;
        foreach (Character character in Database.GetRecruitedCharacters())
        {
            totalWages += character.GetWage();
        }
        return totalWages;
    }

    /// <summary>
    /// The enemy strength bar is shown only when the difficulty setting has LevelGrowthOverTime.
    /// The fill is the position inside the current growth period.
    /// </summary>
    private void UpdateEnemyStrengthGrowthUI()
    {
        EnemyStrengthModifierObject.SetActive(Database.CurrentDifficultySetting.LevelGrowthOverTime);
        if (EnemyStrengthModifierObject.activeSelf)
        {
            // While the bar shows, the report board's top edge moves down 45 units; when the bar
            // is hidden the edge goes back to 0.
            ReportBoardUI.RectTransform.offsetMax = new Vector2(ReportBoardUI.RectTransform.offsetMax.x, -45);
            EnemyStrengthText.text = UtilityClass.GetLocalizedStringTextWithVariables(EnemyStrengthGameTextKey, EnemyStrengthGameText, new List<VariableReplacer>() { new VariableReplacer("#LEVEL", UtilityClass.GetDifficultyLevelModifier(Database).ToString()) });
            // C# remainder keeps the sign of the dividend, so days before StartDay give a negative
            // period and an empty bar. Example: StartDay 10 and DayPeriod 7 give (20 - 10) % 7 = 3
            // on day 20, a fill of 3/7 ≈ 0.43; on day 5, (5 - 10) % 7 = -5, so the fill is 0.
            int currentPeriod = (Database.CurrentDay - Database.CurrentDifficultySetting.LevelGrowth.StartDay) % Database.CurrentDifficultySetting.LevelGrowth.DayPeriod;
            if (currentPeriod >= 0)
            {
                EnemyStrengthBar.fillAmount = (float)currentPeriod / (float)Database.CurrentDifficultySetting.LevelGrowth.DayPeriod;
            }
            else
            {
                EnemyStrengthBar.fillAmount = 0;
            }
        }
        else
        {
            ReportBoardUI.RectTransform.offsetMax = new Vector2(ReportBoardUI.RectTransform.offsetMax.x, 0);
        }
    }

    /// <summary>
    /// Rewrites language-dependent texts after UPDATE_LANGUAGE. Hidden enemy strength, level cap
    /// and side objective elements are skipped, and hints and the reputation meter are refreshed at
    /// the end.
    /// </summary>
    public void UpdateText()
    {
        if (EnemyStrengthModifierObject.activeSelf)
        {
            EnemyStrengthText.text = UtilityClass.GetLocalizedStringTextWithVariables(EnemyStrengthGameTextKey, EnemyStrengthGameText, new List<VariableReplacer>() { new VariableReplacer("#LEVEL", UtilityClass.GetDifficultyLevelModifier(Database).ToString()) });
        }
        CurrentDayText.text = DayText.GetText(TextManager.CurrentLanguage, new List<VariableReplacer> { new VariableReplacer("#DAYS", Database.CurrentDay.ToString()) });
        if (LevelCapObject.activeSelf)
        {
            LevelCapText.text = UtilityClass.GetLocalizedStringTextWithVariables(LevelCapGameTextKey, LevelCapGameText, new List<VariableReplacer>() { new VariableReplacer("#LEVEL_CAP", GlobalVariableTable.GetInstance().GetMaxLevelForReputationRank(UtilityClass.GetReputationRank(Database.Reputation)).ToString()) });
        }
        MainObjective.UpdateText();
        foreach (ObjectiveUI objective in SideObjectives)
        {
            if (objective.gameObject.activeSelf)
            {
                objective.UpdateText();
            }
        }
        GuildUpgradeWindowUI.UpdateText();
        HintsUI.CheckHints();
        ReputationMeterUI.UpdateUI();
    }

    /// <summary>
    /// Debug only: when Database.Debugging is on, holding left Control and releasing Space grants
    /// 1000 gold with a sound.
    /// </summary>
    private void Update()
    {
        if (Database != null && Database.Debugging)
        {
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyUp(KeyCode.Space))
            {
                GlobalSoundManager.PlayEffectSound(GlobalSoundManager.MoraleGainSound);
                AddGold(1000);
            }
        }
    }

    /// <summary>
    /// Full hub redraw, called after most state changes. It renders gold and the gold change popup,
    /// day text and gems, the assignment counter, building buttons, reputation, level cap, enemy
    /// strength, proposal state, adventurers, end-turn and quest buttons, guild effects and
    /// controller links.
    /// </summary>
    public void UpdateUI()
    {
        string goldChangeString = "";
        int expenses = GetTotalExpenses();
        if (expenses > 0)
        {
            // Wages are shown in red after the gold. Example: 500 gold with 120 in expenses gives
            // "500<color=red>(-120)</color>". With no expenses, only the number is shown.
            goldChangeString = "<color=red>(-" + expenses.ToString() + ")</color>";
        }
        GoldText.text = Database.Gold.ToString() + goldChangeString;

        // The popup appears only when gold differs from the last displayed amount.
        // PreviousGoldAmount is updated at the end, so the same change is not animated again on
        // the next redraw.
        if (Database.PreviousGoldAmount != Database.Gold)
        {
            int difference = Database.Gold - Database.PreviousGoldAmount;
            string color = "red";
            string sign = "";
            if (difference > 0)
            {
                color = "green";
                sign = "+";
            }
            // Any running popup tween is cancelled and the text is reset to invisible at the
            // origin before a new tween starts, so quick changes do not overlap.
            LeanTween.cancel(GoldChangeText.gameObject);
            GoldChangeText.text = "<color=" + color + ">" + sign + difference;
            GoldChangeText.alpha = 0;
            GoldChangeText.rectTransform.anchoredPosition = Vector2.zero;
            // move up while gradually appearing and then vanish after a second
            LeanTween.value(GoldChangeText.gameObject, -1, 1, 1).setOnUpdate((float value) =>
            {
                // The tween value runs from -1 to 1 over one second. Alpha, 1 - |value|, rises
                // from 0 to full at the midpoint and falls back to 0, while the y offset, 12.5 ×
                // (1 + value), climbs from 0 to 25.
                GoldChangeText.alpha = 1 - Mathf.Abs(value);
                GoldChangeText.rectTransform.anchoredPosition = new Vector2(0, 12.5f * (1 + value));
            });

            Database.PreviousGoldAmount = Database.Gold;
        }

        CurrentDayText.text = DayText.GetText(TextManager.CurrentLanguage, new List<VariableReplacer> { new VariableReplacer("#DAYS", Database.CurrentDay.ToString()) });
        UpdateGemLight();
        // Counts only active assignments that nobody is assigned to yet.
        AssignmentCounterText.text = Database.ActiveAssignments.Where(assignment => !assignment.Assigned).ToList().Count.ToString();
        // Overrides the tavern and memorial states set by UpdateLocationButtons or handleEvent.
        TavernLocation.ButtonPart.interactable = Database.HubSceneIntroductionPlayed;
        MemorialLocation.ButtonPart.interactable = Database.HubSceneIntroductionPlayed;

        ReputationMeterUI.UpdateUI();

        LevelCapObject.SetActive(Database.CurrentDifficultySetting.LevelCap);
        if (LevelCapObject.activeSelf)
        {
            LevelCapText.text = UtilityClass.GetLocalizedStringTextWithVariables(LevelCapGameTextKey, LevelCapGameText, new List<VariableReplacer>() { new VariableReplacer("#LEVEL_CAP", GlobalVariableTable.GetInstance().GetMaxLevelForReputationRank(UtilityClass.GetReputationRank(Database.Reputation)).ToString()) });
        }
        UpdateEnemyStrengthGrowthUI();

        // With no research running, the attention icon shows when upgrades remain. During
        // research, the counter shows the days left instead.
        if (Database.CurrentResearch == null)
        {
            ProposalCounter.SetActive(false);
            ProposalAttentionIcon.SetActive(GuildUpgradeWindowUI.GuildUpgradeLeft());
        }
        else
        {
            ProposalAttentionIcon.SetActive(false);
            ProposalCounter.SetActive(true);
            ProposalCounterText.text = Database.CurrentResearch.ResearchLength.ToString();
        }

        HubAdventurersOverviewUI.LoadCharacters();
        // EndTurnEnabled also sets the end-turn tooltip as a side effect.
        EndTurnButton.interactable = EndTurnEnabled();
        QuestButton.interactable = QuestButtonEnabled();
        LoadGuildEffects();
        ControllerButtonLinkGroup.UpdateUI();
    }

    public void InvalidateGuildUpgradeCache()
    {
        GuildUpgradeWindowUI.InvalidateCache();
    }

    /// <summary>
    /// Quests are blocked while any event dialogue is active, or while the current main objective
    /// reports that it blocks the quest button.
    /// </summary>
    public bool QuestButtonEnabled()
    {
        if (Database.ActiveEventDialogues.Count > 0)
        {
            return false;
        }

        if (Database.CurrentMainObject != null && Database.CurrentMainObject.IsPreventingQuestButton())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Handles three cases. With no objective in the UI or the database, the next main objective is
    /// pulled if any remain. If the UI already shows the database's current objective, completion
    /// is checked before failure and the matching UI effect is triggered. Otherwise the database
    /// has moved to another objective and the UI switches to it. Sub-goals are checked in every
    /// case.
    /// </summary>
    public void UpdateMainObjective()
    {
        if (MainObjective.Objective == null && Database.CurrentMainObject == null)
        {
            if (Database.MainObjectivesLeft.Count > 0)
            {
                Database.FindNextMainObjective();
                MainObjective.ChangeObjective(Database.CurrentMainObject);
            }
        }
        else
        {
            if (MainObjective.Objective == Database.CurrentMainObject)
            {
                if (MainObjective.Objective.IsCompleted())
                {
                    MainObjective.TriggerCompletedObjective();
                }
                else if (MainObjective.Objective.ObjectiveFailed())
                {
                    MainObjective.TriggerFailedObjective();
                }
            }
            else
            {
                MainObjective.ChangeObjective(Database.CurrentMainObject);
            }
        }

        MainObjective.CheckSubGoals();
    }

    /// <summary>
    /// Durations above 0 drop by one per call, not per day, and effects that land on exactly 0 are
    /// removed. An effect with a negative RemainingDuration is never lowered or removed. Example: 2
    /// becomes 1 and stays; on the next call 1 becomes 0 and the effect is removed.
    /// </summary>
    public void UpdateGuildEffects()
    {
        foreach (GuildEffect guildEffect in Database.GuildEffects)
        {
            if (guildEffect.RemainingDuration > 0)
            {
                guildEffect.RemainingDuration--;
            }
        }
        Database.GuildEffects.RemoveAll((guildEffect) => guildEffect.RemainingDuration == 0);
    }

    /// <summary>
    /// Refreshes the side objective slots in three passes: shown objectives get their completion or
    /// failure triggered and empty slots are hidden, objectives without a UI are placed in free
    /// slots, and every slot checks its sub-goals before the layout is rebuilt.
    /// </summary>
    public void UpdateSideObjectives()
    {
        foreach (ObjectiveUI sideObjective in SideObjectives)
        {
            if (sideObjective.Objective != null)
            {
                if (sideObjective.Objective.IsCompleted())
                {
                    sideObjective.TriggerCompletedObjective();
                }
                else if (sideObjective.Objective.ObjectiveFailed())
                {
                    sideObjective.TriggerFailedObjective();
                }
            }
            else
            {
                sideObjective.gameObject.SetActive(false);
            }
        }

        foreach (GameObjective sideObjective in Database.SideObjectives)
        {
            // An objective without a UI takes the first hidden slot. If no slot is hidden, it
            // stays unshown until a later call finds a free one.
            if (sideObjective.GetObjectiveUI() == null)
            {
                foreach (ObjectiveUI objectiveSlot in SideObjectives)
                {
                    if (!objectiveSlot.gameObject.activeSelf)
                    {
                        objectiveSlot.gameObject.SetActive(true);
                        objectiveSlot.ChangeObjective(sideObjective);
                        break;
                    }
                }
            }
        }

        foreach (ObjectiveUI sideObjective in SideObjectives)
        {
            sideObjective.CheckSubGoals();
        }
        // Rebuilds the layout after sub-goal changes so the side objective lists resize.
        ForceLayoutRefreshSideObjectiveSubObjectives.RefreshLayout();
    }

    /// <summary>
    /// Objective checks wait while a dialogue or location window is open, which can trigger
    /// objective effects on top of it; the UI redraw always runs.
    /// </summary>
    public void UpdateObjectives()
    {
        if (!DialogueSystem.gameObject.activeSelf && !LocationOpen)
        {
            UpdateMainObjective();
            UpdateSideObjectives();
        }
        UpdateUI();
    }

    /// <summary>
    /// Returns the stack that Database.AddGuildItem reports, which BuyItem passes back to its
    /// caller.
    /// </summary>
    public ItemStack AddItem(BaseItem baseItem, int amount)
    {
        return Database.AddGuildItem(baseItem, amount);
    }

    /// <summary>
    /// Collects gems that fit the requested equipment type. The type check is exact, so subclasses
    /// of EnhancementGem are not matched. Asking for ACCESSOIR accepts every gem. Each match is
    /// added as GetNewInstance() of its stack.
    /// </summary>
    public List<ItemStack> GetEnhancementGems(EnhancementGem.EnhancementTypes enhancementType)
    {
        List<ItemStack> validItems = new List<ItemStack>();

        foreach (ItemStack itemStack in Database.GuildInventory)
        {
            if (itemStack.BaseItem.GetType() == typeof(EnhancementGem))
            {
                if ((itemStack.BaseItem as EnhancementGem).EnhancableEquipment.Contains(enhancementType) || enhancementType == EnhancementGem.EnhancementTypes.ACCESSOIR)
                {
                    validItems.Add(itemStack.GetNewInstance());
                }
            }
        }
        return validItems;
    }

    /// <summary>
    /// Gathers equipment with enhancement slots from the guild inventory and from the four gear
    /// slots of every recruited character, then keeps what matches filter.
    /// </summary>
    public List<EnhancementWindowUI.EnhancableEquipment> GetEnhancableEquipments(int filter)
    {
        List<EnhancementWindowUI.EnhancableEquipment> allEnhancableEquipment = new List<EnhancementWindowUI.EnhancableEquipment>();

        foreach (ItemStack itemStack in Database.GuildInventory)
        {
            if (itemStack.BaseItem.GetItemType() == BaseItem.ItemTypes.ACCESSOIR || itemStack.BaseItem.GetItemType() == BaseItem.ItemTypes.ARMOR || itemStack.BaseItem.GetItemType() == BaseItem.ItemTypes.WEAPON)
            {
                BaseEquipment item = itemStack.BaseItem as BaseEquipment;
                if (item.HasEnhancementSlots())
                {
                    EnhancementWindowUI.EnhancableEquipment enhancableEquipment = new EnhancementWindowUI.EnhancableEquipment
                    {
                        BaseEquipment = item,
                        TextManager = TextManager
                    };
                    allEnhancableEquipment.Add(enhancableEquipment);
                }
            }

        }
        // Equipped items carry their wearer in Character; inventory items leave it unset.
        foreach (Character character in Database.GetRecruitedCharacters())
        {
            if (character.EquippedWeapon != null && character.EquippedWeapon.HasEnhancementSlots())
            {
                EnhancementWindowUI.EnhancableEquipment enhancableEquipment = new EnhancementWindowUI.EnhancableEquipment
                {
                    BaseEquipment = character.EquippedWeapon,
                    Character = character,
                    TextManager = TextManager
                };
                allEnhancableEquipment.Add(enhancableEquipment);
            }
            if (character.EquippedArmor != null && character.EquippedArmor.HasEnhancementSlots())
            {
                EnhancementWindowUI.EnhancableEquipment enhancableEquipment = new EnhancementWindowUI.EnhancableEquipment
                {
                    BaseEquipment = character.EquippedArmor,
                    Character = character,
                    TextManager = TextManager
                };
                allEnhancableEquipment.Add(enhancableEquipment);
            }
            if (character.Accessoir1 != null && character.Accessoir1.HasEnhancementSlots())
            {
                EnhancementWindowUI.EnhancableEquipment enhancableEquipment = new EnhancementWindowUI.EnhancableEquipment
                {
                    BaseEquipment = character.Accessoir1,
                    Character = character,
                    TextManager = TextManager
                };
                allEnhancableEquipment.Add(enhancableEquipment);
            }
            if (character.Accessoir2 != null && character.Accessoir2.HasEnhancementSlots())
            {
                EnhancementWindowUI.EnhancableEquipment enhancableEquipment = new EnhancementWindowUI.EnhancableEquipment
                {
                    BaseEquipment = character.Accessoir2,
                    Character = character,
                    TextManager = TextManager
                };
                allEnhancableEquipment.Add(enhancableEquipment);
            }
        }

        List<EnhancementWindowUI.EnhancableEquipment> equipmentGivenFilter = new List<EnhancementWindowUI.EnhancableEquipment>();
        foreach (EnhancementWindowUI.EnhancableEquipment enhancableEquipment in allEnhancableEquipment)
        {
            // Filter codes: 0 keeps everything; 1 to 5 keep weapons that are bow, fists,
            // greatsword, daggers or staff; 6 to 8 keep heavy, medium or light armor; 9 keeps
            // accessories. Any other value matches no case and keeps everything. Each continue
            // skips to the next equipment in the foreach, while an inner break only leaves the
            // inner switch.
            switch (filter)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    if (enhancableEquipment.BaseEquipment.GetItemType() != BaseItem.ItemTypes.WEAPON)
                    {
                        continue;
                    }
                    BaseWeapon baseWeapon = enhancableEquipment.BaseEquipment as BaseWeapon;
                    switch (filter)
                    {
                        case 1:
                            if (baseWeapon.WeaponType != BaseWeapon.WeaponTypes.BOW)
                            {
                                continue;
                            }
                            break;
                        case 2:
                            if (baseWeapon.WeaponType != BaseWeapon.WeaponTypes.FISTS)
                            {
                                continue;
                            }
                            break;
                        case 3:
                            if (baseWeapon.WeaponType != BaseWeapon.WeaponTypes.GREATSWORD)
                            {
                                continue;
                            }
                            break;
                        case 4:
                            if (baseWeapon.WeaponType != BaseWeapon.WeaponTypes.DAGGERS)
                            {
                                continue;
                            }
                            break;
                        case 5:
                            if (baseWeapon.WeaponType != BaseWeapon.WeaponTypes.STAFF)
                            {
                                continue;
                            }
                            break;
                    }
                    break;
                case 6:
                case 7:
                case 8:
                    if (enhancableEquipment.BaseEquipment.GetItemType() != BaseItem.ItemTypes.ARMOR)
                    {
                        continue;
                    }
                    BaseArmor baseArmor = enhancableEquipment.BaseEquipment as BaseArmor;
                    switch (filter)
                    {
                        case 6:
                            if (baseArmor.WeightClass != BaseArmor.WeightClasses.HEAVY)
                            {
                                continue;
                            }
                            break;
                        case 7:
                            if (baseArmor.WeightClass != BaseArmor.WeightClasses.MEDIUM)
                            {
                                continue;
                            }
                            break;
                        case 8:
                            if (baseArmor.WeightClass != BaseArmor.WeightClasses.LIGHT)
                            {
                                continue;
                            }
                            break;
                    }
                    break;
                case 9:
                    if (enhancableEquipment.BaseEquipment.GetItemType() != BaseItem.ItemTypes.ACCESSOIR)
                    {
                        continue;
                    }
                    break;
                case 0:
                    break;
            }
            equipmentGivenFilter.Add(enhancableEquipment);
        }

        return equipmentGivenFilter;
    }

    // removed from inventory entirely. should only be called if it isn't active linked objects
    public void RemoveItem(ItemStack itemStack, int amount)
    {
        // A stackable item loses amount, and its stack leaves the inventory once it reaches 0 or
        // less; OnItemRemoved gets the requested amount. Example: a stack of 5 with amount 2 keeps
        // 3, and with amount 5 it is removed. A non-stackable item's stack is removed whole and
        // reported as 1, whatever amount was asked.
        if (itemStack.BaseItem != null)
        {
            if (itemStack.BaseItem.IsStackable())
            {
                if (itemStack != null)
                {
                    itemStack.removeAmount(amount);
                    if (itemStack.Amount <= 0)
                    {
                        Database.GuildInventory.Remove(itemStack);
                    }
                    Database.OnItemRemoved(itemStack.BaseItem, amount);
                }
            }
            else
            {
                Database.GuildInventory.Remove(itemStack);
                Database.OnItemRemoved(itemStack.BaseItem, 1);
            }
        }
    }

    /// <summary>
    /// Gold can go below zero here; only OnNewWeek clamps it back to 0. The purchase sound plays on
    /// every call.
    /// </summary>
    public void RemoveGold(int amount)
    {
        GlobalSoundManager.PlayPurchaseSound();
        Database.Gold -= amount;
        UpdateUI();
    }

    /// <summary>
    /// Adds gold without a sound, then redraws so the gain popup shows.
    /// </summary>
    public void AddGold(int amount)
    {
        Database.Gold += amount;
        UpdateUI();
    }

    public ItemStack RemoveItemStackless(BaseItem baseItem, int amount = 1)
    {
        // The fixed ID compared here makes this item stand for gold: removing it lowers
        // Database.Gold and returns null instead of a stack. GetItemAmount and CompleteQuest test
        // the same ID.
        if (baseItem.ID == "6b6e6f54-99b6-4f02-a460-4c020cd222a2")
        {
            Database.Gold -= amount;
            return null;
        }
        return Database.RemoveItemStackless(baseItem, amount);
    }

    public ItemStack FindItem(BaseItem baseItem, bool exact)
    {
        // With exact, stacks are compared through IsEqual; otherwise the first stack with the same
        // ID is returned.
        if (exact)
        {
            return Database.GuildInventory.FirstOrDefault(stack => stack.BaseItem.IsEqual(baseItem));
        }
        return Database.GuildInventory.FirstOrDefault(stack => stack.BaseItem.ID == baseItem.ID);
    }

    // if no such item available returns 0
    public int GetItemAmount(BaseItem baseItem)
    {
        // For the gold ID the current gold is returned. Other items read the per-ID total in
        // GuildInventoryAmount instead of adding up stacks.
        if (baseItem.ID == "6b6e6f54-99b6-4f02-a460-4c020cd222a2")
        {
            return Database.Gold;
        }
        if (Database.GuildInventoryAmount.TryGetValue(baseItem.ID, out int amount))
        {
            return amount;
        }
        return 0;
    }

    /// <summary>
    /// Applies a finished quest: counters, rewards on success, carried items in every case, story
    /// points, mood changes and a blame event. It ends through the shared day progression with the
    /// returning characters, so their healing, event and relationship handling follows the quest
    /// rules in ProgressDays.
    /// </summary>
    public void CompleteQuest(BaseQuest quest, bool success, int daysPassed, List<Character> returningCharacters, Inventory inventory)
    {
        Database.CompletedQuests++;
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        if (success)
        {
            Database.CompletedQuestsSuccess++;

            foreach (ItemStack itemStack in quest.Rewards)
            {
                // Gold rewards also count toward the current party's GoldsEarned before the gold
                // is added.
                if (itemStack.BaseItem.ID == "6b6e6f54-99b6-4f02-a460-4c020cd222a2" && Database.AdventurerParty != null)
                {
                    Database.AdventurerParty.GoldsEarned += itemStack.Amount;
                }
                AddItem(itemStack.BaseItem, itemStack.Amount);
            }
        }
        // Items the party brought back are added on success and on failure.
        foreach (ItemStack itemStack in inventory.Items)
        {
            AddItem(itemStack.BaseItem, itemStack.Amount);
        }

        // The first-quest story points fire when CompletedQuests equals exactly 2, that is on the
        // second completion counted here.
        if (Database.CompletedQuests == 2)
        {
            Database.OnStoryPointReached(StoryManager.StoryPoints.FIRST_QUEST_STARTED);
            if (success)
            {
                Database.OnStoryPointReached(StoryManager.StoryPoints.FIRST_QUEST_SUCCEEDED);
            }
            else
            {
                Database.OnStoryPointReached(StoryManager.StoryPoints.FIRST_QUEST_FAILED);
            }
        }

        // FirstQuestCompleted is set by the first completed quest that is not the tutorial quest,
        // and it is never cleared here.
        if (!Database.FirstQuestCompleted && quest.ID != globalVariableTable.QuestTutorialID)
        {
            Database.FirstQuestCompleted = true;
        }

        // mood reward and gone events
        List<Character> goneCharacters = new List<Character>();
        // Each returning character is handled back at the hub and gets the success or failure mood
        // change. goneCharacters receives those for whom IsCharacterGone() is false.
        foreach (Character character in returningCharacters)
        {
            character.OnReturnToHub();
            if (success)
            {
                character.AddMoodChange(globalVariableTable.MoodLossQuestSuccessful);
            }
            else
            {
                character.AddMoodChange(globalVariableTable.MoodLossQuestFailure);
            }
            if (!character.IsCharacterGone())
            {
                goneCharacters.Add(character);
            }
        }

        if (Database.AdventurerParty != null)
        {
            // Party synergy grows by 5 whether the quest succeeded or not.
            Database.AdventurerParty.ChangePartyExperienceSynergy(5);
        }

        // On failure with at least two such characters, one is drawn at random as the blamed one
        // and removed from the list, and the second is drawn from the rest, so the two always
        // differ.
        if (!success && goneCharacters.Count > 1)
        {
            Character blamedCharacter = goneCharacters[UnityEngine.Random.Range(0, goneCharacters.Count)];
            goneCharacters.Remove(blamedCharacter);
            Character secondCharacter = goneCharacters[UnityEngine.Random.Range(0, goneCharacters.Count)];

            InfoObject character1 = new InfoObject()
            {
                InfoType = InfoObject.InfoTypes.CHARACTER1,
                infoObject = blamedCharacter
            };
            InfoObject character2 = new InfoObject()
            {
                InfoType = InfoObject.InfoTypes.CHARACTER2,
                infoObject = secondCharacter
            };
            EventManager.triggerEvent(Event.EventTypes.FAILURE_BLAME_EVENT, new List<InfoObject>() { character1, character2 });
        }

        // World event cooldowns, quest outcome, removal of gone adventurers and day progression
        // run in this order; ProgressDays calls ProcessGoneAdventurers again after its events.
        Database.ReduceWorldEventsCooldown();
        OnQuestComplete(quest, success, returningCharacters);
        ProcessGoneAdventurers();
        ProgressDays(daysPassed, returningCharacters, success);
    }

    // handles new quests or story points caused by the quest
    private void OnQuestComplete(BaseQuest baseQuest, bool success, List<Character> returningCharacters)
    {
        // On success, a special quest may complete its success story point and always adds its
        // additional story points. On failure, it may complete its failure story point.
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        if (success)
        {
            if (baseQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
            {
                SpecialQuest specialQuest = baseQuest as SpecialQuest;
                if (specialQuest.StoryOutcomeSuccess)
                {
                    Database.OnStoryPointReached(specialQuest.RelatedStoryPointToCompleteOnSuccess);
                }
                foreach (StoryManager.StoryPoints additionalStoryPoint in specialQuest.AdditionalStoryPointsToAddOnComplete)
                {
                    Database.OnStoryPointReached(additionalStoryPoint);
                }
            }
        }
        else
        {
            if (baseQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
            {
                SpecialQuest specialQuest = baseQuest as SpecialQuest;
                if (specialQuest.StoryOutcomeFailure)
                {
                    Database.OnStoryPointReached(specialQuest.RelatedStoryPointToCompleteOnFailure);
                }
            }
        }

        // A special quest that is repeatable after loss and whose requirement still holds goes
        // back onto the board as a new instance taken from Database by its ID.
        if (baseQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
        {
            SpecialQuest specialQuest = baseQuest as SpecialQuest;
            if (specialQuest.RepeatableAfterLoss)
            {
                if (!success)
                {
                    if (specialQuest.RepeatableAfterLossObjectRequirement.DoesStateFulfillRequirements(Database))
                    {
                        Database.CurrentAvailableQuests.Add(Database.GetBaseQuest(specialQuest.ID).GetNewInstance() as SpecialQuest);
                    }
                }
            }
        }

        // Successful quests other than the tutorial raise reputation. Every returning character
        // still present who has a title gains fame equal to that reward, the tutorial included.
        if (success)
        {
            if (baseQuest.ID != globalVariableTable.QuestTutorialID)
            {
                Database.IncreaseReputation(UtilityClass.GetQuestReputationReward(baseQuest));
            }
            foreach (Character character in returningCharacters)
            {
                if (!character.IsCharacterGone() && character.AdventurerTitle != null)
                {
                    character.AdventurerTitle.AddFamePoints(UtilityClass.GetQuestReputationReward(baseQuest));
                }
            }
        }
    }

    /// <summary>
    /// Iterates a copy of Members, so member removal inside RemoveMember cannot disturb the loop.
    /// The party's trainings are dropped before the party itself is removed.
    /// </summary>
    public void RemoveParty(AdventurerParty adventurerParty)
    {
        List<Character> toRemove = new List<Character>();
        toRemove.AddRange(adventurerParty.Members);
        foreach (Character member in toRemove)
        {
            adventurerParty.RemoveMember(member);
        }
        Database.PartyTrainings.RemoveAll((training) => training.AdventurerParty == adventurerParty);
        Database.AdventurerParties.Remove(adventurerParty);
    }

    /// <summary>
    /// Ignored while a mandatory dialogue is pending. It warns when tonight's payday will leave
    /// gold below wages, or when a character in DESPAIR has no assignment. Any warning opens a
    /// confirm box; otherwise the optional setting box asks for confirmation, or the day ends at
    /// once.
    /// </summary>
    public void OnEndTurn()
    {
        if (MandatoryDialogue == null)
        {
            GlobalSoundManager.PlayButtonClickedSound();
            List<string> warnings = new List<string>();
            // Payday falls when the next day is a multiple of the period, the same boundary on
            // which ProgressDays calls OnNewWeek. Example with period 7: on day 6, (6 + 1) % 7 =
            // 0, so wages are due tonight.
            if ((Database.CurrentDay + 1) % GlobalVariableTable.GetInstance().RefreshMerchandisePeriod == 0 && GetGold() < GetTotalExpenses())
            {
                warnings.Add(UtilityClass.GetLocalizedStringTextWithVariables(BrokeWarningDescriptionKey, BrokeWarningDescription));
            }

            foreach (Character character in Database.GetRecruitedCharacters())
            {
                // The mood warning is added at most once, however many characters are in despair.
                if (character.GetCurrentMood() == Character.Moods.DESPAIR && character.CurrentAssignment == null)
                {
                    warnings.Add(UtilityClass.GetLocalizedStringTextWithVariables(BadMoodWarningDescriptionKey, BadMoodWarningDescription));
                    break;
                }
            }

            // Any warning, even one about mood alone, uses BROKE_WARNING, and HandleOption treats
            // it like END_DAY_WARNING. Each warning is prefixed with a newline before it is placed
            // into the description.
            if (warnings.Count > 0)
            {
                string finalWarning = "";
                foreach (string warning in warnings)
                {
                    finalWarning += "\n" + warning;
                }
                CurrentMessageState = MessageStates.BROKE_WARNING;
                List<string> options = new List<string>();
                options.Add(TextManager.GetTextByID("CONFIRM"));
                options.Add(TextManager.GetTextByID("CANCEL"));
                string titleString = UtilityClass.GetLocalizedStringTextWithVariables(EndDayWarningTitleKey, EndDayWarningTitle);
                string descriptionString = UtilityClass.GetLocalizedStringTextWithVariables(EndDayWarningDescriptionKey, EndDayWarningDescription, new List<VariableReplacer>() { new VariableReplacer("#WARNING", finalWarning) });

                MessageBox.InitWindow(titleString, descriptionString, options, this);
            }
            else
            {
                // The EndDayWarning setting asks for confirmation even when there is nothing to
                // warn about.
                if (Database.EndDayWarning)
                {
                    CurrentMessageState = MessageStates.END_DAY_WARNING;
                    List<string> options = new List<string>();
                    options.Add(TextManager.GetTextByID("CONFIRM"));
                    options.Add(TextManager.GetTextByID("CANCEL"));

                    MessageBox.InitWindow(EndDaySettingWarningTitleKey.GetLocalizedString(), EndDaySettingWarningKey.GetLocalizedString(), options, this);
                }
                else
                {
                    HubsceneGlobalLightUI.OnEndDay();
                }
            }
        }
    }

    /// <summary>
    /// Advances one day with no returning characters and questSuccess false, then checks objectives
    /// and hints.
    /// </summary>
    public void ProgressASingleDay()
    {
        ProgressDays(1, new List<Character>(), false);
        UpdateObjectives();
        HintsUI.CheckHints();
    }

    /// <summary>
    /// Returns whether the day may end and sets the end-turn tooltip to explain why not. Active
    /// event dialogues or an unfinished guild introduction block it first, then a main objective
    /// that blocks end of turn. When the day may end, the tooltip is turned off.
    /// </summary>
    public bool EndTurnEnabled()
    {
        if (Database.ActiveEventDialogues.Count > 0 || !Database.GuildIntroductionDone)
        {
            EndTurnTooltip.enabled = true;
            EndTurnTooltip.TooltipText = EndDayError_EventDialogueExist;
            EndTurnTooltip.TooltipTextKey = EndDayError_EventDialogueExistKey;

            return false;
        }

        if (Database.CurrentMainObject != null && Database.CurrentMainObject.IsPreventingEndTurn())
        {
            EndTurnTooltip.enabled = true;
            EndTurnTooltip.TooltipText = EndDayNot_PendingObjective;
            EndTurnTooltip.TooltipTextKey = EndDayNot_PendingObjectiveKey;
            return false;
        }

        EndTurnTooltip.enabled = false;
        return true;
    }



    /// <summary>
    /// Advances the game by days. It resets daily flags, ages quests, generates and runs hub
    /// events, updates parties and characters, finishes party trainings, moves CurrentDay, pays
    /// wages at period boundaries, then runs assignments, research, dialogues, special quests and
    /// guild effects, redraws and saves.
    /// </summary>
    public void ProgressDays(int days, List<Character> returningCharacters, bool questSuccess)
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        // Inner try blocks let a failure in one stage be logged and flagged while the later stages
        // still run; SOMETHING_WENTWRONG is raised once at the end.
        try
        {
            List<HubsceneEvent> executedEvents = new List<HubsceneEvent>();
            bool somethingWentWrong = false;


            // reset for the HadMealTodayAlreadyCheck
            Database.HadMealTodayAlready = false;

            // With 0 days the quest board is not aged, and no random events are rolled below.
            if (days > 0)
            {
                UpdateQuestList(days);
            }

            try
            {
                if (days > 0)
                {
                    // Only characters in the hub get random events: returning characters and those
                    // on assignments are left out.
                    List<Character> adventurersInHub = Database.GetRecruitedCharacters().Where(character => !returningCharacters.Contains(character) && character.GetCurrentCharacterState() != Character.CharacterStates.ON_ASSIGNMENT).ToList();
                    GeneratePossibleEvents(adventurersInHub);
                }
                // Gone events run even when days is 0, and their results are reported with the
                // other executed events below.
                executedEvents = HubsceneEventManager.ExecuteGoneEvents();
            }
            catch (System.Exception e)
            {
                somethingWentWrong = true;
                Debug.LogError("Couldn't generate events part1");
                Debug.LogError(e.StackTrace);
            }

            // Checked before CurrentDay advances, so it fires while finishing day 2.
            if (Database.CurrentDay == 2)
            {
                Database.OnStoryPointReached(StoryManager.StoryPoints.ENDED_DAY_TUTORIAL);
            }


            try
            {
                foreach (AdventurerParty party in Database.AdventurerParties)
                {
                    if (party != null)
                    {
                        party.Age += days;
                    }
                }

                foreach (Character character in Database.GetRecruitedCharacters())
                {
                    if (character != null)
                    {
                        character.IterateMood(days);
                        character.DaysHired += days;
                        // A forced state with a counter of 0 or more counts down and falls back to
                        // NORMAL at 0 or below. Example: 2 becomes 1 after one day and ends on the
                        // next.
                        if (character.ForcedCharacterStateLength >= 0)
                        {
                            character.ForcedCharacterStateLength -= days;
                            if (character.ForcedCharacterStateLength <= 0)
                            {
                                character.SetCharacterState(Character.CharacterStates.NORMAL);
                            }
                        }

                        // A character in the tavern whose counter is already at or below zero
                        // returns to NORMAL.
                        if (character.GetCurrentCharacterState() == Character.CharacterStates.IN_TAVERN && character.ForcedCharacterStateLength <= 0)
                        {
                            character.SetCharacterState(Character.CharacterStates.NORMAL);
                        }

                        if (!returningCharacters.Contains(character))
                        {
                            // healing
                            if (character.GetCurrentCharacterState() != Character.CharacterStates.ON_ASSIGNMENT || character.CurrentAssignment == null || character.CurrentAssignment.Assignment == null || character.CurrentAssignment.Assignment.HealInjuries)
                            {
                                // Heals everyone not returning from the quest, unless they are on
                                // an assignment whose definition has HealInjuries false. The heal
                                // is one GetHealingRate amount per call and is not multiplied by
                                // days.
                                character.HealInjuries(GetHealingRate(character));
                            }


                            // Retraining counts down by days and, when it is done, changes the
                            // primary class, checks the class achievement and sets the character
                            // back to NORMAL.
                            if (character.GetCurrentCharacterState() == Character.CharacterStates.RETRAINING && character.CurrentClassTraining != null)
                            {
                                character.CurrentClassTraining.Duration -= days;
                                if (character.CurrentClassTraining.Duration <= 0)
                                {
                                    character.ChangePrimaryClass(character.CurrentClassTraining.CharacterClass);
                                    Database.SteamAchievementManager.CheckCharacterClassAchievement(character.CharacterClass);
                                    character.SetCharacterState(Character.CharacterStates.NORMAL);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                somethingWentWrong = true;
                Debug.LogError("Couldn't process adventurers");
                Debug.LogError(e.StackTrace);
            }

            try
            {
                // Events queued earlier by GeneratePossibleEvents run here, joining the gone
                // events, and each result is sent as its own report.
                executedEvents.AddRange(HubsceneEventManager.ExecuteAllEvents());
                foreach (HubsceneEvent hubsceneEvent in executedEvents)
                {
                    HubsceneEventReport hubsceneEventReport = ScriptableObject.CreateInstance("HubsceneEventReport") as HubsceneEventReport;
                    hubsceneEventReport.SetEvent(hubsceneEvent);
                    InfoObject infoObject = new InfoObject(InfoObject.InfoTypes.REPORT, hubsceneEventReport);
                    EventManager.triggerEvent(Event.EventTypes.REPORT, new List<InfoObject>() { infoObject });
                }

                // Removes characters who left or died during events. Relationships are then
                // processed only for returning characters who are still present.
                ProcessGoneAdventurers();
                // relationship
                RelationshipManager.ProcessRelationships(returningCharacters.Where(character => !character.IsCharacterGone()).ToList(), questSuccess, days);
            }
            catch (System.Exception e)
            {
                somethingWentWrong = true;
                Debug.LogError("Couldn't process events part2");
                Debug.LogError(e.StackTrace);
            }

            foreach (Database.PartyTraining partyTraining in Database.PartyTrainings)
            {
                partyTraining.Duration -= days;
                if (partyTraining.Duration <= 0)
                {
                    // A finished training installs a new instance of the skill into its party slot
                    // and announces the party by name.
                    partyTraining.AdventurerParty.TeamworkSkills[partyTraining.Slot] = partyTraining.BaseSkill.GetNewInstance() as BaseSkill;
                    InfoObject infoObject = new InfoObject();
                    infoObject.infoObjectString = partyTraining.AdventurerParty.Name;
                    EventManager.triggerEvent(Event.EventTypes.PARTY_TRAINING_FINISEHD, new List<InfoObject>() { infoObject });
                }
            }
            // Finished trainings are removed after the loop, since the foreach above iterates the
            // same list.
            Database.PartyTrainings.RemoveAll((party) => party.Duration <= 0);

            // Period indices before and after the day advance show whether a period boundary was
            // crossed. Example with period 7: day 6 gives 0, day 7 gives 1, so OnNewWeek runs. It
            // runs at most once per call, even if days spans more than one period.
            int currentMerchandiseDay = Database.CurrentDay / globalVariableTable.RefreshMerchandisePeriod;

            Database.CurrentDay += days;
            int merchandiseDay = Database.CurrentDay / globalVariableTable.RefreshMerchandisePeriod;

            try
            {
                // The day's collected relationship changes go out as one report, and the instance
                // is cleared for the next day.
                if (RelationshipReportInstance != null)
                {
                    InfoObject infoObject = new InfoObject(InfoObject.InfoTypes.REPORT, RelationshipReportInstance);
                    EventManager.triggerEvent(Event.EventTypes.REPORT, new List<InfoObject>() { infoObject });
                    RelationshipReportInstance = null;
                }

                if (currentMerchandiseDay < merchandiseDay)
                {
                    OnNewWeek(globalVariableTable);
                }
            }
            catch (System.Exception e)
            {
                somethingWentWrong = true;
                Debug.LogError("Last part");
                Debug.LogError(e.StackTrace);
            }

            // Objectives and story points are checked after the day has moved, so the assignment,
            // dialogue and special quest updates below see the new state.
            Database.CheckObjectives();
            Database.StoryManager.CheckIfStoryPointsReached();

            // these update calls need to be called in this order
            UpdateAssignmentList(days);
            UpdateResearch(days);
            UpdateEventDialogues();
            UpdateSpecialQuests();
            UpdateGuildEffects();
            if (DraggableAdventurersOverview != null)
            {
                DraggableAdventurersOverview.UpdateUI();
            }
            // The redraw follows the data updates so it shows the new day, and the save follows
            // the redraw.
            UpdateUI();

            if (GlobalSceneManager != null)
            {
                GlobalSceneManager.SaveGame();
            }
            // A failure caught in an inner stage is reported to listeners only after saving.
            if (somethingWentWrong)
            {
                EventManager.triggerEvent(Event.EventTypes.SOMETHING_WENTWRONG);
            }


            // The stats achievement check runs as a coroutine hosted on Database, not on this
            // component.
            Database.StartCoroutine(Database.SteamAchievementManager.CheckStatsAchievement(Database));
            if (!Database.ProposalUnlocked)
            {
                // Proposals unlock as a side effect once the proposal dialogue's story point has
                // been reached.
                if (Database.StoryPointReached(StoryManager.StoryPoints.GUILD_PROPOSALS_DIALOGUE))
                {
                    UnlockProposals();
                }
            }
        }
        catch (System.Exception e)
        {
            // Any exception that escapes the inner blocks makes the cursor visible and removes the
            // interaction blocker, then is rethrown to the caller.
            Debug.LogError(e.StackTrace);
            EventManager.triggerEvent(Event.EventTypes.SOMETHING_WENTWRONG);
            Cursor.visible = true;
            InteractionBlocker.SetActive(false);
            throw e;
        }
    }

    public bool DoesGuildHaveUpgrade(GuildUpgrade guildUpgrade)
    {
        // The upgrade must be present by ID and also marked Researched.
        return Database.CurrentGuildUpgrades.FirstOrDefault(upgrade => upgrade.ID == guildUpgrade.ID && upgrade.Researched) != null;
    }

    public void OpenQuestsWindow()
    {
        QuestWindow.InitWindow(Database.CurrentAvailableQuests);
    }

    /// <summary>
    /// Runs at each merchandise period boundary: it refreshes recruits and merchandise, then pays
    /// wages. The report is created before paying but sent afterwards.
    /// </summary>
    public void OnNewWeek(GlobalVariableTable globalVariableTable)
    {
        Tavern.GenerateNewRecruits(Database, TextManager);
        Marketplace.RefreshMerchandise();

        Report newMerchandiseReport = Instantiate(NewMerchandiseReport);
        InfoObject infoObject = new InfoObject(InfoObject.InfoTypes.REPORT, newMerchandiseReport);

        // pay the adventurers
        RemoveGold(GetTotalExpenses());
        // Debt is cleared and every recruited character takes the unpaid mood change. Example: 100
        // gold with 150 in wages gives -50, so gold becomes 0 and everyone is penalised.
        if (GetGold() < 0)
        {
            Database.Gold = 0;
            foreach (Character character in Database.GetRecruitedCharacters())
            {
                character.AddMoodChange(globalVariableTable.NotPayedMoodChange);
            }
        }

        EventManager.triggerEvent(Event.EventTypes.REPORT, new List<InfoObject>() { infoObject });
    }

    /// <summary>
    /// Removes every recruited character whose IsCharacterGone() is true. Dead ones are also added
    /// to DeadCharacters, and their friends, oathsworn and lovers take the matching mood change.
    /// </summary>
    public void ProcessGoneAdventurers()
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        List<Character> recruitedCharacters = Database.GetRecruitedCharacters().Where(character => character.IsCharacterGone()).ToList();
        if (recruitedCharacters != null)
        {
            foreach (Character character in recruitedCharacters)
            {
                // remove from guild
                RemoveCharacterFromGuild(character);
                // react to dead adventurers
                if (character.GetCurrentCharacterState() == Character.CharacterStates.DEAD)
                {
                    Database.DeadCharacters.Add(character);
                    foreach (RelationShip relationship in character.GetRelationships())
                    {
                        switch (relationship.RelationStage)
                        {
                            case RelationShip.RelationStages.FRIEND:
                                // The mood change goes to whichever side of the relationship is
                                // not the dead character; other relation stages have no effect.
                                if (relationship.RelatedCharacter1 != character)
                                {
                                    relationship.RelatedCharacter1.AddMoodChange(globalVariableTable.FriendDiedMoodChange);
                                }
                                else
                                {
                                    relationship.RelatedCharacter2.AddMoodChange(globalVariableTable.FriendDiedMoodChange);
                                }
                                break;
                            case RelationShip.RelationStages.OATHSWORN:
                                if (relationship.RelatedCharacter1 != character)
                                {
                                    relationship.RelatedCharacter1.AddMoodChange(globalVariableTable.OathswornDiedMoodChange);
                                }
                                else
                                {
                                    relationship.RelatedCharacter2.AddMoodChange(globalVariableTable.OathswornDiedMoodChange);
                                }
                                break;
                            case RelationShip.RelationStages.LOVER:
                                if (relationship.RelatedCharacter1 != character)
                                {
                                    relationship.RelatedCharacter1.AddMoodChange(globalVariableTable.LoverDiedMoodChange);
                                }
                                else
                                {
                                    relationship.RelatedCharacter2.AddMoodChange(globalVariableTable.LoverDiedMoodChange);
                                }
                                break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Takes a character out of every guild list, their party and their title, and removes their
    /// pending hub events. Only characters that are not dead have their gear unequipped first, so
    /// dead characters keep their equipment.
    /// </summary>
    public void RemoveCharacterFromGuild(Character character)
    {
        if (character.GetCurrentCharacterState() != Character.CharacterStates.DEAD)
        {
            character.UnEquipWeapon();
            character.UnEquipArmor();
            character.UnEquipAccessoirA();
            character.UnEquipAccessoirB();
        }

        Database.GetRecruitedCharacters().Remove(character);
        Database.CharactersInHealing.Remove(character);
        Database.DrinkingCharacters.Remove(character);
        HubsceneEventManager.RemoveAllEventsRelatedToCharacter(character);

        if (character.Party != null)
        {
            character.Party.RemoveMember(character);
        }

        if (character.AdventurerTitle != null)
        {
            character.AdventurerTitle.SetCharacter(null);
            character.AdventurerTitle = null;
        }
    }

    /// <summary>
    /// Records the right-click tutorial as done and hides its hint.
    /// </summary>
    public void OnAdventurerOverviewOpenedWithRightclick()
    {
        Database.RightClickCharacterOverviewTutorialDone = true;
        OverviewHint.SetActive(false);
    }

    // use these for buying/selling stuff
    #region genericInventoryFunctionality
    public int GetGold()
    {
        return Database.Gold;
    }

    /// <summary>
    /// Charges Value × amount through RemoveGold, which plays the purchase sound, then adds the
    /// items and returns the stack AddItem reports.
    /// </summary>
    public ItemStack BuyItem(ItemStack itemStack, int amount)
    {
        RemoveGold(itemStack.BaseItem.Value * amount);
        ItemStack addedStack = AddItem(itemStack.BaseItem, amount);
        UpdateUI();
        return addedStack;
    }

    /// <summary>
    /// Sells at half value, rounded by Mathf.RoundToInt, which rounds halves to even. Example:
    /// Value 15 with amount 3 gives 22.5, so 22 gold, and then 3 items are removed.
    /// </summary>
    public void SellItem(ItemStack itemStack, int amount)
    {
        GlobalSoundManager.PlayPurchaseSound();
        Database.Gold += Mathf.RoundToInt(itemStack.BaseItem.Value * 0.5f * amount);
        RemoveItem(itemStack, amount);
        UpdateUI();
    }
    #endregion

    /// <summary>
    /// Reads the chosen index according to CurrentMessageState. For either end-of-day warning,
    /// index 0 ends the day and any other choice does nothing. For END_DEMO, index 0 loads the main
    /// menu scene; index 1 opens the community link and shows the box again so it stays open.
    /// </summary>
    public void HandleOption(int index)
    {
        switch (CurrentMessageState)
        {
            case MessageStates.BROKE_WARNING:
            case MessageStates.END_DAY_WARNING:
                if (index == 0)
                {
                    HubsceneGlobalLightUI.OnEndDay();
                }
                break;
            case MessageStates.END_DEMO:
                if (index == 0)
                {
                    GlobalSceneManager.LoadNextScene("CityHubScene", "MainMenuScene", false);
                }
                else if (index == 1)
                {
                    UtilityClass.OpenLink(DiscordLink);
                    MessageBox.gameObject.SetActive(true);
                }
                break;
        }
    }

    public void HandleConfirm()
    {
        // not used rn here
    }

    /// <summary>
    /// Releases the UI lock taken by PlayMandatoryEventDialogue and moves the dialogue from active
    /// to finished before redrawing.
    /// </summary>
    public void HandleOnEndEventDialogue(EventDialogue eventDialogue)
    {
        RemoveUILock(gameObject);
        Database.ActiveEventDialogues.Remove(eventDialogue);
        Database.FinishedEventDialogues.Add(eventDialogue);
        UpdateUI();
    }
    /// <summary>
    /// Outcomes are applied by the outcome itself using the shared Database, EventManager and
    /// TextManager.
    /// </summary>
    public void HandleDialogueOutcome(EventDialogueOutcome eventDialogueOutcome)
    {
        eventDialogueOutcome.HandleOutCome(Database, EventManager, TextManager);
    }

    /// <summary>
    /// After any dialogue, the city theme is restored if another track is playing, then
    /// assignments, event dialogues, special quests, the global UI, objectives and hints are
    /// refreshed in that order.
    /// </summary>
    public void HandleOnEndDialogue(Dialogue dialogue)
    {
        if (!GlobalSoundManager.IsFollowingBGMCurrentlyPlaying(GlobalSoundManager.CityTheme))
        {
            GlobalSoundManager.ChangeBGMTo(GlobalSoundManager.CityTheme);
        }
        UpdateAssignmentList(0);
        UpdateEventDialogues();
        UpdateSpecialQuests();
        EventManager.UpdateUI();
        UpdateObjectives();
        HintsUI.CheckHints();
    }

    /// <summary>
    /// One difficulty's band in the weighted quest roll: its weight and the template to draw from.
    /// </summary>
    private struct RollWeight
    {
        public float Weight;
        public QuestTemplate QuestTemplates;
    }
}
