/*
 * Sizes a tooltip panel to fit an optional title above a body text. Both are measured at a width
 * of 200, and the panel takes the wider of the two plus padding. Example: a title 150 wide and 30
 * high with a body 180 wide and 60 high places the body at y = -32 and gives a panel of 184 by 94.
 */
using UnityEngine;
using TMPro;

public class SimpleTooltip : MonoBehaviour
{
    public RectTransform RectTransform;
    public TextMeshProUGUI Text;
    public TextMeshProUGUI TitleText;

    public void SetSimpleTooltip(string text, string title, TextAlignmentOptions textAlignmentOption)
    {
        // Starts at 2 so the body sits 2 units below the top even when there is no title.
        float titlePreferedHeight = 2;
        float titlePreferedWidth = 0;
        if(!string.IsNullOrEmpty(title))
        {
            TitleText.gameObject.SetActive(true);
            TitleText.text = title;
            TitleText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(TitleText, 200, title);
            titlePreferedHeight += TitleText.rectTransform.sizeDelta.y;
            titlePreferedWidth = TitleText.rectTransform.sizeDelta.x;
            TitleText.alignment = textAlignmentOption;
        }
        else
        {
            TitleText.gameObject.SetActive(false);
        }
        
        Text.text = text;
        Text.rectTransform.anchoredPosition = new Vector2(0, -titlePreferedHeight);
        Vector2 textSize = UtilityClass.GetPrefferedValuesGivenWidth(Text, 200, text);
        Text.rectTransform.sizeDelta = textSize;
        Text.alignment = textAlignmentOption;
        // The panel width becomes whichever of title and body is wider, and it stays 0 only if
        // both are empty.
        if (titlePreferedWidth < Text.rectTransform.sizeDelta.x)
        {
            titlePreferedWidth = Text.rectTransform.sizeDelta.x;
        }
        titlePreferedHeight += Text.rectTransform.sizeDelta.y;
        RectTransform.sizeDelta = new Vector2(titlePreferedWidth+4, titlePreferedHeight+2);
    }
}
