/*
 * Runs as a single persistent object that moves the game between scenes behind a loading screen
 * and loads or saves games. LoadNextScene fades a black overlay in and out around a random loading
 * screen, then leaves Update to step through LoadingState each frame. Update waits for the
 * databases, loads NextScene in single mode, then waits for the asset loads that OnSceneLoaded
 * starts through the scene's InitSceneManager, runs InitScene, and finally waits for input or
 * auto-start. When a save is loaded, LoadingSaveAsync runs alongside, copies the save into
 * Database and patches older saves; the LoadingSave flag keeps the screen up until it finishes.
 */
using MyBox;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Rendering.Universal;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public class GlobalSceneManager : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    /// <summary>
    /// Addressables handles registered while a scene loads, from single loads and from the batch
    /// load. UnloadAssets releases every handle and empties the list on the next non-additive scene
    /// load, so handles added here are held until then.
    /// </summary>
    private List<AsyncOperationHandle> AssetsGameObjectLoaded = new List<AsyncOperationHandle>();

    /// <summary>
    /// Collected through AddAssetReferencesToLoadTogeter and loaded as one batch by Update once
    /// individual loads have settled. OnSceneLoaded clears it for each new scene.
    /// </summary>
    private List<AssetReference> AssetReferencesToLoadTogether = new List<AssetReference>();

    #region Localization

    public LocalizedString LoadingDatabaseString;
    public LocalizedString LoadingAssetsString;
    public LocalizedString InitializingSceneString;
    public LocalizedString LoadingSceneString;
    public LocalizedString StoryCompletedString;
    /// <summary>
    /// Registered with this object as its handler in Awake, started in LoadNextScene and stopped in
    /// ContinueFromLoadingScreen, so controller buttons reach the On... handlers below only while a
    /// loading screen is up.
    /// </summary>
    public ControllerInputWindow ControllerInputWindow;
    /// <summary>
    /// Overlay faded 0 to 1 and back to 0 around the switch to the loading screen; it is
    /// interactable and blocks raycasts only during the first fade.
    /// </summary>
    public CanvasGroup BlackImage;
    public bool GameJustStarted;
    public bool IniFileLoaded;
    public VolumeProfile VolumeProfile;
    #endregion

    #region Scene Manager Routine

    /// <summary>
    /// A transition moves NO_LOADING, START_LOADING, LOADING_CHECK_DATABASES, LOADING, LOADING_DONE
    /// and back to NO_LOADING. Update acts only on the last three listed before NO_LOADING.
    /// START_LOADING only marks the wait for the second overlay fade, and OnSceneLoaded forces
    /// LOADING for any non-additive load.
    /// </summary>
    public enum LoadingStates
    {
        NO_LOADING,
        START_LOADING,
        LOADING,
        LOADING_DONE,
        LOADING_CHECK_DATABASES
    }

    /// <summary>
    /// Claimed by the first instance in Awake; any later copy destroys its own GameObject.
    /// </summary>
    private static GlobalSceneManager Instance;
    GlobalSoundManager GlobalSoundManager;
    private EventManager EventManager;
    public Database Database;
    public ControllerInputManager ControllerInputManager;
    public LoadingScreen LoadingScreen;

    /// <summary>
    /// First holds the additive database scene load, then the single-mode load of NextScene. Its
    /// progress drives the bar, and ContinueFromLoadingScreen sets it to null.
    /// </summary>
    private AsyncOperation LoadingOperation;
    public List<CustomLoadingScreen> LoadingScreens;
    public Image LoadingImage;
    public TextMeshProUGUI TriviaText;
    public SaveSystem SaveSystem;
    #endregion

    #region Init Scene

    InitSceneManager CurrentSceneManager;
    /// <summary>
    /// Added to the scene-load percent in Update. LoadNextScene resets it to 0 and OnInitDone sets
    /// it to 20, so 80 from the scene plus 20 from init gives 100.
    /// </summary>
    public int InitProgress;
    public DateTime LastTimeStamp;
    public LoadingStates LoadingState;
    public string LastScene;
    public string CurrentScene;
    public string NextScene;

    #endregion

    #region Assets Loading Routine
    bool AssetsLoading;

    private bool AssetFinalLoadingStart;
    private bool AssetFinalLoadingDone;
    #endregion


    public const string QUEST_MAP_SCENE = "QuestMapScene";
    public const string CITY_HUB_SCENE = "CityHubScene";
    public const string BATTLE_SCENE = "BattleScene";
    public const string MAIN_MENU_SCENE = "MainMenuScene";
    public const string INTRO_SCENE = "INTRO";
    public const string DATABASE_SCENE = "LoadingDatabaseScene";

    public string CurrentSaveName;

    private string ProgressString;
    /// <summary>
    /// Set to 10 only by LoadDatabaseScene. Update counts it down one step per frame once the
    /// databases report loaded, so that first load starts on the eleventh such frame. Later
    /// transitions find it at 0 and start at once.
    /// </summary>
    private int LoadingDDataBaseCounter;
    public bool InitDone = false;
    /// <summary>
    /// True from LoadSave until LoadingSaveAsync ends. While it is set, Update keeps the loading
    /// screen at 100% and never enters LOADING_DONE.
    /// </summary>
    public bool LoadingSave;

    Bloom Bloom;

    /// <summary>
    /// Number of single asset loads in flight: OnAssetStartedLoaded adds one and
    /// OnAssetFinishedLoading subtracts one. The batch load waits until this is zero or less.
    /// </summary>
    [SerializeField]
    private int AssetLoadingCounter;

    /// <summary>
    /// Grace period before the batch load. OnSceneLoaded sets it to 1, each started load raises it
    /// to at least 0.3, and Update subtracts frame time while assets load. The batch waits until it
    /// reaches zero or less.
    /// </summary>
    [SerializeField]
    private float AssetLoadingTimer;

    /// <summary>
    /// Stored by LoadSave and read after the scene switch by LoadingSaveAsync and by the version
    /// check in TempCorrection.
    /// </summary>
    SaveData SaveDataToLoad;

    private void Awake()
    {
        GameJustStarted = true;
        InitDone = false;
        // Only the first instance survives scene loads and does the one-time lookups of the sound
        // manager and database. Any later copy destroys itself.
        if (Instance == null)
        {
            Instance = this;
            UnityEngine.Object.DontDestroyOnLoad(gameObject);
            LoadingState = LoadingStates.NO_LOADING;
            UtilityClass.FindSoundManager(ref GlobalSoundManager);
            UtilityClass.FindGlobalDatabase(ref Database);
            ControllerInputWindow.SetHandler(this);
        }
        else
            Destroy(gameObject);
    }

    /// <summary>
    /// Additive mode matters: OnSceneLoaded only logs additive loads, so this load does not reset
    /// or start the per-scene asset pipeline.
    /// </summary>
    public void LoadDatabaseScene()
    {
        LoadingDDataBaseCounter = 10;
        LoadingOperation = SceneManager.LoadSceneAsync(DATABASE_SCENE, LoadSceneMode.Additive);
    }

    /// <summary>
    /// Runs the UtilityClass lookup on every call with the cached field passed by ref, then returns
    /// that field.
    /// </summary>
    public GlobalSoundManager GetGlobalSoundManager()
    {
        UtilityClass.FindSoundManager(ref GlobalSoundManager);
        return GlobalSoundManager;
    }

    public EventManager GetEventManager()
    {
        UtilityClass.FindEventManager(ref EventManager);
        return EventManager;
    }

    /// <summary>
    /// Fetches the Bloom override from VolumeProfile only until one is found. The PlayerPrefs key
    /// BLOOM_SETTING turns it on only when it holds 1; a missing key reads as 0, so bloom is off.
    /// </summary>
    public void UpdateBloom()
    {
        if (Bloom == null)
        {
            VolumeProfile.TryGet(out Bloom);
        }
        if (Bloom != null)
        {
            Bloom.active = PlayerPrefs.GetInt("BLOOM_SETTING", 0) == 1;
        }
    }

    /// <summary>
    /// Does nothing until UpdateBloom has cached Bloom; IsBloomActive likewise returns false before
    /// then.
    /// </summary>
    public void SetBloom(bool active)
    {
        if (Bloom != null)
            Bloom.active = active;
    }

    public bool IsBloomActive()
    {
        return Bloom != null && Bloom.active == true;
    }

    /// <summary>
    /// Pushes the text to the loading screen at once. Direct writes to ProgressString in Update
    /// appear only with the next UpdateProgress call.
    /// </summary>
    public void SetProgressString(string operation)
    {
        ProgressString = operation;
        LoadingScreen.UpdateProgressTextImmediately(ProgressString);
    }
    //Check if database are done loading, if so start Init, check if init is done, then start next scene so Init can be run whole level start.
    private void Update()
    {
        // Any exception in the state machine is caught below, so one failing frame sends the
        // player to LOADING_DONE instead of a stuck loading screen.
        try
        {
            //From loading screen, all databases initialized check.
            if (LoadingState == LoadingStates.LOADING_CHECK_DATABASES)
            {
                if (Database.DatabasesAreLoaded())
                {
                    // Example: after LoadDatabaseScene the counter is 10, so ten frames with
                    // loaded databases decrement it and the eleventh starts the scene load.
                    if (LoadingDDataBaseCounter <= 0)
                    {
                        InitDone = false;
                        AssetsLoading = false;
                        // Single mode replaces every loaded scene; objects kept by
                        // DontDestroyOnLoad, like this one, survive. AssetsLoading stays false
                        // until OnSceneLoaded turns it on for the new scene.
                        LoadingOperation = SceneManager.LoadSceneAsync(NextScene, LoadSceneMode.Single);
                        LoadingState = LoadingStates.LOADING;
                    }
                    else
                    {
                        LoadingDDataBaseCounter--;
                    }
                }
                else
                {
                    //Used for showing loading while the databases are not loaded yet.
                    if (LoadingOperation != null)
                    {
                        // The database phase fills only the first 30% of the bar; for example,
                        // progress 0.5 shows 15.
                        int loadingPercent = Mathf.RoundToInt(LoadingOperation.progress * 30);
                        LoadingScreen.UpdateProgress(loadingPercent, LoadingDatabaseString.GetLocalizedString());
                    }
                    else
                    {
                        Debug.LogError("No loading operation for Databases");
                    }
                }
            }
            else if (LoadingState == LoadingStates.LOADING)
            {
                if (AssetsLoading)
                {
                    ProgressString = LoadingAssetsString.GetLocalizedString();
                    // The batch starts once, only when the grace timer has run out, no single
                    // loads are pending and it has not started for this scene.
                    // AssetFinalLoadingStart is cleared only by OnSceneLoaded.
                    if (AssetLoadingTimer <= 0 && AssetLoadingCounter <= 0 && !AssetFinalLoadingStart)
                    {
                        AssetFinalLoadingStart = true;
                        if (AssetReferencesToLoadTogether.Count > 0)
                        {
                            AsyncOperationHandle<IList<object>> handle = Addressables.LoadAssetsAsync<object>(AssetReferencesToLoadTogether, null, Addressables.MergeMode.None);
                            // Both a pending and an already finished batch end with
                            // AssetFinalLoadingDone set. The handle is stored either way, so
                            // UnloadAssets releases it on the next scene load.
                            if (!handle.IsDone)
                            {
                                handle.Completed += (AsyncOperationHandle<IList<object>> handleInner) =>
                                {
                                    AssetFinalLoadingDone = true;
                                };
                            }
                            else
                            {
                                AssetFinalLoadingDone = true;
                            }
                            AssetsGameObjectLoaded.Add(handle);
                        }
                        else
                        {
                            AssetFinalLoadingDone = true;
                        }
                    }

                    // Runs InitScene once per scene. Clearing AssetsLoading stops this whole
                    // block, and InitDone then stays set until the next transition.
                    if (!InitDone && AssetFinalLoadingDone)
                    {
                        SetProgressString(InitializingSceneString.GetLocalizedString());
                        InitScene();
                        AssetsLoading = false;
                        AssetFinalLoadingDone = false;
                    }
                    // The timer counts down only while this block runs, so the 1 second set by
                    // OnSceneLoaded is measured in frame time.
                    AssetLoadingTimer -= Time.deltaTime;
                }
                if (LoadingOperation != null)
                {
                    if (!LoadingOperation.isDone)
                    {
                        ProgressString = LoadingSceneString.GetLocalizedString();
                    }
                    // Before init finishes, the bar shows scene progress scaled to 0–80 plus
                    // InitProgress; for example, progress 0.5 gives 40. Once InitDone is set, it
                    // shows 100.
                    int loadingPercent = Mathf.RoundToInt(LoadingOperation.progress * 80) + InitProgress;
                    if (InitDone)
                    {
                        loadingPercent = 100;
                        // Finishing needs the scene load complete and no save still being applied;
                        // otherwise the bar holds at 100 and this check repeats each frame.
                        if (LoadingOperation.isDone && !LoadingSave)
                        {
                            LoadingState = LoadingStates.LOADING_DONE;

                            if (!Database.AutoStartSceneAfterLoad)
                                LoadingScreen.LoadingDone();
                            else
                                LoadingScreen.LoadingDoneNoTextChange();
                            // Unused assets are unloaded and memory collected once per transition,
                            // while the loading screen still hides the scene.
                            Resources.UnloadUnusedAssets();
                            GC.Collect();
                        }
                    }
                    LoadingScreen.UpdateProgress(loadingPercent, ProgressString);
                }
            }

            else if (LoadingState == LoadingStates.LOADING_DONE)
            {
                // With auto-start on, the first LOADING_DONE frame continues by itself. Otherwise
                // any key continues, and controller buttons come through the handler methods at
                // the end of the class.
                if (Input.anyKey || Database.AutoStartSceneAfterLoad)
                    ContinueFromLoadingScreen();
            }
        }
        catch (Exception ex)
        {
            // The failure path shows the finished loading screen and raises SOMETHING_WENTWRONG
            // through a freshly looked-up EventManager, then logs the exception.
            LoadingState = LoadingStates.LOADING_DONE;
            LoadingScreen.LoadingDone();
            EventManager eventManager = null;
            UtilityClass.FindEventManager(ref eventManager).triggerEvent(Event.EventTypes.SOMETHING_WENTWRONG, null);
            Debug.LogError(ex);
        }
    }

    /// <summary>
    /// References are appended as given, duplicates included. Only those added before the batch
    /// starts in Update are part of that scene's batch.
    /// </summary>
    public void AddAssetReferencesToLoadTogeter(List<AssetReference> assetReferences)
    {
        AssetReferencesToLoadTogether.AddRange(assetReferences);
    }

    /// <summary>
    /// Marks init complete for Update, which then forces the bar to 100 and clears the progress
    /// text.
    /// </summary>
    public void OnInitDone()
    {
        InitProgress = 20;
        ProgressString = "";
        InitDone = true;
    }

    /// <summary>
    /// Each started load delays the batch by at least 0.3 seconds. Example: a timer at 0.1 is
    /// raised to 0.3, while one at 0.8 stays at 0.8.
    /// </summary>
    public void OnAssetStartedLoaded()
    {
        AssetLoadingCounter++;
        if (AssetLoadingTimer <= 0.3f)
            AssetLoadingTimer = 0.3f;
    }

    /// <summary>
    /// Expected to pair with one earlier OnAssetStartedLoaded call; the handle is kept so
    /// UnloadAssets can release it on the next scene load.
    /// </summary>
    public void OnAssetFinishedLoading(AsyncOperationHandle handle)
    {
        AssetLoadingCounter--;
        AssetsGameObjectLoaded.Add(handle);
    }

    public void AddAssetHandle(AsyncOperationHandle handle)
    {
        AssetsGameObjectLoaded.Add(handle);
    }

    /// <summary>
    /// Called from OnSceneLoaded before the new scene registers its loads, so it releases what the
    /// previous scene loaded.
    /// </summary>
    void UnloadAssets()
    {
        foreach (AsyncOperationHandle handle in AssetsGameObjectLoaded)
        {
            Addressables.Release(handle);
        }
        AssetsGameObjectLoaded.Clear();
    }

    /// <summary>
    /// Does nothing when no quick save exists; otherwise it goes through the normal LoadSave path.
    /// </summary>
    public void LoadQuickSave()
    {
        if (SaveSystem.DoesQuickSaveExist())
        {
            LoadSave(SaveSystem.GetQuickSave());
        }
    }

    /// <summary>
    /// With one slot or fewer, the name is always autosave. Otherwise, while slots remain, it
    /// returns the first unused name in the order autosave, autosave2, autosave3 and so on.
    /// Example: with 3 slots and saves autosave and autosave3, it returns autosave2. When the slots
    /// are full, it returns the name of the last entry in GetAutoSaves, so the order of that list
    /// decides which save is overwritten.
    /// </summary>
    public string GetNextSaveName()
    {
        if (Database.AutoSaveSlots <= 1)
            return "autosave";
        else
        {
            string autosaveName =  "autosave";
            List<SaveData> autoSaves = SaveSystem.GetAutoSaves();
            if (autoSaves.Count < Database.AutoSaveSlots)
            {
                for (int i = 1; i <= Database.AutoSaveSlots; i++)
                {
                    string name = "autosave";
                    if(i > 1)
                        name += i.ToString();

                    bool nameExist = false;
                    foreach (SaveData save in autoSaves)
                    {
                        if(save.SaveName == name)
                        {
                            nameExist = true;
                            break;
                        }
                    }
                    if(!nameExist)
                        return name;
                }
                // Reached only if every candidate name is already taken although fewer saves than
                // slots exist.
                return autosaveName;
            }
            else
            {
                return autoSaves.Last().SaveName;
            }
        }
    }

    /// <summary>
    /// A null save is ignored. IronMan saves keep their own name so later saves overwrite them;
    /// other saves switch to the next autosave name. Every branch passes fromSave true, so
    /// LastScene becomes MAIN_MENU_SCENE and LoadingSaveAsync runs.
    /// </summary>
    public void LoadSave(SaveData saveData)
    {
        if (saveData == null)
            return;
        else
        {
            LastTimeStamp = DateTime.Now;
            LoadingSave = true;
            if(saveData.SaveDataGeneral.IronMan)
            {
                CurrentSaveName = saveData.SaveName;
            }
            else
            {
                CurrentSaveName = GetNextSaveName();
            }

            this.SaveDataToLoad = saveData;
            // A save still at INTRO_SCENE does not reload the intro; it starts at the city hub
            // when the tutorial is skipped and at the quest map otherwise.
            if (saveData.CurrentScene != INTRO_SCENE)
            {
                LoadNextScene(MAIN_MENU_SCENE, saveData.CurrentScene, true);
            }
            else
            {
                if (saveData.SaveDataGeneral.SkipTutorial)
                {
                    LoadNextScene(MAIN_MENU_SCENE, CITY_HUB_SCENE, true);
                } else
                {
                    LoadNextScene(MAIN_MENU_SCENE, QUEST_MAP_SCENE, true);
                }
            }
        }

    }

    public void DeleteSave(string saveName)
    {
        SaveSystem.DeleteSave(saveName);
    }

    #region Default this days content

    /// <summary>
    /// Content lists set in the inspector and copied into Database for loaded saves that lack them.
    /// </summary>
    public List<EventDialogue> EventDialoguesToAdd = new List<EventDialogue>();

    public List<HubsceneEvent> HubsceneEventsToAdd = new List<HubsceneEvent>();

    public List<Assignment> AssignmentsToAdd = new List<Assignment>();

    public List<GameObjective> SideGameObjectivesToAdd = new List<GameObjective>();

    public List<CampDialogue> CampDialoguesToAdd = new List<CampDialogue>();

    public List<SpecialQuest> SpecialQuestsToAdd = new List<SpecialQuest>();

    /// <summary>
    /// Runs from LoadingSaveAsync only while Database.SaintUpdate is false and sets it at the end,
    /// so it applies once per save. Camp dialogues, objectives, special quests and hub events are
    /// added as GetNewInstance copies, and assignments as new states. Event dialogues are added as
    /// the same objects with no duplicate check. Hub events marked NotRandomlyTriggerable are left
    /// out.
    /// </summary>
    private void AddSaintUpdate()
    {
        foreach(CampDialogue campDialogue in CampDialoguesToAdd)
        {
            Database.AvailableCampDialogues.Add(campDialogue.GetNewInstance() as CampDialogue);
        }

        Database.OpenEventDialogues.AddRange(EventDialoguesToAdd);

        foreach (GameObjective gameObjective in SideGameObjectivesToAdd)
        {
            Database.SideObjectivesLeft.Add(gameObjective.GetNewInstance() as GameObjective);
        }

        foreach (SpecialQuest specialQuest in SpecialQuestsToAdd)
        {
            Database.SpecialQuestsLeft.Add(specialQuest.GetNewInstance() as SpecialQuest);
        }

        foreach (Assignment assignment in AssignmentsToAdd)
        {
            Database.OpenAssignments.Add(assignment.GetAssignmentState());
        }

        foreach (HubsceneEvent hubsceneEvent in HubsceneEventsToAdd)
        {
            if(!hubsceneEvent.NotRandomlyTriggerable)
                Database.PossibleHubsceneEvents.Add(hubsceneEvent.GetNewInstance() as HubsceneEvent);
        }

        Database.SaintUpdate = true;
    }

    public List<EventDialogue> WitchEventDialoguesToAdd = new List<EventDialogue>();
    public List<Assignment> WitchAssignmentsToAdd = new List<Assignment>();
    public List<GameObjective> WitchSideGameObjectivesToAdd = new List<GameObjective>();
    public List<SpecialQuest> WitchSpecialQuestsToAdd = new List<SpecialQuest>();
    /// <summary>
    /// Runs once per save through the WitchUpdate flag. Unlike AddSaintUpdate, it skips event
    /// dialogues already open, active or finished, and then Distinct removes duplicate entries
    /// already in the open list.
    /// </summary>
    private void AddWitchupdate()
    {
        foreach(EventDialogue eventDialogue in WitchEventDialoguesToAdd)
        {
            if(!(Database.OpenEventDialogues.Contains(eventDialogue) || Database.ActiveEventDialogues.Contains(eventDialogue) || Database.FinishedEventDialogues.Contains(eventDialogue)))
            {
                Database.OpenEventDialogues.Add(eventDialogue);
            }
        }
        Database.OpenEventDialogues = Database.OpenEventDialogues.Distinct().ToList();

        foreach (GameObjective gameObjective in WitchSideGameObjectivesToAdd)
        {
            Database.SideObjectivesLeft.Add(gameObjective.GetNewInstance() as GameObjective);
        }

        foreach (SpecialQuest specialQuest in WitchSpecialQuestsToAdd)
        {
            Database.SpecialQuestsLeft.Add(specialQuest.GetNewInstance() as SpecialQuest);
        }

        foreach (Assignment assignment in WitchAssignmentsToAdd)
        {
            Database.OpenAssignments.Add(assignment.GetAssignmentState());
        }
        Database.WitchUpdate = true;
    }

    /// <summary>
    /// One entry per version threshold, filled in the inspector. Each list must be non-null because
    /// UpdateContent loops over all of them without checks.
    /// </summary>
    [Serializable]
    public struct NewVersionContent{
        public float Version;
        public List<EventDialogue> EventDialoguesToAdd;
        public List<HubsceneEvent> HubsceneEventsToAdd;
        public List<Assignment> AssignmentsToAdd;
        public List<GameObjective> SideGameObjectivesToAdd;
        public List<CampDialogue> CampDialoguesToAdd;
        public List<SpecialQuest> SpecialQuestsToAdd;
    }
    public List<NewVersionContent> NewVersionContents = new List<NewVersionContent>();
    /// <summary>
    /// Applies each entry whose Version is above the save's version, in list order. Example: a 1.2
    /// save with entries for 1.1, 1.3 and 1.5 gets the 1.3 and 1.5 content. Only event dialogues
    /// are checked for duplicates.
    /// </summary>
    private void UpdateContent(float version)
    {
        // Only for saves whose parsed version equals 1.16f: keeps the first hub event with each ID
        // and drops the later ones.
        if(version == 1.16f)
        {
            List<HubsceneEvent> hubsceneEvents = new List<HubsceneEvent>();
            foreach (HubsceneEvent hubsceneEvent in Database.PossibleHubsceneEvents)
            {
                if (hubsceneEvents.FirstOrDefault(eve => eve.ID == hubsceneEvent.ID) == null)
                {
                    hubsceneEvents.Add(hubsceneEvent);
                }
            }

            Database.PossibleHubsceneEvents = hubsceneEvents;
        }
        foreach (NewVersionContent newVersionContent in NewVersionContents)
        {
            if(version < newVersionContent.Version)
            {
                foreach (CampDialogue campDialogue in newVersionContent.CampDialoguesToAdd)
                {
                    Database.AvailableCampDialogues.Add(campDialogue.GetNewInstance() as CampDialogue);
                }

                foreach (EventDialogue eventDialogue in newVersionContent.EventDialoguesToAdd)
                {

                    if (!(Database.OpenEventDialogues.Contains(eventDialogue) || Database.ActiveEventDialogues.Contains(eventDialogue) || Database.FinishedEventDialogues.Contains(eventDialogue)))
                    {
                        Database.OpenEventDialogues.Add(eventDialogue);
                    }
                }

                foreach (GameObjective gameObjective in newVersionContent.SideGameObjectivesToAdd)
                {
                    Database.SideObjectivesLeft.Add(gameObjective.GetNewInstance() as GameObjective);
                }

                foreach (SpecialQuest specialQuest in newVersionContent.SpecialQuestsToAdd)
                {
                    Database.SpecialQuestsLeft.Add(specialQuest.GetNewInstance() as SpecialQuest);
                }

                foreach (Assignment assignment in newVersionContent.AssignmentsToAdd)
                {
                    Database.OpenAssignments.Add(assignment.GetAssignmentState());
                }

                foreach (HubsceneEvent hubsceneEvent in newVersionContent.HubsceneEventsToAdd)
                {
                    if (!hubsceneEvent.NotRandomlyTriggerable)
                        Database.PossibleHubsceneEvents.Add(hubsceneEvent.GetNewInstance() as HubsceneEvent);
                }
            }
        }
        // Achievement correction runs only when the manager's NewVersionCheck is above the save
        // version.
        if(Database.SteamAchievementManager.NewVersionCheck > version)
        {
            Database.SteamAchievementManager.CheckAchievementNewVersionCorrection(Database);
        }
    }

    #endregion

    /// <summary>
    /// Started when the second overlay fade ends and runs beside the database wait in Update,
    /// polling once per fixed update until the databases are loaded. Save data is applied first,
    /// then the one-time patches, version content and corrections. Clearing LoadingSave at the end
    /// lets Update leave the loading screen.
    /// </summary>
    public IEnumerator LoadingSaveAsync()
    {
        while (!Database.DatabasesAreLoaded())
        {
            yield return new WaitForFixedUpdate();
        }
        Database.LoadDataGeneral(SaveDataToLoad.SaveDataGeneral);
        Database.LoadHubData(SaveDataToLoad.SaveDataHubScene);
        // Quest map data is loaded only for saves made on the quest map.
        if(SaveDataToLoad.CurrentScene == QUEST_MAP_SCENE)
        {
            Database.LoadSaveQuestMapSceneData(SaveDataToLoad.SaveDataQuestMapScene);
        }

        if (!Database.SaintUpdate)
        {
            AddSaintUpdate();
        }

        if(!Database.WitchUpdate)
        {
            AddWitchupdate();
        }

        // A version string that does not parse as a float skips all version content.
        if (float.TryParse(SaveDataToLoad.SaveDataGeneral.Version, out float saveVersion))
        {
            UpdateContent(saveVersion);
        }
            
        // Corrections run only for saves that have already played the hub scene introduction.
        if (SaveDataToLoad.SaveDataGeneral.HubSceneIntroductionPlayed)
        {
            TempCorrection(SaveDataToLoad.SaveDataGeneral.IsDemo);
        }

        // Demo saves recheck achievements on every load; other saves recheck only until the
        // AchievementCheck flag is set.
        if (SaveDataToLoad.SaveDataGeneral.IsDemo || !Database.AchievementCheck)
        {
            CheckAllAchievements();
        }
        LoadingSave = false;
        yield return null;
    }

    /// <summary>
    /// The coroutine runs on this object, but the flag is set at once, before the check finishes.
    /// </summary>
    public void CheckAllAchievements()
    {
        StartCoroutine(Database.SteamAchievementManager.CheckAllAchievements(Database));
        Database.AchievementCheck = true;
    }

    /// <summary>
    /// Relationships are copied into a list first so the dictionary can be changed during the loop.
    /// If character 1 does not map character 2 to this relationship, it is removed from the
    /// dictionary and from character 2. Otherwise, if character 2 does not map back, it is removed
    /// from character 1. Consistent pairs stay.
    /// </summary>
    private void TempCorrection(bool demo)
    {
        List<RelationShip> relationships = new List<RelationShip>();
        relationships.AddRange(Database.AllRelationships.Values);
        foreach (RelationShip relationShip in relationships)
        {
            int correction = -1;
            if (relationShip.RelatedCharacter1.GetRelationshipTo(relationShip.RelatedCharacter2) != relationShip)
            {
                correction = 0;
            }
            else if (relationShip.RelatedCharacter2.GetRelationshipTo(relationShip.RelatedCharacter1) != relationShip)
            {
                correction = 1;
            }

            switch (correction)
            {
                case 0:
                    Database.AllRelationships.Remove(relationShip.ID);
                    if (relationShip.RelatedCharacter2 != null)
                    {
                        relationShip.RelatedCharacter2.RemoveRelationship(relationShip);
                    }
                    break;
                case 1:
                    Database.AllRelationships.Remove(relationShip.ID);
                    if (relationShip.RelatedCharacter1 != null)
                    {
                        relationShip.RelatedCharacter1.RemoveRelationship(relationShip);
                    }
                    break;
                default:
                    break;
            }
        }

        // Unlocks proposals for saves that reached the proposal story point without the flag.
        if(!Database.ProposalUnlocked)
        {
            if (Database.StoryPointReached(StoryManager.StoryPoints.GUILD_PROPOSALS_DIALOGUE))
                Database.ProposalUnlocked = true;
        }
        // Only saves below 1.42 get CompletedQuestsSuccess assigned from CompletedQuests.
        if(float.TryParse(SaveDataToLoad.SaveDataGeneral.Version, out float savedVersion) && savedVersion < 1.42f)
        {
            Database.CompletedQuestsSuccess = Database.CompletedQuests;
        }

        // The training cap is 2 plus the LevelIncrease of each researched training-ground upgrade;
        // researched upgrades of 1 and 2 give 5. It only raises MaxLevelTraining and never lowers
        // it.
        int maxLevelReachedInTraining = 2;
        foreach (GuildUpgrade guildUpgrade in Database.CurrentGuildUpgrades)
        {
            if (guildUpgrade.UpgradeType == GuildUpgrade.UpgradeTypes.TRAININGSGROUND_UPGRADE && guildUpgrade.Researched)
            {
                maxLevelReachedInTraining += guildUpgrade.LevelIncrease;
            }  
            
            // Researched teambuilding upgrades also reach their story point if it is missing.
            if(guildUpgrade.UpgradeType == GuildUpgrade.UpgradeTypes.TEAMBUILDING_EXCERCISE_UNLOCKED && guildUpgrade.Researched && !Database.StoryPointReached(StoryManager.StoryPoints.TEAMBUILDING_EXCERCISE_UNLOCKED))
            {
                Database.OnStoryPointReached(StoryManager.StoryPoints.TEAMBUILDING_EXCERCISE_UNLOCKED);
            }
        }
        if(Database.MaxLevelTraining < maxLevelReachedInTraining)
        {
            Database.MaxLevelTraining = maxLevelReachedInTraining;
        }

        // A special quest is re-added when it is neither left nor available, repeats after loss,
        // has a story outcome on success whose story point is not yet reached, and is not the
        // current quest.
        foreach (BaseQuest baseQuest in Database.QuestsDatabase.AllQuests)
        {
            if (baseQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
            {
                SpecialQuest specialQuest = baseQuest as SpecialQuest;
                if (Database.SpecialQuestsLeft.FirstOrDefault(quest => quest.ID == specialQuest.ID) == null)
                {
                    if (Database.CurrentAvailableQuests.FirstOrDefault(quest => quest.ID == specialQuest.ID) == null)
                    {
                        if (specialQuest.RepeatableAfterLoss && specialQuest.StoryOutcomeSuccess && !Database.StoryPointReached(specialQuest.RelatedStoryPointToCompleteOnSuccess) && (!(Database.CurrentQuest != null && Database.CurrentQuest.ID == specialQuest.ID)))
                        {
                            Database.SpecialQuestsLeft.Add(specialQuest.GetNewInstance() as SpecialQuest);
                        }
                    }
                }
            }
        }

        // Repeatable assignments that are neither open nor active get a fresh state.
        foreach (Assignment assignment in Database.MiscDatabase.AllAssignments)
        {
            if (assignment.Repeatable)
            {
                if (Database.OpenAssignments.FirstOrDefault(assignmentState => assignmentState.Assignment.ID == assignment.ID) == null)
                {
                    if(Database.ActiveAssignments.FirstOrDefault(assignmentState => assignmentState.Assignment.ID == assignment.ID) == null)
                    {
                        Database.OpenAssignments.Add(assignment.GetAssignmentState());
                    }
                }
            }
        }

        // Party unlock is restored from a researched PARTY_SYSTEM upgrade, only when the
        // NGPSetting KeepProposals is on.
        if(Database.NGPSetting.KeepProposals && !Database.PartyUnlocked)
        {
            if(Database.CurrentGuildUpgrades.FirstOrDefault(upgrade => upgrade.UpgradeType == GuildUpgrade.UpgradeTypes.PARTY_SYSTEM && upgrade.Researched) != null)
            {
                Database.PartyUnlocked = true;
            }
        }
        //Demo.
        if (demo)
        {
            // Demo saves get any demo special quest they lack, matched by ID.
            foreach (SpecialQuest specialQuest in SpecialQuestsAddToDemo)
            {
                if (Database.SpecialQuestsLeft.FirstOrDefault(quest => quest.ID == specialQuest.ID) == null)
                {
                    Database.SpecialQuestsLeft.Add(specialQuest.GetNewInstance() as SpecialQuest);
                }
            }
        }
        // Removes the first match by ID from both the available quests and the special quests
        // left.
        foreach (BaseQuest baseQuest in QuestsToRemove)
        {
            BaseQuest questToRemove = Database.CurrentAvailableQuests.FirstOrDefault(quest => quest.ID == baseQuest.ID);
            if (questToRemove != null)
            {
                Database.CurrentAvailableQuests.Remove(questToRemove);
            }

            questToRemove = Database.SpecialQuestsLeft.FirstOrDefault(quest => quest.ID == baseQuest.ID);
            if(questToRemove != null)
            {
                Database.SpecialQuestsLeft.Remove(questToRemove as SpecialQuest);
            }
        }

        // Keeps the first special quest for each ID. Quests whose success story point is already
        // reached are dropped only when StoryOutcomeSuccess is set.
        List<SpecialQuest> specialQuests = new List<SpecialQuest>();
        foreach (SpecialQuest specialQuest in Database.SpecialQuestsLeft)
        {
            if(specialQuests.FirstOrDefault(quest => quest.ID == specialQuest.ID) == null)
            {
                if (!specialQuest.StoryOutcomeSuccess || !Database.StoryPointReached(specialQuest.RelatedStoryPointToCompleteOnSuccess))
                {
                    specialQuests.Add(specialQuest);
                }
            }
        }

        Database.SpecialQuestsLeft = specialQuests;

        // Applies the same filter to available special quests; other categories are kept
        // unconditionally, duplicates included.
        List<BaseQuest> quests = new List<BaseQuest>();
        foreach (BaseQuest baseQuest in Database.CurrentAvailableQuests)
        {
            if(baseQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
            {
                if(quests.FirstOrDefault(quest => quest.ID == baseQuest.ID) == null)
                {
                    SpecialQuest specialQuest = baseQuest as SpecialQuest;
                    if (!specialQuest.StoryOutcomeSuccess || !Database.StoryPointReached(specialQuest.RelatedStoryPointToCompleteOnSuccess))
                    {
                        quests.Add(baseQuest);
                    }
                }
            }
            else
                quests.Add(baseQuest);
        }
        Database.CurrentAvailableQuests = quests;

        // Rechecks open achievements and skill amount for each recruited character after the
        // changes above.
        foreach(Character character in Database.GetRecruitedCharacters())
        {
            foreach (Achievement achivement in character.GetOpenAchievements())
            {
                achivement.CheckCondition();
            }
            character.CheckSkillAmount();
        }

    }

    /// <summary>
    /// Has no initializer here; TempCorrection loops over it, so it must be non-null when that
    /// runs.
    /// </summary>
    public List<SpecialQuest> QuestsToRemove;
    public List<SpecialQuest> SpecialQuestsAddToDemo = new List<SpecialQuest>();
    /// <summary>
    /// Unless IronMan is set, the save name becomes the guild master name followed by the localized
    /// story-completed text in localized parentheses. IronMan keeps the current name. Errors are
    /// logged and SOMETHING_WENTWRONG is raised, not rethrown.
    /// </summary>
    public void SaveGameForNGP()
    {
        try
        {
            if (!Database.IronMan)
                CurrentSaveName = Database.GuildMasterName + UtilityClass.GetLocalizedLeftParenthese() + StoryCompletedString.GetLocalizedString() + UtilityClass.GetLocalizedRightParenthese();
            SaveSystem.Save(CurrentSaveName);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            EventManager eventManager = null;
            eventManager = UtilityClass.FindEventManager(ref eventManager);
            eventManager?.triggerEvent(Event.EventTypes.SOMETHING_WENTWRONG, null);
        }
    }

    /// <summary>
    /// Non-IronMan games rotate through autosave slots through GetNextSaveName; IronMan games
    /// always overwrite CurrentSaveName.
    /// </summary>
    public void SaveGame()
    {
        try
        {
            if (!Database.IronMan)
                CurrentSaveName = GetNextSaveName();
            SaveSystem.Save(CurrentSaveName);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            EventManager eventManager = null;
            eventManager = UtilityClass.FindEventManager(ref eventManager);
            eventManager?.triggerEvent(Event.EventTypes.SOMETHING_WENTWRONG, null);
        }
    }

    /// <summary>
    /// Unlike the other save methods, it neither catches exceptions nor changes CurrentSaveName,
    /// and it returns the SaveData.
    /// </summary>
    public SaveData SaveGame(string name)
    {
        return SaveSystem.Save(name);
    }

    /// <summary>
    /// Wraps the call in a coroutine; the intro call happens on the first step and the coroutine
    /// ends on the next frame.
    /// </summary>
    public IEnumerator PlayIntro(InitSceneManager initSceneManager)
    {
        initSceneManager.PlayIntro(this, GlobalSoundManager);
        yield return null;
    }

    /// <summary>
    /// Scene load callbacks reach this object only while it is enabled.
    /// </summary>
    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// Looks up the scene manager only while none is cached; with none found, the scale is not
    /// applied.
    /// </summary>
    public void ScaleCanvas(float value)
    {
        if (CurrentSceneManager == null)
        {
            CurrentSceneManager = UtilityClass.FindInitSceneManager();
        }

        if (CurrentSceneManager != null)
        {
            CurrentSceneManager.UpdateUIScale(value);
        }
    }

    //Because this is called before the next level is loaded, we will load assets when this is loaded.
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Additive loads, such as the database scene, only log. A single load resets the whole
        // asset pipeline for the new scene, releases the previous scene's handles, and then lets
        // the scene's InitSceneManager register its loads. The timer of 1 holds the batch for
        // about a second even when nothing is registered.
        if (mode != LoadSceneMode.Additive)
        {
            if (CurrentSceneManager == null)
            {
                CurrentSceneManager = UtilityClass.FindInitSceneManager();
            }
            if (LoadingState != LoadingStates.LOADING)
            {
                LoadingState = LoadingStates.LOADING;
            }
            CurrentScene = scene.name;
            UnloadAssets();
            AssetReferencesToLoadTogether.Clear();
            AssetLoadingTimer = 1;
            AssetLoadingCounter = 0;
            AssetsLoading = true;
            AssetFinalLoadingDone = false;
            AssetFinalLoadingStart = false;
            CurrentSceneManager.LoadAssetsForScene(this);

        }
        else
            Debug.Log("Database loaded");
    }

    /// <summary>
    /// Two chained 0.3 second tweens that ignore time scale, so they also run while the game is
    /// paused. The first fade covers the screen and blocks input; when it completes, the game is
    /// unpaused, audio stops, LastScene is recorded and a random loading screen is shown. When the
    /// second fade completes, the database wait starts and, for saves, LoadingSaveAsync.
    /// LoadingScreens must hold an entry to pick; with a controller connected, it must hold one
    /// that is not PC_ONLY.
    /// </summary>
    public void LoadNextScene(string currentScene, string scene, bool fromSave)
    {
        if(CurrentSceneManager != null)
        {
            CurrentSceneManager.OnLoadNextScene();
        }
        ControllerInputManager.OnSceneChange();
        ControllerInputWindow.StartControllerInput();
        InitProgress = 0;
        BlackImage.alpha = 0;
        BlackImage.interactable = true;
        BlackImage.blocksRaycasts = true;
        LeanTween.value(BlackImage.gameObject, 0, 1, 0.3f).setOnUpdate((float value) => BlackImage.alpha = value).setIgnoreTimeScale(true).setOnComplete(()=> {
            if(Time.timeScale <= 0)
                Time.timeScale = 1;
            BlackImage.interactable = false;
            BlackImage.blocksRaycasts = false;
            GlobalSoundManager.PublicFadeOutBGM();
            GlobalSoundManager.StopLoopSoundEffects();

            // Loads from a save always record MAIN_MENU_SCENE as the previous scene, whatever
            // currentScene was passed.
            if (!fromSave)
            {
                LastScene = currentScene;
            }
            else
            {
                LastScene = MAIN_MENU_SCENE;

            }
            InitDone = false;
            NextScene = scene;

            LoadingState = LoadingStates.START_LOADING;
            CustomLoadingScreen customLoadingScreen = null;
            if (ControllerInputManager.GetConnectState())
            {
                List<CustomLoadingScreen> noPCLoadingScreen = LoadingScreens.Where(loadingScreen => !(loadingScreen.LoadingScreenType == CustomLoadingScreen.LoadingScreenTypes.PC_ONLY)).ToList();
                customLoadingScreen = noPCLoadingScreen[UnityEngine.Random.Range(0, noPCLoadingScreen.Count)];
            }
            else
            {
                customLoadingScreen = LoadingScreens[UnityEngine.Random.Range(0, LoadingScreens.Count)];
            }
            SetLoadingScreen(customLoadingScreen);
            LoadingScreen.gameObject.SetActive(true);

            LeanTween.value(BlackImage.gameObject, 1, 0, 0.3f).setOnUpdate((float value) => BlackImage.alpha = value).setIgnoreTimeScale(true).setOnComplete(() =>
            {
                StartLoadNextSceneAsync();
                if (fromSave)
                    StartCoroutine(LoadingSaveAsync());
            });
        });
    }

    /// <summary>
    /// The sprite is always replaced. For a type the switch does not handle, TriviaText keeps the
    /// previous screen's text.
    /// </summary>
    public void SetLoadingScreen(CustomLoadingScreen customLoadingScreen)
    {
        LoadingImage.sprite = customLoadingScreen.LoadingImage;
        switch (customLoadingScreen.LoadingScreenType)
        {
            // PC_ONLY and DEFAULT always show TriviaTextKey. INPUTTYPE_SPECIFIC_TEXT shows
            // the controller text only while a controller is connected.
            case CustomLoadingScreen.LoadingScreenTypes.PC_ONLY:
            case CustomLoadingScreen.LoadingScreenTypes.DEFAULT:
                TriviaText.text = customLoadingScreen.TriviaTextKey.GetLocalizedString();
                break;
            case CustomLoadingScreen.LoadingScreenTypes.INPUTTYPE_SPECIFIC_TEXT:
                if(ControllerInputManager.GetConnectState())
                {
                    TriviaText.text = customLoadingScreen.ControllerTriviaTextKey.GetLocalizedString();
                }
                else
                {
                    TriviaText.text = customLoadingScreen.TriviaTextKey.GetLocalizedString();
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Only changes state; Update starts the actual scene load once the databases report loaded.
    /// </summary>
    public void StartLoadNextSceneAsync()
    {
        LoadingState = LoadingStates.LOADING_CHECK_DATABASES;
    }

    /// <summary>
    /// Always looks the scene manager up again. The UI scale is 2 minus CanvasScale; for example,
    /// 1.25 gives 0.75.
    /// </summary>
    public void InitScene()
    {
        CurrentSceneManager = UtilityClass.FindInitSceneManager();
        CurrentSceneManager.UpdateUIScale(2f - Database.CanvasScale);
        StartCoroutine(CurrentSceneManager.InitScene(this, GlobalSoundManager));
    }

    /// <summary>
    /// New games go through LoadSave, so the name set here is kept only for IronMan; other games
    /// switch to the next autosave name.
    /// </summary>
    public void StartNewGame(string saveName, bool ironMan ,bool skipTutorial, Database.Difficulties difficulty, Database.DifficultySettings difficultySettings)
    {
        CurrentSaveName = saveName;
        LastTimeStamp = DateTime.Now;
        SaveData saveData = SaveSystem.StartNewGame(saveName, ironMan, skipTutorial, difficulty, difficultySettings);
        Database.SkipTutorial = skipTutorial;
        LoadSave(saveData);
    }

    /// <summary>
    /// Data is set on the database passed in. Passing fromSave false means LoadingSaveAsync does
    /// not run for this transition.
    /// </summary>
    public void StartNewGamePlus(string saveName, bool ironMan, Database database, List<Character> characters, List<ItemStack> itemStacks)
    {
        CurrentSaveName = saveName;
        LastTimeStamp = System.DateTime.Now;
        database.SetDataForNewGamePlus(characters, itemStacks, ironMan);
        Database.SkipTutorial = true;
        LoadNextScene(MAIN_MENU_SCENE, CITY_HUB_SCENE, false);
    }

    /// <summary>
    /// The inventory is stored as an instantiated copy, so quest changes do not touch the object
    /// passed in.
    /// </summary>
    public void SetDataForQuest(List<Character> adventurers, BaseQuest quest, AdventurerParty adventurerParty, Inventory inventoryForQuest)
    {
        Database.AdventurerParty = adventurerParty;
        Database.Adventurers = adventurers;
        Database.CurrentQuest = quest;
        Database.PartyInventory = Instantiate(inventoryForQuest);
    }

    #region Battle Data
    /// <summary>
    /// Battle setup returned by GetBattleData and the two battle getters below.
    /// </summary>
    public struct BattleData
    {
        public List<QuestPortraitUI> BattleAdventurers;
        public List<BaseNonPlayableCharacter> BattleEnemies;
        public BattleManagerV2.BattleStarts BattleStart;
        public List<ItemStack> AdditionalLoot;
        public MonsterFigure MonsterFigure;
    }

    private BattleData Battle_Data;
    public BattleData GetBattleData()
    {
        return Battle_Data;
    }

    #endregion

    public struct QuestProgess
    {
        public QuestManager QuestManager;
        public QuestMapManager QuestMapManager;
        public Vector3 CameraPosition;
        public float CameraOrthographicSize;
    }

    private QuestProgess Quest_Progress;

    /// <summary>
    /// Applies the stored quest-map camera position and orthographic size.
    /// </summary>
    public void UpdateCamera(QuestMapCamera questMapCamera)
    {
        questMapCamera.transform.position = Quest_Progress.CameraPosition;
        questMapCamera.Camera.orthographicSize = Quest_Progress.CameraOrthographicSize;
    }

    #region External classes Get

    public QuestProgess GetQuestProgess()
    {
        return Quest_Progress;
    }

    /// <summary>
    /// Builds a new list each call, leaving out characters who are dead.
    /// </summary>
    public List<QuestPortraitUI> GetAdventurersForBattle()
    {
        return Battle_Data.BattleAdventurers.Where(portraitUI => !portraitUI.Character.IsCharacterDead()).ToList();
    }
    public List<BaseNonPlayableCharacter> GetEnemiesForBattle() { return Battle_Data.BattleEnemies; }
    #endregion

    private float CurrentTimeScale;

    /// <summary>
    /// Hides and resets the loading screen, and sets NO_LOADING before starting the intro so Update
    /// and the button handlers cannot continue a second time.
    /// </summary>
    private void ContinueFromLoadingScreen()
    {
        ControllerInputWindow.StopControllerInput();
        LoadingScreen.ResetLoadingScreen();
        LoadingScreen.gameObject.SetActive(false);
        InitSceneManager initSceneManager = UtilityClass.FindInitSceneManager();
        LoadingState = LoadingStates.NO_LOADING;
        StartCoroutine(PlayIntro(initSceneManager));
        LoadingOperation = null;
    }

    public void OnContinueInput()
    {

    }

    public void OnStartInput()
    {

    }

    /// <summary>
    /// Each controller handler continues only in LOADING_DONE with auto-start off; with auto-start
    /// on, Update continues by itself.
    /// </summary>
    public void OnSouthButton()
    {
        if (LoadingState == LoadingStates.LOADING_DONE && !Database.AutoStartSceneAfterLoad)
            ContinueFromLoadingScreen();
    }

    public void OnEastButton()
    {
        if (LoadingState == LoadingStates.LOADING_DONE && !Database.AutoStartSceneAfterLoad)
            ContinueFromLoadingScreen();
    }

    public void OnNorthButton()
    {
        if (LoadingState == LoadingStates.LOADING_DONE && !Database.AutoStartSceneAfterLoad)
            ContinueFromLoadingScreen();
    }

    public void OnWestButton()
    {
        if (LoadingState == LoadingStates.LOADING_DONE && !Database.AutoStartSceneAfterLoad)
            ContinueFromLoadingScreen();
    }

    public void OnMoveRight()
    {
        if (LoadingState == LoadingStates.LOADING_DONE && !Database.AutoStartSceneAfterLoad)
            ContinueFromLoadingScreen();
    }

    public void OnMoveLeft()
    {
        if (LoadingState == LoadingStates.LOADING_DONE && !Database.AutoStartSceneAfterLoad)
            ContinueFromLoadingScreen();

    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
        if (LoadingState == LoadingStates.LOADING_DONE && !Database.AutoStartSceneAfterLoad)
            ContinueFromLoadingScreen();

    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
        if (LoadingState == LoadingStates.LOADING_DONE && !Database.AutoStartSceneAfterLoad)
            ContinueFromLoadingScreen();
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        if (LoadingState == LoadingStates.LOADING_DONE && !Database.AutoStartSceneAfterLoad)
            ContinueFromLoadingScreen();
    }
    /// <summary>
    /// The remaining handlers ignore input.
    /// </summary>
    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnMoveUp()
    {
    }

    public void OnMoveDown()
    {
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
    }
}
