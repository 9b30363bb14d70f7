/*
 * Lets a controller drive a TMP dropdown through the ControllerSelectable handler interface. Left
 * and right step through the options with wraparound, and the other handler methods do nothing.
 * The component registers itself with ControllerSelectable in Awake. It syncs to the controller
 * connection state on enable and on every reported state change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class DropdownControllerSupport : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public TMP_Dropdown DropDown;
    public GameObject ControllerObject;
    public ControllerSelectable ControllerSelectable;
    private void Awake()
    {
        ControllerSelectable.Init(this);
    }

    public bool CanBeSelected()
    {
        // The dropdown can be selected only while it is interactable.
        return DropDown.interactable;
    }

    private void OnEnable()
    {
        UpdateState(ControllerSelectable.ControllerInputManager.GetConnectState());
    }

    /// <summary>
    /// When a controller is connected, the controller object is shown and the caption's left offset
    /// moves from 5 to 18.
    /// </summary>
    private void UpdateState(bool connected)
    {
        ControllerObject.SetActive(connected);
        if (connected)
        {
            DropDown.captionText.rectTransform.offsetMin = new Vector2(18, 3);
        }
        else
        {

            DropDown.captionText.rectTransform.offsetMin = new Vector2(5, 3);
        }
    }

    #region IControllerSelectableHandler

    public void OnControllerStateChanged(bool connected)
    {
        UpdateState(connected);
    }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        // With 3 options, value 0 steps left to 2.
        int nextValue = DropDown.value - 1;
        if(nextValue < 0)
        {
            // Go to last index if first index is rehit
            nextValue = DropDown.options.Count - 1;
        }
        DropDown.value = nextValue;
    }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        // With 3 options, value 2 steps right to 0.
        int nextValue = DropDown.value + 1;
        if (nextValue >= DropDown.options.Count)
        {
            // Go to first index if last index is rehit
            nextValue = 0;
        }
        DropDown.value = nextValue;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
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
        return false;
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {

    }
    public void OnPress(ControllerSelectable controllerSelectable)
    {

    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {

    }

    #endregion
}
