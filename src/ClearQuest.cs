/*
 * Quest of the clear kind whose target is EncounterNumber, with enemies respawning. On top of the
 * normal quest data, only EncounterNumber is saved, and it is read back before the shared quest
 * data loads. Progress text counts defeated monster figures in the current dungeon against that
 * target.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New ClearQuest", menuName = "Quests/ClearQuest")]
public class ClearQuest : NormalQuest
{
    public int EncounterNumber;
    public override NormalQuest.QuestTypes GetQuestType()
    {
        return QuestTypes.CLEAR;
    }

    public override bool RespawnEnemies()
    {
        return true;
    }

    #region SaveLoadMethods
    [System.Serializable]
    public class SaveDataClearQuest : SaveDataNormalQuest
    {
        public int EncounterNumber;
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            ClearQuest quest = ScriptableObject.CreateInstance("ClearQuest") as ClearQuest;
            quest.LoadData(this, globalDatabase);
            return quest;
        }
    }

    public override SaveDataType SaveData()
    {
        SaveDataClearQuest saveDataClearQuest = new SaveDataClearQuest();
        saveDataClearQuest.EncounterNumber = EncounterNumber;
        return SaveNormalQuestData(saveDataClearQuest);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataClearQuest saveDataClearQuest = saveDataType as SaveDataClearQuest;
        EncounterNumber = saveDataClearQuest.EncounterNumber;
        LoadNormalQuestData(saveDataClearQuest, globalDatabase);
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        
    }
    #endregion

    public override List<VariableReplacer> GetPossibleVariableReplacers(QuestMapManager questMapManager, TextManager textManager)
    {
        List<VariableReplacer> variableReplacers = new List<VariableReplacer>();
        // Counts all defeated monster figures in questMapManager.Dungeon. For example, 3 defeated
        // with EncounterNumber 5 gives #ENEMY_COUNTER "3/5".
        int numberOfEnemysDefeated = 0;
        foreach (MonsterFigure questMapEnemyFigure in questMapManager.Dungeon.MonsterFigures)
        {
            if (questMapEnemyFigure.IsDefeated())
            {
                numberOfEnemysDefeated++;
            }
        }
        variableReplacers.Add(new VariableReplacer("#ENEMY_COUNTER", numberOfEnemysDefeated + "/" + EncounterNumber));
        return variableReplacers;
    }

    /// <summary>
    /// Unlike the progress counter, this gives only the target count, under #AMOUNT.
    /// </summary>
    public override List<VariableReplacer> GetVariableReplacers(TextManager textManager)
    {
        return new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", EncounterNumber.ToString()) };
    }
}
