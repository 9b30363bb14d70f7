/*
 * Fills seven text fields, one per damage type resistance, from one of three sources. The
 * Character overload shows GetBattleStat values and passes the character on to every tooltip
 * trigger; the BattleCharacter overload shows GetCurrentBattleStat values; the CharacterClass
 * overload shows the class stat bonus wrapped by AddColorTags. Only the Character overload touches
 * the tooltip triggers, so after the other two overloads the triggers still hold whichever
 * character was set last through it.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageResistanceTableUI : MonoBehaviour
{
    /// <summary>
    /// Filled in the inspector; each entry gets the character in the Character overload so its
    /// tooltip can show that stat's composition.
    /// </summary>
    public List<BattleStatCompositionTooltipTrigger> BattleStatCompositionTooltipTriggers = new List<BattleStatCompositionTooltipTrigger>();

    public TMPro.TextMeshProUGUI PhysicalResistanceText;
    public TMPro.TextMeshProUGUI FireResistanceText;
    public TMPro.TextMeshProUGUI EarthResistanceText;
    public TMPro.TextMeshProUGUI AirResistanceText;
    public TMPro.TextMeshProUGUI WaterResistanceText;
    public TMPro.TextMeshProUGUI HolyResistanceText;
    public TMPro.TextMeshProUGUI DarkResistanceText;

    /// <summary>
    /// Shows the values returned by GetBattleStat for each of the seven resistances, converted with
    /// ToString.
    /// </summary>
    public void SetCharacter(Character character)
    {
        PhysicalResistanceText.text = character.GetBattleStat(UtilityClass.BattleStats.PHYSICAL_RESISTANCE).ToString();
        FireResistanceText.text = character.GetBattleStat(UtilityClass.BattleStats.FIRE_RESISTANCE).ToString();
        EarthResistanceText.text = character.GetBattleStat(UtilityClass.BattleStats.EARTH_RESISTANCE).ToString();
        AirResistanceText.text = character.GetBattleStat(UtilityClass.BattleStats.AIR_RESISTANCE).ToString();
        WaterResistanceText.text = character.GetBattleStat(UtilityClass.BattleStats.WATER_RESISTANCE).ToString();
        HolyResistanceText.text = character.GetBattleStat(UtilityClass.BattleStats.HOLY_RESISTANCE).ToString();
        DarkResistanceText.text = character.GetBattleStat(UtilityClass.BattleStats.DARK_RESISTANCE).ToString();
        // An empty list is fine; no trigger is updated.
        foreach (BattleStatCompositionTooltipTrigger battleStatCompositionTooltipTrigger in BattleStatCompositionTooltipTriggers)
        {
            battleStatCompositionTooltipTrigger.SetCharacter(character);
        }
    }

    /// <summary>
    /// Uses GetCurrentBattleStat, the battle-time value, and leaves the tooltip triggers untouched.
    /// </summary>
    public void SetCharacter(BattleCharacter battleCharacter)
    {
        PhysicalResistanceText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.PHYSICAL_RESISTANCE).ToString();
        FireResistanceText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.FIRE_RESISTANCE).ToString();
        EarthResistanceText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.EARTH_RESISTANCE).ToString();
        AirResistanceText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.AIR_RESISTANCE).ToString();
        WaterResistanceText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.WATER_RESISTANCE).ToString();
        HolyResistanceText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.HOLY_RESISTANCE).ToString();
        DarkResistanceText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.DARK_RESISTANCE).ToString();
    }

    /// <summary>
    /// Shows only the class's bonus per resistance, not a full stat.
    /// </summary>
    public void SetCharacterClass(CharacterClass characterClass)
    {
        // The false argument is passed unchanged to AddColorTags for every resistance.
        PhysicalResistanceText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.PHYSICAL_RESISTANCE), false);
        FireResistanceText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.FIRE_RESISTANCE), false);
        EarthResistanceText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.EARTH_RESISTANCE), false);
        AirResistanceText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.AIR_RESISTANCE), false);
        WaterResistanceText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.WATER_RESISTANCE), false);
        HolyResistanceText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.HOLY_RESISTANCE), false);
        DarkResistanceText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.DARK_RESISTANCE), false);
    }
}
