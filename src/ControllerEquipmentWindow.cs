/*
 * Runs the controller equipment picker for one slot. InitWindow takes the candidate stacks, the
 * character, the slot type and a handler, filters the stacks through ItemFilterUI and asks
 * OptimizedGridlayout to lay them out. The grid then calls back GetItemsSize, SetItems and
 * GetItemIndexOfSelectedIndex, and this window fills its fixed pool of ControllerEquipmentLineUIs
 * from the filtered list. Pressing a row ends in OnEquipItem, which tells the handler and closes
 * the window. Init must be called once before InitWindow, since it wires the filter, input window,
 * rows and grid to this object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ControllerEquipmentWindow : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler, OptimizedGridlayout.IOptimizedGridlayoutHandler, IItemFilterHandler
{
    public ItemFilterUI ItemFilterUI;
    public interface IControllerEquipmentWindowHandler
    {
        public void OnEquip(ItemStack itemStack);
    }

    public ControllerInputWindow ControllerInputWindow;
    private TextManager TextManager;
    public List<ControllerEquipmentLineUI> ControllerEquipmentLineUIs = new List<ControllerEquipmentLineUI>();
    public OptimizedGridlayout OptimizedGridlayout;
    public Scrollbar Scrollbar;
    /// <summary>
    /// The unfiltered candidates; the filtered view that the grid reads comes from
    /// ItemFilterUI.GetFilteredItemStacks.
    /// </summary>
    private List<ItemStack> ItemStacks = new List<ItemStack>();
    public PreparationWindowUI PreparationWindowUI;
    /// <summary>
    /// Kept together with Character so that PreparationWindowUIUpdateItemList can ask for the same
    /// slot's items again.
    /// </summary>
    private EquipmentSlotUI.EquipmentSlotTypes EquipmentSlotType;

    private Character Character;
    private EventManager EventManager;

    private ControllerEquipmentWindow.IControllerEquipmentWindowHandler Handler;

    public void Init(TextManager textManager, EventManager eventManager)
    {
        TextManager = textManager;
        ItemFilterUI.BaseInit(this);
        ControllerInputWindow.SetHandler(this);
        foreach(ControllerEquipmentLineUI controllerItemLineUI in ControllerEquipmentLineUIs)
        {
            controllerItemLineUI.Init(textManager);
        }
        OptimizedGridlayout.SetHandler(this);
        EventManager = eventManager;
    }

    public void InitWindow(List<ItemStack> itemStacks, Character character, EquipmentSlotUI.EquipmentSlotTypes equipmentSlotType, ControllerEquipmentWindow.IControllerEquipmentWindowHandler controllerEquipmentWindowHandler)
    {
        Handler = controllerEquipmentWindowHandler;
        EquipmentSlotType = equipmentSlotType;
        // The caller's list is stored by reference, so OnAutoSort later reorders that same list
        // object.
        ItemStacks = itemStacks;
        Character = character;
        LoadItems();
        gameObject.SetActive(true);
    }

    public void LoadItems()
    {
        // Filtering must come before the grid init, since the grid reads its size and rows from
        // the filtered list.
        ItemFilterUI.Filter(ItemStacks);
        OptimizedGridlayout.Init();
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

    public void OnEastButton()
    {
        
    }

    public void OnNorthButton()
    {
        
    }

    public void OnWestButton()
    {
        // The west button does nothing unless a PreparationWindowUI is attached.
        if(PreparationWindowUI != null)
        {
            PreparationWindowUI.UnequipAllNonSelectedAdventurers();
        }
    }

    public void PreparationWindowUIUpdateItemList()
    {
        // Replaces the candidate list with a new query for the same character and slot, then
        // filters it and lays it out again.
        ItemStacks = PreparationWindowUI.GetEquipabbleItems(Character, EquipmentSlotType);
        LoadItems();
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

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return ItemFilterUI.GetFilteredItemStacks().Count;
    }

    /// <summary>
    /// Maps a row slot to the position of its stack in the filtered list. A negative slot gives -1,
    /// and IndexOf also gives -1 when the slot's stack is not in the list.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0)
        {
            return -1;
        }
        return ItemFilterUI.GetFilteredItemStacks().IndexOf(ControllerEquipmentLineUIs[index].ItemUI.ItemStack);
    }

    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        List<ItemStack> filteredItemStacks = ItemFilterUI.GetFilteredItemStacks();
        // Row i shows filtered item lowerIndex + i, and rows past the end are hidden. For example,
        // 5 rows, 7 filtered items and lowerIndex 4 show items 4 to 6 in rows 0 to 2 and hide rows
        // 3 and 4.
        for(int i = 0; i < ControllerEquipmentLineUIs.Count; i += 1)
        {
            if(lowerIndex + i < filteredItemStacks.Count)
            {
                ControllerEquipmentLineUIs[i].gameObject.SetActive(true);
                ControllerEquipmentLineUIs[i].SetItem(filteredItemStacks[lowerIndex + i], Character, this);
            }
            else
            {
                ControllerEquipmentLineUIs[i].gameObject.SetActive(false);
            }
        }
    }

    public void OnEquipItem(ItemStack itemStack)
    {
        // The sound plays and the handler runs before the window hides; Handler is the one
        // InitWindow stored.
        GlobalSoundManager globalSoundManager = UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager();
        globalSoundManager.PlayEquipSound();
        Handler.OnEquip(itemStack);
        gameObject.SetActive(false);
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

    public void OnFilterChanged(ItemFilterUI itemFilterUI)
    {
        LoadItems();
    }

    public TextManager GetTextManager()
    {
        return TextManager;
    }

    public List<ItemStack> OnAutoSort(ItemFilterUI itemFilterUI)
    {
        // The sorted result is written back into ItemStacks in place with Clear and AddRange, then
        // filtered and laid out again; the list returned is ItemStacks itself.
        List<ItemStack> sortedStacks = UtilityClass.SortItemBy(-2, 1, TextManager, ItemStacks);
        ItemStacks.Clear();
        ItemStacks.AddRange(sortedStacks);
        LoadItems();
        return ItemStacks;
    }
}
