/*
 * Applies a configured list of status effects to the characters on target tiles, either in battle
 * or as a quest-map effect on a Character. Each status effect acts as a template. Every trigger
 * clones it with Instantiate, sets the clone's source and duration, and hands the clones to the
 * character, so the asset's own entries are left as they are. A duration grows by the target's
 * POTION_SAVANT magnitude when the effect comes from a potion. It grows by two instead when an
 * arcane or divine skill runs while the caster has METAMAGIC_EXTEND. The description joins each
 * status effect's own text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static UtilityClass;
using static BaseSkill;
using static BattleCharacter;

[CreateAssetMenu(fileName = "New DebuffEffect", menuName = "Effects/DebuffEffect")]
public class DebuffEffect : BaseEffect
{
    /// <summary>
    /// Templates only: the trigger methods clone each entry per target and never apply these
    /// instances themselves.
    /// </summary>
    public List<StatusEffect> StatusEffects;
    /// <summary>
    /// Passed inverted as the second argument of AddEffects, so the default false passes true.
    /// </summary>
    public bool NonHostile;

    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetDescription(baseCharacter, null, textManager);
    }

    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetDescription(null, battleCharacter, textManager);
    }

    /// <summary>
    /// The overrides above pass exactly one of the two characters as non-null. Empty texts are
    /// skipped and the rest are joined with newlines, so A, empty, B gives "A\nB" with no blank
    /// line. An empty StatusEffects list gives "".
    /// </summary>
    public string GetDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        string totalDescription = "";

        foreach (StatusEffect statusEffect in StatusEffects)
        {
            
            string output = statusEffect.getStatusDescription(baseCharacter, battleCharacter, textManager);
            if (output != "")
            {
                if (totalDescription != "")
                {
                    totalDescription += "\n";
                }
                totalDescription += output;
            }
            
        }
        return totalDescription;
    }

    public override EffectTypes GetEffectType()
    {
        return EffectTypes.DEBUFF;
    }

    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, AttackResults attackResult = AttackResults.HIT, bool potion = false)
    {
        List<BattleCharacter> usedTargets = new List<BattleCharacter>();

        // This is looked up only for arcane or divine skills not used as a potion, and stays null
        // otherwise. So the extend bonus and the potion bonus can never stack on the same trigger.
        SimpleStatusEffect extendedEffect = null;
        if (Caster.CurrentSkillToExecute != null)
        {
            if (Caster.CurrentSkillToExecute.ActiveSkillType == ActiveSkillTypes.ARCANE || Caster.CurrentSkillToExecute.ActiveSkillType == ActiveSkillTypes.DIVINE)
            {
                if (!potion)
                {
                    extendedEffect = Caster.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.METAMAGIC_EXTEND);
                }
            }
        }

        foreach (BattleMapTile mapTile in targets)
        {
            List<StatusEffect> statusEffectsThisChar = new List<StatusEffect>();

            // This is read from the receiving character, not the caster, and only for potions.
            SimplePassiveSkill potionSavant = null;
            if (potion)
            {
                if (mapTile.GetBattleCharacter() != null)
                {
                    potionSavant = mapTile.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.POTION_SAVANT);
                }
            }

            foreach (StatusEffect statusEffect in StatusEffects)
            {
                
                // The clone keeps the source and duration changes from writing back into the
                // shared asset.
                StatusEffect newStatusEffect = Instantiate(statusEffect);

                newStatusEffect.SetSource(Caster);
                int newDuration = newStatusEffect.GetDuration();

                if (potionSavant != null)
                {
                    newDuration += potionSavant.Magnitude;
                }

                // Example: a 3-turn template under extend becomes 5. From a potion with savant
                // magnitude 1 it becomes 4 instead.
                if (extendedEffect != null)
                {
                    newDuration += 2;
                }

                newStatusEffect.SetDuration(newDuration);

                statusEffectsThisChar.Add(newStatusEffect);
                
            }

            if (mapTile.GetBattleCharacter() != null)
            {
                // A character reached through several tiles receives the effects once. The clones
                // built for its later tiles are discarded.
                if (!usedTargets.Contains(mapTile.GetBattleCharacter()))
                {
                    usedTargets.Add(mapTile.GetBattleCharacter());
                    mapTile.GetBattleCharacter().AddEffects(statusEffectsThisChar, !NonHostile, false);
                }
            }

        }

        // The achievement counter grows by the number of target tiles, counting empty and repeated
        // tiles, not by distinct characters affected.
        if (Caster.IsCharacterHero())
        {
            Character character = Caster.GetBaseCharacter() as Character;
            character.DebuffAmount += targets.Count;
            Caster.BattleManager.EventManager.triggerEvent(Event.EventTypes.UPDATE_ACHIEVEMENTS, 
                new List<InfoObject>() { new InfoObject() { infoObject = character, InfoType = InfoObject.InfoTypes.CHARACTER1 } });
        }

        // The extend effect is queued for removal at the next end of turn so it is used up. The
        // Contains check keeps it from being added to that list twice.
        if (extendedEffect != null)
        {
            if (!Caster.StatusEffectsToRemoveOnAnyEndTurn.Contains(extendedEffect))
            {
                Caster.StatusEffectsToRemoveOnAnyEndTurn.Add(extendedEffect);
            }
        }
    }

    /// <summary>
    /// Out-of-battle variant. It wraps the clones in one QuestMapStatusEffect lasting one ENCOUNTER
    /// and uses the first template's sprite, so StatusEffects must not be empty here.
    /// </summary>
    public override void TriggerEffect(Character character, bool potion)
    {
        List<StatusEffect> statusEffectsThisChar = new List<StatusEffect>();

        SimplePassiveSkill potionSavant = null;
        if (potion)
        {
            potionSavant = character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.POTION_SAVANT);
        }

        foreach (StatusEffect statusEffect in StatusEffects)
        {
            StatusEffect newStatusEffect = Instantiate(statusEffect);

            if (potionSavant != null)
            {
                newStatusEffect.SetDuration(newStatusEffect.GetDuration() + potionSavant.Magnitude);
            }

            statusEffectsThisChar.Add(Instantiate(newStatusEffect));

        }

        QuestMapStatusEffect questMapStatusEffect =
            new QuestMapStatusEffect(QuestMapStatusEffect.DurationTypes.ENCOUNTER, 1, StatusEffects[0].Sprite, statusEffectsThisChar);

        character.AddQuestMapStatusEffect(questMapStatusEffect);
    }

    public override bool IsCritRelevant()
    {
        return false;
    }

    public override void HandleMultisizeTargets()
    {
        //DO NOTHING
    }

    /// <summary>
    /// Caster-less variant. It uses the same per-target cloning and potion-savant bonus, but sets
    /// no source, applies no metamagic extend and does no achievement tracking.
    /// </summary>
    public override void TriggerEffect(List<BattleMapTile> targets, AttackResults attackResult = AttackResults.HIT, bool potion = false)
    {
        List<BattleCharacter> usedBattleCharacters = new List<BattleCharacter>();

        foreach (BattleMapTile target in targets)
        {
            SimplePassiveSkill potionSavant = null;
            if (potion)
            {
                if (target.GetBattleCharacter() != null)
                {
                    potionSavant = target.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.POTION_SAVANT);
                }
            }

            List<StatusEffect> effectsThisMapTile = new List<StatusEffect>();

            foreach (StatusEffect statusEffect in StatusEffects)
            {
                StatusEffect newStatusEffect = Instantiate(statusEffect);

                if (potionSavant != null)
                {
                    newStatusEffect.SetDuration(newStatusEffect.GetDuration() + potionSavant.Magnitude);
                }

                effectsThisMapTile.Add(newStatusEffect);
            }

            if (target.GetBattleCharacter() != null)
            {
                if (!usedBattleCharacters.Contains(target.GetBattleCharacter()))
                {
                    usedBattleCharacters.Add(target.GetBattleCharacter());
                    target.GetBattleCharacter().AddEffects(effectsThisMapTile, !NonHostile, false);
                }
            }
        }
    }

    /// <summary>
    /// Returns the template list itself, not clones.
    /// </summary>
    public override List<StatusEffect> GetContainingStatusEffects()
    {
        return StatusEffects;
    }

    public override bool HasDamagingEffect(bool onlyAllyRelevant)
    {
        return false;
    }

    public override int GetPossibleDamage(DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        return 0;
    }
}
