/*
 * Applies a list of inner effects to the caster's own tiles, once for each target tile the caster
 * has recorded in ExecutedTargets. The inner effects receive the caster, attack result and potion
 * flag unchanged and decide what actually happens. This effect itself deals no damage, and its
 * caster-less and out-of-battle overloads do nothing. The description joins the inner descriptions
 * with the enumeration separator inside the execution text.
 */
using System.Collections.Generic;
using UnityEngine;
using static UtilityClass;
using static BattleCharacter;
using static StatusEffect;

[CreateAssetMenu(fileName = "New ExecutionEffect", menuName = "Effects/ExecutionEffect")]
public class ExecutionEffect : BaseEffect
{
    /// <summary>
    /// These effects are triggered on Caster.BattleMapTiles, not on the attack's targets.
    /// </summary>
    public BaseEffect[] BaseEffectsToApplyOnCaster;

    public override List<StatusEffect> GetContainingStatusEffects()
    {
        // Flattens every inner effect's status effects into one new list.
        List<StatusEffect> list = new List<StatusEffect>();

        foreach (BaseEffect baseEffect in BaseEffectsToApplyOnCaster)
        {
            list.AddRange(baseEffect.GetContainingStatusEffects());
        }

        return list;
    }

    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {

        string description = "";

        foreach (BaseEffect baseEffect in BaseEffectsToApplyOnCaster)
        {
            if (description != "")
            {
                description += GetEnumerationSeperator();
            }
            description += baseEffect.GetEffectDescription(baseCharacter, potion, textManager, activeSkill);
        }

        return textManager.GetTextByID("EXECUTION_EFFECT_DESCRIPTION", new List<VariableReplacer>() { new VariableReplacer("#EFFECTS", description) });
    }

    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        string description = "";

        foreach (BaseEffect baseEffect in BaseEffectsToApplyOnCaster)
        {
            if (description != "")
            {
                description += GetEnumerationSeperator();
            }
            description += baseEffect.GetEffectDescription(battleCharacter, potion, textManager, activeSkill);
        }

        return textManager.GetTextByID("EXECUTION_EFFECT_DESCRIPTION", new List<VariableReplacer>() { new VariableReplacer("#EFFECTS", description) });
    }

    public override EffectTypes GetEffectType()
    {
        return EffectTypes.DAMAGE;
    }

    public override int GetPossibleDamage(DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        return 0;
    }

    public override void HandleMultisizeTargets()
    {
        //Do Nothing
    }

    public override bool HasDamagingEffect(bool onlyAllyRelevant)
    {
        return false;
    }

    public override bool IsCritRelevant()
    {
        return false;
    }

    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, AttackResults attackResult = AttackResults.HIT, bool potion = false)
    {
        foreach (BattleMapTile targetMapTile in targets)
        {
            // The inner effects fire once per executed target tile, so two executed tiles in one
            // target list trigger every inner effect twice.
            if (Caster.ExecutedTargets.Contains(targetMapTile))
            {
                foreach (BaseEffect baseEffect in BaseEffectsToApplyOnCaster)
                {
                    baseEffect.TriggerEffect(Caster, Caster.BattleMapTiles, attackResult, potion);
                }
            }
        }
    }

    public override void TriggerEffect(List<BattleMapTile> targets, AttackResults attackResult = AttackResults.HIT, bool potion = false)
    {
        //Do Nothing
    }

    public override void TriggerEffect(Character character, bool potion)
    {
        //Do Nothing
    }
}
