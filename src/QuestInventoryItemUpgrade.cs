/*
 * Guild upgrade item that, when acquired, replaces the hub database's quest inventory with a new
 * instance of its configured Inventory, and adds that inventory's limit to its description. Its
 * save data holds only the base item fields. On load, the Inventory reference is restored by
 * looking up the catalog item with the same ID in the global database.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "New QuestInventoryItemUpgrade", menuName = "Items/QuestInventoryItemUpgrade")]
public class QuestInventoryItemUpgrade : GuildUpgradeItem
{
    public Inventory Inventory;
    [System.Serializable]
    public class SaveDataQuestInventoryItemUpgrade : SaveDataBaseItem
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // CreateInstance makes a fresh asset for the loaded item, and LoadData then fills it
            // from this save record.
            QuestInventoryItemUpgrade questInventoryItemUpgrade = CreateInstance<QuestInventoryItemUpgrade>();
            questInventoryItemUpgrade.LoadData(this, globalDatabase);
            return questInventoryItemUpgrade;
        }
    }

    public override string getDescription(TextManager textManager, List<VariableReplacer> variableReplacers)
    {
        string description = base.getDescription(textManager, variableReplacers);
        description += textManager.GetTextByID("INVENTORY_UPGRADE_DESCRIPTION", new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", Inventory.InventoryLimit.ToString()) });
        return description;
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataQuestInventoryItemUpgrade questInventorySaveData = saveDataType as SaveDataQuestInventoryItemUpgrade;
        LoadSaveBaseItemData(questInventorySaveData, globalDatabase);
        // If no catalog item has this ID, Inventory keeps its current value, which is null on a
        // fresh instance.
        BaseItem item = globalDatabase.GetBaseItem(questInventorySaveData.ID);
        if(item != null)
        {
            QuestInventoryItemUpgrade questInventoryItemUpgrade = item as QuestInventoryItemUpgrade;
            Inventory = questInventoryItemUpgrade.Inventory;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
    }

    public override void OnAquire(HubManager hubManager)
    {
        // Replaces, rather than merges with, any quest inventory already on the database.
        hubManager.Database.QuestInventory = Inventory.GetNewInstance() as Inventory;
    }

    public override SaveDataType SaveData()
    {
        SaveDataQuestInventoryItemUpgrade saveDataQuestInventoryItem = new SaveDataQuestInventoryItemUpgrade();
        return SaveBaseItemData(saveDataQuestInventoryItem);
    }

    public override int GetMaxItemStackAmount()
    {
        // Only one of this item can be held in a stack.
        return 1;
    }
}
