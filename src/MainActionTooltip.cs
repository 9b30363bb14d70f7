/*
 * Shows the name, description and action point cost of a main action button, and sizes the tooltip
 * around its active children.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class MainActionTooltip : MonoBehaviour
{
    /// <summary>
    /// One entry per action type; SetMainAction uses the first entry whose ActionType matches. Each
    /// localized key is passed together with the game text beside it.
    /// </summary>
    [System.Serializable]
    public struct MainActionTooltipTexts
    {
        public MainActionButtonUI.ActionTypes ActionType;
        public LocalizedString NameTextKey;
        public GameText.GameTextStruct NameText;
        public LocalizedString DescriptionTextKey;
        public GameText.GameTextStruct DescriptionText;
    }

    public List<MainActionTooltipTexts> AllMainActionTooltipTexts;
    public List<GameObject> NormalActionCostPoint;
    public GameObject MoveActionPoint;

    public RectTransform RectTransform;
    public TMPro.TextMeshProUGUI NameText;
    public TMPro.TextMeshProUGUI Description;
    public List<RectTransform> Children;

    public void SetMainAction(MainActionButtonUI mainActionButtonUI, TextManager textManager)
    {
        // A move shows only the move point and no cost points. Other actions show the first
        // actionCost points; for example, cost 2 with 4 points shows points 0 and 1, and a cost
        // above the count shows all of them.
        int actionCost = 0;
        this.MoveActionPoint.SetActive(false);
        if (mainActionButtonUI.ActionType != MainActionButtonUI.ActionTypes.MOVE)
        {
            actionCost = mainActionButtonUI.GetActionPointCost();
        }
        else
        {
            this.MoveActionPoint.SetActive(true);
        }

        for (int i = 0; i < this.NormalActionCostPoint.Count; i++)
        {
            this.NormalActionCostPoint[i].SetActive(i < actionCost);
        }

        // With no matching entry, FirstOrDefault yields the default struct.
        MainActionTooltipTexts mainActionTooltipTexts = this.AllMainActionTooltipTexts.FirstOrDefault(tooltip => tooltip.ActionType == mainActionButtonUI.ActionType);
        this.NameText.text = UtilityClass.GetLocalizedStringTextWithVariables(mainActionTooltipTexts.NameTextKey, mainActionTooltipTexts.NameText);
        this.Description.text = UtilityClass.GetLocalizedStringTextWithVariables(mainActionTooltipTexts.DescriptionTextKey, mainActionTooltipTexts.DescriptionText);
        this.Description.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(this.Description, 140f, this.Description.text);
        // Active children are stacked downward starting at -1. Width starts at 140, grows to the
        // widest active child and is capped at 144, and every active child then gets that width.
        // For example, heights 20 and 40 with widths 130 and 150 give positions -1 and -21, width
        // 144, and a panel of 148 by 62.
        float currentHigh = -1;
        float totalHigh = 1;
        float maxWidth = 144f;
        float currentWidth = 140f;
        foreach (RectTransform child in this.Children)
        {
            if (child.gameObject.activeSelf)
            {
                if (child.sizeDelta.x > currentWidth)
                {
                    currentWidth = child.sizeDelta.x;
                }
                child.anchoredPosition = new Vector2(0, currentHigh);
                totalHigh += child.sizeDelta.y;
                currentHigh -= child.sizeDelta.y;
            }
        }
        if (currentWidth > maxWidth)
        {
            currentWidth = maxWidth;
        }
        foreach (RectTransform child in this.Children)
        {
            if (child.gameObject.activeSelf)
            {
                child.sizeDelta = new Vector2(currentWidth, child.sizeDelta.y);
            }
        }
        this.RectTransform.sizeDelta = new Vector2(currentWidth + 4, totalHigh + 1);
    }
}
