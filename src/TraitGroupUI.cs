/*
 * Makes a group of traits selectable as one controller target. Selecting it toggles the
 * ControllerHighlight object, and pressing plays the click sound and starts controller input
 * inside the group's ControllerInputWindow. It registers with its ControllerSelectable in Awake,
 * and Init repeats that registration. The handler overloads that take a ControllerSelectable
 * forward to the parameterless versions. Movement, face-button and tooltip handlers do nothing,
 * and HasTooltip reports false.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class TraitGroupUI : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public ControllerInputWindow ControllerInputWindow;
    public ControllerScrollviewSupport ControllerScrollviewSupport;

    public GameObject ControllerHighlight;

    private void Awake()
    {
        ControllerSelectable.Init(this);
    }
    public bool CanBeSelected()
    {
        return true;
    }

    public void Init()
    {
        ControllerSelectable.Init(this);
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
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        // Pressing hands navigation over to the group's own input window.
        ControllerInputWindow.StartControllerInput();
    }

    //Selectable Comps
    public void OnSelect()
    {
        ControllerHighlight.SetActive(true);
    }

    public void ShowTooltipController()
    {
    }

    public void UnSelect()
    {
        ControllerHighlight.SetActive(false);
    }

    public bool HasTooltip()
    {
        return false;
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
