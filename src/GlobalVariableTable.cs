/*
 * Holds the game's global tuning numbers and shared asset references as one ScriptableObject
 * asset. The inspector groups them into UI, new game, hub scene, adventurer, quest, battle, enemy
 * AI, relationship and other sections. Code reaches the asset through GetInstance, which loads it
 * from a Resources folder on first use and caches it in a static field, so every caller reads the
 * same object. Most members are plain serialized values with no logic of their own. The few
 * helpers turn a key into one of those values, either by searching a serialized list for the first
 * matching entry or by switching over an index or enum to pick one of several fields.
 */
using static Database;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using static GlobalVariableTable;
using static UtilityClass;
/// <summary>
/// The menu attribute lets a designer create the asset from the editor's create menu. GetInstance
/// loads it by the class name, so the asset used at runtime must be named GlobalVariableTable and
/// sit at the root of a Resources folder.
/// </summary>
[CreateAssetMenu(fileName = "GlobalVariableTable", menuName = "Others/GlobalVariableTable")]
public class GlobalVariableTable : ScriptableObject
{
    /// <summary>
    /// Cached result of the first successful load. Unity's overloaded equality makes a destroyed
    /// asset compare equal to null, so GetInstance loads again in that case as well.
    /// </summary>
    static GlobalVariableTable Instance;

    #region ENUMS
    [System.Serializable]
    public struct StaticFontsStruct
    {
        public TMPro.TMP_FontAsset StaticFont;
        public List<TMPro.TMP_FontAsset> OriginalFallbackTable;
    }
    /// <summary>
    /// Each entry pairs a font with its own list of fonts, while the list below holds fonts alone;
    /// nothing in this class reads these two lists or keeps them in step.
    /// </summary>
    public List<StaticFontsStruct> StaticFontAssets2;
    public List<TMPro.TMP_FontAsset> StaticFontAssets;
    /// <summary>
    /// Initialized so a freshly created asset starts with an empty list rather than null.
    /// GetStandardKey scans it in order, so if two entries share a Hotkey, only the first is ever
    /// returned.
    /// </summary>
    public List<HotKeyStandardKey> StandardHotkeys = new List<HotKeyStandardKey>();
    /// <summary>
    /// Each entry carries both a GameText struct and a LocalizedString for the key's label, next to
    /// the default KeyCode. The helper here returns the whole entry and leaves the choice between
    /// the two texts to the caller.
    /// </summary>
    [System.Serializable]
    public struct HotKeyStandardKey
    {
        public Hotkeys Hotkey;
        public GameText.GameTextStruct HotKeyText;
        public LocalizedString HotKeyTextKey;
        public KeyCode StandardKeycode;
    }

    /// <summary>
    /// One template per Difficulties value handled by GetDifficultySetting. Each template wraps a
    /// DifficultySettings, so the inspector shows it as a nested block.
    /// </summary>
    public DifficultyTemplate EasyDifficultyTemplate;
    public DifficultyTemplate NormalDifficultyTemplate;
    public DifficultyTemplate HardDifficultyTemplate;
    public DifficultyTemplate VeryHardDifficultyTemplate;
    public int BaseLevelExperienceAmount;
    public float LevelExponent;
    public float EnemyEXPScaling;
    [System.Serializable]
    public struct DifficultyTemplate
    {
        public DifficultySettings DifficultySetting;
    }
    [System.Serializable]
    public struct MaxLevelStruct
    {
        public ReputationRanks ReputationRank;
        public int LevelCap;
    }
    /// <summary>
    /// Searched by GetMaxLevelForReputationRank. Entries need not be ordered, but only the first
    /// entry for a rank counts, and a rank with no entry yields a cap of 0.
    /// </summary>
    public List<MaxLevelStruct> MaxLevelStructs;
    /// <summary>
    /// Declared as a class rather than a struct, so an element taken from SynergyBonusLow is a
    /// reference into the asset's data. Setting Bonus on it changes the stored entry for every
    /// other reader.
    /// </summary>
    [System.Serializable]
    public class SynergyStatBonusStruct
    {
        public BattleStats BattleStat;
        public int Bonus;
    }

