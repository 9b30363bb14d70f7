/*
 * Extends the base character record with everything a full character needs saved: core attributes,
 * mana and morale, personal details, career statistics, appearance, traits and talents,
 * experience, class, equipment slots, hotkeys, moods, relationships, quest map effects and
 * reputation. GetLoadedData rebuilds a Character by creating one through CreateCharacterInstance
 * and passing this record and the database to LoadData. Every List field is created empty at
 * declaration, so a newly made record serializes empty lists rather than nulls.
 */
using System;
using System.Collections.Generic;
using static Character;
using static StoryManager;
using static UtilityClass;

[Serializable]
public class SaveDataCharacter : SaveDataBaseCharacter
{
    /// <summary>
    /// Pairs an adventurer party ID with a position array; PositionDatas holds a list of these,
    /// apart from the inherited single Position.
    /// </summary>
    [Serializable]
    public class PositionData
    {
        public string AdventurerPartyID;
        public int[] Position;
    }

    public int Strength;
    public int Agility;
    public int Intelligence;
    public int Endurance;
    public int Wisdom;
    public int Charisma;
    public int CurrentMana;
    public int Mana;
    public int CurrentMorale;
    public int Bravery;
    public int Knowledge;
    public int Trickery;
    public int Perception;
    public int Athletic;
    public int NextLevelPoints;

    public string Biography;
    public string Name;
    public string NickName;
    public string AdventurerTitle;
    public Genders Gender;
    public Sexualities Sexuality;
    public string PersonalityID;
    public int DaysHired;

    public int QuestSucceded;
    public int QuestFailed;
    public int EnemiesSlain;
    public int DamageDealt;
    public int DamageReceived;
    public int DeathBlowsSurvived;
    public int ReflectionDamageDealt;
    public int AmountHealed;
    public int BuffAmount;
    public int DebuffAmount;
    public string StrongestFoeSlainID;

    public List<EnemySlainInfo> EnemiesSlainInfos = new List<EnemySlainInfo>();

    public DeathInformations DeathInformation;

    public bool NGPCharacter;

    public CharacterStates CharacterState;

    public int ForcedCharacterStateLength;

    public string CustomPortraitID;
    public string UserPortraitFilePath;

    public int StrengthGrowthOverflow;
    public int AgilityGrowthOverflow;
    public int IntelligenceGrowthOverflow;
    public int EnduranceGrowthOverflow;
    public int WisdomGrowthOverflow;
    public int CharismaGrowthOverflow;

    public float QuestInjury;
    public float InjuryValue;

    public MoodChange.SaveDataMoodChange BaseMood;
    public int MourningPeriod;

    public bool OnQuest;

    public string Hair;
    public string Beard;
    public float[] HairColor;
    public string SkinColor;
    public float[] EyeColor;
    public string Face;
    public List<string> FaceExtras = new List<string>();

    public List<string> Traits = new List<string>();
    public List<Attributes> Talents = new List<Attributes>();
    public int ExperiencePoints;
    public int UnDistributedExperiencePoints;

    public bool LevelUpReady;
    public int SkillPoints;
    public string CharacterClass;
    public string TargetClass;
    public string Party;

    /// <summary>
    /// Sized to ten entries up front, so a fresh record always carries ten hotkey slots, each null
    /// until a string is stored.
    /// </summary>
    public string[] SkillHotkeys = new string[10];
    public List<string> SkillFavourites = new List<string>();

    public List<BaseSkill.SaveDataBaseSkill> EquippedSkills = new List<BaseSkill.SaveDataBaseSkill>();

    public List<PositionData> PositionDatas = new List<PositionData>();
    /// <summary>
    /// Armor and weapon start as null, so a record that never had them set stores no armor or
    /// weapon data.
    /// </summary>
    public BaseArmor.SaveDataBaseArmor EquippedArmor = null;
    public BaseWeapon.SaveDataBaseWeapon EquippedWeapon = null;
    public BaseAccessoir.SaveDataAccessoir Accessoir1;
    public BaseAccessoir.SaveDataAccessoir Accessoir2;
    public Consumable.SaveDataConsumable Consumable1;
    public Consumable.SaveDataConsumable Consumable2;

    public bool HideHelmet;

    public List<string> RelationShips = new List<string>();

    public List<MoodChange.SaveDataMoodChange> MoodValue = new List<MoodChange.SaveDataMoodChange>();

    public UltimateSkill.SaveDataUltimateSkill Ultimate;

    public float CurrentHealthMultiplier;
    public float CurrentMoraleMultiplier;

    public List<StoryPoints> StoryPointsOnDeath = new List<StoryPoints>();
    public List<SaveDataQuestMapEffect> QuestMapStatusEffects = new List<SaveDataQuestMapEffect>();

    public List<BaseSkill.SaveDataBaseSkill> TeamworkSkills = new List<BaseSkill.SaveDataBaseSkill>();

    public List<string> Achievements = new List<string>();

    public List<string> CompletedAchievements = new List<string>();

    public int TotalEarnedReputationPoints;
    public int ReputationPoints;

    public override ISavable GetLoadedData(Database globalDatabase)
    {
        // The Character comes from CreateCharacterInstance rather than CreateInstance by type name
        // as in the base record; LoadData then receives this derived record and the database.
        Character saveData = CreateCharacterInstance();

        saveData.LoadData(this, globalDatabase);

        return saveData;
    }
}
