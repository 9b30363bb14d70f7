/*
 * Shows one custom image choice in the portrait picker. LoadImage loads a sprite from a file path,
 * then fades and scales the entry in from nothing. Selecting it, whether by click or by
 * controller, turns on the highlight, disables its own button and reports to the owning
 * CustomPortraitsWindow, which then calls Unselect on the previous choice.
 */
using static ControllerSelectable;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class CustomPortraitUI : MonoBehaviour, IControllerSelectableHandler
{
    public CanvasGroup CanvasGroup;
    public Image PortraitImage;
    public string FilePath;

    public Button Button;
    CustomPortraitsWindow CustomPortraitsWindow;
    public ControllerSelectable ControllerSelectable;

    public GameObject ControllerHighlightImage;

    private void Awake()
    {
        ControllerSelectable.Init(this);
    }
    /// <summary>
    /// Must run before OnSelect, because it stores the window that OnSelect reports to. Alpha and
    /// scale are set to zero before activation, so the 0.3 second tween grows the entry in from
    /// invisible.
    /// </summary>
    public void LoadImage(string filePath, CustomPortraitsWindow customPortraitsWindow)
    {
        CustomPortraitsWindow = customPortraitsWindow;
        FilePath = filePath;

        PortraitImage.sprite = UtilityClass.LoadSpriteFromFile(filePath);
        CanvasGroup.alpha = 0f;
        transform.localScale = Vector3.zero;
        gameObject.SetActive(true);

        LeanTween.value(0f, 1f, 0.3f).setOnUpdate((float value) =>
        {
            CanvasGroup.alpha = value;
            transform.localScale = Vector3.one * value;
        });
    }

    public void OnSelect()
    {
        ControllerHighlightImage.SetActive(true);
        // The button is disabled so the current choice can't be clicked again; Unselect re-enables
        // it.
        Button.interactable = false;
        CustomPortraitsWindow.OnCustomPortraitSelected(this);
    }

    public void Unselect()
    {
        ControllerHighlightImage.SetActive(false);
        Button.interactable = true;
    }

    #region Controllerinputs
    public void OnPress(ControllerSelectable controllerSelectable)
    {
        return;
    }

    public void OnControllerStateChanged(bool connected)
    {
        return;
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        OnSelect();
    }

    /// <summary>
    /// Leaving the entry by controller does nothing here, so the highlight stays on until the
    /// window calls Unselect.
    /// </summary>
    public void UnSelect(ControllerSelectable controllerSelectable)
    {
    }
    #endregion

    public bool CanBeSelected()
    {
        return true;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        return;
    }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        return;
    }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        return;
    }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        return;
    }

    public void OnButtonNorth()
    {
        return;
    }

    public void OnButtonWest()
    {
        return;
    }

    public bool HasTooltip()
    {
        return false;
    }

    public void ShowTooltipController()
    {
        return;
    }
}
