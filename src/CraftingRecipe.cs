/*
 * Crafting recipe asset. IsCraftable checks the hub's gold against GoldCost times the amount, and
 * each ingredient's stock against its Amount times the amount. For example, GoldCost 50 for 3
 * crafts needs 150 gold; an amount of 0 always passes.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "New Recipe", menuName = "Crafting/Recipe")]
public class CraftingRecipe : BaseScriptableObject
{
   public BaseItem baseItem;
   public List<CraftingIngredient> Ingredients = new List<CraftingIngredient>();
   public int GoldCost;
   public ObjectRequirements.ObjectRequirementStruct GuildRequirement;

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }

    public bool IsCraftable(HubManager hubManager, int amount)
    {
        if(GoldCost * amount > hubManager.GetGold())
        {
            return false;
        }
        foreach(var ingredient in Ingredients)
        {
            if(hubManager.GetItemAmount(ingredient.Ingredient) < ingredient.Amount * amount)
            {
                return false;
            }
        }
        return true;
    }
}
