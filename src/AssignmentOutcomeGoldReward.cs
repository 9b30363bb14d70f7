/*
 * Outcome that adds a fixed amount of gold to the hub, scaled by the current difficulty's economy
 * modifier.
 */
using MyBox;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "AssignmentOutcomeGoldReward", menuName = "Assigments/AssignmentOutcomeGoldReward")]
public class AssignmentOutcomeGoldReward : AssignmentOutcome
{
    public int GoldReward;

    //BaseClass
    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.GOLD_REWARD;
    }

    public override void HandleOutcome(HubManager hubManager, List<Character> assignedCharacters, Assignment.AssignmentState assignmentState)
    {
        // The modifier is an offset from 1. For example, GoldReward 100 with EconomyRewardModifier
        // -0.25 gives 100 × 0.75 = 75 gold after RoundToInt.
        float goldModifier = 1 + hubManager.Database.CurrentDifficultySetting.EconomyRewardModifier;

        hubManager.AddGold(Mathf.RoundToInt(GoldReward * goldModifier));
    }
}
