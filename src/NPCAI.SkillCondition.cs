/*
 * Defines one configurable test that a skill rule runs before the NPC uses a skill. The inspector
 * shows only the parameter fields that fit the chosen ConditionType, through ConditionalField
 * attributes. ConditionFullfilled switches on ConditionType and reads the owning AI's character,
 * its battle manager, the candidate target tile and the rotation, then returns whether the test
 * holds. Cases that do not pass their checks break out to a final false. The Not flag is not
 * applied here; SkillRule.RuleFullfilled inverts the result when it is set.
 */
using System.Collections.Generic;
using System.Linq;
using MyBox;
using UnityEngine;
using static BattleManagerV2;
using static UtilityClass;
public partial class NPCAI
{
    /// <summary>
    /// Serializable so conditions can sit in a SkillRule's list on the NPCAI asset and be edited in
    /// the inspector.
    /// </summary>
    [System.Serializable]
    public class SkillCondition
    {
        /// <summary>
        /// When set, SkillRule.RuleFullfilled requires this condition to be false instead of true;
        /// ConditionFullfilled itself never reads it.
        /// </summary>
        public bool Not;
        /// <summary>
        /// Selects the branch in ConditionFullfilled and decides which of the parameter fields
        /// below the inspector shows.
        /// </summary>
        public ConditionTypes ConditionType;
        //This one checks for specific DotStacks WITHOUT a damage aspect


        [ConditionalField(nameof(ConditionType), inverse:false, ConditionTypes.TARGET_HAS_ATLEAST_X_DOTSTACK)]
        public StatusEffectDot.DotTypes DotType;

        /// <summary>
        /// Shared threshold for every count, distance, percentage and stat condition. Each case
        /// applies its own comparison (&gt;=, &gt;, &lt; or &lt;=), so the same number sets
        /// different bounds: 3 with SURROUNDED_BY_X_ENEMIES needs 3 or more enemies, while 3 with
        /// THERE_ARE_MORE_THAN_X_ALLIED_CORPSES needs 4 or more corpses.
        /// </summary>
        [ConditionalField(nameof(ConditionType),inverse:false,ConditionTypes.ENGAGED_BY_X_ENEMIES, ConditionTypes.SURROUNDED_BY_X_ENEMIES, ConditionTypes.SURROUNDED_BY_X_ALLIES, ConditionTypes.HAS_AT_LEAST_X_TARGETS, ConditionTypes.HAS_AT_LEAST_X_HOSTILE_TARGETS, ConditionTypes.HEALTH_IS_BELOW_X_PERCENTAGE, ConditionTypes.TARGET_HAS_ATLEAST_X_DOTSTACK, ConditionTypes.TARGET_IS_ATLEAST_X_TILES_AWAY, ConditionTypes.TARGET_HEALTH_IS_BELOW_X, ConditionTypes.TARGET_HOSTILE_INFLUENCE_GREATER_THAN_X, ConditionTypes.TARGET_IS_LESSTHAN_X_TILES_AWAY, ConditionTypes.HAS_ATLEAST_X_SIMPLESTATUSSTACKS, ConditionTypes.TARGET_IS_SURROUNDED_BY_X_ENEMIES, ConditionTypes.TARGET_HAS_ATLEAST_X_SIMPLESTATUSSTACKS, ConditionTypes.THERE_ARE_MORE_THAN_X_ALLIED_CORPSES, ConditionTypes.TARGET_HAS_BATTLE_STAT_MORE_EQUAL, ConditionTypes.HAS_LESS_THAN_X_ALLIES, ConditionTypes.HAS_A_TARGET_THAT_IS_ATLEAST_X_TILES_AWAY)]
        public int IntValueCondition;

        /// <summary>
        /// Compared for equality with the owner's CurrentAIState, or with the target character's
        /// EnemyAI state for TARGET_IS_IN_AI_STATE.
        /// </summary>
        [ConditionalField(nameof(ConditionType),inverse:false,ConditionTypes.IS_IN_AISTATE, ConditionTypes.TARGET_IS_IN_AI_STATE)]
        public AIStates AIState;

        /// <summary>
        /// Compared with the battle manager's CurrentEnemyStage; NOT_ENEMY_STAGE simply negates the
        /// ENEMY_STAGE test.
        /// </summary>
        [ConditionalField(nameof(ConditionType),inverse:false,ConditionTypes.ENEMY_STAGE, ConditionTypes.NOT_ENEMY_STAGE)]
        public BattleManagerV2.EnemyStages EnemyState;