    public List<string> SupportedLanguageCodes = new List<string>();
    /// <summary>
    /// Maps a language code string to a font. Nothing here enforces one entry per code or checks
    /// the codes against SupportedLanguageCodes.
    /// </summary>
    [System.Serializable]
    public struct LanguageFonts
    {
        public string LanguageCode;
        public TMPro.TMP_FontAsset FontAsset;
    }
    public List<LanguageFonts> AllFonts = new List<LanguageFonts>();
    /// <summary>
    /// Values are numbered implicitly by position, starting at 0 with BATTLE_HOTKEY_USESKILL. Unity
    /// stores enum fields as those integers, so inserting or reordering members would make saved
    /// data such as StandardHotkeys entries point at different hotkeys. New members belong at the
    /// end.
    /// </summary>
    public enum Hotkeys
    {
        BATTLE_HOTKEY_USESKILL,
        BATTLE_HOTKEY_INVENTORY,
        BATTLE_HOTKEY_BRAVEACTION,
        BATTLE_HOTKEY_MOVE,
        BATTLE_HOTKEY_DELAY,
        BATTLE_HOTKEY_ENDTURN,
        BATTLE_HOTKEY_FLEE,
        BATTLE_HOTKEY_BACK,
        BATTLE_HOTKEY_BATTLESPEED_TOGGLE,

        EXPLORATION_HOTKEY_INTERACT,
        EXPLORATION_HOTKEY_MAP,
        EXPLORATION_HOTKEY_CHARACTERPAGE,
        EXPLORATION_HOTKEY_INVENTORY,
        EXPLORATION_HOTKEY_FORMATION,
        EXPLORATION_HOTKEY_CAMPING,
        /// <summary>
        /// NONE is not the zero value. Counting from BATTLE_HOTKEY_USESKILL at 0, it lands on 15. A
        /// default Hotkeys therefore means BATTLE_HOTKEY_USESKILL, and that includes the one
        /// GetStandardKey returns when no entry matches.
        /// </summary>
        NONE,
        EXPLORATION_HOTKEY_OPENQUEST,
        CONTINUE_DIALOGUE_HOTKEY,
        EXPLORATION_KEYUP,
        EXPLORATION_KEYLEFT,
        EXPLORATION_KEYRIGHT,
        EXPLORATION_KEYDOWN,
        BATTLE_KEYUP,
        BATTLE_KEYLEFT,
        BATTLE_KEYRIGHT,
        BATTLE_KEYDOWN,
        BATTLE_KEYHIDE_OCCLUSION,
        BATTLE_KEYELEVATION_UP,
        BATTLE_KEYELEVATION_DOWN,
        BATTLE_KEY_ROTATION,
        EXPLORATION_KEYQUICKSAVE,
        EXPLORATION_KEYQUICKLOAD,
        CONTINUE_EVENT_HOTKEY,
        EXPLORATION_CYCLE, 
        EXPLORATION_WAIT,
        BATTLE_HOTKEY_BRAVEACTION_INSTANEOUS,
        BATTLE_TOGGLE_COMBATLOG
    }

    #endregion
    #region LIST
    /// <summary>
    /// Header and Space only shape the inspector layout; they do not change how fields are stored
    /// or read.
    /// </summary>
    [Header("UI")]
    [Space(10)]
    public GameObject EventTag;
    public SpriteScriptableObject BuffSprite;
    public SpriteScriptableObject DebuffSprite;
    public Sprite VignetteBackground;
    public Color AdventurerColor;
    public Color AllyColor;
    public Color EnemyColor;
    public Color NeutralColor;
    public float TooltipDelay;

    /// <summary>
    /// Unity matches serialized data by field name, so renaming this field from its current
    /// spelling would drop the sprite assigned in the asset.
    /// </summary>
    public Sprite UnkmownPortrait;
    public Sprite UnknownSkill;

    public Color GenericLineUnselectedColor;
    public Color GenericLineSelectedColor;
    public Color GenericLineUnSelectableColor;
    public Sprite StrengthIcon;
    public Sprite DexterityIcon;
    public Sprite IntelligenceIcon;
    public Sprite WisdomIcon;
    public Sprite EnduranceIcon;
    public Sprite CharismaIcon;
    public SpriteScriptableObject FrozenIcon;
    public SpriteScriptableObject StunnedIcon;

    public Texture2D NormalCursor;
    public Texture2D TargetCursor;
    public Material GreyShaderMaterial;
    public Material ShaderGraphDissolve;

    public Sprite MoveHighlight;
    public Sprite SelectableHighlight;
    public Sprite TargetHighlight;
    public Sprite MoveTopArrow;
    public Sprite MoveRightArrow;
    public Sprite MoveLeftArrow;
    public Sprite MoveBottomArrow;
    public Sprite MoveTopBottom;
    public Sprite MoveLeftRight;
    public Sprite MoveLeftTop;
    public Sprite MoveTopRight;
    public Sprite MoveRightBottom;
    public Sprite MoveBottomLeft;
    public Sprite MoveBottomReturn;
    public Sprite MoveTopReturn;
    public Sprite MoveRightReturn;
    public Sprite MoveLeftReturn;
    public Sprite ReflectDamageIcon;

