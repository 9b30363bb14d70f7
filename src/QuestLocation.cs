/*
 * A ScriptableObject that holds one quest location's settings. It picks enemy encounters from its
 * encounter table, filters its point-of-interest events, and supplies room, decoration and
 * battle-map prefabs from the addressable references grouped in AssetReferences. LoadAssets
 * collects those references into one batch and passes it to the GlobalSceneManager. The Get
 * methods do not depend on that batch: each one loads what it needs synchronously with
 * WaitForCompletion, copies out the result and then releases its own handle. The three encounter
 * methods differ only in how many points they pass to the table and whether they request elite
 * enemies.
 */
using Febucci.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;
using UnityEngine.ResourceManagement.AsyncOperations;

[CreateAssetMenu(fileName = "New QuestLocation", menuName = "Quests/QuestLocation")]
public class QuestLocation : ScriptableObject
{
    public string ID;
    public GameText Name;
    public LocalizedString DescriptionKey;
    public GameText.GameTextStruct Description;
    public Sprite BattleBackgroundSprites;

    public Vector2Int RessourceAmountShort;
    public Vector2Int RessourceAmountMedium;
    public Vector2Int RessourceAmountLong;
    public float HerbsWeight;
    public float WoodWeight;
    public float OreWeight;

    public bool SpawnClouds;
    public bool SpawnEmbers;

    public EncounterTable EnemyEncounterTable;

    public LootTableValueDriven WoodRessourceTable;
    public LootTableValueDriven HerbsRessourceTable;
    public LootTableValueDriven OreRessourceTable;

    public List<GameObject> WallObjects;

    public GameObject OreRessourceObject;
    public GameObject HerbsRessourceObject;
    public GameObject WoodRessourceObject;
    public GameObject ObstacleObject;
    public GameObject TrapObject;

    public List<QuestMapEffect> LocationEffects = new List<QuestMapEffect>();
    public List<SpecialEncounter> SpecialEncounters = new List<SpecialEncounter>();

    [SerializeField]
    protected List<WorldEvent> PointOfInterestEvents;

    public AudioClip MainTheme;



    /// <summary>
    /// Passes the points unchanged and asks for a non-elite encounter. It then calls SetEnemyLevels
    /// on the encounter the table returns, so difficulty and levelModifier only affect levels, not
    /// which encounter is picked.
    /// </summary>
    public EnemyEncounter GetRandomEnemyEncounter(int rank, int difficulty, int points, int levelModifier)
    {
        var encounter = EnemyEncounterTable.GetEnemyEncounterByRank(rank, points, false);
        encounter.SetEnemyLevels(difficulty, levelModifier);

        return encounter;
    }

    /// <summary>
    /// Scales the points budget by 1.3 and rounds to the nearest integer before asking for an elite
    /// encounter. For example, basePoints 20 becomes 26.
    /// </summary>
    public EnemyEncounter GetRandomEliteEnemyEncounter(int rank, int difficulty, int basePoints, int levelModifier)
    {
        var increasedBasedPoints = Mathf.RoundToInt(basePoints * 1.3f);

        var encounter = EnemyEncounterTable.GetEnemyEncounterByRank(rank, increasedBasedPoints, true);
        encounter.SetEnemyLevels(difficulty, levelModifier);
        return encounter;
    }

    /// <summary>
    /// Uses the same 1.3 scaling as the elite method, for example 20 becomes 26. The caller decides
    /// the elite flag, so passing false gives a scaled budget with a non-elite request.
    /// </summary>
    public EnemyEncounter GetRandomTOWKEnemyEncounter(int rank, int difficulty, int basePoints, int levelModifier, bool elite)
    {
        var increasedBasedPoints = Mathf.RoundToInt(basePoints * 1.3f);

        var encounter = EnemyEncounterTable.GetEnemyEncounterByRank(rank, increasedBasedPoints, elite);
        encounter.SetEnemyLevels(difficulty, levelModifier);
        return encounter;
    }

    /// <summary>
    /// Builds a new list on each call and keeps the serialized order. It holds only the events
    /// whose IsAvailable check passes for this database and loading flag, and is empty if none
    /// pass.
    /// </summary>
    public List<WorldEvent> GetAvailablePointOfInterest(Database database, bool loading = false)
    {
        var availablePoi = new List<WorldEvent>();
        foreach (var poi in PointOfInterestEvents)
        {
            if (poi.IsAvailable(database, loading))
            {
                availablePoi.Add(poi);
            }
        }

        return availablePoi;
    }

