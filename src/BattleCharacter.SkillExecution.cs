/*
 * Runs one use of an active skill, from the chosen target tiles to the effects applied on each hit
 * character, plus the mana getters shown at the end. useSkill copies the targets into
 * CurrentTargets, rolls one attack result per character in CalculateHits, calls the skill's OnUse
 * and starts StartSkillAnimation, which picks an animator state and hands off to
 * PlaySkillMainAnimation or, for per-target skills, to executeSkillEffectsForEachTarget. Effects
 * then land either all at once through StartExecuteSkillEffects, which splits self and target work
 * into two coroutines, or tile by tile. CurrentSkillToExecute, CurrentTargets and
 * AlreadyExecutingSkill are shared across these calls, so CalculateHits must fill the result lists
 * before any effect method reads them, and RepeatSkill re-enters useSkill with the stored targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class BattleCharacter : MonoBehaviour, IInfoObject, IListener, IComparable, IStatObject
{
    /// <summary>
    /// Starts a skill use: logs it, snapshots the target lists, rolls hits, fires OnUse, starts the
    /// animation coroutine, then applies the adaptive-style and arcane-combat passives and finally
    /// OnUseSkill. CurrentSkillToExecute is set before CalculateHits because CalculateHits reads
    /// its target type.
    /// </summary>
    public void useSkill(ActiveSkill skill, List<BattleMapTile> targets, List<BattleMapTile> secondaryTargets, List<BattleMapTile> targetedTile, List<BattleMapTile> targetTilesRelated)
    {
        BattleManager.ExtendAnimationTimer(1f);
        BattleManager.CombatLog.AddLogUseSkill(this, skill);

        // Fresh lists are built rather than clearing the old ones because RepeatSkillRoutine
        // passes CurrentTargets.OriginalTargets, TargetedTile and TargetedTilesRelated back in as
        // arguments; clearing first would empty the source before AddRange copied it.
        CurrentTargets.OriginalTargets = new List<BattleMapTile>();
        CurrentTargets.OriginalTargets.AddRange(targets);

        CurrentTargets.TargetedTile = new List<BattleMapTile>();
        CurrentTargets.TargetedTile.AddRange(targetedTile);
        
        CurrentTargets.TargetedTilesRelated = new List<BattleMapTile>();
        CurrentTargets.TargetedTilesRelated.AddRange(targetTilesRelated);
        
        CurrentSkillToExecute = skill;
        ExecutedTargets.Clear();
        
        // Read before the hit rolls and OnUse run, so the value passed to OnUseSkill at the end is
        // the hidden effect the character had when the skill began.
        StatusEffect HiddenEffect = GetHiddenEffect();

        CalculateHits(targets, secondaryTargets);
        
        // Exactly one OnUse fires: the parent's when a parent exists and is not a skill
        // collection, otherwise the skill's own.
        if (CurrentSkillToExecute.GetParentSkill() != null && !CurrentSkillToExecute.GetParentSkill().SkillCollection)
        {
            CurrentSkillToExecute.GetParentSkill().OnUse(this);
        }
        else
        {
            CurrentSkillToExecute.OnUse(this);
        }

        // The coroutine runs synchronously up to its first yield, so for most animation types
        // PlaySkillMainAnimation is already started before the passive checks below run.
        BattleManager.StartCoroutine(StartSkillAnimation());
        
        var adaptiveFightingStyle = character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.ADAPTIVE_FIGHTINGSTYLE);

        // One adaption effect is made per dodged or blocked target, each a separate Instantiate
        // copy of the global template with this character as source. Example: two dodges and one
        // block give three effects, added to the attacker in a single AddEffects call, while the
        // popup shows once.
        if (adaptiveFightingStyle != null && (CurrentTargets.TargetsBlock.Count > 0 || CurrentTargets.TargetsDodge.Count > 0))
        {
            var adaptiveFightingStyleEffects = new List<StatusEffect>();

            foreach (var target in CurrentTargets.TargetsDodge)
            {
                var newAdaptionStacks = Instantiate(GlobalVariableTable.GetInstance().AdaptionStatusEffect);
                newAdaptionStacks.SetSource(this);
                adaptiveFightingStyleEffects.Add(newAdaptionStacks);
            }

            foreach (var target in CurrentTargets.TargetsBlock)
            {
                var newAdaptionStacks = Instantiate(GlobalVariableTable.GetInstance().AdaptionStatusEffect);
                newAdaptionStacks.SetSource(this);
                adaptiveFightingStyleEffects.Add(newAdaptionStacks);
            }
            

            AddEffects(adaptiveFightingStyleEffects, false, true);
            
            PopupController.setUp(adaptiveFightingStyle.GetIcon(), adaptiveFightingStyle.GetName());
        }

        // Arcane combat only triggers on physical skills; its magnitude is handed to
        // RestoreManaAtTheEnd rather than restored here.
        if (skill.ActiveSkillType == ActiveSkill.ActiveSkillTypes.PHYSICAL)
        {
            var ArcaneCombat = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.ARCANE_COMBAT);
            if (ArcaneCombat != null)
            {
                RestoreManaAtTheEnd(ArcaneCombat.Magnitude);
            }
        }

        OnUseSkill(skill,HiddenEffect);

    }

    /// <summary>
    /// Runs the caster-side checks after a skill use. The hidden effect is only recorded in
    /// HiddenEffectToRemove, not removed here, and only when the skill does not target self and
    /// shadow walk is absent; a self-targeted skill or shadow walk keeps it.
    /// </summary>
    public void OnUseSkill(ActiveSkill skill, StatusEffect hiddenEffect)
    {
        CheckScaredOfFire(skill);
        CheckInspiringSongs(skill);

        if (skill.GetTargetType(this) != ActiveSkill.TargetTypes.SELF && hiddenEffect != null && GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.SHADOW_WALK) == null)
        {
            HiddenEffectToRemove = hiddenEffect;
        }
        
    }

    /// <summary>
    /// The animation timer is extended by the delay plus one second up front, so the wait inside
    /// the routine is covered before the repeat starts.
    /// </summary>
    public void RepeatSkill(float delay, bool requiresTargetAlive = true)
    {
        BattleManager.ExtendAnimationTimer(delay + 1f);
        BattleManager.StartCoroutine(RepeatSkillRoutine(delay, requiresTargetAlive));
    }

    /// <summary>
    /// After the delay, aborts when requiresTargetAlive is set and no original target tile holds a
    /// living character; in that case no action cost is paid. Otherwise it pays the skill's action
    /// cost, resets the character and re-runs useSkill with the stored tiles and an empty secondary
    /// list, so secondary selections from the first use are not carried over.
    /// </summary>
    private IEnumerator RepeatSkillRoutine(float delay, bool requiresTargetAlive)
    {
        yield return new WaitForSeconds(delay);

        if (requiresTargetAlive)
        {
            var atLeastOneTargetAlive = false;
            // With an empty OriginalTargets list the flag stays false, so a repeat that requires a
            // living target never happens.
            foreach (var target in CurrentTargets.OriginalTargets)
            {
                if (target.GetBattleCharacter() != null && !target.GetBattleCharacter().IsDead())
                {
                    atLeastOneTargetAlive = true;
                    break;
                }
            }

            if (!atLeastOneTargetAlive)
            {
                yield break;
            }
        }

        ReduceActionPool(CurrentSkillToExecute.GetActionCost(this));
        ResetCharacter();
        
        yield return new WaitForSeconds(0.1f);
        
        // Cleared so that StartExecuteSkillEffects, which only runs while this flag is false,
        // applies effects again for the repeated use.
        AlreadyExecutingSkill = false;
        
        useSkill(CurrentSkillToExecute, CurrentTargets.OriginalTargets, new List<BattleMapTile>(), CurrentTargets.TargetedTile, CurrentTargets.TargetedTilesRelated);
    }

    /// <summary>
    /// Song-tagged skills restore morale to every ally from GetAllies when the background musician
    /// passive is present; elegant lute only adds to that amount and does nothing alone. Example:
    /// musician magnitude 5 and lute magnitude 3 restore 8 morale to each ally.
    /// </summary>
    private void CheckInspiringSongs(ActiveSkill activeSkill)
    {
        if (activeSkill.GetSkillTags(this).Contains(BaseSkill.SkillKeywords.SONG))
        {
            var backrgoundMusician = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.BACKGROUND_MUSICIAN);
            if (backrgoundMusician != null)
            {
                var elegantLute = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.ELEGANT_LUTE);
                
                var moraleOnSongs = backrgoundMusician.Magnitude;
                if (elegantLute != null)
                {
                    moraleOnSongs += elegantLute.Magnitude;
                }
                
                foreach (var ally in BattleManager.GetAllies(this))
                {
                    ally.RestoreMorale(moraleOnSongs);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds all five result lists, the secondary selections and the sneak attack list on every
    /// call, so a second call replaces the first call's results. Because a new SecondarySelections
    /// list is assigned before AddRange, passing the old CurrentTargets.SecondarySelections as
    /// secondaryTargets still copies its contents.
    /// </summary>
    public void CalculateHits(List<BattleMapTile> targets, List<BattleMapTile> secondaryTargets)
    {
        CurrentTargets.TargetsHit = new List<BattleMapTile>();
        CurrentTargets.TargetsGlancingBlow = new List<BattleMapTile>();
        CurrentTargets.TargetsCrit = new List<BattleMapTile>();
        CurrentTargets.TargetsDodge = new List<BattleMapTile>();
        CurrentTargets.TargetsBlock = new List<BattleMapTile>();

        
        
        CurrentTargets.SecondarySelections = new List<BattleMapTile>();
        CurrentTargets.SecondarySelections.AddRange(secondaryTargets);

        CurrentTargets.TargetSneakAttack = new List<BattleCharacter>();

        // Enemy, enemy-and-ally, all, and all-and-tiles-except-self skills roll a result per
        // character; any other target type skips rolling and puts every tile into TargetsHit.
        if (CurrentSkillToExecute.GetTargetType(this) == ActiveSkill.TargetTypes.ENEMY || CurrentSkillToExecute.GetTargetType(this) == ActiveSkill.TargetTypes.ENEMY_AND_ALLY || (CurrentSkillToExecute.GetTargetType(this) == ActiveSkill.TargetTypes.ALL || CurrentSkillToExecute.GetTargetType(this) == ActiveSkill.TargetTypes.ALL_AND_TILES_EXCEPT_SELF))
        {
            List<BattleCharacter> calculatedBattleCharacters = new();
            foreach (var targetedTile in targets)
            {
                // When the same character is reached through more than one tile, only the first
                // tile is rolled and recorded, so each character gets exactly one result.
                if (targetedTile.GetBattleCharacter() != null && !calculatedBattleCharacters.Contains(targetedTile.GetBattleCharacter()))
                {
                    var currentTarget = targetedTile;
                    
                    var attackResult = currentTarget.GetBattleCharacter().GetAttackResult(this, CurrentSkillToExecute);

                    var _currentTargetBattleCharacter = currentTarget.GetBattleCharacter();
                    
                    calculatedBattleCharacters.Add(_currentTargetBattleCharacter);

                    switch (attackResult)
                    {
                        case AttackResults.HIT:
                            CurrentTargets.TargetsHit.Add(currentTarget);
                            break;
                        case AttackResults.GLANCING_BLOW:
                            CurrentTargets.TargetsGlancingBlow.Add(currentTarget);
                            break;
                        case AttackResults.DODGE:
                            CurrentTargets.TargetsDodge.Add(currentTarget);
                            break;
                        case AttackResults.BLOCK:
                            CurrentTargets.TargetsBlock.Add(currentTarget);
                            break;
                        case AttackResults.CRIT:
                            CurrentTargets.TargetsCrit.Add(currentTarget);
                            break;
                        // A NONE result leaves the target in no result list, though it still
                        // counts as calculated and can still be a sneak attack target.
                        case AttackResults.NONE:
                            Debug.LogError("Unsupported AttackResult");
                            break;
                    }

                    // Sneak attack is checked apart from the roll, so a dodged or blocked target
                    // can also be in TargetSneakAttack.
                    if (UtilityClass.IsSneakAttack(this, currentTarget.GetBattleCharacter(), CurrentSkillToExecute))
                    {
                        CurrentTargets.TargetSneakAttack.Add(currentTarget.GetBattleCharacter());
                    }
                }
            }
            
            RemoveSureHit = true;
        }
        else
        {
            // Tiles without a character are added too, since this branch does no character check.
            CurrentTargets.TargetsHit.AddRange(targets);
        }
    }

    public void StartPlayChannelingAnimation()
    {
        BattleManager.StartCoroutine(PlayChannelingAnimation());
    }

    /// <summary>
    /// Starts the channeling state and yields once; nothing else waits on it.
    /// </summary>
    public IEnumerator PlayChannelingAnimation()
    {
        CharacterAnimator.Play(AnimationChanneling);
        yield return null;
    }

    public int GetCurrentLayer()
    {
        return CurrentLayer;
    }

    /// <summary>
    /// Maps the skill's animation type to an animator state and starts PlaySkillMainAnimation with
    /// it; an unlisted type leaves the name empty. Delayed, each-target and channeled skills take
    /// their own paths and end with yield break, so they skip the shared call at the bottom.
    /// </summary>
    public IEnumerator StartSkillAnimation()
    {
        BattleManager.ExtendAnimationTimer(0.5f);

        string animation = "";

        switch (CurrentSkillToExecute.AnimationType)
        {
            case ActiveSkill.AnimationTypes.ATTACK:
                animation = AnimationAttack;
                
                break;
            case ActiveSkill.AnimationTypes.JUMP:
                animation = AnimationJump;
                break;
            case ActiveSkill.AnimationTypes.CASTING_FRIENDLY:
                animation = AnimationCastingFriendly;
                break;
            case ActiveSkill.AnimationTypes.CASTING_HOSTILE:
                animation = AnimationCastingHostile;
                break;
            case ActiveSkill.AnimationTypes.CUSTOM1:
                animation = AnimationCustom1;
                break;
            case ActiveSkill.AnimationTypes.DOUBLE_ATTACK:
                animation = AnimationDoubleAttack;
                break;
            case ActiveSkill.AnimationTypes.DELAYED_ATTACK:
                // Delayed attacks show the skill effect at once, wait one second, then play the
                // attack with the final argument true, which only this case passes.
                BattleManager.ExtendAnimationTimer(1.5f);
                instantiateSkillEffect(CurrentSkillToExecute);

                yield return new WaitForSeconds(1f);
                
                BattleManager.StartCoroutine(PlaySkillMainAnimation(AnimationAttack, CurrentSkillToExecute.SelfDelayedEffect, CurrentSkillToExecute.TargetDelayedEffect, true));
                yield break;
            // Each-target skills skip PlaySkillMainAnimation and apply effects tile by tile,
            // extending the timer by one second per tile with a half-second pause between tiles.
            case ActiveSkill.AnimationTypes.ATTACK_EACH_TARGET:
                animation = AnimationAttack;
                
                BattleManager.StartCoroutine(executeSkillEffectsForEachTarget(animation, 1f, 0.5f));
                yield break;
            // Channeled skills hold the friendly cast pose for ChanneledAttackExecutionTime, with
            // the timer extended by that time plus half a second, then play the execution
            // animation, which falls back to attack for any type not listed.
            case ActiveSkill.AnimationTypes.CHANNELED:
                CharacterAnimator.Play(AnimationCastingFriendly);
                BattleManager.ExtendAnimationTimer(CurrentSkillToExecute.ChanneledAttackExecutionTime + 0.5f);
                
                
                if (CurrentSkillToExecute.CastEffectOnCaster != null)
                {
                    // The pooled effect is placed and scaled to match the caster and given its
                    // caster and sound manager before it is activated.
                    var particleEffect = CurrentSkillToExecute.GetFreeCastEffectOnSelf(BattleManager.EffectsPool);
                    particleEffect.transform.position = transform.position;
                    particleEffect.transform.localScale = transform.localScale;
                    particleEffect.Caster = this;
                    particleEffect.SetGlobalSoundManager(BattleManager.GlobalSoundManager);
                    particleEffect.gameObject.SetActive(true);
                }

                yield return new WaitForSeconds(CurrentSkillToExecute.ChanneledAttackExecutionTime);

                var AnimtationToPlay = AnimationAttack;
                switch (CurrentSkillToExecute.AnimationToPlayOnExecution)
                {
                   case ActiveSkill.AnimationTypes.CASTING_HOSTILE:
                        AnimtationToPlay = AnimationCastingHostile;
                        break;
                    case ActiveSkill.AnimationTypes.CASTING_FRIENDLY:
                       AnimtationToPlay = AnimationCastingFriendly;
                        break;
                    case ActiveSkill.AnimationTypes.CUSTOM1:
                       AnimtationToPlay = AnimationCustom1;
                        break;
                }
                
                BattleManager.StartCoroutine(PlaySkillMainAnimation(AnimtationToPlay, CurrentSkillToExecute.SelfDelayedEffect, CurrentSkillToExecute.TargetDelayedEffect, false));
                yield break;
        }
        
        BattleManager.StartCoroutine(PlaySkillMainAnimation(animation, CurrentSkillToExecute.SelfDelayedEffect, CurrentSkillToExecute.TargetDelayedEffect, false));
        
        yield return null;
    }

    /// <summary>
    /// Guarded by AlreadyExecutingSkill so a skill use applies its effects once; RepeatSkillRoutine
    /// clears the flag for a repeat. The camera aims at the mean position of the original target
    /// tiles, e.g. tiles at x=0 and x=4 give x=2; with no targets the averaging is skipped,
    /// avoiding a division by a zero count.
    /// </summary>
    public void StartExecuteSkillEffects()
    {
        if (!AlreadyExecutingSkill)
        {
            if (CurrentTargets.OriginalTargets.Count > 0)
            {
                float AverageX = 0;
                Vector3 PosAverage = Vector3.zero;
                
                foreach (var targets in CurrentTargets.OriginalTargets)
                {
                    PosAverage += targets.transform.position;
                    AverageX++;
                }

                PosAverage /= AverageX;
                BattleManager.SetCameraTargetLocation(PosAverage);
            }
            
            // Both coroutines run to their first yield at once, and all of
            // ExecuteSkillEffectsOnSelf's work sits before its yield, so self effects trigger
            // before target effects.
            BattleManager.StartCoroutine(ExecuteSkillEffectsOnSelf());
            BattleManager.StartCoroutine(executeSkillEffectsAffectedTargets());
            AlreadyExecutingSkill = true;
        }
    }

    /// <summary>
    /// The hit animation always plays; the particle is only requested, through a
    /// PLAY_PARTICLE_EFFECT event carrying this character and the effect's enum value as an int,
    /// when it is not NONE.
    /// </summary>
    public void PlayHitEffect(UtilityClass.ParticleEffects particleEffect, bool shakeCamera)
    {
        BattleManager.StartCoroutine(PlayHitAnimation());

        if (particleEffect != UtilityClass.ParticleEffects.NONE)
        {
            var InfoObject = new InfoObject();
            InfoObject.infoObject = this;
            InfoObject.infoObjectInt = (int) particleEffect;
            InfoObject.InfoType = InfoObject.InfoTypes.BATTLECHARACTER_USER;

            var infoObjectList = new List<InfoObject>();
            infoObjectList.Add(InfoObject);
            
            EventManager.triggerEvent(Event.EventTypes.PLAY_PARTICLE_EFFECT, infoObjectList);
        }
    }

    /// <summary>
    /// Moves the caster and each character on GetAllHitTargets to the acting sorting layer.
    /// </summary>
    public void SetCharacterAndTargetToForeground()
    {
        ChangeSortingLayerToActing();

        foreach (BattleMapTile tile in GetAllHitTargets())
        {
            if (tile.GetBattleCharacter() != null)
            {
                tile.GetBattleCharacter().ChangeSortingLayerToActing();
            }
        }
    }
    
    /// <summary>
    /// The camera shake fires once before the loops, not once per target; hit targets get hit
    /// effects while dodging and blocking targets play their own reaction animations.
    /// </summary>
    public void PlayHitEffectsOnCurrentTargets(UtilityClass.ParticleEffects particleEffect, bool shakeCamera)
    {
        if (shakeCamera)
        {
            EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, null);
        }
        
        foreach (BattleMapTile tile in GetAllHitTargets())
        {
            if (tile.GetBattleCharacter() != null)
            {
                tile.GetBattleCharacter().PlayHitEffect(particleEffect, shakeCamera);
            }
        }

        foreach (var target in CurrentTargets.TargetsDodge)
        {
            if (target.GetBattleCharacter() != null)
            {
                BattleManager.StartCoroutine(target.GetBattleCharacter().PlayDodgeAnimation(this));
            }
        }
        foreach (var target in CurrentTargets.TargetsBlock)
        {
            if (target.GetBattleCharacter() != null)
            {
                BattleManager.StartCoroutine(target.GetBattleCharacter().PlayBlockAnimation(this));
            }
        }
    }

    /// <summary>
    /// Re-rolls every current target with the stored secondary selections, so hit, crit, dodge and
    /// block results can differ from the first pass. Only the target coroutine runs: self effects
    /// are not repeated and AlreadyExecutingSkill is not checked.
    /// </summary>
    public void StartSecondExecuteSkillEffects()
    {
        CalculateHits(GetAllCurrentTargets(), CurrentTargets.SecondarySelections);
        
        BattleManager.ExtendAnimationTimer(1f);

        if (CurrentSkillToExecute.ShakeCamera)
        {
            EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, new List<InfoObject>());
        }
        BattleManager.StartCoroutine(executeSkillEffectsAffectedTargets());
    }

    /// <summary>
    /// Applies the skill one tile at a time: the camera follows the tile, the caster plays the
    /// animation with a punch toward its facing (only LEFT and RIGHT move it), the effect spawns on
    /// that tile, then results and effects are applied. Each tile waits a frame plus delay, so
    /// three tiles with delay 0.5 take about 1.5 seconds plus frames.
    /// </summary>
    public IEnumerator executeSkillEffectsForEachTarget(string animation, float animationTime, float delay)
    {
        List<BaseEffect> skillEffects = CurrentSkillToExecute.GetSkillEffects(this);
        if (skillEffects.Count > 0)
        {
            // PrimaryEffect drives the particles only; the effects applied come from skillEffects.
            var skillEffect = CurrentSkillToExecute.PrimaryEffect;

            List<BattleCharacter> alreadyProcessedBattleCharacters = new();

            foreach (BattleMapTile tile in GetAllCurrentTargets())
            {
                BattleManager.SetCameraFollow(tile.transform);

                if (CurrentSkillToExecute.ShakeCamera)
                {
                    EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, new List<InfoObject>());
                }

                if (animation != "")
                {
                    CharacterAnimator.Play(animation);

                    switch (CurrentDirection)
                    {
                        case Directions.LEFT:
                            LeanTween.moveLocal(gameObject, transform.localPosition + Vector3.left, 0.5f).setEasePunch();
                            break;
                        case Directions.RIGHT:
                            LeanTween.moveLocal(gameObject, transform.localPosition + Vector3.right, 0.5f).setEasePunch();
                            break;
                    }
                }

                instantiateSkillEffectForSingleTarget(CurrentSkillToExecute, tile);

                if (AppearanceManager != null)
                    AppearanceManager.ChangeFaceState(UtilityClass.FaceStates.ATTACK);

                BattleManager.ExtendAnimationTimer(animationTime);

                // Particles, dodge and block play once per distinct character; dodge and block are
                // separate checks, not an else chain, so they are tested even after a particle
                // plays.
                if (tile.GetBattleCharacter() != null &&
                    !alreadyProcessedBattleCharacters.Contains(tile.GetBattleCharacter()))
                {
                    if (CurrentTargets.TargetsHit.Contains(tile))
                    {
                        BattleManager.StartCoroutine(tile.GetBattleCharacter()
                            .PlayParticleEffect(skillEffect, AttackResults.HIT));
                    }
                    else if (CurrentTargets.TargetsCrit.Contains(tile))
                    {
                        BattleManager.StartCoroutine(tile.GetBattleCharacter()
                            .PlayParticleEffect(skillEffect, AttackResults.CRIT));
                    }
                    else if (CurrentTargets.TargetsGlancingBlow.Contains(tile))
                    {
                        BattleManager.StartCoroutine(tile.GetBattleCharacter()
                            .PlayParticleEffect(skillEffect, AttackResults.GLANCING_BLOW));
                    }

                    if (CurrentTargets.TargetsDodge.Contains(tile))
                    {
                        tile.GetBattleCharacter().Dodge(this);
                    }

                    if (CurrentTargets.TargetsBlock.Contains(tile))
                    {
                        tile.GetBattleCharacter().Block(this, CurrentSkillToExecute);
                    }
                    

                    alreadyProcessedBattleCharacters.Add(tile.GetBattleCharacter());
                }
                
                // Overwhelming strikes applies only to physical attacks of melee range against a
                // non-ally, and once for each tile that holds a character.
                if (CurrentSkillToExecute.ActiveSkillType == ActiveSkill.ActiveSkillTypes.PHYSICAL && CurrentSkillToExecute.GetTargetRangeType(character) == ActiveSkill.TargetRangeTypes.MELEE &&
                    tile.GetBattleCharacter() != null && !BattleManager.AreAllies(this, tile.GetBattleCharacter()) && GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.OVERWHELMING_STRIKES) != null)
                {
                    var overwhelmingStrikesEffect = Instantiate(GlobalVariableTable.GetInstance().OverwhelmingStrikesEffect);
                    overwhelmingStrikesEffect.SetSource(this);

                    var newEffect = new List<StatusEffect>
                    {
                        overwhelmingStrikesEffect
                    };
                    
                    tile.GetBattleCharacter().AddEffects(newEffect);
                }
                
                // An effect whose exact type is SelfEffect fires on the caster once per tile in
                // the loop, so three target tiles fire it three times; subclasses fail this exact
                // type test. Other effects only fire on tiles whose character rolled a hit, crit
                // or glancing blow.
                foreach (BaseEffect effect in skillEffects)
                {
                    if (effect.GetType() == typeof(SelfEffect))
                    {
                        effect.TriggerEffect(this, null, AttackResults.HIT);
                        continue;
                    }
                    
                    if (tile.GetBattleCharacter() != null && CurrentTargets.TargetsHit.Contains(tile))
                    {
                        effect.TriggerEffect(this, new List<BattleMapTile>() {tile}, CurrentTargets.SecondarySelections, AttackResults.HIT);
                    }
                    else if (tile.GetBattleCharacter() != null && CurrentTargets.TargetsCrit.Contains(tile))
                    {
                        effect.TriggerEffect(this, new List<BattleMapTile>() {tile}, CurrentTargets.SecondarySelections, AttackResults.CRIT);
                    } 
                    else if (tile.GetBattleCharacter() != null && CurrentTargets.TargetsGlancingBlow.Contains(tile))
                    {
                        effect.TriggerEffect(this, new List<BattleMapTile>() {tile}, CurrentTargets.SecondarySelections, AttackResults.GLANCING_BLOW);
                    }
                    
                }

                // The reactions below run for every tile with a character, without the
                // per-character dedup used above; a tile found in no result list is treated as a
                // hit.
                if (tile.GetBattleCharacter() != null)
                {
                    var attackResult = AttackResults.HIT;
                    
                    if (CurrentTargets.TargetsHit.Contains(tile))
                    {
                        attackResult = AttackResults.HIT;
                    }
                    else if (CurrentTargets.TargetsCrit.Contains(tile))
                    {
                        attackResult = AttackResults.CRIT;
                    }
                    else if (CurrentTargets.TargetsGlancingBlow.Contains(tile))
                    {
                        attackResult = AttackResults.GLANCING_BLOW;
                    } else if (CurrentTargets.TargetsDodge.Contains(tile))
                    {
                        attackResult = AttackResults.DODGE;
                    }else if (CurrentTargets.TargetsBlock.Contains(tile))
                    {
                        attackResult = AttackResults.BLOCK;
                    }
                    
                    tile.GetBattleCharacter().OnHit(this, CurrentSkillToExecute, attackResult);
                    tile.GetBattleCharacter().CheckCounter(this, attackResult, CurrentSkillToExecute);
                    tile.GetBattleCharacter().CheckScaredOfFire(CurrentSkillToExecute);
                    tile.GetBattleCharacter().CheckFriendshipAttack(this);
                }
                
                yield return null;
                yield return new WaitForSeconds(delay);
            }
        }
    }
    
    /// <summary>
    /// Triggers the skill's self-only effects against the character's own BattleMapTiles, always as
    /// a hit.
    /// </summary>
    public IEnumerator ExecuteSkillEffectsOnSelf()
    {
        List<BaseEffect> skillEffects = CurrentSkillToExecute.GetSkillEffectsExecuteOnSelf(this);
        if (skillEffects.Count > 0)
        {
            if (CurrentSkillToExecute.ShakeCamera)
            {
                EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, new List<InfoObject>());
            }

            BattleManager.ExtendAnimationTimer(1f);
            
            foreach (BaseEffect effect in skillEffects)
            {
                effect.TriggerEffect(this, BattleMapTiles, CurrentTargets.SecondarySelections, AttackResults.HIT);
            }
        }
        yield return null;
    }

    /// <summary>
    /// Applies the skill to all targets at once: particles for each landed result, dodge and block
    /// reactions, then each effect fires three times, once for the hit, crit and glancing lists in
    /// that order with the matching result, even when a list is empty.
    /// </summary>
    public IEnumerator executeSkillEffectsAffectedTargets()
    {
        List<BaseEffect> skillEffects = CurrentSkillToExecute.GetSkillEffects(this);
        if (skillEffects.Count > 0)
        {
            if (CurrentSkillToExecute.ShakeCamera)
            {
                EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, new List<InfoObject>());
            }

            BattleManager.ExtendAnimationTimer(1f);

            var skillEffect = CurrentSkillToExecute.PrimaryEffect;

            foreach (BattleMapTile tile in CurrentTargets.TargetsHit)
            {
                if (tile.GetBattleCharacter() != null)
                {
                    BattleManager.StartCoroutine(tile.GetBattleCharacter()
                        .PlayParticleEffect(skillEffect, AttackResults.HIT));
                }
            }

            foreach (BattleMapTile tile in CurrentTargets.TargetsCrit)
            {
                if (tile.GetBattleCharacter() != null)
                {
                    BattleManager.StartCoroutine(tile.GetBattleCharacter()
                        .PlayParticleEffect(skillEffect, AttackResults.CRIT));
                }
            }

            foreach (BattleMapTile tile in CurrentTargets.TargetsGlancingBlow)
            {
                if (tile.GetBattleCharacter() != null)
                {
                    BattleManager.StartCoroutine(tile.GetBattleCharacter()
                        .PlayParticleEffect(skillEffect, AttackResults.GLANCING_BLOW));
                }
            }

            foreach (BattleMapTile tile in CurrentTargets.TargetsDodge)
            {
                if (tile.GetBattleCharacter() != null)
                {
                    tile.GetBattleCharacter().Dodge(this);
                }
            }
            
            foreach (BattleMapTile tile in CurrentTargets.TargetsBlock)
            {
                if (tile.GetBattleCharacter() != null)
                {
                    tile.GetBattleCharacter().Block(this, CurrentSkillToExecute);
                }
            }
            
            foreach (BaseEffect effect in skillEffects)
            {
                effect.TriggerEffect(this, CurrentTargets.TargetsHit, CurrentTargets.SecondarySelections, AttackResults.HIT);
                effect.TriggerEffect(this, CurrentTargets.TargetsCrit, CurrentTargets.SecondarySelections, AttackResults.CRIT);
                effect.TriggerEffect(this, CurrentTargets.TargetsGlancingBlow, CurrentTargets.SecondarySelections, AttackResults.GLANCING_BLOW);
            }
        }
        
        // Computed once for the whole pass; the per-target method checks the same conditions tile
        // by tile.
        var overWhelmingStrikes = CurrentSkillToExecute.ActiveSkillType == ActiveSkill.ActiveSkillTypes.PHYSICAL && CurrentSkillToExecute.GetTargetRangeType(character) == ActiveSkill.TargetRangeTypes.MELEE &&
                                  GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.OVERWHELMING_STRIKES) != null;
        
        // Each distinct character gets one OnHit, counter, fire and friendship check, with its
        // result looked up from the lists and defaulting to hit. Overwhelming strikes is added
        // only to non-allies.
        List<BattleCharacter> alreadyProcessedBattleCharacters = new();
        foreach (BattleMapTile tile in GetAllCurrentTargets())
        {
            if (tile.GetBattleCharacter() != null)
            {
                AttackResults attackResult = AttackResults.HIT;

                if (CurrentTargets.TargetsHit.Contains(tile))
                {
                    attackResult = AttackResults.HIT;
                }
                else if (CurrentTargets.TargetsCrit.Contains(tile))
                {
                    attackResult = AttackResults.CRIT;
                }
                else if (CurrentTargets.TargetsGlancingBlow.Contains(tile))
                {
                    attackResult = AttackResults.GLANCING_BLOW;
                } 
                else if (CurrentTargets.TargetsDodge.Contains(tile))
                {
                    attackResult = AttackResults.DODGE;
                }else if (CurrentTargets.TargetsBlock.Contains(tile))
                {
                    attackResult = AttackResults.BLOCK;
                }

                if (!alreadyProcessedBattleCharacters.Contains(tile.GetBattleCharacter()))
                {
                    tile.GetBattleCharacter().OnHit(this, CurrentSkillToExecute, attackResult);
                    tile.GetBattleCharacter().CheckCounter(this, attackResult, CurrentSkillToExecute);
                    tile.GetBattleCharacter().CheckScaredOfFire(CurrentSkillToExecute);
                    tile.GetBattleCharacter().CheckFriendshipAttack(this);
                    
                    if (overWhelmingStrikes && !BattleManager.AreAllies(this, tile.GetBattleCharacter()))
                    {
                        var overwhelmingStrikesEffect = Instantiate(GlobalVariableTable.GetInstance().OverwhelmingStrikesEffect);
                        overwhelmingStrikesEffect.SetSource(this);

                        var newEffect = new List<StatusEffect>
                        {
                            overwhelmingStrikesEffect
                        };
                        
                        tile.GetBattleCharacter().AddEffects(newEffect);
                    }
                    
                    alreadyProcessedBattleCharacters.Add(tile.GetBattleCharacter());
                }
            }
        }

        yield return null;
    }

    public int GetMaxMorale()
    {
        return character.GetMaxMorale();
    }

    /// <summary>
    /// Non-hero characters always report zero mana.
    /// </summary>
    public int GetCurrentMana()
    {
        var currentMana = 0;
        if (IsCharacterHero())
        {
            currentMana = (character as Character).GetCurrentMana();
        }

        return currentMana;
    }

    /// <summary>
    /// Non-heroes return zero without touching the cache. For heroes a valid cached entry returns
    /// early; a missing entry is created and added, then the max mana is read from the character
    /// and written to battleStatValueCacheStruct with Valid set.
    /// </summary>
    public int GetMaxMana()
    {
        var maxMana = 0;
        if (IsCharacterHero())
        {
            if (BattleStatValueCaches.GetValueOrDefault(UtilityClass.BattleStats.MANA) is { } battleStatValueCacheStruct)
            {
                if (battleStatValueCacheStruct.Valid)
                {
                    return battleStatValueCacheStruct.BattleStatValue;
                }
            }
            else
            {
                battleStatValueCacheStruct = new BattleStatValueCacheStruct();
                BattleStatValueCaches.Add(UtilityClass.BattleStats.MANA, battleStatValueCacheStruct);
            }
            
            maxMana = (character as Character).GetMaxMana();
            
            battleStatValueCacheStruct.BattleStatValue = maxMana;
            battleStatValueCacheStruct.Valid = true;
        }

        return maxMana;
    }
}
