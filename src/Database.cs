/*
 * Holds the persistent game state in one MonoBehaviour singleton that survives scene changes:
 * player settings read from PlayerPrefs, story and tutorial progress, the hub's economy, roster
 * and upgrades, and the live state of a running quest. Saving and loading are split into three
 * data shapes: general, hub and quest map. Loading runs in two passes: GetLoadedData first builds
 * objects from save records, then LoadReferences resolves their links to each other once those
 * objects exist. General data has to be loaded before hub or quest map data, because those store
 * characters and parties as IDs that are looked up in AllCharacters and AdventurerParties.
 * SetDataForNewGamePlus and the LoadDataForNGPlus coroutine reset or partly reload this state for
 * a New Game Plus run. Most lookup methods forward to the sub-databases, while the inventory,
 * reputation, objective and loadout helpers keep their own counters and lists in step.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using System;

public class Database : MonoBehaviour
{
    #region Global Variables

    /// <summary>
    /// Receives OnStoryPointReached the first time a story point is recorded, after the point has
    /// been added to StoryPointsReached.
    /// </summary>
    public StoryManager StoryManager;
    /// <summary>
    /// Used for achievement checks when a new story point is reached and when a character is
    /// recruited for the first time; InitSteamAchievementManager hands it the event manager.
    /// </summary>
    public SteamAchievementManager SteamAchievementManager;
    public TalentTree TalentTree;


    /// <summary>
    /// Set by Awake to the first Database that wakes; later copies destroy their own GameObject.
    /// getAllArmors and getAllWeapons read item data through this static reference rather than
    /// through the current object.
    /// </summary>
    private static Database Instance;

    /// <summary>
    /// Besides the lookups here, GlobalVariableTable.GetInstance() supplies difficulty templates,
    /// starting values, reputation requirements, tier-1 merchandise and standard hotkeys;
    /// DatabasesAreLoaded does not check this field.
    /// </summary>
    public GlobalVariableTable GlobalVariableTable;
    /// <summary>
    /// One of the seven sub-database references that DatabasesAreLoaded requires to be non-null
    /// before LoadDataForNGPlus starts reading save data.
    /// </summary>
    public CharactersDB CharactersDB;
    /// <summary>
    /// FormerlySerializedAs lets Unity fill this field from serialized data stored under the name
    /// EnemyDatabase.
    /// </summary>
    [FormerlySerializedAs("EnemyDatabase")] public BattleNPCDatabase BattleNPCDatabase;
    public ItemDatabase ItemDB;
    public HairDatabase HairDB;
    public SkillsDatabase SkillsDB;
    public MiscDatabase MiscDatabase;
    public QuestsDatabase QuestsDatabase;

    /// <summary>
    /// Maps a class to a six-slot array of saved equipment sets; arrays are created on demand with
    /// six entries, and a null entry means an empty slot. Saving flattens the arrays and skips null
    /// slots; loading puts each record back by its LoadoutSlot.
    /// </summary>
    public Dictionary<CharacterClass, ClassLoadout[]> ClassLoadOuts = new Dictionary<CharacterClass, ClassLoadout[]>();

    public List<SpriteScriptableObject> PartyEmblems = new List<SpriteScriptableObject>();

    /// <summary>
    /// Searched by ID in GetMapLocationQuestGiver; FirstOrDefault returns null when no entry
    /// matches.
    /// </summary>
    public List<MapLocationQuestGiver> AllMapLocationQuestGiver;

    public List<SpriteScriptableObject> PartyBackgrounds = new List<SpriteScriptableObject>();

    public float AISpeed = 0.2f;


    #region Settings

    /// <summary>
    /// This and the other settings in this region are filled from PlayerPrefs in Awake. Boolean
    /// settings are stored there as ints, where 1 means true, and each read supplies its own
    /// default for a first run.
    /// </summary>
    public float CanvasScale;
    public float TooltipDelay;
    public bool AutohideBars;
    public bool HideAuras;
    public bool WarnSkipTurnAPLeft;
    public bool WarnHazardsOnPath;
    public bool DisableCampDialogue;
    public bool AnyKeyDialogueSkip;
    public bool AnyKeyContinueEvent;
    public bool PromptCounter;
    public bool ChainAttackPrompt;
    public bool NoWhiteFlashDialogue;
    /// <summary>
    /// Awake does not read this from PlayerPrefs, so it keeps whatever value is serialized on the
    /// object.
    /// </summary>
    public bool Debugging;
    public bool UnitMarkerActive;
    public bool NoAutomaticCameraMovement;
    public bool AutomaticMovementStart;

    /// <summary>
    /// Kept as an int, unlike its boolean neighbours: Awake copies the raw PlayerPrefs value,
    /// default 1, without comparing it to 1.
    /// </summary>
    public int NoNotificationOnUnitsTurn;
    public bool SkillLearnPrompt;
    public bool DisableScreenShake;
    public bool NoLockCursorAnimation;
    public bool InstantStanceCast;
    public bool AutoCenterPortrait;

    public bool NoDiceAnimation;


    /// <summary>
    /// Per filter ID, the Vector3Int packs three ints: x is the sorting type, y the sorting order
    /// and z the current filter. SaveGeneralData unpacks them into SavedFilterSetting records and
    /// LoadDataGeneral repacks them in the same order.
    /// </summary>
    public Dictionary<string, Vector3Int> FilterSettings = new Dictionary<string, Vector3Int>();
    /// <summary>
    /// Saved as SavedToggleSetting pairs. On load, TryAdd keeps the first value for a repeated ID.
    /// </summary>
    public Dictionary<string, bool> ToggleSettings = new Dictionary<string, bool>();
    public bool EmbarkWarning = false;
    /// <summary>
    /// Read from PlayerPrefs in Awake with a default of 1.
    /// </summary>
    public int AutoSaveSlots;
    public bool AutoStartSceneAfterLoad = false;
    /// <summary>
    /// Awake does not read this one from PlayerPrefs.
    /// </summary>
    public bool PlayEnemySkillMessage = false;

    //animation speed
    public bool RessourceFastAnimationSpeed = false;

    //endday warning
    public bool EndDayWarning = false;

    //Filter Settings
    public int AssignmentWindowFilter = 0;
    /// <summary>
    /// Saved in general data with AssignmentWindowFilter; SetDataForNewGamePlus resets both.
    /// </summary>
    public bool HubAdventurerDisplayMultipleRows = false;

    #endregion

    #region Story Stuffs

    /// <summary>
    /// Holds at most one entry per story point when entries are added through OnStoryPointReached,
    /// which checks StoryPointReached first. The stored day lets the two-argument StoryPointReached
    /// ask how long ago a point was reached.
    /// </summary>
    public List<ReachedStorypoint> StoryPointsReached = new List<ReachedStorypoint>();
    #endregion

    #region Objectives/Tutorial

    /// <summary>
    /// LoadDataGeneral substitutes "A" when the saved name is null or empty.
    /// </summary>
    public string GuildMasterName;

    /// <summary>
    /// Saved and loaded with the general data; SetDataForNewGamePlus leaves it unchanged.
    /// </summary>
    public bool SkipTutorial;

    /// <summary>
    /// Advanced by FindNextMainObjective, which pops entries from the front of MainObjectivesLeft;
    /// CheckObjectives evaluates it but does not replace it.
    /// </summary>
    public GameObjective CurrentMainObject;
    
    
    /// <summary>
    /// A queue of upcoming main objectives consumed from index 0. Saved and loaded in list order,
    /// so the order of the save data is the order in which objectives become current.
    /// </summary>
    public List<GameObjective> MainObjectivesLeft = new List<GameObjective>();
    /// <summary>
    /// Active side objectives. CheckObjectives evaluates them and drops those that are completed or
    /// failed.
    /// </summary>
    public List<GameObjective> SideObjectives = new List<GameObjective>();
    /// <summary>
    /// Side objectives that are not active yet; AddSideObjective moves one into SideObjectives.
    /// </summary>
    public List<GameObjective> SideObjectivesLeft = new List<GameObjective>();
    #endregion
    #region Persistent Data

    /// <summary>
    /// Master list of character objects. GetCharacter and GetCharacters resolve IDs only against
    /// this list, so hub and quest map IDs stay resolvable only while their characters are here.
    /// Recruiting through OnAddedRecruitedCharacter adds to it as well.
    /// </summary>
    public List<Character> AllCharacters = new List<Character>();
    /// <summary>
    /// Keyed by relationship ID. Saving skips relationships with a null character; loading drops
    /// relationships whose two characters resolve to the same object.
    /// </summary>
    public Dictionary<string, RelationShip> AllRelationships = new Dictionary<string, RelationShip>();

    /// <summary>
    /// Saved as full records. GetAdventurerParty resolves party IDs against this list, which
    /// PartyTraining.LoadReferences and quest map loading depend on.
    /// </summary>
    public List<AdventurerParty> AdventurerParties = new List<AdventurerParty>();

    //TUTORIAL 
    public List<string> CompletedTutorials = new List<string>();
    // Not Repeatable        
    public List<WorldEvent> NotRepeatableEvents = new List<WorldEvent>();
    /// <summary>
    /// Holds value-type entries, so ReduceWorldEventsCooldown replaces each element instead of
    /// editing it. Saving and loading pass the list object itself by reference.
    /// </summary>
    public List<WorldEventOnCooldownStruct> WorldEventsCooldown = new List<WorldEventOnCooldownStruct>();
    public List<CampDialogue> AvailableCampDialogues = new List<CampDialogue>();
    /// <summary>
    /// Shared by reference with the save object in both directions; a null list from a save is
    /// replaced with an empty one after loading.
    /// </summary>
    public List<string> NotRepeatableDialogueScenes = new List<string>();
    public List<string> AlreadyUnlockedSideStories = new List<string>();
    public bool HubSceneIntroductionPlayed = false;
    public bool QuestmapIntroductionPlayed = false;
    public bool CraftingReady = false;
    public bool GuildIntroductionDone = false;
    public bool AssignmentsUnlocked = false;
    public bool ProposalUnlocked = false;
    public bool PartyUnlocked = false;
    public bool FirstSkillTaught = false;
    public bool FirstItemCrafted = false;
    public bool FirstPotionCrafted = false;
    public bool FirstPartyCreated = false;
    public bool FirstQuestCompleted = false;
    public bool KnockbackTutorial = false;
    public bool BraveryTutorial = false;
    public bool DeathResistTutorial = false;
    public bool LevelupTutorial = false;
    public bool RelationTutorial = false;
    public bool EndingDayTutorial = false;
    public bool EliteTutorial = false;
    public bool HealingTutorial = false;
    public bool SideStoriesUnlocked = false;
    public bool RightClickCharacterOverviewTutorialDone = false;
    /// <summary>
    /// Saved through each event's SaveData; SetHubsceneEventOnCooldown and
    /// RemoveHubsceneEventFromPossibleEvents find events by ID.
    /// </summary>
    public List<HubsceneEvent> PossibleHubsceneEvents = new List<HubsceneEvent>();
    //Game Statistics
    public GameStatsStruct GameStatistics;

    /// <summary>
    /// Game-wide counters copied as one value into SaveDataGeneral.GameStatistic.
    /// </summary>
    [Serializable]
    public struct GameStatsStruct
    {
        public int AdventurersHired;
        public int QuestCompletedSuccessfully;
        public int QuestsFailed;
    }

    /// <summary>
    /// After LoadDataGeneral or LoadDataForNGPlus this holds one instance per title from
    /// CharactersDB: the saved state where a record with the same ID exists, otherwise a new
    /// instance.
    /// </summary>
    public List<AdventurerTitle> CurrentAdventurerTitles = new List<AdventurerTitle>();

    #endregion

    #region Settings

    /// <summary>
    /// Saved in general data. SetDataForNewGamePlus sets it from its ironMan argument.
    /// </summary>
    public bool IronMan;
    public bool CompletedAQuestSuccessfullyThisWeek = false;
    /// <summary>
    /// Saved and loaded in general data; the default of 1 matches the default in SaveDataGeneral.
    /// </summary>
    public float BattleSpeedScale = 1f;
    public bool SimpleBattlCharacterToggle = false;
    public bool OcclusionToggle;
    public bool ShowOnlySimplePortraits = false;
    public Difficulties Difficulty;
    /// <summary>
    /// Loaded from general data and by LoadDataForNGPlus.
    /// </summary>
    public float Timeplayed = 0f;
    /// <summary>
    /// The active difficulty values. For every preset they are reloaded from a GlobalVariableTable
    /// template on load and on New Game Plus; only CUSTOM keeps values from the save.
    /// </summary>
    [Serializable] public struct DifficultySettings
    {
        public bool NoPermaDeath;
        public bool AdventurerScouting;
        public bool LevelCap;
        public float EnemyHealthModifier;
        public float EnemyDamageModifier;
        public int EnemyAccuracyModifier;
        public float EconomyRewardModifier;
        public float EnemyExpModifier;
        public float EXPRewardModifier;
        public float EnemyStatGrowthModifier;
        public float EnemyEncounterPointModifier;
        public int AllyHealPotencyModifier;
        public int EnemyHealPotencyModifier;
        public float LootModifier;
        public int AdventurerBonusAccuracy;
        public bool NoHitChanceLimit;
        public bool StaticStatGrowth;
        public bool LevelGrowthOverTime;
        public float SkillCheckModifier;
        /// <summary>
        /// For CUSTOM difficulty a DayPeriod of 0 is replaced with 50 during loading and New Game
        /// Plus setup. LevelIncreasePerXDays is a struct, so this assignment writes into
        /// CurrentDifficultySetting directly.
        /// </summary>
        public LevelIncreasePerXDays LevelGrowth;
        public float MinInjuryDuringQuest;
    }

    [Serializable]
    public struct LevelIncreasePerXDays
    {
        public int DayPeriod;
        public int StartDay;
    }

    /// <summary>
    /// Written to the general save even for preset difficulties, but those saved values are only
    /// read back when Difficulty is CUSTOM.
    /// </summary>
    public DifficultySettings CurrentDifficultySetting;

    #region NewGamePlus
    /// <summary>
    /// New Game Plus options. The HashSet and Dictionary members are saved through SaveNGPSettings,
    /// which stores them as lists, and rebuilt from those lists on load.
    /// </summary>
    [Serializable]
    public struct NGPSettings
    {
        /// <summary>
        /// The only member LoadDataForNGPlus copies from the earlier save; the other members come
        /// from the New Game Plus setup or from LoadDataGeneral.
        /// </summary>
        public int NPGTimes;
        public bool NGPUniqueTraits;
        public bool NoT3ClassLimit;
        public bool KeepProposals;
        public bool BodyGuards;
        public bool BanditRemnants;
        public int StartingGold;
        public int DeathResistReduction;
        public bool RestartGrowth;
        /// <summary>
        /// May be null; SaveGeneralData checks for null before copying, and LoadDataGeneral always
        /// creates a new set.
        /// </summary>
        public HashSet<string> EnemyNGPAdditionalSkills;
        /// <summary>
        /// Keyed by stat. Only the values are saved, because each StatModifierStruct carries its
        /// BattleStat; on load TryAdd keeps the first modifier for a repeated stat.
        /// </summary>
        public Dictionary<UtilityClass.BattleStats,StatModifierStruct> StatModifiers;
        public int BossAdditionalTurns;
        public bool SecondInCommand;
    }

    /// <summary>
    /// A struct field, so assignments to its members in the load methods change the stored settings
    /// directly.
    /// </summary>
    public NGPSettings NGPSetting = new NGPSettings();
    #endregion
    /// <summary>
    /// SetDataForNewGamePlus sets this flag, WitchUpdate and AchievementCheck to true; loading
    /// restores the saved values.
    /// </summary>
    public bool SaintUpdate = false;
    public bool WitchUpdate = false;
    public bool AchievementCheck = false;

    #endregion

    #region Hub

    /// <summary>
    /// The day stamp stored with each reached story point; SetDataForNewGamePlus resets it to 0.
    /// </summary>
    public int CurrentDay = 0;
    public int PartyLimit;
    /// <summary>
    /// Changed through IncreaseReputation, which can cap the new value just below a rank threshold
    /// whose requirements are not met.
    /// </summary>
    public int Reputation = 0;
    public int AdventurerLimit;

    /// <summary>
    /// Protected: GetRecruitedCharacters returns this live list, SetCharacters replaces it with a
    /// copy, and SetCharacterOrder adopts the caller's list. Saved as character IDs and resolved
    /// against AllCharacters.
    /// </summary>
    [SerializeField]protected List<Character> RecruitedCharacters = new List<Character>();
    /// <summary>
    /// Saved as IDs; LoadHubData resolves them through GetCharacters, which drops IDs missing from
    /// AllCharacters.
    /// </summary>
    public List<Character> DeadCharacters = new List<Character>();

    public int MaxPartySize;
    public int CompletedQuests = 0;
    public int CompletedQuestsSuccess = 0;
    #region Guild Upgrades

    /// <summary>
    /// Per-save upgrade instances. GetCurrentGuildUpgrade creates an instance from the MiscDatabase
    /// template the first time an ID is requested.
    /// </summary>
    public List<GuildUpgrade> CurrentGuildUpgrades = new List<GuildUpgrade>();
    /// <summary>
    /// Refers to an entry of CurrentGuildUpgrades. Only its ID is saved, and LoadHubData looks it
    /// up again after the upgrades are rebuilt, so it stays the same object as the list entry.
    /// </summary>
    public GuildUpgrade CurrentResearch = null;

    public int EnemyTierInfoUnlocked = 0;

    public bool ScoutUpgrade = false;
    public bool LeaderUpgrade = false;
    public bool DonationUpgrade = false;
    public bool TrainingsgroundUpgrade = false;
    public bool TeamworkTrainingUpgrade = false;
    public bool DinerRoomUpgrade = false;
    public bool ConfessionBoothUpgrade = false;
    public bool CelebrationUpgrade = false;
    public bool SpreadingNameAdventurerUpgrade = false;
    public bool SpreadingNamePartyUpgrade = false;
    public int UnlockedTeamworkSkills = 0;


    /// <summary>
    /// Saved and loaded with the hub data; SetDataForNewGamePlus and LoadHubData set it and Gold
    /// together.
    /// </summary>
    public int PreviousGoldAmount;
    /// <summary>
    /// Besides direct edits, AddGuildItem and RemoveItemStackless change this when the item has the
    /// one fixed ID they compare against.
    /// </summary>
    public int Gold;
    #endregion
    /// <summary>
    /// Item stacks owned by the guild. Stackable items added through AddGuildItem share one stack
    /// per item ID; non-stackable items get one stack of 1 per unit.
    /// </summary>
    public List<ItemStack> GuildInventory = new List<ItemStack>();
    /// <summary>
    /// Running total per item ID, kept in step with GuildInventory by OnItemAdded and
    /// OnItemRemoved. It is not saved: LoadHubData and SetDataForNewGamePlus rebuild it from the
    /// stacks they load.
    /// </summary>
    public Dictionary<string, int> GuildInventoryAmount = new Dictionary<string, int>();
    /// <summary>
    /// Holds at most one effect per ID when added through AddGuildEffect; re-adding refreshes the
    /// duration instead.
    /// </summary>
    public List<GuildEffect> GuildEffects = new List<GuildEffect>();
    /// <summary>
    /// Saved only when set; LoadHubData clears it before reading the saved value.
    /// </summary>
    public QuestMapEffect CurrentActiveBlessing = null;
    public bool DonationUnlockedNotified = false;
    public bool ConfessionUnlockedNotified = false;

    public bool PartyTutorialPlayed = false;
    public bool PartyUnlockedNotified = false;


    public List<MoodChange> PermanentMoodChanges = new List<MoodChange>();
    /// <summary>
    /// Saved with the hub data; SetDataForNewGamePlus restores the table's starting value when
    /// proposals are not kept.
    /// </summary>
    public float RestHealingFactor = .1f;
    /// <summary>
    /// Saved as character IDs and resolved with GetCharacter on load.
    /// </summary>
    public List<Character> CharactersInHealing = new List<Character>();

    #region Market        

    public List<ItemStack> CurrentlyAvailableBooks = new List<ItemStack>();
    public List<Report> Reports = new List<Report>();
    public List<ItemStack> MarketCurrentMerchandise = new List<ItemStack>();
    /// <summary>
    /// Not saved. LoadHubData and SetDataForNewGamePlus rebuild it from the tier-1 merchandise in
    /// GlobalVariableTable plus the items of researched merchant-merchandise upgrades.
    /// </summary>
    public List<ItemStack> MarketCurrentReplenishableMerchandise = new List<ItemStack>();
    /// <summary>
    /// Saved as item records; entries with an empty item ID are skipped on load.
    /// </summary>
    public List<ItemStack> MarketCurrentNonReplenishableMerchandise = new List<ItemStack>();
    public int MarketCurrentTier = 0;
    public int MarketCurrentRandomizedValue = 0;
    /// <summary>
    /// Shared by reference with the hub save data in both directions.
    /// </summary>
    public List<LootTableBase.GuaranteedRarityAmountStruct> GuaranteedRarityAmountStructs = new List<LootTableBase.GuaranteedRarityAmountStruct>();
    #endregion
    #region Blacksmith    
    public int BlacksmithCurrentTier = 0;
    public bool EnhancementUnlocked = false;
    public bool EnhancementUnlockedNotified = false;
    /// <summary>
    /// Assigned by reference to and from the hub save, like UnlockedAlchemistRecipes.
    /// </summary>
    public List<string> UnlockedBlacksmithRecipes = new List<string>();
    #endregion
    #region alchemist    
    public bool AlchemistUnlocked = false;
    public int AlchemistCurrentTier = 0;
    public List<string> UnlockedAlchemistRecipes = new List<string>();
    #endregion

    #region Agency
    /// <summary>
    /// Unlike recruited characters, these are saved as full character records rather than IDs.
    /// LoadHubData runs both load passes on each record right away instead of looking it up in
    /// AllCharacters.
    /// </summary>
    public List<Character> CurrentlyAvailableRecruits = new List<Character>();

    //Dinner
    public bool HadMealTodayAlready = false;
    public bool MealUnlockedNotified = false;

    /// <summary>
    /// Saved as IDs; LoadHubData resolves each one with GetCharacter.
    /// </summary>
    public List<Character> DrinkingCharacters = new List<Character>();
    /// <summary>
    /// Saved only when set. LoadHubData leaves the current value in place when the save has none.
    /// </summary>
    public MoodChange DrinkMoodChange;

    #region Trainings
    /// <summary>
    /// PartyTraining records; their party and skill are resolved by ID in LoadReferences.
    /// </summary>
    public List<PartyTraining> PartyTrainings = new List<PartyTraining>();
    /// <summary>
    /// Constructing a ClassTraining links it to its character through CurrentClassTraining, and
    /// LoadReferences restores that link.
    /// </summary>
    public List<ClassTraining> ClassTrainings = new List<ClassTraining>();

    public bool TrainingsgroundTutorialPlayed = false;
    /// <summary>
    /// Saved as trainer IDs and resolved through CharactersDB.GetTrainer on load.
    /// </summary>
    public List<Trainer> UnlockedTrainers = new List<Trainer>();
    #endregion
    public int MaxLevelTraining;
    public bool LevelTrainingUnlockedNotified = false;

    #endregion

    #region MapLocation Quest Giver
    /// <summary>
    /// GetMapLocationQuestGiverState adds a new state here the first time a location ID is
    /// requested.
    /// </summary>
    public List<MapLocationQuestGiverUI.MapLocationQuestGiverState> MapLocationQuestGiverStates = new List<MapLocationQuestGiverUI.MapLocationQuestGiverState>();
    #endregion

    #region Assignments
    /// <summary>
    /// The three assignment lists are saved and loaded separately. GetAsssignmentState searches
    /// open, then active, then completed, and returns the first match.
    /// </summary>
    public List<Assignment.AssignmentState> OpenAssignments = new List<Assignment.AssignmentState>();
    public List<Assignment.AssignmentState> ActiveAssignments = new List<Assignment.AssignmentState>();
    public List<Assignment.AssignmentState> CompletedAssignments = new List<Assignment.AssignmentState>();
    #endregion
    public int UnlockedExtraSupplies = 0;

    /// <summary>
    /// SaveHubData calls SaveData on this without a null check, so it has to be set before hub data
    /// is saved. LoadHubData keeps the current value when the save has none.
    /// </summary>
    public Inventory QuestInventory = null;

    /// <summary>
    /// Saved as the party ID only and resolved through GetAdventurerParty, so AdventurerParties
    /// must already be loaded.
    /// </summary>
    public AdventurerParty AdventurerParty = null;

    /// <summary>
    /// SaveQuestMapSceneData and LoadSaveQuestMapSceneData both use it without a null check.
    /// </summary>
    public Inventory PartyInventory;

    /// <summary>
    /// Named item sets. GetInventoryLoadout returns the first entry with a matching name, and
    /// SaveInventoryLoadout appends without checking for the name.
    /// </summary>
    public List<QuestInventoryLoadoutStruct> QuestInventoryLoadouts = new List<QuestInventoryLoadoutStruct>();

    /// <summary>
    /// A serializable class implementing ISavable. SaveData turns it into
    /// SaveDataQuestInventoryLoadout, and that record's GetLoadedData builds a new instance and
    /// fills it through LoadData.
    /// </summary>
    [System.Serializable]
    public class QuestInventoryLoadoutStruct : ISavable
    {
        public string LoadoutName;
        public List<ItemStack> Loadout = new List<ItemStack>();

        public void LoadData(SaveDataType saveDataType, Database globalDatabase)
        {
            // Each saved stack is turned back into an ItemStack through its own GetLoadedData,
            // replacing any earlier contents with a fresh list.
            var data = saveDataType as SaveDataQuestInventoryLoadout;
            LoadoutName = data.LoadoutName;
            Loadout = new List<ItemStack>();
            foreach (var loadout in data.Loadout)
            {
                Loadout.Add(loadout.GetLoadedData(globalDatabase) as ItemStack);
            }
        }
        /// <summary>
        /// Left empty: the loadout holds no references to other loaded objects, so LoadData
        /// resolves its whole content in one pass.
        /// </summary>
        public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
        {

        }
        public SaveDataType SaveData()
        {
            // Each stack is saved through ItemStack.SaveData into a new list, so the record does
            // not share the live stacks.
            var data = new SaveDataQuestInventoryLoadout();
            data.LoadoutName = LoadoutName;
            data.Loadout = new List<ItemStack.SaveDataItemStack>();
            foreach (var loadout in Loadout)
            {
                data.Loadout.Add(loadout.SaveData() as ItemStack.SaveDataItemStack);
            }
            return data;
        }
        [System.Serializable]
        public class SaveDataQuestInventoryLoadout : SaveDataType
        {
            public string LoadoutName;
            public List<ItemStack.SaveDataItemStack> Loadout = new List<ItemStack.SaveDataItemStack>();
            /// <summary>
            /// Entry point used by LoadHubData and LoadDataForNGPlus to rebuild a loadout from its
            /// record.
            /// </summary>
            public override ISavable GetLoadedData(Database globalDatabase)
            {
                var data = new QuestInventoryLoadoutStruct();
                data.LoadData(this, globalDatabase);
                return data;
            }
        }
    }

    #endregion

    #region Persistant QuestMap Info

    /// <summary>
    /// SaveQuestMapSceneData calls SaveData on this without a null check, so a quest has to be set
    /// when quest map data is saved.
    /// </summary>
    public BaseQuest CurrentQuest;
    public List<BaseQuest> CurrentAvailableQuests = new List<BaseQuest>();
    /// <summary>
    /// AddSpecialQuestToList moves an entry from here into CurrentAvailableQuests.
    /// </summary>
    public List<SpecialQuest> SpecialQuestsLeft = new List<SpecialQuest>();
    #endregion

    #region Quest Vars
    public bool QuestCompleted = false;
    public bool QuestFailed = false;
    public bool BattleStarted = false;

    /// <summary>
    /// The three event dialogue lists are saved as IDs. On load, IDs that GetEventDialogue cannot
    /// resolve leave null entries, which are then removed.
    /// </summary>
    public List<EventDialogue> OpenEventDialogues = new List<EventDialogue>();
    public List<EventDialogue> ActiveEventDialogues = new List<EventDialogue>();
    public List<EventDialogue> FinishedEventDialogues = new List<EventDialogue>();
    /// <summary>
    /// Saved as IDs. On load each ID goes through GetCharacter, and the results are added without a
    /// null filter.
    /// </summary>
    public List<Character> Adventurers = new List<Character>();
    /// <summary>
    /// Saved as full character records and loaded with both passes, like the available recruits.
    /// </summary>
    public List<Character> AdditionalQuestCharacters = new List<Character>();
    public List<BaseNonPlayableCharacter> AdditionalAllies = new List<BaseNonPlayableCharacter>();
    /// <summary>
    /// Null entries are skipped when saving, and IDs that resolve to no character are skipped when
    /// loading.
    /// </summary>
    public List<Character> DeathsToProcess = new List<Character>();

    /// <summary>
    /// Saved as full effect records. GetQuestMapSimpleEffect searches these for a simple effect of
    /// a given kind.
    /// </summary>
    public List<QuestMapEffect> CurrentQuestMapEffects = new List<QuestMapEffect>();

    public int CurrentVigor;

    public int BonusExp;
    public int TimePassed;
    public int TimesCamped;

    public List<QuestManager.QuestProgress> QuestProgresses = new List<QuestManager.QuestProgress>();

    /// <summary>
    /// Saved and loaded with the quest map data together with the other quest fields below.
    /// </summary>
    public QuestMapManager.ExhaustionPhases PartyExhaustion = QuestMapManager.ExhaustionPhases.NONE;
    public bool IgnoreExhaustion = false;
    public int CurrentAmbushChance = 0;
    public QuestMapManager.SwitchStates CurrentSwitchState = QuestMapManager.SwitchStates.NONE;
    public QuestMapManager.MessageStates CurrentMessageState = QuestMapManager.MessageStates.NONE;
    
    
    /// <summary>
    /// SaveQuestMapSceneData enumerates this list without a null check, so it has to exist when
    /// quest map data is saved.
    /// </summary>
    public List<ItemStack> ItemsToAdd;
    /// <summary>
    /// Its GetDungeonInformation result is what gets saved; loading fills DungeonV2Information and
    /// does not touch this object.
    /// </summary>
    public DungeonV2 DungeonV2;
    public DungeonV2.DungeonV2Information DungeonV2Information;
    public bool CombatLogOut;

    #endregion

    #endregion

    #region Functions

    #region AssetBundles
    /// <summary>
    /// Only starts loading the database scene. DatabasesAreLoaded reports when the sub-database
    /// references have been filled, and LoadDataForNGPlus polls it before reading data.
    /// </summary>
    public void LoadAsset(GlobalSceneManager globalSceneManager)
    {
        globalSceneManager.LoadDatabaseScene();
    }

    /// <summary>
    /// True only when all seven sub-databases are set; GlobalVariableTable is reached through
    /// GetInstance and is not part of this check.
    /// </summary>
    public bool DatabasesAreLoaded()
    {
        return CharactersDB != null && BattleNPCDatabase != null && ItemDB != null && HairDB != null && SkillsDB != null && MiscDatabase != null && QuestsDatabase != null;
    }
    #endregion
    #region Items
    /// <summary>
    /// Adds to the running count for the item's ID without touching GuildInventory. For example, a
    /// stored 3 plus an amount of 2 becomes 5, and an ID with no entry yet is inserted with 2.
    /// </summary>
    public void OnItemAdded(BaseItem baseItem, int amount)
    {
        int storedAmount;
        if (GuildInventoryAmount.TryGetValue(baseItem.ID, out storedAmount))
        {
            GuildInventoryAmount[baseItem.ID] = storedAmount + amount;
        }
        else
        {
            GuildInventoryAmount.Add(baseItem.ID, amount);
        }
    }

    /// <summary>
    /// Subtracts from the running count and clamps at zero: a stored 3 minus 5 becomes 0. An ID
    /// with no entry is ignored rather than inserted, and GuildInventory is not touched.
    /// </summary>
    public void OnItemRemoved(BaseItem baseItem, int amount)
    {
        int storedAmount;
        if (GuildInventoryAmount.TryGetValue(baseItem.ID, out storedAmount))
        {
            int amountToSet = storedAmount - amount;
            if(amountToSet < 0)
            {
                amountToSet = 0;
            }

            GuildInventoryAmount[baseItem.ID] = amountToSet;
        }
    }

    /// <summary>
    /// Adds items to the guild inventory and keeps GuildInventoryAmount in step. It returns the
    /// stack that received the items: null for gold, the shared stack for stackable items, and the
    /// last stack created for non-stackable items, which is also null when the amount is 0.
    /// </summary>
    public ItemStack AddGuildItem(BaseItem baseItem, int amount)
    {
        ItemStack itemStack = null;

        // Items with this one fixed ID are added to Gold only; no stack is created and the running
        // count is not changed.
        if (baseItem.ID == "6b6e6f54-99b6-4f02-a460-4c020cd222a2")
        {
            Gold += amount;
        }
        else if (baseItem.IsStackable())
        {
            // Stackable items go to the first stack with the same base item ID, so items added
            // only through this path keep one stack per ID.
            itemStack =
                GuildInventory.FirstOrDefault(
                    (ItemStack Item) => { return Item.BaseItem.ID == baseItem.ID; });

            if (itemStack != null)
            {
                itemStack.addAmount(amount);
            }
            else
            {
                // ItemStack is a ScriptableObject, so it is created through CreateInstance by type
                // name and then initialised.
                itemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                itemStack.InitItemStack(baseItem, amount);

                GuildInventory.Add(itemStack);
            }
            OnItemAdded(baseItem, amount);
        }
        else
        {
            // Non-stackable items get one stack of amount 1 per unit. For example, an amount of 3
            // adds three stacks and raises the count by 3 with a single OnItemAdded call.
            for (int i = 0; i < amount; i++)
            {
                itemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                itemStack.InitItemStack(baseItem, 1);
                GuildInventory.Add(itemStack);
            }

            OnItemAdded(baseItem, amount);
        }

        return itemStack;
    }


    #endregion

    #region Other
    /// <summary>
    /// Forwards the event manager to the achievement manager.
    /// </summary>
    public void InitSteamAchievementManager(EventManager eventManager)
    {
        SteamAchievementManager.Init(eventManager);

    }

    /// <summary>
    /// The reverse of AddGuildItem. Gold is subtracted directly, with no check that enough exists
    /// and no count update. Stackable items reduce the first matching stack and drop it when it
    /// reaches zero or less. Non-stackable items remove up to amount matching stacks, one per loop
    /// pass. For both item paths the running count drops by the requested amount, clamped at zero.
    /// </summary>
    public ItemStack RemoveItemStackless(BaseItem baseItem, int amount)
    {
        ItemStack returnvalue = null;
        if (baseItem.ID == "6b6e6f54-99b6-4f02-a460-4c020cd222a2")
        {
            Gold -= amount;
            return returnvalue;
        }

        else if (baseItem.IsStackable())
        {
            returnvalue =
                GuildInventory.FirstOrDefault((ItemStack item) => { return item.BaseItem.ID == baseItem.ID; });

            // Expects a matching stack to be present; FirstOrDefault gives null when none exists.
            returnvalue.removeAmount(amount);

            if (returnvalue.Amount <= 0)
            {
                GuildInventory.Remove(returnvalue);
            }
        }
        else
        {
            // Each pass searches again from the start of the list, so repeated matches are removed
            // in list order. The returned stack is the one found in the last pass, or null if that
            // pass found nothing.
            for (int i = 0; i < amount; i++)
            {
                returnvalue = GuildInventory.FirstOrDefault((ItemStack item) => { return item.BaseItem.ID == baseItem.ID; });
                if (returnvalue != null)
                {
                    GuildInventory.Remove(returnvalue);
                }
            }
        }

        OnItemRemoved(baseItem, amount);

        return returnvalue;
    }

    /// <summary>
    /// Recruiting goes through OnAddedRecruitedCharacter, which ignores a character who is already
    /// on the roster.
    /// </summary>
    public void RecruitCharacter(Character character)
    {
        OnAddedRecruitedCharacter(character);
    }

    /// <summary>
    /// Inserts or overwrites the packed sorting and filter values for one filter ID.
    /// </summary>
    public void OnFilterChanged(string ID, Vector3Int vector3Int)
    {
        Vector3Int trueVector;
        if(FilterSettings.TryGetValue(ID, out trueVector))
        {
            FilterSettings[ID] = vector3Int;
        }
        else
        {
            FilterSettings.Add(ID, vector3Int);
        }
    }

    /// <summary>
    /// Inserts or overwrites one named toggle value.
    /// </summary>
    public void OnToggleChanged(string ID, bool boolean)
    {
        bool storedBool;
        if(ToggleSettings.TryGetValue(ID, out storedBool))
        {
            ToggleSettings[ID] = boolean;
        }
        else
        {
            ToggleSettings.Add(ID, boolean);
        }
    }

    /// <summary>
    /// Restarts the event's cooldown at its full period. An unknown ID is ignored.
    /// </summary>
    public void SetHubsceneEventOnCooldown(string id)
    {
        HubsceneEvent hubsceneEvent = PossibleHubsceneEvents.FirstOrDefault(ev => ev.ID == id);
        if(hubsceneEvent != null)
        {
            hubsceneEvent.CurrentCooldown = hubsceneEvent.CooldownPeriod;
        }
    }

    /// <summary>
    /// Removes every possible hubscene event with this ID.
    /// </summary>
    public void RemoveHubsceneEventFromPossibleEvents(string id)
    {
        PossibleHubsceneEvents.RemoveAll(ev => ev.ID == id);
    }

    /// <summary>
    /// Moves a special quest from the pending list into the available quests; Remove does nothing
    /// when the quest was not pending.
    /// </summary>
    public void AddSpecialQuestToList(SpecialQuest specialQuest)
    {
        CurrentAvailableQuests.Add(specialQuest);
        SpecialQuestsLeft.Remove(specialQuest);
    }

    /// <summary>
    /// Returns the live list, so changes made by the caller change the stored roster.
    /// </summary>
    public List<Character> GetRecruitedCharacters()
    {
        return RecruitedCharacters;
    }

    /// <summary>
    /// Copies the given characters into a new list, so later changes to the caller's list do not
    /// reach the roster.
    /// </summary>
    public void SetCharacters(List<Character> characters)
    {
        RecruitedCharacters = new List<Character>();
        RecruitedCharacters.AddRange(characters);
    }

    /// <summary>
    /// Adopts the caller's list object itself, but only when the counts match; a different count
    /// leaves the roster unchanged. The members are not compared.
    /// </summary>
    public void SetCharacterOrder(List<Character> characters)
    {
        if(RecruitedCharacters.Count == characters.Count)
        {
            RecruitedCharacters = characters;
        }
    }

    /// <summary>
    /// Pops from the front of MainObjectivesLeft until it reaches an objective that is not
    /// completed. For example, with [A done, B open, C] left, B becomes current and [C] remains. If
    /// every remaining entry is completed, the last one popped stays current. An empty list leaves
    /// the current objective unchanged.
    /// </summary>
    public void FindNextMainObjective()
    {
        if (MainObjectivesLeft.Count > 0)
        {
            CurrentMainObject = null;
            while (CurrentMainObject == null || CurrentMainObject.IsCompleted())
            {
                if (MainObjectivesLeft.Count > 0)
                {
                    CurrentMainObject = MainObjectivesLeft[0];
                    MainObjectivesLeft.RemoveAt(0);
                }
                else
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The first time a point is reached, it records the current day, tells the story manager and
    /// checks achievements. Repeated calls skip that but still run CheckObjectives, so objectives
    /// are checked on every call.
    /// </summary>
    public void OnStoryPointReached(StoryManager.StoryPoints storyPoint)
    {
        if (!StoryPointReached(storyPoint))
        {
            StoryPointsReached.Add(new ReachedStorypoint() { StoryPoint = storyPoint, DayReached = CurrentDay });
            StoryManager.OnStoryPointReached(storyPoint);
            SteamAchievementManager.CheckStorypointAchievement(storyPoint, true);
            
        }
        CheckObjectives();
    }

    /// <summary>
    /// The day is taken from CurrentDay when the point is recorded, which the minDays overload of
    /// StoryPointReached compares against.
    /// </summary>
    [System.Serializable]
    public struct ReachedStorypoint
    {
        public StoryManager.StoryPoints StoryPoint;
        public int DayReached;
    }

    /// <summary>
    /// Adds reputation, but a rank change only goes through if the new rank's requirements are met.
    /// Suppose the next rank starts at 100 and Reputation is 90. Adding 20 gives 110 when the
    /// requirements hold and fires that rank's story point, or caps at 99 when they fail. If a
    /// larger gain skips a rank whose requirements fail, the next rank is tried instead: passing
    /// sets Reputation exactly to its threshold and discards the rest of the gain, while failing
    /// caps one point below it.
    /// </summary>
    public void IncreaseReputation(int reputation)
    {
        UtilityClass.ReputationRanks oldRank = UtilityClass.GetReputationRank(Reputation);
        UtilityClass.ReputationRanks newRank = UtilityClass.GetReputationRank(Reputation + reputation);
        bool setPoints = true;
        if (oldRank != newRank)
        {
            // The requirement entry is looked up by the target rank in the table from
            // GlobalVariableTable.
            GlobalVariableTable.ReputationRanksPointRequirement reputationRankPointRequirement = GlobalVariableTable.GetInstance().ReputationRanksPointRequirements.FirstOrDefault(rank => rank.ReputationRank == newRank);
            if (!reputationRankPointRequirement.ReputationRankRequirement.DoesStateFulfillRequirements(this))
            {
                // Only reached when the requirements of the target rank fail and the target is not
                // the rank directly above the old one. The rank directly above is then checked on
                // its own.
                if ((int)oldRank + 1 != (int)newRank)
                {
                    reputationRankPointRequirement = GlobalVariableTable.GetInstance().ReputationRanksPointRequirements.FirstOrDefault(rank => (int)rank.ReputationRank == (int)oldRank + 1);
                    if (reputationRankPointRequirement.ReputationRankRequirement.DoesStateFulfillRequirements(this))
                    {
                        // Setting the points here and clearing setPoints stops the full gain from
                        // being added at the end.
                        Reputation = reputationRankPointRequirement.RequiredPoints;
                        newRank = oldRank + 1;
                        setPoints = false;
                    }
                    else
                    {
                        // The early return skips the story point switch, so no rank-up event
                        // fires.
                        Reputation = reputationRankPointRequirement.RequiredPoints - 1;
                        return;
                    }
                }
                else
                {
                    Reputation = reputationRankPointRequirement.RequiredPoints - 1;
                    return;
                }
            }
            // Maps the rank actually reached to its reputation story point. OnStoryPointReached
            // records the point once and also runs CheckObjectives.
            switch (newRank)
            {
                case UtilityClass.ReputationRanks.BARELY_KNOWN:
                    OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_BARELY_KNOWN);
                    break;
                case UtilityClass.ReputationRanks.ACKNOWLEDGED:
                    OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_ACKNOWLEDGED);
                    break;
                case UtilityClass.ReputationRanks.EXALTED:
                    OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_EXALTED);
                    break;
                case UtilityClass.ReputationRanks.GLORIOUS:
                    OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_GLORIOUS);
                    break;
                case UtilityClass.ReputationRanks.LEGENDARY:
                    OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_LEGENDARY);
                    break;
                case UtilityClass.ReputationRanks.RECOGNIZED:
                    OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_RECOGNIZED);
                    break;
                case UtilityClass.ReputationRanks.RESPECTED:
                    OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_RESPECTED);
                    break;
                case UtilityClass.ReputationRanks.WELL_KNOWN:
                    OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_WELL_KNOWN);
                    break;
                case UtilityClass.ReputationRanks.WIDELY_KNOWN:
                    OnStoryPointReached(StoryManager.StoryPoints.REPUTATION_WIDELY_KNOWN);
                    break;
            }
        }

        // Only skipped when the gain was cut down to a rank threshold above.
        if(setPoints)
        {
            Reputation += reputation;
        }
    }

    /// <summary>
    /// Lets the current main objective and each side objective check their goals against this
    /// state. Finished or failed side objectives are removed only after the loop, because a List
    /// cannot be changed while foreach enumerates it. The main objective is not replaced here;
    /// FindNextMainObjective does that.
    /// </summary>
    public void CheckObjectives()
    {
        if (CurrentMainObject != null)
        {
            CurrentMainObject.CheckGoal(this);
        }
        foreach (GameObjective sideObjective in SideObjectives)
        {
            sideObjective.CheckGoal(this);
        }


        SideObjectives.RemoveAll((GameObjective objective) => { return objective.IsCompleted() || objective.ObjectiveFailed(); });

    }

    /// <summary>
    /// The goal is checked before the objective joins SideObjectives. An objective that is already
    /// complete stays in the list until the next CheckObjectives removes it.
    /// </summary>
    public void AddSideObjective(GameObjective gameObjective)
    {
        gameObjective.CheckGoal(this);
        SideObjectives.Add(gameObjective);
        SideObjectivesLeft.Remove(gameObjective);
    }

    public bool StoryPointReached(StoryManager.StoryPoints storyPoint)
    {
        // The cast to a nullable struct makes FirstOrDefault return null when nothing matches;
        // with the plain struct it would return a default value that is not null.
        return StoryPointsReached.Where((ReachedStorypoint storyPR) => { return storyPR.StoryPoint == storyPoint; }).Cast<ReachedStorypoint?>().FirstOrDefault() != null;
    }

    public bool StoryPointReached(StoryManager.StoryPoints storyPoint, int minDays)
    {
        // True if the point was reached at least minDays days ago. For example, with CurrentDay 10
        // and minDays 3, the point must have been reached on day 7 or earlier.
        return StoryPointsReached.Where((ReachedStorypoint storyPR) => { return storyPR.StoryPoint == storyPoint && storyPR.DayReached <= (CurrentDay - minDays); }).Cast<ReachedStorypoint?>().FirstOrDefault() != null;
    }
    /// <summary>
    /// Fills the caller's object and returns it. Lists not replaced here, such as characters,
    /// relationships, parties, story points, tutorials, events, camp dialogues, hubscene events and
    /// titles, are appended to, so a reused object would collect duplicates. Filters, toggles,
    /// objectives, New Game Plus lists and class loadouts get fresh lists first.
    /// </summary>
    public SaveDataGeneral SaveGeneralData(SaveDataGeneral saveDataGeneral)
    {
        saveDataGeneral.GuildMasterName = GuildMasterName;
        saveDataGeneral.SkipTutorial = SkipTutorial;

        foreach (Character character in AllCharacters)
        {
            saveDataGeneral.AllCharacters.Add(character.SaveData() as SaveDataCharacter);
        }

        foreach (KeyValuePair<string, RelationShip> relationship in AllRelationships)
        {
            // Relationships with a null character are left out of the save.
            if (relationship.Value.RelatedCharacter1 != null && relationship.Value.RelatedCharacter2 != null)
            {
                saveDataGeneral.AllRelationships.Add(relationship.Value.SaveData() as RelationShip.SaveDataRelationship);
            }
        }

        foreach (AdventurerParty adventurerParty in AdventurerParties)
        {
            saveDataGeneral.AdventurerParties.Add(adventurerParty.SaveData() as AdventurerParty.SaveDataAdventurerParty);
        }

        foreach (ReachedStorypoint storyPoint in StoryPointsReached)
        {
            // Story points are structs, so each one is copied by value.
            saveDataGeneral.StoryPointsReached.Add(storyPoint);
        }
        foreach (string tutorial in CompletedTutorials)
        {
            saveDataGeneral.CompletedTutorials.Add(tutorial);
        }
        foreach (WorldEvent worldEvent in NotRepeatableEvents)
        {
            // Only the event ID is stored; LoadDataGeneral resolves it again through
            // GetWorldEvent.
            saveDataGeneral.NotRepeatableEvents.Add(worldEvent.ID);
        }

        // Unpacks each Vector3Int into named fields: x as the sorting type, y as the sorting order
        // and z as the current filter.
        saveDataGeneral.SavedItemfilterSettings = new List<SavedFilterSetting>();
        foreach (var filterSetting in FilterSettings)
        {
            saveDataGeneral.SavedItemfilterSettings.Add(new SavedFilterSetting()
            { ID = filterSetting.Key, SortingType = filterSetting.Value.x, SortingOrder = filterSetting.Value.y, CurrentFilter = filterSetting.Value.z });
        }
        saveDataGeneral.AssignmentWindowFilter = this.AssignmentWindowFilter;
        saveDataGeneral.HubAdventurerDisplayMultipleRows = this.HubAdventurerDisplayMultipleRows;
        

        saveDataGeneral.SavedToggleSettings = new List<SavedToggleSetting>();
        foreach (var toggleSetting in ToggleSettings)
        {
            saveDataGeneral.SavedToggleSettings.Add(new SavedToggleSetting()
            { ID = toggleSetting.Key, Value = toggleSetting.Value });
        }

        // The live list itself is stored, not a copy; a null list is saved as an empty one.
        if(WorldEventsCooldown != null)
        {
            saveDataGeneral.WorldEventsCooldown = WorldEventsCooldown;
        }
        else
        {
            saveDataGeneral.WorldEventsCooldown = new List<WorldEventOnCooldownStruct>();
        }

        foreach (CampDialogue campDiag in AvailableCampDialogues)
        {
            saveDataGeneral.AvailableCampDialogues.Add(campDiag.SaveData() as CampDialogue.SaveDataCampDialogue);
        }

        saveDataGeneral.AssignmentsUnlocked = AssignmentsUnlocked;

        saveDataGeneral.HubSceneIntroductionPlayed = HubSceneIntroductionPlayed;
        saveDataGeneral.QuestmapIntroductionPlayed = QuestmapIntroductionPlayed;
        saveDataGeneral.CraftingReady = CraftingReady;
        saveDataGeneral.GuildIntroductionDone = GuildIntroductionDone;
        saveDataGeneral.ProposalUnlocked = ProposalUnlocked;
        saveDataGeneral.PartyUnlocked = PartyUnlocked;

        saveDataGeneral.FirstSkillTaught = FirstSkillTaught;
        saveDataGeneral.FirstItemCrafted = FirstItemCrafted;
        saveDataGeneral.FirstPotionCrafted = FirstPotionCrafted;
        saveDataGeneral.FirstPartyCreated = FirstPartyCreated;


        // These two lists are stored by reference, so the save object shares them with this object
        // until it is written out.
        saveDataGeneral.NotRepeatableDialogueScenes = NotRepeatableDialogueScenes;
        saveDataGeneral.AlreadyUnlockedSideStories = AlreadyUnlockedSideStories;

        saveDataGeneral.GameStatistic = GameStatistics;
        saveDataGeneral.BattleSpeedScale = BattleSpeedScale;
        saveDataGeneral.OcclusionToggle = OcclusionToggle;
        saveDataGeneral.SimpleBattlCharacterToggle = SimpleBattlCharacterToggle;
        saveDataGeneral.Difficulty = Difficulty;
        // Saved for every difficulty, but only CUSTOM reads it back.
        saveDataGeneral.CurrentDifficultySetting = CurrentDifficultySetting;
        // The save field stays null when there is no current main objective, and loading checks
        // for that null.
        if (CurrentMainObject != null)
        {
            saveDataGeneral.CurrentMainObject = CurrentMainObject.SaveData() as GameObjective.SaveDataGameObjective;
        }
        saveDataGeneral.MainObjectivesLeft = new List<GameObjective.SaveDataGameObjective>();
        foreach (GameObjective mainObjective in MainObjectivesLeft)
        {
            saveDataGeneral.MainObjectivesLeft.Add(mainObjective.SaveData() as GameObjective.SaveDataGameObjective);
        }
        saveDataGeneral.SideObjectives = new List<GameObjective.SaveDataGameObjective>();
        foreach (GameObjective sideObjective in SideObjectives)
        {
            saveDataGeneral.SideObjectives.Add(sideObjective.SaveData() as GameObjective.SaveDataGameObjective);
        }
        saveDataGeneral.SideObjectivesLeft = new List<GameObjective.SaveDataGameObjective>();
        foreach (GameObjective sideObjectiveLeft in SideObjectivesLeft)
        {
            saveDataGeneral.SideObjectivesLeft.Add(sideObjectiveLeft.SaveData() as GameObjective.SaveDataGameObjective);
        }
        foreach (HubsceneEvent hubsceneEvent in PossibleHubsceneEvents)
        {
            saveDataGeneral.PossibleHubsceneEvents.Add(hubsceneEvent.SaveData() as HubsceneEvent.SaveDataHubsceneEvent);

        }
        saveDataGeneral.FirstQuestCompleted = FirstQuestCompleted;
        saveDataGeneral.DeathResistTutorial = DeathResistTutorial;
        saveDataGeneral.BraveryTutorial = BraveryTutorial;
        saveDataGeneral.KnockbackTutorial = KnockbackTutorial;
        saveDataGeneral.LevelupTutorial = LevelupTutorial;
        saveDataGeneral.RelationTutorial = RelationTutorial;
        saveDataGeneral.EndingDayTutorial = EndingDayTutorial;
        saveDataGeneral.EliteTutorial = EliteTutorial;
        saveDataGeneral.CompletedAQuestSuccessfullyThisWeek = CompletedAQuestSuccessfullyThisWeek;
        saveDataGeneral.HealingTutorial = HealingTutorial;
        saveDataGeneral.SideStoriesUnlocked = SideStoriesUnlocked;
        saveDataGeneral.RightClickCharacterOverviewTutorialDone = RightClickCharacterOverviewTutorialDone;
        saveDataGeneral.IronMan = IronMan;
        //New Game Settings
        saveDataGeneral.SaintUpdate = SaintUpdate;
        saveDataGeneral.WitchUpdate = WitchUpdate;
        saveDataGeneral.AchievementChecked = AchievementCheck;
        // SaveNGPSettings is a struct field of a class, so its members can be assigned in place
        // one by one.
        saveDataGeneral.SaveNGPSettings.BossAdditionalTurns = NGPSetting.BossAdditionalTurns;
        saveDataGeneral.SaveNGPSettings.DeathResistReduction = NGPSetting.DeathResistReduction;
        saveDataGeneral.SaveNGPSettings.RestartGrowth = NGPSetting.RestartGrowth;
        saveDataGeneral.SaveNGPSettings.NPGTimes = NGPSetting.NPGTimes;
        saveDataGeneral.SaveNGPSettings.NGPUniqueTraits = NGPSetting.NGPUniqueTraits;
        saveDataGeneral.SaveNGPSettings.NoT3ClassLimit= NGPSetting.NoT3ClassLimit;
        saveDataGeneral.SaveNGPSettings.KeepProposals= NGPSetting.KeepProposals;
        saveDataGeneral.SaveNGPSettings.BodyGuards=NGPSetting.BodyGuards;
        saveDataGeneral.SaveNGPSettings.BanditRemnants=NGPSetting.BanditRemnants;
        // The HashSet is flattened into a list, which loading turns back into a set.
        saveDataGeneral.SaveNGPSettings.NPGEnemyIDs=new List<string>();
        if (NGPSetting.EnemyNGPAdditionalSkills != null)
        {
            foreach (string skillID in NGPSetting.EnemyNGPAdditionalSkills)
            {
                saveDataGeneral.SaveNGPSettings.NPGEnemyIDs.Add(skillID);
            }
        }

        saveDataGeneral.SaveNGPSettings.SecondInCommand=NGPSetting.SecondInCommand;
        saveDataGeneral.SaveNGPSettings.StartingGold=NGPSetting.StartingGold;
        // Only the dictionary values are stored, because each modifier carries its BattleStat,
        // which loading uses as the key again.
        saveDataGeneral.SaveNGPSettings.StatModifiers = new List<StatModifierStruct>();
        if (NGPSetting.StatModifiers != null)
        {
            foreach (var statModifier in NGPSetting.StatModifiers)
            {
                saveDataGeneral.SaveNGPSettings.StatModifiers.Add(statModifier.Value);
            }
        }

        foreach (AdventurerTitle adventurerTitle in CurrentAdventurerTitles)
        {
            saveDataGeneral.SaveDataAdventurerTitles.Add(adventurerTitle.SaveData() as AdventurerTitle.SaveDataAdventurerTitle);
        }

        // The six-slot arrays are flattened into one list. Empty slots are skipped, and each
        // record keeps its class ID and slot number so loading can put it back in place.
        saveDataGeneral.saveDataClassLoadouts = new List<ClassLoadout.SaveDataClassLoadout>();
        foreach (var classLoadout in ClassLoadOuts)
        {
            foreach (var loadout in classLoadout.Value)
            {
                if (loadout != null)
                {
                    saveDataGeneral.saveDataClassLoadouts.Add(loadout.SaveData() as ClassLoadout.SaveDataClassLoadout);
                }
            }
        }

        return saveDataGeneral;
    }

    
    /// <summary>
    /// Sets up a New Game Plus run from the carried characters and items. Story progress,
    /// tutorials, objectives, settings and quest state are reset. Proposals, titles, guild upgrades
    /// and market tiers carry over only when NGPSetting.KeepProposals is set. This should run after
    /// NGPSetting and Difficulty are set, because both are read here.
    /// </summary>
    public void SetDataForNewGamePlus(List<Character> characters, List<ItemStack> itemStacksNGPlus, bool ironMan)
    {



        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        //Set settings

        IronMan = ironMan;

        // The carried characters become both the master list and, through SetCharacters, a
        // separate roster copy.
        AllCharacters.Clear();
        AllCharacters.AddRange(characters);
        SetCharacters(characters);

        // Relationship keys are collected first and removed after the loop, because a Dictionary
        // cannot be changed while foreach enumerates it.
        List<string> ToRemoveRelations = new List<string>();
        foreach(var relationship in AllRelationships)
        {
            // A relationship is dropped when either side is not among the carried characters.
            // Contains is false for a null side, so relationships with a missing character are
            // dropped too, and the null checks below keep RemoveRelationship from being called on
            // null.
            if (!AllCharacters.Contains(relationship.Value.RelatedCharacter1) || !AllCharacters.Contains(relationship.Value.RelatedCharacter2))
            {
                ToRemoveRelations.Add(relationship.Key);
                if (relationship.Value.RelatedCharacter1 != null)
                {
                    relationship.Value.RelatedCharacter1.RemoveRelationship(relationship.Value);
                }
                if (relationship.Value.RelatedCharacter2 != null)
                {
                    relationship.Value.RelatedCharacter2.RemoveRelationship(relationship.Value);
                }
            }
        }
        
        foreach(string relationshipID in ToRemoveRelations)
        {
            AllRelationships.Remove(relationshipID);
        }

        if (NGPSetting.KeepProposals)
        {
            

            // Parties keep only recruited members, a leader who was not carried over is cleared,
            // and parties left with no members are removed.
            foreach (AdventurerParty adventurerParty in AdventurerParties)
            {
                adventurerParty.Members.RemoveAll(character => !RecruitedCharacters.Contains(character));
                if(adventurerParty.Leader != null)
                {
                    if (!RecruitedCharacters.Contains(adventurerParty.Leader))
                    {
                        adventurerParty.Leader = null;
                    }
                }
            }

            AdventurerParties.RemoveAll(party => party.Members.Count == 0);

            // Titles check their progress against the carried characters and lose their assigned
            // character if that character did not carry over.
            foreach(AdventurerTitle adventurerTitle in CurrentAdventurerTitles)
            {
                adventurerTitle.ValidateProgresses(AllCharacters);
                if(!AllCharacters.Contains(adventurerTitle.GetAssignedCharacter()))
                {
                    adventurerTitle.SetCharacter(null);
                }
            }
        }
        else
        {
            // Without kept proposals, every party is removed and each character's Party link is
            // cleared to match, and titles start from an empty list.
            AdventurerParties.Clear();
            foreach(Character character in AllCharacters)
            {
                character.Party = null;
            }
            CurrentAdventurerTitles = new List<AdventurerTitle>();
        }

        StoryPointsReached = new List<ReachedStorypoint>();
        // Each carried character is returned to a plain starting state: normal state, no
        // assignment or class training, no mood changes or injuries, and standard equipment. With
        // RestartGrowth the character is also restarted.
        foreach (Character character in AllCharacters)
        {
            character.UpdateSkillHotKeys();
            character.SetCharacterState(Character.CharacterStates.NORMAL);
            character.CurrentAssignment = null;
            character.CurrentClassTraining = null;
            character.ResetAllMoodChanges();
            character.HealInjuries();

            if (NGPSetting.RestartGrowth)
            {
                character.Restart();
            }
            character.NGPCharacter = true;
            ItemDB.EquipStandardEquipmentForAdventurer(character);
        }



        //Tutorials
        CompletedTutorials.Clear();
        NotRepeatableEvents.Clear();

        //Settings
        FilterSettings = new Dictionary<string, Vector3Int>();
        AssignmentWindowFilter = 0;
        HubAdventurerDisplayMultipleRows = false;
        ToggleSettings = new Dictionary<string, bool>();
        //WorldEvent
        WorldEventsCooldown = new List<WorldEventOnCooldownStruct>();
        AvailableCampDialogues.Clear();
        AssignmentsUnlocked = false;
        QuestmapIntroductionPlayed = false;
        CraftingReady = false;
        GuildIntroductionDone = false;
        HubSceneIntroductionPlayed = false;
        ProposalUnlocked = false;
        PartyUnlocked = false;
        FirstSkillTaught = false;
        FirstItemCrafted = false;
        FirstPotionCrafted = false;
        FirstPartyCreated = false;

        //Not Repeatable dialogue 
        NotRepeatableDialogueScenes = new List<string>();
        AlreadyUnlockedSideStories = new List<string>();

        // This list was already replaced a few lines above.
        NotRepeatableDialogueScenes = new List<string>();
        CurrentMainObject = null;
        MainObjectivesLeft = new List<GameObjective>();
        SideObjectives = new List<GameObjective>();
        SideObjectivesLeft = new List<GameObjective>();
        //Reset
        PossibleHubsceneEvents.Clear();

        FirstQuestCompleted = false;
        DeathResistTutorial = false;
        BraveryTutorial = false;
        KnockbackTutorial = false;
        LevelupTutorial = false;
        RelationTutorial = false;
        EndingDayTutorial = false;
        EliteTutorial = false;
        CompletedAQuestSuccessfullyThisWeek = false;
        HealingTutorial =false;
        SideStoriesUnlocked = false;
        RightClickCharacterOverviewTutorialDone = false;

        // Presets reload their template from GlobalVariableTable. CUSTOM keeps the current values
        // but gets a DayPeriod of 50 when it was 0.
        switch (Difficulty)
        {
            case Difficulties.CUSTOM:
                if (CurrentDifficultySetting.LevelGrowth.DayPeriod == 0)
                {
                    CurrentDifficultySetting.LevelGrowth.DayPeriod = 50;
                }
                break;
            case Difficulties.EASY:
                CurrentDifficultySetting = GlobalVariableTable.GetInstance().EasyDifficultyTemplate.DifficultySetting;
                break;
            case Difficulties.NORMAL:
                CurrentDifficultySetting = GlobalVariableTable.GetInstance().NormalDifficultyTemplate.DifficultySetting;
                break;
            case Difficulties.HARD:
                CurrentDifficultySetting = GlobalVariableTable.GetInstance().HardDifficultyTemplate.DifficultySetting;
                break;
            case Difficulties.VERY_HARD:
                CurrentDifficultySetting = GlobalVariableTable.GetInstance().VeryHardDifficultyTemplate.DifficultySetting;
                break;
        }



        //New Game Settings
        AchievementCheck = true;
        SaintUpdate = true;
        WitchUpdate = true;

        // Hub
        ClassLoadOuts = new Dictionary<CharacterClass, ClassLoadout[]>();
        CurrentDay = 0;
        // A positive New Game Plus starting gold replaces the table's starting gold. For example,
        // 0 falls back to GlobalVariableTable.StartingGold.
        if (NGPSetting.StartingGold > 0)
        {
            Gold = NGPSetting.StartingGold;
        }
        else
        {
            Gold = globalVariableTable.StartingGold;
        }
        PreviousGoldAmount = 0;
        Reputation = 0;

        // Guild upgrades, upgrade flags, limits and shop tiers reset only without kept proposals,
        // which makes them carry over otherwise. MaxPartySize and MaxLevelTraining are reset to
        // the literal values 4 and 2.
        if (!NGPSetting.KeepProposals)
        {
            MaxPartySize = 4;
            MaxLevelTraining = 2;
            PartyLimit = globalVariableTable.StartingPartyLimit;
            AdventurerLimit = globalVariableTable.StartingAdventurerLimit;
            ScoutUpgrade = false;
            LeaderUpgrade = false;
            DonationUpgrade = false;
            TrainingsgroundUpgrade = false;
            TeamworkTrainingUpgrade = false;
            DinerRoomUpgrade = false;
            ConfessionBoothUpgrade = false;
            CelebrationUpgrade = false;
            SpreadingNameAdventurerUpgrade = false;
            SpreadingNamePartyUpgrade = false;
            UnlockedTeamworkSkills = 0;
            PermanentMoodChanges.Clear();
            CurrentGuildUpgrades.Clear();
            RestHealingFactor = globalVariableTable.StartingRestHealingFactor;

            MarketCurrentNonReplenishableMerchandise.Clear();
            MarketCurrentTier = 0;
            MarketCurrentRandomizedValue = 0;
            GuaranteedRarityAmountStructs = new List<LootTableBase.GuaranteedRarityAmountStruct>();
            BlacksmithCurrentTier = 0;
            EnhancementUnlocked = false;
            UnlockedBlacksmithRecipes = new List<string>();
            AlchemistCurrentTier = 0;

        }

        DeadCharacters.Clear();

        GuildEffects.Clear();
        // The guild inventory is replaced by the carried stacks. Counts are rebuilt with the stack
        // amount for stackable items and 1 for each non-stackable stack.
        GuildInventory.Clear();
        GuildInventoryAmount.Clear();
        foreach (var item in itemStacksNGPlus)
        {
            if (item.BaseItem.IsStackable())
            {
                OnItemAdded(item.BaseItem, item.Amount);
            }
            else
            {
                OnItemAdded(item.BaseItem, 1);
            }

            GuildInventory.Add(item);
        }

        AlchemistUnlocked = false;

        TrainingsgroundTutorialPlayed = false;

        DonationUnlockedNotified = false;
        ConfessionUnlockedNotified = false;
        EnhancementUnlockedNotified = false;
        PartyTutorialPlayed = false;
        PartyUnlockedNotified = false;
        MealUnlockedNotified = false;
        LevelTrainingUnlockedNotified = false;

        CurrentResearch = null;
        EnemyTierInfoUnlocked = 0;

        CharactersInHealing = new List<Character>();
        CurrentActiveBlessing = null;
        CharactersInHealing.Clear();

        CurrentlyAvailableBooks.Clear();
        MarketCurrentMerchandise.Clear();

        ClassTrainings = new List<ClassTraining>();
        PartyTrainings = new List<PartyTraining>();

        UnlockedTrainers = new List<Trainer>();

        CurrentlyAvailableRecruits.Clear();

        HadMealTodayAlready = false;
        DrinkingCharacters = new List<Character>();
        Reports = new List<Report>();
        MapLocationQuestGiverStates = new List<MapLocationQuestGiverUI.MapLocationQuestGiverState>();

        OpenAssignments = new List<Assignment.AssignmentState>();
        ActiveAssignments = new List<Assignment.AssignmentState>();
        CompletedAssignments = new List<Assignment.AssignmentState>();
        UnlockedExtraSupplies = 0;

        CurrentAvailableQuests = new List<BaseQuest>();
        SpecialQuestsLeft = new List<SpecialQuest>();


        OpenEventDialogues.Clear();
        ActiveEventDialogues.Clear();
        FinishedEventDialogues.Clear();

        // Rebuilds the replenishable stock. With kept proposals, researched merchant-merchandise
        // upgrades still in CurrentGuildUpgrades add their items. Without them, the list was
        // cleared earlier, so only the tier-1 items remain.
        MarketCurrentReplenishableMerchandise.Clear();
        MarketCurrentReplenishableMerchandise.AddRange(UtilityClass.ConvertItemstackStruct(globalVariableTable.MerchantMerchandiseTier1));
        //Add additional merchandise if unlocked
        List<ItemStack> extraMerchandise = new List<ItemStack>();
        foreach (GuildUpgrade guildUpgrade in CurrentGuildUpgrades)
        {
            // GetType() must equal the type exactly, so subclasses of
            // GuildUpgradeMerchantMerchandise are not included.
            if (guildUpgrade.Researched && guildUpgrade.GetType() == typeof(GuildUpgradeMerchantMerchandise))
            {
                foreach (ItemStack.ItemStackStruct itemStackStruct in (guildUpgrade as GuildUpgradeMerchantMerchandise).ItemStacks)
                {
                    ItemStack itemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                    itemStack.InitItemStack(itemStackStruct.BaseItem, itemStackStruct.Amount);
                    extraMerchandise.Add(itemStack);
                }
            }
        }
        // The extra merchandise is sorted with the given arguments and the located TextManager
        // before it is appended after the tier-1 items.
        TextManager textManager = null;
        UtilityClass.FindTextManager(ref textManager);
        extraMerchandise = UtilityClass.SortItemBy(2, 0, textManager, extraMerchandise);
        MarketCurrentReplenishableMerchandise.AddRange(extraMerchandise);
    }

    /// <summary>
    /// Rebuilds general state from a save in two passes. First characters, relationships and
    /// parties are created from their records; then each resolves its references, because those can
    /// point at any of the other objects. After that come story points, tutorials, events,
    /// settings, objectives, difficulty, New Game Plus settings, titles and class loadouts.
    /// </summary>
    public void LoadDataGeneral(SaveDataGeneral saveDataGeneral)
    {
        if (!string.IsNullOrEmpty(saveDataGeneral.GuildMasterName))
        {
            GuildMasterName = saveDataGeneral.GuildMasterName;
        }
        else
        {
            // A save with an empty guild master name loads with "A".
            GuildMasterName = "A";
        }

        SkipTutorial = saveDataGeneral.SkipTutorial;

        AllCharacters.Clear();
        foreach (SaveDataCharacter character in saveDataGeneral.AllCharacters)
        {
            AllCharacters.Add(character.GetLoadedData(this) as Character);
        }

        AllRelationships.Clear();
        foreach (RelationShip.SaveDataRelationship relationship in saveDataGeneral.AllRelationships)
        {
            RelationShip relation = relationship.GetLoadedData(this) as RelationShip;
            // Dictionary.Add throws on a duplicate key, so the save has to hold unique
            // relationship IDs.
            AllRelationships.Add(relation.ID, relation);
        }

        AdventurerParties.Clear();
        foreach (AdventurerParty.SaveDataAdventurerParty party in saveDataGeneral.AdventurerParties)
        {
            AdventurerParties.Add(party.GetLoadedData(this) as AdventurerParty);
        }

        StoryPointsReached = new List<ReachedStorypoint>();
        foreach (ReachedStorypoint storyPoint in saveDataGeneral.StoryPointsReached)
        {
            StoryPointsReached.Add(storyPoint);
        }

        // The second pass walks the saved records again and finds each loaded relationship by ID,
        // since the dictionary has no order to pair them by.
        int counter = 0;
        foreach (RelationShip.SaveDataRelationship relationship in saveDataGeneral.AllRelationships)
        {
            RelationShip loadedRelation = AllRelationships.GetValueOrDefault(relationship.ID);
            if (loadedRelation != null)
            {
                loadedRelation.LoadReferences(relationship, this);


                // Once references are resolved, a relationship whose two characters are the same
                // object is removed. Removing from the dictionary is allowed here because the loop
                // enumerates the save list, not the dictionary.
                if (loadedRelation.RelatedCharacter1 == loadedRelation.RelatedCharacter2)
                {
                    AllRelationships.Remove(loadedRelation.ID);
                }
            }
            
        }

        counter = 0;
        // Characters are paired with their records by position. This works because AllCharacters
        // was built from the same record list in the same order just above; the bound check guards
        // against a shorter list.
        foreach (SaveDataCharacter character in saveDataGeneral.AllCharacters)
        {
            if (counter < AllCharacters.Count)
            {
                AllCharacters[counter].LoadReferences(character, this);
                counter++;
            }
        }

        counter = 0;
        foreach (AdventurerParty.SaveDataAdventurerParty party in saveDataGeneral.AdventurerParties)
        {
            if (counter < AdventurerParties.Count)
            {
                AdventurerParties[counter].LoadReferences(party, this);
                counter++;
            }
        }

        CompletedTutorials.Clear();
        foreach (string tutorial in saveDataGeneral.CompletedTutorials)
        {
            CompletedTutorials.Add(tutorial);
        }

        NotRepeatableEvents.Clear();
        foreach (string eventString in saveDataGeneral.NotRepeatableEvents)
        {
            // Events are resolved by ID through GetWorldEvent and added as returned.
            NotRepeatableEvents.Add(GetWorldEvent(eventString));
        }

        FilterSettings = new Dictionary<string, Vector3Int>();
        if (saveDataGeneral.SavedItemfilterSettings != null)
        {
            foreach (var filterSetting in saveDataGeneral.SavedItemfilterSettings)
            {
                // TryAdd keeps the first entry when a filter ID appears more than once in the
                // save.
                FilterSettings.TryAdd(filterSetting.ID, new Vector3Int(filterSetting.SortingType, filterSetting.SortingOrder, filterSetting.CurrentFilter));
            }
        }

        AssignmentWindowFilter = saveDataGeneral.AssignmentWindowFilter;
        HubAdventurerDisplayMultipleRows = saveDataGeneral.HubAdventurerDisplayMultipleRows;

        ToggleSettings = new Dictionary<string, bool>();
        if (saveDataGeneral.SavedToggleSettings != null)
        {
            foreach (var toggleSetting in saveDataGeneral.SavedToggleSettings)
            {
                ToggleSettings.TryAdd(toggleSetting.ID, toggleSetting.Value);
            }
        }


        if(saveDataGeneral.WorldEventsCooldown != null)
        {
            // The saved list is adopted by reference; a null list becomes an empty one.
            WorldEventsCooldown = saveDataGeneral.WorldEventsCooldown;
        }
        else
        {
            WorldEventsCooldown = new List<WorldEventOnCooldownStruct>();
        }
        AvailableCampDialogues.Clear();
        foreach (var campDiag in saveDataGeneral.AvailableCampDialogues)
        {
            AvailableCampDialogues.Add(campDiag.GetLoadedData(this) as CampDialogue);
        }

        AssignmentsUnlocked = saveDataGeneral.AssignmentsUnlocked;
        QuestmapIntroductionPlayed = saveDataGeneral.QuestmapIntroductionPlayed;
        CraftingReady = saveDataGeneral.CraftingReady;
        GuildIntroductionDone = saveDataGeneral.GuildIntroductionDone;
        HubSceneIntroductionPlayed = saveDataGeneral.HubSceneIntroductionPlayed;
        ProposalUnlocked = saveDataGeneral.ProposalUnlocked;
        PartyUnlocked = saveDataGeneral.PartyUnlocked;

        FirstSkillTaught = saveDataGeneral.FirstSkillTaught;
        FirstItemCrafted = saveDataGeneral.FirstItemCrafted;
        FirstPotionCrafted = saveDataGeneral.FirstPotionCrafted;
        FirstPartyCreated = saveDataGeneral.FirstPartyCreated;

        NotRepeatableDialogueScenes = saveDataGeneral.NotRepeatableDialogueScenes;
        if (saveDataGeneral.AlreadyUnlockedSideStories != null)
        {
            AlreadyUnlockedSideStories = saveDataGeneral.AlreadyUnlockedSideStories;
        }
        else
        {
            AlreadyUnlockedSideStories = new List<string>();
        }

        GameStatistics = saveDataGeneral.GameStatistic;
        // A null list from the save is replaced here, after GameStatistics has been copied.
        if (NotRepeatableDialogueScenes == null)
        {
            NotRepeatableDialogueScenes = new List<string>();
        }

        // Cleared first so that a save without a current objective does not keep the one from
        // before the load.
        CurrentMainObject = null;
        if (saveDataGeneral.CurrentMainObject != null)
        {
            CurrentMainObject = saveDataGeneral.CurrentMainObject.GetLoadedData(this) as GameObjective;
        }
        MainObjectivesLeft = new List<GameObjective>();
        foreach (GameObjective.SaveDataGameObjective mainObjective in saveDataGeneral.MainObjectivesLeft)
        {
            MainObjectivesLeft.Add(mainObjective.GetLoadedData(this) as GameObjective);
        }
        SideObjectives = new List<GameObjective>();
        foreach (GameObjective.SaveDataGameObjective sideObjective in saveDataGeneral.SideObjectives)
        {
            SideObjectives.Add(sideObjective.GetLoadedData(this) as GameObjective);
        }
        SideObjectivesLeft = new List<GameObjective>();
        foreach (GameObjective.SaveDataGameObjective sideObjectiveLeft in saveDataGeneral.SideObjectivesLeft)
        {
            SideObjectivesLeft.Add(sideObjectiveLeft.GetLoadedData(this) as GameObjective);
        }
        PossibleHubsceneEvents.Clear();
        foreach (HubsceneEvent.SaveDataHubsceneEvent eventHubScene in saveDataGeneral.PossibleHubsceneEvents)
        {
            PossibleHubsceneEvents.Add(eventHubScene.GetLoadedData(this) as HubsceneEvent);
        }
        FirstQuestCompleted = saveDataGeneral.FirstQuestCompleted;
        DeathResistTutorial = saveDataGeneral.DeathResistTutorial;
        BraveryTutorial = saveDataGeneral.BraveryTutorial;
        KnockbackTutorial = saveDataGeneral.KnockbackTutorial;
        LevelupTutorial = saveDataGeneral.LevelupTutorial;
        RelationTutorial = saveDataGeneral.RelationTutorial;
        EndingDayTutorial = saveDataGeneral.EndingDayTutorial;
        EliteTutorial = saveDataGeneral.EliteTutorial;
        CompletedAQuestSuccessfullyThisWeek = saveDataGeneral.CompletedAQuestSuccessfullyThisWeek;
        HealingTutorial = saveDataGeneral.HealingTutorial;
        SideStoriesUnlocked = saveDataGeneral.SideStoriesUnlocked;
        RightClickCharacterOverviewTutorialDone = saveDataGeneral.RightClickCharacterOverviewTutorialDone;
        IronMan = saveDataGeneral.IronMan;
        BattleSpeedScale = saveDataGeneral.BattleSpeedScale;
        SimpleBattlCharacterToggle = saveDataGeneral.SimpleBattlCharacterToggle;
        OcclusionToggle = saveDataGeneral.OcclusionToggle;
        Difficulty = saveDataGeneral.Difficulty;

        // The same difficulty selection as in the New Game Plus setup, except that CUSTOM takes
        // its values from the save before DayPeriod is checked.
        switch (Difficulty)
        {
            case Difficulties.CUSTOM:
                CurrentDifficultySetting = saveDataGeneral.CurrentDifficultySetting;
                if (CurrentDifficultySetting.LevelGrowth.DayPeriod == 0)
                {
                    CurrentDifficultySetting.LevelGrowth.DayPeriod = 50;
                }
                break;
            case Difficulties.EASY:
                CurrentDifficultySetting = GlobalVariableTable.GetInstance().EasyDifficultyTemplate.DifficultySetting;
                break;
            case Difficulties.NORMAL:
                CurrentDifficultySetting = GlobalVariableTable.GetInstance().NormalDifficultyTemplate.DifficultySetting;
                break;
            case Difficulties.HARD:
                CurrentDifficultySetting = GlobalVariableTable.GetInstance().HardDifficultyTemplate.DifficultySetting;
                break;
            case Difficulties.VERY_HARD:
                CurrentDifficultySetting = GlobalVariableTable.GetInstance().VeryHardDifficultyTemplate.DifficultySetting;
                break;
        }
        //New Game Settings
        AchievementCheck = saveDataGeneral.AchievementChecked;
        Timeplayed = saveDataGeneral.Timeplayed;
        SaintUpdate = saveDataGeneral.SaintUpdate;
        WitchUpdate = saveDataGeneral.WitchUpdate;
        NGPSetting.BossAdditionalTurns = saveDataGeneral.SaveNGPSettings.BossAdditionalTurns;
        NGPSetting.DeathResistReduction = saveDataGeneral.SaveNGPSettings.DeathResistReduction;
        NGPSetting.RestartGrowth = saveDataGeneral.SaveNGPSettings.RestartGrowth;
        NGPSetting.NPGTimes = saveDataGeneral.SaveNGPSettings.NPGTimes;
        NGPSetting.NGPUniqueTraits = saveDataGeneral.SaveNGPSettings.NGPUniqueTraits;
        NGPSetting.NoT3ClassLimit = saveDataGeneral.SaveNGPSettings.NoT3ClassLimit;
        NGPSetting.KeepProposals = saveDataGeneral.SaveNGPSettings.KeepProposals;
        NGPSetting.BodyGuards = saveDataGeneral.SaveNGPSettings.BodyGuards;
        NGPSetting.BanditRemnants = saveDataGeneral.SaveNGPSettings.BanditRemnants;
        // Always rebuilt as a new set, so a save without the list loads an empty set instead of
        // null.
        NGPSetting.EnemyNGPAdditionalSkills = new HashSet<string>();
        if (saveDataGeneral.SaveNGPSettings.NPGEnemyIDs != null)
        {
            foreach (var skillID in saveDataGeneral.SaveNGPSettings.NPGEnemyIDs)
            {
                NGPSetting.EnemyNGPAdditionalSkills.Add(skillID);
            }
        }

        NGPSetting.SecondInCommand = saveDataGeneral.SaveNGPSettings.SecondInCommand;
        NGPSetting.StartingGold = saveDataGeneral.SaveNGPSettings.StartingGold;
        // TryAdd keeps the first modifier for a repeated BattleStat.
        NGPSetting.StatModifiers = new Dictionary<UtilityClass.BattleStats, StatModifierStruct>();
        if (saveDataGeneral.SaveNGPSettings.StatModifiers != null)
        {
            foreach (var statMod in saveDataGeneral.SaveNGPSettings.StatModifiers)
            {
                NGPSetting.StatModifiers.TryAdd(statMod.BattleStat, statMod);
            }
        }
        // Walks the full title catalog from CharactersDB, not the save. Saved titles are loaded in
        // both passes, catalog titles without a save get new instances, and saved titles missing
        // from the catalog are dropped.
        CurrentAdventurerTitles = new List<AdventurerTitle>();
        foreach(AdventurerTitle adventurerTitle in GetAllAdventurerTitles())
        {
            AdventurerTitle.SaveDataAdventurerTitle saveData = saveDataGeneral.SaveDataAdventurerTitles.FirstOrDefault(savedata => savedata.ID == adventurerTitle.ID);
            if(saveData != null)
            {
                AdventurerTitle loadedData = saveData.GetLoadedData(this) as AdventurerTitle;
                loadedData.LoadReferences(saveData, this);
                CurrentAdventurerTitles.Add(loadedData);
            }
            else
            {
                CurrentAdventurerTitles.Add(adventurerTitle.GetNewInstance() as AdventurerTitle);
            }
        }
        // Rebuilds the six-slot arrays per class; a LoadoutSlot outside 0 to 5 would throw when
        // indexing.
        ClassLoadOuts = new Dictionary<CharacterClass, ClassLoadout[]>();
        if (saveDataGeneral.saveDataClassLoadouts != null)
        {
            foreach (var loadout in saveDataGeneral.saveDataClassLoadouts)
            {
                ClassLoadout classLoadout = loadout.GetLoadedData(this) as ClassLoadout;
                ClassLoadout[] loadouts;

                if (ClassLoadOuts.TryGetValue(classLoadout.RelatedClass, out loadouts))
                {
                    loadouts[classLoadout.LoadoutSlot] = classLoadout;
                }
                else
                {
                    loadouts = new ClassLoadout[6];
                    loadouts[classLoadout.LoadoutSlot] = classLoadout;
                    ClassLoadOuts.Add(classLoadout.RelatedClass, loadouts);
                }
            }
        }
    }

    /// <summary>
    /// Serializable container for general save data. The New Game Plus settings, filters and
    /// toggles are stored as lists and structs instead of sets and dictionaries.
    /// </summary>
    [System.Serializable]
    public class SaveDataGeneral
    {

        public string GuildMasterName;

        public bool SkipTutorial;

        public bool SimpleBattlCharacterToggle;
        public bool OcclusionToggle;
        /// <summary>
        /// A fresh save object defaults to a battle speed of 1, matching the field on Database.
        /// </summary>
        public float BattleSpeedScale = 1f;

        public int AssignmentWindowFilter;
        public bool HubAdventurerDisplayMultipleRows = false;

        public List<SavedFilterSetting> SavedItemfilterSettings = new List<SavedFilterSetting>();
        public List<SavedToggleSetting> SavedToggleSettings = new List<SavedToggleSetting>();

        public bool HubSceneIntroductionPlayed = false;
        public bool QuestmapIntroductionPlayed = false;
        public bool CraftingReady = false;
        public bool GuildIntroductionDone = false;
        public bool AssignmentsUnlocked = false;
        public bool ProposalUnlocked = false;
        public bool PartyUnlocked = false;
        public bool FirstSkillTaught = false;
        public bool FirstItemCrafted = false;
        public bool FirstPotionCrafted = false;
        public bool FirstPartyCreated = false;

        public List<ReachedStorypoint> StoryPointsReached = new List<ReachedStorypoint>();


        public List<SaveDataCharacter> AllCharacters = new List<SaveDataCharacter>();
        public List<RelationShip.SaveDataRelationship> AllRelationships = new List<RelationShip.SaveDataRelationship>();

        public List<AdventurerParty.SaveDataAdventurerParty> AdventurerParties = new List<AdventurerParty.SaveDataAdventurerParty>();


        public List<string> CompletedTutorials = new List<string>();
        public List<string> NotRepeatableEvents = new List<string>();
        public List<WorldEventOnCooldownStruct> WorldEventsCooldown = new List<WorldEventOnCooldownStruct>();
        public List<CampDialogue.SaveDataCampDialogue> AvailableCampDialogues = new List<CampDialogue.SaveDataCampDialogue>();

        public List<string> NotRepeatableDialogueScenes = new List<string>();
        public List<string> AlreadyUnlockedSideStories = new List<string>();

        public bool FirstQuestCompleted = false;
        public bool DeathResistTutorial = false;
        public bool BraveryTutorial = false;
        public bool KnockbackTutorial = false;
        public bool LevelupTutorial = false;
        public bool RelationTutorial = false;
        public bool EndingDayTutorial = false;
        public bool EliteTutorial = false;
        public bool CompletedAQuestSuccessfullyThisWeek = false;
        public bool HealingTutorial = false;
        public bool SideStoriesUnlocked = false;
        public bool RightClickCharacterOverviewTutorialDone = false;

        public List<HubsceneEvent.SaveDataHubsceneEvent> PossibleHubsceneEvents = new List<HubsceneEvent.SaveDataHubsceneEvent>();

        public GameStatsStruct GameStatistic;

        public GameObjective.SaveDataGameObjective CurrentMainObject = null;
        public List<GameObjective.SaveDataGameObjective> MainObjectivesLeft = new List<GameObjective.SaveDataGameObjective>();
        public List<GameObjective.SaveDataGameObjective> SideObjectives = new List<GameObjective.SaveDataGameObjective>();
        public List<GameObjective.SaveDataGameObjective> SideObjectivesLeft = new List<GameObjective.SaveDataGameObjective>();

        public bool IronMan;
        public Difficulties Difficulty;
        public DifficultySettings CurrentDifficultySetting;

        public float Timeplayed;

        //NG+
        public bool SaintUpdate = false;
        public bool WitchUpdate = false;

        public bool AchievementChecked;

        public string Version;

        public bool IsDemo;

        /// <summary>
        /// Filled member by member in SaveGeneralData and read member by member in LoadDataGeneral.
        /// </summary>
        public SaveNGPSettings SaveNGPSettings;

        public List<AdventurerTitle.SaveDataAdventurerTitle> SaveDataAdventurerTitles = new List<AdventurerTitle.SaveDataAdventurerTitle>();

        /// <summary>
        /// A flat list of loadout records; each one names its class ID and slot.
        /// </summary>
        public List<ClassLoadout.SaveDataClassLoadout> saveDataClassLoadouts = new List<ClassLoadout.SaveDataClassLoadout>();
    }

    /// <summary>
    /// One filter's packed Vector3Int, stored with named fields.
    /// </summary>
    [System.Serializable]
    public class SavedFilterSetting
    {
        public string ID;
        public int SortingType;
        public int SortingOrder;
        public int CurrentFilter;
    }

    /// <summary>
    /// One named toggle value as a serializable pair.
    /// </summary>
    [System.Serializable]
    public class SavedToggleSetting
    {
        public string ID;
        public bool Value;
    }


    /// <summary>
    /// Fills the caller's hub save object and returns it. Characters, dead characters and
    /// characters in healing are stored as IDs, while recruits are stored as full records. Lists
    /// not replaced here are appended to, and QuestInventory has to be set.
    /// </summary>
    public SaveDataHubScene SaveHubData(SaveDataHubScene saveDataHubScene)
    {
        saveDataHubScene.CurrentDay = CurrentDay;
        saveDataHubScene.Gold = Gold;
        saveDataHubScene.PreviousGoldAmount = PreviousGoldAmount;
        saveDataHubScene.Reputation = Reputation;
        saveDataHubScene.PartyLimit = PartyLimit;
        saveDataHubScene.AdventurerLimit = AdventurerLimit;
        saveDataHubScene.MaxPartySize = MaxPartySize;
        saveDataHubScene.CompletedQuests = CompletedQuests;
        saveDataHubScene.CompletedQuestsSuccess = CompletedQuestsSuccess;


        foreach (GuildEffect guildEffect in GuildEffects)
        {
            saveDataHubScene.GuildEffects.Add(guildEffect.SaveData() as GuildEffect.SaveDataGuildEffect);
        }

        saveDataHubScene.ScoutUpgrade = ScoutUpgrade;
        saveDataHubScene.LeaderUpgrade = LeaderUpgrade;
        saveDataHubScene.DonationUpgrade = DonationUpgrade;
        saveDataHubScene.TrainingsgroundUpgrade = TrainingsgroundUpgrade;
        saveDataHubScene.TeamworkTrainingUpgrade = TeamworkTrainingUpgrade;
        saveDataHubScene.DinerRoomUpgrade = DinerRoomUpgrade;
        saveDataHubScene.ConfessionBoothUpgrade = ConfessionBoothUpgrade;
        saveDataHubScene.CelebrationUpgrade = CelebrationUpgrade;
        saveDataHubScene.SpreadingNameAdventurerUpgrade = SpreadingNameAdventurerUpgrade;
        saveDataHubScene.SpreadingNamePartyUpgrade = SpreadingNamePartyUpgrade;
        saveDataHubScene.UnlockedTeamworkSkills = UnlockedTeamworkSkills;
        saveDataHubScene.EnemyTierInfoUnlocked = EnemyTierInfoUnlocked;
        // Only IDs are saved; LoadHubData resolves them against AllCharacters, which the general
        // data fills.
        foreach (Character character in RecruitedCharacters)
        {
            saveDataHubScene.RecruitedCharacters.Add(character.GetID());
        }
        foreach (Character deadCharacter in DeadCharacters)
        {
            saveDataHubScene.DeadCharacters.Add(deadCharacter.GetID());
        }

        foreach (ItemStack ItemStack in GuildInventory)
        {
            saveDataHubScene.Inventory.Add(ItemStack.SaveData() as ItemStack.SaveDataItemStack);
        }
        foreach (GuildUpgrade upgrade in CurrentGuildUpgrades)
        {
            saveDataHubScene.CurrentGuildUpgrades.Add(upgrade.SaveData() as GuildUpgrade.SaveDataGuildUpgrade);
        }

        foreach (MoodChange moodChange in PermanentMoodChanges)
        {
            saveDataHubScene.PermanentMoodChanges.Add(moodChange.SaveData() as MoodChange.SaveDataMoodChange);
        }
        // Only the ID is saved, so loading can find the same object again in the rebuilt upgrade
        // list.
        if (CurrentResearch != null)
        {
            saveDataHubScene.CurrentResearch = CurrentResearch.ID;
        }
        // Replaced with an empty list before the characters in healing are appended further down.
        saveDataHubScene.CharactersInHealing = new List<string>();

        saveDataHubScene.DonationUnlockedNotified = DonationUnlockedNotified;
        saveDataHubScene.ConfessionUnlockedNotified = ConfessionUnlockedNotified;
        saveDataHubScene.RestHealingFactor = RestHealingFactor;
        if (CurrentActiveBlessing != null)
        {
            saveDataHubScene.CurrentActiveBlessing = CurrentActiveBlessing.SaveData() as QuestMapEffect.SaveDataQuestMapEffect;
        }
        foreach (Character characterInHealing in CharactersInHealing)
        {
            saveDataHubScene.CharactersInHealing.Add(characterInHealing.GetID());
        }

        saveDataHubScene.QuestInventory = QuestInventory.SaveData() as Inventory.SaveDataInventory;
        saveDataHubScene.QuestInventoryLoadouts = new List<QuestInventoryLoadoutStruct.SaveDataQuestInventoryLoadout>();
        if (QuestInventoryLoadouts != null)
        {
            foreach (var loadout in QuestInventoryLoadouts)
            {
                saveDataHubScene.QuestInventoryLoadouts.Add(loadout.SaveData() as QuestInventoryLoadoutStruct.SaveDataQuestInventoryLoadout);
            }
        }

        foreach (ItemStack book in CurrentlyAvailableBooks)
        {
            saveDataHubScene.CurrentlyAvailableBooks.Add(book.SaveData() as ItemStack.SaveDataItemStack);
        }
        foreach (ItemStack itemStack in MarketCurrentMerchandise)
        {
            saveDataHubScene.MarketCurrentMerchandise.Add(itemStack.SaveData() as ItemStack.SaveDataItemStack);
        }
        if(MarketCurrentNonReplenishableMerchandise != null)
        {
            foreach (ItemStack itemStack in MarketCurrentNonReplenishableMerchandise)
            {
                saveDataHubScene.MarketCurrentNonReplenishableMerchandise.Add(itemStack.SaveData() as ItemStack.SaveDataItemStack);
            }
        }
        
        saveDataHubScene.MarketCurrentTier = MarketCurrentTier;
        saveDataHubScene.MarketCurrentRandomizedValue = MarketCurrentRandomizedValue;
        // These lists are stored by reference, like the recipe lists below.
        saveDataHubScene.GuaranteedRarityAmountStructs = GuaranteedRarityAmountStructs;
        saveDataHubScene.BlacksmithCurrentTier = BlacksmithCurrentTier;
        saveDataHubScene.EnhancementUnlocked = EnhancementUnlocked;
        saveDataHubScene.EnhancementUnlockedNotified = EnhancementUnlockedNotified;
        saveDataHubScene.UnlockedBlacksmithRecipes = UnlockedBlacksmithRecipes;
        
        saveDataHubScene.AlchemistUnlocked = AlchemistUnlocked;
        saveDataHubScene.AlchemistCurrentTier = AlchemistCurrentTier;
        saveDataHubScene.UnlockedAlchemistRecipes = UnlockedAlchemistRecipes;
        // Null reports, and reports whose SaveData is not a SaveDataReport, are left out.
        foreach (Report report in Reports)
        {
            if (report != null)
            {
                Report.SaveDataReport reportData = report.SaveData() as Report.SaveDataReport;
                if (reportData != null)
                {
                    saveDataHubScene.Reports.Add(reportData);
                }
            }
        }

        saveDataHubScene.PartyTutorialPlayed = PartyTutorialPlayed;
        saveDataHubScene.PartyUnlockedNotified = PartyUnlockedNotified;

        // Recruits are saved as full records because loading builds them directly, not from
        // AllCharacters.
        foreach (Character character in CurrentlyAvailableRecruits)
        {
            saveDataHubScene.CurrentlyAvailableRecruits.Add(character.SaveData() as SaveDataCharacter);
        }
        saveDataHubScene.HadMealTodayAlready = HadMealTodayAlready;
        saveDataHubScene.MealUnlockedNotified = MealUnlockedNotified;
        saveDataHubScene.DrinkingCharacters = new List<string>();
        foreach (Character drinkingCharacter in DrinkingCharacters)
        {
            saveDataHubScene.DrinkingCharacters.Add(drinkingCharacter.GetID());
        }
        if (DrinkMoodChange != null)
        {
            saveDataHubScene.DrinkMoodChange = DrinkMoodChange.SaveData() as MoodChange.SaveDataMoodChange;
        }

        saveDataHubScene.TrainingsgroundTutorialPlayed = TrainingsgroundTutorialPlayed;

        saveDataHubScene.ClassTrainings = new List<ClassTraining.SaveDataClassTraining>();
        foreach (var classTraining in ClassTrainings)
        {
            saveDataHubScene.ClassTrainings.Add(classTraining.SaveData() as ClassTraining.SaveDataClassTraining);
        }
        saveDataHubScene.PartyTrainings = new List<PartyTraining.SaveDataPartyTraining>();
        if (PartyTrainings != null)
        {
            foreach (var partyTraining in PartyTrainings)
            {
                saveDataHubScene.PartyTrainings.Add(partyTraining.SaveData() as PartyTraining.SaveDataPartyTraining);
            }
        }

        saveDataHubScene.UnlockedTrainers = new List<string>();
        foreach (var unlockedTrainer in UnlockedTrainers)
        {
            saveDataHubScene.UnlockedTrainers.Add(unlockedTrainer.ID);
        }

        saveDataHubScene.MaxLevelTraining = MaxLevelTraining;
        saveDataHubScene.LevelTrainingUnlockedNotified = LevelTrainingUnlockedNotified;

        saveDataHubScene.MapLocationQuestGiverStates = new List<MapLocationQuestGiverUI.MapLocationQuestGiverState.SaveDataMapLocationQuestGiverState>();
        foreach (var locationQuestGiverState in MapLocationQuestGiverStates)
        {
            saveDataHubScene.MapLocationQuestGiverStates.Add(locationQuestGiverState.SaveData() as MapLocationQuestGiverUI.MapLocationQuestGiverState.SaveDataMapLocationQuestGiverState);
        }

        saveDataHubScene.OpenAssignments = new List<Assignment.AssignmentState.SaveDataAssignmentState>();
        foreach (var openAssignment in OpenAssignments)
        {
            saveDataHubScene.OpenAssignments.Add(openAssignment.SaveData() as Assignment.AssignmentState.SaveDataAssignmentState);
        }
        saveDataHubScene.ActiveAssignments = new List<Assignment.AssignmentState.SaveDataAssignmentState>();
        foreach (var activeAssignment in ActiveAssignments)
        {
            saveDataHubScene.ActiveAssignments.Add(activeAssignment.SaveData() as Assignment.AssignmentState.SaveDataAssignmentState);
        }
        saveDataHubScene.CompletedAssignments = new List<Assignment.AssignmentState.SaveDataAssignmentState>();
        foreach (var completedAssignment in CompletedAssignments)
        {
            saveDataHubScene.CompletedAssignments.Add(completedAssignment.SaveData() as Assignment.AssignmentState.SaveDataAssignmentState);
        }
        saveDataHubScene.UnlockedExtraSupplies = UnlockedExtraSupplies;

        foreach (BaseQuest quest in CurrentAvailableQuests)
        {
            saveDataHubScene.CurrentAvailableQuests.Add(quest.SaveData() as BaseQuest.SaveDataBaseQuest);
        }
        foreach (SpecialQuest specialQuest in SpecialQuestsLeft)
        {
            saveDataHubScene.SpecialQuestsLeft.Add(specialQuest.SaveData() as SpecialQuest.SaveDataSpecialQuest);
        }

        // Event dialogues are saved by ID; loading resolves them through MiscDatabase.
        foreach (EventDialogue eventDialogueHub in OpenEventDialogues)
        {
            saveDataHubScene.OpenEventDialogues.Add(eventDialogueHub.ID);
        }
        foreach (EventDialogue eventDialogueHub in ActiveEventDialogues)
        {
            saveDataHubScene.ActiveEventDialogues.Add(eventDialogueHub.ID);
        }
        foreach (EventDialogue eventDialogueHub in FinishedEventDialogues)
        {
            saveDataHubScene.FinishedEventDialogues.Add(eventDialogueHub.ID);
        }


        return saveDataHubScene;
    }

    /// <summary>
    /// Returns the shared definition from MiscDatabase, not one of the CurrentQuestMapEffects.
    /// </summary>
    public QuestMapEffect GetQuestMapEffect(string id)
    {
        return MiscDatabase.GetQuestMapEffect(id);
    }

    /// <summary>
    /// Keeps effects of the SIMPLE type, casts them, and returns the first one of the requested
    /// kind, or null if none matches.
    /// </summary>
    public QuestMapSimpleEffect GetQuestMapSimpleEffect(QuestMapSimpleEffect.SimpleEffectTypes simpleEffectType)
    {
        return CurrentQuestMapEffects.Where(effect => effect.QuestMapEffectType == QuestMapEffect.QuestMapEffectTypes.SIMPLE).Cast<QuestMapSimpleEffect>().ToList().Where(effect => effect.SimpleEffectType == simpleEffectType).FirstOrDefault();
    }

    /// <summary>
    /// Rebuilds hub state. It needs the general data loaded first, because characters, healing,
    /// drinking and party trainings are looked up by ID in AllCharacters and AdventurerParties.
    /// Upgrades are loaded before CurrentResearch is resolved and before the replenishable
    /// merchandise is rebuilt, since both read CurrentGuildUpgrades.
    /// </summary>
    public void LoadHubData(SaveDataHubScene saveDataHubScene)
    {
        CurrentDay = saveDataHubScene.CurrentDay;
        Gold = saveDataHubScene.Gold;
        PreviousGoldAmount = saveDataHubScene.PreviousGoldAmount;
        Reputation = saveDataHubScene.Reputation;
        PartyLimit = saveDataHubScene.PartyLimit;
        AdventurerLimit = saveDataHubScene.AdventurerLimit;
        MaxPartySize = saveDataHubScene.MaxPartySize;
        CompletedQuests = saveDataHubScene.CompletedQuests;
        CompletedQuestsSuccess = saveDataHubScene.CompletedQuestsSuccess;

        // IDs missing from AllCharacters are dropped by GetCharacters.
        this.RecruitedCharacters = GetCharacters(saveDataHubScene.RecruitedCharacters);
        this.DeadCharacters = GetCharacters(saveDataHubScene.DeadCharacters);

        GuildEffects.Clear();
        foreach (GuildEffect.SaveDataGuildEffect guildEffect in saveDataHubScene.GuildEffects)
        {
            GuildEffects.Add(guildEffect.GetLoadedData(this) as GuildEffect);
        }

        ScoutUpgrade = saveDataHubScene.ScoutUpgrade;
        LeaderUpgrade = saveDataHubScene.LeaderUpgrade;
        DonationUpgrade = saveDataHubScene.DonationUpgrade;
        TrainingsgroundUpgrade = saveDataHubScene.TrainingsgroundUpgrade;
        TeamworkTrainingUpgrade = saveDataHubScene.TeamworkTrainingUpgrade;
        DinerRoomUpgrade = saveDataHubScene.DinerRoomUpgrade;
        ConfessionBoothUpgrade = saveDataHubScene.ConfessionBoothUpgrade;
        CelebrationUpgrade = saveDataHubScene.CelebrationUpgrade;
        SpreadingNameAdventurerUpgrade = saveDataHubScene.SpreadingNameAdventurerUpgrade;
        SpreadingNamePartyUpgrade = saveDataHubScene.SpreadingNamePartyUpgrade;
        UnlockedTeamworkSkills = saveDataHubScene.UnlockedTeamworkSkills;
        this.GuildInventory.Clear();
        GuildInventoryAmount.Clear();
        // Records with an empty item ID are skipped. For the rest, the running counts are rebuilt:
        // the stack amount for stackable items and 1 for each non-stackable stack.
        foreach (ItemStack.SaveDataItemStack itemStack in saveDataHubScene.Inventory)
        {
            if (!string.IsNullOrEmpty(itemStack.BaseItem.ID))
            {
                ItemStack item = itemStack.GetLoadedData(this) as ItemStack;
                if (item.BaseItem.IsStackable())
                {
                    OnItemAdded(item.BaseItem, item.Amount);
                }
                else
                {
                    OnItemAdded(item.BaseItem, 1);
                }

                GuildInventory.Add(item);
            }
        }
        CurrentGuildUpgrades.Clear();
        if (saveDataHubScene.CurrentGuildUpgrades != null)
        {
            foreach (GuildUpgrade.SaveDataGuildUpgrade guildUpgrade in saveDataHubScene.CurrentGuildUpgrades)
            {
                CurrentGuildUpgrades.Add(guildUpgrade.GetLoadedData(this) as GuildUpgrade);
            }
        }

        PermanentMoodChanges.Clear();
        foreach (MoodChange.SaveDataMoodChange moodChange in saveDataHubScene.PermanentMoodChanges)
        {
            PermanentMoodChanges.Add(moodChange.GetLoadedData(this) as MoodChange);
        }
        CurrentResearch = null;
        if (!string.IsNullOrEmpty(saveDataHubScene.CurrentResearch))
        {
            // Resolved against the upgrades loaded just above; an ID with no match leaves
            // CurrentResearch null.
            CurrentResearch = CurrentGuildUpgrades.FirstOrDefault(upgrade => upgrade.ID == saveDataHubScene.CurrentResearch);
        }

        EnemyTierInfoUnlocked = saveDataHubScene.EnemyTierInfoUnlocked;
        RestHealingFactor = saveDataHubScene.RestHealingFactor;
        CharactersInHealing = new List<Character>();
        CurrentActiveBlessing = null;
        if (saveDataHubScene.CurrentActiveBlessing != null)
        {
            CurrentActiveBlessing = saveDataHubScene.CurrentActiveBlessing.GetLoadedData(this) as QuestMapEffect;
        }
        CharactersInHealing.Clear();
        foreach (string characterInHealing in saveDataHubScene.CharactersInHealing)
        {
            // GetCharacter returns null for an unknown ID, and the result is added without a null
            // filter.
            CharactersInHealing.Add(GetCharacter(characterInHealing));
        }

        DonationUnlockedNotified = saveDataHubScene.DonationUnlockedNotified;
        ConfessionUnlockedNotified = saveDataHubScene.ConfessionUnlockedNotified;

        CurrentlyAvailableBooks.Clear();
        foreach (ItemStack.SaveDataItemStack book in saveDataHubScene.CurrentlyAvailableBooks)
        {
            if (!string.IsNullOrEmpty(book.BaseItem.ID))
            {

                CurrentlyAvailableBooks.Add(book.GetLoadedData(this) as ItemStack);
            }
        }
        MarketCurrentMerchandise.Clear();
        foreach (ItemStack.SaveDataItemStack itemStack in saveDataHubScene.MarketCurrentMerchandise)
        {
            if (!string.IsNullOrEmpty(itemStack.BaseItem.ID))
            {
                MarketCurrentMerchandise.Add(itemStack.GetLoadedData(this) as ItemStack);
            }
        }

        MarketCurrentNonReplenishableMerchandise.Clear();
        if (saveDataHubScene.MarketCurrentNonReplenishableMerchandise != null)
        {
            foreach (ItemStack.SaveDataItemStack itemStack in saveDataHubScene.MarketCurrentNonReplenishableMerchandise)
            {
                if (!string.IsNullOrEmpty(itemStack.BaseItem.ID))
                {
                    MarketCurrentNonReplenishableMerchandise.Add(itemStack.GetLoadedData(this) as ItemStack);
                }
            }
        }
        MarketCurrentTier = saveDataHubScene.MarketCurrentTier;
        MarketCurrentRandomizedValue = saveDataHubScene.MarketCurrentRandomizedValue;
        GuaranteedRarityAmountStructs = saveDataHubScene.GuaranteedRarityAmountStructs;
        BlacksmithCurrentTier = saveDataHubScene.BlacksmithCurrentTier;
        EnhancementUnlocked = saveDataHubScene.EnhancementUnlocked;
        EnhancementUnlockedNotified = saveDataHubScene.EnhancementUnlockedNotified;
        UnlockedBlacksmithRecipes = saveDataHubScene.UnlockedBlacksmithRecipes;
        AlchemistUnlocked = saveDataHubScene.AlchemistUnlocked;
        AlchemistCurrentTier = saveDataHubScene.AlchemistCurrentTier;
        UnlockedAlchemistRecipes = saveDataHubScene.UnlockedAlchemistRecipes;

        PartyTutorialPlayed = saveDataHubScene.PartyTutorialPlayed;
        PartyUnlockedNotified = saveDataHubScene.PartyUnlockedNotified;
        // The current quest inventory stays in place when the save has none.
        if (saveDataHubScene.QuestInventory != null)
        {
            QuestInventory = saveDataHubScene.QuestInventory.GetLoadedData(this) as Inventory;
        }

        QuestInventoryLoadouts = new List<QuestInventoryLoadoutStruct>();
        if (saveDataHubScene.QuestInventoryLoadouts != null)
        {
            foreach (var loadoutData in saveDataHubScene.QuestInventoryLoadouts)
            {
                QuestInventoryLoadouts.Add(loadoutData.GetLoadedData(this) as QuestInventoryLoadoutStruct);
            }
        }

        CurrentlyAvailableRecruits.Clear();
        // Recruits are not in AllCharacters, so both load passes run on each record right away.
        foreach (SaveDataCharacter character in saveDataHubScene.CurrentlyAvailableRecruits)
        {
            Character newCharacter = character.GetLoadedData(this) as Character;
            newCharacter.LoadReferences(character, this);
            CurrentlyAvailableRecruits.Add(newCharacter);
        }

        HadMealTodayAlready = saveDataHubScene.HadMealTodayAlready;
        MealUnlockedNotified = saveDataHubScene.MealUnlockedNotified;
        DrinkingCharacters = new List<Character>();
        foreach (string drinkingCharacter in saveDataHubScene.DrinkingCharacters)
        {
            DrinkingCharacters.Add(GetCharacter(drinkingCharacter));
        }
        // Only replaced when the save has a value.
        if (saveDataHubScene.DrinkMoodChange != null)
        {
            DrinkMoodChange = saveDataHubScene.DrinkMoodChange.GetLoadedData(this) as MoodChange;
        }

        TrainingsgroundTutorialPlayed = saveDataHubScene.TrainingsgroundTutorialPlayed;

        // Each training resolves its character and class right away; LoadReferences also links it
        // back to the character's CurrentClassTraining.
        ClassTrainings = new List<ClassTraining>();
        foreach (var classTraining in saveDataHubScene.ClassTrainings)
        {
            ClassTraining loadedClassTraining = classTraining.GetLoadedData(this) as ClassTraining;
            loadedClassTraining.LoadReferences(classTraining, this);
            ClassTrainings.Add(loadedClassTraining);
        }

        PartyTrainings = new List<PartyTraining>();
        if (saveDataHubScene.PartyTrainings != null)
        {
            foreach (var partyTraining in saveDataHubScene.PartyTrainings)
            {
                PartyTraining loadedPartyTraining = partyTraining.GetLoadedData(this) as PartyTraining;
                loadedPartyTraining.LoadReferences(partyTraining, this);
                PartyTrainings.Add(loadedPartyTraining);
            }
        }


        UnlockedTrainers = new List<Trainer>();
        foreach (var unlockedTrainer in saveDataHubScene.UnlockedTrainers)
        {
            UnlockedTrainers.Add(GetTrainer(unlockedTrainer));
        }

        MaxLevelTraining = saveDataHubScene.MaxLevelTraining;
        LevelTrainingUnlockedNotified = saveDataHubScene.LevelTrainingUnlockedNotified;

        Reports = new List<Report>();
        foreach (Report.SaveDataReport report in saveDataHubScene.Reports)
        {
            Report loadedReport = report.GetLoadedData(this) as Report;
            if (loadedReport != null)
            {
                loadedReport.LoadReferences(report, this);
                // A report is kept unless it is exactly a RelationshipChangeReport whose
                // relationship did not resolve.
                if (!(loadedReport.GetType() == typeof(RelationshipChangeReport)) || ((loadedReport as RelationshipChangeReport).RelationShip != null))
                {
                    Reports.Add(loadedReport);
                }
            }
        }

        MapLocationQuestGiverStates = new List<MapLocationQuestGiverUI.MapLocationQuestGiverState>();
        foreach (var locationQuestGiverState in saveDataHubScene.MapLocationQuestGiverStates)
        {
            MapLocationQuestGiverStates.Add(locationQuestGiverState.GetLoadedData(this) as MapLocationQuestGiverUI.MapLocationQuestGiverState);
        }

        OpenAssignments = new List<Assignment.AssignmentState>();
        foreach (var openAssignment in saveDataHubScene.OpenAssignments)
        {
            Assignment.AssignmentState loadedAssignment = openAssignment.GetLoadedData(this) as Assignment.AssignmentState;
            loadedAssignment.LoadReferences(openAssignment, this);
            OpenAssignments.Add(loadedAssignment);
        }
        ActiveAssignments = new List<Assignment.AssignmentState>();
        foreach (var activeAssignment in saveDataHubScene.ActiveAssignments)
        {
            Assignment.AssignmentState loadedAssignment = activeAssignment.GetLoadedData(this) as Assignment.AssignmentState;
            loadedAssignment.LoadReferences(activeAssignment, this);
            ActiveAssignments.Add(loadedAssignment);
        }
        CompletedAssignments = new List<Assignment.AssignmentState>();
        foreach (var completedAssignment in saveDataHubScene.CompletedAssignments)
        {
            Assignment.AssignmentState loadedAssignment = completedAssignment.GetLoadedData(this) as Assignment.AssignmentState;
            loadedAssignment.LoadReferences(completedAssignment, this);
            CompletedAssignments.Add(loadedAssignment);
        }

        UnlockedExtraSupplies = saveDataHubScene.UnlockedExtraSupplies;

        CurrentAvailableQuests = new List<BaseQuest>();
        foreach (BaseQuest.SaveDataBaseQuest questData in saveDataHubScene.CurrentAvailableQuests)
        {
            CurrentAvailableQuests.Add(questData.GetLoadedData(this) as BaseQuest);
        }
        // Quests whose loaded ID is null or empty are removed after loading.
        CurrentAvailableQuests.RemoveAll(quest => string.IsNullOrEmpty(quest.ID));

        SpecialQuestsLeft = new List<SpecialQuest>();
        foreach (SpecialQuest.SaveDataSpecialQuest specialQuest in saveDataHubScene.SpecialQuestsLeft)
        {
            SpecialQuestsLeft.Add(specialQuest.GetLoadedData(this) as SpecialQuest);
        }

        OpenEventDialogues.Clear();
        foreach (string eventDialogueHub in saveDataHubScene.OpenEventDialogues)
        {
            OpenEventDialogues.Add(GetEventDialogue(eventDialogueHub));
        }

        // Removes entries for dialogue IDs that GetEventDialogue could not resolve.
        OpenEventDialogues.RemoveAll(dialogue => dialogue == null);

        ActiveEventDialogues.Clear();
        foreach (string eventDialogueHub in saveDataHubScene.ActiveEventDialogues)
        {
            ActiveEventDialogues.Add(GetEventDialogue(eventDialogueHub));
        }

        ActiveEventDialogues.RemoveAll(dialogue => dialogue == null);

        FinishedEventDialogues.Clear();
        foreach (string eventDialogueHub in saveDataHubScene.FinishedEventDialogues)
        {
            FinishedEventDialogues.Add(GetEventDialogue(eventDialogueHub));
        }

        FinishedEventDialogues.RemoveAll(dialogue => dialogue == null);

        // Not saved. The list is rebuilt from the tier-1 template plus researched
        // merchant-merchandise upgrades, exactly as in the New Game Plus setup.
        MarketCurrentReplenishableMerchandise.Clear();
        MarketCurrentReplenishableMerchandise.AddRange(UtilityClass.ConvertItemstackStruct(GlobalVariableTable.GetInstance().MerchantMerchandiseTier1));
        //Add additional merchandise if unlocked
        List<ItemStack> extraMerchandise = new List<ItemStack>();
        foreach (GuildUpgrade guildUpgrade in CurrentGuildUpgrades)
        {
            if (guildUpgrade.Researched && guildUpgrade.GetType() == typeof(GuildUpgradeMerchantMerchandise))
            {
                foreach (ItemStack.ItemStackStruct itemStackStruct in (guildUpgrade as GuildUpgradeMerchantMerchandise).ItemStacks)
                {
                    ItemStack itemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                    itemStack.InitItemStack(itemStackStruct.BaseItem, itemStackStruct.Amount);
                    extraMerchandise.Add(itemStack);
                }
            }
        }
        TextManager textManager = null;
        UtilityClass.FindTextManager(ref textManager);
        extraMerchandise = UtilityClass.SortItemBy(2, 0, textManager, extraMerchandise);
        MarketCurrentReplenishableMerchandise.AddRange(extraMerchandise);
    }

    /// <summary>
    /// A coroutine that reads the parts of an earlier save needed to set up New Game Plus:
    /// characters, relationships, parties, recruited characters and their gear, inventory, titles,
    /// upgrades and hub values. Whenever more than 0.02 s of real time has passed since the last
    /// yield it waits a fixed update, so the frame keeps running. At the end it waits for whatever
    /// is left of a 2 s minimum and then calls OnLoadingDone.
    /// </summary>
    public IEnumerator LoadDataForNGPlus(SaveData saveData, NewGamePlusSetting newGamePlusSetting)
    {
        float minTime = 2f;

        // Reading save data needs the sub-databases, so the coroutine waits one fixed update at a
        // time until all seven are set.
        while (!this.DatabasesAreLoaded())
        {
            yield return new WaitForFixedUpdate();
        }


        float startTime = Time.realtimeSinceStartup;
        NGPSetting.NPGTimes = saveData.SaveDataGeneral.SaveNGPSettings.NPGTimes;
        AllCharacters.Clear();
        foreach (SaveDataCharacter character in saveData.SaveDataGeneral.AllCharacters)
        {
            AllCharacters.Add(character.GetLoadedData(this) as Character);
            // Each time slice is subtracted from minTime before yielding. For example, slices
            // adding up to 0.5 s leave a 1.5 s wait at the end.
            if (Time.realtimeSinceStartup - startTime > 0.02f)
            {
                minTime -= (Time.realtimeSinceStartup - startTime);
                startTime = Time.realtimeSinceStartup;
                yield return new WaitForFixedUpdate();
            }
        }

        Difficulty = saveData.SaveDataGeneral.Difficulty;

        // Same difficulty selection as LoadDataGeneral: CUSTOM takes its values from the save, and
        // the other settings come from templates.
        switch (Difficulty)
        {
            case Difficulties.CUSTOM:
                CurrentDifficultySetting = saveData.SaveDataGeneral.CurrentDifficultySetting;
                if (CurrentDifficultySetting.LevelGrowth.DayPeriod == 0)
                {
                    CurrentDifficultySetting.LevelGrowth.DayPeriod = 50;
                }
                break;
            case Difficulties.EASY:
                CurrentDifficultySetting = GlobalVariableTable.GetInstance().EasyDifficultyTemplate.DifficultySetting;
                break;
            case Difficulties.NORMAL:
                CurrentDifficultySetting = GlobalVariableTable.GetInstance().NormalDifficultyTemplate.DifficultySetting;
                break;
            case Difficulties.HARD:
                CurrentDifficultySetting = GlobalVariableTable.GetInstance().HardDifficultyTemplate.DifficultySetting;
                break;
            case Difficulties.VERY_HARD:
                CurrentDifficultySetting = GlobalVariableTable.GetInstance().VeryHardDifficultyTemplate.DifficultySetting;
                break;
        }

        AllRelationships.Clear();
        foreach (RelationShip.SaveDataRelationship relationship in saveData.SaveDataGeneral.AllRelationships)
        {
            RelationShip relation = relationship.GetLoadedData(this) as RelationShip;
            AllRelationships.Add(relation.ID, relation);
            if (Time.realtimeSinceStartup - startTime > 0.02f)
            {
                minTime -= (Time.realtimeSinceStartup - startTime);
                startTime = Time.realtimeSinceStartup;
                yield return new WaitForFixedUpdate();
            }
        }

        AdventurerParties.Clear();
        foreach (AdventurerParty.SaveDataAdventurerParty party in saveData.SaveDataGeneral.AdventurerParties)
        {
            AdventurerParties.Add(party.GetLoadedData(this) as AdventurerParty);
            if (Time.realtimeSinceStartup - startTime > 0.02f)
            {
                minTime -= (Time.realtimeSinceStartup - startTime);
                startTime = Time.realtimeSinceStartup;
                yield return new WaitForFixedUpdate();
            }
        }

        // As in LoadDataGeneral, relationships resolve references first and are then removed if
        // both characters resolve to the same object.
        int counter = 0;
        foreach (RelationShip.SaveDataRelationship relationship in saveData.SaveDataGeneral.AllRelationships)
        {
            RelationShip loadedRelation = AllRelationships.GetValueOrDefault(relationship.ID);
            if (loadedRelation != null)
            {
                loadedRelation.LoadReferences(relationship, this);

                if (loadedRelation.RelatedCharacter1 == loadedRelation.RelatedCharacter2)
                {
                    AllRelationships.Remove(loadedRelation.ID);
                }
            }

            if (Time.realtimeSinceStartup - startTime > 0.02f)
            {
                minTime -= (Time.realtimeSinceStartup - startTime);
                startTime = Time.realtimeSinceStartup;
                yield return new WaitForFixedUpdate();
            }
        }

        counter = 0;
        // Characters and their records are paired by index, which matches because both come from
        // the same saved list.
        foreach (SaveDataCharacter character in saveData.SaveDataGeneral.AllCharacters)
        {
            if (counter < AllCharacters.Count)
            {
                AllCharacters[counter].LoadReferences(character, this);
                counter++;
            }
            if (Time.realtimeSinceStartup - startTime > 0.02f)
            {
                minTime -= (Time.realtimeSinceStartup - startTime);
                startTime = Time.realtimeSinceStartup;
                yield return new WaitForFixedUpdate();
            }
        }

        counter = 0;
        foreach (AdventurerParty.SaveDataAdventurerParty party in saveData.SaveDataGeneral.AdventurerParties)
        {
            if (counter < AdventurerParties.Count)
            {
                AdventurerParties[counter].LoadReferences(party, this);
                counter++;
            }
            if (Time.realtimeSinceStartup - startTime > 0.02f)
            {
                minTime -= (Time.realtimeSinceStartup - startTime);
                startTime = Time.realtimeSinceStartup;
                yield return new WaitForFixedUpdate();
            }
        }


        // The roster and guild inventory start empty. Each saved recruited ID found in
        // AllCharacters joins the roster, and everything that character had equipped is moved into
        // the guild inventory.
        RecruitedCharacters.Clear();
        GuildInventory.Clear();
        foreach (string id in saveData.SaveDataHubScene.RecruitedCharacters)
        {
            Character character = AllCharacters.FirstOrDefault((Character adv) => { return adv.GetID() == id; });
            if (character != null)
            {
                GuildInventory.AddRange(character.UnequipAllItems());

                this.RecruitedCharacters.Add(character);
            }
            if (Time.realtimeSinceStartup - startTime > 0.02f)
            {
                minTime -= (Time.realtimeSinceStartup - startTime);
                startTime = Time.realtimeSinceStartup;
                yield return new WaitForFixedUpdate();
            }
        }

        GameStatistics = saveData.SaveDataGeneral.GameStatistic;

        // Saved inventory stacks with an item ID are appended after the unequipped gear.
        foreach (ItemStack.SaveDataItemStack itemStack in saveData.SaveDataHubScene.Inventory)
        {
            if (!string.IsNullOrEmpty(itemStack.BaseItem.ID))
            {
                ItemStack item = itemStack.GetLoadedData(this) as ItemStack;
                this.GuildInventory.Add(item);
            }
            if (Time.realtimeSinceStartup - startTime > 0.02f)
            {
                minTime -= (Time.realtimeSinceStartup - startTime);
                startTime = Time.realtimeSinceStartup;
                yield return new WaitForFixedUpdate();
            }
        }

        // Same title rebuild as LoadDataGeneral: the catalog decides which titles exist, and the
        // save supplies their state.
        CurrentAdventurerTitles = new List<AdventurerTitle>();
        foreach (AdventurerTitle adventurerTitle in GetAllAdventurerTitles())
        {
            AdventurerTitle.SaveDataAdventurerTitle savedTitleData = saveData.SaveDataGeneral.SaveDataAdventurerTitles.FirstOrDefault(savedata => savedata.ID == adventurerTitle.ID);
            if (savedTitleData != null)
            {
                AdventurerTitle loadedData = savedTitleData.GetLoadedData(this) as AdventurerTitle;
                loadedData.LoadReferences(savedTitleData, this);
                CurrentAdventurerTitles.Add(loadedData);
            }
            else
            {
                CurrentAdventurerTitles.Add(adventurerTitle.GetNewInstance() as AdventurerTitle);
            }

            if (Time.realtimeSinceStartup - startTime > 0.02f)
            {
                minTime -= (Time.realtimeSinceStartup - startTime);
                startTime = Time.realtimeSinceStartup;
                yield return new WaitForFixedUpdate();
            }
        }

        CurrentGuildUpgrades.Clear();
        if (saveData.SaveDataHubScene.CurrentGuildUpgrades != null)
        {
            foreach (GuildUpgrade.SaveDataGuildUpgrade guildUpgrade in saveData.SaveDataHubScene.CurrentGuildUpgrades)
            {
                CurrentGuildUpgrades.Add(guildUpgrade.GetLoadedData(this) as GuildUpgrade);
            }
            if (Time.realtimeSinceStartup - startTime > 0.02f)
            {
                minTime -= (Time.realtimeSinceStartup - startTime);
                startTime = Time.realtimeSinceStartup;
                yield return new WaitForFixedUpdate();
            }
        }

        Timeplayed = saveData.SaveDataGeneral.Timeplayed;

        // Pads the load to the 2 s minimum when the measured slices took less time.
        if (minTime > 0)
        {
            yield return new WaitForSeconds(minTime);
        }

        // These plain values are copied after the wait and before OnLoadingDone is called.
        GuildMasterName = saveData.SaveDataGeneral.GuildMasterName;
        CompletedQuests = saveData.SaveDataHubScene.CompletedQuests;
        CompletedQuestsSuccess = saveData.SaveDataHubScene.CompletedQuestsSuccess;
        MaxPartySize = saveData.SaveDataHubScene.MaxPartySize;
        MaxLevelTraining = saveData.SaveDataHubScene.MaxLevelTraining;
        Gold = saveData.SaveDataHubScene.Gold;
        PartyLimit = saveData.SaveDataHubScene.PartyLimit;
        AdventurerLimit = saveData.SaveDataHubScene.AdventurerLimit;
        ScoutUpgrade = saveData.SaveDataHubScene.ScoutUpgrade;
        LeaderUpgrade = saveData.SaveDataHubScene.LeaderUpgrade;
        DonationUpgrade = saveData.SaveDataHubScene.DonationUpgrade;
        TrainingsgroundUpgrade = saveData.SaveDataHubScene.TrainingsgroundUpgrade;
        TeamworkTrainingUpgrade = saveData.SaveDataHubScene.TeamworkTrainingUpgrade;
        DinerRoomUpgrade = saveData.SaveDataHubScene.DinerRoomUpgrade;
        ConfessionBoothUpgrade = saveData.SaveDataHubScene.ConfessionBoothUpgrade;
        CelebrationUpgrade = saveData.SaveDataHubScene.CelebrationUpgrade;
        SpreadingNameAdventurerUpgrade = saveData.SaveDataHubScene.SpreadingNameAdventurerUpgrade;
        SpreadingNamePartyUpgrade = saveData.SaveDataHubScene.SpreadingNamePartyUpgrade;
        UnlockedTeamworkSkills = saveData.SaveDataHubScene.UnlockedTeamworkSkills;

        PartyUnlocked = saveData.SaveDataGeneral.PartyUnlocked;
        PermanentMoodChanges.Clear();
        foreach (MoodChange.SaveDataMoodChange moodChange in saveData.SaveDataHubScene.PermanentMoodChanges)
        {
            PermanentMoodChanges.Add(moodChange.GetLoadedData(this) as MoodChange);
        }
        RestHealingFactor = saveData.SaveDataHubScene.RestHealingFactor;

        MarketCurrentNonReplenishableMerchandise.Clear();
        if (saveData.SaveDataHubScene.MarketCurrentNonReplenishableMerchandise != null)
        {
            foreach (ItemStack.SaveDataItemStack itemStack in saveData.SaveDataHubScene.MarketCurrentNonReplenishableMerchandise)
            {
                if (!string.IsNullOrEmpty(itemStack.BaseItem.ID))
                {
                    MarketCurrentNonReplenishableMerchandise.Add(itemStack.GetLoadedData(this) as ItemStack);
                }
            }
        }
        MarketCurrentRandomizedValue = saveData.SaveDataHubScene.MarketCurrentRandomizedValue;
        MarketCurrentTier = saveData.SaveDataHubScene.MarketCurrentTier;
        GuaranteedRarityAmountStructs = saveData.SaveDataHubScene.GuaranteedRarityAmountStructs;
        BlacksmithCurrentTier = saveData.SaveDataHubScene.BlacksmithCurrentTier;
        EnhancementUnlocked = saveData.SaveDataHubScene.EnhancementUnlocked;
        UnlockedBlacksmithRecipes = saveData.SaveDataHubScene.UnlockedBlacksmithRecipes;

        AlchemistCurrentTier = saveData.SaveDataHubScene.AlchemistCurrentTier;

        if (saveData.SaveDataHubScene.QuestInventory != null)
        {
            QuestInventory = saveData.SaveDataHubScene.QuestInventory.GetLoadedData(this) as Inventory;
        }

        QuestInventoryLoadouts = new List<QuestInventoryLoadoutStruct>();
        if (saveData.SaveDataHubScene.QuestInventoryLoadouts != null)
        {
            foreach (var loadoutData in saveData.SaveDataHubScene.QuestInventoryLoadouts)
            {
                QuestInventoryLoadouts.Add(loadoutData.GetLoadedData(this) as QuestInventoryLoadoutStruct);
            }
        }

        // Rebuilds the six-slot loadout arrays per class as in LoadDataGeneral.
        ClassLoadOuts = new Dictionary<CharacterClass, ClassLoadout[]>();
        if (saveData.SaveDataGeneral.saveDataClassLoadouts != null)
        {
            foreach (var loadout in saveData.SaveDataGeneral.saveDataClassLoadouts)
            {
                ClassLoadout classLoadout = loadout.GetLoadedData(this) as ClassLoadout;
                ClassLoadout[] loadouts;

                if (ClassLoadOuts.TryGetValue(classLoadout.RelatedClass, out loadouts))
                {
                    loadouts[classLoadout.LoadoutSlot] = classLoadout;
                }
                else
                {
                    loadouts = new ClassLoadout[6];
                    loadouts[classLoadout.LoadoutSlot] = classLoadout;
                    ClassLoadOuts.Add(classLoadout.RelatedClass, loadouts);
                }
            }
        }

        // Tells the New Game Plus setup that loading is finished.
        newGamePlusSetting.OnLoadingDone();

    }

    /// <summary>
    /// Serializable hub save data. Characters appear as ID lists, except for available recruits,
    /// which are stored as full records. A fresh object starts with a party limit of 5 and an
    /// adventurer limit of 25.
    /// </summary>
    [System.Serializable]
    public class SaveDataHubScene
    {
        public int CurrentDay = 0;
        public int PartyLimit = 5;
        public int Reputation = 0;
        public int CompletedQuests = 0;
        public int CompletedQuestsSuccess = 0;
        public int AdventurerLimit = 25;


        public List<GuildEffect.SaveDataGuildEffect> GuildEffects = new List<GuildEffect.SaveDataGuildEffect>();
        #region Upgrades
        public int MaxPartySize;

        public List<string> RecruitedCharacters = new List<string>();
        public List<string> DeadCharacters = new List<string>();
        public List<ItemStack.SaveDataItemStack> Inventory = new List<ItemStack.SaveDataItemStack>();
        public List<GuildUpgrade.SaveDataGuildUpgrade> CurrentGuildUpgrades = new List<GuildUpgrade.SaveDataGuildUpgrade>();
        public string CurrentResearch = null;

        public int EnemyTierInfoUnlocked = 0;

        public bool ScoutUpgrade = false;
        public bool LeaderUpgrade = false;
        public bool DonationUpgrade = false;
        public bool ConfessionUpgrade = false;
        public bool TrainingsgroundUpgrade = false;
        public bool TeamworkTrainingUpgrade = false;
        public bool DinerRoomUpgrade = false;
        public bool ConfessionBoothUpgrade = false;
        public bool CelebrationUpgrade = false;
        public bool SpreadingNameAdventurerUpgrade = false;
        public bool SpreadingNamePartyUpgrade = false;
        public int UnlockedTeamworkSkills = 0;
        #endregion

        public int PreviousGoldAmount;
        public int Gold;
        public Inventory.SaveDataInventory QuestInventory;
        public float RestHealingFactor;
        public List<MoodChange.SaveDataMoodChange> PermanentMoodChanges = new List<MoodChange.SaveDataMoodChange>();
        public List<QuestInventoryLoadoutStruct.SaveDataQuestInventoryLoadout> QuestInventoryLoadouts = new List<QuestInventoryLoadoutStruct.SaveDataQuestInventoryLoadout>();
        public List<string> CharactersInHealing = new List<string>();
        public bool DonationUnlockedNotified;
        public bool ConfessionUnlockedNotified;
        public QuestMapEffect.SaveDataQuestMapEffect CurrentActiveBlessing = null;

        #region Market        
        public List<ItemStack.SaveDataItemStack> CurrentlyAvailableBooks = new List<ItemStack.SaveDataItemStack>();
        public List<Report.SaveDataReport> Reports = new List<Report.SaveDataReport>();
        public List<ItemStack.SaveDataItemStack> MarketCurrentMerchandise = new List<ItemStack.SaveDataItemStack>();
        public List<ItemStack.SaveDataItemStack> MarketCurrentNonReplenishableMerchandise = new List<ItemStack.SaveDataItemStack>();
        public int MarketCurrentTier;
        public int MarketCurrentRandomizedValue;
        public List<LootTableBase.GuaranteedRarityAmountStruct> GuaranteedRarityAmountStructs = new List<LootTableBase.GuaranteedRarityAmountStruct>();
        public bool PartyTutorialPlayed = false;
        public bool PartyUnlockedNotified = false;
        #endregion
        #region Blacksmith        
        public int BlacksmithCurrentTier = 0;
        public bool EnhancementUnlocked = false;
        public bool EnhancementUnlockedNotified = false;
        public List<string> UnlockedBlacksmithRecipes = new List<string>();
        #endregion
        #region Alchemist        
        public bool AlchemistUnlocked = false;
        public int AlchemistCurrentTier = 0;
        public List<string> UnlockedAlchemistRecipes = new List<string>();
        #endregion

        #region Agency
        public List<SaveDataCharacter> CurrentlyAvailableRecruits = new List<SaveDataCharacter>();
        //Dinner
        public bool HadMealTodayAlready = false;
        public bool MealUnlockedNotified = false;
        public List<string> DrinkingCharacters = new List<string>();
        public MoodChange.SaveDataMoodChange DrinkMoodChange;

        #region Trainings
        public List<PartyTraining.SaveDataPartyTraining> PartyTrainings = new List<PartyTraining.SaveDataPartyTraining>();
        public List<ClassTraining.SaveDataClassTraining> ClassTrainings = new List<ClassTraining.SaveDataClassTraining>();
        public bool TrainingsgroundTutorialPlayed = false;
        public List<string> UnlockedTrainers = new List<string>();
        #endregion
        public int MaxLevelTraining;
        public bool LevelTrainingUnlockedNotified = false;

        #region MapLocation Quest Giver
        public List<MapLocationQuestGiverUI.MapLocationQuestGiverState.SaveDataMapLocationQuestGiverState> MapLocationQuestGiverStates = new List<MapLocationQuestGiverUI.MapLocationQuestGiverState.SaveDataMapLocationQuestGiverState>();
        #endregion

        #region Assignments
        public List<Assignment.AssignmentState.SaveDataAssignmentState> OpenAssignments = new List<Assignment.AssignmentState.SaveDataAssignmentState>();
        public List<Assignment.AssignmentState.SaveDataAssignmentState> ActiveAssignments = new List<Assignment.AssignmentState.SaveDataAssignmentState>();
        public List<Assignment.AssignmentState.SaveDataAssignmentState> CompletedAssignments = new List<Assignment.AssignmentState.SaveDataAssignmentState>();
        #endregion
        public int UnlockedExtraSupplies = 0;
        #endregion

        #region Quest
        public List<BaseQuest.SaveDataBaseQuest> CurrentAvailableQuests = new List<BaseQuest.SaveDataBaseQuest>();
        public List<SpecialQuest.SaveDataSpecialQuest> SpecialQuestsLeft = new List<SpecialQuest.SaveDataSpecialQuest>();
        #endregion

        public List<string> OpenEventDialogues = new List<string>();
        public List<string> ActiveEventDialogues = new List<string>();
        public List<string> FinishedEventDialogues = new List<string>();
    }


    /// <summary>
    /// Serializable quest map save data. Adventurers, deaths and the party are stored as IDs, while
    /// extra quest characters and allies are stored as full records.
    /// </summary>
    [System.Serializable]
    public class SaveDataQuestMapScene
    {
        public List<string> Adventurers = new List<string>();
        public List<SaveDataCharacter> AdditionalQuestCharacters = new List<SaveDataCharacter>();
        public List<BaseNonPlayableCharacter.SaveDataBaseNonPlayableCharacter> AdditionalAllies = new List<BaseNonPlayableCharacter.SaveDataBaseNonPlayableCharacter>();
        public string AdventurerParty;
        public List<string> DeathsToProcess = new List<string>();
        public Inventory.SaveDataInventory PartyInventory;
        public bool QuestCompleted;
        public bool QuestFailed;
        public BaseQuest.SaveDataBaseQuest CurrentQuest;
        public List<QuestMapEffect.SaveDataQuestMapEffect> CurrentQuestMapEffects = new List<QuestMapEffect.SaveDataQuestMapEffect>();
        public int CurrentVigor;

        public int BonusExp = 0;
        public int TimePassed = 0;
        public int TimesCamped = 0;

        public List<QuestManager.QuestProgress.SaveDataQuestProgress> QuestProgresses = new List<QuestManager.QuestProgress.SaveDataQuestProgress>();

        public QuestMapManager.ExhaustionPhases PartyExhaustion;
        public bool IgnoreExhaustion = false;
        public int CurrentAmbushChance = 0;
        public QuestMapManager.SwitchStates CurrentSwitchState;
        public QuestMapManager.MessageStates CurrentMessageState;

        public bool CombatLogOut = false;


        public List<ItemStack.SaveDataItemStack> ItemsToAdd;
        /// <summary>
        /// Holds the dungeon information from GetDungeonInformation; it is loaded into
        /// DungeonV2Information.
        /// </summary>
        public DungeonV2.DungeonV2Information DungeonV2;


    }

    /// <summary>
    /// Fills the caller's quest map save object. PartyInventory, CurrentQuest, ItemsToAdd and
    /// DungeonV2 are used without null checks, so they have to be set while a quest is running.
    /// Adventurers, items, progress and effects get fresh or cleared lists; the death, character
    /// and ally lists are appended to.
    /// </summary>
    public SaveDataQuestMapScene SaveQuestMapSceneData(SaveDataQuestMapScene saveDataQuestMapScene)
    {
        saveDataQuestMapScene.Adventurers = new List<string>();
        foreach (Character adventurer in Adventurers)
        {
            saveDataQuestMapScene.Adventurers.Add(adventurer.GetID());
        }
        foreach (Character deathToProcess in DeathsToProcess)
        {
            if (deathToProcess != null)
            {
                saveDataQuestMapScene.DeathsToProcess.Add(deathToProcess.GetID());
            }
        }
        foreach (Character questCharacter in AdditionalQuestCharacters)
        {
            saveDataQuestMapScene.AdditionalQuestCharacters.Add(questCharacter.SaveData() as SaveDataCharacter);
        }
        foreach (BaseNonPlayableCharacter ally in AdditionalAllies)
        {
            saveDataQuestMapScene.AdditionalAllies.Add(ally.SaveData() as BaseNonPlayableCharacter.SaveDataBaseNonPlayableCharacter);
        }
        // An empty party ID in the save means no party, and loading turns that back into null.
        if (this.AdventurerParty != null)
        {
            saveDataQuestMapScene.AdventurerParty = this.AdventurerParty.ID;
        }

        saveDataQuestMapScene.PartyInventory = PartyInventory.SaveData() as Inventory.SaveDataInventory;
        saveDataQuestMapScene.QuestCompleted = QuestCompleted;
        saveDataQuestMapScene.QuestFailed = QuestFailed;
        saveDataQuestMapScene.CurrentQuest = CurrentQuest.SaveData() as BaseQuest.SaveDataBaseQuest;
        saveDataQuestMapScene.CurrentVigor = CurrentVigor;
        saveDataQuestMapScene.BonusExp = BonusExp;
        saveDataQuestMapScene.TimePassed = TimePassed;
        saveDataQuestMapScene.TimesCamped = TimesCamped;
        saveDataQuestMapScene.PartyExhaustion = PartyExhaustion;
        saveDataQuestMapScene.IgnoreExhaustion = IgnoreExhaustion;
        saveDataQuestMapScene.CombatLogOut = CombatLogOut;
        saveDataQuestMapScene.CurrentAmbushChance = CurrentAmbushChance;
        saveDataQuestMapScene.CurrentSwitchState = CurrentSwitchState;
        saveDataQuestMapScene.CurrentMessageState = CurrentMessageState;

        saveDataQuestMapScene.ItemsToAdd = new List<ItemStack.SaveDataItemStack>();
        foreach (ItemStack itemStack in ItemsToAdd)
        {
            saveDataQuestMapScene.ItemsToAdd.Add(itemStack.SaveData() as ItemStack.SaveDataItemStack);
        }
        saveDataQuestMapScene.DungeonV2 = this.DungeonV2.GetDungeonInformation();

        saveDataQuestMapScene.QuestProgresses = new List<QuestManager.QuestProgress.SaveDataQuestProgress>();
        foreach (QuestManager.QuestProgress questProgress in QuestProgresses)
        {
            saveDataQuestMapScene.QuestProgresses.Add(questProgress.SaveData() as QuestManager.QuestProgress.SaveDataQuestProgress);
        }

        // Cleared first so that a reused save object does not keep effects from an earlier save.
        saveDataQuestMapScene.CurrentQuestMapEffects.Clear();
        foreach (QuestMapEffect questMapEffect in CurrentQuestMapEffects)
        {
            saveDataQuestMapScene.CurrentQuestMapEffects.Add(questMapEffect.SaveData() as QuestMapEffect.SaveDataQuestMapEffect);
        }

        return saveDataQuestMapScene;
    }

    /// <summary>
    /// Restores quest map state. Characters are resolved by ID through AllCharacters and the party
    /// through AdventurerParties, so general data has to be loaded first. The saved party inventory
    /// and current quest are loaded without null checks.
    /// </summary>
    public void LoadSaveQuestMapSceneData(SaveDataQuestMapScene saveDataQuestMapScene)
    {
        Adventurers = new List<Character>();
        foreach (string adventurer in saveDataQuestMapScene.Adventurers)
        {
            // GetCharacter returns null for an unknown ID; unlike the deaths below, the result is
            // added without a check.
            Adventurers.Add(GetCharacter(adventurer));
        }

        DeathsToProcess = new List<Character>();
        if (saveDataQuestMapScene.DeathsToProcess != null)
        {
            foreach (string deathToProcess in saveDataQuestMapScene.DeathsToProcess)
            {
                Character character = GetCharacter(deathToProcess);
                if (character != null)
                {
                    DeathsToProcess.Add(character);
                }
            }
        }

        AdditionalQuestCharacters = new List<Character>();
        foreach (SaveDataCharacter questCharacter in saveDataQuestMapScene.AdditionalQuestCharacters)
        {
            // Extra quest characters are not in AllCharacters, so both load passes run on each
            // record right away.
            Character loadedCharacter = questCharacter.GetLoadedData(this) as Character;
            loadedCharacter.LoadReferences(questCharacter, this);
            AdditionalQuestCharacters.Add(loadedCharacter);
        }

        AdditionalAllies = new List<BaseNonPlayableCharacter>();
        foreach (BaseNonPlayableCharacter.SaveDataBaseNonPlayableCharacter ally in saveDataQuestMapScene.AdditionalAllies)
        {
            AdditionalAllies.Add(ally.GetLoadedData(this) as BaseNonPlayableCharacter);
        }

        if (!string.IsNullOrEmpty(saveDataQuestMapScene.AdventurerParty))
        {
            this.AdventurerParty = GetAdventurerParty(saveDataQuestMapScene.AdventurerParty);
        }
        else
        {
            this.AdventurerParty = null;
        }

        PartyInventory = saveDataQuestMapScene.PartyInventory.GetLoadedData(this) as Inventory;
        QuestCompleted = saveDataQuestMapScene.QuestCompleted;
        QuestFailed = saveDataQuestMapScene.QuestFailed;
        CurrentQuest = saveDataQuestMapScene.CurrentQuest.GetLoadedData(this) as BaseQuest;
        CurrentVigor = saveDataQuestMapScene.CurrentVigor;
        BonusExp = saveDataQuestMapScene.BonusExp;
        TimePassed = saveDataQuestMapScene.TimePassed;
        TimesCamped = saveDataQuestMapScene.TimesCamped;
        PartyExhaustion = saveDataQuestMapScene.PartyExhaustion;
        IgnoreExhaustion = saveDataQuestMapScene.IgnoreExhaustion;
        CombatLogOut = saveDataQuestMapScene.CombatLogOut;
        CurrentAmbushChance = saveDataQuestMapScene.CurrentAmbushChance;
        CurrentSwitchState = saveDataQuestMapScene.CurrentSwitchState;
        CurrentMessageState = saveDataQuestMapScene.CurrentMessageState;

        ItemsToAdd = new List<ItemStack>();
        foreach (ItemStack.SaveDataItemStack itemStack in saveDataQuestMapScene.ItemsToAdd)
        {
            // Item records with an empty ID are skipped.
            if (!string.IsNullOrEmpty(itemStack.BaseItem.ID))
            {
                ItemsToAdd.Add(itemStack.GetLoadedData(this) as ItemStack);
            }
        }

        QuestProgresses = new List<QuestManager.QuestProgress>();
        foreach (QuestManager.QuestProgress.SaveDataQuestProgress questProgress in saveDataQuestMapScene.QuestProgresses)
        {
            QuestProgresses.Add(questProgress.GetLoadedData(this) as QuestManager.QuestProgress);
        }

        CurrentQuestMapEffects.Clear();
        if (saveDataQuestMapScene.CurrentQuestMapEffects != null)
        {
            foreach (QuestMapEffect.SaveDataQuestMapEffect questMapEffect in saveDataQuestMapScene.CurrentQuestMapEffects)
            {
                CurrentQuestMapEffects.Add(questMapEffect.GetLoadedData(this) as QuestMapEffect);
            }
        }

        // Only the information struct is restored here; DungeonV2 itself is left untouched.
        DungeonV2Information = saveDataQuestMapScene.DungeonV2;
    }

    /// <summary>
    /// Get-or-create: an unknown location ID gets a new state that is added to the list, so later
    /// calls return the same object.
    /// </summary>
    public MapLocationQuestGiverUI.MapLocationQuestGiverState GetMapLocationQuestGiverState(string ID)
    {
        MapLocationQuestGiverUI.MapLocationQuestGiverState questGiverState = MapLocationQuestGiverStates.FirstOrDefault(state => state.MapLocationID == ID);
        if (questGiverState == null)
        {
            questGiverState = new MapLocationQuestGiverUI.MapLocationQuestGiverState();
            questGiverState.MapLocationID = ID;
            MapLocationQuestGiverStates.Add(questGiverState);
        }

        return questGiverState;
    }

    /// <summary>
    /// Keeps one instance per effect ID. A new ID adds a fresh instance of the template, while an
    /// existing one only has its remaining duration reset to the full duration.
    /// </summary>
    public void AddGuildEffect(GuildEffect guildEffect)
    {
        GuildEffect existingEffect = GuildEffects.FirstOrDefault(effect => effect.ID == guildEffect.ID);
        if (existingEffect == null)
        {
            GuildEffects.Add(guildEffect.GetNewInstance() as GuildEffect);
        }
        else
        {
            existingEffect.RemainingDuration = existingEffect.Duration;
        }
    }

    /// <summary>
    /// Removes the stored instance that has the same ID, since the list holds instances rather than
    /// the template passed in.
    /// </summary>
    public void RemoveGuildEffect(GuildEffect guildEffect)
    {
        GuildEffect existingEffect = GuildEffects.FirstOrDefault(effect => effect.ID == guildEffect.ID);
        if (existingEffect != null)
        {
            GuildEffects.Remove(existingEffect);
        }
    }

    public bool HasGuildEffect(string id)
    {
        return GuildEffects.FirstOrDefault(effect => effect.ID == id) != null;
    }

    #endregion

    #region Functions

    #region Tests
    /// <summary>
    /// Adds a character to the roster once. The hire counter and the unique-character achievement
    /// check only run on that first addition. The character is also added to AllCharacters if
    /// missing, so ID lookups can find it.
    /// </summary>
    public void OnAddedRecruitedCharacter(Character character)
    {
        if (!this.RecruitedCharacters.Contains(character))
        {
            RecruitedCharacters.Add(character);
            GameStatistics.AdventurersHired++;
            this.SteamAchievementManager.CheckUniqueCharacterAchievement(character, true);
        }

        if (!this.AllCharacters.Contains(character))
        {
            this.AllCharacters.Add(character);
        }
    }

    /// <summary>
    /// Clamps the index against the roster size before removing. For example, with 5 characters an
    /// index of 9 becomes 4, and after removal Insert(4) puts the character at the end. A character
    /// not on the roster is inserted anyway, which adds it.
    /// </summary>
    public void MoveRecruitedCharacterInList(Character character, int index)
    {
        if (index > RecruitedCharacters.Count - 1)
        {
            index = RecruitedCharacters.Count - 1;
        }

        if (index < 0)
        {
            index = 0;
        }
        RecruitedCharacters.Remove(character);

        RecruitedCharacters.Insert(index, character);
    }

    /// <summary>
    /// Searches open, then active, then completed assignments, and returns null if none has this
    /// ID.
    /// </summary>
    public Assignment.AssignmentState GetAsssignmentState(string ID)
    {
        Assignment.AssignmentState assignmentState = null;
        assignmentState = OpenAssignments.FirstOrDefault(state => state.ID == ID);
        if (assignmentState == null)
        {
            assignmentState = ActiveAssignments.FirstOrDefault(state => state.ID == ID);
        }
        if (assignmentState == null)
        {
            assignmentState = CompletedAssignments.FirstOrDefault(state => state.ID == ID);
        }

        return assignmentState;
    }

    public MapLocationQuestGiver GetMapLocationQuestGiver(string ID)
    {
        return AllMapLocationQuestGiver.FirstOrDefault((loc) => loc.ID == ID);
    }

    /// <summary>
    /// Returns a new list holding the named loadout's stacks, so changes to the returned list do
    /// not change the stored loadout; the stacks themselves are shared. An unknown name gives an
    /// empty list.
    /// </summary>
    public List<ItemStack> GetInventoryLoadout(string ID)
    {
        List<ItemStack> returnValue = new List<ItemStack>();
        QuestInventoryLoadoutStruct questInventoryLoadoutStruct = QuestInventoryLoadouts.FirstOrDefault(loadout => loadout.LoadoutName == ID);
        if(questInventoryLoadoutStruct != null)
        {
            returnValue.AddRange(questInventoryLoadoutStruct.Loadout);
        }

        return returnValue;
    }

    /// <summary>
    /// Appends a new loadout that keeps the caller's list by reference. An existing entry with the
    /// same name stays, and GetInventoryLoadout still returns the first one.
    /// </summary>
    public void SaveInventoryLoadout(string ID, List<ItemStack> itemStacks)
    {
        QuestInventoryLoadoutStruct questInventoryLoadoutStruct = new QuestInventoryLoadoutStruct();
        questInventoryLoadoutStruct.LoadoutName = ID;
        questInventoryLoadoutStruct.Loadout = itemStacks;
        QuestInventoryLoadouts.Add(questInventoryLoadoutStruct);
    }

    /// <summary>
    /// Registers a relationship once; a repeated ID keeps the stored object.
    /// </summary>
    public void OnCreatedRelationship(RelationShip relationShip)
    {
        if (!AllRelationships.ContainsKey(relationShip.ID))
        {
            AllRelationships.Add(relationShip.ID, relationShip);
        }
    }

    public Assignment GetAssignment(string ID)
    {
        return MiscDatabase.GetAssignment(ID);
    }

    #region GetInformation Functions FileDownload

    public Trainer GetTrainer(string ID)
    {
        return CharactersDB.GetTrainer(ID);
    }

    public RelationShipChange GetRelationShipChange(string ID)
    {
        return CharactersDB.GetRelationShipChange(ID);
    }

    public BaseQuest GetBaseQuest(string ID)
    {
        return QuestsDatabase.GetBaseQuest(ID);
    }

    public EventDialogue GetEventDialogue(string ID)
    {
        return MiscDatabase.GetEventDialogue(ID);
    }

    public CampDialogue GetCampDialogue(string ID)
    {
        return MiscDatabase.GetCampDialogue(ID);
    }

    /// <summary>
    /// Searches only AllCharacters and returns null for an ID it does not find.
    /// </summary>
    public Character GetCharacter(string ID)
    {
        return AllCharacters.FirstOrDefault((Character character) => { return character.GetID() == ID; });
    }

    /// <summary>
    /// True if the character's class has at least one filled slot.
    /// </summary>
    public bool HasPossibleClassLoadout(Character character)
    {
        ClassLoadout[] classLoadouts = ClassLoadOuts.GetValueOrDefault(character.CharacterClass);
        if (classLoadouts != null)
        {
            foreach (var loadout in classLoadouts)
            {
                if (loadout != null)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Clears one slot of a class's six-slot array; a class without an array is ignored. The slot
    /// must be between 0 and 5.
    /// </summary>
    public void RemoveClassLoadout(CharacterClass characterClass, int slot)
    {
        ClassLoadout[] classLoadouts = ClassLoadOuts.GetValueOrDefault(characterClass);
        if(classLoadouts != null)
        {
            classLoadouts[slot] = null;
        }
    }

    /// <summary>
    /// Resolves IDs in order against AllCharacters and drops those that do not match.
    /// </summary>
    public List<Character> GetCharacters(List<string> IDs)
    {
        List<Character> returnList = new List<Character>();

        foreach (string id in IDs)
        {
            Character character = AllCharacters.FirstOrDefault((Character adv) => { return adv.GetID() == id; });
            if (character != null)
            {
                returnList.Add(character);
            }
        }

        return returnList;
    }

    public Report GetReport(string ID)
    {
        return MiscDatabase.GetReport(ID);
    }

    public List<Trait> GetTraits(List<string> IDs)
    {
        return CharactersDB.GetTraits(IDs);
    }
    public Trait GetTrait(string ID)
    {
        return CharactersDB.GetTrait(ID);
    }

    public BaseNonPlayableCharacter GetNonPlayableCharacter(string ID)
    {
        return BattleNPCDatabase.FindNonPlayableCharacter(ID);
    }

    public QuestGoal GetQuestGoal(string ID)
    {
        return QuestsDatabase.GetQuestGoal(ID);
    }
    /// <summary>
    /// A null or empty ID returns null without a lookup; otherwise it returns the relationship or
    /// null.
    /// </summary>
    public RelationShip GetRelationShip(string ID)
    {
        if (!string.IsNullOrEmpty(ID))
        {
            return AllRelationships.GetValueOrDefault(ID);
        }
        else
        {
            return null;
        }
    }

    public Personality GetPersonality(string ID)
    {
        return CharactersDB.GetPersonality(ID);
    }

    public SpriteScriptableObject GetSpriteScriptableObject(string ID)
    {
        return MiscDatabase.GetSpriteScriptableObject(ID);
    }

    public CharacterClass GetCharacterClass(string ID)
    {
        return CharactersDB.GetCharacterClass(ID);
    }

    public HubsceneEvent GetHubsceneEvent(string ID)
    {
        return MiscDatabase.GetHubsceneEvent(ID);
    }

    #endregion

    /// <summary>
    /// Keeps the first Database across scene loads and destroys the GameObject of any later copy.
    /// Then it reads the player settings from PlayerPrefs into Instance, using the default given
    /// with each key when the key is absent.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }

        Instance.WarnSkipTurnAPLeft = PlayerPrefs.GetInt("WARN_SKIP_TURN_APLEFT", 0) == 1;
        Instance.WarnHazardsOnPath = PlayerPrefs.GetInt("WARN_HAZARDS_ON_PATH", 1) == 1;
        Instance.AutohideBars = PlayerPrefs.GetInt("AUTOHIDE_BAR", 0) == 1;
        Instance.HideAuras = PlayerPrefs.GetInt("HIDE_AURAS", 0) == 1;
        Instance.UnitMarkerActive = PlayerPrefs.GetInt("UNIT_MARKER_ACTIVE", 1) == 1;
        Instance.NoNotificationOnUnitsTurn = PlayerPrefs.GetInt("NO_NOTIFICATIONSOUND_UNIT_TURN", 1);
        // Sets Unity's run-in-background option directly from the stored preference, default 1.
        Application.runInBackground = PlayerPrefs.GetInt("RUN_IN_BACKGROUND", 1) == 1;
        Instance.AutomaticMovementStart = PlayerPrefs.GetInt("AUTOMATIC_MOVEMENT_START", 0) == 1;
        Instance.DisableCampDialogue = PlayerPrefs.GetInt("DISABLE_CAMPDIALOGUE_BAR", 0) == 1;
        Instance.PromptCounter = PlayerPrefs.GetInt("PROMPT_COUNTER", 1) == 1;
        Instance.ChainAttackPrompt = PlayerPrefs.GetInt("CHAIN_PROMPT", 1) == 1;
        Instance.NoWhiteFlashDialogue = PlayerPrefs.GetInt("DISABLE_DIALOGUE_FLASH", 0) == 1;
        Instance.CanvasScale = PlayerPrefs.GetFloat("CANVAS_SCALE", 1f);
        Instance.TooltipDelay = PlayerPrefs.GetFloat("TOOLTIP_DELAY", 0.3f);
        Instance.AnyKeyDialogueSkip = PlayerPrefs.GetInt("ANY_KEY_DIALOGUE_SKIP", 1) == 1;
        Instance.AnyKeyContinueEvent = PlayerPrefs.GetInt("ANY_KEY_EVENT_SKIP", 0) == 1;
        Instance.SkillLearnPrompt = PlayerPrefs.GetInt("SKILL_LEARN_PROMPT", 1) == 1;
        Instance.DisableScreenShake = PlayerPrefs.GetInt("DISABLE_SCREENSHAKE", 0) == 1;
        Instance.NoLockCursorAnimation = PlayerPrefs.GetInt("NO_CURSOR_LOCK", 0) == 1;
        Instance.NoAutomaticCameraMovement = PlayerPrefs.GetInt("NO_AUTOMATIC_CAMERA", 0) == 1;
        Instance.InstantStanceCast = PlayerPrefs.GetInt("INSTANT_CAST_STANCE", 1) == 1;
        Instance.AutoCenterPortrait = PlayerPrefs.GetInt("AUTOCENTER_PORTRAIT", 0) == 1;
        Instance.NoDiceAnimation = PlayerPrefs.GetInt("NODICE_ANIMATION", 0) == 1;
        Instance.EmbarkWarning = PlayerPrefs.GetInt("EMBARK_WARNING", 1) == 1;
        Instance.AutoSaveSlots = PlayerPrefs.GetInt("AUTOSAVE_SLOTS", 1);
        Instance.AutoStartSceneAfterLoad = PlayerPrefs.GetInt("AUTOSTART_SCENE", 0) == 1;
        Instance.RessourceFastAnimationSpeed = PlayerPrefs.GetInt("FAST_GATHER", 0) == 1;
        Instance.EndDayWarning = PlayerPrefs.GetInt("END_DAY_WARNING", 0) == 1;

        // Hotkeys are stored under "HOTKEY" plus the hotkey's enum name. If the rotation key and
        // the brave action key are bound to the same key code, both are reset in PlayerPrefs to
        // their standard keys.
        GlobalVariableTable.HotKeyStandardKey rotateKeytest = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_KEY_ROTATION);
        int rotatedKey = PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_KEY_ROTATION.ToString(), (int)rotateKeytest.StandardKeycode);
        GlobalVariableTable.HotKeyStandardKey braveStrikeTest = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_BRAVEACTION);
        KeyCode braveStrikeKeyTest = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_BRAVEACTION.ToString(), (int)braveStrikeTest.StandardKeycode);

        if(rotatedKey == (int)braveStrikeKeyTest)
        {
            PlayerPrefs.SetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_KEY_ROTATION.ToString(), (int)rotateKeytest.StandardKeycode);
            PlayerPrefs.SetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_BRAVEACTION.ToString(), (int)braveStrikeTest.StandardKeycode);
        }
    }

    
    public List<Achievement> GetAchievements(List<string> IDs)
    {
        return MiscDatabase.GetAchievements(IDs);
    }

    /// <summary>
    /// Searches only the loaded parties and returns null when no party has this ID.
    /// </summary>
    public AdventurerParty GetAdventurerParty(string ID)
    {
        return AdventurerParties.FirstOrDefault((AdventurerParty party) => { return party.ID == ID; });
    }

    /// <summary>
    /// Linear search of ItemDB.AllItems by ID; returns null when nothing matches.
    /// </summary>
    public BaseItem GetBaseItem(string ID)
    {
        return ItemDB.AllItems.FirstOrDefault((BaseItem item) => { return item.ID == ID; });
    }
    public Inventory GetInventory(string ID)
    {
        return ItemDB.GetInventory(ID);
    }


    
    public EnemyEncounter GetEnemyEncounter(string ID)
    {
        return BattleNPCDatabase.GetEnemyEncounter(ID);
    }

    public List<Trait> GetValidTraits(List<Trait> currentList, List<Trait> excludedTraits)
    {
        return CharactersDB.GetValidTraits(currentList, excludedTraits);
    }

    public string GetRandomName(Character.Genders gender, TextManager textManager)
    {
        return CharactersDB.GetRandomName(gender, textManager);
    }

    [System.Serializable]
    public struct CharacterNames
    {
        public List<string> Names;
        public string LanguageCode;
    }

    /// <summary>
    /// True only if a relationship with this ID is already in AllRelationships.
    /// </summary>
    public bool RelationshipAlreadyLoaded(string ID)
    {
        RelationShip relationShip = AllRelationships.GetValueOrDefault(ID);

        if (relationShip == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Picks uniformly among the non-custom hairs for the given gender state. Random.Range with an
    /// int maximum excludes that maximum, so every index is valid; an empty list cannot be indexed.
    /// </summary>
    public Hair GetRandomHair(Hair.HairGenderStates hairgenderState)
    {
        List<Hair> hairs = HairDB.GetNonCustomHairs(hairgenderState);
        return hairs[UnityEngine.Random.Range(0, hairs.Count)];
    }

    public Hair GetHair(string ID)
    {
        return HairDB.AllHairs.FirstOrDefault((Hair hair) => { return hair.ID == ID; });
    }

    public Beard GetBeard(string ID)
    {
        return HairDB.AllBeards.FirstOrDefault((Beard hair) => { return hair.ID == ID; });
    }

    public Eyes GetRandomEyes()
    {
        return CharactersDB.GetRandomEyes();
    }

    public Eyes GetEyes(string ID)
    {
        return CharactersDB.GetEyes(ID);
    }

    /// <summary>
    /// Pairs a face or beard with the weight used in the weighted random picks below.
    /// </summary>
    private struct FaceWeight { public Face Face; public float Weight; }
    private struct BeardWeight { public Beard Beard; public float Weight; }

    /// <summary>
    /// Weighted random pick. Each face gets an interval of its weight, and the face whose interval
    /// holds the random value is chosen. With weights 1 and 3 the total is 4, and a roll of 2.5
    /// falls in (1, 4], so the second face wins. A roll of exactly 0 matches no interval, so
    /// CharactersDB.DefaultFace is returned, as it is when there are no faces.
    /// </summary>
    public Face GetRandomFace(List<Trait> traits)
    {
        List<FaceWeight> validFaces = new List<FaceWeight>();
        float totalWeight = 0;
        foreach (Face face in CharactersDB.AllFaces)
        {
            FaceWeight faceWeight = new FaceWeight() { Face = face, Weight = face.GetTotalWeight(traits) };
            validFaces.Add(faceWeight);
            totalWeight += faceWeight.Weight;
        }

        Face RandomFace = CharactersDB.DefaultFace;
        if (validFaces.Count > 0)
        {
            float currentFill = 0f;
            float randomValue = UnityEngine.Random.Range(0f, totalWeight);

            foreach (FaceWeight faceWeight in validFaces)
            {
                if (currentFill < randomValue && randomValue <= currentFill + faceWeight.Weight)
                {
                    RandomFace = faceWeight.Face;
                    break;
                }
                currentFill += faceWeight.Weight;

            }
        }


        return RandomFace;
    }

    /// <summary>
    /// The same weighted pick as GetRandomFace, using each beard's own weight. The fallback is the
    /// first beard, so AllBeards has to hold at least one entry.
    /// </summary>
    public Beard GetRandomBeard()
    {
        List<BeardWeight> validBeards = new List<BeardWeight>();
        float totalWeight = 0;
        foreach (Beard beard in HairDB.AllBeards)
        {
            BeardWeight beardWeight = new BeardWeight() { Beard = beard, Weight = beard.Weight };
            validBeards.Add(beardWeight);
            totalWeight += beardWeight.Weight;
        }

        Beard RandomBeard = HairDB.AllBeards[0];
        if (validBeards.Count > 0)
        {
            float currentFill = 0f;
            float randomValue = UnityEngine.Random.Range(0f, totalWeight);

            foreach (BeardWeight beardWeight in validBeards)
            {
                if (currentFill < randomValue && randomValue <= currentFill + beardWeight.Weight)
                {
                    RandomBeard = beardWeight.Beard;
                    break;
                }
                currentFill += beardWeight.Weight;

            }
        }


        return RandomBeard;
    }

    public Face GetFace(string ID)
    {
        return CharactersDB.GetFace(ID);
    }

    public FaceExtra GetFaceExtra(string ID)
    {
        return CharactersDB.GetFaceExtra(ID);
    }

    public Mouth GetRandomMouth()
    {
        return CharactersDB.GetRandomMouth();
    }

    public Mouth GetMouth(string ID)
    {
        return CharactersDB.GetMouth(ID);
    }

    public MoodChange GetMoodChange(string ID)
    {
        return CharactersDB.GetMoodChange(ID);
    }

    /// <summary>
    /// Reads the items through the static Instance and casts every ARMOR-type item to BaseArmor;
    /// getAllWeapons does the same for weapons.
    /// </summary>
    public List<BaseArmor> getAllArmors()
    {
        return Instance.ItemDB.AllItems.Where((BaseItem item) => { return item.GetItemType() == BaseItem.ItemTypes.ARMOR; }).Cast<BaseArmor>().ToList();
    }
    public List<BaseWeapon> getAllWeapons()
    {
        return Instance.ItemDB.AllItems.Where((BaseItem item) => { return item.GetItemType() == BaseItem.ItemTypes.WEAPON; }).Cast<BaseWeapon>().ToList();
    }

    /// <summary>
    /// Bows map to the shoot skill and staves to the strike skill; every other weapon type maps to
    /// the slash skill.
    /// </summary>
    public ActiveSkill GetUnpreparedSkill(BaseWeapon.WeaponTypes weaponType)
    {
        switch (weaponType)
        {
            case BaseWeapon.WeaponTypes.BOW:
                return SkillsDB.UnpreparedWeaponShootSkill;
            case BaseWeapon.WeaponTypes.STAFF:
                return SkillsDB.UnpreparedWeaponStrikeSKill;
            default:
                return SkillsDB.UnpreparedWeaponSlashSkill;

        }
    }

    public BaseSkill GetSkill(string ID)
    {
        return SkillsDB.AllSkills.FirstOrDefault((BaseSkill skill) => { return skill.ID == ID; });
    }
    public GuildUpgrade GetGuildUpgrade(string ID)
    {
        return MiscDatabase.GetGuildUpgrade(ID);
    }

    /// <summary>
    /// Returns this save's instance of an upgrade. On the first request, a new instance is made
    /// from the MiscDatabase template and stored. An ID unknown to both returns null.
    /// </summary>
    public GuildUpgrade GetCurrentGuildUpgrade(string ID)
    {
        GuildUpgrade guildUpgrade = CurrentGuildUpgrades.FirstOrDefault((upgrade) => { return upgrade.ID == ID; });

        if (guildUpgrade == null)
        {
            guildUpgrade = MiscDatabase.GetGuildUpgrade(ID);
            if (guildUpgrade != null)
            {
                GuildUpgrade instantiatedUpgrade = guildUpgrade.GetNewInstance() as GuildUpgrade;
                CurrentGuildUpgrades.Add(instantiatedUpgrade);
                return instantiatedUpgrade;
            }
        }

        return CurrentGuildUpgrades.FirstOrDefault((upgrade) => { return upgrade.ID == ID; });
    }

    public GameObjective GetObjective(string ID)
    {
        return QuestsDatabase.GetObjective(ID);
    }

    public GuildEffect GetGuildEffect(string ID)
    {
        return MiscDatabase.GetGuildEffect(ID);
    }

    public WorldEvent GetWorldEvent(string ID)
    {
        return MiscDatabase.GetWorldEvent(ID);
    }

    public EquipmentAffix GetEquipmentAffix(string ID)
    {
        return ItemDB.GetEquipmentAffix(ID);
    }

    public AddSkillEffectsEffect GetAddSkillEffectsEffect(string ID)
    {
        return MiscDatabase.GetAddSkillEffectsEffect(ID);
    }

    public List<AdventurerTitle> GetAllAdventurerTitles()
    {
        return CharactersDB.GetAllAdventurerTitles();
    }

    /// <summary>
    /// Returns a new list, so the caller cannot change CurrentAdventurerTitles through it; the
    /// titles themselves are shared.
    /// </summary>
    public List<AdventurerTitle> GetAllCurrentAdventurerTitles()
    {
        List<AdventurerTitle> returnValue = new List<AdventurerTitle>();
        returnValue.AddRange(CurrentAdventurerTitles);
        return returnValue;
    }

    public AdventurerTitle GetAdventurerTitle(string id)
    {
        return CharactersDB.GetAdventurerTitle(id);
    }

    public Character GetCustomCharacter(string id)
    {
        return CharactersDB.GetCustomCharacter(id);
    }




    #endregion

    #region Save and Load Class Loadouts
    /// <summary>
    /// One saved set of equipment for a class slot. The items are saved as full item records and
    /// the class as its ID, and everything loads in one pass.
    /// </summary>
    public class ClassLoadout : ISavable
    {
        public CharacterClass RelatedClass;
        public BaseWeapon Weapon;
        public BaseArmor BaseArmor;
        public BaseAccessoir AccessoirA;
        public BaseAccessoir AccessoirB;
        public int LoadoutSlot;

        /// <summary>
        /// Empty means none of the four equipment slots is filled.
        /// </summary>
        public bool IsEmpty()
        {
            if (Weapon != null)
            {
                return false;
            }
            if (BaseArmor != null)
            {
                return false;
            }
            if (AccessoirA != null)
            {
                return false;
            }
            if (AccessoirB != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each piece is loaded only if its record exists and has a non-empty ID, so missing pieces
        /// stay null.
        /// </summary>
        public void LoadData(SaveDataType saveDataType, Database globalDatabase)
        {
            var data = saveDataType as SaveDataClassLoadout;
            RelatedClass = globalDatabase.GetCharacterClass(data.RelatedClass);
            LoadoutSlot = data.LoadoutSlot;
            if (data.SaveDataBaseWeapon != null && !string.IsNullOrEmpty(data.SaveDataBaseWeapon.ID))
            {
                Weapon = data.SaveDataBaseWeapon.GetLoadedData(globalDatabase) as BaseWeapon;
            }
            if (data.SaveDataBaseArmor != null && !string.IsNullOrEmpty(data.SaveDataBaseArmor.ID))
            {
                BaseArmor = data.SaveDataBaseArmor.GetLoadedData(globalDatabase) as BaseArmor;
            }
            if (data.SaveDataAccessoirA != null && !string.IsNullOrEmpty(data.SaveDataAccessoirA.ID))
            {
                AccessoirA = data.SaveDataAccessoirA.GetLoadedData(globalDatabase) as BaseAccessoir;
            }
            if (data.SaveDataAccessoirB != null && !string.IsNullOrEmpty(data.SaveDataAccessoirB.ID))
            {
                AccessoirB = data.SaveDataAccessoirB.GetLoadedData(globalDatabase) as BaseAccessoir;
            }
        }
        /// <summary>
        /// Nothing to do in a second pass, because LoadData already resolves the class through the
        /// database.
        /// </summary>
        public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
        {
            //not used here
        }
        public SaveDataType SaveData()
        {
            var saveData = new SaveDataClassLoadout();
            saveData.LoadoutSlot = LoadoutSlot;
            // RelatedClass has to be set, because its ID is read without a null check.
            saveData.RelatedClass = RelatedClass.ID;
            if (Weapon != null)
            {
                saveData.SaveDataBaseWeapon = Weapon.SaveData() as BaseWeapon.SaveDataBaseWeapon;
            }
            if (BaseArmor != null)
            {
                saveData.SaveDataBaseArmor = BaseArmor.SaveData() as BaseArmor.SaveDataBaseArmor;
            }
            if (AccessoirA != null)
            {
                saveData.SaveDataAccessoirA = AccessoirA.SaveData() as BaseAccessoir.SaveDataAccessoir;
            }
            if (AccessoirB != null)
            {
                saveData.SaveDataAccessoirB = AccessoirB.SaveData() as BaseAccessoir.SaveDataAccessoir;
            }

            return saveData;
        }

        [System.Serializable]
        public class SaveDataClassLoadout : SaveDataType
        {
            public string RelatedClass;
            public int LoadoutSlot;
            public BaseWeapon.SaveDataBaseWeapon SaveDataBaseWeapon;
            public BaseArmor.SaveDataBaseArmor SaveDataBaseArmor;
            public BaseAccessoir.SaveDataAccessoir SaveDataAccessoirA;
            public BaseAccessoir.SaveDataAccessoir SaveDataAccessoirB;
            public override ISavable GetLoadedData(Database globalDatabase)
            {
                var data = new ClassLoadout();
                data.LoadData(this, globalDatabase);
                return data;
            }
        }
    }


    /// <summary>
    /// Stores the character's current gear in the given slot, 0 to 5, of its class's array,
    /// creating the array on first use. If the character has no equipment, nothing is stored, and
    /// the returned loadout keeps its default values, including a null class.
    /// </summary>
    public ClassLoadout SaveClassLoadout(Character character, int loadoutSlot)
    {
        var classLoadout = new ClassLoadout();

        if (character.HasAtLeastOneEquipment())
        {
            classLoadout.LoadoutSlot = loadoutSlot;
            classLoadout.RelatedClass = character.CharacterClass;
            classLoadout.Weapon = character.EquippedWeapon;
            classLoadout.BaseArmor = character.EquippedArmor;
            classLoadout.AccessoirA = character.Accessoir1;
            classLoadout.AccessoirB = character.Accessoir2;

            ClassLoadout[] classLoadouts;

            if (ClassLoadOuts.TryGetValue(classLoadout.RelatedClass, out classLoadouts))
            {
                classLoadouts[classLoadout.LoadoutSlot] = classLoadout;
            }
            else
            {
                classLoadouts = new ClassLoadout[6];
                classLoadouts[classLoadout.LoadoutSlot] = classLoadout;
                ClassLoadOuts.Add(classLoadout.RelatedClass, classLoadouts);
            }
        }

        return classLoadout;
    }
    /// <summary>
    /// Empties one slot, 0 to 5. If the class has no array yet, an empty six-slot array is created
    /// for it instead.
    /// </summary>
    public void ClearClassLoadout(Character character, int loadoutSlot)
    {
        ClassLoadout[] classLoadouts;
        if (ClassLoadOuts.TryGetValue(character.CharacterClass, out classLoadouts))
        {
            classLoadouts[loadoutSlot] = null;
        }
        else
        {
            classLoadouts = new ClassLoadout[6];

            ClassLoadOuts.Add(character.CharacterClass, classLoadouts);
        }
    }
    #endregion

    #region Trainings
    /// <summary>
    /// A class training in progress. The constructor and LoadReferences both set the character's
    /// CurrentClassTraining to this training, so character and training point at each other.
    /// LoadData restores only the duration; the character and class come in the second pass.
    /// </summary>
    public class ClassTraining : ISavable
    {
        public Character Character;
        public int Duration;
        public CharacterClass CharacterClass;

        public ClassTraining()
        {
        }

        public ClassTraining(Character character, int duration, CharacterClass characterClass)
        {
            Character = character;
            Duration = duration;
            CharacterClass = characterClass;
            Character.CurrentClassTraining = this;
        }

        public SaveDataType SaveData()
        {
            return new SaveDataClassTraining() { Character = Character.GetID(), CharacterClass = CharacterClass.ID, Duration = Duration };
        }

        public void LoadData(SaveDataType saveDataType, Database globalDatabase)
        {
            var data = saveDataType as SaveDataClassTraining;
            Duration = data.Duration;
        }

        public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
        {
            var data = saveDataType as SaveDataClassTraining;
            // The character has to be in AllCharacters, because the back-link is set without a
            // null check.
            Character = globalDatabase.GetCharacter(data.Character);
            CharacterClass = globalDatabase.GetCharacterClass(data.CharacterClass);
            Character.CurrentClassTraining = this;
        }

        [System.Serializable]
        public class SaveDataClassTraining : SaveDataType
        {
            public string Character;
            public int Duration;
            public string CharacterClass;
            public override ISavable GetLoadedData(Database globalDatabase)
            {
                var data = new ClassTraining();
                data.LoadData(this, globalDatabase);
                return data;
            }
        }
    }

    /// <summary>
    /// A party training in progress for one skill slot. The party and skill are saved as IDs and
    /// resolved in LoadReferences, after LoadData has restored the duration and slot.
    /// </summary>
    public class PartyTraining : ISavable
    {
        public AdventurerParty AdventurerParty;
        public int Duration;
        public int Slot;
        public BaseSkill BaseSkill;

        public PartyTraining()
        {
        }

        public PartyTraining(AdventurerParty adventurerParty, int duration, BaseSkill baseSkill, int slot)
        {
            AdventurerParty = adventurerParty;
            Duration = duration;
            BaseSkill = baseSkill;
            Slot = slot;
        }

        public SaveDataType SaveData()
        {
            // The party and skill have to be set, because their IDs are read without null checks.
            return new SaveDataPartyTraining() { AdventurerParty = AdventurerParty.ID, BaseSkillID = BaseSkill.ID, Duration = Duration, Slot = Slot };
        }

        public void LoadData(SaveDataType saveDataType, Database globalDatabase)
        {
            var data = saveDataType as SaveDataPartyTraining;
            Duration = data.Duration;
            Slot = data.Slot;
        }

        public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
        {
            var data = saveDataType as SaveDataPartyTraining;
            AdventurerParty = globalDatabase.GetAdventurerParty(data.AdventurerParty);
            BaseSkill = globalDatabase.GetSkill(data.BaseSkillID);
        }

        [System.Serializable]
        public class SaveDataPartyTraining : SaveDataType
        {
            public string AdventurerParty;
            public int Duration;
            public string BaseSkillID;
            public int Slot;
            public override ISavable GetLoadedData(Database globalDatabase)
            {
                var data = new PartyTraining();
                data.LoadData(this, globalDatabase);
                return data;
            }
        }
    }
    #endregion

    /// <summary>
    /// FirstOrDefault on strings returns null when no ID matches, so a non-null result means the
    /// tutorial was completed.
    /// </summary>
    public bool TutorialCompleted(Tutorial tutorial)
    {
        return CompletedTutorials.FirstOrDefault((string t) => { return t == tutorial.ID; }) != null;
    }

    #region World Events
    /// <summary>
    /// Lowers each cooldown by one and drops those at zero or below; for example, a cooldown of 1
    /// becomes 0 and is removed. Each element is replaced with a new struct, because changing a
    /// field of a struct read from a List would only change a copy.
    /// </summary>
    public void ReduceWorldEventsCooldown()
    {
        for (int i = 0; i < WorldEventsCooldown.Count; i++)
        {
            WorldEventsCooldown[i] = new WorldEventOnCooldownStruct() { ID = WorldEventsCooldown[i].ID, Cooldown = WorldEventsCooldown[i].Cooldown - 1 };
        }
        WorldEventsCooldown.RemoveAll((WorldEventOnCooldownStruct eve) => { return eve.Cooldown <= 0; });
    }
    #endregion

    #region Save HubScene

    /// <summary>
    /// An event ID paired with the days left before it can happen again.
    /// </summary>
    [System.Serializable]
    public struct WorldEventOnCooldownStruct
    {
        public string ID;
        public int Cooldown;
    }

    #endregion


    #endregion

    #endregion

    #region Enums

    /// <summary>
    /// The five difficulties. Every switch over Difficulty in this class handles all five: CUSTOM
    /// keeps its own settings, and the other four load templates.
    /// </summary>
    public enum Difficulties { EASY, NORMAL, HARD, CUSTOM, VERY_HARD }

    #endregion

    #region NG+Stuff
    /// <summary>
    /// The serializable form of NGPSettings, with the skill set and stat dictionary stored as
    /// lists.
    /// </summary>
    [Serializable]
    public struct SaveNGPSettings
    {
        public int NPGTimes;
        public bool NGPUniqueTraits;
        public bool NoT3ClassLimit;
        public bool KeepProposals;
        public bool BodyGuards;
        public bool BanditRemnants;
        public int StartingGold;
        public int DeathResistReduction;
        public bool RestartGrowth;
        public List<string> NPGEnemyIDs;
        public List<StatModifierStruct> StatModifiers;
        public int BossAdditionalTurns;
        public bool SecondInCommand;
    }

    /// <summary>
    /// A stat change for New Game Plus. BattleStat is also the key when the modifiers are rebuilt
    /// into a dictionary on load.
    /// </summary>
    [Serializable]
    public struct StatModifierStruct
    {
        public UtilityClass.BattleStats BattleStat;
        public int Amount;
        public bool Percentile;
    }

    #endregion
}
