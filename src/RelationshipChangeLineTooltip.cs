/*
 * Writes one relationship change as a text line. Zero or positive changes are green, and negative
 * ones use light red parsed from a hex constant, or plain red if parsing fails. The line is then
 * sized to its preferred height at width 180, which RelationshipTooltip reads to stack the lines.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RelationshipChangeLineTooltip : MonoBehaviour
{
    public TextMeshProUGUI Text;

    public void SetRelationShipChange(RelationShipChange relationShipChange, TextManager textManager)
    {
        Text.color = Color.green;
        if (relationShipChange.GetChangeValue() < 0)
        {
            if(ColorUtility.TryParseHtmlString(UtilityClass.LIGHTRED_HEX_COLOR, out Color color))
            {
                Text.color = color;
            }
            else
            {
                Text.color = Color.red;
            }
        }
        Text.text = textManager.GetRelationshipChangeLineTooltipText(relationShipChange);
        Text.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(Text,180f, Text.text);
    }
}
