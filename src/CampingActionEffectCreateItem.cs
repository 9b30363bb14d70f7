/*
 * Adds a stack of a configured item, in a random amount, to the quest map's item preview. The
 * targeted overload ignores its character and does the same.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CampingActionEffectCreateItem ", menuName = "Camping/CampingActionEffectCreateItem ")]
public class CampingActionEffectCreateItem : CampingActionEffect
{
    public BaseItem BaseItem;
    public UtilityClass.RandomRange Amount;
    public override List<Character> ApplyEffect(Character assignee, QuestMapManager questMapManager, CampingAction campingAction)
    {
        ItemStack itemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
        itemStack.BaseItem = Instantiate(BaseItem);
        // The integer Random.Range excludes its maximum, so Min 1 and MaxExcl 4 give 1, 2 or 3.
        itemStack.Amount = Random.Range(Amount.MinValue, Amount.MaxExclValue);
        questMapManager.AddItemsPreview(new List<ItemStack>() { itemStack });

        // The assignee is returned so that it is the character shown for the action.
        return new List<Character>() { assignee };
    }

    public override List<Character> ApplyEffect(Character assignee, Character character, CampingAction campingAction, QuestMapManager questMapManager)
    {
        return ApplyEffect(assignee, questMapManager, campingAction);

    }
}
