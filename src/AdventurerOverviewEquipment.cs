/*
 * Shows a character's equipment window next to a filtered, virtualized inventory grid. Init makes
 * this object the grid's handler, subscribes to UPDATE_UI and initializes the child windows, and
 * SetCharacter must follow it to supply the character and item list. ItemFilterUI filters
 * ItemStacks, and the grid then pulls from that filtered list through GetItemsSize, SetItems and
 * GetItemIndexOfSelectedIndex. ItemUIs is a fixed pool of slots reused for whichever range of the
 * list is visible, and refreshes do nothing while the GameObject is inactive.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static OptimizedGridlayout;

public class AdventurerOverviewEquipment : MonoBehaviour, IListener, IItemFilterHandler, IOptimizedGridlayoutHandler
{
    public ContextMenuUI ContextMenu;

    protected Character Character;

    public EquipmentWindowUI EquipmentWindowUI;
    public GameObject InventoryItem;

    public List<ItemUI> ItemUIs;
    public Transform ItemGroup;

    public TextManager TextManager;
    public ItemFilterUI ItemFilterUI;
    public OptimizedGridlayout OptimizedGridlayout;
    protected EventManager EventManager;
    public GlobalSoundManager GlobalSoundManager;

    public List<ItemStack> ItemStacks;
    public Scrollbar ItemScrollbar;

    public Button LoadEquipmentLoadoutButton;
    public Button SaveEquipmentLoadoutButton;
    public EquipmentLoadoutsWindowUI EquipmentLoadoutsWindowUI;
    public ControllerEquipmentWindow ControllerEquipmentWindow;
    private Database Database;

    /// <summary>
    /// Must run before SetCharacter, because UpdateEquipLoadoutButtons reads Database, which is
    /// only assigned here.
    /// </summary>
    public void Init(TextManager textManager, EventManager eventManager, GlobalSoundManager globalSoundManager, Database database)
    {
        OptimizedGridlayout.SetHandler(this);
        Database = database;
        GlobalSoundManager = globalSoundManager;
        EventManager = eventManager;
        TextManager = textManager;
        eventManager.addListener(this, Event.EventTypes.UPDATE_UI);
        EquipmentWindowUI.Init(textManager, eventManager, globalSoundManager, database);
        ItemFilterUI.BaseInit(this);
        if (ControllerEquipmentWindow != null)
        {
            ControllerEquipmentWindow.Init(textManager, eventManager);
        }
    }

    public virtual void SetCharacter(Character character, List<ItemStack> itemStacks, int slots)
    {
        // The list is held by reference, not copied, so OnAutoSort's in-place reorder also changes
        // the list the caller passed in.
        ItemStacks = itemStacks;
        Character = character;
        EquipmentWindowUI.SetCharacter(Character);
        LoadItems();
        UpdateEquipLoadoutButtons();
    }

    /// <summary>
    /// Both buttons are optional. Load is enabled only when Database.HasPossibleClassLoadout is
    /// true for the character, and save only when the character has at least one item equipped.
    /// </summary>
    public void UpdateEquipLoadoutButtons() {
        if (LoadEquipmentLoadoutButton != null) {
            LoadEquipmentLoadoutButton.interactable = Database.HasPossibleClassLoadout(Character);
        }
        if (SaveEquipmentLoadoutButton != null)
        {
            SaveEquipmentLoadoutButton.interactable = Character.HasAtLeastOneEquipment();
        }
    }

    /// <summary>
    /// Clears all four equipment slots, then PublicUpdateUI refreshes both the inventory grid and
    /// the equipment window.
    /// </summary>
    public void OnUnequipButton()
    {
        Character.UnEquipWeapon();
        Character.UnEquipArmor();
        Character.UnEquipAccessoirA();
        Character.UnEquipAccessoirB();
        PublicUpdateUI();
    }

    /// <summary>
    /// Both buttons open the same loadouts window, and the bool picks save mode (true) or load mode
    /// (false).
    /// </summary>
    public void OnLoadEquipmentButton() {
        EquipmentLoadoutsWindowUI.Init(Character, false);
    }

    public void OnSaveEquipmentButton() {
        EquipmentLoadoutsWindowUI.Init(Character, true);
    }

    /// <summary>
    /// Filtering has to come first because the grid callbacks below read
    /// ItemFilterUI.GetFilteredItemStacks, not ItemStacks.
    /// </summary>
    public virtual void LoadItems()
    {
        ItemFilterUI.Filter(ItemStacks);
        OptimizedGridlayout.Init();
    }

    protected virtual void UpdateUI()
    {
        if (gameObject.activeSelf)
        {
            LoadItems();
            UpdateEquipLoadoutButtons();
        }
    }

    /// <summary>
    /// Unlike UpdateUI, this also refreshes the equipment window; UPDATE_UI events and unequipping
    /// go through here.
    /// </summary>
    public void PublicUpdateUI()
    {
        if (gameObject.activeSelf)
        {
            UpdateUI();
            EquipmentWindowUI.PublicUpdateUI();
        }
    }

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_UI)
        {
            PublicUpdateUI();
        }
    }

    public Character GetCharacter()
    {
        return Character;
    }

    public void OnFilterChanged(ItemFilterUI itemFilterUI)
    {
        // Resets the scroll position before reloading, since the new filtered list may be shorter
        // than the old one.
        ItemScrollbar.value = 1;
        LoadItems();
    }

    public TextManager GetTextManager()
    {
        return TextManager;
    }

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return ItemFilterUI.GetFilteredItemStacks().Count;
    }

    /// <summary>
    /// Maps a pool slot to the position of its item in the filtered list. A negative slot gives -1,
    /// and so does an item that is no longer in the list.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if(index < 0) { return -1; }
        return ItemFilterUI.GetFilteredItemStacks().IndexOf(ItemUIs[index].ItemStack);
    }

    /// <summary>
    /// Slot i shows filtered item lowerIndex + i, and slots past the end are hidden. With 12
    /// filtered items, 10 slots and lowerIndex 5, slots 0–6 show items 5–11 and slots 7–9 are
    /// hidden.
    /// </summary>
    public virtual void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        List<ItemStack> items = ItemFilterUI.GetFilteredItemStacks();
        for (int i = 0; i < ItemUIs.Count; i++)
        {
            if (lowerIndex + i < items.Count)
            {
                ItemUIs[i].gameObject.SetActive(true);
                ItemUIs[i].SetItem(items[lowerIndex + i], EquipmentWindowUI, Character, TextManager);
                ItemUIs[i].OnEndDrag(null);
                GuildInventoryContextMenuHandler contextMenuHandler = ItemUIs[i].gameObject.transform.GetComponent<GuildInventoryContextMenuHandler>();
                // The context menu component is optional on a slot; when it is present, it gets
                // this object as its owner.
                if (contextMenuHandler != null) {
                    contextMenuHandler.SetContextMenu(ContextMenu, this);
                }
            }
            else
            {
                ItemUIs[i].gameObject.SetActive(false);
            }
        }
    }

    public List<ItemStack> OnAutoSort(ItemFilterUI itemFilterUI)
    {
        List<ItemStack> items = UtilityClass.SortItemBy(-2, 1, TextManager, ItemStacks);
        // The sorted result replaces the contents of ItemStacks rather than the reference, so the
        // list shared since SetCharacter keeps its identity and the grid is rebuilt from the new
        // order.
        ItemStacks.Clear();
        ItemStacks.AddRange(items);
        LoadItems();
        return items;
    }
}
