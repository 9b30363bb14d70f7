/*
 * The achievement is met once the kill count recorded for an enemy reaches AchievementGoal.
 * ConditionFullfilled checks BaseEnemy's record first and otherwise falls back to the first
 * alternative that has a record; counts are not added together.
 */
using MyBox;
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "EnemySlainAchievement", menuName = "Achievements/EnemySlainAchievement")]
public class EnemySlainAchievement : Achievement
{
    public BaseNonPlayableCharacter BaseEnemy;
    public List<BaseNonPlayableCharacter> BaseEnemyAlternatives = new List<BaseNonPlayableCharacter>();
    public int AchievementGoal;
    public override bool ConditionFullfilled()
    {
        Character.EnemySlainInfo enemySlainInfo = Character.GetEnemySlainInfo(BaseEnemy.GetID());

        if (enemySlainInfo == null)
        {
            foreach (var alternative in BaseEnemyAlternatives)
            {
                enemySlainInfo = Character.GetEnemySlainInfo(alternative.GetID());
                if (enemySlainInfo != null)
                {
                    break;
                }
            }
        }
        if (enemySlainInfo != null)
        {
            // The check is inclusive: a goal of 10 is met at exactly 10 kills.
            if (enemySlainInfo.Amount >= AchievementGoal)
            {
                return true;
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Shows BaseEnemy's count alone as "count/goal", for example "3/10", or "0/10" when there is
    /// no record. Alternatives are not read here.
    /// </summary>
    public override string GetProgress(TextManager textManager)
    {
        int enemySlainCount = 0;
        Character.EnemySlainInfo enemySlainInfo = Character.GetEnemySlainInfo(BaseEnemy.GetID());
        if (enemySlainInfo != null)
        {
            enemySlainCount = enemySlainInfo.Amount;
        }
        return enemySlainCount.ToString() + "/" + AchievementGoal.ToString();
    }

    public override List<VariableReplacer> GetVariableReplacers(TextManager textManager)
    {
        // #ENEMY gets the localized enemy name, and #GOAL_AMOUNT gets the goal as text.
        return new List<VariableReplacer>() { new VariableReplacer("#ENEMY", BaseEnemy.GetName(textManager)), new VariableReplacer("#GOAL_AMOUNT", AchievementGoal.ToString()) };
    }
}
