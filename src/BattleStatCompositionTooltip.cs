/*
 * Builds a tooltip that splits one battle stat of a character into the sources that add to it,
 * then sizes itself to fit. GetComposition sets the title and writes one colored line per nonzero
 * source in a fixed order. It then measures the text, stacks the active Children from the top and
 * sizes the root RectTransform around them. Each source has a LocalizedString key and a
 * GameTextStruct, and the two are passed together to the localization helper to produce that
 * source's label.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

public class BattleStatCompositionTooltip : MonoBehaviour
{
	public RectTransform RectTransform;

	public List<RectTransform> Children;

	public TextMeshProUGUI TitleText;

	public TextMeshProUGUI CompositionText;

	public LocalizedString AchievementSourceTextKey;

	public LocalizedString AttributeSourceTextKey;

	public LocalizedString BraverySourceTextKey;

	public LocalizedString ClassSourceTextKey;

	public LocalizedString EquipmentSourceTextKey;

	public LocalizedString LevelSourceTextKey;

	public LocalizedString OtherSourceTextKey;

	public LocalizedString PassiveSourceTextKey;

	public LocalizedString TitleSourceTextKey;

	public LocalizedString TraitSourceTextKey;

	public LocalizedString BaseSourceTextKey;

	public GameText.GameTextStruct AchievementSourceText;

	public GameText.GameTextStruct AttributeSourceText;

	public GameText.GameTextStruct BraverySourceText;

	public GameText.GameTextStruct ClassSourceText;

	public GameText.GameTextStruct EquipmentSourceText;

	public GameText.GameTextStruct LevelSourceText;

	public GameText.GameTextStruct OtherSourceText;

	public GameText.GameTextStruct PassiveSourceText;

	public GameText.GameTextStruct TitleSourceText;

	public GameText.GameTextStruct TraitSourceText;

	public GameText.GameTextStruct BaseSourceText;

	/// <summary>
	/// Entries are read by key from the character's composition dictionary. Keys not in the fixed
	/// list below are never shown. The list order is the display order, with flat sources before
	/// percentile ones. A null or empty dictionary leaves CompositionText empty, but the layout
	/// still runs.
	/// </summary>
	public void GetComposition(Character character, UtilityClass.BattleStats battleStat, TextManager textManager)
	{
		TitleText.text = textManager.GetBattleStatDescription(battleStat);
		// Cleared first because lines are appended below, and the newline check relies on an empty
		// start.
		CompositionText.text = "";
		Dictionary<string, Character.BattleStatCompositionStruct> composition = character.GetComposition(battleStat);
		if (composition != null && composition.Count > 0)
		{
			foreach (string sourceKey in new List<string> { "BASE", "ATTRIBUTE", "LEVEL", "CLASS", "EQUIPMENT_FLAT", "TRAIT_FLAT", "PASSIVES_FLAT", "TITLE_FLAT", "ACHIEVEMENT_FLAT", "BRAVERY", "OTHER", "EQUIPMENT_PERCENTILE", "TRAIT_PERCENTILE", "PASSIVES_PERCENTILE", "TITLE_PERCENTILE", "ACHIEVEMENT_PERCENTILE" })
			{
				Character.BattleStatCompositionStruct value = composition.GetValueOrDefault(sourceKey);
				// Missing keys and zero amounts are skipped, so only sources that actually change
				// the stat get a line.
				if (value == null || value.Amount == 0)
				{
					continue;
				}
				string color = UtilityClass.LIGHTRED_HEX_COLOR;
				// Only positive amounts get an explicit plus, since a negative amount already
				// prints its own minus through ToString.
				string sign = "";
				if (value.Amount > 0)
				{
					sign = "+";
				}
				// Green marks a change in the stat's good direction: up for normal stats, down
				// where IsReverseGood holds. For example, -5 on a reverse-good stat is green with
				// no added sign, while -5 on a normal stat stays light red.
				if ((value.Amount > 0 && !UtilityClass.IsReverseGood(battleStat)) || (UtilityClass.IsReverseGood(battleStat) && value.Amount < 0))
				{
					color = "green";
				}
				if (CompositionText.text != "")
				{
					CompositionText.text += "\n";
				}
				string sourceText = "";
				// The label comes from the entry's source type, not from the dictionary key. A
				// source type with no case here leaves the label empty.
				switch (value.BattleStatCompositionSourceType)
				{
				case Character.BattleStatCompositionSources.ACHIEVEMENT:
					sourceText = UtilityClass.GetLocalizedStringTextWithVariables(AchievementSourceTextKey, AchievementSourceText);
					break;
				case Character.BattleStatCompositionSources.ATTRIBUTE:
					sourceText = UtilityClass.GetLocalizedStringTextWithVariables(AttributeSourceTextKey, AttributeSourceText);
					break;
				case Character.BattleStatCompositionSources.BRAVE_STATE:
					sourceText = UtilityClass.GetLocalizedStringTextWithVariables(BraverySourceTextKey, BraverySourceText);
					break;
				case Character.BattleStatCompositionSources.CLASS:
					sourceText = UtilityClass.GetLocalizedStringTextWithVariables(ClassSourceTextKey, ClassSourceText);
					break;
				case Character.BattleStatCompositionSources.EQUIPMENT:
					sourceText = UtilityClass.GetLocalizedStringTextWithVariables(EquipmentSourceTextKey, EquipmentSourceText);
					break;
				case Character.BattleStatCompositionSources.LEVEL:
					sourceText = UtilityClass.GetLocalizedStringTextWithVariables(LevelSourceTextKey, LevelSourceText);
					break;
				case Character.BattleStatCompositionSources.OTHER:
					sourceText = UtilityClass.GetLocalizedStringTextWithVariables(OtherSourceTextKey, OtherSourceText);
					break;
				case Character.BattleStatCompositionSources.PASSIVES:
					sourceText = UtilityClass.GetLocalizedStringTextWithVariables(PassiveSourceTextKey, PassiveSourceText);
					break;
				case Character.BattleStatCompositionSources.TITLE:
					sourceText = UtilityClass.GetLocalizedStringTextWithVariables(TitleSourceTextKey, TitleSourceText);
					break;
				case Character.BattleStatCompositionSources.TRAIT:
					sourceText = UtilityClass.GetLocalizedStringTextWithVariables(TraitSourceTextKey, TraitSourceText);
					break;
				case Character.BattleStatCompositionSources.BASE:
					sourceText = UtilityClass.GetLocalizedStringTextWithVariables(BaseSourceTextKey, BaseSourceText);
					break;
				}
				string valueText = value.Amount.ToString();
				// A percent sign is added when either this entry is percentile or the stat itself
				// is a percentile stat.
				if (value.Percentile || UtilityClass.IsPercentile(battleStat))
				{
					valueText += "%";
				}
				string line = UtilityClass.GetLocalizedStringTextWithVariables(textManager.BattleStatCompositionLine, new List<VariableReplacer>
				{
					new VariableReplacer("#SIGN", sign),
					new VariableReplacer("#VALUE", valueText),
					new VariableReplacer("#SOURCE", sourceText)
				});
				CompositionText.text += $"<color={color}>{line}</color>";
			}
		}
		// The text is measured at width 124 before the child loop, so its height is final when the
		// children are stacked.
		CompositionText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(CompositionText, 124f, CompositionText.text);
		// Active children are stacked from the top, starting 1 unit down. totalHeight starts at 1 to
		// match, so the total height keeps that top margin.
		float yPosition = -1f;
		float totalHeight = 1f;
		float maxWidth = 124f;
		float bestWidth = 120f;
		// Only active children take space, and the widest raises bestWidth above 120. Example:
		// active heights 20 and 30 get y positions -1 and -21, and totalHeight becomes 51.
		foreach (RectTransform child in Children)
		{
			if (child.gameObject.activeSelf)
			{
				if (child.sizeDelta.x > bestWidth)
				{
					bestWidth = child.sizeDelta.x;
				}
				child.anchoredPosition = new Vector2(0f, yPosition);
				totalHeight += child.sizeDelta.y;
				yPosition -= child.sizeDelta.y;
			}
		}
		if (bestWidth > maxWidth)
		{
			bestWidth = maxWidth;
		}
		// The second pass gives every active child the same width, clamped to 124, so the rows
		// line up.
		foreach (RectTransform child in Children)
		{
			if (child.gameObject.activeSelf)
			{
				child.sizeDelta = new Vector2(bestWidth, child.sizeDelta.y);
			}
		}
		// bestWidth lies in 120..124, so the root is 124 to 128 wide. In the example above it is
		// 52 high.
		RectTransform.sizeDelta = new Vector2(bestWidth + 4f, totalHeight + 1f);
	}
}
