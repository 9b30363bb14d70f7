/*
 * Builds the quest map either from a randomly generated grid of rooms or from a prefab, then hands
 * the resulting tiles, rooms and monsters to DungeonV2. Init must run first, because it picks
 * MapSize and TrapAmount from the current quest's length, and GenerateNewDungeon, ConnectAllTiles
 * and the drawing coroutines all read them. GenerateNewDungeon links grid rooms into a connected
 * graph. The DrawDungeon coroutines then either draw that graph through DungeonV2 and scatter
 * traps, chests and resources, or instantiate a static map. Coroutines coordinate through the
 * DrawingMapDone and DrawingDungeonDone flags, each reset before a child coroutine starts and
 * polled every fixed update until it turns true; a second set of overloads builds the map from a
 * DungeonV2Information object instead of rolling new contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/**
 * the script which handles everything for dungeon maps and the tiles inside it
 * this script is mostly an utility script used by all other classes and scripts, which means it contains alot of functions and not alot of barebones logic
 * the basic layout of this script is as follows:
 *  - first the normal data collections for all tiles, all rooms and the variables needed for these are established
 *      * static dungeons are manually created, saved as a prefab and drawn as they are
 *      * the reason for this is that the code works differently for random and static generation, mainly because of the considerations below
 *      * static generation: only one map exists and all entities are predefined, all the generation revolves around drawing said map correctly
 *      * random generation: the whole map, all rooms, all monster and all ressources are randomly generated according to simple parameters
 *          - rooms are created one at a time on a grid
 *          - edges are binding rooms together, creating a logic structure for rooms (doorways, game logic, etc.)
 *          - using the above information, the map gets drawn later on
 *  - after this a function for initializing the main variables by using the parameters of a quest follows
 *  - using these variables, all tiles become neighbors and are no longer independent
 *  - next a function draws the walls
 *  - next follows the normal drawing of the dungeons; the random and static methods
 *      * if the correct methods are used, an internal coroutine starts the drawing of the different parts of the map
 *      * order is dungeon first, then traps, quest items, chests and ressources last
 *  - the last function is for assembling the room and edge structure needed for a random generated map
 */
public class RandomDungeonGeneratorV2 : MonoBehaviour
{
    /// <summary>
    /// Parent transform under which static map prefabs are instantiated.
    /// </summary>
    public GameObject QuestMapScene;
    
    public Database Database;
    public QuestMapManager QuestMapManager;
    public DungeonV2 DungeonV2;
    
    /// <summary>
    /// Collects every tile that DrawRandomlyGeneratedMap turns into a trap; entries are only ever
    /// added here.
    /// </summary>
    protected List<TileV2> TrapTiles = new List<TileV2>();
    
    
    /// <summary>
    /// Chosen by GenerateNewDungeon and handed to DungeonV2 once the random map has finished
    /// drawing.
    /// </summary>
    public RoomV2 StartRoom;
    /// <summary>
    /// Map sizes count rooms, not tiles; each room is RoomWidth by RoomHeight tiles, so the medium
    /// 5 by 5 map is 45 by 45 tiles.
    /// </summary>
    public Vector2Int MapSizeShort = new Vector2Int(3, 3);
    public Vector2Int MapSizeMedium = new Vector2Int(5, 5);
    public Vector2Int MapSizeLarge = new Vector2Int(7, 7);
    /// <summary>
    /// Trap ranges feed UnityEngine.Random.Range on ints, whose upper bound is exclusive, so the
    /// short range 2 to 5 yields 2, 3 or 4 traps before any effect applies.
    /// </summary>
    public Vector2Int TrapAmountShort = new Vector2Int(2, 5);
    public Vector2Int TrapAmountMedium = new Vector2Int(5, 10);
    public Vector2Int TrapAmountLarge = new Vector2Int(10, 20);
    
    /// <summary>
    /// Filled by GenerateNewDungeon; after it runs, Edges holds only the edges actually used as
    /// connections.
    /// </summary>
    public List<RoomV2> Rooms = new List<RoomV2>();
    public List<EdgeV2> Edges = new List<EdgeV2>();
    
    //map variables
    private const int RoomWidth = 9;
    /// <summary>
    /// Tile size of one room; ConnectAllTiles multiplies MapSize by these to find the outer border
    /// of the tile grid.
    /// </summary>
    private const int RoomHeight = 9;
    
