/*
 * Shows tooltip text from a localized key with a fallback text struct and variable replacements.
 * While the pointer is over it, it sets the battle manager's IsOverNonBlockableUI flag, but only
 * when a battle manager was given.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

public class SimpleToolTipUIV2 : SimpleTooltipUI
{
    public LocalizedString TooltipTextKey;
    public GameText.GameTextStruct TooltipText;
    private List<VariableReplacer> VariableReplacers = new List<VariableReplacer>();

    private BattleManagerV2 BattleManagerV2;

    public void SetBattleManager(BattleManagerV2 battleManager)
    {
        BattleManagerV2 = battleManager;
    }

    public override void CustomOnPointerEnter()
    {
        if (BattleManagerV2 != null)
        {
            BattleManagerV2.IsOverNonBlockableUI = true;
        }
    }

    public override void CustomOnPointerExit()
    {
        if (BattleManagerV2 != null)
        {
            BattleManagerV2.IsOverNonBlockableUI = false;
        }

    }

    /// <summary>
    /// Replaces the base behaviour and does not call it, so a serialized GameText on the base class
    /// is ignored here.
    /// </summary>
    public override void ShowTooltip()
    {
        UtilityClass.FindTextManager(ref TextManager);
        ToolTip.ShowSimpleTooltip(TooltipTextKey, TooltipText, TextManager, this, VariableReplacers);
    }

    /// <summary>
    /// Keeps a reference to the caller's list, so later changes to that list show up in the next
    /// tooltip.
    /// </summary>
    public void SetVariableReplacers(List<VariableReplacer> variableReplacers)
    {
        VariableReplacers = variableReplacers;
    }

    /// <summary>
    /// In the editor, logs an error when fallback text is filled in but the localization key is
    /// left empty.
    /// </summary>
    private void OnValidate()
    {
        if(!string.IsNullOrEmpty(TooltipText.Text) && TooltipTextKey.IsEmpty)
        {
            Debug.LogError(name + ": Missing key", this);
        }
    }
}
