/*
 * Hover trigger that opens the battle stat composition tooltip for one stat of its assigned
 * Character, but only when that stat has something nonzero to show.
 */
using System.Collections.Generic;

public class BattleStatCompositionTooltipTrigger : TooltipHandler
{
	public Character Character;

	public TextManager TextManager;

	public UtilityClass.BattleStats BattleStats;

	public override void ShowTooltip()
	{
		if (Character != null)
		{
			Dictionary<string, Character.BattleStatCompositionStruct> composition = Character.GetComposition(BattleStats);
			if (composition != null && composition.Count > 0)
			{
				// The tooltip skips zero entries, so an all-zero composition would show only a
				// title. It is therefore not opened unless at least one source is nonzero.
				bool hasNonzeroSource = false;
				foreach (KeyValuePair<string, Character.BattleStatCompositionStruct> item in composition)
				{
					if (item.Value.Amount != 0)
					{
						hasNonzeroSource = true;
						break;
					}
				}
				if (hasNonzeroSource)
				{
					UtilityClass.FindTextManager(ref TextManager);
					ToolTip.ShowBattleStatCompositionTooltip(Character, BattleStats, TextManager);
				}
			}
		}
	}

	public void SetCharacter(Character character)
	{
		Character = character;
	}
}