    /// <summary>
    /// Stays zero by zero until Init sets it, and with that size GenerateNewDungeon creates no
    /// rooms.
    /// </summary>
    public Vector2Int MapSize = new Vector2Int();
    public Vector2Int TrapAmount = new Vector2Int();
    public MapSizes CurrentMapSize = MapSizes.SMALL;

    private void Start()
    {
    }

    /// <summary>
    /// Copies the current quest's length into map size and trap range, then scales the trap range
    /// by the location's TrapMultiplier. A length outside the three cases keeps whatever values
    /// were already set. Example: a medium quest with a multiplier of 2 turns the 5 to 10 range
    /// into 10 to 20.
    /// </summary>
    public void Init(Database database)
    {
        this.Database = database;
        switch (this.Database.CurrentQuest.QuestLength)
        {
            case BaseQuest.QuestLengths.SHORT:
                CurrentMapSize = MapSizes.SMALL;
                this.MapSize = this.MapSizeShort;
                this.TrapAmount = this.TrapAmountShort;
                break;
            case BaseQuest.QuestLengths.MEDIUM:
                CurrentMapSize = MapSizes.MEDIUM;
                this.MapSize = this.MapSizeMedium;
                this.TrapAmount = this.TrapAmountMedium;
                break;
            case BaseQuest.QuestLengths.LONG:
                CurrentMapSize = MapSizes.BIG;
                this.MapSize = this.MapSizeLarge;
                this.TrapAmount = this.TrapAmountLarge;
                break;
            default:
                break;
        }

        // Both bounds are rounded separately; a multiplier of 0.5 on the short range gives 1 and
        // 2, since 2.5 rounds to the even 2.
        float trapAmountMultiplier = this.Database.CurrentQuest.QuestLocation.TrapMultiplier;
        this.TrapAmount = new Vector2Int(Mathf.RoundToInt(this.TrapAmount.x * trapAmountMultiplier),
            Mathf.RoundToInt(this.TrapAmount.y * trapAmountMultiplier));

        // DungeonV2 keeps its own copy of the size category, so it is pushed over here.
        this.DungeonV2.CurrentMapSize = this.CurrentMapSize;
    }

    /// <summary>
    /// Links every tile to its four grid neighbours by searching AllTiles for the tile one step
    /// away. Both tiles of a pair are linked at once, so when the loop reaches the other tile that
    /// side is already filled and its lookup is skipped. Each lookup scans the whole list.
    /// </summary>
    public void ConnectAllTiles()
    {
        foreach (TileV2 tile in AllTiles)
        {
            // Tiles on the outer border keep a null neighbour on that side, e.g. x = 0 gets no
            // left neighbour. Every position inside the grid needs a tile, because the search
            // result is dereferenced without a null check.
            if (tile.LeftNeighbor == null && tile.Location.x > 0)
            {
                TileV2 searchedTile = AllTiles.FirstOrDefault(other => other.Location == tile.Location + Vector2Int.left);

                tile.LeftNeighbor = searchedTile;
                searchedTile.RightNeighbor = tile;
            }

            // The right border is MapSize.x * RoomWidth - 1: on a 3 by 3 room map the tile grid is
            // 27 wide, so a tile at x = 26 gets no right neighbour.
            if (tile.RightNeighbor == null && tile.Location.x < MapSize.x * RoomWidth - 1)
            {
                TileV2 searchedTile = AllTiles.FirstOrDefault(other => other.Location == tile.Location + Vector2Int.right);

                tile.RightNeighbor = searchedTile;
                searchedTile.LeftNeighbor = tile;
            }

            if (tile.BottomNeighbor == null && tile.Location.y > 0)
            {
                TileV2 searchedTile = AllTiles.FirstOrDefault(other => other.Location == tile.Location + Vector2Int.down);

                tile.BottomNeighbor = searchedTile;
                searchedTile.TopNeighbor = tile;
            }

            // Same upper bound vertically, using RoomHeight.
            if (tile.TopNeighbor == null && tile.Location.y < MapSize.y * RoomHeight - 1)
            {
                TileV2 searchedTile = AllTiles.FirstOrDefault(other => other.Location == tile.Location + Vector2Int.up);

                tile.TopNeighbor = searchedTile;
                searchedTile.BottomNeighbor = tile;
            }
        }
    }

    /// <summary>
    /// Returns the room at a grid position, or null when none exists; GenerateNewDungeon only asks
    /// for rooms it has already created in its loop order.
    /// </summary>
    public RoomV2 GetRoom(int x, int y)
    {
        return Rooms.FirstOrDefault(ro => ro.MapLocation.x == x && ro.MapLocation.y == y);
    }

