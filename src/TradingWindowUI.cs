/*
 * Trading screen with two paged grids: the merchant's stock for buying and the guild inventory for
 * selling. InitWindow must run on every opening, since it registers this as handler of both grids
 * and both filters and stores the text manager and the stock list. Each grid draws from its
 * ItemFilterUI's filtered list, so every change runs the filter again and re-inits the grid.
 * Buying and selling go through HubManager for gold and the guild inventory. They then adjust the
 * stock list held here and reload both sides.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TradingWindowUI : MonoBehaviour, IShopItemHandler, IItemFilterHandler, OptimizedGridlayout.IOptimizedGridlayoutHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public Marketplace Marketplace;

    public OptimizedGridlayout MerchantInventoryLayout;
    public OptimizedGridlayout GuildInventoryLayout;
    public HubManager HubManager;
    public List<ShopItemUI> BuyShopItems;
    public List<ShopItemUI> SellShopItems;

    public Scrollbar MerchantItemScrollbar;
    public ItemFilterUI MerchantItemFilter;
    public Scrollbar GuildItemScrollbar;
    public ItemFilterUI GuildItemsFilter;
    public List<ItemStack> Merchandise;

    /// <summary>
    /// Set by InitWindow and passed to every shop row and to the sort call.
    /// </summary>
    TextManager TextManager;

    public ControllerInputWindow ControllerInputWindow;
    public ControllerPrompt BuyPrompt;

    /// <summary>
    /// One-time controller setup for this window and for all pooled buy and sell rows; InitWindow
    /// is separate and runs on each opening.
    /// </summary>
    public void Init()
    {
        ControllerInputWindow.SetHandler(this);
        foreach (ShopItemUI shopItemUI in BuyShopItems)
        {
            shopItemUI.ControllerInit();
        }
        foreach (ShopItemUI shopItemUI in SellShopItems)
        {
            shopItemUI.ControllerInit();
        }
    }
    

    /// <summary>
    /// Merchandise keeps a reference to the caller's list itself, so later additions made here land
    /// in that list. Marketplace passes a fresh merged list, while MarketplaceServices passes
    /// Database.MarketCurrentMerchandise directly.
    /// </summary>
    public void InitWindow(List<ItemStack> merchandise, TextManager textManager)
    {
        MerchantInventoryLayout.SetHandler(this);
        GuildInventoryLayout.SetHandler(this);
        TextManager = textManager;
        Merchandise = merchandise;
        MerchantItemFilter.Init(this);
        GuildItemsFilter.Init(this);
        // Both sides are filtered and laid out before the window is shown.
        LoadMerchantInventory();
        LoadGuildInventory();
        gameObject.SetActive(true);
    }
    
    public void LoadMerchantInventory()
    {
        MerchantItemFilter.Filter(Merchandise);
        MerchantInventoryLayout.Init();
    }

    public void LoadGuildInventory()
    {
        GuildItemsFilter.Filter(HubManager.Database.GuildInventory);
        GuildInventoryLayout.Init();
    }

    /// <summary>
    /// HubManager handles the purchase first. The merchant's stack is then reduced and both grids
    /// are rebuilt, so the counts shown stay in step.
    /// </summary>
    public void OnBuy(ShopItemUI shopItemUI, int amount)
    {
        HubManager.BuyItem(shopItemUI.ItemUI.ItemStack, amount);
        RemoveItemFromMerchant(shopItemUI,amount);
        LoadGuildInventory();
        LoadMerchantInventory();
    }

    /// <summary>
    /// The sold item is added to the merchant by its BaseItem, and the selling row is refreshed
    /// before both grids reload.
    /// </summary>
    public void OnSell(ShopItemUI shopItemUI, int amount)
    {
        HubManager.SellItem(shopItemUI.ItemUI.ItemStack, amount);
        AddItemToMerchant(shopItemUI.ItemUI.ItemStack.BaseItem,amount);
        shopItemUI.UpdateUI();
        LoadGuildInventory();
        LoadMerchantInventory();
    }
    /// <summary>
    /// A stackable item loses the amount bought. A non-stackable stack is set to 0 whatever amount
    /// was bought. The emptied stack stays in Merchandise.
    /// </summary>
    public void RemoveItemFromMerchant(ShopItemUI shopItemUI,int amount)
    {
        ItemStack itemStack = shopItemUI.ItemUI.ItemStack;
        if (itemStack.BaseItem.IsStackable())
        {
            if (itemStack != null)
            {
                itemStack.removeAmount(amount);
            }
        } else
        {
            itemStack.Amount = 0;
        }
    }

    /// <summary>
    /// A stackable item merges into the first stack with the same BaseItem ID, so selling 3 into a
    /// stack of 2 gives 5. When no such stack exists, and for every non-stackable item, a new stack
    /// is created and appended. Returns the stack that received the items.
    /// </summary>
    public ItemStack AddItemToMerchant(BaseItem baseItem, int amount)
    {
        ItemStack newItemStack = null;
        if (baseItem.IsStackable())
        {
            newItemStack = Merchandise.FirstOrDefault(Item => Item.BaseItem.ID == baseItem.ID);
            if (newItemStack != null)
            {
                newItemStack.addAmount(amount);
            }
            else
            {
                newItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                newItemStack.InitItemStack(baseItem,amount);
                Merchandise.Add(newItemStack);
            }
        }
        else
        {
                newItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                newItemStack.InitItemStack(baseItem, amount);
                Merchandise.Add(newItemStack);
        }

        return newItemStack;
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public int GetAvailableGold()
    {
        return HubManager.GetGold();
    }

    /// <summary>
    /// Clears the drawn rows and sets the matching scrollbar to 1 before filtering that side again.
    /// Any filter other than the guild filter is treated as the merchant's.
    /// </summary>
    public void OnFilterChanged(ItemFilterUI itemFilterUI)
    {
        if (itemFilterUI == GuildItemsFilter)
        {
            GuildInventoryLayout.SetNotDrawItems();
            GuildItemScrollbar.value = 1;
            LoadGuildInventory();
        }
        else
        {
            MerchantInventoryLayout.SetNotDrawItems();
            MerchantItemScrollbar.value = 1;
            LoadMerchantInventory();
        }
    }

    public TextManager GetTextManager()
    {
        return TextManager;
    }

    #region OptimizedGridlayoutHandler

    /// <summary>
    /// Counts come from the filter's current result, not from the unfiltered lists; a layout that
    /// is neither grid has no items.
    /// </summary>
    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        if (optimizedGridlayout == MerchantInventoryLayout)
        {
            return MerchantItemFilter.GetFilteredItemStacks().Count;
        }

        if (optimizedGridlayout == GuildInventoryLayout)
        {
            return GuildItemsFilter.GetFilteredItemStacks().Count;
        }

        return 0;
    }

    /// <summary>
    /// Maps a pool row index to the position of that row's stack in the filtered list. It gives -1
    /// for a negative index or for a stack not found there.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0) return -1;
        if (optimizedGridlayout == MerchantInventoryLayout)
        {
            return MerchantItemFilter.GetFilteredItemStacks().IndexOf(BuyShopItems[index].ItemUI.ItemStack);
        }
        
        if (optimizedGridlayout == GuildInventoryLayout)
        {
            return GuildItemsFilter.GetFilteredItemStacks().IndexOf(SellShopItems[index].ItemUI.ItemStack);
        }
        return 0;
    }

    /// <summary>
    /// Row i shows filtered entry lowerIndex + i, and rows past the end are hidden. With 8 rows, 10
    /// entries and lowerIndex 4, rows 0 to 5 show entries 4 to 9 and rows 6 and 7 are hidden.
    /// </summary>
    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        if (optimizedGridlayout == MerchantInventoryLayout)
        {
            List<ItemStack> inventoryToDraw = MerchantItemFilter.GetFilteredItemStacks();
            for (int i = 0; i < BuyShopItems.Count; i++)
            {
                if (lowerIndex + i < inventoryToDraw.Count)
                {
                    BuyShopItems[i].SetItem(inventoryToDraw[lowerIndex + i],this,TextManager);
                    BuyShopItems[i].gameObject.SetActive(true);
                }
                else
                {
                    BuyShopItems[i].gameObject.SetActive(false);
                }
            }
            return;
        }        
        
        if (optimizedGridlayout == GuildInventoryLayout)
        {
            List<ItemStack> inventoryToDraw = GuildItemsFilter.GetFilteredItemStacks();
            for (int i = 0; i < SellShopItems.Count; i++)
            {
                if (lowerIndex + i < inventoryToDraw.Count)
                {
                    SellShopItems[i].SetItem(inventoryToDraw[lowerIndex + i],this,TextManager);
                    SellShopItems[i].gameObject.SetActive(true);
                }
                else
                {
                    SellShopItems[i].gameObject.SetActive(false);
                }
            }
            return;
        }
    }
    #endregion


    #region ItemFilterHandler

    /// <summary>
    /// Sorts the list behind whichever filter asked and stores the result back in its owner,
    /// Database.GuildInventory or Merchandise. It then redraws that side with its scrollbar reset
    /// and returns the sorted list to the filter.
    /// </summary>
    public List<ItemStack> OnAutoSort(ItemFilterUI itemFilterUI)
    {
        if (itemFilterUI == GuildItemsFilter)
        {
            HubManager.Database.GuildInventory =
                UtilityClass.SortItemBy(-2, 1, TextManager, HubManager.Database.GuildInventory);
                GuildInventoryLayout.SetNotDrawItems();
                GuildItemScrollbar.value = 1;
                LoadGuildInventory();
                return HubManager.Database.GuildInventory;
            }
            
            Merchandise = UtilityClass.SortItemBy(-2, 1, TextManager, Merchandise);
            MerchantInventoryLayout.SetNotDrawItems();
            MerchantItemScrollbar.value = 1;
            LoadMerchantInventory();
            return Merchandise;
        }
    #endregion

    #region ControllerInput
    /// <summary>
    /// Only buy rows drive the buy prompt, which copies whether that row's buy button can be
    /// pressed.
    /// </summary>
    public void OnControllerSelect(ShopItemUI shopItemUI)
    {
        if(!shopItemUI.Selling) BuyPrompt.SetInteractable(shopItemUI.BuyButton.interactable);
    }

    public void OnContinueInput()
    {
    }

    public void OnStartInput()
    {
    }

    public void OnSouthButton()
    {
    }

    /// <summary>
    /// East leaves the marketplace; this window handles no other controller button.
    /// </summary>
    public void OnEastButton()
    {
        Marketplace.ControllerExitLocation();
    }

    public void OnNorthButton()
    {
    }

    public void OnWestButton()
    {
    }

    public void OnMoveRight()
    {
    }

    public void OnMoveLeft()
    {
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnMoveUp()
    {
    }

    public void OnMoveDown()
    {
    }
    
    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
    }
    #endregion
    
}
