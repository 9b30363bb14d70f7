/*
 * Applies one hit of damage to a battle unit and runs every consequence of taking it. First the
 * hit may be redirected or split: linked hex units take the whole hit in this unit's place, or a
 * guardian takes half. Next the method gathers the relevant status effects from target and
 * attacker, works out the crit and damage multipliers, lets elemental handling turn part of the
 * hit into healing, and calculates a total. That total is cut by flat and capping effects, shown,
 * absorbed by the shield and applied to the character. The hit then drives on-hit passives, the
 * death-resistance roll, death and kill rewards, or low-health morale loss. The method calls
 * itself on other units for transfers and on this unit for storm marks, and it finishes with an
 * event, a hit animation and UI refreshes.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class BattleCharacter : MonoBehaviour, IInfoObject, IListener, IComparable, IStatObject
{
    /// <summary>
    /// Returns the damage this unit actually took after shield absorption, or 0 on any early exit.
    /// source may be null for damage with no attacker, and each attacker-based bonus below is then
    /// skipped. audioClip is only handed to the damage popup.
    /// </summary>
    public int DamageCharacter(BattleCharacter source, Damage damage, bool crit, AudioClip audioClip,
        bool playHitAnimation = true, bool ignoreBarrier = false, bool ignoreDamageMultiplier = false,
        bool ignoreDamageReflection = false, bool glancingBlow = false, bool ignoreLifeSteal = false)
    {
        // A unit already at 0 hit points or below takes nothing, so extra hits on a dying unit
        // return 0 with no popup or event.
        if (GetCurrentHitPoints() <= 0)
        {
            return 0;
        }

        if (damage == null)
        {
            return 0;
        }

        if (source != null)
        {
            // Only a real attacker overwrites LastAggressor. Damage with no source keeps the
            // previous aggressor.
            LastAggressor = source;
        }

        // Instantiate makes a copy. Later changes through ref and the halving below therefore
        // never alter the damage object the caller passed in.
        Damage finalDamage = Instantiate<Damage>(damage);

        // While any hex links exist, this unit takes nothing and each linked unit takes the full
        // original hit instead. A linked unit that is hex-linked back to this one is skipped, so
        // two mutually linked units do not pass the hit back and forth forever.
        if (DamageTransferHex.Count > 0)
        {
            // The loop walks a copy of the list, so changes to DamageTransferHex during the nested
            // damage calls cannot break the enumeration.
            List<BattleCharacter> dic = new List<BattleCharacter>();
            dic.AddRange(DamageTransferHex);
            foreach (BattleCharacter defStack in dic)
            {
                if (!defStack.DamageTransferHex.Contains(this))
                {
                    // The forwarded hit carries the original damage, not the copy. It has no
                    // sound, respects barriers, ignores reflection and is never a glancing blow.
                    defStack.DamageCharacter(source, damage, crit, null, true, false, ignoreDamageMultiplier, true,
                        false, ignoreLifeSteal);
                    defStack.StatusEffecGameObjectEffects.PlayHexEffect();
                }
            }

            // The caller sees 0 even though the linked units were hurt, because this unit lost
            // nothing.
            return 0;
        }

        // With a guardian, this unit keeps one half of the hit and the guardian takes the other
        // half. This is skipped when the guardian is itself guarded by this unit, which would
        // otherwise make the two bounce the hit between them.
        if (DamageTransferGuardianAngel != null &&
            DamageTransferGuardianAngel.DamageTransferGuardianAngel != this)
        {
            // This replaces the earlier copy, so every later step works on the halved damage.
            finalDamage = damage.GetHalfDamage();
            DamageTransferGuardianAngel.DamageCharacter(source, damage.GetHalfDamage(), crit, null, true, false,
                ignoreDamageMultiplier, true, false, ignoreLifeSteal);
            StatusEffecGameObjectEffects.PlayGuardianEffect();
        }

        var gv = GlobalVariableTable.GetInstance();

        // The result starts as HIT and can only become CRIT or GLANCING_BLOW below. Popups and
        // particle effects later use it.
        BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT;

        float critMultiplier = 1;
        float damageMultiplier = 1;
        bool superEffectiveDamage = false;

        // The hit-point ratio before the hit is stored so that a drop below 25% can be detected
        // after damage. For example, 30 of 100 gives 0.3 here; if the unit ends at 20, it has
        // crossed the line.
        float originalHitpointPercentage =
            (float)character.getCurrentHitpoints() / GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS);

        // Each local keeps the matching effect or stays null when absent. If a unit carries two
        // effects of the same type, the later one in the list overwrites the earlier.
        SimpleStatusEffect dragonScale = null;
        SimpleStatusEffect attackDresser = null;
        SimpleStatusEffect metamagicEmpower = null;
        SimpleStatusEffect metamagicPiercing = null;
        SimpleStatusEffect reflectDamage = null;
        SimpleStatusEffect barrier = null;
        SimpleStatusEffect deathDefying = null;
        SimpleStatusEffect shaken = null;
        SimpleStatusEffect sleep = null;
        SimpleStatusEffect markOfTheStorm = null;
        SimpleStatusEffect damageStack = null;
        SimpleStatusEffect heat = null;

        // Only SIMPLE effects on this unit are read. The SHIELD type is stored in attackDresser.
        foreach (StatusEffect se in StatusEffects)
        {
            if (se.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
            {
                switch ((se as SimpleStatusEffect).SimpleStatusEffectType)
                {
                    case SimpleStatusEffect.SimpleStatusEffectTypes.DRAGON_SCALE:
                        dragonScale = se as SimpleStatusEffect;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.REFLECT_DAMAGE:
                        reflectDamage = se as SimpleStatusEffect;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.BARRIER:
                        barrier = se as SimpleStatusEffect;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.DEATH_DEFYING:
                        deathDefying = se as SimpleStatusEffect;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.SHAKEN:
                        shaken = se as SimpleStatusEffect;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.SLEEP:
                        sleep = se as SimpleStatusEffect;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.MARK_OF_THE_STORM:
                        markOfTheStorm = se as SimpleStatusEffect;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.SHIELD:
                        attackDresser = se as SimpleStatusEffect;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.HEAT:
                        heat = se as SimpleStatusEffect;
                        break;
                }
            }
        }

        if (source != null)
        {
            // Only the metamagic and damage-stack effects are read from the attacker. damageStack
            // therefore reflects the attacker's stacks as they were before this hit.
            foreach (StatusEffect se in source.StatusEffects)
            {
                if (se.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
                {
                    switch ((se as SimpleStatusEffect).SimpleStatusEffectType)
                    {
                        case SimpleStatusEffect.SimpleStatusEffectTypes.METAMAGIC_EMPOWER:
                            metamagicEmpower = se as SimpleStatusEffect;
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.METAMAGIC_PIERCING:
                            metamagicPiercing = se as SimpleStatusEffect;
                            break;
                        case SimpleStatusEffect.SimpleStatusEffectTypes.DAMAGE_STACK:
                            damageStack = se as SimpleStatusEffect;
                            break;
                    }
                }
            }
        }

        // Without a source, a crit is still reported as CRIT, but critMultiplier stays 1.
        if (crit)
        {
            attackResult = BattleCharacter.AttackResults.CRIT;
            if (source != null)
            {
                critMultiplier = source.GetCritMultiplier();
                InfoObject user = new InfoObject();
                user.InfoType = InfoObject.InfoTypes.BATTLECHARACTER_USER;
                user.infoObject = source;

                InfoObject target = new InfoObject();
                target.InfoType = InfoObject.InfoTypes.BATTLECHARACTER_TARGET;
                target.infoObject = this;

                // The CRITICAL_HIT event carries only the attacker's info object.
                this.EventManager.triggerEvent(Event.EventTypes.CRITICAL_HIT, new List<InfoObject> { user });
            }
        }

        // With ignoreDamageMultiplier set, damageMultiplier stays 1 and glancingBlow has no
        // effect, so the result is never GLANCING_BLOW.
        if (!ignoreDamageMultiplier)
        {
            ActiveSkill activeSkillToExecute = null;
            if (source != null)
            {
                activeSkillToExecute = source.CurrentSkillToExecute;
            }

            damageMultiplier = UtilityClass.GetDamageMultiplier(source, this, activeSkillToExecute);

            if (glancingBlow)
            {
                attackResult = BattleCharacter.AttackResults.GLANCING_BLOW;
                // A glancing blow halves the multiplier, so a multiplier of 1.2 becomes 0.6.
                damageMultiplier *= 0.5f;
            }
        }

        // The elemental handling can rewrite finalDamage and superEffectiveDamage through ref. It
        // returns a Restoration that, when not empty, heals this unit before any damage lands.
        Restoration restoration = UtilityClass.HandleAvatarOfElements(
            source, this, ref finalDamage,
            critMultiplier, damageMultiplier, ref superEffectiveDamage,
            UtilityClass.DamageVariances.RANDOM);

        if (!restoration.HasNoHealing())
        {
            int magicDamage = 0;

            float healingMultiplier = 1;

            // Without a source, the healing is based on 0 magical damage and a healing multiplier
            // of 1.
            if (source != null)
            {
                healingMultiplier = source.GetCurrentHealMultiplier(this);

                magicDamage = source.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE);
            }

            healCharacter(UtilityClass.CalculateRestoration(magicDamage, restoration, GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS),
                healingMultiplier, UtilityClass.DamageVariances.RANDOM));
        }

        // When nothing is left to deal, the method stops here, after any healing above. No popup,
        // shield change, event or hit animation follows.
        if (finalDamage.HasNoDamage())
        {
            return 0;
        }
        
        // The damage calculation, the heat check and the final event all read this list. It starts
        // with just the working copy.
        List<Damage> damageList = new List<Damage>() { finalDamage };

        // When the attacker is using a physical skill, each of its on-physical-damage apply
        // effects is copied, given the attacker as its source, and added to this target as one
        // batch.
        if (source != null && source.CurrentSkillToExecute != null && source.CurrentSkillToExecute.ActiveSkillType == ActiveSkill.ActiveSkillTypes.PHYSICAL)
        {
            List<StatusEffectApplyStatusEffect> sees =
                source.GetStatusEffectApplyStatusEffects(StatusEffectApplyStatusEffect.ApplyConditions.ON_DAMAGE_PHYSICAL);
            List<StatusEffect> copiedStatusEffects = new List<StatusEffect>();
            foreach (StatusEffectApplyStatusEffect see in sees)
            {
                StatusEffect statusEffect = Instantiate<StatusEffect>(see.EffectToApply);
                statusEffect.SetSource(source);
                copiedStatusEffects.Add(statusEffect);
            }

            if (copiedStatusEffects.Count > 0)
            {
                AddEffects(copiedStatusEffects);
            }
        }

        // The trait is only looked up for adventurers and stays null for every other unit. Later
        // code uses it to skip relationship penalties and morale loss and to grant morale on
        // damage.
        Trait demonizeTrait = null;
        if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
        {
            demonizeTrait = (character as Character).GetTrait("98ce0eb1-3ce6-49a3-b890-337133cc29e1");
        }

        int totalDamage = 0;

        // A unit with OriginalSourceCharacter set takes a flat 9999, and the damage calculation is
        // skipped entirely.
        if (OriginalSourceCharacter != null)
        {
            totalDamage = 9999;
        }
        else if (source != null)
        {
            // Uses the crit and damage multipliers worked out above. superEffectiveDamage can also
            // be updated here through ref.
            totalDamage = UtilityClass.calculateDamage(source, this, damageList, critMultiplier, damageMultiplier,
                ref superEffectiveDamage, UtilityClass.DamageVariances.RANDOM);
        }
        else
        {
            // With no attacker, an empty stat object stands in for the source, with a crit
            // multiplier of 1 and neutral modifiers, so only this unit's resistances and the
            // multiplier matter. This path uses finalDamage, so the elemental handling and
            // guardian halving above are included.
            totalDamage = UtilityClass.calculateDamage(
                new IStatObject.EmptyStatObject(), GetCurrentBattleStat(UtilityClass.BattleStats.PHYSICAL_RESISTANCE),
                GetCurrentBattleStat(UtilityClass.BattleStats.AIR_RESISTANCE),
                GetCurrentBattleStat(UtilityClass.BattleStats.EARTH_RESISTANCE),
                GetCurrentBattleStat(UtilityClass.BattleStats.FIRE_RESISTANCE),
                GetCurrentBattleStat(UtilityClass.BattleStats.WATER_RESISTANCE),
                GetCurrentBattleStat(UtilityClass.BattleStats.HOLY_RESISTANCE),
                GetCurrentBattleStat(UtilityClass.BattleStats.DARK_RESISTANCE),
                damageList, 1,
                UtilityClass.GetDamageMultiplier(null, this, CurrentSkillToExecute), ref superEffectiveDamage,
                1, 1, 1, 1, 1, 1,
                UtilityClass.DamageVariances.RANDOM);
        }


        // Heat loses one stack for each damage part in the list that has water damage, or ice
        // custom damage with a base or scale above 0.
        if (heat != null)
        {
            foreach (Damage d in damageList)
            {
                if (d.WaterDamageBase > 0 || d.WaterDamageScale > 0 || (d.CustomDamageTypes == UtilityClass.DamageTypes.ICE && (d.CustomDamageScale > 0 || d.CustomDamageBase > 0)))
                {
                    heat.ReduceStackAmount(1);
                }
            }
        }

        // Arcane and divine skills queue the attacker's metamagic effects for removal at the end
        // of any turn. The Contains check keeps an effect from being queued twice when one skill
        // hits several targets.
        if (source != null && source.CurrentSkillToExecute != null)
        {
            if (source.CurrentSkillToExecute.ActiveSkillType ==
                ActiveSkill.ActiveSkillTypes.ARCANE ||
                source.CurrentSkillToExecute.ActiveSkillType ==
                ActiveSkill.ActiveSkillTypes.DIVINE)
            {
                if (metamagicEmpower != null)
                {
                    if (!source.StatusEffectsToRemoveOnAnyEndTurn.Contains(metamagicEmpower))
                    {
                        source.StatusEffectsToRemoveOnAnyEndTurn.Add(metamagicEmpower);
                    }
                }

                if (metamagicPiercing != null)
                {
                    if (!source.StatusEffectsToRemoveOnAnyEndTurn.Contains(metamagicPiercing))
                    {
                        source.StatusEffectsToRemoveOnAnyEndTurn.Add(metamagicPiercing);
                    }
                }
            }
        }

        // Dragon scale takes a flat 10 off the hit, plus the HARDENED_SCALES magnitude if present,
        // and uses up one stack per hit. For example, 25 damage with magnitude 5 becomes 10. The
        // result can go negative and is clamped further down.
        if (dragonScale != null)
        {
            totalDamage -= 10;

            SimplePassiveSkill hardenedScales =
                GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.HARDENED_SCALES);
            if (hardenedScales)
            {
                totalDamage -= hardenedScales.Magnitude;
            }

            dragonScale.ReduceStackAmount(1);

            if (dragonScale.GetStackAmount(this) <= 0)
            {
                RemoveStatusEffect(dragonScale);
            }
        }

        // The SHIELD effect caps the hit at 1, whatever its size, and uses up one stack. It runs
        // after dragon scale, so 50 damage becomes 1, while a value already 0 or below stays as it
        // is.
        if (attackDresser != null)
        {
            if (totalDamage > 1)
            {
                totalDamage = 1;
            }

            attackDresser.ReduceStackAmount(1);

            if (attackDresser.GetStackAmount(this) <= 0)
            {
                RemoveStatusEffect(attackDresser);
            }
        }

        // Negative totals are clamped to 0 and skip reflection and waking. A total of exactly 0
        // still starts reflection and removes sleep.
        if (totalDamage < 0)
        {
            totalDamage = 0;
        }
        else
        {
            if (source != null)
            {
                if (!ignoreDamageReflection)
                {
                    if (reflectDamage != null)
                    {
                        // Reflection runs as a coroutine on the battle manager, using the reflect
                        // stack amount. Nested transfer calls pass ignoreDamageReflection, so
                        // reflection is not repeated for them.
                        BattleManager.StartCoroutine(ReflectDamage(source, reflectDamage.GetStackAmount(this),
                            false));
                    }
                }
            }

            if (sleep != null)
            {
                RemoveStatusEffect(sleep, noPopup: true);
            }
        }

        if (source != null)
        {
            // attackResult can only be one of these three values, so the sneak-attack popup
            // depends only on the attacker having a skill and this unit being in its sneak-attack
            // target list.
            if (attackResult == BattleCharacter.AttackResults.HIT || attackResult == BattleCharacter.AttackResults.CRIT ||
                attackResult == BattleCharacter.AttackResults.GLANCING_BLOW)
            {
                if (source.CurrentSkillToExecute != null && 
                    source.CurrentTargets.TargetSneakAttack != null && source.CurrentTargets.TargetSneakAttack.Contains(this))
                {
                    PopupController.setUp(null, PopupController.SneakAttack.GetLocalizedString());
                }
            }
        }
        
        // The popup shows the damage before shield absorption, so the number can be larger than
        // the hit points actually lost.
        PopupController.setUp(attackResult, totalDamage, DamagePopup.DamageTypes.HEALTH, audioClip);

        // The shield absorbs first. With shield 15 and damage 20, 5 gets through and the shield
        // drops to 0. With shield 15 and damage 10, the shield drops to 5 and nothing gets
        // through. ignoreBarrier leaves the shield untouched.
        if (CurrentShield > 0)
        {
            if (!ignoreBarrier)
            {
                if (totalDamage > CurrentShield)
                {
                    totalDamage -= CurrentShield;
                    CurrentShield = 0;
                }
                else
                {
                    CurrentShield -= totalDamage;
                    totalDamage = 0;
                }
            }
        }

        // The barrier status is removed whenever the shield is empty, whether it was just used up
        // or was already 0.
        if (CurrentShield == 0)
        {
            RemoveStatusEffect(barrier);
        }

        // This block runs only when hit points are actually lost after the shield.
        if (totalDamage > 0)
        {
            GotDamaged = true;

            if (source != null)
            {
                if (source.IsCharacterHero())
                {
                    Character heroSource = (source.character as Character);

                    Trait bloodthirstyTrait = heroSource.GetTrait("372e2a80-7c24-4eac-95a8-bb8c4fe9d38f");

                    if (bloodthirstyTrait != null)
                    {
                        source.RestoreMoraleFinalAmount(
                            UtilityClass.GetSimpleTraitPotency(bloodthirstyTrait,
                                TraitSimpleEffect.SimpleEffectTypes.BLOODTHIRSTY));
                    }

                    // Random.Range with integers excludes the upper bound, so this takes 1 to 3
                    // morale from the attacker.
                    Trait capsized = heroSource.GetTrait("940c5eaf-e7a1-48f7-98c7-7fa38d926ecc");


                    if (capsized != null)
                    {
                        PopupController.setUp(capsized.GetIcon(),
                            UtilityClass.GetLocalizedStringTextWithVariables(capsized.NameKey, capsized.Name));
                        source.ReduceMoraleBase(UnityEngine.Random.Range(1, 4));
                    }

                    // When one hero damages a different hero, the configured damaged-by-ally
                    // relationship change is recorded. It is skipped if the target holds the trait
                    // in demonizeTrait. The change is shown on both units' floating bars.
                    if (this.IsCharacterHero() && demonizeTrait == null && source != this)
                    {
                        RelationShip ship = UtilityClass.GetOrCreateRelationship(heroSource,
                            (character as Character), GlobalDatabase);
                        if (ship != null)
                        {
                            RelationShipChange relationShipChangeToGo = ship.AddRelationshipChange(
                                gv.DamagedByAllyRelationshipChange,
                                this.EventManager);
                            this.FloatingBarsUI.OnRelationshipChange(relationShipChangeToGo);
                            source.FloatingBarsUI.OnRelationshipChange(relationShipChangeToGo);
                        }
                    }
                }

                source.DealtDamage();
                // Crushing blow needs a weapon-tagged skill and a hit above 30% of max hit points,
                // rounded. With 200 max hit points the threshold is 60, so a hit of 61 adds a
                // resistable stun of magnitude 30.
                SimplePassiveSkill crushingBlow =
                    source.character.GetSimplePassiveSkill(
                        SimplePassiveSkill.SimplePassiveTypes.CRUSHING_BLOW);
                if (source.CurrentSkillToExecute != null)
                    if (source.CurrentSkillToExecute.GetSkillTags(source).Contains(BaseSkill.SkillKeywords.WEAPON) &&
                        crushingBlow != null)
                    {
                        if (totalDamage >
                            UnityEngine.Mathf.RoundToInt(GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) * 0.3f))
                        {
                            StatusEffect statusEffect = Instantiate<StatusEffect>(gv.CrushingBlowStunEffect);
                            if (source.IsCharacterHero())
                            {
                                source.GetBaseCharacter();
                            }

                            statusEffect.Magnitude = 30;
                            statusEffect.Resistable = true;
                            AddEffects(new List<StatusEffect>() {statusEffect});
                        }
                    }

                // Lifesteal is a percentage of the final damage. For example, 15 lifesteal on a
                // 40-point hit heals the attacker RoundToInt(6.0) = 6.
                if (!ignoreLifeSteal)
                {
                    int lifesteal = source.GetCurrentBattleStat(UtilityClass.BattleStats.LIFESTEAL);
                    if (lifesteal > 0)
                    {
                        source.healCharacter(UnityEngine.Mathf.RoundToInt(lifesteal / 100f * totalDamage));
                    }
                }

                // HEAVYHITTER adds the same stun effect on any skill hit, with no damage
                // threshold, using the passive's magnitude. Here the effect is not marked
                // resistable.
                SimplePassiveSkill heavyHitter =
                    source.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.HEAVYHITTER);
                if (heavyHitter != null && source.CurrentSkillToExecute != null)
                {
                    StatusEffect statusEffect = Instantiate<StatusEffect>(gv.CrushingBlowStunEffect);
                    statusEffect.Magnitude = heavyHitter.Magnitude;
                    AddEffects(new List<StatusEffect>() {statusEffect});
                }
            }

            // The trait in demonizeTrait turns taking damage into a gain of 1 or 2 morale.
            if (demonizeTrait != null)
            {
                this.PopupController.setUp(demonizeTrait.GetIcon(),
                    UtilityClass.GetLocalizedStringTextWithVariables(demonizeTrait.NameKey, demonizeTrait.Name));
                RestoreMorale(UnityEngine.Random.Range(1, 3));
            }

            DamageReceivedThisRound += totalDamage;
        }

        // Overkill is measured before hit points drop. With 10 hit points and a 25-point hit,
        // overkill is 15.
        int overkill = 0;

        if (GetCurrentHitPoints() < totalDamage)
        {
            overkill = totalDamage - GetCurrentHitPoints();
        }

        // This is where hit points are actually reduced. The log records the same post-shield
        // total, even when it is 0.
        character.DamageCharacter(totalDamage);

        BattleManager.CombatLog.AddLogTookDamage(this, totalDamage);

        if (totalDamage > 0)
        {
            // On-damaged triggers run before the death checks, so they see the unit at its new hit
            // points, possibly 0.
            TriggerStatusEffects(StatusEffectTrigger.TriggerTypes.ON_GETTING_DAMAGED);
        }

        // Death-defying sets hit points back to 1, so the death block below is skipped. The effect
        // is not removed here.
        if (GetCurrentHitPoints() <= 0)
        {
            if (deathDefying)
            {
                character.setCurrentHitpoints(1);
            }
        }

        if (GetCurrentHitPoints() <= 0)
        {
            bool dontDie = false;
            // Only a hero without shaken gets a roll to survive the death blow.
            if (IsCharacterHero() && shaken == null)
            {
                Character heroCharacter = (character as Character);

                int bonus = 0;
                if (BattleManager.GetBattleMapEffect(BattleMapEffect.BattleMapEffectTypes.DEATHWARD) != null)
                {
                    bonus += 10;
                }

                // The chance is the bravery check minus the accumulated death-blow debuff, plus 10
                // if the map has DEATHWARD. For example, 60 - 20 + 10 = 50.
                int chance = UnityEngine.Mathf.RoundToInt(UtilityClass.GetSurvivalBraveryCheck(this,
                                                              IsPartyBeingLead()) -
                                                          DeathBlowResistDebuff + bonus);

                // Until the tutorial flag is set, the first roll always succeeds. That success
                // then sets the flag and queues the tutorial event.
                if (!BattleManager.GlobalDatabase.DeathResistTutorial)
                {
                    chance = 100;
                }
                else if (shaken != null)
                {
                    chance = 0;
                }

                bool checkPassed = UtilityClass.RandomChance(chance, out int randomAmount);

                BattleManager.CombatLog.AddLogDeathResistCheck(this, randomAmount, chance, checkPassed);

                // A survivor heals a configured fraction of max hit points and loses 10 morale.
                // Its debuff also grows, so each later survival roll gets harder.
                if (checkPassed)
                {
                    heroCharacter.DeathBlowsSurvived++;

                    BattleManager.ZoomInOnCharacter(this);

                    healCharacter(
                        UnityEngine.Mathf.RoundToInt(GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) *
                                                     gv.DeathBlowRestoreHealthAmount));
                    ReduceMoraleBase(10);
                    PopupController.setUpDeathblowResist();
                    SetCurrentLineToSpeak(heroCharacter.GetARandomLine(Personality.SpeechSitutations.DEATH_RESISTED,
                        TextManager));
                    DeathBlowResistDebuff += gv.DeathBlowResistDebuffStack;

                    if (!BattleManager.GlobalDatabase.DeathResistTutorial)
                    {
                        BattleManager.GlobalDatabase.DeathResistTutorial = true;
                        BattleManager.TutorialEventToPlay = Event.EventTypes.TUTORIAL_DEATH_RESIST;
                    }
                }
            }

            // Death effects run for every unit that reaches 0 here. If they leave hit points above
            // 0, the unit does not die.
            TriggerDeathEffects();

            if (GetCurrentHitPoints() > 0)
            {
                dontDie = true;
            }

            if (!dontDie)
            {
                if (source != null)
                {
                    // Kill credit: the unit's first map tile goes into the attacker's executed
                    // targets. Soul drain restores mana only for killing a non-ally, and astral
                    // compass resets the cooldown of each listed skill the attacker actually has.
                    source.ExecutedTargets.Add(BattleMapTiles[0]);

                    SimplePassiveSkill soulDrain =
                        source.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SOUL_DRAIN);
                    if (soulDrain != null)
                    {
                        if (!BattleManager.AreAllies(source, this))
                        {
                            source.RestoreMana(soulDrain.Magnitude);
                        }
                    }

                    SimplePassiveSkill astralCompass =
                        source.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.ASTRAL_COMPASS);
                    if (astralCompass != null)
                    {
                        List<BaseSkill> resetSkill = new List<BaseSkill>(astralCompass.RelatedSkills.Value);
                        foreach (BaseSkill baseSkill in resetSkill)
                        {
                            ActiveSkill targetActiveSkill =
                                source.GetActiveSkill(baseSkill.ID);

                            if (targetActiveSkill != null)
                            {
                                targetActiveSkill.RunningCoolDown = 0;
                            }

                        }
                    }

                }


                // The pending death count goes up before the boss last-line check below, which can
                // still set dontDie.
                BattleManager.NumberOfDeathToExecute++;

                // When a non-allied adventurer kills a non-player unit or a boss, the kill is
                // recorded and morale is granted unless the unit forbids it. Inspiring also gives
                // every ally of the killer morale, and an achievements update is raised.
                if (character.GetCharacterType() ==
                    BaseCharacter.CharacterTypes.BASE_NONPLAYABLE_CHARACTER ||
                    character.GetCharacterType() == BaseCharacter.CharacterTypes.ENEMY_BOSS)
                {
                    BaseNonPlayableCharacter basef =
                        character as BaseNonPlayableCharacter;
                    if (source != null)
                    {
                        if (source.character.GetCharacterType() ==
                            BaseCharacter.CharacterTypes.ADVENTURER &&
                            !BattleManager.AreAllies(this, source))
                        {
                            Character heroCharacter = (source.character as Character);

                            heroCharacter.AddEnemySlain(basef);

                            if (!basef.NoMoraleGainOnDefeat)
                            {
                                source.RestoreMorale(UnityEngine.Random.Range(
                                    gv.AdventurerMoraleGainDefeatEnemy.MinValue,
                                    gv.AdventurerMoraleGainDefeatEnemy.MaxExclValue));

                                SimplePassiveSkill inspiring = heroCharacter
                                    .GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.INSPIRING);

                                if (inspiring != null)
                                {
                                    foreach (BattleCharacter bc in BattleManager.GetAllies(source))
                                    {
                                        bc.RestoreMorale(inspiring.Magnitude);
                                    }
                                }
                            }

                            this.EventManager.triggerEvent(Event.EventTypes.UPDATE_ACHIEVEMENTS,
                                new List<InfoObject>()
                                {
                                    new InfoObject() { infoObject = heroCharacter, InfoType = InfoObject.InfoTypes.CHARACTER1 }
                                });
                        }
                    }

                    // Losing a protection target changes the battle outcome, but only when the
                    // unit is not already flagged Dead.
                    if (!Dead && basef.ProtectionTarget)
                    {
                        BattleManager.ChangeBattleOutcome(BattleManagerV2.BattleOutcomes.PROTECT_TARGET_DIED);
                    }
                }
                else if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
                {
                    Character heroCharacter = (character as Character);

                    // Without a NON_LETHAL map effect, the adventurer's death is recorded, the
                    // items returned by OnDeath go into post-battle loot, and the dead-adventurer
                    // achievement is checked. With that effect, OnFled runs instead.
                    if (BattleManager.GetBattleMapEffect(BattleMapEffect.BattleMapEffectTypes.NON_LETHAL) == null)
                    {
                        // Death type: a non-player or boss killer gives KILLED_BY_ENEMY, any other
                        // source gives KILLED_BY_ALLY, and no source gives KILLED_BY_UNKNOWN.
                        Character.DeathInformations deathInfo = default(Character.DeathInformations);

                        deathInfo.DeathDay = GlobalDatabase.CurrentDay;
                        if (source != null)
                        {
                            deathInfo.Source = source.character.GetID();
                            if (source.character.GetCharacterType() ==
                                BaseCharacter.CharacterTypes.BASE_NONPLAYABLE_CHARACTER ||
                                source.character.GetCharacterType() ==
                                BaseCharacter.CharacterTypes.ENEMY_BOSS)
                            {
                                deathInfo.DeathType = Character.DeathInformations.DeathTypes.KILLED_BY_ENEMY;
                                deathInfo.Source = source.GetBaseCharacter().GetID();
                            }
                            else
                            {
                                deathInfo.DeathType = Character.DeathInformations.DeathTypes.KILLED_BY_ALLY;
                            }
                            deathInfo.Source = source.GetBaseCharacter().GetID();
                        }
                        else
                        {
                            deathInfo.DeathType = Character.DeathInformations.DeathTypes.KILLED_BY_UNKNOWN;
                        }
                        

                        foreach (var loot in heroCharacter.OnDeath(deathInfo))
                        {
                            // Each loot item becomes its own stack of count 1.
                            ItemStack itemStackToAdd =
                                ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                            itemStackToAdd.InitItemStack(loot, 1);
                            BattleManager.PostBattleLoot.Add(itemStackToAdd);
                        }

                        BattleManager.GlobalDatabase.SteamAchievementManager.CheckAchievementDirectly(
                            "DEAD_ADVENTURER_ACHIEVEMENT", true);
                    }
                    else
                    {
                        heroCharacter.OnFled();
                    }
                }

                // A boss with a death line not yet spoken stops the music, speaks the line and
                // survives this hit. DeadLineSpoken makes the next lethal hit go through.
                // DEMONLORDS_AVATAR also switches to animation set 1.
                if (!Dead)
                {
                    if (character.GetCharacterType() ==
                        BaseCharacter.CharacterTypes.ENEMY_BOSS)
                    {
                        EnemyBoss basef = (character as EnemyBoss);
                        if (!basef.DeadLineKey.IsEmpty && !DeadLineSpoken)
                        {
                            GlobalSoundManager.StopBGM(false);
                            SetCurrentLineToSpeak(
                                UtilityClass.GetLocalizedStringTextWithVariables(basef.DeadLineKey,
                                    basef.DeadLine));
                            dontDie = true;
                            DeadLineSpoken = true;

                            if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.DEMONLORDS_AVATAR) !=
                                null)
                            {
                                UpdateAnimationStrings(1);
                            }
                        }
                    }

                    // Arcane annihilator needs an arcane-tagged skill and overkill above its
                    // magnitude as a percentage of max hit points. With 100 max hit points and
                    // magnitude 20, overkill 30 arms the effect with ExcessDamage 15.
                    if (!dontDie)
                    {
                        if (source != null)
                        {
                            if (source.CurrentSkillToExecute != null)
                            {
                                if (source.CurrentSkillToExecute.GetSkillTags(source).Contains(
                                    BaseSkill.SkillKeywords.ARCANE))
                                {
                                    SimplePassiveSkill arcaneAnnihilator =
                                        source.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes
                                            .ARCANE_ANIHILATOR);

                                    if (arcaneAnnihilator != null)
                                    {
                                        if (overkill > GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) *
                                            (arcaneAnnihilator.Magnitude / 100f))
                                        {
                                            AnnihilationEffect.Active = true;
                                            AnnihilationEffect.ExcessDamage =
                                                UnityEngine.Mathf.RoundToInt(overkill * 0.5f);
                                            AnnihilationEffect.ParticleEffect =
                                                arcaneAnnihilator.GetFreeParticleEffect(
                                                    BattleManager.EffectsPool);
                                            AnnihilationEffect.TargetInformation =
                                                arcaneAnnihilator.RelatedTargetInformation;
                                            AnnihilationEffect.Source = source;
                                        }
                                    }
                                }
                            }
                        }

                        // Death is only triggered when neither the survival roll, the death
                        // effects nor the boss line saved the unit.
                        TriggerDeath();
                    }

                    // The camera always zooms on a fallen adventurer. For other units it zooms
                    // only on the last relevant enemy, the boss, or a protection target whose
                    // exact type is BaseNonPlayableCharacter, since that check leaves out derived
                    // types.
                    if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
                    {
                        BattleManager.ZoomInOnCharacter(this);
                        int aliveChars = 0;
                        foreach (BattleCharacter bc in BattleManager.GetAllies(this))
                        {
                            if (!bc.Dead)
                            {
                                aliveChars++;
                            }
                        }
                    }
                    else
                    {
                        if (!BattleManager.HasRelevantEnemiesLeft() || BattleManager.GetBoss() == this)
                        {
                            BattleManager.ZoomInOnCharacter(this);
                        }
                        else if (character.GetType() == typeof(BaseNonPlayableCharacter))
                        {
                            if ((character as BaseNonPlayableCharacter).ProtectionTarget)
                            {
                                BattleManager.ZoomInOnCharacter(this);
                            }
                        }
                    }
                }

                // Bloodbath works only while the killer is the acting character and its per-turn
                // count is below the passive's magnitude. With BLOODBATH2, a killer that can no
                // longer move gets its movement reset instead of an action point. Every branch
                // adds 1 to the count.
                if (source != null)
                {
                    SimplePassiveSkill bloodBath =
                        source.character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes
                            .BLOODBATH);
                    if (bloodBath != null)
                    {
                        if (source == BattleManager.GetCurrentActingCharacter())
                        {
                            if (source.BloodBathAPRecoveredThisTurn < bloodBath.Magnitude)
                            {
                                if (source.GetSimplePassiveSkill(
                                    SimplePassiveSkill.SimplePassiveTypes.BLOODBATH2) != null)
                                {
                                    if (!source.IsCanMove())
                                    {
                                        source.ResetMovement();
                                        source.BloodBathAPRecoveredThisTurn++;
                                    }
                                    else
                                    {
                                        source.IncreaseActionPool(1);
                                        source.BloodBathAPRecoveredThisTurn++;
                                    }
                                }
                                else
                                {
                                    source.IncreaseActionPool(1);
                                    source.BloodBathAPRecoveredThisTurn++;
                                }

                                source.PopupController.setUp(bloodBath.GetIcon(), bloodBath.GetName());
                            }
                        }
                    }

                    // Frenzy adds its status to the killer unless the damage stack read at the
                    // start already holds 10 or more. With 9 stacks it is added; with 10 it is
                    // not.
                    SimplePassiveSkill frenzy =
                        source.character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.FRENZY);
                    if (frenzy != null)
                    {
                        if (damageStack == null || damageStack.GetStackAmount(source) < 10)
                        {
                            source.PopupController.setUp(frenzy.GetIcon(), frenzy.GetName());
                            StatusEffect frenzyStatusEffect = Instantiate<StatusEffect>(gv.FrenzyStatusEffect);
                            frenzyStatusEffect.SetSource(source);
                            source.AddEffects(new List<StatusEffect>() { frenzyStatusEffect },
                                false, true);
                        }
                    }
                }
            }

            // This is set for every unit that reached 0 hit points here, including those that were
            // saved.
            AlreadyDiedOnce = true;
        }
        else
        {
            if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
            {
                Character heroCharacter = (character as Character);
                float currentHitpointPercentage = (float)GetCurrentHitPoints() /
                                                  (float)GetCurrentBattleStat(UtilityClass.BattleStats
                                                      .HITPOINTS);
                // The check needs the ratio to cross from above 25% to below it in this hit, for
                // example 30% down to 20%. The speech has a 33% chance. Morale loss is skipped
                // with the demonizeTrait trait or death-defying.
                if (originalHitpointPercentage > 0.25f && currentHitpointPercentage < 0.25f)
                {
                    //Low health speech
                    if (UtilityClass.RandomChance(33))
                    {
                        CurrentLineToSpeak = heroCharacter.GetARandomLine(
                            Personality.SpeechSitutations.LOW_HEALTH,
                            TextManager,
                            new List<VariableReplacer>()
                            {
                            });
                    }

                    if (demonizeTrait == null && deathDefying == null)
                    {
                        ReduceMoraleBase(UnityEngine.Random.Range(gv.BattleLowHealthMoraleLoss.MinValue,
                            gv.BattleLowHealthMoraleLoss.MaxExclValue));
                    }
                }

                // Any damage taken while below 50% costs morale. Together with the crossing check
                // above, a single hit from 30% to 20% can cost morale twice.
                if (demonizeTrait == null)
                {
                    if (currentHitpointPercentage < 0.5f)
                    {
                        if (totalDamage > 0)
                        {
                            ReduceMoraleBase(UnityEngine.Random.Range(gv.BattleLowHealthMoraleLoss.MinValue,
                                gv.BattleLowHealthMoraleLoss.MaxExclValue));
                        }
                    }
                }
            }
        }

        // The hooks below run for any unit not flagged dead, including one that took 0 damage.
        if (!IsDead())
        {
            if (GetCurrentHitPoints() > 0)
            {
                if (!EmergencyEscaped)
                {
                    SimplePassiveSkill emergencyEscape =
                        GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.EMERGENCY_ESCAPE);
                    // Emergency escape hides the unit once its rounded hit-point percentage falls
                    // below the magnitude, for example 19 of 100 against magnitude 20.
                    // EmergencyEscaped stops it from firing a second time.
                    if (emergencyEscape != null)
                    {
                        if (
                            UnityEngine.Mathf.RoundToInt((float)GetCurrentHitPoints() /
                                                         (float)GetCurrentBattleStat(UtilityClass.BattleStats
                                                             .HITPOINTS) * 100) < emergencyEscape.Magnitude)
                        {
                            StatusEffect hide = Instantiate<StatusEffect>(gv.HideStatusEffect);
                            hide.SetSource(this);
                            AddEffects(new List<StatusEffect>() { hide }, false, false);

                            ParticleEffectScript effectToPlay =
                                emergencyEscape.GetFreeParticleEffect(BattleManager.EffectsPool);

                            // The pooled particle effect is placed at this unit, matched to its
                            // scale, and only then activated.
                            effectToPlay.BattleManagerV2 = BattleManager;

                            effectToPlay.transform.position = transform.position;
                            effectToPlay.transform.localScale = transform.localScale;
                            effectToPlay.gameObject.SetActive(true);

                            EmergencyEscaped = true;
                        }
                    }
                }
            }

            TriggerStatusEffects(StatusEffectTrigger.TriggerTypes.ON_GETTING_DAMAGED_AFTER);

            if (source != null)
            {
                // The storm mark fires when the attacker is an ally of the mark's owner but not
                // the owner. It deals air damage of magnitude times stacks, for example 5 × 3 =
                // 15, from the owner. The mark is removed before that nested hit, so it cannot
                // fire again inside it.
                if (markOfTheStorm != null)
                {
                    if (!ignoreLifeSteal)
                    {
                        if (markOfTheStorm.GetSource() != source && BattleManager.AreAllies(markOfTheStorm.GetSource(), source))
                        {
                            Damage storm = new Damage();
                            storm.AirDamageBase = markOfTheStorm.Magnitude * markOfTheStorm.GetStackAmount();
                            RemoveStatusEffect(markOfTheStorm, true, true);

                            DamageCharacter(markOfTheStorm.GetSource(), storm, false, null, true, true, true, true, false, true);

                            PlayParticleEffect(UtilityClass.ParticleEffects.AIR_HIT, attackResult);
                        }
                    }
                }
            }

            SimplePassiveSkill wizardKing =
                GetSimplePassiveSkill(
                    SimplePassiveSkill.SimplePassiveTypes.WIZARD_KING);
            if (wizardKing != null)
            {
                // Wizard king starts its transformation from animation set 0 below 67% hit points,
                // and from set 1 below 34%.
                if ((CurrentAnimationSet == 0 &&
                     (float)GetCurrentHitPoints() / (float)GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) < 0.67f) ||
                    (CurrentAnimationSet == 1 &&
                     (float)GetCurrentHitPoints() / (float)GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) < 0.34f))
                {
                    StartCoroutine(PlayWizardKingTransformation(wizardKing));
                }
            }

            SimplePassiveSkill lightningWolf = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.LIGHTNING_WOLF);

            if (lightningWolf != null)
            {
                if ((float)GetCurrentHitPoints() / (float)GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) < 0.5f)
                {
                    // Magnitude works as a fired flag. The first drop below half adds the map
                    // effect, the related skills and the status, then sets it to 1 so this happens
                    // only once.
                    if (lightningWolf.Magnitude == 0)
                    {
                        lightningWolf.Magnitude = 1;

                        BattleManager.AddBattleMapEffect(lightningWolf.BattleMapEffect.GetNewInstance() as BattleMapEffect);

                        foreach (BaseSkill bs in lightningWolf.RelatedSkills.Value)
                        {
                            AddSkill(bs.GetNewInstance() as BaseSkill);
                        }

                        AddEffects(new List<StatusEffect>() {Instantiate<StatusEffect>(lightningWolf.RelatedStatusEffect)}, false, false);
                    }
                }
            }

        }
        
        // The damaged event carries the attacker (which may be null), the target, the post-shield
        // total and each damage part. It is raised for every hit that got past the no-damage exit,
        // including 0-damage hits.
        InfoObject userInfo = new InfoObject(InfoObject.InfoTypes.BATTLECHARACTER_USER, source);
        InfoObject targetInfo = new InfoObject(InfoObject.InfoTypes.BATTLECHARACTER_TARGET, this);
        List<InfoObject> infosToSend = new List<InfoObject>();
        infosToSend.Add(userInfo);
        infosToSend.Add(targetInfo);
        infosToSend.Add(new InfoObject() { InfoType = InfoObject.InfoTypes.TOTAL_DAMAGE, infoObjectInt = totalDamage });

        foreach (Damage d in damageList)
        {
            infosToSend.Add(new InfoObject(InfoObject.InfoTypes.DAMAGE, d));
        }

        this.EventManager.triggerEvent(Event.EventTypes.ON_CHARACTER_DAMAGED, infosToSend);

        // The hit animation runs as a coroutine on the battle manager.
        if (playHitAnimation)
        {
            BattleManager.StartCoroutine(PlayHitAnimation());
        }

        if (IsCharacterHero())
        {
            BattleManager.CurrentCharacterInfo.PublicUpdateUI();
        }

        // Floating bars are refreshed only while active in the hierarchy.
        if (FloatingBarsUI.gameObject.activeInHierarchy)
        {
            FloatingBarsUI.updateUI();
        }

        return totalDamage;
    }
}
