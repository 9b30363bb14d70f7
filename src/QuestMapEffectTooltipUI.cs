/*
 * Fills a tooltip for either a quest map effect or a battle map effect, in the same steps. It sets
 * the localized name and the effect's own description, widens the name box to the name's preferred
 * width at 150, and sizes the description at width 150. It then resizes the whole tooltip around
 * its children with a spacing value of 2.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestMapEffectTooltipUI : MonoBehaviour
{
    public RectTransform RectTransform;
    public List<RectTransform> Children;
    public RectTransform NameRectTransform;
    public TextMeshProUGUI NameText;
    public TextMeshProUGUI DescriptionText;
    public void SetQuestMapEffect(QuestMapEffect questMapEffect,TextManager textManager)
    {
        NameText.text = UtilityClass.GetLocalizedStringTextWithVariables(questMapEffect.EffectNameKey, questMapEffect.EffectName);
        DescriptionText.text = questMapEffect.GetDescription(textManager);

        // Only the name box's width follows the text. Its height is kept as it was.
        NameRectTransform.sizeDelta = new Vector2(UtilityClass.GetPrefferedValuesGivenWidth(NameText, 150, NameText.text).x, NameRectTransform.sizeDelta.y);
        DescriptionText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(DescriptionText, 150, DescriptionText.text);
        UtilityClass.SetRectransformPreferredValues(RectTransform, Children, 2, true);
    }

    /// <summary>
    /// Mirrors SetQuestMapEffect step for step, so a layout change in one method needs the same
    /// change in the other.
    /// </summary>
    public void SetBattleMapEffect(BattleMapEffect battleMapEffect,TextManager textManager)
    {
        NameText.text = UtilityClass.GetLocalizedStringTextWithVariables(battleMapEffect.EffectNameLocalizedKey, battleMapEffect.EffectName);
        DescriptionText.text = battleMapEffect.GetDescription(textManager);
        NameRectTransform.sizeDelta = new Vector2(UtilityClass.GetPrefferedValuesGivenWidth(NameText, 150, NameText.text).x, NameRectTransform.sizeDelta.y);
        DescriptionText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(DescriptionText, 150, DescriptionText.text);
        UtilityClass.SetRectransformPreferredValues(RectTransform, Children, 2, true);
    }
}
