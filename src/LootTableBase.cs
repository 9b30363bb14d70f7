/*
 * Abstract loot table: subclasses turn a value modifier, a tier range and per-tier guaranteed
 * draws, described by the nested struct, into item stacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class LootTableBase : ScriptableObject
{
    public abstract List<ItemStack> GetRandomRewards(float modifierValue, UtilityClass.Tiers maxTier, UtilityClass.Tiers minTiers, List<GuaranteedRarityAmountStruct> guaranteedRarityAmountStructs);

    [Serializable]
    public struct GuaranteedRarityAmountStruct
    {
        public UtilityClass.Tiers Tier;
        public int GuaranteedAmount;
    }
}
