/*
 * Trait effect carrying equipment-style bonuses; its description lists only STATBUFF bonuses, one
 * per line.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "TraitStatBonusEffect", menuName = "Character/TraitStatBonusEffect")]
public class TraitStatBonusEffect : TraitEffect
{
    public List<EquipmentBonus> Bonuses;
    public override string GetDescription(TextManager textManager, BaseCharacter baseCharacter, BattleCharacter battleCharacter)
    {
        string bonusString = "";
        // Other bonus types are skipped, and an effect with no STATBUFF bonuses gives an empty
        // string; newlines go only between entries.
        foreach (EquipmentBonus equipmentBonus in Bonuses)
        {
            if (equipmentBonus.BonusType == EquipmentBonus.BonusTypes.STATBUFF)
            {
                if (bonusString != "")
                {
                    bonusString += "\n";
                }
                bonusString += equipmentBonus.GetDescription(textManager);
            }
        }

        return bonusString;
    }

    public override TraitEffectTypes GetTraitEffectType()
    {
        return TraitEffectTypes.STATBONUS_TRAITEFFECT;
    }
}
