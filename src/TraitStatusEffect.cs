/*
 * A trait effect that carries a status effect, takes its description from that status effect and
 * reports its type as STATUSEFFECT_TRAITEFFECT.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TraitStatusEffect", menuName = "Character/TraitStatusEffect")]
public class TraitStatusEffect : TraitEffect
{
    public StatusEffect StatusEffect;


    public override string GetDescription(TextManager textManager, BaseCharacter baseCharacter, BattleCharacter battleCharacter)
    {
        // Throws if no status effect is set on the asset.
        return StatusEffect.getStatusDescription(baseCharacter, battleCharacter, textManager);
    }

    public override TraitEffectTypes GetTraitEffectType()
    {
        return TraitEffectTypes.STATUSEFFECT_TRAITEFFECT;
    }

}
