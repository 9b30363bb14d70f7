using System.Collections.Generic;

/// <summary>
/// Owner of an ItemFilterUI, told when the filter changes and asked for the items to sort.
/// </summary>
public interface IItemFilterHandler
{
    void OnFilterChanged(ItemFilterUI itemFilterUI);
    List<ItemStack> OnAutoSort(ItemFilterUI itemFilterUI);
    TextManager GetTextManager();
}
