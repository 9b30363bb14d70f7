/*
 * Builds the quest map scene as a coroutine run by the global scene manager. It finds the shared
 * database and text and event managers and initializes every manager and UI against one
 * EventManager and database. It then prepares the party and the quest and builds the map, choosing
 * what to do by the name of the previous scene. The long steps run as separate coroutines on the
 * scene manager and report back through the public CoroutineDone flag, which InitScene polls each
 * fixed update. The feedback-form hooks pause and restore the map around a QuestMapManager lock,
 * and PlayIntro fades the scene in and decides the first action of the quest.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class QuestMapSceneInitSceneManager : InitSceneManager
{
    public CampingUI CampingUI;
    /// <summary>
    /// Loading-screen progress texts passed to SetProgressString, one per init stage, shown in the
    /// order the stages run in InitScene.
    /// </summary>
    public LocalizedString GeneratingDungeonString;
    public LocalizedString DrawingDungeonString;
    public LocalizedString SpawningEventString;
    public LocalizedString SpawningEnemiesString;
    public LocalizedString SpawningAdventurerString;
    public LocalizedString DrawingMapString;
    public LocalizedString InitializedHotkeysString;

    public AudioClip RainingSoundEffect;

    public EventPopup EventPopup;

    /// <summary>
    /// Each template is rolled into a fresh recruited character, but only on a first-time tutorial
    /// start from the main menu.
    /// </summary>
    public List<CharacterTemplate> TutorialCharacterTemplates = new List<CharacterTemplate>();
    /// <summary>
    /// Used only on the test start; each character is instantiated, so the assets themselves are
    /// not changed.
    /// </summary>
    public List<Character> TestCharacters = new List<Character>();
    public List<ItemStack.ItemStackStruct> TestItemStacks = new List<ItemStack.ItemStackStruct>();

    public RandomDungeonGeneratorV2 RandomDungeonGenerator;
    public DungeonV2 DungeonV2;
    public QuestMapManager QuestMapManager;
    public EventManager EventManager;

    public QuestManager QuestManager;
    public CameraBehaviour CameraManager;
    public HubsceneEventManager HubsceneEventManager;
    public EffectManager EffectManager;
    public BattleManagerV2 BattleManager;
    public TextManager TextManager;
    public Database GlobalDatabase;
    public DialogueSystem DialogueSystem;
    public AchievementManager AchievementManager;
    public QuickMessageManager QuickMessageManager;
    public AdventurerOverviewUIQuestMap AdventurerOverviewUIQuestMap;

    public QuestMapUI QuestMapUI;

    /// <summary>
    /// Each root is scanned for audio clip scripts and hotkeys, one root per fixed update, so this
    /// setup is spread over several steps.
    /// </summary>
    public List<Transform> RootObjectsInScene;
    public TutorialManager TutorialManager;
    public QuestMapSceneSwitcher QuestMapSceneSwitcher;
    public LootTransferWindowUI LootTransferWindowUI;
    public Image InitialScreenBlackMask;
    public List<ItemStack.ItemStackStruct> TutorialItems;

    /// <summary>
    /// LoadAssetsForScene instantiates one of these into GlobalDatabase.CurrentQuest: the tutorial
    /// quest on a first main-menu start, the test quest when no quest is set on a start from any
    /// other scene.
    /// </summary>
    public BaseQuest TutorialQuest;
    public BaseQuest TestQuest;

    public Inventory TestInventory;
    /// <summary>
    /// Set only on the test-start path; InitScene calls PlayIntro itself only when this is true.
    /// </summary>
    private bool TestPlayIntro = false;
    /// <summary>
    /// True for a first-time main-menu start; it sends that start into the fresh-dungeon branch
    /// even though LastScene is the main menu.
    /// </summary>
    private bool Tutorial = false;
    /// <summary>
    /// Set in the save-restore branch; PlayIntro then re-checks the failure and goal state instead
    /// of opening the quest.
    /// </summary>
    private bool LoadedFromSave = false;

    /// <summary>
    /// InitScene clears this flag, starts a coroutine that is handed this manager, and polls until
    /// the flag turns true. InitScene never sets it to true itself, so the started coroutine is
    /// what ends each wait. It has to be cleared again before each new wait.
    /// </summary>
    public bool CoroutineDone = false;
    /// <summary>
    /// Snapshot taken in OnFeedbackFormOpened and restored in OnFeedbackFormClosed.
    /// </summary>
    private float PreviousTimeScale;
    private bool GameMenuAvailable = false;

    public override IEnumerator InitScene(GlobalSceneManager globalSceneManager, GlobalSoundManager globalSoundManager)
    {
        // Stays true for the whole init and is cleared only just before OnInitDone.
        QuestMapManager.IntroNotDone = true;
        // Fixed updates do not run at time scale 0, so the WaitForFixedUpdate waits below need
        // time to be running.
        Time.timeScale = 1f;


        LoadedFromSave = false;
        // The Find helpers fill these fields by ref, so they must run before BaseInit and the Init
        // calls that take the references.
        UtilityClass.FindHubsceneEventManager(ref HubsceneEventManager);
        UtilityClass.FindGlobalDatabase(ref GlobalDatabase);
        UtilityClass.FindTextManager(ref TextManager);

        BaseInit(globalSceneManager.ControllerInputManager, EventManager, globalSceneManager);

        HubsceneEventManager.Init(EventManager, GlobalDatabase);
        LootTransferWindowUI.Init(EventManager);
        DialogueSystem.Init(TextManager, globalSoundManager, GlobalDatabase, EventManager);
        CampingUI.Init();
        foreach (SavedToggleSetting toggle in SavedToggleSettings)
        {
            toggle.Init(GlobalDatabase);
        }
        foreach (ItemFilterUI itemFilterUI in ItemFilterUIs)
        {
            itemFilterUI.InitSetting(GlobalDatabase);
        }


        TestPlayIntro = false;
        Tutorial = false;
        // Every database character gets this scene's EventManager before any character is created
        // or initialized below.
        foreach (Character character in GlobalDatabase.AllCharacters)
        {
            character.EventManager = EventManager;
        }


        // Prepares party and quest data by origin. A start from the hub needs nothing here, a
        // main-menu start sets up the tutorial only when the intro has not played yet, and any
        // other origin is treated as a test start.
        if (globalSceneManager.LastScene == "CityHubScene")
        {
            //Normaler Start

        }
        else if (globalSceneManager.LastScene == "MainMenuScene")
        {
            // The flag is set at once, so later main-menu starts skip this block and take the save
            // path below.
            if (GlobalDatabase.QuestmapIntroductionPlayed == false)
            {
                Tutorial = true;
                GlobalDatabase.QuestmapIntroductionPlayed = true;
                List<Character> tutorialCharacters = new List<Character>();
                foreach (CharacterTemplate tutorialCharacterTemplate in TutorialCharacterTemplates)
                {
                    // Each template yields a random character, which is initialized, marked as
                    // embarked and registered as recruited in the database.
                    Character character = tutorialCharacterTemplate.GetRandomCharacter(GlobalDatabase, TextManager);
                    character.InitCharacter(GlobalDatabase.MiscDatabase.AllAchievements);
                    character.OnEmbarkOnQuest(false);
                    tutorialCharacters.Add(character);
                    GlobalDatabase.OnAddedRecruitedCharacter(character);
                }
                
                
                // The tutorial party gets a copy of a database inventory looked up by a fixed ID,
                // so addItem does not change the stored asset.
                Inventory tutorialInventory = Instantiate(GlobalDatabase.GetInventory("b001314d-3abc-4fcf-8d0b-430b6abffc08"));
                foreach (ItemStack.ItemStackStruct item in TutorialItems)
                {
                    tutorialInventory.addItem(item.BaseItem, item.Amount);
                }
                globalSceneManager.SetDataForQuest(tutorialCharacters, GlobalDatabase.CurrentQuest, null, tutorialInventory);
                // OnSceneLoaded already made the tutorial quest CurrentQuest through this method
                // while the flag was still false; now that it is set, this only loads its assets.
                LoadAssetsForScene(globalSceneManager);

                // Every camp dialogue becomes available as a new instance for the tutorial run.
                foreach (CampDialogue campDialogue in GlobalDatabase.MiscDatabase.AllCampDialogue)
                {
                    GlobalDatabase.AvailableCampDialogues.Add(campDialogue.GetNewInstance() as CampDialogue);
                }
            }

        }
        else
        {
            // Reached when the previous scene is neither the hub nor the main menu, for example
            // when this scene is played directly.
            TestPlayIntro = true;
            List<Character> tempList = new List<Character>();
            foreach (Character character in TestCharacters)
            {
                Character instance = Instantiate(character);
                instance.InitCharacter(GlobalDatabase.MiscDatabase.AllAchievements);
                instance.OnEmbarkOnQuest(false);
                tempList.Add(instance);
            }
            Cursor.SetCursor(GlobalVariableTable.GetInstance().NormalCursor, new Vector2(0.5f, 0.5f), CursorMode.ForceSoftware);
            Inventory testInventory = Instantiate(TestInventory);
            foreach (ItemStack.ItemStackStruct item in TestItemStacks)
            {
                testInventory.addItem(item.BaseItem, item.Amount);
            }
            // In the LoadAssetsForScene call that follows, the non-main-menu branch instantiates
            // TestQuest when no quest is set yet.
            globalSceneManager.SetDataForQuest(tempList, GlobalDatabase.CurrentQuest, null, testInventory);
            LoadAssetsForScene(globalSceneManager);

            // Rewriting LastScene to the hub sends the test start through the fresh-dungeon branch
            // below. When the previous scene was a battle, LastScene stays as it is and only
            // InitQuest(false) runs there.
            if (globalSceneManager.LastScene != "BattleScene")
            {
                //Damit die Stadtszene nicht mitgeladen wird, wenn man direkt die QuestMapScene spielt.
                globalSceneManager.LastScene = "CityHubScene";
            }
            foreach (CampDialogue campDialogue in GlobalDatabase.MiscDatabase.AllCampDialogue)
            {
                GlobalDatabase.AvailableCampDialogues.Add(Instantiate(campDialogue));
            }
        }

        // Every manager below gets the same EventManager and GlobalDatabase, and they are
        // initialized only after the party and quest data above are set.
        QuestMapManager.Init(EventManager, globalSoundManager, TextManager, GlobalDatabase, globalSceneManager);
        GameMenu.Init(globalSceneManager, TextManager, EventManager, globalSoundManager);

        // QuestManager listens for BATTLE_OVER from here on; it is added for UPDATE_QUESTGOALS
        // only when the intro fade completes in PlayIntro.
        EventManager.addListener(QuestManager, Event.EventTypes.BATTLE_OVER);
        TutorialManager.Init(EventManager, TextManager, GlobalDatabase, globalSoundManager);

        QuestManager.Init(EventManager, GlobalDatabase);
        CameraManager.InitEvents(EventManager, GlobalDatabase);
        EffectManager.Init(EventManager);
        BattleManager.Init(TextManager, globalSoundManager, EventManager, GlobalDatabase, globalSceneManager.ControllerInputManager);
        AchievementManager.RegisterAsListener(EventManager);

        QuickMessageManager.Init(TextManager, EventManager, globalSoundManager);
        DungeonV2.Init(GlobalDatabase);
        RandomDungeonGenerator.Init(GlobalDatabase);

        AdventurerOverviewUIQuestMap.Init(EventManager, globalSoundManager, TextManager, GlobalDatabase, globalSceneManager);
        EventPopup.Init(GlobalDatabase, EventManager, TextManager);

        GlobalDatabase.InitSteamAchievementManager(EventManager);


        // Builds the map. A hub or tutorial start generates a new dungeon, a main-menu start
        // rebuilds the saved one, and any other origin (a test start after a battle) only
        // initializes the quest.
        if (globalSceneManager.LastScene == "CityHubScene" || Tutorial == true)
        {
            QuestManager.InitQuest(false);

            // Active map effects are rebuilt in this order: location effects, then any pending
            // blessing, then the quest's own effects.
            GlobalDatabase.CurrentQuestMapEffects.Clear();
            foreach (QuestMapEffect questMapEffect in GlobalDatabase.CurrentQuest.QuestLocation.LocationEffects)
            {
                GlobalDatabase.CurrentQuestMapEffects.Add(questMapEffect);
            }
            if(GlobalDatabase.CurrentActiveBlessing != null)
            {
                GlobalDatabase.CurrentQuestMapEffects.Add(GlobalDatabase.CurrentActiveBlessing);
                // The blessing is used up here, so it applies to this one quest only.
                GlobalDatabase.CurrentActiveBlessing = null;
            }
            foreach (QuestMapEffect questMapEffect in GlobalDatabase.CurrentQuest.QuestMapEffects)
            {
                GlobalDatabase.CurrentQuestMapEffects.Add(questMapEffect);
            }


            globalSceneManager.SetProgressString(GeneratingDungeonString.GetLocalizedString());
            // Generation runs synchronously; only drawing the dungeon is a coroutine.
            RandomDungeonGenerator.GenerateNewDungeon();

            CoroutineDone = false;
            globalSceneManager.SetProgressString(DrawingDungeonString.GetLocalizedString());
            // Started on the scene manager rather than on this object, then polled each fixed
            // update until CoroutineDone turns true.
            globalSceneManager.StartCoroutine(RandomDungeonGenerator.DrawDungeon(this, globalSceneManager));
            while (CoroutineDone == false)
            {
                yield return new WaitForFixedUpdate();
            }

            globalSceneManager.SetProgressString(SpawningEventString.GetLocalizedString());

            // Points of interest, enemies and the adventurer figure are placed only after the
            // drawing coroutine has finished.
            DungeonV2.SpawnPointOfInterestObjects(GlobalDatabase.CurrentQuest);
            globalSceneManager.SetProgressString(SpawningEnemiesString.GetLocalizedString());
            DungeonV2.SpawnEnemies();

            yield return new WaitForFixedUpdate();
            globalSceneManager.SetProgressString(SpawningAdventurerString.GetLocalizedString());
            DungeonV2.SpawnAdventurerFigure(globalSceneManager.ControllerInputManager);

            QuestMapManager.StartQuest();
        }
        else if (globalSceneManager.LastScene == "MainMenuScene")
        {
            QuestManager.InitQuest(true);

            // Marks the run as restored from a save, which PlayIntro reads.
            LoadedFromSave = true;

            CoroutineDone = false;
            globalSceneManager.SetProgressString(DrawingDungeonString.GetLocalizedString());
            // This DrawDungeon overload rebuilds the map from the saved DungeonV2Information, and
            // the figure is then placed from the same saved data.
            globalSceneManager.StartCoroutine(RandomDungeonGenerator.DrawDungeon(GlobalDatabase.DungeonV2Information, globalSceneManager, this));
            while (CoroutineDone == false)
            {
                yield return new WaitForFixedUpdate();
            }

            DungeonV2.SpawnAdventurerFigure(GlobalDatabase.DungeonV2Information, globalSceneManager.ControllerInputManager);
            QuestMapManager.ContinueQuest();

            QuestManager.UpdateQuestGoalsSimple();
        }
        else
        {
            QuestManager.InitQuest(false);
        }
        // Runs for every database character on every path, after the dungeon is built.
        foreach (Character character in GlobalDatabase.AllCharacters)
        {
            character.InitManagers(EventManager, GlobalDatabase, globalSoundManager);
        }
        globalSceneManager.InitProgress = 10;

        CoroutineDone = false;
        globalSceneManager.SetProgressString(DrawingMapString.GetLocalizedString());
        // Map drawing uses the same CoroutineDone handshake, so the flag is cleared first.
        globalSceneManager.StartCoroutine(QuestMapUI.CreateMap(DungeonV2, this));
        while (CoroutineDone == false)
        {
            yield return new WaitForFixedUpdate();
        }
        // The hotkey progress text appears only when no controller is connected, but hotkeys are
        // initialized either way.
        if (!globalSceneManager.ControllerInputManager.GetConnectState())
        {
            globalSceneManager.SetProgressString(InitializedHotkeysString.GetLocalizedString());
        }
        foreach (Transform transform in RootObjectsInScene)
        {
            UtilityClass.InitializeAudioCliptScripts(transform, globalSoundManager);
            UtilityClass.InitializeHotkeys(transform, TextManager, EventManager, globalSceneManager.ControllerInputManager);
            yield return new WaitForFixedUpdate();
        }
        InitSkillCheckTiles(GlobalDatabase.CurrentQuest);

        // The black mask starts visible; PlayIntro fades it out and hides it.
        InitialScreenBlackMask.gameObject.SetActive(true);
        if (TestPlayIntro == true)
        {
            PlayIntro(globalSceneManager, globalSoundManager);
        }

        GlobalDatabase.BattleStarted = false; //Um das Asynchrone Battle Laden erkennen zu können, braucht es das.
        
        QuestMapManager.IntroNotDone = false; //Damit das Auto-Charschilder anzeigen nicht vor allem anderen kommt.
        globalSceneManager.OnInitDone();

    }

    /// <summary>
    /// Passes the current quest to every skill-check tile under the quest map.
    /// </summary>
    public void InitSkillCheckTiles(BaseQuest baseQuest)
    {
        // Passing true includes inactive tiles, so hidden tiles are set up too.
        foreach (SkillcheckTile skillCheckTile in DungeonV2.QuestMapTransform.GetComponentsInChildren<SkillcheckTile>(true))
        {
            skillCheckTile.InitSkillCheckTile(baseQuest);
        }
    }

    /// <summary>
    /// Undoes OnFeedbackFormOpened step by step. It restores the saved time scale rather than 1, so
    /// a pause that was already active before the form opened stays in place.
    /// </summary>
    public override void OnFeedbackFormClosed()
    {
        QuestMapManager.RemoveLock(this);
        QuestMapManager.GameMenu.SetAvailable(GameMenuAvailable);
        Time.timeScale = PreviousTimeScale;
        UtilityClass.SetAllHotKeysActive(true, EventManager);
    }

    /// <summary>
    /// Pauses the map while the feedback form is open. The time scale and game menu availability
    /// are saved before they are overridden, so OnFeedbackFormClosed can restore them.
    /// </summary>
    public override void OnFeedbackFormOpened()
    {
        PreviousTimeScale = Time.timeScale;
        QuestMapManager.AddLock(this);
        GameMenuAvailable = QuestMapManager.GameMenu.IsAvailable();
        QuestMapManager.GameMenu.SetAvailable(false);
        Time.timeScale = 0f;
        UtilityClass.SetAllHotKeysActive(false, EventManager);
    }

    /// <summary>
    /// Hides and locks the cursor, disables the game menu and locks the map, then fades the black
    /// mask out. Everything that starts play waits in the completion callback; the rain sound, map
    /// centering and elite tutorial below run at once.
    /// </summary>
    public override void PlayIntro(GlobalSceneManager globalSceneManager, GlobalSoundManager globalSoundManager)
    {
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        try
        {
            DungeonV2.AdventurerFigure.CheckTraps();
        }
        catch (System.Exception)
        {
            //An Trap hängt kein Skillcheck-Event dran, sollte als nicht weiter kritsch ignoriert werden.
        }
        QuestMapManager.AddLock(this);
        GameMenu.SetAvailable(false);
        // The value runs from 1 to 0 over 2 seconds and is written as the mask's alpha, so the
        // screen goes from fully black to clear.
        LeanTween.value(1, 0, 2).setOnUpdate((float value) =>
        {
            InitialScreenBlackMask.color = new Color(0, 0, 0, value);
        }).setOnComplete(() =>
        {
            GameMenu.SetAvailable(true);
            InitialScreenBlackMask.gameObject.SetActive(false);
            QuestMapManager.RemoveLock(this);
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            QuestLocation questLocation = GlobalDatabase.CurrentQuest.QuestLocation;

            // Quest-goal updates are listened to from here on, then applied once right away.
            EventManager.addListener(QuestManager, Event.EventTypes.UPDATE_QUESTGOALS);

            globalSoundManager.ChangeBGMTo(questLocation.MainTheme);

            QuestManager.UpdateQuestGoals();

            DungeonV2.AdventurerFigure.StartControllerInput();

            // A new run opens with the special quest's starting dialogue, otherwise its starting
            // event, otherwise the quest overview; other quest categories always open the
            // overview.
            if (LoadedFromSave == false)
            {
                if (GlobalDatabase.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
                {
                    SpecialQuest specialQuest = GlobalDatabase.CurrentQuest as SpecialQuest;
                    if (specialQuest.StartingDialogue != null)
                    {
                        globalSoundManager.BGMAudioSource.clip = questLocation.MainTheme;
                        DungeonV2.StartPlayDialogue(specialQuest.StartingDialogue);
                    }
                    else if (specialQuest.StartingEvent != null)
                    {
                        globalSoundManager.BGMAudioSource.clip = questLocation.MainTheme;
                        QuestMapManager.WorldEventManager.StartEvent(specialQuest.StartingEvent, QuestMapManager, QuestMapManager.TextManager);
                    }
                    else
                    {
                        QuestMapManager.OpenQuestOverview();
                    }
                }
                else
                {
                    QuestMapManager.OpenQuestOverview();
                }
            }
            else
            {
                // A restored run ends as failed at once when the quest is marked failed or no
                // character is alive (count 0); otherwise the goals are checked for completion.
                if (GlobalDatabase.QuestFailed == true || QuestMapManager.GetLivingCharacters().Count <= 0)
                {
                    QuestMapManager.CompleteQuest(false);
                }
                else
                {
                    QuestManager.CheckQuestgoalsCompleted();
                }
            }
        });

        if (QuestMapManager.IsRaining())
        {
            globalSoundManager.PlayEffectSound(RainingSoundEffect, true);
        }


        QuestMapUI.CenterMapOnPlayer();

        // The elite tutorial event fires only when the dungeon has elites and the database flag is
        // still false.
        if (DungeonV2.DungeonHasGeneratedElites() && GlobalDatabase.EliteTutorial == false)
        {
            QuestMapManager.EventManager.triggerEvent(Event.EventTypes.ELITE_TUTORIAL, null);
        }
    }

    /// <summary>
    /// Makes sure a current quest exists and loads its assets. From the main menu it only swaps in
    /// a tutorial quest copy while the intro has not played; from any other scene it fills an empty
    /// CurrentQuest with a TestQuest copy.
    /// </summary>
    public override void LoadAssetsForScene(GlobalSceneManager globalSceneManager)
    {
        // Finds the database itself, so it does not rely on InitScene having done so first.
        UtilityClass.FindGlobalDatabase(ref GlobalDatabase);
        if (globalSceneManager.LastScene == "MainMenuScene")
        {
            if (GlobalDatabase.QuestmapIntroductionPlayed == false)
            {
                GlobalDatabase.CurrentQuest = Instantiate(TutorialQuest);
            }
        }
        else
        {
            if (GlobalDatabase.CurrentQuest == null)
            {
                GlobalDatabase.CurrentQuest = Instantiate(TestQuest);
            }
        }
        // When no quest was set or created, nothing is loaded.
        if (GlobalDatabase.CurrentQuest != null)
        {
            GlobalDatabase.CurrentQuest.LoadAsset(globalSceneManager);
        }
    }

    public override void UnloadScene()
    {

    }

    /// <summary>
    /// Clears the switcher's handlers, so a running map transition no longer calls back into them.
    /// </summary>
    public override void OnLoadNextScene()
    {
        QuestMapManager.SceneSwitcher.InterruptSwitch();
    }
}