    /// <summary>
    /// Collects wall tiles into a separate list first, then has each one draw itself.
    /// </summary>
    public void DrawWalls()
    {
        List<TileV2> wallTiles =
            AllTiles.Where(tile => tile.GetTileType() == TileV2.TilesTypes.WALL_TILE).ToList();;
        foreach (TileV2 wallTile in wallTiles)
        {
            wallTile.DrawWall();
        }
    }
    
    //draws the dungeon
    public IEnumerator DrawDungeon(QuestMapSceneInitSceneManager questMapSceneInitSceneManager,
        GlobalSceneManager globalSceneManager)
    {
        // Only normal quests other than survival get a random map; survival quests use the
        // location's survival room prefab and special quests their own static map.
        if (this.Database.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL)
        {
            NormalQuest normalQuest = this.Database.CurrentQuest as NormalQuest;
            if (normalQuest.GetQuestType() != NormalQuest.QuestTypes.SURVIVAL)
            {
                // Reset before the child coroutine starts, so the loop below waits for this run
                // and not for a flag left true by an earlier one.
                this.DrawingMapDone = false;
                // The child runs on globalSceneManager while this coroutine polls the flag once
                // per fixed update.
                globalSceneManager.StartCoroutine(DrawRandomlyGeneratedMap(globalSceneManager));
                while (!this.DrawingMapDone)
                {
                    yield return new WaitForFixedUpdate();
                }
            }
            else
            {
                DrawStaticQuestMap(normalQuest.QuestLocation.GetSurvivalRoom());
            }
        }
        else
        {
            SpecialQuest specialQuest = this.Database.CurrentQuest as SpecialQuest;
            this.DrawStaticQuestMap(specialQuest.GetStaticQuestMap());
        }

        // Tells the scene manager that drawing is complete; on the static paths this happens in
        // the same step, because those draw synchronously.
        questMapSceneInitSceneManager.CoroutineDone = true;
    }

    /// <summary>
    /// Instantiates the prefab under QuestMapScene and takes over its tiles, monsters, conditional
    /// objects, audio sources and light. The whole prefab becomes a single room at (0, 0) sized
    /// MaxWidth by MaxHeight. Every DungeonV2 collection is cleared before it is refilled, so
    /// nothing from an earlier map stays.
    /// </summary>
    public void DrawStaticQuestMap(GameObject staticQuestMapObject)
    {
        StaticQuestMap scriptCompo =
            Instantiate(staticQuestMapObject, this.QuestMapScene.transform).GetComponent<StaticQuestMap>();
        this.AllTiles.Clear();
        this.AllTiles.AddRange(scriptCompo.AllTiles);

        RoomV2 room = new RoomV2();
        room.MapLocation = Vector2Int.zero;
        room.RoomType = RoomV2.RoomTypes.STATIC_QUESTMAP;
        room.RoomSize = new Vector2Int(scriptCompo.MaxWidth, scriptCompo.MaxHeight);
        room.AllTiles.AddRange(this.AllTiles);
        this.Rooms.Clear();
        this.Rooms.Add(room);
        room.StaticInit(this.DungeonV2);

        // Monsters come ready-placed from the prefab, so they are initialised rather than spawned.
        foreach (MonsterFigure monsterFigure in scriptCompo.MonsterFigures)
        {
            monsterFigure.StaticInit(this.DungeonV2);
        }

        this.DungeonV2.MonsterFigures.Clear();
        this.DungeonV2.MonsterFigures.AddRange(scriptCompo.MonsterFigures);
        this.DungeonV2.AllTiles.Clear();
        this.DungeonV2.AllRooms.Clear();
        this.DungeonV2.QuestmapConditionalObjects.Clear();
        this.DungeonV2.AllTiles.AddRange(this.AllTiles);
        this.DungeonV2.AllRooms.AddRange(this.Rooms);
        this.DungeonV2.QuestmapConditionalObjects.AddRange(scriptCompo.QuestmapConditionalObjects);
        
        this.DungeonV2.QuestMapEnvironmentAudioSources.Clear();
        foreach (QuestMapEnvironmentAudioSource audioSource in scriptCompo.QuestMapEnvironmentAudioSources)
        {
            audioSource.Init(this.DungeonV2);
            this.DungeonV2.QuestMapEnvironmentAudioSources.Add(audioSource);
        }
        
        this.DungeonV2.QuestMapManager.QuestMapLight = scriptCompo.Light;
    }
    
