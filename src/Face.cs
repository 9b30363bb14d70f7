/*
 * Face appearance asset with a battle prefab, portrait images, a gender state and a base weight
 * that trait weights add to.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New Face", menuName = "Appearance/Face")]
public class Face : BaseScriptableObject
{
    public string Name;

    [SerializeField] public GameObject BattlePrefab;

    [SerializeField] public Hair.HairGenderStates GenderState;

    [SerializeField] public List<Sprite> MaleFaceImages, FemaleFaceImage;

    [SerializeField] public List<TraitWeight> TraitWeights = new List<TraitWeight>();

    [SerializeField] public float BaseWeight;

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }

    /// <summary>
    /// Adds each trait's weight to BaseWeight, for example base 1 with matching weights 0.5 and 2
    /// gives 3.5; a trait with no entry adds 0, since the default struct has weight 0.
    /// </summary>
    public float GetTotalWeight(List<Trait> traits)
    {
        float totalWeight = BaseWeight;

        foreach (Trait trait in traits)
        {
            TraitWeight traitWeight = TraitWeights.FirstOrDefault(t => t.Trait.ID == trait.ID);
            totalWeight += traitWeight.Weight;
        }

        return totalWeight;
    }

    /// <summary>
    /// Editor-time check that logs an error when the battle prefab is unset.
    /// </summary>
    private void OnValidate()
    {
        if (BattlePrefab == null)
        {
            Debug.LogError(name + ": Prefab is missing");
        }
    }

    [System.Serializable]
    public struct TraitWeight
    {
        public Trait Trait;
        public float Weight;
    }
}
