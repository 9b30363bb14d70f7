/*
 * Guild inventory window that lists the guild's item stacks through a filter and a virtualized
 * grid. OpenInventory registers this object as handler of both before activating the window. The
 * grid then asks for the filtered count and fills a fixed pool of ItemUIs starting from a scroll
 * offset. Opening disables the inventory button, slides the window in and adds a game menu lock.
 * Closing, by Escape or Close, reverses the button and lock through OnDisable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GuildInventoryUI : MonoBehaviour, IItemFilterHandler, OptimizedGridlayout.IOptimizedGridlayoutHandler
{
    public HubManager HubManager;
    public RectTransform WindowRectransform;
    public CanvasGroup WindowCanvasGroup;
    public List<ItemUI> ItemUIs;
    public Button InventoryButton;
    public ItemFilterUI ItemFilterUI;
    public OptimizedGridlayout OptimizedGridlayout;

    public void OpenInventory()
    {
        OptimizedGridlayout.SetHandler(this);
        ItemFilterUI.Init(this);
        gameObject.SetActive(true);
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            HubManager.GlobalSoundManager.PlayButtonClickedSound();
            Close();
        }
    }

    public void UpdateUI()
    {
        // Refilters the current guild inventory first, so the grid is rebuilt from the new
        // filtered list.
        ItemFilterUI.Filter(HubManager.Database.GuildInventory);

        OptimizedGridlayout.Init();
    }

    public void OnEnable()
    {
        InventoryButton.interactable = false;
        WindowRectransform.anchoredPosition = new Vector2(0f, 25f);
        UtilityClass.BlendInWindow(WindowCanvasGroup, WindowRectransform, 0f);
        HubManager.GameMenu.AddGameMenuLocks(gameObject);
    }

    private void OnDisable()
    {
        InventoryButton.interactable = true;
        HubManager.GameMenu.RemoveGameMnuLock(gameObject);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void OnFilterChanged(ItemFilterUI itemFilterUI)
    {
        UpdateUI();
    }

    public TextManager GetTextManager()
    {
        return HubManager.TextManager;
    }

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return ItemFilterUI.GetFilteredItemStacks().Count;
    }

    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0)
        {
            return -1;
        }
        else
        {
            // Maps a pool slot to the position of its stack in the filtered list. A negative slot,
            // or a stack not in that list (IndexOf), gives -1.
            return ItemFilterUI.GetFilteredItemStacks().IndexOf(ItemUIs[index].ItemStack);
        }
    }

    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        List<ItemStack> itemStacks = ItemFilterUI.GetFilteredItemStacks();
        for (int i = 0; i < ItemUIs.Count; i++)
        {
            // Slots past the end of the filtered list are hidden. For example, with 10 stacks, 8
            // slots and lowerIndex 6, stacks 6–9 fill slots 0–3 and slots 4–7 are hidden.
            if (lowerIndex + i < itemStacks.Count)
            {
                ItemUIs[i].SetItem(itemStacks[lowerIndex + i], null, null, HubManager.TextManager);
                ItemUIs[i].gameObject.SetActive(true);
            }
            else
            {
                ItemUIs[i].gameObject.SetActive(false);
            }
        }
    }

    public List<ItemStack> OnAutoSort(ItemFilterUI itemFilterUI)
    {
        // The sorted list replaces the guild inventory itself, not only the filtered view.
        // UpdateUI then refilters and rebuilds the grid from it.
        HubManager.Database.GuildInventory = UtilityClass.SortItemBy(-2,
            1, HubManager.TextManager,
            HubManager.Database.GuildInventory);
        UpdateUI();
        return HubManager.Database.GuildInventory;
    }
}