    /// <summary>
    /// Draws the rooms through DungeonV2, then links tiles, draws walls and places traps, quest
    /// items, chests and resources in that order, setting DrawingMapDone at the end. The placement
    /// loops share the local time counter, which adds Time.deltaTime per placed item and yields one
    /// fixed update once it passes 0.3, spreading large maps over several frames.
    /// </summary>
    public IEnumerator DrawRandomlyGeneratedMap(GlobalSceneManager globalSceneManager)
    {
        GlobalVariableTable globalVariableInstance = GlobalVariableTable.GetInstance();
        this.DrawingDungeonDone = false;
        // DungeonV2 receives this generator together with the rooms and size; the loop below waits
        // until DrawingDungeonDone is set true, which nothing in this class does after the reset.
        globalSceneManager.StartCoroutine(this.DungeonV2.DrawDungeon(this.Rooms, this.MapSize,
            this.Database.CurrentQuest.QuestLocation, globalSceneManager, this));
        while (!this.DrawingDungeonDone)
        {
            yield return new WaitForFixedUpdate();
        }

        this.DungeonV2.StartRoom = StartRoom;
        
        this.AllTiles.Clear();
        // Tiles created by DungeonV2 are copied into this generator's list so that ConnectAllTiles
        // and the placement queries below work on them.
        this.AllTiles.AddRange(this.DungeonV2.AllTiles);

        // Neighbours are linked before walls are drawn and before tile types are read below.
        ConnectAllTiles();
        DrawWalls();
        
        // The upper bound is exclusive: TrapAmount 4 to 10 yields 4 to 9. A TRAPS_ALL_OVER effect
        // then multiplies the result by its Magnitude, e.g. 6 times 2 gives 12.
        int trapAmount = UnityEngine.Random.Range(TrapAmount.x, TrapAmount.y);
        QuestMapSimpleEffect trapQuantityMultiplier = this.DungeonV2.QuestMapManager.GetSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.TRAPS_ALL_OVER);
        if (trapQuantityMultiplier != null)
        {
            trapAmount *= trapQuantityMultiplier.Magnitude;
        }

        // Only free tiles can take traps, and each chosen tile leaves the list, so no tile gets
        // two traps. The list needs at least trapAmount tiles, because an empty list cannot be
        // indexed.
        List<TileV2> availableTiles =
            this.AllTiles.Where(tile => tile.GetTileType() == TileV2.TilesTypes.FREE_TILE).ToList();
        float time = 0;
        for (int i = 0; i < trapAmount; i++)
        {
            TileV2 tile = availableTiles[UnityEngine.Random.Range(0, availableTiles.Count)];
            tile.ChangeTilesType(TileV2.TilesTypes.TRAP_TILE);
            tile.DrawTile(this.Database.CurrentQuest.QuestLocation.TrapObject);
            this.TrapTiles.Add(tile);
            availableTiles.Remove(tile);
            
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

        // Only collect quests get quest items; the cast relies on a COLLECT type belonging to a
        // CollectQuest.
        if (this.Database.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL)
        {
            NormalQuest normalQuest = this.Database.CurrentQuest as NormalQuest;
            if (normalQuest.GetQuestType() == NormalQuest.QuestTypes.COLLECT)
            {
                this.DungeonV2.SpawnQuestItems(normalQuest as CollectQuest);
            }
        }

        // The chest range comes from global settings by quest length; an unknown length leaves
        // zero to zero, Random.Range returns 0 and no chest is drawn.
        Vector2Int chestAmount = Vector2Int.zero;
        switch (this.Database.CurrentQuest.QuestLength)
        {
            case BaseQuest.QuestLengths.SHORT:
                chestAmount = globalVariableInstance.ShortQuestChestAmounts;
                break;
            case BaseQuest.QuestLengths.MEDIUM:
                chestAmount = globalVariableInstance.MediumQuestChestAmount;
                break;
            case BaseQuest.QuestLengths.LONG:
                chestAmount = globalVariableInstance.LongQuestChestAmount;
                break;
            default:
                break;
        }

        int amount = UnityEngine.Random.Range(chestAmount.x, chestAmount.y);
        QuestMapSimpleEffect chestQuantityMultiplier = this.DungeonV2.QuestMapManager.GetSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.FULL_OF_RICHES);
        if (chestQuantityMultiplier != null)
        {
            amount *= chestQuantityMultiplier.Magnitude;
        }

        // Candidate chest spots are tiles already typed as chests and not marked Static; spots
        // left unused become free tiles after the loop.
        List<TileV2> chestTiles = this.AllTiles
            .Where(tile => tile.GetTileType() == TileV2.TilesTypes.CHEST_TILE && tile.Static == false).ToList();

