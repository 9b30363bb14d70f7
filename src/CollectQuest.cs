/*
 * Quest of the collect kind: the party must hold Amount of QuestItem, and enemies respawn. Beyond
 * the normal quest data, only Amount is saved; on load, QuestItem and QuestItemPrefab are copied
 * back from the database quest with the same ID. Progress text reads how many of the quest item
 * the party inventory holds.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CollectQuestt", menuName = "Quests/CollectQuest")]
public class CollectQuest : NormalQuest
{
    public BaseItem QuestItem;
    public GameObject QuestItemPrefab;
    public int Amount;

    public override NormalQuest.QuestTypes GetQuestType()
    {
        return QuestTypes.COLLECT;
    }

    public override bool RespawnEnemies()
    {
        return true;
    }

    #region SaveLoadMethods
    [System.Serializable]
    public class SaveDataCollectQuest : SaveDataNormalQuest
    {
        public int Amount;
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            CollectQuest quest = ScriptableObject.CreateInstance("CollectQuest") as CollectQuest;
            quest.LoadData(this, globalDatabase);
            return quest;
        }
    }

    public override SaveDataType SaveData()
    {
        SaveDataCollectQuest saveDataCollectQuest = new SaveDataCollectQuest();
        saveDataCollectQuest.Amount = Amount;
        return SaveNormalQuestData(saveDataCollectQuest);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataCollectQuest saveDataCollectQuest = saveDataType as SaveDataCollectQuest;
        Amount = saveDataCollectQuest.Amount;
        LoadNormalQuestData(saveDataCollectQuest, globalDatabase);
        // If no base quest has the saved ID, QuestItem and QuestItemPrefab are left unset.
        BaseQuest baseQuest = globalDatabase.GetBaseQuest(saveDataCollectQuest.ID);
        if(baseQuest != null)
        {
            CollectQuest collectQuest = baseQuest as CollectQuest;
            QuestItem = collectQuest.QuestItem;
            QuestItemPrefab = collectQuest.QuestItemPrefab;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        
    }
    #endregion

    public override List<VariableReplacer> GetPossibleVariableReplacers(QuestMapManager questMapManager, TextManager textManager)
    {
        // Counts by the quest item's ID in the party inventory. For example, 2 held with Amount 5
        // gives #COLLECTION_COUNTER "2/5"; nothing caps the first number at Amount.
        int amountOfQuestItems = questMapManager.GetPartyInventory().GetAmountOfItem(QuestItem.ID);        
        return new List<VariableReplacer>() { new VariableReplacer("#COLLECTION_COUNTER", amountOfQuestItems + "/" + Amount)};
    }

    protected override void OnValidate()
    {
        base.OnValidate();
        // Both replacer methods read QuestItem, so a missing item is reported when the asset is
        // validated in the editor.
        if (QuestItem == null)
        {
            Debug.LogError(name + ": CollectQuest has no QuestItem");
        }
    }

    public override List<VariableReplacer> GetVariableReplacers(TextManager textManager)
    {
        return new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", Amount.ToString()), new VariableReplacer("#ITEM", QuestItem.GetName(textManager, null)) };
    }
}
