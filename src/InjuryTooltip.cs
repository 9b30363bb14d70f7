/*
 * Fills an injury tooltip with the character's injury name, days left to heal and maximum hit
 * points on a quest, then resizes the tooltip to its contents.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
public class InjuryTooltip : MonoBehaviour
{
    public RectTransform RectTransform;
    public List<RectTransform> Children;
    public TextMeshProUGUI CurrentInjuryText;
    public TextMeshProUGUI QuestInfoTextText;
    public LocalizedString QuestInfoGameTextKey;
    public LocalizedString CurrentInjuryGameTextKey;
    public GameText.GameTextStruct QuestInfoGameText;
    public GameText.GameTextStruct CurrentInjuryGameText;

    public void SetCharacter(int daysToHeal, Character character, TextManager textManager)
    {
        // The #INJURY and #DAYS placeholders, and #AMOUNT in the second text, are replaced in the
        // localized strings.
        CurrentInjuryText.text = UtilityClass.GetLocalizedStringTextWithVariables(CurrentInjuryGameTextKey, CurrentInjuryGameText,new List<VariableReplacer>()
        {
            new VariableReplacer("#INJURY", textManager.GetTextForInjury(character.GetInjuryState())),
            new VariableReplacer("#DAYS", daysToHeal.ToString()),
        });
        QuestInfoTextText.text = UtilityClass.GetLocalizedStringTextWithVariables(QuestInfoGameTextKey, QuestInfoGameText, new List<VariableReplacer>(){new VariableReplacer("#AMOUNT",character.GetMaxHitpointsOnQuest().ToString())});
        // Runs after both texts are set, so the sizing uses the new text.
        UtilityClass.SetRectransformPreferredValues(RectTransform, Children);
    }
}
