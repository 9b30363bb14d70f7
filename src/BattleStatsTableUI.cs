/*
 * Fills a fixed table of battle stat text fields from one of three sources: a Character's stats, a
 * BattleCharacter's current values, or a CharacterClass's stat bonuses. Only the Character
 * overload points the composition tooltip triggers at the character. After the other overloads,
 * the triggers keep whatever character they last received.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class BattleStatsTableUI : MonoBehaviour
{
	public TextMeshProUGUI PhysicalDamageText;

	public TextMeshProUGUI MagicalDamageText;

	public TextMeshProUGUI AccuracyText;

	public TextMeshProUGUI CritText;

	public TextMeshProUGUI DodgeText;

	public TextMeshProUGUI BlockText;

	public TextMeshProUGUI SpeedText;

	public TextMeshProUGUI HitpointsText;

	public TextMeshProUGUI MovementText;

	public List<BattleStatCompositionTooltipTrigger> BattleStatCompositionTooltipTriggers = new List<BattleStatCompositionTooltipTrigger>();

	/// <summary>
	/// Shows a character's stat values. Hitpoints come from getHitpoints rather than from
	/// GetBattleStat.
	/// </summary>
	public void SetCharacter(Character character)
	{
		// Values are printed with plain ToString, with no percent signs or color tags.
		PhysicalDamageText.text = character.GetBattleStat(UtilityClass.BattleStats.PHYSICAL_DAMAGE).ToString();
		MagicalDamageText.text = character.GetBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE).ToString();
		AccuracyText.text = character.GetBattleStat(UtilityClass.BattleStats.ACCURACY).ToString();
		CritText.text = character.GetBattleStat(UtilityClass.BattleStats.CRITCHANCE).ToString();
		DodgeText.text = character.GetBattleStat(UtilityClass.BattleStats.DODGE).ToString();
		BlockText.text = character.GetBattleStat(UtilityClass.BattleStats.BLOCK).ToString();
		SpeedText.text = character.GetBattleStat(UtilityClass.BattleStats.SPEED).ToString();
		MovementText.text = character.GetBattleStat(UtilityClass.BattleStats.MOVEMENT).ToString();
		// HitpointsText is optional in every overload. A table without it skips the hitpoints row.
		if (HitpointsText != null)
		{
			HitpointsText.text = character.getHitpoints().ToString();
		}
		// Each trigger receives the character, so hovering a stat explains this character's
		// values.
		foreach (BattleStatCompositionTooltipTrigger battleStatCompositionTooltipTrigger in BattleStatCompositionTooltipTriggers)
		{
			battleStatCompositionTooltipTrigger.SetCharacter(character);
		}
	}

	/// <summary>
	/// Shows current in-battle values, with hitpoints read through the HITPOINTS stat. The tooltip
	/// triggers are not updated here.
	/// </summary>
	public void SetCharacter(BattleCharacter battleCharacter)
	{
		PhysicalDamageText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.PHYSICAL_DAMAGE).ToString();
		MagicalDamageText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE).ToString();
		AccuracyText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.ACCURACY).ToString();
		CritText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.CRITCHANCE).ToString();
		DodgeText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.DODGE).ToString();
		BlockText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.BLOCK).ToString();
		SpeedText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.SPEED).ToString();
		MovementText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.MOVEMENT).ToString();
		if (HitpointsText != null)
		{
			HitpointsText.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS).ToString();
		}
	}

	/// <summary>
	/// Shows class bonuses wrapped by AddColorTags. MovementText is not written, so it keeps its
	/// previous text.
	/// </summary>
	public void SetCharacterClass(CharacterClass characterClass)
	{
		PhysicalDamageText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.PHYSICAL_DAMAGE));
		MagicalDamageText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.MAGICAL_DAMAGE));
		AccuracyText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.ACCURACY));
		CritText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.CRITCHANCE));
		DodgeText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.DODGE));
		BlockText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.BLOCK));
		SpeedText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.SPEED));
		if (HitpointsText != null)
		{
			HitpointsText.text = UtilityClass.AddColorTags(characterClass.GetStatBonus(UtilityClass.BattleStats.HITPOINTS));
		}
	}
}
