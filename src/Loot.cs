/*
 * Describes one possible drop (item, stack size, chance and requirements) and turns it into an
 * ItemStack created by type name and initialized with that item and amount.
 */
using UnityEngine;

[System.Serializable]
public struct Loot
{
    public BaseItem BaseItem;
    public int Amount;
    public int LootChance;
    public ObjectRequirements.ObjectRequirementStruct ObjectRequirements;

    /// <summary>
    /// Creates a new itemstack.
    /// </summary>
    public ItemStack GetLootAsItemStack() {
        ItemStack itemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
        itemStack.InitItemStack(BaseItem, Amount);
        return itemStack;
    }
}
