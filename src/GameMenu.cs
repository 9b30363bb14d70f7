using System;
using System.Collections.Generic;
using System.Linq            ;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// This script handles basically everything related to the game menu, both ingame and in the main menu.
/// </summary>
public class GameMenu : MonoBehaviour, IMessageBoxHandler, IListener, ControllerInputWindow.IControllerInputWindowHandler
{

    /// <summary>
    /// Buttons whose interactable state follows Available; see SetAvailable.
    /// </summary>
    public List<Button> RelatedButtons = new List<Button>();
    /// <summary>
    /// This is a list of all gameobject which are currently blocking the game menu right now.
    /// </summary>
    public List<GameObject> Locks = new List<GameObject>();
    /// <summary>
    /// This is a list of all gameobject which are currently blocking the game menu right now, specifically for saving the game.
    /// </summary>
    public List<GameObject> SaveLocks = new List<GameObject>();

    public ControllerInputWindow ControllerInputWindow;
    public List<GeneralButtonUI> GeneralButtonUIs = new List<GeneralButtonUI>();

    //Labels for Warning Message before returning to Menu
    public LocalizedString QuitWarningTitleKey;
    public LocalizedString QuitWarningKey;

    public AeLa.EasyFeedback.FeedbackForm FeedbackForm;
    public GameText.GameTextStruct QuitWarningTitle;
    public GameText.GameTextStruct QuitWarning;
    //The save slot window
    public SaveSlotWindowUI SaveSlotWindowUI;
    //It is a panel window, which should be moved a little
    public RectTransform WindowRectTransform;
    public CanvasGroup WindowCanvasGroup;
    //Referenz to the active game menu gameobject
    public GameObject Window;
    public MessageBox MessageBox;
    public TutorialManager TutorialManager;
    private GlobalSceneManager GlobalSceneManager;
    public OptionsMenuUI OptionsMenuUI;
    public QuestMapManager QuestMapManager;
    /// <summary>
    /// This variable represents if the player actually can call the game menu.
    /// </summary>
    private bool Available =false;
    /// <summary>
    /// This variable represents like saving is allowed.
    /// </summary>
    private bool DontSave = false;
    /// <summary>
    /// These are some gameobjects, which needs to be made (in)active depending on several circumstances.
    /// </summary>
    public GameObject SaveButton, LoadButton, CheckAchievementButton, FeedbackButton;
    
    /// <summary>
    /// THese are the buttons for the quicksave and the quickload.
    /// </summary>
    public GeneralButtonUI QuicksaveButton;
    public GeneralButtonUI QuickloadButton;
    private TextManager TextManager;
    private EventManager EventManager;
    private GlobalSoundManager GlobalSoundManager;

    /// <summary>
    /// This variable represents if the player already opened the game menu.
    /// </summary>
    private bool GameMenuOpened;

    /// <summary>
    /// THis are the keyboard keys for the quicksave and the quickload options.
    /// </summary>
    private KeyCode QuickSaveKey;
    private KeyCode QuickLoadKey;

    /// <summary>
    /// These values are stored while the game menu is open and restored when it is closed.
    /// </summary>
    private bool PreviousCursorVisibility;
    private CursorLockMode PreviousCursorLockmode;
    private float PreviousTimescale;

    public void Init(GlobalSceneManager globalSceneManager,TextManager textManager, EventManager eventManager, GlobalSoundManager globalSoundManager)
    {
        this.GlobalSoundManager = globalSoundManager;
        this.EventManager = eventManager;
        SetAvailable(true);
        this.GlobalSceneManager = globalSceneManager;
        this.TextManager = textManager;
        eventManager.addListener(this, Event.EventTypes.UPDATE_KEYBINDINGS);
        UpdateKeybinding();
        ControllerInputWindow.SetHandler(this);
        foreach (GeneralButtonUI generalButtonUI in this.GeneralButtonUIs)
        {
            generalButtonUI.InitControllerSelectable();
        }
    }

    private void OnDestroy()
    {
        UtilityClass.NullifyAllReferences(this);
    }

