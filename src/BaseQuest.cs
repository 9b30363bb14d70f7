/*
 * Base class for quests. It holds map effects, rewards, goals, expiry, enemy rank, difficulty,
 * location, length and boss encounter. GetNewInstance gives the copy its own map-effect instances.
 * SaveBaseQuestData stores only the ID, rewards, effects and days until expiry. LoadBaseQuestData
 * restores those and copies the remaining fields from the database quest with the same ID.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;

public abstract class BaseQuest : BaseScriptableObject, ISavable
{
    public List<QuestMapEffect> QuestMapEffects = new List<QuestMapEffect>();
    public List<ItemStack> Rewards = new List<ItemStack>();
    public List<QuestGoal> Goals = new List<QuestGoal>();

    

    public int DaysUntilExpired;
    public int EnemyRank;

    public int Difficulty;

    public QuestLocation QuestLocation;

    public QuestLengths QuestLength;


    public BossEncounter BossEncounter;

    public abstract QuestCategories GetQuestCategory();

    public abstract bool RespawnEnemies();

    public abstract void LoadAsset(GlobalSceneManager globalSceneManager);

    public abstract bool IsQuestContinuable();

    public override BaseScriptableObject GetNewInstance()
    {
        // Only the map effects are recreated; Rewards and Goals are left as they come from
        // Instantiate.
        BaseQuest instance = Instantiate(this);
        instance.QuestMapEffects = new List<QuestMapEffect>();
        foreach (QuestMapEffect mapEffect in QuestMapEffects)
        {
            instance.QuestMapEffects.Add(mapEffect.GetNewInstance() as QuestMapEffect);
        }
        return instance;
    }

    [System.Serializable]
    public abstract class SaveDataBaseQuest : SaveDataType
    {
        public string ID;
        public List<ItemStack.SaveDataItemStack> Rewards = new List<ItemStack.SaveDataItemStack>();

        public List<QuestMapEffect.SaveDataQuestMapEffect> QuestMapEffects = new List<QuestMapEffect.SaveDataQuestMapEffect>();
        public int DaysUntilExpired;
    }

    /// <summary>
    /// The caller supplies a fresh save object, because rewards and effects are appended to its
    /// lists. Goals, rank, difficulty, location, length and boss are not saved here; loading takes
    /// them from the database.
    /// </summary>
    public SaveDataType SaveBaseQuestData(SaveDataBaseQuest saveDataBaseQuest)
    {
        saveDataBaseQuest.ID = ID;
        foreach (ItemStack reward in Rewards)
        {
            saveDataBaseQuest.Rewards.Add(reward.SaveData() as ItemStack.SaveDataItemStack);
        }

        foreach (QuestMapEffect mapEffect in QuestMapEffects)
        {
            saveDataBaseQuest.QuestMapEffects.Add(mapEffect.SaveData() as QuestMapEffect.SaveDataQuestMapEffect);
        }

        saveDataBaseQuest.DaysUntilExpired = DaysUntilExpired;

        return saveDataBaseQuest;
    }
    public abstract SaveDataType SaveData();

    public abstract int GetExperienceReward(Database database);

    public void LoadBaseQuestData(SaveDataBaseQuest saveDataBaseQuest, Database globalDatabase)
    {
        ID = saveDataBaseQuest.ID;
        // Rewards is replaced by a new list, but loaded map effects are appended to whatever
        // QuestMapEffects already holds.
        Rewards = new List<ItemStack>();
        foreach (ItemStack.SaveDataItemStack reward in saveDataBaseQuest.Rewards)
        {
            Rewards.Add(reward.GetLoadedData(globalDatabase) as ItemStack);
        }

        // A save whose QuestMapEffects is null is accepted and simply adds no effects.
        if (saveDataBaseQuest.QuestMapEffects != null)
        {
            foreach (QuestMapEffect.SaveDataQuestMapEffect saveDataQuestMapEffect in saveDataBaseQuest.QuestMapEffects)
            {
                QuestMapEffects.Add(saveDataQuestMapEffect.GetLoadedData(globalDatabase) as QuestMapEffect);
            }
        }

        DaysUntilExpired = saveDataBaseQuest.DaysUntilExpired;

        // If no database quest has this ID, these fields keep their current values.
        BaseQuest baseQuest = globalDatabase.GetBaseQuest(ID);
        if (baseQuest != null)
        {
            EnemyRank = baseQuest.EnemyRank;

            Difficulty = baseQuest.Difficulty;

            QuestLocation = baseQuest.QuestLocation;

            // Goals is assigned by reference, so this quest shares its list with the database
            // quest.
            Goals = baseQuest.Goals;

            QuestLength = baseQuest.QuestLength;

            this.BossEncounter = baseQuest.BossEncounter;
        }
    }

    public abstract void LoadData(SaveDataType saveDataType, Database globalDatabase);

    public abstract void LoadReferences(SaveDataType saveDataType, Database globalDatabase);

    public enum QuestCategories
    {
        NORMAL,
        SPECIAL,
        DUNGEON
    };

    public enum QuestLengths
    {
        SHORT,
        MEDIUM,
        LONG
    };

    protected virtual void OnValidate()
    {
        if (Goals.Count == 0)
        {
            Debug.LogError(name + ": Quest is missing Questgoals", this);
        }
        if (QuestLocation == null)
        {
            Debug.LogError(name + ": Quest is missing Questlocation", this);
        }
    }

    /// <summary>
    /// Looks through both the quest's own effects and its location's effects, keeps only the SIMPLE
    /// ones, and reports whether any of them has the requested type. QuestLocation must be set.
    /// </summary>
    public bool HasSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes simpleEffectType)
    {
        List<QuestMapEffect> effects = new List<QuestMapEffect>();
        effects.AddRange(QuestMapEffects);
        effects.AddRange(QuestLocation.LocationEffects);
        return effects.Where(effect => effect.QuestMapEffectType == QuestMapEffect.QuestMapEffectTypes.SIMPLE).Cast<QuestMapSimpleEffect>().ToList()
            .FirstOrDefault(effect => effect.SimpleEffectType == simpleEffectType) != null;
    }

    public abstract List<VariableReplacer> GetPossibleVariableReplacers(QuestMapManager questMapManager, TextManager textManager);

    public abstract string GetQuestDescription(TextManager textManager);

    public abstract int GetMaxPartySizeForQuest(Database database);
}