    /// <summary>
    /// Returns the serialized list itself, not a copy, so adding to or removing from the result
    /// changes this asset's list.
    /// </summary>
    public List<WorldEvent> GetAllPointOfInterests()
    {
        return PointOfInterestEvents;
    }

    /// <summary>
    /// Every list is added with AddRange without a check, so each list must be non-null. The single
    /// references are added only when their runtime key is valid, which keeps unset slots out of
    /// the batch.
    /// </summary>
    public void LoadAssets(GlobalSceneManager globalSceneManager)
    {
        var addressableAssetReferences = new List<AssetReference>();

        if (AssetReferences.GroundTileDecorationReferences.RuntimeKeyIsValid())
        {
            addressableAssetReferences.Add(AssetReferences.GroundTileDecorationReferences);
        }

        addressableAssetReferences.AddRange(AssetReferences.LeftOpenReferences);
        addressableAssetReferences.AddRange(AssetReferences.RightOpenReferences);
        addressableAssetReferences.AddRange(AssetReferences.TopOpenReferences);
        addressableAssetReferences.AddRange(AssetReferences.BottomOpenReferences);

        addressableAssetReferences.AddRange(AssetReferences.LeftRightOpenReferences);
        addressableAssetReferences.AddRange(AssetReferences.LeftTopOpenReferences);
        addressableAssetReferences.AddRange(AssetReferences.LeftBottomOpenReferences);
        addressableAssetReferences.AddRange(AssetReferences.RightTopOpenReferences);
        addressableAssetReferences.AddRange(AssetReferences.RightBottomOpenReferences);
        addressableAssetReferences.AddRange(AssetReferences.TopBottomOpenReferences);

        addressableAssetReferences.AddRange(AssetReferences.LeftRightTopOpenReferences);
        addressableAssetReferences.AddRange(AssetReferences.LeftRightBottomOpenReferences);
        addressableAssetReferences.AddRange(AssetReferences.LeftTopBottomOpenReferences);
        addressableAssetReferences.AddRange(AssetReferences.RightTopBottomOpenReferences);

        addressableAssetReferences.AddRange(AssetReferences.AllOpenReferences);

        addressableAssetReferences.AddRange(AssetReferences.StartRoomsReferences);

        if (AssetReferences.SurvivalRoomReference.RuntimeKeyIsValid())
        {
            addressableAssetReferences.Add(AssetReferences.SurvivalRoomReference);
        }

        addressableAssetReferences.AddRange(AssetReferences.PossibleSmallBattlemapsReferences);
        addressableAssetReferences.AddRange(AssetReferences.PossibleMediumBattlemapsReferences);
        addressableAssetReferences.AddRange(AssetReferences.PossibleBigBattlemapsReferences);
        addressableAssetReferences.AddRange(AssetReferences.PossibleSurvivalBattlemapsReferences);

        if (AssetReferences.BattleObstacleTilesReferences.RuntimeKeyIsValid())
        {
            addressableAssetReferences.Add(AssetReferences.BattleObstacleTilesReferences);
        }

        if (AssetReferences.BattleInteractableTilesReferences.RuntimeKeyIsValid())
        {
            addressableAssetReferences.Add(AssetReferences.BattleInteractableTilesReferences);
        }

        // The encounter table loads its own assets before this batch is handed to the scene
        // manager. A location without a table skips that step.
        if (EnemyEncounterTable != null)
        {
            EnemyEncounterTable.LoadAssets(globalSceneManager);
        }

        globalSceneManager.AddAssetReferencesToLoadTogeter(addressableAssetReferences);
    }

