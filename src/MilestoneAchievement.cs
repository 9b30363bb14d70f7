/*
 * Achievement reached once a character's level meets a goal. RANK is the only milestone type, and
 * the progress text and placeholders show both levels with a "LVL. " prefix.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "MilestoneAchievement", menuName = "Achievements/MilestoneAchievement")]
public class MilestoneAchievement : Achievement
{
    public enum MileStoneTypes
    {
        RANK
    }

    public MileStoneTypes MileStoneType;
    public int AchievementGoal;
    /// <summary>
    /// Example: level 5 with AchievementGoal 5 is fulfilled, while level 4 is not. For a type
    /// without a case the counter stays 0, so only a goal of 0 or less passes.
    /// </summary>
    public override bool ConditionFullfilled()
    {
        int Counter = 0;
        switch(MileStoneType)
        {
            case MileStoneTypes.RANK:
                Counter = Character.GetLevel();
                break;
        }
        if(Counter >= AchievementGoal)
        {
            return true;
        }
        return false;
    }

    public override string GetProgress(TextManager textManager)
    {
       string Progress = "";
        switch(MileStoneType)
        {
            case MileStoneTypes.RANK:
                Progress = "LVL. " + Character.GetLevel().ToString();
                break;
        }
        return Progress;
    }

    /// <summary>
    /// Fills #CURRENT_RANK and #GOAL_RANK, for example with "LVL. 4" and "LVL. 5".
    /// </summary>
    public override List<VariableReplacer> GetVariableReplacers(TextManager textManager)
    {
        List<VariableReplacer> variableReplacers = new List<VariableReplacer>();

        switch(MileStoneType)
        {
            case MileStoneTypes.RANK:
                variableReplacers.Add(new VariableReplacer("#CURRENT_RANK", "LVL. " + Character.GetLevel().ToString()));
                variableReplacers.Add(new VariableReplacer("#GOAL_RANK", "LVL. " + AchievementGoal.ToString()));
                break;
        }


        return variableReplacers;
    }
}
