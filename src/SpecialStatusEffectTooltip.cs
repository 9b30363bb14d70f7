/*
 * Fills a fixed pool of tooltip lines with status effects and hides the lines that are not used.
 * It then resizes the container and stacks the active children top to bottom. The result reports
 * whether anything is visible.
 */
using MyBox;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class SpecialStatusEffectTooltip : MonoBehaviour {
    public RectTransform RectTransform;
    public List<RectTransform> Children = new List<RectTransform>();
    public List<SpecialStatusEffectTooltipLine> SpecialStatusEffectTooltipLines;

    public bool SetSpecialStatusEffectTooltip(List<StatusEffect> statusEffects, TextManager textManager) {
        // Effects beyond the number of pooled lines are not shown; the loop runs over the lines,
        // not the effects.
        for (int i = 0; i < SpecialStatusEffectTooltipLines.Count; i++) {
            if (i < statusEffects.Count) {
                SpecialStatusEffectTooltipLines[i].SetSpecialStatusEffectTooltipLine(statusEffects[i], textManager);
            } else {
                SpecialStatusEffectTooltipLines[i].gameObject.SetActive(false);
            }
        }

        UtilityClass.SetRectransformPreferredValues(RectTransform, Children, 0, false);

        float yPosition = 0;
        int activeTexts = 0;
        // Example: active heights 20 and 30 give anchored y positions 0 and -20.
        foreach (RectTransform rt in Children) {
            if (rt.gameObject.activeSelf) {
                rt.anchoredPosition = new Vector2(0, -yPosition);
                yPosition += rt.sizeDelta.y;
                activeTexts++;
            }
        }

        // This can be false even with effects passed in, because a line hides itself when it has
        // no description.
        return activeTexts > 0;
    }
}