    /// <summary>
    /// Maps the room type to the matching list of references. Any type not listed falls to default,
    /// leaves the list empty and returns no rooms.
    /// </summary>
    public List<GameObject> GetRoomsForRoomtype(RoomV2.RoomTypes roomType)
    {
        var roomRefernces = new List<AssetReferenceGameObject>();
        var rooms = new List<GameObject>();

        switch (roomType)
        {
            case RoomV2.RoomTypes.ALL_OPEN:
                roomRefernces = AssetReferences.AllOpenReferences;
                break;
            case RoomV2.RoomTypes.BOTTOM_OPEN:
                roomRefernces = AssetReferences.BottomOpenReferences;
                break;
            case RoomV2.RoomTypes.LEFT_BOTTOM_OPEN:
                roomRefernces = AssetReferences.LeftBottomOpenReferences;
                break;
            case RoomV2.RoomTypes.LEFT_OPEN:
                roomRefernces = AssetReferences.LeftOpenReferences;
                break;
            case RoomV2.RoomTypes.LEFT_RIGHT_BOTTOM_OPEN:
                roomRefernces = AssetReferences.LeftRightBottomOpenReferences;
                break;
            case RoomV2.RoomTypes.LEFT_RIGHT_OPEN:
                roomRefernces = AssetReferences.LeftRightOpenReferences;
                break;
            case RoomV2.RoomTypes.LEFT_RIGHT_TOP_OPEN:
                roomRefernces = AssetReferences.LeftRightTopOpenReferences;
                break;
            case RoomV2.RoomTypes.LEFT_TOP_BOTTOM_OPEN:
                roomRefernces = AssetReferences.LeftTopBottomOpenReferences;
                break;
            case RoomV2.RoomTypes.LEFT_TOP_OPEN:
                roomRefernces = AssetReferences.LeftTopOpenReferences;
                break;
            case RoomV2.RoomTypes.RIGHT_BOTTOM_OPEN:
                roomRefernces = AssetReferences.RightBottomOpenReferences;
                break;
            case RoomV2.RoomTypes.RIGHT_OPEN:
                roomRefernces = AssetReferences.RightOpenReferences;
                break;
            case RoomV2.RoomTypes.RIGHT_TOP_BOTTOM_OPEN:
                roomRefernces = AssetReferences.RightTopBottomOpenReferences;
                break;
            case RoomV2.RoomTypes.RIGHT_TOP_OPEN:
                roomRefernces = AssetReferences.RightTopOpenReferences;
                break;
            case RoomV2.RoomTypes.TOP_BOTTOM_OPEN:
                roomRefernces = AssetReferences.TopBottomOpenReferences;
                break;
            case RoomV2.RoomTypes.TOP_OPEN:
                roomRefernces = AssetReferences.TopOpenReferences;
                break;
            default:
                break;
        }

        // Loads each reference in turn and blocks until it is done. The result keeps the same
        // order as the reference list.
        foreach (var reference in roomRefernces)
        {
            var asyncOp = Addressables.LoadAssetAsync<GameObject>(reference);
            asyncOp.WaitForCompletion();
            rooms.Add(asyncOp.Result);
            Addressables.Release(asyncOp);
        }

        return rooms;
    }

    /// <summary>
    /// Returns null when no survival room reference is set, so callers must handle a missing room.
    /// </summary>
    public GameObject GetSurvivalRoom()
    {
        if (AssetReferences.SurvivalRoomReference.RuntimeKeyIsValid())
        {
            var asyncOp = Addressables.LoadAssetAsync<GameObject>(AssetReferences.SurvivalRoomReference);
            asyncOp.WaitForCompletion();
            var result = asyncOp.Result;
            Addressables.Release(asyncOp);
            return result;
        }
        return null;
    }

    public List<GameObject> GetStartRooms()
    {
        var startRooms = new List<GameObject>();

        foreach (var reference in AssetReferences.StartRoomsReferences)
        {
            var asyncOp = Addressables.LoadAssetAsync<GameObject>(reference);
            asyncOp.WaitForCompletion();
            startRooms.Add(asyncOp.Result);
            Addressables.Release(asyncOp);
        }

        return startRooms;
    }

    /// <summary>
    /// Loads one container prefab and returns only its direct children, not deeper descendants. If
    /// the key is unset, the list is empty.
    /// </summary>
    public List<GameObject> GetGroundTileDecorations()
    {
        var decorations = new List<GameObject>();
        if (AssetReferences.GroundTileDecorationReferences.RuntimeKeyIsValid())
        {
            var asyncOp = Addressables.LoadAssetAsync<GameObject>(AssetReferences.GroundTileDecorationReferences);
            asyncOp.WaitForCompletion();

            for (int i = 0; i < asyncOp.Result.transform.childCount; i++)
            {
                decorations.Add(asyncOp.Result.transform.GetChild(i).gameObject);
            }

            Addressables.Release(asyncOp);
        }

        return decorations;
    }

    /// <summary>
    /// Same pattern as the ground decorations: the direct children of the obstacle container
    /// prefab, or an empty list if its key is unset.
    /// </summary>
    public List<GameObject> GetBattleMapSimpleObstacles()
    {
        var decorations = new List<GameObject>();

        if (AssetReferences.BattleObstacleTilesReferences.RuntimeKeyIsValid())
        {
            var asyncOp = Addressables.LoadAssetAsync<GameObject>(AssetReferences.BattleObstacleTilesReferences);
            asyncOp.WaitForCompletion();

            for (int i = 0; i < asyncOp.Result.transform.childCount; i++)
            {
                decorations.Add(asyncOp.Result.transform.GetChild(i).gameObject);
            }

            Addressables.Release(asyncOp);
        }

        return decorations;
    }

