/*
 * Describes equipment whose affixes are rolled when an instance is made. GetNewInstance copies the
 * wrapped BaseEquipment and gives it a prefix, a suffix or both, picked by rarity weight. Item
 * type and equality are passed on to the wrapped equipment. The save and load methods do nothing,
 * and SaveData returns null.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New BaseEquipmentTemplate", menuName = "Items/BaseEquipmentTemplate")]
public class BaseEquipmentTemplate : BaseItem
{
    public BaseEquipment BaseEquipment;

    public List<EquipmentAffix> PossiblePrefixes;
    public List<EquipmentAffix> PossibleSurfixes;

    public bool Both;

    public override ItemTypes GetItemType()
    {
        return BaseEquipment.GetItemType();
    }

    public override bool IsEqual(BaseItem baseItem)
    {
        return BaseEquipment.IsEqual(baseItem);
    }

    public override BaseScriptableObject GetNewInstance()
    {
        BaseEquipment newEquipment = BaseEquipment.GetNewInstance() as BaseEquipment;
        EquipmentAffix newPrefix = null, newSurfix = null;
        // If Both is set, both affixes are rolled. Otherwise a prefix is rolled on a 50% chance or
        // when there are no suffixes, and a suffix is rolled only if no prefix resulted, including
        // when the prefix pick returned null.
        if (Both || UtilityClass.RandomChance(50) || PossibleSurfixes == null || PossibleSurfixes.Count == 0)
        {
            newPrefix = GetAnAffix(PossiblePrefixes);
        }

        if (Both || newPrefix == null)
        {
            newSurfix = GetAnAffix(PossibleSurfixes);
        }
        newEquipment.Surfix = newSurfix;
        newEquipment.Prefix = newPrefix;
        return newEquipment;
    }

    /// <summary>
    /// This picks by weight. Weights are summed, a target is drawn from 0 to that sum, and the walk
    /// stops at the affix whose cumulative range holds the target. With weights 1 and 3, a target
    /// of 0.5 picks the first and 2.0 picks the second. An empty list returns null.
    /// </summary>
    private EquipmentAffix GetAnAffix(List<EquipmentAffix> equipmentAffixes)
    {
        float affixWeightSum = 0;
        foreach (EquipmentAffix equipmentAffix in equipmentAffixes)
        {
            affixWeightSum += equipmentAffix.RarityWeight;
        }

        float rarityWeightTarget = Random.Range(0, affixWeightSum);

        float currentWeightSum = 0;
        foreach (EquipmentAffix equipmentAffix in equipmentAffixes)
        {
            if (rarityWeightTarget >= currentWeightSum && rarityWeightTarget < (currentWeightSum + equipmentAffix.RarityWeight))
            {
                return equipmentAffix;
            }
            currentWeightSum += equipmentAffix.RarityWeight;
        }
        return null;
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {

    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {

    }

    public override SaveDataType SaveData()
    {
        return null;
    }

    public override int GetMaxItemStackAmount()
    {
        return 1;
    }
}
