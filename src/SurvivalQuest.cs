/*
 * Normal quest with a set number of waves, which quest texts receive as the #AMOUNT variable.
 * Saving stores only the normal quest data; on load, WaveAmount is copied back from the database
 * entry with the same ID. The save type's GetLoadedData creates the live instance and fills it
 * through LoadData.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New SurvivalQuest", menuName = "Quests/SurvivalQuest")]
public class SurvivalQuest : NormalQuest
{
    public int WaveAmount;

    /// <summary>
    /// Both replacer methods give the same single #AMOUNT value, whether or not a map manager is
    /// passed.
    /// </summary>
    public override List<VariableReplacer> GetPossibleVariableReplacers(QuestMapManager questMapManager, TextManager textManager)
    {
        return new List<VariableReplacer>()
        {
            new VariableReplacer ("#AMOUNT",WaveAmount.ToString())
        };
    }

    public override QuestTypes GetQuestType()
    {
        return QuestTypes.SURVIVAL;
    }

    public override List<VariableReplacer> GetVariableReplacers(TextManager textManager)
    {
        return new List<VariableReplacer>()
        {
            new VariableReplacer ("#AMOUNT",WaveAmount.ToString())
        };
    }

    /// <summary>
    /// If no database entry matches the ID, WaveAmount keeps its current value.
    /// </summary>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataSurvivalQuest saveDataSurvivalQuest = saveDataType as SaveDataSurvivalQuest;
        LoadNormalQuestData(saveDataSurvivalQuest, globalDatabase);

        BaseQuest baseQuest = globalDatabase.GetBaseQuest(ID);

        if (baseQuest != null)
        {
            SurvivalQuest SurvivalQuest = baseQuest as SurvivalQuest;
            WaveAmount = SurvivalQuest.WaveAmount;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        
    }

    public override bool RespawnEnemies()
    {
        return false;
    }

    /// <summary>
    /// WaveAmount is not written here; LoadData restores it from the database entry.
    /// </summary>
    public override SaveDataType SaveData()
    {
        SaveDataSurvivalQuest save = new SaveDataSurvivalQuest();
        return SaveNormalQuestData(save);
    }

    [System.Serializable]
    public class SaveDataSurvivalQuest : SaveDataNormalQuest
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            SurvivalQuest specialQuest = CreateInstance("SurvivalQuest") as SurvivalQuest;
            specialQuest.LoadData(this, globalDatabase);
            return specialQuest;
        }
    }
}
