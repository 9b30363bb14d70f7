/*
 * An achievement that completes once one chosen counter of the achievement's Character reaches a
 * goal. ConditionFullfilled and GetProgress each map ObservableStat to the same counter through
 * separate switches, so a new stat needs a case in both. GetProgress formats the reading as
 * value/goal, and GetVariableReplacers exposes the goal for #GOAL_AMOUNT text.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SimpleNumberAchievement", menuName = "Achievements/SimpleNumberAchievement")]
public class SimpleNumberAchievement : Achievement
{
    /// <summary>
    /// Unity stores enum fields in assets by their integer value, so inserting or reordering
    /// members changes which stat existing assets observe.
    /// </summary>
    public enum ObservableStats 
    { 
        QUESTS_COMPLETED,
        SKILLS_LEARNED,
        ENEMIES_SLAIN,
        DAMAGE_DEALT,
        AMOUNT_HEALED,
        BUFFED_AMOUNT,
        DEBUFFED_AMOUNT,
        DAYS_HIRED,
        DAMAGE_RECEIVED,
        DEATHBLOW_SURVIVED,
        REFLECTIONDAMAGE_DEALT
     };

    public ObservableStats ObservableStat;
    /// <summary>
    /// Compared with &gt;= against the counter, so a goal of 0 or less is met at once.
    /// </summary>
    public int AchievementGoal;

    public override bool ConditionFullfilled()
    {
        int ObservingValue = 0;
        // SKILLS_LEARNED counts the skills that GetAllSkills currently returns rather than a
        // stored counter; an enum value with no case leaves the reading at 0.
        switch (ObservableStat) 
        {
            case ObservableStats.QUESTS_COMPLETED:
                ObservingValue = Character.QuestSucceded;
                break;
            case ObservableStats.SKILLS_LEARNED:
                ObservingValue = Character.GetAllSkills().Count;
                break;
            case ObservableStats.ENEMIES_SLAIN:
                ObservingValue = Character.EnemiesSlain;
                break;
            case ObservableStats.DAMAGE_DEALT:
                ObservingValue = Character.DamageDealt;
                break;
            case ObservableStats.AMOUNT_HEALED:
                ObservingValue = Character.AmountHealed;
                break;
            case ObservableStats.BUFFED_AMOUNT:
                ObservingValue = Character.BuffAmount;
                break;
            case ObservableStats.DEBUFFED_AMOUNT:
                ObservingValue = Character.DebuffAmount;
                break;
            case ObservableStats.DAYS_HIRED:
                ObservingValue = Character.DaysHired;
                break;
            case ObservableStats.DAMAGE_RECEIVED:
                ObservingValue = Character.DamageReceived;
                break; 
            case ObservableStats.DEATHBLOW_SURVIVED:
                ObservingValue = Character.DeathBlowsSurvived;
                break; 
            case ObservableStats.REFLECTIONDAMAGE_DEALT:
                ObservingValue = Character.ReflectionDamageDealt;
                break;
        }
        // Reaching the goal exactly counts, e.g. 10 enemies slain against a goal of 10 returns
        // true.
        if (ObservingValue >= AchievementGoal) 
        {
            return true;
        }
        return false;
    }

    public override string GetProgress(TextManager textManager)
    {
        int ObservingValue = 0;
        // Same mapping as ConditionFullfilled, with the cases in a different order.
        switch (ObservableStat)
        {
            case ObservableStats.QUESTS_COMPLETED:
                ObservingValue = Character.QuestSucceded;
                break;
            case ObservableStats.SKILLS_LEARNED:
                ObservingValue = Character.GetAllSkills().Count;
                break;
            case ObservableStats.ENEMIES_SLAIN:
                ObservingValue = Character.EnemiesSlain;
                break;
            case ObservableStats.DAMAGE_DEALT:
                ObservingValue = Character.DamageDealt;
                break;
            case ObservableStats.AMOUNT_HEALED:
                ObservingValue = Character.AmountHealed;
                break;
            case ObservableStats.BUFFED_AMOUNT:
                ObservingValue = Character.BuffAmount;
                break;
            case ObservableStats.DAYS_HIRED:
                ObservingValue = Character.DaysHired;
                break;
            case ObservableStats.DEBUFFED_AMOUNT:
                ObservingValue = Character.DebuffAmount;
                break;
            case ObservableStats.DAMAGE_RECEIVED:
                ObservingValue = Character.DamageReceived;
                break;
            case ObservableStats.DEATHBLOW_SURVIVED:
                ObservingValue = Character.DeathBlowsSurvived;
                break;
            case ObservableStats.REFLECTIONDAMAGE_DEALT:
                ObservingValue = Character.ReflectionDamageDealt;
                break;
        }
        // E.g. 3 quests against a goal of 10 gives 3/10; the reading is not capped, so it can pass
        // the goal, as in 12/10.
        return ObservingValue.ToString() + "/" + AchievementGoal.ToString();
    }

    public override List<VariableReplacer> GetVariableReplacers(TextManager textManager)
    {
        // Only the goal is exposed here, not the current reading.
        return new List<VariableReplacer> { new VariableReplacer("#GOAL_AMOUNT", AchievementGoal.ToString()) };
    }
}
