using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// Tooltip for a brave action: name, BP cost and description, laid out like the stat composition
/// tooltip but with a width from 181 to 185.
/// </summary>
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
		// Instantaneous actions have no fixed cost, so "X" is shown in place of a number.
		if (actionMoraleUIButton.MoraleActionType != MoraleAction.MoraleActionTypes.INSTANTENOUS)
		{
			int bPCost = actionMoraleUIButton.GetBPCost();
			amountText = bPCost.ToString();
		}
		else
		{
			amountText = "X";
		}
		BPCostText.text = UtilityClass.GetLocalizedStringTextWithVariables(BPCostGameTextKey, BPCostGameText, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", amountText) });
		NameText.text = textManager.GetBraveActionNameText(actionMoraleUIButton.MoraleActionType);
		Description.text = textManager.GetMoraleActionEffectText(actionMoraleUIButton.MoraleActionType);
		Description.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(Description, 181f, Description.text);
		float num = -1f;
		float num2 = 1f;
		float x = 185f;
		float bestWidth = 181f;
		foreach (RectTransform child in Children)
		{
			if (child.gameObject.activeSelf)
			{
				if (child.sizeDelta.x > bestWidth)
				{
					bestWidth = child.sizeDelta.x;
				}
				child.anchoredPosition = new Vector2(0f, num);
				num2 += child.sizeDelta.y;
				num -= child.sizeDelta.y;
			}
		}
		if (bestWidth > x)
		{
			bestWidth = x;
		}
		foreach (RectTransform child2 in Children)
		{
			if (child2.gameObject.activeSelf)
			{
				child2.sizeDelta = new Vector2(bestWidth, child2.sizeDelta.y);
			}
		}
		RectTransform.sizeDelta = new Vector2(bestWidth + 4f, num2 + 1f);
	}
}
