/*
 * Fills the brave action tooltip with a name, a BP cost and an effect description. It then stacks
 * the active Children and sizes the root around them, the same way as the battle stat composition
 * tooltip but with widths from 181 to 185.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

public class BraveActionTooltip : MonoBehaviour
{
	public RectTransform RectTransform;

	public LocalizedString BPCostGameTextKey;

	public GameText.GameTextStruct BPCostGameText;

	public TextMeshProUGUI NameText;

	public TextMeshProUGUI BPCostText;

	public TextMeshProUGUI Description;

	public List<RectTransform> Children;

	public void SetBraveAction(ActionMoraleUIButton actionMoraleUIButton, TextManager textManager)
	{
		string amountText;
		// Instantaneous actions show X as their cost instead of a number from GetBPCost.
		if (actionMoraleUIButton.MoraleActionType != MoraleAction.MoraleActionTypes.INSTANTENOUS)
		{
			amountText = actionMoraleUIButton.GetBPCost().ToString();
		}
		else
		{
			amountText = "X";
		}
		BPCostText.text = UtilityClass.GetLocalizedStringTextWithVariables(BPCostGameTextKey, BPCostGameText, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", amountText) });
		NameText.text = textManager.GetBraveActionNameText(actionMoraleUIButton.MoraleActionType);
		Description.text = textManager.GetMoraleActionEffectText(actionMoraleUIButton.MoraleActionType);
		// The description is measured at width 181 before layout, so its height is final when the
		// children are stacked.
		Description.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(Description, 181f, Description.text);
		float yPosition = -1f;
		float totalHeight = 1f;
		float maxWidth = 185f;
		float bestWidth = 181f;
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
		// bestWidth starts at 181 and is capped at 185, so the root ends 185 to 189 wide.
		if (bestWidth > maxWidth)
		{
			bestWidth = maxWidth;
		}
		foreach (RectTransform child in Children)
		{
			if (child.gameObject.activeSelf)
			{
				child.sizeDelta = new Vector2(bestWidth, child.sizeDelta.y);
			}
		}
		RectTransform.sizeDelta = new Vector2(bestWidth + 4f, totalHeight + 1f);
	}
}
