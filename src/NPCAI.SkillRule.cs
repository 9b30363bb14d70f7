/*
 * Binds one skill to a list of conditions and to flags that shape how the AI proposes and scores
 * it. RuleFullfilled combines the conditions with AND, applying each Not flag, so an empty list
 * always passes. The scoring reads the other flags, while AlsoUseWhileHolding is read during
 * action generation.
 */
using System.Collections.Generic;
using static BattleManagerV2;
public partial class NPCAI
{
    [System.Serializable]
    public class SkillRule
    {
        public ActiveSkill ActiveSkill;
        public bool OnlyUseIfConditionFullfilled;
        public bool IsRestrainingRule;
        public bool OnlyUseIfOtherSkillsCouldBeUsedAfterwards;

        public bool AlsoUseWhileHolding;

        public bool IgnoreSelfEffect;

        public bool RandomizeTarget;

        public List<SkillCondition> SkillConditions = new List<SkillCondition>();

        public bool RuleFullfilled(NPCAI ai, ActiveSkill activeSkill, BattleMapTile battleMapTile, int rotation)
        {
            foreach (SkillCondition skillCondition in SkillConditions)
            {
                bool result = skillCondition.ConditionFullfilled(ai, activeSkill, battleMapTile, rotation);
                // Fails fast: a plain condition must be true and a Not condition must be false. A
                // Not condition whose result is true ends the check with false at once.
                if ((!result && !skillCondition.Not) || (result && skillCondition.Not))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
