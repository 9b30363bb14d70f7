/*
 * Finishes forced and direct movement on the battle grid and plays camera zoom effects.
 * MoveToPositionDirectlyPart2 is a coroutine that plays end-of-move feedback, fires tile
 * interactables at the destination, resolves effects on the affected tiles one by one and then
 * raises MovePart2Done. PushBattleCharacter moves a character one tile per tween and starts the
 * next step from the tween's completion callback. When a step is blocked it plays a bump and deals
 * knockback damage, scaled by the tiles travelled and by any allied blocker. Every push chain ends
 * in TriggerEffectsAfterPositionChangeEffect, which resolves hit results and spawns pooled cast
 * particles around the final tile. The zoom methods tween the Cinemachine lens size and use the
 * ZoomingOut and CurrentlyZooming flags to ignore calls that overlap a running zoom.
 */
using static DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleManagerV2 : MonoBehaviour, IListener, IQuestMapSceneHandler, IDialogueSystemHandler, IMessageBoxHandler
{
    /// <summary>
    /// Coroutine for the second half of a direct move. MovePart2Done is set only after every wait
    /// below has passed, including the per-target delays, so a caller polling that flag waits for
    /// the whole sequence. effectsToTriggerInTheEnd and castEffects have their Count read, so
    /// neither may be null.
    /// </summary>
    private IEnumerator MoveToPositionDirectlyPart2(List<BattleMapTile> previousPosition, BattleCharacter source, BattleCharacter battleCharacter, BattleMapTile goalTile, BattleMapTile effectOriginTile, string animationToPlayAtEnd, List<BaseEffect> effectsToTriggerInTheEnd, List<ParticleEffectScript> castEffects, ParticleEffectScript selfCastEffect, TargetInformations effectTargetInformations, bool shakeCamera, TeleportParticleEffectScript endEffect, bool targetOneAtATime, float effectsTriggerDelay, bool shakeCharacterInTheEnd, float effectsExecutionTime, ActiveSkill relatedSkill)
    {
        // Punch-eased local move of 0.5 units over 0.3 s, which shakes the character toward its
        // facing side: right by default, left when it faces LEFT.
        if (shakeCharacterInTheEnd)
        {
            Vector3 direction = Vector3.right;
            if (battleCharacter.GetCurrentDirection() == BattleCharacter.Directions.LEFT)
            {
                direction = Vector3.left;
            }
            LeanTween.moveLocal(battleCharacter.gameObject, direction * 0.5f, 0.3f).setEasePunch();
        }
        // The end effect is placed on the moved character with its scale. It gets the caster when
        // there is one, otherwise a reference to this manager. The coroutine waits the effect's
        // AnimationTime, while the timer is extended 0.5 s beyond that wait.
        if (endEffect != null)
        {
            endEffect.transform.position = battleCharacter.transform.position;
            endEffect.transform.localScale = battleCharacter.transform.localScale;
            if (source != null)
            {
                endEffect.Caster = source;
            }
            else
            {
                endEffect.BattleManagerV2 = this;
            }
            endEffect.SetGlobalSoundManager(GlobalSoundManager);
            endEffect.SetTarget(battleCharacter);
            endEffect.gameObject.SetActive(true);
            endEffect.PlayTeleportationEffect();
            ExtendAnimationTimer(endEffect.AnimationTime + 0.5f);
            yield return new WaitForSeconds(endEffect.AnimationTime);
        }
        // The timer is extended 0.2 s past the wait, so for an effectsExecutionTime of 1.0 it is
        // extended by 1.2 while the coroutine waits 1.0.
        ExtendAnimationTimer(effectsExecutionTime + 0.2f);
        yield return new WaitForSeconds(effectsExecutionTime);
        if (shakeCamera)
        {
            EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, null);
        }
        if (!string.IsNullOrEmpty(animationToPlayAtEnd))
        {
            battleCharacter.PlayAnimation(animationToPlayAtEnd);
        }
        // Every tile covered by the character's size at the goal is checked, not only the anchor
        // tile. Flying characters never trigger pass-over tiles, and the tile must also report
        // InteractableTileTriggered.
        List<BattleMapTile> relatedTiles = UtilityClass.GetRelatedTilesForCharacterSize(battleCharacter.Size, goalTile);
        foreach (BattleMapTile goalTiles in relatedTiles)
        {
            if (goalTiles.HasTriggerableTileType(BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED) || goalTiles.HasTriggerableTileType(BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED_AND_ENDROUND))
            {
                if (!battleCharacter.Flying && goalTiles.InteractableTileTriggered())
                {
                    goalTiles.TriggerInteractableTile(battleCharacter, new List<BattleMapTileInteractable.InteractableTypes>() { BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED_AND_ENDROUND, BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED });
                }
            }
        }
        // Effect resolution runs only when there are effects. The shape rotation comes from the
        // previous position toward effectOriginTile, and the affected area is built from that
        // rotation.
        if (effectsToTriggerInTheEnd.Count > 0)
        {
            ExtendAnimationTimer(0.5f);
            int rotation = UtilityClass.GetRotationBetweenTwoTargets(previousPosition, effectOriginTile);
            List<BattleMapTile> affectedTiles = UtilityClass.GetAffectedTiles(source, effectTargetInformations, UtilityClass.getRelatedTargets(battleCharacter.Size, previousPosition, effectTargetInformations, effectOriginTile, rotation), null);
            // The self-cast effect is positioned and scaled from source, so source must be set
            // whenever a selfCastEffect is passed.
            if (selfCastEffect != null)
            {
                selfCastEffect.transform.localScale = source.transform.localScale;
                selfCastEffect.transform.position = source.transform.position;
                if (source.GetCurrentDirection() == BattleCharacter.Directions.LEFT)
                {
                    selfCastEffect.transform.eulerAngles = new Vector3(0, 180, 0);
                }
                selfCastEffect.Caster = source;
                selfCastEffect.SetGlobalSoundManager(GlobalSoundManager);
                selfCastEffect.gameObject.SetActive(true);
            }


            // Per-target pacing: with targetOneAtATime and three affected tiles the loop takes 0.9
            // s. Otherwise each tile yields WaitForSeconds(0).
            float delayInner = 0f;
            if (targetOneAtATime)
            {

                delayInner = 0.3f;
            }
            foreach (BattleMapTile tile in affectedTiles)
            {
                // An empty tile, or a call without relatedSkill, keeps HIT. The end effects then
                // still fire on that tile.
                BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT;
                if (tile.GetBattleCharacter() != null && relatedSkill != null)
                {
                    // The precomputed result buckets on the source are checked in a fixed order:
                    // block, hit, dodge, glancing, crit. The first bucket holding the tile wins.
                    // Only a tile in no bucket gets a fresh roll here, and OnHit, CheckCounter and
                    // CheckScaredOfFire run only in that fallback branch.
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
                        tile.GetBattleCharacter().OnHit(source, source.CurrentSkillToExecute, attackResult);
                        tile.GetBattleCharacter().CheckCounter(source, attackResult, source.CurrentSkillToExecute);
                        tile.GetBattleCharacter().CheckScaredOfFire(relatedSkill);
                    }
                }
                // Successful results start a separate coroutine delayed by effectsTriggerDelay.
                // The loop does not wait for it, so the effects may land after later tiles have
                // been visited.
                if (attackResult == BattleCharacter.AttackResults.HIT || attackResult == BattleCharacter.AttackResults.CRIT || attackResult == BattleCharacter.AttackResults.GLANCING_BLOW)
                {
                    StartCoroutine(ExecuteEffectsOfMovementEffects(effectsTriggerDelay, source, effectsToTriggerInTheEnd, tile, attackResult, relatedSkill));
                }
                else if (attackResult == BattleCharacter.AttackResults.DODGE)
                {
                    if (tile.GetBattleCharacter() != null)
                    {
                        tile.GetBattleCharacter().Dodge(source);
                    }
                }
                else if (attackResult == BattleCharacter.AttackResults.BLOCK && tile.GetBattleCharacter() != null)
                {
                    tile.GetBattleCharacter().Block(source, relatedSkill);
                }




                // Pool lookup: the first inactive cast effect is reused. Activating it marks it
                // active, so successive tiles take successive pool entries. When every entry is
                // busy, a clone of the first entry is instantiated at the tile and is not added to
                // the list.
                if (castEffects.Count > 0)
                {
                    ParticleEffectScript availableGameObject = null;
                    GameObject availableGameObjectItself = null;
                    foreach (ParticleEffectScript effect in castEffects)
                    {
                        if (!effect.gameObject.activeSelf)
                        {
                            availableGameObject = effect;
                            availableGameObjectItself = availableGameObject.gameObject;
                            break;
                        }
                    }
                    if (availableGameObject == null)
                    {
                        availableGameObjectItself = GameObject.Instantiate(castEffects[0].gameObject, tile.GetPosition(), Quaternion.identity);
                        availableGameObject = availableGameObjectItself.GetComponent<ParticleEffectScript>();
                    }
                    availableGameObjectItself.transform.localScale = source.transform.localScale;
                    if (availableGameObject != null)
                    {
                        // A source facing LEFT mirrors the particle by a 180 degree Y rotation.
                        if (source.GetCurrentDirection() == BattleCharacter.Directions.LEFT)
                        {
                            availableGameObject.transform.eulerAngles = new Vector3(0, 180, 0);
                        }
                        availableGameObject.transform.position = tile.GetPosition();
                        availableGameObject.Caster = source;
                        availableGameObject.SetGlobalSoundManager(GlobalSoundManager);
                        availableGameObject.gameObject.SetActive(true);
                    }
                }
                // The timer is extended by the per-tile delay plus 0.2 s margin before each wait.
                ExtendAnimationTimer(delayInner + 0.2f);
                yield return new WaitForSeconds(delayInner);
            }
        }
        // Signals that the move's end sequence, including all targets, has been processed.
        MovePart2Done = true;
    }

    /// <summary>
    /// Delayed single-tile effect application. The particle for the skill's primary effect is
    /// always played as HIT. The effects themselves receive the real attack result, so a crit or
    /// glancing blow still reaches TriggerEffect unchanged.
    /// </summary>
    private IEnumerator ExecuteEffectsOfMovementEffects(float executionTime, BattleCharacter source, List<BaseEffect> effectsToTriggerInTheEnd, BattleMapTile battleMapTile, BattleCharacter.AttackResults attackResult, ActiveSkill relatedSkill)
    {
        ExtendAnimationTimer(executionTime + 0.2f);
        yield return new WaitForSeconds(executionTime);

        if (battleMapTile.GetBattleCharacter() != null && relatedSkill != null)
        {
            StartCoroutine(battleMapTile.GetBattleCharacter().PlayParticleEffect(relatedSkill.PrimaryEffect, BattleCharacter.AttackResults.HIT));
        }
        foreach (BaseEffect effect in effectsToTriggerInTheEnd)
        {
            effect.TriggerEffect(source, new List<BattleMapTile>() { battleMapTile }, attackResult, false);
        }
    }


    /// <summary>
    /// Tweens the lens orthographic size from its current value to zoomValue over 0.5 s. Calls made
    /// while a zoom-out is running are dropped until its completion callback clears ZoomingOut.
    /// </summary>
    public void ZoomOut(float zoomValue)
    {
        if (!ZoomingOut)
        {
            ZoomingOut = true;
            LeanTween.value(gameObject, CinemachineVirtualCamera.m_Lens.OrthographicSize, zoomValue, 0.5f).setOnUpdate((float value) =>
            {
                CinemachineVirtualCamera.m_Lens.OrthographicSize = value;
            }).setOnComplete(() =>
            {
                ZoomingOut = false;
            });
        }
    }

    /// <summary>
    /// Clamps the lens to the global maximum zoom-out only when it is currently larger. Because it
    /// goes through ZoomOut, it does nothing while another zoom-out is running.
    /// </summary>
    public void CheckZoom()
    {
        if (CinemachineVirtualCamera.m_Lens.OrthographicSize > GlobalVariableTable.GetInstance().MaxCameraZoomout)
        {
            ZoomOut(GlobalVariableTable.GetInstance().MaxCameraZoomout);
        }
    }

    /// <summary>
    /// Brief dramatic zoom on a character, guarded by CurrentlyZooming. Camera follow is cleared
    /// first so the position tween is not overridden.
    /// </summary>
    public void ZoomInOnCharacter(BattleCharacter battleCharacter, bool slowTime = true)
    {
        if (!CurrentlyZooming)
        {
            CurrentlyZooming = true;
            ExtendAnimationTimer(1f);
            if (slowTime)
            {
                Time.timeScale = 0.5f;
            }
            SetCameraFollow(null, false);
            float orignalZoom = CinemachineVirtualCamera.m_Lens.OrthographicSize;
            // The zoom target is a lens size of 7. From 10, zoomDifference is 3: the first 0.05 s
            // tween brings the size to 7, and after a 0.95 s delay a 0.1 s tween returns it to 10.
            float zoomDifference = orignalZoom - 7;
            Vector3 originalCameraPosition = CinemachineVirtualCamera.transform.position;
            // The camera is aimed at the position of the character's bleeding status object. z is
            // zeroed so the camera keeps its depth.
            Vector3 cameraDistance = originalCameraPosition - battleCharacter.StatusEffecGameObjectEffects.BleedingStatus.transform.position;
            cameraDistance.z = 0;
            LeanTween.value(gameObject, 0, 1, 0.05f).setOnUpdate((float value) =>
            {
                CinemachineVirtualCamera.transform.position = originalCameraPosition - cameraDistance * value;
                CinemachineVirtualCamera.m_Lens.OrthographicSize = orignalZoom - zoomDifference * value;
            }).setOnComplete(() =>
            {
                // The second tween restores only the lens size, so the camera stays centred on the
                // character. On every update it also resets timeScale to the battle speed setting,
                // which undoes the 0.5 slow-down.
                LeanTween.value(gameObject, 1, 0, 0.1f).setOnUpdate((float value) =>
                {
                    Time.timeScale = GlobalDatabase.BattleSpeedScale;
                    CinemachineVirtualCamera.m_Lens.OrthographicSize = orignalZoom - zoomDifference * value;
                }).setDelay(0.95f).setOnComplete(() =>
                {
                    CurrentlyZooming = false;
                });
            });
        }
    }

    /// <summary>
    /// Points the camera at the pushed character and starts the push chain with zero tiles
    /// travelled.
    /// </summary>
    public void PushPullSimultaneously(BattleCharacter source, BattleCharacter battleCharacter, int range, BattleMap.Directions direction, List<BaseEffect> effectsToTriggerInTheEnd, List<ParticleEffectScript> castEffects, TargetInformations effectTargetInformations, bool shakeCamera, bool knockbackDamage, float effectsExecutionTIme, bool effectOnGoalTile, ActiveSkill relatedSkill, BattleCharacter.AttackResults attackResultOverride)
    {
        SetCameraFollow(battleCharacter.transform, false);
        PushBattleCharacter(source, battleCharacter, range, direction, 0, effectsToTriggerInTheEnd, castEffects, effectTargetInformations, shakeCamera, knockbackDamage, effectsExecutionTIme, effectOnGoalTile, relatedSkill, attackResultOverride);
    }

    /// <summary>
    /// One push step per call. range is the number of steps still to take. totalRange counts every
    /// step attempted, including a blocked one: two moves followed by a blocked third step give a
    /// totalRange of 3. The method returns at once, because the next step is started from the
    /// tween's completion callback. Each terminal path ends in
    /// TriggerEffectsAfterPositionChangeEffect.
    /// </summary>
    private void PushBattleCharacter(BattleCharacter source, BattleCharacter battleCharacter, int range, BattleMap.Directions direction, int totalRange, List<BaseEffect> effectsToTriggerInTheEnd, List<ParticleEffectScript> castEffects, TargetInformations effectTargetInformations, bool shakeCamera, bool knockbackDamage, float effectsExecutionTIme, bool effectOnGoalTile, ActiveSkill relatedSkill, BattleCharacter.AttackResults attackResultOverride)
    {
        if (range > 0)
        {
            totalRange++;
            // The next tile is found from the character's first occupied tile, which anchors
            // multi-tile characters.
            BattleMapTile nextTile = battleCharacter.BattleMapTiles[0].GetNeighborTile(direction);
            if (nextTile != null)
            {
                int order;
                // A positive value is a climb. Climbing 2 or more, say from height 1 to 3, is
                // treated like an occupied tile and bumps; a drop of any size is allowed.
                int heightDifference = nextTile.Height - battleCharacter.BattleMapTiles[0].Height;
                if (battleCharacter.CanOccupyTile(nextTile) && heightDifference < 2)
                {
                    // The logical position changes before the 0.1 s visual tween, so later checks
                    // already see the character on nextTile.
                    battleCharacter.SetPosition(nextTile);
                    order = nextTile.GetOrderForBattleCharacter(battleCharacter);
                    LTDescr holdMovementTween;
                    // A drop of 2 or more first lifts the sprite |difference| times 1.25 above the
                    // target, so 3.75 units for a drop of 3. A second tween lands it after 0.3 s
                    // with ease-out, and the landing tween's completion continues the chain.
                    if (heightDifference <= -2)
                    {
                        float heightOffset = Mathf.Abs(heightDifference) * Vector3.up.y * 1.25f;
                        holdMovementTween = LeanTween.move(battleCharacter.transform.parent.gameObject, battleCharacter.GetTransformPosition(nextTile) + Vector3.up * heightOffset, 0.1f);
                        // Sorting order is raised when the motion starts only if the destination
                        // draws in front. It is set unconditionally again on completion.
                        if (nextTile.GetOrder() > battleCharacter.SortingGroup.sortingOrder)
                        {
                            holdMovementTween.setOnStart(() => {
                                battleCharacter.ChangeSortingOrder(order);
                            });
                        }
                        holdMovementTween = LeanTween.move(battleCharacter.transform.parent.gameObject, battleCharacter.GetTransformPosition(nextTile), 0.1f).setEaseOutQuad().setDelay(0.3f);
                    }
                    else
                    {
                        holdMovementTween = LeanTween.move(battleCharacter.transform.parent.gameObject, battleCharacter.GetTransformPosition(nextTile), 0.1f);
                        if (nextTile.GetOrder() > battleCharacter.SortingGroup.sortingOrder)
                        {
                            holdMovementTween.setOnStart(() => {
                                battleCharacter.ChangeSortingOrder(order);
                            });
                        }
                    }
                    if (nextTile.GetOrder() > battleCharacter.SortingGroup.sortingOrder)
                    {
                        holdMovementTween.setOnStart(() => {
                            battleCharacter.ChangeSortingOrder(order);
                        });
                    }
                    // On arrival, pass-over interactables fire for non-flying characters, then the
                    // sorting order is applied.
                    holdMovementTween.setOnComplete(() =>
                    {
                        if (nextTile.HasTriggerableTileType(BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED) || nextTile.HasTriggerableTileType(BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED_AND_ENDROUND))
                        {
                            if (!battleCharacter.Flying && nextTile.InteractableTileTriggered())
                            {
                                nextTile.TriggerInteractableTile(battleCharacter, new List<BattleMapTileInteractable.InteractableTypes>() { BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED_AND_ENDROUND, BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED });
                            }
                        }
                        battleCharacter.ChangeSortingOrder(order);
                        // A climb, level move or drop of 1 continues the push unless the tile
                        // interrupts movement or an attack of opportunity stops the character.
                        // Either stop resolves the end effects at nextTile.
                        if (heightDifference >= -1)
                        {
                            if (!nextTile.InterruptsMovement(battleCharacter) && !nextTile.StoppedByAttackOfOpportunity(battleCharacter, true, out _, out _))
                            {
                                PushBattleCharacter(source, battleCharacter, range - 1, direction, totalRange, effectsToTriggerInTheEnd, castEffects, effectTargetInformations, shakeCamera, knockbackDamage, effectsExecutionTIme, effectOnGoalTile, relatedSkill, attackResultOverride);
                            }
                            else
                            {
                                TriggerEffectsAfterPositionChangeEffect(source, battleCharacter, effectTargetInformations, effectsToTriggerInTheEnd, direction, source.BattleMapTiles, nextTile, effectOnGoalTile, relatedSkill, castEffects, attackResultOverride);
                            }
                        }
                        else
                        {
                            // A drop of 2 or more always ends the push here, because range is
                            // positive in this branch, and applies fall damage equal to the drop
                            // height, for example 3 for a drop of 3.
                            if (range >= 1)
                            {
                                TriggerFallDamageOnBattleCharacter(battleCharacter, Mathf.Abs(heightDifference));
                                TriggerEffectsAfterPositionChangeEffect(source, battleCharacter, effectTargetInformations, effectsToTriggerInTheEnd, direction, source.BattleMapTiles, nextTile, effectOnGoalTile, relatedSkill, castEffects, attackResultOverride);
                            }
                        }
                    });

                }
                else
                {
                    // Blocked step: the character's tile does not change. The sprite tweens into
                    // the blocking tile and back to its own tile over 0.1 s each as a bump.
                    if (nextTile.GetOrder() > battleCharacter.SortingGroup.sortingOrder)
                    {
                        battleCharacter.ChangeSortingOrder(nextTile.GetOrderForBattleCharacter(battleCharacter));
                    }
                    LeanTween.move(battleCharacter.transform.parent.gameObject, battleCharacter.GetTransformPosition(nextTile), 0.1f).setOnComplete(() =>
                    {
                        LeanTween.move(battleCharacter.transform.parent.gameObject, battleCharacter.GetTransformPosition(battleCharacter.BattleMapTiles[0]), 0.1f);
                        // The multiplier starts at 1 and is raised only when an ally of the pusher
                        // braces against the impact.
                        float damageMultiplier = 1;
                        BattleCharacter blockingCharacter = nextTile.GetBattleCharacter();

                        if (blockingCharacter != null)
                        {
                            BattleMapTile correctedTile = blockingCharacter.BattleMapTiles[0];
                            // The blocker turns toward the pushed character. It faces RIGHT when
                            // the pushed character has a greater x or y, and LEFT otherwise.
                            BattleCharacter.Directions newShouldLookIntoDirection = BattleCharacter.Directions.LEFT;
                            if (battleCharacter.BattleMapTiles[0].Location.x > correctedTile.Location.x || battleCharacter.BattleMapTiles[0].Location.y > correctedTile.Location.y)
                            {
                                newShouldLookIntoDirection = BattleCharacter.Directions.RIGHT;
                            }
                            blockingCharacter.ChangeDirection(newShouldLookIntoDirection);
                            // An allied blocker that can act braces instead of taking damage. Two
                            // distinct adventurers use their relationship stage: rival or nemesis
                            // hurt the blocker, and the closer stages add 0.1 to 0.5, so a lover
                            // gives 1.5. Stages not listed leave the multiplier at 1 and the
                            // blocker unharmed. A non-adventurer ally adds 0.1.
                            if (source != null && AreAllies(blockingCharacter, source) && blockingCharacter.CanAct())
                            {
                                if (source.GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER && blockingCharacter.GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER && source != blockingCharacter)
                                {
                                    RelationShip relationBetweenCharacters = UtilityClass.GetOrCreateRelationship(source.GetBaseCharacter() as Character, blockingCharacter.GetBaseCharacter() as Character, GlobalDatabase);
                                    switch (relationBetweenCharacters.GetCurrentRelationStage())
                                    {
                                        case RelationShip.RelationStages.NEMESIS:
                                        case RelationShip.RelationStages.RIVAL:
                                            TriggerKnockbackDamageOnBattleCharacter(source, blockingCharacter, totalRange, damageMultiplier);
                                            break;
                                        case RelationShip.RelationStages.AQUAINTANCE:
                                            damageMultiplier += 0.1f;
                                            blockingCharacter.PlayAnimation("Attack");
                                            break;
                                        case RelationShip.RelationStages.FRIEND:
                                            damageMultiplier += 0.2f;
                                            blockingCharacter.PlayAnimation("Attack");
                                            break;
                                        case RelationShip.RelationStages.OATHSWORN:
                                            damageMultiplier += 0.3f;
                                            blockingCharacter.PlayAnimation("Attack");
                                            break;
                                        case RelationShip.RelationStages.LOVER:
                                            damageMultiplier += 0.5f;
                                            blockingCharacter.PlayAnimation("Attack");
                                            break;
                                    }
                                }
                                else
                                {
                                    damageMultiplier += 0.1f;
                                    blockingCharacter.PlayAnimation("Attack");
                                }
                            }
                            else
                            {
                                // A blocker that is not an ally, cannot act, or meets a push with
                                // no source takes knockback damage at the base multiplier.
                                TriggerKnockbackDamageOnBattleCharacter(source, blockingCharacter, totalRange, damageMultiplier);
                            }

                        }

                        // The pushed character takes knockback damage from the tiles attempted and
                        // the multiplier built above, then the end effects resolve at its
                        // unchanged tile.
                        TriggerKnockbackDamageOnBattleCharacter(source, battleCharacter, totalRange, damageMultiplier);
                        TriggerEffectsAfterPositionChangeEffect(source, battleCharacter, effectTargetInformations, effectsToTriggerInTheEnd, direction, source.BattleMapTiles, battleCharacter.BattleMapTiles[0], effectOnGoalTile, relatedSkill, castEffects, attackResultOverride);
                    });
                }
            }
            else
            {
                // At the map edge there is no neighbour, so the push ends without a bump or
                // damage.
                TriggerEffectsAfterPositionChangeEffect(source, battleCharacter, effectTargetInformations, effectsToTriggerInTheEnd, direction, source.BattleMapTiles, battleCharacter.BattleMapTiles[0], effectOnGoalTile, relatedSkill, castEffects, attackResultOverride);
            }
        }
        else
        {
            // The chain ends once all steps are used up, and the end effects resolve at the
            // current tile.
            TriggerEffectsAfterPositionChangeEffect(source, battleCharacter, effectTargetInformations, effectsToTriggerInTheEnd, direction, source.BattleMapTiles, battleCharacter.BattleMapTiles[0], effectOnGoalTile, relatedSkill, castEffects, attackResultOverride);
        }
    }

    /// <summary>
    /// Resolves end-of-push effects. Unlike MoveToPositionDirectlyPart2 it does not wait between
    /// targets: results and effects are applied in one pass, and particles are spawned in a second
    /// pass.
    /// </summary>
    public void TriggerEffectsAfterPositionChangeEffect(BattleCharacter source, BattleCharacter battleCharacter, TargetInformations effectTargetInformations, List<BaseEffect> effectsToTriggerInTheEnd, BattleMap.Directions direction, List<BattleMapTile> previousPosition, BattleMapTile goalTile, bool effectOnGoalTile, ActiveSkill relatedSkill, List<ParticleEffectScript> castEffects, BattleCharacter.AttackResults attackResultOverride)
    {
        if (effectsToTriggerInTheEnd.Count > 0)
        {
            ExtendAnimationTimer(0.3f);
            // The rotation from the previous position is replaced by the push direction: BOTTOM
            // gives 2, LEFT 3, RIGHT 1. TOP keeps the computed value.
            int rotation = UtilityClass.GetRotationBetweenTwoTargets(previousPosition, goalTile);
            switch (direction)
            {
                case BattleMap.Directions.BOTTOM:
                    rotation = 2;
                    break;
                case BattleMap.Directions.LEFT:
                    rotation = 3;
                    break;
                case BattleMap.Directions.RIGHT:
                    rotation = 1;
                    break;
            }
            // With effectOnGoalTile the origin is the pushed character's current anchor tile, and
            // goalTile is ignored. Otherwise it is the tile one step further in the push
            // direction, falling back to goalTile at the map edge.
            BattleMapTile originForEffect = goalTile;
            if (!effectOnGoalTile)
            {
                switch (direction)
                {
                    case BattleMap.Directions.BOTTOM:
                        if (goalTile.BottomNeighbor != null)
                        {
                            originForEffect = goalTile.BottomNeighbor;
                        }
                        break;
                    case BattleMap.Directions.TOP:
                        if (goalTile.TopNeighbor != null)
                        {
                            originForEffect = goalTile.TopNeighbor;
                        }
                        break;
                    case BattleMap.Directions.LEFT:
                        if (goalTile.LeftNeighbor != null)
                        {
                            originForEffect = goalTile.LeftNeighbor;
                        }
                        break;
                    case BattleMap.Directions.RIGHT:
                        if (goalTile.RightNeighbor != null)
                        {
                            originForEffect = goalTile.RightNeighbor;
                        }
                        break;
                }
            }
            else
            {
                originForEffect = battleCharacter.BattleMapTiles[0];
            }
            List<BattleMapTile> affectedTiles = UtilityClass.GetAffectedTiles(source, effectTargetInformations, UtilityClass.getRelatedTargets(battleCharacter.Size, previousPosition, effectTargetInformations, originForEffect, rotation), null);
            foreach (BattleMapTile tile in affectedTiles)
            {
                // A non-NONE attackResultOverride outranks the precomputed buckets. Without
                // relatedSkill an occupied tile stays HIT. In both cases OnHit, CheckCounter and
                // CheckScaredOfFire run for every occupied tile with the resolved result.
                BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT;
                if (tile.GetBattleCharacter() != null)
                {
                    if (relatedSkill != null)
                    {
                        if (attackResultOverride != BattleCharacter.AttackResults.NONE)
                        {
                            attackResult = attackResultOverride;
                        }
                        else if (source.CurrentTargets.TargetsBlock.Contains(tile))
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

                    tile.GetBattleCharacter().OnHit(source, source.CurrentSkillToExecute, attackResult);
                    tile.GetBattleCharacter().CheckCounter(source, attackResult, source.CurrentSkillToExecute);
                    tile.GetBattleCharacter().CheckScaredOfFire(relatedSkill);
                }
                // Successful results apply the effects immediately on a single-tile list. The
                // primary-effect particle is played as HIT whatever the actual success type.
                if (attackResult == BattleCharacter.AttackResults.HIT || attackResult == BattleCharacter.AttackResults.CRIT || attackResult == BattleCharacter.AttackResults.GLANCING_BLOW)
                {
                    if (tile.GetBattleCharacter() != null && relatedSkill != null)
                    {
                        StartCoroutine(tile.GetBattleCharacter().PlayParticleEffect(relatedSkill.PrimaryEffect, BattleCharacter.AttackResults.HIT));
                    }
                    foreach (BaseEffect effect in effectsToTriggerInTheEnd)
                    {
                        effect.TriggerEffect(source, new List<BattleMapTile>() { tile }, attackResult, false);
                    }
                }
                else if (attackResult == BattleCharacter.AttackResults.DODGE)
                {
                    if (tile.GetBattleCharacter() != null)
                    {
                        tile.GetBattleCharacter().Dodge(source);
                    }
                }
                else if (attackResult == BattleCharacter.AttackResults.BLOCK && tile.GetBattleCharacter() != null)
                {
                    tile.GetBattleCharacter().Block(source, relatedSkill);
                }
            }

            // Cast particles use the same pool rule as the direct move. Each affected tile claims
            // the next inactive entry, and a clone of the first entry is made once the pool is
            // exhausted.
            if (castEffects.Count > 0)
            {
                foreach (BattleMapTile tile in affectedTiles)
                {
                   
                    ParticleEffectScript availableGameObject = null;
                    GameObject availableGameObjectItself = null;
                    foreach (ParticleEffectScript effect in castEffects)
                    {
                        if (!effect.gameObject.activeSelf)
                        {
                            availableGameObject = effect;
                            availableGameObjectItself = availableGameObject.gameObject;
                            break;
                        }
                    }
                    if (availableGameObject == null)
                    {
                        availableGameObjectItself = GameObject.Instantiate(castEffects[0].gameObject, tile.GetPosition(), Quaternion.identity);
                        availableGameObject = availableGameObjectItself.GetComponent<ParticleEffectScript>();
                    }
                    availableGameObjectItself.transform.localScale = source.transform.localScale;
                    if (availableGameObject != null)
                    {
                        if (source.GetCurrentDirection() == BattleCharacter.Directions.LEFT)
                        {
                            availableGameObject.transform.eulerAngles = new Vector3(0, 180, 0);
                        }
                        availableGameObject.transform.position = tile.GetPosition();
                        availableGameObject.Caster = source;
                        availableGameObject.SetGlobalSoundManager(GlobalSoundManager);
                        availableGameObject.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

}