    /// <summary>
    /// Direct children of the interactable container prefab, or an empty list if its key is unset.
    /// </summary>
    public List<GameObject> GetBattleMapInteractableTiles()
    {
        var decorations = new List<GameObject>();

        if (AssetReferences.BattleInteractableTilesReferences.RuntimeKeyIsValid())
        {
            var asyncOp = Addressables.LoadAssetAsync<GameObject>(AssetReferences.BattleInteractableTilesReferences);
            asyncOp.WaitForCompletion();

            for (int i = 0; i < asyncOp.Result.transform.childCount; i++)
            {
                decorations.Add(asyncOp.Result.transform.GetChild(i).gameObject);
            }

            Addressables.Release(asyncOp);
        }

        return decorations;
    }

    /// <summary>
    /// Loads every candidate for the size and then picks one at random. SMALL, SURVIVAL_MAP and BIG
    /// have their own lists, and every other size uses the medium list.
    /// </summary>
    public GameObject GetPossibleRandomMap(BattleMap.GenericMapSizes genericMapSize)
    {
        var possibleMaps = new List<GameObject>();

        switch (genericMapSize)
        {
            case BattleMap.GenericMapSizes.SMALL:
                foreach (var reference in AssetReferences.PossibleSmallBattlemapsReferences)
                {
                    var asyncOp = Addressables.LoadAssetAsync<GameObject>(reference);
                    asyncOp.WaitForCompletion();
                    possibleMaps.Add(asyncOp.Result);
                    Addressables.Release(asyncOp);
                }
                break;
            case BattleMap.GenericMapSizes.SURVIVAL_MAP:
                foreach (var reference in AssetReferences.PossibleSurvivalBattlemapsReferences)
                {
                    var asyncOp = Addressables.LoadAssetAsync<GameObject>(reference);
                    asyncOp.WaitForCompletion();
                    possibleMaps.Add(asyncOp.Result);
                    Addressables.Release(asyncOp);
                }
                break;
            case BattleMap.GenericMapSizes.BIG:
                foreach (var reference in AssetReferences.PossibleBigBattlemapsReferences)
                {
                    var asyncOp = Addressables.LoadAssetAsync<GameObject>(reference);
                    asyncOp.WaitForCompletion();
                    possibleMaps.Add(asyncOp.Result);
                    Addressables.Release(asyncOp);
                }
                break;
            default:
                foreach (var reference in AssetReferences.PossibleMediumBattlemapsReferences)
                {
                    var asyncOp = Addressables.LoadAssetAsync<GameObject>(reference);
                    asyncOp.WaitForCompletion();
                    possibleMaps.Add(asyncOp.Result);
                    Addressables.Release(asyncOp);
                }
                break;
        }

        // Random.Range with integers excludes the maximum, so three maps give index 0, 1 or 2. The
        // chosen list must hold at least one reference, or the index is out of range.
        return possibleMaps[Random.Range(0, possibleMaps.Count)];
    }

    /// <summary>
    /// Uses the same size-to-list mapping as GetPossibleRandomMap, but always returns the first
    /// entry, so the result does not vary. All candidates are still loaded, and the list must not
    /// be empty.
    /// </summary>
    public GameObject GetPossibleStandardMap(BattleMap.GenericMapSizes genericMapSize)
    {
        var possibleMaps = new List<GameObject>();

        switch (genericMapSize)
        {
            case BattleMap.GenericMapSizes.SMALL:
                foreach (var reference in AssetReferences.PossibleSmallBattlemapsReferences)
                {
                    var asyncOp = Addressables.LoadAssetAsync<GameObject>(reference);
                    asyncOp.WaitForCompletion();
                    possibleMaps.Add(asyncOp.Result);
                    Addressables.Release(asyncOp);
                }
                break;
            case BattleMap.GenericMapSizes.SURVIVAL_MAP:
                foreach (var reference in AssetReferences.PossibleSurvivalBattlemapsReferences)
                {
                    var asyncOp = Addressables.LoadAssetAsync<GameObject>(reference);
                    asyncOp.WaitForCompletion();
                    possibleMaps.Add(asyncOp.Result);
                    Addressables.Release(asyncOp);
                }
                break;
            case BattleMap.GenericMapSizes.BIG:
                foreach (var reference in AssetReferences.PossibleBigBattlemapsReferences)
                {
                    var asyncOp = Addressables.LoadAssetAsync<GameObject>(reference);
                    asyncOp.WaitForCompletion();
                    possibleMaps.Add(asyncOp.Result);
                    Addressables.Release(asyncOp);
                }
                break;
            default:
                foreach (var reference in AssetReferences.PossibleMediumBattlemapsReferences)
                {
                    var asyncOp = Addressables.LoadAssetAsync<GameObject>(reference);
                    asyncOp.WaitForCompletion();
                    possibleMaps.Add(asyncOp.Result);
                    Addressables.Release(asyncOp);
                }
                break;
        }

        return possibleMaps[0];
    }

