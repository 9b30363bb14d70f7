/*
 * Fills a morale tooltip: a label chosen by morale state, and a description listing that state's
 * bravery stat bonuses, or a default text when the state has no bonus entry. Then it sizes the
 * label, the description and the container. The label and description sizes must be set before the
 * container is resized.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class MoraleTooltip : MonoBehaviour
{
    public RectTransform RectTransform;
    public List<RectTransform> Children;

    public UnityEngine.Localization.LocalizedString NormalLabelTextKey;
    public UnityEngine.Localization.LocalizedString WaveringLabelTextKey;
    public UnityEngine.Localization.LocalizedString BreakingLabelTextKey;
    public UnityEngine.Localization.LocalizedString ConfidentLabelTextKey;
    public UnityEngine.Localization.LocalizedString HeroicLabelTextKey;
    public UnityEngine.Localization.LocalizedString MoraleNormalTooltipTextKey;
    public GameText.GameTextStruct NormalLabelText;
    public GameText.GameTextStruct WaveringLabelText;
    public GameText.GameTextStruct BreakingLabelText;
    public GameText.GameTextStruct ConfidentLabelText;
    public GameText.GameTextStruct HeroicLabelText;
    public GameText.GameTextStruct MoraleNormalTooltipText;
    public RectTransform LabelRectTransform;

    public TextMeshProUGUI Label;
    public TextMeshProUGUI Description;

    public void SetMoraleTooltip(Character.MoraleStates moraleState, TextManager textManager)
    {
        List<VariableReplacer> replacers = new List<VariableReplacer>();
        // The default description is set first and stays only when no bonus entry matches the
        // state.
        this.Description.text = UtilityClass.GetLocalizedStringTextWithVariables(MoraleNormalTooltipTextKey, MoraleNormalTooltipText, replacers);
        // MAYOR_BREAK uses the Breaking label, MINOR_BREAK Wavering, MINOR_INSPIRATION Confident,
        // MAYOR_INSPIRATION Heroic and NORMAL Normal. Any other state keeps the previous label.
        switch (moraleState)
        {
            case Character.MoraleStates.MAYOR_BREAK:
                this.Label.text = UtilityClass.GetLocalizedStringTextWithVariables(BreakingLabelTextKey, BreakingLabelText, replacers);
                break;
            case Character.MoraleStates.MINOR_BREAK:
                this.Label.text = UtilityClass.GetLocalizedStringTextWithVariables(WaveringLabelTextKey, WaveringLabelText, replacers);
                break;
            case Character.MoraleStates.MINOR_INSPIRATION:
                this.Label.text = UtilityClass.GetLocalizedStringTextWithVariables(ConfidentLabelTextKey, ConfidentLabelText, replacers);
                break;
            case Character.MoraleStates.MAYOR_INSPIRATION:
                this.Label.text = UtilityClass.GetLocalizedStringTextWithVariables(HeroicLabelTextKey, HeroicLabelText, replacers);
                break;
            case Character.MoraleStates.NORMAL:
                this.Label.text = UtilityClass.GetLocalizedStringTextWithVariables(NormalLabelTextKey, NormalLabelText, replacers);
                break;
        }

        // Only the first entry whose MoraleState matches is used.
        GlobalVariableTable.BraveryStatBonusStruct braveryStatBonus = GlobalVariableTable.GetInstance().BraveryStatBonusStructs.FirstOrDefault(bonus => bonus.MoraleState == moraleState);
        if (braveryStatBonus != null)
        {
            // A matching entry replaces the default text, even when its bonus list is empty and
            // leaves the description blank.
            Description.text = "";
            foreach (EquipmentBonus bonus in braveryStatBonus.EquipmentBonus)
            {
                // A newline is added only between descriptions, so two bonuses give "A\nB" with no
                // trailing newline.
                if (Description.text != "")
                    Description.text += "\n";

                Description.text += bonus.GetDescription(textManager);
            }
        }

        // The label takes only the preferred width at 145 and keeps its height; the description
        // takes both width and height.
        LabelRectTransform.sizeDelta = new Vector2(UtilityClass.GetPrefferedValuesGivenWidth(Label, 145.0f, Label.text).x, LabelRectTransform.sizeDelta.y);
        Description.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(Description, 145.0f, Description.text);

        UtilityClass.SetRectransformPreferredValues(RectTransform, Children, 2.0f, true);
    }
}
