/*
 * Fills a trait tooltip panel with localized name, description and effect text, each sized to a
 * 140-wide column. For any camping-action bonus effect it also opens the action tooltip. It then
 * stacks the active children vertically and sizes the panel to fit them.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class TraitTooltip : MonoBehaviour
{
	public RectTransform RectTransform;
	public List<RectTransform> Children;
	public RectTransform NameTextObject;
	public TextMeshProUGUI NameText;
	public TextMeshProUGUI DescriptionText;
	public TextMeshProUGUI EffectsText;
	public ToolTip ToolTip;


	public void SetTrait(Trait trait, TextManager textManager, Character characterContext)
	{
		this.NameText.text = UtilityClass.GetLocalizedStringTextWithVariables(trait.NameKey, trait.Name);
		
		// The name box gets the preferred height of the text at width 140, plus 4 of padding.
		this.NameTextObject.sizeDelta = new Vector2(140, UtilityClass.GetPrefferedValuesGivenWidth(this.NameText, 140, NameText.text).y + 4);

		this.DescriptionText.text = trait.GetDescription(textManager, characterContext);
		this.DescriptionText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(this.DescriptionText, 140, this.DescriptionText.text);

		this.EffectsText.text = trait.GetEffectDescription(textManager, characterContext);
		this.EffectsText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(this.EffectsText, 140, this.EffectsText.text);

		foreach(TraitEffect traitEffect in trait.Effects)
		{
			if(traitEffect.GetTraitEffectType() == TraitEffect.TraitEffectTypes.CAMPINGACTION_BONUS_TRAITEFFECT)
			{
				TraitBonusCampingAction traitCampingAction = traitEffect as TraitBonusCampingAction;
				ToolTip.ShowActionTooltip(traitCampingAction.BonusCampingAction, textManager);
			}
		}

		// Layout starts 2 below the top and adds the height of each active child. Children 20, 30
		// and 40 tall land at -2, -22 and -52, which leaves posy at 92 and makes the panel 94
		// tall. Inactive children take no space.
		float posy = 2;
		foreach(RectTransform rectTransform in Children)
		{
			if(rectTransform.gameObject.activeSelf)
			{
				rectTransform.anchoredPosition = new Vector2(0, -posy);
				posy += rectTransform.sizeDelta.y;
			}
		}
		this.RectTransform.sizeDelta = new Vector2(144, posy + 2);
	}
}
