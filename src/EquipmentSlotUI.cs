/*
 * Shows and edits one equipment slot of a character. It displays the slot's item through ItemUI
 * and the item's enhancement slots, accepts items dropped from a drag, and unequips on a
 * right-click or the controller's west button. Actual equip and unequip work goes through
 * ParentHandler. Init must run before any input, because it supplies the handler and the sound
 * manager. SetCharacter must run before UpdateEquipabble. UpdateEquipabble, or
 * EnableHighLightImage, computes Equippable for the item being dragged, and OnDrop and the
 * pointer-enter highlight then read it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class EquipmentSlotUI : TooltipHandler, IDropHandler, ControllerSelectable.IControllerSelectableHandler,
    ControllerEquipmentWindow.IControllerEquipmentWindowHandler
{
    /// <summary>
    /// Six slot kinds; the A and B variants let one character hold two accessories and two
    /// consumables, and every switch below maps each kind to its own handler or character call.
    /// </summary>
    public enum EquipmentSlotTypes
    {
        ARMOR,
        WEAPON,
        ACCESSOIR_A,
        ACCESSOIR_B,
        CONSUMABLE_A,
        CONSUMABLE_B,
    }

    public ControllerSelectable ControllerSelectable;

    public GameObject ControllerHighlightObject;

    /// <summary>
    /// Last item given to SetItem; SetNullItem and RemoveItem do not reset it, so HasTooltip also
    /// checks whether ItemUI is active.
    /// </summary>
    public BaseItem BaseItem;
    public ItemUI ItemUI;

    public UnityEngine.UI.Image HighlightImage;

    public Sprite OriginalSprite;
    public Transform OriginalPosition;
    public Canvas Canvas;
    public CanvasGroup CanvasGroup;
    /// <summary>
    /// Set by Init; it receives the equip and unequip requests and reports drag state and free
    /// inventory space.
    /// </summary>
    public IEquipmentSlotUIHandler ParentHandler;
    private Character Character;
    /// <summary>
    /// Result of the last UpdateEquipabble call; false until that runs, and OnDrop refuses the drop
    /// while it is false.
    /// </summary>
    private bool Equippable;

    private GlobalSoundManager GlobalSoundManager;
    private TextManager TextManager;

    public GameObject EnhancementSlots;
    /// <summary>
    /// Fixed pool of enhancement widgets; SetItem fills the first ones and hides the rest.
    /// </summary>
    public System.Collections.Generic.List<EnhancementSlotUI> EnhancementSlotUIs;

    public Character GetCharacter()
    {
        return Character;
    }

    /// <summary>
    /// When true, unequip requests are refused with the error sound.
    /// </summary>
    public bool IgnoreInput;

    public ControllerEquipmentWindow ControllerEquipmentWindow;

    /// <summary>
    /// Polled each frame: releasing the right mouse button while the cursor is inside the slot
    /// takes the same unequip path as the controller's west button.
    /// </summary>
    private void Update()
    {
        if (CursorInside && Input.GetMouseButtonUp(1))
        {
            TriggerRemoveItemOnHandler();
        }
    }

    /// <summary>
    /// Unequips only when input is not ignored, a handler exists, the slot is showing an item and
    /// the handler reports room for it; otherwise the error sound plays. ItemUI is not touched
    /// here, so the handler call and the sound are the only effects.
    /// </summary>
    private void TriggerRemoveItemOnHandler()
    {
        if (!IgnoreInput && ParentHandler != null && ItemUI.gameObject.activeSelf &&
            ParentHandler.EnoughSpaceForUnequip())
        {
            GlobalSoundManager.PlayEquipSound();
            switch (EquipmentSlotType)
            {
                case EquipmentSlotTypes.ARMOR:
                    ParentHandler.UnEquipArmor();
                    break;
                case EquipmentSlotTypes.ACCESSOIR_A:
                    ParentHandler.UnEquipAccessoirA();
                    break;
                case EquipmentSlotTypes.ACCESSOIR_B:
                    ParentHandler.UnEquipAccessoirB();
                    break;
                case EquipmentSlotTypes.CONSUMABLE_A:
                    ParentHandler.UnEquipItemA();
                    break;
                case EquipmentSlotTypes.CONSUMABLE_B:
                    ParentHandler.UnEquipItemB();
                    break;
                case EquipmentSlotTypes.WEAPON:
                    ParentHandler.UnEquipWeapon();
                    break;
            }
        }
        else
        {
            GlobalSoundManager.PlayErrorSound();
        }
    }

    /// <summary>
    /// Stores the handler and sound manager, marks ItemUI as an equipped item, and registers this
    /// slot as the controller handler only when a ControllerSelectable is assigned.
    /// </summary>
    public void Init(IEquipmentSlotUIHandler equipmentSlotUIHandler, GlobalSoundManager globalSoundManager)
    {
        GlobalSoundManager = globalSoundManager;
        ParentHandler = equipmentSlotUIHandler;
        ItemUI.Equipped = true;
        if (ControllerSelectable != null)
        {
            ControllerSelectable.Init(this);
        }
    }

    public EquipmentSlotTypes EquipmentSlotType;

    public void SetCharacter(Character character)
    {
        Character = character;
    }

    /// <summary>
    /// A null item just hides the display. Otherwise the item is wrapped in a fresh stack of count
    /// 1, so the slot always shows a single item.
    /// </summary>
    public void SetItem(BaseItem baseItem, TextManager textManager)
    {
        if (baseItem != null)
        {
            BaseItem = baseItem;

            ItemStack itemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
            itemStack.InitItemStack(baseItem, 1);
            ItemUI.SetItem(itemStack, ParentHandler, Character, textManager);

            ItemUI.gameObject.SetActive(true);

            TextManager = textManager;

            // The enhancement group is only updated for accessories, armour and weapons; for other
            // items it keeps whatever state it already had.
            if (EnhancementSlots != null &&
                (baseItem.GetItemType() == BaseItem.ItemTypes.ACCESSOIR ||
                 baseItem.GetItemType() == BaseItem.ItemTypes.ARMOR ||
                 baseItem.GetItemType() == BaseItem.ItemTypes.WEAPON))
            {
                BaseEquipment baseEquipment = baseItem as BaseEquipment;
                EnhancementSlots.SetActive(true);

                // Counts every enhancement slot of the item, including ones beyond the pool. With
                // 2 slots and 4 widgets, widgets 0–1 are filled and 2–3 hidden. With 5 slots and 4
                // widgets, the fifth slot is skipped and the hiding loop starts at 5, so it does
                // nothing.
                int iterator = 0;
                foreach (BaseEquipment.EquipmentEnhancementSlot enhancementSlot in baseEquipment
                             .EquipmentEnhancementSlots)
                {
                    if (iterator < EnhancementSlotUIs.Count)
                    {
                        EnhancementSlotUIs[iterator].SetEnhancementSlot(enhancementSlot, TextManager);
                        EnhancementSlotUIs[iterator].gameObject.SetActive(true);
                    }

                    iterator++;
                }

                for (int i = iterator; i < EnhancementSlotUIs.Count; i++)
                {
                    EnhancementSlotUIs[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            SetNullItem();
        }
    }

    /// <summary>
    /// Plays the equip sound only when an item was ever set, then hides the display.
    /// </summary>
    public void RemoveItem()
    {
        if (BaseItem != null)
        {
            GlobalSoundManager.PlayEquipSound();
        }

        SetNullItem();
    }

    /// <summary>
    /// Hides the item display only; BaseItem and TextManager keep their values.
    /// </summary>
    public void SetNullItem()
    {
        ItemUI.gameObject.SetActive(false);
    }

    #region Drop functions

    /// <summary>
    /// Handles a drop only when the slot accepts the dragged item. The dropped item is first taken
    /// from its source: an inventory item is used as is, and an item from another hero's equipment
    /// slot is unequipped from that hero. It is then equipped here through the handler. A drop from
    /// nowhere, onto its own slot, or of a non-draggable or non-item object returns early, and
    /// those returns skip ParentHandler.OnEndDrag.
    /// </summary>
    public void OnDrop(PointerEventData eventData)
    {
        if (Equippable)
        {
            GameObject droppedObject = ParentHandler.GetCurrentlyDraggedItem();

            if (droppedObject == null)
            {
                return;
            }

            // Stays null for drops that do not come from another equipment slot with a character,
            // which skips the whole swap block.
            Character previousCharacter = null;
            ItemUI handlerItemUI = droppedObject.GetComponent<ItemUI>();
            if (handlerItemUI == ItemUI)
            {
                return;
            }

            GlobalSoundManager.PlayEquipSound();
            BaseItem referenceBaseItem;
            EquipmentSlotTypes equipmentSlotType = EquipmentSlotType;
            ItemStack handlerItemStack;
            // Only draggable ItemUI objects proceed; anything else returns before equipping.
            if (handlerItemUI != null && !handlerItemUI.NotDraggable)
            {
                handlerItemStack = handlerItemUI.ItemStack;
                referenceBaseItem = handlerItemStack.BaseItem;
                if (handlerItemUI.EquipmentSlotUI != null)
                {
                    previousCharacter = handlerItemUI.EquipmentSlotUI.GetCharacter();
                    if (previousCharacter != null)
                    {
                        // Consumable source slots have no case, so their stack stays the dragged
                        // ItemUI's stack and the source hero is not unequipped here.
                        switch (handlerItemUI.EquipmentSlotUI.EquipmentSlotType)
                        {
                            case EquipmentSlotTypes.ARMOR:
                                handlerItemStack = previousCharacter.UnEquipArmor();
                                break;
                            case EquipmentSlotTypes.WEAPON:
                                handlerItemStack = previousCharacter.UnEquipWeapon();
                                break;
                            case EquipmentSlotTypes.ACCESSOIR_A:
                                handlerItemStack = previousCharacter.UnEquipAccessoirA();
                                break;
                            case EquipmentSlotTypes.ACCESSOIR_B:
                                handlerItemStack = previousCharacter.UnEquipAccessoirB();
                                break;
                        }

                        // If this slot is showing an item, it is offered back to the source hero,
                        // so the two heroes trade items.
                        if (ItemUI.gameObject.activeSelf && ItemUI.ItemStack != null)
                        {
                            // Only equipment is swapped back; a consumable in this slot is not
                            // handed to the source hero.
                            BaseEquipment currentEquipment = ItemUI.ItemStack.BaseItem as BaseEquipment;
                            // Only equipment the source hero can equip is swapped; otherwise the
                            // source slot is simply blanked.
                            if (currentEquipment != null && currentEquipment.CanEquip(previousCharacter))
                            {
                                ItemStack oldItemStack = null;
                                // Armour and weapons go back into the same kind of slot. An
                                // accessory goes into whichever accessory slot the dragged item
                                // came from. For example, dropping hero 1's accessory B onto hero
                                // 2's accessory A moves hero 2's old A accessory into hero 1's B.
                                switch (EquipmentSlotType)
                                {
                                    case EquipmentSlotTypes.ARMOR:
                                        oldItemStack = Character.UnEquipArmor();
                                        previousCharacter.EquipArmor(oldItemStack.BaseItem as BaseArmor, oldItemStack);
                                        break;
                                    case EquipmentSlotTypes.WEAPON:
                                        oldItemStack = Character.UnEquipWeapon();
                                        previousCharacter.EquipWeapon(oldItemStack.BaseItem as BaseWeapon,
                                            oldItemStack);
                                        break;
                                    case EquipmentSlotTypes.ACCESSOIR_A:
                                        oldItemStack = Character.UnEquipAccessoirA();
                                        switch (handlerItemUI.EquipmentSlotUI.EquipmentSlotType)
                                        {
                                            case EquipmentSlotTypes.ACCESSOIR_A:
                                                previousCharacter.EquipAccessoirA(
                                                    oldItemStack.BaseItem as BaseAccessoir, oldItemStack);
                                                break;
                                            case EquipmentSlotTypes.ACCESSOIR_B:
                                                previousCharacter.EquipAccessoirB(
                                                    oldItemStack.BaseItem as BaseAccessoir, oldItemStack);
                                                break;
                                        }

                                        break;
                                    case EquipmentSlotTypes.ACCESSOIR_B:
                                        oldItemStack = Character.UnEquipAccessoirB();
                                        switch (handlerItemUI.EquipmentSlotUI.EquipmentSlotType)
                                        {
                                            case EquipmentSlotTypes.ACCESSOIR_A:
                                                previousCharacter.EquipAccessoirA(
                                                    oldItemStack.BaseItem as BaseAccessoir, oldItemStack);
                                                break;
                                            case EquipmentSlotTypes.ACCESSOIR_B:
                                                previousCharacter.EquipAccessoirB(
                                                    oldItemStack.BaseItem as BaseAccessoir, oldItemStack);
                                                break;
                                        }

                                        break;
                                }

                                // Stays null when this slot is a consumable slot, so the source
                                // slot display is then left unchanged.
                                if (oldItemStack != null)
                                {
                                    handlerItemUI.EquipmentSlotUI.SetItem(oldItemStack.BaseItem, TextManager);
                                }
                            }
                            else
                            {
                                handlerItemUI.EquipmentSlotUI.SetNullItem();
                            }
                        }
                        else
                        {
                            handlerItemUI.EquipmentSlotUI.SetNullItem();
                        }
                    }
                }
            }
            else
            {
                return;
            }

            // Uses the copied slot kind and checks the item type again; an item of the wrong type
            // is not equipped, though the equip sound has already played.
            switch (equipmentSlotType)
            {
                case EquipmentSlotTypes.ARMOR:
                    if (referenceBaseItem.GetItemType() == BaseItem.ItemTypes.ARMOR)
                    {
                        ParentHandler.EquipArmor(referenceBaseItem as BaseArmor, handlerItemStack);
                    }

                    break;
                case EquipmentSlotTypes.WEAPON:
                    if (referenceBaseItem.GetItemType() == BaseItem.ItemTypes.WEAPON)
                    {
                        ParentHandler.EquipWeapon(referenceBaseItem as BaseWeapon, handlerItemStack);
                    }

                    break;
                case EquipmentSlotTypes.ACCESSOIR_A:
                    if (referenceBaseItem.GetItemType() == BaseItem.ItemTypes.ACCESSOIR)
                    {
                        ParentHandler.EquipAccessoirA(referenceBaseItem as BaseAccessoir, handlerItemStack);
                    }

                    break;
                case EquipmentSlotTypes.ACCESSOIR_B:
                    if (referenceBaseItem.GetItemType() == BaseItem.ItemTypes.ACCESSOIR)
                    {
                        ParentHandler.EquipAccessoirB(referenceBaseItem as BaseAccessoir, handlerItemStack);
                    }

                    break;
                case EquipmentSlotTypes.CONSUMABLE_A:
                    if (referenceBaseItem.GetItemType() == BaseItem.ItemTypes.CONSUMABLE)
                    {
                        ParentHandler.EquipItemA(referenceBaseItem as Consumable, handlerItemStack);
                    }

                    break;
                case EquipmentSlotTypes.CONSUMABLE_B:
                    if (referenceBaseItem.GetItemType() == BaseItem.ItemTypes.CONSUMABLE)
                    {
                        ParentHandler.EquipItemB(referenceBaseItem as Consumable, handlerItemStack);
                    }

                    break;
            }
        }
        else
        {
            // A refused drop only plays the error sound, and only when Init has supplied a sound
            // manager.
            if (GlobalSoundManager != null)
            {
                GlobalSoundManager.PlayErrorSound();
            }
        }

        // Ends the drag on both the accepted and the refused path.
        if (ParentHandler != null)
        {
            ParentHandler.OnEndDrag();
        }
    }

    #endregion

    public bool GetEquippable()
    {
        return Equippable;
    }

    /// <summary>
    /// Resets Equippable to false and sets it only when the item type matches this slot kind and
    /// Character.IsEquipabble agrees. For example, a weapon hovered over ACCESSOIR_A stays false
    /// without asking the character. baseItem must not be null.
    /// </summary>
    public void UpdateEquipabble(BaseItem baseItem)
    {
        Equippable = false;
        switch (baseItem.GetItemType())
        {
            case BaseItem.ItemTypes.ARMOR:
                if (EquipmentSlotType == EquipmentSlotTypes.ARMOR)
                {
                    Equippable = Character.IsEquipabble(baseItem);
                }

                break;
            case BaseItem.ItemTypes.WEAPON:
                if (EquipmentSlotType == EquipmentSlotTypes.WEAPON)
                {
                    Equippable = Character.IsEquipabble(baseItem);
                }

                break;
            case BaseItem.ItemTypes.CONSUMABLE:
                if (EquipmentSlotType == EquipmentSlotTypes.CONSUMABLE_A ||
                    EquipmentSlotType == EquipmentSlotTypes.CONSUMABLE_B)
                {
                    Equippable = Character.IsEquipabble(baseItem);
                }

                break;
            case BaseItem.ItemTypes.ACCESSOIR:
                if (EquipmentSlotType == EquipmentSlotTypes.ACCESSOIR_A ||
                    EquipmentSlotType == EquipmentSlotTypes.ACCESSOIR_B)
                {
                    Equippable = Character.IsEquipabble(baseItem);
                }
                break;
        }
    }

    /// <summary>
    /// Shows the highlight only when the item fits; hiding it is left to DisableHighLightImage.
    /// </summary>
    public void EnableHighLightImage(BaseItem baseItem)
    {
        UpdateEquipabble(baseItem);
        if (Equippable)
        {
            HighlightImage.gameObject.SetActive(true);
        }
    }

    public void DisableHighLightImage()
    {
        HighlightImage.gameObject.SetActive(false);
        UnHightLight();
    }

    /// <summary>
    /// Keeps the image's colour and sets alpha to 0.4 for hover, against 0.2 at rest in
    /// UnHightLight.
    /// </summary>
    public void HightLight()
    {
        HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.4f);
    }

    public void UnHightLight()
    {
        HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.2f);
    }

    /// <summary>
    /// Highlights during any drag. When the item fits, the dragged object is reset to unit scale
    /// and then punched to 1.2 over 0.2 seconds, so each punch starts from the same scale.
    /// </summary>
    public override void CustomOnPointerEnter()
    {
        if (ParentHandler != null && ParentHandler.IsCurrentlyDragging())
        {
            HightLight();

            if (Equippable)
            {
                ParentHandler.GetCurrentlyDraggedItem().transform.localScale = Vector3.one;
                LeanTween.scale(ParentHandler.GetCurrentlyDraggedItem(), 1.2f * Vector3.one, 0.2f).setEasePunch();
                GlobalSoundManager.PlayHoverOverSound();
            }
        }
    }

    public override void CustomOnPointerExit()
    {
        UnHightLight();
    }

    #region Tooltip

    /// <summary>
    /// Empty, so the mouse tooltip path shows nothing for this slot; the controller shows ItemUI's
    /// tooltip through ShowTooltipController.
    /// </summary>
    public override void ShowTooltip()
    {
    }

    #endregion

    #region Controller IControllerSelectableHandler

    /// <summary>
    /// Shows the controller highlight and lets the handler react to the newly selected slot.
    /// </summary>
    public void OnSelect()
    {
        ControllerHighlightObject.SetActive(true);
        ParentHandler.OnControllerSelect(this);
    }

    public void OnPress()
    {
        ParentHandler.OnControllerSouthButton(this);
    }

    /// <summary>
    /// Hides the controller highlight on disconnect; reconnecting does not show it again.
    /// </summary>
    public void OnControllerStateChanged(bool connected)
    {
        if (!connected)
        {
            ControllerHighlightObject.SetActive(false);
        }
    }

    public void UnSelect()
    {
        ControllerHighlightObject.SetActive(false);
    }

    public bool CanBeSelected()
    {
        return true;
    }

    /// <summary>
    /// Directional moves do nothing in this class.
    /// </summary>
    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    /// <summary>
    /// The north button does nothing here, while the west button unequips like a right-click.
    /// </summary>
    public void OnButtonNorth()
    {
    }

    public void OnButtonWest()
    {
        TriggerRemoveItemOnHandler();
    }

    public bool HasTooltip()
    {
        return (ItemUI.gameObject.activeSelf && BaseItem != null);
    }

    /// <summary>
    /// Anchors the tooltip to this slot's transform before showing it, and only when an item is
    /// displayed.
    /// </summary>
    public void ShowTooltipController()
    {
        if (HasTooltip())
        {
            ItemUI.ToolTip.ControllerPosition = this.transform;
            ItemUI.ShowTooltip();
        }
    }

    /// <summary>
    /// Equips a stack through the same type-checked mapping as the end of OnDrop, but with no
    /// Equippable check, no sound and no swap; an item whose type does not match the slot is
    /// ignored without feedback.
    /// </summary>
    public void OnEquip(ItemStack itemStack)
    {
        BaseItem item = itemStack.BaseItem;
        switch (EquipmentSlotType)
        {
            case EquipmentSlotTypes.ARMOR:
                if (item.GetItemType() == BaseItem.ItemTypes.ARMOR)
                {
                    ParentHandler.EquipArmor(item as BaseArmor, itemStack);
                }

                break;
            case EquipmentSlotTypes.WEAPON:
                if (item.GetItemType() == BaseItem.ItemTypes.WEAPON)
                {
                    ParentHandler.EquipWeapon(item as BaseWeapon, itemStack);
                }

                break;
            case EquipmentSlotTypes.ACCESSOIR_A:
                if (item.GetItemType() == BaseItem.ItemTypes.ACCESSOIR)
                {
                    ParentHandler.EquipAccessoirA(item as BaseAccessoir, itemStack);
                }

                break;
            case EquipmentSlotTypes.ACCESSOIR_B:
                if (item.GetItemType() == BaseItem.ItemTypes.ACCESSOIR)
                {
                    ParentHandler.EquipAccessoirB(item as BaseAccessoir, itemStack);
                }

                break;
            case EquipmentSlotTypes.CONSUMABLE_A:
                if (item.GetItemType() == BaseItem.ItemTypes.CONSUMABLE)
                {
                    ParentHandler.EquipItemA(item as Consumable, itemStack);
                }

                break;
            case EquipmentSlotTypes.CONSUMABLE_B:
                if (item.GetItemType() == BaseItem.ItemTypes.CONSUMABLE)
                {
                    ParentHandler.EquipItemB(item as Consumable, itemStack);
                }

                break;
        }
    }

    /// <summary>
    /// These overloads called with a ControllerSelectable forward to the parameterless versions and
    /// ignore the argument.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        OnSelect();
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        OnPress();
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        UnSelect();
    }

    #endregion
}
