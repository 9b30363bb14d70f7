/*
 * Drives a character's equipment panel: it shows the armor, weapon, consumable and accessory
 * slots, handles dragging items onto them and picking items with a controller, and passes every
 * equip or unequip to the Character before redrawing. SetCharacter must run before any equip
 * method, since each one goes through Character, and Init supplies the text and event managers
 * that the slots and broadcasts use. Each equip or unequip first changes the Character, then
 * updates the one affected slot, then broadcasts UPDATE_UI, which handleEvent answers by redrawing
 * the armor, weapon and accessory slots from the character. During a drag, CurrentlyDraggedItem
 * and CurrentlyDragging hold the shared drag state that slots read back through the handler
 * interface.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class EquipmentWindowUI : MonoBehaviour, IEquipmentSlotUIHandler, IListener, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerEquipmentWindow ControllerEquipmentWindow;

    public ControllerSelectable ControllerSelectable;

    public ControllerInputWindow ControllerInputWindow;

    public Character Character;

    public GameObject ControllerHighlight;

    /// <summary>
    /// The UI object being dragged; OnDragItem sets it, and OnEndDrag clears it after snapping the
    /// object back.
    /// </summary>
    public GameObject CurrentlyDraggedItem;

    public bool CurrentlyDragging;

    /// <summary>
    /// Direct slot references used by the equip methods; EquipmentSlotUIs is the list walked for
    /// init, highlighting and character changes.
    /// </summary>
    public EquipmentSlotUI Armor;
    public EquipmentSlotUI Weapon;
    public EquipmentSlotUI ItemA;
    public EquipmentSlotUI ItemB;
    public EquipmentSlotUI AccessoirA;
    public EquipmentSlotUI AccessoirB;

    public List<EquipmentSlotUI> EquipmentSlotUIs;

    public EventManager EventManager;

    public TextManager TextManager;

    /// <summary>
    /// Set by Init; EnoughSpaceForUnequip looks it up again if it is still null.
    /// </summary>
    private Database Database;

    public void Init(TextManager textManager, EventManager eventManager, GlobalSoundManager globalSoundManager, Database database)
    {
        // Registers this window as the handler of its own controller selectable, so the controller
        // callbacks below are routed here.
        ControllerSelectable.Init(this);
        Database = database;

        this.TextManager = textManager;
        this.EventManager = eventManager;

        // Only slots whose own active flag is set get Init; a slot switched off at this point is
        // skipped.
        foreach (var eq in EquipmentSlotUIs)
        {
            if (eq.gameObject.activeSelf)
            {
                eq.Init(this, globalSoundManager);
            }
        }
    }

    public GameObject GetCurrentlyDraggedItem()
    {
        return CurrentlyDraggedItem;
    }

    public void OnDragItem(GameObject gameObject, ItemStack itemStack)
    {
        CurrentlyDraggedItem = gameObject;
        CurrentlyDragging = true;
        // Every slot in the list, active or not, is handed the dragged base item for its
        // highlight.
        foreach (var e in EquipmentSlotUIs)
        {
            e.EnableHighLightImage(itemStack.BaseItem);
        }
    }

    public bool EnoughSpaceForUnequip()
    {
        // On a quest the party inventory must have room for one piece of equipment; off a quest
        // this always returns true.
        if (Character.IsOnQuest())
        {
            if (Database == null)
            {
                UtilityClass.FindGlobalDatabase(ref Database);
            }
            return Database.PartyInventory.EnoughSpaceForOneEquipment();
        }

        return true;
    }

    public void OnEndDrag()
    {
        CurrentlyDragging = false;
        foreach (var e in EquipmentSlotUIs)
        {
            e.DisableHighLightImage();
        }

        // The dragged object snaps back only if it carries an ItemUI; the reference is cleared
        // either way.
        if (CurrentlyDraggedItem != null)
        {
            ItemUI itemUI = CurrentlyDraggedItem.GetComponent<ItemUI>();

            if (itemUI != null)
            {
                itemUI.ResetPosition();
            }
        }
        CurrentlyDraggedItem = null;
    }

    public void EquipItemA(Consumable consumable, ItemStack itemStack)
    {
        // UpdateUI never touches ItemA or ItemB, so this SetItem is the only place the slot's
        // display changes when equipping.
        Character.EquipItemA(consumable, itemStack);
        ItemA.SetItem(consumable, TextManager);
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
    }

    public void EquipItemB(Consumable consumable, ItemStack itemStack)
    {
        Character.EquipItemB(consumable, itemStack);
        ItemB.SetItem(consumable, TextManager);
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
    }

    public void EquipWeapon(BaseWeapon baseWeapon, ItemStack itemStack)
    {
        Character.EquipWeapon(baseWeapon, itemStack);
        Weapon.SetItem(baseWeapon, TextManager);
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
    }

    public void EquipArmor(BaseArmor baseArmor, ItemStack itemStack)
    {
        Character.EquipArmor(baseArmor, itemStack);
        // The slot shows Character.EquippedArmor rather than the argument, so it displays whatever
        // the character holds after EquipArmor.
        Armor.SetItem(Character.EquippedArmor, TextManager);

        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
    }

    public void UnEquipItemA()
    {
        Character.UnEquipItemA();
        // As with equipping, ItemA is cleared here because the UPDATE_UI redraw does not cover the
        // consumable slots.
        ItemA.RemoveItem();
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
    }

    public void UnEquipItemB()
    {
        Character.UnEquipItemB();
        ItemB.RemoveItem();
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
    }

    public void UnEquipWeapon()
    {
        Character.UnEquipWeapon();
        Weapon.RemoveItem();
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
    }

    public void UnEquipArmor()
    {
        Character.UnEquipArmor();
        Armor.RemoveItem();

        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
    }

    public bool IsCurrentlyDragging()
    {
        return CurrentlyDragging;
    }

    public void SetCharacter(Character character)
    {
        this.Character = character;

        // Classes that fight with fists get no weapon slot; the slot's parent is hidden, not the
        // slot itself.
        if (Character.CharacterClass.WeaponType == BaseWeapon.WeaponTypes.FISTS)
        {
            Weapon.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            Weapon.transform.parent.gameObject.SetActive(true);
        }

        // A class whose armor weight class is NONE loses the armor slot object itself.
        if (Character.CharacterClass.ArmorType == BaseArmor.WeightClasses.NONE)
        {
            Armor.gameObject.SetActive(false);
        }
        else
        {
            Armor.gameObject.SetActive(true);
        }

        // activeSelf reads only each slot's own flag, so the weapon slot, hidden through its
        // parent, still gets the character, while a hidden armor slot does not.
        foreach (var eq in EquipmentSlotUIs)
        {
            if (eq.gameObject.activeSelf)
            {
                eq.SetCharacter(character);
            }
        }

        UpdateUI();
    }

    /// <summary>
    /// Armor and weapon are assumed non-null. The accessory slots may be unassigned, and both
    /// branches check for that.
    /// </summary>
    private void UpdateUI()
    {
        // Each slot shows the character's item or, when the character has none, its empty state
        // through SetNullItem.
        if (Character.EquippedArmor != null)
        {
            Armor.SetItem(Character.EquippedArmor, TextManager);
        }
        else
        {
            Armor.SetNullItem();
        }

        if (Character.EquippedWeapon != null)
        {
            Weapon.SetItem(Character.EquippedWeapon, TextManager);
        }
        else
        {
            Weapon.SetNullItem();
        }

        if (Character.Accessoir1 != null && AccessoirA != null)
        {
            AccessoirA.SetItem(Character.Accessoir1, TextManager);
        }
        else
        {
            if (AccessoirA != null)
            {
                AccessoirA.SetNullItem();
            }
        }

        if (Character.Accessoir2 != null && AccessoirB != null)
        {
            AccessoirB.SetItem(Character.Accessoir2, TextManager);
        }
        else
        {
            if (AccessoirB != null)
            {
                AccessoirB.SetNullItem();
            }
        }
    }

    public void PublicUpdateUI()
    {
        // Skipped while the window or any parent is inactive; SetCharacter and handleEvent redraw
        // without this check.
        if (this.gameObject.activeInHierarchy)
        {
            UpdateUI();
        }
    }



    public void UnEquipAccessoirA()
    {
        Character.UnEquipAccessoirA();
        AccessoirA.RemoveItem();
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
    }

    public void UnEquipAccessoirB()
    {
        Character.UnEquipAccessoirB();
        AccessoirB.RemoveItem();
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
    }

    public void EquipAccessoirA(BaseAccessoir accessoir, ItemStack itemStack)
    {
        Character.EquipAccessoirA(accessoir, itemStack);
        AccessoirA.SetItem(accessoir, TextManager);
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
    }

    public void EquipAccessoirB(BaseAccessoir accessoir, ItemStack itemStack)
    {
        Character.EquipAccessoirB(accessoir, itemStack);
        AccessoirB.SetItem(accessoir, TextManager);
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
    }

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        // Any other event type is ignored.
        if (eventType == Event.EventTypes.UPDATE_UI)
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// The same redraw as PublicUpdateUI but without its active-in-hierarchy check.
    /// </summary>
    public void UpdateUIAfterSwap()
    {
        UpdateUI();
    }

    public void OnSelect()
    {
        // Shows the controller highlight frame; UnSelect and a controller disconnect hide it
        // again.
        ControllerHighlight.SetActive(true);
    }

    public void OnPress()
    {
        // Pressing the window hands input over to ControllerInputWindow.
        ControllerInputWindow.StartControllerInput();
    }

    public void OnControllerStateChanged(bool connected)
    {
        if (!connected)
        {
            ControllerHighlight.SetActive(false);
        }
    }

    public void UnSelect()
    {
        ControllerHighlight.SetActive(false);
    }

    public bool CanBeSelected()
    {
        return true;
    }

    /// <summary>
    /// Moves, the north and west buttons and controller tooltips do nothing for this window.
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

    public void OnButtonNorth()
    {
    }


    public void OnButtonWest()
    {
    }

    public void ShowTooltipController()
    {
    }

    public bool HasTooltip()
    {
        // No tooltip, which matches the empty ShowTooltipController.
        return false;
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        OnSelect();
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // A controller press plays the click sound before delegating; the parameterless OnPress
        // plays none.
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        OnPress();
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        UnSelect();
    }

    public void OnControllerSelect(EquipmentSlotUI equipmentSlotUI)
    {
    }

    public List<ItemStack> GetItemStacks()
    {
        // A null Character counts as off-quest and gets the guild inventory. This uses the
        // Database from Init, with no lazy lookup.
        if (Character != null && Character.IsOnQuest())
        {
            return Database.PartyInventory.Items;
        }
        return Database.GuildInventory;
    }

    public void OnControllerSouthButton(EquipmentSlotUI equipmentSlotUI)
    {
        // Without an assigned ControllerEquipmentWindow the press does nothing, not even the click
        // sound.
        if (ControllerEquipmentWindow != null)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            // ACCESSOIR is the fallback for any slot type the switch does not list.
            BaseItem.ItemTypes itemType = BaseItem.ItemTypes.ACCESSOIR;
            switch (equipmentSlotUI.EquipmentSlotType)
            {
                case EquipmentSlotUI.EquipmentSlotTypes.ARMOR:
                    itemType = BaseItem.ItemTypes.ARMOR;
                    break;

                case EquipmentSlotUI.EquipmentSlotTypes.WEAPON:
                    itemType = BaseItem.ItemTypes.WEAPON;
                    break;

                case EquipmentSlotUI.EquipmentSlotTypes.ACCESSOIR_A:
                case EquipmentSlotUI.EquipmentSlotTypes.ACCESSOIR_B:
                    itemType = BaseItem.ItemTypes.ACCESSOIR;
                    break;

                // A character has no consumable slots (Character.EquipItemA/B keep nothing), so
                // like a drop onto ItemA or ItemB the picker keeps no consumable and stays empty.
                case EquipmentSlotUI.EquipmentSlotTypes.CONSUMABLE_A:
                case EquipmentSlotUI.EquipmentSlotTypes.CONSUMABLE_B:
                    itemType = BaseItem.ItemTypes.CONSUMABLE;
                    break;
            }

            // Example: if the inventory holds two weapons and a potion and the weapon slot is
            // pressed, only the two weapon stacks pass this filter, and the loop below keeps those
            // the character CanEquip.
            List<ItemStack> itemStacks = GetItemStacks().Where(stack => stack.BaseItem.GetItemType() == itemType).ToList();

            List<ItemStack> equipmentItemStacks = new();
            foreach (var itemStack in itemStacks)
            {
                if (itemStack.BaseItem.IsEquipment())
                {
                    // The cast relies on IsEquipment meaning the base item is a BaseEquipment;
                    // non-equipment stacks never reach it.
                    if ((itemStack.BaseItem as BaseEquipment).CanEquip(Character))
                    {
                        equipmentItemStacks.Add(itemStack);
                    }
                }
            }

            // The picker gets the slot type and the slot itself along with the filtered stacks and
            // the character.
            ControllerEquipmentWindow.InitWindow(equipmentItemStacks, Character, equipmentSlotUI.EquipmentSlotType, equipmentSlotUI);
        }
    }
}