    [Header("New Game Values")]
    [Space(10)]
    public int StartingGold;
    public int StartingPartyLimit;
    public int StartingAdventurerLimit;
    /// <summary>
    /// Unity's serializer gives a serialized List field an empty list when the asset has no data
    /// for it, so this list is not null on a loaded asset even though it has no initializer here.
    /// </summary>
    public List<ItemStack.ItemStackStruct> StartingItems;

    [Header("CityHubscene")]
    [Space(10)]
    public int SettlementCostPerRank;
    /// <summary>
    /// One dismissal mood change per relationship kind; this class has no helper that picks among
    /// them by relationship.
    /// </summary>
    public MoodChange DismissalMoodChangeAquaintance;
    public MoodChange DismissalMoodChangeFriend;
    public MoodChange DismissalMoodChangeOathsworn;
    public MoodChange DismissalMoodChangeLover;
    public MoodChange DismissalMoodChangeRival;
    public MoodChange DismissalMoodChangeNemesis;
    public MoodChange NotPayedMoodChange;
    public MoodChange LoverMoodChange;
    public int RecruitPerRankCost;
    public float InjuryValueAssignment;
    public float BaseSellValue;

    public int RefreshMerchandisePeriod;
    public int RefreshRecruitsPeriod;

    /// <summary>
    /// Four injury-level health multipliers and, below them, five morale-level multipliers. This
    /// class only stores them, and none of its methods reads them.
    /// </summary>
    public float HealthMultiplierUninjured;
    public float HealthMultiplierLightInjury;
    public float HealthMultiplierMediumInjury;
    public float HealthMultiplierHeavyInjury;

    public float MoraleNormalMultiplier;
    public float MoraleDissatisfiedMultiplier;
    public float MoraleDisgruntledMultiplier;
    public float MoraleEagerMultiplier;
    public float MoraleEuphoricMultiplier;

    [Header("Adventurer")]
    [Space(10)]
    public List<Character.SkinColorStruct> PossibleSkinColors;
    /// <summary>
    /// Pairs a minimum level with a rank. The list below is neither sorted nor validated by this
    /// class.
    /// </summary>
    [System.Serializable]
    public struct AdventurerLevelRank
    {
        public int MinLevel;
        public AdventurerRank AdventurerRank;
    }
    public List<AdventurerLevelRank> AdventurerLevelRanks;
    public int CharacterMaxLevel;
    public int TalentGrowth;
    public int DGrowth;
    public int CGrowth;
    public int BGrowth;
    public int AGrowth;
    public int SGrowth;
    public int SkillpointsAmountLevelup;
    public int SkillPointsEveryXLevel;
    public RandomRange MourningPeriodRange;
    public int BaseWagePerRank;
    public int BaseMovementRange;
    public int BaseHitpoints;
    public int BaseSP;
    public int HitPointsPerLevel;
    public float HitPointsEnduranceMultiplier;
    public float PoisonResistanceEnduranceMultiplier;
    public float DodgeAgilityMultiplier;
    public float CritAgilityMultiplier;
    public float AccuracyAgilityMultiplier;
    public float SpeedAgilityMultiplier;
    public float PABStrengthMultiplier;
    public float MABStrengthMultiplier;
    public float MindResistanceWisdomMultiplier;
    public int SPPerIntelligence;
    public int SpeedPerLevel;
    public int BraveryPerLevel;
    public int SPPerLevel;
    public int HeteroChance;
    public int HomoChance;
    public int BiChance;
    [System.Serializable]
    public struct RankMoodBase
    {
        public AdventurerRank AdventurerRank;
        public MoodChange MoodChange;
    }
    /// <summary>
    /// One mood change per rank entry; duplicate or missing ranks are not detected here.
    /// </summary>
    public List<RankMoodBase> RankMoodBases;
    public MoodChange LeadershipMoodChange;
    public MoodChange LeadershipLostMoodChange;
    public MoodChange FriendDiedMoodChange;
    public MoodChange OathswornDiedMoodChange;
    public MoodChange LoverDiedMoodChange;

    public MoodChange PayedBonusMoodChange;
    public float PartyLeaderAdditionalSynergy;
    [Header("Character Customization")]
    [Space(10)]
    public int ScoutCost;
    public int TotalCustomizationPoints;
    public int CustomizationAttributePointCost;
    public int CustomizationTalentCost;

