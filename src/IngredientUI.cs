/*
 * Shows one crafting ingredient's icon and how many of it the player holds against the total
 * needed for a given craft amount, coloured green when enough is held.
 */
using UnityEngine;
using UnityEngine.UI;

public class IngredientUI : TooltipHandler
{
    public CraftingIngredient Ingredient;
    public Image IngredientImage;
    public TMPro.TextMeshProUGUI Amount;

    public HubManager HubManager;

    public void SetIngredient(CraftingIngredient craftingIngredient, HubManager hubManager, int amount)
    {
        HubManager = hubManager;
        Ingredient = craftingIngredient;
        IngredientImage.sprite = craftingIngredient.Ingredient.GetItemSprite();

        int itemAmount = HubManager.GetItemAmount(craftingIngredient.Ingredient);
        
        // The requirement scales with amount: needing 2 per craft with amount 3 means 6, so
        // holding 5 stays white and shows "5/6".
        if(itemAmount >= craftingIngredient.Amount * amount)
        {
            Amount.color = UtilityClass.GREEN;
        }
        else
        {
            Amount.color = UtilityClass.WHITE;
        }

        if (craftingIngredient.Ingredient.ID != "6b6e6f54-99b6-4f02-a460-4c020cd222a2") //No ingredient
        {
            Amount.text = itemAmount.ToString() + "/" + (craftingIngredient.Amount * amount).ToString();
        } else
        {
            // In this branch only the required total is shown, without the held count.
            Amount.text = (craftingIngredient.Amount * amount).ToString();
        }
    }

    public override void ShowTooltip()
    {
        ToolTip.ShowItemTooltip(Ingredient.Ingredient, null, HubManager.TextManager, this, false);
    }
}
