/*
 * Represents an enemy on the quest map that stands on a dungeon tile. Each turn it moves by
 * wandering within a radius, following a patrol path or chasing the adventurer, and it starts a
 * battle when it ends a move next to the adventurer. One of the init methods must run first: they
 * link the database, quest map manager and dungeon, register for health-modifier events, set up
 * the encounter, claim the tile and then spawn the battle character model. A turn adds a lock on
 * the quest map manager in IterateATurn, and EndTurn releases it, either directly or after the
 * move tween finishes. Defeat and removal run through the Defeated and Disassemble flags and the
 * disable timer, and save state goes through MonsterFigureInformation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class MonsterFigure : MonoBehaviour, DialogueSystem.IDialogueSystemHandler, IListener
{
    /// <summary>
    /// Snapshot built by GetMonsterFigureInformation. The loading StaticInit overload reads back
    /// the encounter, the Defeated flag, the tile location and the state from it.
    /// </summary>
    [Serializable]
    public class MonsterFigureInformation
    {
        /// <summary>
        /// Tile coordinates stored as a two-element array in x, y order, matching TileV2.Location.
        /// </summary>
        public int[] StartingLocation;
        public int[] CurrentTileLocation;
        public int WanderingRadius;
        public int DetectionRadius;
        public bool Defeated;
        public float Speed;
        public EnemyEncounter.SaveDataEnemyEncounter EnemyEncounter;
        public EnemyStates CurrentEnemyState;
    }
    /// <summary>
    /// When not empty, wandering walks these tiles in order and loops back to the first, instead of
    /// picking random directions.
    /// </summary>
    public List<TileV2> PatrolPath = new List<TileV2>();
    /// <summary>
    /// When set, StaticInit copies the serialized encounter and only scales its levels, rather than
    /// rebuilding it from encounter points.
    /// </summary>
    public bool StaticEncounter;
    public SortingGroup BonusExpParticleEffect;

    /// <summary>
    /// NONE marks that no valid move was found; UpdateDirection then always picks a new direction.
    /// </summary>
    public enum Directions
    {
        LEFT,
        UP,
        RIGHT,
        DOWN,
        NONE
    }
    /// <summary>
    /// SKIP_A_TURN uses up one movement step without moving and then switches back to WANDERING.
    /// </summary>
    public enum EnemyStates
    {
        WANDERING,
        CHASING,
        SKIP_A_TURN

    }
    public EnemyEncounter EnemyEncounter;
    public Animator Animator;
    public TileV2 StartingTile;
    [SerializeField]
    protected TileV2 CurrentTile;
    public int WanderingRadius;
    [SerializeField]
    private bool Defeated;
    public float Speed;
    /// <summary>
    /// Movement budget. Each new turn subtracts Speed (doubled when exhausted), each step adds 1,
    /// and the figure steps while the value is at or below zero. Example with Speed 1.5 starting at
    /// 1: turn one gives -0.5, one step, 0.5; turn two gives -1, a step to 0, then a chained step
    /// to 1; so the figure averages 1.5 steps per turn.
    /// </summary>
    public float CurrentSpeedTimer;
    private const string IDLE_ANIM = "Idle";
    private const string DETECTED_ANIM = "Detected";
    private const string LOST_ANIM = "Lost";
    public EnemyStates CurrentEnemyState = EnemyStates.WANDERING;
    /// <summary>
    /// Set by MarkAsDefeated. The next OnEnable with a spawned battle character plays the dissolve
    /// once, then clears it.
    /// </summary>
    private bool Disassemble;

    public QuestGoal GoalToAchiveAfterDefeat;

    public int DetectionRange;
    [SerializeField]
    private Directions CurrentDirection;
    private int PatrolCounter;
    private DungeonV2 DungeonV2;
    private QuestMapManager QuestMapManager;
    private Database Database;
    public Dialogue BeforeBattleDialogue;
    public Dialogue AfterBattleDialogue;
    private BattleCharacter BattleCharacter;
    /// <summary>
    /// Counts down in FixedUpdate only while MarkedAsDisable is set.
    /// </summary>
    private float DisableTimer;
    private bool MarkedAsDisable;

    /// <summary>
    /// Spawns the encounter's chosen enemy prefab as a child model. It reads CurrentTile and
    /// DungeonV2, so every init method calls it last. It also clears any pending dissolve.
    /// </summary>
    public void InitBattleCharacter()
    {
        Disassemble = false;
        var enemyByEncounter = EnemyEncounter.GetFittingEnemyPrefab();
        var instantiatedObj = Instantiate(enemyByEncounter, this.transform);
        BattleCharacter = instantiatedObj.GetComponent<BattleCharacter>();
        BattleCharacter.transform.localScale = new UnityEngine.Vector3(1.5f, 1.5f, 1.5f);
        BattleCharacter.ChangeSortingOrder(CurrentTile.Order);
        BattleCharacter.Init(DungeonV2.QuestMapManager.GlobalSoundManager, DungeonV2.QuestMapManager.TextManager, DungeonV2.QuestMapManager.GlobalDatabase);
    }

    public void LoadAssets(GlobalSceneManager globalSceneManager)
    {
        if (EnemyEncounter != null)
        {
            EnemyEncounter.LoadAssets(globalSceneManager);
        }
    }

    /// <summary>
    /// Sets up a figure placed in the scene. It picks one of three ways to build the encounter,
    /// then claims the serialized tile if one was assigned.
    /// </summary>
    public void StaticInit(DungeonV2 dungeonV2)
    {
        Database = dungeonV2.QuestMapManager.GlobalDatabase;
        QuestMapManager = dungeonV2.QuestMapManager;
        DungeonV2 = dungeonV2;
        QuestMapManager.EventManager.addListener(this, Event.EventTypes.HEALTH_MODIFIER_CHANGED);
        if (StaticEncounter)
        {
            // Static encounter: the assigned encounter is copied and only its levels are set from
            // quest difficulty and the level modifier.
            this.EnemyEncounter = this.EnemyEncounter.GetNewInstance() as EnemyEncounter;
            this.EnemyEncounter.SetEnemyLevels(QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty, DungeonV2.QuestMapManager.GetEnemyLevelModifier());
        } 
        else if (EnemyEncounter != null)
        {
            // An assigned, non-static encounter is rebuilt as a new instance sized by the map's
            // encounter points.
            EnemyEncounter = EnemyEncounter.GetNewInstance(QuestMapManager.GetEnemyEncounterPoints(), false);
            EnemyEncounter.SetEnemyLevels(QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty,DungeonV2.QuestMapManager.GetEnemyLevelModifier());
        }
        else
        {
            // No encounter assigned: a random one is drawn from the quest location using rank,
            // difficulty, encounter points and level modifier.
            EnemyEncounter = QuestMapManager.GlobalDatabase.CurrentQuest.QuestLocation.GetRandomEnemyEncounter(QuestMapManager.GlobalDatabase.CurrentQuest.EnemyRank, QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty,
                QuestMapManager.GetEnemyEncounterPoints(),DungeonV2.QuestMapManager.GetEnemyLevelModifier());
        }
 
        if(CurrentTile != null)
        {
            StartingTile = CurrentTile;
            CurrentTile.ChangeOccupied(true);
            CurrentTile.SetMonsterFigure(this);
        }

        InitBattleCharacter();
    }

    /// <summary>
    /// Moves the tile back-reference. The old tile is cleared only if it still points to this
    /// figure, so a figure that already took it over stays linked. Occupancy is not touched here,
    /// so callers toggle ChangeOccupied themselves. The new tile must not be null.
    /// </summary>
    public void SetCurrentTile(TileV2 tileV2)
    {
        if (CurrentTile != null)
        {
            if (CurrentTile.GetMonsterFigure() == this)
            {
                CurrentTile.SetMonsterFigure(null);
            }
        }
        CurrentTile = tileV2;
        CurrentTile.SetMonsterFigure(this);
    }

    /// <summary>
    /// Restores a figure from save data; a null snapshot leaves the figure completely
    /// uninitialised. StartingTile is taken from the serialized scene tile before moving to the
    /// saved tile, so wandering is measured from the scene position.
    /// </summary>
    public void StaticInit(DungeonV2 dungeonV2, MonsterFigureInformation monsterFigureInformation)
    {
        if (monsterFigureInformation != null)
        {
            Database = dungeonV2.QuestMapManager.GlobalDatabase;
            this.QuestMapManager = dungeonV2.QuestMapManager;
            QuestMapManager.EventManager.addListener(this, Event.EventTypes.HEALTH_MODIFIER_CHANGED);
            this.DungeonV2 = dungeonV2;
            this.EnemyEncounter = monsterFigureInformation.EnemyEncounter.GetLoadedData(Database) as EnemyEncounter;
            StartingTile = CurrentTile;
            Defeated = monsterFigureInformation.Defeated;
            // Deactivating here fires OnDisable, which can already call RemoveLock because
            // QuestMapManager was assigned above.
            gameObject.SetActive(!Defeated);
            // Looks up the saved tile by its x and y coordinates among all dungeon tiles.
            SetCurrentTile(dungeonV2.AllTiles.FirstOrDefault(tile => tile.Location.x == monsterFigureInformation.CurrentTileLocation[0] && tile.Location.y == monsterFigureInformation.CurrentTileLocation[1]));
            transform.position = CurrentTile.transform.position;

            CurrentEnemyState = monsterFigureInformation.CurrentEnemyState;
            if (!Defeated)
            {
                CurrentTile.ChangeOccupied(true);
            }

            InitBattleCharacter();
        }
    }

    /// <summary>
    /// Sets up a figure spawned at runtime, with explicit start tile, current tile, radii and
    /// state.
    /// </summary>
    public void Init(TileV2 startTile, TileV2 tile, int wanderingRadius, int detectionRadius, EnemyEncounter enemyEncounter, DungeonV2 dungeonV2,
                     bool defeated, QuestMapManager questMapManager, float speed = 1f, EnemyStates enemyState = EnemyStates.WANDERING)
    {
        Database = questMapManager.GlobalDatabase;
        this.QuestMapManager = questMapManager;
        QuestMapManager.EventManager.addListener(this, Event.EventTypes.HEALTH_MODIFIER_CHANGED);
        DungeonV2 = dungeonV2;
        // A chasing figure starts with an empty budget, so at Speed 1 its first turn gives -1,
        // which is two steps; a wandering one gets 0, which is one step.
        if (enemyState == EnemyStates.CHASING) 
        {
            CurrentSpeedTimer = 0;
        }
        else
        {
            CurrentSpeedTimer = 1;
        }
        Speed = speed;
        this.EnemyEncounter = enemyEncounter;
        StartingTile = startTile;
        SetCurrentTile(tile);
        DetectionRange = detectionRadius;
        // At night the detection range is capped at 2: a radius of 5 becomes 2, while 1 stays 1.
        if(DetectionRange > 2 && questMapManager.IsNighttime())
        {
            DetectionRange = 2;
        }
        WanderingRadius = wanderingRadius;
        CurrentEnemyState = enemyState;
        Defeated = defeated;

        // A defeated figure is hidden and its tile freed, so it neither blocks movement nor
        // triggers encounters.
        if (Defeated)
        {
            gameObject.SetActive(false);
            CurrentTile.ChangeOccupied(false);
        }
        else
        {
            CurrentTile.ChangeOccupied(true);
        }
        InitBattleCharacter();
    }

    /// <summary>
    /// Coroutine that starts a fight. While the EncounterStarted flag is set, it waits up to 3
    /// seconds of accumulated frame time, checked each fixed update, for the map's other locks to
    /// clear. It does nothing if the quest-completed UI is showing. With a pre-battle dialogue it
    /// holds a lock and leaves the battle to HandleOnEndDialogue.
    /// </summary>
    public IEnumerator StartEncounter(BattleManagerV2.BattleStarts battleStart)
    {
        DungeonV2.QuestMapManager.EncounterStarted = true;
        float timer = 0;
        while(timer < 3 && DungeonV2.QuestMapManager.IsLockedIgnoreEncounterStarted())
        {
            timer += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }

        if(!DungeonV2.QuestMapManager.QuestCompletedUI.gameObject.activeSelf)
        {
            if (BeforeBattleDialogue == null)
            {
                StartCoroutine(AttackAdventurer(battleStart));
            }
            else
            {
                DungeonV2.QuestMapManager.AddLock(this);
                DungeonV2.DialogueSystem.InitWindow(BeforeBattleDialogue, this);
            }
        }
        // Cleared once the attack or dialogue has been started, or skipped.
        DungeonV2.QuestMapManager.EncounterStarted = false;
    }

    /// <summary>
    /// Saves the game first, then builds the loot and hands everything to the quest map manager to
    /// open the battle.
    /// </summary>
    public void StartBattle(BattleManagerV2.BattleStarts battleStart)
    {

        DungeonV2.QuestMapManager.GlobalSceneManager.SaveGame();
        
        List<ItemStack> lootItems = new List<ItemStack>();
        UtilityClass.Tiers maxLootTier = DungeonV2.QuestMapManager.GetLootMaxTier();

        // Only elite encounters get preset loot; other encounters pass an empty list. The boost
        // adds half the quest difficulty to the loot modifier, so difficulty 4 adds 2, and one
        // item of the maximum tier is guaranteed.
        if (EnemyEncounter.IsElite())
        {
            //Elites give a boosted loot if defetaed because they are harder to beat.
            float difficultyLootBoost = Database.CurrentQuest.Difficulty * 0.5f;
            lootItems = GlobalVariableTable.GetInstance().EliteLootTable.GetRandomRewards(UtilityClass.GetLoodModifier(DungeonV2.QuestMapManager.GetLivingCharacters(), DungeonV2.QuestMapManager.GlobalDatabase) + difficultyLootBoost, 
                maxLootTier, DungeonV2.QuestMapManager.GetLootMinTier(),
                new List<LootTableBase.GuaranteedRarityAmountStruct>() { new LootTableBase.GuaranteedRarityAmountStruct { GuaranteedAmount = 1, Tier = maxLootTier } });
        }

        QuestMapManager.StartBattleEncounter(this, QuestMapManager.GetGlobalAllies(), EnemyEncounter, battleStart,lootItems);
    }

    /// <summary>
    /// Holds the map lock for one second while the engage sound and the attack and hit animations
    /// play. It then releases the lock and opens the battle.
    /// </summary>
    private IEnumerator AttackAdventurer(BattleManagerV2.BattleStarts battleStart)
    {
        DungeonV2.QuestMapManager.AddLock(this);

        DungeonV2.QuestMapManager.GlobalSoundManager.StopBGM(true);
        DungeonV2.QuestMapManager.GlobalSoundManager.PlayEffectSound(DungeonV2.QuestMapManager.GlobalSoundManager.QuestMapEngageSound);

        BattleCharacter.PlayAnimation("Attack");
        DungeonV2.AdventurerFigure.PlayHitAnimation();
        yield return new WaitForSeconds(1);
        DungeonV2.QuestMapManager.RemoveLock(this);
        StartBattle(battleStart);
    }

    /// <summary>
    /// Deactivates the object once the timer armed by MarkForDisable runs out, which is one second
    /// of fixed-update time.
    /// </summary>
    void FixedUpdate()
    {
        if (DisableTimer > 0 && MarkedAsDisable)
        {
            DisableTimer -= Time.deltaTime;
            if (DisableTimer <= 0)
            {
                MarkedAsDisable = false;
                this.gameObject.SetActive(false);
            }
        }
    }

    public void MarkForDisable()
    {
        DisableTimer = 1;
        MarkedAsDisable = true;
    }

    /// <summary>
    /// Only flags the defeat and frees the tile. The dissolve runs the next time the object is
    /// enabled.
    /// </summary>
    public void MarkAsDefeated()
    {
        Disassemble = true;
        CurrentTile.ChangeOccupied(false);
        Defeated = true;
    }

    /// <summary>
    /// Locks the map and schedules Dissolve one second later. Clearing the flag keeps it from
    /// repeating on a later enable.
    /// </summary>
    private void OnEnable()
    {
        if (Disassemble && this.BattleCharacter != null)
        {
            
            QuestMapManager.AddLock(this);
            Invoke("Dissolve",1);
            Disassemble = false;
        }

    }

    /// <summary>
    /// Releases this figure's lock whenever it is deactivated, including after the dissolve or the
    /// disable timer.
    /// </summary>
    private void OnDisable()
    {
        if(QuestMapManager != null)
        {
            QuestMapManager.RemoveLock(this);
        }
    }
    /// <summary>
    /// Places the bonus-exp particles one sorting order behind the model, broadcasts
    /// AFTER_MONSTER_DEFEAT, plays the sound and runs the model's dissolve coroutine.
    /// </summary>
    private void Dissolve()
    {
        if (BonusExpParticleEffect != null)
        {
            BonusExpParticleEffect.sortingLayerID = BattleCharacter.SortingGroup.sortingLayerID;
            BonusExpParticleEffect.sortingOrder = BattleCharacter.SortingGroup.sortingOrder-1;
            BonusExpParticleEffect.gameObject.SetActive(true);
        }

        QuestMapManager.EventManager.triggerEvent(Event.EventTypes.AFTER_MONSTER_DEFEAT);

        QuestMapManager.GlobalSoundManager.PlayDissolveSound();

        StartCoroutine(BattleCharacter.DissolveQuestmap(this,QuestMapManager));
    }

    public bool IsDefeated()
    {
        return Defeated;
    }

    /// <summary>
    /// Runs one enemy turn under a lock. Each branch ends in EndTurn or in a move whose tween
    /// callback ends the turn or steps again with initial set to false.
    /// </summary>
    public void IterateATurn(bool initial = true)
    {
        DungeonV2.QuestMapManager.AddLock(this);
        if (Defeated)
        {
            EndTurn();
            return;
        }
        // Only a fresh turn spends Speed. Chained steps from the tween callback just use up the
        // remaining budget.
        if (initial)
        {
            float exhaustionModifier = 1;
            if(QuestMapManager.GetCurrentExhaustion() == global::QuestMapManager.ExhaustionPhases.EXHAUSTED)
            {
                exhaustionModifier = 2;
            }
            CurrentSpeedTimer -= (Speed* exhaustionModifier);
        }

        if(CurrentSpeedTimer <= 0)
        {
            // Each step costs exactly one unit of budget.
            CurrentSpeedTimer++;
            TileV2 newTile = null;
            switch (CurrentEnemyState)
            {
                case EnemyStates.SKIP_A_TURN:
                    CurrentEnemyState = EnemyStates.WANDERING;
                    EndTurn();
                    break;
                case EnemyStates.WANDERING:
                    // A radius of 0 makes the figure stationary: it only checks whether the
                    // adventurer came into range.
                    if (WanderingRadius == 0)
                    {
                        CheckDetection();

                        EndTurn();
                        return;
                    }
                    // Without a patrol path it does a random walk; a NONE direction leaves newTile
                    // null, which ends the turn.
                    if (PatrolPath.Count == 0)
                    {
                        UpdateDirection();
                        switch (CurrentDirection)
                        {
                            case Directions.DOWN:
                                newTile = CurrentTile.BottomNeighbor;
                                break;
                            case Directions.LEFT:
                                newTile = CurrentTile.LeftNeighbor;
                                break;
                            case Directions.RIGHT:
                                newTile = CurrentTile.RightNeighbor;
                                break;
                            case Directions.UP:
                                newTile = CurrentTile.TopNeighbor;
                                break;
                        }
                    }
                    else
                    {
                        // Moves on to the next waypoint once the current one is reached, wrapping
                        // around. Example: with 3 waypoints and the counter at 2, standing on
                        // waypoint 2 makes it 3, which wraps to 0.
                        if (CurrentTile == PatrolPath[PatrolCounter])
                        {
                            PatrolCounter++;
                        }
                        if (PatrolCounter >= PatrolPath.Count)
                        {
                            PatrolCounter = 0;
                        }
                        var goalTile = PatrolPath[PatrolCounter];
                        var foundPath = DungeonV2.FindPathBetween(CurrentTile, goalTile);
                        // The first path element is the figure's own tile, so element 1 is the
                        // next step; a path of one tile means it is already there.
                        if (foundPath != null && foundPath.Count > 1)
                        {
                            newTile = foundPath[1];
                        }
                    }
               
                    // Occupancy moves before the tween starts, so the target tile counts as taken
                    // while the figure is in motion.
                    if (newTile != null)
                    {
                        CurrentTile.ChangeOccupied(false);
                        newTile.ChangeOccupied(true);
                        SetCurrentTile(newTile);
                         moveToPositionAsync(newTile.transform.position);
                    }
                    else
                    {
                        EndTurn();
                    }
                    break;
                case EnemyStates.CHASING:
                    // Stops moving once adjacent; otherwise it takes one step along the path to
                    // the adventurer's tile, ignoring the wandering radius.
                    if(!CurrentTile.IsNeighbor(DungeonV2.AdventurerFigure.CurrentTile))
                    {
                        var foundPath = DungeonV2.FindPathBetween(CurrentTile, DungeonV2.AdventurerFigure.CurrentTile);
                        if (foundPath != null)
                        {
                            newTile = foundPath[1];
                            CurrentTile.ChangeOccupied(false);
                            newTile.ChangeOccupied(true);
                            SetCurrentTile(newTile);
                            moveToPositionAsync(newTile.transform.position);
                        }
                        else
                        {
                            EndTurn();
                        }
                    }
                    else
                    {
                        EndTurn();
                    }
                    break;
            }
        }
        else
        {
            EndTurn();
        }
    }

    /// <summary>
    /// Starts a normal encounter if the figure ends its turn adjacent to the adventurer, unless a
    /// battle has already started or the figure is defeated. The turn lock is released in every
    /// case.
    /// </summary>
    public void EndTurn()
    {
        if(CurrentTile.IsNeighbor(DungeonV2.AdventurerFigure.CurrentTile) && !this.Database.BattleStarted && !Defeated)
        {
            StartCoroutine(StartEncounter(BattleManagerV2.BattleStarts.NORMAL));
        }
        DungeonV2.QuestMapManager.RemoveLock(this);
    }

    /// <summary>
    /// Counts both adjacency and sharing a tile, but only while chasing. It returns true when it
    /// started an encounter, which tells the tween callback to stop stepping.
    /// </summary>
    public bool CheckReachedPlayer()
    {
        if (CurrentTile.IsNeighbor(DungeonV2.AdventurerFigure.CurrentTile) || CurrentTile == DungeonV2.AdventurerFigure.CurrentTile)
        {
            if (CurrentEnemyState == EnemyStates.CHASING && !this.Database.BattleStarted)
            {
                StartCoroutine(StartEncounter(BattleManagerV2.BattleStarts.NORMAL));
                return true;
            }
        }
        return false;
    }

    public void UpdateDirection()
    {
        // A new direction is chosen on a random roll or when there is no current heading.
        // Otherwise the heading is kept unless the next tile is missing, impassable or outside the
        // radius.
        if (UtilityClass.RandomChance(10) || CurrentDirection == Directions.NONE)
        {
            ChangeDirection();
            return;
        }
        TileV2 checkTile = null;
        switch (CurrentDirection)
        {
            case Directions.DOWN:
                checkTile = CurrentTile.BottomNeighbor;
                break;
            case Directions.LEFT:
                checkTile = CurrentTile.LeftNeighbor;
                break;
            case Directions.RIGHT:
                checkTile = CurrentTile.RightNeighbor;
                break;
            case Directions.UP:
                checkTile = CurrentTile.TopNeighbor;
                break;
        }

        if (checkTile != null)
        {
            if (!checkTile.IsPassable())
            {
                ChangeDirection();
                return;
            }

            // Manhattan distance from StartingTile. Example: start (0,0), radius 2, standing at
            // (1,1) and heading right gives (2,1) at distance 3, so the direction changes.
            var centerDistance = checkTile.Location - StartingTile.Location;
            if (Mathf.Abs(centerDistance.x) + Mathf.Abs(centerDistance.y) > WanderingRadius)
            {
                ChangeDirection();
                return;
            }
        }
        else
        {
            ChangeDirection();
        }
    }

    public TileV2 GetCurrentTile()
    {
        return CurrentTile;
    }

    /// <summary>
    /// Uses Manhattan distance to the adventurer. Within range while wandering, it starts chasing,
    /// plays the detected animation, ends the turn and returns true. Beyond range while chasing, it
    /// goes back to wandering with the lost animation and returns false. Example: range 3 with the
    /// adventurer at offset (2,-1) gives distance 3, so it is detected.
    /// </summary>
    public bool CheckDetection()
    {
        var dist = DungeonV2.AdventurerFigure.CurrentTile.Location - CurrentTile.Location;
        if (Mathf.Abs(dist.x) + Mathf.Abs(dist.y) <= DetectionRange && CurrentEnemyState == EnemyStates.WANDERING)
        {
            CurrentEnemyState = EnemyStates.CHASING;
            Animator.Play(IDLE_ANIM);
            Animator.Play(DETECTED_ANIM);
            EndTurn();
            return true;
        }else if(Mathf.Abs(dist.x) + Mathf.Abs(dist.y) > DetectionRange && CurrentEnemyState == EnemyStates.CHASING)
        {
            CurrentEnemyState = EnemyStates.WANDERING;
            Animator.Play(IDLE_ANIM);
            Animator.Play(LOST_ANIM);
        }
        return false;
    }

    /// <summary>
    /// Picks at random among passable neighbours that lie within the radius of StartingTile. A
    /// neighbour outside the radius is still allowed if it is no farther from the start than the
    /// current tile, so a figure that ended up outside can walk back.
    /// </summary>
    public void ChangeDirection()
    {
        var directions = new List<Directions> { Directions.DOWN, Directions.LEFT, Directions.RIGHT, Directions.UP };
        var availableDirections = new List<Directions>();
        foreach (var direction in directions)
        {
            TileV2 checkTile = null;
            switch (direction)
            {
                case Directions.DOWN:
                    checkTile = CurrentTile.BottomNeighbor;
                    break;
                case Directions.LEFT:
                    checkTile = CurrentTile.LeftNeighbor;
                    break;
                case Directions.RIGHT:
                    checkTile = CurrentTile.RightNeighbor;
                    break;
                case Directions.UP:
                    checkTile = CurrentTile.TopNeighbor;
                    break;
            }

            if (checkTile != null)
            {
                if (checkTile.IsPassable())
                {
                    var checkTileCenterDist = checkTile.Location - StartingTile.Location;
                    if (Mathf.Abs(checkTileCenterDist.x) + Mathf.Abs(checkTileCenterDist.y) <= WanderingRadius)
                    {
                        availableDirections.Add(direction);
                    }
                    else
                    {
                        var centerDistance = CurrentTile.Location - StartingTile.Location;
                        if (Mathf.Abs(centerDistance.x) + Mathf.Abs(centerDistance.y) >= Mathf.Abs(checkTileCenterDist.x) + Mathf.Abs(checkTileCenterDist.y))
                        {
                            availableDirections.Add(direction);
                        }
                    }
                }
            }
        }
        if (availableDirections.Count > 0)
        {
            CurrentDirection = availableDirections[UnityEngine.Random.Range(0, availableDirections.Count)];
        }
        else
        {
            // With no usable neighbour, the wander centre moves to the current tile and the
            // direction becomes NONE, so the next call tries again from there.
            StartingTile = CurrentTile;
            CurrentDirection = Directions.NONE;
        }

    }

    /// <summary>
    /// Tweens the figure to the tile along a Bezier path whose control points sit one unit above,
    /// giving a hop. It takes 0.25 seconds, or 0.1 seconds when the budget is still at or below
    /// zero and another step follows.
    /// </summary>
    public void moveToPositionAsync(Vector3 position)
    {
        float distanceModifier = .25f;
        if (CurrentSpeedTimer <= 0)
        {
            distanceModifier = .1f;
        }
        LeanTween.move(this.gameObject, new LTBezierPath(new Vector3[] { transform.position, position + Vector3.up, transform.position + Vector3.up, position }), distanceModifier).setOnComplete(() =>
        {
            // The sorting order follows the new tile so the model layers correctly against its
            // surroundings.
            BattleCharacter.ChangeSortingOrder(CurrentTile.Order);

            // Detection runs first, so a figure that just spotted the adventurer has already ended
            // its turn inside CheckDetection.
            var detectionResult = CheckDetection();
            if (!CheckReachedPlayer())
            {
                // Chains the next step while the budget allows and no battle has begun; otherwise
                // the turn ends here unless detection already ended it.
                if (CurrentSpeedTimer <= 0 && !this.Database.BattleStarted)
                {
                    IterateATurn(false);
                    return;
                }
                else if (!detectionResult)
                {
                    EndTurn();
                }
            }else if (!detectionResult)
            {
                EndTurn();
            }
        });
    }

    /// <summary>
    /// Captures position, start tile, radii, speed, state and the encounter's own save data for
    /// GetMonsterFigureInformation's snapshot.
    /// </summary>
    public MonsterFigureInformation GetMonsterFigureInformation()
    {
        MonsterFigureInformation monsterFigureInformation = new MonsterFigureInformation();
        monsterFigureInformation.CurrentTileLocation = new int[2] { CurrentTile.Location.x, CurrentTile.Location.y };
        monsterFigureInformation.Defeated = Defeated;
        monsterFigureInformation.DetectionRadius = DetectionRange;
        monsterFigureInformation.EnemyEncounter = EnemyEncounter.SaveData() as EnemyEncounter.SaveDataEnemyEncounter;
        monsterFigureInformation.StartingLocation = new int[2] { StartingTile.Location.x, StartingTile.Location.y };
        monsterFigureInformation.WanderingRadius = WanderingRadius;
        monsterFigureInformation.Speed = Speed;
        monsterFigureInformation.CurrentEnemyState = CurrentEnemyState;
        return monsterFigureInformation;
    }


    /// <summary>
    /// Event dialogues and their outcomes need no response from the figure.
    /// </summary>
    public void HandleOnEndEventDialogue(EventDialogue eventDialogue)
    {
    }

    public void HandleDialogueOutcome(EventDialogueOutcome eventDialogueOutcome)
    {
    }

    /// <summary>
    /// Runs after the pre-battle dialogue: opens the battle and releases the lock StartEncounter
    /// took.
    /// </summary>
    public void HandleOnEndDialogue(Dialogue dialogue)
    {
        StartBattle(BattleManagerV2.BattleStarts.NORMAL);
        DungeonV2.QuestMapManager.RemoveLock(this);
    }

    /// <summary>
    /// Applies the float of the first SIMPLE info object to the encounter's health; the event is
    /// ignored once the figure is defeated or has no encounter.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if(eventType == Event.EventTypes.HEALTH_MODIFIER_CHANGED && !Defeated && EnemyEncounter != null)
        {
            foreach (var item in infoObjects)
            {
                if(item.InfoType == InfoObject.InfoTypes.SIMPLE)
                {
                    EnemyEncounter.UpdateHealth(item.infoObjectFloat);
                    break;
                }
            }
        }
    }
}
