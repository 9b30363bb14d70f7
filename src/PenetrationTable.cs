/*
 * Displays a character's six penetration stats (physical, magical, fire, earth, air and water) as
 * text labels. Values come either from a Character's battle stats or from a BattleCharacter's
 * current battle stats. Only the Character overload passes the character on to the composition
 * tooltip triggers. After a BattleCharacter update, the triggers keep whatever character they were
 * last given.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PenetrationTable : MonoBehaviour
{
    public TextMeshProUGUI PhysicalPenetration;
    public TextMeshProUGUI MagicalPenetration;
    public TextMeshProUGUI FirePenetration;
    public TextMeshProUGUI EarthPenetration;
    public TextMeshProUGUI AirPenetration;
    public TextMeshProUGUI WaterPenetration;

    /// <summary>
    /// Refreshed only by the Character overload. An empty list just means no tooltip gets a
    /// character.
    /// </summary>
    public List<BattleStatCompositionTooltipTrigger> BattleStatCompositionTooltipTriggers = new List<BattleStatCompositionTooltipTrigger>();
    public void SetCharacter(Character character)
    {
        PhysicalPenetration.text = character.GetBattleStat(UtilityClass.BattleStats.PHYSICAL_PENETRATION).ToString();
        MagicalPenetration.text = character.GetBattleStat(UtilityClass.BattleStats.MAGICAL_PENETRATION).ToString();
        FirePenetration.text = character.GetBattleStat(UtilityClass.BattleStats.FIRE_PENETRATION).ToString();
        EarthPenetration.text = character.GetBattleStat(UtilityClass.BattleStats.EARTH_PENETRATION).ToString();
        AirPenetration.text = character.GetBattleStat(UtilityClass.BattleStats.AIR_PENETRATION).ToString();
        WaterPenetration.text = character.GetBattleStat(UtilityClass.BattleStats.WATER_PENETRATION).ToString();

        foreach (var battleStatCompositionTooltipTrigger in BattleStatCompositionTooltipTriggers)
        {
            battleStatCompositionTooltipTrigger.SetCharacter(character);
        }
    }

    /// <summary>
    /// Reads GetCurrentBattleStat instead of GetBattleStat, so in-battle values are shown. The
    /// tooltip triggers are not touched here.
    /// </summary>
    public void SetCharacter(BattleCharacter battleCharacter)
    {
        PhysicalPenetration.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.PHYSICAL_PENETRATION).ToString();
        MagicalPenetration.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_PENETRATION).ToString();
        FirePenetration.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.FIRE_PENETRATION).ToString();
        EarthPenetration.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.EARTH_PENETRATION).ToString();
        AirPenetration.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.AIR_PENETRATION).ToString();
        WaterPenetration.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.WATER_PENETRATION).ToString();
    }
}
