/*
 * Runs the blacksmith enhancement screen: the player picks equipment from a filtered, scrolling
 * list, sees its slots and assigns gems of the matching type. Init wires the pooled rows, slots
 * and controller handlers once, and InitWindow clears the selection on each open.
 * LoadEnhancableEquipments fetches the list for the filter and starts OptimizedGridlayout, which
 * calls GetItemsSize and SetItems to fill the rows. OnSelectEnhancableItem loads the fitting gems
 * into AvailableGems. OnAddGem, OnNewGemAdded and CheckEnhancementButton keep that pool and the
 * confirm button in step, and Confirm writes the chosen gems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class EnhancementWindowUI : MonoBehaviour, OptimizedGridlayout.IOptimizedGridlayoutHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public ControllerInputWindow SelectItemWindow;
    public ControllerCategoryGroup ItemFilterCategoryGroup;
    public ControllerPrompt ConfirmEnhancementPrompt;

    public OptimizedGridlayout OptimizedGridlayout;

    public Blacksmith Blacksmith;
    public HubManager HubManager;

    public ItemUI ItemUI;
    public List<EnhancementItemLineUI> EnhancementItemLineUIs;
    public GameObject EnhancementItemLineUIPrefab;
    public Transform EnhancementLinesGroup;

    public List<BlacksmithEnhancementSlotUI> EnhancementSlotUIs;
    public GameObject NoEnhancableItemsText;
    public Button ConfirmEnhancementButton;

    /// <summary>
    /// CurrentSelectedItem, CurrentSelectedEquipment and CharacterOfCurrentSelectedEquipment
    /// describe one selection and are set and cleared together. The row can be null while the
    /// equipment stays set, because rows are recycled when the list scrolls.
    /// </summary>
    public EnhancementItemLineUI CurrentSelectedItem;
    public BaseEquipment CurrentSelectedEquipment;
    public Character CharacterOfCurrentSelectedEquipment;
    public EnhancementGemSelectionWindowUI EnhancementGemSelectionWindowUI;
    public HubEffectScreenUI HubEffectScreenUI;

    public int ItemFilter = 0;
    /// <summary>
    /// Working pool of the gems that fit the selected equipment's type; OnNewGemAdded adjusts it as
    /// gems are placed.
    /// </summary>
    private List<ItemStack> AvailableGems = new List<ItemStack>();
    public List<Button> FilterButtons = new List<Button>();
    private List<EnhancableEquipment> EnhancableEquipments = new List<EnhancableEquipment>();

    public void Init()
    {
        foreach(var enhancementItemLineUI in EnhancementItemLineUIs)
        {
            enhancementItemLineUI.ControllerInit();
        }

        foreach(var enhancementSlotUI in EnhancementSlotUIs)
        {
            enhancementSlotUI.ControllerInit();
        }

        SelectItemWindow.SetHandler(this);
        ControllerInputWindow.SetHandler(this);
        OptimizedGridlayout.SetHandler(this);

        foreach(ControllerSelectable controllerSelectable in ItemFilterCategoryGroup.ControllerSelectables)
        {
            controllerSelectable.ControllerInputManager = ControllerInputWindow.ControllerInputManager;
        }

        EnhancementGemSelectionWindowUI.Init();
    }

    public void InitWindow()
    {
        // The old row is unselected before the three selection fields are cleared; otherwise it
        // would keep its selected background on the next open.
        UpdateEnhancableEquipments();
        if(CurrentSelectedItem != null)
        {
            CurrentSelectedItem.UnSelect();
        }
        CurrentSelectedEquipment = null;
        CharacterOfCurrentSelectedEquipment = null;
        CurrentSelectedItem = null;
        UpdateUI();
        gameObject.SetActive(true);
    }

    public void UpdateUI()
    {
        LoadEnhancableEquipments(ItemFilter);
        LoadSelectedItem();
    }  

    private void UpdateEnhancableEquipments()
    {
        EnhancableEquipments = HubManager.GetEnhancableEquipments(ItemFilter);
        // Sort uses EnhancableEquipment.CompareTo, which orders the entries by their localized
        // names.
        EnhancableEquipments.Sort();
    }

    public void Confirm()
    {
        // Every slot is overridden, including those whose gem is unchanged. UpdateUI then rebuilds
        // the list and the slots from the updated equipment.
        foreach(var blacksmithEnhancementSlotUI in EnhancementSlotUIs)
        {
            blacksmithEnhancementSlotUI.OverrideGem();
        }

        UpdateUI();

        ItemStack upgradedEquipment = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
        // A stack of one wraps the equipment only to feed the crafted effect.
        upgradedEquipment.InitItemStack(CurrentSelectedEquipment, 1);

        if(CharacterOfCurrentSelectedEquipment != null)
        {
            CharacterOfCurrentSelectedEquipment.InvalidCachePublic();
        }

        HubEffectScreenUI.TriggerItemCrafted(upgradedEquipment, null, HubManager.TextManager);

        // The reload's SetItem resets every visible row to unselected, so the current row is
        // selected again to restore its background.
        if(CurrentSelectedItem != null)
        {
            CurrentSelectedItem.OnSelect();
        }
        
    }

    public void LoadSelectedItem()
    {
        // Always starts disabled here; in the shown code it is enabled again only by
        // CheckEnhancementButton or OnGemChanged.
        ConfirmEnhancementButton.interactable = false;
        
        if (CurrentSelectedEquipment == null)
        {
            ItemUI.gameObject.SetActive(false);

            foreach (var enhancementSlot in EnhancementSlotUIs)
            {
                enhancementSlot.SetLocked();
            }
            ConfirmEnhancementPrompt.UpdateUI();
            return;
        }

        ItemStack itemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
        itemStack.BaseItem = CurrentSelectedEquipment;
        ItemUI.SetItem(itemStack, null, null, HubManager.TextManager);
        ItemUI.gameObject.SetActive(true);

        int i = 0;
        // Slot UIs are paired with equipment slots by position. With 2 equipment slots and 4 UIs,
        // UIs 0 and 1 are filled and UIs 2 and 3 are locked. With 5 equipment slots and 4 UIs, the
        // fifth slot is skipped and nothing is locked.
        foreach (var enhancementSlot in CurrentSelectedEquipment.EquipmentEnhancementSlots)
        {
            if(i < EnhancementSlotUIs.Count)
            {
                EnhancementSlotUIs[i].SetEnhancementSlot(enhancementSlot, true, HubManager);
            }
            i++;
        }

        for(int j=i; j < EnhancementSlotUIs.Count; j++)
        {
            EnhancementSlotUIs[j].SetLocked();
        }

        ConfirmEnhancementPrompt.UpdateUI();
    }

    public void LoadEnhancableEquipments(int filter)
    {
        ItemFilter = filter;

        int i = 0;
        // The button at the filter index is disabled to mark the active filter; with filter 1 and
        // three buttons, buttons 0 and 2 stay clickable.
        foreach(var filterButton in FilterButtons)
        {
            if(i == filter)
            {
                filterButton.interactable = false;
            }
            else
            {
                filterButton.interactable = true;
            }
            i++;
        }

        EnhancableEquipments = HubManager.GetEnhancableEquipments(ItemFilter);

        // With an empty list the lines group is hidden and this method returns before
        // reinitializing the grid.
        if(EnhancableEquipments.Count > 0)
        {
            EnhancementLinesGroup.gameObject.SetActive(true);
            NoEnhancableItemsText.SetActive(false);
        }
        else
        {
            EnhancementLinesGroup.gameObject.SetActive(false);
            NoEnhancableItemsText.SetActive(true);
            return;
        }

        OptimizedGridlayout.Init();
    }

    public void OnFilter(int filter)
    {

        // With a controller connected, any filter change drops the selection. With mouse input the
        // selection is kept if the selected equipment, compared by reference, is still in the new
        // list.
        if (ControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            CurrentSelectedEquipment = null;
            CharacterOfCurrentSelectedEquipment = null;
            CurrentSelectedItem = null;
            ConfirmEnhancementButton.interactable = false;
            ConfirmEnhancementPrompt.UpdateUI();
        }

        LoadEnhancableEquipments(filter);

        //clear when enhaanced item isnt in the new window
        if (!ControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            if (EnhancableEquipments.FirstOrDefault(equ => equ.BaseEquipment == CurrentSelectedEquipment) == null)
            {
                CurrentSelectedEquipment = null;
                CharacterOfCurrentSelectedEquipment = null;
                CurrentSelectedItem = null;
                ConfirmEnhancementButton.interactable = false;
                ConfirmEnhancementPrompt.UpdateUI();
            }
        }

        LoadSelectedItem();

        ItemFilterCategoryGroup.OnChangeCategory(filter);
    }


    public void OnSelectEnhancableItem(EnhancementItemLineUI enhancementItemLineUI)
    {
        if (CurrentSelectedItem != null)
        {
            CurrentSelectedItem.UnSelect();
        }
        enhancementItemLineUI.OnSelect();
        CurrentSelectedItem = enhancementItemLineUI;
        CurrentSelectedEquipment = enhancementItemLineUI.BaseEquipment;
        CharacterOfCurrentSelectedEquipment = enhancementItemLineUI.GetCharacter();

        EnhancementGem.EnhancementTypes enhancementType = EnhancementGem.EnhancementTypes.ACCESSOIR;
        // Armor and weapons use their own gem type, and every other item type falls back to
        // ACCESSOIR; OnAddGem uses the same mapping.
        switch(CurrentSelectedEquipment.GetItemType())
        {
            case BaseItem.ItemTypes.ARMOR:
                enhancementType = EnhancementGem.EnhancementTypes.ARMOR;
                break;
            case BaseItem.ItemTypes.WEAPON:
                enhancementType = EnhancementGem.EnhancementTypes.WEAPON;
                break;
        }

        AvailableGems = HubManager.GetEnhancementGems(enhancementType);

        LoadSelectedItem();
    }

    public void OnNewGemAdded(ItemStack itemStack, BlacksmithEnhancementSlotUI blacksmithEnhancementSlotUI)
    {
        // Takes one gem from the chosen stack and drops the stack at zero, so a stack of 1 leaves
        // the pool. If the slot already held a gem whose ID has no stack left in the pool, a new
        // stack of one is added for it.
        itemStack.removeAmount(1);
        if(itemStack.Amount == 0)
        {
            AvailableGems.Remove(itemStack);
        }

        if(blacksmithEnhancementSlotUI.EnhancementGem != null)
        {
            var gemStack = AvailableGems.FirstOrDefault(gem => gem.BaseItem.ID == blacksmithEnhancementSlotUI.EnhancementGem.ID);

            if(gemStack == null)
            {
                gemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                gemStack.InitItemStack(blacksmithEnhancementSlotUI.EnhancementGem, 1);
                AvailableGems.Add(gemStack);
            }
        }
    }

    public void CheckEnhancementButton()
    {
        foreach(var gemSlot in EnhancementSlotUIs)
        {
            if(gemSlot.EnhancementGem != null && gemSlot.EquipmentEnhancementSlot != null)
            {
                // A slot counts as changed when a gem is chosen and the equipment slot is empty or
                // holds a gem with a different ID. One changed slot is enough to enable confirm.
                if(gemSlot.EquipmentEnhancementSlot.EnhancementGem == null || gemSlot.EquipmentEnhancementSlot.EnhancementGem.ID != gemSlot.EnhancementGem.ID)
                {
                    ConfirmEnhancementButton.interactable = true;
                    ConfirmEnhancementPrompt.UpdateUI();
                    return;
                }
            }
        }
        ConfirmEnhancementButton.interactable = false;
        ConfirmEnhancementPrompt.UpdateUI();
    }

    #region GemSelect

    public void OnAddGem(BlacksmithEnhancementSlotUI blacksmithEnhancementSlotUI)
    {
        EnhancementGem.EnhancementTypes enhancementType = EnhancementGem.EnhancementTypes.ACCESSOIR;
        switch (CurrentSelectedEquipment.GetItemType())
        {
            case BaseItem.ItemTypes.ARMOR:
                enhancementType = EnhancementGem.EnhancementTypes.ARMOR;
                break;
            case BaseItem.ItemTypes.WEAPON:
                enhancementType = EnhancementGem.EnhancementTypes.WEAPON;
                break;
        }
        EnhancementGemSelectionWindowUI.InitWindow(this, AvailableGems, blacksmithEnhancementSlotUI, enhancementType);
    }

    public void OnGemChanged()
    {
        // Enables confirm without comparing gems, unlike CheckEnhancementButton.
        ConfirmEnhancementButton.interactable = true;
        ConfirmEnhancementPrompt.UpdateUI();
    }

    #endregion

    #region OptimizedGridlayout

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return EnhancableEquipments.Count;
    }

    /// <summary>
    /// lowerIndex is the list index shown in row 0. With 10 entries, 6 rows and lowerIndex 6, rows
    /// 0 to 3 show entries 6 to 9 and rows 4 and 5 are hidden. With mouse input the selected row is
    /// dropped first and then found again by equipment reference, so the highlight follows the
    /// equipment while scrolling.
    /// </summary>
    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        if (CurrentSelectedItem != null)
        {
            if (!ControllerInputWindow.ControllerInputManager.GetConnectState())
            {
                CurrentSelectedItem.UnSelect();
                CurrentSelectedItem = null;
            }
        }
        for (int i = 0; i < EnhancementItemLineUIs.Count; i++)
        {
            if (lowerIndex + i < EnhancableEquipments.Count)
            {
                EnhancementItemLineUIs[i].gameObject.SetActive(true);
                EnhancementItemLineUIs[i].SetItem(EnhancableEquipments[lowerIndex + i], HubManager.TextManager, this);

                if (!ControllerInputWindow.ControllerInputManager.GetConnectState())
                {
                    if (EnhancableEquipments[lowerIndex + i].BaseEquipment == CurrentSelectedEquipment)
                    {
                        CurrentSelectedItem = EnhancementItemLineUIs[i];
                        CurrentSelectedItem.OnSelect();
                    }
                }
            }
            else
            {
                EnhancementItemLineUIs[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Maps a row index to its entry's position in the list by reference. A negative index, or a
    /// row whose entry is not in the list, gives -1.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0)
            return -1;

        return EnhancableEquipments.IndexOf(EnhancementItemLineUIs[index].EnhancableEquipment);
    }

    #endregion

    #region ControllerInput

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
        // The same handler serves SelectItemWindow, so leaving the blacksmith happens only while
        // the main window is active.
        if(ControllerInputWindow.IsActive())
        {
            Blacksmith.ControllerExitLocation();
        }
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
        // Start confirms only while the button is enabled, the same gate a mouse click on it has.
        if(ConfirmEnhancementButton.interactable)
        {
            Confirm();
        }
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

    public class EnhancableEquipment : System.IComparable
    {
        public BaseEquipment BaseEquipment;
        public Character Character;
        public TextManager TextManager;

        /// <summary>
        /// Orders by the names GetName returns with the stored TextManager; an object of any other
        /// type compares as equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj.GetType() == typeof(EnhancableEquipment))
            {
                EnhancableEquipment enhancableEquipment = obj as EnhancableEquipment;
                return BaseEquipment.GetName(TextManager, null).CompareTo(enhancableEquipment.BaseEquipment.GetName(TextManager, null));
            }
            return 0;
        }
    }
}
