/*
 * Picks one prefab variant at random for a tile.
 */
using System.Collections.Generic;
using UnityEngine;

public class PaletteRandomizedTile: MonoBehaviour
{
    public List<GameObject> Options;

    public GameObject GetRandomOption()
    {
        // The integer Range excludes its upper bound, so any index works; Options must not be
        // empty.
        return Options[Random.Range(0, Options.Count)];
    }
}
