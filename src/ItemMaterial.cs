/*
 * Stackable item type tagged MATERIAL. It saves and loads through the StackableItem helpers and
 * has its own save-data subclass, so a saved record rebuilds as an ItemMaterial.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "New Material", menuName = "Items/Material")]
public class ItemMaterial : StackableItem
{
    [System.Serializable]
    public class SaveDataItemMaterial : SaveDataStackableItem
    {
        /// <summary>
        /// Creates an empty ItemMaterial and fills it from this record through LoadData.
        /// </summary>
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            ItemMaterial itemMaterial = ScriptableObject.CreateInstance("ItemMaterial") as ItemMaterial;
            itemMaterial.LoadData(this, globalDatabase);
            return itemMaterial;
        }
    }

    public override BaseItem.ItemTypes GetItemType()
    {
        return BaseItem.ItemTypes.MATERIAL;
    }

    /// <summary>
    /// Expects a SaveDataItemMaterial; all field restoring is done by LoadSaveStackableItemData.
    /// </summary>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataItemMaterial saveDataItemMaterial = saveDataType as SaveDataItemMaterial;

        LoadSaveStackableItemData(saveDataItemMaterial, globalDatabase);
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
    }

    public override SaveDataType SaveData()
    {
        SaveDataItemMaterial saveDataItemMaterial = new SaveDataItemMaterial();

        return SaveStackableItemData(saveDataItemMaterial);
    }
}
