/*
 * Special-category quest tracked by floor. CurrentFloor is private state that only SaveData and
 * LoadData carry across sessions, while TargetFloor is copied back on load from the database quest
 * with the same ID. The quest does not respawn enemies, cannot be continued and grants no
 * experience. LoadAsset queues the static map to load together with the location assets, and the
 * floor numbers reach the text through the #CURRENTFLOOR and #TARGETFLOOR replacers.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using System.Collections.Generic;

public class DLC_TOWKQuest : BaseQuest
{
    public int TargetFloor;
    private int CurrentFloor;
    public AssetReferenceGameObject StaticMapReference;
    public override QuestCategories GetQuestCategory()
    {
        return QuestCategories.SPECIAL;
    }

    public override bool RespawnEnemies()
    {
        return false;
    }

    public override void LoadAsset(GlobalSceneManager globalSceneManager)
    {
        List<AssetReference> assetsToLoad = new List<AssetReference>();
        QuestLocation.LoadAssets(globalSceneManager);
        // The map is queued only when its runtime key is valid. The list is handed over even when
        // it is empty.
        if (StaticMapReference.RuntimeKeyIsValid())
        {
            assetsToLoad.Add(StaticMapReference);
        }
        globalSceneManager.AddAssetReferencesToLoadTogeter(assetsToLoad);
    }

    public override bool IsQuestContinuable()
    {
        return false;
    }

    public override SaveDataType SaveData()
    {
        TOWKQuestSaveData tOWKQuestSaveData = new TOWKQuestSaveData();
        tOWKQuestSaveData.ID = ID;
        tOWKQuestSaveData.CurrentFloor = CurrentFloor;

        return tOWKQuestSaveData;
    }

    public override int GetExperienceReward(Database database)
    {
        return 0;
    }

    [System.Serializable]
    public class TOWKQuestSaveData : SaveDataType
    {
        public string ID;
        public int CurrentFloor;
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Builds a blank quest by type name and lets LoadData fill it.
            DLC_TOWKQuest loadedData = ScriptableObject.CreateInstance($"{nameof(DLC_TOWKQuest)}") as DLC_TOWKQuest;
            loadedData.LoadData(this, globalDatabase);

            return loadedData;
        }
    }
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        TOWKQuestSaveData saveData = saveDataType as TOWKQuestSaveData;
        CurrentFloor = saveData.CurrentFloor;
        ID = saveData.ID;
        BaseQuest baseQuest = globalDatabase.GetBaseQuest(ID);
        // This is an exact type match, so a subclass of DLC_TOWKQuest found in the database is not
        // used, and TargetFloor keeps its default of 0.
        if (baseQuest != null && baseQuest.GetType() == typeof(DLC_TOWKQuest))
        {
            DLC_TOWKQuest dLC_Quest = baseQuest as DLC_TOWKQuest;

            TargetFloor = dLC_Quest.TargetFloor;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
    }
    public override List<VariableReplacer> GetPossibleVariableReplacers(QuestMapManager questMapManager, TextManager textManager)
    {
        return new List<VariableReplacer>()
        {
            new VariableReplacer("#CURRENTFLOOR",CurrentFloor)
        };
    }

    public override string GetQuestDescription(TextManager textManager)
    {
       return UtilityClass.GetLocalizedStringTextWithVariables(textManager.TOWKQuestDescription, new List<VariableReplacer>() { new VariableReplacer("#TARGETFLOOR", TargetFloor) });
    }

    public override int GetMaxPartySizeForQuest(Database database)
    {
        // Uses the database-wide maximum rather than a quest-specific limit.
        return database.MaxPartySize;
    }
}
