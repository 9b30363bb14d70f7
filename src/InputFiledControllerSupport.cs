/*
 * Lets a gamepad open a TMP input field. A press asks the ControllerInputManager to open a
 * Steamworks floating gamepad text input over the field, in single-line or multi-line mode. It
 * then plays the click sound, focuses the field and hides the controller highlight. Selecting the
 * field only switches the highlight on or off. Movement, face buttons and tooltips are ignored.
 */
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputFiledControllerSupport : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;
    public TMP_InputField InputField;
    /// <summary>
    /// When set, the floating keyboard opens in multi-line mode instead of single-line mode.
    /// </summary>
    public bool MultilineField;

    private void Awake()
    {
        ControllerSelectable.Init(this);
    }

    public bool CanBeSelected()
    {
        return true;
    }

    public bool HasTooltip()
    {
        return false;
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
        // Without a RectTransform the field's size is unknown. The floating keyboard step is
        // skipped, but the field is still activated below.
        RectTransform rectTransform = InputField.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            EFloatingGamepadTextInputMode eFloatingGamepadTextInputMode = EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeSingleLine;
            if (MultilineField)
            {
                eFloatingGamepadTextInputMode = EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeMultipleLines;
            }
            // The position is the field's world position and the size is its rect, both rounded to
            // whole numbers; x 412.6 becomes 413.
            ControllerSelectable.ControllerInputManager.OnTextInputfieldActivated(eFloatingGamepadTextInputMode, Mathf.RoundToInt(InputField.transform.position.x), Mathf.RoundToInt(InputField.transform.position.y), Mathf.RoundToInt(rectTransform.rect.width), Mathf.RoundToInt(rectTransform.rect.height));
        }

        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        InputField.ActivateInputField();
        ControllerHighlightImage.SetActive(false);
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
    }

    public void ShowTooltipController()
    {
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }
}
