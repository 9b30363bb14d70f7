/*
 * Pairs an icon and a description with one of six location modifier kinds, as an asset made from
 * the Quests menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New LocationModifier", menuName = "Quests/LocationModifier")]
public class LocationModifier : ScriptableObject
{
    public Sprite ModifierIcon;
    public GameText ModifierDescription;
    public LocationModifierTypes Modifier;

    public enum LocationModifierTypes
    {
        TRAP,
        UNGUARDED,
        ADVANTAGEOUS_POSITION,
        RICH_LOOT,
        ELITE,
        NUMEROUS,
    }
}
