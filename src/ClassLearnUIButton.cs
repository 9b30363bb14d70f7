/*
 * Shows one class option in the class-teaching menu, with its name, low-res image and gold cost,
 * or a placeholder when no class is given. SetCharacterClass fills the button from the owning
 * training line and the hub's gold and decides whether it can be pressed. UpdateUI then turns the
 * Interactable and Selected flags into an image tint and material. A left click or controller
 * press previews the class on the training line and reports the button to TeachClassGroupUI, and a
 * right click opens the class details view. Init must run before SetCharacterClass, because the
 * latter reaches the hub manager through the stored group.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.InputSystem;

public class ClassLearnUIButton : TooltipHandler, IPointerClickHandler, ControllerSelectable.IControllerSelectableHandler {

    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightObject;

    public GameObject UnknownClassObject;
    public GameObject TargetObject;

    public ClassTrainingLineUI ClassTrainingLineUI;
    public CharacterClass CharacterClass;

    public TextMeshProUGUI ClassLabelText;
    public Image ClassImage;
    public TextMeshProUGUI CostText;
    public CharacterClassDetailsUI ClassOverviewUI;

    public AudioClipScript AudioClipScript;

    /// <summary>
    /// Interactable controls hover tint and presses, and Selected marks the button the group has
    /// chosen. Together they pick one of three looks in UpdateUI.
    /// </summary>
    private bool Interactable = false;
    private bool Selected = false;

    public Material GreyMaterial;

    private TeachClassGroupUI TeachClassGroupUI;

    /// <summary>
    /// Stores the owning group and registers this button as the controller handler. It must come
    /// before SetCharacterClass and ShowTooltip, which both reach the hub manager through the
    /// group.
    /// </summary>
    public void Init(TeachClassGroupUI teachClassGroupUI) {
        TeachClassGroupUI = teachClassGroupUI;
        ControllerSelectable.Init(this);
    }

    public void SetCharacterClass(ClassTrainingLineUI classTrainingLineUI, CharacterClass characterClass, CharacterClassDetailsUI classOverviewUI) {
        // The target marker is hidden first so that a button reused for another class does not
        // keep an old marker. It is turned back on below only when the line's character targets
        // this class.
        TargetObject.SetActive(false);
        ClassOverviewUI = classOverviewUI;
        CharacterClass = characterClass;
        ClassTrainingLineUI = classTrainingLineUI;
        if (CharacterClass != null) {
            UnknownClassObject.SetActive(false);
            ClassLabelText.text = CharacterClass.GetClassName(TeachClassGroupUI.HubManager.TextManager);
            ClassImage.sprite = CharacterClass.ClassImageLowRes;
            int classLearnCost = TeachClassGroupUI.HubManager.GetClassLearnCost(characterClass);
            CostText.text = classLearnCost.ToString();
            CostText.gameObject.SetActive(true);
            // The cost shows red only when it exceeds current gold. Equal gold counts as
            // affordable, so a cost of 100 with 100 gold stays white.
            if (classLearnCost > TeachClassGroupUI.HubManager.GetGold()) {
                CostText.color = Color.red;
            }
            else {
                CostText.color = Color.white;
            }
            if (ClassTrainingLineUI.Character != null) {
                if (ClassTrainingLineUI.Character.TargetClass == this.CharacterClass) {
                    TargetObject.SetActive(true);
                }
                // The button can be pressed only if the character can retrain to this class and
                // gold covers the cost, using the same less-or-equal test as the colour above.
                Interactable = ClassTrainingLineUI.Character.CanRetrainToClass(characterClass) && TeachClassGroupUI.HubManager.GetClassLearnCost(characterClass) <= TeachClassGroupUI.HubManager.GetGold();
            }
        }
        else {
            // A null class shows the unknown placeholder, hides the cost and can never be pressed.
            UnknownClassObject.SetActive(true);
            ClassLabelText.text = "???????";
            CostText.gameObject.SetActive(false);
            Interactable = false;
        }

        UpdateUI();
    }

    public override void ShowTooltip() {
        if (CharacterClass != null) {
            // The tooltip is given the character of the group's currently selected line, not this
            // button's stored line.
            ToolTip.ShowClassTooltip(CharacterClass, TeachClassGroupUI.CurrentSelectedLine.Character, TeachClassGroupUI.HubManager.TextManager);
        }
    }

    /// <summary>
    /// Selecting clears Interactable so the chosen button cannot be pressed again. UpdateUI then
    /// draws it plain white without the grey material.
    /// </summary>
    public void OnSelect() {
        Selected = true;
        Interactable = false;
        UpdateUI();
    }

    public void Unselect() {
        Selected = false;
        Interactable = true;
        UpdateUI();
    }

    public override void CustomOnPointerEnter() {
        base.CustomOnPointerEnter();
        if (Interactable) {
            AudioClipScript.GlobalSoundManager.PlayHoverOverSound();
            // Hover brightens the tint from 0.5 to 0.8 grey, and exit restores 0.5. A button that
            // cannot be pressed keeps its look.
            ClassImage.color = new Color(0.8f, 0.8f, 0.8f);
        }
    }

    public override void CustomOnPointerExit() {
        base.CustomOnPointerExit();
        if (Interactable) {
            ClassImage.color = new Color(0.5f, 0.5f, 0.5f);
        }
    }

    /// <summary>
    /// There are three looks. Interactable and unselected gives 0.5 grey with no material.
    /// Selected, whatever Interactable is, gives plain white with no material. Neither gives 0.5
    /// grey with GreyMaterial.
    /// </summary>
    public void UpdateUI() {
        if (Interactable) {
            ClassImage.material = null;
            if (!Selected) {
                ClassImage.color = new Color(0.5f, 0.5f, 0.5f);
            }
            else {
                ClassImage.color = Color.white;
            }
        }
        else {
            if (!Selected) {
                ClassImage.color = new Color(0.5f, 0.5f, 0.5f);
                ClassImage.material = GreyMaterial;
            } else {
                ClassImage.material = null;
                ClassImage.color = Color.white;
            }
        }
    }

    public void OnPress() {
        // OnPress is used by both left click and controller press, so this check covers both
        // paths.
        if (Interactable) {
            AudioClipScript.PlaySound();
            ResetTooltip();
            ClassTrainingLineUI.PreviewCharacterClass(CharacterClass);
            TeachClassGroupUI.OnClassSelected(this);
        }
    }

    public void OnPointerClick(PointerEventData eventData) {
        // A right click opens the details only for a known class. A left click goes through
        // OnPress, which makes its own Interactable check. The tooltip is reset after every click.
        if (eventData.button == PointerEventData.InputButton.Right && CharacterClass != null) {
            ClassOverviewUI.Init(CharacterClass, null, TeachClassGroupUI.HubManager.TextManager);
        } else if (eventData.button == PointerEventData.InputButton.Left) {
            OnPress();
        }
        ResetTooltip();
    }

    public void OnSelect(ControllerSelectable controllerSelectable) {
        ControllerHighlightObject.SetActive(true);
    }

    public void OnPress(ControllerSelectable controllerSelectable) {
        OnPress();
    }

    public void OnControllerStateChanged(bool connected) {
        ControllerHighlightObject.SetActive(false);
    }

    public void UnSelect(ControllerSelectable controllerSelectable) {
        ControllerHighlightObject.SetActive(false);
    }

    public bool CanBeSelected() {
        return true;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable) { }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable) { }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable) { }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable) { }

    public void OnButtonNorth() { }

    public void OnButtonWest() { }

    public bool HasTooltip() {
        return CharacterClass != null;
    }

    public void ShowTooltipController() {
        if(CharacterClass != null) {
            // Anchors the tooltip to this button's transform for controller use before showing it.
            ToolTip.ControllerPosition = transform;
            ShowTooltip();
        }
    }

}