    /// <summary>
    /// Addressable references for the location. Each room list matches one RoomV2.RoomTypes value
    /// through the GetRoomsForRoomtype switch. The single container references hold child objects
    /// that are read out one by one.
    /// </summary>
    [System.Serializable]
    public struct ReferencesStruct
    {
        public AssetReferenceGameObject GroundTileDecorationReferences;
        public List<AssetReferenceGameObject> LeftOpenReferences;
        public List<AssetReferenceGameObject> RightOpenReferences;
        public List<AssetReferenceGameObject> TopOpenReferences;
        public List<AssetReferenceGameObject> BottomOpenReferences;
        public List<AssetReferenceGameObject> LeftRightOpenReferences;
        public List<AssetReferenceGameObject> LeftTopOpenReferences;
        public List<AssetReferenceGameObject> LeftBottomOpenReferences;
        public List<AssetReferenceGameObject> RightTopOpenReferences;
        public List<AssetReferenceGameObject> RightBottomOpenReferences;
        public List<AssetReferenceGameObject> TopBottomOpenReferences;
        public List<AssetReferenceGameObject> LeftRightTopOpenReferences;
        public List<AssetReferenceGameObject> LeftRightBottomOpenReferences;
        public List<AssetReferenceGameObject> LeftTopBottomOpenReferences;
        public List<AssetReferenceGameObject> RightTopBottomOpenReferences;
        public List<AssetReferenceGameObject> AllOpenReferences;
        public List<AssetReferenceGameObject> StartRoomsReferences;
        public AssetReferenceGameObject SurvivalRoomReference;
        public List<AssetReferenceGameObject> PossibleSmallBattlemapsReferences;
        public List<AssetReferenceGameObject> PossibleMediumBattlemapsReferences;
        public List<AssetReferenceGameObject> PossibleBigBattlemapsReferences;
        public List<AssetReferenceGameObject> PossibleSurvivalBattlemapsReferences;
        public AssetReferenceGameObject BattleObstacleTilesReferences;
        public AssetReferenceGameObject BattleInteractableTilesReferences;
        
    }

    /// <summary>
    /// Starts every list empty so a new asset can run the AddRange and foreach calls without null
    /// lists. The single references are left unset here.
    /// </summary>
    public ReferencesStruct AssetReferences = new ReferencesStruct()
    {
        LeftOpenReferences = new List<AssetReferenceGameObject>(),
        RightOpenReferences = new List<AssetReferenceGameObject>(),
        TopOpenReferences = new List<AssetReferenceGameObject>(),
        BottomOpenReferences = new List<AssetReferenceGameObject>(),
        
        LeftRightOpenReferences = new List<AssetReferenceGameObject>(),
        LeftTopOpenReferences = new List<AssetReferenceGameObject>(),
        LeftBottomOpenReferences = new List<AssetReferenceGameObject>(),
        RightTopOpenReferences = new List<AssetReferenceGameObject>(),
        RightBottomOpenReferences = new List<AssetReferenceGameObject>(),
        TopBottomOpenReferences = new List<AssetReferenceGameObject>(),
        
        LeftRightTopOpenReferences = new List<AssetReferenceGameObject>(),
        LeftRightBottomOpenReferences = new List<AssetReferenceGameObject>(),
        LeftTopBottomOpenReferences = new List<AssetReferenceGameObject>(),
        RightTopBottomOpenReferences = new List<AssetReferenceGameObject>(),

        AllOpenReferences = new List<AssetReferenceGameObject>(),
        StartRoomsReferences = new List<AssetReferenceGameObject>(),

        PossibleSmallBattlemapsReferences = new List<AssetReferenceGameObject>(),
        PossibleMediumBattlemapsReferences = new List<AssetReferenceGameObject>(),
        PossibleBigBattlemapsReferences = new List<AssetReferenceGameObject>(),
        PossibleSurvivalBattlemapsReferences = new List<AssetReferenceGameObject>(),
    };

    public float TrapMultiplier = 1f;

}
