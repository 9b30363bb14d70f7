/*
 * Represents one class template in the scouting class selection. It shows the class name and
 * image, keeps them grey until hovered or focused by a controller, shows a class tooltip, and
 * reports the chosen template to RecruitmentWindowUI. Controller focus and unfocus reuse the
 * pointer enter and exit code, so both inputs look the same.
 */
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine;
using static ControllerSelectable;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ClassTemplateUI : TooltipHandler, IPointerClickHandler, IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public CharacterTemplate CharacterTemplate;
    public RecruitmentWindowUI RecruitmentWindowUI;
    public TextMeshProUGUI ClassLabelText;
    public Image ClassImage;
    public Image LabelImage;
    public Color LabelImageHighlightColor;
    public CharacterClassDetailsUI ClassOverviewUI;
    public AudioClipScript AudioClipScript;
    public Material GreyMaterial;
    TextManager TextManager;

    public void Init(RecruitmentWindowUI recruitmentWindowUI, TextManager textManager)
    {
        ControllerSelectable.Init(this);
        RecruitmentWindowUI = recruitmentWindowUI ;
        TextManager = textManager;
        ClassLabelText.text = CharacterTemplate.CharacterClass.GetClassName(textManager);
        this.ClassImage.sprite = CharacterTemplate.CharacterClass.ClassImage;

        // Both images start with GreyMaterial and the label in white, the same state that
        // CustomOnPointerExit restores.
        ClassImage.material = GreyMaterial;
        LabelImage.color = Color.white;
        LabelImage.material = GreyMaterial;
    }

    public override void ShowTooltip()
    {
        ToolTip.ShowClassTooltip(CharacterTemplate.CharacterClass, null, TextManager);
    }

    public override void CustomOnPointerEnter()
    {
        base.CustomOnPointerEnter();

        // Clearing the materials removes the grey look while hovered, and the label takes the
        // highlight colour.
        ClassImage.material=null;
        LabelImage.material = null;
        LabelImage.color = LabelImageHighlightColor;
        AudioClipScript.GlobalSoundManager.PlayHoverOverSound();
    }

    public override void CustomOnPointerExit()
    {
        base.CustomOnPointerExit();
        LabelImage.material = ClassImage.material = GreyMaterial;
        LabelImage.color = Color.white;
    }

    /// <summary>
    /// Plays the click sound and clears the tooltip, then hands this template to the window, which
    /// hides the class selection and draws a random character from it.
    /// </summary>
    public void OnPress()
    {
        AudioClipScript.PlaySound();
        ResetTooltip();
        RecruitmentWindowUI.OnSelectClassTemplate(this);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A right click opens the class details view instead of choosing the class; the tooltip is
        // reset after either button.
        if(eventData.button== PointerEventData.InputButton.Right)
        {
            ClassOverviewUI.Init(CharacterTemplate.CharacterClass, null, TextManager);
        }
        else if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnPress();
        }
        ResetTooltip();
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        CustomOnPointerEnter();
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        OnPress();
    }

    public void OnControllerStateChanged(bool connected)
    { }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        CustomOnPointerExit();
    }

    public bool CanBeSelected()
    {
        return true;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    { }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    { }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    { }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    { }

    public void OnButtonNorth()
    { }

    public void OnButtonWest()
    { }

    public bool HasTooltip()
    {
        return true;
    }

    public void ShowTooltipController()
    {

        // Sets this element's transform as the controller anchor before showing the tooltip, so
        // the tooltip is placed by the focused element.
        ToolTip.ControllerPosition = transform;
        ShowTooltip();
    }
}
