/*
 * Outcome that rolls random items from a value-driven loot table, adds each stack to the hub
 * inventory and records the rolled list on the assignment state. The value budget combines a
 * modifier from the assigned characters with a bonus per reputation rank. The tier window comes
 * from MinTier and MaxTier, adjusted by the characters.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "AssignmentOutcomeItemReward", menuName = "Assigments/AssignmentOutcomeItemReward")]
public class AssignmentOutcomeItemReward : AssignmentOutcome
{
    public LootTableValueDriven LootTableValueDriven;
    public List<LootTableBase.GuaranteedRarityAmountStruct> GuaranteedRarityAmountStructs = new List<LootTableBase.GuaranteedRarityAmountStruct>();

    public UtilityClass.Tiers MinTier;
    public UtilityClass.Tiers MaxTier;
    /// <summary>
    /// Extra value modifier added for each reputation rank step.
    /// </summary>
    public float AdditionalValuePerRank;

    //BaseClass
    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.ITEM_REWARD;
    }

    public override void HandleOutcome(HubManager hubManager, List<Character> assignedCharacters, Assignment.AssignmentState assignmentState)
    {
        // The value argument is the loot modifier plus AdditionalValuePerRank times the reputation
        // rank index, for example 1.2 + 0.1 × 3 = 1.5. The max tier is passed before the min tier.
        List<ItemStack> lootItems = LootTableValueDriven.GetRandomRewards(UtilityClass.GetLoodModifier(assignedCharacters, hubManager.Database) + AdditionalValuePerRank * (int)UtilityClass.GetReputationRank(hubManager.Database.Reputation), (UtilityClass.Tiers)UtilityClass.GetLootMaxTier((int)MaxTier, assignedCharacters), (UtilityClass.Tiers)UtilityClass.GetLootMinTier((int)MinTier, assignedCharacters), GuaranteedRarityAmountStructs);

        foreach (ItemStack itemStack in lootItems)
        {
            hubManager.AddItem(itemStack.BaseItem, itemStack.Amount);
        }
        // Overwrites any GainedItems already on the state with this roll.
        assignmentState.GainedItems = lootItems;
    }


}
