/*
 * Builds one tooltip line from a status effect. The description text is looked up in inspector
 * tables keyed by the effect's SIMPLE or DOT subtype. Any other type, or an empty lookup result,
 * deactivates the line and returns early. Otherwise the name and description are filled in, each
 * sized for a width of 120. The line's own rect is then resized and the line is shown.
 */
using MyBox;
using UnityEngine;
using TMPro;
using UnityEngine.Localization;
using System.Collections.Generic;
using static GameText;
using System.Linq;

public class SpecialStatusEffectTooltipLine : MonoBehaviour {
    public RectTransform RectTransform;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI DescriptionText;
    public List<RectTransform> Children;
    public SimpleStatusEffectTooltipText[] SimpleStatusEffectTooltipTexts;
    public DotStatusEffectTooltipText[] DotStatusEffectTooltipTexts;

    public void SetSpecialStatusEffectTooltipLine(StatusEffect statusEffect, TextManager textManager) {

        string descriptionText = "";
        switch (statusEffect.GetStatusEffectType()) {
            case StatusEffect.StatusEffectTypes.SIMPLE:
                SimpleStatusEffect simpleStatusEffect = statusEffect as SimpleStatusEffect;
                // With no matching entry, FirstOrDefault yields a default struct, and its default
                // fields are passed on to the lookup.
                SimpleStatusEffectTooltipText simpleStatusEffectTooltipText = SimpleStatusEffectTooltipTexts.FirstOrDefault(tooltip => tooltip.SimpleStatusEffectType == simpleStatusEffect.SimpleStatusEffectType);
                descriptionText = UtilityClass.GetLocalizedStringTextWithVariables(simpleStatusEffectTooltipText.TooltipTextKey, simpleStatusEffectTooltipText.TooltipText);
                // The early return leaves the name text and size untouched, so they keep whatever
                // an earlier call set.
                if (string.IsNullOrEmpty(descriptionText)) {
                    gameObject.SetActive(false);
                    return;
                }
                break;
            case StatusEffect.StatusEffectTypes.DOT:
                StatusEffectDot statusEffectDot = statusEffect as StatusEffectDot;
                DotStatusEffectTooltipText dotStatusEffectTooltipText = DotStatusEffectTooltipTexts.FirstOrDefault(tooltip => tooltip.DotType == statusEffectDot.DotType);
                descriptionText = UtilityClass.GetLocalizedStringTextWithVariables(dotStatusEffectTooltipText.TooltipTextKey, dotStatusEffectTooltipText.TooltipText);
                if (string.IsNullOrEmpty(descriptionText)) {
                    gameObject.SetActive(false);
                    return;
                }
                break;
            default:
                gameObject.SetActive(false);
                return;
        }

        // Both extra arguments are passed as null.
        NameText.text = textManager.GetStatusTypeDescription(statusEffect, null, null);
        // Text is measured against a fixed width of 120, so the height grows with longer names.
        NameText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(NameText, 120, NameText.text);
        DescriptionText.text = descriptionText;
        DescriptionText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(DescriptionText, 120, DescriptionText.text);
        UtilityClass.SetRectransformPreferredValues(RectTransform, Children, 2, true);
        // The line is activated explicitly because the parent tooltip may have hidden it during an
        // earlier fill.
        gameObject.SetActive(true);
    }

    /// <summary>
    /// One inspector table entry: a DOT type together with the key and text passed to
    /// GetLocalizedStringTextWithVariables.
    /// </summary>
    [System.Serializable]
    public struct DotStatusEffectTooltipText {
        public StatusEffectDot.DotTypes DotType;
        public LocalizedString TooltipTextKey;
        public GameTextStruct TooltipText;
    }

    [System.Serializable]
    public struct SimpleStatusEffectTooltipText {
        public SimpleStatusEffect.SimpleStatusEffectTypes SimpleStatusEffectType;
        public LocalizedString TooltipTextKey;
        public GameTextStruct TooltipText;
    }
}
