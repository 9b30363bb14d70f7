/*
 * Runs an options window that loads saved settings from PlayerPrefs and the shared Database into
 * its controls, and writes them back only when the player applies them. InitWindow must run first:
 * it stores the manager and database references, fills every control, and then leaves the accept
 * button disabled. Control callbacks only enable the accept button or record pending state.
 * OnApply copies control values into the Database and PlayerPrefs, fires update events, and starts
 * a 15 second confirm countdown when the resolution changed. Close undoes unapplied language and
 * canvas scale previews before hiding the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

/// <summary>
/// Also acts as the handler for its ControllerInputWindows, so gamepad buttons can close the window
/// or apply settings.
/// </summary>
public class OptionsMenuUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    public CameraAspectRatioScript CameraAspectRatioScript;
    public TMP_Dropdown ResolutionDropdown;
    public TMP_Dropdown DialogueSpeedDropdown;
    public TMP_Dropdown AutoSaveSlotDropDown;
    public TMP_Dropdown LanguageDropdown;
    public DropDownLocalizedOptions LanguageLocalizedDropDown;
    public TMP_Dropdown TooltipDropdown;
    public Toggle FullScreenToggle;
    public Toggle AutoHideBarToggle;
    public Slider DialogueSoundSlider;
    public Toggle EndTurnWarningToggle;
    public Toggle EndDayWarningToggle;
    public Toggle PathHazardWarningToggle;
    public Toggle DisableCampDialogueToggle;
    public Toggle UnitMarkerToggle;
    public Toggle AnyKeySkipDialogueToggle;
    public Toggle AnyKeySkipEventToggle;
    public Toggle CounterPromptToggle;
    public Toggle ChainPromptToggle;
    public Toggle AutomaticMovementToggle;
    public TMP_Dropdown NoSoundUnitTurnDropdown;
    public Toggle SteamDeckKBMToggle;
    public Toggle RunGameInBackgroundToggle;
    public Toggle SkillLearnPromptToggle;
    public Toggle DisableScreenshakeToggle;
    public Toggle DisableHoverSoundToggle;
    public Toggle UseIniFileToggle;
    public Toggle NoLockCursorToggle;
    public Toggle NoAutoCameraToggle;
    public Toggle NoFlashDialogueToggle;
    public Toggle AutoCenterPortraitsToggle;
    public Toggle InstantCastStanceToggle;
    public Toggle NoDiceAnimationToggle;
    public Toggle EmbarkWarningToggle;
    public Toggle AutoStartSceneToggle;

    public Toggle FastGatherToggle;

    public Button SkipDialogueHotkeyButton;
    public Button SkipEventHotkeyButton;

    /// <summary>
    /// Entry i backs dropdown option i. Index 0 is always the saved resolution, and the others
    /// follow in the order of UtilityClass.SupportedResolutions.
    /// </summary>
    public List<Resolution> CurrentlySupportedResolutions;
    public Slider BGMSlider;
    public Slider SFXSlider;
    public Slider CanvasScaleSlider;
    public GlobalSoundManager GlobalSoundManager;

    public Button AcceptButton;
    /// <summary>
    /// Set by resolution or fullscreen changes. OnApply switches the resolution only when this is
    /// set, and it is cleared again by accepting or reverting.
    /// </summary>
    [SerializeField] bool ChangedResolution;
    public GameObject NewResolutionWindow;
    public TextMeshProUGUI CounterText;

    /// <summary>
    /// Resolution dropdown index that Revert goes back to. It is 0 (the saved resolution) after
    /// loading and moves only when a new resolution is accepted.
    /// </summary>
    int OldResolutionIndex;
    int DialogueSpeedIndex;
    /// <summary>
    /// Fullscreen state that Revert restores. It is read from the screen on load and updated on
    /// accept.
    /// </summary>
    bool OldFullscreenToggle;

    /// <summary>
    /// Binding being edited. It is only meaningful while WaitingForKeybinding is true.
    /// </summary>
    KeybindingUI CurrentBinding;
    bool WaitingForKeybinding;
    public GameObject HotkeyPromptWindow;
    public KeybindingUI[] AllKeybindingUIs;

    Database GlobalDatabase;
    GlobalSceneManager GlobalSceneManager;
    EventManager EventManager;

    /// <summary>
    /// Every KeyCode value. Update scans this array to find which key was pressed while a hotkey is
    /// being rebound.
    /// </summary>
    KeyCode[] AllKeyCodes;

    public GameObject GeneralSettingObject;
    public GameObject KeybindingSettingObject;
    public GameObject DebugSettingObject;
    public GameObject GameplaySettingObject;
    public GameObject DifficultySettingObject;
    public TMP_Dropdown DifficultyDropdown;
    public GameObject DifficultyTab;
    public DifficultyOptionsWindow DifficultyOptionsWindow;
    public ControllerCategoryGroup ControllerCategoryGroup;
    public List<SpecialQuest> AddableSpecialQuests;
    public List<DebugSpecialQuestsAddable> DebugSpecialQuestsAddables;

    public TMP_InputField GuildMasterNameInput;
    public Image ControllerConfirmButto;
    public TextMeshProUGUI ControllerConfirmButtonText;
    public List<ControllerInputWindow> ControllerInputWindows = new();
    public GeneralButtonUI[] Tabs;


    /// <summary>
    /// LevelCap at load or last apply. OnApply compares against it to decide whether to fire
    /// UPDATE_MAXLEVEL_UI.
    /// </summary>
    bool InitialLevelCap;
    /// <summary>
    /// Set by OnLevelGrowthChanges and cleared by OnApply when it fires UPDATE_ENEMYSTRENGTH_UI.
    /// </summary>
    bool EnemyLevelGrowthChange;
    /// <summary>
    /// Difficulty values taken in InitWindow. OnApply compares against them to see which difficulty
    /// effects need refreshing.
    /// </summary>
    float PreviousHealthModifier;
    int PreviousHealPotency;
    int PreviousAccuracy;

    /// <summary>
    /// Localized dropdowns whose option texts are rebuilt whenever the language changes.
    /// </summary>
    public List<global::DropDownLocalizedOptions> DropDownLocalizedOptions = new List<global::DropDownLocalizedOptions>();


    /// <summary>
    /// Builds the resolution list and sets every control from the stored settings. It reads
    /// GlobalDatabase and GlobalSceneManager, so InitWindow must assign them before calling this.
    /// </summary>
    public void LoadResolutions()
    {
        //Define supported resolutions, they can also not be supported actually

        CurrentlySupportedResolutions = new List<Resolution>();

        // Not used further in this method; the list below comes only from
        // UtilityClass.SupportedResolutions.
        Resolution[] monitorResolutions = Screen.resolutions;

        // The saved resolution, or 1280 x 720 when none is stored. It is added first so it lands
        // at index 0.
        Resolution currentResolution = new Resolution() {width = PlayerPrefs.GetInt("SCREEN_WIDTH", 1280), height = PlayerPrefs.GetInt("SCREEN_HEIGHT", 720)};
        CurrentlySupportedResolutions.Add(currentResolution);

        ResolutionDropdown.ClearOptions();

        List<TMP_Dropdown.OptionData> Options = new List<TMP_Dropdown.OptionData>();
        foreach (Resolution resolution in UtilityClass.SupportedResolutions)
        {
            // Resolution is a struct, so when no entry matches, FirstOrDefault returns the default
            // value with height 0. This skips the saved resolution and any duplicates in the
            // supported list.
            Resolution nullChecker = CurrentlySupportedResolutions.FirstOrDefault(res => res.width == resolution.width && res.height == resolution.height);

            //if height = 0, this resolution is not in the list yet
            if (nullChecker.height == 0)
            {
                string aspectRatio = GetAspectRatio(resolution);
                //Add Options
                CurrentlySupportedResolutions.Add(resolution);
                // Label like "1920 x 1080(16:9)", with the aspect suffix from GetAspectRatio
                // appended directly.
                TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData(resolution.width.ToString() + " x " + resolution.height.ToString() + aspectRatio);
                Options.Add(option);
            }
        }

        LocaleIdentifier locale = Application.systemLanguage;
        // Selects the saved language, falling back to the system language code, by its position in
        // SupportedLanguageCodes. This position is the same index that OnChangeLanguage later
        // receives.
        LanguageDropdown.value = GlobalVariableTable.GetInstance().SupportedLanguageCodes.IndexOf(PlayerPrefs.GetString("LANGUAGE", locale.Code));

        DialogueSpeedIndex = PlayerPrefs.GetInt("DIALOGUE_SPEED", 0);
        DialogueSpeedDropdown.value = DialogueSpeedIndex;

        // The dropdown is zero based while the slot count starts at 1. For example, 3 slots
        // selects option 2.
        AutoSaveSlotDropDown.value = GlobalDatabase.AutoSaveSlots - 1;

        // Maps the stored delay back to its dropdown index, the reverse of the switch in OnApply.
        // A delay that matches none of these five values leaves the dropdown unchanged.
        switch (GlobalDatabase.TooltipDelay)
        {
            case 0:
                TooltipDropdown.value = 0;
                break;
            case 0.3f:
                TooltipDropdown.value = 1;
                break;
            case 0.5f:
                TooltipDropdown.value = 2;
                break;
            case 0.75f:
                TooltipDropdown.value = 3;
                break;
            case 1:
                TooltipDropdown.value = 4;
                break;
        }

        OldFullscreenToggle = Screen.fullScreen;
        OldResolutionIndex = 0;
        // Inserted after the loop so that dropdown option 0 is the saved resolution, keeping
        // dropdown indices aligned with CurrentlySupportedResolutions.
        Options.Insert(0, new TMP_Dropdown.OptionData(currentResolution.width.ToString() + " x " + currentResolution.height.ToString() + GetAspectRatio(currentResolution)));
        ResolutionDropdown.AddOptions(Options);

        AutoHideBarToggle.isOn = GlobalDatabase.AutohideBars;
        EndTurnWarningToggle.isOn = GlobalDatabase.WarnSkipTurnAPLeft;
        EndDayWarningToggle.isOn = GlobalDatabase.EndDayWarning;
        PathHazardWarningToggle.isOn = GlobalDatabase.WarnHazardsOnPath;
        DisableCampDialogueToggle.isOn = GlobalDatabase.DisableCampDialogue;
        UnitMarkerToggle.isOn = GlobalDatabase.UnitMarkerActive;
        AutomaticMovementToggle.isOn = GlobalDatabase.AutomaticMovementStart;
        NoSoundUnitTurnDropdown.value = GlobalDatabase.NoNotificationOnUnitsTurn;

        CounterPromptToggle.isOn = GlobalDatabase.PromptCounter;
        ChainPromptToggle.isOn = GlobalDatabase.ChainAttackPrompt;

        SteamDeckKBMToggle.isOn = PlayerPrefs.GetInt("STEAMDECK_KBM", 0) == 1;
        RunGameInBackgroundToggle.isOn = Application.runInBackground;

        SkillLearnPromptToggle.isOn = GlobalDatabase.SkillLearnPrompt;
        DisableScreenshakeToggle.isOn = GlobalDatabase.DisableScreenShake;
        NoLockCursorToggle.isOn = GlobalDatabase.NoLockCursorAnimation;
        NoAutoCameraToggle.isOn = GlobalDatabase.NoAutomaticCameraMovement;
        NoFlashDialogueToggle.isOn = GlobalDatabase.NoWhiteFlashDialogue;

        AutoCenterPortraitsToggle.isOn = GlobalDatabase.AutoCenterPortrait;
        InstantCastStanceToggle.isOn = GlobalDatabase.InstantStanceCast;

        NoDiceAnimationToggle.isOn = GlobalDatabase.NoDiceAnimation;
        EmbarkWarningToggle.isOn = GlobalDatabase.EmbarkWarning;
        AutoStartSceneToggle.isOn = GlobalDatabase.AutoStartSceneAfterLoad;

        // One toggle serves two settings: the controller switch sound while a controller is
        // connected, and the hover sound otherwise. OnApply uses the same test to decide which one
        // to save.
        if (GlobalSceneManager.ControllerInputManager.GetConnectState())
        {
            DisableHoverSoundToggle.isOn = GlobalSoundManager.ControllerSwitchSoundDisabled;
        }
        else
        {
            DisableHoverSoundToggle.isOn = GlobalSoundManager.HoversoundDisabled;
        }

        UseIniFileToggle.isOn = PlayerPrefs.GetInt("USE_INI_FILE", 0) == 1;
        AnyKeySkipDialogueToggle.isOn = GlobalDatabase.AnyKeyDialogueSkip;

        FastGatherToggle.isOn = GlobalDatabase.RessourceFastAnimationSpeed;

        // Hotkey buttons are locked while the matching any key skip option is on, the same as the
        // toggle callbacks do.
        SkipEventHotkeyButton.interactable = !AnyKeySkipEventToggle.isOn;
        AnyKeySkipEventToggle.isOn = GlobalDatabase.AnyKeyContinueEvent;

        SkipDialogueHotkeyButton.interactable = !AnyKeySkipDialogueToggle.isOn;

        // Snapshot for the level cap comparison in OnApply. The growth flag starts cleared because
        // nothing has changed yet.
        InitialLevelCap = GlobalDatabase.CurrentDifficultySetting.LevelCap;
        EnemyLevelGrowthChange = false;

        FullScreenToggle.isOn = Screen.fullScreen;
    }

    /// <summary>
    /// Only marks a pending change; the UI update event is deferred until OnApply.
    /// </summary>
    public void OnLevelGrowthChanges()
    {
        EnemyLevelGrowthChange = true;
    }

    /// <summary>
    /// Picks the first ratio band the width/height quotient reaches, checked from widest down.
    /// 1920/1080 ≈ 1.78 gives "(16:9)", 1280/1024 = 1.25 gives "(5:4)", and anything under 1.25
    /// gives an empty string.
    /// </summary>
    string GetAspectRatio(Resolution resolution)
    {
        float aspectRatio = (float)resolution.width / (float)resolution.height;
        string result = "";
        if (aspectRatio >= 2.3)    //2.33333  21:9
        {
            result = "(21:9)";
        }
        else if (aspectRatio >= 1.7)   //1.7777  16:9
        {
            result = "(16:9)";
        }
        else if (aspectRatio >= 1.6f)  //1.6  16:10
        {
            result = "(16:10)";
        }
        else if (aspectRatio >= 1.3f)  //1.3333    4:3
        {
            result = "(4:3)";
        }
        else if (aspectRatio >= 1.25f)    // 1.25    5:4
        {
            result = "(5:4)";
        }
        return result;
    }

    /// <summary>
    /// Shows only the panel for tab i: 0 general, 1 keybinding, 2 debug, 3 gameplay, 4 difficulty.
    /// An open hotkey prompt is closed first so it cannot capture keys on another tab.
    /// </summary>
    public void OnTab(int i)
    {
        CloseHotkeyprompt();

        switch (i)
        {
            case 0:
                DebugSettingObject.SetActive(false);
                KeybindingSettingObject.SetActive(false);
                GeneralSettingObject.SetActive(true);
                GameplaySettingObject.SetActive(false);
                DifficultySettingObject.SetActive(false);
                break;
            case 1:
                DebugSettingObject.SetActive(false);
                KeybindingSettingObject.SetActive(true);;
                GeneralSettingObject.SetActive(false);
                GameplaySettingObject.SetActive(false);
                DifficultySettingObject.SetActive(false);
                break;
            case 2:
                DebugSettingObject.SetActive(true);
                KeybindingSettingObject.SetActive(false);
                GeneralSettingObject.SetActive(false);
                GameplaySettingObject.SetActive(false);
                DifficultySettingObject.SetActive(false);
                break;
            case 3:
                DebugSettingObject.SetActive(false);
                KeybindingSettingObject.SetActive(false);
                GeneralSettingObject.SetActive(false);
                GameplaySettingObject.SetActive(true);
                DifficultySettingObject.SetActive(false);
                break;
            case 4:
                DebugSettingObject.SetActive(false);
                KeybindingSettingObject.SetActive(false);
                GeneralSettingObject.SetActive(false);
                GameplaySettingObject.SetActive(false);
                DifficultySettingObject.SetActive(true);
                break;
        }

        // Assumes Tabs is ordered like the panel indices. The active tab becomes non-clickable
        // with its text in the button's normal color, and every other tab gets white text.
        for (var index = 0; index < Tabs.Length; index++)
        {
            Tabs[index].Button.interactable = i != index;
            if (i != index)
            {
                Tabs[index].ButtonText.color = Color.white;
            }
            else
            {
                Tabs[index].ButtonText.color = Tabs[index].Button.colors.normalColor;
            }
        }

        ControllerCategoryGroup.OnChangeCategory(i);
    }

    /// <summary>
    /// While a rebind is pending, each frame with a key press checks every key code. Left and right
    /// mouse buttons are skipped so clicking in the UI does not become a binding, and ChangeHotkey
    /// runs for each matching key.
    /// </summary>
    void Update()
    {
        if (WaitingForKeybinding)
        {
            if (Input.anyKeyDown)
            {
                foreach (KeyCode keycode in AllKeyCodes)
                {
                    if (keycode != KeyCode.Mouse0 && keycode != KeyCode.Mouse1)
                    {
                        if (Input.GetKeyDown(keycode))
                        {
                            //Change Keycode:
                            ChangeHotkey(CurrentBinding, keycode);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Besides the mouse button, dims the controller confirm icon and text to half alpha when
    /// nothing is pending.
    /// </summary>
    void SetAcceptButton(bool interactable)
    {
        AcceptButton.interactable = interactable;
        if (interactable)
        {
            ControllerConfirmButto.color = new Color(1, 1, 1, 1);
            ControllerConfirmButtonText.alpha = 1;
        }
        else
        {
            ControllerConfirmButto.color = new Color(1, 1, 1, 0.5f);
            ControllerConfirmButtonText.alpha = 0.5f;
        }
    }

    public void OnBloomToggle(bool toggle)
    {
        GlobalSceneManager.SetBloom(toggle);
        SetAcceptButton(true);
    }

    /// <summary>
    /// Keeps keys unique within one HotkeyContext by swapping. If A is bound to Q and B to E in the
    /// same context, setting A to E moves B to Q. Bindings in other contexts may share the key.
    /// </summary>
    void ChangeHotkey(KeybindingUI keybindingUI, KeyCode newKeycode)
    {
        GlobalSoundManager.PlayButtonClickedSound();

        //do not make any occupied hotkeys!
        foreach (KeybindingUI keybinding in AllKeybindingUIs)
        {
            if (keybinding != keybindingUI)
            {
                if (keybindingUI.HotkeyContext == keybinding.HotkeyContext)
                {
                    if (keybinding.GetCurrentKeycode() == newKeycode)
                    {
                        keybinding.ChangeHotKey(keybindingUI.GetCurrentKeycode());
                    }
                }
            }
        }

        keybindingUI.ChangeHotKey(newKeycode);

        CloseHotkeyprompt();
    }

    /// <summary>
    /// Opens the prompt and arms Update to capture the next key for this binding. The change is
    /// only staged in the KeybindingUI until OnApply calls ApplyHotKey.
    /// </summary>
    public void OnChangeKeybinding(KeybindingUI keybindingUI)
    {
        HotkeyPromptWindow.SetActive(true);
        CurrentBinding = keybindingUI;

        SetAcceptButton(true);

        WaitingForKeybinding = true;
    }

    public void CloseHotkeyprompt()
    {
        HotkeyPromptWindow.SetActive(false);
        WaitingForKeybinding = false;
    }

    /// <summary>
    /// Fills the sliders from the live sound manager and database values, not from PlayerPrefs.
    /// </summary>
    public void LoadSliders()
    {
        BGMSlider.value = GlobalSoundManager.BGMVolume;
        SFXSlider.value = GlobalSoundManager.EffectVolume;
        CanvasScaleSlider.value = GlobalDatabase.CanvasScale;
        DialogueSoundSlider.value = GlobalSoundManager.DialogueVolume;
    }

    /// <summary>
    /// Entry point for opening the window. References are stored before loading because
    /// LoadResolutions and LoadSliders read them, and AllKeyCodes must exist before Update can
    /// capture a key.
    /// </summary>
    public void InitWindow(GlobalSoundManager globalSoundManager, Database database,  GlobalSceneManager globalSceneManager, TextManager textManager, EventManager eventManager, bool difficultyEnabled)
    {
        foreach (ControllerInputWindow controllerInputWindow in ControllerInputWindows)
        {
            controllerInputWindow.SetHandler(this);
        }

        EventManager = eventManager;
        GlobalSceneManager = globalSceneManager;
        GlobalDatabase = database;
        GlobalSoundManager = globalSoundManager;

        AllKeyCodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));

        LoadResolutions();
        LoadSliders();

        // Runs after the controls are filled. Setting a Unity control's value fires its change
        // callback, which would otherwise leave the accept button enabled and ChangedResolution
        // set.
        SetAcceptButton(false);
        ChangedResolution = false;
        foreach (KeybindingUI keybindingUI in AllKeybindingUIs)
        {
            keybindingUI.Init(textManager);
        }

        LoadAddableQuests(textManager);

        GuildMasterNameInput.text = database.GuildMasterName;
        // The guild master name can only be edited outside the main menu scene.
        GuildMasterNameInput.interactable = globalSceneManager.CurrentScene != "MainMenuScene";

        OnTab(0);

        gameObject.SetActive(true);

        DifficultyTab.SetActive(difficultyEnabled);

        if (difficultyEnabled)
        {
            // Dropdown indices 0 to 3 are EASY to VERY_HARD and 4 is CUSTOM, the same mapping
            // OnApply reverses.
            switch (database.Difficulty)
            {
                case global::Database.Difficulties.CUSTOM: DifficultyDropdown.value = 4; break;
                case global::Database.Difficulties.EASY: DifficultyDropdown.value = 0; break;
                case global::Database.Difficulties.NORMAL: DifficultyDropdown.value = 1; break;
                case global::Database.Difficulties.HARD: DifficultyDropdown.value = 2; break;
                case global::Database.Difficulties.VERY_HARD: DifficultyDropdown.value = 3; break;
            }

            DifficultyOptionsWindow.SetDifficultySettings(database.CurrentDifficultySetting);
            DifficultyOptionsWindow.Init();
            // Individual difficulty values can only be edited under CUSTOM.
            DifficultyOptionsWindow.SetInteractable(database.Difficulty == global::Database.Difficulties.CUSTOM);

            PreviousHealthModifier = database.CurrentDifficultySetting.EnemyHealthModifier;
            PreviousHealPotency = database.CurrentDifficultySetting.AllyHealPotencyModifier;
            PreviousAccuracy = database.CurrentDifficultySetting.AdventurerBonusAccuracy;
        }
    }

    /// <summary>
    /// Picking a preset loads its template values into the options window as locked values. Picking
    /// 4 (custom) keeps whatever values are shown and unlocks them.
    /// </summary>
    public void OnDifficultyChanged(int value)
    {
        SetAcceptButton(true);
        ControllerConfirmButto.color = new Color(1, 1, 1, 1);

        DifficultyOptionsWindow.SetInteractable(value == 4);

        switch (value)
        {
            case 0:
                DifficultyOptionsWindow.SetDifficultySettings(GlobalVariableTable.GetInstance().EasyDifficultyTemplate.DifficultySetting);
                break;
            case 1:
                DifficultyOptionsWindow.SetDifficultySettings(GlobalVariableTable.GetInstance().NormalDifficultyTemplate.DifficultySetting);
                break;
            case 2:
                DifficultyOptionsWindow.SetDifficultySettings(GlobalVariableTable.GetInstance().HardDifficultyTemplate.DifficultySetting);
                break;
            case 3:
                DifficultyOptionsWindow.SetDifficultySettings(GlobalVariableTable.GetInstance().VeryHardDifficultyTemplate.DifficultySetting);
                break;
        }
    }

    /// <summary>
    /// Pairs quests with debug rows by index. Rows without a quest are hidden, and quests beyond
    /// the number of rows are not shown.
    /// </summary>
    public void LoadAddableQuests(TextManager textManager)
    {
        for (int i = 0; i < DebugSpecialQuestsAddables.Count; i++)
        {
            if (i < AddableSpecialQuests.Count)
            {
                DebugSpecialQuestsAddables[i].SetSpecialQuest(AddableSpecialQuests[i], GlobalSceneManager, textManager);
                DebugSpecialQuestsAddables[i].gameObject.SetActive(true);
            }
            else
            {
                DebugSpecialQuestsAddables[i].gameObject.SetActive(false);
            }
        }
    }

    public void OnDropdownValueChanged(int value)
    {
        SetAcceptButton(true);
    }

    public void OnChanceGuildMasterNameInput(string value)
    {
        SetAcceptButton(true);
    }

    /// <summary>
    /// Only marks the change; nothing switches until OnApply.
    /// </summary>
    public void OnChangeResolution(int index)
    {
        SetAcceptButton(true);
        ChangedResolution = true;
    }

    public void OnChangeDialogueSpeed(int index)
    {
        DialogueSpeedIndex = index;
        SetAcceptButton(true);
    }

    public void OnToggleFullscreen(bool fullscreen)
    {
        SetAcceptButton(true);
        ChangedResolution = true;
    }

    public void OnToggleAnyKeySkipDialogue(bool toggle)
    {
        SetAcceptButton(true);
        SkipDialogueHotkeyButton.interactable = !toggle;
    }

    public void OnToggleAnyKeySkipEvent(bool toggle)
    {
        SetAcceptButton(true);
        SkipEventHotkeyButton.interactable = !toggle;
    }

    public void OnGenericToggle(bool toggle)
    {
        SetAcceptButton(true);
    }

    public void OnChangeBGMSlider(float value)
    {
        SetAcceptButton(true);
    }

    public void OnChangeSFXSlider(float value)
    {
        SetAcceptButton(true);
    }

    public void OnGenericChangeSlider(float value)
    {
        SetAcceptButton(true);
    }

    /// <summary>
    /// Unlike the other sliders, the canvas scale is previewed immediately. Close restores the
    /// stored scale if it is not applied.
    /// </summary>
    public void OnChangeCanvasScaleSlider(float value)
    {
        UpdateScaleCanvas(value);
        SetAcceptButton(true);
    }

    /// <summary>
    /// The index is a position in SupportedLanguageCodes. The first available locale with that code
    /// is applied immediately, with fonts swapped before the locale so the new text renders
    /// correctly. When no locale matches, nothing changes. The choice is only saved to PlayerPrefs
    /// in OnApply; otherwise Close reverts it.
    /// </summary>
    public void OnChangeLanguage(int index)
    {
        foreach (Locale availableLocale in LocalizationSettings.AvailableLocales.Locales)
        {
            if (availableLocale.Identifier.Code == GlobalVariableTable.GetInstance().SupportedLanguageCodes[index])
            {
                UtilityClass.UpdateFonts(availableLocale.Identifier.Code);

                LocalizationSettings.SelectedLocale = availableLocale;

                foreach (DropDownLocalizedOptions dropDownLocalizedOptions in DropDownLocalizedOptions)
                {
                    dropDownLocalizedOptions.UpdateText();
                }

                foreach (KeybindingUI localized in AllKeybindingUIs)
                {
                    localized.UpdateText();
                }

                // EventManager can be null, since InitWindow stores whatever it is passed, so the
                // event is skipped in that case.
                if (EventManager != null) EventManager.triggerEvent(Event.EventTypes.UPDATE_LANGUAGE);

                LanguageDropdown.RefreshShownValue();

                SetAcceptButton(true);
                return;
            }
        }
    }
    

    /// <summary>
    /// Copies each control into the Database and its PlayerPrefs key, fires update events, and
    /// flushes PlayerPrefs before any resolution switch. A resolution change is not saved here; it
    /// is only persisted by AcceptNewResolution.
    /// </summary>
    public void OnApply()
    {
        //Volume Slider:
        GlobalDatabase.GuildMasterName = GuildMasterNameInput.text;

        GlobalSoundManager.ChangeBGMVolume(BGMSlider.value);
        GlobalSoundManager.ChangeEffectVolume(SFXSlider.value);
        GlobalSoundManager.DialogueVolume = DialogueSoundSlider.value;
        PlayerPrefs.SetFloat("BGM_VOLUME", BGMSlider.value);
        PlayerPrefs.SetFloat("SFX_VOLUME", SFXSlider.value);
        PlayerPrefs.SetFloat("DIALOGUE_VOLUME", DialogueSoundSlider.value);

        GlobalDatabase.CanvasScale = CanvasScaleSlider.value;
        PlayerPrefs.SetFloat("CANVAS_SCALE", CanvasScaleSlider.value);

        //AutoHidebar Toggle:
        GlobalDatabase.AutohideBars = AutoHideBarToggle.isOn;
        PlayerPrefs.SetInt("AUTOHIDE_BAR", AutoHideBarToggle.isOn ? 1 : 0);

        //EndTurn Toggle
        GlobalDatabase.WarnSkipTurnAPLeft = EndTurnWarningToggle.isOn;
        PlayerPrefs.SetInt("WARN_SKIP_TURN_APLEFT", EndTurnWarningToggle.isOn ? 1 : 0);

        GlobalDatabase.EndDayWarning = EndDayWarningToggle.isOn;
        PlayerPrefs.SetInt("END_DAY_WARNING", EndDayWarningToggle.isOn ? 1 : 0);

        //Path Hazards Toggle
        GlobalDatabase.WarnHazardsOnPath = PathHazardWarningToggle.isOn;
        PlayerPrefs.SetInt("WARN_HAZARDS_ON_PATH", PathHazardWarningToggle.isOn ? 1 : 0);

        GlobalDatabase.UnitMarkerActive = UnitMarkerToggle.isOn;
        PlayerPrefs.SetInt("UNIT_MARKER_ACTIVE", UnitMarkerToggle.isOn ? 1 : 0);

        GlobalDatabase.AutomaticMovementStart = AutomaticMovementToggle.isOn;
        PlayerPrefs.SetInt("AUTOMATIC_MOVEMENT_START", AutomaticMovementToggle.isOn ? 1 : 0);

        GlobalDatabase.NoNotificationOnUnitsTurn =  NoSoundUnitTurnDropdown.value;
        PlayerPrefs.SetInt("NO_NOTIFICATIONSOUND_UNIT_TURN", NoSoundUnitTurnDropdown.value);

        Application.runInBackground = RunGameInBackgroundToggle.isOn;
        PlayerPrefs.SetInt("RUN_IN_BACKGROUND", RunGameInBackgroundToggle.isOn ? 1 : 0);

        // Controller connection is checked again at apply time, so the toggle is saved to
        // whichever sound setting matches the current input device.
        if (GlobalSceneManager.ControllerInputManager.GetConnectState())
        {
            GlobalSoundManager.ControllerSwitchSoundDisabled = DisableHoverSoundToggle.isOn;
            PlayerPrefs.SetInt("CONTROLLERSWITCH_SOUND_DISABLED", DisableHoverSoundToggle.isOn ? 1 : 0);
        }
        else
        {
            GlobalSoundManager.HoversoundDisabled = DisableHoverSoundToggle.isOn;
            PlayerPrefs.SetInt("HOVER_SOUND_DISABLED", DisableHoverSoundToggle.isOn ? 1 : 0);
        }

        PlayerPrefs.SetInt("USE_INI_FILE", UseIniFileToggle.isOn ? 1 : 0);

        GlobalDatabase.SkillLearnPrompt = SkillLearnPromptToggle.isOn;
        PlayerPrefs.SetInt("SKILL_LEARN_PROMPT", SkillLearnPromptToggle.isOn ? 1 : 0);

        GlobalDatabase.DisableScreenShake = DisableScreenshakeToggle.isOn;
        PlayerPrefs.SetInt("DISABLE_SCREENSHAKE", DisableScreenshakeToggle.isOn ? 1 : 0);

        GlobalDatabase.NoLockCursorAnimation = NoLockCursorToggle.isOn;
        PlayerPrefs.SetInt("NO_CURSOR_LOCK", NoLockCursorToggle.isOn ? 1 : 0);

        GlobalDatabase.NoAutomaticCameraMovement = NoAutoCameraToggle.isOn;
        PlayerPrefs.SetInt("NO_AUTOMATIC_CAMERA", NoAutoCameraToggle.isOn ? 1 : 0);

        GlobalDatabase.NoWhiteFlashDialogue = NoFlashDialogueToggle.isOn;
        PlayerPrefs.SetInt("DISABLE_DIALOGUE_FLASH", NoFlashDialogueToggle.isOn ? 1 : 0);

        GlobalDatabase.AutoCenterPortrait = AutoCenterPortraitsToggle.isOn;
        PlayerPrefs.SetInt("AUTOCENTER_PORTRAIT", AutoCenterPortraitsToggle.isOn ? 1 : 0);

        GlobalDatabase.InstantStanceCast = InstantCastStanceToggle.isOn;
        PlayerPrefs.SetInt("INSTANT_CAST_STANCE", InstantCastStanceToggle.isOn ? 1 : 0);

        GlobalDatabase.NoDiceAnimation = NoDiceAnimationToggle.isOn;
        PlayerPrefs.SetInt("NODICE_ANIMATION", NoDiceAnimationToggle.isOn ? 1 : 0);

        GlobalDatabase.EmbarkWarning = EmbarkWarningToggle.isOn;
        PlayerPrefs.SetInt("EMBARK_WARNING", EmbarkWarningToggle.isOn ? 1 : 0);

        GlobalDatabase.AutoStartSceneAfterLoad = AutoStartSceneToggle.isOn;
        PlayerPrefs.SetInt("AUTOSTART_SCENE", AutoStartSceneToggle.isOn ? 1 : 0);

        //disable camp dialogue
        GlobalDatabase.DisableCampDialogue = DisableCampDialogueToggle.isOn;
        PlayerPrefs.SetInt("DISABLE_CAMPDIALOGUE_BAR", DisableCampDialogueToggle.isOn ? 1 : 0);

        GlobalDatabase.PromptCounter = CounterPromptToggle.isOn;
        PlayerPrefs.SetInt("PROMPT_COUNTER", CounterPromptToggle.isOn ? 1 : 0);
        
        GlobalDatabase.ChainAttackPrompt = ChainPromptToggle.isOn;
        PlayerPrefs.SetInt("CHAIN_PROMPT", ChainPromptToggle.isOn ? 1 : 0);

        GlobalDatabase.RessourceFastAnimationSpeed = FastGatherToggle.isOn;
        PlayerPrefs.SetInt("FAST_GATHER", FastGatherToggle.isOn ? 1 : 0);

        //instant dialogue skip with any button
        GlobalDatabase.AnyKeyDialogueSkip = AnyKeySkipDialogueToggle.isOn;

        // Difficulty is only applied when the difficulty tab was enabled in InitWindow.
        if (DifficultyTab.activeSelf)
        {
            switch (DifficultyDropdown.value)
            {
                case 0: GlobalDatabase.Difficulty = global::Database.Difficulties.EASY; break;
                case 1: GlobalDatabase.Difficulty = global::Database.Difficulties.NORMAL; break;
                case 2: GlobalDatabase.Difficulty = global::Database.Difficulties.HARD; break;
                case 3: GlobalDatabase.Difficulty = global::Database.Difficulties.VERY_HARD; break;
                case 4: GlobalDatabase.Difficulty = global::Database.Difficulties.CUSTOM; break;
            }

            GlobalDatabase.CurrentDifficultySetting = DifficultyOptionsWindow.GetDifficultySettings();

            //Event Fires:
            if (PreviousHealthModifier != GlobalDatabase.CurrentDifficultySetting.EnemyHealthModifier)
            {
                EventManager.triggerEvent(Event.EventTypes.HEALTH_MODIFIER_CHANGED, new List<InfoObject>{new InfoObject{InfoType = InfoObject.InfoTypes.SIMPLE, infoObjectFloat = PreviousHealthModifier}});
                foreach (BaseNonPlayableCharacter character in GlobalDatabase.AdditionalAllies)
                {
                    character.UpdateHealth(PreviousHealthModifier);
                }

                PreviousHealthModifier = GlobalDatabase.CurrentDifficultySetting.EnemyHealthModifier;
            }

            // Heal potency or bonus accuracy changes make every recruited character drop its
            // cached values.
            if (PreviousHealPotency != GlobalDatabase.CurrentDifficultySetting.AllyHealPotencyModifier || PreviousAccuracy != GlobalDatabase.CurrentDifficultySetting.AdventurerBonusAccuracy)
            {
                foreach (Character character in GlobalDatabase.GetRecruitedCharacters())
                {
                    character.InvalidCachePublic();
                }
            }
        }

        PlayerPrefs.SetInt("ANY_KEY_DIALOGUE_SKIP", AnyKeySkipDialogueToggle.isOn ? 1 : 0);

        //instant event dialogue skip with any button
        GlobalDatabase.AnyKeyContinueEvent = AnyKeySkipEventToggle.isOn;
        PlayerPrefs.SetInt("ANY_KEY_EVENT_SKIP", AnyKeySkipEventToggle.isOn ? 1 : 0);

        PlayerPrefs.SetInt("DIALOGUE_SPEED", DialogueSpeedIndex);

        //auto save slot management (1-5)
        GlobalDatabase.AutoSaveSlots = AutoSaveSlotDropDown.value + 1;
        PlayerPrefs.SetInt("AUTOSAVE_SLOTS", AutoSaveSlotDropDown.value + 1);

        //TOOLTIP delay time
        switch (TooltipDropdown.value)
        {
            case 0: GlobalDatabase.TooltipDelay = 0;
                PlayerPrefs.SetFloat("TOOLTIP_DELAY", 0);
                break;
            case 1: GlobalDatabase.TooltipDelay = 0.3f;
                PlayerPrefs.SetFloat("TOOLTIP_DELAY", 0.3f);
                break;
            case 2: GlobalDatabase.TooltipDelay = 0.5f;
                PlayerPrefs.SetFloat("TOOLTIP_DELAY", 0.5f);
                break;
            case 3: GlobalDatabase.TooltipDelay = 0.75f;
                PlayerPrefs.SetFloat("TOOLTIP_DELAY", 0.75f);
                break;
            case 4: GlobalDatabase.TooltipDelay = 1;
                PlayerPrefs.SetFloat("TOOLTIP_DELAY", 1);
                break;
        }

        
        // Saves the locale currently selected, which may have been set by OnChangeLanguage without
        // an apply. This makes Close keep it from now on.
        PlayerPrefs.SetString("LANGUAGE", LocalizationSettings.SelectedLocale.Identifier.Code);

        PlayerPrefs.SetInt("STEAMDECK_KBM", SteamDeckKBMToggle.isOn ? 1 : 0);

        foreach (KeybindingUI keybindingUI in AllKeybindingUIs)
        {
            keybindingUI.ApplyHotKey();
        }

        PlayerPrefs.Save();

        // Switches to the chosen resolution right away and then opens the confirm window. Without
        // confirmation, WaitForResolutionInput calls Revert after 15 seconds.
        if (ChangedResolution)
        {
            Resolution resolution = CurrentlySupportedResolutions[ResolutionDropdown.value];
            Screen.SetResolution(resolution.width, resolution.height, FullScreenToggle.isOn);
            // When the screen reports fullscreen, it is put into FullScreenWindow mode rather than
            // any other fullscreen mode.
            if (Screen.fullScreen)
            {
                Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
            }

            if (CameraAspectRatioScript != null) CameraAspectRatioScript.UpdateAspectRatio();

            NewResolutionWindow.gameObject.SetActive(true);
            StartCoroutine(WaitForResolutionInput());
        }

        // Reapplies the canvas scale after a possible resolution change so the canvas matches the
        // new screen.
        UpdateScaleCanvas(CanvasScaleSlider.value);

        SetAcceptButton(false);
        ControllerConfirmButto.color = new Color(1, 1, 1, 0.5f);

        if (EventManager != null)
        {
            EventManager.triggerEvent(Event.EventTypes.PERMADEATH_TOGGLE);
            EventManager.triggerEvent(Event.EventTypes.UPDATE_KEYBINDINGS);
            // The UI event fires only when the level cap differs from the last snapshot, and the
            // snapshot is then updated.
            if (InitialLevelCap != GlobalDatabase.CurrentDifficultySetting.LevelCap)
            {
                InitialLevelCap = GlobalDatabase.CurrentDifficultySetting.LevelCap;
                EventManager.triggerEvent(Event.EventTypes.UPDATE_MAXLEVEL_UI);
            }

            if (EnemyLevelGrowthChange)
            {
                EnemyLevelGrowthChange = false;
                EventManager.triggerEvent(Event.EventTypes.UPDATE_ENEMYSTRENGTH_UI);
            }
        }
    }

    /// <summary>
    /// Confirms the applied resolution. It stops the countdown and makes the current choice the new
    /// revert point. Only here are width, height and fullscreen written to PlayerPrefs, which makes
    /// the next LoadResolutions list this resolution at index 0.
    /// </summary>
    public void AcceptNewResolution()
    {
        // Stops only coroutines started on this component. The canvas scale coroutine runs on
        // GlobalSceneManager and is not affected.
        StopAllCoroutines();
        NewResolutionWindow.gameObject.SetActive(false);
        OldFullscreenToggle = FullScreenToggle.isOn;
        OldResolutionIndex = ResolutionDropdown.value;

        //Save Video Settings
        Resolution resolution = CurrentlySupportedResolutions[ResolutionDropdown.value];
        PlayerPrefs.SetInt("SCREEN_WIDTH", resolution.width);
        PlayerPrefs.SetInt("SCREEN_HEIGHT", resolution.height);
        PlayerPrefs.SetInt("FULLSCREEN", FullScreenToggle.isOn ? 1 : 0);
        PlayerPrefs.Save();

        ChangedResolution = false;
    }

    /// <summary>
    /// Restores the resolution at OldResolutionIndex and the old fullscreen state, then resets the
    /// controls. ChangedResolution is cleared last because setting the dropdown and toggle fires
    /// callbacks that set it again.
    /// </summary>
    public void Revert()
    {
        StopAllCoroutines();
        NewResolutionWindow.gameObject.SetActive(false);
        Resolution resolution = CurrentlySupportedResolutions[OldResolutionIndex];
        Screen.SetResolution(resolution.width, resolution.height, OldFullscreenToggle);
        if (Screen.fullScreen)
        {
            Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
        }

        UpdateScaleCanvas(GlobalDatabase.CanvasScale);
        ResolutionDropdown.value = OldResolutionIndex;
        ResolutionDropdown.RefreshShownValue();
        FullScreenToggle.isOn = OldFullscreenToggle;
        ChangedResolution = false;
    }

    /// <summary>
    /// The pending canvas rescale, kept so a newer request can cancel it.
    /// </summary>
    Coroutine CanvasRoutine;

    /// <summary>
    /// Runs the rescale on GlobalSceneManager so it still completes after Close deactivates this
    /// object, since an inactive GameObject cannot run coroutines. Any pending rescale is stopped
    /// first so only the latest value is applied.
    /// </summary>
    void UpdateScaleCanvas(float value)
    {
        if (CanvasRoutine != null)
        {
            GlobalSceneManager.StopCoroutine(CanvasRoutine);
        }

        CanvasRoutine = GlobalSceneManager.StartCoroutine(UpdateScaleCanvasRoutine(value));
    }

    IEnumerator UpdateScaleCanvasRoutine(float value)
    {
        // Waits one frame before updating the aspect ratio and scale.
        yield return null;

        if (CameraAspectRatioScript != null) CameraAspectRatioScript.UpdateAspectRatio();

        // The slider value is inverted into the canvas scale. For example, a slider at 0.8 scales
        // the canvas by 1.2, and 1 leaves it at 1.
        GlobalSceneManager.ScaleCanvas(2 - value);
    }

    /// <summary>
    /// Shows 15, 14 down to 1, each for one real-time second, so the countdown runs even when time
    /// scale is 0. Then it reverts unless AcceptNewResolution or Revert stopped it first.
    /// </summary>
    public IEnumerator WaitForResolutionInput()
    {
        int timer = 15;
        while (timer > 0)
        {
            CounterText.text = timer.ToString();
            timer--;
            yield return new WaitForSecondsRealtime(1);
        }

        Revert();
        yield return null;
    }

    /// <summary>
    /// Discards unapplied previews before hiding the window. The locale goes back to the saved
    /// language, or the system language if none is saved, but only if that code is in
    /// SupportedLanguageCodes. The canvas goes back to the stored scale.
    /// </summary>
    public void Close()
    {
        LocaleIdentifier locale = Application.systemLanguage;
        string localeIdentifier = PlayerPrefs.GetString("LANGUAGE", locale.Code);
        if (localeIdentifier != LocalizationSettings.SelectedLocale.Identifier.Code)
        {
            foreach (Locale availableLocale in LocalizationSettings.AvailableLocales.Locales)
            {
                if (availableLocale.Identifier.Code == localeIdentifier)
                {
                    if (GlobalVariableTable.GetInstance().SupportedLanguageCodes.FirstOrDefault(cc => cc == availableLocale.Identifier.Code) != null)
                    {
                        UtilityClass.UpdateFonts(availableLocale.Identifier.Code);
                        LocalizationSettings.SelectedLocale = availableLocale;
                        if (EventManager != null)
                        {
                            EventManager.triggerEvent(Event.EventTypes.UPDATE_LANGUAGE);
                        }
                        break;
                    }
                }
            }
        }

        UpdateScaleCanvas(GlobalDatabase.CanvasScale);

        gameObject.SetActive(false);
    }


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
    /// The east button closes the window without applying changes.
    /// </summary>
    public void OnEastButton()
    {
        GlobalSoundManager.PlayButtonClickedSound();
        Close();
    }

    /// <summary>
    /// The north button applies changes, but only while there is something pending to apply.
    /// </summary>
    public void OnNorthButton()
    {
        if (AcceptButton.interactable)
        {
            GlobalSoundManager.PlayButtonClickedSound();
            OnApply();
        }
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

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }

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