        // Weights for the quest's difficulty; each difficulty is expected to have an entry in
        // StandardChestDistributions.
        GlobalVariableTable.DifficultyChestDistribution distribution =
            globalVariableInstance.StandardChestDistributions.FirstOrDefault(distribution =>
                distribution.Difficulty == this.Database.CurrentQuest.Difficulty);

        // Sum of all five weights; the roll for each chest is spread over this range.
        float totalweight = distribution.CommonChestWeight + distribution.UncommonChestWeight +
                            distribution.RareChestWeight + distribution.EpicChestWeight +
                            distribution.LegendaryChestWeight;
        // Stops early once chest spots run out, so a count raised by FULL_OF_RICHES never picks
        // from an empty list.
        for (int i = 0; i < amount; i++)
        {
            if (chestTiles.Count == 0)
            {
                break;
            }

            TileV2 tile = chestTiles[UnityEngine.Random.Range(0, chestTiles.Count)];
            tile.DrawTile(DungeonV2.ChestObject);
            ChestTile chestTile = tile.Object.GetComponent<ChestTile>();

            // The roll is compared against running sums of the weights in tier order. Example:
            // weights 50, 30, 15, 4 and 1 give a total of 100; a roll of 82 is not below 50 or 80
            // but is below 95, so the chest is RARE.
            float randomValue = UnityEngine.Random.Range(0f, totalweight);
            if (randomValue < distribution.CommonChestWeight)
            {
                chestTile.ChestTier = UtilityClass.Tiers.COMMON;
            }
            else if (randomValue < distribution.CommonChestWeight + distribution.UncommonChestWeight)
            {
                chestTile.ChestTier = UtilityClass.Tiers.UNCOMMON;
            }
            else if (randomValue < distribution.CommonChestWeight + distribution.UncommonChestWeight +
                     distribution.RareChestWeight)
            {
                chestTile.ChestTier = UtilityClass.Tiers.RARE;
            }
            else if (randomValue < distribution.CommonChestWeight + distribution.UncommonChestWeight +
                     distribution.RareChestWeight + distribution.EpicChestWeight)
            {
                chestTile.ChestTier = UtilityClass.Tiers.EPIC;
            }
            else if (randomValue < distribution.CommonChestWeight + distribution.UncommonChestWeight +
                     distribution.RareChestWeight + distribution.EpicChestWeight + distribution.LegendaryChestWeight)
            {
                chestTile.ChestTier = UtilityClass.Tiers.LEGENDARY;
            }

            chestTiles.Remove(tile);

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

        foreach (TileV2 tile in chestTiles)
        {
            tile.ChangeTilesType(TileV2.TilesTypes.FREE_TILE);
        }

        // Resource range comes from the quest location and depends on the quest length; an unknown
        // length leaves zero.
        Vector2Int ressourceAmount = Vector2Int.zero;
        switch (this.Database.CurrentQuest.QuestLength)
        {
            case BaseQuest.QuestLengths.SHORT:
                ressourceAmount = this.Database.CurrentQuest.QuestLocation.RessourceAmountShort;
                break;
            case BaseQuest.QuestLengths.MEDIUM:
                ressourceAmount = this.Database.CurrentQuest.QuestLocation.RessourceAmountMedium;
                break;
            case BaseQuest.QuestLengths.LONG:
                ressourceAmount = this.Database.CurrentQuest.QuestLocation.RessourceAmountLong;
                break;
            default:
                break;
        }


        // Random.Range on the int bounds excludes the top value, then the global
        // ResourcesSpawnMultiplier scales the result and it is rounded.
        int ressourceAmountRandom = Mathf.RoundToInt(UnityEngine.Random.Range(ressourceAmount.x, ressourceAmount.y) *
                                                     GlobalVariableTable.GetInstance().ResourcesSpawnMultiplier);
        QuestMapSimpleEffect ressourceQuantityMultiplier = this.QuestMapManager.GetSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.FULL_OF_RESSOURCES);
        if (ressourceQuantityMultiplier != null)
        {
            // Magnitude is read as a percentage added on top: 10 resources with a Magnitude of 50
            // become 15.
            ressourceAmountRandom += Mathf.RoundToInt(ressourceAmountRandom * (ressourceQuantityMultiplier.Magnitude/100f));
        }
        // Resource spots are tiles typed RESSOURCE_TILE; the loop ends when either the count or
        // the spots run out.
        List<TileV2> validTiles =
            this.AllTiles.Where(tile => tile.GetTileType() == TileV2.TilesTypes.RESSOURCE_TILE).ToList();
      