    //church
    [Header("Church")]
    [Space(10)]
    public float StartingRestHealingFactor;
    public float HealingFactorUpgrade;
    public int DonateCost;
    public int ForcedHealingCost;
    public int ConfessionPerSkillCost;

    [Header("Tavern")]
    [Space(10)]
    public MoodChange StartingDrinkValue;
    public int DrinkingCost;
    public int SpreadNameCost;
    public int IntermediateFameThreshold;
    public int EndFameThreshold;
    public MoodChange ForcedHealingMoodChange;
    public int MaleAdventurerWeight;
    public int FemaleAdventurerWeight;

    //marketplace
    [Header("Marketplace")]
    [Space(10)]
    public List<ItemStack.ItemStackStruct> MerchantMerchandiseTier1;
    public int MarketplaceStartingValue;
    public int MarketExtraValuePerRank;
    public BaseItem SupplyItem;

    //trainingsground
    [Header("Trainingsground")]
    [Space(10)]
    public int TrainingsCostMultiplier;
    public int TrainingDuration;
    public int ClassRetrainDuration;

    /// <summary>
    /// Five quest-count thresholds, one per teamwork skill slot.
    /// GetTeamworkSkillQuestAmountRequirement reads them with a zero-based tier, so FirstSlot is
    /// tier 0 and FifthSlot is tier 4.
    /// </summary>
    public int TeamworkSkillQuestRequirementFirstSlot;
    public int TeamworkSkillQuestRequirementSecondSlot;
    public int TeamworkSkillQuestRequirementThirdSlot;
    public int TeamworkSkillQuestRequirementFourthSlot;
    public int TeamworkSkillQuestRequirementFifthSlot;

    public int TeamworkSkillTrainingDuration;
    public int TeamworkSkillPerTierCost;

    //worldmap
    [Header("Worldmap")]
    [Space(10)]
    public RandomRange MinMaxQuestPerQuestGiver;
    /// <summary>
    /// Each rank entry carries both a point threshold and an ObjectRequirementStruct; no method
    /// here orders the entries or checks them against each other.
    /// </summary>
    [System.Serializable]
    public struct ReputationRanksPointRequirement
    {
        public int RequiredPoints;
        public ObjectRequirements.ObjectRequirementStruct ReputationRankRequirement;
        public ReputationRanks ReputationRank; 
    }
    public List<ReputationRanksPointRequirement> ReputationRanksPointRequirements;
    public int ReputationGainPerQuestDifficulty;

    /// <summary>
    /// Groups the possible map effects with a cap, a difficulty and a chance. ModifierChance is a
    /// plain int without a Range attribute, so the inspector does not constrain its scale.
    /// </summary>
    [System.Serializable]
    public struct RandomQuestMapModifiersStruct
    {
        public List<QuestMapEffect> PossibleQuestMapEffects;
        public int MaxModifierAmount;
        public int Difficulty;
        public int ModifierChance;
    }
    public List<RandomQuestMapModifiersStruct> NormalQuestRandomMapModifiers;

    //HubSceneNewGamePlusPanel
    [Header("New Game Plus")]
    [Space(10)]
    public int AdventurerCost;
    public int NGPCommonItemCost;
    public int NGPUncommonItemCost;
    public int NGPRareItemCost;
    public int NGPEpicItemCost;
    public int NGPLegendaryItemCost;
    public int NGPDivineItemCost;

    #endregion
    #region NORMAL QUEST

    [Header("QuestMap")]
    [Space(10)]
    public int MaxEncounterBonusEpx;
    public int BonusExpPerEncounter;
    public int ExtraAmbushPerCamp;

    public int NormalQuestBaseExperienceReward; //experience reward at the same difficulty
    public float NormalQuestExperienceRewardDifficultyModifier; //experience reward that every difficulty modifies
    [System.Serializable]
    public struct NormalQuestTypeDifficultyItemRewardStruct
    {
        public int Difficulty;
        public List<ItemWeight.ItemWeightStruct> ItemWeightStructs;
    }
    public NormalQuestTypeDifficultyItemRewardStruct[] NormalQuestTypeDifficultyItemRewards; //item rewards per difficulty
    [System.Serializable]
    public struct NormalQuestTypeExperienceRewardModifier
    {
        public NormalQuest.QuestTypes QuestType;
        public float ExperienceRewardModifier;
    }
    public NormalQuestTypeExperienceRewardModifier[] NormalQuestTypeExperienceRewardModifiers; //modifier for each normalquest type
    [System.Serializable]
    public struct NormalQuestTypeRewardValueStruct
    {
        public NormalQuest.QuestTypes QuestType;
        public int LowerGoldLimit;
        public int UpperGoldLimit;
        public int ItemValue; //each normalquest type has a minimum and maximum amount of gold it rewards
        // when the reward is larger than gold then it is refactored into an item
    }
    public NormalQuestTypeRewardValueStruct[] NormalQuestTypeRewardValues;
    public float NormalQuestTypeRewardValueDifficultyModifier; //gold/item reward modifier for each difficulty

