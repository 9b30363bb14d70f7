/*
 * Holds a list of NormalQuest templates from which new quest instances are made. Each
 * InstantiateARandomQuest overload picks a template and clones it. It may then attach random quest
 * map effects according to the GlobalVariableTable entry for the quest's difficulty. Finally it
 * rolls rewards whose size grows with those effects and with the current difficulty setting.
 * GetRandomRewards turns the global gold ranges and weighted item tables into a gold stack plus
 * item stacks, capped at four stacks.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Cinemachine;

[CreateAssetMenu(fileName = "New Quest", menuName = "Quests/QuestTemplate")]
public class QuestTemplate : ScriptableObject
{
    /// <summary>
    /// Must be non-empty for the first overload, which indexes it at a random position.
    /// </summary>
    public List<NormalQuest> BaseQuests;

    public BaseQuest InstantiateARandomQuest(Database database)
    {
        // Unity's integer Random.Range excludes the maximum, so each index from 0 to Count - 1 can
        // be drawn.
        var newQuest = BaseQuests[Random.Range(0, BaseQuests.Count)].GetNewInstance() as NormalQuest;
        var maxModifiersForDiff = GlobalVariableTable.GetInstance().NormalQuestRandomMapModifiers
            .FirstOrDefault(modifier => modifier.Difficulty == newQuest.Difficulty);
        // Makes up to MaxModifierAmount attempts, each passing ModifierChance on its own; an
        // effect that is not valid for the quest is dropped, and the same entry can be drawn on
        // several attempts. For example, a MaxModifierAmount of 3 adds between 0 and 3 effects.
        for (var i = 0; i < maxModifiersForDiff.MaxModifierAmount; i++)
        {
            if (UtilityClass.RandomChance(maxModifiersForDiff.ModifierChance))
            {
                var randomModifier = maxModifiersForDiff.PossibleQuestMapEffects[
                    Random.Range(0, maxModifiersForDiff.PossibleQuestMapEffects.Count)];
                if (randomModifier.ValidForQuest(newQuest))
                {
                    newQuest.QuestMapEffects.Add(randomModifier.GetNewInstance() as QuestMapEffect);
                }
            }
        }
        
        // The reward multiplier starts at 1 and adds each effect's RewardModifier plus the economy
        // modifier: effects of 0.1 and 0.2 with an economy modifier of -0.1 give 1.2.
        var modifier = 1f;
        foreach (var questEffect in newQuest.QuestMapEffects)
        {
            modifier += questEffect.RewardModifier;
        }

        modifier += database.CurrentDifficultySetting.EconomyRewardModifier;

        // Item tiers range from the quest's Difficulty up to Difficulty + 1, read as
        // UtilityClass.Tiers values.
        newQuest.Rewards = GetRandomRewards(newQuest, modifier,
            (UtilityClass.Tiers)(newQuest.Difficulty + 1),
            (UtilityClass.Tiers)newQuest.Difficulty, new List<LootTableBase.GuaranteedRarityAmountStruct>());
        
        return newQuest;
    }

    public BaseQuest InstantiateARandomQuest(int maxDifficulty, Database database)
    {
        NormalQuest newQuest = null;
        // This is not a random draw: the loop keeps the last template in list order whose
        // Difficulty is at most maxDifficulty, and the method returns null when none qualifies.
        foreach(var quest in BaseQuests){
            if(quest.Difficulty <= maxDifficulty){
                newQuest = quest.GetNewInstance() as NormalQuest;
                
            }
        }
        if (newQuest == null)
        {
            return null;
        }
        
        var maxModifiersForDiff = GlobalVariableTable.GetInstance().NormalQuestRandomMapModifiers
            .FirstOrDefault(modifier => modifier.Difficulty == newQuest.Difficulty);
        for (var i = 0; i < maxModifiersForDiff.MaxModifierAmount; i++)
        {
            if (UtilityClass.RandomChance(maxModifiersForDiff.ModifierChance))
            {
                var randomModifier = maxModifiersForDiff.PossibleQuestMapEffects[
                    Random.Range(0, maxModifiersForDiff.PossibleQuestMapEffects.Count)];
                if (randomModifier.ValidForQuest(newQuest))
                {
                    newQuest.QuestMapEffects.Add(randomModifier.GetNewInstance() as QuestMapEffect);
                }
            }
        }
        
        var modifier = 1f;
        foreach (var questEffect in newQuest.QuestMapEffects)
        {
            modifier += questEffect.RewardModifier;
        }
        
        modifier += database.CurrentDifficultySetting.EconomyRewardModifier;

        newQuest.Rewards = GetRandomRewards(newQuest, modifier,
            (UtilityClass.Tiers)(newQuest.Difficulty + 1),
            (UtilityClass.Tiers)newQuest.Difficulty, new List<LootTableBase.GuaranteedRarityAmountStruct>());

        return newQuest;
    }

    private List<ItemStack> GetRandomRewards(NormalQuest normalQuest, float modifierValue, UtilityClass.Tiers maxTier, UtilityClass.Tiers minTiers, List<LootTableBase.GuaranteedRarityAmountStruct> guaranteedRarityAmountStructs)
    {
        var stacks = new List<ItemStack>();
        var globalVariableTable = GlobalVariableTable.GetInstance();
        var lowerLimit = 0;
        var upperLimit = 0;
        List<ItemWeight.ItemWeightStruct> itemWeights = new();
        // Gold limits come from the first entry matching the quest type, scaled by difficulty:
        // LowerGoldLimit 100 with Difficulty 2 and a difficulty modifier of 0.25 gives 100 * 1.5 =
        // 150. With no matching entry both limits stay 0.
        foreach (var normalRewardStruct in globalVariableTable.NormalQuestTypeRewardValues)
        {
            if (normalRewardStruct.QuestType == normalQuest.GetQuestType())
            {
                lowerLimit = Mathf.RoundToInt(normalRewardStruct.LowerGoldLimit * (1 + normalQuest.Difficulty * globalVariableTable.NormalQuestTypeRewardValueDifficultyModifier));
                upperLimit = Mathf.RoundToInt(normalRewardStruct.UpperGoldLimit * (1 + normalQuest.Difficulty * globalVariableTable.NormalQuestTypeRewardValueDifficultyModifier));
                break;
            }
        }

        // With no entry for this difficulty, itemWeights stays the empty list rather than null.
        foreach (var difficultyValue in globalVariableTable.NormalQuestTypeDifficultyItemRewards)
        {
            if (difficultyValue.Difficulty == normalQuest.Difficulty)
            {
                itemWeights = difficultyValue.ItemWeightStructs;
                break;
            }
        }

        // The + 1 makes upperLimit reachable under Unity's exclusive integer maximum. The draw is
        // rounded to a multiple of ten before the multiplier applies, so 147 becomes 150, and a
        // multiplier of 1.2 turns that into 180.
        var randomMoney = RoundInTenSteps(Random.Range(lowerLimit, upperLimit + 1));

        var moneyStack = ScriptableObject.CreateInstance<ItemStack>();
        moneyStack.Amount = Mathf.RoundToInt(randomMoney * modifierValue);
        moneyStack.BaseItem = globalVariableTable.GoldItem;
        stacks.Add(moneyStack);
        
        
        if (itemWeights == null)
        {
            while (stacks.Count > 4)
            {
                stacks.RemoveAt(3);
            }
            return stacks;
        }

        var itemValue = 0;
        // The item value target is a separate draw that cannot reach upperLimit, times the same
        // multiplier.
        var itemValueWeHaveToReach = Mathf.RoundToInt(Random.Range(lowerLimit, upperLimit) * modifierValue);
        // Items are drawn until their summed Value times amount reaches the target. An item whose
        // ID matches an existing stack, including the gold stack, is added to that stack, and a
        // null draw ends the loop early with what has been gathered.
        while (itemValue < itemValueWeHaveToReach)
        {
            var randomItem = UtilityClass.GetRandomItemFromWeightedList(new List<ItemWeight.ItemWeightStruct>(),  itemWeights, maxTier, minTiers, out var amount);
            if (randomItem == null)
            {
                while (stacks.Count > 4)
                {
                    stacks.RemoveAt(3);
                }
                return stacks;
            }
            itemValue += randomItem.Value * amount;

            var stackForItem = stacks.FirstOrDefault(stack => stack.BaseItem.ID == randomItem.ID);
            if (stackForItem != null)
            {
                stackForItem.addAmount(amount);
            }
            else
            {
                stackForItem = ScriptableObject.CreateInstance<ItemStack>();
                stackForItem.Amount = amount;
                stackForItem.BaseItem = randomItem;
                stacks.Add(stackForItem);
            }
        }
        
        // Repeatedly removing index 3 keeps the first three stacks and the last one: six stacks
        // gold, a, b, c, d, e become gold, a, b, e.
        while (stacks.Count > 4)
        {
            stacks.RemoveAt(3);
        }
        
        return stacks;
    }

    /// <summary>
    /// Rounds to the nearest multiple of ten, with halves going up: 43 gives 40, 45 and 47 give 50,
    /// and 60 stays 60.
    /// </summary>
    public int RoundInTenSteps(int number)
    {
        var rest = number % 10; 

        if (rest == 0)
        {
           return number;
        }

        if (rest < 5)
        {
            return number - rest;

        }
        return number - rest + 10;
    }
}
