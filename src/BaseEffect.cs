/*
 * Abstract ScriptableObject base for effects. Subclasses provide battle triggers with or without a
 * caster, a trigger on a Character, descriptions for base and battle characters, and queries about
 * damage, crits and contained status effects. Only two members have defaults.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

public abstract class BaseEffect : ScriptableObject
{
    public abstract bool HasDamagingEffect(bool onlyAllyRelevant);

    public abstract void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false);

    /// <summary>
    /// By default secondaryTargets is ignored, and the call goes to the caster overload with the
    /// main targets only.
    /// </summary>
    public virtual void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, List<BattleMapTile> secondaryTargets, BattleCharacter.AttackResults attackResult, bool potion = false)
    {
        TriggerEffect(Caster, targets, attackResult, potion);
    }

    public abstract void TriggerEffect(List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false);

    public abstract void TriggerEffect(Character character, bool potion);

    public abstract UtilityClass.EffectTypes GetEffectType();

    public abstract string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null);

    public abstract string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null);

    public abstract bool IsCritRelevant();

    public abstract void HandleMultisizeTargets();

    public abstract List<StatusEffect> GetContainingStatusEffects();

    public abstract int GetPossibleDamage(UtilityClass.DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null);

    /// <summary>
    /// Does nothing by default. An effect that pools scene objects overrides it to create them
    /// under the given transform.
    /// </summary>
    public virtual void InstantiateItemPool(Transform transform)
    {
    }
}
