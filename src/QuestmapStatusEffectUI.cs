/*
 * Shows one quest-map status effect as an icon that pops in and gives a tooltip, for both mouse
 * and controller. SetQuestMapStatusEffect stores the character, effect and text manager that
 * ShowTooltip passes on, and no tooltip is shown until an effect is set. For controller use, the
 * icon toggles a highlight on select and unselect and anchors the tooltip to itself.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static ControllerSelectable;

public class QuestmapStatusEffectUI : TooltipHandler, IControllerSelectableHandler
{
    public Image IconImage;
    public QuestMapStatusEffect QuestMapStatusEffect;
    private TextManager TextManager;
    private Character Character;
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;


    /// <summary>
    /// Registers as the handler only when a ControllerSelectable is assigned.
    /// </summary>
    private void Awake()
    {
        if(ControllerSelectable != null)
        {
            ControllerSelectable.Init(this);
        }
        
    }

    public void SetQuestMapStatusEffect(Character character, QuestMapStatusEffect questMapStatusEffect, TextManager textManager)
    {
        Character = character;
        TextManager = textManager;
        // Reads the effect's sprite, so the effect must have one.
        IconImage.sprite = questMapStatusEffect.Sprite.GetSprite();
        QuestMapStatusEffect = questMapStatusEffect;
    }

    public override void ShowTooltip()
    {
        if (QuestMapStatusEffect != null)
        {
            ToolTip.ShowStatusEffectTooltip(Character, QuestMapStatusEffect, TextManager, this);
        }
    }
    public void OnEnable()
    {
        // Each time it is enabled, the icon starts at zero scale and grows to full size over 0.2
        // seconds with an ease-out-back overshoot.
        transform.localScale = Vector3.zero;
        LeanTween.scale(gameObject, Vector3.one, 0.2f).setEaseOutBack();
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnControllerStateChanged(bool connected)
    {

    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }

    /// <summary>
    /// Always selectable, even before an effect is set; ShowTooltip then does nothing.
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
        return true;
    }

    public void ShowTooltipController()
    {
        // Sets the tooltip anchor before showing it, so a controller tooltip appears at this icon.
        ToolTip.ControllerPosition = transform;
        ShowTooltip();
    }
}
