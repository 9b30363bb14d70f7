/*
 * Builds and runs a tile-based quest map: it draws rooms one after another through coroutines,
 * places the adventurer, enemies, points of interest and quest items on the resulting tiles, and
 * advances every figure once per turn. The room list and tile list filled by the drawing
 * coroutines are the shared state that every later spawn and pathfinding method reads, so drawing
 * must finish before anything is spawned. A new map picks counts and rooms at random from the
 * global variable table, while a saved map is rebuilt from a DungeonV2Information snapshot that
 * GetDungeonInformation produces. Tile searches use Manhattan distance, both for range queries and
 * as the A* estimate in FindPathBetween.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using MyBox;
using UnityEngine;
using Kryz.CharacterStats;

public class DungeonV2 : MonoBehaviour, DialogueSystem.IDialogueSystemHandler
{
    /// <summary>
    /// Each of these has its volume refreshed at the end of every turn.
    /// </summary>
    public List<QuestMapEnvironmentAudioSource> QuestMapEnvironmentAudioSources = new List<QuestMapEnvironmentAudioSource>();

    /// <summary>
    /// Flat list of every tile of every room, rebuilt by DrawDungeon and searched linearly by every
    /// location lookup in this class.
    /// </summary>
    public List<TileV2> AllTiles = new List<TileV2>();

    /// <summary>
    /// Filled from tiles already flagged Explored when a saved map is redrawn.
    /// </summary>
    public List<TileV2> ExploredTiles = new List<TileV2>();

    public List<RoomV2> AllRooms = new List<RoomV2>();

    public List<MonsterFigure> MonsterFigures = new List<MonsterFigure>();

    public List<QuestItemTile> QuestItemTiles = new List<QuestItemTile>();

    public List<Canvas> Canvases;

    public MonsterFigure BossFigure;
    public AdventurerFigure AdventurerFigure;

    public List<QuestmapConditionalObjects> QuestmapConditionalObjects = new List<QuestmapConditionalObjects>();

    /// <summary>
    /// Room that receives no random enemies, boss or quest items; it is removed from every room
    /// pool used for spawning.
    /// </summary>
    public RoomV2 StartRoom;

    public GameObject WorldSpaceCanvas;
    public GameObject ChestObject;
    public GameObject AdventurerFigurePrefab;

    public GameObject MonsterFigurePrefab;
    public GameObject MonsterTargetFigurePrefab;
    public GameObject MonsterEliteFigurePrefab;

    public QuestMapManager QuestMapManager;
    public DialogueSystem DialogueSystem;
    public Transform QuestMapTransform;
    /// <summary>
    /// Chooses the minimum room distance between the start room and the boss in SpawnEnemies: SMALL
    /// 1, MEDIUM 2, BIG 3.
    /// </summary>
    public RandomDungeonGeneratorV2.MapSizes CurrentMapSize;

    public CinemachineVirtualCamera CinemachineVirtualCamera;
    /// <summary>
    /// Set only when at least one elite is spawned by SpawnEnemies; read through
    /// DungeonHasGeneratedElites.
    /// </summary>
    bool DungeonHasElites = false;
    Database Database;
    /// <summary>
    /// Reset to zero at the start of every IterateATurn.
    /// </summary>
    public int EndTurnCounter = 0; 
    /// <summary>
    /// Turns left until the next periodic morale loss; counted down once per IterateATurn and only
    /// acted on under the spooky-place effect.
    /// </summary>
    [SerializeField]private int Steps;
    /// <summary>
    /// Handshake flag for DrawDungeon: cleared before each room starts generating and polled until
    /// it becomes true again.
    /// </summary>
    public bool DrawingRoomsDone;

    /// <summary>
    /// Must run before any method that reads Database, since every quest lookup goes through it; it
    /// also registers this dungeon on the database.
    /// </summary>
    public void Init(Database database)
    {
        this.Database = database;
        Database.DungeonV2 = this;
        // Random.Range with ints excludes the upper bound, so the first morale countdown is 25 to
        // 35 turns.
        Steps = Random.Range(25, 36);
    }

    /// <summary>
    /// Only special quests have conditional objects evaluated; each object receives the quest and
    /// the map manager to decide for itself.
    /// </summary>
    public void CheckConditionalQuestMapObjects()
    {
        if (Database.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
        {
            SpecialQuest specialQuest = Database.CurrentQuest as SpecialQuest;
            foreach (var questmapConditionalObject in QuestmapConditionalObjects)
            {
                questmapConditionalObject.CheckCondition(specialQuest, QuestMapManager);
            }

        }
    }

    /// <summary>
    /// Returns the first tile at that grid location, or null when no tile matches.
    /// </summary>
    public TileV2 GetTile(Vector2Int location)
    {
        return AllTiles.FirstOrDefault(tile => tile.Location == location);
    }

    /// <summary>
    /// Advances one turn: the adventurer moves, then every monster and the boss act, the morale
    /// countdown ticks, and the ambient audio volumes are refreshed. The lock keyed on this dungeon
    /// is held on QuestMapManager for the whole sequence and released at the end.
    /// </summary>
    public void IterateATurn()
    {
        EndTurnCounter = 0;
        QuestMapManager.AddLock(this);
        AdventurerFigure.moveToPositionAsync();
        foreach (var monsterFigure in MonsterFigures)
        {
            monsterFigure.IterateATurn();
        }

        if (BossFigure!=null)
        {
            BossFigure.IterateATurn();
        }
        // The countdown only resets when it hits exactly zero while the spooky-place effect is
        // present; on reset a new count is drawn from the table range and the periodic morale loss
        // is applied.
        Steps--;
        if (Steps == 0 && QuestMapManager.HasQuestMapEffect(GeneralIDListClass.QE_SpookyPlace))
        {
            GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
            Steps = Random.Range(globalVariableTable.StepsUntilMoraleLossRange.MinValue,
                globalVariableTable.StepsUntilMoraleLossRange.MaxExclValue);
            QuestMapManager.ReduceMorale(globalVariableTable.PeriodicMoraleLoss);
        }

        foreach (var environmentAudioSource in QuestMapEnvironmentAudioSources)
        {
            environmentAudioSource.UpdateVolume();
        }
        QuestMapManager.RemoveLock(this);
    }

    /// <summary>
    /// Camping is allowed only when neither the boss nor any undefeated monster is in the CHASING
    /// state.
    /// </summary>
    public void CheckCampButton()
    {
        bool canCamp = true;
        if (BossFigure != null && BossFigure.CurrentEnemyState == MonsterFigure.EnemyStates.CHASING)
        {
            canCamp = false;
        }

        if (canCamp)
        {
            // FirstOrDefault yields null when no monster matches, and Unity's object-to-bool
            // conversion turns that into false, so negating it gives true exactly when no
            // undefeated chaser exists.
            canCamp = !MonsterFigures.FirstOrDefault(figure =>
                figure.IsDefeated() is false &&
                figure.CurrentEnemyState is MonsterFigure.EnemyStates.CHASING);
        }

        QuestMapManager.CampButton.Button.interactable = canCamp;
    }

    /// <summary>
    /// Copies the figure references from another dungeon; the MonsterFigures list is shared by
    /// reference, so later changes through either dungeon affect the same list.
    /// </summary>
    public void SetDungeon(DungeonV2 dungeonV2)
    {
        AdventurerFigure = dungeonV2.AdventurerFigure;
        MonsterFigures = dungeonV2.MonsterFigures;
        BossFigure = dungeonV2.BossFigure;
    }

    /// <summary>
    /// Hides every listed canvas and locks the quest map with the DialogueSystem as the key;
    /// HandleOnEndDialogue reverses both with the same key.
    /// </summary>
    public void StartPlayDialogue(Dialogue dialogue)
    {
        foreach (var canvase in Canvases)
        {
            canvase.gameObject.SetActive(false);
        }
            
        QuestMapManager.AddLock(DialogueSystem);
        DialogueSystem.InitWindow(dialogue, this);
        DialogueSystem.gameObject.SetActive(true);
    }

    /// <summary>
    /// Places a new adventurer figure either on the map's START_TILE, when no figure exists yet, or
    /// on the tile the existing figure stands on. The camera is then pointed at the new figure and
    /// it is parented under the quest map.
    /// </summary>
    public void SpawnAdventurerFigure(ControllerInputManager controllerInputManager)
    {
        TileV2 startTile;

        if (AdventurerFigure == null)
        {
            startTile = AllTiles.FirstOrDefault(tile => tile.GetTileType() == TileV2.TilesTypes.START_TILE);
        }
        else
        {
            // Looks the tile up by location in AllTiles rather than reusing CurrentTile directly,
            // so the tile used is the one in this dungeon's current tile list.
            startTile = AllTiles.FirstOrDefault(t => t.Location == AdventurerFigure.CurrentTile.Location);
        }

        var adventurerFigure = Instantiate(AdventurerFigurePrefab, startTile.transform.position,
            Quaternion.identity).GetComponent<AdventurerFigure>();
        adventurerFigure.Init(startTile, this, CinemachineVirtualCamera, controllerInputManager);
        QuestMapManager.CameraBehaviour.SetQuestMapCamera(adventurerFigure.transform);
        adventurerFigure.transform.parent = QuestMapTransform;
    }

    /// <summary>
    /// Restores the adventurer from a snapshot, where the saved tile location is a two-element
    /// array read as x then y.
    /// </summary>
    public void SpawnAdventurerFigure(DungeonV2Information dungeonV2Information,
        ControllerInputManager controllerInputManager)
    {
        var startTile = AllTiles.FirstOrDefault(tile =>
            tile.Location.x == dungeonV2Information.CurrentAdventurerFigureInformation.CurrentTileLocation[0]
            && tile.Location.y == dungeonV2Information.CurrentAdventurerFigureInformation.CurrentTileLocation[1]);

        var adventurerFigure = Instantiate(AdventurerFigurePrefab, startTile.transform.position,
            Quaternion.identity).GetComponent<AdventurerFigure>();
        adventurerFigure.Init(startTile, this, CinemachineVirtualCamera, controllerInputManager);
        QuestMapManager.CameraBehaviour.SetQuestMapCamera(adventurerFigure.transform);
        adventurerFigure.transform.parent = QuestMapTransform;
    }

    /// <summary>
    /// Turns POINT_OF_INTEREST tiles into world-event tiles for normal quests other than survival.
    /// Each pick removes both the tile and the event from their pools, so no tile or event is used
    /// twice, and the loop stops early once either pool is empty. Any POI tiles left unused become
    /// free tiles.
    /// </summary>
    public void SpawnPointOfInterestObjects(BaseQuest baseQuest)
    {
        if (baseQuest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL &&
            (baseQuest as NormalQuest).GetQuestType() != NormalQuest.QuestTypes.SURVIVAL)
        {
            List<TileV2> tilesToTakeFrom =
                AllTiles.Where(tile => tile.GetTileType() == TileV2.TilesTypes.POINT_OF_INTEREST_TILE).ToList();

            List<WorldEvent> possibleWorldEvents = new List<WorldEvent>();
            possibleWorldEvents.AddRange(baseQuest.QuestLocation.GetAvailablePointOfInterest(Database));
            
            GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
            int numberToSpawn = 0;
            // A quest length outside these three cases leaves the count at zero, so no events are
            // placed and all POI tiles are freed.
            switch (baseQuest.QuestLength)
            {
                case BaseQuest.QuestLengths.SHORT:
                    numberToSpawn = Random.Range(globalVariableTable.PointOfInterestAmountRangeShortQuest.MinValue, globalVariableTable.PointOfInterestAmountRangeShortQuest.MaxExclValue);
                    break;
                case BaseQuest.QuestLengths.MEDIUM:
                    numberToSpawn = Random.Range(globalVariableTable.PointOfInterestAmountRangeMediumQuest.MinValue, globalVariableTable.PointOfInterestAmountRangeMediumQuest.MaxExclValue);
                    break;
                case BaseQuest.QuestLengths.LONG:
                    numberToSpawn = Random.Range(globalVariableTable.PointOfInterestAmountRangeLongQuest.MinValue, globalVariableTable.PointOfInterestAmountRangeLongQuest.MaxExclValue);
                    break;
            }
            
            for (int i = 0; i < numberToSpawn; i++)
            {
                if (tilesToTakeFrom.Count <= 0 || possibleWorldEvents.Count <= 0)
                {
                    break;
                }

                // Random.Range with ints excludes the upper bound, so the index is always inside
                // the current list.
                TileV2 tileToDrawOn = tilesToTakeFrom[Random.Range(0, tilesToTakeFrom.Count)];
                int worldEventIndex = Random.Range(0, possibleWorldEvents.Count);
                WorldEvent worldEvent = possibleWorldEvents[worldEventIndex];

                if (worldEventIndex >= 0)
                {
                    if (worldEvent.Cooldown)
                    {
                        // Events flagged with a cooldown are recorded on the database with their
                        // minimum cooldown as soon as they are placed.
                        Database.WorldEventsCooldown.Add(new Database.WorldEventOnCooldownStruct()
                        {
                            ID = worldEvent.ID, Cooldown = worldEvent.MinCooldown
                        });
                    }
                    
                    // The draw index is the event's position in the location's full
                    // point-of-interest list, not in the filtered list of available events.
                    tileToDrawOn.DrawTile(worldEvent.Prefab, baseQuest.QuestLocation.GetAllPointOfInterests().IndexOf(worldEvent));
                    var eventTile = tileToDrawOn.Object.GetComponent<EventTile>();
                    eventTile.WorldEvents = new List<WorldEvent>();
                    // The event tile receives its own instantiated copy of the event, so the
                    // shared event asset is not the object stored on the tile.
                    eventTile.WorldEvents.Add(Instantiate(worldEvent));
                    tilesToTakeFrom.Remove(tileToDrawOn);
                    possibleWorldEvents.Remove(worldEvent);
                }
            }

            foreach (var tile in tilesToTakeFrom)
            {
                tile.ChangeTilesType(TileV2.TilesTypes.FREE_TILE);
            }
        }
    }

    private void OnDisable()
    {
    }

    private void OnEnable()
    {
    }

    /// <summary>
    /// On first call picks Amount random free, non-static tiles outside the start room, marks them
    /// as quest-item tiles and draws the item prefab. When QuestItemTiles already has entries, the
    /// list is instead rebuilt from the tiles already typed QUESTITEM_TILE, so existing items are
    /// re-registered without placing new ones.
    /// </summary>
    public void SpawnQuestItems(CollectQuest collectQuest)
    {
        if (QuestItemTiles.Count == 0)
        {
            List<TileV2> tilesToTakeFrom = AllTiles.Where(tile =>
                tile.GetTileType() == TileV2.TilesTypes.FREE_TILE &&
                tile.Static is false && !StartRoom.AllTiles.Contains(tile)).ToList();

            for (int i = 0; i < collectQuest.Amount; i++)
            {
                TileV2 tileV2 = tilesToTakeFrom[Random.Range(0, tilesToTakeFrom.Count)];
                tileV2.ChangeTilesType(TileV2.TilesTypes.QUESTITEM_TILE);
                tileV2.DrawTile(collectQuest.QuestItemPrefab);
                QuestItemTiles.Add(tileV2.GetInteractableTile() as QuestItemTile);
                // Removing the chosen tile keeps two items from landing on the same tile.
                tilesToTakeFrom.Remove(tileV2);
            }
        }
        else
        {
            QuestItemTiles.Clear();
            foreach (var tile in AllTiles.Where(tile => tile.GetTileType() == TileV2.TilesTypes.QUESTITEM_TILE)
                         .ToList())
            {
                QuestItemTiles.Add(tile.GetInteractableTile() as QuestItemTile);
            }
        }
    }

    /// <summary>
    /// Generates each room in order on globalSceneManager's coroutine runner and waits, one fixed
    /// update at a time, until DrawingRoomsDone becomes true before appending that room's tiles to
    /// AllTiles. If the flag never turns true the loop waits indefinitely, and rooms are never
    /// generated in parallel. DrawingDungeonDone on the generator signals completion to the caller.
    /// </summary>
    public IEnumerator DrawDungeon(List<RoomV2> roomV2s, Vector2Int mapSize, QuestLocation questLocation,
        GlobalSceneManager globalSceneManager, RandomDungeonGeneratorV2 randomDungeonGeneratorV2)
    {
        AllRooms.Clear();
        AllRooms.AddRange(roomV2s);
        AllTiles.Clear();
        
        foreach (var roomv2 in roomV2s)
        {
            DrawingRoomsDone = false;
            globalSceneManager.StartCoroutine(roomv2.GenerateRoom(mapSize, questLocation, QuestMapTransform, this, globalSceneManager));
            while (!DrawingRoomsDone)
            {
                yield return new WaitForFixedUpdate();
            }
            AllTiles.AddRange(roomv2.AllTiles);
        }

        randomDungeonGeneratorV2.DrawingDungeonDone = true;
    }
    /// <summary>
    /// Rebuilds the rooms from saved room information, copying location, size, prefab index, type
    /// and start flag from two-element arrays, then generates each room with the same one-at-a-time
    /// DrawingRoomsDone handshake. Tiles saved as explored are added to ExploredTiles once all
    /// rooms exist.
    /// </summary>
    public IEnumerator DrawDungeon(DungeonV2Information dungeonV2Information, Vector2Int mapSize, BaseQuest baseQuest,
                                    RandomDungeonGeneratorV2 randomDungeonGeneratorV2, GlobalSceneManager globalSceneManager)
    {
        AllRooms.Clear();
        AllTiles.Clear();
        
        foreach (var roomInformation in dungeonV2Information.RoomV2s)
        {
            RoomV2 roomV2 = new RoomV2();
            roomV2.MapLocation = new Vector2Int(roomInformation.MapLocation[0], roomInformation.MapLocation[1]);
            roomV2.PrefabIndex = roomInformation.PrefabIndex;
            roomV2.RoomSize = new Vector2Int(roomInformation.RoomSize[0], roomInformation.RoomSize[1]);
            roomV2.RoomType = roomInformation.RoomType;
            roomV2.Start = roomInformation.Start;
            
            DrawingRoomsDone = false;
            globalSceneManager.StartCoroutine(roomV2.GenerateRoom(roomInformation, mapSize, baseQuest, QuestMapTransform, this, globalSceneManager));
            while (!DrawingRoomsDone)
            {
                yield return new WaitForFixedUpdate();
            }
            AllRooms.Add(roomV2);
            AllTiles.AddRange(roomV2.AllTiles);
        }

        
        ExploredTiles.AddRange(AllTiles.Where(tile => tile.Explored));
        randomDungeonGeneratorV2.DrawingDungeonDone = true;
    }

    /// <summary>
    /// Recreates saved monsters for normal quests only, using the saved starting and current tile
    /// coordinates and the saved state, speed, radii and defeat flag. The elite prefab is chosen
    /// when the loaded encounter reports itself as elite, and null entries in the saved list are
    /// skipped.
    /// </summary>
    public void SpawnEnemies(DungeonV2Information dungeonV2Information)
    {
        if (Database.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL)
        {
            NormalQuest normalQuest = Database.CurrentQuest as NormalQuest;
            foreach (var monsterFigureInformation in dungeonV2Information.MonsterFigureInformations)
            {
                if (monsterFigureInformation != null)
                {
                    TileV2 StartingTile = AllTiles.FirstOrDefault(tile =>
                        tile.Location.x == monsterFigureInformation.StartingLocation[0] &&
                        tile.Location.y == monsterFigureInformation.StartingLocation[1]);

                    TileV2 TileV2 = AllTiles.FirstOrDefault(tile =>
                        tile.Location.x == monsterFigureInformation.CurrentTileLocation[0] &&
                        tile.Location.y == monsterFigureInformation.CurrentTileLocation[1]);

                    EnemyEncounter enemyEncounter =
                        monsterFigureInformation.EnemyEncounter.GetLoadedData(Database) as EnemyEncounter;

                    GameObject prefabToDraw;

                    if (!enemyEncounter.IsElite())
                    {
                        prefabToDraw = MonsterFigurePrefab;
                    }
                    else
                    {
                        prefabToDraw = MonsterEliteFigurePrefab;
                    }

                    // The figure is created at its current tile, while the starting tile is passed
                    // to Init separately.
                    var monsterFigure = Instantiate(prefabToDraw,
                        TileV2.transform.position, Quaternion.identity).GetComponent<MonsterFigure>();

                    monsterFigure.Init(StartingTile, TileV2, monsterFigureInformation.WanderingRadius,
                        monsterFigureInformation.DetectionRadius,
                        enemyEncounter, this,
                        monsterFigureInformation.Defeated, QuestMapManager, monsterFigureInformation.Speed,
                        monsterFigureInformation.CurrentEnemyState);
                    // The figure is added to the list of the dungeon held by QuestMapManager, not
                    // directly to this object's field.
                    QuestMapManager.Dungeon.MonsterFigures.Add(monsterFigure);

                    monsterFigure.transform.parent = QuestMapTransform;
                }
            }

            // The boss is restored only for hunt quests whose snapshot actually contains boss
            // information; GetDungeonInformation leaves it null when there is no boss.
            if (normalQuest.GetQuestType() == NormalQuest.QuestTypes.HUNT &&
                 dungeonV2Information.BossInformation != null)
            {
                TileV2 StartingTile = AllTiles.FirstOrDefault(tile =>
                    tile.Location.x == dungeonV2Information.BossInformation.StartingLocation[0] &&
                    tile.Location.y == dungeonV2Information.BossInformation.StartingLocation[1]);

                TileV2 TileV2 = AllTiles.FirstOrDefault(tile =>
                    tile.Location.x == dungeonV2Information.BossInformation.CurrentTileLocation[0] &&
                    tile.Location.y == dungeonV2Information.BossInformation.CurrentTileLocation[1]);

                var bossFigure = Instantiate(MonsterTargetFigurePrefab,
                    TileV2.transform.position, Quaternion.identity).GetComponent<MonsterFigure>();

                bossFigure.Init(StartingTile, TileV2, dungeonV2Information.BossInformation.WanderingRadius,
                    dungeonV2Information.BossInformation.DetectionRadius,
                    dungeonV2Information.BossInformation.EnemyEncounter.GetLoadedData(Database) as EnemyEncounter,
                    this,
                    dungeonV2Information.BossInformation.Defeated, QuestMapManager,
                    dungeonV2Information.BossInformation.Speed,
                    dungeonV2Information.BossInformation.CurrentEnemyState);

                QuestMapManager.Dungeon.BossFigure = bossFigure;

                bossFigure.transform.parent = QuestMapTransform;
            }
        }
    }

    /// <summary>
    /// Populates a freshly generated map for normal, non-survival quests: regular enemies, the hunt
    /// target, special encounters and elites, in that order. All four share one room pool that
    /// excludes the start room and is refilled from AllRooms whenever it runs empty, so enemies
    /// spread over distinct rooms before any room gets a second one. For example, with four
    /// non-start rooms and six enemies, each room gets one and two rooms get a second.
    /// </summary>
    public void SpawnEnemies()
    {
        // Get global variable table
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        int enemyLevelModifier = QuestMapManager.GetEnemyLevelModifier();

        if (Database.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL)
        {
            NormalQuest normalQuest = Database.CurrentQuest as NormalQuest;
            
            if (normalQuest.GetQuestType() != NormalQuest.QuestTypes.SURVIVAL)
            {
                int numberToSpawn = 0;
                // Short quests and any other length fall to the default branch and use the
                // small-map range.
                switch (QuestMapManager.GlobalDatabase.CurrentQuest.QuestLength)
                {
                    case BaseQuest.QuestLengths.MEDIUM:
                        numberToSpawn = Random.Range(globalVariableTable.MediumMapEnemyStartingAmount.MinValue, globalVariableTable.MediumMapEnemyStartingAmount.MaxExclValue); 
                        break;
                    case BaseQuest.QuestLengths.LONG:
                        numberToSpawn = Random.Range(globalVariableTable.BigMapEnemyStartingAmount.MinValue, globalVariableTable.BigMapEnemyStartingAmount.MaxExclValue);
                        break;
                    default:
                        numberToSpawn = Random.Range(globalVariableTable.SmallMapEnemyStartingAmount.MinValue, globalVariableTable.SmallMapEnemyStartingAmount.MaxExclValue);
                        break;
                }
                
                QuestMapSimpleEffect simpleEffect = QuestMapManager.GetSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.SWARMING_WITH_ENEMIES);
                if (simpleEffect != null)
                {
                    // The swarming effect adds a percentage of the base count, rounded with
                    // Mathf.RoundToInt: 6 enemies at magnitude 50 gives 6 + 3 = 9, while 5 at
                    // magnitude 50 gives 5 + RoundToInt(2.5) = 7, since halves round to the even
                    // number.
                    numberToSpawn += Mathf.RoundToInt(numberToSpawn * (simpleEffect.Magnitude / 100f));
                }

                if (normalQuest.GetQuestType() == NormalQuest.QuestTypes.CLEAR)
                {
                    ClearQuest clearQuest = QuestMapManager.GlobalDatabase.CurrentQuest as ClearQuest;
                    // Clear quests always get at least their required encounter number, even after
                    // the range roll and effect.
                    if (numberToSpawn < clearQuest.EncounterNumber)
                    {
                        numberToSpawn = clearQuest.EncounterNumber;
                    }
                }

                List<RoomV2> rooms = new List<RoomV2>();
                rooms.AddRange(AllRooms);
                rooms.Remove(StartRoom);

                for (int i = 0; i < numberToSpawn; i++)
                {
                    if (rooms.Count == 0)
                    {
                        rooms.AddRange(AllRooms);
                        rooms.Remove(StartRoom);
                    }

                    RoomV2 roomV2 = rooms[Random.Range(0, rooms.Count)];
                    rooms.Remove(roomV2);
                    
                    var monsterFigure = roomV2.SpawnEnemy(MonsterFigurePrefab, QuestMapManager.GlobalDatabase
                        .CurrentQuest.QuestLocation.GetRandomEnemyEncounter(QuestMapManager.GlobalDatabase.CurrentQuest.EnemyRank, 
                            QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty,
                            QuestMapManager.GetEnemyEncounterPoints(), enemyLevelModifier), this, QuestMapManager,
                                                            globalVariableTable.QuestmapEnemyStandardWanderingRadius, 
                                                            globalVariableTable.QuestmapEnemyStandardDetectionRadius, 
                                                            globalVariableTable.QuestmapEnemyStandardSpeed);
                    QuestMapManager.Dungeon.MonsterFigures.Add(monsterFigure);

                    monsterFigure.transform.parent = QuestMapTransform;
                }

                // The exact type check means only a quest whose runtime type is HuntQuest gets a
                // boss here.
                if (QuestMapManager.GlobalDatabase.CurrentQuest.GetType() == typeof(HuntQuest))
                {
                    HuntQuest huntquest = QuestMapManager.GlobalDatabase.CurrentQuest as HuntQuest;

                    if (rooms.Count == 0)
                    {
                        rooms.AddRange(AllRooms);
                        rooms.Remove(StartRoom);
                    }

                    RoomV2 roomV2 = rooms[Random.Range(0, rooms.Count)];

                    int integer = 0;
                    // Minimum grid distance between the start room's map location and the boss
                    // room; any other map size leaves it at zero, which every room satisfies.
                    switch (CurrentMapSize)
                    {
                        case RandomDungeonGeneratorV2.MapSizes.SMALL:
                            integer = 1;
                            break;
                        case RandomDungeonGeneratorV2.MapSizes.MEDIUM:
                            integer = 2;
                            break;
                        case RandomDungeonGeneratorV2.MapSizes.BIG:
                            integer = 3;
                            break;
                    }

                    // Rerolls up to 1000 random rooms looking for one far enough from the start
                    // room; if none qualifies, the last room drawn is used anyway. The boss room
                    // is not removed from the pool, so a later special encounter or elite may
                    // share it.
                    for (int attempts = 0; attempts < 1000; attempts++)
                    {
                        if (Vector2Int.Distance(StartRoom.MapLocation, roomV2.MapLocation) >= integer)
                        {
                            break;
                        }

                        roomV2 = rooms[Random.Range(0, rooms.Count)];
                    }

                    var bossEncounter = huntquest.BossEncounter
                        .GetNewInstance(QuestMapManager.GetEnemyEncounterPoints(), false) as BossEncounter;
                    // The boss encounter is a new instance with levels set from the quest
                    // difficulty and the same level modifier used for regular enemies.
                    bossEncounter.SetEnemyLevels(Database.CurrentQuest.Difficulty, enemyLevelModifier);
                    MonsterFigure monsterFigure = roomV2.SpawnEnemy(MonsterTargetFigurePrefab, bossEncounter, this,
                        QuestMapManager, globalVariableTable.QuestmapEnemyTargetStandardWanderingRadius, 
                        globalVariableTable.QuestmapEnemyTargetStandardDetectionRadius, globalVariableTable.QuestmapEnemyTargetStandardSpeed);

                    QuestMapManager.Dungeon.BossFigure = monsterFigure;

                    monsterFigure.transform.parent = QuestMapTransform;
                }

                foreach (var specialEncounter in QuestMapManager.GlobalDatabase.CurrentQuest.QuestLocation.SpecialEncounters)
                {
                    // Each special encounter of the location is checked independently: it spawns
                    // only when its random chance succeeds and its requirements hold for the
                    // current database state.
                    if (UtilityClass.RandomChance(specialEncounter.SpawnChance)
                        && specialEncounter.Requirements.DoesStateFulfillRequirements(Database))
                    {
                        if (rooms.Count == 0)
                        {
                            rooms.AddRange(AllRooms);
                            rooms.Remove(StartRoom);
                        }

                        RoomV2 roomV2 = rooms[Random.Range(0, rooms.Count)];
                        rooms.Remove(roomV2);
                        SpecialEncounter specialEncounterInstance = specialEncounter
                            .GetNewInstance(QuestMapManager.GetEnemyEncounterPoints(), false) as SpecialEncounter;
                        MonsterFigure monsterFigure = roomV2.SpawnEnemy(MonsterFigurePrefab,
                            specialEncounterInstance, this, QuestMapManager,
                            specialEncounter.WanderingRadius, specialEncounter.DetectionRange,
                            globalVariableTable.QuestmapSpecialEncounterTargetSpeed);
                        QuestMapManager.Dungeon.MonsterFigures.Add(monsterFigure);

                        monsterFigure.transform.parent = QuestMapTransform;
                    }
                }

                // Looks up the entry whose x equals the quest difficulty; y is the chance passed
                // to each roll and z the number of rolls, so the elite count is the number of
                // successful rolls. When no entry matches, FirstOrDefault yields the zero vector
                // and no rolls happen.
                Vector3Int eliteSpawnChance = globalVariableTable.EliteMaxSpawnChance.FirstOrDefault(spawnChange => spawnChange.x == QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty);
                int chance = 0;
                for (int i = 0; i < eliteSpawnChance.z; i++)
                {
                    if (UtilityClass.RandomChance(eliteSpawnChance.y))
                    {
                        chance++;
                    }
                }

                QuestMapSimpleEffect moreElitesEffect = QuestMapManager.GetSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.MORE_ELITES);
                if (moreElitesEffect!=null)
                {
                    // The more-elites effect adds its magnitude directly to the elite count rather
                    // than as a percentage.
                    chance += moreElitesEffect.Magnitude;
                }
                for (int i = 0; i < chance; i++)
                {
                    if (rooms.Count == 0)
                    {
                        rooms.AddRange(AllRooms);
                        rooms.Remove(StartRoom);
                    }

                    RoomV2 roomV2 = rooms[Random.Range(0, rooms.Count)];
                    rooms.Remove(roomV2);
                    var eliteEnemyEncounter = QuestMapManager.GlobalDatabase.CurrentQuest.QuestLocation.GetRandomEliteEnemyEncounter(
                        QuestMapManager.GlobalDatabase.CurrentQuest.EnemyRank, 
                        QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty,
                        QuestMapManager.GetEnemyEncounterPoints(), enemyLevelModifier);

                    var monsterFigure = roomV2.SpawnEnemy(MonsterEliteFigurePrefab, eliteEnemyEncounter, this, QuestMapManager,
                                                                                    globalVariableTable.QuestmapEnemyEliteStandardWanderingRadius, 
                                                                                    globalVariableTable.QuestmapEnemyStandardDetectionRadius, 
                                                                                    globalVariableTable.QuestmapEnemyEliteStandardSpeed);
                    QuestMapManager.Dungeon.MonsterFigures.Add(monsterFigure);

                    monsterFigure.transform.parent = QuestMapTransform;
                    DungeonHasElites = true;
                }
            }
        }
    }

    /// <summary>
    /// True once SpawnEnemies has placed at least one elite on this map; a map restored through the
    /// snapshot overload never sets it.
    /// </summary>
    public bool DungeonHasGeneratedElites()
    {
        return DungeonHasElites;
    }

    /// <summary>
    /// Collects every tile within a Manhattan distance of range from the starting tile that can be
    /// reached through neighbour links without leaving that distance. For example, range 1 from
    /// (2,2) gives at most five tiles: (2,2), (2,3), (3,2), (2,1) and (1,2), fewer where neighbours
    /// are missing.
    /// </summary>
    public List<TileV2> GetTilesInRange(TileV2 startingTile, int range)
    {
        List<TileV2> tiles = new List<TileV2>();
        GetTilesInRangeRecursive(startingTile, startingTile, range, ref tiles);
        return tiles;
    }

    /// <summary>
    /// Recursive flood fill: the distance is always measured from the original starting tile, not
    /// along the walked path, and a tile already in the list is not entered again, so each in-range
    /// tile is added once. Out-of-range tiles are never added and return immediately.
    /// </summary>
    private void GetTilesInRangeRecursive(TileV2 startingTile, TileV2 currentTile, int range, ref List<TileV2> tiles)
    {
        if (Mathf.Abs((startingTile.Location - currentTile.Location).x) +
            Mathf.Abs((startingTile.Location - currentTile.Location).y) > range)
        {
            return;
        }

        tiles.Add(currentTile);

        if (currentTile.TopNeighbor != null && tiles.Contains(currentTile.TopNeighbor) is false)
        {
            GetTilesInRangeRecursive(startingTile, currentTile.TopNeighbor, range, ref tiles);
        }

        if (currentTile.RightNeighbor != null && tiles.Contains(currentTile.RightNeighbor) is false)
        {
            GetTilesInRangeRecursive(startingTile, currentTile.RightNeighbor, range, ref tiles);
        }

        if (currentTile.BottomNeighbor != null && tiles.Contains(currentTile.BottomNeighbor) is false)
        {
            GetTilesInRangeRecursive(startingTile, currentTile.BottomNeighbor, range, ref tiles);
        }

        if (currentTile.LeftNeighbor != null && tiles.Contains(currentTile.LeftNeighbor) is false)
        {
            GetTilesInRangeRecursive(startingTile, currentTile.LeftNeighbor, range, ref tiles);
        }
    }

    /// <summary>
    /// A* search over neighbour links that returns the tiles from start to goal inclusive, or null
    /// when the open list empties without reaching the goal. Each step between adjacent tiles costs
    /// 10, via CalculateHCost, and the same function is the estimate to the goal. Passability
    /// ignores the tile the adventurer occupies, so AdventurerFigure must be set before this is
    /// called.
    /// </summary>
    public List<TileV2> FindPathBetween(TileV2 startTileV2, TileV2 goalTile)
    {
        TileCost startTileV2CostF = new TileCost()
            { TileV2 = startTileV2, GCost = 0 };
        startTileV2CostF.HCost = CalculateHCost(startTileV2CostF.TileV2, goalTile);

        startTileV2CostF.CalculateFCost();
        List<TileCost> openList = new List<TileCost>() { startTileV2CostF };
        List<TileCost> closedList = new List<TileCost>();

        while (openList.Count > 0)
        {
            TileCost tileV2CostFWithLowestFCost = GetLowestFCostTile(openList);
            if (tileV2CostFWithLowestFCost.TileV2 == goalTile)
            {
                var path = CalculatePath(tileV2CostFWithLowestFCost);
                // CalculatePath walks CameFrom links from the goal back to the start, so reversing
                // puts the start tile first.
                path.Reverse();
                return path;
            }

            openList.Remove(tileV2CostFWithLowestFCost);
            closedList.Add(tileV2CostFWithLowestFCost);

            foreach (var tileV2CostF in GetNeighbours(tileV2CostFWithLowestFCost))
            {
                // Neighbour entries are fresh objects each time, so membership in the closed list
                // is tested by tile, not by reference.
                if (closedList.FirstOrDefault(tile => tile.TileV2 == tileV2CostF.TileV2) != null)
                {
                    continue;
                }

                if (tileV2CostF.TileV2.IsPassableIgnorePlayerOccupied(AdventurerFigure.CurrentTile) is false)
                {
                    // Impassable tiles are closed at once so they are skipped when reached again
                    // from another tile.
                    closedList.Add(tileV2CostF);
                    continue;
                }

                int tentativeGCost = tileV2CostFWithLowestFCost.GCost +
                                     CalculateHCost(tileV2CostFWithLowestFCost.TileV2, tileV2CostF.TileV2);
                // A fresh neighbour starts with a G cost of int.MaxValue, so its first evaluation
                // always passes this test and records the current tile as its predecessor.
                if (tentativeGCost < tileV2CostF.GCost)
                {
                    tileV2CostF.CameFrom = tileV2CostFWithLowestFCost;
                    tileV2CostF.GCost = tentativeGCost;
                    tileV2CostF.HCost = CalculateHCost(tileV2CostF.TileV2, goalTile);
                    tileV2CostF.CalculateFCost();

                    if (openList.FirstOrDefault(tile => tile.TileV2 == tileV2CostF.TileV2) == null)
                        openList.Add(tileV2CostF);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Manhattan distance scaled by 10: from (0,0) to (3,-2) the cost is 30 + 20 = 50.
    /// </summary>
    public int CalculateHCost(TileV2 startTile, TileV2 goalTile)
    {
        Vector2Int distance = goalTile.Location - startTile.Location;
        return Mathf.Abs(distance.x) * 10 + Mathf.Abs(distance.y) * 10;
    }

    /// <summary>
    /// Returns new cost entries for the existing up, down, left and right neighbours, each with an
    /// unknown G cost marked as int.MaxValue and no H cost yet.
    /// </summary>
    private List<TileCost> GetNeighbours(TileCost tileCost)
    {
        List<TileCost> tiles = new List<TileCost>();

        if (tileCost.TileV2.TopNeighbor != null)
        {
            TileCost tileV2CostF = new TileCost()
                { TileV2 = tileCost.TileV2.TopNeighbor, GCost = int.MaxValue };
            tileV2CostF.CalculateFCost();
            tiles.Add(tileV2CostF);
        }

        if (tileCost.TileV2.BottomNeighbor != null)
        {
            TileCost tileV2CostF = new TileCost()
                { TileV2 = tileCost.TileV2.BottomNeighbor, GCost = int.MaxValue };
            tileV2CostF.CalculateFCost();
            tiles.Add(tileV2CostF);
        }

        if (tileCost.TileV2.LeftNeighbor != null)
        {
            TileCost tileV2CostF = new TileCost()
                { TileV2 = tileCost.TileV2.LeftNeighbor, GCost = int.MaxValue };
            tileV2CostF.CalculateFCost();
            tiles.Add(tileV2CostF);
        }

        if (tileCost.TileV2.RightNeighbor != null)
        {
            TileCost tileV2CostF = new TileCost()
                { TileV2 = tileCost.TileV2.RightNeighbor, GCost = int.MaxValue };
            tileV2CostF.CalculateFCost();
            tiles.Add(tileV2CostF);
        }

        return tiles;
    }

    /// <summary>
    /// Starts with the end tile and appends each predecessor until an entry without CameFrom, which
    /// is the start tile, so the list runs goal to start.
    /// </summary>
    private List<TileV2> CalculatePath(TileCost endTile)
    {
        List<TileV2> path = new List<TileV2>();
        path.Add(endTile.TileV2);
        for (TileCost currentTileV2 = endTile; currentTileV2.CameFrom != null; currentTileV2 = currentTileV2.CameFrom)
        {
            path.Add(currentTileV2.CameFrom.TileV2);
        }

        return path;
    }

    /// <summary>
    /// Linear scan over a non-empty list; because the comparison is &lt;=, ties go to the entry
    /// that appears later in the list.
    /// </summary>
    public TileCost GetLowestFCostTile(List<TileCost> tileCosts)
    {
        TileCost lowestFCostTile = tileCosts[0];
        foreach (var tileCost in tileCosts)
        {
            if (tileCost.FCost <= lowestFCostTile.FCost)
            {
                lowestFCostTile = tileCost;
            }
        }

        return lowestFCostTile;
    }

    /// <summary>
    /// Snapshots the map for saving: every room's information, the adventurer, every monster, and
    /// the boss only when one exists. The loading overloads of DrawDungeon, SpawnAdventurerFigure
    /// and SpawnEnemies read this structure back.
    /// </summary>
    public DungeonV2Information GetDungeonInformation()
    {
        var dungeonInformation = new DungeonV2Information();

        foreach (var room in AllRooms)
        {
            dungeonInformation.RoomV2s.Add(room.GetRoomInformation());
        }

        if (BossFigure != null)
        {
            dungeonInformation.BossInformation = BossFigure.GetMonsterFigureInformation();
        }

        // The adventurer is read unconditionally, so a figure must exist when a snapshot is taken.
        dungeonInformation.CurrentAdventurerFigureInformation = AdventurerFigure.GetAdventurerFigureInformation();
        dungeonInformation.MonsterFigureInformations = new List<MonsterFigure.MonsterFigureInformation>();

        foreach (var monsterFigure in MonsterFigures)
        {
            dungeonInformation.MonsterFigureInformations.Add(monsterFigure.GetMonsterFigureInformation());
        }

        return dungeonInformation;
    }

    public void HandleOnEndEventDialogue(EventDialogue eventDialogue)
    {
    }

    /// <summary>
    /// Passes the outcome to its own handler together with the database, event manager and text
    /// manager from the quest map manager.
    /// </summary>
    public void HandleDialogueOutcome(EventDialogueOutcome eventDialogueOutcome)
    {
        eventDialogueOutcome.HandleOutCome(QuestMapManager.GlobalDatabase, QuestMapManager.EventManager, QuestMapManager.TextManager);
    }

    /// <summary>
    /// Restores the canvases hidden by StartPlayDialogue, switches the music back to the location's
    /// main theme only if it is not already playing, and releases the lock keyed on the
    /// DialogueSystem.
    /// </summary>
    public void HandleOnEndDialogue(Dialogue dialogue)
    {
        foreach (var canvase in Canvases)
        {
            canvase.gameObject.SetActive(true);
        }
        if (QuestMapManager.GlobalSoundManager.IsFollowingBGMCurrentlyPlaying(
            QuestMapManager.GlobalDatabase.CurrentQuest.QuestLocation.MainTheme) is false)
            QuestMapManager.GlobalSoundManager.ChangeBGMTo(
                QuestMapManager.GlobalDatabase.CurrentQuest.QuestLocation.MainTheme);
        QuestMapManager.RemoveLock(DialogueSystem);
    }

    /// <summary>
    /// Bookkeeping entry for one tile during FindPathBetween: GCost is the cost from the start,
    /// HCost the estimate to the goal, FCost their sum, and CameFrom the predecessor used to
    /// rebuild the path.
    /// </summary>
    public class TileCost
    {
        public TileV2 TileV2;
        public int GCost;
        public int FCost;
        public int HCost;
        public TileCost CameFrom;

        /// <summary>
        /// Must be called again after GCost or HCost changes, because FCost is stored rather than
        /// computed on read.
        /// </summary>
        public void CalculateFCost()
        {
            FCost = GCost + HCost;
        }
    }

    /// <summary>
    /// Serializable save data for a whole map; tile locations inside the nested entries are stored
    /// as two-element arrays read as x then y.
    /// </summary>
    [System.Serializable]
    public class DungeonV2Information
    {
        public AdventurerFigure.AdventurerFigureInformation CurrentAdventurerFigureInformation;
        public List<MonsterFigure.MonsterFigureInformation> MonsterFigureInformations;
        public MonsterFigure.MonsterFigureInformation BossInformation;
        public List<RoomV2.RoomInformation> RoomV2s = new List<RoomV2.RoomInformation>();
    }
}
