/*
 * Shows one saved class loadout as up to four item icons (weapon, armor and two accessories), with
 * a button to load or save it and a clear button. It also answers controller input for that slot.
 * Press and clear actions go back to the owning EquipmentLoadoutsWindowUI, which does the saving,
 * loading and deleting. ControllerInit must run before controller navigation, because it registers
 * this object as the handler of its ControllerSelectable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class EquipmentLoadoutSlotUI : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public ItemUI WeaponSlot;
    public ItemUI ArmorSlot;
    public ItemUI AccesoirASlot;
    public ItemUI AccesoirBSlot;
    public EquipmentLoadoutsWindowUI EquipmentLoadoutsWindowUI;
    public int SlotNumber;
    public GeneralButtonUI Button;
    public Database.ClassLoadout ClassLoadout;
    public Button ClearButton;
    public ControllerSelectable ControllerSelectable;



    /// <summary>
    /// Controller selection follows the main button's interactable flag, which InitSlot sets.
    /// </summary>
    public bool CanBeSelected()
    {
        return this.Button.Button.interactable;
    }

    public bool HasTooltip()
    {
        return false;
    }

    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }

    /// <summary>
    /// A null loadout hides all four icons and disables clearing. Each piece that is present is
    /// wrapped in a new one-item ItemStack for display.
    /// </summary>
    public void InitSlot(Database.ClassLoadout classLoadout, bool savemode, Character character, TextManager textManager)
    {
        // Clearing is enabled only for a loadout that exists and is not empty.
        ClearButton.interactable = classLoadout!=null && classLoadout.IsEmpty()==false;
        ClassLoadout = classLoadout;
        WeaponSlot.gameObject.SetActive(classLoadout!=null && classLoadout.Weapon != null);
        // activeSelf reflects the flag just set, so a stack is built only for pieces that are
        // present, and classLoadout is known to be non-null inside this block.
        if (WeaponSlot.gameObject.activeSelf == true)
        {
            ItemStack weaponstack = (ItemStack)ScriptableObject.CreateInstance(typeof(ItemStack).ToString());
            weaponstack.InitItemStack(classLoadout.Weapon, 1);
            WeaponSlot.SetItem(weaponstack, null, null, textManager);
        }

        ArmorSlot.gameObject.SetActive(classLoadout != null && classLoadout.BaseArmor != null);
        if (ArmorSlot.gameObject.activeSelf == true)
        {
            ItemStack armorstack = (ItemStack)ScriptableObject.CreateInstance(typeof(ItemStack).ToString());
            armorstack.InitItemStack(classLoadout.BaseArmor, 1);
            ArmorSlot.SetItem(armorstack, null, null, textManager);
        }

        AccesoirASlot.gameObject.SetActive(classLoadout != null && classLoadout.AccessoirA != null);
        if (AccesoirASlot.gameObject.activeSelf == true)
        {
            ItemStack accessoirstack = (ItemStack)ScriptableObject.CreateInstance(typeof(ItemStack).ToString());
            accessoirstack.InitItemStack(classLoadout.AccessoirA, 1);
            AccesoirASlot.SetItem(accessoirstack, null, null, textManager);
        }

        AccesoirBSlot.gameObject.SetActive(classLoadout != null && classLoadout.AccessoirB != null);
        if (AccesoirBSlot.gameObject.activeSelf == true)
        {
            ItemStack accessoirstack = (ItemStack)ScriptableObject.CreateInstance(typeof(ItemStack).ToString());
            accessoirstack.InitItemStack(classLoadout.AccessoirB, 1);
            AccesoirBSlot.SetItem(accessoirstack, null, null, textManager);
        }
        // In save mode the button stays clickable even for an empty slot, so any slot can be
        // written. In load mode only a non-null loadout can be pressed.
        Button.Button.interactable = true;

        if (savemode == false)
        {
            Button.Button.interactable = classLoadout != null ? true : false;
        }

    }

    public void OnButtonNorth()
    {

    }

    /// <summary>
    /// The controller's west button clears the slot, under the same condition that enables the
    /// clear button.
    /// </summary>
    public void OnButtonWest()
    {
        if (ClearButton.interactable == true)
        {
            OnClear();
        }

    }

    public void OnClear()
    {
        EquipmentLoadoutsWindowUI.ClearLoadout(this.SlotNumber);
    }

    public void OnControllerStateChanged(bool connected)
    {

    }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }
    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }
    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }
    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    /// <summary>
    /// Plays the click sound and forwards to the window only while the button is interactable.
    /// Controller presses take the same path.
    /// </summary>
    public void OnPress()
    {
        if (Button.Button.interactable == true)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();

            EquipmentLoadoutsWindowUI.OnSlotPressed(this);
        }
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        OnPress();
    }

    /// <summary>
    /// Tells the window which slot has focus, so its select and delete prompts match this slot's
    /// buttons.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        Button.OnSelect();
        EquipmentLoadoutsWindowUI.OnControllerButtonSelect(this);
    }

    public void ShowTooltipController()
    {
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        Button.UnSelect();
    }
}
