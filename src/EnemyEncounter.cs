/*
 * Describes one battle encounter: which enemies appear, how the map is produced, an optional
 * camera intro, music rules and an optional follow-up encounter. GetNewInstance builds a playable
 * copy, either cloning the roster as authored for Static encounters or spending a point budget on
 * weighted random picks. SetEnemyLevels then levels that copy, and GetEnemies returns the enemies
 * that take part in the battle. Elite, second-in-command and follow encounters travel beside the
 * regular enemies through instancing, leveling, saving and loading. Saving keeps only IDs and
 * enemy state; loading rebuilds the enemies and copies authored map, music and dialogue settings
 * from the database asset with the same ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MyBox;
using System.Linq;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "New EnemyEncounter", menuName = "Quests/EnemyEncounter")]
public class EnemyEncounter : BaseScriptableObject, ISavable
{
    /// <summary>
    /// Serializable snapshot of an encounter, with each enemy stored as a nested save record and
    /// its vectors flattened into int arrays.
    /// </summary>
    [Serializable]
    public class SaveDataEnemyEncounter : SaveDataType
    {
        /// <summary>
        /// On load this ID is used to find the authored encounter in the database, whose unsaved
        /// settings are copied back.
        /// </summary>
        public string ID;
        public int FleeDifficulty;
        public int EncounterWeight;
        [Serializable]
        public struct Enemy
        {
            public BaseNonPlayableCharacter.SaveDataBaseNonPlayableCharacter BaseEnemy;
            public int[] Position;
            public int[] MinMaxAmount;
            public StartingBehaviours StartingBehaviour;
            public int GroupNumber;
        }
        public List<Enemy> Enemies = new List<Enemy>();
        /// <summary>
        /// Creates a fresh EnemyEncounter by type name and fills it through LoadData, so the result
        /// holds the saved state plus the authored settings looked up by ID.
        /// </summary>
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            EnemyEncounter enemyEncounter = ScriptableObject.CreateInstance("EnemyEncounter") as EnemyEncounter;
            enemyEncounter.LoadData(this, globalDatabase);
            return enemyEncounter;
        }
        public bool Elite;
        public Enemy EliteEnemy;
        /// <summary>
        /// Saved recursively through the follow encounter's own SaveData; it stays null when there
        /// is no follow encounter.
        /// </summary>
        public SaveDataEnemyEncounter FollowEncounter;
        /// <summary>
        /// This is a struct and so is never null; LoadEnemyEncounterData treats it as absent when
        /// its BaseEnemy is null or has an empty ID.
        /// </summary>
        public Enemy SecondInCommandEnemy;
    }
    /// <summary>
    /// RANDOM_OVERRIDDEN_PARAMETER reveals MapSize, ObstacleAmount and InteractableTilesAmount in
    /// the inspector, and STATIC makes OnValidate demand a valid StaticMapPrefabReference.
    /// </summary>
    public enum MapGenerationTypes { RANDOM, RANDOM_OVERRIDDEN_PARAMETER, STATIC, STATIC_RANDOM_GENERATE};
    /// <summary>
    /// GetEnemies copies the chosen value onto each enemy's AI before the battle roster is
    /// returned.
    /// </summary>
    public enum StartingBehaviours { STANDARD, HOLDUNTIL_ENGAGED_OR_INREACH_FOR_ATTACK, HOLDUNTIL_ATTACKED, HOLDUNTIL_ENGAGED_OR_INREACH_FOR_ATTACK_IGNORE_BOSS };
    [SerializeField]
    public MapGenerationTypes MapGenerationType;
    /// <summary>
    /// ConditionalField only hides the field in the inspector; the value stays serialized and is
    /// still copied from the database asset on load.
    /// </summary>
    [SerializeField, ConditionalField(nameof(MapGenerationType), false, MapGenerationTypes.RANDOM_OVERRIDDEN_PARAMETER)]
    public BattleMap.GenericMapSizes MapSize;
    [SerializeField, ConditionalField(nameof(MapGenerationType), false, MapGenerationTypes.RANDOM_OVERRIDDEN_PARAMETER)]
    public int ObstacleAmount;
    [SerializeField, ConditionalField(nameof(MapGenerationType), false, MapGenerationTypes.RANDOM_OVERRIDDEN_PARAMETER)]
    public int InteractableTilesAmount;
    public bool InitialCustomCameraBehaviour;
    [SerializeField, ConditionalField(nameof(InitialCustomCameraBehaviour))]
    public MyBox.CollectionWrapper<CameraBehaviour> CameraBehaviours = new();
    /// <summary>
    /// One stop of the intro camera: the tile to look at, how long to stay there and how long the
    /// move takes.
    /// </summary>
    [Serializable]
    public struct CameraBehaviour
    {
        public Vector2Int TileLocation;
        public float StayDuration;
        public float CameraMoveDuration;
    }
    [SerializeField, ConditionalField(nameof(InitialCustomCameraBehaviour))]
    public float InitialCameraZoomOut;
    [SerializeField, ConditionalField(nameof(InitialCustomCameraBehaviour))]
    public LocalizedString BossLineKey;
    [SerializeField, ConditionalField(nameof(InitialCustomCameraBehaviour))]
    public GameText.GameTextStruct BossLine;
    [SerializeField]
    public AssetReferenceGameObject StaticMapPrefabReference;

    /// <summary>
    /// Filled by GetStaticMapPrefab, and on load copied from the database asset's cached value.
    /// </summary>
    protected GameObject StaticMapPrefab;
    [SerializeField, ConditionalField(nameof(MapGenerationType), false, MapGenerationTypes.STATIC)]
    public bool StaticPosition;
    /// <summary>
    /// When true, GetNewInstance(points, elite) ignores the budget and copies the roster as
    /// authored, and OnValidate checks that no two enemies share a Position.
    /// </summary>
    [SerializeField]
    public bool Static;

    /// <summary>
    /// In the authored asset each entry is a template; in an instance each entry is one concrete
    /// enemy with its own BaseEnemy.
    /// </summary>
    [SerializeField]
    public List<Enemy> Enemies = new List<Enemy>();
    [SerializeField]
    public List<BGMRule> BGMRules = new List<BGMRule>();

    [Serializable]
    public class Enemy
    {
        [SerializeField]
        public BaseNonPlayableCharacter BaseEnemy;
        [SerializeField]
        public Vector2Int Position;
        /// <summary>
        /// x is the number always spawned, y is the cap (0 means no cap), and z is the relative
        /// weight for random picks beyond the minimum.
        /// </summary>
        [SerializeField]
        public Vector3Int MinMaxAmount;
        [SerializeField]
        public StartingBehaviours StartingBehaviour;
        [SerializeField]
        public int GroupNumber;

        /// <summary>
        /// Counts how many copies the current generation has taken from this template; it is not
        /// serialized and is reset at the start of each GetNewInstance(points, elite).
        /// </summary>
        private int Counter;
        public void ResetCounter()
        {
            Counter = 0;
        }
        public void IncreaseCounter()
        {
            Counter++;
        }
        public int GetCounter()
        {
            return Counter;
        }

        /// <summary>
        /// A zero weight would give the template an empty slice of the roll in GetNewInstance, so
        /// for non-static encounters it is raised to 1.
        /// </summary>
        public void OnValidate(EnemyEncounter enemyEncounter)
        {
            if (!enemyEncounter.Static)
            {
                if (MinMaxAmount.z == 0)
                {
                    MinMaxAmount.z = 1;
                }
            }
        }
    }

    /// <summary>
    /// Checks the same enemies GetEnemies returns, so elite and second in command count but regular
    /// enemies at 0 hit points do not; returns 0 for an empty roster.
    /// </summary>
    public int GetMaxUnitSize()
    {
        int biggestUnitSize = 0;
        foreach (BaseNonPlayableCharacter baseEnemy in GetEnemies())
        {
            if (baseEnemy.Size > biggestUnitSize)
            {
                biggestUnitSize = baseEnemy.Size;
            }
        }
        return biggestUnitSize;
    }

    /// <summary>
    /// Returns the prefab of the highest-level regular enemy; the strict comparison keeps the first
    /// on ties, and the result is null when the list is empty or no level exceeds 0.
    /// </summary>
    public virtual GameObject GetFittingEnemyPrefab()
    {
        GameObject prefab = null;
        int lastLevel = 0;

        foreach (Enemy enemy in Enemies)
        {
            if(enemy.BaseEnemy.GetLevel() > lastLevel)
            {
                prefab = enemy.BaseEnemy.GetPrefab();
                lastLevel = enemy.BaseEnemy.GetLevel();
            }
        }

        return prefab;
    }

    /// <summary>
    /// Builds the battle roster in this order: the elite if Elite is set, then the second in
    /// command when present and enabled by NGPSetting.SecondInCommand, then the regular enemies
    /// with hit points above 0. Each entry's StartingBehaviour and GroupNumber are pushed onto that
    /// enemy's AI before it is added. Only regular enemies are filtered by hit points.
    /// </summary>
    public virtual List<BaseNonPlayableCharacter> GetEnemies()
    {
        List<BaseNonPlayableCharacter> tmpList = new();

        if (Elite)
        {
            EliteEnemy.BaseEnemy.AI.StartingBehaviour = EliteEnemy.StartingBehaviour;
            EliteEnemy.BaseEnemy.AI.GroupNumber = EliteEnemy.GroupNumber;
            tmpList.Add(EliteEnemy.BaseEnemy);
        }

        if (SecondInCommandInstance != null && SecondInCommandInstance.BaseEnemy != null && UtilityClass.GetDatabaseInstance().NGPSetting.SecondInCommand)
        {
            SecondInCommandInstance.BaseEnemy.AI.StartingBehaviour = SecondInCommandInstance.StartingBehaviour;
            SecondInCommandInstance.BaseEnemy.AI.GroupNumber = SecondInCommandInstance.GroupNumber;
            tmpList.Add(SecondInCommandInstance.BaseEnemy);
        }

        foreach (Enemy enemy in Enemies)
        {
            if (enemy.BaseEnemy.getCurrentHitpoints() > 0)
            {
                enemy.BaseEnemy.AI.StartingBehaviour = enemy.StartingBehaviour;
                enemy.BaseEnemy.AI.GroupNumber = enemy.GroupNumber;
                tmpList.Add(enemy.BaseEnemy);
            }
        }
        // List.Sort without arguments uses the default comparer of BaseNonPlayableCharacter, so
        // the final order comes from that type and not from the order of insertion.
        tmpList.Sort();
        return tmpList;
    }

    /// <summary>
    /// Re-initializes every enemy at GetApproriateLevel(difficulty) plus levelModifier; if that
    /// gives 5 and the modifier is 2, the enemy becomes level 7. It changes the BaseEnemy objects
    /// in place and repeats with the same arguments on the follow encounter.
    /// </summary>
    public void SetEnemyLevels(int difficulty, int levelModifier)
    {
        foreach (Enemy enemy in Enemies)
        {
            enemy.BaseEnemy.InitWithLevel(enemy.BaseEnemy.GetApproriateLevel(difficulty) + levelModifier, UtilityClass.GetDatabaseInstance());
        }

        if (Elite)
        {
            EliteEnemy.BaseEnemy.InitWithLevel(EliteEnemy.BaseEnemy.GetApproriateLevel(difficulty) + levelModifier, UtilityClass.GetDatabaseInstance());
            EliteEnemy.BaseEnemy.SetElite(difficulty);
            // Runs after SetElite so current hit points equal the HITPOINTS stat as changed by the
            // elite setup.
            EliteEnemy.BaseEnemy.setCurrentHitpoints(EliteEnemy.BaseEnemy.GetBattleStat(UtilityClass.BattleStats.HITPOINTS));
        }

        if (SecondInCommandInstance != null && SecondInCommandInstance.BaseEnemy != null)
        {
            SecondInCommandInstance.BaseEnemy.InitWithLevel(SecondInCommandInstance.BaseEnemy.GetApproriateLevel(difficulty) + levelModifier, UtilityClass.GetDatabaseInstance());
            SecondInCommandInstance.BaseEnemy.SetElite(difficulty);
            SecondInCommandInstance.BaseEnemy.setCurrentHitpoints(SecondInCommandInstance.BaseEnemy.GetBattleStat(UtilityClass.BattleStats.HITPOINTS));
        }

        if(FollowEncounter != null)
        {
            FollowEncounter.SetEnemyLevels(difficulty, levelModifier);
        }
    }
    public bool IsElite()
    {
        return Elite;
    }
    /// <summary>
    /// Unity's Instantiate copies the asset, and then every enemy, the elite, the follow encounter
    /// (recursively) and the second in command each get their own BaseEnemy from GetNewInstance.
    /// The result is the roster exactly as authored.
    /// </summary>
    public override BaseScriptableObject GetNewInstance() 
    {
        EnemyEncounter instance = Instantiate(this);

        // Emptied and refilled so each entry holds a new instance instead of the object the asset
        // refers to.
        instance.Enemies.Clear();

        foreach (Enemy enemy in Enemies)
        {
            BaseNonPlayableCharacter enemyInstance = enemy.BaseEnemy.GetNewInstance();
            enemyInstance.Position = enemy.Position;
            instance.Enemies.Add(new Enemy()
            {
                BaseEnemy = enemyInstance,
                Position = enemy.Position,
                MinMaxAmount = enemy.MinMaxAmount,
                StartingBehaviour = enemy.StartingBehaviour,
                GroupNumber = enemy.GroupNumber

            });
        }

        if (Elite)
        {
            // Elite and EliteEnemy are private and not serialized, so Instantiate does not carry
            // them over and they are set here by hand.
            instance.Elite = Elite;
            BaseNonPlayableCharacter enemyInstance = EliteEnemy.BaseEnemy.GetNewInstance();
            enemyInstance.Position = EliteEnemy.Position;
            instance.EliteEnemy = new Enemy()
            {
                BaseEnemy = enemyInstance,
                Position = enemyInstance.Position,
                StartingBehaviour = EliteEnemy.StartingBehaviour,
                GroupNumber = EliteEnemy.GroupNumber
            };
        }

        if(FollowEncounter != null)
        {
            instance.FollowEncounter = FollowEncounter.GetNewInstance() as EnemyEncounter;
        }
        
        // SecondInCommandInstance is not serialized either, so it is rebuilt for the copy.
        CopySecondInCommandTo(instance);


        return instance;
    }

    /// <summary>
    /// Runs only when the template has a BaseEnemy and NGPSetting.SecondInCommand is on. The copy
    /// shares the SecondInCommand template but gets its own SecondInCommandInstance, which is what
    /// GetEnemies, SetEnemyLevels and saving use.
    /// </summary>
    private void CopySecondInCommandTo(EnemyEncounter instance)
    {
        if(SecondInCommand != null && SecondInCommand.BaseEnemy != null && UtilityClass.GetDatabaseInstance().NGPSetting.SecondInCommand)
        {
            instance.SecondInCommand = SecondInCommand;
            BaseNonPlayableCharacter enemyInstance = SecondInCommand.BaseEnemy.GetNewInstance();
            enemyInstance.Position = SecondInCommand.Position;
            instance.SecondInCommandInstance = new Enemy()
            {
                BaseEnemy = enemyInstance,
                Position = SecondInCommand.Position,
                MinMaxAmount = SecondInCommand.MinMaxAmount,
                GroupNumber = SecondInCommand.GroupNumber,
                StartingBehaviour = SecondInCommand.StartingBehaviour,
            };
        }
    }

    /// <summary>
    /// Goes through GetEnemies, so the elite and second in command are updated while regular
    /// enemies at 0 hit points are skipped.
    /// </summary>
    public void UpdateHealth(float previousHealthModifier)
    {
        foreach (BaseNonPlayableCharacter enemy in GetEnemies())
        {
            enemy.UpdateHealth(previousHealthModifier);
        }
    }

    /// <summary>
    /// Generates a random roster worth at least points. Each template first adds its minimum count,
    /// then weighted picks continue until the summed EncounterRating reaches points. Because the
    /// check comes before each pick, the total can overshoot by one enemy's rating; the minimum
    /// copies alone can also exceed the budget.
    /// </summary>
    public virtual EnemyEncounter GetNewInstance(int points, bool elite)
    {
        // Static encounters use the authored copy, and points and elite are not used.
        if (Static)
        {
            return GetNewInstance() as EnemyEncounter;
        }

        int currPoints = 0;

        List<Enemy> chosenEnemies = new List<Enemy>();
        EnemyEncounter instance = Instantiate(this);
        int highestEncounterRating = 0;

        instance.Enemies.Clear();

        // choose every pos enemy and their minimum amount first
        foreach (Enemy e in Enemies)
        {
            // Runs on the authored templates, so counts from an earlier generation do not leak
            // into this one.
            e.ResetCounter();

            // The highest rating over all templates is used later to choose the elite candidates.
            if(highestEncounterRating < e.BaseEnemy.EncounterRating)
            {
                highestEncounterRating = e.BaseEnemy.EncounterRating;
            }

            for (int i = 0; i < e.MinMaxAmount.x; i++)
            {
                BaseNonPlayableCharacter enemyInstance = e.BaseEnemy.GetNewInstance();
                enemyInstance.Position = e.Position;
                instance.Enemies.Add(new Enemy()
                {
                    BaseEnemy = enemyInstance,
                    Position = e.Position,
                    StartingBehaviour = e.StartingBehaviour,
                    GroupNumber = e.GroupNumber,
                });
                currPoints += e.BaseEnemy.EncounterRating;

                e.IncreaseCounter();
            }
        }

        // on repetition while points leftover, add with the weight. (add enemies to chosenEnemies List)
        List<Enemy> posEnemies = new List<Enemy>();
        // Templates already at their cap are left out; a y of 0 never caps.
        posEnemies.AddRange(from Enemy enemy in Enemies where enemy.GetCounter() < enemy.MinMaxAmount.y || enemy.MinMaxAmount.y == 0 select enemy);
        float sumEnemyWeight = 0;
        foreach (Enemy e in posEnemies)
        {
            sumEnemyWeight += e.MinMaxAmount.z;
        }

        // Example: A (rating 2, MinMaxAmount 1,3,1) and B (rating 3, 0,0,3) with 8 points. The
        // minimum phase adds one A, making 2 points, and the weight total is 4. Picks continue
        // until the total reaches 8, and A drops out after its third copy.
        while (currPoints < points && posEnemies.Count > 0)
        {
            // The roll walks the weight slices in list order: with weights 1 and 3, a roll of 0.7
            // falls below 1 and picks A, while a roll of 2.5 passes A and lands below 1+3, picking
            // B.
            float randomEnemyValue = UnityEngine.Random.Range(0, sumEnemyWeight);
            Enemy chosenEnemy = new Enemy();
            float iter = 0;
            foreach (Enemy encounter in posEnemies)
            {
                if (randomEnemyValue < encounter.MinMaxAmount.z + iter)
                {
                    chosenEnemy = encounter;
                    break;
                }

                iter += encounter.MinMaxAmount.z;
            }

            // When no slice contains the roll, chosenEnemy stays an empty placeholder with no
            // BaseEnemy and the loop ends.
            if (chosenEnemy.BaseEnemy == null)
            {
                break;
            }

            // Only the template is recorded here; concrete enemies are made after the loop, one
            // for each time the template was picked.
            chosenEnemies.Add(chosenEnemy);
            chosenEnemy.IncreaseCounter();
            // The counter includes the minimum copies, so a template with minimum 1 and cap 3
            // leaves after two random picks; its weight is subtracted so later rolls cover only
            // the remaining slices.
            if (chosenEnemy.MinMaxAmount.y > 0 && chosenEnemy.GetCounter() >= chosenEnemy.MinMaxAmount.y && chosenEnemy.GetCounter() > 0)
            {
                posEnemies.Remove(chosenEnemy);
                sumEnemyWeight -= chosenEnemy.MinMaxAmount.z;
            }
            currPoints += chosenEnemy.BaseEnemy.EncounterRating;

            if (posEnemies.Count == 0)
            {
                break;
            }
        }

        foreach(Enemy enemy in chosenEnemies)
        {
            BaseNonPlayableCharacter enemyInstance = enemy.BaseEnemy.GetNewInstance();
            enemyInstance.Position = enemy.Position;
            instance.Enemies.Add(new Enemy()
            {
                BaseEnemy = enemyInstance,
                Position = enemy.Position,
                StartingBehaviour = enemy.StartingBehaviour,
                GroupNumber = enemy.GroupNumber,
            });
        }
        // The elite is an extra enemy outside the budget, drawn uniformly from the templates that
        // share the highest rating; with ratings 2, 3 and 3, each rating-3 template has a 50%
        // chance.
        if (elite)
        {
            List<Enemy> bestEnemies = Enemies.Where(enemy => enemy.BaseEnemy.EncounterRating == highestEncounterRating).ToList();
            if(bestEnemies.Count > 0)
            {
                Enemy e = bestEnemies[UnityEngine.Random.Range(0, bestEnemies.Count)];
                BaseNonPlayableCharacter enemyInstance = e.BaseEnemy.GetNewInstance();
                instance.EliteEnemy = new Enemy()
                {
                    BaseEnemy = enemyInstance,
                    Position = enemyInstance.Position,
                    StartingBehaviour = e.StartingBehaviour,
                    GroupNumber = e.GroupNumber,
                };
            }
            
        }

        CopySecondInCommandTo(instance);

        if(FollowEncounter != null)
        {
            // The follow encounter gets the same budget but is never elite.
            instance.FollowEncounter = FollowEncounter.GetNewInstance(points, false);
        }

        // Set for every generated copy because Instantiate does not carry this private field over.
        instance.Elite = elite;

        return instance;
    }

    #region AssetLoading

    /// <summary>
    /// Checks only the regular enemies, not the elite or second in command, and returns true for an
    /// empty list.
    /// </summary>
    public bool IsDefeated()
    {
        foreach (Enemy enemy in Enemies)
        {
            if (enemy.BaseEnemy.getCurrentHitpoints() > 0)
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Queues the enemy assets, the elite's if set, and the static map prefab when its runtime key
    /// is valid, all through the global scene manager.
    /// </summary>
    public virtual void LoadAssets(GlobalSceneManager globalSceneManager) {
        foreach (Enemy enemy in Enemies)
        {
            enemy.BaseEnemy.LoadAsset(globalSceneManager);

        }
        if (EliteEnemy != null && EliteEnemy.BaseEnemy != null)
        {
            EliteEnemy.BaseEnemy.LoadAsset(globalSceneManager);
        }

        if (StaticMapPrefabReference.RuntimeKeyIsValid())
        {
            globalSceneManager.AddAssetReferencesToLoadTogeter(new() { StaticMapPrefabReference });
        }
    }

    #endregion

    /// <summary>
    /// Editor checks: with Static, every pair of enemies is compared once (four enemies give six
    /// comparisons) and an error is logged for each pair sharing a Position. Otherwise each
    /// template's weight is fixed. The map reference, encounter weight, follow-encounter timer and
    /// boss line key are then checked.
    /// </summary>
    protected virtual void OnValidate()
    {
        if (Static)
        {
            for (int i = 0; i < Enemies.Count; i++)
            {
                for(int j = (i + 1); j < Enemies.Count; j++)
                {
                    if(Enemies[i].Position == Enemies[j].Position)
                    {
                        Debug.LogError(name + " has invalid Position");
                    }
                }
            }
        }
        else
        {
            foreach (Enemy enemy in Enemies)
            {
                enemy.OnValidate(this);
            }
        }

        if (MapGenerationType == MapGenerationTypes.STATIC && !StaticMapPrefabReference.RuntimeKeyIsValid())
        {
            Debug.LogError(name + "Asset Reference not set", this);
        }

        if(EncounterWeight == 0)
        {
            EncounterWeight = 1;
        }

        // A follow encounter needs a nonzero FollowEncounterTimer, so a zero timer is reported.
        if(FollowEncounter != null && FollowEncounterTimer == 0)
        {
            Debug.LogError(name + ": FollowEncounter has not set timer");
        }

        if (BossLineKey.IsEmpty && !string.IsNullOrEmpty(BossLine.Text))
        {
            Debug.LogError(name + "Bossline Key not set", this);
        }
    }

    /// <summary>
    /// Blocks on WaitForCompletion to load the Addressable prefab, stores the result in
    /// StaticMapPrefab and releases the handle; with a null reference it returns whatever
    /// StaticMapPrefab already holds.
    /// </summary>
    public GameObject GetStaticMapPrefab()
    {
        if(StaticMapPrefabReference != null)
        {
            AsyncOperationHandle<GameObject> handle = Addressables.LoadAssetAsync<GameObject>(StaticMapPrefabReference);
            handle.WaitForCompletion();
            StaticMapPrefab = handle.Result;
            Addressables.Release(handle);
        }

        return StaticMapPrefab;
    }

    public virtual SaveDataType SaveData()
    {
        SaveDataEnemyEncounter saveData = new SaveDataEnemyEncounter();

        SaveEnemyEncounterData(saveData);

        return saveData;
    }

    /// <summary>
    /// Writes ID, EncounterWeight and every regular enemy, adds the elite only when Elite is set,
    /// the second in command when it has a BaseEnemy, and the follow encounter through its own
    /// SaveData. Returns the record it was given.
    /// </summary>
    public SaveDataEnemyEncounter SaveEnemyEncounterData(SaveDataEnemyEncounter saveDataEnemyEncounter)
    {
        saveDataEnemyEncounter.ID = ID;
        saveDataEnemyEncounter.EncounterWeight = EncounterWeight;
        foreach(Enemy enemy in Enemies)
        {
            // Vectors are flattened by component, for example Position (3,5) becomes [3,5], and
            // LoadEnemyEncounterData reads them back by index.
            saveDataEnemyEncounter.Enemies.Add(new()
            {
                BaseEnemy = enemy.BaseEnemy.SaveData() as BaseNonPlayableCharacter.SaveDataBaseNonPlayableCharacter,
                Position = new int[] {enemy.Position.x, enemy.Position.y},
                MinMaxAmount = new int[] {enemy.MinMaxAmount.x, enemy.MinMaxAmount.y, enemy.MinMaxAmount.z},
                StartingBehaviour = enemy.StartingBehaviour,
                GroupNumber = enemy.GroupNumber
            });
        }

        if (Elite)
        {
            saveDataEnemyEncounter.Elite = Elite;
            saveDataEnemyEncounter.EliteEnemy = new()
            {
                BaseEnemy = EliteEnemy.BaseEnemy.SaveData() as BaseNonPlayableCharacter.SaveDataBaseNonPlayableCharacter,
                            Position = new int[] { EliteEnemy.Position.x, EliteEnemy.Position.y },
                StartingBehaviour = EliteEnemy.StartingBehaviour,
                GroupNumber = EliteEnemy.GroupNumber
            };
        }

        if (SecondInCommandInstance != null && SecondInCommandInstance.BaseEnemy != null)
        {
            saveDataEnemyEncounter.SecondInCommandEnemy = new()
            {
                BaseEnemy = SecondInCommandInstance.BaseEnemy.SaveData() as BaseNonPlayableCharacter.SaveDataBaseNonPlayableCharacter,
                Position = new int[] { SecondInCommandInstance.Position.x, SecondInCommandInstance.Position.y },
                StartingBehaviour = SecondInCommandInstance.StartingBehaviour,
                GroupNumber = SecondInCommandInstance.GroupNumber
            };
        }

        if(FollowEncounter != null)
        {
            saveDataEnemyEncounter.FollowEncounter = FollowEncounter.SaveData() as SaveDataEnemyEncounter;
        }

        return saveDataEnemyEncounter;
    }

    public virtual void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataEnemyEncounter saveDataEnemyEncounter = saveDataType as SaveDataEnemyEncounter;
        LoadEnemyEncounterData(saveDataEnemyEncounter, globalDatabase);
    }

    /// <summary>
    /// Replaces the enemy list and recreates each BaseEnemy from its save record, loads the elite
    /// only when the saved flag is set, and then restores authored settings from the database asset
    /// with the same ID.
    /// </summary>
    public void LoadEnemyEncounterData(SaveDataEnemyEncounter saveDataEnemyEncounter, Database globalDatabase)
    {
        EncounterWeight = saveDataEnemyEncounter.EncounterWeight;
        ID = saveDataEnemyEncounter.ID;
        Enemies = new();
        foreach (SaveDataEnemyEncounter.Enemy enemy in saveDataEnemyEncounter.Enemies)
        {
            Enemies.Add(new()
            {
                BaseEnemy = enemy.BaseEnemy.GetLoadedData(globalDatabase) as BaseNonPlayableCharacter,
                Position = new Vector2Int(enemy.Position[0], enemy.Position[1]),
                MinMaxAmount = new Vector3Int(enemy.MinMaxAmount[0], enemy.MinMaxAmount[1], enemy.MinMaxAmount[2]),
                StartingBehaviour = enemy.StartingBehaviour,
                GroupNumber = enemy.GroupNumber
            });
        }
        if (saveDataEnemyEncounter.Elite)
        {
            Elite = saveDataEnemyEncounter.Elite;
            EliteEnemy = new()
            {
                BaseEnemy = saveDataEnemyEncounter.EliteEnemy.BaseEnemy.GetLoadedData(globalDatabase) as BaseNonPlayableCharacter,
                Position = new Vector2Int(saveDataEnemyEncounter.EliteEnemy.Position[0], saveDataEnemyEncounter.EliteEnemy.Position[1]),
                StartingBehaviour = saveDataEnemyEncounter.EliteEnemy.StartingBehaviour,
                GroupNumber = saveDataEnemyEncounter.EliteEnemy.GroupNumber
            }; 
        }

        // Both conditions are needed because the struct exists even when nothing was saved into
        // it.
        if (saveDataEnemyEncounter.SecondInCommandEnemy.BaseEnemy != null && !string.IsNullOrEmpty(saveDataEnemyEncounter.SecondInCommandEnemy.BaseEnemy.ID))
        {
            // Both fields point at the same loaded entry, so a later CopySecondInCommandTo on this
            // object uses it as its template.
            SecondInCommandInstance = SecondInCommand = new()
            {
                BaseEnemy = saveDataEnemyEncounter.SecondInCommandEnemy.BaseEnemy.GetLoadedData(globalDatabase) as BaseNonPlayableCharacter,
                Position = new Vector2Int(saveDataEnemyEncounter.SecondInCommandEnemy.Position[0], saveDataEnemyEncounter.SecondInCommandEnemy.Position[1]),
                StartingBehaviour = saveDataEnemyEncounter.SecondInCommandEnemy.StartingBehaviour,
                GroupNumber = saveDataEnemyEncounter.SecondInCommandEnemy.GroupNumber
            };
        }
        

        if(saveDataEnemyEncounter.FollowEncounter != null)
        {
            FollowEncounter = saveDataEnemyEncounter.FollowEncounter.GetLoadedData(globalDatabase) as EnemyEncounter;
        }

        // Authored settings are not saved; they come from the database asset with the same ID.
        // A FollowEncounter loaded from the save is kept; otherwise the authored one is used.
        EnemyEncounter originalEncounter = globalDatabase.GetEnemyEncounter(ID);
        // If no asset has this ID, the authored settings keep whatever values this object already
        // had.
        if (originalEncounter != null)
        {
            StaticMapPrefabReference = originalEncounter.StaticMapPrefabReference;
            Static = originalEncounter.Static;
            MapGenerationType = originalEncounter.MapGenerationType;
            MapSize = originalEncounter.MapSize;
            ObstacleAmount = originalEncounter.ObstacleAmount;
            InteractableTilesAmount = originalEncounter.InteractableTilesAmount;
            BGM = originalEncounter.BGM;
            ReinforcementSide = originalEncounter.ReinforcementSide;
            BeginningDialogue = originalEncounter.BeginningDialogue;
            StaticMapPrefab = originalEncounter.StaticMapPrefab;
            BattleMapEffects = originalEncounter.BattleMapEffects;
            StaticPosition = originalEncounter.StaticPosition;
            BGMRules = originalEncounter.BGMRules;
            if (saveDataEnemyEncounter.FollowEncounter == null)
            {
                FollowEncounter = originalEncounter.FollowEncounter;
            }
            FollowEncounterTimer = originalEncounter.FollowEncounterTimer;
        }


    }

    /// <summary>
    /// Empty, so loading needs no second pass to resolve references.
    /// </summary>
    public virtual void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        
    }

    public AudioClip BGM;
    public Dialogue BeginningDialogue;

    public BattleManagerV2.SummonSides ReinforcementSide;
    public BattleMapEffect[] BattleMapEffects;

    /// <summary>
    /// Private and not serialized; it is set only by code during instancing and loading.
    /// </summary>
    bool Elite;
    Enemy EliteEnemy;

    /// <summary>
    /// Authored template; SecondInCommandInstance holds the per-encounter copy built from it.
    /// </summary>
    public Enemy SecondInCommand;
    protected Enemy SecondInCommandInstance;

    public int EncounterWeight;
    public bool FollowEncounterOnDefeat;
    /// <summary>
    /// MyBox's inverse flag shows this field only while FollowEncounterOnDefeat is false.
    /// </summary>
    [ConditionalField(nameof(FollowEncounterOnDefeat), true)]
    public int FollowEncounterTimer;
    /// <summary>
    /// Another encounter chained to this one; it is leveled, copied and saved recursively together
    /// with it.
    /// </summary>
    public EnemyEncounter FollowEncounter;


    /// <summary>
    /// Pairs an audio clip with battle requirements that decide when the clip applies.
    /// </summary>
    [Serializable]
    public struct BGMRule
    {
        public AudioClip AudioClip;
        public ObjectRequirements.ObjectRequirementStruct BattleRequirements;
    }
}
