/*
 * Moves battle characters across the map by one of several motions: an instant teleport, a short
 * straight glide, a jump arc, a slow move-and-occupy that shoves aside whoever stands on the goal,
 * or a tile-by-tile charge that applies skill effects and pushes characters along its path. The
 * public entry points point the camera at the mover and, when given a start effect, play it. They
 * then start the MoveToPositionDirectly coroutine with a delay equal to that effect's
 * AnimationTime. The coroutine snapshots the mover's old tiles and sorting order, tweens the
 * mover's parent transform, and hands off to MoveToPositionDirectlyPart2. Callers rely on
 * ExtendAnimationTimer and the MovePart2Done flag to know when the motion and its follow-up
 * effects have finished.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using MyBox;
using UnityEngine.Events;
using System.Collections.Generic;
using TMPro;
using static DialogueSystem;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Vector3 = UnityEngine.Vector3;

public partial class BattleManagerV2 : MonoBehaviour, IListener,IQuestMapSceneHandler, IDialogueSystemHandler, IMessageBoxHandler
{
        
    /// <summary>
    /// Glides the mover straight to goalTile as TeleportTypes.MOVE_STRAIGHT, optionally after a
    /// teleport start effect. The logical position is committed at the start of the coroutine,
    /// before the 0.2 second tween runs.
    /// </summary>
    public void MoveBattleCharacterDirectly
        (BattleCharacter source, BattleCharacter battleCharacter, BattleMapTile goalTile, BattleMapTile effectOriginTile,
            string animationToPlayAtEnd,
            List<BaseEffect> effectsToTriggerInTheEnd,
            List<ParticleEffectScript> castEffect, ParticleEffectScript selfCastEffect,
            TargetInformations effectTargetInformations, bool shakeCamera,
            TeleportParticleEffectScript teleportStartEffect, TeleportParticleEffectScript endEffect,
            bool targetOneAtATime, float effectsTriggerDelay, bool shakeCharacterInTheEnd,
            float effectsExecutionTime, ActiveSkill relatedSkill)
        {
            // Camera follow is set before any delay, so the camera already tracks the mover while
            // the start effect plays.
            SetCameraFollow(battleCharacter.transform);
            // Without a start effect there is nothing to wait for, so the coroutine gets a delay
            // of 0 and moves at once.
            if (teleportStartEffect == null)
            {
                
            
                StartCoroutine(MoveToPositionDirectly(source, battleCharacter, goalTile, effectOriginTile, animationToPlayAtEnd,
                    effectsToTriggerInTheEnd, castEffect, selfCastEffect,
                    effectTargetInformations, shakeCamera, endEffect,0,targetOneAtATime, effectsTriggerDelay,
                    shakeCharacterInTheEnd, TeleportTypes.MOVE_STRAIGHT, effectsExecutionTime, relatedSkill));
                
                // Returning here keeps the start-effect setup below from touching a null effect.
                return;
            }
            
            
            // The start effect is placed and scaled to match the mover, bound to caster and
            // target, and then played where the mover currently stands.
            teleportStartEffect.transform.position = battleCharacter.transform.position;
            teleportStartEffect.transform.localScale = battleCharacter.transform.localScale;
            teleportStartEffect.Caster = source;
            teleportStartEffect.SetGlobalSoundManager(GlobalSoundManager);
            teleportStartEffect.SetTarget(battleCharacter);
            teleportStartEffect.gameObject.SetActive(true);
            teleportStartEffect.PlayTeleportationEffect();
            // Passing AnimationTime as the delay keeps the mover in place until the start effect
            // has played. For example, an AnimationTime of 0.5 makes the coroutine wait 0.5
            // seconds before it moves anything.
            StartCoroutine(MoveToPositionDirectly(source, battleCharacter, goalTile, effectOriginTile, animationToPlayAtEnd,
                effectsToTriggerInTheEnd, castEffect, selfCastEffect,
                effectTargetInformations, shakeCamera, endEffect,teleportStartEffect.AnimationTime,targetOneAtATime,
                effectsTriggerDelay, shakeCharacterInTheEnd, TeleportTypes.MOVE_STRAIGHT, effectsExecutionTime, relatedSkill));


            
        }

        /// <summary>
        /// Same setup as MoveBattleCharacterDirectly, but uses MOVE_AND_OCCUPY. The mover travels
        /// for 1 second onto goalTile, and characters standing on its footprint there are moved to
        /// nearby tiles before the mover's position is committed.
        /// </summary>
        public void MoveBattleCharacterDirectlyAndOccupy
        (BattleCharacter source, BattleCharacter battleCharacter, BattleMapTile goalTile, BattleMapTile effectOriginTile,
            string animationToPlayAtEnd,
            List<BaseEffect> effectsToTriggerInTheEnd,
            List<ParticleEffectScript> castEffect, ParticleEffectScript selfCastEffect,
            TargetInformations effectTargetInformations, bool shakeCamera,
            TeleportParticleEffectScript teleportStartEffect, TeleportParticleEffectScript endEffect,
            bool targetOneAtATime, float effectsTriggerDelay, bool shakeCharacterInTheEnd,
            float effectsExecutionTime, ActiveSkill relatedSkill)
        {
            // Camera follow comes first, as in the straight variant, so the camera is on the mover
            // during any start effect.
            SetCameraFollow(battleCharacter.transform);

            if (teleportStartEffect == null)
            {
                
            
                StartCoroutine(MoveToPositionDirectly(source, battleCharacter, goalTile, effectOriginTile, animationToPlayAtEnd,
                    effectsToTriggerInTheEnd, castEffect, selfCastEffect,
                    effectTargetInformations, shakeCamera, endEffect,0,targetOneAtATime, effectsTriggerDelay,
                    shakeCharacterInTheEnd, TeleportTypes.MOVE_AND_OCCUPY, effectsExecutionTime, relatedSkill));
                
                return;
            }
            
            
            // The start effect is positioned, scaled and bound exactly as in the straight variant
            // before its delay is handed to the coroutine.
            teleportStartEffect.transform.position = battleCharacter.transform.position;
            teleportStartEffect.transform.localScale = battleCharacter.transform.localScale;
            teleportStartEffect.Caster = source;
            teleportStartEffect.SetGlobalSoundManager(GlobalSoundManager);
            teleportStartEffect.SetTarget(battleCharacter);
            teleportStartEffect.gameObject.SetActive(true);
            teleportStartEffect.PlayTeleportationEffect();
            StartCoroutine(MoveToPositionDirectly(source, battleCharacter, goalTile, effectOriginTile, animationToPlayAtEnd,
                effectsToTriggerInTheEnd, castEffect, selfCastEffect,
                effectTargetInformations, shakeCamera, endEffect,teleportStartEffect.AnimationTime,targetOneAtATime,
                effectsTriggerDelay, shakeCharacterInTheEnd, TeleportTypes.MOVE_AND_OCCUPY, effectsExecutionTime, relatedSkill));
        }
        
        /// <summary>
        /// Charges the mover along a straight line of tiles toward goalTile, with one 0.1 second
        /// tween per tile and staggered delays. As each step finishes, every tile under the mover's
        /// footprint can trigger pass-over interactables and, when end effects exist, receive those
        /// effects once and push its occupant sideways by pushRange. The charge stops at the first
        /// step whose footprint interrupts movement.
        /// </summary>
        public void MoveBattleCharacterAlongPathAndPush
        (BattleCharacter source, BattleCharacter battleCharacter, BattleMapTile goalTile,
            string animationToPlayAtEnd,
            List<BaseEffect> effectsToTriggerInTheEnd,
            List<ParticleEffectScript> castEffects, ParticleEffectScript selfCastEffect,
            TargetInformations effectTargetInformations, bool shakeCamera, int pushRange, bool effectOnGoalTile,
            float effectsExecutionTime, ActiveSkill relatedSkill)
        {
            // Filled by GetStraightPathBetweenTiles and read later by the step handlers to choose
            // a push direction perpendicular to the charge.
            BattleMap.Directions direction;
            // The path starts from the mover's first occupied tile, BattleMapTiles[0], so for
            // large characters that tile acts as the anchor of the footprint.
            SetCameraFollow(battleCharacter.transform);
            //move character to goal tile over x amount of time
            List<BattleMapTile> battleMapTiles =
                UtilityClass.GetStraightPathBetweenTiles(battleCharacter.BattleMapTiles[0], goalTile, out direction);

            // After the loop, lt holds the tween of the last step that was scheduled. The final
            // completion callback below is attached to that tween.
            LTDescr lt = null;
            // Accumulates each step's start delay. With three path tiles the delays are 0, 0.1 and
            // 0.2 seconds, and counter ends at 0.3, which feeds the animation timer extension.
            float counter = 0;
            int order = 1;
            // Shared by every step closure, so a tile that falls under a large mover's footprint
            // on several consecutive steps receives the effects only once.
            List<BattleMapTile> alreadyAffectedTiles = new();
            // Holds the most recent step handler. The completion callback set on lt at the end
            // takes over that tween's completion, so it calls this handler itself to keep the last
            // step's checks.
            System.Action lastStepHandler = null;
            if (battleMapTiles.Count > 0)
            {
                for (int i = 0; i < battleMapTiles.Count; i++)
                {
                    order ++;
                    // Captured per iteration so each closure applies the order of its own tile
                    // rather than a later one.
                    int tempOrder = battleMapTiles[i].GetOrderForBattleCharacter(battleCharacter);
                    lt = LeanTween.move(battleCharacter.transform.parent.gameObject,
                        battleCharacter.GetTransformPosition(battleMapTiles[i]), 0.1f)
                        .setDelay(counter);
                    
                    // When the next tile sorts higher, the order is raised as the step starts, so
                    // the mover is drawn in front while entering. Otherwise the lower or equal
                    // order is applied once the step ends.
                    if (battleMapTiles[i].GetOrder() > battleCharacter.SortingGroup.sortingOrder)
                    {
                        lt.setOnStart(() => battleCharacter.ChangeSortingOrder(tempOrder));
                    }
                    else
                    {
                        lt.setOnComplete(() => battleCharacter.ChangeSortingOrder(tempOrder));
                    }

                    // A loop-local copy so the closure sees this step's tile. It is also compared
                    // against each footprint tile to decide which side a push goes to.
                    BattleMapTile currentTIle = battleMapTiles[i];
                    // Each step is 0.1 seconds long, so the next tween begins exactly when this
                    // one ends.
                    counter += 0.1f;
                    bool isObstructed = false;
                    // Runs when this step's tween completes, for every tile the mover's footprint
                    // covers at currentTIle.
                    System.Action stepHandler = () =>
                    {
                        foreach (BattleMapTile tile in UtilityClass.GetRelatedTilesForCharacterSize(battleCharacter.Size, currentTIle))
                        {
                            if (tile.HasTriggerableTileType(BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED) ||
                                tile.HasTriggerableTileType(BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED_AND_ENDROUND))
                            {
                                // Flying movers skip pass-over interactables, and a tile only
                                // fires when InteractableTileTriggered reports true. The order for
                                // this tile is applied before the tile's interactable runs.
                                if (!battleCharacter.Flying && tile.InteractableTileTriggered())
                                {
                                    battleCharacter.ChangeSortingOrder(tempOrder);
                                    tile.TriggerInteractableTile(battleCharacter,
                                        new List<BattleMapTileInteractable.InteractableTypes>()
                                        {
                                            BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED_AND_ENDROUND,
                                            BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED
                                        });
                                }
                            }
                            
                            // With no end effects, steps only handle interactables. With effects,
                            // every footprint tile adds 0.3 seconds to the animation timer, even a
                            // tile that turns out not to be affected.
                            if (effectsToTriggerInTheEnd.Count > 0)
                            {
                                
                                ExtendAnimationTimer(0.3f);
                                // A tile must pass the skill's targeting and tag rules and must
                                // not have been hit earlier in this charge.
                                if (UtilityClass.IsTileAffected(battleCharacter, effectTargetInformations, tile, relatedSkill.TagRestrictions) &&
                                    !alreadyAffectedTiles.Contains(tile))
                                {
                                    alreadyAffectedTiles.Add(tile);
                                    // Starts as HIT and stays HIT when there is no related skill.
                                    BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT;
                                    bool playParticleEffect = false;
                                    // Outcomes the source already rolled for this skill are looked
                                    // up in a fixed order: block, hit, dodge, glancing blow, then
                                    // crit. Only a tile in none of those lists that holds a
                                    // character rolls a fresh GetAttackResult.
                                    if (relatedSkill != null)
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
                                        else if (tile.GetBattleCharacter() != null)
                                        {
                                            attackResult = tile.GetBattleCharacter()
                                                .GetAttackResult(source, relatedSkill);
                                        }
                                    }
                                    
                                    // Only hit, none, glancing blow and crit apply the effects and
                                    // allow a push; dodge and block only play their reaction.
                                    if (attackResult == BattleCharacter.AttackResults.HIT || attackResult ==
                                        BattleCharacter.AttackResults.NONE || attackResult == BattleCharacter.AttackResults.GLANCING_BLOW ||
                                        attackResult == BattleCharacter.AttackResults.CRIT)
                                    {
                                        // Marks the tile as one that took effects, which is the
                                        // only case that later allows a push.
                                        playParticleEffect = true;
                                        if (tile.GetBattleCharacter() != null && relatedSkill != null)
                                        {
                                            // The skill's primary particle plays with HIT even
                                            // when the actual result was a crit or a glancing
                                            // blow.
                                            StartCoroutine(tile.GetBattleCharacter().PlayParticleEffect(relatedSkill.PrimaryEffect, BattleCharacter.AttackResults.HIT));
                                        }
                                        // Each effect receives just this one tile together with
                                        // the real attack result.
                                        foreach (BaseEffect e in effectsToTriggerInTheEnd)
                                        {
                                            e.TriggerEffect(source, new List<BattleMapTile>() { tile }
                                                , attackResult, false);
                                        }

                                    }
                                    else if (attackResult == BattleCharacter.AttackResults.DODGE)
                                    {
                                        if (tile.GetBattleCharacter() != null)
                                        {
                                            tile.GetBattleCharacter().Dodge(source);
                                        }
                                       
                                    }
                                    else if(attackResult == BattleCharacter.AttackResults.BLOCK)
                                    {
                                        if (tile.GetBattleCharacter() != null)
                                        {
                                            tile.GetBattleCharacter().Block(source, relatedSkill);
                                        }
                                    }

                                    // OnHit and the fire-fear check run for any result, including
                                    // dodge and block, and use the source's CurrentSkillToExecute
                                    // rather than relatedSkill.
                                    if (tile.GetBattleCharacter() != null)
                                    {
                                        tile.GetBattleCharacter().OnHit(source, source.CurrentSkillToExecute, attackResult);
                                        tile.GetBattleCharacter().CheckScaredOfFire(relatedSkill);
                                    }

                                    
                                    
                                    // The self-cast effect is moved back onto the source for every
                                    // affected tile, so it replays at the charger's current spot.
                                    // It takes its scale from the manager's own transform.
                                    if (selfCastEffect != null)
                                    {

                                        selfCastEffect.transform.position = source.transform.position;
                                        selfCastEffect.transform.localScale = transform.localScale;

                                        // Facing left mirrors the effect by rotating it 180
                                        // degrees around Y.
                                        if (source.GetCurrentDirection() == BattleCharacter.Directions.LEFT)
                                        {
                                            selfCastEffect.transform.eulerAngles = new Vector3(0, 180, 0);
                                        }


                                        
                                        selfCastEffect.Caster = source;
                                        selfCastEffect.SetGlobalSoundManager(GlobalSoundManager);
                                        selfCastEffect.gameObject.SetActive(true);
                                    }

                                    // Cast effects act as a pool: the first inactive instance is
                                    // reused, and only when every one is active is castEffects[0]
                                    // cloned at the tile.
                                    if (castEffects.Count > 0)
                                    {
                                        ParticleEffectScript particleEffect = null;
                                        GameObject newEffect = null;
                                        foreach (ParticleEffectScript v in castEffects)
                                        {
                                            if (!v.gameObject.activeSelf)
                                            {
                                                particleEffect = v;
                                                newEffect = particleEffect.gameObject;
                                                break;
                                            }
                                        }

                                        // The clone is made at the tile's position. It is not
                                        // added back into castEffects, so it is not offered for
                                        // reuse by this pool scan.
                                        if (particleEffect == null)
                                        {
                                            newEffect = Instantiate(castEffects[0].gameObject, tile.GetPosition(),
                                                Quaternion.identity);
                                            particleEffect = newEffect.GetComponent<ParticleEffectScript>();
                                        }

                                        newEffect.transform.localScale = source.transform.localScale;

                                        if (particleEffect != null)
                                        {
                                            if (source.GetCurrentDirection() == BattleCharacter.Directions.LEFT)
                                            {
                                                particleEffect.transform.eulerAngles = new Vector3(0, 180, 0);
                                            }
                                            particleEffect.transform.position = tile.GetPosition();
                                            particleEffect.Caster = source;
                                            particleEffect.SetGlobalSoundManager(GlobalSoundManager);
                                            particleEffect.gameObject.SetActive(true);
                                        }
                                    }

                                    // Only characters whose tile took effects are pushed; dodged
                                    // and blocked targets stay where they are.
                                    if (tile.GetBattleCharacter() != null && playParticleEffect)
                                    {
                                        //hard coded push targeting, should eventually have been more flexible
                                        BattleMap.Directions pushDirection = BattleMap.Directions.LEFT;
                                        // The push runs perpendicular to the charge. On a vertical
                                        // path, the tile at currentTIle pushes RIGHT and other
                                        // footprint tiles push LEFT. On a horizontal path they
                                        // push BOTTOM and TOP. Any other direction leaves the
                                        // default LEFT.
                                        switch (direction)
                                        {
                                            case BattleMap.Directions.BOTTOM:
                                            case BattleMap.Directions.TOP:

                                                if (tile == currentTIle)
                                                {
                                                    pushDirection = BattleMap.Directions.RIGHT;
                                                }
                                                else
                                                {
                                                    pushDirection = BattleMap.Directions.LEFT;
                                                }

                                                break;
                                            case BattleMap.Directions.LEFT:
                                            case BattleMap.Directions.RIGHT:
                                                if (tile == currentTIle)
                                                {
                                                    pushDirection = BattleMap.Directions.BOTTOM;
                                                }
                                                else
                                                {
                                                    pushDirection = BattleMap.Directions.TOP;
                                                }

                                                break;
                                        }
                                        // The charging character is the pusher. The push gets
                                        // empty effect and particle lists and no end animation, so
                                        // it only displaces the target by pushRange.
                                        PushPullBattleCharacterForcibly(battleCharacter,
                                            tile.GetBattleCharacter(), pushRange,
                                            pushDirection, 
                                            "", new List<BaseEffect>(), new List<ParticleEffectScript>(),
                                            new ParticleEffectScript()
                                            , effectTargetInformations, false,
                                            true,
                                            0f, effectOnGoalTile, null, false, BattleCharacter.AttackResults.NONE,false);
                                    }
                                }
                               
                            }
                        }
                    };
                    // Attaches this step's checks to the moment its tween ends, which is
                    // pushOnComplete timing for step i at 0.1 × (i + 1) seconds.
                    lt.setOnComplete(stepHandler);
                    lastStepHandler = stepHandler;

                    // Any tile in the footprint that interrupts this mover flags the step and also
                    // turns off HasCancelableMovement for the ongoing action.
                    foreach (BattleMapTile t in UtilityClass.GetRelatedTilesForCharacterSize(battleCharacter.Size, battleMapTiles[i]))
                    {
                        if (t.InterruptsMovement(battleCharacter))
                        {
                            HasCancelableMovement = false;
                            isObstructed = true;
                        }
                    }
                    // Stopping here makes the blocking tile the goal, so an interrupted charge ends
                    // with the logical position on the tile the mover visibly entered.
                    if (isObstructed)
                    {
                        // Steps after this one are never scheduled, so lt stays on this tween.
                        goalTile = battleMapTiles[i];
                        break;
                    }
                }
            }
            else
            {
                // An empty path yields a single 0.1 second tween straight to goalTile with no step
                // handlers, so lastStepHandler stays null.
                lt = LeanTween.move(battleCharacter.transform.parent.gameObject,
                        battleCharacter.GetTransformPosition(goalTile), 0.1f)
                    .setDelay(counter);
            }
            
            
            
            //set new battle character tile in all affected tiles
            ExtendAnimationTimer(counter + 0.2f + effectsExecutionTime);
            // The animation timer was extended by counter + 0.2 + effectsExecutionTime just before
            // this; with four steps and 0.5 effect time that is 1.1 seconds. Logical position is
            // committed only here, so during the charge the mover still holds its old tiles, and
            // the sorting order is then taken from the final tile.
            lt.setOnComplete(() =>
            {
                // Runs the final step's interactable, effect and push checks, which this
                // completion callback would otherwise replace.
                lastStepHandler?.Invoke();
                battleCharacter.SetPosition(goalTile);
                battleCharacter.ChangeSortingOrder(goalTile.GetOrderForBattleCharacter(battleCharacter));
                if (shakeCamera)
                {
                    EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA);
                }

                if (!string.IsNullOrEmpty(animationToPlayAtEnd))
                {
                    battleCharacter.PlayAnimation(animationToPlayAtEnd);
                }
            });
        }

        /// <summary>
        /// Coroutine shared by every motion type. It waits out the start-effect delay, records
        /// where the mover was, and then either commits the new position at once or leaves that to
        /// the motion type. Every branch except MOVE_TOWARDS then starts
        /// MoveToPositionDirectlyPart2 with the old tiles.
        /// </summary>
        IEnumerator MoveToPositionDirectly(BattleCharacter source, BattleCharacter battleCharacter,
            BattleMapTile goalTile, BattleMapTile effectOriginTile,
            string animationToPlayAtEnd,
            List<BaseEffect> effectsToTriggerInTheEnd, List<ParticleEffectScript> castEffects,
            ParticleEffectScript selfCastEffect, TargetInformations effectTargetInformations, bool shakeCamera,
            TeleportParticleEffectScript endEffect, float delay, bool targetOneAtATime, float effectsTriggerDelay,
            bool shakeCharacterInTheEnd, TeleportTypes teleportType, float effectsExecutionTime,
            ActiveSkill relatedSkill)
        {
            // A delay of 0 or less skips the wait entirely instead of yielding for zero seconds.
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }

            // Copied before SetPosition can change BattleMapTiles, so MoveToPositionDirectlyPart2
            // still learns which tiles were left.
            List<BattleMapTile> previousPosition = new();
            previousPosition.AddRange(battleCharacter.BattleMapTiles);
            // Read before SetPosition. The branches below restore it if the new value is lower,
            // keeping the mover drawn at the higher order while it travels.
            int sortingOrder = battleCharacter.SortingGroup.sortingOrder;
            // TELEPORT, MOVE_STRAIGHT and JUMP occupy the goal immediately. MOVE_AND_OCCUPY first
            // clears the goal and commits afterwards, and MOVE_TOWARDS leaves positioning to
            // MoveTowardsTarget.
            if (teleportType != TeleportTypes.MOVE_AND_OCCUPY && teleportType != TeleportTypes.MOVE_TOWARDS)
            {
                battleCharacter.SetPosition(goalTile);
            }

            switch (teleportType)
            {
                // Teleporting snaps the parent transform onto the goal with no tween and starts
                // part 2 in the same frame.
                case TeleportTypes.TELEPORT:

                    battleCharacter.transform.parent.transform.position =
                        battleCharacter.GetTransformPosition(goalTile);

                    StartCoroutine(MoveToPositionDirectlyPart2(previousPosition, source, battleCharacter, goalTile,
                        effectOriginTile, animationToPlayAtEnd, effectsToTriggerInTheEnd, castEffects, selfCastEffect,
                        effectTargetInformations, shakeCamera,
                        endEffect, targetOneAtATime, effectsTriggerDelay, shakeCharacterInTheEnd, effectsExecutionTime,
                        relatedSkill));
                    break;
                case TeleportTypes.MOVE_STRAIGHT:

                    if (sortingOrder > battleCharacter.SortingGroup.sortingOrder)
                    {
                        battleCharacter.ChangeSortingOrder(sortingOrder);
                    }

                    // After a 0.2 second glide the sorting order comes from the goal tile. The
                    // transform is then set to the exact goal position before part 2 starts.
                    LeanTween.move(battleCharacter.transform.parent.gameObject,
                        battleCharacter.GetTransformPosition(goalTile), 0.2f).setOnComplete(
                        () =>
                        {
                            battleCharacter.ChangeSortingOrder(
                                goalTile.GetOrderForBattleCharacter(battleCharacter));
                            battleCharacter.transform.parent.transform.position = battleCharacter.GetTransformPosition(goalTile);

                            StartCoroutine(MoveToPositionDirectlyPart2(previousPosition, source, battleCharacter,
                                goalTile, effectOriginTile, animationToPlayAtEnd,
                                effectsToTriggerInTheEnd, castEffects, selfCastEffect,
                                effectTargetInformations,
                                shakeCamera,
                                endEffect, targetOneAtATime, effectsTriggerDelay, shakeCharacterInTheEnd,
                                effectsExecutionTime, relatedSkill));
                        });
                    break;
                case TeleportTypes.MOVE_TOWARDS:

                    if (sortingOrder > battleCharacter.SortingGroup.sortingOrder)
                    {
                        battleCharacter.ChangeSortingOrder(sortingOrder);
                    }

                    // Delegates the whole motion to MoveTowardsTarget. This branch starts no part
                    // 2 of its own.
                    MoveTowardsTarget(source, battleCharacter,
                        goalTile, animationToPlayAtEnd,
                        effectsToTriggerInTheEnd,
                        castEffects, selfCastEffect, endEffect, shakeCharacterInTheEnd, effectTargetInformations,
                        shakeCamera,
                        relatedSkill, true);
                    break;
                case TeleportTypes.MOVE_AND_OCCUPY:

                 
                        
                    // The order is only ever raised to the goal tile's value here, never lowered,
                    // so the mover passes in front of what it is about to occupy.
                    if (sortingOrder < goalTile.GetOrderForBattleCharacter(battleCharacter))
                    {
                        battleCharacter.ChangeSortingOrder(goalTile.GetOrderForBattleCharacter(battleCharacter));
                    }

                    // Cleared before part 2 is started so that a value left over from an earlier
                    // move cannot end the wait loop below early.
                    MovePart2Done = false;
                    ExtendAnimationTimer(2);
                    // The occupy motion is a slower 1 second tween, after which the mover is
                    // snapped exactly onto the goal and part 2 begins.
                    LeanTween.move(battleCharacter.transform.parent.gameObject,
                        battleCharacter.GetTransformPosition(goalTile), 1f).setOnComplete(
                        () =>
                        {
                            battleCharacter.ChangeSortingOrder(
                                goalTile.GetOrderForBattleCharacter(battleCharacter));
                            battleCharacter.transform.parent.transform.position = battleCharacter.GetTransformPosition(goalTile);

                            StartCoroutine(MoveToPositionDirectlyPart2(previousPosition, source, battleCharacter,
                                goalTile, effectOriginTile, animationToPlayAtEnd,
                                effectsToTriggerInTheEnd, castEffects, selfCastEffect,
                                effectTargetInformations,
                                shakeCamera,
                                endEffect, targetOneAtATime, effectsTriggerDelay, shakeCharacterInTheEnd,
                                effectsExecutionTime, relatedSkill));
                        });

                    // Polls once per physics step until MovePart2Done becomes true, so
                    // displacement waits for part 2.
                    while (!MovePart2Done)
                    {
                        yield return new WaitForFixedUpdate();
                    }

                    
                    //wait for it to complete and move characters nearby out of the way 
                    List<BattleMapTile> checkedTiles = new List<BattleMapTile>();
                    // Seeding checkedTiles with the goal footprint keeps displaced characters from
                    // being sent back under the mover. Adding each chosen tile keeps two displaced
                    // characters from picking the same one.
                    List<BattleMapTile> occupiedTiles = UtilityClass.GetRelatedTilesForCharacterSize(battleCharacter.Size, goalTile);
                    checkedTiles.AddRange(occupiedTiles);
                    foreach (BattleMapTile t in occupiedTiles)
                    {
                        if (t.GetBattleCharacter() != null)
                        {
                            BattleCharacter bc = t.GetBattleCharacter();
                            
                            StartCoroutine(bc.PlayHitAnimation());
                            // Each occupant plays a hit animation and is sent to a random tile
                            // within the mover's Size. The call uses findTileNoMatterWhat set to
                            // true and teleport set to false, so it glides there with no effects,
                            // with the mover recorded as source.
                            BattleMapTile newTile = MoveToARandomTileNearby(battleCharacter, bc,
                                battleCharacter.Size,
                                checkedTiles, "", new List<BaseEffect>(), new List<ParticleEffectScript>(), null,
                                effectTargetInformations,
                                true,null, null, 0, false, 0, true,
                                0f, null,true, false);
                            checkedTiles.Add(newTile);
                        }
                    }
                    // Committed only after every occupant has been told to move, so the goal tiles
                    // belong to the mover from here on.
                    battleCharacter.SetPosition(goalTile);

                    break;
                case TeleportTypes.JUMP:

                    if (sortingOrder > battleCharacter.SortingGroup.sortingOrder)
                    {
                        battleCharacter.ChangeSortingOrder(sortingOrder);
                    }
                    // The jump lifts the character object on its local Y while its parent travels
                    // horizontally. Both halves of the arc take 0.35 seconds, matching the 0.7
                    // second horizontal tween.
                    SetCameraFollow(battleCharacter.transform);
                    Vector3 targetPos = battleCharacter.GetTransformPosition(goalTile);
                    // The floating bars are reparented under the character so they rise and fall
                    // with the arc. They go back under the parent on landing.
                    battleCharacter.FloatingBarsUI.transform.parent = battleCharacter.transform;
                    LeanTween.moveLocalY(battleCharacter.gameObject, 5, 0.35f).setEaseOutCubic().setOnComplete((() =>
                    {
                        LeanTween.moveLocalY(battleCharacter.gameObject, 0, 0.35f).setEaseInQuad();
                    }));
                    LeanTween.move(battleCharacter.transform.parent.gameObject,
                       targetPos, 0.7f).setOnComplete(
                        () =>
                        {
                            battleCharacter.ChangeSortingOrder(
                                goalTile.GetOrderForBattleCharacter(battleCharacter));
                            battleCharacter.FloatingBarsUI.transform.parent = battleCharacter.transform.parent;

                            // Landing resets to the Idle animation before the exact goal position
                            // is set and part 2 starts.
                            battleCharacter.PlayAnimation("Idle");
                            battleCharacter.transform.parent.transform.position = battleCharacter.GetTransformPosition(goalTile);

                            StartCoroutine(MoveToPositionDirectlyPart2(previousPosition, source, battleCharacter,
                                goalTile, effectOriginTile, animationToPlayAtEnd,
                                effectsToTriggerInTheEnd, castEffects, selfCastEffect,
                                effectTargetInformations,
                                shakeCamera,
                                endEffect, targetOneAtATime, effectsTriggerDelay, shakeCharacterInTheEnd,
                                effectsExecutionTime, relatedSkill));
                        });
                    break;
            }
        }

        /// <summary>
        /// Picks a random tile within range of battleCharacter, excluding tilesNotToOccupy, and
        /// moves it there through MoveToPositionDirectly. It returns the chosen tile whether or not
        /// a move was started, and null when none was found.
        /// </summary>
        public BattleMapTile MoveToARandomTileNearby(BattleCharacter source, BattleCharacter battleCharacter, int range,
            List<BattleMapTile> tilesNotToOccupy,
            string animationToPlayAtEnd,
            List<BaseEffect> effectsToTriggerInTheEnd, List<ParticleEffectScript> castEffects,
            ParticleEffectScript selfCastEffect, TargetInformations effectTargetInformations, bool shakeCamera,
            TeleportParticleEffectScript startEffect,
            TeleportParticleEffectScript endEffect, float delay, bool targetOneAtATime, float effectsTriggerDelay,
            bool shakeCharacterInTheEnd, float effectsExecutionTime, ActiveSkill relatedSkill, bool findTileNoMatterWhat, bool teleport)    
        {
            BattleMapTile goalTile = null;
            // Targeting for a free position within range. A height difference of 99 and
            // CanBeObstructed set to false let candidates ignore height gaps and blocking terrain.
            TargetInformations moveTargetInformations = new TargetInformations()
            {
                ActionCost = 0,
                TargetType = ActiveSkill.TargetTypes.FREE_POSITION,
                Range = range,
                RelatedTargets = new List<Vector2Int>(),
                SelectionType = ActiveSkill.TargetTypes.FREE_POSITION,
                IsSkill = false,
                MaxHeightDiffRelevant = 99,
                IsMovement = false,
                CanBeObstructed = false
            };
            // Candidates are tiles reachable from the character's current tiles, filtered through
            // the affected-tile rules with no tag restrictions.
            List<BattleMapTile> potentialMoveTiles =
                UtilityClass.GetAffectedTiles(battleCharacter, moveTargetInformations,
                    UtilityClass.GetReachableTiles(battleCharacter, battleCharacter.BattleMapTiles, moveTargetInformations), new List<BaseCharacter.Tags>());

            // Excluded tiles that are not candidates are simply ignored by Remove.
            foreach (BattleMapTile t in tilesNotToOccupy)
            {
                potentialMoveTiles.Remove(t);
            }

            if (potentialMoveTiles.Count > 0)
            {
                // The int overload of Random.Range excludes its upper bound, so each candidate is
                // equally likely. For 4 candidates the index is 0 to 3.
                goalTile = potentialMoveTiles[Random.Range(0, potentialMoveTiles.Count)];
            }
            else if (findTileNoMatterWhat)
            {
                // The fallback shuffles every map tile and takes the first one the character can
                // occupy that is not excluded. It can still return null.
                List<BattleMapTile> aux = new();
                aux.AddRange(BattleMap.BattleMapTiles);
                UtilityClass.Shuffle(ref aux);
                goalTile= aux.FirstOrDefault(tile => battleCharacter.CanOccupyTile(tile) && !tilesNotToOccupy.Contains(tile));
            }

            if (goalTile != null)
            {
                // Occupancy is checked while ignoring the character itself. An occupied tile
                // starts no move but is still returned.
                if (!goalTile.IsOccupied(new List<BattleCharacter>(){battleCharacter}))
                {
                    // A glide is used by default, and teleport switches it to an instant snap.
                    TeleportTypes type = TeleportTypes.MOVE_STRAIGHT;
                    if (teleport)
                    {
                        type = TeleportTypes.TELEPORT;
                    }
                    if (startEffect != null)
                    {
                        startEffect.transform.position = battleCharacter.transform.position;
                        startEffect.transform.localScale = battleCharacter.transform.localScale;
                        // Without a source, the effect is given this manager instead of a caster.
                        if (source != null)
                        {
                            startEffect.Caster = source;
                        }
                        else
                        {
                            startEffect.BattleManagerV2 = this;
                        }
                        startEffect.SetGlobalSoundManager(GlobalSoundManager);
                        startEffect.SetTarget(battleCharacter);
                        startEffect.gameObject.SetActive(true);
                        startEffect.PlayTeleportationEffect();

                    }
                    // The goal doubles as the effect origin tile, and the caller's delay is passed
                    // straight through rather than the start effect's AnimationTime.
                    StartCoroutine(MoveToPositionDirectly(source, battleCharacter, goalTile, goalTile, animationToPlayAtEnd,
                        effectsToTriggerInTheEnd, castEffects, selfCastEffect,
                        effectTargetInformations, shakeCamera, endEffect, delay, targetOneAtATime, effectsTriggerDelay,
                        shakeCharacterInTheEnd, type, effectsExecutionTime, relatedSkill));
                
                }
            }

            // Callers such as the occupy branch add this result to their exclusion list, so the
            // value can be null when nothing was found.
            return goalTile;
        }
}
