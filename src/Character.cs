/*
 * An adventurer character template, created as a Unity asset, holding attributes, biography,
 * statistics, injury and mood state, appearance and equipment, plus the methods that keep that
 * state consistent. Changes to traits, skills, achievements or injected managers call
 * InvalidCaches, which also empties BattleStatCompositions; trait changes additionally refresh the
 * adventurer title and the trait cache. Mood is assembled on demand in GetAllMoodChanges from
 * several sources, while IterateMood and ReduceQuestMapStatusEffect age timed entries and drop
 * expired ones. GetCharacterCopy builds a new instance field by field, rebuilding some lists and
 * sharing the rest with the original.
 */
using Febucci.UI.Core;
using LeTai.TrueShadow;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static GlobalVariableTable;
using static UtilityClass;

[CreateAssetMenu(fileName = "New Character", menuName = "Templates/Character")]
public partial class Character : BaseCharacter, IRequirementTarget, IInfoObject, IListener
{
    #region General Variables

    public bool PreviewCharacter;

    #endregion

    #region Attributes
    [SerializeField] protected int Strength;
    [SerializeField] protected int Agility;
    [SerializeField] protected int Intelligence;
    [SerializeField] protected int Endurance;
    [SerializeField] protected int Wisdom;
    [SerializeField] protected int Charisma;
    public int StrengthGrowthOverflow;
    public int AgilityGrowthOverflow;
    public int IntelligenceGrowthOverflow;
    public int EnduranceGrowthOverflow;
    public int WisdomGrowthOverflow;
    public int CharismaGrowthOverflow;

    [SerializeField] protected int CurrentMana;
    /// <summary>
    /// Unlike CurrentMana, Mana and Bravery have no SerializeField attribute, so Unity's asset
    /// serialization does not store these non-public fields; GetCharacterCopy still copies them by
    /// hand.
    /// </summary>
    protected int Mana;
    protected int Bravery;

    [SerializeField] protected int Knowledge;
    [SerializeField] protected int Trickery;
    [SerializeField] protected int Perception;
    [SerializeField] protected int Athletic;

    #endregion

    /// <summary>
    /// InitCharacter sets this to -1, the same length HealInjuries passes to SetCharacterState when
    /// it returns the character to NORMAL.
    /// </summary>
    public int ForcedCharacterStateLength;

    #region Appearance

    [SerializeField] protected int SkillPoints;
    [SerializeField] protected SpriteScriptableObject CustomPortrait;
    public string UserPortraitFilePath;
    public Sprite UserPortrait;

    #endregion

    #region Generation Info

    [TextArea] public string Biography;
    public string Name;
    public LocalizedString NameLocalizedString;
    public string NickName;
    public AdventurerTitle AdventurerTitle;
    public Genders Gender;
    public Sexualities Sexuality;
    public Personality Personality;

    #endregion

    #region Character Statistics

    public bool NGPCharacter;
    public int DaysHired;
    public int QuestSucceded;
    public int QuestFailed;
    public int EnemiesSlain;
    public int DamageDealt;
    public int AmountHealed;
    public int BuffAmount;
    public int DebuffAmount;
    public int DamageReceived;
    public int DeathBlowsSurvived;
    public int ReflectionDamageDealt;
    public BaseNonPlayableCharacter StrongestFoeSlain;
    public DeathInformations DeathInformation;
    public Database.ClassTraining CurrentClassTraining;
    public Assignment.AssignmentState CurrentAssignment;
    public int NextLevelPoints;

    #endregion

    #region Mental/Physical State

    [SerializeField] CharacterStates CharacterState;
    /// <summary>
    /// Kept within 0 to 1: IncreaseInjuries caps it at 1 and HealInjuries floors it at 0.
    /// </summary>
    [SerializeField] protected float InjuryValue;
    /// <summary>
    /// Set by UpdateBaseMood from the level's rank or directly by ChangeBaseMood, and always placed
    /// first in the list GetAllMoodChanges returns.
    /// </summary>
    private MoodChange BaseMood;
    private int MourningPeriod;
    private bool OnQuest = false;
    #endregion

    #region Faces

    [SerializeField] protected Face Face;
    public Hair Hair;
    public Color HairColor;
    public Beard Beard;
    public SkinColorStruct SkinColor;
    public Color EyeColor;
    #endregion

    public int ExperiencePoints;
    public int UnDistributedExperiencePoints;
    public bool LevelUpReady;
    public CharacterClass CharacterClass;
    public CharacterClass TargetClass;
    public AdventurerParty Party;
    public BaseArmor EquippedArmor;
    public BaseWeapon EquippedWeapon;
    public BaseAccessoir Accessoir1;
    public BaseAccessoir Accessoir2;
    /// <summary>
    /// When true, GetFaceExtras leaves out the class helmet even if the class defines one.
    /// </summary>
    public bool HideHelmet;

    public EventManager EventManager;
    public GlobalSoundManager GlobalSoundManager;
    public Database GlobalDatabase;

    /// <summary>
    /// TotalEarnedReputationPoints only grows through AddReputationPoints, while ReputationPoints
    /// is the spendable balance that ReduceReputationPoints lowers; adding 10 then reducing 4
    /// leaves a total of 10 and an available 6.
    /// </summary>
    int TotalEarnedReputationPoints;
    int ReputationPoints;

