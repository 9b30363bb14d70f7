/*
 * Icon for one guild effect whose tooltip can be opened by mouse or by controller selection.
 * SetGuildEffect must run before any tooltip is shown, because ShowTooltip reads the stored effect
 * and text manager. The tooltip body is the effect's localized description, plus an expiry line
 * with the remaining days for effects that have a duration. Selecting the icon with a controller
 * anchors the tooltip at this transform and shows it at once.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GuildEffectUI : TooltipHandler, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;
    public Image Icon;

    GuildEffect GuildEffect;

    TextManager TextManager;

    public UnityEngine.Localization.LocalizedString ExpireTextKey;
    public GameText.GameTextStruct ExpireText;

    void Awake()
    {
        // Registers this object as the selectable's handler, so controller select, press and move
        // callbacks are routed here.
        ControllerSelectable.Init(this);
    }

    public void SetGuildEffect(GuildEffect guildEffect, TextManager textManager)
    {
        GuildEffect = guildEffect;
        TextManager = textManager;
        Icon.sprite = guildEffect.Icon;
    }

    public override void ShowTooltip()
    {
        string description = UtilityClass.GetLocalizedStringTextWithVariables(GuildEffect.DescriptionKey ,GuildEffect.Description);
        // A Duration of -1 or below skips the expiry line; otherwise #DAYS in the expiry text is
        // replaced by RemainingDuration, so 3 remaining days appear as "3".
        if (GuildEffect.Duration > -1)
        {
            description += "\n" + UtilityClass.GetLocalizedStringTextWithVariables(ExpireTextKey,ExpireText, new System.Collections.Generic.List<VariableReplacer> { new VariableReplacer("#DAYS", GuildEffect.RemainingDuration.ToString()) });
        }
        // The tooltip title is the effect's localized name, and the body is centered.
        ToolTip.ShowSimpleTooltip(description, UtilityClass.GetLocalizedStringTextWithVariables(GuildEffect.NameKey,GuildEffect.Name), TextAlignmentOptions.Midline, TextManager, this);
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
        ShowTooltipController();
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {

    }

    public void OnControllerStateChanged(bool connected)
    {
        ControllerHighlightImage.SetActive(true);
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }

    public bool CanBeSelected()
    {
        return true;
    }

    public void OnMoveUp(UnityEngine.InputSystem.InputAction.CallbackContext context,
        ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveDown(UnityEngine.InputSystem.InputAction.CallbackContext context,
        ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveRight(UnityEngine.InputSystem.InputAction.CallbackContext context,
        ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveLeft(UnityEngine.InputSystem.InputAction.CallbackContext context,
        ControllerSelectable controllerSelectable)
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
        // ControllerPosition is set before ShowTooltip so the controller-driven tooltip appears at
        // this icon rather than at a pointer position.
        ToolTip.ControllerPosition = transform;
        ShowTooltip();
    }
}
