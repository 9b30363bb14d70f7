/*
 * Restores hitpoints to the targets of a skill or potion, or turns the restoration into holy
 * damage against undead and, with the masterOfLifeAndDeath passive, against non-allies. The caster
 * version scans the caster's simple passives once, then handles each character on the target tiles
 * once. For each, it computes the amount with UtilityClass.CalculateRestoration and chooses damage
 * or healing; a heal adds passive bonuses plus hero bookkeeping (healed totals, relationships,
 * morale). It ends with a single achievements update. A caster-less version heals every target
 * with no passives, and a character version heals outside battle. GetDescription and
 * GetPossibleDamage compute the same amount for text and previews, and GetPossibleDamage returns
 * heals as negative numbers.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New RestoreEffect", menuName = "Effects/RestoreEffect")]
public class RestoreEffect : BaseEffect
{
    /// <summary>
    /// Base, scaled and relative parts of the restored amount; Variance sets the spread that
    /// GetDescription shows as a range.
    /// </summary>
    public Restoration Restoration;
    /// <summary>
    /// When true, undead are healed like everyone else instead of taking holy damage.
    /// </summary>
    public bool IgnoreUndead;

    /// <summary>
    /// Caster is dereferenced at once, so this overload needs a real caster; the caster-less
    /// overload covers the other case.
    /// </summary>
    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        // Set only for hero casters; it gates healed totals, relationship changes, morale and the
        // achievements event.
        Character casterCharacter = null;

        if (Caster.IsCharacterHero())
        {
            casterCharacter = (Character)Caster.GetBaseCharacter();
        }

        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        SimplePassiveSkill improvedHealing = null;
        SimplePassiveSkill improvedHealing2 = null;
        SimplePassiveSkill protectiveLight = null;
        SimplePassiveSkill bondedCasting = null;
        SimplePassiveSkill masterOfLifeAndDeath = null;
        SimplePassiveSkill gentleHealing = null;

        // Passives anrufen
        foreach (PassiveSkill passiveSkill in Caster.GetPassiveSkills())
        {
            // For each passive type, the last matching skill found is kept; only its presence and
            // its Magnitude are used below.
            if (passiveSkill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE)
            {
                SimplePassiveSkill simpleSkill = passiveSkill as SimplePassiveSkill;

                switch (simpleSkill.SimplePassiveType)
                {
                    case SimplePassiveSkill.SimplePassiveTypes.IMPROVED_HEALING:
                        improvedHealing = simpleSkill;
                        break;
                    case SimplePassiveSkill.SimplePassiveTypes.IMPROVED_HEALING2:
                        improvedHealing2 = simpleSkill;
                        break;
                    case SimplePassiveSkill.SimplePassiveTypes.PROTECTIVE_LIGHT:
                        protectiveLight = simpleSkill;
                        break;
                    case SimplePassiveSkill.SimplePassiveTypes.BONDED_CASTING:
                        bondedCasting = simpleSkill;
                        break;
                    case SimplePassiveSkill.SimplePassiveTypes.MASTER_OF_LIFE_AND_DEATH:
                        masterOfLifeAndDeath = simpleSkill;
                        break;
                    case SimplePassiveSkill.SimplePassiveTypes.GENTLE_HEALING:
                        gentleHealing = simpleSkill;
                        break;
                }
            }
        }

        // Passives anrufen ende

        List<BattleCharacter> alreadyProcessedBattleCharacters = new List<BattleCharacter>();

        foreach (BattleMapTile battleMapTile in targets)
        {
            if (battleMapTile.GetBattleCharacter() != null && !alreadyProcessedBattleCharacters.Contains(battleMapTile.GetBattleCharacter()))
            {
                alreadyProcessedBattleCharacters.Add(battleMapTile.GetBattleCharacter());
                Character TargetedCharacter = null;

                if (battleMapTile.GetBattleCharacter().GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
                {
                    TargetedCharacter = (Character)battleMapTile.GetBattleCharacter().GetBaseCharacter();
                }

                bool wounded = false;
                // Measured before healing, so the wounded bonuses depend on health before this
                // restore. For example, 49 of 100 hitpoints gives 0.49 and counts as wounded,
                // while 50 of 100 does not.
                if ((float)battleMapTile.GetBattleCharacter().GetCurrentHitPoints() / battleMapTile.GetBattleCharacter().GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) < 0.5f)
                {
                    wounded = true;
                }

                float HealMultiplier = 1f;
                // Potions ignore the caster's heal multiplier and always use 1.
                if (!potion)
                {
                    HealMultiplier = Caster.GetCurrentHealMultiplier(battleMapTile.GetBattleCharacter());
                }

                int Health = UtilityClass.CalculateRestoration(Caster.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE), Restoration, battleMapTile.GetBattleCharacter().GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS), HealMultiplier, UtilityClass.DamageVariances.RANDOM);

                // Damage replaces healing when the target is undead and IgnoreUndead is false, or
                // when masterOfLifeAndDeath is present and the target is not an ally. Undead take
                // the full amount; living non-allies take it scaled by Magnitude percent. For
                // example, Health 40 with Magnitude 50 gives RoundToInt(40 × 0.5) = 20 holy
                // damage.
                if ((!IgnoreUndead && battleMapTile.GetBattleCharacter().GetBaseCharacter().HasTag(BaseCharacter.Tags.UNDEAD)) || (masterOfLifeAndDeath != null && !Caster.BattleManager.AreAllies(battleMapTile.GetBattleCharacter(), Caster)))
                {
                    Damage restoreAsDamage = ScriptableObject.CreateInstance("Damage") as Damage;

                    float dmgMultiplier = 1f;

                    if (!battleMapTile.GetBattleCharacter().GetBaseCharacter().HasTag(BaseCharacter.Tags.UNDEAD) && masterOfLifeAndDeath != null)
                    {
                        dmgMultiplier = masterOfLifeAndDeath.Magnitude / 100f;
                    }
                    restoreAsDamage.HolyDamageBase = Mathf.RoundToInt(Health * dmgMultiplier);

                    // The attack result is forwarded only as whether it was a glancing blow.
                    battleMapTile.GetBattleCharacter().DamageCharacter(Caster, restoreAsDamage, false, null, true, false, false, true, (attackResult == BattleCharacter.AttackResults.GLANCING_BLOW), false);
                }
                else
                {
                    battleMapTile.GetBattleCharacter().healCharacter(Health);

                    // With improvedHealing, the healed target also loses its bleeding
                    // damage-over-time status.
                    if (improvedHealing != null)
                    {
                        battleMapTile.GetBattleCharacter().RemoveStatusEffect(battleMapTile.GetBattleCharacter().GetStatusEffectDot(StatusEffectDot.DotTypes.BLEEDING), false, false);
                    }

                    // With improvedHealing2, targets other than the caster get mana worth 20% of
                    // the heal; for example, Health 37 gives RoundToInt(7.4) = 7.
                    if (improvedHealing2 != null && battleMapTile.GetBattleCharacter() != Caster)
                    {
                        battleMapTile.GetBattleCharacter().RestoreMana(Mathf.RoundToInt(Health * 0.2f));
                    }

                    // protectiveLight needs the caster to have mana left. A target without a
                    // shield first receives a new barrier status from the global table, sourced to
                    // the caster. The shield is then raised to Magnitude percent of the heal but
                    // never lowered; for example, Magnitude 25 and Health 40 give 10, so an
                    // existing shield of 12 is left unchanged.
                    if (protectiveLight != null && Caster.GetCurrentMana() > 0)
                    {
                        if (battleMapTile.GetBattleCharacter().CurrentShield <= 0)
                        {
                            StatusEffect barrierEffect = GameObject.Instantiate(globalVariableTable.BarrierStatusEffect);
                            barrierEffect.SetSource(Caster);
                            battleMapTile.GetBattleCharacter().AddEffects(new List<StatusEffect>() { barrierEffect }, false, false);
                        }

                        int shieldHealth = Mathf.RoundToInt(((protectiveLight.Magnitude / 100f) * Health));
                        if (battleMapTile.GetBattleCharacter().CurrentShield < shieldHealth)
                        {
                            battleMapTile.GetBattleCharacter().CurrentShield = shieldHealth;
                        }
                    }

                    // bondedCasting needs targets to hold exactly one tile (tiles are counted, not
                    // characters) and the target to be someone else. The caster then heals
                    // Magnitude percent of the amount, rounded down: Magnitude 30 and Health 45
                    // give FloorToInt(13.5) = 13.
                    if (bondedCasting != null && targets.Count == 1)
                    {
                        if (battleMapTile.GetBattleCharacter() != Caster)
                        {
                            Caster.healCharacter(Mathf.FloorToInt(Health * (bondedCasting.Magnitude * 0.01f)));
                        }
                    }

                    if (casterCharacter != null)
                    {
                        // Adds the computed amount Health, as rolled before healCharacter applies
                        // it.
                        casterCharacter.AmountHealed += Health;

                        // The relationship change needs an adventurer target below half health who
                        // is not the caster; the floating bars of both characters show it.
                        if (TargetedCharacter != null && wounded && TargetedCharacter != casterCharacter)
                        {
                            RelationShipChange relationShipChange = UtilityClass.GetOrCreateRelationship(casterCharacter, TargetedCharacter, Caster.BattleManager.GlobalDatabase).AddRelationshipChange(globalVariableTable.ComboRelationshipChange, Caster.BattleManager.EventManager);

                            Caster.FloatingBarsUI.OnRelationshipChange(relationShipChange);
                            battleMapTile.GetBattleCharacter().FloatingBarsUI.OnRelationshipChange(relationShipChange);
                        }

                        // Unity's integer Random.Range excludes its upper bound, so the caster
                        // gains 1 or 2 morale.
                        if (wounded)
                        {
                            // Moral verändern (wenn verletzt wird)
                            Caster.RestoreMorale(Random.Range(1, 3));
                        }

                        if (TargetedCharacter != null)
                        {
                            // gentleHealing gives adventurer targets morale equal to its
                            // Magnitude, whether or not they were wounded.
                            if (gentleHealing != null)
                            {
                                battleMapTile.GetBattleCharacter().RestoreMoraleFinalAmount(gentleHealing.Magnitude);
                            }
                        }
                    }
                }
            }
        }

        // Sent once after every target is handled, so achievements see the final AmountHealed.
        if (casterCharacter != null)
        {
            Caster.BattleManager.EventManager.triggerEvent(Event.EventTypes.UPDATE_ACHIEVEMENTS, new List<InfoObject>() { new InfoObject() { infoObject = casterCharacter, InfoType = InfoObject.InfoTypes.CHARACTER1 } });
        }
    }

    /// <summary>
    /// Outside battle, the character heals itself using its own magical damage and hitpoints;
    /// potions use a multiplier of 1.
    /// </summary>
    public override void TriggerEffect(Character character, bool potion)
    {
        float HealMultiplier = 1f;
        if (!potion)
        {
            HealMultiplier = character.GetHealMultiplier(character);
        }
        int Health = UtilityClass.CalculateRestoration(character.GetBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE), Restoration, character.getHitpoints(), HealMultiplier, UtilityClass.DamageVariances.RANDOM);
        character.HealCharacter(Health, character.GetBattleStat(UtilityClass.BattleStats.HITPOINTS));
    }

    public override UtilityClass.EffectTypes GetEffectType()
    {
        return UtilityClass.EffectTypes.RESTORE;
    }

    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetDescription(baseCharacter, null, potion, textManager);
    }

    /// <summary>
    /// Builds the tooltip. baseCharacter wins over battleCharacter; with neither, magic is 0, the
    /// multiplier is 1 and the pool is 0. Potions reset the multiplier to 1. The amount is shown as
    /// a LOWEST-HIGHEST range, or as one number when the two calculations agree.
    /// </summary>
    public string GetDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, bool potion, TextManager textManager)
    {
        string RestoreTypeText = textManager.GetTextByID("HITPOINTS");

        string baseText = textManager.GetTextByID("BASE");
        string magicalText = textManager.GetTextByID("MAGICAL_ATTACK_BONUS");

        int magicStat;
        float healBonus;
        int healPool = 0;

        if (baseCharacter != null)
        {
            magicStat = baseCharacter.GetBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE);
            healBonus = baseCharacter.GetHealMultiplier(null);
            healPool = baseCharacter.getHitpoints();
        }
        else if (battleCharacter != null)
        {
            magicStat = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE);
            healBonus = battleCharacter.GetCurrentHealMultiplier(null);
            healPool = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS);
        }
        else
        {
            magicStat = 0;
            healBonus = 1;
        }

        if (potion)
        {
            healBonus = 1f;
        }

        int amountLowest = UtilityClass.CalculateRestoration(magicStat, Restoration, healPool, healBonus, UtilityClass.DamageVariances.LOWEST);
        int amountHighest = UtilityClass.CalculateRestoration(magicStat, Restoration, healPool, healBonus, UtilityClass.DamageVariances.HIGHEST);

        string amountText = "";
        string compositionText = "";

        if (amountLowest != amountHighest)
        {
            amountText = amountLowest.ToString() + "-" + amountHighest.ToString();
        }
        else
        {
            amountText = amountLowest.ToString();
        }


        // For example, ScaleValue 30 with Variance 10 reads "20%-40%" followed by the magical
        // attack label.
        if (Restoration.ScaleValue > 0)
        {
            if (Restoration.Variance > 0)
            {
                compositionText = (Restoration.ScaleValue - Restoration.Variance).ToString() + "%-" + (Restoration.ScaleValue + Restoration.Variance).ToString() + "% " + magicalText;
            }
            else
            {
                compositionText = Restoration.ScaleValue.ToString() + "% " + magicalText;
            }
        }

        if (Restoration.BaseValue > 0)
        {
            if (compositionText != "")
            {
                compositionText += " + ";
            }

            // The base part spreads by Variance percent: BaseValue 50 with Variance 10 gives
            // RoundToInt(45) and RoundToInt(55), shown as "45-55".
            if (Restoration.Variance > 0)
            {
                int value1 = Mathf.RoundToInt(Restoration.BaseValue * ((100 - Restoration.Variance) / 100f));
                int value2 = Mathf.RoundToInt(Restoration.BaseValue * ((100 + Restoration.Variance) / 100f));

                compositionText += value1.ToString() + "-" + value2.ToString() + " " + baseText;
            }
            else
            {
                compositionText += Restoration.BaseValue.ToString() + " " + baseText;
            }
        }

        if (Restoration.RelativeValue > 0)
        {
            if (compositionText != "")
            {
                compositionText += " + ";
            }

            // The relative part is shown as a bare percentage and a space, with no label of its
            // own.
            compositionText += Restoration.RelativeValue.ToString() + "% ";
        }

        // The replacer keys here carry no leading '#', unlike those in RegenerationEffect.
        return textManager.GetTextByID("RESTORE_EFFECT_TEXT",
        new List<VariableReplacer>()
        {
            new VariableReplacer("COMPOSITION", compositionText),
            new VariableReplacer("RESTORETYPE", RestoreTypeText),
            new VariableReplacer("AMOUNT", "(<color=green>" + amountText + "</color>)"),
            new VariableReplacer("UPPERAMOUNT", amountHighest.ToString())
        });
    }

    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetDescription(null, battleCharacter, potion, textManager);
    }

    public override bool IsCritRelevant()
    {
        return false;
    }

    public override void HandleMultisizeTargets()
    {
    }

    /// <summary>
    /// Caster-less restore: it passes magical damage 0 and multiplier 1, with no undead check and
    /// no passives, so every character on the tiles is healed once.
    /// </summary>
    public override void TriggerEffect(List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        List<BattleCharacter> alreadyProcessedBattleCharacters = new List<BattleCharacter>();

        foreach (BattleMapTile battleMapTile in targets)
        {
            if (battleMapTile.GetBattleCharacter() != null && !alreadyProcessedBattleCharacters.Contains(battleMapTile.GetBattleCharacter()))
            {
                alreadyProcessedBattleCharacters.Add(battleMapTile.GetBattleCharacter());
                int Health = UtilityClass.CalculateRestoration(0, Restoration, battleMapTile.GetBattleCharacter().GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS), 1, UtilityClass.DamageVariances.RANDOM);
                battleMapTile.GetBattleCharacter().healCharacter(Health);
            }
        }
    }

    public override List<StatusEffect> GetContainingStatusEffects()
    {
        return new List<StatusEffect>();
    }

    public override bool HasDamagingEffect(bool onlyAllyRelevant)
    {
        return false;
    }

    public override int GetPossibleDamage(UtilityClass.DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        // This is no damage effect, it is a restore effect..
        float multiplier = 1f;

        // The heal multiplier only applies when a skill is given; otherwise the preview uses 1.
        if (activeSkill != null)
        {
            multiplier = attacker.GetCurrentHealMultiplier(target);
        }

        int health = UtilityClass.CalculateRestoration(attacker.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE), Restoration, target.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS), multiplier, damageVariance);

        // Looked up directly on the attacker instead of scanning its passives as TriggerEffect
        // does.
        SimplePassiveSkill masterOfLifeAndDeath = attacker.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.MASTER_OF_LIFE_AND_DEATH);

        // As in TriggerEffect, undead are only damaged when IgnoreUndead is not set.
        if ((!IgnoreUndead && target.GetBaseCharacter().HasTag(BaseCharacter.Tags.UNDEAD)) || (masterOfLifeAndDeath != null && !attacker.BattleManager.AreAllies(attacker, target)))
        {
            Damage restoreAsDamage = ScriptableObject.CreateInstance("Damage") as Damage;

            float dmgMultiplier = 1f;

            if (!target.GetBaseCharacter().HasTag(BaseCharacter.Tags.UNDEAD) && masterOfLifeAndDeath != null)
            {
                dmgMultiplier = masterOfLifeAndDeath.Magnitude / 100f;
            }
            restoreAsDamage.HolyDamageBase = Mathf.RoundToInt(health * dmgMultiplier);

            bool criticalHit = false;
            // Damage previews go through the regular damage calculation with the skill's damage
            // multiplier; the crit flag it sets is not used.
            return UtilityClass.calculateDamage(attacker, target, new List<Damage>() { restoreAsDamage }, 1, UtilityClass.GetDamageMultiplier(attacker, target, activeSkill), ref criticalHit, damageVariance);
        }

        // Heals are returned as negative damage, so a 30-point heal gives -30 and callers can tell
        // the two cases apart by sign.
        return -health;
    }
}
