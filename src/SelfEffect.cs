/*
 * Wraps another effect so that it applies to the caster alone. Descriptions put the
 * SELF_EFFECT_DESCRIPTION text in front of the wrapped effect's description. The caster-driven
 * trigger hands the wrapped effect a target list holding only the caster's first tile. Crit
 * relevance and contained status effects are taken from the wrapped effect. Damage queries report
 * none, and the quest-map and caster-less triggers do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New SelfEffect", menuName = "Effects/SelfEffect")]
public class SelfEffect : BaseEffect
{
    /// <summary>
    /// This must be assigned, because every delegating member dereferences it.
    /// </summary>
    public BaseEffect BaseEffect;

    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return textManager.GetTextByID("SELF_EFFECT_DESCRIPTION") + this.BaseEffect.GetEffectDescription(baseCharacter, potion, textManager, activeSkill);
    }

    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return textManager.GetTextByID("SELF_EFFECT_DESCRIPTION") + this.BaseEffect.GetEffectDescription(battleCharacter, potion, textManager, activeSkill);
    }

    public override UtilityClass.EffectTypes GetEffectType()
    {
        return UtilityClass.EffectTypes.SELF_EFFECT;
    }

    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        // Only the caster's first tile is passed. The caster must occupy at least one tile, or
        // indexing into BattleMapTiles fails.
        this.BaseEffect.TriggerEffect(Caster, new List<BattleMapTile>() { Caster.BattleMapTiles[0] }, attackResult, potion);
    }

    /// <summary>
    /// With no battle caster there is nothing to target, so this trigger has no effect.
    /// </summary>
    public override void TriggerEffect(Character character, bool potion)
    {
    }

    public override bool IsCritRelevant()
    {
        return this.BaseEffect.IsCritRelevant();
    }

    public override void HandleMultisizeTargets()
    {
    }

    /// <summary>
    /// Caster-less triggers are ignored, since the wrapped effect is aimed at the caster.
    /// </summary>
    public override void TriggerEffect(List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
    }

    public override List<StatusEffect> GetContainingStatusEffects()
    {
        return this.BaseEffect.GetContainingStatusEffects();
    }

    public override bool HasDamagingEffect(bool onlyAllyRelevant)
    {
        return false;
    }

    public override int GetPossibleDamage(UtilityClass.DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        return 0;
    }
}
