/*
 * Recolors a character's hair and skin sprites: every listed hair renderer gets the same color,
 * the two skin renderers get the shade and base colors, and any renderer or list left unassigned
 * is skipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class HairMonoB : MonoBehaviour
{
    public List<SpriteRenderer> SpriteRenderers;


    public SpriteRenderer SkinColorShade;
    public SpriteRenderer SkinColorBase;
    public void ChangeHairColor(Color hairColor)
    {
        if (SpriteRenderers != null)
        {
            foreach (SpriteRenderer spriteRenderer in SpriteRenderers)
            {
                spriteRenderer.color = hairColor;
            }
        }
    }
    public void ChangeSkinColor(Color shadeColor, Color baseColor)
    {
        if (SkinColorShade != null)
        {
            SkinColorShade.color = shadeColor;
        }
        if (SkinColorBase != null)
        {
            SkinColorBase.color = baseColor;
        }
    }
}
