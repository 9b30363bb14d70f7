/*
 * One item row in the controller equipment list. It is a pooled slot that
 * ControllerEquipmentWindow fills through SetItem from its SetItems. Its ControllerSelectable
 * callbacks highlight the row, show the item tooltip, or equip the item shown. Init must run
 * before SetItem, because SetItem passes the stored TextManager on to ItemUI.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ControllerEquipmentLineUI : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public ItemUI ItemUI;
    public GameObject ControllerHighlightObject;
    public ControllerSelectable ControllerSelectable;
    private Character Character;
    private TextManager TextManager;
    public ControllerEquipmentWindow ControllerEquipmentWindow;

    public void Init(TextManager textManager)
    {
        ControllerSelectable.Init(this);
        TextManager = textManager;
    }

    public void SetItem(ItemStack itemStack, Character character, ControllerEquipmentWindow controllerEquipmentWindow)
    {
        // The window reference is replaced on every fill, so a press always goes to the window
        // that last filled this row.
        ControllerEquipmentWindow = controllerEquipmentWindow;
        ItemUI.SetItem(itemStack, null, character, TextManager);
        Character = character;
    }

    public bool CanBeSelected()
    {
        return true;
    }

    public bool HasTooltip()
    {
        return true;
    }

    public void OnButtonNorth()
    {
        
    }

    public void OnButtonWest()
    {
        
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

    public void OnPress()
    {
        // Sends the stack that ItemUI shows now, so the item equipped is the one from the latest
        // SetItem call.
        ControllerEquipmentWindow.OnEquipItem(ItemUI.ItemStack);
    }

    public void OnSelect()
    {
        ControllerHighlightObject.SetActive(true);
    }

    public void ShowTooltipController()
    {
        // ControllerPosition is set before ShowTooltip so that the tooltip is placed against this
        // row's item.
        ItemUI.ToolTip.ControllerPosition = ItemUI.transform;
        ItemUI.ShowTooltip();
    }

    public void UnSelect()
    {
        ControllerHighlightObject.SetActive(false);
    }

    /// <summary>
    /// These overloads serve the ControllerSelectable interface and only forward to the
    /// parameterless versions.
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
}
