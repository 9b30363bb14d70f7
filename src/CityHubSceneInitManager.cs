/*
 * Sets up the city hub scene and its saved game state. InitScene finds the shared managers,
 * initialises every hub window, location and character, and seeds a fresh save on the first visit
 * from the quest map or main menu. It then reconciles saved dialogues and reputation, settles the
 * quest just returned from, and reports completion to the global scene manager. PlayIntro releases
 * the UI lock that InitScene placed, starts any mandatory dialogue and applies further save
 * repairs. The GlobalDatabase field is shared state set in InitScene, so the other methods that
 * use it depend on InitScene having run first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MyBox;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CityHubSceneInitManager : InitSceneManager
{
    [SerializeField]
    public AssignmentWindowUI AssignmentWindowUI;
    [SerializeField]
    public SideStoryWindowUI SideStoryWindowUI;
    [SerializeField]
    public TutorialManager TutorialManager;
    [SerializeField]
    public HubManager HubManager;
    [SerializeField]
    public TestSetUp_Cityhub TestSetUp_Cityhub;
    [SerializeField]
    public AdventurerOverviewUI AdventurerOverviewUI;
    [SerializeField]
    public AdventurerOverviewEquipment AdventurerOverviewEquipment;
    [SerializeField]
    public PartyOverviewUI PartyOverviewUI;
    [SerializeField]
    public RecruitOverview RecruitOverview;
    [SerializeField]
    public ReportBoardUI ReportBoardUI;
    [SerializeField]
    public QuestWindow QuestWindow;
    [SerializeField]
    public QuickMessageManager QuickMessageManager;
    [SerializeField]
    public AchievementManager AchievementManager;
    [SerializeField]
    public RelationshipManager RelationshipManager;
    [SerializeField]
    public Marketplace Marketplace;
    [SerializeField]
    public Tavern Tavern;
    [SerializeField]
    public List<CharacterTemplate> TutorialCharacterTemplates = new List<CharacterTemplate>();
    [SerializeField]
    public List<Location> Locations;
    /// <summary>
    /// The lists from here to TutorialItems seed a game that skips the tutorial; MainObjectives,
    /// SideObjectives and SpecialQuests further down seed a normal start.
    /// </summary>
    [SerializeField]
    public List<EventDialogue> EventDialoguesToSkip = new List<EventDialogue>();
    [SerializeField]
    public List<StoryManager.StoryPoints> StoryPointsSkipped = new List<StoryManager.StoryPoints>();
    [SerializeField]
    public List<GameObjective> MainObjectivesSkipStart = new List<GameObjective>();
    [SerializeField]
    public List<GameObjective> SidebjectivesSkipStart = new List<GameObjective>();
    [SerializeField]
    public List<SpecialQuest> SpecialQuestSkipStart = new List<SpecialQuest>();
    [SerializeField]
    public List<ItemStack.ItemStackStruct> TutorialItems = new List<ItemStack.ItemStackStruct>();
    [SerializeField]
    public List<Trainer> InitialTrainers;
    [SerializeField]
    public DialogueSystem DialogueSystem;
    [SerializeField]
    public ReputationMeterUI ReputationMeterUI;
    /// <summary>
    /// Each root has its audio clip scripts and hotkeys set up at the end of InitScene.
    /// </summary>
    [SerializeField]
    public List<Transform> RootObjectsInScene;
    [SerializeField]
    public GuildUpgradeWindowUI GuildUpgradeWindowUI;
    [SerializeField]
    public EventDialogue IntroductionDialogue;
    [SerializeField]
    public EventDialogue TestDialogue;
    [SerializeField]
    public BaseQuest TutorialQuest;
    [SerializeField]
    public List<GameObjective> MainObjectives;
    [SerializeField]
    public List<GameObjective> SideObjectives;
    [SerializeField]
    public List<SpecialQuest> SpecialQuests;
    [SerializeField]
    public TMPro.TextMeshProUGUI OverviewHint;
    [SerializeField]
    public HubAdventurersOverviewUI HubAdventurersOverviewUI;

    /// <summary>
    /// The private manager references below are looked up at the start of InitScene and are null
    /// before then.
    /// </summary>
    private EventManager EventManager;
    private TextManager TextManager;
    private HubsceneEventManager HubsceneEventManager;
    private GlobalSoundManager GlobalSoundManager;
    private Database GlobalDatabase;
    /// <summary>
    /// Assignments whose state is put back into the open list in TempBugfixCorrections when neither
    /// the open nor the active list holds an assignment with the same ID.
    /// </summary>
    public List<Assignment> RepeatableAssignmentsToAddIfNotThere;

    /// <summary>
    /// Game menu availability saved when the feedback form opens, so that closing the form restores
    /// it; false until OnFeedbackFormOpened has run.
    /// </summary>
    bool GameMenuAvailable = false;

    /// <summary>
    /// Initializes the scene
    /// </summary>
    /// <param name="globalSceneManager">The global scene manager</param>
    /// <param name="globalSoundManager">The global sound manager</param>
    /// <returns></returns>
    public override IEnumerator InitScene(GlobalSceneManager globalSceneManager, GlobalSoundManager globalSoundManager)
    {
        // A null texture restores the default cursor, and the time scale is reset so the hub runs
        // at normal speed whatever the previous scene left.
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        Time.timeScale = 1;
        UtilityClass.FindTextManager(ref TextManager);
        UtilityClass.FindEventManager(ref EventManager);
        UtilityClass.FindHubsceneEventManager(ref HubsceneEventManager);
        UtilityClass.FindSoundManager(ref GlobalSoundManager);
        UtilityClass.FindGlobalDatabase(ref GlobalDatabase);
        // The managers must be found before this call and the Init calls below, because they are
        // passed in as arguments.
        BaseInit(globalSceneManager.ControllerInputManager, EventManager, globalSceneManager);
        globalSoundManager.ChangeBGMTo(globalSoundManager.CityTheme);
        // Pending deaths are cleared on every hub entry, so none carry over from the scene that
        // was left.
        GlobalDatabase.DeathsToProcess.Clear();
        GlobalDatabase.BraveryTutorial = true;
        GameMenu.Init(globalSceneManager, TextManager, EventManager, globalSoundManager);
        RelationshipManager.Init(EventManager, HubsceneEventManager, GlobalDatabase);
        QuestWindow.Init(GlobalSoundManager, TextManager, EventManager, GlobalDatabase);
        HubManager.Init(globalSoundManager, TextManager, EventManager, HubsceneEventManager, AchievementManager, GlobalDatabase, globalSceneManager);
        // This lock stays in place until PlayIntro removes it.
        HubManager.AddUILock(gameObject);
        HubsceneEventManager.Init(EventManager, GlobalDatabase);
        AdventurerOverviewUI.Init(EventManager, GlobalSoundManager, TextManager, GlobalDatabase, globalSceneManager);
        PartyOverviewUI.Init(EventManager, TextManager, globalSoundManager, GlobalDatabase);
        RecruitOverview.Init(EventManager, TextManager, globalSoundManager, GlobalDatabase);
        DialogueSystem.Init(TextManager, globalSoundManager, GlobalDatabase, EventManager);
        AssignmentWindowUI.Init(EventManager);
        ReputationMeterUI.Init(TextManager, GlobalDatabase);
        TutorialManager.Init(EventManager, TextManager, GlobalDatabase, globalSoundManager);
        SideStoryWindowUI.Init(TextManager, GlobalDatabase, EventManager, GlobalSoundManager);
        HubAdventurersOverviewUI.Init();
        foreach (var locatiom in Locations)
        {
            locatiom.Init(globalSoundManager, TextManager, EventManager, HubManager, GlobalDatabase);
        }
        foreach (var character in GlobalDatabase.AllCharacters)
        {
            // Characters get the event manager early; the full InitManagers call waits until after
            // any new-game setup further down.
            character.EventManager = EventManager;
        }
        // Achievement tracking is registered with the event manager so it receives game events
        // from here on.
        GlobalDatabase.InitSteamAchievementManager(EventManager);
        AchievementManager.RegisterAsListener(EventManager);
        QuickMessageManager.Init(TextManager, EventManager, globalSoundManager);
        ReportBoardUI.Init(TextManager, EventManager);
        // Each saved toggle setting and each item filter is given the database before the UI is
        // refreshed at the end of init.
        foreach (SavedToggleSetting s in SavedToggleSettings)
        {
            s.Init(GlobalDatabase);
        }
        foreach (ItemFilterUI i in ItemFilterUIs)
        {
            i.InitSetting(GlobalDatabase);
        }



        // Scenes other than the two named here skip new-game setup entirely.
        // HubSceneIntroductionPlayed makes the setup run once per save.
        switch (globalSceneManager.LastScene)
        {
            case ("QuestMapScene"):
                {
                    if (!GlobalDatabase.HubSceneIntroductionPlayed)
                    {
                        if (GlobalDatabase.SkipTutorial)
                        {
                            OnNewGameSkipBeginning();
                        }
                        else
                        {
                            // The full new-game setup runs only when returning from the quest map;
                            // it leaves the tutorial flags and story points alone.
                            OnNewGame();
                        }
                        GlobalDatabase.HubSceneIntroductionPlayed = true;
                    }
                    break;
                }
            case ("MainMenuScene"):
                {
                    // From the main menu only the skip-tutorial setup runs. The flag is set either
                    // way, so a non-skipping start coming this way gets no OnNewGame call.
                    if (!GlobalDatabase.HubSceneIntroductionPlayed)
                    {
                        if (GlobalDatabase.SkipTutorial)
                        {
                            OnNewGameSkipBeginning();
                        }
                        GlobalDatabase.HubSceneIntroductionPlayed = true;
                    }
                    break;
                }
        }

        // Runs after the new-game branch, so dialogues seeded there are already in the open,
        // active and finished lists it checks.
        NewVersionCorrections(GlobalDatabase);

        HubManager.UpdateEventDialogues();
        // Runs after the new-game branch, so any characters in AllCharacters by now get their
        // managers, including ones added during setup.
        foreach (Character character in GlobalDatabase.AllCharacters)
        {
            character.InitManagers(EventManager, GlobalDatabase,globalSoundManager);
        }
        foreach (Transform rootGameobject in RootObjectsInScene)
        {
            UtilityClass.InitializeAudioCliptScripts(rootGameobject, GlobalSoundManager);
            UtilityClass.InitializeHotkeys(rootGameobject, TextManager, EventManager, globalSceneManager.ControllerInputManager);
        }

        // The quest that was just played is settled here. Exit index 1 is the usual case, and 0 is
        // used only when the current quest's ID equals the tutorial quest ID.
        if (globalSceneManager.LastScene == "QuestMapScene")
        {
            int exitIndex = 1;
            if (GlobalDatabase.CurrentQuest.ID == GlobalVariableTable.GetInstance().QuestTutorialID)
            {
                exitIndex = 0;
            }
            HubManager.CompleteQuest(GlobalDatabase.CurrentQuest, GlobalDatabase.QuestCompleted, exitIndex, GlobalDatabase.Adventurers, GlobalDatabase.PartyInventory);
        }

        // A fresh copy of every guild upgrade is added only when the list is still empty.
        // OnNewGame has already filled it, and a skip start that keeps proposals keeps the old
        // list.
        if (GlobalDatabase.CurrentGuildUpgrades.Count == 0)
        {
            foreach (GuildUpgrade guildUpgrade in GlobalDatabase.MiscDatabase.AllGuildUpgrades)
            {
                GlobalDatabase.CurrentGuildUpgrades.Add(guildUpgrade.GetNewInstance() as GuildUpgrade);
            }
        }
        GuildUpgradeWindowUI.Init();


        // Objectives are loaded after the guild upgrades and the quest result are settled.
        HubManager.LoadObjectives();

        //show right click char overvview hint
        if (!GlobalDatabase.RightClickCharacterOverviewTutorialDone && !globalSceneManager.ControllerInputManager.GetConnectState())
        {
            // The hint appears only when its tutorial is not done and no controller is connected;
            // otherwise it is hidden.
            OverviewHint.gameObject.SetActive(true);
        }
        else
        {
            OverviewHint.gameObject.SetActive(false);
        }

        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, null);
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        // Completion is reported before the single yield, so the global scene manager learns of it
        // within the same frame the coroutine started.
        globalSceneManager.OnInitDone();
        yield return null;
    }

    #region Corrections
    /// <summary>
    /// Calls corrections methods for database that are needed because these things where forgotten to add in some quests to database
    /// </summary>
    /// <param name="database">Database</param>
    private void NewVersionCorrections(Database database)
    {
        // Every known event dialogue that is not in the open, active or finished list is added to
        // the open list, and duplicates are then removed from the open list.
        foreach (EventDialogue eventDialogue in database.MiscDatabase.AllEventDialogues)
        {
            if (!database.OpenEventDialogues.Contains(eventDialogue)
                && !database.ActiveEventDialogues.Contains(eventDialogue)
                && !database.FinishedEventDialogues.Contains(eventDialogue))
            {
                database.OpenEventDialogues.Add(eventDialogue);
            }
        }
        database.OpenEventDialogues = database.OpenEventDialogues.Distinct().ToList();

        // The reputation is clamped so that the rank it gives has its requirement met. For each
        // rank whose requirement the current state does not meet, reputation is set to one below
        // that rank's required points and the next lower enum value is tried. At most 20 steps are
        // taken, and reaching UNRECOGNIZED ends the loop without raising a story point.
        UtilityClass.ReputationRanks rank = UtilityClass.GetReputationRank(database.Reputation);
        int tries = 0;
        while (rank != UtilityClass.ReputationRanks.UNRECOGNIZED && tries < 20)
        {
            GlobalVariableTable.ReputationRanksPointRequirement rankObj = GlobalVariableTable.GetInstance().ReputationRanksPointRequirements.FirstOrDefault(r => r.ReputationRank == rank);
            if (!rankObj.ReputationRankRequirement.DoesStateFulfillRequirements(database))
            {
                // For example, if the rank's required points are 500, reputation becomes 499,
                // which drops it below that rank.
                database.Reputation = GlobalVariableTable.GetInstance().ReputationRanksPointRequirements.FirstOrDefault(r => r.ReputationRank == rank).RequiredPoints - 1;
                rank = rank - 1;
                tries++;
            }
            else
            {
                // The first rank whose requirement is met has its story point reached, so that
                // save gets the story point for its rank, and the loop then ends.
                switch (rank)
                {
                    case (UtilityClass.ReputationRanks.UNRECOGNIZED):
                        break;
                    case (UtilityClass.ReputationRanks.BARELY_KNOWN):
                        database.OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_BARELY_KNOWN);
                        break;
                    case (UtilityClass.ReputationRanks.ACKNOWLEDGED):
                        database.OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_ACKNOWLEDGED);
                        break;
                    case (UtilityClass.ReputationRanks.EXALTED):
                        database.OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_EXALTED);
                        break;
                    case (UtilityClass.ReputationRanks.GLORIOUS):
                        database.OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_GLORIOUS);
                        break;
                    case (UtilityClass.ReputationRanks.LEGENDARY):
                        database.OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_LEGENDARY);
                        break;
                    case (UtilityClass.ReputationRanks.RECOGNIZED):
                        database.OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_RECOGNIZED);
                        break;
                    case (UtilityClass.ReputationRanks.RESPECTED):
                        database.OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_RESPECTED);
                        break;
                    case (UtilityClass.ReputationRanks.WELL_KNOWN):
                        database.OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_WELL_KNOWN);
                        break;
                    case (UtilityClass.ReputationRanks.WIDELY_KNOWN):
                        database.OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_WIDELY_KNOWN);
                        break;
                    default:
                        break;
                }
                break;
            }
        }
    }
    #endregion

    #region StartData
    /// <summary>
    /// Method to start a new game and skip the intro.
    /// </summary>
    public void OnNewGameSkipBeginning()
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        // Seeds the hub and market the same way OnNewGame does, then marks the skipped story
        // points on day 0 and moves the skipped dialogues from open to finished.
        HubManager.SetInitialQuests();
        HubManager.SetInitialAssignments();
        HubManager.SetInitialDialogues();
        HubManager.SetInitialHubsceneEvents();
        Marketplace.OnNewGame();

        foreach (StoryManager.StoryPoints point in StoryPointsSkipped)
        {
            GlobalDatabase.StoryPointsReached.Add(new Database.ReachedStorypoint { StoryPoint = point, DayReached = 0 });
        }
        foreach (var dialogue in EventDialoguesToSkip)
        {
            GlobalDatabase.OpenEventDialogues.Remove(dialogue);
            GlobalDatabase.FinishedEventDialogues.Add(dialogue);
        }
        Tavern.GenerateInitialRecruits(GlobalDatabase, TextManager, AchievementManager);
        GlobalDatabase.CurrentDay = 1;


        // The inventory, healing, supplies and upgrade reset runs for a first playthrough
        // (NPGTimes of zero or less) or when proposals are not kept. Otherwise the previous values
        // stay.
        if (GlobalDatabase.NGPSetting.NPGTimes <= 0 || !GlobalDatabase.NGPSetting.KeepProposals)
        {
            // The quest inventory is fetched by a fixed inventory ID, the same one OnNewGame uses.
            GlobalDatabase.QuestInventory = GlobalDatabase.GetInventory("b001314d-3abc-4fcf-8d0b-430b6abffc08");
            GlobalDatabase.RestHealingFactor = globalVariableTable.StartingRestHealingFactor;
            GlobalDatabase.UnlockedExtraSupplies = 0;

            //init guild upgrades
            foreach (GuildUpgrade guildUpgrade in GlobalDatabase.MiscDatabase.AllGuildUpgrades)
            {
                GlobalDatabase.CurrentGuildUpgrades.Add(guildUpgrade.GetNewInstance() as GuildUpgrade);
            }
        }

        //init tutorial items
        foreach (ItemStack.ItemStackStruct itemStack in TutorialItems)
        {
            GlobalDatabase.AddGuildItem(itemStack.BaseItem, itemStack.Amount);
        }

        //init tutorials played
        foreach (Tutorial tutorial in TutorialManager.AllTutorials)
        {
            GlobalDatabase.CompletedTutorials.Add(tutorial.ID);
        }

        GlobalDatabase.DrinkMoodChange = globalVariableTable.StartingDrinkValue.GetNewInstance() as MoodChange;
        GlobalDatabase.UnlockedTrainers = new List<Trainer>();
        GlobalDatabase.UnlockedTrainers.AddRange(InitialTrainers);

        // The main objective list is replaced, but side objectives and special quests are added to
        // whatever lists already exist.
        GlobalDatabase.MainObjectivesLeft = new();
        foreach (GameObjective objective in MainObjectivesSkipStart)
        {
            GlobalDatabase.MainObjectivesLeft.Add(objective.GetNewInstance() as GameObjective);
        }
        foreach (GameObjective objective in SidebjectivesSkipStart)
        {
            GlobalDatabase.SideObjectivesLeft.Add(objective.GetNewInstance() as GameObjective);
        }
        foreach (SpecialQuest specialQuest in SpecialQuestSkipStart)
        {
            GlobalDatabase.SpecialQuestsLeft.Add(specialQuest.GetNewInstance() as SpecialQuest);
        }

        // When proposals are kept, the proposals story point is reached. The teambuilding story
        // point is also added if the first teambuilding upgrade found in the list is researched.
        if (GlobalDatabase.NGPSetting.KeepProposals)
        {
            GlobalDatabase.StoryPointsReached.Add(new Database.ReachedStorypoint { StoryPoint = StoryManager.StoryPoints.GUILD_PROPOSALS_DIALOGUE, DayReached = 0 });
            GlobalDatabase.ProposalUnlocked = true;
            foreach (GuildUpgrade guildUpgrade in GlobalDatabase.CurrentGuildUpgrades)
            {
                if (guildUpgrade.UpgradeType == GuildUpgrade.UpgradeTypes.TEAMBUILDING_EXCERCISE_UNLOCKED)
                {
                    if (guildUpgrade.Researched)
                    {
                        GlobalDatabase.StoryPointsReached.Add(new Database.ReachedStorypoint { StoryPoint = StoryManager.StoryPoints.TEAMBUILDING_EXCERCISE_UNLOCKED, DayReached = 0 });
                    }
                    break;
                }
            }
        }

        GlobalDatabase.AlchemistUnlocked = true;

        GlobalDatabase.TrainingsgroundTutorialPlayed = true;
        GlobalDatabase.DonationUnlockedNotified = true;
        GlobalDatabase.ConfessionUnlockedNotified = true;
        GlobalDatabase.EnhancementUnlockedNotified = true;
        GlobalDatabase.PartyTutorialPlayed = true;
        GlobalDatabase.PartyUnlockedNotified = true;
        GlobalDatabase.MealUnlockedNotified = true;
        GlobalDatabase.LevelTrainingUnlockedNotified = true;
        GlobalDatabase.FirstQuestCompleted = true;

        GlobalDatabase.KnockbackTutorial = true;
        GlobalDatabase.BraveryTutorial = true;
        GlobalDatabase.DeathResistTutorial = true;
        GlobalDatabase.LevelupTutorial = true;
        GlobalDatabase.RelationTutorial = true;
        GlobalDatabase.EndingDayTutorial = true;
        GlobalDatabase.EliteTutorial = true;
        GlobalDatabase.QuestmapIntroductionPlayed = true;
        GlobalDatabase.HealingTutorial = true;
        GlobalDatabase.RightClickCharacterOverviewTutorialDone = true;

        //init camp dialogues
        foreach (CampDialogue campDialogue in GlobalDatabase.MiscDatabase.AllCampDialogue)
        {
            GlobalDatabase.AvailableCampDialogues.Add(campDialogue.GetNewInstance() as CampDialogue);
        }

        //init locations
        foreach (Location location in Locations)
        {
            location.OnNewGameSkip();
        }

        // Characters are built from each tutorial template and added as recruited, so a skipped
        // start begins with a roster.
        foreach (CharacterTemplate template in TutorialCharacterTemplates)
        {
            Character newRecruit = template.GetRandomCharacter(GlobalDatabase, TextManager, 1);
            newRecruit.InitCharacter(GlobalDatabase.MiscDatabase.AllAchievements);
            GlobalDatabase.OnAddedRecruitedCharacter(newRecruit);
        }

        // Location buttons are refreshed after every location has had its skip setup applied.
        HubManager.UpdateLocationButtons();
    }

    /// <summary>
    /// Method to start a new game from the beginning.
    /// </summary>
    public void OnNewGame()
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        HubManager.SetInitialQuests();
        HubManager.SetInitialAssignments();
        HubManager.SetInitialDialogues();
        HubManager.SetInitialHubsceneEvents();
        Marketplace.OnNewGame();
        Tavern.GenerateInitialRecruits(GlobalDatabase, TextManager, AchievementManager);


        // The guild inventory is rebuilt from the starting items, and the per-item amount tracking
        // is cleared and refilled from it. A stackable stack of 5 records 5, while a stack of a
        // non-stackable item records 1.
        GlobalDatabase.GuildInventory = UtilityClass.ConvertItemstackStruct(globalVariableTable.StartingItems);
        GlobalDatabase.GuildInventoryAmount.Clear();
        foreach (ItemStack itemstack in GlobalDatabase.GuildInventory)
        {
            if (itemstack.BaseItem.IsStackable())
            {
                GlobalDatabase.OnItemAdded(itemstack.BaseItem, itemstack.Amount);
            }
            else 
            {
                GlobalDatabase.OnItemAdded(itemstack.BaseItem, 1);
            }
        }
        GlobalDatabase.QuestInventory = GlobalDatabase.GetInventory("b001314d-3abc-4fcf-8d0b-430b6abffc08");
        GlobalDatabase.UnlockedTrainers = new List<Trainer>();
        GlobalDatabase.UnlockedTrainers.AddRange(InitialTrainers);
        GlobalDatabase.RestHealingFactor = globalVariableTable.StartingRestHealingFactor;
        GlobalDatabase.DrinkMoodChange = globalVariableTable.StartingDrinkValue.GetNewInstance() as MoodChange;
        GlobalDatabase.UnlockedExtraSupplies = 0;

        // Fresh copies of all guild upgrades are added unconditionally here, so InitScene's
        // fill-when-empty step finds the list already populated.
        foreach (GuildUpgrade guildUpgrade in GlobalDatabase.MiscDatabase.AllGuildUpgrades)
        {
            GlobalDatabase.CurrentGuildUpgrades.Add(guildUpgrade.GetNewInstance() as GuildUpgrade);
        }

        //init objectives left at game start
        GlobalDatabase.MainObjectivesLeft = new();
        foreach (GameObjective objective in MainObjectives)
        {
            GlobalDatabase.MainObjectivesLeft.Add(objective.GetNewInstance() as GameObjective);
        }
        foreach (GameObjective objective in SideObjectives)
        {
            GlobalDatabase.SideObjectivesLeft.Add(objective.GetNewInstance() as GameObjective);
        }
        foreach (SpecialQuest specialQuest in SpecialQuests)
        {
            GlobalDatabase.SpecialQuestsLeft.Add(specialQuest.GetNewInstance() as SpecialQuest);
        }
    }

    /// <summary>
    /// Method to add the basic recruits for the guild
    /// </summary>
    public void AddInitialRecruits()
    {
        // One random recruit is drawn from each of the five novice template lists. Random.Range
        // with int bounds excludes the upper bound, so every index is valid, but each list must
        // hold at least one template.
        GlobalDatabase.RecruitCharacter(Tavern.NoviceCarryRecruitsTemplate[UnityEngine.Random.Range(0, Tavern.NoviceCarryRecruitsTemplate.Count)].GetRandomCharacter(GlobalDatabase, TextManager, 1));
        GlobalDatabase.RecruitCharacter(Tavern.NoviceRangeRecruitsTemplate[UnityEngine.Random.Range(0, Tavern.NoviceRangeRecruitsTemplate.Count)].GetRandomCharacter(GlobalDatabase, TextManager, 1));
        GlobalDatabase.RecruitCharacter(Tavern.NoviceStrikerRecruitsTemplate[UnityEngine.Random.Range(0, Tavern.NoviceStrikerRecruitsTemplate.Count)].GetRandomCharacter(GlobalDatabase, TextManager, 1));
        GlobalDatabase.RecruitCharacter(Tavern.NoviceSupportRecruitsTemplate[UnityEngine.Random.Range(0, Tavern.NoviceSupportRecruitsTemplate.Count)].GetRandomCharacter(GlobalDatabase, TextManager, 1));
        GlobalDatabase.RecruitCharacter(Tavern.NoviceTankRecruitsTemplate[UnityEngine.Random.Range(0, Tavern.NoviceTankRecruitsTemplate.Count)].GetRandomCharacter(GlobalDatabase, TextManager, 1));
    }
    #endregion

    public override void PlayIntro(GlobalSceneManager globalSceneManager, GlobalSoundManager globalSoundManager)
    {
        // Releases the UI lock taken in InitScene.
        HubManager.RemoveUILock(gameObject);

        //play mandatory event dialogue
        if (HubManager.MandatoryDialogue != null)
        {
            // Controller input is locked on the hub manager only when a controller is connected.
            if (globalSceneManager.ControllerInputManager.GetConnectState())
            {
                globalSceneManager.ControllerInputManager.AddLock(HubManager.gameObject);
            }
            // The mandatory dialogue is taken out of the open and active lists before it plays, so
            // it is not offered again.
            GlobalDatabase.OpenEventDialogues.Remove(HubManager.MandatoryDialogue);
            GlobalDatabase.ActiveEventDialogues.Remove(HubManager.MandatoryDialogue);
            HubManager.StartCoroutine(HubManager.PlayMandatoryEventDialogue());
        }

        if (GlobalDatabase.CurrentMainObject == null)
        {
            GlobalDatabase.FindNextMainObjective();
        }

        // The objectives are checked after a one-second delay rather than right away.
        Invoke(nameof(UpdateObjectives), 1f);

        //Bugfix corrections
        TempBugfixCorrections(GlobalDatabase);

        HubManager.HintsUI.CheckHints();
        HubAdventurersOverviewUI.OnIntroductionDone();
    }

    /// <summary>
    /// Passes the introduction-done notice on to the hub adventurer overview.
    /// </summary>
    void HubAdventurersOverviewOnIntroductionDone()
    {
        HubAdventurersOverviewUI.OnIntroductionDone();
    }

    #region TempBugFixCorrection
    /// <summary>
    /// Temporary bugfix corrections that should be added in one future patch
    /// </summary>
    /// <param name="database">The database to correct</param>
    private void TempBugfixCorrections(Database database)
    {
        //Add repeatable assignments if they are not there
        foreach (var assignment in RepeatableAssignmentsToAddIfNotThere)
        {
            // An assignment counts as present when any open or active state has the same
            // assignment ID.
            if (database.OpenAssignments.FirstOrDefault(state => state.Assignment.ID == assignment.ID) == null
                && database.ActiveAssignments.FirstOrDefault(state => state.Assignment.ID == assignment.ID) == null)
            {
                database.OpenAssignments.Add(assignment.GetAssignmentState());
            }
        }

        //Remove no longer existing mood change
        int advLimit = GlobalVariableTable.GetInstance().StartingAdventurerLimit;
        int partyLimit = GlobalVariableTable.GetInstance().StartingPartyLimit;
        foreach (GuildUpgrade upgrade in GlobalDatabase.CurrentGuildUpgrades)
        {
            if (upgrade.Researched && upgrade.UpgradeType == GuildUpgrade.UpgradeTypes.ADVENTURER_LIMIT)
            {
                advLimit += upgrade.NewAdventurerLimit.x;
                partyLimit += upgrade.NewAdventurerLimit.y;
            }
            else if (upgrade.Researched && upgrade.GetType() == typeof(GuildUpgradeMoodImprovement))
            {
                GuildUpgradeMoodImprovement moodUpgrade = upgrade as GuildUpgradeMoodImprovement;
                if (moodUpgrade.MoodChangeToRemove != null)
                {
                    // Removes the permanent mood change whose ID matches the researched upgrade's
                    // MoodChangeToRemove.
                    MoodChange tempMood = database.PermanentMoodChanges.FirstOrDefault(mood => mood.ID == moodUpgrade.MoodChangeToRemove.ID);
                    database.PermanentMoodChanges.Remove(tempMood);
                }
            }
        }
        if (advLimit > GlobalDatabase.AdventurerLimit)
        {
            GlobalDatabase.AdventurerLimit = advLimit;
        }
        if (partyLimit > GlobalDatabase.PartyLimit)
        {
            GlobalDatabase.PartyLimit = partyLimit;
        }

        // Each recruited character's equipment and skills are refreshed. A character on assignment
        // with no current assignment is set back to normal, and a fled character is returned to
        // the hub.
        foreach (Character character in database.GetRecruitedCharacters())
        {
            character.UpdateEquipments();
            character.UpdateSkills();

            if (character.GetCurrentCharacterState() == Character.CharacterStates.ON_ASSIGNMENT && character.CurrentAssignment == null)
            {
                character.SetCharacterState(Character.CharacterStates.NORMAL);
            }
            if (character.GetCurrentCharacterState() == Character.CharacterStates.FLED)
            {
                character.OnReturnToHub();
            }
        }

        // Duplicate unlocked trainers are removed.
        database.UnlockedTrainers = database.UnlockedTrainers.Distinct().ToList();
    }
    #endregion

    void UpdateObjectives()
    {
        // The database evaluates objectives first, then the hub display is refreshed from the
        // result.
        HubManager.Database.CheckObjectives();
        HubManager.UpdateObjectives();
    }

    public override void UnloadScene()
    {
    }
    /// <summary>
    /// Loads the assets of every dialogue NPC in every location.
    /// </summary>
    public override void LoadAssetsForScene(GlobalSceneManager globalSceneManager)
    {
        foreach (Location location in Locations)
        {
            foreach (Location.DialogueNPCStruct npc in location.DialogueNPCs)
            {
                npc.NPC.LoadAssets(globalSceneManager);
            }
        }
    }
    public override void OnLoadNextScene()
    {
    }

    public override void OnFeedbackFormOpened()
    {
        // Saves the menu's current availability before disabling it, then pauses time and turns
        // off all hotkeys.
        GameMenuAvailable = HubManager.GameMenu.IsAvailable();
        HubManager.GameMenu.SetAvailable(false);
        Time.timeScale = 0;
        UtilityClass.SetAllHotKeysActive(false, EventManager);
    }

    public override void OnFeedbackFormClosed()
    {
        // Restores the availability saved on open. Time scale goes back to 1, not to any earlier
        // value.
        HubManager.GameMenu.SetAvailable(GameMenuAvailable);
        Time.timeScale = 1;
        UtilityClass.SetAllHotKeysActive(true, EventManager);
    }
}
