/*
 * Moves battle characters along straight tile paths for forced movement, animating each step with
 * LeanTween tweens chained by growing delays and resolving the results only once the last tween
 * completes. PushPullBattleCharacterForcibly sets the logical position first and then tweens
 * through the crossed tiles. It can stop early at a passed trigger tile or an attack of
 * opportunity, and its final callback applies knockback, fall damage, end effects and particle
 * effects. MoveTowardsTarget tweens toward a goal tile and resolves effects on each tile as that
 * step finishes. Both extend the shared animation timer so the battle waits for the tweens, and
 * the last two methods hand post-battle loot to the party.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static DialogueSystem;
using Cinemachine;
using UnityEngine.Serialization;

public partial class BattleManagerV2 : MonoBehaviour, IListener, IQuestMapSceneHandler, IDialogueSystemHandler, IMessageBoxHandler
{
    /// <summary>
    /// Pushes or pulls a battle character in a straight line
    /// </summary>
    /// <param name="battleCharacter"></param>
    /// <param name="range"></param>
    /// <param name="direction"></param>
    public void PushPullBattleCharacterForcibly(BattleCharacter source, BattleCharacter battleCharacter, int range, BattleMap.Directions direction, String animationToPlayAtEnd, List<BaseEffect> effectsToTriggerInTheEnd, List<ParticleEffectScript> castEffects, ParticleEffectScript selfCastEffect, TargetInformations effectTargetInformations, bool shakeCamera, bool knockbackDamage, float effectsExecutionTIme, bool effectOnGoalTile, ActiveSkill relatedSkill, bool followWithCamera, BattleCharacter.AttackResults attackResultsOverride, bool triggerEffectsOnInterrupted)
    {
        // The camera is pointed at the moved character before any tween starts, so it tracks the
        // whole push.
        if (followWithCamera)
        {
            SetCameraFollow(battleCharacter.transform, false);
        }
        // The occupied tiles are copied before SetPosition below changes them; this pre-move
        // footprint later sets the rotation and target area of end effects and is passed on when a
        // trap interrupts the move.
        List<BattleMapTile> previousPosition = new List<BattleMapTile>();
        previousPosition.AddRange(battleCharacter.BattleMapTiles);

        // Set when a passed trigger tile fires along the path; the final callback reads it so that
        // knockback damage is skipped when a trap already applied.
        bool triggerInterrupted = false;
        bool interrupted = false;
        List<BattleMapTile> listOfTilesCrossed;
        bool interruptedObstacle;
        BattleCharacter battlecharacterHit;
        int fallHeight = 0;
        // The path is traced from the character's first tile for up to range tiles. The out values
        // report whether it stopped early, which tiles it crossed, whether an obstacle stopped it,
        // which character was hit and how far it falls.
        BattleMapTile goalTile = UtilityClass.GetStraightPathUntilGoalOrInterrupted(battleCharacter, battleCharacter.BattleMapTiles[0], range, direction, out interrupted, out listOfTilesCrossed, out interruptedObstacle, out battlecharacterHit, out fallHeight);

        // The effect origin defaults to the goal tile; when the push is interrupted it is moved
        // one tile further in the push direction, onto whatever stopped it.
        BattleMapTile effectOriginTile = goalTile;

        // The visual target is read before the logical position changes. The logical position is
        // committed at once so game state shows the character on the goal tile while the tweens
        // are still playing; an early stop below overwrites it with the stop tile.
        Vector3 transformedPosition = battleCharacter.GetTransformPosition(goalTile);
        battleCharacter.SetPosition(goalTile);

        // When blocked, the visual target is nudged about half a tile toward the obstacle so the
        // character seems to bump into it. For example, BOTTOM adds (-1.25, -0.675); the final
        // callback later tweens it back to the goal tile's centre if the fall height is below 2.
        if (interrupted && !effectOnGoalTile)
        {
            switch (direction)
            {
                case BattleMap.Directions.BOTTOM:
                    transformedPosition += new Vector3(-1.25f, -0.675f, 0);
                    // At the map edge the neighbour is null, so the effect origin stays on the
                    // goal tile.
                    if (goalTile.BottomNeighbor != null)
                    {
                        effectOriginTile = goalTile.BottomNeighbor;
                    }

                    break;
                case BattleMap.Directions.TOP:
                    transformedPosition += new Vector3(1.25f, 0.675f, 0);
                    if (goalTile.TopNeighbor != null)
                    {
                        effectOriginTile = goalTile.TopNeighbor;
                    }

                    break;
                case BattleMap.Directions.LEFT:
                    transformedPosition += new Vector3(-1.25f, 0.675f, 0);
                    if (goalTile.LeftNeighbor != null)
                    {
                        effectOriginTile = goalTile.LeftNeighbor;
                    }

                    break;
                case BattleMap.Directions.RIGHT:
                    transformedPosition += new Vector3(1.25f, -0.675f, 0);
                    if (goalTile.RightNeighbor != null)
                    {
                        effectOriginTile = goalTile.RightNeighbor;
                    }

                    break;
            }
        }
        // After the loop this holds the last tween created, which is the one that receives the
        // final resolution callback.
        LTDescr lTDescr = null;
        Action finalTrapCallback = null;
        float delay = 0f;
        // Starts at 1 and gains one per crossed tile, so crossing 3 tiles gives 4; this value
        // scales knockback damage.
        int totalRange = 1;
        if (listOfTilesCrossed.Count > 0)
        {
            for (int i = 0; i < listOfTilesCrossed.Count; i++)
            {
                totalRange++;
                BattleMapTile references = listOfTilesCrossed[i];
                // The sorting order for this tile is read now and captured per iteration, so each
                // callback applies the order of its own step.
                int indexOrder = references.GetOrderForBattleCharacter(battleCharacter);

                // Every tile except the last gets a 0.1s tween that starts after the accumulated
                // delay, so the steps play one after another. The sorting order switches when the
                // tween starts if the tile draws above the current order, and when it completes
                // otherwise.
                if (i < listOfTilesCrossed.Count - 1)
                {
                    lTDescr = LeanTween.move(battleCharacter.transform.parent.gameObject, battleCharacter.GetTransformPosition(listOfTilesCrossed[i]), 0.1f).setDelay(delay);
                    if (listOfTilesCrossed[i].GetOrder() > battleCharacter.SortingGroup.sortingOrder)
                    {
                        lTDescr.setOnStart(() => { battleCharacter.ChangeSortingOrder(indexOrder); });
                    }
                    else
                    {
                        lTDescr.setOnComplete(() => { battleCharacter.ChangeSortingOrder(indexOrder); });
                    }
                }
                else if (fallHeight >= 2)
                {
                    lTDescr = LeanTween.move(battleCharacter.transform.parent.gameObject, battleCharacter.GetTransformPosition(listOfTilesCrossed[i]) + fallHeight * Vector3.up * 1.25f, 0.1f).setDelay(delay);
                    lTDescr.setOnStart(() => { battleCharacter.ChangeSortingOrder(indexOrder); });
                    delay += 0.3f;
                    lTDescr = LeanTween.move(battleCharacter.transform.parent.gameObject, battleCharacter.GetTransformPosition(listOfTilesCrossed[i]), 0.1f).setEaseOutQuad().setDelay(delay);
                }
                else
                {
                    lTDescr = LeanTween.move(battleCharacter.transform.parent.gameObject, transformedPosition, 0.1f).setDelay(delay);
                }
                // Each step adds 0.1s. With 3 crossed tiles and no fall, the steps start at 0, 0.1
                // and 0.2, and the delay ends at 0.3.
                delay += 0.1f;

                // Every tile a character of this size covers at this step is checked, so a larger
                // character can set off a trigger under any tile it covers.
                foreach (BattleMapTile tiletrigger in UtilityClass.GetRelatedTilesForCharacterSize(battleCharacter.Size, listOfTilesCrossed[i]))
                {

                    if (tiletrigger.HasTriggerableTileType(BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED) || tiletrigger.HasTriggerableTileType(BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED_AND_ENDROUND))
                    {
                        // Flying characters ignore passed triggers. Because of short-circuiting,
                        // InteractableTileTriggered is only called for characters that do not fly.
                        if (!battleCharacter.Flying && tiletrigger.InteractableTileTriggered())
                        {
                            
                            triggerInterrupted = true;
                            // Whether the trap stops movement is decided now, before the tween
                            // runs, and the result is captured for the callback and for the early
                            // return below.
                            bool interruptsMovement = tiletrigger.InterruptsMovement(battleCharacter);
                            // Runs when this step's tween completes. It applies the step's sorting
                            // order, fires the trap, and, only if the trap stops movement, applies
                            // fall damage for falls of 2 or more and the end effects when
                            // triggerEffectsOnInterrupted is set.
                            Action trapCallback = () =>
                            {
                                battleCharacter.ChangeSortingOrder(indexOrder);
                                tiletrigger.TriggerInteractableTile(battleCharacter, new List<BattleMapTileInteractable.InteractableTypes>() { BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED_AND_ENDROUND, BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED });
                                if (interruptsMovement && fallHeight >= 2)
                                {
                                    TriggerFallDamageOnBattleCharacter(battleCharacter, fallHeight);
                                }

                                if (interruptsMovement && triggerEffectsOnInterrupted)
                                {
                                    TriggerEffectsAfterPositionChangeEffect(source, battleCharacter, effectTargetInformations, effectsToTriggerInTheEnd, direction, previousPosition, tiletrigger, effectOnGoalTile, relatedSkill, castEffects,attackResultsOverride);
                                }
                            };
                            // This sets the completion callback of the step's tween. The trap
                            // callback reapplies the step's sorting order itself, so the order
                            // change is kept even when it replaces the earlier sorting callback.
                            lTDescr.setOnComplete(trapCallback);
                            // The last step's tween gets a new completion callback further down,
                            // so its trap callback is also collected here to be invoked from that
                            // final callback.
                            if (i == listOfTilesCrossed.Count - 1)
                            {
                                finalTrapCallback += trapCallback;
                            }
                            // A stopping trap ends the push on this tile: the logical position is
                            // reset here and the method returns. Steps already queued still play,
                            // but no animation-timer extension and no final resolution callback
                            // are set up.
                            if (interruptsMovement)
                            {
                                HasCancelableMovement = false;
                                battleCharacter.SetPosition(listOfTilesCrossed[i]);
                                return;
                            }
                        }
                    }

                    // Attacks of opportunity are checked only before the last tile; a stop has the
                    // same effect as a stopping trap, leaving the character on this tile and
                    // skipping everything after.
                    if (i < listOfTilesCrossed.Count - 1 && tiletrigger.StoppedByAttackOfOpportunity(battleCharacter, true, out var _, out var _))
                    {
                        HasCancelableMovement = false;
                        battleCharacter.SetPosition(listOfTilesCrossed[i]);
                        return;
                    }
                }
            }
        }
        else
        {
            // With no crossed tiles, a single 0.1s tween moves the character to
            // transformedPosition, which includes the bump offset when blocked straight away.
            lTDescr = LeanTween.move(battleCharacter.transform.parent.gameObject, transformedPosition, 0.1f).setDelay(delay);
        }

        // The timer covers all step delays plus a tail of 0.3s when interrupted (for the bump
        // back) or 0.2s otherwise, plus the caller's effect time. With a delay of 0.3, an
        // interruption and 0.5s of effects, that is 1.1s.
        if (interrupted)
        {
            ExtendAnimationTimer(delay + 0.3f + effectsExecutionTIme);
        }
        else
        {
            ExtendAnimationTimer(delay + 0.2f + effectsExecutionTIme);
        }

        // This replaces any trap callback set earlier on the same final tween, so that callback is
        // run here first. The trap flag is checked below so knockback and the trap do not both apply.
        lTDescr.setOnComplete(() =>
        {
            finalTrapCallback?.Invoke();
            // The final sorting order comes from the goal tile rather than the last crossed tile.
            battleCharacter.ChangeSortingOrder(goalTile.GetOrderForBattleCharacter(battleCharacter));

            // Knockback only applies when requested, when an obstacle stopped the push and when no
            // trap fired on the way.
            if (knockbackDamage && interruptedObstacle && !triggerInterrupted)
            {
                // The multiplier only rises when an ally who can act catches the pushed character,
                // and it is applied to the pushed character's damage below.
                float damageMultiplier = 1f;
                if (battlecharacterHit != null)
                {
                    // The hit character turns RIGHT when the pushed character's first tile has a
                    // larger x or y than its own, and LEFT otherwise.
                    BattleCharacter.Directions directionCollided = BattleCharacter.Directions.LEFT;
                    if (battleCharacter.BattleMapTiles[0].Location.x > battlecharacterHit.BattleMapTiles[0].Location.x || battleCharacter.BattleMapTiles[0].Location.y > battlecharacterHit.BattleMapTiles[0].Location.y)
                    {
                        directionCollided = BattleCharacter.Directions.RIGHT;
                    }
                    battlecharacterHit.ChangeDirection(directionCollided);
                    
                    // An allied character who can act reacts instead of simply taking damage; if
                    // not allied or unable to act, the hit character takes knockback at the base
                    // multiplier.
                    if (source != null && AreAllies(battlecharacterHit, source) && battlecharacterHit.CanAct())
                    {

                        // Only for two different adventurers does the relationship stage decide
                        // the reaction; any other allied pair adds 0.1 and plays the attack
                        // animation.
                        if (source.GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER && battlecharacterHit.GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER && source != battlecharacterHit)
                        {
                            
                            // The relationship between source and hit character is fetched or
                            // created, with both cast to Character.
                            var relationship = UtilityClass.GetOrCreateRelationship(source.GetBaseCharacter() as Character, battlecharacterHit.GetBaseCharacter() as Character, this.GlobalDatabase);
                            // RIVAL and NEMESIS damage the hit character at multiplier 1. The
                            // friendlier stages play Attack and add 0.1 to 0.5; LOVER gives 1.5,
                            // so a level 4 pushed character over totalRange 3 takes (2+2)×3×1.5 =
                            // 18. Stages not listed leave 1 and do nothing more.
                            switch (relationship.GetCurrentRelationStage())
                            {
                                case RelationShip.RelationStages.RIVAL:
                                case RelationShip.RelationStages.NEMESIS:
                                    TriggerKnockbackDamageOnBattleCharacter(source, battlecharacterHit, totalRange, damageMultiplier);
                                    break;
                                case RelationShip.RelationStages.AQUAINTANCE:
                                    damageMultiplier += 0.1f;
                                    battlecharacterHit.PlayAnimation("Attack");
                                    break;
                                case RelationShip.RelationStages.FRIEND:
                                    damageMultiplier += 0.2f;
                                    battlecharacterHit.PlayAnimation("Attack");
                                    break;
                                case RelationShip.RelationStages.OATHSWORN:
                                    damageMultiplier += 0.3f;
                                    battlecharacterHit.PlayAnimation("Attack");

                                    break;
                                case RelationShip.RelationStages.LOVER:
                                    damageMultiplier += 0.5f;
                                    battlecharacterHit.PlayAnimation("Attack");
                                    break;

                            }
                        } else {
                            damageMultiplier += 0.1f;
                            battlecharacterHit.PlayAnimation("Attack");
                        }

                    }
                    else
                    {
                        TriggerKnockbackDamageOnBattleCharacter(source, battlecharacterHit, totalRange, damageMultiplier);
                    }
                }
                // The pushed character always takes knockback in this branch, using whatever
                // multiplier the ally reaction produced.
                TriggerKnockbackDamageOnBattleCharacter(source, battleCharacter, totalRange, damageMultiplier);
            }


            if (shakeCamera)
            {
                EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, null);
            }

            if (!String.IsNullOrEmpty(animationToPlayAtEnd))
            {
                battleCharacter.PlayAnimation(animationToPlayAtEnd);
            }

            // A blocked push with a small fall tweens back from the bump offset to the goal tile's
            // centre. Otherwise fall damage is applied with the current fallHeight, which scales
            // linearly, so a height of 0 gives 0 base damage.
            if (interrupted && fallHeight < 2)
            {
                LeanTween.move(battleCharacter.transform.parent.gameObject, battleCharacter.GetTransformPosition(goalTile), 0.1f);
            }
            else
            {
                TriggerFallDamageOnBattleCharacter(battleCharacter, fallHeight);
            }

            // End effects run only when the list is non-empty; the timer is extended 0.3s more for
            // them.
            if (effectsToTriggerInTheEnd.Count > 0)
            {
                ExtendAnimationTimer(0.3f);
                // The rotation is computed from the old footprint to the goal, then forced to 2
                // for BOTTOM, 3 for LEFT and 1 for RIGHT; TOP keeps the computed value.
                int rotationBetween = UtilityClass.GetRotationBetweenTwoTargets(previousPosition, goalTile);
                switch (direction)
                {
                    case BattleMap.Directions.BOTTOM:
                        rotationBetween = 2;
                        break;
                    case BattleMap.Directions.LEFT:
                        rotationBetween = 3;
                        break;
                    case BattleMap.Directions.RIGHT:
                        rotationBetween = 1;
                        break;
                }



                // With effectOnGoalTile, the effect originates on the character's current first
                // tile, which is the goal tile set earlier; otherwise it keeps the goal tile or
                // the neighbour past the obstacle.
                if (effectOnGoalTile)
                {
                    effectOriginTile = battleCharacter.BattleMapTiles[0];
                }

                

                // Candidate tiles are built from the character's size, the pre-move footprint, the
                // target information, the origin and the rotation, then filtered by
                // GetAffectedTiles.
                List<BattleMapTile> relatedTargets = UtilityClass.GetAffectedTiles(source, effectTargetInformations, UtilityClass.getRelatedTargets(battleCharacter.Size, previousPosition, effectTargetInformations, effectOriginTile, rotationBetween), null);

                foreach (BattleMapTile tile in relatedTargets)
                {
                    // Tiles without a character keep HIT, so the end effects still trigger on
                    // empty affected tiles.
                    BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT;
                    if (tile.GetBattleCharacter() != null)
                    {
                        if (relatedSkill != null)
                        {
                            // A non-NONE override wins. Otherwise the source's precomputed target
                            // lists are checked in the order block, hit, dodge, glancing blow,
                            // crit, and a tile in none of them gets a fresh roll from
                            // GetAttackResult. Without a related skill the result stays HIT.
                            if (attackResultsOverride != BattleCharacter.AttackResults.NONE)
                            {
                                attackResult = attackResultsOverride;
                            }
                            else
                            {
                                if (source.CurrentTargets.TargetsBlock.Contains(tile))
                                {
                                    attackResult = BattleCharacter.AttackResults.BLOCK;
                                }
                                else if (source.CurrentTargets.TargetsHit.Contains(tile))
                                {
                                    attackResult = BattleCharacter.AttackResults.HIT;
                                }
                                else if (source.CurrentTargets.TargetsDodge.Contains(tile))
                                {
                                    attackResult = BattleCharacter.AttackResults.DODGE;
                                }
                                else if (source.CurrentTargets.TargetsGlancingBlow.Contains(tile))
                                {
                                    attackResult = BattleCharacter.AttackResults.GLANCING_BLOW;

                                }
                                else if (source.CurrentTargets.TargetsCrit.Contains(tile))
                                {
                                    attackResult = BattleCharacter.AttackResults.CRIT;
                                }
                                else
                                {
                                    attackResult = tile.GetBattleCharacter().GetAttackResult(source, relatedSkill);
                                }
                            }
                        }
                        
                
                        // The hit, counter and fire-fear reactions use the source's current skill
                        // to execute, while the fire check uses relatedSkill.
                        tile.GetBattleCharacter().OnHit(source, source.CurrentSkillToExecute,  attackResult);
                        tile.GetBattleCharacter().CheckCounter(source, attackResult, source.CurrentSkillToExecute);
                        tile.GetBattleCharacter().CheckScaredOfFire(relatedSkill);
                    }

                    // HIT, NONE, GLANCING_BLOW and CRIT apply the effects. Each effect is
                    // triggered separately with a single-tile list, so it resolves per tile.
                    if (attackResult == BattleCharacter.AttackResults.HIT || attackResult == BattleCharacter.AttackResults.NONE || attackResult == BattleCharacter.AttackResults.GLANCING_BLOW || attackResult == BattleCharacter.AttackResults.CRIT)
                    {
                        if (tile.GetBattleCharacter() != null && relatedSkill != null)
                        {
                            StartCoroutine(tile.GetBattleCharacter().PlayParticleEffect(relatedSkill.PrimaryEffect, BattleCharacter.AttackResults.HIT));
                        }
                        foreach (BaseEffect be in effectsToTriggerInTheEnd)
                        {
                            be.TriggerEffect(source, new List<BattleMapTile>() { tile }, attackResult, false);
                        }
                    }
                    else if (attackResult == BattleCharacter.AttackResults.DODGE)
                    {
                        if (tile.GetBattleCharacter() != null)
                        {
                            tile.GetBattleCharacter().Dodge(source);
                        }
                    }
                    else if (attackResult == BattleCharacter.AttackResults.BLOCK)
                    {
                        if (tile.GetBattleCharacter() != null)
                        {
                            tile.GetBattleCharacter().Block(source, relatedSkill);
                        }
                    }
                }
                // The self-cast effect is placed at the source, scaled to this manager's object
                // and turned 180° about Y when the source faces left.
                if (selfCastEffect != null)
                {
                    selfCastEffect.transform.position = source.transform.position;
                    selfCastEffect.transform.localScale = gameObject.transform.localScale;
                    if (source.GetCurrentDirection() == BattleCharacter.Directions.LEFT)
                    {

                        selfCastEffect.transform.eulerAngles = new Vector3(0, 180, 0);
                    }
                    selfCastEffect.Caster = source;
                    selfCastEffect.SetGlobalSoundManager(GlobalSoundManager);
                    selfCastEffect.gameObject.SetActive(true);
                }
                // Cast effects are pooled per target tile: the first inactive instance is reused,
                // and when all are active a clone of the first is instantiated at the tile. The
                // list must therefore hold at least one entry.
                if (castEffects.Count > 0)
                {
                    foreach (BattleMapTile tile in relatedTargets)
                    {
                        ParticleEffectScript pes = null;
                        GameObject gameObjectPES = null;
                        foreach (ParticleEffectScript p in castEffects)
                        {
                            if (!p.gameObject.activeSelf)
                            {
                                pes = p;
                                gameObjectPES = pes.gameObject;
                                break;
                            }
                        }

                        if (pes == null)
                        {
                            gameObjectPES = Instantiate(castEffects[0].gameObject, tile.GetPosition(), Quaternion.identity);
                            pes = gameObjectPES.GetComponent<ParticleEffectScript>();
                        }
                        gameObjectPES.transform.localScale = source.transform.localScale;
                        if (pes != null)
                        {
                            if (source.GetCurrentDirection() == BattleCharacter.Directions.LEFT)
                            {

                                pes.transform.eulerAngles = new Vector3(0, 180, 0);
                            }
                            pes.transform.position = tile.GetPosition();
                            pes.Caster = source;
                            pes.SetGlobalSoundManager(GlobalSoundManager);
                            pes.gameObject.SetActive(true);
                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// Overload with effectOnGoalTile before knockbackDamage in its parameter order; it forwards
    /// with camera follow turned on and the arguments reordered to match.
    /// </summary>
    public void PushPullBattleCharacterForcibly(BattleCharacter source, BattleCharacter battleCharacter, int range, BattleMap.Directions direction, String animationToPlayAtEnd, List<BaseEffect> effectsToTriggerInTheEnd, List<ParticleEffectScript> castEffects, ParticleEffectScript selfCastEffect, TargetInformations effectTargetInformations, bool shakeCamera, bool effectOnGoalTile, bool knockbackDamage, float effectsExecutionTIme, ActiveSkill relatedSkill, BattleCharacter.AttackResults attackResultsOverride, bool effectsOnInterrupted)
    {
        PushPullBattleCharacterForcibly(source, battleCharacter, range, direction, animationToPlayAtEnd, effectsToTriggerInTheEnd, castEffects, selfCastEffect, effectTargetInformations, shakeCamera, knockbackDamage, effectsExecutionTIme, effectOnGoalTile, relatedSkill, true, attackResultsOverride, effectsOnInterrupted);
    }

    /// <summary>
    /// Moves a character along the straight path to goalTile; each step's completion resolves
    /// effects on that tile, and arriving on the goal tile plays the end presentation.
    /// </summary>
    public void MoveTowardsTarget(BattleCharacter source, BattleCharacter battleCharacter, BattleMapTile goalTile, String animationToPlayAtEnd, List<BaseEffect> effectsToTriggerInTheEnd, List<ParticleEffectScript> castEffects, ParticleEffectScript selfCastEffect, TeleportParticleEffectScript endEffect, bool shakeCharacterInTheEnd, TargetInformations effectTargetInformations, bool shakeCamera, ActiveSkill relatedSkill, bool followWithCamera)
    {
        if (followWithCamera)
        {
            SetCameraFollow(battleCharacter.transform, false);
        }

        List<BattleMapTile> listOfTilesCrossed;

        BattleMap.Directions direction;
        // The path runs from the character's first tile to goalTile, and its direction is returned
        // through the out parameter.
        listOfTilesCrossed = UtilityClass.GetStraightPathBetweenTiles(battleCharacter.BattleMapTiles[0], goalTile, out direction);

        Vector3 transformedPosition = battleCharacter.GetTransformPosition(goalTile);
        // As with a push, the logical position is committed before any tween plays.
        battleCharacter.SetPosition(goalTile);

        LTDescr lTDescr = null;
        float delay = 0f;
        if (listOfTilesCrossed.Count > 0)
        {
            for (int i = 0; i < listOfTilesCrossed.Count; i++)
            {
                BattleMapTile references = listOfTilesCrossed[i];
                int indexOrder = references.GetOrderForBattleCharacter(battleCharacter);
                if (i < listOfTilesCrossed.Count)
                {
                    BattleMapTile currenTile = listOfTilesCrossed[i];

                    // Each step lasts MoveSpeed and the delay grows by MoveSpeed, so the steps
                    // play back to back.
                    lTDescr = LeanTween.move(battleCharacter.transform.parent.gameObject, battleCharacter.GetTransformPosition(listOfTilesCrossed[i]), MoveSpeed).setDelay(delay);
                    // The sorting order is raised when the tween starts only when moving onto a
                    // higher-ordered tile, and it is always reapplied on completion.
                    if (listOfTilesCrossed[i].GetOrder() > battleCharacter.SortingGroup.sortingOrder)
                    {
                        lTDescr.setOnStart(() => { battleCharacter.ChangeSortingOrder(indexOrder); });
                    }
                    // The completion callback shakes the camera after every step when shakeCamera
                    // is set, so a long path shakes once per tile.
                    lTDescr.setOnComplete(() =>
                    {
                        battleCharacter.ChangeSortingOrder(indexOrder);
                        if (shakeCamera)
                        {
                            EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, null);
                        }
                        if (effectsToTriggerInTheEnd.Count > 0)
                        {

                            // Each crossed tile is tested separately against the target
                            // information, so effects land on the tiles passed through, not on an
                            // area around the goal.
                            if (UtilityClass.IsTileAffected(source, effectTargetInformations, currenTile, null))
                            {
                                ExtendAnimationTimer(0.3f);

                                // The result is chosen as in a push, from the precomputed target
                                // lists in the same order, but with no override parameter.
                                BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT;
                                if (currenTile.GetBattleCharacter() != null)
                                {
                                    if (relatedSkill != null)
                                    {
                                        if (source.CurrentTargets.TargetsBlock.Contains(currenTile))
                                        {
                                            attackResult = BattleCharacter.AttackResults.BLOCK;
                                        }
                                        else if (source.CurrentTargets.TargetsHit.Contains(currenTile))
                                        {
                                            attackResult = BattleCharacter.AttackResults.HIT;
                                        }
                                        else if (source.CurrentTargets.TargetsDodge.Contains(currenTile))
                                        {
                                            attackResult = BattleCharacter.AttackResults.DODGE;
                                        }
                                        else if (source.CurrentTargets.TargetsGlancingBlow.Contains(currenTile))
                                        {
                                            attackResult = BattleCharacter.AttackResults.GLANCING_BLOW;
                                        }
                                        else if (source.CurrentTargets.TargetsCrit.Contains(currenTile))
                                        {
                                            attackResult = BattleCharacter.AttackResults.CRIT;
                                        }
                                        else
                                        {
                                            attackResult = currenTile.GetBattleCharacter().GetAttackResult(source, relatedSkill);
                                        }
                                    }
                                    // A cast effect is placed only on tiles that hold a character,
                                    // using the same pool rule: reuse an inactive one or clone the
                                    // first.
                                    if (castEffects.Count > 0)
                                    {
                                        ParticleEffectScript pes = null;
                                        GameObject gameObjectPES = null;
                                        foreach (ParticleEffectScript p in castEffects)
                                        {
                                            if (!p.gameObject.activeSelf)
                                            {
                                                pes = p;
                                                gameObjectPES = pes.gameObject;
                                                break;
                                            }
                                        }
                                        if (pes == null)
                                        {
                                            gameObjectPES = Instantiate(castEffects[0].gameObject, currenTile.GetPosition(), Quaternion.identity);
                                            pes = gameObjectPES.GetComponent<ParticleEffectScript>();
                                        }
                                        gameObjectPES.transform.localScale = source.transform.localScale;
                                        if (pes != null)
                                        {
                                            if (source.GetCurrentDirection() == BattleCharacter.Directions.LEFT)
                                            {

                                                pes.transform.eulerAngles = new Vector3(0, 180, 0);
                                            }
                                            pes.transform.position = currenTile.GetPosition();
                                            pes.Caster = source;
                                            pes.SetGlobalSoundManager(GlobalSoundManager);
                                            pes.gameObject.SetActive(true);
                                        }
                                    }

                                    currenTile.GetBattleCharacter().OnHit(source, source.CurrentSkillToExecute, attackResult);
                                    currenTile.GetBattleCharacter().CheckCounter(source, attackResult, source.CurrentSkillToExecute);
                                    currenTile.GetBattleCharacter().CheckScaredOfFire(relatedSkill);
                                }
                                
                                if (attackResult == BattleCharacter.AttackResults.HIT || attackResult == BattleCharacter.AttackResults.NONE || attackResult == BattleCharacter.AttackResults.GLANCING_BLOW || attackResult == BattleCharacter.AttackResults.CRIT)
                                {
                                    if (currenTile.GetBattleCharacter() != null && relatedSkill != null)
                                    {
                                        StartCoroutine(currenTile.GetBattleCharacter().PlayParticleEffect(relatedSkill.PrimaryEffect, BattleCharacter.AttackResults.HIT));
                                    }
                                    foreach (BaseEffect be in effectsToTriggerInTheEnd)
                                    {
                                        be.TriggerEffect(source, new List<BattleMapTile>() { currenTile }, attackResult, false);
                                    }
                                }
                                else if (attackResult == BattleCharacter.AttackResults.DODGE)
                                {
                                    if (currenTile.GetBattleCharacter() != null)
                                    {
                                        currenTile.GetBattleCharacter().Dodge(source);
                                    }
                                }
                                else if (attackResult == BattleCharacter.AttackResults.BLOCK)
                                {
                                    if (currenTile.GetBattleCharacter() != null)
                                    {
                                        currenTile.GetBattleCharacter().Block(source, relatedSkill);
                                    }
                                }
                            }

                            // The end presentation fires from the step whose tile is the goal
                            // tile.
                            if (currenTile == goalTile)
                            {
                                if (selfCastEffect != null)
                                {
                                    selfCastEffect.transform.position = source.transform.position;
                                    selfCastEffect.transform.localScale = gameObject.transform.localScale;
                                    if (source.GetCurrentDirection() == BattleCharacter.Directions.LEFT)
                                    {

                                        selfCastEffect.transform.eulerAngles = new Vector3(0, 180, 0);
                                    }
                                    selfCastEffect.Caster = source;
                                    selfCastEffect.SetGlobalSoundManager(GlobalSoundManager);
                                    selfCastEffect.gameObject.SetActive(true);
                                }
                                if (shakeCharacterInTheEnd)
                                {
                                    // The punch goes 0.5 units in the character's facing direction
                                    // over 0.3s in local space, then eases back.
                                    Vector3 shakeDirection = Vector3.right;
                                    if (battleCharacter.GetCurrentDirection() == BattleCharacter.Directions.LEFT)
                                    {
                                        shakeDirection = Vector3.left;
                                    }
                                    LeanTween.moveLocal(battleCharacter.gameObject, shakeDirection * 0.5f, 0.3f).setEasePunch();
                                }

                                // The move's particle effect is hidden on arrival.
                                if (MoveTowardsParticleEffect != null)
                                {
                                    MoveTowardsParticleEffect.gameObject.SetActive(false);
                                }

                                if (endEffect != null)
                                {
                                    endEffect.transform.position = battleCharacter.transform.position;
                                    endEffect.transform.localScale = battleCharacter.transform.localScale;
                                    endEffect.Caster = source;
                                    endEffect.SetGlobalSoundManager(GlobalSoundManager);
                                    endEffect.SetTarget(battleCharacter);
                                    endEffect.gameObject.SetActive(true);
                                    endEffect.PlayTeleportationEffect();
                                    // The timer is extended by the end effect's own animation time
                                    // plus 0.5s.
                                    ExtendAnimationTimer(endEffect.AnimationTime + 0.5f);
                                }
                                battleCharacter.PlayAnimation(animationToPlayAtEnd);
                            }
                        }
                    });


                }
                delay += MoveSpeed;
            }
        }
        else
        {
            // With no path, a single 0.1s tween moves the character straight to the goal position.
            lTDescr = LeanTween.move(battleCharacter.transform.parent.gameObject, transformedPosition, 0.1f).setDelay(delay);
        }
        // The move particle effect is told to expire once the step delays have elapsed.
        MoveTowardsParticleEffect.DestroyTimer = delay;
        // The timer becomes twice the accumulated delay plus 0.2s; four steps at a MoveSpeed of
        // 0.2 give a delay of 0.8 and a timer of 1.8s.
        ExtendAnimationTimer(delay + 0.2f + delay);
    }

    /// <summary>
    /// Fall damage applies only to characters that do not fly, with no source: base physical damage
    /// = round((2 + floor(level / 2)) × fallHeight), so level 7 falling 3 gives (2+3)×3 = 15.
    /// </summary>
    private void TriggerFallDamageOnBattleCharacter(BattleCharacter battleCharacter, int fallHeight)
    {
        if (!battleCharacter.Flying)
        {
            Damage damage = ScriptableObject.CreateInstance("Damage") as Damage;
            damage.PhysicalDamageBase = Mathf.RoundToInt(((2 + Mathf.FloorToInt(battleCharacter.GetBaseCharacter().GetLevel() / 2f)) * fallHeight));
            battleCharacter.DamageCharacter(null, damage, false, null, true, false, true, true, false, true);
            EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, null);
            StartCoroutine(battleCharacter.PlayParticleEffect(UtilityClass.ParticleEffects.PHYSICAL_HIT, BattleCharacter.AttackResults.HIT));
        }
    }

    /// <summary>
    /// The first knockback sets the tutorial flag in the global database and queues the knockback
    /// tutorial event, so it plays only once while the flag stays set.
    /// </summary>
    private void TriggerKnockbackDamageOnBattleCharacter(BattleCharacter source, BattleCharacter battleCharacter, int range, float damageMultiplier)
    {
        if (!GlobalDatabase.KnockbackTutorial)
        {
            GlobalDatabase.KnockbackTutorial = true;
            TutorialEventToPlay = Event.EventTypes.TUTORIAL_KNOCKBACK;
        }
        Damage damage = ScriptableObject.CreateInstance("Damage") as Damage;
        // Base physical damage = round((2 + floor(level / 2)) × range × multiplier), using the
        // damaged character's level; level 5, range 4 and multiplier 1.2 give round(4×4×1.2) = 19.
        damage.PhysicalDamageBase = Mathf.RoundToInt(((2 + Mathf.FloorToInt(battleCharacter.GetBaseCharacter().GetLevel() / 2f)) * range * damageMultiplier));
        battleCharacter.DamageCharacter(source, damage, false, null, true, false, true, true, false, true);

        EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, null);
        StartCoroutine(battleCharacter.PlayParticleEffect(UtilityClass.ParticleEffects.PHYSICAL_HIT, BattleCharacter.AttackResults.HIT));
    }

    /// <summary>
    /// Every post-battle stack is added to the party inventory at its full amount before the battle
    /// ends.
    /// </summary>
    public void TakeAllLootAndContinue()
    {
        foreach (ItemStack item in PostBattleLoot)
        {
            PartyInventory.addItem(item.BaseItem, item.Amount);
        }
        EndBattle();
    }

    //FUNCTIONS
    public void OpenInventoryForLoot()
    {
        // The loot entries are copied into a new list, so the transfer window works on its own
        // list rather than on PostBattleLoot itself.
        Inventory partyInventory = QuestMapManager.GetPartyInventory();
        List<ItemStack> battleInventory = new List<ItemStack>();
        foreach (ItemStack itemStack in PostBattleLoot)
        {
            battleInventory.Add(itemStack);
        }
        LootTransferWindowUI.InitWindow(battleInventory, partyInventory);
        LootTransferWindowUI.gameObject.SetActive(true);



    }
}
