/*
 * Asset pairing a base item with a weight. The nested struct adds a minimum amount for use in
 * weighted loot lists.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "New ItemWeight", menuName = "Items/ItemWeights")]
public class ItemWeight : ScriptableObject
{
    public BaseItem BaseItem; 
    public int Weight;

    [Serializable]
    public struct ItemWeightStruct {
        public BaseItem BaseItem;
        public int Weight;
        public int MinAmount;
    }
}
