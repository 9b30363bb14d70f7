/*
 * Fills a fixed-width tooltip for a camping action and then sizes it. The title and description
 * are localized, and the cost list is built and, when a quest map context is given, colored
 * against the party inventory. The active child elements are then stacked top to bottom to get the
 * final height. Stacking reads each child's sizeDelta, so it runs last, after the text rects have
 * been resized to fit their content.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ActionTooltip : MonoBehaviour
{
    public RectTransform RectTransform;

    //Contains all other elements that make up this element
    public List<RectTransform> Children;

    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI DescriptionText;

    public GameObject RequirementsTitle;
    public TextMeshProUGUI RequirementsText;

    public void SetAction(CampingAction campingAction, TextManager textManager, QuestMapManager questMapManagerContext)
    {
        TitleText.text = UtilityClass.GetLocalizedStringTextWithVariables(campingAction.ActionNameKey, campingAction.ActionName);
        DescriptionText.text = UtilityClass.GetLocalizedStringTextWithVariables(campingAction.DescriptionKey, campingAction.Description);
        // The height comes from the text's preferred size at a width of 150, so the stacking below
        // sees the wrapped height.
        DescriptionText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(DescriptionText, 150, DescriptionText.text);

        // With no cost, the requirements title and text are hidden, which also takes them out of
        // the stacking below.
        if (campingAction.CraftingRecipeCost.Count > 0)
        {
            RequirementsTitle.gameObject.SetActive(true);
            RequirementsText.gameObject.SetActive(true);

            string recipeText = "";
            foreach (CraftingIngredient craftingIngredient in campingAction.CraftingRecipeCost)
            {
                CraftingIngredient craftingIngredientLambda = craftingIngredient;
                // A newline goes only between entries, so the text has no leading or trailing
                // break.
                if(recipeText != "")
                {
                    recipeText += "\n";
                }

                string ingredientText = craftingIngredientLambda.Ingredient.GetName(textManager, null) + " X " + craftingIngredientLambda.Amount;

                // Without a quest map context the entries stay uncolored.
                if (questMapManagerContext != null)
                {
                    Inventory partyInventory = questMapManagerContext.GetPartyInventory();

                    bool isAvailable = true;

                    // This check covers the whole recipe, not just the current ingredient, so
                    // every line gets the same color. With a cost of 2 Wood and 1 Iron and a party
                    // holding 5 Wood and 0 Iron, both lines turn red.
                    foreach (CraftingIngredient checkedIngredient in campingAction.CraftingRecipeCost)
                    {
                        if (partyInventory.GetAmountOfItem(checkedIngredient.Ingredient.ID) < checkedIngredient.Amount)
                        {
                            isAvailable = false;
                            break;
                        }
                    }

                    if (isAvailable)
                    {
                        ingredientText = "<color=green>" + ingredientText + "</color>";
                    }
                    else
                    {
                        ingredientText = "<color=red>" + ingredientText + "</color>";
                    }
                }

                recipeText += ingredientText;
            }

            RequirementsText.text = recipeText;
            RequirementsText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(RequirementsText, 150, RequirementsText.text);
        }
        else
        {
            RequirementsTitle.SetActive(false);
            RequirementsText.gameObject.SetActive(false);
        }

        // Stacks active children downward from a 2-unit top margin, in list order. Example: active
        // heights 20, 40 and 30, with one inactive child between them, are placed at y -2, -22 and
        // -62. That ends with currentPosY 92 and a total height of 94.
        float currentPosY = 2;
        foreach (RectTransform childElement in Children)
        {
            if (childElement.gameObject.activeSelf)
            {
                childElement.anchoredPosition = new Vector2(0, -currentPosY);

                currentPosY += childElement.sizeDelta.y;
            }
        }

        // The width is fixed at 154, and the extra 2 adds a bottom margin matching the top one.
        RectTransform.sizeDelta = new Vector2(154, currentPosY + 2);
    }
}
