/*
 * Loot table that draws rewards until their summed value reaches a random target. Both public
 * methods follow three steps: one draw per guaranteed-tier entry limited to that tier, then
 * weighted draws within the tier range until the target is met, then an independent chance roll
 * for each simple-roll entry. Repeated item IDs from the first two steps merge into one stack,
 * while simple-roll items always get a stack of their own. GetRandomRewards derives the target
 * from ValueLimit times a modifier, and GetRandomRewardsWithValue takes it from a given value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using  System.Linq;

[CreateAssetMenu(fileName = "New LootTableValueDriven", menuName = "Items/LootTableValueDriven")]
public class LootTableValueDriven : LootTableBase
{
    [SerializeField]
    public List<ItemWeight.ItemWeightStruct> PossibleItems = new List<ItemWeight.ItemWeightStruct>();
    [SerializeField]
    public List<ItemWeight.ItemWeightStruct> PossibleItemsTierIndependent = new List<ItemWeight.ItemWeightStruct>();
    [SerializeField]
    public List<Loot> PossibleItemsSimpleroll = new List<Loot>();
    public ItemDatabase ItemDatabaseToFill;
    public int ValueLimit;

    public override List<ItemStack> GetRandomRewards(float modifierValue, UtilityClass.Tiers maxTier, UtilityClass.Tiers minTier, List<GuaranteedRarityAmountStruct> guaranteedRarityAmountStructs)
    {
        int totalValue = 0;
        // The target falls within about 15% either side of ValueLimit * modifierValue. Example:
        // ValueLimit 100 and modifier 1.0 give Range(85, 115), so 85 to 114, because the integer
        // upper bound is excluded.
        int neededValue = UnityEngine.Random.Range(Mathf.RoundToInt(ValueLimit * modifierValue * 0.85f), Mathf.RoundToInt(ValueLimit * modifierValue * 1.15f));
        // When the range yields 0, the target becomes 1, so the fill loop draws at least one item.
        if (neededValue == 0) neededValue++;

        List<ItemStack> rewards = new List<ItemStack>();

        foreach (GuaranteedRarityAmountStruct guaranteedRarityAmountStruct in guaranteedRarityAmountStructs)
        {
            int amount;
            // Passing the same tier as both maximum and minimum, with an empty tier-independent
            // list, limits this draw to that tier's entries in PossibleItems.
            BaseItem baseItem = UtilityClass.GetRandomItemFromWeightedList(PossibleItems, new List<ItemWeight.ItemWeightStruct>(), guaranteedRarityAmountStruct.Tier, guaranteedRarityAmountStruct.Tier, out amount);
            // When the tier has no item, the result is null and that guarantee is skipped without
            // adding value.
            if (baseItem == null)
                continue;

            // Guaranteed items count toward the target, so they reduce how many fill draws follow.
            totalValue += baseItem.Value * amount;

            // Stacks are matched by item ID, so a repeated draw of one item adds to the existing
            // stack.
            ItemStack stack = rewards.FirstOrDefault(stack => { return stack.BaseItem.ID == baseItem.ID; });

            if (stack != null)
                stack.addAmount(amount);
            else
            {
                stack = CreateInstance<ItemStack>();
                stack.Amount = amount;
                // Each new stack holds its own instance from GetNewInstance rather than the shared
                // asset.
                stack.BaseItem = baseItem.GetNewInstance() as BaseItem;
                rewards.Add(stack);
            }
        }

        // The loop ends only once the total value reaches the target, so each draw has to add
        // positive value for it to finish.
        while (totalValue < neededValue)
        {
            int amount;
            BaseItem baseItem = UtilityClass.GetRandomItemFromWeightedList(PossibleItems, PossibleItemsTierIndependent, maxTier, minTier, out amount);

            totalValue += baseItem.Value * amount;

            ItemStack stack = rewards.FirstOrDefault(stack => { return stack.BaseItem.ID == baseItem.ID; });

            if (stack != null)
                stack.addAmount(amount);
            else
            {
                stack = CreateInstance<ItemStack>();
                stack.Amount = amount;
                stack.BaseItem = baseItem.GetNewInstance() as BaseItem;
                rewards.Add(stack);
            }
        }

        foreach(Loot loot in PossibleItemsSimpleroll)
        {
            if (UtilityClass.RandomChance(loot.LootChance))
            {
                int amount = loot.Amount;

                // A configured amount of zero or less still yields one item.
                if (amount <= 0)
                    amount = 1;

                // Simple-roll loot becomes a separate stack that is not merged and does not count
                // toward the value target.
                ItemStack stack = CreateInstance<ItemStack>();
                stack.Amount = amount;
                stack.BaseItem = loot.BaseItem.GetNewInstance() as BaseItem;
                rewards.Add(stack);
            }
        }

        return rewards;
    }

    public List<ItemStack> GetRandomRewardsWithValue(int value, UtilityClass.Tiers maxTier, UtilityClass.Tiers minTier, List<GuaranteedRarityAmountStruct> guaranteedRarityAmountStructs)
    {
        int totalValue = 0;
        // Same as GetRandomRewards, except the target comes straight from value. Example: 200
        // gives Range(170, 230).
        int neededValue = UnityEngine.Random.Range(Mathf.RoundToInt(value * 0.85f), Mathf.RoundToInt(value * 1.15f));
        if (neededValue == 0) neededValue++;

        List<ItemStack> rewards = new List<ItemStack>();

        foreach (GuaranteedRarityAmountStruct guaranteedRarityAmountStruct in guaranteedRarityAmountStructs)
        {
            int amount;
            BaseItem baseItem = UtilityClass.GetRandomItemFromWeightedList(PossibleItems, new List<ItemWeight.ItemWeightStruct>(), guaranteedRarityAmountStruct.Tier, guaranteedRarityAmountStruct.Tier, out amount);
            if (baseItem == null)
                continue;
            totalValue += baseItem.Value * amount;

            ItemStack stack = rewards.FirstOrDefault(stack => { return stack.BaseItem.ID == baseItem.ID; });

            if (stack != null)
                stack.addAmount(amount);
            else
            {
                stack = CreateInstance<ItemStack>();
                stack.Amount = amount;
                stack.BaseItem = baseItem.GetNewInstance() as BaseItem;
                rewards.Add(stack);
            }
        }

        while (totalValue < neededValue)
        {
            int amount;
            BaseItem baseItem = UtilityClass.GetRandomItemFromWeightedList(PossibleItems, PossibleItemsTierIndependent, maxTier, minTier, out amount);

            totalValue += baseItem.Value * amount;

            ItemStack stack = rewards.FirstOrDefault(stack => { return stack.BaseItem.ID == baseItem.ID; });

            if (stack != null)
                stack.addAmount(amount);
            else
            {
                stack = CreateInstance<ItemStack>();
                stack.Amount = amount;
                stack.BaseItem = baseItem.GetNewInstance() as BaseItem;
                rewards.Add(stack);
            }
        }

        foreach (Loot loot in PossibleItemsSimpleroll)
        {
            if (UtilityClass.RandomChance(loot.LootChance))
            {
                int amount = loot.Amount;

                if (amount <= 0)
                    amount = 1;

                ItemStack stack = CreateInstance<ItemStack>();
                stack.Amount = amount;
                stack.BaseItem = loot.BaseItem.GetNewInstance() as BaseItem;
                rewards.Add(stack);
            }
        }

        return rewards;
    }

    private void OnValidate()
    {
    }
}
