/*
 * Abstract base for trait effects: the kind picks the color in a trait's effect list, and the type
 * identifies the concrete effect class.
 */
using UnityEngine;

public abstract class TraitEffect : ScriptableObject
{
    public enum TraitEffectKinds
    {
        NEUTRAL,POSITIVE,NEGATIVE
    }

    public enum TraitEffectTypes
    {
        SIMPLE_TRAITEFFECT,STATBONUS_TRAITEFFECT,CAMPINGACTION_BONUS_TRAITEFFECT, STATUSEFFECT_TRAITEFFECT
    }

    public TraitEffectKinds TraitEffectKind;

    public abstract string GetDescription(TextManager textManager,BaseCharacter baseCharacter,BattleCharacter battleCharacter);
    public abstract TraitEffectTypes GetTraitEffectType();
}
