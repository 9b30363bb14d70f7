/*
 * Gives the listed sprite renderers consecutive sorting orders, so later entries draw on top.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileSprites : MonoBehaviour
{
    public List<SpriteRenderer> SpriteRenderers;

    public void SetOrder(int order)
    {
        // E.g. order 10 with three renderers gives 10, 11 and 12.
        int offset = 0;
        foreach (var spriteRenderer in SpriteRenderers)
        {
            spriteRenderer.sortingOrder = order + offset;
            offset++;
        }
    }
}