    #region Constants

    /// <summary>
    /// Constant key for the BATTLE_STAT_COMPOSITION of base values.
    /// </summary>
    public const string BASECOMPOSITIONKEY = "BASE";

    /// <summary>
    /// Constant key for the BATTLE_STAT_COMPOSITION of other/miscellaneous values.
    /// </summary>
    public const string OTHERCOMPOSITIONKEY = "OTHER";

    /// <summary>
    /// Constant key for the BATTLE_STAT_COMPOSITION of attribute-based values.
    /// </summary>
    public const string ATTRIBUTECOMPOSITIONKEY = "ATTRIBUTE";

    /// <summary>
    /// Constant key for the BATTLE_STAT_COMPOSITION of percentile-based values for traits.
    /// </summary>
    public const string TRAITCOMPOSITIONKEYPERCENTILE = "TRAIT_PERCENTILE";

    /// <summary>
    /// Constant key for the BATTLE_STAT_COMPOSITION of flat values for traits.
    /// </summary>
    public const string TRAITCOMPOSITIONKEYFLAT = "TRAIT_FLAT";

    /// <summary>
    /// Constant key for the BATTLE_STAT_COMPOSITION of percentile-based values for equipment.
    /// </summary>
    public const string EQUIPMENTCOMPOSITIONKEYPERCENTILE = "EQUIPMENT_PERCENTILE";

    /// <summary>
    /// Constant key for the BATTLE_STAT_COMPOSITION of flat values for equipment.
    /// </summary>
    public const string EQUIPMENTCOMPOSITIONKEYFLAT = "EQUIPMENT_FLAT";

    /// <summary>
    /// Constant key for the BATTLE_STAT_COMPOSITION of class-based values.
    /// </summary>
    public const string CLASSCOMPOSOTIONKEY = "CLASS";

    /// <summary>
    /// Constant key for the BATTLE_STAT_COMPOSITION of flat values for titles.
    /// </summary>
    public const string TITLECOMPOSITIONKEYFLAT = "TITLE_FLAT";

    /// <summary>
    /// Constant key for the BATTLE_STAT_COMPOSITION of percentile-based values for titles.
    /// </summary>
    public const string TITLECOMPOSITIONKEYPERCENTILE = "TITLE_PERCENTILE";

    /// <summary>
    /// Constant key for the BATTLE_STAT_COMPOSITION of flat values for achievements.
    /// </summary>
    public const string ACHIEVEMENTCOMPOSITIONKEYFLAT = "ACHIEVEMENT_FLAT";

    /// <summary>
    /// Constant key for the BATTLE_STAT_COMPOSITION of percentile-based values for achievements.
    /// </summary>
    public const string ACHIEVEMENTCOMPOSITIONKEYPERCENTILE = "ACHIEVEMENT_PERCENTILE";

    /// <summary>
    /// Constant key for the BATTLE_STAT_COMPOSITION of flat values for passive skills.
    /// </summary>
    public const string PASSIVESCOMPOSITIONKEYFLAT = "PASSIVES_FLAT";

    /// <summary>
    /// Constant key for the BATTLE_STAT_COMPOSITION of percentile-based values for passive skills.
    /// </summary>
    public const string PASSIVESCOMPOSITIONKEYPERCENTILE = "PASSIVES_PERCENTILE";

    /// <summary>
    /// Constant key for the BATTLE_STAT_COMPOSITION of bravery-based values.
    /// </summary>
    public const string BRAVESTATECOMPOSITIONKEY = "BRAVERY";

    /// <summary>
    /// Constant key for the BATTLE_STAT_COMPOSITION of level-based values.
    /// </summary>
    public const string LEVELCOMPOSITIONKEY = "LEVEL";

    #endregion
    float QuestInjury;
    public Face TempFace;

