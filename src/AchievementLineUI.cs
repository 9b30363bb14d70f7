/*
 * Fills one achievement row: it stores the achievement, sets its icon and styles the row by
 * whether the character has accomplished it. It then writes the bold name followed by the
 * description, and the bonus text tinted in the chosen color.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AchievementLineUI : MonoBehaviour
{
    public Image Icon;
    public TextMeshProUGUI DescriptionText;
    public TextMeshProUGUI BonusText;
    public TextMeshProUGUI ProgressText;
    public TMP_Text ProgressTMPText;
    public GameText ProgressGameText;
    public GameText CompletedText;
    public Achievement Achievement;
    public Material GreyMaterial;

    public void SetAchievement(Achievement achievement, TextManager textManager)
    {
        Achievement = achievement;
        Icon.sprite = achievement.Icon;
        string color;
        // Completed rows get the dark green tint, the default icon material and the completed
        // label. Other rows get a grey material and a progress label with #PROGRESS filled in.
        if (achievement.HasCharacterAccomplishedAchievement())
        {
            color = UtilityClass.DARKGREEN_HEX_COLOR;
            Icon.material = null;
            ProgressText.text = CompletedText.GetText(textManager.CurrentLanguage, null);
        }
        else
        {
            color = "grey";
            Icon.material = GreyMaterial;
            ProgressText.text = ProgressGameText.GetText(textManager.CurrentLanguage, new List<VariableReplacer>() { new VariableReplacer("#PROGRESS", achievement.GetProgress(textManager)) });
        }


        DescriptionText.text = "<b>" + achievement.GetName(textManager) + ":\n </b>" + achievement.GetDescription(textManager);
        BonusText.text = "<color=" + color + ">" + achievement.EquipmentBonus.GetDescriptionColorless(textManager);
    }
}
