/// <summary>
/// One ingredient of a crafting recipe or camp action cost: the item and how many are needed.
/// </summary>
[System.Serializable]
public class CraftingIngredient
{
    public BaseItem Ingredient;
    public int Amount;
}
