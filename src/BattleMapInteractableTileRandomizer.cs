/*
 * Holds candidate interactable objects and the battle map tile they belong to.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleMapInteractableTileRandomizer : MonoBehaviour
{
    public List<GameObject> BattleMapTileInteractables;
    public BattleMapTile BattleMapTile;
}
