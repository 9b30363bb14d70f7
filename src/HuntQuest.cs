/*
 * Quest variant of type HUNT whose enemies respawn. It saves and loads through the normal quest
 * helpers using its own save type, and supplies a #BOSS text replacement taken from its boss
 * encounter.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New HuntQuest", menuName = "Quests/HuntQuest")]
public class HuntQuest : NormalQuest
{
    public override QuestTypes GetQuestType()
    {
        return QuestTypes.HUNT;
    }

    public override bool RespawnEnemies()
    {
        return true;
    }

    public override SaveDataType SaveData()
    {
        SaveDataHuntQuest saveDataHuntQuest = new SaveDataHuntQuest();
        // Starts from an empty hunt save object and lets the base helper fill in the normal quest
        // fields.
        return SaveNormalQuestData(saveDataHuntQuest);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataHuntQuest saveDataHuntQuest = saveDataType as SaveDataHuntQuest;
        LoadNormalQuestData(saveDataHuntQuest, globalDatabase);
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {}

    [System.Serializable]
    public class SaveDataHuntQuest : SaveDataNormalQuest
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Creates the instance by type name so that loading yields a HuntQuest, then fills it
            // from this save data.
            HuntQuest quest = (HuntQuest)ScriptableObject.CreateInstance("HuntQuest");
            quest.LoadData(this, globalDatabase);
            return quest;
        }
    }

    public override System.Collections.Generic.List<VariableReplacer> GetPossibleVariableReplacers(QuestMapManager questMapManager, TextManager textManager)
    {
        List<VariableReplacer> variableReplacers = new List<VariableReplacer>();

        // Without a boss encounter the list stays empty.
        if (BossEncounter != null)
            variableReplacers.Add(new VariableReplacer("#BOSS", BossEncounter.Boss.BaseEnemy.GetName(textManager)));

        return variableReplacers;
    }

    public override List<VariableReplacer> GetVariableReplacers(TextManager textManager)
    {
        // Always returns one #BOSS replacer built from the boss encounter's enemy name.
        return new List<VariableReplacer>()
        {
            new VariableReplacer("#BOSS", BossEncounter.Boss.BaseEnemy.GetName(textManager))
        };
    }
}