    /// <summary>
    ///  Opens the game menu.
    /// </summary>
    public void OpenGameMenu()
    {
        // Escape in the menu or the save warning may have left this set; opening resets the
        // warning to "return to main menu".
        QuitToWindow = false;
        SaveSlotWindowUI.gameObject.SetActive(false);
        OptionsMenuUI.gameObject.SetActive(false);
        // Draws the menu above its siblings; the controller cursor is then moved above the menu so
        // it stays visible.
        transform.SetAsLastSibling();

        if (ControllerInputWindow.ControllerInputManager.GetConnectState() && ControllerInputWindow.ControllerInputManager.ControllerCursor != null)
        {
            ControllerInputWindow.ControllerInputManager.ControllerCursor.transform.SetAsLastSibling();
        }

        if (QuestMapManager != null)
        {
            QuestMapManager.AddLock(this);
        }
        LoadButton.SetActive(true);
        // Saving needs no Iron Man mode, no DontSave flag and no save lock; the height branch
        // below uses the same condition.
        bool saveAllowed = !GlobalSceneManager.Database.IronMan && !DontSave && SaveLocks.Count <= 0;
        SaveButton.SetActive(saveAllowed);
        float windowHeight;
        if (GlobalSceneManager.Database.IronMan || DontSave || SaveLocks.Count > 0)
        {
            // Base height is 280 without the save button and 320 with it; each extra row adds 40,
            // and the quick save/load pair adds 80. Example: save allowed, achievements and
            // feedback shown gives 320 + 40 + 40 = 400.
            windowHeight = 280f;
        }
        else
        {
            windowHeight = 320f;
        }

        CheckAchievementButton.SetActive(GlobalVariableTable.GetInstance().SteamAchievementCheckOption);
        if (GlobalVariableTable.GetInstance().SteamAchievementCheckOption)
        {
            windowHeight += 40f;
        }

        if (GlobalSceneManager.ControllerInputManager.GetConnectState() && !GlobalSceneManager.ControllerInputManager.IsRunningOnSteamDeck())
        {
            FeedbackButton.SetActive(true);
            windowHeight += 40f;
        }
        else
        {
            FeedbackButton.SetActive(false);
        }

        // Quick save/load buttons appear only with a controller connected, because keyboard
        // players use the hotkeys in Update.
        if (GlobalSceneManager.ControllerInputManager.GetConnectState() && !GlobalSceneManager.Database.IronMan)
        {
            QuicksaveButton.gameObject.SetActive(true);
            QuickloadButton.gameObject.SetActive(true);
            windowHeight += 80;
            QuicksaveButton.Button.interactable = !DontSave && !(SaveLocks.Count > 0);
            // Quick load is clickable only once a quick save file exists.
            QuickloadButton.Button.interactable = GlobalSceneManager.SaveSystem.DoesQuickSaveExist();
        }
        else
        {
            QuicksaveButton.gameObject.SetActive(false);
            QuickloadButton.gameObject.SetActive(false);
        }
        WindowRectTransform.sizeDelta = new Vector2(WindowRectTransform.sizeDelta.x, windowHeight);
        // Repeated calls while the menu is open only update the buttons and height; the fade-in
        // and controller lock run once.
        if (this.Window.activeSelf == false)
        {
           
            WindowRectTransform.anchoredPosition = new Vector2(0f, 25f);
            // Controller input stays locked while the window fades in, and controller navigation
            // starts only when the tween completes.
            ControllerInputWindow.ControllerInputManager.AddLock(gameObject);
            UtilityClass.BlendInWindow(WindowCanvasGroup, WindowRectTransform, 0f).setOnComplete(() =>
            {
                ControllerInputWindow.ControllerInputManager.RemoveLock(gameObject);
                ControllerInputWindow.StartControllerInput();
            });
            this.Window.SetActive(true);
        }
        // Time scale and cursor state are stored here and restored in OnGameMenuClosed.
        if (!GameMenuOpened)
        {
            PreviousTimescale = Time.timeScale;
        }
        // The cursor is shown and unlocked only for mouse users; with a controller connected it is
        // left as it is.
        if (!ControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            if (!GameMenuOpened)
            {
                PreviousCursorVisibility = Cursor.visible;
                PreviousCursorLockmode = Cursor.lockState;
            }
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        // Pauses the game while the menu is open.
        Time.timeScale = 0f;
        GameMenuOpened = true;
    }

    public void OpenFeedbackForm()
    {
        FeedbackForm.Show();
    }

    /// <summary>
    /// Restores time scale and cursor if the object is disabled while the menu is open, so the game
    /// does not stay paused.
    /// </summary>
    void OnDisable()
    {
        if (GameMenuOpened)
        {
            OnGameMenuClosed();
        }
    }


    public void CheckAchievements()
    {
        GlobalSceneManager.CheckAllAchievements();
    }
    /// <summary>
    /// The controller check must match the one in OpenGameMenu; if the controller state changed
    /// while the menu was open, the cursor is not restored or is restored from stale values.
    /// </summary>
    private void OnGameMenuClosed()
    {
        if (!ControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            Cursor.visible = PreviousCursorVisibility;
            Cursor.lockState = PreviousCursorLockmode;
        }
        Time.timeScale = PreviousTimescale;
        GameMenuOpened = false;
        ControllerInputWindow.StopControllerInput();
    }

    /// <summary>
    ///  Gets if the player actually can call the game menu.
    /// </summary>
    /// <returns></returns>
    public bool IsAvailable()
    {
        return Available;
    }
    
    /// <summary>
    /// Closes this window and open the tutorial manager window.
    /// </summary>
    public void OpenTutorialManager()
    {
        Close();
        TutorialManager.InitWindow();
        TutorialManager.transform.SetAsLastSibling();
    }

    public bool CanQuickSave()
    {
        // Quick save from the hotkey works only outside the menu, with no save lock, with saving
        // allowed, and while the quest map is not locked.
        return !GameMenuOpened && Available && !GlobalSceneManager.Database.IronMan && !DontSave && SaveLocks.Count <= 0
               && (QuestMapManager == null || !QuestMapManager.IsLocked());
    }

    public bool CanQuickLoad()
    {
        // Quick load is refused in Iron Man mode and when no quick save exists.
        return !GameMenuOpened && Available && !GlobalSceneManager.Database.IronMan && GlobalSceneManager.SaveSystem.DoesQuickSaveExist();
    }

    public void QuickSave()
    {
        if (CanQuickSave())
        {
            GlobalSceneManager.SaveGame("quickSave");
            EventManager.triggerEvent(Event.EventTypes.QUICKSAVED);
        }
    }

    /// <summary>
    /// Adds a locking gameobject, which will lock access to the game menu, until it has been removed.
    /// </summary>
    /// <param name="lockObject"></param>
    public void AddGameMenuLocks(GameObject lockObject)
    {
        // Duplicates are ignored, so one Remove call always releases a lock object.
        if (!Locks.Contains(lockObject))
        {
            Locks.Add(lockObject);
        }
    }

    /// <summary>
    /// Removes a locking gameobject, depending on the parameter gameobject.
    /// </summary>
    /// <param name="lockObject"></param>
    public void RemoveGameMnuLock(GameObject lockObject)
    {
        Locks.Remove(lockObject);
    }
    
    /// <summary>
    /// Adds a locking gameobject, which will lock access to the game saving option in the game menu, until it has been removed.
    /// </summary>
    /// <param name="lockObject"></param>
    public void AddGameMenuSaveLock(GameObject lockObject)
    {
        if (!SaveLocks.Contains(lockObject))
        {
            SaveLocks.Add(lockObject);
        }
    }
    /// <summary>
    /// Removes a locking gameobject, which will lock access to saving with the game menu, depending on the parameter.
    /// </summary>
    /// <param name="lockObject"></param>
    public void RemoveGameMenuSaveLock(GameObject lockObject)
    {
        SaveLocks.Remove(lockObject);
    }
    
    /// <summary>
    /// This function opens the save window and locks the access to the game menu.
    /// </summary>
    public void Save()
    {
        // The menu stays unavailable while the save window is open; something else must call
        // SetAvailable(true) to reopen it.
        SetAvailable(false);
        SaveSlotWindowUI.OpenWindow(global::SaveSlotWindowUI.Modes.SAVE, GlobalSceneManager, TextManager, MessageBox, GlobalSoundManager);
    }

    /// <summary>
    /// This function opens the load window and locks the access to the game menu.
    /// </summary>
    public void LoadGame()
    {
        SetAvailable(false);
        SaveSlotWindowUI.OpenWindow(global::SaveSlotWindowUI.Modes.LOAD, GlobalSceneManager, TextManager, MessageBox, GlobalSoundManager);
    }

    /// <summary>
    ///  Opens the options menu.
    /// </summary>
    public void OpenOptionsMenu()
    {
        // The last argument is true when there is no quest map or its battle manager is inactive,
        // so outside battle.
        this.OptionsMenuUI.InitWindow(GlobalSceneManager.GetGlobalSoundManager(),GlobalSceneManager.Database,GlobalSceneManager,TextManager, EventManager, QuestMapManager == null || !QuestMapManager.BattleManager.gameObject.activeInHierarchy);
    }
    #region quit
    /// <summary>
    /// This function opens a little warning window, whether the player really wants to the main menu.
    /// </summary>
    public void SaveWarning()
    {
        string confirmText = this.TextManager.GetTextByID("CONFIRM", null);
        string cancelText = this.TextManager.GetTextByID("CANCEL", null);
        string title = UtilityClass.GetLocalizedStringTextWithVariables(QuitWarningTitleKey, QuitWarningTitle);
        string text = UtilityClass.GetLocalizedStringTextWithVariables(QuitWarningKey,QuitWarning);
        MessageBox.InitWindow(title, text,new List<string>(){confirmText,cancelText}, this);
        MessageBox.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Quits to the main menu.
    /// </summary>
    public void QuitToMainMenu()
    {
        QuitToWindow = false;
        // In Iron Man mode the game saves on its own (if allowed) and quits without a warning;
        // otherwise the player confirms through the message box.
        if (GlobalSceneManager.Database.IronMan)
        {
            if (!DontSave && SaveLocks.Count <= 0)
            {
                GlobalSceneManager.SaveGame();
            }
            SwitchToMainMenu();
        }
        else
        {
            SaveWarning();
        }
    }

    private void SwitchToMainMenu()
    {
        GlobalSceneManager.LoadNextScene("MainMenuScene", "MainMenuScene", false);
    }

    /// <summary>
    /// Quits the game.
    /// </summary>
    public void QuitGame()
    {
        
        // Read in HandleOption to choose between quitting the application and returning to the
        // main menu after confirmation.
        QuitToWindow = true;
        if (GlobalSceneManager.Database.IronMan)
        {
            if (!DontSave && SaveLocks.Count <= 0)
            {
                GlobalSceneManager.SaveGame();
            }
            Application.Quit();
        }
        else
        {
            SaveWarning();
        }

        
    }
    private bool QuitToWindow = false;
    #endregion
    /// <summary>
    ///  Updates the keybinding, because the quicksave and quickload buttons can have a different button assigned by the player.
    /// </summary>
    private void UpdateKeybinding()
    {
        GlobalVariableTable.HotKeyStandardKey standardKey = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.EXPLORATION_KEYQUICKSAVE);
        // The player's binding comes from PlayerPrefs under "HOTKEY" plus the hotkey name; the
        // standard key is the fallback.
        this.QuickSaveKey = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.EXPLORATION_KEYQUICKSAVE.ToString(), (int)(standardKey.StandardKeycode));
        standardKey = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.EXPLORATION_KEYQUICKLOAD);
        this.QuickLoadKey = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.EXPLORATION_KEYQUICKLOAD.ToString(), (int)(standardKey.StandardKeycode));
    }

    /// <summary>
    /// Gets if the game menu can be opened.
    /// </summary>
    /// <returns></returns>
    public bool CanBeOpened()
    {
        // Opening needs no lock object, Available set, and a window not already shown.
        return Locks.Count <= 0 && Available && !Window.activeSelf;
    }
    
    /// <summary>
    /// Every frame, the game menu checks if the user wants to open the game menu, uses quicksave or uses quickload.
    /// </summary>
    void Update ()
    {
	
        // Escape toggles the menu: it opens when allowed and closes when open and available.
        if (Input.GetKeyUp(KeyCode.Escape) && CanBeOpened())
        {
            OpenGameMenu();
        }
        else if (Input.GetKeyUp(KeyCode.Escape) && Available && Window.activeSelf)
        {
            GlobalSceneManager.GetGlobalSoundManager().PlayButtonClickedSound();
            Close();

        }

        if (Input.GetKeyUp(QuickSaveKey) && CanQuickSave())
        {
            QuickSave();
        }

        if (Input.GetKeyUp(QuickLoadKey) && CanQuickLoad())
        {
            // Blocks the menu while the quick save loads.
            SetAvailable(false);
            GlobalSceneManager.LoadQuickSave();

        }
    }

    /// <summary>
    /// Unlike QuickSave, this does not check CanQuickSave; it relies on the button's interactable
    /// state set in OpenGameMenu.
    /// </summary>
    public void ControllerQuicksave()
    {
        GlobalSceneManager.SaveGame("quickSave");
        EventManager.triggerEvent(Event.EventTypes.QUICKSAVED);
        Close();
    }

    public void ControllerQuickload()
    {
        if (GlobalSceneManager.SaveSystem.DoesQuickSaveExist())
        {
            SetAvailable(false);
            GlobalSceneManager.LoadQuickSave();
        }
    }

    /// <summary>
    /// This function closes the game menu.
    /// </summary>
	public void Close()
	{
	    // Restores time and cursor before the window is hidden; OnDisable only does it again if
	    // GameMenuOpened is still true.
	    this.OnGameMenuClosed();
		this.Window.gameObject.SetActive(false);
	    if (this.QuestMapManager != null)
	    {
		    this.QuestMapManager.RemoveLock(this);
	    }
	}

    /// <summary>
    /// This function sets like the player can open the game menu depending on the parameter available. It also changes all related button behaviours.
    /// </summary>
    /// <param name="available"></param>
    public void SetAvailable(bool available)
    {
        this.Available = available;
        if (RelatedButtons != null)
        {
            foreach (Button button in RelatedButtons)
            {
                if (button != null)
                {
                    button.interactable = this.Available;
                }
            }
        }

    }

    /// <summary>
    /// A true parameter forbids saving, despite the parameter name.
    /// </summary>
    public void SetDontSave(bool available)
    {
        this.DontSave = available;
    }
#region messagewindow handler
    /// <summary>
    /// Index 0 is the confirm button, matching the option order in SaveWarning; cancel does
    /// nothing.
    /// </summary>
    public void HandleOption(int index)
    {
        if (index == 0)
        {
            if (QuitToWindow)
            {
                Application.Quit();
            }
            else
            {
                SwitchToMainMenu();
            }

            Close();
        }
    }

    public void HandleConfirm()
    {

    }

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_KEYBINDINGS)
        {
            UpdateKeybinding();
        }
    }
#endregion

#region controller interface


    public void OnContinueInput()
    {
        
    }

    public void OnStartInput()
    {
        
    }

    public void OnSouthButton()
    {
        
    }

    /// <summary>
    /// The east button closes the menu, like Escape.
    /// </summary>
    public void OnEastButton()
    {
        GlobalSoundManager.PlayButtonClickedSound();
        Close();
    }

    public void OnNorthButton()
    {
        
    }

    public void OnWestButton()
    {
        
    }

    public void OnMoveRight()
    {
        
    }

    public void OnMoveLeft()
    {
        
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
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
#endregion
}