    [System.Serializable]
    public struct RecommendedLevelStruct
    {
        public int Difficulty; //recommended levels for each difficulty
        public string LevelRecommendation;
        public Vector2Int LevelRange;
    }
    /// <summary>
    /// Each entry holds both a display string and a Vector2Int range; nothing in this class keeps
    /// the text and the numbers in agreement.
    /// </summary>
    public List<RecommendedLevelStruct> RecommendedLevels;

    public string QuestTutorialID;
    public int AverageCampingAmountShortQuest;
    public int AverageCampingAmountMediumQuest;
    public int AverageCampingAmountLongQuest;
    public int AvailableSuppliesShortQuest;
    public int AvailableSuppliesMediumQuest;
    public int AvailableSuppliesLongQuest;
    public float SkillCheckDifficultyModifier;

    public MoodChange MoodLossQuestSuccessful;
    public MoodChange MoodLossQuestFailure;

    //Vigor initial value and Vigor value restored after every step
    public int BaseVigor;
    public int BaseVigorRate;

    //available camping points. Camping points are the amount that can be used for camping
    public int BaseCampingPoints;

    //camping skill restore percent of Hitpoints and ManaPoints of the entire group
    public float CampingHealthRestore;
    public float CampingManaRestore;
    public int CampingMoraleRestore;

    //Every character that uses the camping skill loses some percentage of its hitpoints and mana
    public float CampingHealthLose;
    public float CampingManaLose;
    public int CampingMoraleLose;

    /// <summary>
    /// Range only clamps the inspector slider, here to 0 through 100. Values assigned from code
    /// through the shared instance are not clamped.
    /// </summary>
    [Range(0, 100)]
    public float CommentaryChance;
    public float ExperienceEventDifficultyExtraModifier;
    
    public GameObject InteractableEffect;

    /// <summary>
    /// Vector3Int packs three numbers into each entry, as the trailing note labels them; no helper
    /// in this class searches or validates the list.
    /// </summary>
    public List<Vector3Int> DifficultyEncounterPointsRange; //d1 low, d1 high, battleencountercost

    public RandomRange StepsUntilMoraleLossRange;
    public RandomRange PeriodicMoraleLoss;

    public float ResourcesSpawnMultiplier;

    // Map dimensions
    public Vector2Int MapSizeShort;
    public Vector2Int MapSizeMedium;
    public Vector2Int MapSizeLarge;
    public Vector2Int TrapAmountShort;
    public Vector2Int TrapAmountMedium;
    public Vector2Int TrapAmountLarge;
    public RandomRange PointOfInterestAmountRangeShortQuest;
    public RandomRange PointOfInterestAmountRangeMediumQuest;
    public RandomRange PointOfInterestAmountRangeLongQuest;
    public int RoomWidth;
    public int RoomHeight;

    public RandomRange SmallMapEnemyStartingAmount;
    public RandomRange MediumMapEnemyStartingAmount;
    public RandomRange BigMapEnemyStartingAmount;

    public int QuestmapEnemyStandardWanderingRadius;
    public int QuestmapEnemyStandardDetectionRadius;
    public float QuestmapEnemyStandardSpeed;

    public int QuestmapEnemyTargetStandardWanderingRadius;
    public int QuestmapEnemyTargetStandardDetectionRadius;
    public float QuestmapEnemyTargetStandardSpeed;

    public int QuestmapEnemyEliteStandardWanderingRadius;
    public int QuestmapEnemyEliteStandardDetectionRadius;
    public float QuestmapEnemyEliteStandardSpeed;

    public float QuestmapSpecialEncounterTargetSpeed;

    public List<Vector3Int> QuestDifficultyLootTiers; //d1 low, d2 high, LootTier
    /// <summary>
    /// Chest settings come in four tiers: uncommon, rare, epic and legendary. Each tier has its own
    /// difficulty, experience, key item, value modifier and guaranteed-rarity list. There is no
    /// common-tier counterpart to these, although the distribution struct below weighs a common
    /// chest too.
    /// </summary>
    public int ChestUncommonDifficulty;
    public int ChestRareDifficulty;
    public int ChestEpicDifficulty;
    public int ChestLegendaryDifficulty;

