/*
 * Models one room of a dungeon grid: it works out which sides connect to neighbouring rooms, picks
 * and instantiates a matching prefab, waits for its template to draw every tile, and collects
 * those tiles. A second GenerateRoom rebuilds a room from saved data, reusing the stored room
 * type, start flag and prefab index, while GetRoomInformation produces that snapshot. The
 * StaticInit overloads hand the collected tiles on for further setup, and SpawnEnemy places a
 * wandering monster on a random free tile. Both generators wait on GeneratingTilesDone, which the
 * template's DrawRoom sets when it finishes, and then raise DungeonV2.DrawingRoomsDone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RoomV2
{
    public List<RoomV2> Neighbors = new();
    public bool Start;
    public RoomTypes RoomType;
    public Vector2Int RoomSize;
    public Vector2Int MapLocation;
    public GameObject CurrentObject;
    public List<TileV2> AllTiles = new();
    /// <summary>
    /// Index into the candidate prefab list; -1 until a room is generated, and saved so a reload
    /// picks the same prefab.
    /// </summary>
    public int PrefabIndex = -1;
    /// <summary>
    /// Set by RoomV2Template.DrawRoom when drawing ends; both generators poll it.
    /// </summary>
    public bool GeneratingTilesDone;

    public IEnumerator GenerateRoom(Vector2Int mapSize, QuestLocation questLocation, Transform transform, DungeonV2 dungeonV2, GlobalSceneManager globalSceneManager)
    {

        bool left = false;
        bool right = false;
        bool top = false;
        bool bottom = false;
        // Only relative position matters: each neighbour counts as left, right, below or above by
        // comparing map coordinates, and a diagonal neighbour would set two flags.
        foreach (var item in Neighbors)
        {
            if (item.MapLocation.x < MapLocation.x)
            {
                left = true;
            }
            if (item.MapLocation.x > MapLocation.x)
            {
                right = true;
            }
            if (item.MapLocation.y < MapLocation.y)
            {
                bottom = true;
            }
            if (item.MapLocation.y > MapLocation.y)
            {
                top = true;
            }
        }
        // Maps the four flags to a room type: a room at (2,3) with neighbours at (1,3) and (2,4)
        // gets LEFT_TOP_OPEN. With no neighbours no branch matches and RoomType keeps its earlier
        // value; STATIC_QUESTMAP is never chosen here.
        if (left && !right && !top && !bottom)
        {
            RoomType = RoomTypes.LEFT_OPEN;
        }
        else if (!left && right && !top && !bottom)
        {
            RoomType = RoomTypes.RIGHT_OPEN;
        }
        else if (!left && !right && top && !bottom)
        {
            RoomType = RoomTypes.TOP_OPEN;
        }
        else if (!left && !right && !top && bottom)
        {
            RoomType = RoomTypes.BOTTOM_OPEN;
        }
        else if (left && right && !top && !bottom)
        {
            RoomType = RoomTypes.LEFT_RIGHT_OPEN;
        }
        else if (left && !right && top && !bottom)
        {
            RoomType = RoomTypes.LEFT_TOP_OPEN;
        }
        else if (left && !right && !top && bottom)
        {
            RoomType = RoomTypes.LEFT_BOTTOM_OPEN;
        }
        else if (!left && right && top && !bottom)
        {
            RoomType = RoomTypes.RIGHT_TOP_OPEN;
        }
        else if (!left && right && !top && bottom)
        {
            RoomType = RoomTypes.RIGHT_BOTTOM_OPEN;
        }
        else if (!left && !right && top && bottom)
        {
            RoomType = RoomTypes.TOP_BOTTOM_OPEN;
        }
        else if (left && right && top && !bottom)
        {
            RoomType = RoomTypes.LEFT_RIGHT_TOP_OPEN;
        }
        else if (left && right && !top && bottom)
        {
            RoomType = RoomTypes.LEFT_RIGHT_BOTTOM_OPEN;
        }
        else if (left && !right && top && bottom)
        {
            RoomType = RoomTypes.LEFT_TOP_BOTTOM_OPEN;
        }
        else if (!left && right && top && bottom)
        {
            RoomType = RoomTypes.RIGHT_TOP_BOTTOM_OPEN;
        }
        else if (left && right && top && bottom)
        {
            RoomType = RoomTypes.ALL_OPEN;
        }

        List<GameObject> possibleRooms = new List<GameObject>();
        // Start rooms come from their own list, filtered to templates whose RoomType matches;
        // other rooms ask the location for prefabs of this type.
        if (!Start)
        {
            possibleRooms = questLocation.GetRoomsForRoomtype(RoomType);
        }
        else
        {
            foreach (var item in questLocation.GetStartRooms())
            {
                if (item.GetComponent<RoomV2Template>().RoomType == RoomType)
                {
                    possibleRooms.Add(item);
                }
            }
        }
        // Integer Random.Range excludes the upper bound, so the index stays inside the list; the
        // list must hold at least one candidate.
        PrefabIndex = UnityEngine.Random.Range(0, possibleRooms.Count);
        // Rooms sit 22.5 world units apart, so map location (2,3) is placed at (45, 67.5, 0).
        var room = GameObject.Instantiate(possibleRooms[PrefabIndex], new Vector3(MapLocation.x, MapLocation.y, 0) * 22.5f, Quaternion.identity);
        room.transform.SetParent(transform);
        RoomV2Template roomObject = room.GetComponent<RoomV2Template>();
        GeneratingTilesDone = false;
        // Drawing runs on the scene manager's coroutine runner; this loop waits one fixed update
        // at a time until DrawRoom sets GeneratingTilesDone.
        globalSceneManager.StartCoroutine(roomObject.DrawRoom(MapLocation, mapSize, questLocation, dungeonV2, this));
        while (!GeneratingTilesDone)
        {
            yield return new WaitForFixedUpdate();
        }
        // Tiles are copied in the template's order, which GetRoomInformation and the StaticInit
        // overloads rely on to pair tiles with saved data by index.
        AllTiles.AddRange(roomObject.Tiles);
        dungeonV2.DrawingRoomsDone = true;
    }

    public void StaticInit(DungeonV2 dungeonV2)
    {
        foreach (var item in AllTiles)
        {
            item.StaticInit(dungeonV2);
        }
    }

    /// <summary>
    /// Pairs each tile with the saved tile data at the same list position; tiles past the end of
    /// the saved list are not initialised.
    /// </summary>
    public void StaticInit(DungeonV2 dungeonV2, RoomInformation roomInformation)
    {
        int count = 0;
        foreach (var item in AllTiles)
        {
            if (count < roomInformation.TileV2Informations.Count)
            {
                item.StaticInit(dungeonV2, roomInformation.TileV2Informations[count]);
                
            }
            count++;
        }
    }

    /// <summary>
    /// Rebuild path: Start, RoomType and PrefabIndex are read from this object, not from
    /// roomInformation, so they must be set beforehand, and the candidate list must come out in the
    /// same order as at first generation for PrefabIndex to pick the same prefab.
    /// </summary>
    public IEnumerator GenerateRoom(RoomInformation roomInformation, Vector2Int mapSize, BaseQuest baseQuest, Transform questMapTransform, DungeonV2 dungeonV2, GlobalSceneManager globalSceneManager)
    {
        List<GameObject> possibleRooms = new List<GameObject>();
        if (!Start)
        {
            possibleRooms = baseQuest.QuestLocation.GetRoomsForRoomtype(RoomType);
        }
        else
        {
            foreach (var item in baseQuest.QuestLocation.GetStartRooms())
            {
                if (item.GetComponent<RoomV2Template>().RoomType == RoomType)
                {
                    possibleRooms.Add(item);
                }
            }
        }
        var room = GameObject.Instantiate(possibleRooms[PrefabIndex], new Vector3(MapLocation.x, MapLocation.y, 0) * 22.5f, Quaternion.identity);
        room.transform.SetParent(questMapTransform);
        RoomV2Template roomObject = room.GetComponent<RoomV2Template>();
        GeneratingTilesDone = false;
        globalSceneManager.StartCoroutine(roomObject.DrawRoom(roomInformation, MapLocation, mapSize, baseQuest, dungeonV2, this));
        while (!GeneratingTilesDone)
        {
            yield return new WaitForFixedUpdate();
        }
        AllTiles.AddRange(roomObject.Tiles);
        dungeonV2.DrawingRoomsDone = true;
    }

    public RoomInformation GetRoomInformation()
    {
        RoomInformation roomInformation = new RoomInformation();
        // Vectors are stored as two-element int arrays, x then y, for serialization.
        roomInformation.MapLocation = new int[] { MapLocation.x, MapLocation.y };
        roomInformation.PrefabIndex = PrefabIndex;
        roomInformation.RoomSize = new int[] { RoomSize.x, RoomSize.y };
        roomInformation.RoomType = RoomType;
        roomInformation.Start = Start;
        foreach (var item in AllTiles)
        {
            roomInformation.TileV2Informations.Add(item.GetTileV2Information());
        }
        return roomInformation;
    }

    public MonsterFigure SpawnEnemy(GameObject monsterObject, EnemyEncounter enemyEncounter, DungeonV2 dungeonV2, QuestMapManager questMapManager, int wanderingRadius, int detectionRange, float speed)
    {
        // Candidates are free, unoccupied tiles; the room needs at least one, since the spawn tile
        // is drawn from this list.
        List<TileV2> tileV2s = AllTiles.Where(tile => tile.GetTileType() == TileV2.TilesTypes.FREE_TILE && !tile.IsOccupied()).ToList<TileV2>();
        TileV2 tileV2 = tileV2s[UnityEngine.Random.Range(0, tileV2s.Count)];

        GameObject enemyObject = GameObject.Instantiate(monsterObject, questMapManager.QuestMapscene.transform);
        enemyObject.transform.position = tileV2.transform.position;
        MonsterFigure result = enemyObject.GetComponent<MonsterFigure>();
        // The chosen tile is passed for both tile arguments and the monster starts in the
        // WANDERING state.
        result.Init(tileV2, tileV2, wanderingRadius, detectionRange, enemyEncounter, dungeonV2, false, questMapManager, speed, MonsterFigure.EnemyStates.WANDERING);
        return result;
    }

    [Serializable]
    public class RoomInformation
    {
        public bool Start;
        public RoomTypes RoomType;
        public int[] RoomSize;
        public int[] MapLocation;
        public int PrefabIndex;
        public List<TileV2.TileV2Information> TileV2Informations = new();
    }

    public enum RoomTypes
    {
        LEFT_OPEN,      
        RIGHT_OPEN,   
        TOP_OPEN,      
        BOTTOM_OPEN,   
        LEFT_RIGHT_OPEN , 
        LEFT_TOP_OPEN ,   
        LEFT_BOTTOM_OPEN , 
        RIGHT_TOP_OPEN ,   
        RIGHT_BOTTOM_OPEN ,
        TOP_BOTTOM_OPEN ,  
        LEFT_RIGHT_TOP_OPEN , 
        LEFT_RIGHT_BOTTOM_OPEN , 
        LEFT_TOP_BOTTOM_OPEN , 
        RIGHT_TOP_BOTTOM_OPEN , 
        ALL_OPEN ,
        STATIC_QUESTMAP
    }
}
