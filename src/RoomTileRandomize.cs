/*
 * Holds inspector lists of room objects and ground sprites, with no behavior.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoomTileRandomize : MonoBehaviour
{
    public List<GameObject> Rooms;
    public List<Sprite> GroundTiles;
}
