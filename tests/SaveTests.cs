/*
 * Builds a game world that holds the objects used for saving and loading, then drives real saves,
 * loads, slot windows and option menus through it with xUnit, and checks the files on disk and the
 * restored state. SaveWorldTest's constructor wires the shared objects in a fixed order and sends
 * console output into Log, which Dispose hands back. Its helpers make adventurers from save
 * records, read save files with BinaryFormatter, and step a started load until the player has
 * continued past the loading screen. Each scene load gets a SceneInitStandIn, which reports its
 * init done at once. The three test classes derive from SaveWorldTest, and xUnit makes a new
 * instance for each test, so the constructor runs again for every test and each starts as a hub
 * session whose play clock begins at construction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The objects a running game keeps across scenes for saving and loading, made as the scenes hold
/// them (inactive, fields set, then activated): the GlobalVariableTable asset, the sound manager,
/// the text manager, the global Database with its sub-databases, the controller input manager and
/// the GlobalSceneManager with its SaveSystem and loading screen. The content is one material item
/// and one class with its looks; adventurers are built from save records.
/// </summary>
public abstract class SaveWorldTest : WorldTest
{
    /// <summary>
    /// Registered as a resource under its type name in the constructor, so game code that loads it
    /// by that name gets this instance; tests change its starting values before they start a game.
    /// </summary>
    protected readonly GlobalVariableTable Table;
    protected readonly Database Db;
    protected readonly GlobalSceneManager Gsm;
    protected readonly SaveSystem Saves;
    protected readonly TextManager Texts;
    protected readonly GlobalSoundManager Sound;
    /// <summary>
    /// The only item in the item database, stackable to 99; saves and loads of the guild inventory
    /// use it.
    /// </summary>
    protected readonly ItemMaterial Herb;
    /// <summary>
    /// The only character class in the characters database; adventurer records name it by its ID,
    /// and a load is expected to give back this same instance.
    /// </summary>
    protected readonly CharacterClass Knight;
    /// <summary>What the game wrote to the log (the stand-in's Debug writes to standard output).</summary>
    protected readonly StringWriter Log = new StringWriter();
    /// <summary>
    /// The writer in use before the constructor redirects the console, kept so Dispose can put it
    /// back.
    /// </summary>
    readonly TextWriter m_Console = Console.Out;

    protected SaveWorldTest()
    {
        // The redirect comes first, so anything logged while the objects below wake up is also
        // collected in Log.
        Console.SetOut(Log);
        Table = ScriptableObject.CreateInstance<GlobalVariableTable>();
        // The skin colour ID "skin" is the one Adventurer writes into its records, so a loaded
        // adventurer can find its colour here.
        Table.BasicCharacter = ScriptableObject.CreateInstance<Character>();
        Table.PossibleSkinColors.Add(new Character.SkinColorStruct { ID = "skin" });
        Player.RegisterResource(nameof(GlobalVariableTable), Table);

        Sound = SoundManager();
        Texts = new GameObject("TextManager").AddComponent<TextManager>();

        // Each asset gets a fixed ID, and save records refer to assets only by these IDs, so the
        // IDs written in Adventurer must match them exactly.
        Herb = Asset<ItemMaterial>("herb");
        Herb.MaxStackInventory = 99;
        Knight = Asset<CharacterClass>("knight");
        CharactersDB characters = ScriptableObject.CreateInstance<CharactersDB>();
        characters.AllCharacterClasses.Add(Knight);
        characters.AllFaces.Add(Asset<Face>("face"));
        characters.AllPersonalities.Add(Asset<Personality>("calm"));
        HairDatabase hair = ScriptableObject.CreateInstance<HairDatabase>();
        hair.AllHairs.Add(Asset<Hair>("short"));
        hair.AllBeards.Add(Asset<Beard>("none"));
        ItemDatabase items = ScriptableObject.CreateInstance<ItemDatabase>();
        items.AllItems.Add(Herb);

        // The object is created inactive so every reference below is set before its components
        // wake; Unity runs Awake and OnEnable only when the object is activated at the end of this
        // block.
        GameObject database = Inactive("GlobalDataBase");
        Db = database.AddComponent<Database>();
        Db.SteamAchievementManager = database.AddComponent<SteamAchievementManager>();
        Db.CharactersDB = characters;
        Db.HairDB = hair;
        Db.ItemDB = items;
        // Every sub-database is assigned, even the empty ones, so nothing on the Database is left
        // unset when it wakes.
        Db.BattleNPCDatabase = ScriptableObject.CreateInstance<BattleNPCDatabase>();
        Db.SkillsDB = ScriptableObject.CreateInstance<SkillsDatabase>();
        Db.MiscDatabase = ScriptableObject.CreateInstance<MiscDatabase>();
        Db.QuestsDatabase = ScriptableObject.CreateInstance<QuestsDatabase>();
        Db.QuestInventory = Asset<Inventory>("questbag");
        // Activation comes last, after every field above is set.
        database.SetActive(true);

        ControllerInputManager input = new GameObject("ControllerInputManager").AddComponent<ControllerInputManager>();

        // Built the same way as the database: inactive while the scene manager, save system and
        // loading screen are wired, then activated once.
        GameObject scenes = Inactive("GlobalSceneManager");
        Gsm = scenes.AddComponent<GlobalSceneManager>();
        Saves = scenes.AddComponent<SaveSystem>();
        // The scene manager and the save system point at each other, and both links exist before
        // the object wakes.
        Saves.GlobalSceneManager = Gsm;
        Gsm.SaveSystem = Saves;
        Gsm.Database = Db;
        Gsm.ControllerInputManager = input;
        Gsm.ControllerInputWindow = Window(scenes, input);
        Gsm.BlackImage = Child<CanvasGroup>("BlackImage", scenes);
        Gsm.LoadingImage = Child<Image>("LoadingImage", scenes);
        Gsm.TriviaText = Child<TextMeshProUGUI>("TriviaText", scenes);
        // One entry in the list of loading screens, beside the LoadingScreen component set up
        // below.
        Gsm.LoadingScreens.Add(ScriptableObject.CreateInstance<CustomLoadingScreen>());
        LoadingScreen screen = Child<LoadingScreen>("LoadingScreen", scenes);
        // Deactivated before its fields are filled, so it stays inactive when its parent is
        // activated below.
        screen.gameObject.SetActive(false);
        screen.RectTransform = screen.gameObject.AddComponent<RectTransform>();
        screen.GlobalSceneManager = Gsm;
        screen.LoadingImage = Child<Image>("Image", screen.gameObject);
        screen.ProgressBar = Child<Image>("ProgressBar", screen.gameObject);
        screen.LoadingText = Child<TextMeshProUGUI>("Text", screen.gameObject);
        Gsm.LoadingScreen = screen;
        scenes.SetActive(true);

        // Each scene load now creates a new object named InitSceneManager with a SceneInitStandIn,
        // so the load reaches its end without any real scene set-up.
        Player.SceneLoading = scene => new GameObject("InitSceneManager").AddComponent<SceneInitStandIn>();

        // A session in the hub, as after a scene load.
        Gsm.CurrentScene = GlobalSceneManager.CITY_HUB_SCENE;
        // Play time is counted from this stamp; a test that needs a session of known length moves
        // it back.
        Gsm.LastTimeStamp = DateTime.Now;
    }

    public override void Dispose()
    {
        // The console goes back to its first writer before the base cleanup runs, so output after
        // the test is no longer collected.
        Console.SetOut(m_Console);
        // Clears the scene-load hook set in the constructor, so no later world keeps it.
        Player.SceneLoading = null;
        base.Dispose();
    }

    /// <summary>A new inactive object, under the parent when one is given.</summary>
    protected static GameObject Inactive(string name, GameObject parent = null)
    {
        GameObject go = new GameObject(name);
        // Deactivated at once, so components added by the caller do not wake until the caller
        // activates the object.
        go.SetActive(false);
        if (parent != null)
        {
            // With worldPositionStays set to false, the object keeps its local transform as made
            // instead of having it recomputed against the parent.
            go.transform.SetParent(parent.transform, false);
        }
        return go;
    }

    /// <summary>
    /// Casts the component the non-generic overload adds; the type argument must be a Component
    /// type, as the constraint requires.
    /// </summary>
    protected static T Child<T>(string name, GameObject parent) where T : Component => (T)Child(typeof(T), name, parent);

    protected static Component Child(Type type, string name, GameObject parent)
    {
        // Unlike Inactive, the child object is left active, but under an inactive parent its
        // components still wait until the parent is activated.
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent(type);
    }

    protected static ControllerInputWindow Window(GameObject parent, ControllerInputManager input)
    {
        // Every input window made here is tied to the one controller input manager the caller
        // passes in.
        ControllerInputWindow window = Child<ControllerInputWindow>("InputWindow", parent);
        window.ControllerInputManager = input;
        return window;
    }

    /// <summary>The sound manager as the first scene holds it, with its music source.</summary>
    protected static GlobalSoundManager SoundManager()
    {
        // Inactive while the music AudioSource is assigned, so the manager wakes with its source
        // already set.
        GameObject sound = Inactive("GlobalSoundManager");
        GlobalSoundManager soundManager = sound.AddComponent<GlobalSoundManager>();
        soundManager.BGMAudioSource = sound.AddComponent<AudioSource>();
        sound.SetActive(true);
        return soundManager;
    }

    protected static T Asset<T>(string id) where T : BaseScriptableObject
    {
        // A fresh instance with only its ID set; lookups in the databases find it by this ID.
        T asset = ScriptableObject.CreateInstance<T>();
        asset.ID = id;
        return asset;
    }

    /// <summary>An adventurer made from its save record, as the game makes the recruits it loads.</summary>
    protected Character Adventurer(string id, string name, int level)
    {
        // Every ID in the record matches an asset made in the constructor: class "knight", face
        // "face", hair "short", beard "none", skin "skin" and personality "calm". The two colour
        // arrays hold four floats each, and Position holds two zeros.
        SaveDataCharacter record = new SaveDataCharacter
        {
            ID = id, Name = name, Level = level, Strength = 12, CharacterClass = Knight.ID,
            Face = "face", Hair = "short", Beard = "none", SkinColor = "skin", PersonalityID = "calm",
            Position = new int[2], EyeColor = new float[] { 0, 0, 1, 1 }, HairColor = new float[] { 1, 1, 0, 1 },
            BaseMood = new MoodChange.SaveDataMoodChange { ID = "base" },
        };
        // Goes through the same two-stage load as a character read from a save.
        return Load(record);
    }

    /// <summary>A character made from its save record and given its references, as a load does.</summary>
    protected Character Load(SaveDataCharacter record)
    {
        // Loading is two steps in this order: GetLoadedData builds the character from the record,
        // then LoadReferences is given the record and the database. The as cast yields null if the
        // record loads to another type, and the next line would then throw.
        Character character = record.GetLoadedData(Db) as Character;
        character.LoadReferences(record, Db);
        return character;
    }

    /// <summary>
    /// Every slot is a file named after the save with a .save extension in the persistent data
    /// folder; slot names are used as they are, spaces included.
    /// </summary>
    protected string SavePath(string name) => Application.persistentDataPath + "/" + name + ".save";

    protected static SaveData ReadSave(string path)
    {
        using FileStream file = File.OpenRead(path);
        // A file that does not hold serialized data makes Deserialize throw; serialized data of
        // another type gives null through the as cast.
        return new BinaryFormatter().Deserialize(file) as SaveData;
    }

    /// <summary>
    /// Runs the game's load of a save until the loaded scene is up, then continues from the loading
    /// screen as the player does with a button press.
    /// </summary>
    protected void LoadAndWait(SaveData saveData)
    {
        // LoadSave only starts the load; the steps that carry it out are run by WaitForLoad.
        Gsm.LoadSave(saveData);
        WaitForLoad();
    }

    /// <summary>Steps through a load the game has started, then continues from the loading screen.</summary>
    protected void WaitForLoad()
    {
        // Steps at most 400 times. The result of StepUntil is not checked here; the asserts after
        // it report a load that never finished, with the collected log in their messages.
        Player.StepUntil(() => Gsm.LoadingState == GlobalSceneManager.LoadingStates.LOADING_DONE, 400);
        // LoadingSave still set after the steps means the load stopped partway; the log text in
        // the message shows why.
        Assert.False(Gsm.LoadingSave, "the save did not load: " + Log);
        Assert.Equal(GlobalSceneManager.LoadingStates.LOADING_DONE, Gsm.LoadingState);
        // The scene the loaded save named as next must now be the active scene.
        Assert.True(Gsm.NextScene == UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, Log.ToString());
        // Once loading is done, the loading screen waits for this button press before the game
        // goes on.
        Gsm.OnSouthButton();
        // One step lets the press take effect, after which no load may be in progress.
        Player.Step();
        Assert.Equal(GlobalSceneManager.LoadingStates.NO_LOADING, Gsm.LoadingState);
    }

    /// <summary>Clears the run state the way a fresh start of the game holds it, so a load has to bring it all back.</summary>
    protected void ForgetRun()
    {
        // Every area a save restores is reset: gold, day and guild master name, both the character
        // list and the recruited characters, the inventory together with its per-ID amounts, and
        // both recipe lists. Any of these values seen after a load therefore came from the save.
        Db.Gold = 0;
        Db.CurrentDay = 0;
        Db.GuildMasterName = null;
        Db.AllCharacters.Clear();
        Db.SetCharacters(new List<Character>());
        Db.GuildInventory.Clear();
        Db.GuildInventoryAmount.Clear();
        Db.UnlockedAlchemistRecipes.Clear();
        Db.UnlockedBlacksmithRecipes.Clear();
    }
}

/// <summary>
/// Stands in for the init manager of the scene a save loads into (hub or quest map), whose own set-up
/// is not part of saving and loading: it reports its init done, as every scene's manager does.
/// </summary>
public class SceneInitStandIn : InitSceneManager
{
    /// <summary>
    /// Has no assets to load, so a scene load that calls this finishes at once.
    /// </summary>
    public override void LoadAssetsForScene(GlobalSceneManager globalSceneManager) { }

    public override System.Collections.IEnumerator InitScene(GlobalSceneManager globalSceneManager, GlobalSoundManager globalSoundManager)
    {
        // The report comes before the only yield, so it happens on the coroutine's first step.
        globalSceneManager.OnInitDone();
        yield return null;
    }

    public override void UnloadScene() { }
    public override void PlayIntro(GlobalSceneManager globalSceneManager, GlobalSoundManager globalSoundManager) { }
    public override void OnFeedbackFormOpened() { }
    public override void OnFeedbackFormClosed() { }
    public override void OnLoadNextScene() { }
}

/// <summary>Saving a run into a file and loading it back: the save system and the Database's save data.</summary>
public class SaveGameTests : SaveWorldTest
{
    /// <summary>
    /// Puts a value into every area a save covers: guild master name, gold, day, reputation, five
    /// herbs in the guild inventory, two recruits at levels 3 and 5, and one recipe in each
    /// crafting list.
    /// </summary>
    void SetUpRun()
    {
        Db.GuildMasterName = "Edda";
        Db.Gold = 1234;
        Db.CurrentDay = 17;
        Db.Reputation = 40;
        Db.AddGuildItem(Herb, 5);
        Db.RecruitCharacter(Adventurer("c1", "Brann", 3));
        Db.RecruitCharacter(Adventurer("c2", "Sefa", 5));
        Db.UnlockedBlacksmithRecipes.Add("steel sword");
        Db.UnlockedAlchemistRecipes.Add("elixir");
    }

    [Fact]
    public void SavingWritesTheRunIntoTheNamedSlot()
    {
        SetUpRun();

        // The session is in the hub, set by the constructor, so the file records the hub as its
        // scene.
        Gsm.SaveGame("slot one");

        SaveData onDisk = ReadSave(SavePath("slot one"));
        Assert.Equal("slot one", onDisk.SaveName);
        Assert.Equal(GlobalSceneManager.CITY_HUB_SCENE, onDisk.CurrentScene);
        Assert.Equal(17, onDisk.Days);
        Assert.Equal(1234, onDisk.SaveDataHubScene.Gold);
        Assert.Equal("Edda", onDisk.SaveDataGeneral.GuildMasterName);
        // The game version is written into the general save data, so a load can tell how old a
        // save is.
        Assert.Equal(Application.version, onDisk.SaveDataGeneral.Version);
        // No .temp file for the slot may be left beside it after the save.
        Assert.False(File.Exists(Application.persistentDataPath + "/slot one.temp"));
    }

    [Fact]
    public void LoadingASaveBringsBackGoldDayAdventurersInventoryAndRecipes()
    {
        SetUpRun();
        Gsm.SaveGame("slot one");
        ForgetRun();

        // The list read back from disk must hold exactly one save, because Single throws
        // otherwise; the test loads that listed record, not one it kept in memory.
        SaveData listed = Saves.LoadSaveList().Single();
        LoadAndWait(listed);

        Assert.Equal("Edda", Db.GuildMasterName);
        Assert.Equal(1234, Db.Gold);
        Assert.Equal(17, Db.CurrentDay);
        Assert.Equal(40, Db.Reputation);
        // The recruits come back in the order they were recruited, with their names and levels.
        Assert.Equal(new[] { "Brann", "Sefa" }, Db.GetRecruitedCharacters().Select(c => c.Name));
        Assert.Equal(new[] { 3, 5 }, Db.GetRecruitedCharacters().Select(c => c.GetLevel()));
        // Not a copy: the class named in the record is resolved to the database's own asset.
        Assert.Same(Knight, Db.GetRecruitedCharacters()[0].CharacterClass);
        ItemStack herbs = Assert.Single(Db.GuildInventory);
        Assert.Equal("herb", herbs.BaseItem.ID);
        Assert.Equal(5, herbs.Amount);
        // The per-ID amount map is restored along with the stack itself.
        Assert.Equal(5, Db.GuildInventoryAmount["herb"]);
        Assert.Equal(new[] { "steel sword" }, Db.UnlockedBlacksmithRecipes);
        Assert.Equal(new[] { "elixir" }, Db.UnlockedAlchemistRecipes);
        // The load lands in the hub scene the save was made in.
        Assert.Equal(GlobalSceneManager.CITY_HUB_SCENE, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void StartingANewGameWritesItsFirstSaveAndLoadsIntoTheTutorial()
    {
        // Starting values come from the table, so they are set before the new game begins.
        Table.StartingGold = 500;
        Table.StartingPartyLimit = 2;
        Table.NormalDifficultyTemplate.DifficultySetting.EnemyHealthModifier = 1.5f;
        // Custom settings with a different enemy health modifier; with a preset difficulty chosen,
        // the test expects them to be ignored.
        Database.DifficultySettings chosen = new Database.DifficultySettings { EnemyHealthModifier = 3f };

        Gsm.StartNewGame("hero", false, false, Database.Difficulties.NORMAL, chosen);
        // The return value of StepUntil is asserted here, so a new game that never finishes
        // loading fails at this line.
        Assert.True(Player.StepUntil(() => Gsm.LoadingState == GlobalSceneManager.LoadingStates.LOADING_DONE, 400));

        // A new game writes its first save under the hero name it was given, before the tutorial
        // is played.
        SaveData onDisk = ReadSave(SavePath("hero"));
        Assert.Equal(GlobalSceneManager.INTRO_SCENE, onDisk.CurrentScene);
        // The starting gold of 500 from the table is in both the file and the running database.
        Assert.Equal(500, onDisk.SaveDataHubScene.Gold);
        Assert.Equal(500, Db.Gold);
        Assert.Equal(2, Db.PartyLimit);
        // The test expects a maximum party size of 4 alongside the party limit of 2 taken from the
        // table.
        Assert.Equal(4, Db.MaxPartySize);
        Assert.Equal("????", Db.GuildMasterName);
        // A preset difficulty takes the current template, not the settings passed in.
        Assert.Equal(1.5f, Db.CurrentDifficultySetting.EnemyHealthModifier);
        // A save made in the intro goes to the quest map when the tutorial is played.
        Assert.Equal(GlobalSceneManager.QUEST_MAP_SCENE, Gsm.NextScene);
    }

    [Fact]
    public void DeletingASlotThatIsGoneLogsAnErrorAndLeavesTheOthers()
    {
        // A real slot exists, so the test can show that a failed delete leaves it in place.
        Gsm.SaveGame("kept");

        Gsm.DeleteSave("ghost");

        // The failure appears only as logged text, which the console redirect made readable here.
        Assert.Contains("Error: Save file not found", Log.ToString());
        Assert.True(File.Exists(SavePath("kept")));
    }

    [Fact]
    public void LoadingANormalSaveContinuesInTheNextAutosaveSlot()
    {
        Db.Gold = 100;
        Gsm.SaveGame("my run");
        // Loads the named save, which makes the session continue from it.
        LoadAndWait(Saves.LoadSaveList().Single());
        Db.Gold = 250;

        // Called without a name, the save goes to an autosave slot.
        Gsm.SaveGame();

        Assert.Equal("autosave", Gsm.CurrentSaveName);
        Assert.Equal(250, ReadSave(SavePath("autosave")).SaveDataHubScene.Gold);
        // The named slot keeps its 100 gold; the session's 250 went only into the autosave.
        Assert.Equal(100, ReadSave(SavePath("my run")).SaveDataHubScene.Gold);
    }

    [Fact]
    public void LoadingAnIronManSaveKeepsSavingIntoIt()
    {
        // Iron man is set before the first save, so it is stored in the save and comes back on
        // load.
        Db.IronMan = true;
        Db.Gold = 100;
        Gsm.SaveGame("hardcore");
        LoadAndWait(Saves.LoadSaveList().Single());
        Db.Gold = 250;

        // With iron man, an unnamed save writes back into the loaded slot instead of an autosave.
        Gsm.SaveGame();

        Assert.Equal(250, ReadSave(SavePath("hardcore")).SaveDataHubScene.Gold);
        // No autosave file was made: the one slot on disk is the iron man save.
        Assert.Equal(new[] { "hardcore" }, Saves.LoadSaveList().Select(save => save.SaveName));
    }

    [Fact]
    public void AutosavesRotateThroughTheSlotsOverwritingTheOldest()
    {
        // Three autosave slots, so the fourth save has to reuse one of them.
        Db.AutoSaveSlots = 3;
        for (int i = 1; i <= 3; i++)
        {
            Db.Gold = i;
            Gsm.SaveGame();
            // Saves made an hour apart.
            File.SetLastWriteTime(SavePath(Gsm.CurrentSaveName), DateTime.Now.AddHours(i - 4));
        }
        Db.Gold = 4;

        // The fourth save overwrites the oldest slot rather than making a fourth file.
        Gsm.SaveGame();

        // Still three autosaves; names are sorted, so the check does not depend on the order on
        // disk.
        Assert.Equal(new[] { "autosave", "autosave2", "autosave3" }, Saves.GetAutoSaves().Select(save => save.SaveName).OrderBy(name => name));
        // Trace: "autosave" held 1 gold and was the oldest, so it now holds 4, while "autosave2"
        // and "autosave3" keep 2 and 3.
        Assert.Equal(4, ReadSave(SavePath("autosave")).SaveDataHubScene.Gold);
        Assert.Equal(2, ReadSave(SavePath("autosave2")).SaveDataHubScene.Gold);
        Assert.Equal(3, ReadSave(SavePath("autosave3")).SaveDataHubScene.Gold);
    }

    [Fact]
    public void PlayTimeAddsTheSessionToTheTimeLoadedWithTheSave()
    {
        Db.Timeplayed = 100f;
        // A session that began 60 seconds ago.
        Gsm.LastTimeStamp = DateTime.Now.AddSeconds(-60);

        SaveData saved = Gsm.SaveGame("timed");

        // Trace: 100 seconds loaded plus a 60-second session gives 160; the upper bound of 170
        // allows for time spent running the test.
        Assert.InRange(saved.SaveDataGeneral.Timeplayed, 160f, 170f);
        // Cleared so the value seen after the load can only come from the save.
        Db.Timeplayed = 0f;
        LoadAndWait(Saves.LoadSaveList().Single());
        // A load sets play time to the stored total exactly.
        Assert.Equal(saved.SaveDataGeneral.Timeplayed, Db.Timeplayed);
    }

    [Fact]
    public void QuickLoadStartsOnlyWhenAQuickSaveExists()
    {
        // No quick save exists yet, so no load may start.
        Gsm.LoadQuickSave();
        Assert.False(Gsm.LoadingSave);

        Db.Gold = 77;
        // A save under the name "quickSave" is what LoadQuickSave then finds.
        Gsm.SaveGame("quickSave");
        Db.Gold = 0;
        Gsm.LoadQuickSave();

        Assert.True(Player.StepUntil(() => Gsm.LoadingState == GlobalSceneManager.LoadingStates.LOADING_DONE, 400));
        // Gold was set to 0 after saving, so 77 shows that the quick save was loaded.
        Assert.Equal(77, Db.Gold);
    }

    [Fact]
    public void SavesOlderThanVersion142TakeTheirSuccessCountFromTheCompletedQuests()
    {
        // The introduction is marked played, and the test then checks the two counters and the
        // training cap after the load.
        Db.HubSceneIntroductionPlayed = true;
        // Seven quests completed, only two of them counted as successes.
        Db.CompletedQuests = 7;
        Db.CompletedQuestsSuccess = 2;
        SaveData saved = Gsm.SaveGame("old version");
        // Only the returned record is changed, not the file; the load below uses this record
        // directly, with its version set to "1.30".
        saved.SaveDataGeneral.Version = "1.30";

        LoadAndWait(saved);

        Assert.Equal(7, Db.CompletedQuests);
        // Trace: the stored success count of 2 is replaced by the 7 completed quests.
        Assert.Equal(7, Db.CompletedQuestsSuccess);
        // The repairs also raise the training level cap to its base of 2.
        Assert.Equal(2, Db.MaxLevelTraining);
    }

    [Fact]
    public void ASaveFromBeforeAContentUpdateGetsTheUpdatesContentOnce()
    {
        // An objective that the content update adds to the side objectives.
        GameObjective objective = Asset<GameObjective>("find the saint");
        Db.QuestsDatabase.AllObjectives.Add(objective);
        Gsm.SideGameObjectivesToAdd.Add(objective);
        // The objective is in the scene manager's list of objectives to add before the save is
        // made.
        Gsm.SaveGame("before update");

        LoadAndWait(Saves.LoadSaveList().Single());
        // The load marks the update as applied, which is stored in the run's state.
        Assert.True(Db.SaintUpdate);
        Assert.Equal(new[] { "find the saint" }, Db.SideObjectivesLeft.Select(o => o.ID));

        Gsm.SaveGame("after update");
        // The second save is read back from its file, so the applied update travels through the
        // disk.
        LoadAndWait(ReadSave(SavePath("after update")));
        // Still one entry after the second load: the update's content is added once, not again.
        Assert.Equal(new[] { "find the saint" }, Db.SideObjectivesLeft.Select(o => o.ID));
    }

    [Fact]
    public void ABonusAddedToAnArmorIsKeptBesideItsTemplateBonusThroughASaveAndLoad()
    {
        BaseArmor mail = Asset<BaseArmor>("mail");
        // The template armor's own bonus: 2 strength.
        mail.AddEquipmentBonus(new EquipmentBonus { BonusType = EquipmentBonus.BonusTypes.STATBUFF, AffectedStat = UtilityClass.BattleStats.STRENGTH, Magnitude = 2 });
        Db.ItemDB.AllItems.Add(mail);
        // A new instance of the template, which gets its own extra bonus of 5 dodge on the next
        // line.
        BaseArmor enchanted = mail.GetNewInstance() as BaseArmor;
        enchanted.AddEquipmentBonus(new EquipmentBonus { BonusType = EquipmentBonus.BonusTypes.STATBUFF, AffectedStat = UtilityClass.BattleStats.DODGE, Magnitude = 5 });
        Db.AddGuildItem(enchanted, 1);
        // The template is in the item database, so the saved instance can be resolved against it
        // by ID on load.
        Gsm.SaveGame("slot one");
        ForgetRun();

        LoadAndWait(Saves.LoadSaveList().Single());

        BaseEquipment loaded = Assert.IsAssignableFrom<BaseEquipment>(Assert.Single(Db.GuildInventory).BaseItem);
        // Both bonuses come back, the template's first and the added one second.
        Assert.Equal(new[] { (UtilityClass.BattleStats.STRENGTH, 2), (UtilityClass.BattleStats.DODGE, 5) },
            loaded.GetEquipmentBonus().Select(bonus => (bonus.AffectedStat, bonus.Magnitude)));
    }

    [Fact]
    public void ADamageProfileKeepsItsCustomDamageAndScalingStatThroughASaveAndLoad()
    {
        Damage fireball = ScriptableObject.CreateInstance<Damage>();
        fireball.FireDamageBase = 4;
        fireball.CustomDamageBase = 6;
        fireball.CustomDamageScale = 3;
        fireball.CustomDamageTypes = UtilityClass.DamageTypes.FIRE;
        fireball.ScalingStat = UtilityClass.BattleStats.INTELLIGENCE;

        // A round trip through the save record in memory, without a file or a load: SaveData makes
        // the record and GetLoadedData builds a new Damage from it.
        Damage loaded = (fireball.SaveData() as Damage.SaveDataDamage).GetLoadedData(Db) as Damage;

        Assert.Equal((4, 6, 3, UtilityClass.DamageTypes.FIRE, UtilityClass.BattleStats.INTELLIGENCE),
            (loaded.FireDamageBase, loaded.CustomDamageBase, loaded.CustomDamageScale, loaded.CustomDamageTypes, loaded.ScalingStat));
    }

    [Fact]
    public void ASpecialEncounterKeepsItsSpawnChanceRangesAndRequirementsThroughASaveAndLoad()
    {
        SpecialEncounter ambush = Asset<SpecialEncounter>("ambush");
        ambush.Static = true;
        ambush.SpawnChance = 30;
        ambush.WanderingRadius = 4;
        ambush.DetectionRange = 3;
        // Requirements are active and hold one reputation requirement.
        ambush.Requirements = new ObjectRequirements.ObjectRequirementStruct { Active = true, Requirements = new List<SingleRequirement> { ScriptableObject.CreateInstance<ReputationRequirement>() } };
        // The encounter's special enemy is placed at position (1, 2).
        ambush.SpecialEnemy = new EnemyEncounter.Enemy { BaseEnemy = ScriptableObject.CreateInstance<BaseNonPlayableCharacter>(), Position = new Vector2Int(1, 2) };
        // The authored encounter is in the database, so the saved copy can be resolved back to it
        // by ID.
        Db.BattleNPCDatabase.AllEnemyEncounters.Add(ambush);
        // The copy the quest map spawns; a static encounter keeps every authored value.
        SpecialEncounter spawned = ambush.GetNewInstance(10, false) as SpecialEncounter;

        // A round trip of the spawned copy's save record, without a file.
        SpecialEncounter loaded = (spawned.SaveData() as SpecialEncounter.SaveDataSpecialEncounter).GetLoadedData(Db) as SpecialEncounter;

        Assert.Equal((30, 4, 3), (loaded.SpawnChance, loaded.WanderingRadius, loaded.DetectionRange));
        Assert.True(loaded.Requirements.Active);
        // Same list instance as the authored encounter, not a copy: the requirements are taken
        // from the database's asset.
        Assert.Same(ambush.Requirements.Requirements, loaded.Requirements.Requirements);
    }

    [Fact]
    public void AnAdventurersPassiveKeepsItsStatusEffectThroughASaveAndLoad()
    {
        StatusEffectBuff guard = ScriptableObject.CreateInstance<StatusEffectBuff>();
        SimplePassiveSkill bastion = Asset<SimplePassiveSkill>("bastion");
        // The passive's type and its status effect are both set, so both can be checked after the
        // load.
        bastion.SimplePassiveType = SimplePassiveSkill.SimplePassiveTypes.BASTION;
        bastion.RelatedStatusEffect = guard;
        // The skill is in the skills database, so the saved adventurer's skill can be resolved by
        // its ID.
        Db.SkillsDB.AllSkills.Add(bastion);
        Character brann = Adventurer("c1", "Brann", 3);
        brann.AddSkill(bastion);
        Db.RecruitCharacter(brann);
        Gsm.SaveGame("slot one");
        ForgetRun();

        LoadAndWait(Saves.LoadSaveList().Single());

        SimplePassiveSkill loaded = Db.GetRecruitedCharacters().Single().GetAllLearnedPassiveSkills().OfType<SimplePassiveSkill>().Single();
        Assert.Equal(SimplePassiveSkill.SimplePassiveTypes.BASTION, loaded.SimplePassiveType);
        // The status effect comes back as the same object the authored skill holds, not a copy.
        Assert.Same(guard, loaded.RelatedStatusEffect);
    }

    [Fact]
    public void APotionsExtraSkillEffectsOutlastASecondSaveAndLoad()
    {
        SpriteScriptableObject icon = Asset<SpriteScriptableObject>("icon");
        // The icon is registered by ID so the status effect's sprite can be found again on load.
        Db.MiscDatabase.AllSpriteScriptableObjects.Add(icon);
        AddSkillEffectsEffect sharpen = ScriptableObject.CreateInstance<AddSkillEffectsEffect>();
        sharpen.ID = "sharpen";
        sharpen.Sprite = icon;
        sharpen.RequiredSkillTags.Add(BaseSkill.SkillKeywords.MELEE);
        DamageEffect extraCut = ScriptableObject.CreateInstance<DamageEffect>();
        // BaseEffects is a private instance field, so reflection is the only way to set the extra
        // effects from outside.
        typeof(AddSkillEffectsEffect).GetField("BaseEffects", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(sharpen, new List<BaseEffect> { extraCut });
        // The effect asset is registered by its ID "sharpen", so a loaded copy can be matched back
        // to it.
        Db.MiscDatabase.AllAddSkillEffectsEffects.Add(sharpen);
        Character brann = Adventurer("c1", "Brann", 3);
        brann.AddQuestMapStatusEffect(new QuestMapStatusEffect(QuestMapStatusEffect.DurationTypes.ENCOUNTER, 2, icon,
            new List<StatusEffect> { UnityEngine.Object.Instantiate(sharpen) }));

        // A full save and load of one character through its record, with no file in between.
        Character Reload(Character character) => Load(character.SaveData() as SaveDataCharacter);
        // Two round trips: the second saves a character that was itself loaded, so anything that
        // survives only one load fails here.
        Character twiceLoaded = Reload(Reload(brann));

        AddSkillEffectsEffect effect = Assert.IsType<AddSkillEffectsEffect>(twiceLoaded.GetQuestMapStatusEffects().Single().StatusEffects.Single());
        // The extra damage effect is still there after both loads, together with the MELEE tag
        // below.
        Assert.Equal(new BaseEffect[] { extraCut }, effect.GetAdditionalEffects());
        Assert.Equal(new[] { BaseSkill.SkillKeywords.MELEE }, effect.RequiredSkillTags);
    }

    [Fact]
    public void ANewGamePlusThatKeepsProposalsTakesTheTitleFromAnAdventurerLeftBehind()
    {
        Character kept = Adventurer("c1", "Brann", 3);
        Character leftBehind = Adventurer("c2", "Sefa", 5);
        Db.RecruitCharacter(kept);
        Db.RecruitCharacter(leftBehind);
        AdventurerTitle template = Asset<AdventurerTitle>("dragonslayer");
        Db.CharactersDB.AdventurerTitles.Add(template);
        // The assigned title is a new instance of the registered template, not the template
        // itself.
        AdventurerTitle title = template.GetNewInstance() as AdventurerTitle;
        // Given to the adventurer who is not carried into the new game below.
        title.SetCharacter(leftBehind);
        Db.CurrentAdventurerTitles.Add(title);
        // Keeping proposals is what lets the title outlast the new game plus start.
        Db.NGPSetting.KeepProposals = true;
        Db.Difficulty = Database.Difficulties.CUSTOM;
        Db.SkillsDB.UnpreparedWeaponSlashSkill = Asset<ActiveSkill>("unprepared slash");

        // Only one of the two adventurers is carried over, along with an empty item list.
        Db.SetDataForNewGamePlus(new List<Character> { kept }, new List<ItemStack>(), false);

        // The title is kept as the same instance, the only one in the list.
        Assert.Same(title, Assert.Single(Db.CurrentAdventurerTitles));
        // Its holder did not come along, so the title no longer has a character assigned.
        Assert.Null(title.GetAssignedCharacter());
    }
}

/// <summary>
/// The save-slot window as the main menu and the game menu hold it: a list of slot rows, the
/// delete/overwrite message box, the naming window, and the main menu's continue button.
/// </summary>
public class SaveSlotWindowTests : SaveWorldTest
{
    /// <summary>
    /// The window under test; the rows, message box, naming window and main menu below are the
    /// parts it is wired to.
    /// </summary>
    readonly SaveSlotWindowUI m_Window;
    /// <summary>
    /// The four slot rows in creation order; the order on screen comes from their sibling indexes,
    /// which ShownSlots reads.
    /// </summary>
    readonly List<SaveSlotUI> m_Rows = new List<SaveSlotUI>();
    readonly MessageBox m_MessageBox;
    readonly NameSaveWindow m_NameWindow;
    readonly MainMenuSceneInitManager m_MainMenuInit;
    readonly MainMenu m_MainMenu;

    public SaveSlotWindowTests()
    {
        ControllerInputManager input = Gsm.ControllerInputManager;
        GameObject canvas = new GameObject("Canvas");

        // The window object stays inactive, so every reference below is set before it wakes.
        GameObject windowObject = Inactive("SaveSlotWindow", canvas);
        m_Window = windowObject.AddComponent<SaveSlotWindowUI>();
        m_Window.ControllerInputWindow = Window(windowObject, input);
        m_Window.ButtonControllerInputWindow = Window(windowObject, input);
        m_Window.BlackImage = Child<CanvasGroup>("BlackImage", windowObject);
        m_Window.WindowObject = Child<RectTransform>("Window", windowObject).gameObject;
        m_Window.LoadingWindow = Child<RectTransform>("LoadingWindow", windowObject).gameObject;
        m_Window.SaveslotTransform = Child<RectTransform>("Content", m_Window.WindowObject);
        m_Window.SaveOrLoadText = Child<TextMeshProUGUI>("Title", m_Window.WindowObject);
        m_Window.MainSaveLoadButton = Child<Button>("SaveLoadButton", m_Window.WindowObject);
        m_Window.DeleteButton = Child<Button>("DeleteButton", m_Window.WindowObject);
        m_Window.NGPlusButton = Child<Button>("NGPlusButton", m_Window.WindowObject);
        // The scroll view stays inactive until all four rows are added to its selectables.
        ControllerScrollviewSupport scroll = Inactive("Scrollview", m_Window.WindowObject).AddComponent<ControllerScrollviewSupport>();
        scroll.ControllerInputWindowInputListener = scroll.gameObject.AddComponent<ControllerInputWindowInputListeners>();
        m_Window.ControllerScrollviewSupport = scroll;
        // Each row is put in three lists: the window's slot rows, the input window's selectables
        // and the scroll view's selectables.
        for (int i = 0; i < 4; i++)
        {
            SaveSlotUI row = Row("Slot" + i, m_Window.SaveslotTransform.gameObject);
            m_Rows.Add(row);
            m_Window.SaveSlotUIs.Add(row);
            m_Window.ControllerInputWindow.ControllerSelectables.Add(row.ControllerSelectable);
            scroll.ControllerSelectables.Add(row.ControllerSelectable);
        }
        scroll.gameObject.SetActive(true);

        // A message box with two option buttons; the tests press option 0 to confirm and option 1
        // to cancel.
        GameObject boxObject = Inactive("MessageBox", canvas);
        m_MessageBox = boxObject.AddComponent<MessageBox>();
        m_MessageBox.Title = Child<TextMeshProUGUI>("Title", boxObject);
        m_MessageBox.Message = Child<TextMeshProUGUI>("Message", boxObject);
        m_MessageBox.ImageObject = Child<Image>("Image", boxObject).gameObject;
        m_MessageBox.EnemyGroup = Child<RectTransform>("Enemies", boxObject).gameObject;
        m_MessageBox.CharacterGroup = Child<RectTransform>("Characters", boxObject).gameObject;
        m_MessageBox.ItemGroupObject = Child<RectTransform>("Items", boxObject).gameObject;
        m_MessageBox.ConfirmButton = ButtonUI("Confirm", boxObject);
        m_MessageBox.Buttons = new List<GeneralButtonUI> { ButtonUI("Option0", boxObject), ButtonUI("Option1", boxObject) };
        // Each option button gets a Hotkey that points at that button's Button component.
        m_MessageBox.Hotkeys = m_MessageBox.Buttons.Select(button =>
        {
            Hotkey hotkey = button.gameObject.AddComponent<Hotkey>();
            hotkey.RelatedButton = button.Button;
            return hotkey;
        }).ToList();

        GameObject nameObject = Inactive("NameSaveWindow", canvas);
        m_NameWindow = nameObject.AddComponent<NameSaveWindow>();
        m_NameWindow.SaveSlotWindowUI = m_Window;
        m_NameWindow.ControllerInputWindow = Window(nameObject, input);
        m_NameWindow.InputField = Child<TMP_InputField>("Input", nameObject);
        m_NameWindow.InputField.gameObject.AddComponent<RectTransform>();
        // The listener is wired here, so setting the input field's text runs OnChangeValue just as
        // typing would.
        m_NameWindow.InputField.onValueChanged.AddListener(m_NameWindow.OnChangeValue);
        m_NameWindow.AcceptButton = Child<Button>("Accept", nameObject);
        // Invoking onClick on the accept button runs Accept.
        m_NameWindow.AcceptButton.onClick.AddListener(m_NameWindow.Accept);
        m_NameWindow.AcceptPrompt = Child<ControllerPrompt>("AcceptPrompt", nameObject);
        m_NameWindow.AcceptPrompt.ButtonImage = m_NameWindow.AcceptPrompt.gameObject.AddComponent<Image>();
        m_Window.NameSaveWindow = m_NameWindow;

        GameObject menu = new GameObject("MainMenu");
        m_MainMenu = menu.AddComponent<MainMenu>();
        m_MainMenu.DifficultyDropDown = Child<TMP_Dropdown>("Difficulty", menu);
        m_MainMenu.NewGameControllerInputWindow = Window(menu, input);
        m_MainMenu.CustomDifficultyInputWindow = Window(menu, input);
        m_MainMenu.LetterControllerInputWindow = Window(menu, input);
        GameObject detected = Inactive("ControllerDetected");
        m_MainMenu.MainMenuControllerDetectedWindow = detected.AddComponent<MainMenuControllerDetectedWindow>();
        m_MainMenu.MainMenuControllerDetectedWindow.ControllerInputWindow = Window(detected, input);
        // Init is called directly with the scene manager, sound, texts and input manager, and null
        // as its fourth argument.
        m_MainMenu.Init(Gsm, Sound, Texts, null, input);
        // The main menu's init manager is inactive and holds the continue button, which
        // CheckContinue shows or hides.
        m_MainMenuInit = Inactive("MainMenuInit").AddComponent<MainMenuSceneInitManager>();
        m_MainMenuInit.MainMenu = m_MainMenu;
        m_MainMenuInit.ContinueButton = Child<Button>("Continue", menu).gameObject;
        // The window gets the init manager, so a delete can update the continue button.
        m_Window.MainMenuSceneInitManager = m_MainMenuInit;
    }

    static GeneralButtonUI ButtonUI(string name, GameObject parent)
    {
        GameObject go = Inactive(name, parent);
        GeneralButtonUI button = go.AddComponent<GeneralButtonUI>();
        // A simplified button with its Button component and text child, activated once all are
        // set.
        button.ButtonType = GeneralButtonUI.ButtonTypes.SIMPLIFIED;
        button.Button = go.AddComponent<Button>();
        button.ButtonText = Child<TextMeshProUGUI>("Text", go);
        go.SetActive(true);
        return button;
    }

    /// <summary>
    /// A full row with every text and stamp the window fills in, activated after all fields are
    /// set.
    /// </summary>
    SaveSlotUI Row(string name, GameObject parent)
    {
        GameObject go = Inactive(name, parent);
        SaveSlotUI row = go.AddComponent<SaveSlotUI>();
        row.ControllerSelectable = go.AddComponent<ControllerSelectable>();
        row.GeneralButtonUI = go.AddComponent<GeneralButtonUI>();
        row.GeneralButtonUI.ButtonType = GeneralButtonUI.ButtonTypes.SIMPLIFIED;
        row.ButtonPart = go.AddComponent<Button>();
        row.GeneralButtonUI.Button = row.ButtonPart;
        row.BackgroundImage = go.AddComponent<Image>();
        row.SaveFileText = Child<TextMeshProUGUI>("SaveFile", go);
        row.DaysText = Child<TextMeshProUGUI>("Days", go);
        row.SceneText = Child<TextMeshProUGUI>("Scene", go);
        row.GuildMasterNameText = Child<TextMeshProUGUI>("GuildMaster", go);
        row.TimePlayedText = Child<TextMeshProUGUI>("TimePlayed", go);
        row.NGAmountText = Child<TextMeshProUGUI>("NGAmount", go);
        row.StampText = Child<TextMeshProUGUI>("Stamp", go);
        // The incompatible stamp is the stamp text's own object, so showing one shows the other.
        row.IncompatibleStamp = row.StampText.gameObject;
        row.NGReadyStamp = Child<Image>("NGReady", go).gameObject;
        // The new game plus amount stamp is likewise the object of its amount text.
        row.NGAmountStamp = row.NGAmountText.gameObject;
        // Empty text assets for the messages a row shows; their contents are not checked.
        row.NoSaveFile = ScriptableObject.CreateInstance<GameText>();
        row.Days = ScriptableObject.CreateInstance<GameText>();
        row.InTheHub = ScriptableObject.CreateInstance<GameText>();
        row.OnTheField = ScriptableObject.CreateInstance<GameText>();
        go.SetActive(true);
        return row;
    }

    void Open(SaveSlotWindowUI.Modes mode)
    {
        m_Window.OpenWindow(mode, Gsm, Texts, m_MessageBox, Sound);
        // The window fades in, then reads the slot files one by one.
        bool shown = Player.StepUntil(() => m_Window.WindowObject.activeSelf && m_Rows.All(row => !row.gameObject.activeSelf || row.SaveFileText.text != "Loading..."), 200);
        // A window that never finished opening fails with the collected log as its message.
        Assert.True(shown, Log.ToString());
    }

    /// <summary>The saves the shown rows hold, top to bottom as on screen; null for the empty "new save" row.</summary>
    string[] ShownSlots() => m_Rows.Where(row => row.gameObject.activeSelf).OrderBy(row => row.transform.GetSiblingIndex())
        .Select(row => row.SaveData?.SaveName).ToArray();

    void SaveAt(string name, int gold, int hoursAgo)
    {
        Db.Gold = gold;
        Gsm.SaveGame(name);
        // Each save gets an explicit write time hoursAgo in the past, so the order on screen does
        // not depend on how fast the saves were written.
        File.SetLastWriteTime(SavePath(name), DateTime.Now.AddHours(-hoursAgo));
    }

    [Fact]
    public void TheLoadWindowListsTheSavesNewestFirst()
    {
        Db.GuildMasterName = "Edda";
        SaveAt("oldest", 10, 3);
        SaveAt("newest", 30, 1);
        // A file that is not a save, dated between the two real ones.
        File.WriteAllText(SavePath("broken"), "not a save");
        File.SetLastWriteTime(SavePath("broken"), DateTime.Now.AddHours(-2));

        Open(SaveSlotWindowUI.Modes.LOAD);

        // Sorted by write time, newest first: 1, 2 and 3 hours ago. In LOAD mode there is no empty
        // row at the top.
        Assert.Equal(new[] { "newest", "broken", "oldest" }, ShownSlots());
        Assert.Equal("Edda", m_Rows[0].GuildMasterNameText.text);
        Assert.False(m_Rows[0].IncompatibleStamp.activeSelf);
        // The unreadable file is marked incompatible, and its guild master text is hidden.
        Assert.True(m_Rows[1].IncompatibleStamp.activeSelf);
        Assert.False(m_Rows[1].GuildMasterNameText.gameObject.activeSelf);
    }

    [Fact]
    public void ACorruptedSlotCanBeDeletedButNotLoaded()
    {
        // The only file is unreadable, so it fills the first row.
        File.WriteAllText(SavePath("broken"), "not a save");
        Open(SaveSlotWindowUI.Modes.LOAD);

        m_Rows[0].OnPressSave();

        Assert.Same(m_Rows[0], m_Window.CurrentSelectedSlotUI);
        // The selected unreadable slot cannot be loaded, but the delete button stays usable.
        Assert.False(m_Window.MainSaveLoadButton.interactable);
        Assert.True(m_Window.DeleteButton.interactable);
    }

    [Fact]
    public void LoadingFromTheWindowContinuesTheSelectedSave()
    {
        SaveAt("older", 10, 2);
        SaveAt("newer", 20, 1);
        Open(SaveSlotWindowUI.Modes.LOAD);
        Db.Gold = 0;

        // Row 0 holds "newer", saved 1 hour ago, so row 1 holds "older" with its 10 gold.
        m_Rows[1].OnPressSave();
        Assert.True(m_Window.MainSaveLoadButton.interactable);
        m_Window.OnMainSaveOrLoadButton();
        // The window only starts the load; WaitForLoad runs it to the end.
        WaitForLoad();

        // Gold was cleared after the window opened, so 10 shows that the "older" save was loaded.
        Assert.Equal(10, Db.Gold);
    }

    [Fact]
    public void SavingIntoTheEmptySlotAsksForANameAndAddsTheSave()
    {
        SaveAt("earlier", 10, 1);
        Open(SaveSlotWindowUI.Modes.SAVE);
        Db.Gold = 55;

        // In SAVE mode row 0 is the empty "new save" row, which opens the naming window instead of
        // saving.
        m_Rows[0].OnPressSave();
        Assert.True(m_NameWindow.gameObject.activeSelf);
        // Accept is disabled while the name is still empty.
        Assert.False(m_NameWindow.AcceptButton.interactable);
        // Characters that cannot be in a file name are dropped as the player types.
        m_NameWindow.InputField.text = "My/Save:1";
        Assert.Equal("MySave1", m_NameWindow.InputField.text);
        // Invoking onClick runs Accept, which writes the save under the cleaned name.
        m_NameWindow.AcceptButton.onClick.Invoke();

        Assert.False(m_NameWindow.gameObject.activeSelf);
        Assert.Equal(55, ReadSave(SavePath("MySave1")).SaveDataHubScene.Gold);
        // The new save is listed first under the empty row, above the older one.
        Assert.Equal(new[] { null, "MySave1", "earlier" }, ShownSlots());
        Assert.Equal(new[] { "MySave1", "earlier" }, Saves.LoadSaveList().Select(save => save.SaveName));
    }

    [Fact]
    public void ANameMadeOnlyOfForbiddenCharactersCannotBeAccepted()
    {
        Open(SaveSlotWindowUI.Modes.SAVE);
        m_Rows[0].OnPressSave();

        m_NameWindow.InputField.text = "/:*?";

        // Every character is dropped, which leaves an empty name that cannot be accepted.
        Assert.Equal("", m_NameWindow.InputField.text);
        Assert.False(m_NameWindow.AcceptButton.interactable);
    }

    [Fact]
    public void OverwritingASlotRewritesItsFileWithTheCurrentRun()
    {
        SaveAt("second", 10, 2);
        SaveAt("first", 20, 1);
        Open(SaveSlotWindowUI.Modes.SAVE);
        Db.Gold = 99;

        // Trace: row 0 is the empty row, row 1 holds "first" from 1 hour ago, and row 2 holds
        // "second" from 2 hours ago.
        m_Rows[2].OnPressSave();
        m_Window.OnMainSaveOrLoadButton();
        // Saving over an existing slot first asks for confirmation in the message box.
        Assert.True(m_MessageBox.gameObject.activeSelf);
        // Option 0 confirms the overwrite.
        m_MessageBox.OnOptionButton(0);

        Assert.False(m_MessageBox.gameObject.activeSelf);
        Assert.Equal(99, ReadSave(SavePath("second")).SaveDataHubScene.Gold);
        // The rewritten slot moves to the top of the list, below the empty slot.
        Assert.Equal(new[] { null, "second", "first" }, ShownSlots());
        // After the overwrite no slot remains selected.
        Assert.Null(m_Window.CurrentSelectedSlotUI);
    }

    [Fact]
    public void DeletingASlotAsksFirstThenRemovesItsFileAndTheContinueOption()
    {
        SaveAt("only", 10, 1);
        // With one save on disk, the continue button is shown.
        m_MainMenuInit.CheckContinue();
        Assert.True(m_MainMenuInit.ContinueButton.activeSelf);
        Open(SaveSlotWindowUI.Modes.LOAD);
        m_Rows[0].OnPressSave();

        m_Window.OnDeleteButton();
        // Option 1 cancels the delete, so the file is still there.
        m_MessageBox.OnOptionButton(1);
        Assert.True(File.Exists(SavePath("only")));

        m_Window.OnDeleteButton();
        // Option 0 confirms this time.
        m_MessageBox.OnOptionButton(0);

        Assert.False(File.Exists(SavePath("only")));
        // In LOAD mode with no saves left, no row is shown.
        Assert.Empty(ShownSlots());
        // With no saves left, the continue button is hidden.
        Assert.False(m_MainMenuInit.ContinueButton.activeSelf);
    }

    [Fact]
    public void ContinueLoadsTheNewestSaveThatCanBeRead()
    {
        SaveAt("older", 10, 3);
        SaveAt("newer", 20, 2);
        // The unreadable file is written last, so it has the newest write time: now, against 2 and
        // 3 hours ago.
        File.WriteAllText(SavePath("broken"), "not a save");
        Db.Gold = 0;

        m_MainMenuInit.CheckContinue();
        Assert.True(m_MainMenuInit.ContinueButton.activeSelf);
        // Continue skips the unreadable newest file and loads "newer", saved 2 hours ago with 20
        // gold.
        m_MainMenu.ContinueGame();
        WaitForLoad();

        Assert.Equal(20, Db.Gold);
    }
}

/// <summary>
/// Settings that outlive a session: the options window's PlayerPrefs, a toggle kept in the save,
/// and the one-time patch of an old save.
/// </summary>
public class SaveSettingsTests : SaveWorldTest
{
    public SaveSettingsTests()
    {
        // Four supported languages; index 1 in the language list is "de".
        Table.SupportedLanguageCodes.AddRange(new[] { "en", "de", "ja", "zh" });
        // One scene init manager exists from the start, without any scene load.
        new GameObject("InitSceneManager").AddComponent<SceneInitStandIn>();
    }

    /// <summary>The options window with every control the scene gives it; dropdowns hold five entries.</summary>
    OptionsMenuUI OpenOptions()
    {
        GameObject go = Inactive("OptionsMenu");
        OptionsMenuUI options = go.AddComponent<OptionsMenuUI>();
        // Every public field still null on the new component gets a child of its own type named
        // after the field; GameObject fields get a RectTransform child's object.
        foreach (var field in typeof(OptionsMenuUI).GetFields().Where(f => f.GetValue(options) == null))
        {
            if (field.FieldType == typeof(GameObject))
            {
                field.SetValue(options, Child<RectTransform>(field.Name, go).gameObject);
            }
            else if (new[] { typeof(Toggle), typeof(Slider), typeof(TMP_Dropdown), typeof(Button), typeof(TMP_InputField), typeof(Image), typeof(TextMeshProUGUI) }.Contains(field.FieldType))
            {
                Component control = Child(field.FieldType, field.Name, go);
                if (control is TMP_Dropdown dropdown)
                {
                    // Every dropdown gets five entries, so the indexes 0 to 4 the tests pick are
                    // valid.
                    dropdown.AddOptions(new[] { "1", "2", "3", "4", "5" }.Select(text => new TMP_Dropdown.OptionData(text)).ToList());
                }
                field.SetValue(options, control);
            }
        }
        options.ControllerCategoryGroup = Child<ControllerCategoryGroup>("Categories", go);
        options.ControllerCategoryGroup.ControllerSelectables.Add(Child<ControllerSelectable>("General", go));
        // Wired here, so changing the dropdown's value runs the resolution change.
        options.ResolutionDropdown.onValueChanged.AddListener(options.OnChangeResolution);
        // Init is given a null event manager and false as its last argument; the difficulty test
        // calls it again with both set.
        options.InitWindow(Sound, Db, Gsm, Texts, null, false);
        return options;
    }

    [Fact]
    public void AppliedOptionsAreReadBackOnTheNextStart()
    {
        OptionsMenuUI options = OpenOptions();
        options.EndTurnWarningToggle.isOn = true;
        options.AutoSaveSlotDropDown.value = 2;
        options.TooltipDropdown.value = 3;
        options.BGMSlider.value = 0.6f;

        // Applying writes the chosen values to PlayerPrefs, which the fresh world below reads
        // back.
        options.OnApply();

        // The next start: a fresh world over the same data folder.
        Player.Reset();
        Player.RegisterResource(nameof(GlobalVariableTable), ScriptableObject.CreateInstance<GlobalVariableTable>());
        GlobalSoundManager soundManager = SoundManager();
        Database database = new GameObject("GlobalDataBase").AddComponent<Database>();
        Assert.True(database.WarnSkipTurnAPLeft);
        // The test expects dropdown index 2 to give three autosave slots.
        Assert.Equal(3, database.AutoSaveSlots);
        // The test expects tooltip index 3 to give a delay of 0.75.
        Assert.Equal(0.75f, database.TooltipDelay);
        // The slider's volume of 0.6 is read back by the new sound manager.
        Assert.Equal(0.6f, soundManager.BGMVolume);
    }

    [Fact]
    public void ANewResolutionIsStoredOnlyOnceItIsConfirmed()
    {
        OptionsMenuUI options = OpenOptions();
        // Index 1 stands for a different resolution from the current one.
        options.ResolutionDropdown.value = 1;

        options.OnApply();

        // The new resolution takes effect at once, before it is confirmed.
        Assert.Equal((1366, 768), (Screen.width, Screen.height));
        Assert.True(options.NewResolutionWindow.activeSelf);
        // Until it is confirmed, nothing is written to PlayerPrefs.
        Assert.False(PlayerPrefs.HasKey("SCREEN_WIDTH"));
        options.AcceptNewResolution();
        Assert.Equal(1366, PlayerPrefs.GetInt("SCREEN_WIDTH"));
        Assert.Equal(768, PlayerPrefs.GetInt("SCREEN_HEIGHT"));
    }

    [Fact]
    public void AResolutionNotConfirmedWithinTheCountdownIsUndone()
    {
        OptionsMenuUI options = OpenOptions();
        options.ResolutionDropdown.value = 1;
        options.OnApply();

        // Fifteen seconds pass without an answer.
        Assert.True(Player.StepUntil(() => !options.NewResolutionWindow.activeSelf, 20 * 50));

        // The screen goes back to the earlier 1280 by 720, and the dropdown goes back to index 0.
        Assert.Equal((1280, 720), (Screen.width, Screen.height));
        Assert.Equal(0, options.ResolutionDropdown.value);
        // Nothing was stored, since the change was never confirmed.
        Assert.False(PlayerPrefs.HasKey("SCREEN_WIDTH"));
    }

    [Fact]
    public void ALanguageIsKeptOnlyWhenApplied()
    {
        PlayerPrefs.SetString("LANGUAGE", "en");
        OptionsMenuUI options = OpenOptions();

        // Choosing index 1 switches the locale at once, as a preview.
        options.OnChangeLanguage(1);
        Assert.Equal("de", UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code);
        // Closing without applying puts back the locale in effect before, and PlayerPrefs keep
        // "en".
        options.Close();
        Assert.Equal("en", UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal("en", PlayerPrefs.GetString("LANGUAGE"));

        options = OpenOptions();
        options.OnChangeLanguage(1);
        // Applying before closing keeps "de" both as the locale and in PlayerPrefs.
        options.OnApply();
        options.Close();
        Assert.Equal("de", UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal("de", PlayerPrefs.GetString("LANGUAGE"));
    }

    [Fact]
    public void AToggleSettingTravelsWithTheSave()
    {
        GameObject hub = new GameObject("HubToggle");
        SavedToggleSetting setting = hub.AddComponent<SavedToggleSetting>();
        setting.ID = "hide finished quests";
        setting.Toggle = hub.AddComponent<Toggle>();
        // Wired here, so setting isOn stores the change through OnValueChanged.
        setting.Toggle.onValueChanged.AddListener(setting.OnValueChanged);
        setting.Init(Db);

        setting.Toggle.isOn = true;
        Gsm.SaveGame("with toggle");
        // The stored toggles are cleared, so the value seen after the load comes from the save.
        Db.ToggleSettings.Clear();
        LoadAndWait(Saves.LoadSaveList().Single());

        Toggle shown = new GameObject("LoadedToggle").AddComponent<Toggle>();
        SavedToggleSetting loaded = shown.gameObject.AddComponent<SavedToggleSetting>();
        loaded.ID = "hide finished quests";
        loaded.Toggle = shown;
        // A new toggle with the same ID is set from the loaded database state during Init.
        loaded.Init(Db);
        Assert.True(shown.isOn);
    }

    [Fact]
    public void TheOneTimeScriptMarksTheHubIntroductionPlayedInTheFirstSlot()
    {
        Db.Gold = 321;
        // "Save1" is the slot the one-time script changes.
        Gsm.SaveGame("Save1");
        // Before the script runs, the save holds the introduction as not played.
        Assert.False(ReadSave(SavePath("Save1")).SaveDataGeneral.HubSceneIntroductionPlayed);

        new GameObject("OneTimeScript").AddComponent<OneTimeScript>();
        // One step lets the new component run.
        Player.Step();

        SaveData patched = ReadSave(SavePath("Save1"));
        Assert.True(patched.SaveDataGeneral.HubSceneIntroductionPlayed);
        // The rest of the save is kept: the gold is still 321.
        Assert.Equal(321, patched.SaveDataHubScene.Gold);
    }

    /// <summary>The difficulty tab's controls; every slider reaches 100.</summary>
    static DifficultyOptionsWindow DifficultyWindow(GameObject parent)
    {
        DifficultyOptionsWindow window = Child<DifficultyOptionsWindow>("Difficulty", parent);
        // Every public Toggle and Slider field gets a child control of its type named after the
        // field.
        foreach (var field in typeof(DifficultyOptionsWindow).GetFields().Where(f => f.FieldType == typeof(Toggle) || f.FieldType == typeof(Slider)))
        {
            Component control = Child(field.FieldType, field.Name, window.gameObject);
            if (control is Slider slider)
            {
                // A Slider's maxValue defaults to 1, so without this the value of 5 set by the
                // test would be clamped.
                slider.maxValue = 100;
            }
            field.SetValue(window, control);
        }
        window.SliderValueLabelUIs = new List<SliderValueLabelUI>();
        return window;
    }

    [Fact]
    public void ApplyingANewEnemyHealthTwiceRescalesTheAlliesOnlyOnce()
    {
        Db.Difficulty = Database.Difficulties.CUSTOM;
        Db.CurrentDifficultySetting = new Database.DifficultySettings();
        BaseNonPlayableCharacter ally = ScriptableObject.CreateInstance<BaseNonPlayableCharacter>();
        // An ally with 100 maximum and 50 current hitpoints.
        ally.setHitpoints(100);
        ally.setCurrentHitpoints(50);
        Db.AdditionalAllies.Add(ally);
        OptionsMenuUI options = OpenOptions();
        options.DifficultyOptionsWindow = DifficultyWindow(options.gameObject);
        // Init runs again with the difficulty window in place, a real event manager and true as
        // its last argument.
        options.InitWindow(Sound, Db, Gsm, Texts, new GameObject("EventManager").AddComponent<EventManager>(), true);
        options.DifficultyOptionsWindow.EnemyHealthSlider.value = 5;

        options.OnApply();
        // The test expects the first apply to take the current hitpoints from 50 to 75.
        Assert.Equal(75, ally.getCurrentHitpoints());

        options.OnApply();
        // A second apply with the same setting leaves 75 as it is, so the rescale is not applied
        // twice.
        Assert.Equal(75, ally.getCurrentHitpoints());
    }

    [Fact]
    public void AConfigLineThatIsCommentedOutIsSkippedAndTheOtherLinesAreRead()
    {
        // Three lines: a section header, a line starting with // and a line that ends with a //
        // comment.
        File.WriteAllText(Application.persistentDataPath + "/OAConfig.ini", "[Hub]\n//StartingGold=100\nStartingGold=700//gold\n");
        IniFileParser parser = new GameObject("IniFileParser").AddComponent<IniFileParser>();

        parser.LoadConfiguration("OAConfig", Db);

        // The commented-out 100 is skipped and 700 is read with its trailing comment ignored; the
        // value goes into the global table.
        Assert.Equal(700, Table.StartingGold);
    }
}
