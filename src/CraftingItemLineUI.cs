/*
 * Holds the references for one crafting-list line: its label text, the owning crafting window and
 * its recipe, which is null until assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CraftingItemLineUI : SelectionScript
{
    public Text ItemText;
    public CraftingWindowUI CraftingWindowUI; 
    public CraftingRecipe Recipe =null;
    public void SetRecipe(CraftingRecipe craftingRecipe)
    {
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
    }
}