    public int ChestUncommonExperience;
    public int ChestRareExperience;
    public int ChestEpicExperience;
    public int ChestLegendaryExperience;

    public BaseItem ChestKeyUncommon;
    public BaseItem ChestKeyRare;
    public BaseItem ChestKeyEpic;
    public BaseItem ChestKeyLegendary;

    public Vector2Int ShortQuestChestAmounts;
    public Vector2Int MediumQuestChestAmount;
    public Vector2Int LongQuestChestAmount;

    public float LootExtraValuePerDifficulty;
    public BaseItem ShovelItem;
    public int UncommonChestValueModifier;
    public int RareChestValueModifier;
    public int EpicChestValueModifier;
    public int LegendaryChestValueModifier;

    public List<LootTableBase.GuaranteedRarityAmountStruct> UncommonGuaranteedRarities;
    public List<LootTableBase.GuaranteedRarityAmountStruct> RareGuaranteedRarities;
    public List<LootTableBase.GuaranteedRarityAmountStruct> EpicGuaranteedRarities;
    public List<LootTableBase.GuaranteedRarityAmountStruct> LegendaryGuaranteedRarities;

    /// <summary>
    /// Weights for five chest rarities at one difficulty. They are unbounded floats, and nothing
    /// here normalizes them or checks their sum.
    /// </summary>
    [System.Serializable]
    public struct DifficultyChestDistribution
    {
        public int Difficulty;
        public float CommonChestWeight;
        public float UncommonChestWeight;
        public float RareChestWeight;
        public float EpicChestWeight;
        public float LegendaryChestWeight;
    }
    public List<DifficultyChestDistribution> StandardChestDistributions;

    #endregion
    #region BATTLE
    [Header("Battle")]
    [Space(10)]
    public float MaxCameraZoomout;
    public float MaxCameraZoomIn;
    public int MaxAPBraveryRecovery;
    public BattleMapEffect NightBattleMapEffect;
    public int FleeDifficulty;
    public EquipmentBonus HeavyArmorDodgePenalty;
    public EquipmentBonus HeavyArmorMagicalAttackPenalty;
    public float EndlessReinforcementStrengthMultiplier;
    public ActiveSkill RallySkill;
    public ActiveSkill PunchSkill;
    public ActiveSkill CounterSkill;
    public ActiveSkill FriendshipSwordAttackSkill;
    public ActiveSkill FriendshipDaggerAttackSkill;
    public ActiveSkill FriendshipMeleeAttackSkill;
    public ActiveSkill FriendshipStaffAttackSkill;
    public ActiveSkill FriendshipBowAttackSkill;
    public ActiveSkill FriendshipSpearAttackSkill;
    public int BPLossFlee;


    /// <summary>
    /// Relationship-specific friendship attack chances, each clamped by the inspector to 0 through
    /// 100.
    /// </summary>
    [Range(0f,100f)]
    public float FriendshipAttackChanceRival;
    [Range(0f,100f)]
    public float FriendshipAttackAquaintance;
    /// <summary>
    /// This Range attribute applies to FriendshipAttackChanceFriend below. The blank line between
    /// them does not detach it, because a C# attribute binds to the next declaration.
    /// </summary>
    [Range(0f,100f)]

    public float FriendshipAttackChanceFriend;
    [Range(0, 100f)]
    public float FriendshipAttackChanceBestFriends;
    [Range(0, 100f)]
    public float FriendshipAttackChanceLovers;
    /// <summary>
    /// Holds SynergyStatBonusStruct instances, which are classes, so each element is a shared
    /// reference into the asset rather than a copy.
    /// </summary>
    public List<SynergyStatBonusStruct> SynergyBonusLow;

    public DamageEffect OffensiveShieldDamageEffect;

    public int BaseUseItemAPCost;
    public DebuffEffect MarkOfCarnageDebuffEffect;

    public SimpleStatusEffect DamageStackStatusEffect;
    public SimpleStatusEffect ProtectionStackStatusEffect;
    public SimpleStatusEffect BlindStatusEffect;
    public StatusEffect HideStatusEffect;
    public StatusEffect NightTimeStatusEffect;
    public StatusEffect WetStatusEffect;
    public StatusEffect ChilledStatusEffect;
    public StatusEffect FrostBiteStatusEffect;
    public StatusEffect ExhaustionStatusEffect;
    public StatusEffect BarrierStatusEffect;
    public StatusEffect AdaptionStatusEffect;
    public StatusEffect FrenzyStatusEffect;
    public StatusEffect CrushingBlowStunEffect;
    public StatusEffectDot PlaguedPoisonEffect;
    public SimpleStatusEffect ShakenStatusEffect;
    public StatusEffect OverwhelmingStrikesEffect;
    public int StandardActionPointsPerTurn;
    public int StandardMoveActionPointCost;
    public RandomRange InitiativeRandomModifier;
    public float MinHealthPercentageDamageForScarredChance;

