/*
 * Runs the item page of the new game plus setup, moving item stacks between an available list and
 * an added list and charging or refunding points by item tier through NewGamePlusSetting.OnCost.
 * Each list passes through its own ItemFilterUI. Both OptimizedGridlayouts size and fill
 * themselves from those filtered results, not from the raw lists. Init wires up the layouts,
 * filters and line UIs, while the TextManager used for sorting and line setup arrives only in
 * InitWindow. Every move, sort or filter change ends in UpdateUI, which refilters both lists
 * before reinitialising the layouts.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class NGPSettingItemPage : MonoBehaviour, OptimizedGridlayout.IOptimizedGridlayoutHandler, IItemFilterHandler
{
    public List<ItemStack> AvailableItems = new List<ItemStack>();
    public List<ItemStack> AddedItems = new List<ItemStack>();
    public List<NGPlusItemUI> AvailableItemsLineUI = new List<NGPlusItemUI>();
    public List<NGPlusItemUI> AddedItemsLineUIs = new List<NGPlusItemUI>();

    public OptimizedGridlayout AvailableItemsLayout;
    public OptimizedGridlayout AddedItemsLayout;

    public ItemFilterUI AvailableItemsFilterUI;
    public ItemFilterUI AddedItemsFilterUI;

    private TextManager TextManager;
    public GlobalSoundManager GlobalSoundManager;

    private NewGamePlusSetting NewGamePlusSetting;

    /// <summary>
    /// Counts come from the filtered stacks, so grid positions index the filtered list, matching
    /// SetItems and GetItemIndexOfSelectedIndex.
    /// </summary>
    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        if (optimizedGridlayout == AvailableItemsLayout)
        {
            return AvailableItemsFilterUI.GetFilteredItemStacks().Count;
        }
        else
        {
            return AddedItemsFilterUI.GetFilteredItemStacks().Count;
        }
    }
    /// <summary>
    /// Maps a visible line to its position in the filtered list through the stack that line shows;
    /// a negative index gives -1.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0)
        {
            return -1;
        }
        if (optimizedGridlayout == AvailableItemsLayout)
        {
            return AvailableItemsFilterUI.GetFilteredItemStacks().IndexOf(AvailableItemsLineUI[index].ItemUI.ItemStack);
        }
        else
        {
            return AddedItemsFilterUI.GetFilteredItemStacks().IndexOf(AddedItemsLineUIs[index].ItemUI.ItemStack);
        }
    }
    public TextManager GetTextManager()
    {
        return TextManager;
    }
    public void Init(GlobalSoundManager globalSoundManager, NewGamePlusSetting newGamePlusSetting)
    {
        this.NewGamePlusSetting = newGamePlusSetting;
        this.GlobalSoundManager = globalSoundManager;
        AddedItemsLayout.SetHandler(this);
        AvailableItemsLayout.SetHandler(this);
        AddedItemsFilterUI.BaseInit(this);
        AvailableItemsFilterUI.BaseInit(this);
        foreach (var line in AvailableItemsLineUI)
        {
            line.Init();
        }
        foreach (var line in AddedItemsLineUIs)
        {
            line.Init();
        }
    }
    /// <summary>
    /// Copies the given stacks into the available list and empties the added list in place.
    /// </summary>
    public void SetAvailableItems(List<ItemStack> itemStacks)
    {
        AvailableItems.Clear();
        AvailableItems.AddRange(itemStacks);
        AddedItems.Clear();
    }
    /// <summary>
    /// TextManager is set here rather than in Init, so SetItems and OnAutoSort only receive it once
    /// the window has been opened.
    /// </summary>
    public void InitWindow(TextManager textManager)
    {
        this.TextManager = textManager;
        this.gameObject.SetActive(true);
        UpdateUI();
    }

    /// <summary>
    /// Replaces the matching list with its sorted result, refreshes both layouts, and returns the
    /// new list to the calling filter UI.
    /// </summary>
    public List<ItemStack> OnAutoSort(ItemFilterUI itemFilterUI)
    {
        List<ItemStack> toReturn;
        if (itemFilterUI == AvailableItemsFilterUI)
        {
            AvailableItems = UtilityClass.SortItemBy(-2, 1, TextManager, AvailableItems);
            toReturn = AvailableItems;
        }
        else
        {
            AddedItems = UtilityClass.SortItemBy(-2, 1, TextManager, AddedItems);
            toReturn = AddedItems;
        }
        UpdateUI();
        return toReturn;
    }

    public void OnFilterChanged(ItemFilterUI itemFilterUI)
    {
        UpdateUI();
    }

    /// <summary>
    /// Looks up the per-unit point cost for the item's tier; a tier not listed here costs 0.
    /// </summary>
    public int GetItemPoints(BaseItem baseItem)
    {
        int cost = 0;
        switch (baseItem.Tier)
        {
            case UtilityClass.Tiers.COMMON:
                cost = GlobalVariableTable.GetInstance().NGPCommonItemCost;
                break;
            case UtilityClass.Tiers.UNCOMMON:
                cost = GlobalVariableTable.GetInstance().NGPUncommonItemCost;
                break;
            case UtilityClass.Tiers.RARE:
                cost = GlobalVariableTable.GetInstance().NGPRareItemCost;
                break;
            case UtilityClass.Tiers.EPIC:
                cost = GlobalVariableTable.GetInstance().NGPEpicItemCost;
                break;
            case UtilityClass.Tiers.LEGENDARY:
                cost = GlobalVariableTable.GetInstance().NGPLegendaryItemCost;
                break;
            case UtilityClass.Tiers.DIVINE:
                cost = GlobalVariableTable.GetInstance().NGPDivineItemCost;
                break;
        }
        return cost;
    }
    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        List<ItemStack> itemStacks;
        List<NGPlusItemUI> itemLineUI;
        // The added layout keeps the NG_INVENTORY default; only the available layout switches to
        // SAVE_INVENTORY.
        NGPlusItemUI.PreparationInventory preparationInventory = NGPlusItemUI.PreparationInventory.NG_INVENTORY;
        if (optimizedGridlayout == AvailableItemsLayout)
        {
            itemStacks = AvailableItemsFilterUI.GetFilteredItemStacks();
            itemLineUI = AvailableItemsLineUI;
            preparationInventory = NGPlusItemUI.PreparationInventory.SAVE_INVENTORY;
        }
        else
        {
            itemStacks = AddedItemsFilterUI.GetFilteredItemStacks();
            itemLineUI = AddedItemsLineUIs;
        }
        // Line i shows filtered stack lowerIndex + i, or is hidden once that index passes the end
        // of the filtered list.
        for (int i = 0; i < itemLineUI.Count; i++)
        {
            if (lowerIndex + i < itemStacks.Count)
            {
                itemLineUI[i].gameObject.SetActive(true);
                itemLineUI[i].SetItem(itemStacks[lowerIndex + i], preparationInventory, this, this.TextManager);
            }
            else
            {
                itemLineUI[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Moves units from an available stack into the added list and charges their points.
    /// </summary>
    public void OnAddItems(ItemStack itemStack, int amount)
    {
        int cost = 0;
        if (itemStack.BaseItem.IsStackable())
        {
            int amountToAdd;
            // Removed from available
            if (amount > itemStack.Amount)
            {
                amountToAdd = itemStack.Amount;
                itemStack.Amount = 0;
            }
            else
            {
                amountToAdd = amount;
                itemStack.Amount -= amount;
            }
            // Despite its name, this is the added list's stack with the same item ID; merging into
            // it keeps a single added stack per ID.
            ItemStack availableItemStack = AddedItems.FirstOrDefault(item => item.BaseItem.ID == itemStack.BaseItem.ID);
            if (availableItemStack != null)
            {
                availableItemStack.Amount += amountToAdd;
            }
            else
            {
                availableItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                availableItemStack.InitItemStack(itemStack.BaseItem, amountToAdd);
                AddedItems.Add(availableItemStack);
            }
            // An emptied source stack leaves the available list; a partly used one stays there
            // with its lowered amount.
            if (itemStack.Amount <= 0)
            {
                AvailableItems.Remove(itemStack);
            }
            // Cost scales with the units moved; for example, 3 units at a tier cost of 10 each
            // charge 30.
            cost = amountToAdd * GetItemPoints(itemStack.BaseItem);
        }
        else
        {
            // A non-stackable stack moves as a whole: the source object leaves the available list
            // and a fresh one-unit stack is added, charged as one item.
            ItemStack addedItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
            addedItemStack.InitItemStack(itemStack.BaseItem, 1);
            AddedItems.Add(addedItemStack);
            AvailableItems.Remove(itemStack);
            cost = GetItemPoints(itemStack.BaseItem);
        }
        UpdateUI();
        NewGamePlusSetting.OnCost(cost);
    }

    public void OnRemoveItems(ItemStack itemStack, int amount)
    {
        int cost = 0;
        if (itemStack.BaseItem.IsStackable())
        {
            int amountToRemove;
            // Removed from added
            if (amount > itemStack.Amount)
            {
                amountToRemove = itemStack.Amount;
                itemStack.Amount = 0;
            }
            else
            {
                amountToRemove = amount;
                itemStack.Amount -= amount;
            }
            ItemStack availableItemStack = AvailableItems.FirstOrDefault(item => item.BaseItem.ID == itemStack.BaseItem.ID);
            if (availableItemStack != null)
            {
                availableItemStack.Amount += amountToRemove;
            }
            else
            {
                availableItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                availableItemStack.InitItemStack(itemStack.BaseItem, amountToRemove);
                AvailableItems.Add(availableItemStack);
            }
            if (itemStack.Amount <= 0)
            {
                AddedItems.Remove(itemStack);
            }
            cost = amountToRemove * GetItemPoints(itemStack.BaseItem);
        }
        else
        {
            ItemStack availableItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
            availableItemStack.InitItemStack(itemStack.BaseItem, 1);
            AvailableItems.Add(availableItemStack);
            AddedItems.Remove(itemStack);
            cost = GetItemPoints(itemStack.BaseItem);
        }
        UpdateUI();
        // The cost is negated so that removal refunds what adding the same units charged.
        NewGamePlusSetting.OnCost(-cost);
    }

    public void UpdateUI()
    {
        // Filtering has to come first, because the layouts' Init reads sizes and rows from the
        // filtered stacks.
        AvailableItemsFilterUI.Filter(AvailableItems);
        AddedItemsFilterUI.Filter(AddedItems);
        AvailableItemsLayout.Init();
        AddedItemsLayout.Init();
    }
}