        /// <summary>
        /// Status type looked up on the owner for the HAS_ cases and on the character on the target
        /// tile for the TARGET_ cases.
        /// </summary>
        [ConditionalField(nameof(ConditionType), inverse: false, ConditionTypes.TARGET_DOES_NOTHAVE_SIMPLESTATUSEFFECT, ConditionTypes.HAS_ATLEAST_X_SIMPLESTATUSSTACKS, ConditionTypes.TARGET_HAS_SIMPLE_STATUS_EFFECT, ConditionTypes.TARGET_HAS_ATLEAST_X_SIMPLESTATUSSTACKS, ConditionTypes.HAS_SIMPLE_STATUS_EFFECT)]
        public SimpleStatusEffect.SimpleStatusEffectTypes SimpleStatusEffectType;

        /// <summary>
        /// Unity serializes enum fields by their integer value, and these entries have no explicit
        /// numbers. Inserting or reordering entries would therefore change the meaning of
        /// conditions already stored in assets.
        /// </summary>
        public enum ConditionTypes
        {
            SURROUNDED_BY_X_ENEMIES,
            ENGAGED_BY_X_ENEMIES,
            ALWAYS_USE,
            USED_LAST,
            HAS_AT_LEAST_X_TARGETS,
            IS_IN_AISTATE,
            ENEMY_STAGE,
            HEALTH_IS_BELOW_X_PERCENTAGE,
            TARGET_HAS_ATLEAST_X_DOTSTACK,
            TARGET_IS_ATLEAST_X_TILES_AWAY,
            SURROUNDED_BY_X_ALLIES,
            SKILL_IS_LETHAL,
            HAS_NOT_ENGAGED_PREFFERED_TARGET,
            NOT_ENEMY_STAGE,
            TARGET_HEALTH_IS_BELOW_X,
            TARGET_HOSTILE_INFLUENCE_GREATER_THAN_X,
            TARGET_DOES_NOTHAVE_SIMPLESTATUSEFFECT,
            TARGET_IS_LESSTHAN_X_TILES_AWAY,
            TARGET_IS_IN_AI_STATE,
            TARGET_CAN_ENGAGE_ENEMY,
            HAS_ATLEAST_X_SIMPLESTATUSSTACKS,
            TARGET_IS_ENEMY,
            TARGET_IS_NEXT_TO_PROTECTION_TARGET,
            PROTECTION_TARGET_IS_ENGAGED,
            TARGET_IS_ALLY,
            HAS_AT_LEAST_X_HOSTILE_TARGETS,
            TARGET_HAS_SIMPLE_STATUS_EFFECT,
            TARGET_IS_SURROUNDED_BY_X_ENEMIES,
            MOVING_WOULD_TRIGGER_ATTACKOFOPPORTUNITY,
            TARGET_HAS_ATLEAST_X_SIMPLESTATUSSTACKS,
            HAS_NO_REGENERATION,
            TARGET_IS_BOSS,
            STANCE_IS_ACTIVE,
            TARGET_IS_SELF,
            TARGET_HAS_BATTLE_STAT_MORE_EQUAL,
            HAS_SIMPLE_STATUS_EFFECT,
            HAS_LESS_THAN_X_ALLIES,
            THERE_ARE_MORE_THAN_X_ALLIED_CORPSES,
            HAS_A_TARGET_THAT_IS_ATLEAST_X_TILES_AWAY,
        }

        /// <summary>
        /// Stat read from the target character when ConditionType is
        /// TARGET_HAS_BATTLE_STAT_MORE_EQUAL.
        /// </summary>
        [ConditionalField(nameof(ConditionType),inverse:false,ConditionTypes.TARGET_HAS_BATTLE_STAT_MORE_EQUAL)]
        public UtilityClass.BattleStats BattleStat;


