/*
 * An option row in a filter or sorting list that a gamepad can drive. Selecting the row shows a
 * highlight image. Pressing it flips the row's Toggle and plays the click sound. The overloads
 * that take a ControllerSelectable just forward to the versions without parameters. Directional
 * moves, face buttons and tooltips do nothing, and the row can always be selected. Init must run
 * before the ControllerSelectable can call back into it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class FilterControllerOptionLine : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    /// <summary>
    /// Neither this nor Value is read inside this class.
    /// </summary>
    public FilterOptionTypes FilterOptionType;
    public int Value;
    public Toggle Toggle;
    public Image HighlightImage;
    public ControllerSelectable ControllerSelectable;

    public enum FilterOptionTypes
    {
        FILTERTYPE,
        SORTINGTYPE,
        SORTINGDIRECTION,
    }

    public void Init()
    {
        ControllerSelectable.Init(this);
    }

    public void OnSelect()
    {
        HighlightImage.gameObject.SetActive(true);
    }

    public void OnPress()
    {
        // Setting isOn to a new value raises the Toggle's onValueChanged, so its listeners react
        // as if the row had been clicked.
        Toggle.isOn = !Toggle.isOn;
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
    }

    public void OnControllerStateChanged(bool connected)
    {
    }

    public void UnSelect()
    {
        HighlightImage.gameObject.SetActive(false);
    }

    public bool CanBeSelected()
    {
        return true;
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

    public void ShowTooltipController()
    {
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
