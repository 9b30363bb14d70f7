/*
 * Lets a Unity UI Toggle be used through a controller: on Awake it hands itself to its
 * ControllerSelectable, which then calls back into these handler methods. Only selection
 * eligibility, pressing and the tooltip do anything. A press flips the toggle, and the tooltip is
 * anchored at this object's transform instead of the mouse. The overloads that take a
 * ControllerSelectable ignore it and forward to the parameterless versions.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class ToggleControllerSupport : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public Toggle Toggle;
    public ControllerSelectable ControllerSelectable;
    public SimpleTooltipUI SimpleTooltipUI;


    private void Awake()
    {
        // ControllerSelectable must be assigned in the inspector, because Awake dereferences it to
        // register this component as its handler.
        ControllerSelectable.Init(this);
    }

    public bool CanBeSelected()
    {
        // A toggle that is not interactable cannot be reached by controller selection.
        return Toggle.interactable;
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
        // Setting isOn through the property goes through the Toggle's normal value change, so its
        // onValueChanged listeners fire as they would for a click.
        Toggle.isOn = !Toggle.isOn;
    }

    public void OnSelect()
    {
    }

    public void UnSelect()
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
        if (SimpleTooltipUI != null)
        {
            // The ToolTip layout reads ControllerPosition while a controller is connected, so it
            // has to be set before ShowTooltip for the tooltip to sit at this toggle rather than
            // at the screen origin.
            SimpleTooltipUI.ToolTip.ControllerPosition = transform;
            SimpleTooltipUI.ShowTooltip();
        }
    }

    public bool HasTooltip()
    {
        // Lets the controller code ask whether a tooltip exists before calling
        // ShowTooltipController, which does nothing without one.
        return SimpleTooltipUI!=null;
    }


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
