/*
 * Sets up the main menu scene: on the first menu load of a session it checks the configuration ini
 * file and loads it into the database when a stored preference asks for it. It then shows the
 * version, finds the event and text managers, and initializes the base scene, the menu and the
 * new-game-plus panels before reporting that setup is done. Along the way it scans save files to
 * decide whether Continue is offered. Most other lifecycle overrides are empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using System;
using MyBox;
using System.Runtime.Serialization;

public class MainMenuSceneInitManager : InitSceneManager
{
    public IniFileParser IniFileParser;
    public MainMenu MainMenu;
    public NewGamePlusSetting NewGamePlusSetting;
    public AdventurerCharacterOverviewCharacterChangerUI AdventurerCharacterOverviewCharacterChangerUI;
    public AdventurerOverviewUINGPlus AdventurerOverviewUINGPlus;
    private TextManager TextManager;
    private EventManager EventManager;
    public TMPro.TextMeshProUGUI VersionText;
    public GameObject ContinueButton;
    public GameObject NewGamePlusButton;
    public string NGPAchievementCheck;
    public ControllerInputWindow InitialControllerInputWindow;

    /// <summary>
    /// Hides Continue first, so it stays hidden unless some save file can be read, then hands the
    /// newest readable save to MainMenu.
    /// </summary>
    public void CheckContinue()
    {
        ContinueButton.SetActive(false);

        IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new SaveDataBinder() };
        // Sorting newest first means the loop takes the most recent readable file: if the newest
        // is unreadable and the second newest is readable, the second is used.
        List<FileInfo> files = new DirectoryInfo(Application.persistentDataPath).GetFiles("*.save").OrderByDescending(f => f.LastWriteTime).ToArray().ToList();
        if(files.Count > 0)
        {
            foreach (FileInfo file in files)
            {
                Stream stream = new FileStream(file.FullName, FileMode.Open);
                SaveData saveData = null;
                try
                {
                    saveData = formatter.Deserialize(stream) as SaveData;
                }
                catch (Exception)
                {
                    // An unreadable file becomes a placeholder marked Corrupted and named after
                    // the file without its extension, so the check below skips it.
                    saveData = new SaveData();
                    saveData.SaveName = file.Name.Replace(".save", "");
                    saveData.Corrupted = true;
                }
                stream.Close();

                if (!saveData.Corrupted)
                {
                    MainMenu.SetContinueSave(saveData);
                    ContinueButton.SetActive(true);
                    break;
                }
            }
        }
    }

    public override IEnumerator InitScene(GlobalSceneManager globalSceneManager, GlobalSoundManager globalSoundManager)
    {
        // A null texture restores the system default cursor image.
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);

        // The flag is set below on every path, so later returns to the menu skip the ini check.
        if (!globalSceneManager.IniFileLoaded)
        {
            IniFileParser.CheckFile("OAConfig");
            if (PlayerPrefs.GetInt("USE_INI_FILE", 0) == 1)
            {
                IniFileParser.LoadConfiguration("OAConfig", globalSceneManager.Database);
            }
        }

        VersionText.text = "V" + Application.version;
        globalSceneManager.IniFileLoaded = true;

        Time.timeScale = 1.0f;

        UtilityClass.FindEventManager(ref EventManager);
        UtilityClass.FindTextManager(ref TextManager);

        BaseInit(globalSceneManager.ControllerInputManager, EventManager, globalSceneManager);
        MainMenu.Init(globalSceneManager, globalSoundManager, TextManager, EventManager, globalSceneManager.ControllerInputManager);

        // Runs after MainMenu.Init, because it passes the chosen save to the menu.
        CheckContinue();

        globalSceneManager.Database.GlobalVariableTable = GlobalVariableTable.GetInstance();
        // The database loads only once, before the panels below that receive it.
        if (!globalSceneManager.Database.DatabasesAreLoaded())
            globalSceneManager.Database.LoadAsset(globalSceneManager);

        AdventurerOverviewUINGPlus.Init(EventManager, globalSoundManager, TextManager, globalSceneManager.Database, globalSceneManager);
        AdventurerCharacterOverviewCharacterChangerUI.Init(globalSoundManager, globalSceneManager.Database);
        NewGamePlusSetting.Init(globalSceneManager.Database, TextManager, globalSoundManager, globalSceneManager, globalSceneManager.ControllerInputManager);

        globalSceneManager.OnInitDone();

        yield return null;
    }

    public override void LoadAssetsForScene(GlobalSceneManager globalSceneManager)
    {

    }

    public override void OnFeedbackFormClosed()
    {
    }

    public override void OnFeedbackFormOpened()
    {
    }

    public override void PlayIntro(GlobalSceneManager globalSceneManager, GlobalSoundManager globalSoundManager)
    {
        // Leaves the cursor visible and free for mouse use in the menu.
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    public override void UnloadScene()
    {
        
    }

    public override void OnLoadNextScene()
    {

    }

    
}
