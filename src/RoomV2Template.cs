/*
 * Draws the tiles of one room prefab onto the dungeon grid as a coroutine, either freshly with
 * random ground decorations and wall variants or from saved tile data. Both versions walk Tiles in
 * list order, reading it as rows of nine, compute each tile's grid position and a descending order
 * value, initialise the tile and draw the object its tile type calls for. They yield a fixed
 * update whenever enough frame time has built up, and finish by setting the owning RoomV2's
 * GeneratingTilesDone, which releases the wait in RoomV2.GenerateRoom. OnValidate checks the
 * authored tiles in the editor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class RoomV2Template : MonoBehaviour
{
    public List<TileV2> Tiles = new List<TileV2>();
    public RoomV2.RoomTypes RoomType;

    /// <summary>
    /// Every room is read as 9 by 9 tiles; these sizes drive both the tile positions and the order
    /// values.
    /// </summary>
    private int RoomHeight = 9;
    private int RoomWidth = 9;

    private void Start()
    {
    }



    public IEnumerator DrawRoom(Vector2Int GridLocation, Vector2Int MapSize, QuestLocation questLocation, DungeonV2 dungeonV2, RoomV2 roomV2)
    {
        int maxOrder = MapSize.x * RoomWidth * MapSize.y * RoomHeight;
        int count = 0;

        float time = 0;

        foreach (var item in Tiles)
        {
            // Order counts down from the map's total tile count by the tile's row-major global
            // index. With a 3 by 2 room map, maxOrder is 486; tile 10 of the room at grid (1,0) is
            // local (1,1), global (10,1), giving 486 - (1*27 + 10) = 449.
            int order = maxOrder - (((Mathf.FloorToInt(count / RoomWidth)) + (GridLocation.y * RoomHeight))*MapSize.x*RoomWidth + ((count % RoomWidth) + GridLocation.x * RoomWidth));
            // count / RoomWidth is already integer division, so FloorToInt leaves it unchanged.
            Vector2Int Position = new Vector2Int((count % RoomWidth) + (GridLocation.x * RoomWidth), (Mathf.FloorToInt(count / RoomWidth)) + (GridLocation.y * RoomHeight));
            int groundTileIndex = -1;
            GameObject groundDecoration = null;
            var decorationList = questLocation.GetGroundTileDecorations();
            if (decorationList.Count > 0)
            {
                // A decoration is chosen only when the location has decorations and
                // RandomChance(5) passes; its index goes to Init along with the object so it can
                // be saved.
                if (UtilityClass.RandomChance(5))
                {
                    groundTileIndex = UnityEngine.Random.Range(0, decorationList.Count);
                    groundDecoration = decorationList[groundTileIndex];
                }
            }
            item.Init(Position, order, groundTileIndex, groundDecoration, dungeonV2);
            switch (item.GetTileType())
            {

                case TileV2.TilesTypes.HERBS_TILE:
                    item.DrawTile(questLocation.HerbsRessourceObject, 0);
                    break;
                case TileV2.TilesTypes.ORE_TILE:
                    item.DrawTile(questLocation.OreRessourceObject, 0);
                    break;
                case TileV2.TilesTypes.WALL_TILE:
                    // Walls pick a random variant and pass its index on, while the other drawn
                    // types use index 0; blocked tiles are drawn only when Static, with no prefab,
                    // and any other type is left undrawn.
                    int index = Random.Range(0, questLocation.WallObjects.Count);
                    item.DrawTile(questLocation.WallObjects[index], index);
                    break;
                case TileV2.TilesTypes.WOOD_TILE:
                    item.DrawTile(questLocation.WoodRessourceObject, 0);
                    break;
                case TileV2.TilesTypes.OBSTACLE_TILE:
                    item.DrawTile(questLocation.ObstacleObject, 0);
                    break;
                case TileV2.TilesTypes.BLOCKED_TILE:
                    if (item.Static)
                    {
                        item.DrawTile(null, 0);
                    }
                    break;
            }
            count++;

            // Time.deltaTime is added once per tile, so with a delta of 0.25 the check passes on
            // the third tile, which yields a fixed update and resets the sum.
            if (time > 0.3f)
            {
                time = 0;

                yield return new WaitForFixedUpdate();
            }
            else
            {
                time += Time.deltaTime;
            }

        }

        // Signals RoomV2.GenerateRoom that this room's tiles are ready to collect.
        roomV2.GeneratingTilesDone = true;
    }

    public IEnumerator DrawRoom(RoomV2.RoomInformation roomInformation, Vector2Int GridLocation, Vector2Int MapSize, BaseQuest baseQuest, DungeonV2 dungeonV2, RoomV2 roomV2)
    {
        int maxOrder = MapSize.x * RoomWidth * MapSize.y * RoomHeight;
        int count = 0;
        Database globalDatabase = null;
        UtilityClass.FindGlobalDatabase(ref globalDatabase);
        List<WorldEvent> worldEvents = baseQuest.QuestLocation.GetAllPointOfInterests();

        float time = 0;

        foreach (var item in Tiles)
        {
            // Tiles without saved data are skipped; since count only advances inside this branch,
            // all later tiles are skipped as well, and skipped tiles never yield.
            if (count < roomInformation.TileV2Informations.Count)
            {
                var tileV2Information = roomInformation.TileV2Informations[count];
                int order = maxOrder - (((Mathf.FloorToInt(count / RoomWidth)) + (GridLocation.y * RoomHeight)) * MapSize.x * RoomWidth + ((count % RoomWidth) + GridLocation.x * RoomWidth));
                int groundTileIndex = tileV2Information.GroundTileIndex;
                int prefabIndex = tileV2Information.PrefabIndex;
                GameObject groundDecoration = null;
                var decorationList = baseQuest.QuestLocation.GetGroundTileDecorations();
                // A saved decoration index outside the location's current list is written back as
                // -1 in the saved data, so the tile loads without a decoration.
                if (tileV2Information.DecorationIndex >=0 && tileV2Information.DecorationIndex < decorationList.Count)
                {
                    groundDecoration = decorationList[tileV2Information.DecorationIndex];
                }
                else
                {
                    tileV2Information.DecorationIndex = -1;
                }
                item.Init(order, tileV2Information, groundDecoration, dungeonV2);
                switch (item.GetTileType())
                {
                    case TileV2.TilesTypes.POINT_OF_INTEREST_TILE:
                        // The saved prefab index selects one of the location's world events; if it
                        // is out of range the tile becomes free. The event tile gets its own
                        // instantiated copy of the event rather than the location's object.
                        if (prefabIndex < worldEvents.Count)
                        {
                            item.DrawTile(worldEvents[prefabIndex].Prefab, tileV2Information);
                            EventTile eventTile = item.Object.GetComponent<EventTile>();
                            eventTile.WorldEvents = new List<WorldEvent>();
                            eventTile.WorldEvents.Add(GameObject.Instantiate(worldEvents[prefabIndex]));
                        }
                        else
                        {
                            item.ChangeTilesType(TileV2.TilesTypes.FREE_TILE);
                        }
                        break;
                    case TileV2.TilesTypes.HERBS_TILE:
                        item.DrawTile(baseQuest.QuestLocation.HerbsRessourceObject, tileV2Information);
                        break;
                    case TileV2.TilesTypes.ORE_TILE:
                        item.DrawTile(baseQuest.QuestLocation.OreRessourceObject, tileV2Information);
                        break;
                    case TileV2.TilesTypes.WOOD_TILE:
                        item.DrawTile(baseQuest.QuestLocation.WoodRessourceObject, tileV2Information);
                        break;
                    case TileV2.TilesTypes.OBSTACLE_TILE:
                        item.DrawTile(baseQuest.QuestLocation.ObstacleObject, tileV2Information);
                        break;
                    case TileV2.TilesTypes.QUESTITEM_TILE:
                        // Quest item tiles expect the quest to be a CollectQuest; the as cast
                        // yields null for any other quest.
                        var collectQuest = baseQuest as CollectQuest;
                        item.DrawTile(collectQuest.QuestItemPrefab, tileV2Information);
                        break;
                    case TileV2.TilesTypes.TRAP_TILE:
                        item.DrawTile(baseQuest.QuestLocation.TrapObject, tileV2Information);
                        break;
                    case TileV2.TilesTypes.CHEST_TILE:
                        item.DrawTile(dungeonV2.ChestObject, tileV2Information);
                        break;
                    case TileV2.TilesTypes.BLOCKED_TILE:
                        if (item.Static)
                        {
                            item.DrawTile(null, tileV2Information);
                        }
                        break;
                    case TileV2.TilesTypes.FREE_TILE:
                        // Static free tiles are redrawn only when they already carry an
                        // interactable tile.
                        if (item.Static)
                        {
                            if (item.GetInteractableTile() != null)
                            {
                                item.DrawTile(null, tileV2Information);
                            }
                        }
                        break;
                }
                count++;
                if (time > 0.3f)
                {
                    time = 0;

                    yield return new WaitForFixedUpdate();
                }
                else
                {
                    time += Time.deltaTime;
                }

            }
        }

        roomV2.GeneratingTilesDone = true;
    }

    /// <summary>
    /// Editor callback that logs an error for every static tile authored as free, since the drawing
    /// code gives static tiles special handling.
    /// </summary>
    private void OnValidate()
    {
        foreach (var item in Tiles)
        {
            if (item.Static)
            {
                if (item.GetTileType() == TileV2.TilesTypes.FREE_TILE)
                {
                    Debug.LogError(this.name +":" + item.name +" is static but is free", this);
                }
            }
        }
    }
}