        int count = 0;
        while (ressourceAmountRandom > 0 && validTiles.Count > 0)
        {
            TileV2 searchedTile = validTiles[UnityEngine.Random.Range(0, validTiles.Count)];
            // The roll covers the summed weights and is split into ore, then herbs, then wood.
            // Example: ore 2, herbs 3 and wood 5 give a range of 10; a roll of 4.2 is at least 2
            // and below 5, so the tile becomes herbs.
            float choice = UnityEngine.Random.Range(0f,
                this.Database.CurrentQuest.QuestLocation.HerbsWeight +
                this.Database.CurrentQuest.QuestLocation.WoodWeight +
                this.Database.CurrentQuest.QuestLocation.OreWeight);
            if (choice < this.Database.CurrentQuest.QuestLocation.OreWeight)
            {
                searchedTile.ChangeTilesType(TileV2.TilesTypes.ORE_TILE);
                searchedTile.DrawTile(this.Database.CurrentQuest.QuestLocation.OreRessourceObject);
            }
            else if (this.Database.CurrentQuest.QuestLocation.OreWeight <= choice && choice <
                     this.Database.CurrentQuest.QuestLocation.OreWeight +
                     this.Database.CurrentQuest.QuestLocation.HerbsWeight)
            {
                searchedTile.ChangeTilesType(TileV2.TilesTypes.HERBS_TILE);
                searchedTile.DrawTile(this.Database.CurrentQuest.QuestLocation.HerbsRessourceObject);
            }
            else if (this.Database.CurrentQuest.QuestLocation.OreWeight +
                     this.Database.CurrentQuest.QuestLocation.HerbsWeight <= choice &&
                     choice < this.Database.CurrentQuest.QuestLocation.OreWeight +
                     this.Database.CurrentQuest.QuestLocation.HerbsWeight +
                     this.Database.CurrentQuest.QuestLocation.WoodWeight)
            {
                searchedTile.ChangeTilesType(TileV2.TilesTypes.WOOD_TILE);
                searchedTile.DrawTile(this.Database.CurrentQuest.QuestLocation.WoodRessourceObject);
            }

            // The tile leaves the pool whichever branch ran, so each tile is picked at most once.
            validTiles.Remove(searchedTile);
            
            ressourceAmountRandom--;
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

        // Resource spots that got nothing become free tiles.
        foreach (TileV2 tile in validTiles)
        {
            tile.ChangeTilesType(TileV2.TilesTypes.FREE_TILE);
        }

        // Releases the DrawDungeon loop that waits on this flag.
        this.DrawingMapDone = true;
    }
    
    //draws the dungeon with given dungeon information
    public IEnumerator DrawDungeon(DungeonV2.DungeonV2Information dungeonV2Information, GlobalSceneManager globalSceneManager, QuestMapSceneInitSceneManager questMapSceneInitSceneManager)
    {
        // Same branching as the other DrawDungeon, but the DungeonV2Information is passed on; on
        // the random path enemies are spawned from it only after DrawingMapDone turns true.
        if (this.Database.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL)
        {
            NormalQuest normalQuest = this.Database.CurrentQuest as NormalQuest;
            if (normalQuest.GetQuestType() != NormalQuest.QuestTypes.SURVIVAL)
            {
                this.DrawingMapDone = false;
                globalSceneManager.StartCoroutine(DrawRandomlyGeneratedMap(dungeonV2Information, globalSceneManager));
                while (!this.DrawingMapDone)
                {
                    yield return new WaitForFixedUpdate();
                }

                this.DungeonV2.SpawnEnemies(dungeonV2Information);
            }
            else
            {
                DrawStaticDungeon(normalQuest.QuestLocation.GetSurvivalRoom(), dungeonV2Information);
            }
        }
        else
        {
            SpecialQuest specialQuest = this.Database.CurrentQuest as SpecialQuest;
            DrawStaticDungeon(specialQuest.GetStaticQuestMap(), dungeonV2Information);
        }

        questMapSceneInitSceneManager.CoroutineDone = true;
    }

