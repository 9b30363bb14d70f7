/*
 * Asset pairing a location modifier with an integer chance value.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New LocationModifierWeight", menuName = "Quests/LocationModifierWeights")]
public class LocationModifierWeight : ScriptableObject
{
    public int ModifierChance;
    public LocationModifier LocationModifier;
}
