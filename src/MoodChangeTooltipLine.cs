/*
 * Formats one mood-change line: colour and sign from the mood value, an optional count and
 * duration, the change's own localized description, and then a text height fitted to a 175-wide
 * box.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MoodChangeTooltipLine : MonoBehaviour
{
    public TextMeshProUGUI Text;

    public UnityEngine.Localization.LocalizedString MoodChangeTextKey;
    public UnityEngine.Localization.LocalizedString DurationTextKey;
    public GameText.GameTextStruct MoodChangeText;
    public GameText.GameTextStruct DurationText;

    public void SetMoodChange(MoodChange moodChange, TextManager textManager, int amount)
    {
        // Defaults to green with a "+" prefix, so a value of 0 shows as "+0". Negative values
        // switch to light red, if the hex colour parses, and use no prefix because the number
        // already carries its minus sign.
        Text.color = Color.green;
        string prefix = "+";
        if (moodChange.GetMoodValue() < 0)
        {
            Color newCol;
            if (ColorUtility.TryParseHtmlString(UtilityClass.LIGHTRED_HEX_COLOR, out newCol))
                Text.color = newCol;
            prefix = "";
        }

        string amountText = "";
        // A count appears only for repeated changes: an amount of 3 gives " X3", while 1 or less
        // gives nothing.
        if(amount > 1)
        {
            amountText = " X" + amount.ToString();
        }

        string durationText = "";
        // A duration of 0 or less leaves the duration part empty.
        if (moodChange.Duration > 0)
        {
            durationText = UtilityClass.GetLocalizedStringTextWithVariables(DurationTextKey, DurationText, new List<VariableReplacer> { new VariableReplacer("#DURATION", moodChange.Duration.ToString()) });
        }

        this.Text.text = UtilityClass.GetLocalizedStringTextWithVariables(MoodChangeTextKey, MoodChangeText, new List<VariableReplacer> {
            new VariableReplacer("#PREFIX", prefix),
            new VariableReplacer("#AMOUNT", moodChange.GetMoodValue().ToString()),
            new VariableReplacer("#DESCRIPTION", UtilityClass.GetLocalizedStringTextWithVariables(moodChange.DescriptionKey, moodChange.Description)),
            new VariableReplacer("#COUNT", amountText),
            new VariableReplacer("#DURATION", durationText) });

        // MoodTooltip1 stacks lines using this height, so the text must be set before the size is
        // computed.
        Text.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(Text, 175f, Text.text);
    }
}
