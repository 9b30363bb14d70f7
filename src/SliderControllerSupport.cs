/*
 * Lets a gamepad drive a UI slider. Awake passes this component to its ControllerSelectable as the
 * handler. Left and right moves step the slider value and clamp it to the slider's range.
 * Selection shows or hides a highlight image, and a tooltip is shown only when one is assigned.
 * The up, down, press, north, west and controller-state callbacks do nothing.
 */
using MyBox;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class SliderControllerSupport : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public Slider Slider;
    public Image HighlightImage;
    /// <summary>
    /// Amount added or removed per move; a value of zero or less, or a whole-number slider, falls
    /// back to a step of 1.
    /// </summary>
    public float StepValue;
    public ControllerSelectable ControllerSelectable;
    public SimpleTooltipUI SimpleTooltipUI;

    void Awake()
    {
        // ControllerSelectable must be assigned before Awake runs; it gets this component as its
        // handler.
        ControllerSelectable.Init(this);
    }

    public bool CanBeSelected()
    {
        // The slider is refused for controller selection while it is not interactable.
        return Slider.interactable;
    }

    public void OnControllerStateChanged(bool connected)
    {
        
    }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        float stepValue = StepValue;
        // Example: StepValue 0.25 on a whole-number slider still moves by 1, so each press changes
        // the value by one unit.
        if (stepValue <= 0 || Slider.wholeNumbers) {
            stepValue = 1;
        }
        // Clamps instead of overshooting: value 0.3, min 0 and step 0.5 land on 0, not -0.2.
        if (Slider.value - stepValue < Slider.minValue) {
            Slider.value = Slider.minValue;
        }
        else {
            Slider.value -= stepValue;
        }
    }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        float stepValue = StepValue;
        if (stepValue <= 0 || Slider.wholeNumbers) {
            stepValue = 1;
        }
        // Mirrors the left move: value 9.8, max 10 and step 0.5 land on 10.
        if (Slider.value + stepValue > Slider.maxValue) {
            Slider.value = Slider.maxValue;
        }
        else {
            Slider.value += stepValue;
        }
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnPress()
    {
        
    }

    public void OnSelect()
    {
        HighlightImage.gameObject.SetActive(true);
    }

    public void UnSelect()
    {
        HighlightImage.gameObject.SetActive(false);
    }

    public void OnButtonNorth()
    {
    }

    public void OnButtonWest()
    {
    }

    public void ShowTooltipController()
    {
        if (SimpleTooltipUI != null) {
            // The tooltip is anchored to the tooltip's own transform before it is shown.
            SimpleTooltipUI.ToolTip.ControllerPosition = SimpleTooltipUI.transform;
            SimpleTooltipUI.ShowTooltip();
        }
    }

    public bool HasTooltip() {
        return SimpleTooltipUI != null;
    }

    /// <summary>
    /// These overloads ignore the passed selectable and forward to the parameterless versions.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable) {
        OnSelect();
    }

    public void OnPress(ControllerSelectable controllerSelectable) {
        OnPress();
    }

    public void UnSelect(ControllerSelectable controllerSelectable) {
        UnSelect();
    }
}
