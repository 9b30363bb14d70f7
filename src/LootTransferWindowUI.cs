/*
 * Drives a window for moving items between a loot list and the party inventory, by mouse drag,
 * controller buttons or a one-press autoloot. Init registers the UPDATE_UI listener and makes this
 * class the handler of the four controller input windows. InitWindow then binds the loot list and
 * inventory, shows one adventurer panel per living character, sizes the slot grid and rebuilds
 * both item lists. Every transfer runs through SimpleTransferItem: TARGET1 moves items into the
 * loot and TARGET2 moves them into the inventory. A rebuild follows each transfer, and after each
 * rebuild the close button is checked again. Drag state set in OnDragItem and cleared in OnEndDrag
 * is shared with the adventurer panels through GetCurrentlyDraggedItem and IsCurrentlyDragging.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LootTransferWindowUI : ItemTransferWindowUI, IEquipmentSlotUIHandler, IListener, ControllerInputWindow.IControllerInputWindowHandler
{
    /// <summary>
    /// Holds the list passed to InitWindow by reference, so transfers add to and remove from the
    /// caller's list in place.
    /// </summary>
    public List<ItemStack> Loots;
    public Inventory PartyInventory;

    /// <summary>
    /// Pooled rows, reused by index on each rebuild; missing rows are instantiated and appended,
    /// and surplus rows are only deactivated, never destroyed.
    /// </summary>
    public List<TransferItemUI> LootTransferItemsUIs;
    public List<TransferItemUI> InventoryTransferItemUIs;
    public GameObject LootTransferItemUI;
    public GameObject InventoryTransferItemUI;
    public Transform LootGroup;
    public Transform InventoryGroup;

    public AmountSliderUI AmountSliderUI;

    public QuestMapManager QuestMapManager;

    public BattleManagerV2 BattleManager;

    //inventory
    public TextMeshProUGUI InventorySpaceText;
    public Transform SlotTransform;
    public GameObject SlotPrefab;
    public List<GameObject> Slots;

    public Button CloseButton;
    public List<LootTransferAdventurerUI> LootTransferAdventurerUIs;
    public GameObject QuestItemHint;

    /// <summary>
    /// Set by OnDragItem and cleared only in InitWindow; OnEndDrag resets Dragging but keeps this
    /// reference.
    /// </summary>
    private GameObject CurrentlyDraggedItem;
    private bool Dragging;

    public ControllerInputWindow MainInputWindow;
    public ControllerInputWindow SelectTargetInputWindow;
    public ControllerInputWindow LootItemInputWindow;
    public ControllerInputWindow InventoryInputWindow;

    public ControllerScrollviewSupport LootItemScrollviewSupport;
    public ControllerScrollviewSupport InventoryScrollviewSupport;

    public ControllerPrompt ClosePrompt;
    public ControllerPrompt EquipPrompt;
    public ControllerPrompt UsePrompt;
    public ControllerPrompt UnequipPrompt;

    public enum ControllerStateModes
    {
        NONE,
        SELECT_CHARACTER
    }   

    /// <summary>
    /// Rows already placed in the pools get their controller setup here; rows created later run
    /// ControllerInit when they are instantiated in LoadLoots or LoadPartyInventory.
    /// </summary>
    public void Init(EventManager eventManager) { 
        eventManager.addListener(this, Event.EventTypes.UPDATE_UI);

        foreach(TransferItemUI transferItemUI in LootTransferItemsUIs)
        {
            transferItemUI.ControllerInit();
        }

        foreach(TransferItemUI transferItemUI in InventoryTransferItemUIs)
        {
            transferItemUI.ControllerInit();
        }

        MainInputWindow.SetHandler(this);
        SelectTargetInputWindow.SetHandler(this);
        LootItemInputWindow.SetHandler(this);
        InventoryInputWindow.SetHandler(this);
    }

    public void InitWindow(List<ItemStack> loots, Inventory partyInventory)
    {
        QuestItemHint.SetActive(false);
        // Resets drag state so a drag left over from an earlier opening does not carry into this
        // one.
        CurrentlyDraggedItem = null;
        Dragging = false;

        Loots = loots;
        PartyInventory = partyInventory;

        List<Character> livingCharacters = QuestMapManager.GetLivingCharacters();
        // Panels pair with living characters by index: with 4 panels and 3 living characters,
        // panel 3 is hidden; characters beyond the panel count get no panel.
        for (int i = 0; i < LootTransferAdventurerUIs.Count; i++)
        {
            if(i <  livingCharacters.Count)
            {
                LootTransferAdventurerUIs[i].gameObject.SetActive(true);
                LootTransferAdventurerUIs[i].SetCharacter(livingCharacters[i], QuestMapManager.GlobalSoundManager, this);

            }
            else
            {
                LootTransferAdventurerUIs[i].gameObject.SetActive(false);
            }
        }

        LoadSlots();
        UpdateUI();
    }

    /// <summary>
    /// Merges partial inventory stacks first to free room, then moves as much of each loot stack as
    /// fits and rebuilds the UI only once at the end.
    /// </summary>
    public void Autoloot()
    {
        CollapseInventory();

        List<ItemStack> items = new List<ItemStack>();
        // Iterates over a copy because RemoveLoot deletes emptied stacks from Loots, and removing
        // from the list being enumerated would throw.
        items.AddRange(Loots);
        foreach (ItemStack item in items)
        {
            int amount = GetMaxTransferrableAmount(item, TransferItemUI.TransferTargets.TARGET2);
            if (amount > 0)
            {
                //transfer all of StackItem
                int transferAmount = 1;
                if (item.BaseItem.IsStackable()) { 
                    if (amount > item.Amount)
                    {
                        //transfer all of ItemStack
                        transferAmount = item.Amount;

                    }
                    else
                    {
                        transferAmount = amount;
                    }
                }
                SimpleTransferItem(item, transferAmount, TransferItemUI.TransferTargets.TARGET2);
            }
        }
        UpdateUI();
    }

    /// <summary>
    /// Rebuilds the inventory list, merging each stackable stack into the first earlier stack of
    /// the same ID that is below its maximum. With a maximum of 10 and stacks of 7, 5 and 4, the
    /// first stack becomes 10 and the second keeps 2. The full stack is then skipped, so the 4
    /// joins the 2 to make 6. Existing ItemStack objects are modified, and order is otherwise kept.
    /// </summary>
    private void CollapseInventory()
    {
        List<ItemStack> newItemStacks = new List<ItemStack>();

        foreach(ItemStack itemStack in PartyInventory.Items)
        { 
            if(!itemStack.BaseItem.IsStackable())
            {
                newItemStacks.Add(itemStack);
            }
            else
            {
                ItemStack firstAddableItemStack = newItemStacks.FirstOrDefault(stack => stack.BaseItem.ID == itemStack.BaseItem.ID && stack.BaseItem.IsStackable() && stack.BaseItem.GetMaxItemStackAmount() > stack.Amount);
                if(firstAddableItemStack == null)
                {
                    //no itemstack stackable that can still be added
                    newItemStacks.Add(itemStack);
                }
                else
                {
                    if (firstAddableItemStack.Amount + itemStack.Amount <= firstAddableItemStack.BaseItem.GetMaxItemStackAmount())
                    {
                        //can add all of this itemstack
                        firstAddableItemStack.addAmount(itemStack.Amount);
                    }
                    else
                    {
                        //can not add all of this stack, needs new stack to add to

                        int amountToAdd = firstAddableItemStack.BaseItem.GetMaxItemStackAmount() - firstAddableItemStack.Amount;
                        firstAddableItemStack.addAmount(amountToAdd);
                        itemStack.removeAmount(amountToAdd);
                        newItemStacks.Add(itemStack);
                    }
                }
            }
        }
        // Items is replaced by a new list object, so any other holder of the old list does not see
        // the merge.
        PartyInventory.Items = newItemStacks;
    }

    /// <summary>
    /// Makes exactly InventoryLimit slot objects visible, reusing existing ones, instantiating the
    /// shortfall and hiding any beyond the limit.
    /// </summary>
    private void LoadSlots()
    {
        int lastIndex = 0;
        for (int i = 0; i < PartyInventory.InventoryLimit; i++)
        {
            if (i < Slots.Count)
            {
                Slots[i].SetActive(true);
            }
            else
            {
                Slots.Add(Instantiate(SlotPrefab, SlotTransform));
            }
            lastIndex = i;
        }

        for (int j = (lastIndex + 1); j < Slots.Count; j++)
        {
            Slots[j].SetActive(false);
        }
    }

    public void LoadPartyInventory()
    {
        int i = 0;
        // Shows the number of stacks against the limit, e.g. 5 stacks with a limit of 20 gives
        // "(5/20)" with localized parentheses.
        InventorySpaceText.text = UtilityClass.GetLocalizedLeftParenthese() + PartyInventory.Items.Count.ToString() + "/" + PartyInventory.InventoryLimit.ToString() + UtilityClass.GetLocalizedRightParenthese();

        foreach (ItemStack itemStack in PartyInventory.Items)
        {
            TransferItemUI transferItemUI = null;
            if(i < InventoryTransferItemUIs.Count)
            {
                transferItemUI = InventoryTransferItemUIs[i];
                InventoryTransferItemUIs[i].SetItem(itemStack, this, this, AmountSliderUI, QuestMapManager.TextManager, QuestMapManager.GlobalSoundManager);
                InventoryTransferItemUIs[i].gameObject.SetActive(true);
            }
            else
            {
                // New rows start with no bottom or right neighbour; a later row sets those links
                // when it links back to this one.
                transferItemUI = Instantiate(InventoryTransferItemUI, InventoryGroup).GetComponent<TransferItemUI>();
                transferItemUI.ControllerSelectable.BottomNeighbor = null;
                transferItemUI.ControllerSelectable.RightNeighbor = null;
                transferItemUI.ControllerInit();

                transferItemUI.SetItem(itemStack, this, this, AmountSliderUI, QuestMapManager.TextManager, QuestMapManager.GlobalSoundManager);

                // Registering with the input window and the scroll support lets controller
                // navigation reach the row and scroll it into view.
                InventoryInputWindow.AddControllerSelectable(transferItemUI.ControllerSelectable);
                InventoryScrollviewSupport.AddControllerSelectable(transferItemUI.ControllerSelectable);
                InventoryTransferItemUIs.Add(transferItemUI);
            }
            // Navigation treats the list as a grid seven wide: each row links left and right to
            // its neighbours in the list, and rows from index 7 on link up to i-7. For example,
            // index 9 gets left 8 and top 2. The left and right links also run across row ends.
            if (transferItemUI != null && i > 0)
            {
                transferItemUI.ControllerSelectable.LeftNeighbor = InventoryTransferItemUIs[i-1].ControllerSelectable;
                InventoryTransferItemUIs[i-1].ControllerSelectable.RightNeighbor = transferItemUI.ControllerSelectable;
                if (i > 6)
                {
                    transferItemUI.ControllerSelectable.TopNeighbor = InventoryTransferItemUIs[i-7].ControllerSelectable;
                    InventoryTransferItemUIs[i-7].ControllerSelectable.BottomNeighbor = transferItemUI.ControllerSelectable;
                }
            }
            i++;
        }

        // Hides pooled rows past the last item.
        if (i < InventoryTransferItemUIs.Count)
        {
            for(int j = i; j < InventoryTransferItemUIs.Count; j++)
            {
                InventoryTransferItemUIs[j].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Builds the loot rows the same way LoadPartyInventory builds the inventory rows, using the
    /// loot pool, input window and scroll support.
    /// </summary>
    public void LoadLoots()
    {
        int i = 0;
        foreach (ItemStack itemStack in Loots)
        {
            TransferItemUI transferItemUI = null;
            if (i < LootTransferItemsUIs.Count)
            {
                transferItemUI = LootTransferItemsUIs[i];
                LootTransferItemsUIs[i].SetItem(itemStack, this, this, AmountSliderUI, QuestMapManager.TextManager, QuestMapManager.GlobalSoundManager);
                LootTransferItemsUIs[i].gameObject.SetActive(true);
            }
            else
            {
                transferItemUI = Instantiate(LootTransferItemUI, LootGroup).GetComponent<TransferItemUI>();
                transferItemUI.ControllerInit();
                transferItemUI.ControllerSelectable.BottomNeighbor = null;
                transferItemUI.ControllerSelectable.RightNeighbor = null;

                transferItemUI.SetItem(itemStack, this, this, AmountSliderUI, QuestMapManager.TextManager, QuestMapManager.GlobalSoundManager);

                LootItemInputWindow.AddControllerSelectable(transferItemUI.ControllerSelectable);
                LootItemScrollviewSupport.AddControllerSelectable(transferItemUI.ControllerSelectable);
                LootTransferItemsUIs.Add(transferItemUI);
            }
            if (transferItemUI != null && i > 0)
            {
                transferItemUI.ControllerSelectable.LeftNeighbor = LootTransferItemsUIs[i-1].ControllerSelectable;
                LootTransferItemsUIs[i-1].ControllerSelectable.RightNeighbor = transferItemUI.ControllerSelectable;
                if (i > 6)
                {
                    transferItemUI.ControllerSelectable.TopNeighbor = LootTransferItemsUIs[i-7].ControllerSelectable;
                    LootTransferItemsUIs[i-7].ControllerSelectable.BottomNeighbor = transferItemUI.ControllerSelectable;
                }
            }
            i++;
        }

        if (i < LootTransferItemsUIs.Count)
        {
            for(int j = i; j < LootTransferItemsUIs.Count; j++)
            {
                LootTransferItemsUIs[j].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Asks the party inventory from QuestMapManager, not the PartyInventory field, whether one
    /// equipment piece fits.
    /// </summary>
    public bool EnoughSpaceForUnequip()
    {
        return QuestMapManager.GetPartyInventory().EnoughSpaceForOneEquipment();
    }

    /// <summary>
    /// Moving to the loot (TARGET1) is unlimited, so the whole stack is allowed. Moving into the
    /// inventory (TARGET2) allows the smaller of the addable amount and the stack size for
    /// stackables, e.g. room for 15 with a stack of 8 gives 8. For non-stackables it returns the
    /// inventory's free space. Any other target gives 0.
    /// </summary>
    public override int GetMaxTransferrableAmount(ItemStack itemStack, TransferItemUI.TransferTargets transferTarget)
    {
        int possibleAmount = 0;
        switch (transferTarget)
        {
            case TransferItemUI.TransferTargets.TARGET1:
                return itemStack.Amount;
            case TransferItemUI.TransferTargets.TARGET2:
                if (itemStack.BaseItem.IsStackable())
                {
                    StackableItem stackItem = itemStack.BaseItem as StackableItem;
                    possibleAmount = PartyInventory.GetMaxAddableAmountForStackItem(stackItem);
                    if (possibleAmount > itemStack.Amount)
                    {
                        possibleAmount = itemStack.Amount;
                    }
                    return possibleAmount;
                }

                return PartyInventory.GetFreeSpace();
        }

        return possibleAmount;
    }

    /// <summary>
    /// Refreshes and unhighlights active panels, rebuilds both lists from the current data, then
    /// re-evaluates whether the window may close.
    /// </summary>
    public void UpdateUI()
    {
        foreach (LootTransferAdventurerUI adventurerUI in LootTransferAdventurerUIs)
        {
            if (adventurerUI.gameObject.activeSelf)
            {
                adventurerUI.UpdateUI();
                adventurerUI.UnHighlight();
            }
        }
        LoadLoots();
        LoadPartyInventory();
        UpdateCloseButton();
    }

    /// <summary>
    /// Starts from an open state on each call, so the lock lifts as soon as the quest item has left
    /// the loot.
    /// </summary>
    public void UpdateCloseButton()
    {
        QuestItemHint.SetActive(false);
        CloseButton.interactable = true; 
        BaseItem possibleQuestItem = null;

        //check if collect quest
        if (QuestMapManager.GlobalDatabase.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL)
        {
            // Assumes every NORMAL quest is a NormalQuest and every COLLECT type is a CollectQuest.
            // A different type would give null here.
            NormalQuest normalQuest = QuestMapManager.GlobalDatabase.CurrentQuest as NormalQuest;
            if (normalQuest.GetQuestType() == NormalQuest.QuestTypes.COLLECT)
            {
                possibleQuestItem = (normalQuest as CollectQuest).QuestItem;
            }
        }

        if (possibleQuestItem != null)
        {
            //check if questitem
            foreach (ItemStack loot in Loots)
            {
                if (loot.BaseItem.ID == possibleQuestItem.ID)
                {
                    //collect quest and quest item in loot
                    //->can not close window
                    CloseButton.interactable = false;
                    QuestItemHint.SetActive(true);
                    break;
                }
            }
        }

        ClosePrompt.UpdateUI();
    }

    /// <summary>
    /// Entry point for single transfers from the item rows; Autoloot calls SimpleTransferItem
    /// directly to avoid a rebuild per item.
    /// </summary>
    public override void TransferItem(ItemStack itemStack, int amount, TransferItemUI.TransferTargets transferTarget)
    {
        SimpleTransferItem(itemStack, amount, transferTarget);

        UpdateUI();
    }

    /// <summary>
    /// Adds to the destination before removing from the source. In the TARGET2 case the passed
    /// stack is the loot stack itself, which RemoveLoot shrinks or deletes.
    /// </summary>
    private void SimpleTransferItem(ItemStack itemStack, int amount, TransferItemUI.TransferTargets transferTarget)
    {
        switch (transferTarget)
        {
            case TransferItemUI.TransferTargets.TARGET1:
                AddLoot(itemStack.BaseItem, amount);
                PartyInventory.removeItem(itemStack, amount);

                break;
            case TransferItemUI.TransferTargets.TARGET2:
                PartyInventory.addItem(itemStack.BaseItem, amount);
                RemoveLoot(itemStack, amount);
                break;
        }
    }

    /// <summary>
    /// A stack is removed from Loots only when its amount reaches exactly zero.
    /// </summary>
    public void RemoveLoot(ItemStack itemStack, int amount)
    {
        itemStack.removeAmount(amount);

        if (itemStack.Amount == 0)
        {
            Loots.Remove(itemStack);
        }
    }

    /// <summary>
    /// A stackable item merges into the first loot stack with the same ID without checking a
    /// maximum stack size, e.g. returning 3 arrows to a loot stack of 5 gives 8. Non-stackables, or
    /// items with no matching stack, get a new ItemStack.
    /// </summary>
    public void AddLoot(BaseItem baseItem, int amount)
    {

        ItemStack itemStack = Loots.FirstOrDefault(loot => loot.BaseItem.ID == baseItem.ID);
        if (baseItem.IsStackable() && itemStack != null)
        {
            itemStack.addAmount(amount);
        }
        else
        {
            ItemStack newItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
            newItemStack.InitItemStack(baseItem, amount);
            Loots.Add(newItemStack);
        }
    }

    public void Close()
    {
        // Deactivating the window triggers OnDisable, which releases the map and game-menu locks
        // before the remaining steps run.
        gameObject.SetActive(false);

        if (BattleManager.gameObject.activeInHierarchy)
        {
            BattleManager.EndBattle();
        }

        // For collect quests the loot may have completed the goal, so quest goals are re-evaluated
        // on close.
        if(QuestMapManager.GlobalDatabase.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL &&
            (QuestMapManager.GlobalDatabase.CurrentQuest as NormalQuest).GetQuestType() == NormalQuest.QuestTypes.COLLECT)
        {
            //loot in collect quest, could be done, so trigger event
            QuestMapManager.EventManager.triggerEvent(Event.EventTypes.UPDATE_QUESTGOALS, null);
        }
        QuestMapManager.UpdateKeys();
    }

    /// <summary>
    /// Pairs with OnDisable: the window holds a map lock and a game-menu lock while active; both
    /// are skipped when no QuestMapManager is assigned.
    /// </summary>
    private void OnEnable()
    {
        if (QuestMapManager != null) { 
            QuestMapManager.AddLock(this);
            QuestMapManager.GameMenu.AddGameMenuLocks(this.gameObject);
        }
    }

    private void OnDisable()
    {
        if (QuestMapManager != null)
        {
            QuestMapManager.RemoveLock(this);
            QuestMapManager.GameMenu.RemoveGameMnuLock(this.gameObject);
        }
    }

    public GameObject GetCurrentlyDraggedItem()
    {
        return CurrentlyDraggedItem;
    }

    /// <summary>
    /// Members of IEquipmentSlotUIHandler that have no effect in this window.
    /// </summary>
    public void UnEquipArmor() { }
    public void UnEquipAccessoirA() { }
    public void UnEquipAccessoirB() { }
    public void UnEquipItemA() { }
    public void UnEquipItemB() { }
    public void UnEquipWeapon() { }
    public void EquipArmor(BaseArmor baseArmor, ItemStack itemStack) { }
    public void EquipWeapon(BaseWeapon baseWeapon, ItemStack itemStack) { }
    public void EquipItemA(Consumable consumable, ItemStack itemStack) { }
    public void EquipItemB(Consumable consumable, ItemStack itemStack) { }
    public void EquipAccessoirA(BaseAccessoir accessoir, ItemStack itemStack) { }
    public void EquipAccessoirB(BaseAccessoir accessoir, ItemStack itemStack) { }

    /// <summary>
    /// Snaps the dragged ItemUI back to its place and clears highlights; the transfer itself, if
    /// any, happens elsewhere before this.
    /// </summary>
    public void OnEndDrag()
    {
        if(CurrentlyDraggedItem != null) { 
            ItemUI itemUI = CurrentlyDraggedItem.GetComponent<ItemUI>();
            if (itemUI != null)
            {
                itemUI.ResetPosition();
            }
        }

        foreach (LootTransferAdventurerUI adventurerUI in LootTransferAdventurerUIs)
        {
            if (adventurerUI.gameObject.activeSelf)
            {
                adventurerUI.UnHighlight();
            }
        }

        Dragging = false;
    }

    /// <summary>
    /// The parameter named gameObject hides the component's own gameObject property, so the stored
    /// value is the dragged object, not this window.
    /// </summary>
    public void OnDragItem(GameObject gameObject, ItemStack itemStack)
    {
        
        foreach (LootTransferAdventurerUI adventurerUI in LootTransferAdventurerUIs)
        {
            if (adventurerUI.gameObject.activeSelf)
            {
                adventurerUI.Highlight(itemStack.BaseItem);
            }
        }

        CurrentlyDraggedItem = gameObject;
        Dragging = true;
    }

    public bool IsCurrentlyDragging()
    {
        return Dragging;
    }

    /// <summary>
    /// Skips the rebuild while the window is inactive in the hierarchy.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_UI && gameObject.activeInHierarchy)
        {
            UpdateUI();
        }
        
    }

    public void UpdateUIAfterSwap()
    {
        return;
    }

    /// <summary>
    /// Hides both prompts, then shows at most one: Equip for equipment, Use for consumables usable
    /// outside combat.
    /// </summary>
    public override void OnControllerSelect(TransferItemUI transferItemUI)
    {
        EquipPrompt.gameObject.SetActive(false);
        UsePrompt.gameObject.SetActive(false);

        if (transferItemUI.ItemUI.ItemStack.BaseItem.IsEquipment())
        {
            EquipPrompt.gameObject.SetActive(true);
        }
        else if(transferItemUI.ItemUI.ItemStack.BaseItem.GetItemType() == BaseItem.ItemTypes.CONSUMABLE && 
            (transferItemUI.ItemUI.ItemStack.BaseItem as Consumable).UsableOutsideCombat)
        {
            UsePrompt.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// For the same item kinds as the prompts, starts a drag state and gives input to the
    /// target-selection window so a character can be chosen with the controller.
    /// </summary>
    public override void OnControllerButtonWest(TransferItemUI transferItemUI)
    {
        if (transferItemUI.ItemUI.ItemStack.BaseItem.IsEquipment())
        {
            OnDragItem(transferItemUI.ItemUI.gameObject, transferItemUI.ItemUI.ItemStack);
            SelectTargetInputWindow.StartControllerInput();
        }
        else if (transferItemUI.ItemUI.ItemStack.BaseItem.GetItemType() == BaseItem.ItemTypes.CONSUMABLE &&
            (transferItemUI.ItemUI.ItemStack.BaseItem as Consumable).UsableOutsideCombat)
        {
            OnDragItem(transferItemUI.ItemUI.gameObject, transferItemUI.ItemUI.ItemStack);
            SelectTargetInputWindow.StartControllerInput();
        }
    }

    public void OnControllerSelect(EquipmentSlotUI equipmentSlotUI)
    {
        // The Unequip prompt is visible only while the slot shows an item.
        UnequipPrompt.gameObject.SetActive(equipmentSlotUI.ItemUI.gameObject.activeSelf);
    }

    /// <summary>
    /// Returns a new list with loot stacks first and inventory stacks after; the ItemStack objects
    /// themselves are shared.
    /// </summary>
    public List<ItemStack> GetItemStacks()
    {
        List<ItemStack> items = new List<ItemStack>();
        items.AddRange(Loots);
        items.AddRange(PartyInventory.Items);
        return items;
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
    /// Backs out of one level, checking target selection first, then the loot list, then the
    /// inventory; leaving target selection also clears the panel highlights.
    /// </summary>
    public void OnEastButton()
    {
        if (SelectTargetInputWindow.IsActive())
        {
            SelectTargetInputWindow.StopControllerInput();
            foreach (LootTransferAdventurerUI adventurerUI in LootTransferAdventurerUIs)
            {
                if (adventurerUI.gameObject.activeSelf)
                {
                    adventurerUI.UnHighlight();
                }
            }
        }
        else if (LootItemInputWindow.IsActive())
        {
            LootItemInputWindow.StopControllerInput();
        }
        else if (InventoryInputWindow.IsActive())
        {
            InventoryInputWindow.StopControllerInput();
        }

    }

    public void OnNorthButton()
    {
        QuestMapManager.GlobalSoundManager.PlayEffectSound(QuestMapManager.GlobalSoundManager.ItemEquipSound, false);
        Autoloot();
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

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
    }

    /// <summary>
    /// Honours the same quest-item lock as the close button, so a controller cannot close the
    /// window while the lock holds.
    /// </summary>
    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        if (MainInputWindow.IsActive() && CloseButton.interactable)
        {
            QuestMapManager.GlobalSoundManager.PlayButtonClickedSound();
            Close();
        }
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnControllerSouthButton(EquipmentSlotUI equipmentSlotUI)
    {
        return;
    }
    public void OnMoveUp()
    {
        return;
    }
    public void OnMoveDown()
    {
        return;
    }

 
    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
    }
}
