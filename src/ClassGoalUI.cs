/*
 * One clickable class slot in the class-goal window, showing a class's name and icon for a given
 * character. A slot is interactable only when its class differs from the character's current
 * class, and the current class is drawn with the grey material. A left click or controller press
 * hands the slot to ClassGoalWindowUI.OnSelectClassLearnUIButton, which calls back OnMouseSelect
 * and Unselect to track the chosen slot. A right click or the north button opens the class
 * details. Controller focus is separate: OnSelect and UnSelect only toggle ControllerHighlight.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
public class ClassGoalUI : TooltipHandler, IPointerClickHandler, ControllerSelectable.IControllerSelectableHandler
{
    Character CharacterContext;
    public ControllerSelectable ControllerSelectable;
    public ClassGoalWindowUI ClassGoalWindowUI;
    public CharacterClass CharacterClass;
    public TextMeshProUGUI ClassLabelText;
    public Image ClassImage;
    public CharacterClassDetailsUI ClassOverviewUI;
    public AudioClipScript AudioClipScript;
    /// <summary>
    /// Set by the window while this slot is its chosen goal. It drives the brightness in UpdateUI
    /// and blocks repeat presses.
    /// </summary>
    bool Selected;
    /// <summary>
    /// Recomputed in UpdateUI. It is false when this slot shows the character's current class.
    /// </summary>
    bool Interactable;
    public Material GreyMaterial;
    TextManager TextManager;
    public GameObject ControllerHighlight;
    public void ControllerInit(){
        ControllerSelectable.Init(this);
    }
    /// <summary>
    /// Must run before any pointer or controller event, since the handlers read CharacterContext
    /// and CharacterClass. It ends with UpdateUI so the slot's look matches the new class.
    /// </summary>
    public void SetCharacterClass(Character character, CharacterClass characterClass, CharacterClassDetailsUI classOverviewUI, ClassGoalWindowUI classGoalWindowUI, TextManager textManager)
    {
        CharacterContext = character;
        ClassGoalWindowUI = classGoalWindowUI;
        ClassOverviewUI = classOverviewUI;
        CharacterClass = characterClass;
        TextManager = textManager;
        ClassLabelText.text = CharacterClass.GetClassName(textManager);
        ClassImage.sprite = CharacterClass.ClassImageLowRes;
        UpdateUI();
    }

    public override void ShowTooltip()
    {
        ToolTip.ShowClassTooltip(CharacterClass, CharacterContext, TextManager);
    }

    public void OnSelect(){
        ControllerHighlight.SetActive(true);
    }

    public void OnMouseSelect(){
        Selected = true;
        UpdateUI();
    }

    public void Unselect(){
        Selected = false;
        UpdateUI();
    }

    public override void CustomOnPointerEnter()
    {
        base.CustomOnPointerEnter();
        if(Interactable && !Selected){
            AudioClipScript.GlobalSoundManager.PlayHoverOverSound();
            // Hovering raises an unselected slot from the dim 0.5 grey to 0.8, and leaving
            // restores 0.5. Selected and non-interactable slots keep their colors.
            ClassImage.color = new Color(.8f,.8f,.8f);
        }
    }

    public override void CustomOnPointerExit()
    {
        base.CustomOnPointerExit();
        if(Interactable && !Selected){
            ClassImage.color = new Color(.5f,.5f,.5f);
        }
    }

    /// <summary>
    /// There are three looks. The current class gets the grey material at full white. Other classes
    /// get no material and show either 0.5 grey when unselected or white when selected.
    /// </summary>
    public void UpdateUI(){
        Interactable = CharacterContext.CharacterClass != CharacterClass;
        if(Interactable){
            // not the current selected class
            ClassImage.material = null;
            if(!Selected){
                ClassImage.color = new Color(.5f,.5f,.5f);
            }else{
                ClassImage.color = Color.white;
            }
        }else{
            ClassImage.material = GreyMaterial;
            ClassImage.color = Color.white;
        }
    }

    public void OnPress(){
        // Ignores presses on the current class and on the already chosen slot, so the window is
        // never asked to reselect them.
        if(Interactable && ! Selected){
            AudioClipScript.PlaySound();
            ResetTooltip();
            ClassGoalWindowUI.OnSelectClassLearnUIButton(this);
        }
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        if(eventData.button == PointerEventData.InputButton.Right){
            // Opens the class details without a character context.
            ClassOverviewUI.Init(CharacterClass, null, TextManager);
        }else if(eventData.button == PointerEventData.InputButton.Left){
            OnPress();
        }
        ResetTooltip();
    }

    public void OnControllerStateChanged(bool connected)
    {
        // nothing
    }

    public void UnSelect()
    {
        ControllerHighlight.SetActive(false);
    }

    /// <summary>
    /// Every slot accepts controller focus and offers a tooltip, including the slot for the current
    /// class.
    /// </summary>
    public bool CanBeSelected()
    {
        return true;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        // nothing
    }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        // nothing
    }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        // nothing
    }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        // nothing
    }

    public void OnButtonNorth()
    {
        // Opens the same details view as a right click.
        ClassOverviewUI.Init(CharacterClass, null, TextManager);
    }

    public void OnButtonWest()
    {
        // nothing
    }

    public bool HasTooltip()
    {
        return true;
    }

    public void ShowTooltipController(){
        // Anchors the tooltip at this slot, since a controller has no pointer position.
        ToolTip.ControllerPosition = transform;
        ShowTooltip();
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
