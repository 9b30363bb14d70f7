/*
 * Drives one numbered choice row in an event popup. SetEventDecision arms the row, sets its label
 * and binds a digit key. A mouse click, a controller press or releasing that key all lead to
 * HandleDecision. HandleDecision disarms the row, plays the click sound and blends the background
 * toward the selected colour. When the blend completes, it fades out the popup's decision group
 * and runs the decision at the same time. Pointer hover and controller selection each use their
 * own highlight object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EventDecisionUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;
    
    public EventDecision EventDecision;
    
    public EventPopup EventPopup;
    public TextMeshProUGUI DecisionText;
    
    public GameObject HighlightImage;

    public RectTransform RectTransform;
    public Image BackgroundImage;

    public AudioClipScript AudioClipScript;

    /// <summary>
    /// Starts false, and only SetEventDecision sets it to true, so the row ignores input until it
    /// is armed.
    /// </summary>
    private bool Interactable = false;
    
    /// <summary>
    /// Stays None for positions outside 0 to 9, so those rows get no digit shortcut.
    /// </summary>
    private KeyCode KeyCode = KeyCode.None;

    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }
    
    public void OnPointerClick(PointerEventData eventData)
    {
        if (Interactable)
        {
            HandleDecision();
        }
    }

    private void HandleDecision()
    {
        // Disarming first stops a second click or key release during the tween from starting the
        // decision again.
        Interactable = false;
        
        AudioClipScript.PlayClickSound();
        
        GlobalVariableTable GlobalVariableTable = GlobalVariableTable.GetInstance();
        // Per-channel difference used for linear interpolation. For example, with unselected red
        // 0.2 and selected red 0.6 the difference is 0.4, so at value 0.5 red is 0.2 + 0.2 = 0.4.
        Color difference = GlobalVariableTable.GenericLineSelectedColor - GlobalVariableTable.GenericLineUnselectedColor;
        
        // The value goes from 0 to 1 over 0.2 s, blending the background colour from the
        // unselected colour to the selected colour.
        LeanTween.value(0f, 1f, 0.2f).setOnUpdate((float value) =>
        {
            BackgroundImage.color = GlobalVariableTable.GenericLineUnselectedColor + difference * value;
        }).setOnComplete(() =>
        {
            // This fade and EventDecision.HandleDecision start together, so the decision runs
            // without waiting for the fade to finish.
            LeanTween.value(1f, 0f, 0.2f).setOnUpdate((float value) =>
            {
                EventPopup.DecisionCanvasGroup.alpha = value;
            });
            
            EventDecision.HandleDecision();
        });;
    }

    void Update()
    {
        // GetKeyUp is true only in the frame the key is released, so holding the key triggers
        // once.
        if (Interactable && Input.GetKeyUp(KeyCode))
        {
            HandleDecision();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        HighlightImage.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HighlightImage.SetActive(false);
    }

    public void SetEventDecision(EventDecision eventDecision, EventPopup eventPopup, int position)
    {
        Interactable = true;
        HighlightImage.SetActive(false);
        this.BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineUnselectedColor;
        
        this.EventDecision = eventDecision;
        this.EventPopup = eventPopup;

        // For example, position 2 gives the label "2." followed by the decision text.
        this.DecisionText.text = position + "." +  eventDecision.GetText();

        this.KeyCode = KeyCode.None;
        switch (position)
        {
            case 0:
                this.KeyCode = KeyCode.Alpha0;
                break;
            case 1:
                this.KeyCode = KeyCode.Alpha1;
                break;
            case 2:
                this.KeyCode = KeyCode.Alpha2;
                break;
            case 3:
                this.KeyCode = KeyCode.Alpha3;
                break;
            case 4:
                this.KeyCode = KeyCode.Alpha4;
                break;
            case 5:
                this.KeyCode = KeyCode.Alpha5;
                break;
            case 6:
                this.KeyCode = KeyCode.Alpha6;
                break;
            case 7:
                this.KeyCode = KeyCode.Alpha7;
                break;
            case 8:
                this.KeyCode = KeyCode.Alpha8;
                break;
            case 9:
                this.KeyCode = KeyCode.Alpha9;
                break;
            default:
                break;
        }
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        this.ControllerHighlightImage.SetActive(true);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // Null is passed because the click handler never reads the event data. The press still
        // goes through the Interactable check.
        OnPointerClick(null);
    }

    public void OnControllerStateChanged(bool connected)
    {
        
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        this.ControllerHighlightImage.SetActive(false);
    }

    #region Unused

    /// <summary>
    /// Returns true, so controller navigation can always land on this row.
    /// </summary>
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

    public bool HasTooltip()
    {
        return false;
    }

    public void ShowTooltipController()
    {
    }

    #endregion
}
