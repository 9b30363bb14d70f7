/*
 * Inventory items that stack up to MaxStackInventory, count any item with the same ID as equal,
 * and reload the stack limit from the database entry on load.
 */
using UnityEngine;
using UnityEngine.Localization;

public abstract class StackableItem : BaseItem
{
    public int MaxStackInventory;

    public override int GetMaxItemStackAmount()
    {
        return MaxStackInventory;
    }

    public override bool IsStackable()
    {
        return true;
    }

    /// <summary>
    /// Equality is by ID alone, so two separate instances of one item definition count as the same
    /// stack.
    /// </summary>
    public override bool IsEqual(BaseItem baseItem)
    {
        return baseItem.ID == ID;
    }

    [System.Serializable]
    public abstract class SaveDataStackableItem : SaveDataBaseItem
    {
        
    }

    public SaveDataType SaveStackableItemData(SaveDataStackableItem save)
    {
        return SaveBaseItemData(save);
    }
    /// <summary>
    /// Base item data is restored first; the stack limit then comes from the database entry with
    /// the saved ID, or stays as it is if none exists.
    /// </summary>
    public void LoadSaveStackableItemData(SaveDataStackableItem saveDataStackableItem, Database database)
    {
        LoadSaveBaseItemData(saveDataStackableItem, database);

        BaseItem baseItem = database.GetBaseItem(saveDataStackableItem.ID);

        if (baseItem != null)
        {
            StackableItem stackableItem = baseItem as StackableItem;
            MaxStackInventory = stackableItem.MaxStackInventory;
        }
    }

    protected override void OnValidate()
    {
        base.OnValidate();

        // A limit of 0 is raised to 1 in the editor; negative values are left unchanged.
        if (MaxStackInventory == 0)
        {
            MaxStackInventory = 1;
        }
    }
}