    /// <summary>
    /// Works like DrawStaticQuestMap, but initialises the single room from the first RoomV2s entry,
    /// which has to exist, and initialises monsters from the information by position.
    /// </summary>
    public void DrawStaticDungeon(GameObject staticMapObject, DungeonV2.DungeonV2Information dungeonV2Information)
    {
        StaticQuestMap scriptCompo =
            Instantiate(staticMapObject, this.QuestMapScene.transform).GetComponent<StaticQuestMap>();
        
        this.AllTiles.Clear();
        this.AllTiles.AddRange(scriptCompo.AllTiles);

        RoomV2.RoomInformation roomInformation = dungeonV2Information.RoomV2s[0];
        
        RoomV2 room = new RoomV2();
        room.MapLocation = Vector2Int.zero;
        room.RoomType = RoomV2.RoomTypes.STATIC_QUESTMAP;
        room.RoomSize = new Vector2Int(scriptCompo.MaxWidth, scriptCompo.MaxHeight);
        room.AllTiles.AddRange(this.AllTiles);
        this.Rooms.Clear();
        this.Rooms.Add(room);
        room.StaticInit(this.DungeonV2, roomInformation);

        this.DungeonV2.QuestmapConditionalObjects.Clear();
        this.DungeonV2.AllTiles.Clear();
        this.DungeonV2.AllTiles.AddRange(this.AllTiles);
        this.DungeonV2.AllRooms.Clear();
        this.DungeonV2.AllRooms.AddRange(this.Rooms);
        this.DungeonV2.QuestmapConditionalObjects.AddRange(scriptCompo.QuestmapConditionalObjects);

        this.DungeonV2.QuestMapEnvironmentAudioSources.Clear();
        foreach (QuestMapEnvironmentAudioSource audioSource in scriptCompo.QuestMapEnvironmentAudioSources)
        {
            audioSource.Init(this.DungeonV2);
            this.DungeonV2.QuestMapEnvironmentAudioSources.Add(audioSource);
        }
        
        // Monster figures are paired with information entries by index, and figures beyond the
        // list get the plain StaticInit. Example: three figures and two entries initialise the
        // first two from entries 0 and 1 and the third without one.
        int monsterfigures = 0;
        foreach (MonsterFigure monsterFigure in scriptCompo.MonsterFigures)
        {
            if (monsterfigures < dungeonV2Information.MonsterFigureInformations.Count)
            {
                monsterFigure.StaticInit(this.DungeonV2, dungeonV2Information.MonsterFigureInformations[monsterfigures]);
            }
            else
            {
                monsterFigure.StaticInit(this.DungeonV2);
            }

            monsterfigures++;
        }

        this.DungeonV2.MonsterFigures.Clear();
        this.DungeonV2.MonsterFigures.AddRange(scriptCompo.MonsterFigures);
        this.DungeonV2.QuestMapManager.QuestMapLight = scriptCompo.Light;
    }
    
    /// <summary>
    /// Draws the rooms from the given information, then links tiles and draws walls; unlike the
    /// other overload it places no traps, chests or resources.
    /// </summary>
    public IEnumerator DrawRandomlyGeneratedMap(DungeonV2.DungeonV2Information dungeonV2Information, GlobalSceneManager globalSceneManager)
    {
        this.DrawingDungeonDone = false;
        // DungeonV2 receives the whole quest here rather than its location; the wait works as in
        // the other overload.
        globalSceneManager.StartCoroutine(this.DungeonV2.DrawDungeon(dungeonV2Information, this.MapSize,
            this.Database.CurrentQuest, this, globalSceneManager));
        while (!this.DrawingDungeonDone)
        {
            yield return new WaitForFixedUpdate();
        }        
        this.AllTiles.Clear();
        this.AllTiles.AddRange(this.DungeonV2.AllTiles);

        ConnectAllTiles();
        DrawWalls();

        this.DrawingMapDone = true;
    }

