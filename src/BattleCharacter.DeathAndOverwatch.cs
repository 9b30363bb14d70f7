/*
 * Covers how a battle character gains and loses skills, what happens when it dies, and how it
 * strikes outside its own turn. AddSkill and RemoveSkill edit TotalSkills and clear the
 * simple-passive caches that later lookups depend on, and the death-time transformations call
 * AddSkill so new skills get the same listener, flying and map-effect setup as any other skill
 * gain. TriggerDeath first scans the character's passives for one that replaces death with a
 * transformation and returns early when one fires; otherwise it marks the character dead and
 * strips its status effects. After either outcome other than an early return, it spreads
 * annihilation damage if that effect is active. TriggerDeathEffects separately runs on-death
 * passives and burning status effects. The overwatch and attack-of-opportunity paths turn the
 * attacker toward the target, resolve one attack and flag the current turn as interrupted on a
 * hit.
 */
using UnityEngine;
using Cinemachine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;
using MyBox;

public partial class BattleCharacter : MonoBehaviour, IInfoObject, IListener, IComparable, IStatObject
{
    //Level Specific Skills. Shake camera on imapct.
    public void ShakeCamera()
    {
        // Sends an empty list as the payload, where the overwatch and attack-of-opportunity paths
        // send null for the same event.
        EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, new List<InfoObject>());
    }

    //Simple passives that cause the owner baseCharacter to change mechanics mid battle.
    private IEnumerator PlayWizardKingTransformation(SimplePassiveSkill wizardKingPassive)
    {
        // Focuses the camera, drops any speed-up, stops the music and reserves 1.5 s of animation
        // time, then waits 1 s before resetting the character's pose so the speech starts from a
        // neutral state.
        BattleManager.ZoomInOnCharacter(this, true);
        BattleManager.SetSpeedToNormal();
        BattleManager.GlobalSoundManager.StopBGM(false);
        BattleManager.ExtendAnimationTimer(1.5f);
        yield return new WaitForSeconds(1f);
        ResetCharacter();

        // The speech line is indexed by the current animation set, so the first transformation
        // (set 0) speaks entry 0 and the second (set 1) speaks entry 1.
        string lineToSpeak =
            wizardKingPassive.RelatedSpeechLinesKey.Value[CurrentAnimationSet].GetLocalizedString();
        SetCurrentLineToSpeak(lineToSpeak);
        StartCoroutine(SpeakLine());
        BattleManager.ExtendAnimationTimer(0.1f);
        float timer = 0;
        // The wait is capped at the text's read time plus 0.3 s, so a read time of 2 s stops the
        // loop after at most 2.3 s even if LineSpeaking never turns false.
        float timeLimit = UtilityClass.GetReadDurationForText(lineToSpeak) +
                          0.3f;
        while (LineSpeaking && timer < timeLimit)
        {
            // Each pass adds 0.1 s to the battle's animation timer so the battle keeps waiting
            // while the bubble is shown.
            yield return new WaitForFixedUpdate();
            timer += Time.deltaTime;
            BattleManager.ExtendAnimationTimer(0.1f);
        }

        // The current set picks the stage: set 0 becomes set 1 with the first skill list, set 1
        // becomes set 2 with the second list. Any other set matches no case, so only the speech
        // plays.
        switch (CurrentAnimationSet)
        {
            case 0:
                BattleManager.TimeLineUI.AddAction(this, false);
                BattleManager.ExtendAnimationTimer(2.5f);
                CharacterAnimator.Play("Stage1Transformation");
                UpdateAnimationStrings(1);
                // The larger form needs its speech bubble and bars 2.5 units higher; the floating
                // bars object is then moved onto the new anchor position by hand.
                SpeechbubblePosition.position += Vector3.up * 2.5f;
                FloatingBarPosition.position += Vector3.up * 2.5f;
                FloatingBarsUI.transform.position = FloatingBarPosition.position;
                // AddSkill is used so each gained passive gets its listener, flying or map-effect
                // setup.
                foreach (var skill in wizardKingPassive.RelatedSkills.Value)
                {
                    AddSkill(skill);
                }

                break;
            case 1:
                BattleManager.TimeLineUI.AddAction(this, false);
                BattleManager.ExtendAnimationTimer(3.5f);
                CharacterAnimator.Play("Stage2Transformation");
                UpdateAnimationStrings(2);
                foreach (var skill in wizardKingPassive.RelatedSkillsSecondList.Value)
                {
                    AddSkill(skill);
                }

                // When a SPELL_COUNTER passive is present, its first related skill becomes the
                // counter skill as a fresh instance, so that passive needs at least one related
                // skill.
                var counterSpell = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SPELL_COUNTER);
                if (counterSpell != null)
                {
                    CounterSkill = counterSpell.RelatedSkills.Value[0].GetNewInstance() as ActiveSkill;
                }
                // All four elemental focus statuses are cleared before the focus skill set is
                // rebuilt from the ELEMENTAL_FOCUS passive, so the second stage starts with no
                // focus active.
                RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.FIRE_FOCUS), true, false);
                RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.EARTH_FOCUS), true, false);
                RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.ICE_FOCUS), true, false);
                RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.LIGHTNING_FOCUS), true, false);
                UpdateElementalFocusSkillSet(
                    GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.ELEMENTAL_FOCUS));

                break;
        }

        yield return null;
    }

    /// <summary>
    /// Appends the skill to TotalSkills with no duplicate check, then applies side effects for
    /// simple passives only. An event-trigger passive is added to SimplePassiveSkillsEventListeners
    /// even when no EventManager exists yet; the subscription itself is skipped in that case. FLYER
    /// sets Flying and LEGENDARY_ENEMY adds its map effect to the battle.
    /// </summary>
    public void AddSkill(BaseSkill baseSkill)
    {
        TotalSkills.Add(baseSkill);
        if (baseSkill.IsPassive())
        {
            var passiveSkill = baseSkill as PassiveSkill;
            if (passiveSkill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE)
            {
                var simplePassive = passiveSkill as SimplePassiveSkill;
                // A SIMPLE passive type is taken to mean a SimplePassiveSkill; if it were not, the
                // as cast would give null and this access would throw.
                if (simplePassive!.SimplePassiveType ==
                    SimplePassiveSkill.SimplePassiveTypes.EFFECT_TRIGGER_ONEVENT)
                {
                    if (EventManager != null)
                    {
                        EventManager.addListener(this, simplePassive.EventType);
                    }

                    SimplePassiveSkillsEventListeners.Add(simplePassive);
                }
                else if (simplePassive.SimplePassiveType == SimplePassiveSkill.SimplePassiveTypes.FLYER)
                {
                    Flying = true;
                }
                else if (simplePassive.SimplePassiveType ==
                         SimplePassiveSkill.SimplePassiveTypes.LEGENDARY_ENEMY)
                {
                    BattleManager.AddBattleMapEffect(simplePassive.BattleMapEffect);
                }
                // Cached simple-passive lookups would otherwise miss the new entry; other skill
                // kinds do not clear the caches here.
                InvalidateSimplePassiveSkillsCaches();
            }
        }
    }

    /// <summary>
    /// Dissolves the given character in white, waits 1.1 s for that to play, switches it to
    /// animation set 1, then reassembles it and plays Idle. The coroutines run on BattleManager, so
    /// they continue while the character object is disabled.
    /// </summary>
    private IEnumerator ChampionRiderEffect(BattleCharacter battleCharacter)
    {
        battleCharacter.BattleManager.StartCoroutine(battleCharacter.Dissolve(Color.white, false));
        yield return new WaitForSeconds(1.1f);
        battleCharacter.UpdateAnimationStrings(1);
        battleCharacter.BattleManager.StartCoroutine(battleCharacter.Assemble(false));
        battleCharacter.PlayAnimation("Idle");
    }

    /// <summary>
    /// Resolves a lethal hit. Passives are checked first, and some of them cancel death by
    /// transforming the character. Without such a passive, the character is logged, dissolved,
    /// flagged Dead and cleared of status effects. The annihilation block sits outside the Dead
    /// check, so it also runs when this is called on a character that is already dead.
    /// </summary>
    public void TriggerDeath()
    {
        if (!Dead)
        {
            // Iterates a copy because the passive branches below add skills to TotalSkills and
            // remove skills from it, and changing a List during foreach throws
            // InvalidOperationException. Skills added here are not seen by this loop.
            var workSkills = new List<BaseSkill>();
            workSkills.AddRange(TotalSkills);
            foreach (var skill in workSkills)
            {
                
                if (skill.IsPassive())
                {
                    PassiveSkill passiveSkill = skill as PassiveSkill;
                    if (passiveSkill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE)
                    {
                        var simplePassive = (passiveSkill as SimplePassiveSkill);
                        switch (simplePassive.SimplePassiveType)
                        {
                            case SimplePassiveSkill.SimplePassiveTypes.DARK_PACT:
                                // The effect's exact type must be TransformEffect, because GetType
                                // equality rejects subclasses. A clone of the effect is triggered
                                // on the first tile, and the return skips death, the status
                                // cleanup and annihilation.
                                if (simplePassive.RelatedBaseEffect.GetType() == typeof(TransformEffect))
                                {
                                    BattleManager.ExtendAnimationTimer(0.5f);
                                    ((TransformEffect)UnityEngine.Object.Instantiate(simplePassive.RelatedBaseEffect)).TriggerEffect(this,
                                        new List<BattleMapTile> { BattleMapTiles[0] });
                                    return;
                                }

                                break;

                            // Champion rider adds fresh instances of its related skills to both
                            // this object and character, then removes the second list by ID. It
                            // ends with break rather than return, so the loop continues and the
                            // character still dies below.
                            case SimplePassiveSkill.SimplePassiveTypes.CHAMPION_RIDER:
                                BattleManager.ExtendAnimationTimer(0.5f);
                                foreach (var relatedSkill in simplePassive.RelatedSkills.Value)
                                {
                                    var skillToAdd = relatedSkill.GetNewInstance() as BaseSkill;
                                    AddSkill(skillToAdd);
                                    character.AddSkill(skillToAdd);
                                }

                                foreach (var relatedSkill in simplePassive.RelatedSkillsSecondList.Value)
                                {
                                    RemoveSkill(relatedSkill);
                                }

                                break;
                            // These three labels share one body; the per-type finish comes in the
                            // nested switch further down.
                            case SimplePassiveSkill.SimplePassiveTypes.DEMONLORDS_AVATAR:

                            case SimplePassiveSkill.SimplePassiveTypes.EMPEROR_TRANSFORMATION:

                            case SimplePassiveSkill.SimplePassiveTypes.VORATHAX_THE_TERROR:
                                BattleManager.ExtendAnimationTimer(0.5f);
                                foreach (var relatedSkill in simplePassive.RelatedSkills.Value)
                                {
                                    // A related ATTACK_OF_OPPORTUNITY passive also replaces
                                    // AttackOfOpportunitySkill with a fresh instance of its first
                                    // related skill.
                                    var toAdd = relatedSkill.GetNewInstance() as BaseSkill;
                                    if (toAdd.IsPassive())
                                    {
                                        var passive = toAdd as PassiveSkill;
                                        if (passive.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE)
                                        {
                                            var simple = passive as SimplePassiveSkill;
                                            if (simple.SimplePassiveType ==
                                                SimplePassiveSkill.SimplePassiveTypes.ATTACK_OF_OPPORTUNITY)
                                            {
                                                AttackOfOpportunitySkill = simple.RelatedSkills.Value[0]
                                                    .GetNewInstance() as ActiveSkill;
                                            }
                                        }
                                    }

                                    // The item pool is built before the skill is added.
                                    // ResetCounterAmount runs once for each added skill.
                                    toAdd.InstantiateItemPool(BattleManager.EffectsPool);
                                    AddSkill(toAdd);
                                    character.AddSkill(toAdd);
                                    ResetCounterAmount();
                                }

                                foreach (var relatedSkill in simplePassive.RelatedSkillsSecondList.Value)
                                {
                                    // Removal matches by ID and takes only the first match, so a
                                    // skill held twice loses one copy.
                                    var toRemove = TotalSkills.FirstOrDefault(totalSkill => totalSkill.ID == relatedSkill.ID);
                                    if (toRemove != null)
                                    {
                                        TotalSkills.Remove(toRemove);
                                    }
                                }

                                switch (simplePassive.SimplePassiveType)
                                {
                                    case SimplePassiveSkill.SimplePassiveTypes.DEMONLORDS_AVATAR:
                                        // Demon lord's avatar moves to animation set 2 and, for
                                        // AI-controlled characters, engages at range 1 with the
                                        // aggressive personality.
                                        UpdateAnimationStrings(2);
                                        if (EnemyAI != null)
                                        {
                                            EnemyAI.PreferredHostileEngangementRange = 1;
                                            EnemyAI.Personality = NPCAI.Personalities.AGGRESSIVE;
                                        }

                                        StatusEffecGameObjectEffects.MoraleStatus.SetActive(true);
                                        // The heal amount is the character's current HITPOINTS
                                        // stat value.
                                        healCharacter(GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS));
                                        simplePassive.RelatedBaseEffect.TriggerEffect(this, BattleMapTiles);
                                        GlobalSoundManager.PlayCommonDebuff();
                                        BattleManager.StartCoroutine(PlayMoraleAnimation());
                                        BattleManager.TimeLineUI.AddAction(this, true);
                                        break;
                                    case SimplePassiveSkill.SimplePassiveTypes.EMPEROR_TRANSFORMATION:
                                        healCharacter(GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS));
                                        BattleManager.StartCoroutine(PlayEmperorAnimation(simplePassive));
                                        BattleManager.TimeLineUI.AddAction(this, true);
                                        break;
                                    case SimplePassiveSkill.SimplePassiveTypes.VORATHAX_THE_TERROR:
                                        healCharacter(GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS));
                                        // The effect is fetched with BattleManager.transform,
                                        // while other branches in this file use EffectsPool.
                                        ParticleEffectScript particleEffect =
                                            simplePassive.GetFreeParticleEffect(BattleManager.transform);
                                        BattleManager.AddBattleMapEffect(simplePassive.BattleMapEffect);
                                        if (particleEffect != null)
                                        {
                                            particleEffect.transform.position = this.transform.position;
                                            // Scale grows with Size, so a Size of 1 doubles the
                                            // character's local scale.
                                            particleEffect.transform.localScale =
                                                this.transform.localScale * (1 + Size);
                                            particleEffect.Caster = this;
                                            particleEffect.gameObject.SetActive(true);
                                            // The casting animation starts only when a particle
                                            // effect was available.
                                            BattleManager.StartCoroutine(VorathaxAnimation());
                                        }

                                        break;
                                }

                                // The triggering passive is removed so it cannot fire on the next
                                // death, caches are cleared for the changed skill list, and the
                                // return leaves the character alive.
                                FloatingBarsUI.updateUI();
                                ShowAllStatusEffectInfos();
                                TotalSkills.Remove(simplePassive);
                                InvalidateSimplePassiveSkillsCaches();
                                InvalidCaches();
                                return;
                        }
                    }
                }
            }

            // Dead is set before any status removal, so code reached from RemoveStatusEffect
            // already sees the character as dead.
            BattleManager.CombatLog.AddLogDied(this);
            BattleManager.StartCoroutine(Dissolve(MainDissolveColor, true));
            Dead = true;
            var workStatuses = new List<StatusEffect>();
            workStatuses.AddRange(StatusEffects);
            // Characters in DamageTransferHex lose their TRANSFER_DAMAGE status. A copy is
            // iterated so the loop is unaffected if that removal edits DamageTransferHex.
            if (DamageTransferHex.Count > 0)
            {
                var workHex = new List<BattleCharacter>();
                workHex.AddRange(DamageTransferHex);
                foreach (var battleCharacter in workHex)
                {
                    battleCharacter.RemoveStatusEffect(
                        battleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.TRANSFER_DAMAGE),
                        true, false);
                }
            }

            // Every status effect is removed from a snapshot, because RemoveStatusEffect changes
            // StatusEffects.
            foreach (var statusEffect in workStatuses)
            {
                RemoveStatusEffect(statusEffect, true, true);
            }

            // The hit animation plays only when no hit animation is already running, so an ongoing
            // one is not restarted.
            if (!PlayingHitAnimation)
            {
                CharacterAnimator.Play(AnimationHit);
            }
        }

        // Excess damage is split evenly across the affected tiles and rounded down, so 25 over 3
        // tiles deals 8 true damage each. With no tiles the damage base is left unset and the
        // effect gets an empty list.
        if (AnnihilationEffect.Active)
        {
            var affectedTiles = UtilityClass.GetAffectedTiles(AnnihilationEffect.Source,
                AnnihilationEffect.TargetInformation,
                UtilityClass.getRelatedTargets(Size, BattleMapTiles, AnnihilationEffect.TargetInformation,
                    BattleMapTiles[0], 0), null);
            // The damage objects are built at runtime from their type names, not taken from an
            // asset.
            var damageEffect = ScriptableObject.CreateInstance("DamageEffect") as DamageEffect;
            damageEffect.Damage = ScriptableObject.CreateInstance("Damage") as Damage;
            if (affectedTiles.Count > 0)
            {
                damageEffect.Damage.TrueDamageBase =
                    Mathf.FloorToInt((float)AnnihilationEffect.ExcessDamage / affectedTiles.Count);
            }

            damageEffect.TriggerEffect(this, affectedTiles);
            if (AnnihilationEffect.ParticleEffect != null)
            {
                AnnihilationEffect.ParticleEffect.Caster = this;
                AnnihilationEffect.ParticleEffect.transform.position = this.transform.position;
                AnnihilationEffect.ParticleEffect.SetGlobalSoundManager(GlobalSoundManager);
                AnnihilationEffect.ParticleEffect.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Reserves 2 s of animation time, plays the hostile casting animation for 1.5 s, then returns
    /// the character to its resting pose.
    /// </summary>
    private IEnumerator VorathaxAnimation()
    {
        BattleManager.ExtendAnimationTimer(2f);
        PlayAnimation(ANIMATION_CASTING_HOSTILE);
        yield return new WaitForSeconds(1.5f);
        ResetCharacter();
    }

    /// <summary>
    /// Matches by ID, so a fresh instance of a skill removes the copy the character holds. Only the
    /// first match is removed, and the caches are cleared even when nothing matched.
    /// </summary>
    public void RemoveSkill(BaseSkill baseSkill)
    {
        var skillToRemove = TotalSkills.FirstOrDefault(skill => skill.ID == baseSkill.ID);
        if(skillToRemove != null ) TotalSkills.Remove(skillToRemove);
        InvalidateSimplePassiveSkillsCaches();
        InvalidCaches();
    }

    /// <summary>
    /// Runs the death-time side effects of passives and statuses. It sets AlreadyDiedOnce at the
    /// end, so passives marked TriggerOnce fire only on the first call.
    /// </summary>
    public void TriggerDeathEffects()
    {
        // Cast assumes every skill reporting IsPassive is a PassiveSkill. ToList never returns
        // null, so the check below always passes.
        var passiveSkills = TotalSkills.Where(skill => skill.IsPassive()).Cast<PassiveSkill>().ToList();
        if (passiveSkills != null)
        {
            foreach (var passiveSkill in passiveSkills)
            {
                switch (passiveSkill.GetPassiveType())
                {
                    case PassiveSkill.PassiveTypes.ON_DEATH:
                        OnDeathPassive onDeathPassiveSkill = passiveSkill as OnDeathPassive;
                        // Equivalent to "not once-only, or not yet died": a once-only passive is
                        // skipped after the first death.
                        if ((onDeathPassiveSkill.TriggerOnce && !AlreadyDiedOnce) || !onDeathPassiveSkill.TriggerOnce)
                        {
                            // Targets are worked out around the character's first tile, using the
                            // passive's target information.
                            var affectedTiles = UtilityClass.GetAffectedTiles(this, onDeathPassiveSkill.TargetInformation,
                                UtilityClass.getRelatedTargets(Size, BattleMapTiles,
                                    onDeathPassiveSkill.TargetInformation, BattleMapTiles[0], 0), null);

                            foreach (var item in onDeathPassiveSkill.Effects)
                            {
                                // With NoEffectsSource the effects are triggered without this
                                // character as caster.
                                if (onDeathPassiveSkill.NoEffectsSource)
                                {
                                    item.TriggerEffect(affectedTiles);
                                }
                                else
                                {
                                    item.TriggerEffect(this, affectedTiles);
                                }
                            }

                            ParticleEffectScript particleEffect =
                                onDeathPassiveSkill.GetFreeParticleEffect(BattleManager.EffectsPool);
                            if (particleEffect != null)
                            {
                                particleEffect.Caster = this;
                                particleEffect.transform.position = this.transform.position;
                                particleEffect.SetGlobalSoundManager(GlobalSoundManager);
                                particleEffect.gameObject.SetActive(true);
                            }
                        }

                        break;
                    case PassiveSkill.PassiveTypes.SIMPLE:
                        var simplePassive = passiveSkill as SimplePassiveSkill;
                        switch (simplePassive.SimplePassiveType)
                        {
                            case SimplePassiveSkill.SimplePassiveTypes.LICH_UNIQUE_IMMORTALITY:
                            {
                                // Fires only if an ally shares the base ID of RelatedBaseEnemy.
                                // The inner break stops after the first match, so the effects run
                                // once even with several such allies.
                                foreach (var battleCharacter in BattleManager.GetAllies(this))
                                {
                                    if (battleCharacter.GetBaseCharacter().GetID() ==
                                        simplePassive.RelatedBaseEnemy.GetID())
                                    {
                                        PopupController.setUp(simplePassive.GetIcon(), simplePassive.GetName());
                                        BattleManager.ZoomInOnCharacter(this, true);
                                        foreach (var effect in simplePassive.RelatedBaseEffects.Value)
                                        {
                                            effect.TriggerEffect(this, BattleMapTiles);
                                        }
                                        break;
                                    }
                                }
                            }

                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.ELDER_ELEMENTAL_DEATH:
                            {
                                // Accumulates ally positions so the camera can frame every
                                // projectile target afterwards.
                                var averageTargetPosition = Vector3.zero;
                                var targets = 0;
                                foreach (var battleCharacter in BattleManager.GetAllies(this))
                                {
                                    if (battleCharacter.GetBaseCharacter().HasTag(BaseCharacter.Tags.ELDER_ELEMENTAL))
                                    {
                                        ParticleEffectScript particleEffect =
                                            simplePassive.GetFreeParticleEffect(BattleManager.EffectsPool);
                                        // Flight time is distance divided by 10, so an ally 15
                                        // units away is reached in 1.5 s. At zero distance the
                                        // default 0.3 s is kept.
                                        var distance =
                                            (battleCharacter.transform.position - this.transform.position).magnitude;
                                        var time = 0.3f;
                                        if (distance > 0)
                                        {
                                            time = distance / 10;
                                        }

                                        particleEffect.transform.position = this.transform.position;
                                        particleEffect.SetGlobalSoundManager(GlobalSoundManager);
                                        particleEffect.Caster = this;
                                        // Each projectile adds its own flight time plus 1 s to the
                                        // animation timer, and the effect lives 1 s past its
                                        // arrival.
                                        BattleManager.ExtendAnimationTimer(time + 1);
                                        particleEffect.AnimationTime = time;
                                        particleEffect.DestroyTimer = time + 1;
                                        particleEffect.gameObject.SetActive(true);
                                        // The callback captures this iteration's ally and
                                        // projectile, so each projectile applies the effects to
                                        // the tiles of the ally it was sent to.
                                        LeanTween.move(particleEffect.gameObject,
                                                battleCharacter.StatusEffecGameObjectEffects.BleedingStatus.transform
                                                    .position,
                                                time)
                                            .setOnComplete(() =>
                                            {
                                                (particleEffect as ProjectileEffect)!.OnSimpleImpact();
                                                foreach (var effect in simplePassive.RelatedBaseEffects.Value)
                                                {
                                                    effect.TriggerEffect(this, battleCharacter.BattleMapTiles);
                                                }
                                            });
                                        averageTargetPosition += battleCharacter.transform.position;
                                        targets += 1;
                                    }
                                }

                                // Averages the targets, so allies at x=0 and x=10 centre the
                                // camera on x=5 before zooming out to 12. This is skipped when no
                                // tagged ally exists, which avoids dividing by zero.
                                if (targets > 0)
                                {
                                    averageTargetPosition = averageTargetPosition / targets;
                                    BattleManager.SetCameraTargetLocation(averageTargetPosition);
                                    BattleManager.ZoomOut(12);
                                }
                            }

                                break;
                            case SimplePassiveSkill.SimplePassiveTypes.PHYLACTERY_DEATH_EFFECT:
                            {
                                // Like the elder elemental branch, but only the first ally
                                // matching RelatedBaseEnemy's ID is targeted, and the camera
                                // follows the projectile instead of zooming out.
                                foreach (var battleCharacter in BattleManager.GetAllies(this))
                                {
                                    if (battleCharacter.GetBaseCharacter().GetID() ==
                                        simplePassive.RelatedBaseEnemy.GetID())
                                    {
                                        ParticleEffectScript phylacteryEffect =
                                            simplePassive.GetFreeParticleEffect(BattleManager.EffectsPool);
                                        var distance =
                                            (battleCharacter.transform.position - this.transform.position).magnitude;
                                        var time = 0.3f;
                                        if (distance > 0)
                                        {
                                            time = distance / 10;
                                        }

                                        phylacteryEffect.transform.position = this.transform.position;
                                        phylacteryEffect.SetGlobalSoundManager(GlobalSoundManager);
                                        phylacteryEffect.Caster = this;
                                        BattleManager.ExtendAnimationTimer(time + 1);
                                        BattleManager.SetCameraFollow(phylacteryEffect.transform);
                                        phylacteryEffect.AnimationTime = time;
                                        phylacteryEffect.DestroyTimer = time + 1;
                                        phylacteryEffect.gameObject.SetActive(true);
                                        LeanTween.move(phylacteryEffect.gameObject,
                                                battleCharacter.StatusEffecGameObjectEffects.BleedingStatus.transform
                                                    .position,
                                                time)
                                            .setOnComplete(() =>
                                            {
                                                (phylacteryEffect as ProjectileEffect)!.OnSimpleImpact();
                                                foreach (var effect in simplePassive.RelatedBaseEffects.Value)
                                                {
                                                    effect.TriggerEffect(this, battleCharacter.BattleMapTiles);
                                                }
                                            });
                                        break;
                                    }
                                }
                            }
                                break;
                            default:
                                break;
                        }

                        break;

                    default:
                        break;
                }
            }
        }

        // An IMMORTAL_FIRE status triggers its effect on the character's own tiles when it dies.
        foreach (var statusEffect in StatusEffects)
        {
            switch (statusEffect.GetStatusEffectType())
            {
                case StatusEffect.StatusEffectTypes.SIMPLE:
                    SimpleStatusEffect simpleStatusEffect = statusEffect as SimpleStatusEffect;
                    if (simpleStatusEffect.SimpleStatusEffectType ==
                        SimpleStatusEffect.SimpleStatusEffectTypes.IMMORTAL_FIRE)
                    {
                        simpleStatusEffect.RelatedBaseEffect.TriggerEffect(this, BattleMapTiles);
                    }

                    break;
                default:
                    break;
            }
        }

        // Set last, so every once-only check in this call still saw the earlier value.
        AlreadyDiedOnce = true;
    }

    //Getter for overwatch skill
    public ActiveSkill GetOverwatchSkill()
    {
        return OverwatchSkill;
    }

    public void SetPlayerControl(bool control)
    {
        PlayerControl = control;
    }

    /// <summary>
    /// A CHARMED status takes the character out of player control even while PlayerControl is true.
    /// </summary>
    public bool IsInPlayerControl()
    {
        return PlayerControl && GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CHARMED) == null;
    }

    /// <summary>
    /// Performs a free overwatch attack with OverwatchSkill against a target. It faces the target,
    /// resolves one attack roll, and applies effects, a dodge or a block. Afterwards it records the
    /// skill use and removes the OVERWATCH status.
    /// </summary>
    public void TriggerOverwatch(BattleCharacter target)
    {
        PopupController.setUp(null, OverwatchSkill.GetName());
        CharacterAnimator.Play(AnimationAttack);
        BattleManager.ExtendAnimationTimer(1);
        //This hides this character from commbat log
        StatusEffect hiddenEffect = GetHiddenEffect();

        // Facing uses only each side's first tile. A target further left faces LEFT, further right
        // faces RIGHT. On the same column, a smaller y faces LEFT and anything else, including the
        // same tile, faces RIGHT.
        if (target.BattleMapTiles[0].Location.x < BattleMapTiles[0].Location.x)
        {
            ChangeDirection(Directions.LEFT);
        }
        else if (target.BattleMapTiles[0].Location.x > BattleMapTiles[0].Location.x)
        {
            ChangeDirection(Directions.RIGHT);
        }
        else if (target.BattleMapTiles[0].Location.x == BattleMapTiles[0].Location.x)
        {
            if (target.BattleMapTiles[0].Location.y < BattleMapTiles[0].Location.y)
            {
                ChangeDirection(Directions.LEFT);
            }
            else
            {
                ChangeDirection(Directions.RIGHT);
            }
        }

        switch (CurrentDirection)
        {
            case Directions.LEFT:
                // A punch-eased 0.5 s tween lunges one unit toward the facing and springs back to
                // the start position.
                LeanTween.moveLocal(base.gameObject, base.transform.localPosition + Vector3.left, 0.5f)
                    .setEasePunch();
                break;
            case Directions.RIGHT:
                LeanTween.moveLocal(base.gameObject, base.transform.localPosition + Vector3.right, 0.5f)
                    .setEasePunch();
                break;
        }

        // CRIT, HIT and GLANCING_BLOW all apply the skill's effects, passing the result through so
        // each effect can scale by it. DODGE and BLOCK are handed to the target, and other results
        // do nothing.
        AttackResults attackResult = target.GetAttackResult(this, OverwatchSkill);
        switch (attackResult)
        {
            case AttackResults.CRIT:
            case AttackResults.HIT:
            case AttackResults.GLANCING_BLOW:

                foreach (var effect in OverwatchSkill.GetSkillEffects(this))
                {
                    effect.TriggerEffect(this, target.BattleMapTiles, attackResult);
                }

                if (OverwatchSkill.CastEffect != null)
                {
                    ParticleEffectScript particleEffect =
                        OverwatchSkill.GetFreeCastObject(BattleManager.EffectsPool);
                    particleEffect.transform.position = target.transform.position;
                    particleEffect.transform.localScale = target.transform.localScale;

                    // The cast effect is turned 180 degrees about Y when facing left, keeping its
                    // Z tilt, so it points the way the attacker swings.
                    if (CurrentDirection == Directions.LEFT)
                    {
                        particleEffect.transform.eulerAngles = new Vector3(0, 180, particleEffect.transform.eulerAngles.z);
                    }

                    particleEffect.Caster = this;
                    particleEffect.SetGlobalSoundManager(BattleManager.GlobalSoundManager);
                    particleEffect.gameObject.SetActive(true);
                }
                BattleManager.StartCoroutine(target.PlayParticleEffect(UtilityClass.ParticleEffects.PHYSICAL_HIT, attackResult));
                EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, null);
                // A landed overwatch hit flags the turn as interrupted; a dodge or block does not.
                BattleManager.TurnInterrupted = true;
                break;
            case AttackResults.DODGE:
                target.Dodge(this);
                break;
            case AttackResults.BLOCK:
                target.Block(this, OverwatchSkill);
                break;
            default:
                break;
        }

        if (AppearanceManager != null)
        {
            AppearanceManager.ChangeFaceState(UtilityClass.FaceStates.ATTACK);
        }

        // The hidden effect fetched earlier goes into OnUseSkill together with the skill.
        OnUseSkill(OverwatchSkill, hiddenEffect);
        target.CheckScaredOfFire(CurrentSkillToExecute);
        // The OVERWATCH status is removed once the attack is resolved, whether it hit or missed.
        RemoveStatusEffect(GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.OVERWATCH), false, false);
    }

    /// <summary>
    /// Rolls and applies in one step. Callers that need the result first use
    /// GetAttackOfOpportunityResult and pass that result to the two-argument overload, so the shown
    /// and applied outcomes match.
    /// </summary>
    public AttackResults TriggerAttackOfOpportunity(BattleCharacter target)
    {
        var result = target.GetAttackResult(this, AttackOfOpportunitySkill);
        TriggerAttackOfOpportunity(target, result);
        return result;
    }

    public AttackResults GetAttackOfOpportunityResult(BattleCharacter target)
    {
        return target.GetAttackResult(this, AttackOfOpportunitySkill);
    }

    /// <summary>
    /// Applies a given attack-of-opportunity result with AttackOfOpportunitySkill, using the same
    /// facing, lunge and outcome rules as overwatch. Unlike overwatch it shows a localized popup
    /// text and leaves the character's statuses unchanged.
    /// </summary>
    public void TriggerAttackOfOpportunity(BattleCharacter target, AttackResults attackResult)
    {
        PopupController.setUp(null, PopupController.AttackOfOpportunity.GetLocalizedString());
        CharacterAnimator.Play(AnimationAttack);
        BattleManager.ExtendAnimationTimer(1);
        //This hides this character from commbat log
        StatusEffect hiddenEffect = GetHiddenEffect();

        if (target.BattleMapTiles[0].Location.x < BattleMapTiles[0].Location.x)
        {
            ChangeDirection(Directions.LEFT);
        }
        else if (target.BattleMapTiles[0].Location.x > BattleMapTiles[0].Location.x)
        {
            ChangeDirection(Directions.RIGHT);
        }
        else if (target.BattleMapTiles[0].Location.x == BattleMapTiles[0].Location.x)
        {
            if (target.BattleMapTiles[0].Location.y < BattleMapTiles[0].Location.y)
            {
                ChangeDirection(Directions.LEFT);
            }
            else
            {
                ChangeDirection(Directions.RIGHT);
            }
        }

        switch (CurrentDirection)
        {
            case Directions.LEFT:
                LeanTween.moveLocal(base.gameObject, base.transform.localPosition + Vector3.left, 0.5f)
                    .setEasePunch();
                break;
            case Directions.RIGHT:
                LeanTween.moveLocal(base.gameObject, base.transform.localPosition + Vector3.right, 0.5f)
                    .setEasePunch();
                break;
        }

        switch (attackResult)
        {
            case AttackResults.CRIT:
            case AttackResults.HIT:
            case AttackResults.GLANCING_BLOW:

                foreach (var effect in AttackOfOpportunitySkill.GetSkillEffects(this))
                {
                    effect.TriggerEffect(this, target.BattleMapTiles, attackResult);
                }

                if (AttackOfOpportunitySkill.CastEffect != null)
                {
                    ParticleEffectScript particleEffect =
                        AttackOfOpportunitySkill.GetFreeCastObject(BattleManager.EffectsPool);
                    particleEffect.transform.position = target.transform.position;
                    particleEffect.transform.localScale = target.transform.localScale;

                    if (CurrentDirection == Directions.LEFT)
                    {
                        particleEffect.transform.eulerAngles = new Vector3(0, 180, particleEffect.transform.eulerAngles.z);
                    }

                    particleEffect.Caster = this;
                    particleEffect.SetGlobalSoundManager(BattleManager.GlobalSoundManager);
                    particleEffect.gameObject.SetActive(true);
                }
                BattleManager.StartCoroutine(target.PlayParticleEffect(UtilityClass.ParticleEffects.PHYSICAL_HIT, attackResult));
                EventManager.triggerEvent(Event.EventTypes.SHAKE_CAMERA, null);
                BattleManager.TurnInterrupted = true;
                break;
            case AttackResults.DODGE:
                target.Dodge(this);
                break;
            case AttackResults.BLOCK:
                target.Block(this, AttackOfOpportunitySkill);
                break;
            default:
                break;
        }

        if (AppearanceManager != null)
        {
            AppearanceManager.ChangeFaceState(UtilityClass.FaceStates.ATTACK);
        }

        OnUseSkill(AttackOfOpportunitySkill, hiddenEffect);
        target.CheckScaredOfFire(AttackOfOpportunitySkill);
    }

    /// <summary>
    /// Plays the target's dodge response. Champion effects fire with false, the dodge animation
    /// runs on BattleManager, and the hero info panel is refreshed so it shows the dodge.
    /// </summary>
    public void Dodge(BattleCharacter aggressor)
    {
        TriggerChampionEffects(false);
        BattleManager.StartCoroutine(PlayDodgeAnimation(aggressor, true));
        if (IsCharacterHero())
        {
            BattleManager.CurrentCharacterInfo.PublicUpdateUI();
        }
        BattleManager.StartCoroutine(PlayParticleEffect(UtilityClass.ParticleEffects.PHYSICAL_HIT,  AttackResults.DODGE));
    }
}
