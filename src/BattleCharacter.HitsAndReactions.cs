/*
 * Resolves how a battle character reacts once a skill has landed on it or been blocked or dodged.
 * It also ticks down status-effect durations and runs the end-of-turn bookkeeping, and it plays
 * speech lines and resolves stances. Most methods read and change the character's shared
 * StatusEffects collection and queue visible results in counters such as ManaToRestoreAtEnd,
 * MoraleLoss, MoraleGain and APRecovered. They also queue results in StatusEffectPopups.
 * OnAnyEndTurn later flushes these queues, shows the popups and resets the counters.
 * ActivateSkillStance resolves a stance on the character's own tiles and then calls OnAnyEndTurn
 * on every living character.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static UtilityClass;

public partial class BattleCharacter : MonoBehaviour, IInfoObject, IListener, IComparable, IStatObject
{
    /// <summary>
    /// Does nothing when activeSkill is null. Otherwise the defender's own simple status effects
    /// react first: SHADOW_CLOAK blinds the aggressor and UNTOUCHABLE loses a stack. Then ON_DODGE
    /// passives fire on a dodge, and a PLAGUED passive poisons the aggressor.
    /// </summary>
    public void OnHit(BattleCharacter aggressor, ActiveSkill activeSkill,
        AttackResults attackResult)
    {
        if (activeSkill != null)
        {
            // Iterates a copy because RemoveStatusEffect inside the loop changes the live
            // StatusEffects collection, which would otherwise disturb the enumeration.
            var statusEffects = new List<StatusEffect>();
            statusEffects.AddRange(StatusEffects);

            foreach (var effect in statusEffects)
                if (effect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
                {
                    // The SIMPLE type tag is what guarantees this cast succeeds; an effect tagged
                    // SIMPLE that is not a SimpleStatusEffect would leave the variable null.
                    var simpleStatusEffect = effect as SimpleStatusEffect;

                    switch (simpleStatusEffect.SimpleStatusEffectType)
                    {
                        case SimpleStatusEffect.SimpleStatusEffectTypes.SHADOW_CLOAK:

                            {
                                // A continue inside the switch skips to the next status effect, so
                                // only landed hits (HIT, CRIT, GLANCING_BLOW) get past this point.
                                if (attackResult != AttackResults.HIT && attackResult != AttackResults.CRIT && attackResult != AttackResults.GLANCING_BLOW)
                                    continue;

                                var skill_tags = activeSkill.GetSkillTags(aggressor);

                                // The skill must carry both the PHYSICAL and MELEE tags and the
                                // aggressor must not be an ally; missing either tag skips the
                                // cloak.
                                if (!skill_tags.Contains(BaseSkill.SkillKeywords.PHYSICAL) 
                                    || !skill_tags.Contains(BaseSkill.SkillKeywords.MELEE)
                                    || this.BattleManager.AreAllies(aggressor, this))
                                    continue;

                                // Instantiate clones the template effect from the global table, so
                                // the duration and source set below change only this copy.
                                var blindness = Instantiate(GlobalVariableTable.GetInstance().BlindStatusEffect);
                                blindness.SetDuration(1);
                                blindness.SetSource(this);
                                aggressor.AddEffects(new List<StatusEffect>() { blindness });

                                continue;
                            }

                        case SimpleStatusEffect.SimpleStatusEffectTypes.UNTOUCHABLE:

                            {
                                if (this.BattleManager.AreAllies(this, aggressor))
                                    continue;

                                // One stack is consumed per non-allied hit whatever the attack
                                // result, including a dodge or block. For example, two stacks
                                // absorb two enemy skills, and the effect is removed when the
                                // count reaches zero.
                                simpleStatusEffect.ReduceStackAmount();

                                //we remove the stack at the end
                                if (simpleStatusEffect.GetStackAmount(this) <= 0)
                                    RemoveStatusEffect(effect);

                                continue;
                            }
                        //some other statuseffecttype
                        default:
                            continue;
                    }


                }



            // On a dodge, every base effect of every ON_DODGE passive triggers from the defender's
            // own tiles, and AttackResults.HIT is passed to those effects.
            if (attackResult == AttackResults.DODGE)
            {
                var related_passives = GetSimplePassiveSkillsMultiple(SimplePassiveSkill.SimplePassiveTypes.ON_DODGE);

                foreach (var passive in related_passives)
                {
                    foreach (var baseEffect in passive.RelatedBaseEffects.Value)
                    {
                        baseEffect.TriggerEffect(this, BattleMapTiles, AttackResults.HIT);
                    }
                }
            }

            // The plagued effect is only spread to a non-allied aggressor whose skill is
            // of melee range and landed as HIT, CRIT or GLANCING_BLOW; other range types never
            // trigger it.
            if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.PLAGUED)!=null &&
                IsHitResult(attackResult) &&
                activeSkill.GetTargetRangeType(aggressor.GetBaseCharacter())== ActiveSkill.TargetRangeTypes.MELEE &&
                !this.BattleManager.AreAllies(aggressor, this))
            {
                var plagued = Instantiate(GlobalVariableTable.GetInstance().PlaguedPoisonEffect);
                // Integer division sets the poison stacks: a level 7 character gives 3 stacks, and
                // a level 1 character gives 0.
                plagued.StackAmountBase = character.GetLevel()/2;
                plagued.SetSource(this);
                aggressor.AddEffects(new List<StatusEffect>() { plagued });
            }


        }
    }


    private bool IsHitResult(AttackResults attackResult)
    {
        return attackResult == AttackResults.HIT || attackResult == AttackResults.GLANCING_BLOW
            || attackResult == AttackResults.CRIT;
    }

    /// <summary>
    /// A counter needs three conditions: the aggressor lacks KEEP_AT_BAY, CanCounter passes, and
    /// the attack is not a sneak attack. Only when all three hold is TriggerCounter called with the
    /// original attack result.
    /// </summary>
    public void CheckCounter(BattleCharacter aggressor, AttackResults attackResult, ActiveSkill activeSkill)
    {
        if (aggressor.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.KEEP_AT_BAY) == null)
            if (CanCounter(aggressor))
                if (!IsSneakAttack(aggressor, this, activeSkill))
                {
                    TriggerCounter(aggressor, attackResult);
                }
            }

    /// <summary>
    /// The counter reach is an air distance between tile groups: 1 by default, 2 with KEEP_AT_BAY
    /// and 4 with SPELL_COUNTER. KEEP_AT_BAY is checked first, so it wins when both are present.
    /// For example, an aggressor 3 tiles away can be countered only with SPELL_COUNTER. Counters
    /// left, no alliance, a height gap of at most 1 and being able to act are also required. A
    /// hidden aggressor can be countered only with CAN_TARGET_HIDDEN.
    /// </summary>
    public bool CanCounter(BattleCharacter aggressor)
    {
        var range = 1;

        if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.KEEP_AT_BAY))
            range = 2;
        else if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SPELL_COUNTER))
            range = 4;


        return CounterAmount > 0
            && UtilityClass.GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(this.BattleMapTiles, aggressor.BattleMapTiles, out _) <= range
            && !BattleManager.AreAllies(this, aggressor)
            && Mathf.Abs(aggressor.GetCurrentHeight() - this.GetCurrentHeight()) <= 1
            && this.CanAct()
            && (aggressor.GetHiddenEffect() == null
            || this.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CAN_TARGET_HIDDEN) != null);
    }

    public void CheckScaredOfFire(ActiveSkill skill)
    {
        // Applies only to hero characters and only when the incoming skill carries the FIRE tag
        // for this character.
        if (skill != null && this.IsCharacterHero() && skill.GetSkillTags(this).Contains(BaseSkill.SkillKeywords.FIRE))
        {
            var trait = (this.GetBaseCharacter() as Character).GetTrait("eaf3072c-6376-4cc1-a694-a806364883ee");
            // The morale loss is random: Random.Range is given the trait's SCARED_OF_FIRE potency
            // minus one and plus one as its bounds.
            if (trait != null)
                this.ReduceMoraleBase(UnityEngine.Random.Range(UtilityClass.GetSimpleTraitPotency(trait, TraitSimpleEffect.SimpleEffectTypes.SCARED_OF_FIRE) - 1, UtilityClass.GetSimpleTraitPotency(trait, TraitSimpleEffect.SimpleEffectTypes.SCARED_OF_FIRE) + 1));
        }
    }

    /// <summary>
    /// Runs the champion effects with false, triggers a DEMONIC_SHIELD passive, and reflects damage
    /// from damaging skills. It then starts the block animation and refreshes the hero info UI.
    /// </summary>
    public void Block(BattleCharacter aggressor, ActiveSkill activeSkill)
    {
        TriggerChampionEffects(false);

        var demonicShield = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.DEMONIC_SHIELD);
        if (demonicShield != null)
        {
            demonicShield.RelatedBaseEffect.TriggerEffect(this, BattleMapTiles, AttackResults.HIT);
        }

        //Reflect Damage
        if (activeSkill != null && activeSkill.HasDamagingEffect())
        {
            var reflectEffect = GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.REFLECT_DAMAGE);
            if (reflectEffect!= null)
            {
                // The REFLECT_DAMAGE stack count is passed as the amount, and the reflection runs
                // as a separate coroutine on the BattleManager.
                BattleManager.StartCoroutine(ReflectDamage(aggressor,reflectEffect.GetStackAmount(this)));
            }
        }

        BattleManager.StartCoroutine(PlayBlockAnimation(aggressor));

        //Update LeftUI hips if its a player controlled character that gets hit
        if (IsCharacterHero())
            BattleManager.CurrentCharacterInfo.PublicUpdateUI();
    }

    /// <summary>
    /// Finishes within a single frame: it sets the idle animation, shows an optional BLOCK popup,
    /// and starts the hit particles as their own coroutine.
    /// </summary>
    public IEnumerator PlayBlockAnimation(BattleCharacter aggressor, bool popup = true)
    {
        CharacterAnimator.Play(AnimationIdle);
        if (popup)
        PopupController.setUp(AttackResults.BLOCK, 0, DamagePopup.DamageTypes.HEALTH);

        BattleManager.StartCoroutine(PlayParticleEffect(ParticleEffects.PHYSICAL_HIT, AttackResults.BLOCK));

        yield return null;
    }


    /// <summary>
    /// Sorts by y ascending, then x ascending. For example, a character at (3,1) sorts before one
    /// at (0,2) because 1 &lt; 2, and equal positions return 0.
    /// </summary>
    public int CompareTo(object obj)
    {
        BattleCharacter currentGameObject = obj as BattleCharacter;
        if (currentGameObject.CurrentPosition.y > this.CurrentPosition.y)
            return -1;
        if (currentGameObject.CurrentPosition.y < this.CurrentPosition.y)
            return 1;
        if (currentGameObject.CurrentPosition.x > this.CurrentPosition.x)
            return -1;
        if (currentGameObject.CurrentPosition.x < this.CurrentPosition.x)
            return 1;

        return 0;
    }

    /// <summary>
    /// The punch tween moves the character one unit away from the way it faces. Only the LEFT and
    /// RIGHT directions move it; any other direction just shows the popup and idle animation.
    /// </summary>
    public IEnumerator PlayDodgeAnimation(BattleCharacter aggressor, bool popup= true)
    {
        if (popup)
            PopupController.setUp(AttackResults.DODGE, 0, DamagePopup.DamageTypes.HEALTH);

        switch (CurrentDirection)
        {
            case Directions.LEFT:
                {
                    LeanTween.moveLocal(this.gameObject, this.transform.localPosition + Vector3.right, 0.5f).setEasePunch();
                    break;
                }

            case Directions.RIGHT:
                {
                    LeanTween.moveLocal(this.gameObject, this.transform.localPosition + Vector3.left, 0.5f).setEasePunch();
                    break;
                }
        }
       
        CharacterAnimator.Play(AnimationIdle);

        yield return null;
    }

    /// <summary>
    /// Logs the heal and then hands the amount and the current HITPOINTS battle stat to the
    /// underlying character. The popup shows the requested amount, not the amount actually gained.
    /// </summary>
    public void healCharacter(int Amount) //We heal the player
    {
        BattleManager.CombatLog.AddLogGainedHealth(this, Amount);
        character.HealCharacter(Amount, GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS));
        PopupController.setUp(AttackResults.HIT, Amount, DamagePopup.DamageTypes.RESTORE_HEALTH);
        if (IsCharacterHero())
            BattleManager.CurrentCharacterInfo.PublicUpdateUI();

    }

    public void RestoreMana(int Amount)
    {
        // Only ADVENTURER characters gain mana; for other character types the call does nothing,
        // with no log entry or popup.
        if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
        {
            BattleManager.CombatLog.AddLogGainedSP(this, Amount);
            (character as Character).IncreaseMana(Amount);
            PopupController.setUp(AttackResults.HIT, Amount, DamagePopup.DamageTypes.RESTORE_MANA);
            if (IsCharacterHero())
                BattleManager.CurrentCharacterInfo.PublicUpdateUI();

            if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.OVERFLOWING_MAGIC)!=null)
            {
                // With OVERFLOWING_MAGIC present, the cached MAGICAL_DAMAGE value is marked
                // invalid after the mana change, so the next read does not reuse the earlier
                // value.
                var magicalDamageCache = BattleStatValueCaches.GetValueOrDefault(UtilityClass.BattleStats.MAGICAL_DAMAGE);
                if (magicalDamageCache != null)
                    magicalDamageCache.Valid = false;
            }
        }
    }

    /// <summary>
    /// Walks the transform tree depth-first, so children are appended before their parent. Entries
    /// are only ever added, so calling this twice on the same tree adds duplicates.
    /// </summary>
    public void GetAllSpriterenderers(Transform transform)
    {
        if (transform.childCount > 0)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                GetAllSpriterenderers(transform.GetChild(i));
            }
        }

        var sprite_renderer = transform.GetComponent<SpriteRenderer>();

        if (sprite_renderer != null)
            AllSpriteRenderers.Add(sprite_renderer);
    }

    /// <summary>
    /// Flushes the popups queued for status effects, refreshes the floating bars if present, and
    /// empties the queue so each popup shows once.
    /// </summary>
    public void ShowAllStatusEffectInfos()
    {
        foreach (StatusEffectsPopupInformation status in StatusEffectPopups)
        {
            PopupController.setUp(status.StatusEffect, status.Resisted);
        }
        if(FloatingBarsUI != null)
            FloatingBarsUI.updateUI();
        StatusEffectPopups.Clear();
    }

    /// <summary>
    /// A ROUND pass reduces every ROUND effect. A TURN pass reduces only TURN effects whose
    /// reduction type matches; &amp;&amp; binds tighter than || here. Effects already resolved this
    /// round are skipped, and a copy is iterated because removals change StatusEffects.
    /// </summary>
    public void ReduceStatusEffectsDuration(StatusEffect.DurationTypes durationType, StatusEffect.EffectReductionTypes effectReductionType)
    {
        var loop_effects = new List<StatusEffect>();
        loop_effects.AddRange(StatusEffects);

        foreach (StatusEffect statusEffect in loop_effects)
        {
            if (statusEffect.AlreadyResolvedThisRound)
                continue;

            if (statusEffect.DurationType == durationType && durationType == StatusEffect.DurationTypes.ROUND
                || (durationType == StatusEffect.DurationTypes.TURN && statusEffect.GetEffectReductionType() == effectReductionType
                       && durationType == statusEffect.DurationType))
            {
                statusEffect.ReduceDuration();

                if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
                {
                    var simple_status = statusEffect as SimpleStatusEffect;
                    if (simple_status.IsStackable())
                    {
                        //These are all the effects that expired and thus should be removed from the actual duration list
                        var expiredEffects = simple_status.GetExpiredStackEffects();
                        foreach (var effect in expiredEffects)
                            RemoveStatusEffect(effect);
                    }
                }
                // Infinite effects are never removed here. ApplyEffect still runs after this
                // check, so an effect that just expired applies once more on its way out.
                if (!statusEffect.IsInfinte() && statusEffect.GetDuration() <= 0)
                    RemoveStatusEffect(statusEffect);

                this.ApplyEffect(statusEffect);
            }
        }
    }
    public void ApplyEffect(StatusEffect effect)
    {
        effect.ApplyEffect(this);
    }

    public void EnchantWeapon(UtilityClass.EnchantmentTypes enchantmentType)
    {
        if (this.AppearanceManager != null)
        {
            if (this.AppearanceManager.WeaponAppaeranceUIs != null)
                foreach (WeaponAppaeranceUI weaponAppearance in this.AppearanceManager.WeaponAppaeranceUIs)
                {
                    weaponAppearance.AddEnchantment(enchantmentType);
                }
            if (this.AppearanceManager.OffhandWeaponApperanceUIs != null)
                foreach (WeaponAppaeranceUI weaponAppearance in this.AppearanceManager.OffhandWeaponApperanceUIs)
                {
                    weaponAppearance.AddEnchantment(enchantmentType);
                }
        }
    }

    public void DisenchantWeapon(UtilityClass.EnchantmentTypes enchantmentType)
    {
        if (this.AppearanceManager != null)
        {
            if (this.AppearanceManager.WeaponAppaeranceUIs != null)
                foreach (WeaponAppaeranceUI weaponAppearance in this.AppearanceManager.WeaponAppaeranceUIs)
                {
                    weaponAppearance.RemoveEnchantment(enchantmentType);
                }
            if (this.AppearanceManager.OffhandWeaponApperanceUIs != null)
                foreach (WeaponAppaeranceUI weaponAppearance in this.AppearanceManager.OffhandWeaponApperanceUIs)
                {
                    weaponAppearance.RemoveEnchantment(enchantmentType);
                }
        }
    }

    public void RestoreManaAtTheEnd(int amount)
    {
        ManaToRestoreAtEnd += amount;
    }

    public int GetPenetration(UtilityClass.BattleStats penetration)
    {
        return GetCurrentBattleStat(penetration);
    }

    #region Trigger Status Effects/ Particle effects

    /// <summary>
    /// Syncs the weapon visuals with the ENCHANTMENT effects: each active type is applied and
    /// removed from the candidate list, and every type left in the list is stripped. Types outside
    /// these seven are never stripped here.
    /// </summary>
    public void CheckWeaponEnchantments()
    {
        var enchantments = StatusEffects.Where(effect => effect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.ENCHANTMENT)
            .Cast<StatusEffectEnchantment>().ToList();
        var possibleEnchantlist = new List<UtilityClass.EnchantmentTypes>()
        {
            UtilityClass.EnchantmentTypes.AIR,
            UtilityClass.EnchantmentTypes.BLESSED,
            UtilityClass.EnchantmentTypes.DARK,
            UtilityClass.EnchantmentTypes.FIRE,
            UtilityClass.EnchantmentTypes.FROST,
            UtilityClass.EnchantmentTypes.EARTH,
            UtilityClass.EnchantmentTypes.TRUEDAMAGE
        };

        foreach (StatusEffectEnchantment enchantment in enchantments)
        {
            this.EnchantWeapon(enchantment.EnchantmentType);
            possibleEnchantlist.Remove(enchantment.EnchantmentType);
        }

        foreach (UtilityClass.EnchantmentTypes enchantment in possibleEnchantlist)
        {
            this.DisenchantWeapon(enchantment);
        }
    }

    public void CheckAuraEffects()
    {
        var aurasEffect = StatusEffects.Where(effect => effect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.AURA).Cast<AuraEffect>().ToList();

        foreach (AuraEffect auraEffect in aurasEffect)
        {
            auraEffect.CheckAuraEffect();
        }
    }

    /// <summary>
    /// Returns true at the first simple effect whose type is in the list; an empty list or no
    /// simple effects gives false.
    /// </summary>
    public bool HasOneOfTheFollowingSimpleStatusEffect(List<SimpleStatusEffect.SimpleStatusEffectTypes> simpleStatusEffectTypes)
    {
        foreach (var status in StatusEffects)
        {
            if(status.GetStatusEffectType()== StatusEffect.StatusEffectTypes.SIMPLE)
            {
                var simpleStatus = status as SimpleStatusEffect;
                if (simpleStatusEffectTypes.Contains(simpleStatus.SimpleStatusEffectType))
                    return true;
            }
        }

        return false;
    }
    #endregion

    #region Trigger Effects / Particles / Status Effects


    /// <summary>
    /// SURE_HIT is removed only once the RemoveSureHit flag was set, and the flag is cleared so the
    /// removal happens once.
    /// </summary>
    public void OnExecutionDone()
    {
        if (RemoveSureHit)
        {
            RemoveStatusEffect(GetMoraleAction(MoraleAction.MoraleActionTypes.SURE_HIT));
            RemoveSureHit = false;
        }
    }

    public void OnAnyExecutionDone()
    {
        // Hiding is dropped through this deferred reference after any execution, and the reference
        // is cleared to prevent a second removal.
        if (HiddenEffectToRemove != null)
        {
            RemoveStatusEffect(HiddenEffectToRemove,false);
            HiddenEffectToRemove = null;
        }
    }

    /// <summary>
    /// End-of-turn cleanup for this character, run for every living character. In order, it drops
    /// the effects meant to expire at turn end and applies the sword refunds and queued mana. It
    /// then updates auras, shows the queued popups and resets the per-skill state. Last come tile
    /// ownership, one dialogue line, sorting order, fleeing and cache invalidation.
    /// </summary>
    public void OnAnyEndTurn()
    {

        InteractableTileTriggered.Clear();
        var variable_instance = GlobalVariableTable.GetInstance();

        //When a skill is used that is not a cast, removes the previously applied effect from it.
        var enhanceNextSkillEffect = StatusEffects.Where(status => status.GetStatusEffectType() == StatusEffect.StatusEffectTypes.ENHANCE_NEXT_SKILL)
            .Cast<EnhanceNextSkillEffect>().ToList();

        // ENHANCE_NEXT_SKILL effects are all removed here. The list is materialized with ToList
        // first, so removing from StatusEffects does not disturb this loop.
        foreach (var effect in enhanceNextSkillEffect)
            this.RemoveStatusEffect(effect, false);

        //Removes status effect that should be removed on any end turn
        foreach (var effect in StatusEffectsToRemoveOnAnyEndTurn)
            this.RemoveStatusEffect(effect);

        // Cleared after the loop so that each effect queued for turn end is removed once.
        StatusEffectsToRemoveOnAnyEndTurn.Clear();

        //Then clear the list directly afterwards
        EnhanceNextSkillEffectTypesToRemove.Clear();


        //If the character can not move, remove any rush effect
        if (!CanMove)
            RemoveStatusEffect(GetMoraleAction(MoraleAction.MoraleActionTypes.RUSH));


        // The SWORDMASTERY refund needs a SWORD-tagged skill that reached at least one executed
        // target. It queues that skill's mana cost for restoration and lowers the cooldown of
        // every SWORD-tagged active skill.
        if ((this.CurrentSkillToExecute != null) && (this.ExecutedTargets.Count > 0)
            && CurrentSkillToExecute.GetSkillTags(this).Contains(BaseSkill.SkillKeywords.SWORD)
            && GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SWORDMASTERY) != null)
        {
            this.ManaToRestoreAtEnd += this.CurrentSkillToExecute.GetManaCost(this);

            foreach (var baseSkill in this.TotalSkills)
                if (!baseSkill.IsPassive())
                {
                    var activeSkill = baseSkill as ActiveSkill;

                    // This is an exact type match, so a subclass of ActiveSkillMultipleChoice
                    // takes the else branch and is checked as a whole skill, not per choice.
                    if (activeSkill.GetType() == typeof(ActiveSkillMultipleChoice))
                    {
                        foreach (var choice in (baseSkill as ActiveSkillMultipleChoice).SkillChoices)
                            if (choice.GetSkillTags(this).Contains(BaseSkill.SkillKeywords.SWORD))
                                choice.DecreaseCooldown();
                    }
                    else
                    {
                        if (activeSkill.GetSkillTags(this).Contains(BaseSkill.SkillKeywords.SWORD))
                            activeSkill.DecreaseCooldown();
                    }
                }


        }

        //Restore Mana At The End if current skill executed
        if (this.ManaToRestoreAtEnd > 0)
        {
            // Queued mana from RestoreManaAtTheEnd and the sword refund is granted in one call and
            // then zeroed, so it is not granted again next turn.
            this.RestoreMana(ManaToRestoreAtEnd);
            this.ManaToRestoreAtEnd = 0;
        }

        //Put the Check Aura Effect At the end of the turn (so that they update for the next turn
        CheckAuraEffects();

        // Popups and the AP and morale counters are shown only after all effects above have been
        // processed, so they include this turn's changes.
        ShowAllStatusEffectInfos();
        ShowAPChanges();
        ShowMoraleChanges();

        AlreadyExecutingSkill = false;
        // Clearing the current skill here is what later end-of-turn calls rely on: the
        // SWORDMASTERY check above needs it set, so it can fire only once per skill.
        CurrentSkillToExecute = null;

        CheckBattleMapTiles(); //We do this here because we know it happens after any effect processing

        //We get first line that should be play
        int currentLineSpeakIndex = -1;
        // Picks the first dialogue whose state requirements hold; later matching lines wait for a
        // future turn.
        for (int i = 0; i < BattleDialogues.Count; i++)
        {
            var dialogue = BattleDialogues[i];
            if (dialogue.StateRequirements.DoesStateFulfillRequirements(GlobalDatabase))
            {
                SetCurrentLineToSpeak(UtilityClass.GetLocalizedStringTextWithVariables(BattleDialogues[i].DialogueTextKey, BattleDialogues[i].DialogueText));
                currentLineSpeakIndex = i;
                break;
            }
        }

        if (currentLineSpeakIndex >= 0)
        {
            //We make sure every line teh character say is removed from the list of possible lines(since only one may be said in the course of one battle)
            BattleDialogues.RemoveAt(currentLineSpeakIndex);
        }

        if (this.BattleMapTiles.Count > 0)
        {
            // The sorting order comes from the first occupied tile only, and a character with no
            // tiles keeps its current order.
            ChangeSortingOrder(BattleMapTiles[0].GetOrderForBattleCharacter(this));
        }

        CheckFleeing();
        InvalidCaches();
    }

    public void CheckFleeing()
    {
        //When an ourspoken hero is currently die because his HP is 0, he flees

        if(!Dead)
        if (IsCharacterHero())
        {

            var character = this.character as Character;

            // The casts to float avoid integer division: at 4 of 20 HP the ratio is 0.2 and the
            // hero flees, while integer division would give 0 for any HP below the maximum. Zero
            // morale also triggers fleeing, but either way only with the MISASA_COWARD trait.
            if (((float)GetCurrentHitPoints() / (float)GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) <= 0.2f 
                    || GetCurrentMorale() == 0)
                && character.GetSimpleTraitEffect(TraitSimpleEffect.SimpleEffectTypes.MISASA_COWARD) != null )
            {
                    BattleManager.AddFleeingCharacter(this); 
                    SetCurrentLineToSpeak(Personality.SpeechSitutations.FLEE);
            }
        }
    }

    public IEnumerator Flee()
    {
        // Dead is set first, so CheckFleeing and CheckBattleMapTiles skip this character from now
        // on.
        Dead = true;
        BattleManager.CombatLog.AddLogFled(this);
        BattleManager.StartCoroutine(Dissolve(CurrentColor, true));
        if (IsCharacterHero())
        {
            (character as Character).OnFled();
        }
        yield return null;
    }
    #endregion


    #region Other acting methods

    public void ChangeSortingLayerToActing()
    {
        ChangeBattleCharacterLayer(SortingLayer.NameToID("ActingCharacter"));

    }

    public void ChangeSortingLayerToDefault()
    {
        ChangeBattleCharacterLayer(SortingLayer.NameToID("Default"));
    }

    /// <summary>
    /// Shows the AP recovered since the last flush in one popup and resets the counter.
    /// </summary>
    private void ShowAPChanges()
    {
        if (APRecovered > 0)
        {
            PopupController.setUpAPRecovered(APRecovered);
            APRecovered = 0;
        }
    }

    /// <summary>
    /// A character is relevant while it has a future turn on the timeline or is the one currently
    /// acting.
    /// </summary>
    public void CheckRelevance()
    {
        //check for is in active ui stuff from timeline   
        if (BattleManager.TimeLineUI.HasFutureTurn(this) || BattleManager.GetCurrentActingCharacter() == this)
            Relevant = true;
        else
            Relevant = false;
    }

    private void CheckBattleMapTiles()
    {
        //Goes through all the battle tiles, checks if they really belong to him. If not, we set the other one in place, because that one should be his
        if (!this.Dead)
            foreach (var tile in BattleMapTiles)
                if (tile.GetBattleCharacter() != this)
                    tile.SetBattleCharacter2(this);
    }

    /// <summary>
    /// Only heroes show and reset their morale counters; for other characters MoraleLoss and
    /// MoraleGain are left untouched.
    /// </summary>
    public void ShowMoraleChanges()
    {
        if (IsCharacterHero())
        {
            if (MoraleLoss > 0)
            {
                FloatingBarsUI.MoraleUIWidget.OnMoraleChanged(MoraleLoss, true);
            }
            MoraleLoss = 0;

            if (MoraleGain > 0)
            {
                FloatingBarsUI.MoraleUIWidget.OnMoraleChanged(MoraleGain, false);
            }
            MoraleGain = 0;
        }
        
    }

    //For Dialogue subsystems
    public IEnumerator SpeakLine()
    {
        // LineSpeaking stays true for the whole coroutine, even when there is no line, and
        // TriggerLine resets it.
        LineSpeaking = true;
        if (CurrentLineToSpeak != "")
        {
            BattleManager.AddSpeakingBattleCharacter(this);

            SkipLine = false;
            // The display time depends on the text length. The loop extends the battle's animation
            // timer by 0.1 each step so the battle waits, and SkipCurrentLine ends it early.
            float duration = UtilityClass.GetReadDurationForText(CurrentLineToSpeak);
            SpeechBubble.SpeakLine(CurrentLineToSpeak);
            CurrentLineToSpeak = "";
            float time = 0;

            while (time < duration && !SkipLine)
            {
                BattleManager.ExtendAnimationTimer(0.1f);
                time += Time.deltaTime;
                yield return new WaitForFixedUpdate();
            }

            SpeechBubble.gameObject.SetActive(false);
            BattleManager.RemoveSpeakingBattleCharacter(this);
        }
        LineSpeaking = false;

        // A death that happened while speaking is resolved only after the line ends, with a short
        // timer extension for the death animation.
        if(GetCurrentHitPoints()<=0)
        {
            BattleManager.ExtendAnimationTimer(0.15f);
            TriggerDeath();
        }

        yield return null;
    }

    public void SkipCurrentLine()
    {
        SkipLine = true;
    }

    /// <summary>
    /// The camera zooms out and the battle intro starts even when the text is empty; in that case
    /// only the 0.5 second pause happens first.
    /// </summary>
    public IEnumerator SpeakLineStartIntro(string text, float duration)
    {
        if (!string.IsNullOrEmpty(text))
        {

            SpeechBubble.SpeakLine(text);
            CurrentLineToSpeak = "";

            yield return new WaitForSeconds(duration);

            SpeechBubble.gameObject.SetActive(false);
        }

        yield return new WaitForSeconds(0.5f);

        BattleManager.CameraBehaviour.ZoomOut();
        BattleManager.ActivateBattleIntro();

        yield return null;
    }

    public void TriggerLine()
    {
        LineSpeaking = false; // We need to make sure that enemies that already speak a line don't infinitely call it themselves
        // A line starts only if one is queued and the character is alive; an empty string means
        // nothing to say.
        if (CurrentLineToSpeak != "" && !IsDead())
            BattleManager.StartCoroutine(SpeakLine());
    }

    public bool IsSpeakingLine()
    {
        return LineSpeaking;
    }

    public void SkipTurn()
    {
        PopupController.setUpSkip();
    }

    /// <summary>
    /// Returns the first SIMPLE effect of type HIDDEN, or null when there is none.
    /// </summary>
    public StatusEffect GetHiddenEffect()
    {
        var simpleStatusEffect = StatusEffects.Where(effect => effect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
            .Cast<SimpleStatusEffect>().ToList();
        if (simpleStatusEffect != null)
        {
            var hidden = simpleStatusEffect.FirstOrDefault(effect => effect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.HIDDEN);

            if (hidden != null)
                return hidden;
        }
        return null;
    }

    /// <summary>
    /// Pins this character to the target plus the offset every frame for the given time. The
    /// animation timer is extended by the same time so the battle waits for it.
    /// </summary>
    public IEnumerator FollowTarget(BattleCharacter target, float time, Vector3 dist)
    {
        float timer = 0;

        BattleManager.ExtendAnimationTimer(time);
        while (timer < time)
        {
            timer += Time.deltaTime;
            this.transform.position = target.transform.position + dist;
            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// Resolves a stance instantly on the caster itself: its own tiles become the original,
    /// targeted and related targets, and they are counted as hits. The other target lists are
    /// emptied, and ExecutedTargets is cleared.
    /// </summary>
    public void ActivateSkillStance(ActiveSkillStance activeSkill)
    {
        BattleManager.ActivateCursorAnimationTimer();
        CurrentTargets.OriginalTargets = new List<BattleMapTile>();
        CurrentTargets.OriginalTargets.AddRange(BattleMapTiles);

        CurrentTargets.TargetedTile = new List<BattleMapTile>();
        CurrentTargets.TargetedTile.AddRange(BattleMapTiles);

        CurrentTargets.TargetedTilesRelated = new List<BattleMapTile>();
        CurrentTargets.TargetedTilesRelated.AddRange(BattleMapTiles);

        CurrentSkillToExecute = activeSkill;

        CurrentTargets.TargetsHit = new List<BattleMapTile>();
        CurrentTargets.TargetsGlancingBlow = new List<BattleMapTile>();
        CurrentTargets.TargetsCrit = new List<BattleMapTile>();
        CurrentTargets.TargetsDodge = new List<BattleMapTile>();
        CurrentTargets.TargetsBlock = new List<BattleMapTile>();
        CurrentTargets.SecondarySelections = new List<BattleMapTile>();
        CurrentTargets.TargetSneakAttack = new List<BattleCharacter>();

        CurrentTargets.TargetsHit.AddRange(BattleMapTiles);
        ExecutedTargets.Clear();

        instantiateSkillEffect(activeSkill);

        // A parent skill handles OnUse unless it is a skill collection, in which case the stance
        // itself does.
        if (CurrentSkillToExecute.GetParentSkill() != null && !CurrentSkillToExecute.GetParentSkill().SkillCollection)
            CurrentSkillToExecute.GetParentSkill().OnUse(this);
        else
            CurrentSkillToExecute.OnUse(this);

        // End-of-turn runs for every living character right away, which also clears this
        // character's CurrentSkillToExecute and AlreadyExecutingSkill.
        foreach (BattleCharacter character in BattleManager.GetAllLivingBattleCharacters())
            character.OnAnyEndTurn();
    }
#endregion

}
