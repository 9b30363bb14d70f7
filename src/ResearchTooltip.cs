/*
 * Fills a research tooltip for a guild upgrade: proposer name, localized title, quoted
 * description, effect text, and requirements when there are any. The quote and proposer are
 * italic, except that italics are turned off when the selected locale code is "ja". Each text is
 * then sized at fixed widths, and the tooltip is laid out around its children with a spacing value
 * of 2.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization.Settings;

public class ResearchTooltip : MonoBehaviour
{

    public RectTransform RectTransform;
    public List<RectTransform> Children;

    public RectTransform ResearchNameRectTransform;
    public TextMeshProUGUI ResearchName;

    public RectTransform QuoteObject;
    public TextMeshProUGUI DescriptionText;
    public TextMeshProUGUI ProposerNameText;
    public GameObject RequirementLabel;
    public TextMeshProUGUI RequirementText;
    public TextMeshProUGUI EffectText;
    public void SetGuildUpgrade(GuildUpgrade guildUpgrade, HubManager hubManager, TextManager textManager)
    {

        // With no requirements, the label and text are hidden and RequirementText keeps its old
        // content.
        RequirementLabel.gameObject.SetActive(guildUpgrade.UpgradeRequirements.Length > 0);
        RequirementText.gameObject.SetActive(guildUpgrade.UpgradeRequirements.Length > 0);

        ProposerNameText.text = guildUpgrade.Proposer.GetName(hubManager.Database,textManager);
        ResearchName.text = UtilityClass.GetLocalizedStringTextWithVariables(guildUpgrade.UpgradeNameKey, guildUpgrade.UpgradeName);
        DescriptionText.text = UtilityClass.GetLocalizedStringTextWithVariables(guildUpgrade.DescriptionKey, guildUpgrade.Description);

        if (LocalizationSettings.SelectedLocale.Identifier.Code == "ja")
        {
            ProposerNameText.fontStyle = FontStyles.Normal;
            DescriptionText.fontStyle = FontStyles.Normal;
        }
        else
        {
            ProposerNameText.fontStyle = FontStyles.Italic;
            DescriptionText.fontStyle = FontStyles.Italic;
        }



        EffectText.text = UtilityClass.GetLocalizedStringTextWithVariables(guildUpgrade.OutcomeDescriptionKey, guildUpgrade.OutComeDescription);

        // A new GuildUpgradeRequirement is created for each required upgrade to build its
        // description. Each pass assigns RequirementText, so it ends with the last requirement's
        // description.
        foreach (GuildUpgrade upgrade in guildUpgrade.UpgradeRequirements)
        {
            GuildUpgradeRequirement requirement = ScriptableObject.CreateInstance("GuildUpgradeRequirement") as GuildUpgradeRequirement;
            requirement.GuildUpgrade = upgrade;
            RequirementText.text = textManager.GetRequirementDescription(requirement, hubManager.Database);
        }

        // The title box is 160 wide with its preferred height plus 4, and the description is 152
        // wide. The proposer sits 4 below the description. A 40-high description and 14-high
        // proposer put the proposer at -44 and make the quote box 60 tall.
        ResearchNameRectTransform.sizeDelta = new Vector2(160, UtilityClass.GetPrefferedValuesGivenWidth(ResearchName, 160, ResearchName.text).y + 4);
        DescriptionText.rectTransform.sizeDelta = new Vector2(152, UtilityClass.GetPrefferedValuesGivenWidth(DescriptionText, 152, DescriptionText.text).y);
        ProposerNameText.rectTransform.anchoredPosition = new Vector2(0, -(4 + DescriptionText.rectTransform.sizeDelta.y));
        QuoteObject.sizeDelta = new Vector2(160, 6 + DescriptionText.rectTransform.sizeDelta.y + ProposerNameText.rectTransform.sizeDelta.y);
        RequirementText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(RequirementText, 160, RequirementText.text);
        EffectText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(EffectText, 160, EffectText.text);


        UtilityClass.SetRectransformPreferredValues(RectTransform, Children, 2, true);
    }
}
