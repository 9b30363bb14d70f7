/*
 * Fills ten percentage labels, nine empowerments plus damage reduction, from either a Character or
 * a BattleCharacter. The Character overload reads GetBattleStat and passes the character to every
 * tooltip trigger. The BattleCharacter overload reads GetCurrentBattleStat and leaves the triggers
 * as they are. Both overloads write the same ten labels, so adding a stat row means updating each
 * of them.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class EmpowerementTable : MonoBehaviour
{
    public TextMeshProUGUI BleedingEmpowerment;
    public TextMeshProUGUI PoisonEmpowerment;
    public TextMeshProUGUI HealEmpowerText;
    public TextMeshProUGUI FireEmpowerText;
    public TextMeshProUGUI EarthEmpowerText;
    public TextMeshProUGUI AirEmpowerText;
    public TextMeshProUGUI WaterEmpowerText;
    public TextMeshProUGUI HolyEmpowerText;
    public TextMeshProUGUI DarkEmpowerText;
    public TextMeshProUGUI DamageReductionText;

    /// <summary>
    /// Triggers that receive the character in the Character overload only; the list is empty if
    /// none are assigned.
    /// </summary>
    public List<BattleStatCompositionTooltipTrigger> BattleStatCompositionTooltipTriggers = new List<BattleStatCompositionTooltipTrigger>();

    public void SetCharacter(Character character)
    {
        // Concatenating with "%" uses the stat's default string form, so a value of 15 shows as
        // 15%.
        BleedingEmpowerment.text = character.GetBattleStat(UtilityClass.BattleStats.BLEED_EMPOWEREMENT) +"%";
        PoisonEmpowerment.text = character.GetBattleStat(UtilityClass.BattleStats.POISON_EMPOWEREMENT) + "%";
        HealEmpowerText.text = character.GetBattleStat(UtilityClass.BattleStats.HEAL_EMPOWEREMENT) + "%";
        FireEmpowerText.text = character.GetBattleStat(UtilityClass.BattleStats.FIRE_EMPOWEREMENT) + "%";
        EarthEmpowerText.text = character.GetBattleStat(UtilityClass.BattleStats.EARTH_EMPOWEREMENT) + "%";
        AirEmpowerText.text = character.GetBattleStat(UtilityClass.BattleStats.AIR_EMPOWEREMENT) + "%";
        WaterEmpowerText.text = character.GetBattleStat(UtilityClass.BattleStats.WATER_EMPOWEREMENT) + "%";
        DarkEmpowerText.text = character.GetBattleStat(UtilityClass.BattleStats.DARK_EMPOWEREMENT) + "%";
        HolyEmpowerText.text = character.GetBattleStat(UtilityClass.BattleStats.HOLY_EMPOWEREMENT) + "%";
        DamageReductionText.text = character.GetBattleStat(UtilityClass.BattleStats.DAMAGE_RESIST) + "%";

        foreach (BattleStatCompositionTooltipTrigger battleStatCompositionTooltipTrigger in BattleStatCompositionTooltipTriggers)
        {
            battleStatCompositionTooltipTrigger.SetCharacter(character);
        }
    }

    /// <summary>
    /// In-battle view using the current stat values; the tooltip triggers are not given the battle
    /// character.
    /// </summary>
    public void SetCharacter(BattleCharacter battleCharacter)
    {
        BleedingEmpowerment.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.BLEED_EMPOWEREMENT) + "%";
        PoisonEmpowerment.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.POISON_EMPOWEREMENT) + "%";
        HealEmpowerText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.HEAL_EMPOWEREMENT) + "%";
        FireEmpowerText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.FIRE_EMPOWEREMENT) + "%";
        EarthEmpowerText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.EARTH_EMPOWEREMENT) + "%";
        AirEmpowerText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.AIR_EMPOWEREMENT) + "%";
        WaterEmpowerText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.WATER_EMPOWEREMENT) + "%";
        DarkEmpowerText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.DARK_EMPOWEREMENT) + "%";
        HolyEmpowerText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.HOLY_EMPOWEREMENT) + "%";
        DamageReductionText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.DAMAGE_RESIST) + "%";
    }
}
