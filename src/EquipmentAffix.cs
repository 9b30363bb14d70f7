/*
 * Affix definition asset holding its tier, prefix flag, localized text, equipment bonuses and a
 * rarity weight. GetNewInstance returns a clone made with Instantiate.
 */
using UnityEngine;
using System.Collections.Generic;
using static UtilityClass;
using UnityEngine.Localization;
[CreateAssetMenu(fileName = "New EquipmentAffix", menuName = "Items/EquipmentAffix")]
public class EquipmentAffix : BaseScriptableObject
{
    public Tiers Tier;
    public bool Prefix;
    public LocalizedString AffixTextKey;
    public GameText.GameTextStruct AffixText;
    public List<EquipmentBonus> EquipmentBonus;
    public float RarityWeight;

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }
}
