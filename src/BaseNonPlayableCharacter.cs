/*
 * Defines a non-player combatant as a ScriptableObject template that is cloned for each encounter
 * and scaled at runtime. Designer data such as level tables, per-level stat growth, gated skills,
 * loot and asset references lives on the template. A runtime copy gets its level and skills from
 * InitWithLevel and optional elite status from SetElite. GetBattleStat then derives each stat on
 * demand from the base stats plus level, elite, difficulty and new-game-plus terms. Saving stores
 * only base character data and the elite flag, and loading rebuilds the rest by looking up the
 * template by ID in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "New Enemy", menuName = "Enemies/BaseEnemy")]
public class BaseNonPlayableCharacter : BaseCharacter, IComparable
{
    /// <summary>
    /// Save record for a runtime character. GetLoadedData creates a fresh instance and lets
    /// LoadData refill the designer fields from the database template with the same ID.
    /// </summary>
    [Serializable]
    public class SaveDataBaseNonPlayableCharacter : SaveDataBaseCharacter
    {
        public bool Elite = false;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            BaseNonPlayableCharacter loadedCharacter = ScriptableObject.CreateInstance("BaseNonPlayableCharacter") as BaseNonPlayableCharacter;
            loadedCharacter.LoadData(this, globalDatabase);
            return loadedCharacter;
        }
    }

    /// <summary>
    /// CompareTo sorts by this value, with larger values first.
    /// </summary>
    public int Size;

    /// <summary>
    /// Per-stat growth added for each level above BaseLevel; a stat with no entry grows by zero.
    /// OnValidate logs an error when the list is empty.
    /// </summary>
    public List<BonusStatsPerLevelStruct> BonusStatsPerLevel;
    public GameText.GameTextStruct Name;
    public LocalizedString NameKey;
    public AssetReferenceGameObject PrefabReference;

    public int BaseLevel;
    public AssetReferenceSprite PortraitReference;
    /// <summary>
    /// Maps a difficulty to a spawn level for GetApproriateLevel; an entry with Level 0 counts as
    /// no entry.
    /// </summary>
    public List<LevelAtDifficultyStruct> LevelAtDifficultyStructs = new List<LevelAtDifficultyStruct>();
    public NPCAI AI;
    /// <summary>
    /// Skills granted by InitWithLevel once the level reaches the entry's Level and its state
    /// requirement holds. NGPLockedSkills are considered only when the new-game-plus settings list
    /// this character's ID.
    /// </summary>
    public List<UnlockedSkillsAtLevelStruct> LockedSkills = new List<UnlockedSkillsAtLevelStruct>();
    public List<UnlockedSkillsAtLevelStruct> NGPLockedSkills = new List<UnlockedSkillsAtLevelStruct>();
    public bool NoMoraleGainOnDefeat;
    public List<Loot> Loot;
    /// <summary>
    /// Base experience before the elite, level and difficulty factors are applied in
    /// GetExperienceAmount.
    /// </summary>
    [SerializeField] protected int ExperienceReward;
    public int EncounterRating;
    public bool BattleIrrelevant = false;
    public bool ProtectionTarget = false;
    public bool NGPAdditionalTurn = false;
    /// <summary>
    /// Reuses the level/difficulty struct: Level is the level threshold, and Difficulty is read as
    /// an action count by GetActionAmount.
    /// </summary>
    public List<LevelAtDifficultyStruct> ActionAmountAtLevel = new List<LevelAtDifficultyStruct>();
    public int BonusAP = 0;

    /// <summary>
    /// Runtime elite flag set by SetElite and kept in save data; it raises hit points and
    /// experience.
    /// </summary>
    private bool Elite = false;

    private Database Database;

    [Serializable]
    public struct BonusStatsPerLevelStruct
    {
        public UtilityClass.BattleStats BattleStat;
        public float BonusStatsPerLevel;
    }
    [Serializable]
    public struct LevelAtDifficultyStruct
    {
        public int Level;
        public int Difficulty;
    }
    [Serializable]
    public struct UnlockedSkillsAtLevelStruct
    {
        public int Level;
        public ObjectRequirements.ObjectRequirementStruct StateRequirement;
        public BaseSkill UnlockedSkill;

    }
    public override int GetActionPointAmount()
    {
        int bonusAP = BonusAP;
        return base.GetActionPointAmount() + bonusAP;
    }
    


    public override string GetName(TextManager textManager = null)
    {
        return UtilityClass.GetLocalizedStringTextWithVariables(NameKey, Name);
    }

    /// <summary>
    /// Only the elite flag is stored beyond the base character data; LoadData restores everything
    /// else from the template.
    /// </summary>
    public override SaveDataType SaveData()
    {
        SaveDataBaseNonPlayableCharacter saveData = new SaveDataBaseNonPlayableCharacter();
        saveData.Elite = Elite;

        return SaveBaseCharacterData(saveData);
    }

    /// <summary>
    /// Turns this instance into an elite. The common elite passive goes first in Skills, then a
    /// difficulty-dependent number of distinct random passives is drawn from the elite pool, and
    /// hit points are refilled to the new maximum, which includes the elite +0.5 HP multiplier.
    /// </summary>
    public void SetElite(int difficulty)
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        Elite = true;
        SetLevel(GetLevel());
        Skills.Insert(0, globalVariableTable.ElitePassive);
        int amount = 0;

        // Uses the y of the entry whose x equals the difficulty as the extra skill count. With no
        // match, FirstOrDefault yields (0,0), so no extra passives are added.
        Vector2Int eliteAmount = globalVariableTable.EliteSkillsAmountDifficulty.FirstOrDefault((amount) => amount.x == difficulty);

        amount = eliteAmount.y;
        // Working copy of the pool. Each chosen passive is removed, so none is drawn twice, and
        // adding stops once the pool is empty. Example: an amount of 3 with a pool of 2 adds both
        // and nothing more.
        List<PassiveSkill> availableeSills = new List<PassiveSkill>();
        availableeSills.AddRange(globalVariableTable.ElitePassives);
        for (int i = 0; i < amount; i++)
        {
            if (availableeSills.Count > 0)
            {
                PassiveSkill chosenSkill = availableeSills[UnityEngine.Random.Range(0, availableeSills.Count)];
                Skills.Add(chosenSkill);
                availableeSills.Remove(chosenSkill);
            }
        }
        // Must run after Elite is set so that the refill uses the raised maximum.
        setCurrentHitpoints(GetBattleStat(UtilityClass.BattleStats.HITPOINTS));
    }

    /// <summary>
    /// Prepares a freshly cloned instance. It sets the level, adds a new instance of every skill
    /// whose level threshold is met and whose state requirement holds, then fills hit points.
    /// </summary>
    public void InitWithLevel(int level, Database database)
    {
        SetLevel(level);
        foreach (UnlockedSkillsAtLevelStruct unlockedSkill in LockedSkills)
        {
            if (Level >= unlockedSkill.Level)
            {
                ObjectRequirements.ObjectRequirementStruct requirement = unlockedSkill.StateRequirement;
                if (requirement.DoesStateFulfillRequirements(database))
                {
                    Skills.Add(unlockedSkill.UnlockedSkill.GetNewInstance() as BaseSkill);
                }
            }
        }

        // The dictionary value is ignored; only whether this character's ID is present decides
        // whether the new-game-plus skills apply.
        if (database.NGPSetting.EnemyNGPAdditionalSkills != null)
        {
            string id;
            if (database.NGPSetting.EnemyNGPAdditionalSkills.TryGetValue(ID, out id))
            {
                foreach (UnlockedSkillsAtLevelStruct unlockedSkill in NGPLockedSkills)
                {
                    if (Level >= unlockedSkill.Level)
                    {
                        ObjectRequirements.ObjectRequirementStruct requirement = unlockedSkill.StateRequirement;
                        if (requirement.DoesStateFulfillRequirements(database))
                        {
                            Skills.Add(unlockedSkill.UnlockedSkill.GetNewInstance() as BaseSkill);
                        }
                    }
                }
            }
        }

        // Hit points are filled after the skill list is final, so any skill-based bonus that
        // GetBattleStat includes counts toward the starting value.
        setCurrentHitpoints(GetBattleStat(UtilityClass.BattleStats.HITPOINTS));
    }

    /// <summary>
    /// Restores base data and the elite flag from the save, then copies designer fields from the
    /// database template with the same ID. If no template is found, only the saved data is set.
    /// </summary>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataBaseNonPlayableCharacter loadedSaveData = saveDataType as SaveDataBaseNonPlayableCharacter;
        LoadSaveBaseCharacterData(loadedSaveData, globalDatabase);
        BaseNonPlayableCharacter character = globalDatabase.GetNonPlayableCharacter(ID);
        Elite = loadedSaveData.Elite;
        if (character != null)
        {
            NameKey = character.NameKey;
            Name = character.Name;
            PrefabReference = character.PrefabReference;
            PortraitReference = character.PortraitReference;
            // The AI is cloned so each loaded character has its own AI object.
            AI = Instantiate(character.AI);
            // These lists are assigned by reference and are therefore shared with the template,
            // whereas BattleDialogues below is copied into a new list.
            Loot = character.Loot;
            EncounterRating = character.EncounterRating;
            BattleIrrelevant = character.BattleIrrelevant;
            ExperienceReward = character.ExperienceReward;
            BaseLevel = character.BaseLevel;
            Size = character.Size;
            BonusAP = character.BonusAP;
            BonusStatsPerLevel = character.BonusStatsPerLevel;
            ActionAmountAtLevel = character.ActionAmountAtLevel;
            LockedSkills = character.LockedSkills;
            NGPLockedSkills = character.NGPLockedSkills;
            ProtectionTarget = character.ProtectionTarget;

            BattleDialogues = new List<BattleDialogue>();
            BattleDialogues.AddRange(character.BattleDialogues);
            NoMoraleGainOnDefeat = character.NoMoraleGainOnDefeat;
            NGPAdditionalTurn = character.NGPAdditionalTurn;
        }
    }

    /// <summary>
    /// Returns 1 when ActionAmount is 0. Otherwise it returns the largest of ActionAmount and the
    /// Difficulty values of ActionAmountAtLevel entries whose Level is at or below the current
    /// level. The boss turns from the new-game-plus settings are then added when NGPAdditionalTurn
    /// is set. Example: ActionAmount 1 with entries (Level 10, 2) and (Level 20, 3) at level 15
    /// gives 2.
    /// </summary>
    public override int GetActionAmount()
    {
        int actionAmount = 1;
        if (ActionAmount == 0) { actionAmount = 1; }
        else
        {
            if (ActionAmountAtLevel == null || ActionAmountAtLevel.Count == 0) { actionAmount = ActionAmount; }
            else
            {
                actionAmount = ActionAmount;
                foreach (LevelAtDifficultyStruct levelBorder in ActionAmountAtLevel)
                {
                    if (levelBorder.Level <= Level && actionAmount < levelBorder.Difficulty)
                    {
                        actionAmount = levelBorder.Difficulty;
                    }
                }
            }
        }
        if (NGPAdditionalTurn)
        {
            actionAmount += UtilityClass.GetDatabaseInstance().NGPSetting.BossAdditionalTurns;
        }
        return actionAmount;
    }

    /// <summary>
    /// Clones this template. The AI is cloned separately because Instantiate keeps references to
    /// other assets, so the copy would otherwise share the template's AI.
    /// </summary>
    public BaseNonPlayableCharacter GetNewInstance()
    {
        BaseNonPlayableCharacter instance = Instantiate(this);
        instance.AI = Instantiate(AI);
        return instance;
    }

    /// <summary>
    /// Picks the spawn level for a difficulty. An exact Difficulty match with a Level above 0 wins.
    /// Otherwise it takes the last entry in list order with a lower Difficulty, if that entry's
    /// Level is above 0, and otherwise BaseLevel. Example: entries (Difficulty 1, Level 5) and
    /// (Difficulty 3, Level 9) with difficulty 2 give 5.
    /// </summary>
    public int GetApproriateLevel(int difficulty)
    {
        int level = BaseLevel;
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        LevelAtDifficultyStruct leveDifficulty = LevelAtDifficultyStructs.FirstOrDefault((level) => level.Difficulty == difficulty);

        // A default struct from FirstOrDefault has Level 0, so Level > 0 is how a missing match is
        // detected.
        if (leveDifficulty.Level > 0)
        {
            level = leveDifficulty.Level;
        }
        else
        {
            leveDifficulty = LevelAtDifficultyStructs.LastOrDefault((level) => level.Difficulty < difficulty);
            if (leveDifficulty.Level > 0)
            {
                level = leveDifficulty.Level;
            }
        }
        return level;
    }

    /// <summary>
    /// Editor-time checks that only log errors and change nothing. Difficulty values above 9 in
    /// LevelAtDifficultyStructs are reported as a wrong configuration.
    /// </summary>
    void OnValidate()
    {
        if (string.IsNullOrEmpty(GetID()))
        {
            Debug.LogError(name + " has no ID", this);
        }
        if (!PrefabReference.RuntimeKeyIsValid())
        {
            Debug.LogError(name + " has no Prefab", this);
        }
        if (AI == null)
        {
            Debug.LogError(name + " has no AI", this);
        }
        if (Skills.Contains(null))
        {
            Debug.LogError(name + " has null skills", this);
        }
        foreach (LevelAtDifficultyStruct levelBorder in LevelAtDifficultyStructs)
        {
            if (levelBorder.Difficulty > 9)
            {
                Debug.LogError(name + " wrong configuration", this);
            }
        }
        if (BonusStatsPerLevel == null || BonusStatsPerLevel.Count == 0)
        {
            Debug.LogError(name + " has no Bonus per levels", this);
        }
    }

    /// <summary>
    /// Returns the live Skills list, so callers that modify it change this character's skills.
    /// </summary>
    public override List<BaseSkill> GetAllSkills()
    {
        return Skills;
    }

    /// <summary>
    /// Experience is ExperienceReward, times 5 for elites, times (1 + per-level multiplier × levels
    /// above BaseLevel + difficulty experience modifier), then floored. Example: reward 10,
    /// multiplier 0.25, two levels above base and modifier 0 give 15, or 75 as an elite.
    /// </summary>
    public int GetExperienceAmount(Database database)
    {
        float eliteExperienceBoost = 1f;
        if (Elite)
        {
            eliteExperienceBoost = 5f;
        }
        return Mathf.FloorToInt(ExperienceReward* eliteExperienceBoost * (1f + (GlobalVariableTable.GetInstance().ExperienceRewardPerLevelMultiplier * (Level - BaseLevel)) + database.CurrentDifficultySetting.EnemyExpModifier));
    }

    /// <summary>
    /// Computes round((base stat + flat bonus) × multiplier × difficulty factor). The flat bonus is
    /// per-level growth, passive flat bonuses and non-percent new-game-plus modifiers. The
    /// multiplier adds 0.5 for elite hit points, percent modifiers and 0.1 per new-game-plus cycle
    /// for damage and hit points. Example: base 100 HP, growth 10, two levels up, passive
    /// multiplier 1, elite, no new-game-plus and health modifier 0.2 give 120 × 1.5 × 1.2 = 216.
    /// </summary>
    public override int GetBattleStat(UtilityClass.BattleStats battleStat)
    {
        UtilityClass.FindGlobalDatabase(ref Database);
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        float statBonusMultiplier = GetStatbonusMultiplier(battleStat);
        if (Elite && battleStat == UtilityClass.BattleStats.HITPOINTS)
        {
            statBonusMultiplier += 0.5f;
        }
        float ngpStatDifficultyMultiplier = 1;
        
        BonusStatsPerLevelStruct bonusPerLevel = BonusStatsPerLevel.FirstOrDefault(bonus => bonus.BattleStat == battleStat);

        // Without a database, these freshly constructed settings stand in for the current
        // difficulty and new-game-plus settings.
        Database.DifficultySettings difficultySettings = new Database.DifficultySettings();
        Database.NGPSettings ngpSettings = new Database.NGPSettings();
        if (Database != null)
        {  difficultySettings = Database.CurrentDifficultySetting;
            ngpSettings = Database.NGPSetting;
        }

        // Per-level growth is rounded before the other bonuses are added; a stat missing from
        // BonusStatsPerLevel gets zero growth from the default struct.
        int flatBonus = Mathf.RoundToInt(bonusPerLevel.BonusStatsPerLevel * (GetLevel() - BaseLevel)) + GetFlatPassiveBonus(battleStat);

        Database.StatModifierStruct statModifier;
        if (ngpSettings.StatModifiers != null)
        { 
            if (ngpSettings.StatModifiers.TryGetValue(battleStat, out statModifier))
            {
                if (statModifier.Percentile)
                {
                    statBonusMultiplier += statModifier.Amount * 0.01f;
                }
                else
                {
                    flatBonus += statModifier.Amount;
                }
            }
        }
     
        switch (battleStat)
        {
            case UtilityClass.BattleStats.PHYSICAL_DAMAGE:
            case UtilityClass.BattleStats.MAGICAL_DAMAGE:
                ngpStatDifficultyMultiplier += difficultySettings.EnemyDamageModifier;
                statBonusMultiplier += ngpSettings.NPGTimes * 0.1f;
                break;
            case UtilityClass.BattleStats.HITPOINTS:
                ngpStatDifficultyMultiplier += difficultySettings.EnemyHealthModifier;
                statBonusMultiplier += ngpSettings.NPGTimes * 0.1f;
                break;
            // Accuracy gets only flat bonuses: the difficulty accuracy modifier plus the
            // new-game-plus count plus 5.
            case UtilityClass.BattleStats.ACCURACY:
                flatBonus += difficultySettings.EnemyAccuracyModifier;
                flatBonus += ngpSettings.NPGTimes + 5;
                break;
            case UtilityClass.BattleStats.HEAL_EMPOWEREMENT:
                flatBonus += difficultySettings.EnemyHealPotencyModifier;
                break;
        }
        int battleStatInt = Mathf.RoundToInt((base.GetBattleStat(battleStat) + flatBonus) * statBonusMultiplier  * ngpStatDifficultyMultiplier);

        // Hit points and damage are kept at a minimum of 1; other stats may come out zero or
        // negative.
        if (battleStatInt <= 0)
        {
            if (battleStat == UtilityClass.BattleStats.HITPOINTS || battleStat == UtilityClass.BattleStats.PHYSICAL_DAMAGE || battleStat == UtilityClass.BattleStats.MAGICAL_DAMAGE)
            {
                battleStatInt = 1;
            }
        }
        return battleStatInt;
    }

    /// <summary>
    /// Keeps the current HP fraction when the difficulty health modifier changes. Example: 50/100
    /// HP with the modifier moving from 0 to 0.5 gives 75. Elite and NGP terms are included here.
    /// </summary>
    public void UpdateHealth(float previousModifier)
    {
        // Recomputes the HP maximum with the same terms as GetBattleStat, once with the old health
        // modifier and once with the current one. Changes to the HP formula in GetBattleStat must
        // be mirrored here. Without a database, current HP is left unchanged.
        UtilityClass.FindGlobalDatabase(ref Database);
        if (Database != null)
        {
            GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
            float statBonusMultiplier = GetStatbonusMultiplier(UtilityClass.BattleStats.HITPOINTS);
            if (Elite)
            {
                statBonusMultiplier += 0.5f;
            }
            statBonusMultiplier += Database.NGPSetting.NPGTimes * 0.1f;

            BonusStatsPerLevelStruct bonusPerLevel = BonusStatsPerLevel.FirstOrDefault(bonus => bonus.BattleStat == UtilityClass.BattleStats.HITPOINTS);
            Database.DifficultySettings difficultySettings = new Database.DifficultySettings();

            difficultySettings = Database.CurrentDifficultySetting;

            int flatBonus = Mathf.RoundToInt(bonusPerLevel.BonusStatsPerLevel * (GetLevel() - BaseLevel)) + GetFlatPassiveBonus(UtilityClass.BattleStats.HITPOINTS);
            Database.StatModifierStruct statModifier;
            if (Database.NGPSetting.StatModifiers != null && Database.NGPSetting.StatModifiers.TryGetValue(UtilityClass.BattleStats.HITPOINTS, out statModifier))
            {
                if (statModifier.Percentile)
                {
                    statBonusMultiplier += statModifier.Amount * 0.01f;
                }
                else
                {
                    flatBonus += statModifier.Amount;
                }
            }
            int hpAmount = Mathf.RoundToInt((base.GetBattleStat(UtilityClass.BattleStats.HITPOINTS) + flatBonus) * statBonusMultiplier * (1f + previousModifier));
            int newHpAmount = Mathf.RoundToInt((base.GetBattleStat(UtilityClass.BattleStats.HITPOINTS) + flatBonus) * statBonusMultiplier * (1f + difficultySettings.EnemyHealthModifier));

            // The fraction is clamped to 0..1, so HP above the old maximum scales as full health
            // and negative HP scales as zero.
            float healthFraction = CurrentHitPoints / (float)hpAmount;
            if (healthFraction > 1)
            {
                healthFraction = 1;
            }
            else if (healthFraction < 0)
            {
                healthFraction = 0;
            }
            CurrentHitPoints = Mathf.RoundToInt(newHpAmount * healthFraction);
        }
    }

    /// <summary>
    /// Queues the prefab and portrait references that have valid keys so the scene manager loads
    /// them together; invalid references are skipped.
    /// </summary>
    public void LoadAsset(GlobalSceneManager globalSceneManager)
    {
        List<AssetReference> assetReferences = new List<AssetReference>();
        if (PrefabReference.RuntimeKeyIsValid())
        {
            assetReferences.Add(PrefabReference);
        }
        if (PortraitReference.RuntimeKeyIsValid())
        {
            assetReferences.Add(PortraitReference);
        }
        globalSceneManager.AddAssetReferencesToLoadTogeter(assetReferences);
    }

    /// <summary>
    /// Starts asynchronous loads and hands the handles to the global scene manager instead of
    /// releasing them here.
    /// </summary>
    public void PreLoadAsset()
    {
        GlobalSceneManager gsm = null;
        UtilityClass.FindGlobalSceneManager(ref gsm);
        if (PrefabReference.RuntimeKeyIsValid())
        {
            gsm.AddAssetHandle(Addressables.LoadAssetAsync<GameObject>(PrefabReference));
        }
        if (PortraitReference.RuntimeKeyIsValid())
        {
            gsm.AddAssetHandle(Addressables.LoadAssetAsync<Sprite>(PortraitReference));
        }
    }

    /// <summary>
    /// Blocks until WaitForCompletion returns, then releases this call's handle before returning
    /// the loaded prefab. Returns null without a valid key.
    /// </summary>
    public GameObject GetPrefab()
    {
        if (PrefabReference.RuntimeKeyIsValid()) {
            var load = Addressables.LoadAssetAsync<GameObject>(PrefabReference);
            load.WaitForCompletion();
            var prefab = load.Result;
            Addressables.Release(load);
            return prefab;
        }
        return null;
    }

    /// <summary>
    /// Uses the same synchronous load-and-release steps as GetPrefab, applied to the portrait
    /// sprite.
    /// </summary>
    public Sprite GetPortrait()
    {
        if (PortraitReference.RuntimeKeyIsValid())
        {
            var load = Addressables.LoadAssetAsync<Sprite>(PortraitReference);
            load.WaitForCompletion();
            var prefab = load.Result;
            Addressables.Release(load);
            return prefab;
        }
        return null;
    }

    /// <summary>
    /// Orders by Size descending, so a larger Size sorts earlier. Example: Size 3 compared with
    /// Size 1 returns -1.
    /// </summary>
    public int CompareTo(object obj)
    {
        BaseNonPlayableCharacter comparedToCharacter = obj as BaseNonPlayableCharacter;

        if (comparedToCharacter.Size > Size)
        {
            return 1;
        }
        else if (comparedToCharacter.Size < Size)
        {
            return -1;
        }

        return 0;
    }
}
