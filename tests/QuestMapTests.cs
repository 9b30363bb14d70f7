/*
 * Runs the quest map frame by frame through xUnit tests. QuestMapScene builds the persistent
 * managers and the quest map scene's objects in the order the scene init runs them. QuestMapKit
 * creates assets and components and reads or writes their private fields by reflection. The
 * QuestMapTest base gives each test a fresh scene and captures console output. A test calls
 * TakeQuest, then adds adventurers, effects or location stock, then OpenQuestMap or an Enter
 * overload, and only then acts on the figure, manager or tiles, stepping frames with Settle or
 * StepUntil until the awaited state appears; any "Exception:" in the captured log fails the test
 * on dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Kryz.CharacterStats;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>A quest map test: a fresh world with the persistent managers, console log captured.</summary>
public abstract class QuestMapTest : WorldTest
{
    /// <summary>
    /// Field initializers run before the base constructor, so this captures the console writer
    /// before QuestMapScene redirects output to its log; Dispose puts it back.
    /// </summary>
    readonly System.IO.TextWriter m_Console = Console.Out;
    /// <summary>
    /// Shared by every helper below; xUnit builds a new test class instance per test, so each test
    /// gets its own scene.
    /// </summary>
    protected readonly QuestMapScene Scene;

    protected QuestMapTest()
    {
        // Built after the world is reset by the base constructor.
        Scene = new QuestMapScene();
    }

    /// <summary>
    /// The order matters: the console is restored and the log copied before base.Dispose tears the
    /// world down, and the assertion comes last so the teardown still runs when a logged exception
    /// fails the test.
    /// </summary>
    public override void Dispose()
    {
        Console.SetOut(m_Console);
        string log = Scene.Log.ToString();
        base.Dispose();
        // An exception thrown in a coroutine, an Invoke or a message is only logged.
        Assert.False(log.Contains("Exception:"), log);
    }

    /// <summary>
    /// These properties read through to the scene on every access; Manager and Dungeon are null
    /// until OpenQuestMap has run, so they are used only after it or an Enter overload.
    /// </summary>
    protected AdventurerFigure Figure => Scene.Dungeon.AdventurerFigure;
    protected QuestMapManager Manager => Scene.Manager;
    protected Database Db => Scene.Db;

    /// <summary>Steps frames until the quest map takes input again.</summary>
    protected void Settle(int maxFrames = 500)
    {
        // On timeout the message names every object still holding a lock, printing "null" for null
        // owners, followed by the captured log, so a stuck animation shows which owner never
        // released. The default bound is 500 frames.
        Assert.True(Player.StepUntil(() => !Manager.IsLocked(), maxFrames),
            "the quest map stayed locked by " + string.Join(", ", Locks.Select(o => o == null ? "null" : o.name)) + "\n" + Scene.Log);
    }

    /// <summary>
    /// Lets a test wait for one particular owner, such as the scene switcher, to take the lock,
    /// rather than for the lock to clear.
    /// </summary>
    protected bool LockedBy(Object owner) => Locks.Contains(owner);

    /// <summary>
    /// Reads the manager's private Locks list by reflection on each access, so it reflects the
    /// owners at that moment.
    /// </summary>
    List<Object> Locks => QuestMapKit.Get<List<Object>>(Manager, "Locks");

    /// <summary>
    /// Stricter than the check in Dispose: "Error:" lines fail as well as "Exception:" lines, and
    /// it can be called at a chosen point in the test.
    /// </summary>
    protected void NoErrorsLogged()
    {
        string log = Scene.Log.ToString();
        Assert.False(log.Contains("Exception:") || log.Contains("Error:"), log);
    }

    /// <summary>
    /// Manhattan distance between a tile and a grid point; from (4,5), the tile (7,7) is 3 + 2 = 5
    /// away, just inside the sight radius checked in the movement test.
    /// </summary>
    protected static int Distance(TileV2 a, Vector2Int b) => Math.Abs(a.Location.x - b.x) + Math.Abs(a.Location.y - b.y);
}

/// <summary>
/// Generation tests: one checks the sizes the generator derives from quest length and location, the
/// other runs the full generator on a stocked location and checks the drawn map's shape,
/// connectivity and contents.
/// </summary>
public class QuestMapGenerationTests : QuestMapTest
{
    /// <summary>
    /// The length and trap multiplier are set on the short quest from TakeQuest before
    /// OpenQuestMap, which initialises the generator.
    /// </summary>
    [Fact]
    public void TheQuestLengthSetsTheMapSizeAndTheLocationScalesTheTraps()
    {
        Scene.TakeQuest();
        Scene.Quest.QuestLength = BaseQuest.QuestLengths.MEDIUM;
        Scene.Location.TrapMultiplier = 1.5f;
        Scene.OpenQuestMap();

        // The upper trap bound scales the same way as the lower one: 10 * 1.5 = 15.
        Assert.Equal(new Vector2Int(5, 5), Scene.Generator.MapSize);
        // Medium quests lay 5 to 10 traps; 7.5 rounds to the even 8.
        Assert.Equal(new Vector2Int(8, 15), Scene.Generator.TrapAmount);
        Assert.Equal(RandomDungeonGeneratorV2.MapSizes.MEDIUM, Scene.Dungeon.CurrentMapSize);
    }

    /// <summary>
    /// This test keeps the generator's own layout: StockLocation supplies room templates for every
    /// opening layout, and the chest and resource amounts come from the table and location values
    /// set here.
    /// </summary>
    [Fact]
    public void StartingAQuestDrawsAConnectedMapWithTrapsChestsResourcesAndTheQuestItem()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        Scene.Table.ShortQuestChestAmounts = new Vector2Int(2, 4);
        Scene.Table.ResourcesSpawnMultiplier = 1;
        // One distribution for difficulty 1, the default TakeQuest gives, with equal weights, so
        // every generated chest is common or rare.
        Scene.Table.StandardChestDistributions.Add(new GlobalVariableTable.DifficultyChestDistribution { Difficulty = 1, CommonChestWeight = 1, RareChestWeight = 1 });
        Scene.Location.RessourceAmountShort = new Vector2Int(3, 5);
        Scene.Location.HerbsWeight = 1;
        Scene.Location.OreWeight = 1;
        Scene.Location.WoodWeight = 1;
        // Must follow TakeQuest, since it writes into the quest and location TakeQuest creates,
        // and precede OpenQuestMap, whose dungeon takes the chest prefab StockLocation makes.
        Scene.StockLocation();
        Scene.OpenQuestMap();

        // The scene init: a new dungeon is laid out and drawn.
        Scene.Generator.GenerateNewDungeon();
        // Cleared first so the wait below ends only when this drawing pass reports done.
        Scene.Init.CoroutineDone = false;
        Scene.Scenes.StartCoroutine(Scene.Generator.DrawDungeon(Scene.Init, Scene.Scenes));
        // Allows up to 2000 frames, far more than Settle's default, because the whole map is
        // drawn; the captured log is the failure message.
        Assert.True(Player.StepUntil(() => Scene.Init.CoroutineDone, 2000), Scene.Log.ToString());
        NoErrorsLogged();

        DungeonV2 dungeon = Scene.Dungeon;
        // A short quest is a 3 by 3 grid of 9 by 9 rooms.
        Assert.Equal(9, dungeon.AllRooms.Count);
        Assert.Single(dungeon.AllRooms, r => r.Start);
        Assert.Same(Scene.Generator.StartRoom, dungeon.StartRoom);
        // Three rooms of 9 tiles per side make 27 tiles per side, 729 in all, and the next line
        // checks that no two tiles share a location.
        Assert.Equal(27 * 27, dungeon.AllTiles.Count);
        Assert.Equal(27 * 27, dungeon.AllTiles.Select(t => t.Location).Distinct().Count());
        // Neighbour links are checked against the grid edges 0 and 26: an edge tile has a null
        // neighbour on that side, and every other tile links to the tile one step away.
        Assert.All(dungeon.AllTiles, t =>
        {
            Assert.Equal(t.Location.x > 0 ? t.Location + Vector2Int.left : (Vector2Int?)null, t.LeftNeighbor == null ? (Vector2Int?)null : t.LeftNeighbor.Location);
            Assert.Equal(t.Location.x < 26 ? t.Location + Vector2Int.right : (Vector2Int?)null, t.RightNeighbor == null ? (Vector2Int?)null : t.RightNeighbor.Location);
            Assert.Equal(t.Location.y > 0 ? t.Location + Vector2Int.down : (Vector2Int?)null, t.BottomNeighbor == null ? (Vector2Int?)null : t.BottomNeighbor.Location);
            Assert.Equal(t.Location.y < 26 ? t.Location + Vector2Int.up : (Vector2Int?)null, t.TopNeighbor == null ? (Vector2Int?)null : t.TopNeighbor.Location);
        });

        // Every room can be walked to from the start tile through the openings of the rooms.
        TileV2 start = dungeon.AllTiles.Single(t => t.GetTileType() == TileV2.TilesTypes.START_TILE);
        Assert.Contains(start, dungeon.StartRoom.AllTiles);
        // Breadth-first search from the start tile over every tile that is not a wall, following
        // the neighbour links checked above.
        var reached = new HashSet<TileV2> { start };
        var open = new Queue<TileV2>(reached);
        while (open.Count > 0)
        {
            foreach (TileV2 next in open.Dequeue().GetNeighbors())
            {
                if (next.GetTileType() != TileV2.TilesTypes.WALL_TILE && reached.Add(next)) open.Enqueue(next);
            }
        }
        // A room's centre lies at its map location times 9 plus (4,4); for the room at map
        // location (1,2) that is (13,22), and the walk must have reached it.
        Assert.All(dungeon.AllRooms, r => Assert.Contains(r.AllTiles.Single(t => t.Location == r.MapLocation * 9 + new Vector2Int(4, 4)), reached));

        // Traps: 2 to 4 for a short quest, hidden until spotted.
        List<TileV2> traps = dungeon.AllTiles.Where(t => t.GetTileType() == TileV2.TilesTypes.TRAP_TILE).ToList();
        Assert.InRange(traps.Count, 2, 4);
        // The trap objects exist on their tiles but are inactive.
        Assert.All(traps, t => Assert.False(t.GetInteractableTile().gameObject.activeSelf));
        // The quest item lies outside the start room.
        QuestItemTile item = Assert.Single(dungeon.QuestItemTiles);
        Assert.Equal(TileV2.TilesTypes.QUESTITEM_TILE, item.TileV2s[0].GetTileType());
        Assert.DoesNotContain(item.TileV2s[0], dungeon.StartRoom.AllTiles);
        Assert.Same(Scene.QuestItem, item.QuestItem);
        // Chests: 2 or 3 of the 9 chest places get a chest, the others become floor.
        List<TileV2> chests = dungeon.AllTiles.Where(t => t.GetTileType() == TileV2.TilesTypes.CHEST_TILE).ToList();
        // The table sets (2,4) chests for a short quest; the test accepts 2 or 3.
        Assert.InRange(chests.Count, 2, 3);
        // Only common or rare, the two tiers the distribution added above weights.
        Assert.All(chests, t => Assert.Contains(((ChestTile)t.GetInteractableTile()).ChestTier, new[] { UtilityClass.Tiers.COMMON, UtilityClass.Tiers.RARE }));
        // Resources: 3 or 4 of the 9 resource places, as herbs, ore or wood.
        List<TileV2> resources = dungeon.AllTiles.Where(t => t.GetTileType() is TileV2.TilesTypes.HERBS_TILE or TileV2.TilesTypes.ORE_TILE or TileV2.TilesTypes.WOOD_TILE).ToList();
        Assert.InRange(resources.Count, 3, 4);
        Assert.All(resources, t => Assert.IsType<RessourceTile>(t.GetInteractableTile()));
        // Every resource place ends as a concrete herbs, ore or wood tile or as floor; none keeps
        // the generic resource type.
        Assert.DoesNotContain(dungeon.AllTiles, t => t.GetTileType() == TileV2.TilesTypes.RESSOURCE_TILE);
        // Chest places sit at (2,2) and resource places at (6,6) inside every room, so 9 rooms
        // give 18 places, and those not filled stay free floor; with 2 chests and 3 resources, 13
        // free places are expected.
        Assert.Equal(9 * 2 - chests.Count - resources.Count, dungeon.AllTiles.Count(t => t.Location.x % 9 is 2 or 6 && t.Location.x % 9 == t.Location.y % 9 && t.GetTileType() == TileV2.TilesTypes.FREE_TILE));
    }
}

/// <summary>
/// Movement tests on a single 9 by 9 room, entered with the party on (4,4), the default start of
/// Enter.
/// </summary>
public class QuestMapMovementTests : QuestMapTest
{
    /// <summary>
    /// Endurance 12 makes the maximum vigor 160, and Enter fills vigor to that maximum before the
    /// step.
    /// </summary>
    [Fact]
    public void WalkingOneTileMovesThePartySpendsVigorAndExploresAroundIt()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer(endurance: 12);
        Scene.Enter();
        TileV2 start = Figure.CurrentTile;
        int vigor = Db.CurrentVigor;

        // MoveTo takes the direction as an int, so the enum value is cast.
        Figure.MoveTo((int)AdventurerFigure.Directions.UP);
        Settle();

        Assert.Equal(new Vector2Int(4, 5), Figure.CurrentTile.Location);
        Assert.Equal(Figure.CurrentTile.transform.position, Figure.transform.position);
        Assert.False(start.IsOccupied());
        Assert.True(Figure.CurrentTile.IsOccupied());
        // Max vigor is 100 + 12 endurance * 5 = 160; a step costs the base rate of 5.
        Assert.Equal(160, vigor);
        Assert.Equal(155, Db.CurrentVigor);
        Assert.Equal(1, Db.TimePassed);
        // The sight radius is 5 tiles along the grid.
        Assert.All(Scene.Dungeon.AllTiles.Where(t => Distance(t, new Vector2Int(4, 5)) <= 5), t => Assert.True(t.Explored, t.name));
        // The dungeon's explored list must be as long as the number of tiles flagged explored.
        Assert.Equal(Scene.Dungeon.AllTiles.Count(t => t.Explored), Scene.Dungeon.ExploredTiles.Count);
        NoErrorsLogged();
    }

    /// <summary>
    /// The layout walls off (4,5), straight above the start, and (5,4) on the right is marked
    /// occupied after entering, so both moves are refused.
    /// </summary>
    [Fact]
    public void AWallOrAnOccupiedTileCannotBeEntered()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        Scene.Enter((x, y) => x == 4 && y == 5 ? TileV2.TilesTypes.WALL_TILE : TileV2.TilesTypes.FREE_TILE);
        int vigor = Db.CurrentVigor;
        Scene.Tile(5, 4).ChangeOccupied(true);

        Figure.MoveTo((int)AdventurerFigure.Directions.UP);
        Figure.MoveTo((int)AdventurerFigure.Directions.RIGHT);
        Settle();

        Assert.Equal(new Vector2Int(4, 4), Figure.CurrentTile.Location);
        // A refused move spends no vigor and passes no time.
        Assert.Equal(vigor, Db.CurrentVigor);
        Assert.Equal(0, Db.TimePassed);
    }

    /// <summary>
    /// Any lock, here one held by the dungeon, blocks steps; the test steps a fixed 30 frames
    /// because Settle would wait for an unlock that never comes.
    /// </summary>
    [Fact]
    public void NoStepIsTakenWhileTheMapIsLocked()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        Scene.Enter();
        Manager.AddLock(Scene.Dungeon);

        Figure.MoveTo((int)AdventurerFigure.Directions.UP);
        Player.Step(30);

        Assert.Equal(new Vector2Int(4, 4), Figure.CurrentTile.Location);
        Assert.Equal(0, Db.TimePassed);
    }

    /// <summary>
    /// Both teleports start from (4,4) in a single room, whose columns run from 0 to 8.
    /// </summary>
    [Fact]
    public void ATeleportStopsAtTheMapEdgeSidestepsAnOccupiedTileAndCostsNoVigor()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        Scene.Enter();
        int vigor = Db.CurrentVigor;

        // Ten tiles right from (4,4) would reach (14,4); the room ends at x = 8, so the party
        // stops at (8,4).
        Figure.TeleportTo(10, AdventurerFigure.Directions.RIGHT);
        Settle();
        Assert.Equal(new Vector2Int(8, 4), Figure.CurrentTile.Location);

        // (8,1) is taken, so the party lands on its first free neighbour: top comes first.
        Scene.Tile(8, 1).ChangeOccupied(true);
        // Three tiles down from (8,4) is (8,1), which is occupied, so the figure lands on (8,2)
        // above it and the old tile (8,4) is freed.
        Figure.TeleportTo(3, AdventurerFigure.Directions.DOWN);
        Settle();
        Assert.Equal(new Vector2Int(8, 2), Figure.CurrentTile.Location);
        Assert.True(Figure.CurrentTile.IsOccupied());
        Assert.False(Scene.Tile(8, 4).IsOccupied());
        // Teleports neither cost vigor nor advance time.
        Assert.Equal(vigor, Db.CurrentVigor);
        Assert.Equal(0, Db.TimePassed);
    }
}

/// <summary>
/// Vigor tests: the maximum is the base 100 plus 5 per point of endurance summed over the party, a
/// step costs the base rate of 5, and exhaustion prompts through the manager's message box.
/// </summary>
public class QuestMapVigorTests : QuestMapTest
{
    [Fact]
    public void RunningOutOfVigorExhaustsThePartyAndOffersToCamp()
    {
        Scene.TakeQuest();
        // With endurance 0 the maximum is the base 100.
        Scene.AddAdventurer(endurance: 0);
        Scene.Enter();
        // Only 3 vigor left against a step cost of 5: the expected result is 0, not -2.
        Db.CurrentVigor = 3;

        Figure.MoveTo((int)AdventurerFigure.Directions.UP);
        Settle();

        Assert.Equal(0, Db.CurrentVigor);
        Assert.Equal(QuestMapManager.ExhaustionPhases.EXHAUSTED, Manager.GetCurrentExhaustion());
        Assert.True(Manager.VigorBarUI.ExhaustionIcon.gameObject.activeSelf);
        Assert.True(Manager.MessageBox.gameObject.activeSelf);
        Assert.Equal(QuestMapManager.MessageStates.EXHAUSTION_MESSAGE, Manager.GetCurrentMessageState());
    }

    /// <summary>
    /// ReduceVigor(500) empties the 100 maximum and opens the exhaustion prompt; option 1 pushes
    /// on, after which a further loss of vigor opens no new prompt while the phase stays exhausted.
    /// </summary>
    [Fact]
    public void PushingOnWhenExhaustedSilencesThePrompt()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer(endurance: 0);
        Scene.Enter();
        Manager.ReduceVigor(500);
        Assert.True(Manager.MessageBox.gameObject.activeSelf);

        Manager.MessageBox.OnOptionButton(1);
        Manager.ReduceVigor(5);

        Assert.True(Db.IgnoreExhaustion);
        Assert.Equal(QuestMapManager.MessageStates.NONE, Manager.GetCurrentMessageState());
        Assert.False(Manager.MessageBox.gameObject.activeSelf);
        Assert.Equal(QuestMapManager.ExhaustionPhases.EXHAUSTED, Manager.GetCurrentExhaustion());
    }

    /// <summary>
    /// Two adventurers with endurance 4 and 6 give 150; 150 - 40 + 15 = 125, adding 100 more would
    /// give 225 and is capped at 150, and removing 1000 stops at 0.
    /// </summary>
    [Fact]
    public void VigorStaysBetweenZeroAndTheMaximum()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer(endurance: 4);
        Scene.AddAdventurer(endurance: 6);
        Scene.Enter();

        // 100 + (4 + 6) * 5
        Assert.Equal(150, Manager.GetMaxVigor());
        Manager.ReduceVigor(40);
        Manager.IncreaseVigor(15);
        Assert.Equal(125, Db.CurrentVigor);
        Manager.IncreaseVigor(100);
        Assert.Equal(150, Db.CurrentVigor);
        Manager.ReduceVigor(1000);
        Assert.Equal(0, Db.CurrentVigor);
    }

    /// <summary>
    /// The 20 percent applies only to the endurance part: 12 * 5 = 60, 60 * 1.2 = 72, plus the
    /// unchanged base 100 gives 172. The effect is added after Enter, so only the maximum is
    /// checked, not the vigor already filled.
    /// </summary>
    [Fact]
    public void BlessingOfVigorRaisesTheMaximumByItsPercentage()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer(endurance: 12);
        Scene.Enter();
        Db.CurrentQuestMapEffects.Add(Scene.SimpleEffect(QuestMapSimpleEffect.SimpleEffectTypes.BLESSING_OF_VIGOR, 20));

        // 100 + round(12 * 5 * 1.2)
        Assert.Equal(172, Manager.GetMaxVigor());
    }

    /// <summary>
    /// With NoCamping set, neither a step's cost nor a direct ReduceVigor of the whole amount
    /// lowers vigor, and no exhaustion phase starts.
    /// </summary>
    [Fact]
    public void UnderNoCampingVigorIsFrozen()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        Scene.Enter();
        int vigor = Db.CurrentVigor;
        Manager.NoCamping = true;

        Figure.MoveTo((int)AdventurerFigure.Directions.UP);
        Settle();
        Manager.ReduceVigor(vigor);

        Assert.Equal(vigor, Db.CurrentVigor);
        Assert.Equal(QuestMapManager.ExhaustionPhases.NONE, Manager.GetCurrentExhaustion());
    }

    /// <summary>
    /// The passive goes to only one of the two adventurers, and that is enough for the reduced
    /// cost.
    /// </summary>
    [Fact]
    public void ASeasonedTravellerHalvesTheVigorCostOfAStep()
    {
        Scene.TakeQuest();
        Character traveller = Scene.AddAdventurer();
        Scene.AddAdventurer();
        // GivePassive gives the traveller a class of its own carrying the passive, so the other
        // adventurer keeps the shared class.
        Scene.GivePassive(traveller, SimplePassiveSkill.SimplePassiveTypes.USED_TO_TRAVELLING);
        Scene.Enter();
        int vigor = Db.CurrentVigor;

        Figure.MoveTo((int)AdventurerFigure.Directions.UP);
        Settle();

        // Half of the base rate 5, rounded up.
        Assert.Equal(vigor - 3, Db.CurrentVigor);
    }

    /// <summary>
    /// Three adventurers, one set fled and one set dead after entering; the test expects the supply
    /// check to count the two that are not dead.
    /// </summary>
    [Fact]
    public void SuppliesMustCoverEveryAdventurerStillAlive()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        Character fled = Scene.AddAdventurer();
        Character dead = Scene.AddAdventurer();
        Scene.Enter();
        fled.SetCharacterState(Character.CharacterStates.FLED);
        dead.SetCharacterState(Character.CharacterStates.DEAD);
        // GetSupplyAmount reporting 1 after one of these is added shows the manager counts items
        // with this ID as supplies.
        ItemMiscallenous supplies = Scene.Item("c1d798b7-2a01-40b0-a9e7-b2db30dd8e56");

        Db.PartyInventory.addItem(supplies, 1);
        Assert.Equal(1, Manager.GetSupplyAmount());
        // The fled adventurer still eats: two are alive, one ration is not enough.
        Assert.False(Manager.EnoughSupplies());
        Db.PartyInventory.addItem(supplies, 1);
        Assert.True(Manager.EnoughSupplies());
    }
}

/// <summary>
/// Trap tests. Each trap prefab gets a damage fraction and a spot difficulty, and the tests call
/// the trap's animation callbacks TriggerDamage and RemoveTrap by hand, in the order the animation
/// would.
/// </summary>
public class QuestMapTrapTests : QuestMapTest
{
    /// <summary>
    /// Damage is a fraction of hitpoints: 0.2 takes 10 of 50. In these tests a spot difficulty of
    /// 100 keeps the trap unspotted, while 1 lets a wisdom 15 adventurer spot it.
    /// </summary>
    TrapTile Trap(float damage, int spotDifficulty) => Scene.Interactable<TrapTile>("Trap", t =>
    {
        t.Damage = damage;
        t.SpotDifficulty = spotDifficulty;
    });

    [Fact]
    public void SteppingOnAHiddenTrapSetsItOffAndHurtsEveryone()
    {
        Scene.TakeQuest();
        Character first = Scene.AddAdventurer(hitpoints: 50);
        Character second = Scene.AddAdventurer(hitpoints: 50);
        // Enter places the trap on (4,5), just above the start, before the figure is spawned.
        TrapTile trap = Scene.Enter(4, 5, TileV2.TilesTypes.TRAP_TILE, Trap(0.2f, 100));
        Assert.False(trap.gameObject.activeSelf);

        Figure.MoveTo((int)AdventurerFigure.Directions.UP);
        // Waits only until the trap shows itself, not for an unlock, because the map stays locked
        // until the damage and removal callbacks run.
        Player.StepUntil(() => trap.gameObject.activeSelf, 100);

        Assert.Equal(new Vector2Int(4, 5), Figure.CurrentTile.Location);
        Assert.True(trap.gameObject.activeSelf);
        Assert.True(Manager.IsLocked());
        // Setting the trap off has already turned its tile into free floor.
        Assert.Equal(TileV2.TilesTypes.FREE_TILE, Figure.CurrentTile.GetTileType());
        // The trap animation deals the damage and then removes the trap.
        trap.TriggerDamage();
        trap.RemoveTrap();
        Settle();

        // A fifth of the 50 hitpoints.
        Assert.Equal(40, first.getCurrentHitpoints());
        Assert.Equal(40, second.getCurrentHitpoints());
        Assert.False(trap.gameObject.activeSelf);
        Assert.False(trap.Interactable);
        NoErrorsLogged();
    }

    /// <summary>
    /// The trap sits two tiles up on (4,6); the step to (4,5) brings it within reach, and wisdom 15
    /// against difficulty 1 passes the spotting roll, so the trap shows and stays a trap tile
    /// instead of going off.
    /// </summary>
    [Fact]
    public void AWatchfulPartySpotsATrapAheadAndDisarmsIt()
    {
        Scene.TakeQuest();
        Character scout = Scene.AddAdventurer(wisdom: 15);
        TrapTile trap = Scene.Enter(4, 6, TileV2.TilesTypes.TRAP_TILE, Trap(0.2f, 1));

        Figure.MoveTo((int)AdventurerFigure.Directions.UP);
        Settle();

        Assert.True(trap.AlreadySkillChecked);
        Assert.True(trap.gameObject.activeSelf);
        Assert.True(trap.Interactable);
        Assert.Equal(TileV2.TilesTypes.TRAP_TILE, Scene.Tile(4, 6).GetTileType());

        // The trap can be worked on from the next turn; the skill check window reports a success.
        Scene.Dungeon.IterateATurn();
        Settle();
        Assert.Contains(trap, Figure.CurrentInteractableTiles);
        Figure.Interact(trap);
        Assert.True(Manager.SkillCheckWindowUI.gameObject.activeSelf);
        // Dice builds one successful result for the scout, in the form the skill check window
        // hands over.
        trap.HandleSkillCheckResult(QuestMapScene.Dice(true, scout));
        trap.RemoveTrap();
        Settle();

        Assert.Equal(TileV2.TilesTypes.FREE_TILE, Scene.Tile(4, 6).GetTileType());
        Assert.False(trap.gameObject.activeSelf);
        // A disarmed trap deals no damage: the scout keeps the default 50 hitpoints.
        Assert.Equal(50, scout.getCurrentHitpoints());
    }

    /// <summary>A trap that takes half of everyone's hitpoints downs the weakened hero.</summary>
    (Character downed, Character standing) SpringAHalvingTrap()
    {
        // A fraction of 0.5 on 50 maximum hitpoints is 25: the standing hero goes from 50 to 25,
        // while the downed one, lowered to 20 first, ends at 0.
        Scene.TakeQuest();
        Character downed = Scene.AddAdventurer(hitpoints: 50);
        Character standing = Scene.AddAdventurer(hitpoints: 50);
        TrapTile trap = Scene.Enter(4, 5, TileV2.TilesTypes.TRAP_TILE, Trap(0.5f, 100));
        downed.setCurrentHitpoints(20);

        Figure.MoveTo((int)AdventurerFigure.Directions.UP);
        Player.StepUntil(() => trap.gameObject.activeSelf, 100);
        trap.TriggerDamage();
        trap.RemoveTrap();
        Settle();
        Assert.Equal(25, standing.getCurrentHitpoints());
        Assert.Equal(0, downed.getCurrentHitpoints());
        return (downed, standing);
    }

    [Fact]
    public void WithPermadeathAHeroDownedOnTheMapDies()
    {
        // Permadeath is switched on before the shared setup, so the downing is resolved under it.
        Db.CurrentDifficultySetting.NoPermaDeath = false;

        (Character downed, Character standing) = SpringAHalvingTrap();

        Assert.True(downed.IsCharacterDead());
        Assert.False(standing.IsCharacterGoneFromQuest());
        // Only the standing hero counts as living.
        Assert.Equal(new[] { standing }, Manager.GetLivingCharacters());
        // The figure on the map now shows the next adventurer still standing.
        Assert.Same(standing, QuestMapKit.Get<Character>(Figure, "Character"));
        // The map must unlock again within 300 frames after the death.
        Assert.True(Player.StepUntil(() => !Manager.IsLocked(), 300));
    }

    [Fact]
    public void UnderTheNonLethalEffectAHeroDownedOnTheMapFleesInsteadOfDying()
    {
        // Same setup as the permadeath test, with the NON_LETHAL map effect added first.
        Db.CurrentDifficultySetting.NoPermaDeath = false;
        Db.CurrentQuestMapEffects.Add(Scene.SimpleEffect(QuestMapSimpleEffect.SimpleEffectTypes.NON_LETHAL, 0));

        (Character downed, Character standing) = SpringAHalvingTrap();

        Assert.False(downed.IsCharacterDead());
        Assert.Equal(Character.CharacterStates.FLED, downed.GetCurrentCharacterState());
        Assert.Equal(new[] { standing }, Manager.GetLivingCharacters());
    }

    /// <summary>
    /// Wisdom 0 against difficulty 100 fails the one roll made during the step to (4,5), two tiles
    /// below the trap on (4,7).
    /// </summary>
    [Fact]
    public void ATrapOnlyGetsOneSpottingRoll()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer(wisdom: 0);
        TrapTile trap = Scene.Enter(4, 7, TileV2.TilesTypes.TRAP_TILE, Trap(0.2f, 100));

        Figure.MoveTo((int)AdventurerFigure.Directions.UP);
        Settle();
        Assert.True(trap.AlreadySkillChecked);
        Assert.False(trap.gameObject.activeSelf);
        // Even a trap made easy to see is not rolled for again.
        trap.SpotDifficulty = 0;
        // The second step goes to (5,5), off the trap; the already-checked flag prevents a new
        // roll even though the difficulty is now 0.
        Figure.MoveTo((int)AdventurerFigure.Directions.RIGHT);
        Settle();

        Assert.False(trap.gameObject.activeSelf);
        Assert.Equal(TileV2.TilesTypes.TRAP_TILE, Scene.Tile(4, 7).GetTileType());
    }
}

/// <summary>
/// Interaction tests: map objects are placed next to the start, the party interacts with them, and
/// their prompts, skill check results and animation callbacks are driven directly.
/// </summary>
public class QuestMapInteractionTests : QuestMapTest
{
    /// <summary>
    /// With Static set, the chest's content in these tests is exactly the listed stacks; the sound
    /// script gets two empty clip slots.
    /// </summary>
    ChestTile Chest(params ItemStack.ItemStackStruct[] loot) => Scene.Interactable<ChestTile>("Chest", c =>
    {
        c.LootChestTable = QuestMapKit.Asset<LootTableValueDriven>("ChestLoot");
        c.AudioClipScript = QuestMapKit.Make<AudioClipScript>("ChestSounds", c.transform, setup: a => a.SeveralAudioClips.AddRange(new AudioClip[2]));
        c.Static = true;
        c.StaticItems.AddRange(loot);
    });

    [Fact]
    public void OpeningACommonChestPutsItsLootInThePartyInventory()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        ItemMiscallenous gold = Scene.Item("gold");
        // The chest is on (4,5), next to the start, so it is already among the interactable tiles
        // once the party enters.
        ChestTile chest = Scene.Enter(4, 5, TileV2.TilesTypes.CHEST_TILE, Chest(new ItemStack.ItemStackStruct { BaseItem = gold, Amount = 7 }));
        Assert.Contains(chest, Figure.CurrentInteractableTiles);

        Figure.Interact(chest);
        // The opening animation hands out the content.
        chest.GetChestContent();
        Assert.True(Manager.MessageBox.gameObject.activeSelf);
        Assert.True(Manager.IsLocked());
        // After confirming, the pending ItemsToAdd list is empty and the 7 gold are in the party
        // inventory.
        Manager.MessageBox.OnConfirmButton();
        Settle();

        Assert.Equal(7, Db.PartyInventory.GetAmountOfItem("gold"));
        Assert.Empty(Db.ItemsToAdd);
        Assert.False(chest.Interactable);
        Assert.DoesNotContain(chest, Figure.CurrentInteractableTiles);
        Assert.False(Manager.MessageBox.gameObject.activeSelf);
        NoErrorsLogged();
    }

    /// <summary>
    /// The party holds uncommon, epic and legendary keys but no rare key, and option 0 of the
    /// prompt uses a key.
    /// </summary>
    [Fact]
    public void ALockedChestTakesTheCheapestKeyThatFits()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        ItemMiscallenous gem = Scene.Item("gem");
        // The setup callback runs on the placed chest after Place, so the tier applies to the
        // instance on the map, not to the prefab.
        ChestTile chest = Scene.Enter(4, 5, TileV2.TilesTypes.CHEST_TILE, Chest(new ItemStack.ItemStackStruct { BaseItem = gem, Amount = 1 }),
            placed => placed.ChestTier = UtilityClass.Tiers.RARE);
        Db.PartyInventory.addItem(Scene.Table.ChestKeyUncommon, 1);
        Db.PartyInventory.addItem(Scene.Table.ChestKeyEpic, 1);
        Db.PartyInventory.addItem(Scene.Table.ChestKeyLegendary, 1);

        Figure.Interact(chest);
        Assert.True(Manager.MessageBox.gameObject.activeSelf);
        Manager.MessageBox.OnOptionButton(0);
        chest.GetChestContent();
        Manager.MessageBox.OnConfirmButton();
        Settle();

        // An uncommon key does not fit a rare chest; the epic key is the cheapest that does.
        Assert.Equal(1, Db.PartyInventory.GetAmountOfItem("key-uncommon"));
        Assert.Equal(0, Db.PartyInventory.GetAmountOfItem("key-epic"));
        Assert.Equal(1, Db.PartyInventory.GetAmountOfItem("key-legendary"));
        Assert.Equal(1, Db.PartyInventory.GetAmountOfItem("gem"));
        // The manager's epic key counter text follows the spent key.
        Assert.Equal("0", Manager.EpicKeysText.text);
    }

    /// <summary>
    /// Option 2 of the key prompt cancels: the chest stays interactable and the key is kept.
    /// </summary>
    [Fact]
    public void CancellingTheKeyPromptLeavesTheChestClosed()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        ChestTile chest = Scene.Enter(4, 5, TileV2.TilesTypes.CHEST_TILE, Chest(), placed => placed.ChestTier = UtilityClass.Tiers.UNCOMMON);
        Db.PartyInventory.addItem(Scene.Table.ChestKeyUncommon, 1);

        Figure.Interact(chest);
        Manager.MessageBox.OnOptionButton(2);
        Settle();

        Assert.True(chest.Interactable);
        Assert.Equal(1, Db.PartyInventory.GetAmountOfItem("key-uncommon"));
    }

    /// <summary>
    /// With no key in the inventory, interacting opens a lock-picking skill check, and a failed
    /// result closes the chest without a message or loot.
    /// </summary>
    [Fact]
    public void AJammedLockClosesTheChestForGood()
    {
        Scene.TakeQuest();
        Character thief = Scene.AddAdventurer();
        ChestTile chest = Scene.Enter(4, 5, TileV2.TilesTypes.CHEST_TILE, Chest(), placed => placed.ChestTier = UtilityClass.Tiers.RARE);

        // No key: the party picks the lock; the skill check window reports a failure.
        Figure.Interact(chest);
        Assert.True(Manager.SkillCheckWindowUI.gameObject.activeSelf);
        chest.HandleSkillCheckResult(QuestMapScene.Dice(false, thief));
        Settle();

        Assert.False(chest.Interactable);
        Assert.DoesNotContain(chest, Figure.CurrentInteractableTiles);
        Assert.Empty(Db.ItemsToAdd);
        Assert.False(Manager.MessageBox.gameObject.activeSelf);
    }

    /// <summary>
    /// The location's herb table is replaced before Enter, and the placed herbs tile yields from
    /// it.
    /// </summary>
    [Fact]
    public void GatheringHerbsYieldsTheLocationsHerbsAndClearsTheTile()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        ItemMiscallenous herb = Scene.Item("herb", value: 1000);
        Scene.Location.HerbsRessourceTable = QuestMapKit.Asset<LootTableValueDriven>("HerbLoot");
        Scene.Location.HerbsRessourceTable.ValueLimit = 10;
        Scene.Location.HerbsRessourceTable.PossibleItemsTierIndependent.Add(new ItemWeight.ItemWeightStruct { BaseItem = herb, Weight = 1, MinAmount = 2 });
        RessourceTile herbs = Scene.Enter(4, 5, TileV2.TilesTypes.HERBS_TILE,
            Scene.Interactable<RessourceTile>("Herbs", r => r.RessourceType = RessourceTile.RessourceTypes.HERBS));

        Figure.Interact(herbs);
        Assert.True(Manager.IsLocked());
        // The gathering animation hands out the loot and removes the plant.
        herbs.AddRessources();
        herbs.RemoveRessource();
        // The gathered items are shown in the message box, which is confirmed before settling.
        Manager.MessageBox.OnConfirmButton();
        Settle();

        // One roll is worth more than the table's value, so a single roll of 2 herbs is made.
        Assert.Equal(2, Db.PartyInventory.GetAmountOfItem("herb"));
        Assert.Equal(TileV2.TilesTypes.FREE_TILE, Scene.Tile(4, 5).GetTileType());
        Assert.False(herbs.gameObject.activeSelf);
        Assert.False(herbs.Interactable);
    }

    /// <summary>
    /// The treasure centre is placed from Enter's place callback, after the rooms exist, and its
    /// three portal tiles are wired on (2,7), (4,7) and (6,7) before the room type is set.
    /// </summary>
    [Fact]
    public void ATreasureRoomsChestCanBeOpenedOnlyOnce()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        ItemMiscallenous gem = Scene.Item("gem", value: 1000);
        TOWKCenterTile prefab = Scene.Interactable<TOWKCenterTile>("TOWKCenter", t =>
        {
            t.LootChestTable = QuestMapKit.Asset<LootTableValueDriven>("TreasureLoot");
            t.LootChestTable.ValueLimit = 10;
            t.LootChestTable.PossibleItemsTierIndependent.Add(new ItemWeight.ItemWeightStruct { BaseItem = gem, Weight = 1, MinAmount = 1 });
        });
        TOWKCenterTile center = null;
        Scene.Enter(place: () =>
        {
            // The room's center finds the dungeon by the name the scene gives it.
            Scene.Dungeon.gameObject.name = "DungeonV2";
            center = Scene.Place(4, 5, TileV2.TilesTypes.CHEST_TILE, prefab);
        });
        TileV2 Portal(int x, int y)
        {
            // Each portal tile gets an inactive portal effect child; the red one must be active
            // once the chest is opened.
            TileV2 tile = Scene.Tile(x, y);
            tile.PortalObject = QuestMapKit.Make<PortalEffect>("Portal", tile.transform, wire: true, active: false);
            return tile;
        }
        center.RedPortalTile = Portal(2, 7);
        center.GreenPortalTile = Portal(4, 7);
        center.BluePortalTile = Portal(6, 7);
        center.SetRoomType(TileV2.TOKRoomTypeTypes.TREASURE);

        Figure.Interact(center);
        // The chest's glow rises, then the loot is handed out and the portals open.
        Assert.True(Player.StepUntil(() => Manager.MessageBox.gameObject.activeSelf, 200), Scene.Log.ToString());
        Manager.MessageBox.OnConfirmButton();
        Settle();

        Assert.Equal(1, Db.PartyInventory.GetAmountOfItem("gem"));
        Assert.True(center.RedPortalTile.PortalObject.gameObject.activeSelf);
        Assert.False(center.Interactable);
        Assert.DoesNotContain(center, Figure.CurrentInteractableTiles);
        NoErrorsLogged();
    }

    /// <summary>
    /// Two shovels in the inventory; option 0 uses one, leaving 1, and neither vigor nor the hero's
    /// morale of 50 changes.
    /// </summary>
    [Fact]
    public void AShovelClearsAnObstacleWithoutCost()
    {
        Scene.TakeQuest();
        Character hero = Scene.AddAdventurer(morale: 50);
        ObstacleTile rubble = Scene.Enter(4, 5, TileV2.TilesTypes.OBSTACLE_TILE, Rubble());
        Db.PartyInventory.addItem(Scene.Table.ShovelItem, 2);
        int vigor = Db.CurrentVigor;

        Figure.Interact(rubble);
        Assert.True(Manager.MessageBox.gameObject.activeSelf);
        Manager.MessageBox.OnOptionButton(0);
        rubble.RemoveObstacle();
        Settle();

        Assert.Equal(1, Db.PartyInventory.GetAmountOfItem("shovel"));
        Assert.Equal(TileV2.TilesTypes.FREE_TILE, Scene.Tile(4, 5).GetTileType());
        Assert.Equal(vigor, Db.CurrentVigor);
        Assert.Equal(50, hero.GetCurrentMorale());
    }

    /// <summary>
    /// The door sits on (4,5) as a blocked tile: the first move up is refused, and after the
    /// interaction unlocks it the same move succeeds.
    /// </summary>
    [Fact]
    public void AnUnlockedDoorOpensAndThePartyWalksThrough()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        DoorTile door = Scene.Enter(4, 5, TileV2.TilesTypes.BLOCKED_TILE,
            Scene.Interactable<DoorTile>("Door", d => d.UnlockDoorSound = QuestMapKit.Make<AudioClipScript>("Unlock", d.transform)));
        Figure.MoveTo((int)AdventurerFigure.Directions.UP);
        Settle();
        Assert.Equal(new Vector2Int(4, 4), Figure.CurrentTile.Location);

        Figure.Interact(door);
        Figure.MoveTo((int)AdventurerFigure.Directions.UP);
        Settle();

        Assert.True(door.Unlocked);
        Assert.False(door.gameObject.activeSelf);
        Assert.Equal(new Vector2Int(4, 5), Figure.CurrentTile.Location);
    }

    /// <summary>
    /// Rubble whose failed clearing costs 20 vigor.
    /// </summary>
    ObstacleTile Rubble() => Scene.Interactable<ObstacleTile>("Rubble", o => o.FailureCost = 20);

    /// <summary>
    /// A portal that moves the party 3 tiles left, with a failed check costing 30 vigor when the
    /// fail result is LOSE_VIGOR.
    /// </summary>
    TeleportTile Portal(TeleportTile.FailResults failResult) => Scene.Interactable<TeleportTile>("Portal", t =>
    {
        t.Length = 3;
        t.Direction = AdventurerFigure.Directions.LEFT;
        t.FailResult = failResult;
        t.VigorLoss = 30;
    });

    /// <summary>
    /// From (4,4), 3 tiles left is (1,4); a successful use costs no vigor.
    /// </summary>
    [Fact]
    public void PassingAPortalCheckTeleportsTheParty()
    {
        Scene.TakeQuest();
        Character hero = Scene.AddAdventurer();
        TeleportTile portal = Scene.Enter(4, 5, TileV2.TilesTypes.BLOCKED_TILE, Portal(TeleportTile.FailResults.LOSE_VIGOR));
        int vigor = Db.CurrentVigor;

        // The party uses the portal; the skill check window reports a success.
        Figure.Interact(portal);
        Assert.True(Manager.SkillCheckWindowUI.gameObject.activeSelf);
        Assert.True(Manager.IsLocked());
        portal.HandleSkillCheckResult(QuestMapScene.Dice(true, hero));
        Settle();

        Assert.Equal(new Vector2Int(1, 4), Figure.CurrentTile.Location);
        Assert.Equal(vigor, Db.CurrentVigor);
    }

    /// <summary>
    /// Two dice, one failed: the whole check fails, the party stays on (4,4) and loses the portal's
    /// 30 vigor.
    /// </summary>
    [Fact]
    public void FailingAPortalCheckCostsVigorAndKeepsThePartyInPlace()
    {
        Scene.TakeQuest();
        Character hero = Scene.AddAdventurer();
        Character helper = Scene.AddAdventurer();
        TeleportTile portal = Scene.Enter(4, 5, TileV2.TilesTypes.BLOCKED_TILE, Portal(TeleportTile.FailResults.LOSE_VIGOR));
        int vigor = Db.CurrentVigor;

        Figure.Interact(portal);
        // One failed die fails the whole check.
        portal.HandleSkillCheckResult(new List<ISkillCheckHandler.DiceResultStruct>
        {
            new ISkillCheckHandler.DiceResultStruct { Character = hero, Success = true },
            new ISkillCheckHandler.DiceResultStruct { Character = helper, Success = false },
        });
        Settle();

        Assert.Equal(new Vector2Int(4, 4), Figure.CurrentTile.Location);
        Assert.Equal(vigor - 30, Db.CurrentVigor);
    }

    /// <summary>
    /// A failed clearing still removes the rubble; morale 50 minus a loss of 2 to 7 leaves 43 to
    /// 48.
    /// </summary>
    [Fact]
    public void FailingToClearAnObstacleCostsVigorAndMoraleButClearsIt()
    {
        Scene.TakeQuest();
        Character hero = Scene.AddAdventurer(morale: 50);
        ObstacleTile rubble = Scene.Enter(4, 5, TileV2.TilesTypes.OBSTACLE_TILE, Rubble());
        int vigor = Db.CurrentVigor;

        // No shovel: the party clears it by hand; the skill check window reports a failure.
        Figure.Interact(rubble);
        rubble.HandleSkillCheckResult(QuestMapScene.Dice(false, hero));
        // The clearing animation removes the obstacle.
        rubble.RemoveObstacle();
        Settle();

        Assert.Equal(TileV2.TilesTypes.FREE_TILE, Scene.Tile(4, 5).GetTileType());
        Assert.False(rubble.Interactable);
        Assert.Equal(vigor - 20, Db.CurrentVigor);
        // Morale drops by 2 to 7.
        Assert.InRange(hero.GetCurrentMorale(), 43, 48);
    }
}

/// <summary>
/// Camp tests: camping actions resolved against the manager, and the rest sequence of camping
/// animation, screen blends, ambush roll and return to the map.
/// </summary>
public class QuestMapCampTests : QuestMapTest
{
    /// <summary>
    /// Both start at morale 40. The song targets the whole party and raises each by 10, so bard and
    /// listener reach 50; the talk targets only the listener, who gains another 10 for 60.
    /// </summary>
    [Fact]
    public void CampingActionsWorkOnTheWholePartyOrTheChosenTarget()
    {
        Scene.TakeQuest();
        Character bard = Scene.AddAdventurer(morale: 40);
        Character listener = Scene.AddAdventurer(morale: 40);
        Scene.Enter();
        MoraleRestoration restoration = QuestMapKit.Asset<MoraleRestoration>("Song");
        restoration.BaseValue = 10;
        CampingActionEffectMoraleRestoration effect = QuestMapKit.Asset<CampingActionEffectMoraleRestoration>("Uplift");
        effect.MoraleRestoration = restoration;
        CampingAction song = QuestMapKit.Asset<CampingAction>("CampfireSong");
        song.CampingActionEffects.Add(effect);
        song.TargetType = CampingAction.TargetTypes.UNTARGETED;
        // The talk is a copy of the song with another target type, so it shares the same effect
        // and its value of 10.
        CampingAction talk = Object.Instantiate(song);
        talk.TargetType = CampingAction.TargetTypes.TARGETED_OTHER;

        // The campfire runs a copy of the action with its performer and target assigned.
        CampingAction sung = Object.Instantiate(song);
        sung.AssignCharacter(bard);
        sung.ResolveAction(Manager);
        CampingAction talked = Object.Instantiate(talk);
        talked.AssignCharacter(bard);
        talked.AssignTargetCharacter(listener);
        talked.ResolveAction(Manager);

        Assert.Equal(new[] { bard, listener }, sung.GetTargets());
        Assert.Equal(new[] { listener }, talked.GetTargets());
        Assert.Equal(50, bard.GetCurrentMorale());
        Assert.Equal(60, listener.GetCurrentMorale());
    }

    /// <summary>Plays the two halves of the screen blend the way the switcher's animation ends them.</summary>
    void PlayBlend()
    {
        // Part 1 before part 2, the order in which the switcher's animation ends them.
        Manager.SceneSwitcher.OnSwitchPart1Done();
        Manager.SceneSwitcher.OnSwitchPart2Done();
    }

    /// <summary>A party with enemies about goes to rest with a sure ambush and is shown the ambush message.</summary>
    void RestIntoAnAmbush()
    {
        // Two rooms are drawn side by side, and an ambush chance of 100 makes the roll certain.
        Scene.TakeQuest();
        Scene.AddAdventurer();
        Scene.StockEnemies();
        Scene.Table.NightBattleMapEffect = QuestMapKit.Asset<BattleMapEffect>("Night");
        Scene.Enter(rooms: 2);
        Db.CurrentAmbushChance = 100;
        Manager.StartCampingAnimation();
        PlayBlend();
        // Waits up to 300 frames for the message box, which the caller then expects to be the
        // ambush message.
        Assert.True(Player.StepUntil(() => Manager.MessageBox.gameObject.activeSelf, 300), Scene.Log.ToString());
    }

    /// <summary>
    /// Confirming the ambush message starts the battle straight from the camp.
    /// </summary>
    [Fact]
    public void AnAmbushAtNightTurnsTheRestIntoABattle()
    {
        RestIntoAnAmbush();
        Assert.Equal(QuestMapManager.MessageStates.AMBUSH_MESSAGE, Manager.GetCurrentMessageState());
        Assert.True(Manager.IsNighttime());
        Manager.MessageBox.OnConfirmButton();

        Assert.True(Db.BattleStarted);
        Assert.Equal(QuestMapManager.SwitchStates.SWITCH_CAMPING_TO_BATTLE, Db.CurrentSwitchState);
        // The ambush encounter is read by reflection from the manager's private pending battle
        // information; it must carry the table's night battle map effect.
        EnemyEncounter ambushers = QuestMapKit.Get<EnemyEncounter>(QuestMapKit.Get<object>(Manager, "NextBattleInformation"), "EnemyEncounter");
        Assert.Equal(new[] { Scene.Table.NightBattleMapEffect }, ambushers.BattleMapEffects);
        // Interrupted: the party has not rested.
        Assert.Equal(0, Db.TimesCamped);
    }

    [Fact]
    public void OnceTheNightAmbushIsFoughtTheMapIsNoLongerNight()
    {
        RestIntoAnAmbush();
        Manager.MessageBox.OnConfirmButton();

        // Ends the battle as won, passing null as the first argument.
        Manager.OnEndBattle(null, BattleManagerV2.BattleOutcomes.BATTLE_WON);
        // The battle scene blends back into the camp, and the camp into the map.
        Manager.HandleSwitchPart2Done(false);
        Assert.Equal(QuestMapManager.SwitchStates.SWITCH_CAMPING_TO_NORMAL, Db.CurrentSwitchState);
        // The second blend takes the party from the camp back to the map, after which it is no
        // longer night.
        PlayBlend();
        Settle();

        Assert.False(Manager.IsNighttime());
        NoErrorsLogged();
    }

    /// <summary>
    /// Endurance 10 gives a maximum of 150. Vigor is emptied and the push-on option chosen, so the
    /// party is exhausted with the prompt silenced before camping, and TimePassed starts at 7.
    /// </summary>
    [Fact]
    public void RestingAtCampRefillsVigorPassesTimeAndLetsMonstersReturn()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer(endurance: 10);
        Scene.StockEnemies();
        Scene.Table.ExtraAmbushPerCamp = 10;
        Scene.Enter(rooms: 2);
        Manager.ReduceVigor(500);
        Manager.MessageBox.OnOptionButton(1);
        Db.TimePassed = 7;

        // The campfire's rest button hands over to the quest map.
        Manager.StartCampingAnimation();
        PlayBlend();
        Assert.Equal(QuestMapManager.ExhaustionPhases.NONE, Manager.GetCurrentExhaustion());
        // Camp talk, then the ambush roll, then the blend back to the map.
        Assert.True(Player.StepUntil(() => LockedBy(Manager.SceneSwitcher), 300), Scene.Log.ToString());
        Assert.Equal(QuestMapManager.SwitchStates.SWITCH_CAMPING_TO_NORMAL, Db.CurrentSwitchState);
        PlayBlend();
        Settle();

        Assert.Equal(150, Db.CurrentVigor);
        // The rest adds 50 to the 7 that had passed.
        Assert.Equal(57, Db.TimePassed);
        Assert.Equal(1, Db.TimesCamped);
        Assert.False(Db.IgnoreExhaustion);
        Assert.Equal(QuestMapManager.ExhaustionPhases.NONE, Manager.GetCurrentExhaustion());
        // Each camp makes the next ambush likelier.
        Assert.Equal(10, Db.CurrentAmbushChance);
        // New monsters only appear in rooms the party is not in.
        MonsterFigure monster = Assert.Single(Scene.Dungeon.MonsterFigures);
        Assert.DoesNotContain(monster.GetCurrentTile(), Scene.Dungeon.StartRoom.AllTiles);
        Assert.True(monster.GetCurrentTile().IsOccupied());
        NoErrorsLogged();
    }
}

/// <summary>
/// Event tests at a point of interest: the popup is opened from an event tile next to the start,
/// decisions are clicked through the popup's decision lines, and pages are turned with the south
/// button.
/// </summary>
public class QuestMapEventTests : QuestMapTest
{
    /// <summary>
    /// The popup belongs to the world event manager OpenQuestMap builds.
    /// </summary>
    EventPopup Popup => Manager.WorldEventManager.Popup;

    /// <summary>
    /// A decision result effect of the given type; the tests fill in its amounts.
    /// </summary>
    static EventDecisionResult.EventDecisionResultEffect Effect(EventDecisionResult.EventDecisionResultEffect.EventDecisionResultEffectTypes type) =>
        new EventDecisionResult.EventDecisionResultEffect { EventDecisionResultEffectType = type };

    /// <summary>Steps until the popup waits for the player (a page shown or decisions laid out).</summary>
    void WaitForPopup()
    {
        // Reads two private flags of the popup each frame; the popup waits for input when both are
        // false.
        Assert.True(Player.StepUntil(() => !QuestMapKit.Get<bool>(Popup, "AnimationIsPlaying") && !QuestMapKit.Get<bool>(Popup, "JustEnabling"), 300), Scene.Log.ToString());
    }

    /// <summary>The party stands next to a point of interest holding the event and opens it.</summary>
    EventTile OpenPointOfInterest(params EventDecision[] decisions)
    {
        // The event is registered with the location before entering, and the place callback asks
        // the dungeon to spawn the location's points of interest, which lands it on the event tile
        // at (4,5).
        Scene.PointOfInterest("Ruins", decisions);
        Scene.Enter((x, y) => x == 4 && y == 5 ? TileV2.TilesTypes.POINT_OF_INTEREST_TILE : TileV2.TilesTypes.FREE_TILE,
            place: () => Scene.Dungeon.SpawnPointOfInterestObjects(Scene.Quest));
        var tile = (EventTile)Scene.Tile(4, 5).GetInteractableTile();
        Assert.Contains(tile, Figure.CurrentInteractableTiles);
        Figure.Interact(tile);
        WaitForPopup();
        return tile;
    }

    void Choose(int line)
    {
        // Clicks the chosen decision line with no pointer data, steps 15 frames, then waits for
        // the popup to settle.
        Popup.EventDecisionUIs[line].OnPointerClick(null);
        Player.Step(15);
        WaitForPopup();
    }

    /// <summary>
    /// Two decisions exist, but bargain requires a registered party, so only search is shown.
    /// Search costs 20 vigor, wounds each adventurer 10 of 50 and gives 3 gold, shown over two
    /// pages.
    /// </summary>
    [Fact]
    public void ChoosingADecisionAtAPointOfInterestAppliesItsResults()
    {
        Scene.TakeQuest();
        Character first = Scene.AddAdventurer(hitpoints: 50);
        Character second = Scene.AddAdventurer(hitpoints: 50);
        ItemMiscallenous gold = Scene.Item("gold");
        EventDecisionResult.EventDecisionResultEffect vigor = Effect(EventDecisionResult.EventDecisionResultEffect.EventDecisionResultEffectTypes.VIGOR_RESULT);
        vigor.VigorAmount = 20;
        EventDecisionResult.EventDecisionResultEffect wounds = Effect(EventDecisionResult.EventDecisionResultEffect.EventDecisionResultEffectTypes.HEALTH_RESULT);
        wounds.Damage = 10;
        EventDecisionResult.EventDecisionResultEffect loot = Effect(EventDecisionResult.EventDecisionResultEffect.EventDecisionResultEffectTypes.STATIC_REWARDS_RESULT);
        loot.Rewards = new MyBox.CollectionWrapper<ItemStack.ItemStackStruct> { Value = new[] { new ItemStack.ItemStackStruct { BaseItem = gold, Amount = 3 } } };
        EventDecision search = Scene.Decision("Search the ruins", Scene.Result(vigor, wounds, loot));
        EventDecision bargain = Scene.Decision("Bargain with the party's banner", Scene.Result());
        // Without a registered party this decision is not offered.
        bargain.PartyRequirements.Active = true;
        EventTile tile = OpenPointOfInterest(search, bargain);
        int vigorBefore = Db.CurrentVigor;

        // The game is saved before the event starts.
        Assert.NotEmpty(System.IO.Directory.GetFiles(Application.persistentDataPath, "*.save"));
        Assert.True(Popup.gameObject.activeSelf);
        Assert.Single(Popup.EventDecisionUIs, d => d.gameObject.activeSelf);
        Assert.Same(search, Popup.EventDecisionUIs[0].EventDecision);

        Choose(0);
        // Vigor is paid at once; the wounds are shown on the first page.
        Assert.Equal(vigorBefore - 20, Db.CurrentVigor);
        Assert.Equal(40, first.getCurrentHitpoints());
        Assert.Equal(40, second.getCurrentHitpoints());
        // The south button turns to the rewards page, after which the gold is in the inventory;
        // the second press closes the popup.
        Popup.OnSouthButton();
        WaitForPopup();
        Assert.Equal(3, Db.PartyInventory.GetAmountOfItem("gold"));
        Popup.OnSouthButton();
        Settle();

        Assert.False(Popup.gameObject.activeSelf);
        // The point of interest dissolves into floor.
        Assert.True(Player.StepUntil(() => !tile.gameObject.activeSelf, 200));
        Assert.Equal(TileV2.TilesTypes.FREE_TILE, Scene.Tile(4, 5).GetTileType());
        Assert.DoesNotContain(tile, Figure.CurrentInteractableTiles);
        NoErrorsLogged();
    }

    /// <summary>
    /// The QUESTGOAL_ACHIEVED effect names the quest's only goal, so choosing it completes the goal
    /// and the quest and shows the completion screen.
    /// </summary>
    [Fact]
    public void AnEventThatAchievesTheGoalCompletesTheQuestWhenItCloses()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        EventDecisionResult.EventDecisionResultEffect found = Effect(EventDecisionResult.EventDecisionResultEffect.EventDecisionResultEffectTypes.QUESTGOAL_ACHIEVED);
        found.QuestGoal = Scene.Quest.Goals[0];
        OpenPointOfInterest(Scene.Decision("Take the relic from the altar", Scene.Result(found)));

        Assert.False(Db.QuestProgresses[0].Completed);
        Choose(0);

        Assert.True(Db.QuestProgresses[0].Completed);
        Assert.True(Db.QuestCompleted);
        Assert.True(Manager.QuestCompletedUI.gameObject.activeSelf);
        NoErrorsLogged();
    }

    /// <summary>
    /// An activity point decision costs its 15 vigor, and its teleport result moves the party 2
    /// tiles right, from (4,4) to (6,4).
    /// </summary>
    [Fact]
    public void ADecisionCanCostVigorAndTeleportTheParty()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        DecisionTeleportResult jump = QuestMapKit.Asset<DecisionTeleportResult>("Jump");
        jump.Length = 2;
        jump.Direction = AdventurerFigure.Directions.RIGHT;
        EventDecision climb = Scene.Decision("Climb through the shaft", jump);
        climb.EventDecisionType = EventDecision.EventDecisionTypes.ACTIVITY_POINT_DECISION;
        climb.VigorCost = 15;
        OpenPointOfInterest(climb);
        int vigor = Db.CurrentVigor;

        Choose(0);
        Settle();

        Assert.Equal(vigor - 15, Db.CurrentVigor);
        Assert.Equal(new Vector2Int(6, 4), Figure.CurrentTile.Location);
        Assert.False(Popup.gameObject.activeSelf);
    }

    /// <summary>
    /// Damage of 100 against 30 hitpoints and 20 morale leaves 1 of each, and the hero is still on
    /// the quest.
    /// </summary>
    [Fact]
    public void EventWoundsAndFrightNeverTakeTheLastPoint()
    {
        Scene.TakeQuest();
        Character hero = Scene.AddAdventurer(hitpoints: 30, morale: 20);
        EventDecisionResult.EventDecisionResultEffect wounds = Effect(EventDecisionResult.EventDecisionResultEffect.EventDecisionResultEffectTypes.HEALTH_RESULT);
        wounds.Damage = 100;
        EventDecisionResult.EventDecisionResultEffect fright = Effect(EventDecisionResult.EventDecisionResultEffect.EventDecisionResultEffectTypes.MORALE_RESULT);
        fright.Damage = 100;
        OpenPointOfInterest(Scene.Decision("Enter the crypt", Scene.Result(wounds, fright)));

        Choose(0);
        Popup.OnSouthButton();
        WaitForPopup();

        Assert.Equal(1, hero.getCurrentHitpoints());
        Assert.Equal(1, hero.GetCurrentMorale());
        Assert.False(hero.IsCharacterGoneFromQuest());
    }

    /// <summary>
    /// Restore makes the effect raise morale by 10, and TargetsOnlyFromActors limits it to those
    /// who rolled a success: the climber goes from 50 to 60 while the fumbler stays at 50.
    /// </summary>
    [Fact]
    public void WithPartialSuccessOnlyTheSuccessfulRollersAct()
    {
        Scene.TakeQuest();
        Character climber = Scene.AddAdventurer(morale: 50);
        Character fumbler = Scene.AddAdventurer(morale: 50);
        EventDecisionResult.EventDecisionResultEffect cheer = Effect(EventDecisionResult.EventDecisionResultEffect.EventDecisionResultEffectTypes.MORALE_RESULT);
        cheer.Damage = 10;
        cheer.Restore = true;
        cheer.TargetsOnlyFromActors = true;
        EventDecision check = Scene.Decision("Climb the wall", Scene.Result(cheer));
        check.EventDecisionType = EventDecision.EventDecisionTypes.SKILLCHECK;
        check.SkillCheck = QuestMapKit.Asset<SkillCheck>("Climb");
        check.PartialSuccessPossible = true;
        check.AlternateResult = Scene.Result();
        OpenPointOfInterest(check);
        Choose(0);
        Assert.True(Manager.SkillCheckWindowUI.gameObject.activeSelf);

        // The skill check window reports one success and one failure.
        check.HandleSkillCheckResult(new List<ISkillCheckHandler.DiceResultStruct>
        {
            new ISkillCheckHandler.DiceResultStruct { Character = climber, Success = true },
            new ISkillCheckHandler.DiceResultStruct { Character = fumbler, Success = false },
        });
        WaitForPopup();

        Assert.Equal(new[] { climber }, Popup.GetActors());
        Assert.Equal(60, climber.GetCurrentMorale());
        Assert.Equal(50, fumbler.GetCurrentMorale());
    }

    /// <summary>
    /// Without partial success, one failed die sends the decision to its alternate result, whose
    /// morale loss of 10 reaches both actors: 50 to 40 each.
    /// </summary>
    [Fact]
    public void WithoutPartialSuccessOneFailedDieTakesTheAlternateResult()
    {
        Scene.TakeQuest();
        Character climber = Scene.AddAdventurer(morale: 50);
        Character fumbler = Scene.AddAdventurer(morale: 50);
        EventDecisionResult.EventDecisionResultEffect fall = Effect(EventDecisionResult.EventDecisionResultEffect.EventDecisionResultEffectTypes.MORALE_RESULT);
        fall.Damage = 10;
        EventDecision check = Scene.Decision("Climb the wall", Scene.Result());
        check.EventDecisionType = EventDecision.EventDecisionTypes.SKILLCHECK;
        check.SkillCheck = QuestMapKit.Asset<SkillCheck>("Climb");
        check.AlternateResult = Scene.Result(fall);
        OpenPointOfInterest(check);
        Choose(0);

        check.HandleSkillCheckResult(new List<ISkillCheckHandler.DiceResultStruct>
        {
            new ISkillCheckHandler.DiceResultStruct { Character = climber, Success = true },
            new ISkillCheckHandler.DiceResultStruct { Character = fumbler, Success = false },
        });
        WaitForPopup();

        Assert.Equal(new[] { climber, fumbler }, Popup.GetActors());
        Assert.Equal(40, climber.GetCurrentMorale());
        Assert.Equal(40, fumbler.GetCurrentMorale());
    }

    /// <summary>
    /// The shrine may not repeat and the well has a minimum cooldown of 3; both are offered before
    /// anything happens.
    /// </summary>
    [Fact]
    public void AnEventNotMeantToRepeatOrOnCooldownIsNotOfferedAgain()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        DecisionEvent shrine = Scene.PointOfInterest("Shrine", Scene.Decision("Pray", Scene.Result()));
        DecisionEvent well = Scene.PointOfInterest("Well", Scene.Decision("Drink", Scene.Result()));
        shrine.NotRepeatable = true;
        well.Cooldown = true;
        well.MinCooldown = 3;
        Assert.Equal(new WorldEvent[] { shrine, well }, Scene.Location.GetAvailablePointOfInterest(Db));

        // The shrine is marked as triggered and the well is given a cooldown of 2, after which
        // neither is offered.
        shrine.OnTriggered(Db);
        Db.WorldEventsCooldown.Add(new Database.WorldEventOnCooldownStruct { ID = well.ID, Cooldown = 2 });

        Assert.Empty(Scene.Location.GetAvailablePointOfInterest(Db));
        // A loaded save keeps an event whose cooldown is at least its minimum.
        Assert.False(well.IsAvailable(Db, true));
        Db.WorldEventsCooldown[0] = new Database.WorldEventOnCooldownStruct { ID = well.ID, Cooldown = 3 };
        Assert.True(well.IsAvailable(Db, true));
        // The same cooldown of 3 still blocks the event when the check is not made for a loaded
        // save.
        Assert.False(well.IsAvailable(Db, false));
    }

    /// <summary>
    /// The goal result names a follow event; the quest completes only when the follow event's popup
    /// closes, not when the goal is reached.
    /// </summary>
    [Fact]
    public void AGoalReachedBeforeAFollowEventCompletesTheQuestWhenThePopupCloses()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        DecisionEvent altar = QuestMapKit.Asset<DecisionEvent>("Altar");
        altar.Decisions.Add(Scene.Decision("Step back from the altar", Scene.Result()));
        DecisionQuestGoalAchievedResult taken = QuestMapKit.Asset<DecisionQuestGoalAchievedResult>("Taken");
        taken.QuestGoal = Scene.Quest.Goals[0];
        taken.NextEvent = altar;
        // The result gets one text key and one text line, and the south button below turns past
        // that page to the follow event.
        taken.ResultTextKeys.Add(new UnityEngine.Localization.LocalizedString());
        taken.ResultText.Add(new GameText.GameTextStruct { Text = "The altar begins to glow." });
        OpenPointOfInterest(Scene.Decision("Take the relic from the altar", taken));

        Choose(0);
        Popup.OnSouthButton();
        WaitForPopup();
        // The follow event is shown and the quest runs on until the popup closes.
        Assert.True(Popup.gameObject.activeSelf);
        Assert.Same(altar.Decisions[0], Popup.EventDecisionUIs[0].EventDecision);
        Assert.False(Db.QuestCompleted);

        Choose(0);

        Assert.True(Player.StepUntil(() => !Popup.gameObject.activeSelf, 200));
        Assert.True(Db.QuestProgresses[0].Completed);
        Assert.True(Db.QuestCompleted);
        Assert.True(Manager.QuestCompletedUI.gameObject.activeSelf);
        NoErrorsLogged();
    }

    /// <summary>
    /// The mood change asset carries an ID the assertions search for, and both adventurers must get
    /// an entry with it.
    /// </summary>
    [Fact]
    public void AMoodChangeFromAnEventReachesEveryTarget()
    {
        Scene.TakeQuest();
        Character first = Scene.AddAdventurer();
        Character second = Scene.AddAdventurer();
        MoodChange cheered = QuestMapKit.Asset<MoodChange>("cheered");
        cheered.ID = "cheered";
        cheered.MoodAmount = 10;
        cheered.Duration = 3;
        EventDecisionResult.EventDecisionResultEffect mood = Effect(EventDecisionResult.EventDecisionResultEffect.EventDecisionResultEffectTypes.MOODCHANGE_RESULT);
        mood.MoodChange = cheered;
        OpenPointOfInterest(Scene.Decision("Share the wine found in the cellar", Scene.Result(mood)));

        Choose(0);

        // The predicate skips null entries in the mood change list.
        Assert.Contains(first.GetAllMoodChanges(), m => m != null && m.ID == "cheered");
        Assert.Contains(second.GetAllMoodChanges(), m => m != null && m.ID == "cheered");
        NoErrorsLogged();
    }
}

/// <summary>
/// Quest goal tests: collecting the quest item, leaving early, returning to the city, a battle lost
/// to the timer and a failed main objective.
/// </summary>
public class QuestMapGoalTests : QuestMapTest
{
    [Fact]
    public void PickingUpTheQuestItemCompletesTheCollectQuest()
    {
        Scene.TakeQuest();
        // The relic is placed by hand, so the setup callback adds it to the dungeon's quest item
        // tiles.
        Scene.AddAdventurer();
        QuestItemTile relic = Scene.Enter(4, 5, TileV2.TilesTypes.QUESTITEM_TILE, Scene.Interactable<QuestItemTile>("Relic"),
            placed => Scene.Dungeon.QuestItemTiles.Add(placed));
        // Goal updates are heard once the intro has played.
        Scene.Events.addListener(Scene.Quests, Event.EventTypes.UPDATE_QUESTGOALS);
        Assert.False(Db.QuestProgresses[0].Completed);

        Figure.Interact(relic);
        // The tile turns into floor at the interaction, before the pickup callback runs.
        Assert.Equal(TileV2.TilesTypes.FREE_TILE, Scene.Tile(4, 5).GetTileType());
        // The pickup animation hands the item over.
        relic.RemoveQuestItem();
        Manager.MessageBox.OnConfirmButton();
        // A few frames let the goal update and the completion screen follow the confirmation.
        Player.Step(5);

        Assert.Equal(1, Db.PartyInventory.GetAmountOfItem(Scene.QuestItem.ID));
        Assert.True(Db.QuestProgresses[0].Completed);
        Assert.Equal(1f, Db.QuestProgresses[0].Progress);
        Assert.True(Db.QuestCompleted);
        Assert.True(Manager.QuestCompletedUI.gameObject.activeSelf);
        // The completion screen keeps the map locked.
        Assert.True(Manager.IsLocked());
        Assert.False(relic.gameObject.activeSelf);
        NoErrorsLogged();
    }

    /// <summary>
    /// Returning with the goal unmet warns first; option 1 closes the warning without abandoning:
    /// no report, no completion and no failure counted.
    /// </summary>
    [Fact]
    public void LeavingBeforeTheGoalIsReachedAsksFirst()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        Scene.Enter();

        Manager.OnPressReturnToCity();
        Assert.Equal(QuestMapManager.MessageStates.ABANDON_QUEST_WARNING_MESSAGE, Manager.GetCurrentMessageState());
        Manager.MessageBox.OnOptionButton(1);

        Assert.Equal(QuestMapManager.MessageStates.NONE, Manager.GetCurrentMessageState());
        Assert.False(Manager.QuestReportUI.gameObject.activeSelf);
        Assert.False(Db.QuestCompleted);
        Assert.Equal(0, Db.Adventurers[0].QuestFailed);
    }

    [Fact]
    public void ReturningToTheCityLoadsTheCityScene()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        Scene.Enter();
        Db.AdditionalQuestCharacters.Add(QuestMapKit.Asset<Character>("Guide"));

        // The quest report's last button.
        Manager.ReturnToCity();
        // Within 60 frames the scene manager must be heading for the city hub, with the quest map
        // scene, the current scene the constructor named, as the last scene.
        Assert.True(Player.StepUntil(() => Scene.Scenes.NextScene == "CityHubScene", 60), Scene.Log.ToString());

        Assert.Equal("QuestMapScene", Scene.Scenes.LastScene);
        // The extra quest characters added above are cleared on leaving.
        Assert.Empty(Db.AdditionalQuestCharacters);
        Assert.False(Manager.QuestReportUI.SecondPageButton.interactable);
    }

    /// <summary>
    /// The battle state is set as if the map had switched into a battle, so OnEndBattle has one to
    /// end.
    /// </summary>
    [Fact]
    public void ABattleLostToTheTimerFailsTheQuestOnceBackOnTheMap()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        Scene.StockEnemies();
        Scene.Enter();
        MonsterFigure wolf = Scene.SpawnMonster(8, 8);
        Db.BattleStarted = true;
        Db.CurrentSwitchState = QuestMapManager.SwitchStates.SWITCH_TO_BATTLESCENE;

        // Losing to the timer ends the battle and makes monsters skip a turn, but the quest fails
        // only once the blend back to the map finishes.
        Manager.OnEndBattle(null, BattleManagerV2.BattleOutcomes.TIMER_OVER);
        Assert.False(Db.BattleStarted);
        // Monsters let the party catch its breath.
        Assert.Equal(MonsterFigure.EnemyStates.SKIP_A_TURN, wolf.CurrentEnemyState);
        Assert.False(Manager.QuestCompletedUI.gameObject.activeSelf);
        // The battle scene blends back into the map.
        Manager.HandleSwitchPart2Done(false);

        Assert.True(Db.QuestFailed);
        Assert.False(Db.QuestCompleted);
        Assert.True(Manager.QuestCompletedUI.gameObject.activeSelf);
        NoErrorsLogged();
    }

    /// <summary>
    /// The quest asks for 1 item; with one already carried the pickup brings the count to 2, and
    /// the quest still completes.
    /// </summary>
    [Fact]
    public void CarryingMoreThanTheAmountAlsoCompletesTheCollectQuest()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        QuestItemTile relic = Scene.Enter(4, 5, TileV2.TilesTypes.QUESTITEM_TILE, Scene.Interactable<QuestItemTile>("Relic"),
            placed => Scene.Dungeon.QuestItemTiles.Add(placed));
        Scene.Events.addListener(Scene.Quests, Event.EventTypes.UPDATE_QUESTGOALS);
        // One relic is already in the packs, from an earlier find.
        Db.PartyInventory.addItem(Scene.QuestItem, 1);

        Figure.Interact(relic);
        relic.RemoveQuestItem();
        Manager.MessageBox.OnConfirmButton();
        Player.Step(5);

        Assert.Equal(2, Db.PartyInventory.GetAmountOfItem(Scene.QuestItem.ID));
        Assert.True(Db.QuestProgresses[0].Completed);
        Assert.True(Db.QuestCompleted);
        NoErrorsLogged();
    }

    /// <summary>
    /// The objective fails when its failure requirement, a story point requirement, is met;
    /// reaching its related story point afterwards must not complete it.
    /// </summary>
    [Fact]
    public void AMainObjectiveFailedDuringTheQuestStaysFailedWhenItsStoryPointIsReachedLater()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        Scene.Enter();
        StoryPointRequirement darylDied = QuestMapKit.Asset<StoryPointRequirement>("DarylDied");
        darylDied.StoryPoint = StoryManager.StoryPoints.DARYL_DIED;
        GameObjective rescue = QuestMapKit.Asset<GameObjective>("Rescue the lost son with Daryl");
        rescue.RelatedStoryPoints = new List<StoryManager.StoryPoints> { StoryManager.StoryPoints.LOSTSON_SAVED };
        rescue.CanBeFailed = true;
        rescue.FailureRequirement = new ObjectRequirements.ObjectRequirementStruct { Requirements = new List<SingleRequirement> { darylDied }, Active = true };
        // GetNewInstance gives the database its own copy, and FindNextMainObjective makes it the
        // current main objective.
        Db.MainObjectivesLeft.Add(rescue.GetNewInstance() as GameObjective);
        Db.FindNextMainObjective();
        GameObjective current = Db.CurrentMainObject;

        // Story points reached by battle effects on the map.
        Db.OnStoryPointReached(StoryManager.StoryPoints.DARYL_DIED);
        Assert.True(current.ObjectiveFailed());
        Db.OnStoryPointReached(StoryManager.StoryPoints.LOSTSON_SAVED);

        Assert.False(current.IsCompleted());
        NoErrorsLogged();
    }
}

public class QuestMapMonsterTests : QuestMapTest
{
    /// <summary>
    /// The pack is rolled with Static off at encounter rating 1; with the second in command setting
    /// on, a copy of the captain joins the pack at (2,2).
    /// </summary>
    [Fact]
    public void WithTheSecondInCommandSettingARolledPackBringsItsSecondInCommand()
    {
        Scene.TakeQuest();
        Scene.StockEnemies();
        Scene.Monster.EncounterRating = 1;
        Scene.Encounter.Static = false;
        BaseNonPlayableCharacter captain = QuestMapKit.Asset<BaseNonPlayableCharacter>("WolfCaptain");
        captain.BaseLevel = 3;
        captain.AI = QuestMapKit.Asset<NPCAI>("WolfCaptainAI");
        Scene.Encounter.SecondInCommand = new EnemyEncounter.Enemy { BaseEnemy = captain, Position = new Vector2Int(2, 2), MinMaxAmount = new Vector3Int(1, 1, 1) };
        Db.NGPSetting.SecondInCommand = true;

        EnemyEncounter pack = Scene.Encounter.GetNewInstance(3, false);
        // Levelling would fill the wolf's hitpoints; only enemies still standing are listed.
        pack.Enemies[0].BaseEnemy.setCurrentHitpoints(10);

        List<BaseNonPlayableCharacter> enemies = pack.GetEnemies();
        // The wolf and the captain's copy.
        Assert.Equal(2, enemies.Count);
        BaseNonPlayableCharacter second = Assert.Single(enemies, e => e.name.StartsWith("WolfCaptain"));
        Assert.NotSame(captain, second);
        Assert.Equal(new Vector2Int(2, 2), second.Position);
    }

    /// <summary>
    /// Detection radius 3 from the table. The party steps right to (5,4), three tiles from the wolf
    /// on (8,4), which starts chasing without moving; each later turn it moves one tile, to (7,4)
    /// and then (6,4) next to the party, and the battle starts.
    /// </summary>
    [Fact]
    public void AMonsterThatSpotsThePartyChasesItDownAndStartsABattle()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        Scene.StockEnemies();
        Scene.Enter();
        // A guard that stands still until the party comes within 3 tiles.
        MonsterFigure wolf = Scene.SpawnMonster(8, 4, wanderingRadius: 0);

        Figure.MoveTo((int)AdventurerFigure.Directions.RIGHT);
        Settle();
        Assert.Equal(MonsterFigure.EnemyStates.CHASING, wolf.CurrentEnemyState);
        Assert.Equal(new Vector2Int(8, 4), wolf.GetCurrentTile().Location);

        // The party holds its ground; the wolf closes in one tile per turn.
        Figure.DungeonV2.IterateATurn();
        Settle();
        Assert.Equal(new Vector2Int(7, 4), wolf.GetCurrentTile().Location);
        Assert.False(Scene.Tile(8, 4).IsOccupied());
        Figure.DungeonV2.IterateATurn();
        Assert.True(Player.StepUntil(() => Db.BattleStarted, 400), Scene.Log.ToString());

        Assert.Equal(new Vector2Int(6, 4), wolf.GetCurrentTile().Location);
        Assert.Equal(QuestMapManager.SwitchStates.SWITCH_TO_BATTLESCENE, Db.CurrentSwitchState);
        Assert.True(Manager.IsLocked());
    }

    /// <summary>
    /// The wolf is set chasing directly; with vigor emptied and the push-on option chosen, one turn
    /// moves it two tiles, from (8,4) to (6,4).
    /// </summary>
    [Fact]
    public void AnExhaustedPartyGivesMonstersTwoMovesAPerTurn()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        Scene.StockEnemies();
        Scene.Enter();
        MonsterFigure wolf = Scene.SpawnMonster(8, 4, wanderingRadius: 0);
        wolf.CurrentEnemyState = MonsterFigure.EnemyStates.CHASING;
        Manager.ReduceVigor(1000);
        Manager.MessageBox.OnOptionButton(1);

        Figure.DungeonV2.IterateATurn();
        Settle();

        Assert.Equal(new Vector2Int(6, 4), wolf.GetCurrentTile().Location);
    }

    /// <summary>
    /// The wolf stands on (4,5), right next to the start.
    /// </summary>
    [Fact]
    public void NoCampingWhileAMonsterGivesChaseAndNoPromptNextToOne()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        Scene.StockEnemies();
        Scene.Enter();
        MonsterFigure wolf = Scene.SpawnMonster(4, 5, wanderingRadius: 0);

        // CheckCampButton recomputes the camp button after each state change: enabled while the
        // wolf wanders, disabled while it chases, enabled again once it is defeated.
        Scene.Dungeon.CheckCampButton();
        Assert.True(Manager.CampButton.Button.interactable);
        wolf.CurrentEnemyState = MonsterFigure.EnemyStates.CHASING;
        Scene.Dungeon.CheckCampButton();
        Assert.False(Manager.CampButton.Button.interactable);

        // Exhaustion is noted but not announced with a monster at the party's side.
        Assert.False(Figure.HasNoSurroundingEnemies());
        Manager.ReduceVigor(1000);
        Assert.Equal(QuestMapManager.ExhaustionPhases.EXHAUSTED, Manager.GetCurrentExhaustion());
        Assert.False(Manager.MessageBox.gameObject.activeSelf);

        // Defeating the wolf also frees its tile.
        wolf.MarkAsDefeated();
        Scene.Dungeon.CheckCampButton();
        Assert.True(Manager.CampButton.Button.interactable);
        Assert.True(Figure.HasNoSurroundingEnemies());
        Assert.False(Scene.Tile(4, 5).IsOccupied());
    }

    /// <summary>
    /// The wolf patrols from (0,8) toward (0,6), where a guard stands; after one turn it has not
    /// moved, it is still wandering and no error is logged.
    /// </summary>
    [Fact]
    public void APatrolWhoseWaypointIsTakenWaitsAndTheMapGoesOn()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        Scene.StockEnemies();
        Scene.Enter();
        MonsterFigure wolf = Scene.SpawnMonster(0, 8);
        // A guard stands on the wolf's only waypoint, so no path leads there this turn.
        Scene.SpawnMonster(0, 6, wanderingRadius: 0);
        wolf.PatrolPath.Add(Scene.Tile(0, 6));

        Figure.DungeonV2.IterateATurn();
        Settle();

        Assert.Equal(new Vector2Int(0, 8), wolf.GetCurrentTile().Location);
        Assert.Equal(MonsterFigure.EnemyStates.WANDERING, wolf.CurrentEnemyState);
        NoErrorsLogged();
    }
}

/// <summary>
/// Quest map effect tests: the spooky environment's periodic morale loss, lookup of effects by type
/// and name, validity of an effect for a quest, and restoring a saved effect.
/// </summary>
public class QuestMapEffectTests : QuestMapTest
{
    /// <summary>
    /// The table's ranges are exclusive at the top, so each loss is exactly 5 morale and the repeat
    /// comes 10 steps after the previous one.
    /// </summary>
    [Fact]
    public void WaitingInASpookyPlaceWearsDownMoraleFromTimeToTime()
    {
        Scene.TakeQuest();
        Character hero = Scene.AddAdventurer(morale: 80);
        Scene.Table.PeriodicMoraleLoss = new UtilityClass.RandomRange { MinValue = 5, MaxExclValue = 6 };
        Scene.Table.StepsUntilMoraleLossRange = new UtilityClass.RandomRange { MinValue = 10, MaxExclValue = 11 };
        Scene.Enter();
        QuestMapSimpleEffect spooky = Scene.SimpleEffect(QuestMapSimpleEffect.SimpleEffectTypes.SPOOKY_ENVIRONMENT, 0);
        // The effect gets the ID from the shared ID list instead of the type name SimpleEffect
        // gives it.
        spooky.ID = GeneralIDListClass.QE_SpookyPlace;
        Db.CurrentQuestMapEffects.Add(spooky);
        int vigor = Db.CurrentVigor;

        int turns = 0;
        // Turns are counted until the first loss, capped at 40 so a missing loss ends the loop and
        // fails the range check.
        while (hero.GetCurrentMorale() == 80 && turns < 40)
        {
            Scene.Dungeon.IterateATurn();
            Settle();
            turns++;
        }

        // The first loss comes after 25 to 35 turns, each wait costing the step's vigor.
        Assert.InRange(turns, 25, 35);
        Assert.Equal(75, hero.GetCurrentMorale());
        // Each waiting turn costs the step's 5 vigor and one unit of time.
        Assert.Equal(vigor - 5 * turns, Db.CurrentVigor);
        Assert.Equal(turns, Db.TimePassed);
        // From then on every 10 turns.
        for (int i = 0; i < 10; i++)
        {
            Scene.Dungeon.IterateATurn();
            Settle();
        }
        Assert.Equal(70, hero.GetCurrentMorale());
    }

    /// <summary>
    /// Effects are added after Enter; WEAKLINGS is found both by enum value and by name, and its
    /// magnitude of 2 gives an enemy level modifier of -2.
    /// </summary>
    [Fact]
    public void MapEffectsAreFoundByTypeAndWeaklingsLowerEnemyLevels()
    {
        Scene.TakeQuest();
        Scene.AddAdventurer();
        Scene.Enter();
        Db.CurrentQuestMapEffects.Add(Scene.SimpleEffect(QuestMapSimpleEffect.SimpleEffectTypes.RAINY, 0));
        Db.CurrentQuestMapEffects.Add(Scene.SimpleEffect(QuestMapSimpleEffect.SimpleEffectTypes.WEAKLINGS, 2));

        Assert.True(Manager.IsRaining());
        Assert.False(Manager.IsNighttime());
        Assert.True(Manager.HasQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.WEAKLINGS));
        Assert.True(Manager.HasQuestMapEffect("WEAKLINGS"));
        Assert.Equal(-2, Manager.GetEnemyLevelModifier());
    }

    /// <summary>
    /// Each exclusion list is filled and cleared in turn: the quest's short length, its collect
    /// type, its location, and the effect already listed among the location's effects each make it
    /// invalid.
    /// </summary>
    [Fact]
    public void AnEffectIsOnlyValidForQuestsItSuits()
    {
        Scene.TakeQuest();
        QuestMapSimpleEffect effect = Scene.SimpleEffect(QuestMapSimpleEffect.SimpleEffectTypes.NIGHTIME, 0);
        Assert.True(effect.ValidForQuest(Scene.Quest));

        effect.NotValidForQuestLengths.Add(BaseQuest.QuestLengths.SHORT);
        Assert.False(effect.ValidForQuest(Scene.Quest));
        effect.NotValidForQuestLengths.Clear();
        effect.NotValidForQuestTypes.Add(NormalQuest.QuestTypes.COLLECT);
        Assert.False(effect.ValidForQuest(Scene.Quest));
        effect.NotValidForQuestTypes.Clear();
        effect.NotValidInQuestLocations.Add(Scene.Location);
        Assert.False(effect.ValidForQuest(Scene.Quest));
        effect.NotValidInQuestLocations.Clear();
        // Not twice: neither from the quest nor from the location.
        Scene.Location.LocationEffects.Add(effect);
        Assert.False(effect.ValidForQuest(Scene.Quest));
        Scene.Location.LocationEffects.Clear();
        Assert.True(effect.ValidForQuest(Scene.Quest));
    }

    /// <summary>
    /// The save data carries the ID; loading returns a different instance with the same type,
    /// magnitude 25 and reward modifier 0.5.
    /// </summary>
    [Fact]
    public void ASavedMapEffectIsRestoredFromTheDatabaseByItsId()
    {
        QuestMapSimpleEffect blessing = Scene.SimpleEffect(QuestMapSimpleEffect.SimpleEffectTypes.BLESSING_OF_VIGOR, 25);
        blessing.RewardModifier = 0.5f;
        Scene.RegisterQuestMapEffect(blessing);

        var loaded = (QuestMapSimpleEffect)blessing.SaveData().GetLoadedData(Db);

        Assert.NotSame(blessing, loaded);
        Assert.Equal(blessing.ID, loaded.ID);
        Assert.Equal(QuestMapSimpleEffect.SimpleEffectTypes.BLESSING_OF_VIGOR, loaded.SimpleEffectType);
        Assert.Equal(25, loaded.Magnitude);
        Assert.Equal(0.5f, loaded.RewardModifier);
    }
}

/// <summary>
/// The persistent managers (database, text, sound, scene and input managers, the variable table)
/// and the quest map scene's own objects, built as the scenes hold them.
/// </summary>
public class QuestMapScene
{
    /// <summary>
    /// Parent of every prefab; it is deactivated in the constructor, so objects made under it are
    /// not active in the hierarchy.
    /// </summary>
    public readonly Transform Prefabs;
    public readonly GlobalVariableTable Table;
    public readonly Database Db;
    public readonly TextManager Text;
    public readonly GlobalSoundManager Sound;
    public readonly ControllerInputManager Input;
    public readonly GlobalSceneManager Scenes;
    public readonly EventManager Events;
    /// <summary>
    /// Receives all console output from construction on; tests read it for failure messages and
    /// error checks.
    /// </summary>
    public readonly System.IO.StringWriter Log = new System.IO.StringWriter();

    /// <summary>
    /// The key and shovel items are made last because Item adds each item to the database's item
    /// list, which must exist by then.
    /// </summary>
    public QuestMapScene()
    {
        // Redirected first so that output from creating the managers is captured too.
        Console.SetOut(Log);
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        Prefabs = prefabs.transform;

        Table = QuestMapKit.Asset<GlobalVariableTable>("GlobalVariableTable");
        // Base vigor 100 and rate 5 are the numbers the vigor tests compute with.
        Table.BaseVigor = 100;
        Table.BaseVigorRate = 5;
        Table.InteractableEffect = Prefab("InteractableEffect");
        Table.EventTag = Prefab("EventTag");

        Player.RegisterResource("GlobalVariableTable", Table);

        Text = QuestMapKit.Make<TextManager>("TextManager");
        Sound = QuestMapKit.Make<GlobalSoundManager>("GlobalSoundManager", wire: true);
        Db = QuestMapKit.Make<Database>("GlobalDataBase", setup: db =>
        {
            // An inventory of 40 slots.
            db.PartyInventory = QuestMapKit.Asset<Inventory>();
            db.PartyInventory.InventoryLimit = 40;
            db.QuestInventory = QuestMapKit.Asset<Inventory>("GuildInventory");
            db.ItemDB = QuestMapKit.Asset<ItemDatabase>();
            db.CharactersDB = QuestMapKit.Asset<CharactersDB>();
            db.SkillsDB = QuestMapKit.Asset<SkillsDatabase>();
            db.SkillsDB.UnpreparedWeaponSlashSkill = QuestMapKit.Asset<ActiveSkill>("Slash");
            // The story manager is added to the database object itself and given a reference back
            // to it.
            db.StoryManager = db.gameObject.AddComponent<StoryManager>();
            db.StoryManager.Database = db;
            db.SteamAchievementManager = db.gameObject.AddComponent<SteamAchievementManager>();
        });
        Events = QuestMapKit.Make<EventManager>("EventManager");
        Input = QuestMapKit.Make<ControllerInputManager>("ControllerInputManager");
        // The current scene is named "QuestMapScene", which the city test later expects as the
        // last scene.
        Scenes = QuestMapKit.Make<GlobalSceneManager>("GlobalSceneManager", wire: true, setup: gsm =>
        {
            gsm.ControllerInputManager = Input;
            gsm.ControllerInputWindow = InputWindow("ControllerInputWindow", gsm.transform);
            gsm.SaveSystem = QuestMapKit.Make<SaveSystem>("SaveSystem", gsm.transform, setup: save => save.GlobalSceneManager = gsm);
            gsm.CurrentScene = "QuestMapScene";
            gsm.LoadingScreen = QuestMapKit.Make<LoadingScreen>("LoadingScreen", gsm.transform, wire: true, active: false);
            gsm.LoadingScreens.Add(QuestMapKit.Asset<CustomLoadingScreen>("LoadingScreen"));
        });
        Table.ChestKeyUncommon = Item("key-uncommon");
        Table.ChestKeyRare = Item("key-rare");
        Table.ChestKeyEpic = Item("key-epic");
        Table.ChestKeyLegendary = Item("key-legendary");
        Table.ShovelItem = Item("shovel");
    }

    // ---------------------------------------------------------------- the quest map scene

    public QuestLocation Location;
    /// <summary>
    /// Set by TakeQuest; StockEnemies, StockLocation, SpawnMonster and PointOfInterest read them.
    /// </summary>
    public CollectQuest Quest;
    public BaseItem QuestItem;
    /// <summary>
    /// Set by OpenQuestMap, which every Enter overload calls.
    /// </summary>
    public QuestMapManager Manager;
    public DungeonV2 Dungeon;
    public QuestManager Quests;
    public WorldEventManager WorldEvents;
    public RandomDungeonGeneratorV2 Generator;
    public Transform MapRoot;

    /// <summary>A short collect quest in a location, the quest the guild sent the party on.</summary>
    public void TakeQuest(int difficulty = 1)
    {
        // Each call makes a fresh location, quest item and short collect quest with one goal for
        // one item, and makes it the database's current quest.
        Location = QuestMapKit.Asset<QuestLocation>("Location");
        Location.Name = QuestMapKit.Asset<GameText>("LocationName");
        QuestItem = Item("QuestItem");
        var goal = QuestMapKit.Asset<QuestGoal>("CollectGoal");
        goal.ID = "goal-collect";
        goal.GoalType = QuestGoal.GoalTypes.COLLECT;
        Quest = QuestMapKit.Asset<CollectQuest>("Quest");
        Quest.QuestLocation = Location;
        Quest.QuestDescription = QuestMapKit.Asset<GameText>("QuestDescription");
        Quest.QuestLength = BaseQuest.QuestLengths.SHORT;
        Quest.Difficulty = difficulty;
        Quest.QuestItem = QuestItem;
        Quest.Amount = 1;
        Quest.Goals.Add(goal);
        Db.CurrentQuest = Quest;
    }

    /// <summary>
    /// Adds the item to the database's item list under the given ID, so lookups by ID such as
    /// GetAmountOfItem find it; value 10 and stack 20 hold unless overridden.
    /// </summary>
    public ItemMiscallenous Item(string id, int maxStack = 20, int value = 10)
    {
        ItemMiscallenous item = QuestMapKit.Asset<ItemMiscallenous>(id);
        item.ID = id;
        Db.ItemDB.AllItems.Add(item);
        item.MaxStackInventory = maxStack;
        item.Value = value;
        return item;
    }

    /// <summary>
    /// Set by StockEnemies.
    /// </summary>
    public BaseNonPlayableCharacter Monster;
    public EnemyEncounter Encounter;

    /// <summary>
    /// The location's encounter table with one wolf pack, the wolf's model loaded through
    /// Addressables, and the quest map monster figure prefab.
    /// </summary>
    public void StockEnemies()
    {
        // The wolf's prefab reference gets a fresh GUID key, registered with Addressables against
        // a model carrying an Animator.
        Monster = QuestMapKit.Asset<BaseNonPlayableCharacter>("Wolf");
        Monster.BaseLevel = 2;
        Monster.AI = QuestMapKit.Asset<NPCAI>("WolfAI");
        Monster.PrefabReference = new UnityEngine.AddressableAssets.AssetReferenceGameObject(Guid.NewGuid().ToString());
        GameObject model = Prefab<BattleCharacter>("WolfModel", wire: true, setup: b => b.gameObject.AddComponent<Animator>()).gameObject;
        UnityEngine.AddressableAssets.Addressables.Register(Monster.PrefabReference, model);
        Encounter = QuestMapKit.Asset<EnemyEncounter>("WolfPack");
        // A static pack of one wolf, the only encounter in the location's table.
        Encounter.Static = true;
        Encounter.EncounterWeight = 1;
        Encounter.Enemies.Add(new EnemyEncounter.Enemy { BaseEnemy = Monster, MinMaxAmount = new Vector3Int(1, 1, 1) });
        Location.EnemyEncounterTable = QuestMapKit.Asset<EncounterTable>("Encounters");
        Location.EnemyEncounterTable.EnemyEncounters.Add(Encounter);
        // Wandering and detection radius 3 and speed 1 are what the monster tests' distances
        // assume.
        Table.QuestmapEnemyStandardWanderingRadius = 3;
        Table.QuestmapEnemyStandardDetectionRadius = 3;
        Table.QuestmapEnemyStandardSpeed = 1;
        // The monster figure prefab is kept for SpawnMonster and for the dungeon OpenQuestMap
        // builds, so StockEnemies must run before OpenQuestMap or Enter.
        m_MonsterPrefab = Prefab<MonsterFigure>("MonsterFigure", wire: true).gameObject;
    }

    GameObject m_MonsterPrefab;

    /// <summary>A monster figure standing on a tile, set up the way a room spawns one.</summary>
    public MonsterFigure SpawnMonster(int x, int y, int wanderingRadius = 3)
    {
        // The figure is instantiated under the map root at the tile's position, and its encounter
        // is rolled from the location's table with the manager's points and level modifier, so
        // StockEnemies must have run.
        TileV2 tile = Tile(x, y);
        GameObject enemyObject = Object.Instantiate(m_MonsterPrefab, Manager.QuestMapscene.transform);
        enemyObject.transform.position = tile.transform.position;
        MonsterFigure monster = enemyObject.GetComponent<MonsterFigure>();
        EnemyEncounter encounter = Location.GetRandomEnemyEncounter(Quest.EnemyRank, Quest.Difficulty, Manager.GetEnemyEncounterPoints(), Manager.GetEnemyLevelModifier());
        // Home and current tile are the same; detection radius and speed come from the table, and
        // each spawned monster starts wandering.
        monster.Init(tile, tile, wanderingRadius, Table.QuestmapEnemyStandardDetectionRadius, encounter, Dungeon, false, Manager,
            Table.QuestmapEnemyStandardSpeed, MonsterFigure.EnemyStates.WANDERING);
        // Added to the dungeon's monster list, which tests also read.
        Dungeon.MonsterFigures.Add(monster);
        return monster;
    }

    /// <summary>Adds a quest map effect to the database's miscellaneous data, where saves look it up.</summary>
    public void RegisterQuestMapEffect(QuestMapEffect effect)
    {
        // The miscellaneous database is created on first use.
        if (Db.MiscDatabase == null) Db.MiscDatabase = QuestMapKit.Asset<MiscDatabase>();
        Db.MiscDatabase.AllQuestMapEffects.Add(effect);
    }

    /// <summary>
    /// Fills the location with what the generator draws from: room templates for every opening
    /// layout and start rooms (loaded through Addressables), walls, traps, chests, resources and
    /// the quest item.
    /// </summary>
    public void StockLocation()
    {
        // One regular and one start template per room type, skipping STATIC_QUESTMAP.
        foreach (RoomV2.RoomTypes type in Enum.GetValues(typeof(RoomV2.RoomTypes)))
        {
            if (type == RoomV2.RoomTypes.STATIC_QUESTMAP) continue;
            // Derives the references field name from the enum name: "_OPEN" is dropped and each
            // word capitalised and joined, then "Open" and "References" are added; LEFT_TOP_OPEN
            // would become LeftTopOpenReferences, and ALL_OPEN is named AllOpenReferences
            // directly.
            string field = (type == RoomV2.RoomTypes.ALL_OPEN ? "AllOpen" : string.Concat(type.ToString().Replace("_OPEN", "").Split('_').Select(w => w[0] + w.Substring(1).ToLower())) + "Open") + "References";
            // The struct is boxed before reflection reads it, but the list inside is a reference,
            // so adding to it changes the location's list.
            object references = Location.AssetReferences;
            var list = (List<UnityEngine.AddressableAssets.AssetReferenceGameObject>)typeof(QuestLocation.ReferencesStruct).GetField(field).GetValue(references);
            list.Add(RoomTemplate(type, false));
            Location.AssetReferences.StartRoomsReferences.Add(RoomTemplate(type, true));
        }
        Location.WallObjects.Add(Prefab("Wall"));
        // Generated traps get spot difficulty 100, and the generation test expects them hidden.
        Location.TrapObject = Interactable<TrapTile>("Trap", t => t.SpotDifficulty = 100).gameObject;
        Location.HerbsRessourceObject = Interactable<RessourceTile>("Herbs", r => r.RessourceType = RessourceTile.RessourceTypes.HERBS).gameObject;
        Location.OreRessourceObject = Interactable<RessourceTile>("Ore", r => r.RessourceType = RessourceTile.RessourceTypes.ORE).gameObject;
        Location.WoodRessourceObject = Interactable<RessourceTile>("Wood", r => r.RessourceType = RessourceTile.RessourceTypes.WOOD).gameObject;
        Quest.QuestItemPrefab = Interactable<QuestItemTile>("QuestItem").gameObject;
        // The chest prefab is kept for OpenQuestMap, which hands it to the dungeon.
        m_ChestPrefab = Interactable<ChestTile>("Chest", c => c.LootChestTable = QuestMapKit.Asset<LootTableValueDriven>("ChestLoot")).gameObject;
    }

    GameObject m_ChestPrefab;

    /// <summary>
    /// A 9 by 9 room template: walls around it with a doorway in the middle of every open side, a
    /// chest place at (2,2), a resource place at (6,6) and, in a start room, the start tile in the
    /// middle.
    /// </summary>
    UnityEngine.AddressableAssets.AssetReferenceGameObject RoomTemplate(RoomV2.RoomTypes type, bool start)
    {
        // The open sides come from the enum name; ALL_OPEN opens all four.
        string name = type.ToString();
        bool left = name.StartsWith("LEFT") || type == RoomV2.RoomTypes.ALL_OPEN;
        bool right = name.Contains("RIGHT") || type == RoomV2.RoomTypes.ALL_OPEN;
        bool top = name.Contains("TOP") || type == RoomV2.RoomTypes.ALL_OPEN;
        bool bottom = name.Contains("BOTTOM") || type == RoomV2.RoomTypes.ALL_OPEN;
        RoomV2Template template = Prefab<RoomV2Template>((start ? "Start " : "") + name, setup: r =>
        {
            r.RoomType = type;
            // Tile i lies at x = i % 9, y = i / 9: i = 40 is the middle (4,4) and i = 20 is the
            // chest place (2,2).
            for (int i = 0; i < 81; i++)
            {
                int x = i % 9, y = i / 9;
                TileV2.TilesTypes tileType = TileV2.TilesTypes.FREE_TILE;
                // A border tile is wall unless it is the middle of an open side, so on an open
                // left side (0,4) stays free; && binds before ||, so each side is its own test.
                if (x == 0 && !(left && y == 4) || x == 8 && !(right && y == 4) || y == 0 && !(bottom && x == 4) || y == 8 && !(top && x == 4)) tileType = TileV2.TilesTypes.WALL_TILE;
                else if (x == 2 && y == 2) tileType = TileV2.TilesTypes.CHEST_TILE;
                else if (x == 6 && y == 6) tileType = TileV2.TilesTypes.RESSOURCE_TILE;
                else if (start && x == 4 && y == 4) tileType = TileV2.TilesTypes.START_TILE;
                // The tile type is written into the private TilesType field before the tile object
                // wakes.
                r.Tiles.Add(QuestMapKit.Make<TileV2>("Tile " + i, r.transform, setup: t => QuestMapKit.Set(t, "TilesType", tileType)));
            }
        });
        // Each template gets its own random GUID key, registered against the template's object.
        var reference = new UnityEngine.AddressableAssets.AssetReferenceGameObject(Guid.NewGuid().ToString());
        UnityEngine.AddressableAssets.Addressables.Register(reference, template.gameObject);
        return reference;
    }

    /// <summary>
    /// The quest map scene's managers as the scene holds them, initialised in the order the scene
    /// init runs them.
    /// </summary>
    public void OpenQuestMap()
    {
        // Creates the quest map scene's objects under a new root, then initialises them in the
        // scene init's order.
        var root = new GameObject("QuestMapScene");
        MapRoot = QuestMapKit.Make<Transform>("QuestMap", root.transform);
        // Wiring first gives unset engine references child objects, then the setup fills the
        // references to the scene's other components.
        Manager = QuestMapKit.Make<QuestMapManager>("QuestMapManager", root.transform, wire: true, setup: m =>
        {
            m.QuestMapscene = MapRoot.gameObject;
            m.CampDialogueControllerInputWindow = InputWindow("CampDialogueInput", m.transform);
            m.ControllerScoutingCursor = QuestMapKit.Make<ControllerScoutingCursor>("ScoutingCursor", m.transform, active: false);
            m.NonLethalUI = QuestMapKit.Make<QuestMapEffectUI>("NonLethal", m.transform, wire: true);
            m.VigorBarUI = QuestMapKit.Make<VigorBarUI>("VigorBar", m.transform, wire: true);
            m.GameMenu = QuestMapKit.Make<GameMenu>("GameMenu", m.transform, wire: true);
            m.SceneSwitcher = QuestMapKit.Make<QuestMapSceneSwitcher>("SceneSwitcher", m.transform, wire: true, setup: sw => sw.QuestMapManager = m);
            m.CampButton = QuestMapKit.Make<GeneralButtonUI>("CampButton", m.transform, wire: true);
            m.QuestReportUI = QuestMapKit.Make<QuestReportUI>("QuestReport", m.transform, wire: true, active: false);
            m.QuestCompletedUI = QuestMapKit.Make<QuestCompletedUI>("QuestCompleted", m.transform, wire: true, active: false, setup: ui =>
            {
                ui.QuestMapManager = m;
                ui.ControllerInputWindow = InputWindow("QuestCompletedInput", ui.transform);
                ui.QuestOverviewUI = QuestMapKit.Make<QuestOverviewUI>("QuestOverview", ui.transform, wire: true, setup: o =>
                {
                    o.NonLethalUI = QuestMapKit.Make<QuestMapEffectUI>("NonLethal", o.transform, wire: true);
                    o.ForceLayoutRefresh = QuestMapKit.Make<ForceLayoutRefresh>("Layout", o.transform, wire: true);
                    for (int star = 0; star < 5; star++) o.DifficultyStars.Add(new GameObject("Star" + star));
                });
                ui.AudioClipScript = QuestMapKit.Make<AudioClipScript>("Sound", ui.transform, setup: a => a.SeveralAudioClips.Add(null));
                ui.WinFanfare = QuestMapKit.Make<AudioClipScript>("Win", ui.transform);
                ui.LoseFanfare = QuestMapKit.Make<AudioClipScript>("Lose", ui.transform);
                ui.ReturnToCityHotkey = Hotkey("ReturnHotkey", ui.transform);
            });
            m.MessageBox = MessageBox(m.transform);
            m.SkillCheckWindowUI = QuestMapKit.Make<SkillCheckWindowUI>("SkillCheckWindow", m.transform, wire: true, active: false, setup: w =>
            {
                w.QuestMapManager = m;
                w.SingleSkillcheckControllerInputWindow = InputWindow("SingleCheckInput", w.transform);
                w.GroupSkillcheckControllerInputWindow = InputWindow("GroupCheckInput", w.transform);
                w.GroupSkillcheckSelectControllerInputWindow = InputWindow("GroupCheckSelectInput", w.transform);
                w.SinglePortraitUI = QuestMapKit.Make<PortraitUI>("Portrait", w.transform, wire: true);
                w.PrimaryDice = QuestMapKit.Make<DiceUI>("Dice", w.transform, wire: true);
                w.AudioClipScript = QuestMapKit.Make<AudioClipScript>("Sound", w.transform);
            });
            m.CameraBehaviour = QuestMapKit.Make<CameraBehaviour>("Cameras", m.transform, wire: true);
            m.QuickMessageManager = QuestMapKit.Make<QuickMessageManager>("QuickMessages", m.transform, wire: true);
            m.QuestMapUI = QuestMapKit.Make<QuestMapUI>("MapUI", m.transform, wire: true, setup: ui =>
            {
                ui.QuestMapManager = m;
                ui.ControllerInputWindow = InputWindow("MapInput", ui.transform);
                ui.ControllerInputWindowInputListeners = QuestMapKit.Make<ControllerInputWindowInputListeners>("MapListeners", ui.transform);
                ui.PlayerTile = QuestMapKit.Make<QuestMapTileUI>("PlayerTile", ui.transform, wire: true);
                ui.MapTilePrefab = Prefab<QuestMapTileUI>("MapTile", wire: true).gameObject;
            });
            // Each listed text field of the manager gets a GameText whose asset name and ID are
            // the field name.
            Texts(m, "ExhaustionMessageTitle", "ExhaustionMessageDescription", "ExhaustionMessageOption1", "ExhaustionMessageOption2",
                "AquiredItemsText", "AquiredItemsDescriptionText", "AmbushTitleText", "AmushMessageText", "ConfirmText", "CancelText");
        });
        Quests = QuestMapKit.Make<QuestManager>("QuestManager", root.transform, setup: q => q.QuestMapManager = Manager);
        WorldEvents = QuestMapKit.Make<WorldEventManager>("WorldEventManager", root.transform, setup: w => w.Popup = EventPopup(w.transform));
        Dungeon = QuestMapKit.Make<DungeonV2>("Dungeon", root.transform, setup: d =>
        {
            d.QuestMapManager = Manager;
            d.QuestMapTransform = MapRoot;
            d.CinemachineVirtualCamera = QuestMapKit.Make<Cinemachine.CinemachineVirtualCamera>("FigureCamera", d.transform);
            d.AdventurerFigurePrefab = AdventurerFigurePrefab();
            d.ChestObject = m_ChestPrefab;
            d.MonsterFigurePrefab = m_MonsterPrefab;
        });
        Generator = QuestMapKit.Make<RandomDungeonGeneratorV2>("Generator", root.transform, setup: g =>
        {
            g.QuestMapScene = MapRoot.gameObject;
            g.QuestMapManager = Manager;
            g.DungeonV2 = Dungeon;
        });
        // The cross references are set after the dungeon, quest manager and world event manager
        // all exist.
        Manager.Dungeon = Dungeon;
        Manager.QuestManager = Quests;
        Manager.WorldEventManager = WorldEvents;
        Quests.Dungeon = Dungeon;

        // Initialised in order: manager, quick messages, popup, quests, dungeon, generator, then
        // the quest itself.
        Manager.Init(Events, Sound, Text, Db, Scenes);
        Texts(Manager.QuickMessageManager, "AchievementQuickMessage", "CharacterDiedMessage", "LockJammedMessage", "VigourLostMessage", "ExperienceEarnedMessage",
            "CharacterReceivedExpMessage");
        Manager.QuickMessageManager.Init(Text, Events, Sound);
        WorldEvents.Popup.Init(Db, Events, Text);
        Quests.Init(Events, Db);
        Dungeon.Init(Db);
        Generator.Init(Db);
        Quests.InitQuest(false);
        // The init scene manager is made last; Enter and the generation test use it for skill
        // check tiles and the done flag of drawing coroutines.
        Init = QuestMapKit.Make<QuestMapSceneInitSceneManager>("Init", root.transform, setup: i =>
        {
            i.DungeonV2 = Dungeon;
            i.QuestMapManager = Manager;
        });
    }

    public QuestMapSceneInitSceneManager Init;

    /// <summary>The text assets a component's text fields point at, each with the field's name as its ID.</summary>
    static void Texts(Component target, params string[] fields)
    {
        // Written by reflection, so private serialized fields are filled as well.
        foreach (string field in fields)
        {
            GameText gameText = QuestMapKit.Asset<GameText>(field);
            gameText.ID = field;
            QuestMapKit.Set(target, field, gameText);
        }
    }

    /// <summary>
    /// The party enters the quest map: the rooms are drawn (free floor unless the layout says
    /// otherwise), the map objects placed, vigor is full as at the quest start, the figure is
    /// spawned on the start tile, skill check tiles are set up and the map view is built, in the
    /// order the scene init runs these steps.
    /// </summary>
    public void Enter(Func<int, int, TileV2.TilesTypes> layout = null, Action place = null, int startX = 4, int startY = 4, int rooms = 1)
    {
        // The start tile overrides the layout: whatever the layout returns for (startX, startY),
        // that tile is the start.
        OpenQuestMap();
        DrawRooms(rooms, (x, y) => x == startX && y == startY ? TileV2.TilesTypes.START_TILE : layout == null ? TileV2.TilesTypes.FREE_TILE : layout(x, y));
        place?.Invoke();
        // Vigor is filled after the rooms and before the figure; the maximum depends on the
        // adventurers and effects present now, so adventurers are added before Enter.
        Db.CurrentVigor = Manager.GetMaxVigor();
        Dungeon.SpawnAdventurerFigure(Input);
        Init.InitSkillCheckTiles(Quest);
        // Cleared so the wait below tracks this build of the map view.
        Init.CoroutineDone = false;
        Scenes.StartCoroutine(Manager.QuestMapUI.CreateMap(Dungeon, Init));
        // Waits up to 500 frames for the map view to be built and the map to unlock.
        Assert.True(Player.StepUntil(() => Init.CoroutineDone && !Manager.IsLocked(), 500), "the quest map did not open");
    }

    /// <summary>The party enters with one map object drawn on a tile (and set up) before the figure is spawned.</summary>
    public T Enter<T>(int x, int y, TileV2.TilesTypes type, T prefab, Action<T> setup = null) where T : InteractableTile
    {
        // The placed object is captured inside the place callback, which runs after the rooms are
        // drawn and before the figure spawns.
        T placed = null;
        Enter(place: () =>
        {
            placed = Place(x, y, type, prefab);
            setup?.Invoke(placed);
        });
        return placed;
    }

    /// <summary>
    /// Looks tiles up through the dungeon by location; valid only after the rooms are drawn.
    /// </summary>
    public TileV2 Tile(int x, int y) => Dungeon.GetTile(new Vector2Int(x, y));

    public QuestMapSimpleEffect SimpleEffect(QuestMapSimpleEffect.SimpleEffectTypes type, int magnitude)
    {
        // Asset name and ID are both the effect type's name.
        QuestMapSimpleEffect effect = QuestMapKit.Asset<QuestMapSimpleEffect>(type.ToString());
        effect.ID = type.ToString();
        effect.SimpleEffectType = type;
        effect.Magnitude = magnitude;
        return effect;
    }

    public void GivePassive(Character character, SimplePassiveSkill.SimplePassiveTypes type, int magnitude = 0)
    {
        SimplePassiveSkill passive = QuestMapKit.Asset<SimplePassiveSkill>(type.ToString());
        passive.SimplePassiveType = type;
        passive.Magnitude = magnitude;
        // The character gets a new class holding the passive, with outfits copied by reflection
        // from the shared class, so AddAdventurer must have run first to create that class.
        character.CharacterClass = QuestMapKit.Asset<CharacterClass>("Class " + type);
        QuestMapKit.Set(character.CharacterClass, "OutfitMale", QuestMapKit.Get<GameObject>(m_Class, "OutfitMale"));
        QuestMapKit.Set(character.CharacterClass, "OutfitFemale", QuestMapKit.Get<GameObject>(m_Class, "OutfitFemale"));
        character.CharacterClass.BonusSkills.Add(passive);
    }

    /// <summary>A map object prefab with its button prompt (and difficulty prompt for skill checks).</summary>
    public T Interactable<T>(string name, Action<T> setup = null) where T : InteractableTile
    {
        // Built as a prefab under the inactive root with a button prompt child; skill check tiles
        // also get a difficulty prompt, and the caller's setup runs last, so it can change either.
        return Prefab<T>(name, wire: true, setup: t =>
        {
            t.ButtonPrompt = QuestMapKit.Make<ButtonPromptUI>("Prompt", t.transform, wire: true, setup: p => p.PrompText = QuestMapKit.Asset<GameText>("Interact"));
            if (t is SkillcheckTile check) check.SkillCheckDifficultyPrompt = QuestMapKit.Make<SkillCheckDifficultyPrompt>("Difficulty", t.transform, wire: true);
            setup?.Invoke(t);
        });
    }

    /// <summary>Draws a map object on a tile the way the generator places it.</summary>
    public T Place<T>(int x, int y, TileV2.TilesTypes type, T prefab) where T : InteractableTile
    {
        // The tile's type changes first, then the prefab is drawn on it, and the instance is taken
        // from the tile's object.
        TileV2 tile = Tile(x, y);
        tile.ChangeTilesType(type);
        tile.DrawTile(prefab.gameObject);
        return tile.Object.GetComponent<T>();
    }

    public static List<ISkillCheckHandler.DiceResultStruct> Dice(bool success, params Character[] characters)
    {
        // Every listed character gets the same outcome; tests with mixed outcomes build the list
        // themselves.
        return characters.Select(c => new ISkillCheckHandler.DiceResultStruct { Character = c, Success = success }).ToList();
    }

    /// <summary>A controller input window, initialised as the scene init does for every window.</summary>
    public ControllerInputWindow InputWindow(string name, Transform parent)
    {
        // Each input window is initialised with the scene's input and event managers right after
        // it is made.
        ControllerInputWindow window = QuestMapKit.Make<ControllerInputWindow>(name, parent);
        window.Init(Input, Events);
        return window;
    }

    /// <summary>The event popup as the scene holds it, with one decision line as the template for more.</summary>
    EventPopup EventPopup(Transform parent)
    {
        // The popup uses Manager and its skill check window, so it is built after the manager in
        // OpenQuestMap.
        return QuestMapKit.Make<EventPopup>("EventPopup", parent, wire: true, active: false, setup: p =>
        {
            p.QuestMapManager = Manager;
            p.SkillCheckWindowUI = Manager.SkillCheckWindowUI;
            p.MainControllerInputWindow = InputWindow("EventInput", p.transform);
            p.DecisionControllerInputWindow = InputWindow("DecisionInput", p.transform);
            p.RewardControllerInputWindow = InputWindow("RewardInput", p.transform);
            p.DecisionControllerScrollviewSupport = QuestMapKit.Make<ControllerScrollviewSupport>("DecisionScroll", p.transform, wire: true,
                setup: c => c.ControllerInputWindowInputListener = QuestMapKit.Make<ControllerInputWindowInputListeners>("DecisionScrollInput", c.transform));
            p.AudioClipScript = QuestMapKit.Make<AudioClipScript>("PageSound", p.transform);
            p.ForceLayoutRefresh = QuestMapKit.Make<ForceLayoutRefresh>("Layout", p.transform, wire: true);
            // Only one decision line is made, under DecisionGroup, which this setup does not set
            // and so comes from wiring.
            p.EventDecisionUIs.Add(QuestMapKit.Make<EventDecisionUI>("Decision", p.DecisionGroup.transform, wire: true, setup: d =>
            {
                d.ControllerSelectable = QuestMapKit.Make<ControllerSelectable>("Selectable", d.transform, wire: true);
                d.AudioClipScript = QuestMapKit.Make<AudioClipScript>("Click", d.transform);
            }));
        });
    }

    /// <summary>A point of interest the location offers; the generator puts it on an event tile.</summary>
    public DecisionEvent PointOfInterest(string name, params EventDecision[] decisions)
    {
        // Adds the event to the location's private PointOfInterestEvents list and sets the short
        // quest's point of interest range to 1 with an exclusive maximum of 2.
        DecisionEvent worldEvent = QuestMapKit.Asset<DecisionEvent>(name);
        worldEvent.Prefab = Interactable<EventTile>(name + "Tile").gameObject;
        worldEvent.Decisions.AddRange(decisions);
        QuestMapKit.Get<List<WorldEvent>>(Location, "PointOfInterestEvents").Add(worldEvent);
        Table.PointOfInterestAmountRangeShortQuest = new UtilityClass.RandomRange { MinValue = 1, MaxExclValue = 2 };
        return worldEvent;
    }

    public EventDecision Decision(string text, EventDecisionResult result)
    {
        // A decision asset named after its text, with the text and result set.
        EventDecision decision = QuestMapKit.Asset<EventDecision>(text);
        decision.DecisionText.Text = text;
        decision.Result = result;
        return decision;
    }

    public EventDecisionResult Result(params EventDecisionResult.EventDecisionResultEffect[] effects)
    {
        // A new result asset holding the effects in the order given.
        EventDecisionResult result = QuestMapKit.Asset<EventDecisionResult>("Result");
        result.EventDecisionResults.AddRange(effects);
        return result;
    }

    /// <summary>A hotkey, initialised as the scene init does for every hotkey under its root objects.</summary>
    public Hotkey Hotkey(string name, Transform parent)
    {
        // Each hotkey's key code is set up with the event, text and input managers right after
        // creation.
        Hotkey hotkey = QuestMapKit.Make<Hotkey>(name, parent, wire: true);
        hotkey.InitKeycode(Events, Text, Input);
        return hotkey;
    }

    /// <summary>The message box as the scene holds it: three option buttons with hotkeys, a confirm button, an item list.</summary>
    public MessageBox MessageBox(Transform parent)
    {
        return QuestMapKit.Make<MessageBox>("MessageBox", parent, wire: true, active: false, setup: box =>
        {
            box.ConfirmButton = QuestMapKit.Make<GeneralButtonUI>("Confirm", box.transform, wire: true);
            box.ConfirmHotkey = Hotkey("ConfirmHotkey", box.transform);
            // Three option buttons with hotkeys, at indexes 0 to 2, the indexes OnOptionButton
            // takes in the tests.
            for (int i = 0; i < 3; i++)
            {
                box.Buttons.Add(QuestMapKit.Make<GeneralButtonUI>("Option" + i, box.transform, wire: true));
                box.Hotkeys.Add(Hotkey("OptionHotkey" + i, box.transform));
            }
            box.ItemUIPrefab = Prefab<ItemUI>("ItemUI", wire: true).gameObject;
        });
    }

    GameObject AdventurerFigurePrefab()
    {
        // The footstep sound script gets one empty clip slot.
        return Prefab<AdventurerFigure>("AdventurerFigure", wire: true, setup: f =>
        {
            f.AudioClipScript = QuestMapKit.Make<AudioClipScript>("Footsteps", f.transform);
            f.AudioClipScript.SeveralAudioClips.Add(null);
        }).gameObject;
    }

    /// <summary>
    /// Rooms of 9 by 9 tiles side by side, drawn and linked as the generator does it; the room
    /// holding the start tile is the start room.
    /// </summary>
    public void DrawRooms(int roomsX, Func<int, int, TileV2.TilesTypes> type)
    {
        // Rooms are laid left to right along x: room r covers columns 9r to 9r + 8 and rows 0 to
        // 8.
        for (int room = 0; room < roomsX; room++)
        {
            var roomV2 = new RoomV2 { MapLocation = new Vector2Int(room, 0), RoomSize = new Vector2Int(9, 9) };
            for (int y = 0; y < 9; y++)
            {
                for (int x = room * 9; x < room * 9 + 9; x++)
                {
                    TileV2.TilesTypes tileType = type(x, y);
                    TileV2 tile = QuestMapKit.Make<TileV2>("Tile " + x + "," + y, MapRoot, setup: t => QuestMapKit.Set(t, "TilesType", tileType));
                    // Tiles are 2.5 world units apart.
                    tile.transform.position = new Vector3(x * 2.5f, y * 2.5f, 0);
                    // The second argument counts down across the whole map: with one room, (0,0)
                    // gets 81 and (8,8) gets 1; with two rooms, (0,0) gets 162.
                    tile.Init(new Vector2Int(x, y), 9 * 9 * roomsX - (y * 9 * roomsX + x), -1, null, Dungeon);
                    roomV2.AllTiles.Add(tile);
                    Dungeon.AllTiles.Add(tile);
                    // The room containing the start tile becomes the start room; if no tile is a
                    // start tile, StartRoom is not set here.
                    if (tileType == TileV2.TilesTypes.START_TILE)
                    {
                        roomV2.Start = true;
                        Dungeon.StartRoom = roomV2;
                    }
                }
            }
            Dungeon.AllRooms.Add(roomV2);
        }
        // The generator is told the map is roomsX by 1 rooms, then links the neighbours of all the
        // tiles.
        Generator.MapSize = new Vector2Int(roomsX, 1);
        Generator.AllTiles.AddRange(Dungeon.AllTiles);
        Generator.ConnectAllTiles();
    }

    /// <summary>A prefab: an object kept out of the running scene that the game instantiates.</summary>
    public GameObject Prefab(string name)
    {
        // Parented without keeping world position, under the inactive prefab root.
        var go = new GameObject(name);
        go.transform.SetParent(Prefabs, false);
        return go;
    }

    public T Prefab<T>(string name, bool wire = false, Action<T> setup = null) where T : Component
    {
        // Make parents it under the inactive root, so it does not wake as a scene object.
        return QuestMapKit.Make(name, Prefabs, wire, setup);
    }

    /// <summary>
    /// Shared looks, created on the first AddAdventurer and reused for every later one.
    /// </summary>
    CharacterClass m_Class;
    Face m_Face;
    Hair m_Hair;
    Beard m_Beard;

    /// <summary>A recruited adventurer on the quest, with the looks the quest map figure is built from.</summary>
    public Character AddAdventurer(int endurance = 10, int wisdom = 10, int hitpoints = 50, int morale = 50)
    {
        // The outfit is a battle character prefab with an Animator and an appearance manager whose
        // face and hair are child objects; it serves as both the male and the female outfit.
        if (m_Class == null)
        {
            GameObject outfit = Prefab<BattleCharacter>("Outfit", wire: true, setup: b =>
            {
                b.gameObject.AddComponent<Animator>();
                AppearanceManager looks = b.gameObject.AddComponent<AppearanceManager>();
                looks.Face = new GameObject("Face");
                looks.Face.transform.SetParent(b.transform, false);
                looks.Hair = new GameObject("Hair");
                looks.Hair.transform.SetParent(b.transform, false);
            }).gameObject;
            m_Class = QuestMapKit.Asset<CharacterClass>("Class");
            QuestMapKit.Set(m_Class, "OutfitMale", outfit);
            QuestMapKit.Set(m_Class, "OutfitFemale", outfit);
            m_Face = QuestMapKit.Asset<Face>("Face");
            m_Face.BattlePrefab = Prefab<FaceMonoB>("FacePrefab", wire: true).gameObject;
            m_Hair = QuestMapKit.Asset<Hair>("Hair");
            m_Hair.HairPrefab = Prefab<HairMonoB>("HairPrefab").gameObject;
            m_Beard = QuestMapKit.Asset<Beard>("Beard");
        }
        // Named by the current adventurer count: Adventurer0, Adventurer1 and so on.
        Character c = QuestMapKit.Asset<Character>("Adventurer" + Db.Adventurers.Count);
        c.Name = c.name;
        c.CharacterClass = m_Class;
        QuestMapKit.Set(c, "Face", m_Face);
        c.Hair = m_Hair;
        c.Beard = m_Beard;
        // Stats are written by reflection into private fields, and current hitpoints start at the
        // maximum given.
        QuestMapKit.Set(c, "Endurance", endurance);
        QuestMapKit.Set(c, "Wisdom", wisdom);
        QuestMapKit.Set(c, "HitPoints", hitpoints);
        QuestMapKit.Set(c, "CurrentHitPoints", hitpoints);
        QuestMapKit.Set(c, "CurrentMorale", morale);
        // A one-pixel portrait.
        c.UserPortrait = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        // Joining the database's list also sets the number in the next adventurer's name.
        Db.Adventurers.Add(c);
        return c;
    }
}

/// <summary>Builds the quest map scene objects the tests need, the way the scene holds them.</summary>
public static class QuestMapKit
{
    /// <summary>
    /// Instance fields of every visibility, combined with DeclaredOnly when base classes are
    /// walked.
    /// </summary>
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// The assembly that holds GameObject; Wire stops at types from it and creates only components
    /// defined in it.
    /// </summary>
    static readonly Assembly Stubs = typeof(GameObject).Assembly;
    /// <summary>
    /// Shared by all assets and only incremented, so no two assets get the same ID suffix.
    /// </summary>
    static int s_Ids;

    /// <summary>Sets a serialized field (public or not) as an asset or prefab would hold it.</summary>
    public static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);

    /// <summary>
    /// Casts the field's value to T, so a mismatched type throws InvalidCastException.
    /// </summary>
    public static T Get<T>(object target, string field) => (T)Field(target, field).GetValue(target);

    /// <summary>
    /// Searches the runtime type and then each base class in turn, so a private field declared on a
    /// base class is found; the first match wins, and an unknown name throws ArgumentException with
    /// that name.
    /// </summary>
    static FieldInfo Field(object target, string field)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, All | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        throw new ArgumentException(field);
    }

    public static T Asset<T>(string name = null) where T : ScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        // A null name falls back to the type name; the counter is pre-incremented, so the first
        // asset named Song would get the ID Song-1.
        asset.name = name ?? typeof(T).Name;
        // Assets carry their own ID, which the database and the save files look them up by.
        if (asset is BaseScriptableObject withId) withId.ID = asset.name + "-" + ++s_Ids;
        return asset;
    }

    /// <summary>
    /// A scene object: the component is added while the object is inactive (with wire, its
    /// engine-typed references are given child objects, as a prefab holds them), then the setup
    /// runs and the object wakes.
    /// </summary>
    public static T Make<T>(string name, Transform parent = null, bool wire = false, Action<T> setup = null, bool active = true) where T : Component
    {
        // Deactivated before the component is added, so component startup waits until wiring and
        // setup are done; with active false the object stays inactive.
        var go = new GameObject(name);
        go.SetActive(false);
        // Passing false keeps the local position, so the child sits at its parent's origin.
        if (parent != null) go.transform.SetParent(parent, false);
        T c = go.AddComponent<T>();
        if (wire) Wire(c);
        setup?.Invoke(c);
        if (active) go.SetActive(true);
        return c;
    }

    /// <summary>Gives every unset engine-typed reference of the component its own child object.</summary>
    public static void Wire(Component c)
    {
        // Walks from the component's class up the base classes until it reaches a type from the
        // GameObject assembly, so only fields declared on the game's own classes are filled.
        for (Type t = c.GetType(); t != null && t.Assembly != Stubs; t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(All | BindingFlags.DeclaredOnly))
            {
                // Constants, readonly fields and fields already holding a live object are left
                // alone.
                if (f.IsLiteral || f.IsInitOnly || f.GetValue(c) is Object o && o != null) continue;
                Type ft = f.FieldType;
                // Only GameObject fields and concrete component types from the GameObject assembly
                // are filled; fields typed as the game's own components stay null.
                if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft) && ft.Assembly == Stubs && !ft.IsAbstract)
                {
                    var child = new GameObject(f.Name);
                    child.transform.SetParent(c.transform, false);
                    // GetComponent comes first for types the new child already carries, such as
                    // its Transform, before adding one.
                    f.SetValue(c, ft == typeof(GameObject) ? child : child.GetComponent(ft) ?? child.AddComponent(ft));
                }
            }
        }
    }
}

/// <summary>
/// Encounter tests for rolling a boss encounter.
/// </summary>
public class QuestMapEncounterTests : QuestMapTest
{
    /// <summary>
    /// Two wolves as a fixed minimum and maximum plus the boss, also a wolf: the rolled copy lists
    /// 3 enemies, all set, while the template keeps its single entry.
    /// </summary>
    [Fact]
    public void AHuntsBossEncounterKeepsItsMinimumEnemiesBesideTheBoss()
    {
        Scene.TakeQuest();
        Scene.StockEnemies();
        BossEncounter hunt = QuestMapKit.Asset<BossEncounter>("WolfDen");
        // Exactly two wolves guard the alpha, who is a wolf of his own.
        hunt.Enemies.Add(new EnemyEncounter.Enemy { BaseEnemy = Scene.Monster, MinMaxAmount = new Vector3Int(2, 2, 1) });
        hunt.Boss = new EnemyEncounter.Enemy { BaseEnemy = Scene.Monster };

        BossEncounter rolled = hunt.GetNewInstance(2, false) as BossEncounter;

        Assert.Equal(3, rolled.Enemies.Count);
        Assert.All(rolled.Enemies, enemy => Assert.NotNull(enemy.BaseEnemy));
        Assert.Single(hunt.Enemies);
    }
}