        /// <summary>
        /// Evaluates this condition for using activeSkill on battleMapTile with the given rotation.
        /// Target cases read the character standing on battleMapTile and mostly return false when
        /// there is none. Only the HAS_AT_LEAST_X_TARGETS, HAS_AT_LEAST_X_HOSTILE_TARGETS and
        /// HAS_A_TARGET_THAT_IS_ATLEAST_X_TILES_AWAY cases test battleMapTile itself for null.
        /// </summary>
        public bool ConditionFullfilled(NPCAI ai, ActiveSkill activeSkill, BattleMapTile battleMapTile, int rotation)
        {
            // Computed for every condition type, but only the affected-tile cases
            // (TARGET_HEALTH_IS_BELOW_X and the three HAS_... target cases) use it.
            BattleManagerV2.TargetInformations targetInformations = activeSkill.GetTargetInformations(ai.BattleCharacter);
            switch (ConditionType)
            {

                // Inclusive comparison: a threshold of 10 passes for a target stat of exactly 10.
                // An empty tile breaks to false.
                case ConditionTypes.TARGET_HAS_BATTLE_STAT_MORE_EQUAL:
                    if (battleMapTile.GetBattleCharacter() != null)
                    {
                        return IntValueCondition <= battleMapTile.GetBattleCharacter().GetCurrentBattleStat(BattleStat); 
                    }
                    break;
                // Counts allies carrying the CORPSE tag and requires strictly more than the
                // threshold: with 2, three corpses pass and two do not.
                case ConditionTypes.THERE_ARE_MORE_THAN_X_ALLIED_CORPSES:
                    int corpseAmount = 0;
                    foreach (BattleCharacter battleCharacter in ai.BattleCharacter.BattleManager.GetAllies(ai.BattleCharacter, false))
                    {
                        if(battleCharacter.GetBaseCharacter().HasTag(BaseCharacter.Tags.CORPSE))
                        {
                            corpseAmount++;
                        }
                    }
                    return corpseAmount > IntValueCondition;

                // Reference comparison, true only when the tile holds the AI's own character.
                case ConditionTypes.TARGET_IS_SELF:
                    return battleMapTile.GetBattleCharacter() == ai.BattleCharacter;

                // Exact type check, so a class derived from ActiveSkillStance does not match and
                // the case falls through to false.
                case ConditionTypes.STANCE_IS_ACTIVE:
                    if (activeSkill.GetType() == typeof(ActiveSkillStance))
                    {
                        return ((activeSkill as ActiveSkillStance).IsActive());
                    }
                    break;

                // Reference comparison with the battle manager's boss, after checking that the
                // tile is occupied.
                case ConditionTypes.TARGET_IS_BOSS:
                    if (battleMapTile.GetBattleCharacter() != null && battleMapTile.GetBattleCharacter() == ai.BattleCharacter.BattleManager.GetBoss())
                    {
                        return true;
                    }
                    break;

                // True when the owner has no HEALTH regeneration effect at all.
                case ConditionTypes.HAS_NO_REGENERATION:
                    if (ai.BattleCharacter.GetRegenerationEffect(RegenerationEffect.RegenerationTypes.HEALTH) == null)
                    {
                        return true;
                    }
                    break;
                // Enemy means any occupant that AreAllies does not pair with the owner.
                case ConditionTypes.TARGET_IS_ENEMY:
                    if (battleMapTile.GetBattleCharacter() != null && !ai.BattleCharacter.BattleManager.AreAllies(battleMapTile.GetBattleCharacter(), ai.BattleCharacter))
                    {
                        return true;
                    }
                    break;

                // Strict comparison: with a threshold of 2, one ally passes and two do not.
                case ConditionTypes.HAS_LESS_THAN_X_ALLIES:
                    return ai.BattleCharacter.BattleManager.GetAllies(ai.BattleCharacter,false).Count < IntValueCondition;

                case ConditionTypes.TARGET_IS_ALLY:
                    if (battleMapTile.GetBattleCharacter() != null && ai.BattleCharacter.BattleManager.AreAllies(battleMapTile.GetBattleCharacter(), ai.BattleCharacter))
                    {
                        return true;
                    }
                    break;

                // Needs a living protection target (via HasProtectionTarget) among the characters
                // surrounding the tile's occupant.
                case ConditionTypes.TARGET_IS_NEXT_TO_PROTECTION_TARGET:
                    if (ai.HasProtectionTarget() && battleMapTile.GetBattleCharacter() != null && battleMapTile.GetBattleCharacter().GetSurroundingCharacters().Contains(ai.ProtectionTarget))
                    {
                        return true;
                    }
                    break;

                // Goes through HasProtectionTarget, so a dead protection target never counts as
                // engaged.
                case ConditionTypes.PROTECTION_TARGET_IS_ENGAGED:
                    if (ai.HasProtectionTarget() && ai.ProtectionTarget.IsEnganged())
                    {
                        return true;
                    }
                    break;

                // True when a preferred target exists and its nearest tile is farther from the
                // owner than PreferredHostileEngangementRange; with a range of 2, a gap of 3
                // passes and a gap of 2 fails.
                case ConditionTypes.HAS_NOT_ENGAGED_PREFFERED_TARGET:
                    if (ai.CurrentTargetPreference != null && UtilityClass.GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(ai.CurrentTargetPreference.BattleCharacter.BattleMapTiles, ai.BattleCharacter.BattleMapTiles, out _) > ai.PreferredHostileEngangementRange)
                    {
                        return true;
                    }
                    break;

                case ConditionTypes.IS_IN_AISTATE:
                    if (ai.CurrentAIState == AIState)
                    {
                        return true;
                    }
                    break;

                // Only characters that have an NPCAI (a non-null EnemyAI) can match.
                case ConditionTypes.TARGET_IS_IN_AI_STATE:
                    if (battleMapTile.GetBattleCharacter() != null && battleMapTile.GetBattleCharacter().EnemyAI != null && battleMapTile.GetBattleCharacter().EnemyAI.CurrentAIState == AIState)
                    {
                        return true;
                    }
                    break;

                // Delegates to the target's HasReachableEnemy; an empty tile breaks to false.
                case ConditionTypes.TARGET_CAN_ENGAGE_ENEMY:

                    if (battleMapTile.GetBattleCharacter() != null)
                    {
                        return battleMapTile.GetBattleCharacter().HasReachableEnemy();
                    }

                    break;

                // Sums lethality only over the skill's damaging effects, using the AI's effect
                // evaluator with the owner's current first tile as the standing spot. The
                // distraction and support totals are only scratch values. Lethality is not capped
                // here, so two effects worth 0.5 each reach 1.0 and pass the 0.9 bar.
                case ConditionTypes.SKILL_IS_LETHAL:
                    float lethalityOfSkill = 0;
                    foreach (BaseEffect skillEffect in activeSkill.GetSkillEffects(ai.BattleCharacter.GetBaseCharacter(), ai.BattleCharacter))
                    {
                        if (skillEffect.HasDamagingEffect(false))
                        {
                            float distractionOfSkill = 0;
                            float supportValueOfSkill = 0;
                            ai.EvaluateEffectOfSkill(activeSkill, skillEffect, battleMapTile, ref lethalityOfSkill, ref distractionOfSkill, ref supportValueOfSkill, ai.BattleCharacter.BattleMapTiles[0], false);
                        }
                    }
                    if (lethalityOfSkill >= 0.9f)
                    {
                        return true;
                    }
                    break;
                case ConditionTypes.MOVING_WOULD_TRIGGER_ATTACKOFOPPORTUNITY:

                    // Delegated entirely to the character, with no use of the skill or the tile.
                    return ai.BattleCharacter.WouldTriggerAttackOfOpportunity();

                case ConditionTypes.ALWAYS_USE:
                    return true;

                case ConditionTypes.NOT_ENEMY_STAGE:
                    return !(ai.BattleCharacter.BattleManager.CurrentEnemyStage == EnemyState);

                // Rounds current over max HP to a whole percentage and compares strictly: 29 of
                // 100 HP gives 29, which passes a threshold of 30, while 30 of 100 does not.
                case ConditionTypes.HEALTH_IS_BELOW_X_PERCENTAGE:
                    if (Mathf.RoundToInt(((float)ai.BattleCharacter.GetCurrentHitPoints() / (float)ai.BattleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS)) * 100) < IntValueCondition)
                    {
                        return true;
                    }
                    break;

                // Averages current over max HP across every occupied tile the skill would hit from
                // this tile and rotation, rounds to a percentage and compares inclusively. For
                // example, targets at 50% and 20% average 35, which passes a threshold of 35. With
                // no occupied tile the case is false.
                case ConditionTypes.TARGET_HEALTH_IS_BELOW_X:

                    float averageHealthFraction = 0;
                    int targetAmount = 0;
                    List<BattleMapTile> affectedTiles = GetAffectedTiles(ai.BattleCharacter, targetInformations, getRelatedTargets(ai.BattleCharacter.Size, ai.BattleCharacter.BattleMapTiles, targetInformations, battleMapTile, rotation), activeSkill.TagRestrictions);
                    foreach (BattleMapTile affectedTile in affectedTiles)
                    {
                        if (affectedTile.GetBattleCharacter() != null)
                        {
                            averageHealthFraction += (float)affectedTile.GetBattleCharacter().GetCurrentHitPoints() / (float)affectedTile.GetBattleCharacter().GetCurrentBattleStat(BattleStats.HITPOINTS);
                            targetAmount++;

                        }
                    }
                    if (targetAmount > 0)
                    {
                        averageHealthFraction /= targetAmount;
                        if (Mathf.RoundToInt(averageHealthFraction * 100) <= IntValueCondition)
                        {
                            return true;
                        }
                    }
                    break;
                // Inclusive count of enemies around the owner's own current tiles, not around the
                // target tile.
                case ConditionTypes.SURROUNDED_BY_X_ENEMIES:
                    if (ai.BattleCharacter.GetSurroundedByEnemiesAmount(true, ai.BattleCharacter.BattleMapTiles) >= IntValueCondition)
                    {
                        return true;
                    }
                    break;

                // Counts characters around the tile that are not the owner's allies. The tile
                // itself is never checked for an occupant, so an empty tile can also pass.
                case ConditionTypes.TARGET_IS_SURROUNDED_BY_X_ENEMIES:
                    int enemyAmount = 0;
                    foreach(BattleCharacter battleCharacter in battleMapTile.GetSurroundingBattleCharacters())
                    {
                        if(!ai.BattleCharacter.BattleManager.AreAllies(ai.BattleCharacter, battleCharacter))
                        {
                            enemyAmount++;
                        }
                    }
                    if(enemyAmount >= IntValueCondition)
                    {
                        return true;
                    }
                    break;

                // Inclusive count taken from the owner's surroundings.
                case ConditionTypes.SURROUNDED_BY_X_ALLIES:
                    if (ai.BattleCharacter.GetSurroundedByAlliesAmount() >= IntValueCondition)
                    {
                        return true;
                    }
                    break;

                // Passes when no usable skill could still be afforded together with this one; see
                // NotEnoughAPForOtherSkills.
                case ConditionTypes.USED_LAST:
                    return ai.NotEnoughAPForOtherSkills(activeSkill);

                // Counts every occupied tile in the skill's affected area at this tile and
                // rotation, whatever side the occupant is on.
                case ConditionTypes.HAS_AT_LEAST_X_TARGETS:
                    if(battleMapTile != null)
                    {
                        int targetCount = 0;
                        foreach (BattleMapTile affectedTile in UtilityClass.GetAffectedTiles(ai.BattleCharacter, targetInformations, getRelatedTargets(ai.BattleCharacter.Size, ai.BattleCharacter.BattleMapTiles, targetInformations, battleMapTile, rotation), activeSkill.TagRestrictions))
                        {
                            if (affectedTile.GetBattleCharacter() != null)
                            {
                                targetCount++;
                            }
                        }
                        return targetCount >= IntValueCondition;
                    }
                    break;

                // Same affected area as the previous case, but only occupants that are not the
                // owner's allies are counted.
                case ConditionTypes.HAS_AT_LEAST_X_HOSTILE_TARGETS:
                    if (battleMapTile != null)
                    {
                        int enemyTargetAmount = 0;
                        foreach (BattleMapTile affectedTile in UtilityClass.GetAffectedTiles(ai.BattleCharacter, targetInformations, getRelatedTargets(ai.BattleCharacter.Size, ai.BattleCharacter.BattleMapTiles, targetInformations, battleMapTile, rotation), activeSkill.TagRestrictions))
                        {
                            if (affectedTile.GetBattleCharacter() != null && !ai.BattleCharacter.BattleManager.AreAllies(ai.BattleCharacter, affectedTile.GetBattleCharacter()))
                            {
                                enemyTargetAmount++;
                            }
                        }
                        return enemyTargetAmount >= IntValueCondition;
                    }
                    break;

                // Passes on the first occupied affected tile whose distance to the nearest owner
                // tile is at least the threshold.
                case ConditionTypes.HAS_A_TARGET_THAT_IS_ATLEAST_X_TILES_AWAY:
                    if (battleMapTile != null)
                    {
                        foreach (BattleMapTile affectedTile in UtilityClass.GetAffectedTiles(ai.BattleCharacter, targetInformations, getRelatedTargets(ai.BattleCharacter.Size, ai.BattleCharacter.BattleMapTiles, targetInformations, battleMapTile, rotation), activeSkill.TagRestrictions))
                        {
                            if (affectedTile.GetBattleCharacter() != null && UtilityClass.GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(new List<BattleMapTile> { affectedTile }, ai.BattleCharacter.BattleMapTiles, out _) >= IntValueCondition)
                            {
                                return true;
                               
                            }
                        }
                    }
                    break;

                // Does not require an occupant. For the same tile and threshold, exactly one of
                // this case and TARGET_IS_LESSTHAN_X_TILES_AWAY holds, since one uses >= and the
                // other <.
                case ConditionTypes.TARGET_IS_ATLEAST_X_TILES_AWAY:
                    return (UtilityClass.GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(new List<BattleMapTile> { battleMapTile }, ai.BattleCharacter.BattleMapTiles, out _) >= IntValueCondition);


                case ConditionTypes.TARGET_IS_LESSTHAN_X_TILES_AWAY:
                    return (UtilityClass.GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(new List<BattleMapTile> { battleMapTile }, ai.BattleCharacter.BattleMapTiles, out _) < IntValueCondition);



                // Stage equality only; it does not depend on the skill or the tile.
                case ConditionTypes.ENEMY_STAGE:
                    return (ai.BattleCharacter.BattleManager.CurrentEnemyStage == EnemyState);

                // Needs a DoT of DotType on the target with at least the threshold in stacks; a
                // target without that DoT fails.
                case ConditionTypes.TARGET_HAS_ATLEAST_X_DOTSTACK:
                    if (battleMapTile.GetBattleCharacter() != null)
                    {
                        StatusEffectDot statusEffect = battleMapTile.GetBattleCharacter().GetStatusEffectDot(DotType);
                        if (statusEffect != null && statusEffect.GetStackAmount() >= IntValueCondition)
                        {
                            return true;
                        }
                    }
                    break;
                // Strict comparison with the target's current hostile influence range.
                case ConditionTypes.TARGET_HOSTILE_INFLUENCE_GREATER_THAN_X:
                    if (battleMapTile.GetBattleCharacter() != null && battleMapTile.GetBattleCharacter().CurrentHostileInfluenceRange > IntValueCondition)
                    {
                        return true;
                    }
                    break;
                // True for an occupied tile whose character lacks the effect; an empty tile fails.
                case ConditionTypes.TARGET_DOES_NOTHAVE_SIMPLESTATUSEFFECT:
                    if (battleMapTile.GetBattleCharacter() != null && battleMapTile.GetBattleCharacter().GetSimpleStatusEffect(SimpleStatusEffectType) == null)
                    {
                        return true;
                    }
                    break;
                case ConditionTypes.HAS_SIMPLE_STATUS_EFFECT:
                    if (ai.BattleCharacter.GetSimpleStatusEffect(SimpleStatusEffectType) != null)
                    {
                        return true;
                    }
                    break;
                // Non-stackable effects never pass, even with a threshold of 0 or below, because
                // IsStackable is required. The stack count is queried with the owner as argument.
                case ConditionTypes.HAS_ATLEAST_X_SIMPLESTATUSSTACKS:
                    SimpleStatusEffect simpleStatusEffect = ai.BattleCharacter.GetSimpleStatusEffect(SimpleStatusEffectType);
                    if (simpleStatusEffect != null && simpleStatusEffect.IsStackable() && simpleStatusEffect.GetStackAmount(ai.BattleCharacter) >= IntValueCondition)
                    {
                        return true;
                    }
                    break;
                // Mirrors the self version on the tile's occupant; the stack count is still
                // queried with the owner's character as argument.
                case ConditionTypes.TARGET_HAS_ATLEAST_X_SIMPLESTATUSSTACKS:
                    if (battleMapTile.GetBattleCharacter() != null)
                    {
                        SimpleStatusEffect targetStatusEffect = battleMapTile.GetBattleCharacter().GetSimpleStatusEffect(SimpleStatusEffectType);
                        if (targetStatusEffect != null && targetStatusEffect.IsStackable() && targetStatusEffect.GetStackAmount(ai.BattleCharacter) >= IntValueCondition)
                        {
                            return true;
                        }
                    }
                    break;
                case ConditionTypes.TARGET_HAS_SIMPLE_STATUS_EFFECT:
                    if (battleMapTile.GetBattleCharacter() != null && battleMapTile.GetBattleCharacter().GetSimpleStatusEffect(SimpleStatusEffectType) != null)
                    {
                        return true;
                    }
                    break;
            }
            // Reached by every case that breaks instead of returning.
            return false;
        }
    }
}
