/*
 * Pages through localized result text, then on the last call closes the popup and starts a battle.
 * The enemy encounter is chosen by quest rank and encounter points, then leveled by difficulty
 * plus a level modifier. Rewards are built from new instances of the fixed rewards, rolled loot,
 * and any items waiting in the global database. Cloned extra allies and the quest map's global
 * allies join the fight. NextEvent and FleeEvent are passed on to the battle start.
 */
using System.Collections.Generic;
using UnityEngine;

public class DecisionBattleResult : EventDecisionResult
{
    public List<BaseNonPlayableCharacter> AdditionalAllies = new List<BaseNonPlayableCharacter>();
    public EncounterTable EncounterTable;
    public BattleManagerV2.BattleStarts BattleResultType;
    public List<ItemStack> AdditionalRewards = new List<ItemStack>();
    public List<LootTableValueDriven> LootTableValueDrivens;
    public WorldEvent FleeEvent;



    /// <summary>
    /// Each call shows the page at NextIndex and advances. Once NextIndex reaches ResultText.Count,
    /// the battle starts instead. For example, with 2 pages, calls 1 and 2 show text and call 3
    /// closes the popup and starts the battle.
    /// </summary>
    public override void HandleNextPage()
    {
        if (NextIndex < ResultText.Count)
        {

            EventPopup.SetEventDescription(UtilityClass.GetLocalizedStringTextWithVariables(ResultTextKeys[NextIndex], ResultText[NextIndex], GetCustomVariableReplacers()), this);
            NextIndex++;
        }
        else
        {
            EventPopup.CloseEventPopup(PreserveEventTile);

            EnemyEncounter enemyEncounter = EncounterTable.GetEnemyEncounterByRank(EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.EnemyRank, EventPopup.QuestMapManager.GetEnemyEncounterPoints(), false);
            enemyEncounter.SetEnemyLevels(EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty, EventPopup.QuestMapManager.GetEnemyLevelModifier());

            List<ItemStack> additionalRewards = new List<ItemStack>();

            foreach (ItemStack itemStack in AdditionalRewards)
            {
                // Each configured stack contributes a new instance rather than being passed on
                // itself.
                additionalRewards.Add(itemStack.GetNewInstance());
            }

            // LootTableValueDrivens has no initializer, so it may be null. Rolls use the quest
            // map's loot modifier and tier bounds, with an empty guaranteed-rarity list.
            if (LootTableValueDrivens != null)
            {
                foreach (LootTableValueDriven lootTableValueDriven in LootTableValueDrivens)
                {
                    additionalRewards.AddRange(lootTableValueDriven.GetRandomRewards(EventPopup.QuestMapManager.GetLootModifier(), EventPopup.QuestMapManager.GetLootMaxTier(), EventPopup.QuestMapManager.GetLootMinTier(), new List<LootTableBase.GuaranteedRarityAmountStruct>()));
                }
            }

            // Items waiting in the global database join this battle's rewards. The list is then
            // cleared so they are handed out once.
            if (EventPopup.QuestMapManager.GlobalDatabase.ItemsToAdd.Count > 0)
            {
                additionalRewards.AddRange(EventPopup.QuestMapManager.GlobalDatabase.ItemsToAdd);
                EventPopup.QuestMapManager.GlobalDatabase.ItemsToAdd.Clear();
            }

            EventPopup.QuestMapManager.StartBattleEncounter(null, GetAllies(), enemyEncounter, BattleResultType, additionalRewards, NextEvent, FleeEvent);
        }
    }
    /// <summary>
    /// Clones each configured ally so the asset itself is not leveled. Each clone is leveled to the
    /// quest-difficulty level plus the same modifier the enemies get, and the quest map's global
    /// allies are appended after.
    /// </summary>
    List<BaseNonPlayableCharacter> GetAllies()
    {
        List<BaseNonPlayableCharacter> allies = new List<BaseNonPlayableCharacter>();

        foreach (BaseNonPlayableCharacter baseNonPlayableCharacter in AdditionalAllies)
        {
            BaseNonPlayableCharacter baseNonPlayableCharacterClone = Object.Instantiate(baseNonPlayableCharacter);
            baseNonPlayableCharacterClone.InitWithLevel(baseNonPlayableCharacterClone.GetApproriateLevel(EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty) + EventPopup.QuestMapManager.GetEnemyLevelModifier(), EventPopup.QuestMapManager.GlobalDatabase);
            allies.Add(baseNonPlayableCharacterClone);

        }

        allies.AddRange(EventPopup.QuestMapManager.GetGlobalAllies());

        return allies;
    }

    /// <summary>
    /// Editor validation marks NextEvent as a follow event. It also logs an error when
    /// EncounterTable is missing, because HandleNextPage uses it without a check.
    /// </summary>
    void OnValidate()
    {
        if (NextEvent != null && !NextEvent.FollowEvent)
        {
            NextEvent.FollowEvent = true;
        }

        if (EncounterTable == null)
        {
            Debug.LogError(name + ":No EncounterTable for BattleEvent");
        }
    }
}
