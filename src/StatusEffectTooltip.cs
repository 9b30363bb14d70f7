/*
 * Fills and sizes a tooltip that shows status effect descriptions. The list overload puts one
 * description per line and expands dummy simple effects into their sub-effects, each on its own
 * line. The quest map overload shows one text from the TextManager. Both size the text to its
 * preferred size and make the background slightly larger.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatusEffectTooltip : MonoBehaviour
{
    public RectTransform RectTransform;

    public TextMeshProUGUI EffectDescription;

    public void SetEffectDescriptions(List<StatusEffect> statusEffects, TextManager textManager)
    {
        string ToolTipText = "";
        foreach (StatusEffect StatusEffect in statusEffects)
        {
            // Newlines go only between entries, so the text has no leading or trailing line break.
            if (ToolTipText != "")
            {
                ToolTipText += "\n";
            }
            if (StatusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
            {
                SimpleStatusEffect SimpleStatusEffect = (StatusEffect as SimpleStatusEffect);
                // A dummy effect contributes its sub-effects' descriptions in its place, not its
                // own.
                if (SimpleStatusEffect.IsDummyEffect())
                {
                    string ToolTipText2 = "";
                    foreach (SimpleStatusEffect SimpleStatusEffect2 in SimpleStatusEffect.GetSubsimpleStatusEffects())
                    {
                        if (ToolTipText2 != "")
                        {
                            ToolTipText2 += "\n";
                        }
                        ToolTipText2 += SimpleStatusEffect2.GetSimpleTooltipDescription(textManager);
                    }
                    ToolTipText += ToolTipText2;
                }
                else
                {
                    ToolTipText += StatusEffect.GetSimpleTooltipDescription(textManager);
                }
            }
            else
            {
                ToolTipText += StatusEffect.GetSimpleTooltipDescription(textManager);
            }
        }
        
        EffectDescription.text = ToolTipText;
        //Set sizedelta for status effect description.
        EffectDescription.rectTransform.sizeDelta = EffectDescription.GetPreferredValues(EffectDescription.text);
        // The background adds 10 in width and 4 in height; preferred text of 200 by 40 gives 210
        // by 44.
        RectTransform.sizeDelta = EffectDescription.rectTransform.sizeDelta + new Vector2(10, 4);
        
    }

    public void SetEffectDescriptions(BaseCharacter baseCharacter, QuestMapStatusEffect questMapStatusEffect, TextManager textManager)
    {
        // Uses the same sizing and padding as the list overload.
        EffectDescription.text = textManager.GetQuestmapStatusEffectDescription(questMapStatusEffect, baseCharacter);
        EffectDescription.rectTransform.sizeDelta = EffectDescription.GetPreferredValues(EffectDescription.text);
        RectTransform.sizeDelta = EffectDescription.rectTransform.sizeDelta + new Vector2(10, 4);
    }
}