    /// <summary>
    /// Returns true at the first relationship whose current stage is RIVAL or NEMESIS; an empty
    /// relationship list gives false.
    /// </summary>
    public bool HasRivalOrWorse()
    {
        foreach (RelationShip r in RelationShips)
        {
            RelationShip.RelationStages sh = r.GetCurrentRelationStage();
            if (sh == RelationShip.RelationStages.RIVAL || sh == RelationShip.RelationStages.NEMESIS) return true;
        }
        return false;
    }
    /// <summary>
    /// True if this character meets the requirements of any title currently in the database,
    /// whether or not it already holds that title.
    /// </summary>
    public bool HasEligibleTitle(Database database)
    {
        foreach (AdventurerTitle title in database.CurrentAdventurerTitles)
        {
            if (title.CharacterRequirement.DoesCharacterFulfillRequirements(this)) return true;
        }
        return false;
    }
    public void AddQuestMapStatusEffect(QuestMapStatusEffect questMapStatusEffect)
    {
        QuestMapStatusEffects.Add(questMapStatusEffect);
    }
    public void RemoveQuestMapStatusEffect(QuestMapStatusEffect questMapStatusEffect)
    {
        QuestMapStatusEffects.Remove(questMapStatusEffect);
    }
    /// <summary>
    /// Iterates a copy because entries are removed from the live list inside the loop, which would
    /// otherwise break the enumerator. A whole quest-map effect group is removed as soon as one of
    /// its status effects is a simple SHAKEN effect, and the break stops scanning that removed
    /// group.
    /// </summary>
    public void RemoveShaken()
    {
        List<QuestMapStatusEffect> CopyList = new List<QuestMapStatusEffect>();
        CopyList.AddRange(QuestMapStatusEffects);
        foreach (QuestMapStatusEffect statusEffect in CopyList)
        {
            foreach (StatusEffect s in statusEffect.StatusEffects)
            {
                if (s.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE && (s as SimpleStatusEffect).SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.SHAKEN)
                {
                    QuestMapStatusEffects.Remove(statusEffect);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Resets progression only: skills, skill points, level, all six attributes to 5 and
    /// experience. The base mood and title are then recomputed so they match level 1, while traits,
    /// equipment and relationships are left as they were.
    /// </summary>
    public void Restart()
    {
        Skills.Clear();
        SkillPoints = 1;
        Level = 1;
        Strength = 5;
        Agility = 5;
        Intelligence = 5;
        Endurance = 5;
        Wisdom = 5;
        Charisma = 5;
        ExperiencePoints = 0;
        LevelUpReady = false;
        UpdateBaseMood();
        UpdateAdventurerTitle();
    }

    /// <summary>
    /// Effects with a positive Duration are removed; those with Duration zero or below stay.
    /// </summary>
    public void RemoveFiniteQuestMapStatusEffects()
    {
        QuestMapStatusEffects.RemoveAll(status => status.Duration > 0);
    }

    /// <summary>
    /// Returns the live list rather than a copy, so callers that add or remove entries change this
    /// character directly.
    /// </summary>
    public List<QuestMapStatusEffect> GetQuestMapStatusEffects()
    {
        return QuestMapStatusEffects;
    }

    /// <summary>
    /// Records the global base movement under BASECOMPOSITIONKEY in the MOVEMENT composition, then
    /// computes (base + flat equipment bonus + flat passive bonus) times the stat multiplier,
    /// rounded. Example: base 4, equipment +1, passives 0 and a multiplier of 1.25 give 5 * 1.25 =
    /// 6.25, which rounds to 6.
    /// </summary>
    public override int GetMovementRange()
    {
        var movementCompositions = BattleStatCompositions.GetValueOrDefault(BattleStats.MOVEMENT);
        AddCachedBattleStatComposition(BattleStats.MOVEMENT, GlobalVariableTable.GetInstance().BaseMovementRange, BASECOMPOSITIONKEY, BattleStatCompositionSources.BASE, false, ref movementCompositions);

        int finalStat = GlobalVariableTable.GetInstance().BaseMovementRange + GetStatEquipmentBonus(BattleStats.MOVEMENT, false) + GetFlatPassiveBonus(BattleStats.MOVEMENT);
        float bonusMultiplierStats = GetStatbonusMultiplier(BattleStats.MOVEMENT);
        return Mathf.RoundToInt(finalStat * bonusMultiplierStats);
    }

    /// <summary>
    /// Dispatches to the lowercase getters, while GetBaseAttribute uses the base getters; any enum
    /// value not listed returns 0.
    /// </summary>
    public int GetAttribute(Attributes attribute)
    {
        switch (attribute)
        {
            case Attributes.AGILITY: return getAgility();
            case Attributes.CHARISMA: return getCharisma();
            case Attributes.ENDURANCE: return getEndurance();
            case Attributes.INTELLIGENCE: return getIntelligence();
            case Attributes.STRENGTH: return getStrength();
            case Attributes.WISDOM: return getWisdom();
        }
        return 0;
    }

    public int GetBaseAttribute(Attributes attribute)
    {
        switch (attribute)
        {
            case Attributes.AGILITY: return GetBaseAgility();
            case Attributes.CHARISMA: return GetBaseCharisma();
            case Attributes.ENDURANCE: return GetBaseEndurance();
            case Attributes.INTELLIGENCE: return GetBaseIntelligence();
            case Attributes.STRENGTH: return GetBaseStrength();
            case Attributes.WISDOM: return GetBaseWisdom();
        }
        return 0;
    }

    /// <summary>
    /// Equipment changes re-run hotkey assignment so that slots follow the current pool from
    /// GetAllSkillsForHotkey.
    /// </summary>
    public void OnSetEquipment(BaseEquipment baseEquipment)
    {
        UpdateSkillHotKeys();
    }

    public int GetHightestHotkey()
    {
        int HotKey = 20;

        for (int i = 0; i < SkillHotkeys.Length; i++)
        {
            if (SkillHotkeys[i] != null && i > HotKey) HotKey = i;
        }

        return HotKey;
    }

    /// <summary>
    /// Runs two passes over SkillHotkeys. The first keeps each occupied slot whose ID matches an
    /// available skill, consuming that skill so it cannot be assigned twice, and marks slots with
    /// unmatched IDs as stale. The second fills empty or stale slots in index order with the
    /// remaining skills. Example: slots [A, X, empty] with skills [A, B, C] keep A, then set slot 1
    /// to B and slot 2 to C. Stale slots keep their old ID if the pool runs out first.
    /// </summary>
    public void UpdateSkillHotKeys()
    {
        // This local list shadows the Skills field, so removals below act on the list
        // GetAllSkillsForHotkey returned, not on the character's skill list.
        List<ActiveSkill> Skills = GetAllSkillsForHotkey();

        List<int> KeysToUpdate = new List<int>();
        for (int i = 0; i < SkillHotkeys.Length; i++)
        {
            if (SkillHotkeys[i] != null)
            {
                ActiveSkill foundSkill = System.Linq.Enumerable.FirstOrDefault(Skills, skill => skill.ID == SkillHotkeys[i]);
                if (foundSkill != default) Skills.Remove(foundSkill);
                else KeysToUpdate.Add(i);
            }
        }
        for (int i = 0; i < SkillHotkeys.Length; i++)
        {
            if (Skills.Count == 0) break;

            if (SkillHotkeys[i] == null || KeysToUpdate.Contains(i))
            {
                SkillHotkeys[i] = Skills[0].ID;
                Skills.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Also empties BattleStatCompositions, which stat getters such as GetMovementRange refill when
    /// they are next called.
    /// </summary>
    protected override void InvalidCaches()
    {
        base.InvalidCaches();
        BattleStatCompositions.Clear();
    }
    /// <summary>
    /// CharacterTags, CompletedAchievements, RelationShips, Skills, Talents and Traits get new
    /// lists, so adding to or removing from them on the copy leaves the original's lists intact;
    /// their elements are still the same objects. Fields such as Achievements,
    /// QuestMapStatusEffects, PositionDatas, EnemiesSlainInfos and BattleStatValueCaches are
    /// assigned by reference and shared between the two. The ID is copied as well, so GetID returns
    /// the same value for both.
    /// </summary>
    public Character GetCharacterCopy()
    {
        Character NewCharacter = CreateCharacterInstance();
        NewCharacter.Accessoir1 = Accessoir1;
        NewCharacter.Accessoir2 = Accessoir2;
        NewCharacter.Accuracy = Accuracy;
        NewCharacter.Achievements = Achievements;
        NewCharacter.ActionAmount = ActionAmount;
        NewCharacter.AdventurerTitle = AdventurerTitle;
        NewCharacter.Agility = Agility;
        NewCharacter.AirResistance = AirResistance;
        NewCharacter.AmountHealed = AmountHealed;
        NewCharacter.BaseMood = BaseMood;
        NewCharacter.BattleDialogues = BattleDialogues;
        NewCharacter.BattleStatValueCaches = BattleStatValueCaches;
        NewCharacter.Biography = Biography;
        NewCharacter.BleedResistance = BleedResistance;
        NewCharacter.Block = Block;
        NewCharacter.Bravery = Bravery;
        NewCharacter.BuffAmount = BuffAmount;
        NewCharacter.CharacterClass = CharacterClass;
        NewCharacter.TargetClass = CharacterClass;
        NewCharacter.CharacterState = CharacterState;
        NewCharacter.CharacterTags = new List<Tags>();
        NewCharacter.CharacterTags.AddRange(CharacterTags);
        NewCharacter.Charisma = Charisma;
        NewCharacter.CompletedAchievements = new List<Achievement>();
        NewCharacter.CompletedAchievements.AddRange(CompletedAchievements);
        NewCharacter.CritChance = CritChance;
        NewCharacter.CurrentAssignment = CurrentAssignment;
        NewCharacter.CurrentClassTraining = CurrentClassTraining;
        NewCharacter.CurrentHealthMultiplier = CurrentHealthMultiplier;
        NewCharacter.CurrentHitPoints = CurrentHitPoints;
        NewCharacter.CurrentMana = CurrentMana;
        NewCharacter.CurrentMorale = CurrentMorale;
        NewCharacter.CurrentMoraleMultiplier = CurrentMoraleMultiplier;
        NewCharacter.CustomPortrait = CustomPortrait;
        NewCharacter.DamageDealt = DamageDealt;
        NewCharacter.DarkResistance = DarkResistance;
        NewCharacter.DaysHired = DaysHired;
        NewCharacter.DeathInformation = DeathInformation;
        NewCharacter.DebuffAmount = DebuffAmount;

        NewCharacter.Dodge = Dodge;
        NewCharacter.EarthResistance = EarthResistance;
        NewCharacter.Endurance = Endurance;
        NewCharacter.EnemiesSlain = EnemiesSlain;
        NewCharacter.EnemiesSlainInfos = EnemiesSlainInfos;

        NewCharacter.EquippedArmor = EquippedArmor;
        NewCharacter.EquippedWeapon = EquippedWeapon;
        NewCharacter.EventManager = EventManager;

        NewCharacter.ExperiencePoints = ExperiencePoints;
        NewCharacter.EyeColor = EyeColor;

        NewCharacter.Face = Face;
        NewCharacter.FireResistance = FireResistance;
        NewCharacter.ForcedCharacterStateLength = ForcedCharacterStateLength;

        NewCharacter.Gender = Gender;
        NewCharacter.GlobalDatabase = GlobalDatabase;
        NewCharacter.GlobalSoundManager = GlobalSoundManager;

        NewCharacter.Hair = Hair;
        NewCharacter.Beard = Beard;
        NewCharacter.HairColor = HairColor;
        NewCharacter.HideHelmet = HideHelmet;
        NewCharacter.HitPoints = HitPoints;
        NewCharacter.HolyResistance = HolyResistance;

        NewCharacter.ID = ID;
        NewCharacter.InjuryValue = InjuryValue;
        NewCharacter.Intelligence = Intelligence;

        NewCharacter.Level = Level;
        NewCharacter.LevelUpReady = LevelUpReady;

        NewCharacter.MagicalDamage = MagicalDamage;
        NewCharacter.Mana = Mana;
        NewCharacter.MoodValue = MoodValue;
        NewCharacter.MourningPeriod = MourningPeriod;
        NewCharacter.MovementRange = MovementRange;
        NewCharacter.Name = Name;
        NewCharacter.NextLevelPoints = NextLevelPoints;
        NewCharacter.NickName = NickName;
        NewCharacter.Party = Party;
        NewCharacter.Perception = Perception;
        NewCharacter.Personality = Personality;
        NewCharacter.PhysicalDamage = PhysicalDamage;
        NewCharacter.PhysicalResistance = PhysicalResistance;
        NewCharacter.PoisonResistance = PoisonResistance;
        NewCharacter.Position = Position;
        NewCharacter.PositionDatas = PositionDatas;
        NewCharacter.PreviewCharacter = PreviewCharacter;
        NewCharacter.QuestFailed = QuestFailed;
        NewCharacter.QuestMapStatusEffects = QuestMapStatusEffects;
        NewCharacter.QuestSucceded = QuestSucceded;
        NewCharacter.RelationShips = new List<RelationShip>();
        NewCharacter.RelationShips.AddRange(RelationShips);
        NewCharacter.ReputationPoints = ReputationPoints;
        NewCharacter.Sexuality = Sexuality;
        NewCharacter.SkillPoints = SkillPoints;
        NewCharacter.Skills = new List<BaseSkill>();
        NewCharacter.Skills.AddRange(Skills);
        NewCharacter.SkinColor = SkinColor;
        NewCharacter.Speed = Speed;
        NewCharacter.StoryPointsOnDeath = StoryPointsOnDeath;
        NewCharacter.Strength = Strength;
        NewCharacter.StrongestFoeSlain = StrongestFoeSlain;

        NewCharacter.StunResistance = StunResistance;

        NewCharacter.Talents = new List<Attributes>();
        NewCharacter.Talents.AddRange(Talents);
        NewCharacter.TotalEarnedReputationPoints = TotalEarnedReputationPoints;
        NewCharacter.Traits = new List<Trait>();
        NewCharacter.Traits.AddRange(Traits);
        NewCharacter.Trickery = Trickery;

        NewCharacter.UnDistributedExperiencePoints = UnDistributedExperiencePoints;

        NewCharacter.WaterResistance = WaterResistance;
        NewCharacter.Wisdom = Wisdom;

        NewCharacter.UserPortrait = UserPortrait;
        NewCharacter.UserPortraitFilePath = UserPortraitFilePath;

        NewCharacter.NameLocalizedString = NameLocalizedString;

        return NewCharacter;
    }
    /// <summary>
    /// Clears caches after storing the new references so values computed with the previous managers
    /// are not reused.
    /// </summary>
    public void InitManagers(EventManager eventManager, Database database, GlobalSoundManager globalSoundManager)
    {
        EventManager = eventManager;
        GlobalDatabase = database;
        GlobalSoundManager = globalSoundManager;
        InvalidCaches();
    }
    /// <summary>
    /// Builds a new list on each call, in this order: base mood, permanent database moods, guild
    /// effects of type MOODCHANGE, mood changes from simple trait effects, the lover mood when in a
    /// relationship, and finally the timed entries in MoodValue.
    /// </summary>
    public List<MoodChange> GetAllMoodChanges()
    {
        List<MoodChange> values = new List<MoodChange>();

        values.Add(BaseMood);
        values.AddRange(FindGlobalDatabase(ref GlobalDatabase).PermanentMoodChanges);

        foreach (GuildEffect guildEffect in FindGlobalDatabase(ref GlobalDatabase).GuildEffects)
        {
            if (guildEffect.EffectType == GuildEffect.EffectTypes.MOODCHANGE) values.Add(guildEffect.MoodChange);
        }

        foreach (Trait t in Traits)
        {
            foreach (TraitEffect te in t.Effects)
            {
                if (te.GetTraitEffectType() == TraitEffect.TraitEffectTypes.SIMPLE_TRAITEFFECT)
                {
                    TraitSimpleEffect TSE = te as TraitSimpleEffect;
                    if (TSE.MoodChange != null) values.Add(TSE.MoodChange);
                }
            }
        }

        if (IsInARelationship()) values.Add(GlobalVariableTable.GetInstance().LoverMoodChange);

        values.AddRange(MoodValue);

        return values;
    }
    /// <summary>
    /// Only the timed MoodValue entries are cleared; the base, database, guild, trait and lover
    /// sources still appear in GetAllMoodChanges. ResetMood does the same.
    /// </summary>
    public void ResetAllMoodChanges()
    {
        MoodValue.Clear();
    }

    public override CharacterTypes GetCharacterType()
    {
        return CharacterTypes.ADVENTURER;
    }

    /// <summary>
    /// Takes the MoodChange of the first RankMoodBases entry whose rank equals the rank
    /// UtilityClass derives from the current level.
    /// </summary>
    public void UpdateBaseMood()
    {
        GlobalVariableTable GVTable = GlobalVariableTable.GetInstance();
        BaseMood = System.Linq.Enumerable.FirstOrDefault(GVTable.RankMoodBases, rankMood => (rankMood.AdventurerRank == UtilityClass.GetAdventurerRank(GetLevel()))).MoodChange;
    }

    /// <summary>
    /// Keeps the first skill seen for each ID and preserves order, then replaces the field with the
    /// new list. Example: [A1, B, A2] with A1 and A2 sharing an ID becomes [A1, B].
    /// </summary>
    public void DeleteDuplicateSkills()
    {
        List<BaseSkill> uniqueSkills = new List<BaseSkill>();
        List<string> uniqueIDs = new List<string>();

        foreach (BaseSkill skill in Skills)
        {
            if (!uniqueIDs.Contains(skill.ID))
            {
                uniqueSkills.Add(skill);
                uniqueIDs.Add(skill.ID);
            }
        }

        Skills = uniqueSkills;
    }
    /// <summary>
    /// Sexuality is rolled as a weighted choice: Random.Range with int arguments excludes its upper
    /// bound, so the roll falls in 0 to (Hetero + Homo + Bi - 1). With chances 80, 10 and 10, rolls
    /// 0–79 give HETERO, 80–89 give HOMO and 90–99 give BI. The base mood is set last so it
    /// reflects the current level.
    /// </summary>
    public void InitCharacter(List<Achievement> achievements)
    {
        ForcedCharacterStateLength = -1;
        SetInitialAchievements(achievements);

        int randomValue = Random.Range(0, GlobalVariableTable.GetInstance().HeteroChance + GlobalVariableTable.GetInstance().HomoChance + GlobalVariableTable.GetInstance().BiChance);
        if (randomValue < GlobalVariableTable.GetInstance().HeteroChance)
        {
            Sexuality = Sexualities.HETERO;
        }
        if (randomValue >= GlobalVariableTable.GetInstance().HeteroChance && randomValue < GlobalVariableTable.GetInstance().HeteroChance + GlobalVariableTable.GetInstance().HomoChance)
        {
            Sexuality = Sexualities.HOMO;
        }
        if (randomValue >= GlobalVariableTable.GetInstance().HeteroChance + GlobalVariableTable.GetInstance().HomoChance)
        {
            Sexuality = Sexualities.BI;
        }

        UpdateBaseMood();
    }

    /// <summary>
    /// Replaces any existing open achievements with instances from GetNewInstance, each initialised
    /// against this character, so progress is tracked per character rather than on the passed
    /// templates.
    /// </summary>
    public void SetInitialAchievements(List<Achievement> achievements)
    {
        Achievements = new List<Achievement>();
        foreach (Achievement a in achievements)
        {
            Achievement NewAchievement = a.GetNewInstance() as Achievement;
            NewAchievement.Init(this);
            Achievements.Add(NewAchievement);
        }
    }

    /// <summary>
    /// Removes only the first trait with this ID and does nothing if none matches. On removal it
    /// refreshes the title, the stat caches and the trait cache, as AddTrait does.
    /// </summary>
    public void RemoveTrait(string id)
    {
        Trait RemoveTrait = System.Linq.Enumerable.FirstOrDefault(Traits, t => t.ID == id);
        if (RemoveTrait != default)
        {
            Traits.Remove(RemoveTrait);
            UpdateAdventurerTitle();
            InvalidCaches();
            InvalidateTraitCache();
        }
    }

    /// <summary>
    /// Stores the result of GetNewInstance rather than the passed trait, and ignores the call when
    /// a trait with the same ID is already present.
    /// </summary>
    public void AddTrait(Trait trait)
    {
        Trait Duplicate = System.Linq.Enumerable.FirstOrDefault(Traits, existingTrait => existingTrait.ID == trait.ID);
        if (Duplicate == default)
        {
            Traits.Add(trait.GetNewInstance() as Trait);
            UpdateAdventurerTitle();
            InvalidCaches();
            InvalidateTraitCache();
        }
    }

    /// <summary>
    /// Collects trait extras first, then the class helmet unless HideHelmet is set, then the face
    /// extras of both accessories, skipping any null entries.
    /// </summary>
    public List<FaceExtra> GetFaceExtras()
    {
        List<FaceExtra> faceExtras = new List<FaceExtra>();
        foreach (Trait t in Traits)
        {
            if (t.FaceExtra != null) faceExtras.Add(t.FaceExtra);
        }

        if (CharacterClass != null && CharacterClass.Helmet != null && !HideHelmet) faceExtras.Add(CharacterClass.Helmet);

        if (Accessoir1 != null && Accessoir1.FaceExtra != null) faceExtras.Add(Accessoir1.FaceExtra);
        if (Accessoir2 != null && Accessoir2.FaceExtra != null) faceExtras.Add(Accessoir2.FaceExtra);

        return faceExtras;
    }

    public List<Trait> GetTraits()
    {
        return Traits;
    }

    public void CheckRomance(Character target)
    {
        // Does nothing if this character is already in a relationship or already flagged as
        // interested in the target.
        if (IsInARelationship()) return;
        RelationShip r = UtilityClass.GetOrCreateRelationship(this, target, FindGlobalDatabase(ref GlobalDatabase));
        if (r.RelatedCharacter1 == this && r.Character1RomanticallyInterested) return;
        if (r.RelatedCharacter1 == this && r.Character1RomanticallyInterested) return;

        // The chance starts at the global RomanceChance and gains 5 if the target has the listed
        // trait. Each side's sexuality can then zero it: HETERO zeroes it when the genders match
        // and HOMO when they differ, while BI leaves it unchanged. Example: a chance of 10 plus
        // the trait gives 15, but becomes 0 if either side is HOMO and the genders differ.
        float finalPercent = GlobalVariableTable.GetInstance().RomanceChance;
        if (target.GetTrait("6744dd67-7719-4f98-ada8-607d26d27228") != null) finalPercent += 5;

        switch (Sexuality)
        {
            case Sexualities.HETERO:
                if (target.Gender == Gender) finalPercent = 0;
                break;
            case Sexualities.HOMO:
                if (target.Gender != Gender) finalPercent = 0;
                break;
        }
        switch (target.Sexuality)
        {
            case Sexualities.HETERO:
                if (target.Gender == Gender) finalPercent = 0;
                break;
            case Sexualities.HOMO:
                if (target.Gender != Gender) finalPercent = 0;
                break;
        }

        // On success the interest flag is set on whichever side of the shared relationship this
        // character occupies.
        if (UtilityClass.RandomChance(finalPercent))
        {
            if (r.RelatedCharacter1 == this)
            {
                r.Character1RomanticallyInterested = true;
            }
            else
            {
                r.Character2RomanticallyInterested = true;
            }
        }
    }
    /// <summary>
    /// Wage is BaseWagePerRank * (Level + 1) times a multiplier that adds 0.5 for the listed trait
    /// and 0.3 for the HEALTH__INSURANCE passive. Example: a base of 10 at level 4 gives 50, and
    /// with both bonuses 50 * 1.8 = 90.
    /// </summary>
    public int GetWage()
    {
        int wage = GlobalVariableTable.GetInstance().BaseWagePerRank * (Level + 1);
        float multiplier = 1f;
        if (GetTrait("8efec870-ee61-4637-a2f4-485faf339dd4"))
            multiplier += 0.5f;
        if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.HEALTH__INSURANCE))
            multiplier += 0.3f;

        return Mathf.RoundToInt(wage * multiplier);
    }

    public bool HasAchievedAchievement(string ID)
    {
        Achievement achievement = System.Linq.Enumerable.FirstOrDefault(CompletedAchievements, ach => ach.ID == ID);
        if (achievement == default)
            return false;
        return true;
    }

    /// <summary>
    /// Creates a GUID the first time it is needed and then keeps returning it.
    /// </summary>
    public override string GetID()
    {
        if (!string.IsNullOrEmpty(ID)) return ID;
        ID = System.Guid.NewGuid().ToString();
        return ID;
    }

    /// <summary>
    /// Adds to the overall kill count and to a per-enemy tally keyed by the enemy's ID. The
    /// strongest foe is replaced only by a strictly higher EncounterRating, so an enemy with an
    /// equal rating keeps the earlier one; the party's counters follow the same rule when a party
    /// is set.
    /// </summary>
    public void AddEnemySlain(BaseNonPlayableCharacter baseEnemy)
    {
        EnemiesSlain += 1;
        EnemySlainInfo enemySlainInfo = System.Linq.Enumerable.FirstOrDefault(EnemiesSlainInfos, enemy => enemy.BaseEnemyID == baseEnemy.GetID());

        if (enemySlainInfo != default)
        {
            enemySlainInfo.Amount++;
        }
        else
        {
            enemySlainInfo = new EnemySlainInfo();
            enemySlainInfo.BaseEnemyID = baseEnemy.GetID();
            enemySlainInfo.Amount = 1;
            EnemiesSlainInfos.Add(enemySlainInfo);
        }

        if (StrongestFoeSlain == null || StrongestFoeSlain.EncounterRating < baseEnemy.EncounterRating)
            StrongestFoeSlain = baseEnemy;
        if (Party != null)
        {
            Party.EnemiesKilled++;
            if ((Party.StrongestFoeSlain == null || Party.StrongestFoeSlain.EncounterRating < baseEnemy.EncounterRating))
                Party.StrongestFoeSlain = baseEnemy;
        }
    }

    /// <summary>
    /// Moves the achievement from the open list to the completed list and clears caches, since stat
    /// compositions have achievement-based keys.
    /// </summary>
    public void OnAchievementCompleted(Achievement achievement)
    {
        Achievements.Remove(achievement);
        CompletedAchievements.Add(achievement);
        InvalidCaches();
    }

    /// <summary>
    /// Each achievement getter returns a fresh list, so callers can change it without affecting the
    /// character; the achievements themselves are shared. GetAllAchievements lists completed
    /// entries before open ones.
    /// </summary>
    public List<Achievement> GetOpenAchievements()
    {
        List<Achievement> AchievementClone = new List<Achievement>();
        AchievementClone.AddRange(Achievements);
        return AchievementClone;
    }

    public List<Achievement> GetAllAchievements()
    {
        List<Achievement> AchievementClone = new List<Achievement>();
        AchievementClone.AddRange(CompletedAchievements);
        AchievementClone.AddRange(Achievements);
        return AchievementClone;
    }

    public List<Achievement> GetCompletedAchievements()
    {
        List<Achievement> AchievementClone = new List<Achievement>();
        AchievementClone.AddRange(CompletedAchievements);
        return AchievementClone;
    }

    public void AddReputationPoints(int points)
    {
        TotalEarnedReputationPoints += points;
        ReputationPoints += points;
    }

    public void ReduceReputationPoints(int points)
    {
        ReputationPoints -= points;
    }

    public int GetAvaileReputationPoints()
    {
        return ReputationPoints;
    }

    public int GetTotalReputationPoints()
    {
        return TotalEarnedReputationPoints;
    }

    public float GetInjuryValue()
    {
        return InjuryValue;
    }

    /// <summary>
    /// The default of 1 clears any injury. State returns to NORMAL only when the subtraction goes
    /// strictly below zero: injury 0.4 healed by 0.4 gives exactly 0 and leaves the state
    /// unchanged, while healing by 1 gives -0.6, which is floored to 0 and moves a RESTING or
    /// FORCED_HEALING character back to NORMAL.
    /// </summary>
    public void HealInjuries(float value = 1f)
    {
        InjuryValue -= value;
        if (InjuryValue < 0)
        {
            InjuryValue = 0;
            if (GetCurrentCharacterState() == CharacterStates.RESTING || GetCurrentCharacterState() == CharacterStates.FORCED_HEALING)
                SetCharacterState(CharacterStates.NORMAL, -1);
        }
    }

    public void IncreaseInjuries(float value)
    {
        InjuryValue += value;
        if (InjuryValue > 1)
            InjuryValue = 1;
    }

    /// <summary>
    /// Duplicates are checked by reference, not by ID. After adding, hotkeys are reassigned and
    /// caches cleared.
    /// </summary>
    public void AddSkillCharacter(BaseSkill baseSkill)
    {
        if (!Skills.Contains(baseSkill))
        {
            Skills.Add(baseSkill);
            UpdateSkillHotKeys();
            InvalidCaches();
        }
    }

    /// <summary>
    /// Decrements every effect and removes only those that reach exactly 0. Example: durations [2,
    /// 1, 0] become [1, 0, -1], and only the middle one is removed.
    /// </summary>
    public void ReduceQuestMapStatusEffect()
    {
        foreach (QuestMapStatusEffect questMapStatusEffect in QuestMapStatusEffects)
        {
            questMapStatusEffect.Duration--;
        }

        QuestMapStatusEffects.RemoveAll(statusEffect => statusEffect.Duration == 0);
    }

    /// <summary>
    /// A stackable mood always adds a new instance. A non-stackable mood with an existing ID
    /// overwrites that entry's Duration with the incoming one rather than adding to it; otherwise a
    /// new instance is added.
    /// </summary>
    public void AddMoodChange(MoodChange moodChange)
    {
        if (moodChange.Stackable)
        {
            MoodValue.Add(moodChange.GetNewInstance() as MoodChange);
            return;
        }

        MoodChange DuplicateMood = System.Linq.Enumerable.FirstOrDefault(MoodValue, mood => mood.ID == moodChange.ID);
        if (DuplicateMood != null)
        {
            DuplicateMood.Duration = moodChange.Duration;
        }
        else
        {
            MoodValue.Add(moodChange.GetNewInstance() as MoodChange);
        }
    }

    public void ResetMood()
    {
        MoodValue.Clear();
    }

    /// <summary>
    /// Calls RemoveLoverStatus on each relationship this character holds.
    /// </summary>
    public void ResetLovers()
    {
        foreach (RelationShip relationShip in RelationShips)
        {
            relationShip.RemoveLoverStatus();
        }
    }
    /// <summary>
    /// The next UpdateBaseMood, called by Restart and InitCharacter, replaces this value.
    /// </summary>
    public void ChangeBaseMood(MoodChange moodChange)
    {
        BaseMood = moodChange;
    }

    /// <summary>
    /// Only positive durations tick down, and they are clamped at 0. Every entry that ends at 0 is
    /// removed, including those that started there, while negative durations persist. Example: [3,
    /// 1, -1] with days = 2 becomes [1, 0, -1], and the 0 entry is dropped.
    /// </summary>
    public void IterateMood(int days)
    {
        foreach (MoodChange mood in MoodValue)
        {
            if (mood.Duration > 0)
            {
                mood.Duration -= days;
                if (mood.Duration < 0) mood.Duration = 0;
            }
        }

        MoodValue.RemoveAll(mood => mood.Duration == 0);
    }

    /// <summary>
    /// With a party, the position is stored in that party's PositionData, matched by reference and
    /// created if missing; a null party sets the Position field instead.
    /// </summary>
    public void SetPositionInParty(AdventurerParty adventurerParty, Vector2Int position)
    {
        if (adventurerParty != null)
        {
            PositionData data = System.Linq.Enumerable.FirstOrDefault(PositionDatas, pData => pData.AdventurerParty == adventurerParty);
            if (data != null)
            {
                data.Position = position;
            }
            else
            {
                data = new PositionData();
                data.AdventurerParty = adventurerParty;
                data.Position = position;
                PositionDatas.Add(data);
            }
        }
        else
        {
            Position = position;
        }
    }
}
