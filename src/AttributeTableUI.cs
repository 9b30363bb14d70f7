/*
 * Fills a six-row attribute table, either for one character or for a character class. For a
 * character, each current battle stat is coloured by comparing it with its base value, and the
 * talent stars follow the character's talents. A null character shows dashes and hides all the
 * stars. For a class, the rows show growth values formatted by UtilityClass, and the tooltip
 * triggers are given no character. Both paths update every BattleStatCompositionTooltipTrigger
 * first. The Memory row shows WISDOM.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AttributeTableUI : MonoBehaviour
{
    public TextMeshProUGUI  StrengthText;
    public TextMeshProUGUI  AgilityText;
    public TextMeshProUGUI  IntelligenceText;
    public TextMeshProUGUI  EnduranceText;
    public TextMeshProUGUI  MemoryText;
    public TextMeshProUGUI  CharismaText;

    public GameObject StrengthTalent;
    public GameObject AgilityTalent;
    public GameObject IntelligenceTalent;
    public GameObject EnduranceTalent;
    public GameObject MemoryTalent;
    public GameObject CharismaTalent;
    public List<BattleStatCompositionTooltipTrigger> BattleStatCompositionTooltipTriggers = new List<BattleStatCompositionTooltipTrigger>();
    
    public void SetCharacter(Character character)
    {
        foreach (BattleStatCompositionTooltipTrigger battleStatCompositionTooltipTrigger in BattleStatCompositionTooltipTriggers)
        {
            battleStatCompositionTooltipTrigger.SetCharacter(character);
        }

        if (character != null)
        {
            // A base of 10 with a battle stat of 12 shows 12 coloured as higher; equal values get
            // no colour.
            StrengthText.text = GetColoredText(character.GetBattleStat(UtilityClass.BattleStats.STRENGTH), character.GetBaseStrength());
            AgilityText.text = GetColoredText(character.GetBattleStat(UtilityClass.BattleStats.AGILITY), character.GetBaseAgility());
            IntelligenceText.text = GetColoredText(character.GetBattleStat(UtilityClass.BattleStats.INTELLIGENCE), character.GetBaseIntelligence());
            EnduranceText.text = GetColoredText(character.GetBattleStat(UtilityClass.BattleStats.ENDURANCE), character.GetBaseEndurance());
            MemoryText.text = GetColoredText(character.GetBattleStat(UtilityClass.BattleStats.WISDOM), character.GetBaseWisdom());
            CharismaText.text = GetColoredText(character.GetBattleStat(UtilityClass.BattleStats.CHARISMA), character.GetBaseCharisma());
            SetTalentStars(character.Talents);
        }
        else
        {
            StrengthText.text = "-";
            AgilityText.text = "-";
            IntelligenceText.text = "-";
            EnduranceText.text = "-";
            MemoryText.text = "-";
            CharismaText.text = "-";

            // An empty list turns every star off, so stars from a previous character do not
            // remain.
            SetTalentStars(new List<UtilityClass.Attributes>());


        }
    }

    private string GetColoredText(int value, int baseValue)
    {
        // Unlike the growth table, a value equal to its base gets no colour tag at all.
        string coloredText = value.ToString();
        if(value > baseValue)
        {
            coloredText = UtilityClass.AddColorTags(coloredText, true, false);

        }
        else if(value < baseValue)
        {
            coloredText = UtilityClass.AddColorTags(coloredText, false, false);

        }
        return coloredText;
    }

    public void SetCharacterClass(CharacterClass characterClass)
    {
        foreach (BattleStatCompositionTooltipTrigger battleStatCompositionTooltipTrigger in BattleStatCompositionTooltipTriggers)
        {
            // Null is passed because a class view has no character for the tooltips to break down.
            battleStatCompositionTooltipTrigger.SetCharacter(null);
        }

        // Growth fields go through the two-argument AddColorTags overload. Talent stars are not
        // changed here, so they keep whatever the last SetCharacter or SetTalentStars call set.
        StrengthText.text = UtilityClass.AddColorTags(characterClass.StrengthGrowth, false);
        // The Agility row reads DexterityGrowth.
        AgilityText.text = UtilityClass.AddColorTags(characterClass.DexterityGrowth, false);
        IntelligenceText.text = UtilityClass.AddColorTags(characterClass.IntelligenceGrowth, false);
        EnduranceText.text = UtilityClass.AddColorTags(characterClass.EnduranceGrowth, false);
        MemoryText.text = UtilityClass.AddColorTags(characterClass.WisdomGrowth, false);
        // The Charisma row reads WillpowerGrowth, and the Memory row above reads WisdomGrowth.
        CharismaText.text = UtilityClass.AddColorTags(characterClass.WillpowerGrowth, false);
    }

    public void SetTalentStars(List<UtilityClass.Attributes> talents)
    {
        // Same rule as in the growth table: a star is shown only when its attribute is in the
        // list.
        StrengthTalent.gameObject.SetActive(talents.Contains(UtilityClass.Attributes.STRENGTH));
        AgilityTalent.gameObject.SetActive(talents.Contains(UtilityClass.Attributes.AGILITY));
        IntelligenceTalent.gameObject.SetActive(talents.Contains(UtilityClass.Attributes.INTELLIGENCE));
        EnduranceTalent.gameObject.SetActive(talents.Contains(UtilityClass.Attributes.ENDURANCE));
        MemoryTalent.gameObject.SetActive(talents.Contains(UtilityClass.Attributes.WISDOM));
        CharismaTalent.gameObject.SetActive(talents.Contains(UtilityClass.Attributes.CHARISMA));
    }
}
