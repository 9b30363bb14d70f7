/*
 * Shows a location modifier's icon and stores the modifier in a public field.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocationModifierUI : MonoBehaviour
{
    public Image Icon;

    public LocationModifier LocationModifier;
    public void SetModifier(LocationModifier modifier)
    {
        Icon.sprite = modifier.ModifierIcon;
        LocationModifier = modifier;
    }
}
