/*
 * Exploration quest whose goal is a fraction of the dungeon's tiles, stored in
 * MinExplorePercentage and shown as a whole percent. The threshold is saved with the normal quest
 * data and restored from the save record, and enemies respawn.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "ExploreQuest", menuName = "Quests/ExploreQuest")]
public class ExploreQuest : NormalQuest
{
    public float MinExplorePercentage;

    public override List<VariableReplacer> GetPossibleVariableReplacers(QuestMapManager questMapManager, TextManager textManager)
    {
        // Progress is floored and the goal is rounded. For example, 37 of 120 tiles is 30.8%,
        // shown as 30, and a goal of 0.75 becomes 75, giving "30%/75%".
        int exploredPercentage = Mathf.FloorToInt((float)questMapManager.Dungeon.ExploredTiles.Count / (float)questMapManager.Dungeon.AllTiles.Count * 100);
        int goal = Mathf.RoundToInt(MinExplorePercentage * 100);

        return new List<VariableReplacer>()
        {
            new VariableReplacer("#EXPLORATION", exploredPercentage + "%/" + goal + "%"),
        };
    }

    [System.Serializable]
    public class SaveDataExploreQuest : SaveDataNormalQuest
    {
        public float MinExplorePercentage;
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            ExploreQuest loadedData = ScriptableObject.CreateInstance($"{nameof(ExploreQuest)}") as ExploreQuest;
            loadedData.LoadData(this, globalDatabase);
            return loadedData;
        }
    }

    public override QuestTypes GetQuestType()
    {
        return QuestTypes.EXPLORE;
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        // The threshold comes from the save record itself, not from a database lookup.
        SaveDataExploreQuest saveDataExploreQuest = saveDataType as SaveDataExploreQuest;

        LoadNormalQuestData(saveDataExploreQuest, globalDatabase);
        MinExplorePercentage = saveDataExploreQuest.MinExplorePercentage;
    }
    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
    }

    public override bool RespawnEnemies()
    {
        return true;
    }

    public override SaveDataType SaveData()
    {
        SaveDataExploreQuest saveDataExploreQuest = new SaveDataExploreQuest();
        saveDataExploreQuest.MinExplorePercentage = MinExplorePercentage;

        return SaveNormalQuestData(saveDataExploreQuest);
    }

    public override List<VariableReplacer> GetVariableReplacers(TextManager textManager)
    {
        // #AMOUNT is the goal as a whole percent without the % sign; for example, 0.5 gives "50".
        return new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", Mathf.RoundToInt(MinExplorePercentage * 100).ToString()) };
    }
}