    public RandomRange EnemyCritMoraleLoss;
    public RandomRange AdventurerCritMoraleGain;
    public RandomRange AdventurerMoraleGainDefeatEnemy;
    public RandomRange BattleEncourageMoraleGain;
    public RandomRange BattleDiscourageMoraleGain;
    public RandomRange BattleLowHealthMoraleLoss;
    public RandomRange BattleWonMoraleGain;

    public int BaseCoverBonus;
    public int ProtectorCoverBonus;
    /// <summary>
    /// Integer chances clamped to 0 through 100 in the inspector, unlike the float chances
    /// elsewhere in this asset. The spellings are part of the serialized names, so changing them
    /// would drop stored values.
    /// </summary>
    [Range(0, 100)]
    public int MayorInspirationActionChance;
    [Range(0, 100)]
    public int MinorInspirationActionChance;
    [Range(0, 100)]
    public int MinorBreakActionChance;
    [Range(0, 100)]
    public int MayorBreakActionChance;
    [System.Serializable]
    public struct BattleStatAdjustments
    {
        public BattleStats BattleStat;
        public int FlatBonus;
        public float RelativeBonus;
    }
    /// <summary>
    /// Also a class, so the list below holds references. Each entry maps a morale state to a list
    /// of EquipmentBonus, and nothing prevents two entries for the same state.
    /// </summary>
    [System.Serializable]
    public class BraveryStatBonusStruct
    {
        public Character.MoraleStates MoraleState;
        public List<EquipmentBonus> EquipmentBonus;
    }
    public List<BraveryStatBonusStruct> BraveryStatBonusStructs = new List<BraveryStatBonusStruct>();
    public List<BattleStats> MoraleDependantStats;
    public List<BattleStats> ExhaustDependantStats;

    [Range(0, 100)]
    public float BaseBraveryDeathblowResist;
    public float BraveryDeathBlowResistMultiplier;
    [Range(0, 100)]
    public float DeathBlowResistDebuffStack;
    /// <summary>
    /// Limited to 0 through 1, unlike the 0 to 100 fields around it. Entering 25 here is clamped to
    /// 1 by the inspector.
    /// </summary>
    [Range(0, 1)]
    public float DeathBlowRestoreHealthAmount;
    [Range(0, 100)]
    public int DeathBlowRestoreMoraleAmount;
    /// <summary>
    /// Five per-relationship chances for the start of a round, each clamped by the inspector to 0
    /// through 100.
    /// </summary>
    [Range(0, 100)]
    public float StartOfRoundRandomEventChanceFriend;
    [Range(0, 100)]
    public float StartOfRoundRandomEventChanceOathsworn;
    [Range(0, 100)]
    public float StartOfRoundRandomEventChanceLover;
    [Range(0, 100)]
    public float StartOfRoundRandomEventChanceRival;
    [Range(0, 100)]
    public float StartOfRoundRandomEventChanceNemesis;
    #endregion
    #region ENEMY

    [Header("EnemyAI")]
    [Space(10)]
    public int EnemyAIEvaluationMultiplierFreeSkill;
    public int EnemyAIEvaluationMultiplierSwiftSkill;
    public float ExperienceRewardPerLevelMultiplier;
    public StatusEffectPassive ElitePassive;
    public int EliteExtraAP;
    public float EliteStatMultiplier;
    public List<PassiveSkill> ElitePassives;
    /// <summary>
    /// EliteSkillsAmountDifficulty and EliteMaxSpawnChance pack several numbers per entry into
    /// Vector2Int and Vector3Int. No helper in this class interprets their components.
    /// </summary>
    public List<Vector2Int> EliteSkillsAmountDifficulty;
    public LootTableValueDriven EliteLootTable;
    public List<Vector3Int> EliteMaxSpawnChance;
    #endregion
    #region RELATIONSHIP
    [Header("Relationship")]
    [Space(10)]
    public RelationShipChange DamagedByAllyRelationshipChange;
    public RelationShipChange ComboRelationshipChange;
    /// <summary>
    /// Two integer relationship chances on 0 through 100, followed by RomanceChance on the same
    /// range as a float.
    /// </summary>
    [Range(0, 100)]
    public int RelationshipChangeChangeUnrelated;
    [Range(0, 100)]
    public int RelationshipChangeChangeSameParty;
    [Range(0, 100)]
    public float RomanceChance;
    public float TraitCompatibilityWeight;
    #endregion

