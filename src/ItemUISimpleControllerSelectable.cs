/*
 * Makes an item slot selectable by gamepad, with a highlight and a tooltip but no press action.
 * The tooltip is offered only while the slot is shown and holds an item stack.
 * ShowTooltipController anchors the tooltip at the slot's transform before showing it. The slot
 * registers itself with its ControllerSelectable in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class ItemUISimpleControllerSelectable : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;
    public ItemUI ItemUI;

    public bool CanBeSelected()
    {
        return true;
    }

    public bool HasTooltip()
    {
        // Returns false for a hidden slot or one with no ItemStack, so empty slots show no
        // tooltip.
        return ItemUI.gameObject.activeSelf && ItemUI.ItemStack != null;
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

    public void OnPress(ControllerSelectable controllerSelectable)
    {
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
    }

    public void ShowTooltipController()
    {
        // The anchor is set before ShowTooltip so the tooltip is placed at this slot rather than
        // at the mouse.
        ItemUI.ToolTip.ControllerPosition = ItemUI.transform;
        ItemUI.ShowTooltip();
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }

    private void Awake()
    {
        ControllerSelectable.Init(this);
    }
}