    //creates/structures a new dungeon to be worked on by the main draw methods
    public void GenerateNewDungeon()
    {
        //create rooms and basic connections
        for (int i = 0; i < this.MapSize.x; i++)
        {
            // Each room is linked to the room on its left and the one below, so every adjacent
            // pair gets exactly one edge; a 3 by 3 map gets 9 rooms and 12 edges. Rooms and Edges
            // are expected to be empty beforehand, because GetRoom returns the first match.
            for (int j = 0; j < this.MapSize.y; j++)
            {
                RoomV2 room = new RoomV2();
                room.MapLocation = new Vector2Int(i, j);
                this.Rooms.Add(room);

                // The two branches differ only in the left edge; both add the edge to the room
                // below when j > 0.
                if (i > 0)
                {
                    this.Edges.Add(new EdgeV2()
                    {
                        Room1 = room,
                        Room2 = GetRoom(i - 1, j)
                    });

                    if (j > 0)
                    {
                        this.Edges.Add(new EdgeV2()
                        {
                            Room1 = room,
                            Room2 = GetRoom(i, j - 1)
                        });
                    }
                }
                else
                {
                    if (j > 0)
                    {
                        this.Edges.Add(new EdgeV2()
                        {
                            Room1 = room,
                            Room2 = GetRoom(i, j - 1)
                        });
                    }
                }
            }
        }

        //find random start room in the dungeon
        StartRoom = Rooms[UnityEngine.Random.Range(0, Rooms.Count)];
        // The start room is drawn from all rooms at random, flagged, and later handed to DungeonV2
        // after drawing.
        StartRoom.Start = true;
        //find rooms edges, add one randomly and start creating new edges based on it
        List<EdgeV2> StartRoomList =
            Edges.Where(ed => ed.Room1 == StartRoom || ed.Room2 == StartRoom).ToList();
        // One of the start room's edges is kept as the first used edge and removed from the pool.
        // Its other room is not added to CurrentRooms, so that room still joins through the loop
        // below like any other.
        EdgeV2 FirstEd = StartRoomList[UnityEngine.Random.Range(0, StartRoomList.Count)];
        List<EdgeV2> UsedEdges = new List<EdgeV2>()
        {
            FirstEd
        };
        // The pool is reordered here, and FirstOrDefault below takes the first qualifying edge in
        // that order.
        UtilityClass.Shuffle(ref Edges);

        //creating new edges
        List<RoomV2> CurrentRooms = new List<RoomV2>();
        CurrentRooms.Add(StartRoom);
        Edges.Remove(FirstEd);
        // Grows a spanning tree: each pass takes the first pool edge with exactly one end already
        // reached and adds the other end. The loop therefore runs Rooms.Count - 1 times, and every
        // room becomes reachable from the start room. Because the grid is connected, such an edge
        // exists while rooms remain unreached.
        while (CurrentRooms.Count < Rooms.Count)
        {
            EdgeV2 newEdge = Edges.FirstOrDefault(ed =>
                CurrentRooms.Contains(ed.Room1) && !CurrentRooms.Contains(ed.Room2) || CurrentRooms.Contains(ed.Room2) &&
                !CurrentRooms.Contains(ed.Room1));
            UsedEdges.Add(newEdge);
            Edges.Remove(newEdge);

            // Whichever end is not yet reached is added.
            if (!CurrentRooms.Contains(newEdge.Room1))
            {
                CurrentRooms.Add(newEdge.Room1);
            }
            else
            {
                CurrentRooms.Add(newEdge.Room2);
            }
        }

        //adding a few more edges to create alternative paths
        int amount = UnityEngine.Random.Range(Mathf.RoundToInt(0.5f * Edges.Count),
            Mathf.RoundToInt(0.75f * Edges.Count));
        // Between half and three quarters of the leftover edges, rounded, are added to make loops.
        // Example: on a 3 by 3 map, 12 edges minus the first edge and 8 tree edges leave 3; 1.5
        // and 2.25 both round to 2, and Random.Range(2, 2) returns 2, so two extra edges are
        // added.
        for (int i = 0; i < amount; i++)
        {
            EdgeV2 edge = Edges[UnityEngine.Random.Range(0, Edges.Count)];
            UsedEdges.Add(edge);
            Edges.Remove(edge);
        }

        // From here Edges holds only the used edges; the rest are dropped.
        this.Edges = UsedEdges;

        // Each used edge makes both rooms list each other as neighbours.
        foreach (EdgeV2 edge in UsedEdges)
        {
            edge.Room1.Neighbors.Add(edge.Room2);
            edge.Room2.Neighbors.Add(edge.Room1);
        }
    }

    /// <summary>
    /// Tiles of the current map, replaced by each draw method; ConnectAllTiles, DrawWalls and the
    /// placement queries read this list.
    /// </summary>
    public List<TileV2> AllTiles = new List<TileV2>();

    /// <summary>
    /// Completion flags polled by the waiting coroutines; each is set false right before its child
    /// coroutine starts.
    /// </summary>
    public bool DrawingMapDone = false;
    public bool DrawingDungeonDone = false;

    public enum Directions
    {
        LEFT,
        RIGHT,
        BOTTOM,
        TOP
    }

    /// <summary>
    /// Size category that Init chooses and copies into DungeonV2.
    /// </summary>
    public enum MapSizes
    {
        SMALL,
        MEDIUM,
        BIG
    }
}
