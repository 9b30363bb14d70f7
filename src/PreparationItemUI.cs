/*
 * Represents one item slot in the preparation window: it holds a stack from either the guild
 * inventory or the quest inventory and sends player input on it back to the owning
 * PreparationWindowUI. SetItem must run first, because it fills the ItemUI and stores the source
 * inventory and the window that every later handler calls through. A left click, or a controller
 * press, goes to the window's guild or quest callback. A right click tries to equip the item
 * straight onto a selected character and then refreshes the window. Controller selection toggles a
 * highlight and can show the tooltip anchored to this slot.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Localization.Settings;
using MyBox;
using UnityEngine.InputSystem;

public class PreparationItemUI : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    /// <summary>
    /// Picks which window callback a click goes to, and whether a right-click equip first takes one
    /// unit out of the quest inventory.
    /// </summary>
    public enum PreparationInventory { GUILD_INVENTORY, QUEST_INVENTORY }

    public ItemUI ItemUI;
    public Button ButtonPart;
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;

    /// <summary>
    /// Both are set only in SetItem; until then InventoryType holds its default GUILD_INVENTORY and
    /// the window reference is null.
    /// </summary>
    private PreparationWindowUI PreparationWindowUI;
    private PreparationInventory InventoryType;

    void Awake()
    {
        // Registers this slot as the handler for controller events; a slot with no
        // ControllerSelectable still works with the mouse.
        if (ControllerSelectable != null)
            ControllerSelectable.Init(this);
    }

    public void SetItem(ItemStack itemStack, PreparationInventory preparationType, PreparationWindowUI preparationWindowUI, TextManager textManager)
    {
        ItemUI.SetItem(itemStack, preparationWindowUI, null, textManager);
        InventoryType = preparationType;
        PreparationWindowUI = preparationWindowUI;
    }


    public void OnClick()
    {
        switch (InventoryType)
        {
            case PreparationInventory.GUILD_INVENTORY:
                PreparationWindowUI.OnGuildItemClicked(this);
                break;
            case PreparationInventory.QUEST_INVENTORY:
                PreparationWindowUI.OnQuestItemClicked(this);
                break;
        }
        // Runs after either callback, so any tooltip shown for this slot is cleared once the click
        // is handled.
        ItemUI.ResetTooltip();
    }

    public bool IsCurrentlyDragging()
    {
        // A slot never reports a drag of its own.
        return false;
    }

    /// <summary>
    /// Quick equip walks the selected characters in order and equips the item on the first one
    /// whose matching slot is empty and who passes CanEquip, then stops. For example, if two
    /// characters are selected and the first already has a weapon, a weapon goes to the second; if
    /// no one qualifies, or the stack is not equipment, nothing changes.
    /// </summary>
    public void OnRightClick()
    {
        if (ItemUI.ItemStack != null)
        {
            if (ItemUI.ItemStack.BaseItem.IsEquipment())
            {
                BaseEquipment baseEquipment = (ItemUI.ItemStack.BaseItem as BaseEquipment);

                foreach (Character character in PreparationWindowUI.GetSelectedCharacters())
                {
                    switch (baseEquipment.GetItemType())
                    {
                        case BaseItem.ItemTypes.ACCESSOIR:
                            // An accessory tries the first slot and then the second on the same
                            // character before it moves on to the next character.
                            if (character.Accessoir1 == null && baseEquipment.CanEquip(character))
                            {
                                ItemStack t;
                                // A quest item has one unit removed from the quest inventory, and
                                // the stack that comes back is what gets equipped; a guild item is
                                // equipped as the slot's own stack.
                                if (InventoryType == PreparationInventory.QUEST_INVENTORY)
                                    t = PreparationWindowUI.RemoveQuestItem(this, 1);
                                else
                                    t = ItemUI.ItemStack;

                                character.EquipAccessoirA(t.BaseItem as BaseAccessoir, t);
                                UpdateUIAfterRightEquip(character);

                                // Returning here means one right click equips at most one
                                // character.
                                return;
                            }
                            if (character.Accessoir2 == null && baseEquipment.CanEquip(character))
                            {
                                ItemStack t;
                                if (InventoryType == PreparationInventory.QUEST_INVENTORY)
                                    t = PreparationWindowUI.RemoveQuestItem(this, 1);
                                else
                                    t = ItemUI.ItemStack;

                                character.EquipAccessoirB(t.BaseItem as BaseAccessoir, t);
                                UpdateUIAfterRightEquip(character);

                                return;
                            }
                            break;
                        case BaseItem.ItemTypes.ARMOR:
                            if (character.EquippedArmor == null && baseEquipment.CanEquip(character))
                            {
                                ItemStack t;
                                if (InventoryType == PreparationInventory.QUEST_INVENTORY)
                                    t = PreparationWindowUI.RemoveQuestItem(this, 1);
                                else
                                    t = ItemUI.ItemStack;

                                character.EquipArmor(t.BaseItem as BaseArmor, t);
                                UpdateUIAfterRightEquip(character);

                                return;
                            }
                            break;
                        case BaseItem.ItemTypes.WEAPON:
                            if (character.EquippedWeapon == null && baseEquipment.CanEquip(character))
                            {
                                ItemStack t;
                                if (InventoryType == PreparationInventory.QUEST_INVENTORY)
                                    t = PreparationWindowUI.RemoveQuestItem(this, 1);
                                else
                                    t = ItemUI.ItemStack;

                                character.EquipWeapon(t.BaseItem as BaseWeapon, t);

                                UpdateUIAfterRightEquip(character);
                                return;
                            }
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reloads the item lists and, if the character has a panel in the window, redraws that panel
    /// so its slots and skills match the new gear.
    /// </summary>
    private void UpdateUIAfterRightEquip(Character character)
    {
        PreparationWindowUI.ReloadItems();

        PreparationSelectedAdventurerUI preparationSelectedAdventurerUI = PreparationWindowUI.GetPreparationSelectedAdventurerUI(character);
        if (preparationSelectedAdventurerUI != null)
            preparationSelectedAdventurerUI.SetCharacter(character);
    }


    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // A press only goes through when ItemUI is active, and it fires the button's onClick so
        // controller and mouse share one click path.
        if (ItemUI.gameObject.activeSelf)
            ButtonPart.onClick.Invoke();
    }

    public void OnControllerStateChanged(bool connected)
    {
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }

    public bool CanBeSelected()
    {
        // Controller navigation skips slots whose ItemUI is hidden.
        return ItemUI.gameObject.activeSelf;
    }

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

    public void OnButtonNorth()
    {
    }

    public void OnButtonWest()
    {
    }

    public bool HasTooltip() { return true; }

    public void ShowTooltipController()
    {
        // Anchors the tooltip to this slot, since a controller has no pointer position to place it
        // by.
        ItemUI.ToolTip.ControllerPosition = transform;
        ItemUI.ShowTooltip();
    }
}
