/*
 * Tests of the city hub's guild logic. They build a hub scene in memory and drive the game's
 * managers through their public calls. HubGuildScene makes components and fills their serialized
 * widget, manager and listed part fields by reflection. HubGuildWorld uses it to set up the
 * variable table, EventManager, Database, HubManager and the hub's other managers, and offers
 * helpers that make assets, adventurers, assignments and parties. HubGuildEventLog listens on the
 * EventManager so tests can read the reports raised. xUnit makes a new instance of a test class
 * for each test, so every test starts from a world built by these constructors, then checks state,
 * widget text and the event log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The city hub's guild and people: recruiting, the passing of days, assignments, training,
// parties, relationships and hub events. The objects are made as the hub scene holds them.

/// <summary>Records the events raised on the hub's EventManager.</summary>
public class HubGuildEventLog : IListener
{
    /// <summary>
    /// Each entry pairs the event type with the info list as the handler received it, in the order
    /// raised. The list is stored by reference, not copied.
    /// </summary>
    public readonly List<(Event.EventTypes Type, List<InfoObject> Infos)> Raised = new List<(Event.EventTypes, List<InfoObject>)>();

    /// <summary>
    /// EventManager calls this for each type the log was added for. HubGuildWorld adds REPORT,
    /// UPDATE_UI, SOMETHING_WENTWRONG and CHARACTER_STATE_CHANGED, and single tests add
    /// PARTY_TRAINING_FINISEHD or CHARACTER_FINISHED_CLASSCHANGE when they need them.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        Raised.Add((eventType, infoObjects));
    }

    /// <summary>
    /// Flattens the info objects of every REPORT event and keeps those whose infoObject is a T.
    /// Reports&lt;AssignmentReport&gt;() therefore counts assignment reports over the whole test,
    /// whatever else was raised alongside them.
    /// </summary>
    public List<T> Reports<T>() where T : Report
    {
        return Raised.Where(r => r.Type == Event.EventTypes.REPORT).SelectMany(r => r.Infos).Select(i => i.infoObject).OfType<T>().ToList();
    }
}

/// <summary>
/// Builds scene objects the way the hub scene holds them: an object per component, its widget
/// fields (texts, images, buttons, plain objects) filled with child objects, its fields of the
/// scene's managers pointed at those managers, and fields of the listed game types filled with
/// objects built the same way.
/// </summary>
public class HubGuildScene
{
    /// <summary>
    /// Keyed by the manager's exact runtime type, and Part looks up exact field types only. A field
    /// declared as a base class or interface of a registered manager is not filled from this table.
    /// </summary>
    readonly Dictionary<Type, object> m_Managers = new Dictionary<Type, object>();

    /// <summary>Windows that the scene holds closed until the player opens them.</summary>
    public readonly HashSet<Type> Closed = new HashSet<Type>();

    /// <summary>
    /// Registering a second manager of the same type replaces the first. A manager must be
    /// registered before Make or Wire runs on components whose fields should point at it; fields
    /// wired earlier are not revisited.
    /// </summary>
    public void Register(object manager)
    {
        m_Managers[manager.GetType()] = manager;
    }

    /// <summary>
    /// Only game component types listed in parts are built for fields. Fields of other game types
    /// stay unset. Built-in Unity and TextMeshPro components, GameObjects, Transforms, GameText
    /// assets and registered managers are filled whatever the list holds.
    /// </summary>
    public T Make<T>(string name, Transform parent = null, params Type[] parts) where T : Component
    {
        return (T)Make(typeof(T), name, parent, parts, 0);
    }

    /// <summary>
    /// Makes a child object, adds the component while the object is inactive, wires its fields,
    /// then activates it unless its type is in Closed. Part calls this again for nested parts with
    /// depth raised by one.
    /// </summary>
    Component Make(Type type, string name, Transform parent, Type[] parts, int depth)
    {
        GameObject go = Child(name, parent);
        // Awake and OnEnable run once the fields are set, as they would in a loaded scene.
        go.SetActive(false);
        Component component = go.AddComponent(type);
        Wire(component, parts, depth);
        // Unity runs Awake and OnEnable only when the object becomes active, so a type in Closed
        // stays unawakened during setup. The test or the game activates it later, as the
        // assignment line prefab and the hub's windows rely on.
        go.SetActive(!Closed.Contains(type));
        return component;
    }

    /// <summary>
    /// Walks from the component's own type up to, but not including, MonoBehaviour, so fields
    /// declared in the game's base classes are wired too while Unity's own fields are not.
    /// DeclaredOnly keeps each field from being seen again at every level below it. Also called
    /// directly on components added without Make, such as the HubManager.
    /// </summary>
    public void Wire(Component component, Type[] parts, int depth = 0)
    {
        for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (System.Reflection.FieldInfo field in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
            {
                // Only fields Unity would serialize are filled: public ones or those marked
                // SerializeField. Private plain fields are left to the component's own code.
                if (!field.IsPublic && field.GetCustomAttributes(typeof(SerializeField), true).Length == 0)
                {
                    continue;
                }
                object value = field.GetValue(component);
                // A Unity object that is unassigned or destroyed compares equal to null through
                // Unity's overloaded operator, so it counts as empty. Any field already holding a
                // value, for example from a field initializer, is kept.
                if (value is UnityEngine.Object unityObject ? unityObject != null : value != null)
                {
                    continue;
                }
                // The new object is made under the component's own transform and named after the
                // field.
                object made = Part(field.FieldType, field.Name, component.transform, parts, depth);
                // Part returns null for types it cannot build, and the field then keeps its
                // current value.
                if (made != null)
                {
                    field.SetValue(component, made);
                }
            }
        }
    }

    /// <summary>
    /// Picks what goes into a field of the given type, checking in this order: a registered manager
    /// of exactly that type, a new child GameObject or its Transform, a new GameText asset, a
    /// built-in component on a new child, and lastly a listed game component, built recursively.
    /// Every other case gets null: non-components such as lists and structs, and abstract types.
    /// </summary>
    object Part(Type type, string name, Transform parent, Type[] parts, int depth)
    {
        if (m_Managers.TryGetValue(type, out object manager))
        {
            return manager;
        }
        if (type == typeof(GameObject))
        {
            return Child(name, parent);
        }
        if (type == typeof(Transform))
        {
            return Child(name, parent).transform;
        }
        if (type == typeof(GameText))
        {
            return ScriptableObject.CreateInstance<GameText>();
        }
        // Lists and plain classes are never built here. This is why HubGuildWorld fills lists such
        // as DayLightGem and the adventurer circles by hand.
        if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
        {
            return null;
        }
        // Types in the global namespace have a null Namespace. Treating that as empty sends them
        // on to the parts check.
        string space = type.Namespace ?? "";
        // Built-in components such as images, buttons and TextMeshPro texts are added bare and not
        // wired further, so their own fields keep Unity's defaults.
        if (space.StartsWith("UnityEngine") || space.StartsWith("TMPro"))
        {
            return Child(name, parent).AddComponent(type);
        }
        // The depth limit ends recursion through part types that refer to each other. Make starts
        // at depth 0, its fields are built at depth 1, and Part at depth 3 still makes parts at
        // depth 4. Part at depth 4 fails the check and returns null, so at most four levels of
        // parts exist below the top component.
        if (depth < 4 && parts.Contains(type))
        {
            return Make(type, name, parent, parts, depth + 1);
        }
        return null;
    }

    /// <summary>
    /// With a null parent, SetParent leaves the object at the scene root.
    /// </summary>
    static GameObject Child(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }
}

/// <summary>
/// The hub world: the global variable table (a Resources asset), the EventManager and the
/// GlobalDataBase objects, and the HubManager with the hub's overlay, as the city hub scene starts
/// them (CityHubSceneInitManager).
/// </summary>
public abstract class HubGuildWorld : WorldTest
{
    protected readonly GlobalVariableTable Table;
    protected readonly EventManager EventManager;
    protected readonly Database Database;
    protected readonly HubManager Hub;
    protected readonly HubsceneEventManager HubsceneEventManager;
    protected readonly RelationshipManager RelationshipManager;
    protected readonly HubGuildScene Scene = new HubGuildScene();
    protected readonly HubGuildEventLog Log = new HubGuildEventLog();
    protected readonly MoodChange NeutralMood;
    protected readonly CharacterClass Fighter;
    readonly Face m_Face;
    readonly Hair m_Hair;
    readonly Beard m_Beard;
    readonly Personality m_Personality;

    /// <summary>
    /// m_Out keeps the real console writer so Dispose can put it back. m_Console collects
    /// everything written while the test runs.
    /// </summary>
    readonly TextWriter m_Out;
    readonly StringWriter m_Console = new StringWriter();

    /// <summary>
    /// The order matters. The variable table is registered before any manager exists. Each manager
    /// is registered with Scene before components that hold it are wired. The Init calls run last,
    /// once every field and list they read has been filled.
    /// </summary>
    protected HubGuildWorld()
    {
        // Errors that the game logs and carries on from (event handlers, the day's stages) show
        // only in the log, so each test reads it at the end.
        m_Out = Console.Out;
        // From here until Dispose, all console output goes to m_Console. LoggedErrors and
        // AssertNothingWentWrong read it.
        Console.SetOut(m_Console);

        // Objects are made here, after WorldTest has cleared the world.
        NeutralMood = Mood("base", 50, -1);
        Fighter = Asset<CharacterClass>("fighter");
        // The retraining test compares against this shared class to tell whether a class change
        // has happened.
        Fighter.WeaponType = BaseWeapon.WeaponTypes.FISTS;
        m_Face = Asset<Face>("face");
        m_Hair = Asset<Hair>("hair");
        m_Beard = Asset<Beard>("beard");
        m_Personality = Asset<Personality>("calm");
        Table = ScriptableObject.CreateInstance<GlobalVariableTable>();
        Table.RefreshMerchandisePeriod = 5;
        // Only one reputation rank is configured, from 0 points, matching the single entry in
        // RankMoodBases.
        Table.ReputationRanksPointRequirements = new List<GlobalVariableTable.ReputationRanksPointRequirement>
        {
            new GlobalVariableTable.ReputationRanksPointRequirement { RequiredPoints = 0, ReputationRank = UtilityClass.ReputationRanks.UNRECOGNIZED },
        };
        Table.RankMoodBases = new List<GlobalVariableTable.RankMoodBase> { new GlobalVariableTable.RankMoodBase { MoodChange = NeutralMood } };
        Table.CharacterMaxLevel = 30;
        Table.BaseLevelExperienceAmount = 100;
        Table.LevelExponent = 1;
        // The week and recruit tests derive wages from this value as 10 * (level + 1). A level 1
        // and a level 2 adventurer cost 20 + 30 = 50.
        Table.BaseWagePerRank = 10;
        // A failed assignment with a 100% injury chance leaves each member at this injury value;
        // the failed-assignment test expects 0.3.
        Table.InjuryValueAssignment = 0.3f;
        // The failed-assignment test names this as the one entry of the table that is used when a
        // leader is lost.
        Table.LeadershipLostMoodChange = Mood("leadership-lost", -5, 3);
        Table.PunchSkill = Asset<ActiveSkill>("punch");
        // Registered under this name before any manager below is created.
        Player.RegisterResource("GlobalVariableTable", Table);

        EventManager = new GameObject("EventManager").AddComponent<EventManager>();
        // Log hears four event types from the start. Tests that check other events add the log for
        // them themselves.
        EventManager.addListener(Log, Event.EventTypes.REPORT);
        EventManager.addListener(Log, Event.EventTypes.UPDATE_UI);
        EventManager.addListener(Log, Event.EventTypes.SOMETHING_WENTWRONG);
        EventManager.addListener(Log, Event.EventTypes.CHARACTER_STATE_CHANGED);
        Scene.Register(EventManager);

        // The Database and its sub-managers share one GameObject. StoryManager gets a back
        // reference to the Database, and the other sub-assets are created empty for the tests to
        // fill.
        GameObject databaseObject = new GameObject("GlobalDataBase");
        Database = databaseObject.AddComponent<Database>();
        Database.StoryManager = databaseObject.AddComponent<StoryManager>();
        Database.StoryManager.Database = Database;
        Database.StoryManager.FindGirlAssignement = Asset<Assignment>("find-girl");
        Database.SteamAchievementManager = databaseObject.AddComponent<SteamAchievementManager>();
        Database.MiscDatabase = ScriptableObject.CreateInstance<MiscDatabase>();
        Database.CharactersDB = ScriptableObject.CreateInstance<CharactersDB>();
        // Eight places in the guild, matching the eight adventurer circles built below.
        Database.AdventurerLimit = 8;
        Database.QuestInventory = Asset<Inventory>("quest-inventory");
        Scene.Register(Database);

        GlobalSoundManager globalSoundManager = new GameObject("GlobalSoundManager").AddComponent<GlobalSoundManager>();
        Scene.Register(globalSoundManager);
        TextManager textManager = new GameObject("TextManager").AddComponent<TextManager>();
        Scene.Register(textManager);
        ControllerInputManager controllerInputManager = new GameObject("ControllerInputManager").AddComponent<ControllerInputManager>();
        Scene.Register(controllerInputManager);
        // ControllerInputWindow and SaveSystem are allowed as parts, so the SaveSystem field is
        // built and then pointed back at its manager. The manager is registered only after it is
        // made, so its own wiring does not see itself.
        GlobalSceneManager globalSceneManager = Scene.Make<GlobalSceneManager>("GlobalSceneManager", null, typeof(ControllerInputWindow), typeof(SaveSystem));
        globalSceneManager.SaveSystem.GlobalSceneManager = globalSceneManager;
        globalSceneManager.CurrentScene = "CityHubScene";
        Scene.Register(globalSceneManager);

        // Added directly and wired afterwards. On an active object Unity runs Awake as the
        // component is added, so the HubManager's Awake runs before Scene.Wire fills its fields.
        Hub = new GameObject("HubManager").AddComponent<HubManager>();
        Scene.Register(Hub);
        HubsceneEventManager = new GameObject("HubsceneEventManager").AddComponent<HubsceneEventManager>();
        RelationshipManager = new GameObject("RelationshipManager").AddComponent<RelationshipManager>();
        // Set by hand, because RelationshipManager never goes through Wire.
        RelationshipManager.HubManager = Hub;
        Scene.Register(HubsceneEventManager);
        Scene.Register(RelationshipManager);
        // These windows start inactive when the hub's wiring builds them, and open when the hub or
        // the player calls for them. The tests check, for example, that MessageBox is inactive
        // until an end of day needs a question answered.
        Scene.Closed.UnionWith(new[] { typeof(GuildUpgradeWindowUI), typeof(MessageBox), typeof(DialogueSystem), typeof(GameMenu), typeof(SideStoryWindowUI) });
        // Fills the HubManager's serialized fields. Every listed type becomes a built object with
        // its own fields wired, up to four levels deep. Registered managers such as EventManager
        // and Database are filled in from the table.
        Scene.Wire(Hub, new[]
        {
            typeof(InteractableBuilding), typeof(ControllerSelectable), typeof(HintlineUI), typeof(ControllerPrompt), typeof(GeneralButtonUI), typeof(ObjectiveUI), typeof(ReputationMeterUI), typeof(GuildUpgradeWindowUI), typeof(ControllerButtonLinkGroup),
            typeof(ReportBoardUI), typeof(HubAdventurersOverviewUI), typeof(ControllerInputWindow), typeof(HintsUI), typeof(ForceLayoutRefresh),
            typeof(SimpleToolTipUIV2), typeof(HubsceneGlobalLightUI), typeof(AudioClipScript), typeof(SideStoryWindowUI), typeof(GameMenu), typeof(MessageBox), typeof(DialogueSystem),
        });
        // DayLightGem is a list, which Part never builds, so five DayGems are added under the hub
        // by hand.
        for (int i = 0; i < 5; i++)
        {
            Hub.DayLightGem.Add(Scene.Make<DayGem>("DayGem" + i, Hub.transform));
        }
        // The message box offers confirm and cancel.
        for (int i = 0; i < 2; i++)
        {
            // Buttons and hotkeys are made in matching pairs under the message box.
            // HandleOption(0) and HandleOption(1) in the day tests are the two answers.
            Hub.MessageBox.Buttons.Add(Scene.Make<GeneralButtonUI>("MessageButton" + i, Hub.MessageBox.transform));
            Hub.MessageBox.Hotkeys.Add(Scene.Make<Hotkey>("MessageHotkey" + i, Hub.MessageBox.transform));
        }
        // One adventurer circle in the overview per place in the guild.
        HubAdventurersOverviewUI overview = Hub.HubAdventurersOverviewUI;
        // Each circle gets its portrait, mood, injury, state icon and level parts. The recruit
        // test expects circle 0 to show the first adventurer and circle 1 to stay inactive, so the
        // circles must exist before anyone is recruited.
        for (int i = 0; i < 8; i++)
        {
            overview.AdventurerUICircles.Add(Scene.Make<AdventurerUICircle>("AdventurerCircle" + i, overview.AdventurersTransform,
                typeof(PortraitUI), typeof(MoodUI), typeof(InjuryUI), typeof(CharacterStateIconUI), typeof(LevelObject)));
            overview.AdventurerInputWindow.ControllerSelectables.Add(Scene.Make<ControllerSelectable>("AdventurerSelectable" + i, overview.AdventurersTransform));
        }
        // Report assets the hub raises. Tests find them by type through Log.Reports rather than by
        // these IDs.
        Hub.AssignmentSuccededReport = Asset<AssignmentReport>("assignment-succeeded");
        Hub.AssignmentFailedReport = Asset<AssignmentReport>("assignment-failed");
        Hub.RelationshipReport = Asset<RelationshipReport>("relationships");

        // The night's blocker is one object, hidden while the day runs.
        Hub.HubsceneGlobalLightUI.InteractionBlocker = Hub.InteractionBlocker;
        // OnEndTurn shows the blocker while night falls, and OnAnimationDone hides it again. The
        // day test checks both, and the day-end tests read it to tell whether the night has
        // started.
        Hub.InteractionBlocker.SetActive(false);
        // The Init calls come after all wiring, since each is handed managers built above.
        // Hub.Init receives the Database and GlobalSceneManager that the saving at the end of the
        // day goes through.
        UtilityClass.InitializeHotkeys(Hub.transform, textManager, EventManager, controllerInputManager);
        RelationshipManager.Init(EventManager, HubsceneEventManager, Database);
        Hub.Init(globalSoundManager, textManager, EventManager, HubsceneEventManager, null, Database, globalSceneManager);
        HubsceneEventManager.Init(EventManager, Database);
        Hub.ReputationMeterUI.Init(textManager, Database);
    }

    /// <summary>
    /// The console is restored before the base class clears the world, so output from later tests
    /// is not captured here.
    /// </summary>
    public override void Dispose()
    {
        Console.SetOut(m_Out);
        base.Dispose();
    }

    /// <summary>What the game logged as an error or a caught exception during the test.</summary>
    protected string[] LoggedErrors()
    {
        // Splits the captured output into lines and keeps those that start with "Error: " or
        // "Exception: ". A message over several lines counts once, by its first line.
        return m_Console.ToString().Split('\n').Where(line => line.StartsWith("Error: ") || line.StartsWith("Exception: ")).ToArray();
    }

    protected void AssertNothingWentWrong()
    {
        // On failure the whole captured output becomes the message, so the log that led to it is
        // shown. The second check also fails the test if any SOMETHING_WENTWRONG event was raised.
        Assert.True(LoggedErrors().Length == 0, m_Console.ToString());
        Assert.DoesNotContain(Log.Raised, r => r.Type == Event.EventTypes.SOMETHING_WENTWRONG);
    }

    /// <summary>
    /// Sets both the game's ID and Unity's object name. Checks such as HasGuildEffect("festival")
    /// or comparing a report's ID rely on this value.
    /// </summary>
    protected static T Asset<T>(string id) where T : BaseScriptableObject
    {
        T asset = ScriptableObject.CreateInstance<T>();
        asset.ID = id;
        asset.name = id;
        return asset;
    }

    /// <summary>
    /// Tests add up moods from these numbers. Mood("tired", -15, 3) on an adventurer at the base 50
    /// gives 35 while it lasts.
    /// </summary>
    protected static MoodChange Mood(string id, int amount, int duration)
    {
        MoodChange mood = Asset<MoodChange>(id);
        mood.MoodAmount = amount;
        mood.Duration = duration;
        return mood;
    }

    /// <summary>
    /// An adventurer of the given level in the guild, in a good mood, with the managers the hub
    /// scene hands to every character when it starts.
    /// </summary>
    protected Character Recruit(string name, int level = 1)
    {
        Character character = Adventurer(name, level);
        // Puts the character straight into the guild without going through the tavern, and before
        // InitManagers runs.
        Database.RecruitCharacter(character);
        // Hands over the managers as the scene does at start. Characters made only with
        // Adventurer, such as tavern recruits, do not get this step.
        character.InitManagers(EventManager, Database, Hub.GlobalSoundManager);
        return character;
    }

    /// <summary>Sets a field that only the asset's inspector sets.</summary>
    protected static T Inspect<T>(T asset, string field, object value) where T : UnityEngine.Object
    {
        // GetField with DeclaredOnly searches a single type, so the loop climbs the base types to
        // find private fields declared higher up.
        for (Type t = asset.GetType(); t != null; t = t.BaseType)
        {
            System.Reflection.FieldInfo info = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (info != null)
            {
                info.SetValue(asset, value);
                return asset;
            }
        }
        // A misspelled field name fails the test right away, with the name as the message, instead
        // of leaving the asset unchanged.
        throw new ArgumentException(field);
    }

    /// <summary>The item database asset, holding the given items.</summary>
    protected void SetItemDatabase(params BaseItem[] items)
    {
        // Each call replaces the item database with a new one holding exactly the given items.
        // Tests call it once, during setup.
        Database.ItemDB = ScriptableObject.CreateInstance<ItemDatabase>();
        Database.ItemDB.AllItems.AddRange(items);
    }

    /// <summary>An assignment asset of the misc database.</summary>
    protected Assignment NewAssignment(string id, int completionTime, int success, int injury)
    {
        // The assignment joins MiscDatabase.AllAssignments, the pool the tests expect
        // Hub.SetInitialAssignments to put on the board. success and injury are chances in
        // percent, as the chance test's arithmetic shows.
        Assignment assignment = Asset<Assignment>(id);
        assignment.CompletionTime = completionTime;
        assignment.BaseSuccessChance = success;
        assignment.BaseInjuryChance = injury;
        Database.MiscDatabase.AllAssignments.Add(assignment);
        return assignment;
    }

    protected static RelationShipChange Change(string id, int value)
    {
        // ChangeValue is reachable only through the inspector, so it is set by reflection.
        return Inspect(Asset<RelationShipChange>(id), "ChangeValue", value);
    }

    protected static Sprite NewSprite()
    {
        // A 1x1 sprite for portraits, emblems and skill icons, where the code only needs some
        // sprite to be present.
        return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
    }

    /// <summary>A party as the party creation window makes it, with its emblem.</summary>
    protected AdventurerParty NewParty(string name)
    {
        // Both emblem assets carry a sprite, as the party creation window leaves them.
        AdventurerParty party = new AdventurerParty(name);
        party.SetEmblem(Inspect(Asset<SpriteScriptableObject>("emblem"), "Sprite", NewSprite()));
        party.SetEmblemBackground(Inspect(Asset<SpriteScriptableObject>("emblem-background"), "Sprite", NewSprite()));
        return party;
    }

    /// <summary>
    /// A level-set adventurer that is not yet in the guild and has no managers. Every one shares
    /// the Fighter class, the appearance assets and the neutral base mood, so tests differ only in
    /// name and level.
    /// </summary>
    protected Character Adventurer(string name, int level = 1)
    {
        Character character = ScriptableObject.CreateInstance<Character>();
        character.Name = name;
        character.name = name;
        character.SetLevel(level);
        character.ChangeBaseMood(NeutralMood);
        character.CharacterClass = Fighter;
        character.SetFace(m_Face);
        character.Hair = m_Hair;
        character.Beard = m_Beard;
        character.Personality = m_Personality;
        character.UserPortrait = NewSprite();
        return character;
    }
}

/// <summary>Assignments: sending a group, its return days later, and the board's rules.</summary>
public class HubGuildAssignmentTests : HubGuildWorld
{
    /// <summary>
    /// Both the board and the window are made once per test. They point at each other and at the
    /// HubManager.
    /// </summary>
    readonly AssignmentBoardUI m_Board;
    readonly AssignmentWindowUI m_Window;

    public HubGuildAssignmentTests()
    {
        // Made with AddComponent and set field by field, so only the fields the tests use are
        // filled.
        m_Board = new GameObject("AssignmentBoard").AddComponent<AssignmentBoardUI>();
        m_Board.HubManager = Hub;
        m_Board.NoAssignmentsObject = new GameObject("NoAssignments");
        m_Board.AssignmentGroup = m_Board.transform;
        // The line prefab is an asset the board copies: it is never awake itself.
        Scene.Closed.Add(typeof(AssignmentLineUI));
        // The board copies this object for each line. Closed keeps the original itself inactive.
        m_Board.AssignmentLinePrefab = Scene.Make<AssignmentLineUI>("AssignmentLine").gameObject;
        // Set after the hub's wiring, so the hub opens and refreshes this board.
        Hub.AssignmentBoardUI = m_Board;

        // The window is open: the player has chosen the assignment on the board.
        m_Window = Scene.Make<AssignmentWindowUI>("AssignmentWindow", null, typeof(DraggableAdventurersOverview), typeof(ControllerInputWindow));
        // Linked both ways, as the window returns to the board after sending.
        m_Window.AssignmentBoardUI = m_Board;
        m_Board.AssignmentWindowUI = m_Window;
    }

    /// <summary>The player drops the characters into the window's slots and presses Send.</summary>
    void Send(Assignment.AssignmentState state, params Character[] characters)
    {
        // Sets the window as choosing the assignment on the board would. The AssignmentStartable
        // check makes a send the window would refuse fail here rather than further on.
        m_Window.AssignmentState = state;
        m_Window.Assignment = state.Assignment;
        m_Window.SelectedCharacters = characters.ToList();
        Assert.True(m_Window.AssignmentStartable());
        m_Window.Send();
    }

    /// <summary>
    /// Single throws if the assignment is not on the board or is on it twice, so each use also
    /// checks there is one active state per assignment.
    /// </summary>
    Assignment.AssignmentState OnBoard(Assignment assignment)
    {
        return Database.ActiveAssignments.Single(state => state.Assignment == assignment);
    }

    [Fact]
    public void SentGroupReturnsAfterCompletionTimeWithTheOutcome()
    {
        // A two-day assignment with 100% success and 0% injury, so the outcome is fixed and each
        // day can be checked.
        Assignment assignment = NewAssignment("escort", 2, 100, 0);
        assignment.ExperienceReward = 40;
        AssignmentOutcomeGoldReward outcome = Asset<AssignmentOutcomeGoldReward>("gold");
        outcome.GoldReward = 150;
        assignment.AssignmentOutcome = outcome;
        Character anna = Recruit("Anna"), bert = Recruit("Bert"), carl = Recruit("Carl");
        Hub.SetInitialAssignments();
        Assignment.AssignmentState state = OnBoard(assignment);
        Hub.UpdateUI();
        // "1" with the assignment on the board and not yet taken. After it is taken, the counter
        // reads "0" at the first day's check.
        Assert.Equal("1", Hub.AssignmentCounterText.text);

        Send(state, anna, bert);

        Assert.True(state.Assigned);
        Assert.Equal(Character.CharacterStates.ON_ASSIGNMENT, anna.GetCurrentCharacterState());
        Assert.Same(state, bert.CurrentAssignment);
        Assert.Equal(new[] { carl }, Hub.GetAllFreeCharacters());
        // The board line's timer shows the completion time of 2 days.
        Assert.Equal("2", m_Board.AssignmentLineUIs.Single().TimerText.text);

        // After the first day one day is left, and no gold has arrived yet.
        Hub.ProgressASingleDay();
        Assert.True(state.Assigned);
        Assert.Equal(1, state.CompletionTImeLeft);
        Assert.Equal(0, Database.Gold);
        Assert.Equal("0", Hub.AssignmentCounterText.text);

        // The second day brings the group home. The state moves to CompletedAssignments, the 150
        // gold arrives, and each member gains 40 experience while Carl, left at home, gains none.
        Hub.ProgressASingleDay();
        Assert.Empty(Database.ActiveAssignments);
        Assert.Same(state, Assert.Single(Database.CompletedAssignments));
        Assert.Equal(150, Database.Gold);
        Assert.Equal(Character.CharacterStates.NORMAL, anna.GetCurrentCharacterState());
        Assert.Null(bert.CurrentAssignment);
        Assert.Equal(40, anna.ExperiencePoints);
        Assert.Equal(0, carl.ExperiencePoints);
        AssignmentReport report = Assert.Single(Log.Reports<AssignmentReport>());
        Assert.True(report.AssignmentState.Succeded);
        Assert.Equal(new[] { anna, bert }, report.AssignmentState.AssignedCharacters);
        AssertNothingWentWrong();
    }

    [Fact]
    public void ChancesFollowTheGroupsRelevantStatsWithinZeroToHundred()
    {
        // Base chances of 40 and 50, with LEVEL as the one relevant stat at 5 points for each
        // level in the group.
        Assignment assignment = NewAssignment("hunt", 1, 40, 50);
        assignment.RelevantStats.Add(new Assignment.BattleStatImpact { BattleStat = UtilityClass.BattleStats.LEVEL, Impact = 5 });
        List<Character> group = new List<Character> { Adventurer("Anna", 2), Adventurer("Bert", 4) };

        // 40 + (2 + 4) * 5 and 50 - (2 + 4) * 5
        Assert.Equal(70, assignment.GetSuccessChance(group));
        Assert.Equal(20, assignment.GetInjuryChance(group));
        // Carl raises the level sum to 2 + 4 + 10 = 16. Success becomes 40 + 80 = 120, capped at
        // 100. Injury becomes 50 - 80 = -30, raised to 0.
        group.Add(Adventurer("Carl", 10));
        Assert.Equal(100, assignment.GetSuccessChance(group));
        Assert.Equal(0, assignment.GetInjuryChance(group));
        // An empty group adds nothing, leaving the base chance.
        Assert.Equal(40, assignment.GetSuccessChance(new List<Character>()));
    }

    [Fact]
    public void FailedAssignmentBringsBackInjuredTiredAdventurersWithoutReward()
    {
        // No chance of success and a certain injury, with a tired mood that lasts three days.
        Assignment assignment = NewAssignment("raid", 1, 0, 100);
        assignment.ExperienceReward = 40;
        assignment.MoodLoss = Mood("tired", -15, 3);
        AssignmentOutcomeGoldReward outcome = Asset<AssignmentOutcomeGoldReward>("gold");
        outcome.GoldReward = 150;
        assignment.AssignmentOutcome = outcome;
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        Hub.SetInitialAssignments();
        Assignment.AssignmentState state = OnBoard(assignment);
        Send(state, anna, bert);

        Hub.ProgressASingleDay();

        Assert.False(state.Succeded);
        Assert.Equal(0, Database.Gold);
        Assert.Equal(0, anna.ExperiencePoints);
        // Both members are injured, each to the 0.3 from Table.InjuryValueAssignment, and both are
        // home and NORMAL again.
        Assert.Equal(new[] { anna, bert }, state.InjuredCharacters);
        Assert.Equal(0.3f, bert.GetInjuryValue(), 3);
        Assert.Equal(50 - 15, anna.GetMoodValue());
        Assert.Equal(Character.CharacterStates.NORMAL, bert.GetCurrentCharacterState());
        Assert.False(Assert.Single(Log.Reports<AssignmentReport>()).AssignmentState.Succeded);
        AssertNothingWentWrong();
    }

    [Fact]
    public void AdventurersAwayHealOnlyWhereTheAssignmentAllowsIt()
    {
        // Both assignments last three days, so after one day both adventurers are still away.
        Assignment rest = NewAssignment("pilgrimage", 3, 100, 0);
        rest.HealInjuries = true;
        Assignment work = NewAssignment("mine", 3, 100, 0);
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        anna.IncreaseInjuries(0.5f);
        bert.IncreaseInjuries(0.5f);
        Hub.SetInitialAssignments();
        Send(OnBoard(rest), anna);
        Send(OnBoard(work), bert);

        Hub.ProgressASingleDay();

        // Anna heals 0.1 while away on the pilgrimage, from 0.5 to 0.4. Bert, in the mine, keeps
        // 0.5.
        Assert.Equal(0.4f, anna.GetInjuryValue(), 3);
        Assert.Equal(0.5f, bert.GetInjuryValue(), 3);
        AssertNothingWentWrong();
    }

    [Fact]
    public void RepeatableAssignmentComesBackAfterItsCooldownAndItsReportKeepsTheGroup()
    {
        // Repeatable, with a cooldown of two days.
        Assignment assignment = NewAssignment("patrol", 1, 100, 0);
        assignment.Repeatable = true;
        assignment.CooldownPeriod = 2;
        Character anna = Recruit("Anna");
        Hub.SetInitialAssignments();
        Assignment.AssignmentState state = OnBoard(assignment);
        Send(state, anna);

        Hub.ProgressASingleDay();

        // After the return, the state waits in OpenAssignments, unassigned and with an empty
        // group.
        Assert.Empty(Database.ActiveAssignments);
        Assert.Empty(Database.CompletedAssignments);
        Assert.Same(state, Assert.Single(Database.OpenAssignments));
        Assert.False(state.Assigned);
        Assert.Empty(state.AssignedCharacters);
        // The report still lists Anna although the state's own list is now empty, so the report's
        // list is not the state's current one.
        Assert.Equal(new[] { anna }, Assert.Single(Log.Reports<AssignmentReport>()).AssignmentState.AssignedCharacters);
        Assert.Equal(Character.CharacterStates.NORMAL, anna.GetCurrentCharacterState());

        // The cooldown runs down by one at each update of the list, the day of the return included.
        Hub.ProgressASingleDay();
        Assert.Empty(Database.ActiveAssignments);
        Hub.ProgressASingleDay();
        // On the third day the same state object is back on the board, with its completion time
        // reset to 1.
        Assert.Same(state, OnBoard(assignment));
        Assert.Empty(Database.OpenAssignments);
        Assert.Equal(1, state.CompletionTImeLeft);
        AssertNothingWentWrong();
    }

    [Fact]
    public void UnassignedAssignmentLeavesTheBoardWhenItsTimeRunsOut()
    {
        // The rumour leaves after two days if nobody takes it. The bounty has no time limit.
        Assignment shortLived = NewAssignment("rumour", 1, 100, 0);
        shortLived.TimeLimit = 2;
        Assignment lasting = NewAssignment("bounty", 1, 100, 0);
        Hub.SetInitialAssignments();
        Hub.OpenAssigmentBoard();
        // The rumour's line shows its days left, "2". The bounty's timer object is hidden, which
        // the projection turns into null.
        Assert.Equal(new[] { "2", null }, m_Board.AssignmentLineUIs.Select(line => line.TimerText.gameObject.activeSelf ? line.TimerText.text : null));

        Hub.ProgressASingleDay();
        Assert.Equal(2, Database.ActiveAssignments.Count);
        // One day passes: both are still on the board, and the rumour has one day left.
        Assert.Equal(1, OnBoard(shortLived).TurnsUntilExpired);

        Hub.ProgressASingleDay();
        Assert.Same(lasting, Assert.Single(Database.ActiveAssignments).Assignment);
        // On the second day the rumour goes. Refreshing the board hides the second line, and the
        // no-assignments object stays hidden since the bounty remains.
        m_Board.UpdateUI();
        Assert.Equal(new[] { true, false }, m_Board.AssignmentLineUIs.Select(line => line.gameObject.activeSelf));
        Assert.False(m_Board.NoAssignmentsObject.activeSelf);
        AssertNothingWentWrong();
    }

    [Fact]
    public void AssignmentWaitsForItsRequirementAndCanBeUnlockedByAnotherOne()
    {
        GuildEffect festival = Asset<GuildEffect>("festival");
        // Duration -1 keeps the effect running, which the later HasGuildEffect check needs.
        festival.Duration = -1;
        GuildEffectRequirement needsFestival = ScriptableObject.CreateInstance<GuildEffectRequirement>();
        needsFestival.GuildEffect = festival;
        Assignment locked = NewAssignment("parade", 1, 100, 0);
        locked.StateRequirement = new ObjectRequirements.ObjectRequirementStruct { Active = true, Requirements = new List<SingleRequirement> { needsFestival } };
        Assignment opener = NewAssignment("organise", 1, 100, 0);
        AssignmentOutcomeGuildEffect outcome = Asset<AssignmentOutcomeGuildEffect>("start-festival");
        outcome.GuildEffect = festival;
        opener.AssignmentOutcome = outcome;
        Character anna = Recruit("Anna");
        Hub.SetInitialAssignments();
        // The parade waits in OpenAssignments, since its requirement is not met yet.
        Assert.Equal(new[] { locked }, Database.OpenAssignments.Select(state => state.Assignment));

        Send(OnBoard(opener), anna);
        // The organising assignment returns and starts the festival. On that same day the parade
        // moves onto the board.
        Hub.ProgressASingleDay();

        Assert.True(Database.HasGuildEffect("festival"));
        Assert.Empty(Database.OpenAssignments);
        Assert.Same(locked, Assert.Single(Database.ActiveAssignments).Assignment);
        AssertNothingWentWrong();
    }

    [Fact]
    public void AssignmentNeedsItsCostAndTakesItWhenSent()
    {
        ItemMaterial herbs = Asset<ItemMaterial>("herbs");
        SetItemDatabase(herbs);
        Assignment assignment = NewAssignment("brew", 1, 100, 0);
        assignment.AssignmentCost.Add(new ItemStack.ItemStackStruct { BaseItem = herbs, Amount = 2 });
        Character anna = Recruit("Anna");
        Hub.SetInitialAssignments();
        Assignment.AssignmentState state = OnBoard(assignment);
        m_Window.AssignmentState = state;
        m_Window.Assignment = assignment;
        m_Window.SelectedCharacters = new List<Character> { anna };
        // One herb is short of the cost of two. Adding two more makes three, and sending takes
        // two, leaving one in the guild's inventory.
        Database.AddGuildItem(herbs, 1);
        Assert.False(m_Window.AssignmentStartable());

        Database.AddGuildItem(herbs, 2);
        Send(state, anna);

        Assert.Equal(1, Hub.GetItemAmount(herbs));
        Assert.Equal(1, Database.GuildInventory.Single().Amount);
        AssertNothingWentWrong();
    }

    [Fact]
    public void AssignmentNeedsItsMinimumGroup()
    {
        Assignment assignment = NewAssignment("siege", 1, 100, 0);
        // Two to three adventurers. The window's state comes from the assignment itself, without
        // the board.
        assignment.MinAmountOfAdventurers = 2;
        assignment.MaxAmountOfAdventurers = 3;
        m_Window.AssignmentState = assignment.GetAssignmentState();
        m_Window.Assignment = assignment;
        m_Window.SelectedCharacters = new List<Character> { Recruit("Anna") };
        Assert.False(m_Window.AssignmentStartable());
        m_Window.SelectedCharacters.Add(Recruit("Bert"));
        Assert.True(m_Window.AssignmentStartable());
    }

    [Fact]
    public void AdventurerWhoDiedAwayStaysDeadOnTheReturn()
    {
        Assignment assignment = NewAssignment("crypt", 2, 100, 0);
        assignment.ExperienceReward = 10;
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        Hub.SetInitialAssignments();
        Assignment.AssignmentState state = OnBoard(assignment);
        Send(state, anna, bert);
        // Anna dies while away. Her forced-state length of -1 is the same one the other tests give
        // their forced states.
        anna.SetCharacterState(Character.CharacterStates.DEAD, -1);

        // After both days the group is home. Bert is back to NORMAL, while Anna stays DEAD, leaves
        // the guild and is listed among the dead.
        Hub.ProgressASingleDay();
        Hub.ProgressASingleDay();

        Assert.Equal(Character.CharacterStates.DEAD, anna.GetCurrentCharacterState());
        Assert.Equal(Character.CharacterStates.NORMAL, bert.GetCurrentCharacterState());
        Assert.DoesNotContain(anna, Database.GetRecruitedCharacters());
        Assert.Contains(anna, Database.DeadCharacters);
        AssertNothingWentWrong();
    }

    [Fact]
    public void UnderwayAssignmentIsSavedAndLoadedWithItsGroup()
    {
        // Three days long. The day passed before saving leaves two.
        Assignment assignment = NewAssignment("escort", 3, 100, 0);
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        Hub.SetInitialAssignments();
        Assignment.AssignmentState state = OnBoard(assignment);
        Send(state, anna, bert);
        Hub.ProgressASingleDay();

        // The hub save holds the state as save data; loading reads it back in two passes, as
        // Database.LoadHubData does, once all characters exist.
        Database.SaveDataHubScene saved = Database.SaveHubData(new Database.SaveDataHubScene());
        Assignment.AssignmentState.SaveDataAssignmentState data = Assert.Single(saved.ActiveAssignments);
        using (MemoryStream stream = new MemoryStream())
        {
            // Round trip through BinaryFormatter, so the rest of the test reads a deserialized
            // copy. Any part of the save data that cannot be serialized makes this throw.
            new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(stream, data);
            stream.Position = 0;
            data = (Assignment.AssignmentState.SaveDataAssignmentState)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(stream);
        }
        // Cleared so the checks below show that LoadReferences sets the link again, to the loaded
        // state.
        anna.CurrentAssignment = null;
        bert.CurrentAssignment = null;
        Assignment.AssignmentState loaded = data.GetLoadedData(Database) as Assignment.AssignmentState;
        loaded.LoadReferences(data, Database);

        Assert.Same(assignment, loaded.Assignment);
        Assert.Equal("escort", loaded.ID);
        Assert.True(loaded.Assigned);
        Assert.Equal(2, loaded.CompletionTImeLeft);
        Assert.Equal(new[] { anna, bert }, loaded.AssignedCharacters);
        Assert.Same(loaded, anna.CurrentAssignment);
        Assert.Same(loaded, bert.CurrentAssignment);
    }
}

/// <summary>Ending the day: the night falls, the day passes for everyone in the guild, the game is saved.</summary>
public class HubGuildDayTests : HubGuildWorld
{
    [Fact]
    public void EndingTheDayHealsFreesAndAgesTheAdventurersAndSaves()
    {
        // Day 3, which the tests do not treat as the eve of a new week, so no wages or recruits
        // come into it.
        Database.CurrentDay = 3;
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        // Anna: 0.35 injury, a one-day +20 mood and a three-day -10. Bert drinks in the tavern for
        // one day.
        anna.IncreaseInjuries(0.35f);
        anna.AddMoodChange(Mood("feast", 20, 1));
        anna.AddMoodChange(Mood("grudge", -10, 3));
        bert.SetCharacterState(Character.CharacterStates.IN_TAVERN, 1);
        Database.DrinkingCharacters.Add(bert);

        // OnEndTurn only starts the night. The blocker shows, the light animator plays NightFall,
        // and the day is still 3.
        Hub.OnEndTurn();
        Assert.True(Hub.HubsceneGlobalLightUI.InteractionBlocker.activeSelf);
        Assert.True(Hub.HubsceneGlobalLightUI.Animator.GetCurrentAnimatorStateInfo(0).IsName("NightFall"));
        Assert.Equal(3, Database.CurrentDay);
        // The night-fall animation calls back when it ends.
        Hub.HubsceneGlobalLightUI.OnAnimationDone();

        // The day has passed. Anna heals 0.1, to 0.25. The feast has ended while the grudge runs
        // on, giving 50 - 10. Bert is out of the tavern, and Anna has one day of service.
        Assert.Equal(4, Database.CurrentDay);
        Assert.Equal(0.25f, anna.GetInjuryValue(), 3);
        Assert.Equal(50 - 10, anna.GetMoodValue());
        Assert.Equal(Character.CharacterStates.NORMAL, bert.GetCurrentCharacterState());
        Assert.Empty(Database.DrinkingCharacters);
        Assert.Equal(1, anna.DaysHired);
        Assert.False(Hub.HubsceneGlobalLightUI.InteractionBlocker.activeSelf);
        // The end of the day saves an autosave into Application.persistentDataPath.
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "autosave.save")));
        AssertNothingWentWrong();
    }

    [Fact]
    public void AQuestWhoseDaysRunOutDuringALongerAbsenceLeavesTheBoard()
    {
        // Two quests that expire after 2 and 5 days.
        SpecialQuest expiring = Asset<SpecialQuest>("expiring");
        expiring.DaysUntilExpired = 2;
        SpecialQuest lasting = Asset<SpecialQuest>("lasting");
        lasting.DaysUntilExpired = 5;
        Database.CurrentAvailableQuests.Add(expiring);
        Database.CurrentAvailableQuests.Add(lasting);

        // Three days in one call, with an empty list of adventurers back from a quest. The
        // expiring quest runs out partway through, and the lasting one keeps 5 - 3 = 2 days.
        Hub.ProgressDays(3, new List<Character>(), false);

        Assert.Equal(new[] { "lasting" }, Database.CurrentAvailableQuests.Select(quest => quest.ID));
        Assert.Equal(2, lasting.DaysUntilExpired);
        AssertNothingWentWrong();
    }
}

/// <summary>The turn of the week: wages are paid and the tavern gets new recruits.</summary>
public class HubGuildWeekTests : HubGuildWorld
{
    readonly CharacterClass m_Squire;

    public HubGuildWeekTests()
    {
        // The class every tavern recruit is expected to get, through the template below.
        m_Squire = Asset<CharacterClass>("squire");
        // Table values the generation of a new recruit reads: its base character, hit points,
        // gender weights and skin colours. NotPayedMoodChange is the -20 mood the unpaid test
        // expects.
        Table.BasicCharacter = ScriptableObject.CreateInstance<Character>();
        Table.BaseHitpoints = 30;
        Table.MaleAdventurerWeight = 1;
        Table.FemaleAdventurerWeight = 1;
        Table.NotPayedMoodChange = Mood("unpaid", -20, 5);
        Table.PossibleSkinColors = new List<Character.SkinColorStruct> { new Character.SkinColorStruct { ID = "skin", Weight = 1 } };

        // One hair, one beard and one name for each gender, so the name of a generated recruit can
        // only be "Tom" or "Ida".
        Database.HairDB = ScriptableObject.CreateInstance<HairDatabase>();
        Hair hair = Asset<Hair>("short");
        hair.HairGenderState = Hair.HairGenderStates.GENDER_NEUTRAL;
        Database.HairDB.AllHairs = new List<Hair> { hair };
        Database.HairDB.AllBeards = new List<Beard> { Asset<Beard>("none") };
        Database.CharactersDB.DefaultFace = Asset<Face>("plain");
        Database.CharactersDB.MaleNames = new List<Database.CharacterNames> { new Database.CharacterNames { LanguageCode = "en", Names = new List<string> { "Tom" } } };
        Database.CharactersDB.FemaleNames = new List<Database.CharacterNames> { new Database.CharacterNames { LanguageCode = "en", Names = new List<string> { "Ida" } } };

        // The only background, with one personality and the STRENGTH talent, so every recruit is
        // expected to be cheerful and talented in strength.
        Background farmhand = ScriptableObject.CreateInstance<Background>();
        farmhand.PossiblePersonalities = new List<Personality> { Asset<Personality>("cheerful") };
        farmhand.Talents.Add(UtilityClass.Attributes.STRENGTH);
        CharacterTemplate template = ScriptableObject.CreateInstance<CharacterTemplate>();
        template.CharacterClass = m_Squire;
        template.StrengthRange = new Vector2Int(5, 8);
        template.PossibleBackgrounds = new List<Background> { farmhand };

        // The locations are closed; Location.Init would also set up their windows, which this
        // path does not open, so only the hub is handed to them.
        Scene.Closed.UnionWith(new[] { typeof(Tavern), typeof(Marketplace) });
        Tavern tavern = Scene.Make<Tavern>("Tavern");
        Inspect(tavern, "HubManager", Hub);
        // All five novice template lists are one list holding the same template, so whichever list
        // the tavern draws from, the recruit comes from this template.
        tavern.NoviceCarryRecruitsTemplate = tavern.NoviceRangeRecruitsTemplate = tavern.NoviceStrikerRecruitsTemplate =
            tavern.NoviceSupportRecruitsTemplate = tavern.NoviceTankRecruitsTemplate = new List<CharacterTemplate> { template };
        Hub.Tavern = tavern;

        Marketplace marketplace = Scene.Make<Marketplace>("Marketplace");
        Inspect(marketplace, "HubManager", Hub);
        // Bread is the only item in the marketplace's loot table, so new merchandise can only be
        // bread.
        ItemMaterial bread = Asset<ItemMaterial>("bread");
        bread.Value = 5;
        SetItemDatabase(bread);
        marketplace.LootTableValueDriven = ScriptableObject.CreateInstance<LootTableValueDriven>();
        marketplace.LootTableValueDriven.PossibleItemsTierIndependent.Add(new ItemWeight.ItemWeightStruct { BaseItem = bread, Weight = 1 });
        Hub.Marketplace = marketplace;
        // The one SimpleReport the new-week test expects.
        Hub.NewMerchandiseReport = Asset<SimpleReport>("new-merchandise");
    }

    [Fact]
    public void NewWeekPaysTheWagesAndBringsNewRecruits()
    {
        // Day 4 leads into day 5, which the tests treat as a new week. Days 9 into 10 pay too,
        // while day 5 into 6 pays nothing.
        Database.CurrentDay = 4;
        Database.Gold = 80;
        Character old = Adventurer("Old");
        // An earlier recruit, who is expected to be replaced when the tavern draws new ones.
        Database.CurrentlyAvailableRecruits.Add(old);
        Recruit("Anna", 1);
        Recruit("Bert", 2);

        Hub.ProgressASingleDay();

        // Wages: 10 * (1 + 1) + 10 * (2 + 1)
        Assert.Equal(5, Database.CurrentDay);
        Assert.Equal(80 - 50, Database.Gold);
        List<Character> recruits = Database.CurrentlyAvailableRecruits;
        // The test expects six to eight new recruits, each level 1, squires, named by gender, and
        // not yet in the guild.
        Assert.InRange(recruits.Count, 6, 8);
        Assert.DoesNotContain(old, recruits);
        Assert.All(recruits, recruit =>
        {
            Assert.Equal(1, recruit.GetLevel());
            Assert.Same(m_Squire, recruit.CharacterClass);
            Assert.Equal(recruit.Gender == Character.Genders.MALE ? "Tom" : "Ida", recruit.Name);
            Assert.Contains(UtilityClass.Attributes.STRENGTH, recruit.Talents);
            Assert.Equal("cheerful", recruit.Personality.ID);
            Assert.DoesNotContain(recruit, Database.GetRecruitedCharacters());
        });
        // No two new recruits share an ID.
        Assert.Equal(recruits.Count, recruits.Select(recruit => recruit.GetID()).Distinct().Count());
        Assert.NotEmpty(Database.MarketCurrentMerchandise);
        Assert.Single(Log.Reports<SimpleReport>());
        // GetTotalExpenses is expected to give the same 50 that was paid.
        Assert.Equal(50, Hub.GetTotalExpenses());
        AssertNothingWentWrong();
    }

    [Fact]
    public void UnpaidAdventurersLoseMoodAndTheGoldStopsAtZero()
    {
        // The payday from 9 into 10 owes 50 against 20 gold. Gold stops at 0, and each adventurer
        // takes the unpaid -20 mood.
        Database.CurrentDay = 9;
        Database.Gold = 20;
        Character anna = Recruit("Anna", 1), bert = Recruit("Bert", 2);

        Hub.ProgressASingleDay();

        Assert.Equal(0, Database.Gold);
        Assert.Equal(50 - 20, anna.GetMoodValue());
        Assert.Equal(50 - 20, bert.GetMoodValue());
        AssertNothingWentWrong();
    }

    [Fact]
    public void DaysWithinTheWeekPayNothing()
    {
        // Day 5 into 6 is within the week: no wages, and the tavern gets no new recruits.
        Database.CurrentDay = 5;
        Database.Gold = 80;
        Recruit("Anna", 1);

        Hub.ProgressASingleDay();

        Assert.Equal(80, Database.Gold);
        Assert.Empty(Database.CurrentlyAvailableRecruits);
        AssertNothingWentWrong();
    }
}

/// <summary>Recruiting an adventurer in the tavern.</summary>
public class HubGuildRecruitTests : HubGuildWorld
{
    /// <summary>
    /// Builds a recruitment line for one character. Its RecruitButton is built by Part as a
    /// built-in Unity button, and is enabled so OnButtonWest recruits. The disabled test covers the
    /// other case.
    /// </summary>
    RecruitmentLineUI LineFor(Character recruit)
    {
        RecruitmentLineUI line = Scene.Make<RecruitmentLineUI>("RecruitmentLine");
        line.HubManager = Hub;
        line.Character = recruit;
        line.RecruitButton.interactable = true;
        return line;
    }

    [Fact]
    public void RecruitingFromTheTavernAddsTheAdventurerToTheGuild()
    {
        Character dora = Adventurer("Dora", 2);
        Character emil = Adventurer("Emil");
        Database.CurrentlyAvailableRecruits.AddRange(new[] { dora, emil });

        // The line's west-button handler recruits Dora. Emil stays in the tavern.
        LineFor(dora).OnButtonWest();

        Assert.Equal(new[] { dora }, Database.GetRecruitedCharacters());
        Assert.Equal(new[] { emil }, Database.CurrentlyAvailableRecruits);
        Assert.Same(dora, Database.GetCharacter(dora.GetID()));
        Assert.Equal(1, Database.GameStatistics.AdventurersHired);
        Assert.Contains(Log.Raised, r => r.Type == Event.EventTypes.UPDATE_UI);
        // The overlay shows the new wage, 10 * (2 + 1), and the adventurer's circle.
        Assert.Equal("0<color=red>(-30)</color>", Hub.GoldText.text);
        AdventurerUICircle circle = Hub.HubAdventurersOverviewUI.AdventurerUICircles[0];
        Assert.True(circle.gameObject.activeSelf);
        Assert.Same(dora, circle.Character);
        Assert.Equal("Dora", circle.NameText.text);
        Assert.False(Hub.HubAdventurersOverviewUI.AdventurerUICircles[1].gameObject.activeSelf);
        AssertNothingWentWrong();
    }

    [Fact]
    public void TavernWindowOffersScoutingOnlyWithGoldAndRoom()
    {
        // Scouting costs 200, the difficulty allows it, and the guild holds two.
        Table.ScoutCost = 200;
        Database.CurrentDifficultySetting.AdventurerScouting = true;
        Database.AdventurerLimit = 2;
        Scene.Closed.UnionWith(new[] { typeof(RecruitmentWindowUI), typeof(CharacterCustomizeWindow), typeof(ChangeAppearanceWindowUI) });
        RecruitmentWindowUI window = Scene.Make<RecruitmentWindowUI>("RecruitmentWindow", null,
            typeof(OptimizedGridlayout), typeof(ControllerInputWindow), typeof(CharacterCustomizeWindow), typeof(ChangeAppearanceWindowUI), typeof(GeneralButtonUI), typeof(ControllerPrompt),
            typeof(ControllerGenericFilter), typeof(ControllerInputWindowInputListeners));
        window.HubManager = Hub;
        window.OptimizedGridlayout.MaxColumns = 1;
        // The placeholders are filled with the guild's count and limit, giving "1/2" with Anna
        // recruited.
        window.AdventurerLimitGameText.Text = "#AMOUNT/#LIMIT";
        window.Init(Hub.TextManager, Database, Hub.GlobalSoundManager);
        Recruit("Anna");
        Database.CurrentlyAvailableRecruits.Add(Adventurer("Dora"));
        // One gold short: the scout button shows but is disabled.
        Database.Gold = 199;

        window.InitWindow();

        Assert.True(window.gameObject.activeSelf);
        Assert.Equal("1/2", window.AdventurerLimitText.text);
        Assert.True(window.ScoutButton.gameObject.activeSelf);
        Assert.False(window.ScoutButton.Button.interactable);

        // Exactly the cost enables it. Filling the guild to 2/2 then disables it again.
        Database.Gold = 200;
        window.PublicUpdateUI();
        Assert.True(window.ScoutButton.Button.interactable);

        Recruit("Bert");
        window.PublicUpdateUI();
        Assert.Equal("2/2", window.AdventurerLimitText.text);
        Assert.False(window.ScoutButton.Button.interactable);
        AssertNothingWentWrong();
    }

    [Fact]
    public void RecruitingSomeoneAlreadyInTheGuildChangesNothing()
    {
        Character anna = Recruit("Anna");

        // Recruiting Anna a second time leaves the guild, the hire count and the event log
        // unchanged. Because UPDATE_UI must not appear at all, Recruit's own setup must not raise
        // it either.
        Hub.RecruitCharacter(anna);

        Assert.Equal(new[] { anna }, Database.GetRecruitedCharacters());
        Assert.Equal(1, Database.GameStatistics.AdventurersHired);
        Assert.DoesNotContain(Log.Raised, r => r.Type == Event.EventTypes.UPDATE_UI);
    }

    [Fact]
    public void DisabledRecruitButtonRecruitsNobody()
    {
        Character dora = Adventurer("Dora");
        Database.CurrentlyAvailableRecruits.Add(dora);
        RecruitmentLineUI line = LineFor(dora);
        // Turned off after LineFor enabled it, so the press must do nothing.
        line.RecruitButton.interactable = false;

        line.OnButtonWest();

        Assert.Empty(Database.GetRecruitedCharacters());
        Assert.Equal(new[] { dora }, Database.CurrentlyAvailableRecruits);
    }
}

/// <summary>The tavern's titles tab, where the guild spreads an adventurer's name.</summary>
public class HubGuildTitleTests : HubGuildWorld
{
    /// <summary>The titles tab with one adventurer line and two title lines, its buttons and filter wired, opened.</summary>
    TavernSpreadingNameGroup OpenTitlesTab(bool eligibleOnly = false)
    {
        // Wire would build every listed type for its fields, including the selected-adventurer
        // field.
        TavernSpreadingNameGroup group = Scene.Make<TavernSpreadingNameGroup>("Titles", null,
            typeof(OptimizedGridlayout), typeof(ControllerInputWindow), typeof(ControllerPrompt), typeof(AdventurerTitleLineUI), typeof(PortraitUI), typeof(PartyBackgroundUI), typeof(ControllerSelectable), typeof(ForceLayoutRefresh), typeof(ForceTextRefresh));
        // Cleared, since Wire built an adventurer line for this field and the tests need nobody
        // selected. The title line field stays empty without this, because TitleLineUI is not
        // among the group's parts.
        group.CurrentSelectedAdventurerLineUI = null;
        group.AdventurersOptimizedGridLayout.MaxColumns = 1;
        AdventurerTitleLineUI line = Scene.Make<AdventurerTitleLineUI>("Line", group.AdventurerTitleLinesGroup, typeof(PortraitUI), typeof(PartyBackgroundUI), typeof(ControllerSelectable));
        group.AdventurerTitleLineUIs = new List<AdventurerTitleLineUI> { line };
        // The one adventurer line is the grid's only item, in a single column.
        group.AdventurersOptimizedGridLayout.Items = new List<RectTransform> { line.gameObject.AddComponent<RectTransform>() };
        group.TitleLineUIs = Enumerable.Range(0, 2).Select(i => Scene.Make<TitleLineUI>("Title" + i, group.TitleLinesGroup, typeof(PortraitUI), typeof(PartyBackgroundUI), typeof(ControllerSelectable))).ToList();
        // Button and toggle events are hooked up here, because Wire sets fields only and connects
        // no listeners.
        group.ConfirmSelectedAdventurerPart.onClick.AddListener(group.ConfirmSelectedAdventurer);
        group.SpreadNameButton.onClick.AddListener(group.OnSpreadNameButton);
        group.EligibleToggle.isOn = eligibleOnly;
        group.EligibleToggle.onValueChanged.AddListener(group.OnToggleEligibleTitles);
        // Init hands over the managers, and InitWindow then opens the tab with the adventurer list
        // shown.
        group.Init(Hub.TextManager, Hub.GlobalSoundManager, Database, EventManager);
        group.InitWindow();
        return group;
    }

    /// <summary>Presses Confirm with nobody selected: it stays off and the adventurer list stays open.</summary>
    void PressingConfirmLeavesTheAdventurerListOpen(TavernSpreadingNameGroup group)
    {
        // Pressing Confirm with nobody selected must leave it disabled, the adventurer list
        // showing and the title part hidden, and log no errors.
        HubEconomyScene.Click(group.ConfirmSelectedAdventurerPart);

        Assert.False(group.ConfirmSelectedAdventurerPart.interactable);
        Assert.True(group.SelectCharacterPart.activeSelf);
        Assert.False(group.SelectTitlePart.activeSelf);
        AssertNothingWentWrong();
    }

    [Fact]
    public void ComingBackToTheTabLeavesConfirmOffUntilSomeoneIsSelected()
    {
        Recruit("Anna");
        TavernSpreadingNameGroup group = OpenTitlesTab();
        AdventurerTitleLineUI line = group.AdventurerTitleLineUIs[0];
        // Selecting the line enables Confirm. Opening the tab again must reset this.
        HubEconomyScene.Click(line);
        Assert.True(group.ConfirmSelectedAdventurerPart.interactable);

        group.InitWindow();
        PressingConfirmLeavesTheAdventurerListOpen(group);
    }

    [Fact]
    public void AnAdventurerDismissedWhileHerTitlesAreShownLeavesConfirmOff()
    {
        Character anna = Recruit("Anna");
        TavernSpreadingNameGroup group = OpenTitlesTab();
        HubEconomyScene.Click(group.AdventurerTitleLineUIs[0]);
        HubEconomyScene.Click(group.ConfirmSelectedAdventurerPart);

        // Her character page, opened from the title view, dismisses her and closes.
        Hub.RemoveCharacterFromGuild(anna);
        // Raised by hand, so the tab refreshes after she has been dismissed.
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
        PressingConfirmLeavesTheAdventurerListOpen(group);
    }

    [Fact]
    public void TogglingTheEligibleFilterDropsASelectionWhoseLineNowShowsAnotherTitle()
    {
        // Axe requires a despairing mood, while bow has no requirement. Anna, at 50, qualifies
        // only for bow.
        AdventurerTitle axe = Inspect(Asset<AdventurerTitle>("axe"), "TitleNameText", new GameText.GameTextStruct { Text = "Axe" });
        AdventurerTitle bow = Inspect(Asset<AdventurerTitle>("bow"), "TitleNameText", new GameText.GameTextStruct { Text = "Bow" });
        MoodRequirement despairing = ScriptableObject.CreateInstance<MoodRequirement>();
        axe.CharacterRequirement = new ObjectRequirements.ObjectRequirementStruct
        {
            Active = true,
            Requirements = new List<SingleRequirement> { Inspect(despairing, "Moods", new List<Character.Moods> { Character.Moods.DESPAIR }) },
        };
        Database.CurrentAdventurerTitles.AddRange(new[] { axe, bow });
        Character anna = Recruit("Anna");
        // With the eligible filter on, the first title line shows bow, and the test selects it.
        TavernSpreadingNameGroup group = OpenTitlesTab(eligibleOnly: true);
        HubEconomyScene.Click(group.AdventurerTitleLineUIs[0]);
        HubEconomyScene.Click(group.ConfirmSelectedAdventurerPart);
        HubEconomyScene.Click(group.TitleLineUIs[0]);
        Assert.Same(bow, group.CurrentSelectedTitleLineUI.Title);
        Assert.True(group.SpreadNameButton.interactable);

        // With the filter off the first line shows the axe, a title Anna does not qualify for.
        group.EligibleToggle.isOn = false;

        // With the filter off, the first line shows axe. The selection is dropped, the info group
        // is hidden and spreading is disabled.
        Assert.Same(axe, group.TitleLineUIs[0].Title);
        Assert.Null(group.CurrentSelectedTitleLineUI);
        Assert.False(group.TitleInfoGroup.activeSelf);
        Assert.False(group.SpreadNameButton.interactable);
        // Pressing the disabled spread button gives Anna no title.
        HubEconomyScene.Click(group.SpreadNameButton);
        Assert.Null(anna.AdventurerTitle);
        AssertNothingWentWrong();
    }

    [Fact]
    public void ATitleIsNamedInTheFormOfItsHoldersGender()
    {
        AdventurerTitle title = Asset<AdventurerTitle>("wolfbane");
        // Male and female names, set on the asset through its inspector fields.
        Inspect(title, "TitleNameText", new GameText.GameTextStruct { Text = "Wolfbane Lord" });
        Inspect(title, "TitleNameFemaleText", new GameText.GameTextStruct { Text = "Wolfbane Lady" });
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        anna.Gender = Character.Genders.FEMALE;
        bert.Gender = Character.Genders.MALE;

        // The name is picked by the gender of the character the title is set on: Anna gets the
        // female form and Bert the male one.
        title.SetCharacter(anna);
        Assert.Equal("Wolfbane Lady", title.GetTitleNameText(Hub.TextManager));
        title.SetCharacter(bert);
        Assert.Equal("Wolfbane Lord", title.GetTitleNameText(Hub.TextManager));
        AssertNothingWentWrong();
    }
}

/// <summary>What a day does to each adventurer: healing, forced states, retraining, gone adventurers.</summary>
public class HubGuildDayRuleTests : HubGuildWorld
{
    [Fact]
    public void RestingAdventurerGoesBackToNormalOnceHealed()
    {
        // 0.15 injury while resting for an unlimited time.
        Character anna = Recruit("Anna");
        anna.IncreaseInjuries(0.15f);
        anna.SetCharacterState(Character.CharacterStates.RESTING, -1);

        // One day heals 0.1, to 0.05, so she keeps resting.
        Hub.ProgressASingleDay();
        Assert.Equal(0.05f, anna.GetInjuryValue(), 3);
        Assert.Equal(Character.CharacterStates.RESTING, anna.GetCurrentCharacterState());

        // The second day takes the injury to 0, not below, and she returns to NORMAL.
        Hub.ProgressASingleDay();
        Assert.Equal(0f, anna.GetInjuryValue());
        Assert.Equal(Character.CharacterStates.NORMAL, anna.GetCurrentCharacterState());
        AssertNothingWentWrong();
    }

    [Fact]
    public void ForcedHealingAndMedicalSuppliesSpeedUpHealing()
    {
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        // Forced healing takes Anna from 0.9 to 0 in one day and drops her from
        // CharactersInHealing.
        anna.IncreaseInjuries(0.9f);
        anna.SetCharacterState(Character.CharacterStates.FORCED_HEALING, -1);
        Database.CharactersInHealing.Add(anna);
        bert.IncreaseInjuries(0.5f);
        // Medical supplies are found by this ID. GetHealingRate reports 0.2 for Bert, so he goes
        // from 0.5 to 0.3 in a day.
        GuildEffect supplies = Asset<GuildEffect>(GeneralIDListClass.GE_MedicalSupplies);
        supplies.Duration = -1;
        Database.AddGuildEffect(supplies);

        Assert.Equal(0.2f, Hub.GetHealingRate(bert), 3);
        Hub.ProgressASingleDay();

        Assert.Equal(0f, anna.GetInjuryValue());
        Assert.Equal(Character.CharacterStates.NORMAL, anna.GetCurrentCharacterState());
        Assert.Empty(Database.CharactersInHealing);
        Assert.Equal(0.3f, bert.GetInjuryValue(), 3);
        AssertNothingWentWrong();
    }

    [Fact]
    public void ForcedStateEndsWhenItsDaysRunOut()
    {
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        // A two-day forced state counts down to 1, then ends on the second day. MOURNING with -1
        // stays.
        anna.SetCharacterState(Character.CharacterStates.OUT_OF_COMISSION, 2);
        bert.SetCharacterState(Character.CharacterStates.MOURNING, -1);

        Hub.ProgressASingleDay();
        Assert.Equal(Character.CharacterStates.OUT_OF_COMISSION, anna.GetCurrentCharacterState());
        Assert.Equal(1, anna.ForcedCharacterStateLength);

        Hub.ProgressASingleDay();
        Assert.Equal(Character.CharacterStates.NORMAL, anna.GetCurrentCharacterState());
        Assert.Equal(Character.CharacterStates.MOURNING, bert.GetCurrentCharacterState());
        AssertNothingWentWrong();
    }

    [Fact]
    public void DeadAdventurerLeavesTheGuildAndTheFriendsMourn()
    {
        // Only a friend mourns. Bert is Anna's friend, while Carl's relationship keeps its
        // starting stage, so he stays at 50.
        Table.FriendDiedMoodChange = Mood("friend-died", -30, 5);
        Character anna = Recruit("Anna"), bert = Recruit("Bert"), carl = Recruit("Carl");
        RelationShip friendship = UtilityClass.GetOrCreateRelationship(bert, anna, Database);
        friendship.RelationStage = RelationShip.RelationStages.FRIEND;
        UtilityClass.GetOrCreateRelationship(carl, anna, Database);
        AdventurerParty party = NewParty("Wolves");
        Hub.AddParty(party);
        party.AddMember(anna);
        party.AddMember(carl);
        anna.SetCharacterState(Character.CharacterStates.DEAD, -1);

        // Anna leaves the guild and the party, and is listed among the dead.
        Hub.ProgressASingleDay();

        Assert.Equal(new[] { bert, carl }, Database.GetRecruitedCharacters());
        Assert.Equal(new[] { anna }, Database.DeadCharacters);
        Assert.Equal(new[] { carl }, party.Members);
        Assert.Null(anna.Party);
        Assert.Equal(50 - 30, bert.GetMoodValue());
        Assert.Equal(50, carl.GetMoodValue());
        AssertNothingWentWrong();
    }

    [Fact]
    public void AdventurerWhoLeftIsGoneButNotMourned()
    {
        Table.FriendDiedMoodChange = Mood("friend-died", -30, 5);
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        UtilityClass.GetOrCreateRelationship(bert, anna, Database).RelationStage = RelationShip.RelationStages.FRIEND;
        // Unlike the dead, one who left is removed without being listed as dead, and her friend
        // does not mourn.
        anna.SetCharacterState(Character.CharacterStates.LEFT, -1);

        Hub.ProgressASingleDay();

        Assert.Equal(new[] { bert }, Database.GetRecruitedCharacters());
        Assert.Empty(Database.DeadCharacters);
        Assert.Equal(50, bert.GetMoodValue());
        AssertNothingWentWrong();
    }

    [Fact]
    public void GuildEffectsRunOutAndPartiesAge()
    {
        GuildEffect fair = Asset<GuildEffect>("fair");
        fair.Duration = 2;
        GuildEffect charter = Asset<GuildEffect>("charter");
        charter.Duration = -1;
        Database.AddGuildEffect(fair);
        Database.AddGuildEffect(charter);
        // The remaining durations are set on the database's entries, in the order the effects were
        // added.
        Database.GuildEffects[0].RemainingDuration = 2;
        Database.GuildEffects[1].RemainingDuration = -1;
        AdventurerParty party = NewParty("Wolves");
        Hub.AddParty(party);

        // The fair lasts through the first day and ends on the second. The charter, at -1, stays,
        // and the party ages one per day, to 2.
        Hub.ProgressASingleDay();
        Assert.True(Database.HasGuildEffect("fair"));
        Hub.ProgressASingleDay();

        Assert.False(Database.HasGuildEffect("fair"));
        Assert.True(Database.HasGuildEffect("charter"));
        Assert.Equal(2, party.Age);
        AssertNothingWentWrong();
    }

    [Fact]
    public void EndOfDayIsBlockedWhileTheGuildIsNotIntroducedOrADialogueWaits()
    {
        // With the introduction not done, the end turn button is disabled.
        Database.GuildIntroductionDone = false;
        Hub.UpdateUI();
        Assert.False(Hub.EndTurnButton.interactable);

        Database.GuildIntroductionDone = true;
        Hub.UpdateUI();
        Assert.True(Hub.EndTurnButton.interactable);
        Assert.False(Hub.EndTurnTooltip.enabled);

        // A waiting event dialogue blocks the end of the day. The test expects calling
        // EndTurnEnabled alone to switch the tooltip on.
        Database.ActiveEventDialogues.Add(ScriptableObject.CreateInstance<EventDialogue>());
        Assert.False(Hub.EndTurnEnabled());
        Assert.True(Hub.EndTurnTooltip.enabled);
    }

    [Fact]
    public void EndingTheDayBeforeAnUnaffordablePaydayAsksFirst()
    {
        // Day 4 leads into a payday with 10 gold against a wage of 20.
        Database.GuildIntroductionDone = true;
        Database.CurrentDay = 4;
        Database.Gold = 10;
        Recruit("Anna", 1);

        // Instead of the night, the broke warning opens in the message box.
        Hub.OnEndTurn();

        Assert.True(Hub.MessageBox.gameObject.activeSelf);
        Assert.Equal(HubManager.MessageStates.BROKE_WARNING, Hub.CurrentMessageState);
        Assert.False(Hub.HubsceneGlobalLightUI.InteractionBlocker.activeSelf);

        // Option 1 keeps the day open. Option 0 goes on into the night, with the blocker shown,
        // while the day stays 4 until the animation ends.
        Hub.HandleOption(1);
        Assert.False(Hub.HubsceneGlobalLightUI.InteractionBlocker.activeSelf);
        Hub.HandleOption(0);
        Assert.True(Hub.HubsceneGlobalLightUI.InteractionBlocker.activeSelf);
        Assert.Equal(4, Database.CurrentDay);
    }

    [Fact]
    public void DespairingAdventurerAtHomeMakesTheDayEndAsk()
    {
        Database.CurrentDay = 2;
        Character anna = Recruit("Anna");
        // A -45 mood takes Anna to 5, a despairing value. At first she is away on an assignment.
        anna.AddMoodChange(Mood("grief", -45, 3));
        anna.SetCharacterState(Character.CharacterStates.ON_ASSIGNMENT, -1);
        anna.CurrentAssignment = Asset<Assignment>("far-away").GetAssignmentState();

        // Away, she does not make the end of the day ask, so the night starts.
        Hub.OnEndTurn();
        Assert.False(Hub.MessageBox.gameObject.activeSelf);

        anna.CurrentAssignment = null;
        anna.SetCharacterState(Character.CharacterStates.NORMAL, -1);
        // The first end turn left the blocker on. Clearing it lets the second check show that the
        // question stops the night from starting.
        Hub.InteractionBlocker.SetActive(false);
        Hub.OnEndTurn();
        Assert.True(Hub.MessageBox.gameObject.activeSelf);
        Assert.False(Hub.InteractionBlocker.activeSelf);
    }

    [Fact]
    public void SameMoodAgainRenewsItUnlessItStacks()
    {
        Character anna = Recruit("Anna");
        // Both moods last two days. Only the drink stacks.
        MoodChange scolded = Mood("scolded", -5, 2);
        MoodChange drink = Mood("drink", 5, 2);
        drink.Stackable = true;
        anna.AddMoodChange(scolded);
        anna.AddMoodChange(drink);

        Hub.ProgressASingleDay();
        // Scolding again renews the one scolding, while a second drink is added: 50 - 5 + 5 + 5 =
        // 55.
        anna.AddMoodChange(scolded);
        anna.AddMoodChange(drink);

        Assert.Equal(50 - 5 + 5 + 5, anna.GetMoodValue());
        Hub.ProgressASingleDay();
        // The renewed scolding and the second drink last a day longer than the first drink.
        Assert.Equal(50 - 5 + 5, anna.GetMoodValue());
        // On the third day the renewed scolding and the second drink end too, leaving 50.
        Hub.ProgressASingleDay();
        Assert.Equal(50, anna.GetMoodValue());
        AssertNothingWentWrong();
    }
}

/// <summary>Relationships between adventurers: overnight encounters, quests together, stages.</summary>
public class HubGuildRelationshipTests : HubGuildWorld
{
    public HubGuildRelationshipTests()
    {
        // The values every encounter and quest change adds. A nice dialogue's 60 is enough for
        // FRIEND in the overnight test.
        RelationshipManager.NiceDialogue = Change("nice", 60);
        RelationshipManager.AkwardDialogue = Change("awkward", -5);
        RelationshipManager.Argument = Change("argument", -60);
        RelationshipManager.SpentTime = Change("time", 10);
        RelationshipManager.Date = Change("date", 20);
        RelationshipManager.QuestSuccess = Change("quest-success", 10);
        RelationshipManager.QuestFailed = Change("quest-failed", -10);
        RelationshipManager.RelationshipChangeReport = Asset<RelationshipChangeReport>("relationship-change");
    }

    [Fact]
    public void AdventurersWhoMeetInTheHubBecomeFriendsOvernight()
    {
        // A 100% chance of an encounter between unrelated adventurers, with the nice dialogue as
        // the only weighted choice.
        Table.RelationshipChangeChangeUnrelated = 100;
        RelationshipManager.AquaintanceNiceDialogueWeigth = 1;
        Character anna = Recruit("Anna"), bert = Recruit("Bert");

        Hub.ProgressASingleDay();

        // Both sides hold the same relationship object, now at 60 and FRIEND, with one "nice"
        // change recorded.
        RelationShip relationship = anna.GetRelationshipTo(bert);
        Assert.Same(relationship, bert.GetRelationshipTo(anna));
        Assert.Equal(60, relationship.TotalValue);
        Assert.Equal(RelationShip.RelationStages.FRIEND, relationship.RelationStage);
        Assert.Equal("nice", Assert.Single(relationship.GetRelationShipChanges()).ID);
        // The stage change is reported with its old stage, and the day's relationship report lists
        // the change.
        RelationshipChangeReport report = Assert.Single(Log.Reports<RelationshipChangeReport>());
        Assert.Equal(RelationShip.RelationStages.AQUAINTANCE, report.OldStage);
        Assert.Equal(RelationShip.RelationStages.FRIEND, report.RelationShip.RelationStage);
        RelationshipReport dayReport = Assert.Single(Log.Reports<RelationshipReport>());
        Assert.Equal("nice", Assert.Single(dayReport.RelationShipChanges).ID);
        AssertNothingWentWrong();
    }

    [Fact]
    public void EveryPairOfNewAdventurersGetsItsOwnRelationship()
    {
        Character anna = Recruit("Anna"), bert = Recruit("Bert"), carl = Recruit("Carl");

        Hub.ProgressASingleDay();

        // Each pair of the three shares one relationship naming both of them, and each adventurer
        // holds two.
        foreach ((Character one, Character other) in new[] { (anna, bert), (anna, carl), (bert, carl) })
        {
            RelationShip relationship = one.GetRelationshipTo(other);
            Assert.Same(relationship, other.GetRelationshipTo(one));
            Assert.Equal(new[] { one, other }.OrderBy(c => c.Name), new[] { relationship.RelatedCharacter1, relationship.RelatedCharacter2 }.OrderBy(c => c.Name));
        }
        Assert.All(new[] { anna, bert, carl }, character => Assert.Equal(2, character.GetRelationships().Count));
        AssertNothingWentWrong();
    }

    [Fact]
    public void NoEncountersWithoutTheChanceAndNoneWithAdventurersAway()
    {
        Table.RelationshipChangeChangeUnrelated = 100;
        RelationshipManager.AquaintanceNiceDialogueWeigth = 1;
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        // Bert is away, so there is no encounter and no relationship is created between them.
        bert.SetCharacterState(Character.CharacterStates.ON_ASSIGNMENT, -1);

        Hub.ProgressASingleDay();

        Assert.Null(anna.GetRelationshipTo(bert));
        Assert.Empty(Log.Reports<RelationshipChangeReport>());
        AssertNothingWentWrong();
    }

    [Fact]
    public void PartyMembersMeetMoreOftenThanStrangers()
    {
        // No chance between strangers and a certain one within the party, with time spent as the
        // only choice.
        Table.RelationshipChangeChangeUnrelated = 0;
        Table.RelationshipChangeChangeSameParty = 100;
        RelationshipManager.AquaintanceSpentTimeWeigth = 1;
        Character anna = Recruit("Anna"), bert = Recruit("Bert"), carl = Recruit("Carl");
        AdventurerParty party = NewParty("Wolves");
        Hub.AddParty(party);
        party.AddMember(anna);
        party.AddMember(bert);

        // Three days of time spent together at 10 each gives Anna and Bert 30. The pairs with Carl
        // exist at 0.
        Hub.ProgressDays(3, new List<Character>(), false);

        Assert.Equal(30, anna.GetRelationshipTo(bert).TotalValue);
        Assert.Equal(0, anna.GetRelationshipTo(carl).TotalValue);
        Assert.Equal(0, bert.GetRelationshipTo(carl).TotalValue);
        AssertNothingWentWrong();
    }

    [Fact]
    public void FriendshipNeedsToFallFurtherThanItRoseToEnd()
    {
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        RelationShip relationship = UtilityClass.GetOrCreateRelationship(anna, bert, Database);
        // AddRelationshipChange alone does not change the stage. CheckRelationStage sets it and
        // returns the stage from before the check.
        relationship.AddRelationshipChange(Change("gift", 55), EventManager);
        relationship.CheckRelationStage();
        Assert.Equal(RelationShip.RelationStages.FRIEND, relationship.RelationStage);

        // At 55 - 25 = 30, the friendship holds.
        relationship.AddRelationshipChange(Change("quarrel", -25), EventManager);
        Assert.Equal(RelationShip.RelationStages.FRIEND, relationship.CheckRelationStage());
        Assert.Equal(RelationShip.RelationStages.FRIEND, relationship.RelationStage);

        // At 20, the check returns the old FRIEND while the stage drops to AQUAINTANCE.
        relationship.AddRelationshipChange(Change("insult", -10), EventManager);
        Assert.Equal(RelationShip.RelationStages.FRIEND, relationship.CheckRelationStage());
        Assert.Equal(RelationShip.RelationStages.AQUAINTANCE, relationship.RelationStage);

        // The total stops at -100, and the stage becomes NEMESIS.
        relationship.AddRelationshipChange(Change("betrayal", -300), EventManager);
        Assert.Equal(-100, relationship.TotalValue);
        relationship.CheckRelationStage();
        Assert.Equal(RelationShip.RelationStages.NEMESIS, relationship.RelationStage);
    }

    [Fact]
    public void MutualInterestTurnsCloseFriendsIntoLovers()
    {
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        RelationShip relationship = UtilityClass.GetOrCreateRelationship(anna, bert, Database);
        relationship.AddRelationshipChange(Change("gift", 60), EventManager);
        // Interest from one side keeps them friends. When both are interested, they become lovers.
        relationship.Character1RomanticallyInterested = true;
        relationship.CheckRelationStage();
        Assert.Equal(RelationShip.RelationStages.FRIEND, relationship.RelationStage);

        relationship.Character2RomanticallyInterested = true;
        relationship.CheckRelationStage();
        Assert.Equal(RelationShip.RelationStages.LOVER, relationship.RelationStage);
        Assert.True(anna.IsInARelationship());

        // At 60 - 70 = -10 they fall to AQUAINTANCE, and both interests are cleared.
        relationship.AddRelationshipChange(Change("betrayal", -70), EventManager);
        relationship.CheckRelationStage();
        Assert.Equal(RelationShip.RelationStages.AQUAINTANCE, relationship.RelationStage);
        Assert.False(relationship.Character1RomanticallyInterested);
        Assert.False(relationship.Character2RomanticallyInterested);
    }

    [Fact]
    public void GroupThatReturnsTogetherGrowsCloserOnSuccess()
    {
        Assignment assignment = NewAssignment("escort", 1, 100, 0);
        AssignmentOutcomeRelationshipChange outcome = Asset<AssignmentOutcomeRelationshipChange>("bond");
        outcome.RelationShipChange = Change("shared-hardship", 15);
        assignment.AssignmentOutcome = outcome;
        Character anna = Recruit("Anna"), bert = Recruit("Bert"), carl = Recruit("Carl"), dora = Recruit("Dora");
        Hub.SetInitialAssignments();
        // The group is set on the state directly, without the window, so no cost or group size is
        // checked.
        Assignment.AssignmentState state = Database.ActiveAssignments.Single();
        state.AssignedCharacters = new List<Character> { anna, bert, carl };
        state.Assigned = true;

        // On return, each pair of the three gains the 15 of the outcome. Dora, who stayed, gains
        // nothing.
        Hub.ProgressASingleDay();

        Assert.Equal(15, anna.GetRelationshipTo(bert).TotalValue);
        Assert.Equal(15, anna.GetRelationshipTo(carl).TotalValue);
        Assert.Equal(15, bert.GetRelationshipTo(carl).TotalValue);
        Assert.Equal(0, dora.GetRelationshipTo(anna).TotalValue);
        AssertNothingWentWrong();
    }
}

/// <summary>Events among the adventurers in the hub, drawn in the night and reported in the morning.</summary>
public class HubGuildEventTests : HubGuildWorld
{
    /// <summary>
    /// Chance 100, so the event happens whenever its conditions are met. It is added to the pool
    /// Hub.SetInitialHubsceneEvents draws from.
    /// </summary>
    CharacterEvent CharacterEvent(string id, params HubsceneEventOutcome[] outcomes)
    {
        CharacterEvent hubsceneEvent = Asset<CharacterEvent>(id);
        hubsceneEvent.Chance = 100;
        hubsceneEvent.Outcomes = outcomes.ToList();
        Database.MiscDatabase.AllHubsceneEvents.Add(hubsceneEvent);
        return hubsceneEvent;
    }

    static HubsceneEventMoodOutcome MoodOutcome(MoodChange mood)
    {
        HubsceneEventMoodOutcome outcome = ScriptableObject.CreateInstance<HubsceneEventMoodOutcome>();
        outcome.MoodChange = mood;
        return outcome;
    }

    [Fact]
    public void HubEventHappensOvernightAndIsReportedOnce()
    {
        // +10 for three days, giving 60 the morning after.
        CharacterEvent("song", MoodOutcome(Mood("inspired", 10, 3)));
        Character anna = Recruit("Anna");
        Hub.SetInitialHubsceneEvents();

        Hub.ProgressASingleDay();

        Assert.Equal(60, anna.GetMoodValue());
        HubsceneEventReport report = Assert.Single(Log.Reports<HubsceneEventReport>());
        Assert.Equal("song", report.GetHubsceneEvent().ID);
        Assert.Same(anna, (report.GetHubsceneEvent() as CharacterEvent).GetCharacter());
        // A non-repeatable event leaves the possible events after it happens, so the second day
        // brings no new report.
        Assert.Empty(Database.PossibleHubsceneEvents);

        Hub.ProgressASingleDay();
        Assert.Single(Log.Reports<HubsceneEventReport>());
        AssertNothingWentWrong();
    }

    [Fact]
    public void RepeatableHubEventRestsForItsCooldown()
    {
        CharacterEvent joke = CharacterEvent("joke", MoodOutcome(Mood("amused", 1, 1)));
        joke.Repeatable = true;
        joke.CooldownPeriod = 2;
        Recruit("Anna");
        Hub.SetInitialHubsceneEvents();

        List<int> reportsAfterEachDay = new List<int>();
        // Reports counted after each of four days.
        for (int day = 0; day < 4; day++)
        {
            Hub.ProgressASingleDay();
            reportsAfterEachDay.Add(Log.Reports<HubsceneEventReport>().Count);
        }

        // The cooldown counts down on the two days after the event; it may come again on the next.
        Assert.Equal(new[] { 1, 1, 1, 2 }, reportsAfterEachDay);
        Assert.Single(Database.PossibleHubsceneEvents);
        AssertNothingWentWrong();
    }

    [Fact]
    public void EachAdventurerTakesPartInOneEventANight()
    {
        // Two events and two adventurers. Which adventurer gets which is not fixed, so the test
        // checks the total: 50 + 50 + 10 + 5 = 115.
        CharacterEvent("song", MoodOutcome(Mood("inspired", 10, 3)));
        CharacterEvent("dance", MoodOutcome(Mood("merry", 5, 3)));
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        Hub.SetInitialHubsceneEvents();

        Hub.ProgressASingleDay();

        List<HubsceneEventReport> reports = Log.Reports<HubsceneEventReport>();
        Assert.Equal(2, reports.Count);
        Assert.Equal(new[] { anna, bert }.OrderBy(c => c.Name), reports.Select(r => (r.GetHubsceneEvent() as CharacterEvent).GetCharacter()).OrderBy(c => c.Name));
        Assert.Equal(115, anna.GetMoodValue() + bert.GetMoodValue());
        AssertNothingWentWrong();
    }

    [Fact]
    public void AdventurerWhoLeavesInTheNightIsGoneInTheMorning()
    {
        HubsceneEventSimpleOutcome left = ScriptableObject.CreateInstance<HubsceneEventSimpleOutcome>();
        left.SimpleOutcomeType = HubsceneEventSimpleOutcome.SimpleOutcomeTypes.LEFT;
        HubsceneEventForcedCharacterStateOutcome leaves = ScriptableObject.CreateInstance<HubsceneEventForcedCharacterStateOutcome>();
        leaves.CharacterState = Character.CharacterStates.LEFT;
        leaves.ForcedLength = -1;
        CharacterEvent departure = CharacterEvent("departure", left, leaves);
        // Only the unhappy leave.
        MoodRequirement unhappy = ScriptableObject.CreateInstance<MoodRequirement>();
        // Anna at 5 is despairing, while Bert at 50 is not.
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        anna.AddMoodChange(Mood("miserable", -45, -1));
        Hub.SetInitialHubsceneEvents();
        // Chance and requirement are set on the entry in PossibleHubsceneEvents, the object the
        // night draws from.
        Database.PossibleHubsceneEvents[0].Chance = 100;
        (Database.PossibleHubsceneEvents[0] as CharacterEvent).ObjectRequirement = new ObjectRequirements.ObjectRequirementStruct
        {
            Active = true,
            Requirements = new List<SingleRequirement> { Inspect(unhappy, "Moods", new List<Character.Moods> { Character.Moods.DESPAIR }) },
        };

        Hub.ProgressASingleDay();

        // Anna leaves overnight and is gone from the guild by morning. Bert stays.
        Assert.Equal(Character.CharacterStates.LEFT, anna.GetCurrentCharacterState());
        Assert.Equal(new[] { bert }, Database.GetRecruitedCharacters());
        Assert.Equal("departure", Assert.Single(Log.Reports<HubsceneEventReport>()).GetHubsceneEvent().ID);
        AssertNothingWentWrong();
    }

    [Fact]
    public void PartyEventThatGrantsATraitGivesItToEveryMember()
    {
        HubsceneEventTraitOutcome gain = ScriptableObject.CreateInstance<HubsceneEventTraitOutcome>();
        gain.Trait = Asset<Trait>("brave");
        // The trait is also listed in the characters database.
        Database.CharactersDB.AllTraits.Add(gain.Trait);
        AdventurerPartyEvent feat = Asset<AdventurerPartyEvent>("feat");
        feat.Chance = 100;
        feat.Outcomes = new List<HubsceneEventOutcome> { gain };
        Database.MiscDatabase.AllHubsceneEvents.Add(feat);
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        AdventurerParty party = NewParty("Wolves");
        Hub.AddParty(party);
        party.AddMember(anna);
        party.AddMember(bert);
        Hub.SetInitialHubsceneEvents();

        Hub.ProgressASingleDay();

        // One party event, and each member gains the trait.
        Assert.Equal("feat", Assert.Single(Log.Reports<HubsceneEventReport>()).GetHubsceneEvent().ID);
        Assert.NotNull(anna.GetTrait("brave"));
        Assert.NotNull(bert.GetTrait("brave"));
        AssertNothingWentWrong();
    }
}

/// <summary>A quest taken from the board comes to an end: rewards, mood, reputation, days.</summary>
public class HubGuildQuestTests : HubGuildWorld
{
    readonly ItemMaterial m_Herbs;
    readonly BaseItem m_Gold;

    public HubGuildQuestTests()
    {
        m_Herbs = Asset<ItemMaterial>("herbs");
        m_Gold = Asset<ItemMaterial>("6b6e6f54-99b6-4f02-a460-4c020cd222a2");
        SetItemDatabase(m_Herbs, m_Gold);
        // Quest outcome moods of ±10 for five days, 10 reputation per step of difficulty, and the
        // ID of the tutorial quest.
        Table.MoodLossQuestSuccessful = Mood("triumph", 10, 5);
        Table.MoodLossQuestFailure = Mood("defeat", -10, 5);
        Table.ReputationGainPerQuestDifficulty = 10;
        Table.QuestTutorialID = "tutorial";
        RelationshipManager.QuestSuccess = Change("quest-success", 10);
        RelationshipManager.QuestFailed = Change("quest-failed", -10);
    }

    static ItemStack Stack(BaseItem item, int amount)
    {
        ItemStack stack = ScriptableObject.CreateInstance<ItemStack>();
        stack.BaseItem = item;
        stack.Amount = amount;
        return stack;
    }

    /// <summary>
    /// Each quest rewards 100 of m_Gold and 2 herbs at difficulty 1, and is added to the available
    /// quests.
    /// </summary>
    SpecialQuest Quest(string id)
    {
        SpecialQuest quest = Asset<SpecialQuest>(id);
        quest.Difficulty = 1;
        quest.Rewards.Add(Stack(m_Gold, 100));
        quest.Rewards.Add(Stack(m_Herbs, 2));
        Database.CurrentAvailableQuests.Add(quest);
        return quest;
    }

    /// <summary>
    /// The inventory the party carries home, with the given number of herbs.
    /// </summary>
    Inventory Carried(int herbs)
    {
        Inventory inventory = Asset<Inventory>("party-inventory");
        inventory.Items.Add(Stack(m_Herbs, herbs));
        return inventory;
    }

    [Fact]
    public void SuccessfulQuestPaysTheRewardsAndTheDaysPass()
    {
        Character anna = Recruit("Anna"), bert = Recruit("Bert"), carl = Recruit("Carl");
        anna.IncreaseInjuries(0.3f);
        carl.IncreaseInjuries(0.3f);
        AdventurerParty party = NewParty("Wolves");
        Hub.AddParty(party);
        Database.AdventurerParty = party;
        SpecialQuest quest = Quest("bandits");

        // Success after three days, with Anna and Bert in the group and one herb carried home.
        Hub.CompleteQuest(quest, true, 3, new List<Character> { anna, bert }, Carried(1));

        // The success test expects the reward as 100 gold, and 2 + 1 = 3 herbs in the guild.
        Assert.Equal(100, Database.Gold);
        Assert.Equal(3, Hub.GetItemAmount(m_Herbs));
        Assert.Equal(1, Database.CompletedQuests);
        Assert.Equal(1, Database.CompletedQuestsSuccess);
        Assert.True(Database.FirstQuestCompleted);
        // (difficulty 1 + 1) * 10
        Assert.Equal(20, Database.Reputation);
        Assert.Equal(100, party.GoldsEarned);
        Assert.Equal(5f, party.PartyExperienceSynergy);
        // Starting from day 0, the three days on the quest make it day 3.
        Assert.Equal(3, Database.CurrentDay);
        // Anna gains the triumph mood and +10 with Bert. Carl, who stayed, keeps 50.
        Assert.Equal(60, anna.GetMoodValue());
        Assert.Equal(50, carl.GetMoodValue());
        Assert.Equal(10, anna.GetRelationshipTo(bert).TotalValue);
        // Those back from the quest do not rest on the day they return.
        Assert.Equal(0.3f, anna.GetInjuryValue(), 3);
        Assert.True(carl.GetInjuryValue() < 0.3f);
        AssertNothingWentWrong();
    }

    [Fact]
    public void FailedQuestKeepsOnlyWhatWasCarriedAndTheBlameFalls()
    {
        RelationshipEvent blame = Asset<RelationshipEvent>("blame");
        blame.Chance = 100;
        HubsceneEventRelationshipChangeOutcome grudge = ScriptableObject.CreateInstance<HubsceneEventRelationshipChangeOutcome>();
        grudge.RelationShipChange = Change("grudge", -20);
        blame.Outcomes = new List<HubsceneEventOutcome> { grudge };
        HubsceneEventManager.FailureBlameEvent = blame;
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        SpecialQuest quest = Quest("bandits");

        // Failure: no rewards, while the herb carried home is kept.
        Hub.CompleteQuest(quest, false, 1, new List<Character> { anna, bert }, Carried(1));

        Assert.Equal(0, Database.Gold);
        Assert.Equal(1, Hub.GetItemAmount(m_Herbs));
        Assert.Equal(1, Database.CompletedQuests);
        Assert.Equal(0, Database.CompletedQuestsSuccess);
        Assert.Equal(0, Database.Reputation);
        // Anna takes the defeat mood, 50 - 10. The blame event adds -20 to the quest failure's
        // -10.
        Assert.Equal(40, anna.GetMoodValue());
        Assert.Equal("blame", Assert.Single(Log.Reports<HubsceneEventReport>()).GetHubsceneEvent().ID);
        Assert.Equal(-20 - 10, anna.GetRelationshipTo(bert).TotalValue);
        AssertNothingWentWrong();
    }

    [Fact]
    public void TheTutorialQuestGivesNoReputationAndDoesNotCountAsTheFirst()
    {
        Character anna = Recruit("Anna");
        // The ID matches Table.QuestTutorialID, so success brings no reputation and the quest does
        // not count as the first.
        SpecialQuest tutorial = Quest("tutorial");

        Hub.CompleteQuest(tutorial, true, 1, new List<Character> { anna }, Carried(0));

        Assert.Equal(0, Database.Reputation);
        Assert.False(Database.FirstQuestCompleted);
        AssertNothingWentWrong();
    }
}

/// <summary>Parties: founding, members, disbanding, teamwork training.</summary>
public class HubGuildPartyTests : HubGuildWorld
{
    [Fact]
    public void FoundedPartyTakesMembersEachInTheirOwnPlace()
    {
        Character anna = Recruit("Anna"), bert = Recruit("Bert"), carl = Recruit("Carl");
        AdventurerParty wolves = NewParty("Wolves");

        // The party management window hands the new party to the hub, the party overview adds
        // the members.
        Hub.AddParty(wolves);
        wolves.AddMember(anna);
        wolves.AddMember(bert);
        wolves.SetLeader(anna);

        Assert.Equal(new[] { wolves }, Database.AdventurerParties);
        Assert.Equal(new[] { anna, bert }, wolves.Members);
        Assert.Same(wolves, anna.Party);
        // Each member holds one position, and no two share it.
        Vector2Int annaPlace = anna.PositionDatas.Single().Position, bertPlace = bert.PositionDatas.Single().Position;
        Assert.NotEqual(annaPlace, bertPlace);

        // Joining another party leaves the first; a leader who leaves is no longer its leader.
        AdventurerParty bears = NewParty("Bears");
        Hub.AddParty(bears);
        // Joining the Bears removes Anna from the Wolves and ends her leadership there. Carl,
        // never added, has no party.
        bears.AddMember(anna);
        Assert.Equal(new[] { bert }, wolves.Members);
        Assert.Null(wolves.Leader);
        Assert.Same(bears, anna.Party);
        Assert.Null(carl.Party);
    }

    [Fact]
    public void DisbandedPartyReleasesItsMembersAndDropsItsTraining()
    {
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        AdventurerParty wolves = NewParty("Wolves"), bears = NewParty("Bears");
        Hub.AddParty(wolves);
        Hub.AddParty(bears);
        wolves.AddMember(anna);
        wolves.AddMember(bert);
        // One training for each party.
        Database.PartyTrainings.Add(new Database.PartyTraining(wolves, 2, Asset<SimplePassiveSkill>("shield-wall"), 0));
        Database.PartyTrainings.Add(new Database.PartyTraining(bears, 2, Asset<SimplePassiveSkill>("volley"), 0));

        // Removing the Wolves empties the party, clears its members' party and drops only its
        // training.
        Hub.RemoveParty(wolves);

        Assert.Equal(new[] { bears }, Database.AdventurerParties);
        Assert.Empty(wolves.Members);
        Assert.Null(anna.Party);
        Assert.Null(bert.Party);
        Assert.Same(bears, Assert.Single(Database.PartyTrainings).AdventurerParty);
    }

    [Fact]
    public void TeamworkTrainingTeachesTheSkillWhenItsDaysAreOver()
    {
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        AdventurerParty wolves = NewParty("Wolves");
        Hub.AddParty(wolves);
        wolves.AddMember(anna);
        wolves.AddMember(bert);
        SimplePassiveSkill shieldWall = Asset<SimplePassiveSkill>("shield-wall");
        Inspect(shieldWall, "SkillIcon", NewSprite());
        // Two days of training with 1 as its last argument. The test reads TeamworkSkills[1].
        Database.PartyTrainings.Add(new Database.PartyTraining(wolves, 2, shieldWall, 1));
        // The finishing event is not among the log's default types, so it is added here.
        EventManager.addListener(Log, Event.EventTypes.PARTY_TRAINING_FINISEHD);

        Hub.ProgressASingleDay();
        Assert.Null(wolves.TeamworkSkills[1]);
        Hub.ProgressASingleDay();

        // After two days the slot holds a skill with the same ID but a different object, the
        // training is gone, and the event carries the party's name.
        Assert.Equal("shield-wall", wolves.TeamworkSkills[1].ID);
        Assert.NotSame(shieldWall, wolves.TeamworkSkills[1]);
        Assert.Empty(Database.PartyTrainings);
        Assert.Equal("Wolves", Log.Raised.Single(r => r.Type == Event.EventTypes.PARTY_TRAINING_FINISEHD).Infos[0].infoObjectString);
        AssertNothingWentWrong();
    }

    [Fact]
    public void LosingMembersCostsTheSynergyTheyBuiltTogether()
    {
        Character anna = Recruit("Anna"), bert = Recruit("Bert"), carl = Recruit("Carl");
        AdventurerParty wolves = NewParty("Wolves");
        wolves.AddMember(anna);
        wolves.AddMember(bert);
        wolves.AddMember(carl);
        // Adding 100 with three members leaves 40. Each member removed takes 20 of it, and at 0 it
        // stays 0.
        wolves.ChangePartyExperienceSynergy(100);
        Assert.Equal(40f, wolves.PartyExperienceSynergy);

        wolves.RemoveMember(anna);
        Assert.Equal(20f, wolves.PartyExperienceSynergy);
        wolves.RemoveMember(bert);
        Assert.Equal(0f, wolves.PartyExperienceSynergy);
        wolves.RemoveMember(carl);
        Assert.Equal(0f, wolves.PartyExperienceSynergy);
        Assert.Empty(wolves.Members);
    }
}

/// <summary>The training ground: learning skills and retraining to another class.</summary>
public class HubGuildTrainingTests : HubGuildWorld
{
    [Fact]
    public void SkillCanBeLearnedOnlyWithAFreeSkillPointAndEnoughGold()
    {
        Character anna = Recruit("Anna");
        SimplePassiveSkill parry = Asset<SimplePassiveSkill>("parry");
        // The test expects an UNCOMMON skill to cost 300.
        parry.Tier = UtilityClass.Tiers.UNCOMMON;
        SkillUIGroupLearn learn = Scene.Make<SkillUIGroupLearn>("SkillToLearn", null, typeof(SkillLineUI), typeof(ControllerSelectable));
        Inspect(learn, "BaseSkill", parry);
        TrainingsGroundTeachSkillUI teachSkill = Scene.Make<TrainingsGroundTeachSkillUI>("TeachSkill");

        Database.Gold = 1000;
        // With no skill point, Learn is disabled even with 1000 gold. InitSkill works out the
        // state again on every call.
        learn.InitSkill(anna, Hub, Hub.TextManager, teachSkill);
        Assert.Equal("300", learn.CostText.text);
        Assert.False(learn.LearnButton.interactable);

        // With a skill point, 299 gold is still too little, while exactly 300 enables Learn.
        anna.AddSkillPoint();
        Database.Gold = 299;
        learn.InitSkill(anna, Hub, Hub.TextManager, teachSkill);
        Assert.False(learn.LearnButton.interactable);

        Database.Gold = 300;
        learn.InitSkill(anna, Hub, Hub.TextManager, teachSkill);
        Assert.True(learn.LearnButton.interactable);
    }

    [Fact]
    public void RetrainingChangesTheClassWhenItsDaysAreOver()
    {
        CharacterClass knight = Asset<CharacterClass>("knight");
        knight.WeaponType = BaseWeapon.WeaponTypes.FISTS;
        Character anna = Recruit("Anna"), bert = Recruit("Bert");
        // The log is added for this event, which it does not hear by default.
        EventManager.addListener(Log, Event.EventTypes.CHARACTER_FINISHED_CLASSCHANGE);
        // As the class teaching window leaves them: retraining, with a training of two days.
        foreach (Character character in new[] { anna, bert })
        {
            character.SetCharacterState(Character.CharacterStates.RETRAINING, -1);
            Database.ClassTrainings.Add(new Database.ClassTraining(character, 2, knight));
        }

        // After one day both still train, with one day left.
        Hub.ProgressASingleDay();
        Assert.Same(Fighter, anna.CharacterClass);
        Assert.Equal(1, anna.CurrentClassTraining.Duration);
        // Back from a quest, an adventurer does not train that day.
        Hub.ProgressDays(1, new List<Character> { bert }, true);

        // Anna finishes and becomes a knight, and the finishing event names her. Bert, back from a
        // quest, did not train that day, so his training remains.
        Assert.Same(knight, anna.CharacterClass);
        Assert.Equal(Character.CharacterStates.NORMAL, anna.GetCurrentCharacterState());
        Assert.Null(anna.CurrentClassTraining);
        Assert.Same(Fighter, bert.CharacterClass);
        Assert.Same(bert, Assert.Single(Database.ClassTrainings).Character);
        Assert.Same(anna, Log.Raised.Single(r => r.Type == Event.EventTypes.CHARACTER_FINISHED_CLASSCHANGE).Infos[0].infoObject);
        AssertNothingWentWrong();
    }
}
