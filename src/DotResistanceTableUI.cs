/*
 * Fills three resistance labels from one of three sources: a character's battle stats, a battle
 * character's current battle stats, or a character class's stat bonuses. Only the Character
 * overload also passes the character to the tooltip triggers; the other two leave the triggers
 * untouched.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class DotResistanceTableUI : MonoBehaviour
{
    public TextMeshProUGUI BleedingResistanceText;
    public TextMeshProUGUI PoisonResistanceText;
    public TextMeshProUGUI StunResistanceText;

    /// <summary>
    /// Triggers that receive the character in the Character overload; the list is empty if none are
    /// assigned.
    /// </summary>
    public List<BattleStatCompositionTooltipTrigger> BattleStatCompositionTooltipTriggers = new List<BattleStatCompositionTooltipTrigger>();

    public void SetCharacter(Character character)
    {
        BleedingResistanceText.text = character.GetBattleStat(UtilityClass.BattleStats.BLEEDING_RESISTANCE).ToString();
        PoisonResistanceText.text = character.GetBattleStat(UtilityClass.BattleStats.POISON_RESISTANCE).ToString();
        StunResistanceText.text = character.GetBattleStat(UtilityClass.BattleStats.STUN_RESISTANCE).ToString();

        foreach(BattleStatCompositionTooltipTrigger battleStatCompositionTooltipTrigger in BattleStatCompositionTooltipTriggers)
        {
            battleStatCompositionTooltipTrigger.SetCharacter(character);
        }
    }
    /// <summary>
    /// Shows current in-battle values as plain numbers; the tooltip triggers are not updated here.
    /// </summary>
    public void SetCharacter(BattleCharacter battleCharacter)
    {
        BleedingResistanceText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.BLEEDING_RESISTANCE).ToString();
        PoisonResistanceText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.POISON_RESISTANCE).ToString();
        StunResistanceText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.STUN_RESISTANCE).ToString();
    }

    public void SetCharacterClass(CharacterClass characterClass)
    {
        // Class bonuses are formatted through AddColorTags instead of plain ToString, unlike the
        // two character overloads.
        BleedingResistanceText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.BLEEDING_RESISTANCE), false);
        PoisonResistanceText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.POISON_RESISTANCE), false);
        StunResistanceText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.STUN_RESISTANCE), false);
    }
}
