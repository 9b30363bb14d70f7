/*
 * Applies one color to every sprite renderer in its list in a single call.
 */
using System.Collections.Generic;
using UnityEngine;

public class BeardMonoB : MonoBehaviour
{
    public List<SpriteRenderer> SpriteRenderers = new List<SpriteRenderer>();

    public void ChangeHairColor(Color color)
    {
        foreach (SpriteRenderer spriteRenderer in SpriteRenderers)
        {
            spriteRenderer.color = color;
        }
    }
}
