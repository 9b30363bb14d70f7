/*
 * Fills a six-row table with a character's attribute growth percentages and marks talent
 * attributes with star objects. SetCharacter first hands the character to every stat-composition
 * tooltip trigger. Then, if the character is not null, it writes each growth value as a colored
 * percentage and turns the stars on or off from the character's talents. A null character still
 * reaches the triggers, but the texts and stars keep their previous state. The Memory row shows
 * the WISDOM attribute.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AttributeGrowthTableUI : MonoBehaviour
{
    public TextMeshProUGUI StrengthText;
    public TextMeshProUGUI AgilityText;
    public TextMeshProUGUI IntelligenceText;
    public TextMeshProUGUI EnduranceText;
    public TextMeshProUGUI MemoryText;
    public TextMeshProUGUI CharismaText;

    public GameObject StrengthTalent;
    public GameObject AgilityTalent;
    public GameObject IntelligenceTalent;
    public GameObject EnduranceTalent;
    public GameObject MemoryTalent;
    public GameObject CharismaTalent;
    public List<BattleStatCompositionTooltipTrigger> BattleStatCompositionTooltipTriggers = new List<BattleStatCompositionTooltipTrigger>();

    public void SetTalentStars(List<UtilityClass.Attributes> talents)
    {
        // A star is active exactly when its attribute is in the list. An empty list hides all six
        // stars, and duplicates have no extra effect.
        StrengthTalent.gameObject.SetActive(talents.Contains(UtilityClass.Attributes.STRENGTH));
        AgilityTalent.gameObject.SetActive(talents.Contains(UtilityClass.Attributes.AGILITY));
        IntelligenceTalent.gameObject.SetActive(talents.Contains(UtilityClass.Attributes.INTELLIGENCE));
        EnduranceTalent.gameObject.SetActive(talents.Contains(UtilityClass.Attributes.ENDURANCE));
        MemoryTalent.gameObject.SetActive(talents.Contains(UtilityClass.Attributes.WISDOM));
        CharismaTalent.gameObject.SetActive(talents.Contains(UtilityClass.Attributes.CHARISMA));
    }

    public void SetCharacter(Character character)
    {
        foreach (BattleStatCompositionTooltipTrigger battleStatCompositionTooltipTrigger in BattleStatCompositionTooltipTriggers)
        {
            // The triggers are updated even when the character is null, so their tooltips follow
            // the current selection.
            battleStatCompositionTooltipTrigger.SetCharacter(character);
        }

        if (character != null)
        {
            StrengthText.text = GetColoredText(UtilityClass.GetAttributeGrowthValue(UtilityClass.Attributes.STRENGTH, character));
            AgilityText.text = GetColoredText(UtilityClass.GetAttributeGrowthValue(UtilityClass.Attributes.AGILITY, character));
            IntelligenceText.text = GetColoredText(UtilityClass.GetAttributeGrowthValue(UtilityClass.Attributes.INTELLIGENCE, character));
            EnduranceText.text = GetColoredText(UtilityClass.GetAttributeGrowthValue(UtilityClass.Attributes.ENDURANCE, character));
            MemoryText.text = GetColoredText(UtilityClass.GetAttributeGrowthValue(UtilityClass.Attributes.WISDOM, character));
            CharismaText.text = GetColoredText(UtilityClass.GetAttributeGrowthValue(UtilityClass.Attributes.CHARISMA, character));
            SetTalentStars(character.Talents);
        }
    }

    private string GetColoredText(int value)
    {
        // Zero counts with the positives: 0 and 5 pass true to AddColorTags, while -5 passes
        // false. Every value falls into one branch, so every number gets a colour tag.
        string coloredText = value.ToString() + "%";
        if(value >= 0)
        {
            coloredText = UtilityClass.AddColorTags(coloredText, true, false);

        }
        else if(value < 0)
        {
            coloredText = UtilityClass.AddColorTags(coloredText, false, false);

        }
        return coloredText;
    }
}
