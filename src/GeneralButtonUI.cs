/*
 * Adds hover, click and controller-selection feedback to a Unity Button. STANDARD buttons get
 * tweened scale, frame color, an optional highlight image and text fade on pointer enter and exit,
 * and dim to half alpha while not interactable; SIMPLIFIED buttons skip those visuals but can
 * still play the hover sound. Controller input arrives through ControllerSelectable calling
 * OnSelect, UnSelect and OnPress, which reuse the pointer handlers so mouse and controller look
 * the same. KeepHighlightImage, set on controller select and cleared on unselect or disable, stops
 * ResetButton from hiding the highlight image.
 */
using MyBox;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class GeneralButtonUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ControllerSelectable.IControllerSelectableHandler
{
    public ButtonTypes ButtonType;
    public GlobalSoundManager GlobalSoundManager;
    public bool HasHoverSound = false;
    public AudioClip SpecialClickSound;

    /// <summary>
    /// MyBox ConditionalField shows these fields in the inspector only when ButtonType is STANDARD.
    /// </summary>
    [ConditionalField(nameof(ButtonType), false, ButtonTypes.STANDARD)]
    public TextMeshProUGUI ButtonText;

    public Button Button;
    [ConditionalField(nameof(ButtonType), false, ButtonTypes.STANDARD)]
    public Image FrameImage;
    [ConditionalField(nameof(ButtonType), false, ButtonTypes.STANDARD)]
    public Color HighlightColor;
    [ConditionalField(nameof(ButtonType), false, ButtonTypes.STANDARD)]
    public GameObject ScaleTarget;
    [ConditionalField(nameof(ButtonType), false, ButtonTypes.STANDARD)]
    public GameObject HighlightImage;
    [ConditionalField(nameof(ButtonType), false, ButtonTypes.STANDARD)]
    public bool DoNotScale = false;
    [ConditionalField(nameof(ButtonType), false, ButtonTypes.STANDARD)]
    public bool PunchOnClick;
    [ConditionalField(nameof(ButtonType), false, ButtonTypes.STANDARD)]
    public CanvasGroup CanvasGroup;
    [ConditionalField(nameof(ButtonType), false, ButtonTypes.STANDARD)]
    public bool FadeButtonText = false;

    /// <summary>
    /// Set by the pointer handlers, which controller select and unselect also call with a null
    /// event.
    /// </summary>
    private bool MouseOver;
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlight;
    public SimpleTooltipUI SimpleTooltipUI;
    /// <summary>
    /// When true, selecting with the controller also clicks, and OnPress then does nothing, so one
    /// selection never clicks twice.
    /// </summary>
    public bool ControllerSelectIsAlsoPress = false;
    /// <summary>
    /// Allows controller selection and hover feedback even while the Button is not interactable or
    /// the object is inactive.
    /// </summary>
    public bool ControllerAlwaysSelectable = false;

    public bool SetTextDarkOnSelect = false;
    public Material NormalTextMaterial;
    private Material OriginalMaterial;
    /// <summary>
    /// Restored on controller unselect when SetTextDarkOnSelect is on; it comes from the inspector,
    /// not from the text's color.
    /// </summary>
    public Color OriginalColor;
    private bool KeepHighlightImage;

    private void Awake()
    {
        InitControllerSelectable();
        // Cached here; PlayClickSound fetches it again if it is still null.
        GlobalSoundManager = UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager();
    }

    public void InitControllerSelectable()
    {
        if (this.ControllerSelectable != null)
        {
            this.ControllerSelectable.Init(this);
        }
    }

    public void PlayClickSound()
    {
        if (GlobalSoundManager == null)
        {
            GlobalSoundManager = UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager();
        }

        if (SpecialClickSound != null)
        {
            GlobalSoundManager.PlayEffectSound(SpecialClickSound);
        }
        else
        {
            GlobalSoundManager.PlayButtonClickedSound();
        }
    }

    public void SetButtonText(string text)
    {
        ButtonText.text = text;
    }

    public void OnEnable()
    {
        // Each enable starts from unhovered scale, white frame and hidden fade text.
        ResetButton();
    }

    public void OnDisable()
    {
        // Lets the next ResetButton hide the highlight image even if the button was
        // controller-selected when disabled.
        KeepHighlightImage = false;
    }

    private void Update()
    {
        if (ButtonType == ButtonTypes.STANDARD)
        {
            if (CanvasGroup != null)
            {
                // Interactable buttons are forced to full alpha; non-interactable ones drop to 0.5
                // only from exactly 1.
                if (Button.interactable && CanvasGroup.alpha < 1)
                {
                    CanvasGroup.alpha = 1;
                }
                else if (!Button.interactable && CanvasGroup.alpha == 1)
                {
                    CanvasGroup.alpha = 0.5f;
                }
            }
        }
    }

    public void RemoveFocus()
    {
        StartCoroutine(RemoveFocusCoroutine());
    }

    /// <summary>
    /// Turns the Button off until the next fixed-update step, then back on; as a coroutine it needs
    /// this object to be active.
    /// </summary>
    public IEnumerator RemoveFocusCoroutine()
    {
        Button.enabled = false;
        yield return new WaitForFixedUpdate();
        Button.enabled = true;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseOver = true;
        // Hover feedback needs an interactable Button unless ControllerAlwaysSelectable is set;
        // MouseOver is recorded either way.
        if (Button.interactable || ControllerAlwaysSelectable == true)
        {
            if (ButtonType == ButtonTypes.STANDARD)
            {
                if (DoNotScale == false)
                {
                    // The text-fade tweens are also attached to ScaleTarget, so this cancel stops
                    // them too before the new scale tween starts.
                    LeanTween.cancel(ScaleTarget);
                    LeanTween.scale(ScaleTarget, new Vector3(1.1f, 1.1f, 1.1f), 0.1f);
                }
                if (FadeButtonText && ButtonText != null)
                {
                    LeanTween.value(ScaleTarget, ButtonText.alpha, 1f, 0.1f).setOnUpdate((float value) =>
                    {
                        ButtonText.alpha = value;
                    });
                }


                if (HighlightImage != null)
                {
                    HighlightImage.SetActive(true);
                }

                // FrameImage and ScaleTarget must be assigned on STANDARD buttons; the enter, exit
                // and reset paths all use them.
                FrameImage.color = HighlightColor;

            }
            if (HasHoverSound)
            {
                GlobalSoundManager.PlayHoverOverSound();
            }
        }
    }

    public void ResetButton()
    {
        if (ButtonType == ButtonTypes.STANDARD)
        {
            // Resets instantly rather than tweening: running tweens are cancelled first so none
            // overwrite the values set next.
            LeanTween.cancel(ScaleTarget);
            FrameImage.color = Color.white;
            ScaleTarget.transform.localScale = Vector3.one;

            if (FadeButtonText && ButtonText != null)
            {
                ButtonText.alpha = 0f;
            }

            // A controller-selected button keeps its highlight image through a reset.
            if (HighlightImage != null && !KeepHighlightImage)
            {
                HighlightImage.SetActive(false);
            }
        }
    }

    public bool IsMouseOver()
    {
        return MouseOver;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Unlike enter, exit visuals run even when the Button is not interactable, so a button
        // disabled while hovered still returns to normal.
        MouseOver = false;
        if (ButtonType == ButtonTypes.STANDARD)
        {
            if (DoNotScale == false)
            {
                LeanTween.cancel(ScaleTarget);
                LeanTween.scale(ScaleTarget, Vector3.one, 0.1f);
            }
            if (FadeButtonText && ButtonText != null)
            {

                LeanTween.value(ScaleTarget, ButtonText.alpha, 0f, 0.1f).setOnUpdate((float value) =>
                {
                    ButtonText.alpha = value;
                });
            }

            if (HighlightImage != null)
            {
                HighlightImage.SetActive(false);
            }


            FrameImage.color = Color.white;
        }

    }

    private void OnDestroy()
    {
        UtilityClass.NullifyAllReferences(this);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (ButtonType == ButtonTypes.STANDARD)
        {
            if (Button.interactable && PunchOnClick)
            {
                // Punches the whole GameObject rather than ScaleTarget, so hover cancels on
                // ScaleTarget leave it running unless ScaleTarget is this same object.
                LeanTween.scale(this.gameObject, new Vector3(1.1f, 1.1f, 1.1f), 0.1f).setEasePunch();
            }
        }

    }

    /// <summary>
    /// Controller selection mimics a hover: it drives the Button's own pointer-enter state and this
    /// component's visuals with a null event, since no pointer is involved.
    /// </summary>
    public void OnSelect()
    {
        if (ControllerHighlight != null)
        {
            ControllerHighlight.SetActive(true);
        }
        KeepHighlightImage = true;

        Button.OnPointerEnter(null);
        OnPointerEnter(null);
        if (ControllerSelectIsAlsoPress == true)
        {
            OnPointerClick(null);
            // The Button gets no real click on this path, so its onClick is invoked directly.
            Button.onClick.Invoke();
        }
    }

    public void OnPress()
    {
        // Disabled buttons ignore a controller press, and select-as-press buttons already clicked
        // on selection.
        if (ControllerSelectIsAlsoPress == false && Button.interactable == true)
        {
            OnPointerClick(null);
            Button.onClick.Invoke();
        }
    }

    public void OnControllerStateChanged(bool connected)
    {
        // Losing the controller removes the controller highlight and hover visuals.
        if (connected == false)
        {
            UnSelect();
        }
    }

    public void UnSelect()
    {
        if (ControllerHighlight != null)
        {
            ControllerHighlight.SetActive(false);
        }
        KeepHighlightImage = false;
        Button.OnPointerExit(null);
        OnPointerExit(null);
    }

    public bool CanBeSelected()
    {
        if (ControllerAlwaysSelectable == true)
        {
            return true;
        }
        return Button.interactable && gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Directional moves and face buttons do nothing for this button.
    /// </summary>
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
        if (this.SimpleTooltipUI != null)
        {
            // Anchors the tooltip to this button's transform before showing it.
            this.SimpleTooltipUI.ToolTip.ControllerPosition = this.transform;
            this.SimpleTooltipUI.ShowTooltip();
        }
    }

    public bool HasTooltip()
    {
        return this.SimpleTooltipUI != null;
    }

    /// <summary>
    /// Overload called by ControllerSelectable; after the shared select logic it can darken the
    /// text to (0.25, 0.2, 0.15) and swap in NormalTextMaterial, saving the previous material for
    /// UnSelect.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        OnSelect();
        if (SetTextDarkOnSelect && ButtonText != null)
        {
            ButtonText.color = new Color(.25f, .2f, .15f);
            if (NormalTextMaterial != null)
            {
                OriginalMaterial = ButtonText.fontSharedMaterial;
                ButtonText.fontSharedMaterial = NormalTextMaterial;
                // Slot 0 of fontSharedMaterials is also written; any exception there is swallowed,
                // leaving the material swap above in place.
                try
                {
                    ButtonText.fontSharedMaterials[0] = NormalTextMaterial;
                }
                catch (Exception)
                {
                }
            }
        }
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        OnPress();
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        UnSelect();
        if (SetTextDarkOnSelect && ButtonText != null)
        {
            ButtonText.color = OriginalColor;
            // The color is always restored, but the material only when an earlier select saved
            // one.
            if (OriginalMaterial != null)
            {
                ButtonText.fontSharedMaterial = OriginalMaterial;
                try
                {
                    ButtonText.fontSharedMaterials[0] = OriginalMaterial;
                }
                catch (Exception)
                {
                }
            }
        }
    }

    public enum ButtonTypes
    {
        STANDARD,
        SIMPLIFIED
    }
}
