/*
 * Stackable item type tagged MISC. It saves and loads through the StackableItem helpers and has
 * its own save-data subclass, so a saved record rebuilds as an ItemMiscallenous.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "New Miscallenous", menuName = "Items/Miscallenous")]
public class ItemMiscallenous : StackableItem
{
    [System.Serializable]
    public class SaveDataItemMiscallenous : SaveDataStackableItem
    {
        /// <summary>
        /// Creates an empty ItemMiscallenous and restores it from this record through LoadData.
        /// </summary>
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            ItemMiscallenous itemMiscallenous = ScriptableObject.CreateInstance("ItemMiscallenous") as ItemMiscallenous;
            itemMiscallenous.LoadData(this, globalDatabase);
            return itemMiscallenous;
        }
    }

    public override BaseItem.ItemTypes GetItemType()
    {
        return BaseItem.ItemTypes.MISC;
    }

    /// <summary>
    /// SaveStackableItemData writes the stackable fields into this record, and its result is
    /// returned as the save data.
    /// </summary>
    public override SaveDataType SaveData()
    {
        SaveDataItemMiscallenous saveDataMiscallenou = new SaveDataItemMiscallenous();

        return SaveStackableItemData(saveDataMiscallenou);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataItemMiscallenous saveDataMiscallenou = saveDataType as SaveDataItemMiscallenous;

        LoadSaveStackableItemData(saveDataMiscallenou, globalDatabase);
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
    }
}
