/*
 * Trait effect that grants BonusCampingAction; it has no description text, so it adds only an
 * empty entry to a trait's effect listing.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TraitBonusCampingAction", menuName = "Character/TraitBonusCampingAction")]
public class TraitBonusCampingAction : TraitEffect
{
    public CampingAction BonusCampingAction;

    public override string GetDescription(TextManager textManager, BaseCharacter baseCharacter, BattleCharacter battleCharacter)
    {
        return "";
    }

    public override TraitEffectTypes GetTraitEffectType()
    {
        return TraitEffectTypes.CAMPINGACTION_BONUS_TRAITEFFECT;
    }
}