    [Header("Skills")]
    [Space(10)]
    public float MercyKillHealthThreshold;
    public int MercyKillBonusCritChance;

    #region OTHERS
    [Header("Others")]
    [Space(10)]
    public BaseItem GoldItem;
    public Character BasicCharacter;
    /// <summary>
    /// Initialized so an asset created without entries starts with an empty list instead of null.
    /// </summary>
    public List<BaseItem> NotAutomaticallySoldItems = new List<BaseItem>();

    public bool SteamAchievementCheckOption;
    #endregion
    #region FUNCTIONS
    /// <summary>
    /// Returns the first StandardHotkeys entry whose Hotkey matches. When none matches,
    /// FirstOrDefault yields the default struct: Hotkey is BATTLE_HOTKEY_USESKILL, StandardKeycode
    /// is KeyCode.None and the LocalizedString is null. A caller can detect a miss by comparing the
    /// returned Hotkey with the one it asked for, except when asking for BATTLE_HOTKEY_USESKILL
    /// itself.
    /// </summary>
    public HotKeyStandardKey GetStandardKey(GlobalVariableTable.Hotkeys hotkey)
    {
        return StandardHotkeys.FirstOrDefault(key => key.Hotkey == hotkey);
    }
    /// <summary>
    /// Returns the LevelCap of the first MaxLevelStructs entry for the rank. A rank with no entry
    /// gets the default struct, whose LevelCap is 0, rather than an error. A null list makes
    /// FirstOrDefault throw ArgumentNullException.
    /// </summary>
    public int GetMaxLevelForReputationRank(ReputationRanks reputationRank)
    {
        return MaxLevelStructs.FirstOrDefault(maxLevelStruct => maxLevelStruct.ReputationRank == reputationRank).LevelCap;
    }
    /// <summary>
    /// Lazily loads the single asset and caches it in the static field, which outlives scene loads.
    /// Every caller then shares one object, so a field written at runtime is seen by all later
    /// readers. In the editor, such writes change the loaded asset itself.
    /// </summary>
    public static GlobalVariableTable GetInstance()//solves variable continuity across scene rewrites
    {
        // Resources.Load returns null if no asset of that name exists, and the as cast gives null
        // if the asset has another type. Either way Instance stays null, this call returns null,
        // and the next call tries to load again.
        if (Instance == null)
        {
            // Load data from the Resources folder
            Instance = Resources.Load(nameof(GlobalVariableTable)) as GlobalVariableTable;
        }
        return Instance;
    }

    /// <summary>
    /// Maps a zero-based tier to the matching slot field; for example, tier 2 returns
    /// TeamworkSkillQuestRequirementThirdSlot. Any tier outside 0 through 4, such as -1 or 5, falls
    /// to the default case and returns 0, which cannot be told apart from a slot set to 0.
    /// </summary>
    public int GetTeamworkSkillQuestAmountRequirement(int tier)
    {
        int amount = 0;
        switch (tier)
        {
            case 0:
                amount = TeamworkSkillQuestRequirementFirstSlot;
                break;
            case 1:
                amount = TeamworkSkillQuestRequirementSecondSlot;
                break;
            case 2:
                amount = TeamworkSkillQuestRequirementThirdSlot;
                break;
            case 3:
                amount = TeamworkSkillQuestRequirementFourthSlot;
                break;
            case 4:
                amount = TeamworkSkillQuestRequirementFifthSlot;
                break;
            default:
                break;
        }
        return amount;
    }
    /// <summary>
    /// Returns the global difficulty template for the selected difficulty from the settings panel
    /// </summary>
    /// <returns></returns>
    public DifficultySettings GetDifficultySetting(Difficulties difficulty)
    {
        // Fallback for any Difficulties value without a case below: that value gets this freshly
        // constructed setting instead of one of the four templates.
        DifficultySettings difficultySetting = new DifficultySettings();
        switch (difficulty)
        {
            case Difficulties.EASY:
                difficultySetting = EasyDifficultyTemplate.DifficultySetting;
                break;
            case Difficulties.NORMAL:
                difficultySetting = NormalDifficultyTemplate.DifficultySetting;
                break;
            case Difficulties.HARD:
                difficultySetting = HardDifficultyTemplate.DifficultySetting;
                break;
            case Difficulties.VERY_HARD:
                difficultySetting = VeryHardDifficultyTemplate.DifficultySetting;
                break;
            default:
                break;
        }

        return difficultySetting;
    }

    #endregion
}
