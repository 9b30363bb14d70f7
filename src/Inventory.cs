/*
 * Holds a list of item stacks capped by a slot count, where each stack takes one slot whatever its
 * amount. addItem tops up one partly filled stack of a stackable item and then opens new stacks.
 * The EnoughSpace and GetStackAmount methods repeat that arithmetic so callers can check for room
 * first, because addItem never checks the limit itself. Saving keeps only the ID and the stacks;
 * loading rebuilds the stacks and copies limit, tier and name from the database template with the
 * same ID.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New Inventory", menuName = "Items/Inventory")]
public class Inventory : BaseScriptableObject, ISavable
{
    /// <summary>
    /// Serialized form, holding the inventory ID and one save record per stack. GetLoadedData
    /// builds a fresh Inventory and fills it through LoadData.
    /// </summary>
    [System.Serializable]
    public class SaveDataInventory : SaveDataType
    {
        public string ID;
        public List<ItemStack.SaveDataItemStack> Items = new List<ItemStack.SaveDataItemStack>();
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            Inventory Inventory = ScriptableObject.CreateInstance("Inventory") as Inventory;
            Inventory.LoadData(this, globalDatabase);
            return Inventory;
        }
    }
    public List<ItemStack> Items = new List<ItemStack>();
    /// <summary>
    /// Maximum number of stacks, not of items; free space is this value minus Items.Count.
    /// </summary>
    public int InventoryLimit;
    public UtilityClass.Tiers Tier;
    public string Name;
    /// <summary>
    /// A stackable item first fills the first same-ID stack that has room, and the rest goes into
    /// full stacks plus one remainder stack. Example with MaxStackInventory 10, an existing stack
    /// of 7 and amount 15: the stack takes 3 to reach 10, and the 12 left become one stack of 10
    /// and one of 2. A non-stackable item gets one stack of amount 1 per unit.
    /// </summary>
    public void addItem(BaseItem baseItem, int amount)
    {
        int AmountRemaning = amount;
        if(baseItem.IsStackable())
        {
            StackableItem stackItemToAdd = baseItem as StackableItem;
            List<ItemStack> alreadyExistingItems = Items.Where(item => item.BaseItem.ID == baseItem.ID
            ).ToList();
            if(alreadyExistingItems != null)
            {
                // Only one partly filled stack is topped up; any other stacks with room are left
                // as they are.
                ItemStack ItemWithRoom = alreadyExistingItems.FirstOrDefault(item => item.Amount < stackItemToAdd.MaxStackInventory);
                if(ItemWithRoom != null)
                {
                    int ItemWithRoomAmountSpace = stackItemToAdd.MaxStackInventory - ItemWithRoom.Amount;
                    if(AmountRemaning <= ItemWithRoomAmountSpace)
                    {
                        ItemWithRoom.addAmount(AmountRemaning);
                        AmountRemaning = 0;
                    }
                    else
                    {
                        ItemWithRoom.addAmount(ItemWithRoomAmountSpace);
                        AmountRemaning -= ItemWithRoomAmountSpace;
                    }
                }
            }
            if(AmountRemaning > 0)
            {
                int amountOfFullStacks = AmountRemaning / stackItemToAdd.MaxStackInventory;
                int reminderAmount = AmountRemaning % stackItemToAdd.MaxStackInventory;
                for(int i = 0; i < amountOfFullStacks; i++)
                {
                    // Each new stack gets its own instantiated copy of the stackable item, while
                    // the non-stackable branch below puts the passed item itself into every stack.
                    StackableItem ItemToAdd = UnityEngine.ScriptableObject.Instantiate(stackItemToAdd);
                    ItemStack newItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                    newItemStack.InitItemStack(ItemToAdd, ItemToAdd.MaxStackInventory);
                    Items.Add(newItemStack);
                }
                if(reminderAmount > 0)
                {
                    StackableItem ItemToAdd = UnityEngine.ScriptableObject.Instantiate(stackItemToAdd);
                    ItemStack newItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                    newItemStack.InitItemStack(ItemToAdd, reminderAmount);
                    Items.Add(newItemStack);
                }
            }
        }
        else
        {
            for(int i = 0; i < amount; i++)
            {
                ItemStack newItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                newItemStack.InitItemStack(baseItem, 1);
                Items.Add(newItemStack);
            }
        }
    }

    /// <summary>
    /// Takes the amount from same-ID stacks in list order. A stackable stack larger than what is
    /// left is reduced; otherwise the whole stack is dropped and its amount subtracted. Each
    /// non-stackable stack counts as one unit. Example: with stacks of 4 and 6, removing 5 drops
    /// the 4 and leaves the 6 at 5.
    /// </summary>
    public void removeItem(BaseItem baseItem, int amount)
    {
        List<ItemStack> alreadyExistingItems = Items.Where(item => item.BaseItem.ID == baseItem.ID).ToList();
        int leftAmounTRemove = amount;
        ItemStack stack = null;
        if(alreadyExistingItems.Count > 0)
        {
            stack = alreadyExistingItems[0];
            alreadyExistingItems.RemoveAt(0);
        }

        while(stack != null && leftAmounTRemove > 0)
        {
            if(baseItem.IsStackable())
            {

                if(leftAmounTRemove < stack.Amount)
                {
                    stack.removeAmount(leftAmounTRemove);
                    leftAmounTRemove = 0;
                }
                else
                {
                    leftAmounTRemove -= stack.Amount;
                    Items.Remove(stack);
                }
            }
            else
            {
                Items.Remove(stack);
                leftAmounTRemove--;
            }

            if(alreadyExistingItems.Count > 0)
            {
                stack = alreadyExistingItems[0];
                alreadyExistingItems.RemoveAt(0);
            }
        }
    }
    /// <summary>
    /// True while at least one slot is free.
    /// </summary>
    public bool EnoughSpaceForOneEquipment()
    {
        return InventoryLimit > Items.Count;
    }
    /// <summary>
    /// Removing the stack's whole amount or more, or any amount from a non-stackable stack, drops
    /// the stack from the list.
    /// </summary>
    public void removeItem(ItemStack stackItem, int amount)
    {
        if(stackItem.BaseItem.IsStackable())
        {
            if(amount < stackItem.Amount)
            {
                stackItem.removeAmount(amount);
                if(stackItem.Amount == 0)
                {
                    Items.Remove(stackItem);
                }
            }
            else
            {
                Items.Remove(stackItem);
            }
        }
        else
        {
            Items.Remove(stackItem);
        }
    }
    public ItemStack FindItem(string itemID)
    {
        return Items.FirstOrDefault(item => item.BaseItem.ID == itemID);
    }
    /// <summary>
    /// Sums the amounts of every stack with the given ID, giving 0 when there are none.
    /// </summary>
    public int GetAmountOfItem(string itemID)
    {
        int Amount = 0;
        List<ItemStack> itemStacks = Items.Where(item => item.BaseItem.ID == itemID).ToList();
        if(itemStacks != null)
        {
            foreach(ItemStack item in itemStacks)
            {
                Amount += item.Amount;
            }
        }
        return Amount;
    }
    /// <summary>
    /// Counts the slots the addition would need and compares them with the free slots. Stackables
    /// use the same top-up-then-new-stacks rule as addItem, and other items need one slot per unit.
    /// Needing exactly the free slots still counts as room.
    /// </summary>
    public bool EnoughSpaceForItem(BaseItem baseItem, int amount)
    {
        bool hasSpace = true;
        int usedSpaced = 0;
        if(baseItem.IsStackable())
        {
            usedSpaced += GetStackAmountForStackItem(baseItem as StackableItem, amount);
        }
        else
        {
            usedSpaced += amount;
        }
        if(usedSpaced > GetFreeSpace())
        {
            hasSpace = false;
        }

        return hasSpace;
    }
    /// <summary>
    /// Adds up the slots needed for every loot stack and compares the total with the free slots.
    /// Each stackable loot is measured on its own against the current stacks, and a non-stackable
    /// loot with amount 0 or less still needs one slot.
    /// </summary>
    public bool EnoughSpaceForLoot(List<ItemStack> loots)
    {
        bool hasSpace = true;
        int usedSpaced = 0;
        foreach(ItemStack item in loots)
        {
            if(item.BaseItem.IsStackable())
            {
                usedSpaced += GetStackAmountForStackItem(item.BaseItem as StackableItem, item.Amount);
            }
            else if(item.Amount > 0)
            {
                usedSpaced += item.Amount;
            }
            else
            {
                usedSpaced += 1;
            }
        }
        if(usedSpaced > GetFreeSpace())
        {
            hasSpace = false;
        }

        return hasSpace;
    }
    /// <summary>
    /// Room left in every existing stack of this item plus a full stack for each free slot. Example
    /// with MaxStackInventory 10, stacks of 7 and 10, and 2 free slots: 3 + 0 + 20 = 23.
    /// </summary>
    public int GetMaxAddableAmountForStackItem(StackableItem stackableItem)
    {
        int Amount = 0;

        int freeSpace = GetFreeSpace();
        List<ItemStack> itemStacks = Items.Where(item => item.BaseItem.ID == stackableItem.ID).ToList();
        if(itemStacks != null)
        {
            foreach(ItemStack item in itemStacks)
            {
                if(item != null)
                {
                    Amount += stackableItem.MaxStackInventory - item.Amount;
                }
            }
        }

        Amount += freeSpace * stackableItem.MaxStackInventory;
        return Amount;
    }
    /// <summary>
    /// Number of new stacks addItem would open. Example with MaxStackInventory 10, an existing
    /// stack of 7 and amount 15: 3 go into that stack, and the 12 left need 1 full stack plus 1 for
    /// the remainder, so 2. When the amount fits into the existing stack the result is 0.
    /// </summary>
    public int GetStackAmountForStackItem(StackableItem stackItem, int amount)
    {
        int amountOfNeededStacks = 0;
        int AmountLeft = amount;
        List<ItemStack> itemStacks = Items.Where(item => item.BaseItem.ID == stackItem.ID).ToList();
        if(itemStacks != null)
        {
            ItemStack ItemWithRoom = itemStacks.FirstOrDefault(item => item.Amount < stackItem.MaxStackInventory);
            if(ItemWithRoom != null)
            {
                int ItemWithRoomAmountSpace = stackItem.MaxStackInventory - ItemWithRoom.Amount;
                AmountLeft -= ItemWithRoomAmountSpace;
            }
        }
        if(AmountLeft > 0)
        {
            amountOfNeededStacks = AmountLeft / stackItem.MaxStackInventory;
            if(AmountLeft % stackItem.MaxStackInventory > 0)
            {
                amountOfNeededStacks++;
            }
        }
        return amountOfNeededStacks;
    }
    public int GetFreeSpace()
    {
        return InventoryLimit - Items.Count;
    }
    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }
    /// <summary>
    /// Limit, tier and name are not written, because LoadData takes them from the database
    /// template.
    /// </summary>
    public SaveDataType SaveData()
    {
        SaveDataInventory saveDataInventory = new SaveDataInventory();
        saveDataInventory.ID = ID;
        saveDataInventory.Items = new List<ItemStack.SaveDataItemStack>();
        foreach(ItemStack stack in Items)
        {
            saveDataInventory.Items.Add(stack.SaveData() as ItemStack.SaveDataItemStack);
        }

        return saveDataInventory;
    }
    /// <summary>
    /// Expects a SaveDataInventory. Saved stacks whose item ID is null or empty are skipped. When
    /// the database has no inventory with this ID, the limit, tier and name keep their current
    /// values.
    /// </summary>
    public void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataInventory saveDataInventory = saveDataType as SaveDataInventory;
        this.ID = saveDataInventory.ID;
        Items = new List<ItemStack>();
        foreach(ItemStack.SaveDataItemStack stack in saveDataInventory.Items)
        {
            if(!string.IsNullOrEmpty(stack.BaseItem.ID))
            {
                Items.Add(stack.GetLoadedData(globalDatabase) as ItemStack);
            }
        }

        Inventory baseInventory = globalDatabase.GetInventory(ID);
        if(baseInventory != null)
        {
            this.InventoryLimit = baseInventory.InventoryLimit;
            this.Tier = baseInventory.Tier;
            this.Name = baseInventory.Name;
        }
    }
    /// <summary>
    /// Picks evenly among consumable stacks, because the int overload of Random.Range excludes the
    /// upper bound. Returns null when there are none.
    /// </summary>
    public ItemStack FindRandomConsumable()
    {
        List<ItemStack> consumables = Items.Where(item => item.BaseItem.GetItemType() == BaseItem.ItemTypes.CONSUMABLE).ToList();
        if(consumables.Count > 0)
        {
            return consumables[Random.Range(0, consumables.Count)];
        }
        else
        {
            return null;
        }
    }
    /// <summary>
    /// Nothing is restored here; all loading happens in LoadData.
    /// </summary>
    public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
    }
}
