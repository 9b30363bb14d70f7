/*
 * Holds inspector references to a battle map and a tile; it has no behavior.
 */
using UnityEngine;

public class MapGenerationTest : MonoBehaviour
{
    public BattleMap BattleMap;
    public TileV2 TileToCheck;
}
