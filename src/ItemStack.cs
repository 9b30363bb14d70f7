/*
 * Scriptable item stack that pairs a base item with an amount and supports copying, saving and
 * loading. GetNewInstance and InitItemStack store the result of the base item's GetNewInstance
 * rather than the item they were given. Saving delegates to the base item's own save data, which
 * loading turns back into a base item through the database.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
[CreateAssetMenu(fileName = "New ItemStack", menuName = "Items/ItemStack")]
public class ItemStack : ScriptableObject, IInfoObject, ISavable
{
    public BaseItem BaseItem;

    public int Amount;


    [Serializable]
    public struct ItemStackStruct {
        public BaseItem BaseItem;
        public int Amount;
    }

    public ItemStack GetNewInstance() {
        ItemStack itemStack = CreateInstance("ItemStack") as ItemStack;
        itemStack.BaseItem = this.BaseItem.GetNewInstance() as BaseItem;
        itemStack.Amount = Amount;
        return itemStack;
    }

    public void InitItemStack(BaseItem baseItem, int amount) {
        BaseItem = baseItem.GetNewInstance() as BaseItem;
        Amount = amount;
    }

    /// <summary>
    /// Neither addAmount nor removeAmount clamps the result, so removing more than Amount leaves a
    /// negative count.
    /// </summary>
    public void addAmount(int amount) {
        Amount += amount;
    }

    public void removeAmount(int amount) {
        Amount -= amount;
    }

    [Serializable]
    public class SaveDataItemStack : SaveDataType {
        public BaseItem.SaveDataBaseItem BaseItem;

        public int Amount;

        /// <summary>
        /// Creates a fresh ItemStack and fills it through LoadData, which reverses SaveData.
        /// </summary>
        public override ISavable GetLoadedData(Database globalDatabase) {
            ItemStack itemStack = CreateInstance("ItemStack") as ItemStack;
            itemStack.LoadData(this, globalDatabase);
            return itemStack;
        }
    }

    public SaveDataType SaveData() {
        SaveDataItemStack saveData = new SaveDataItemStack();
        saveData.Amount = Amount;
        saveData.BaseItem = BaseItem.SaveData() as BaseItem.SaveDataBaseItem;
        return saveData;
    }

    public void LoadData(SaveDataType saveDataType, Database globalDatabase) {
        // The as-cast yields null for any other SaveDataType, and the next line would then throw.
        SaveDataItemStack saveData = saveDataType as SaveDataItemStack;
        Amount = saveData.Amount;
        BaseItem = saveData.BaseItem.GetLoadedData(globalDatabase) as BaseItem;
    }

    public void LoadReferences(SaveDataType saveDataType, Database globalDatabase) {
        
    }

    public InfoObject.InfoTypes GetInfoType() {
        return InfoObject.InfoTypes.ITEM;
    }
}
