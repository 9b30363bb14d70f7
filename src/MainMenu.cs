/*
 * Drives the main menu through the intro animation, credits, new-game settings and the opening
 * letter cutscene. Init must run first: it wires the managers and makes this object the handler
 * for three controller input windows. A new game flows through StartNewGame, an optional overwrite
 * prompt answered in HandleOption, StartPlayIntroCutscene, IntroduceLetter, the two letter
 * coroutines, OnLetterDone and EndIntro, which calls GlobalSceneManager.StartNewGame. Keyboard and
 * mouse input for the letter is polled in Update while no controller is connected. Controller
 * input arrives through OnSouthButton and OnStartPress.
 */
using Febucci.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using static ControllerInputWindow;

public class MainMenu : MonoBehaviour, IMessageBoxHandler, IControllerInputWindowHandler
{
    public MainMenuControllerDetectedWindow MainMenuControllerDetectedWindow;
    public ControllerInputWindow ControllerInputWindow;
    public ControllerInputWindow NewGameControllerInputWindow;
    public ControllerInputWindow CustomDifficultyInputWindow;
    public ControllerInputWindow LetterControllerInputWindow;
    public ControllerPrompt NewGameAcceptPrompt;
    public ControllerPrompt ControllerContinuePrompt;
    public ControllerPrompt ControllerSkipPrompt;

    private SaveData ContinueSave;

    public string DiscordLink;

    public List<LocalizedString> DifficultyDescriptionsKeys;
    public List<GameText.GameTextStruct> DifficultyDescriptions;
    public TextMeshProUGUI CurrentDifficultyDescription;
    public MessageBox MessageBox;
    public LocalizedString OverwriteWarningTitleTextKey;
    public LocalizedString OverwriteWarningTextKey;
    public GameText.GameTextStruct OverwriteWarningTitleText;
    public GameText.GameTextStruct OverwriteWarningText;
    public Animator Animator;
    public OptionsMenuUI OptionsMenuUI;
    public GlobalSoundManager GlobalSoundManager;
    public GlobalSceneManager GlobalSceneManager;
    public TextManager TextManager;
    private EventManager EventManager;
    private ControllerInputManager ControllerInputManager;

    public Light2D SpotLight;
    public SaveSlotWindowUI SaveSlotWindowUI;

    public AudioClip IntroMusic;
    public AudioClip NewGameSoundEffect;

    public GameObject MainMenuBackground;
    public CanvasGroup MainCanvas;
    public Image TransitionImage;

    public SpriteRenderer Letter;
    public CanvasGroup LetterCanvas;
    public LocalizedString LetterGameTextKey;
    public GameText.GameTextStruct LetterGameText;
    public TextMeshProUGUI LetterText;
    public TextMeshProUGUI ContinueText;
    public LocalizedString EscapeToSkipTextKey;
    public LocalizedString AnyKeyToContinueTextKey;
    public GameText.GameTextStruct EscapeToSkipText;
    public GameText.GameTextStruct AnyKeyToContinueText;
    /// <summary>
    /// Set by OnLetterDone; while true, any key or the south button calls EndIntro.
    /// </summary>
    bool NewGameEndIntro; //End of Intro
    /// <summary>
    /// True from the first letter coroutine until the letter ends or is skipped. While true, Escape
    /// skips the whole letter, and a click or the south button only completes the typewriter text.
    /// </summary>
    bool NewGameStartIntro;

    public GameObject NewGameSetting;
    public TMP_Dropdown DifficultyDropDown;
    public GameObject CustomDifficulyButton;
    public Toggle IronmanToggle;
    public Toggle SkipTutorialToggle;

    /// <summary>
    /// Holds the letter coroutine started last: first the one run on GlobalSceneManager, then the
    /// second stage run on this component.
    /// </summary>
    Coroutine LetterCoroutine;
    int CurrentLetterIndex;
    /// <summary>
    /// Dropdown index of the chosen difficulty. EndIntro maps 0 to 4 to EASY, NORMAL, HARD,
    /// VERY_HARD and CUSTOM, and any other value to NORMAL.
    /// </summary>
    [SerializeField] private int CurrentSelectedDifficulty;

    public DifficultyOptionsWindow DifficultyOptionsWindow;

    public TMP_InputField SaveNameInput;
    public Button NewGameAcceptButton;
    /// <summary>
    /// Passed to GlobalSceneManager.StartNewGame. It survives the overwrite prompt so HandleOption
    /// can reuse it.
    /// </summary>
    string NewGameSaveName;

    /// <summary>
    /// Last seen child count of the dropdown object; Update compares against it to notice children
    /// being added or removed.
    /// </summary>
    public int DropdownChildrenCount = 4;

    public TextAnimatorPlayer LetterTextAnimator;

    public Image CreditsObject;
    public TextMeshProUGUI CreditsText;
    public LocalizedString CreditsTextKey;
    public Scrollbar CreditScrollbar;
    public RectTransform CreditContent;
    /// <summary>
    /// Non-null from the start of the credits scroll until EndCredits finishes; Update and
    /// OnSouthButton allow skipping only then.
    /// </summary>
    LTDescr CreditsDescr;
    /// <summary>
    /// Ends the EndCredits hold early when set.
    /// </summary>
    bool CreditSkipped;
    public void OnLogoDone()
    {
        Animator.Play("MainMenuIntro");
    }

    // Update is called once per frame
    void Update()
    {
        // The keyboard and mouse path runs only with no controller connected; OnSouthButton is the
        // controller path.
        if (ControllerInputManager == null || !ControllerInputManager.GetConnectState())
        {
            if (NewGameStartIntro)
            {
                if (Input.GetKeyUp(KeyCode.Escape))
                {
                    if(LetterCoroutine != null)
                    {
                        GlobalSceneManager.StopCoroutine(LetterCoroutine);
                    }

                    // Clearing both flags before EndIntro keeps later frames from calling it again
                    // while its fade runs.
                    NewGameStartIntro = false;
                    NewGameEndIntro = false;

                    EndIntro();
                }
                else if(Input.GetMouseButtonUp(0))
                {
                    if(LetterCoroutine != null)
                    {
                        // A click only completes the typewriter text; the letter stays on screen.
                        LetterTextAnimator.SkipTypewriter();
                    }
                }
            }
            else if (NewGameEndIntro)
            {
                if (Input.anyKey)
                {
                    NewGameStartIntro = false;
                    NewGameEndIntro = false;

                    EndIntro();
                }
            }
        }

        // A change in the dropdown's child count, such as its option list being created or
        // removed, plays the click sound. The stored count is updated even while the dropdown is
        // hidden, so a stale change is not heard later.
        if(DifficultyDropDown.transform.childCount != DropdownChildrenCount)
        {
            DropdownChildrenCount = DifficultyDropDown.transform.childCount;
            if (DifficultyDropDown.gameObject.activeInHierarchy)
            {
                GlobalSoundManager.PlayButtonClickedSound();
            }
        }

        if(CreditsDescr != null)
        {
            if(Input.GetKeyUp(KeyCode.Escape))
            {
                InterruptCredits();
            }
        }
    }
    public void Init(GlobalSceneManager globalSceneManager, GlobalSoundManager globalSoundManager, TextManager textManager, EventManager eventManager, ControllerInputManager controllerInputManager)
    {
        this.EventManager = eventManager;
        NewGameEndIntro = false;
        this.GlobalSceneManager = globalSceneManager;
        this.GlobalSoundManager = globalSoundManager;
        this.TextManager = textManager;
        this.ControllerInputManager = controllerInputManager;

        // These windows report controller presses back to this object's handler methods.
        NewGameControllerInputWindow.SetHandler(this);
        CustomDifficultyInputWindow.SetHandler(this);
        LetterControllerInputWindow.SetHandler(this);

        MainMenuControllerDetectedWindow.Init(controllerInputManager, globalSceneManager.GameJustStarted);
        // Cleared after being passed on, so only the first Init after launch reports that the game
        // just started.
        globalSceneManager.GameJustStarted = false;
    }

    public void OnMainMenuIntroDone()
    {
        ControllerInputWindow.StartControllerInput();
        MainMenuControllerDetectedWindow.Trigger();
    }

    public void PlayMainMenuBGM()
    {
        // Finds the sound manager itself if the field is still unset, for calls made before Init
        // assigns it.
        if (GlobalSoundManager == null)
            UtilityClass.FindSoundManager(ref GlobalSoundManager);
        GlobalSoundManager.ChangeBGMTo(GlobalSoundManager.MainMenuTheme);
    }

    public void ShowCredits()
    {
        CreditSkipped = false;
        // Starts fully transparent and scrolled to the top, so each showing replays the same
        // sequence.
        CreditsObject.color = new Color(0f, 0f, 0f, 0f);
        CreditContent.anchoredPosition = new Vector2(CreditContent.anchoredPosition.x, 0);
        CreditsText.alpha = 0;
        CreditsText.text = CreditsTextKey.GetLocalizedString();
        // Sizes the text box to the height the localized credits need at 800 units wide, so the
        // scroll spans the whole text.
        CreditsText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(CreditsText, 800f, CreditsText.text);

        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Confined;

        CreditsObject.gameObject.SetActive(true);
        // Chained tweens: the black background fades in over 0.5 s, then the text over 2 s, then
        // the scrollbar moves from 1 to 0 over 2 s, after which EndCredits holds for up to 2 s.
        LeanTween.value(0f, 1f, 0.5f).setOnUpdate((float value) =>
        {
            CreditsObject.color = new Color(0f, 0f, 0f, value);
        }).setOnComplete(() =>
        {
            LeanTween.value(0f, 1f, 2f).setOnUpdate((float value) =>
            {
                CreditsText.color = new Color(1f, 1f, 1f, value);
            }).setOnComplete(() =>
            {
                // Only this scroll tween is stored, so Escape during the two fades has no effect
                // yet.
                CreditsDescr = LeanTween.value(gameObject, 1f, 0f, 2f).setOnUpdate((float value) =>
                {
                    CreditScrollbar.value = value;
                }).setOnComplete(() =>
                {
                    StartCoroutine(EndCredits());
                });
            });
        });
    }

    IEnumerator EndCredits()
    {
        float timer = 0f;
        // Counts fixed-step time up to 2 seconds, or exits at once after InterruptCredits sets
        // CreditSkipped.
        while (timer < 2f && !CreditSkipped)
        {
            timer += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        CreditsObject.gameObject.SetActive(false);
        // Clearing the descriptor ends the skip checks in Update and OnSouthButton.
        CreditsDescr = null;
    }

    public void InterruptCredits()
    {
        if (CreditsDescr != null)
        {
            // Setting elapsed time to the scroll tween's 2-second length makes it finish on its
            // next update. That runs its completion and starts EndCredits, and CreditSkipped then
            // makes the hold exit right away.
            CreditsDescr.passed = 2;
            CreditSkipped = true;
        }
    }
    public void OnNewGame()
    {
        NewGameSetting.SetActive(true);

        // The save name field appears only for ironman games; accept then requires a non-empty
        // name.
        SaveNameInput.gameObject.SetActive(IronmanToggle.isOn);
        if (IronmanToggle.isOn)
        {
            NewGameAcceptButton.interactable = SaveNameInput.text.Length > 0;
        }

        // Re-applies the remembered difficulty so the description and options window match the
        // dropdown.
        DifficultyDropDown.value = CurrentSelectedDifficulty;
        OnDifficultyChanged(CurrentSelectedDifficulty);

        NewGameAcceptPrompt.UpdateUI();
    }

    public void ContinueGame()
    {
        GlobalSceneManager.LoadSave(ContinueSave);
    }

    public void SetContinueSave(SaveData saveData)
    {
        ContinueSave = saveData;
    }

    public void PlayButtonClickedSound()
    {
        if (gameObject.activeInHierarchy)
        {
            GlobalSoundManager.PlayButtonClickedSound();
        }
    }

    public void OnToggle(bool toggle)
    {
        if (toggle)
        {
            NewGameAcceptButton.interactable = SaveNameInput.text.Length > 0;
            SaveNameInput.gameObject.SetActive(true);
        }
        else
        {
            // Without ironman, StartNewGame uses an automatic save name, so accept is always
            // allowed.
            NewGameAcceptButton.interactable = true;
            SaveNameInput.gameObject.SetActive(false);
        }

        NewGameAcceptPrompt.UpdateUI();
    }

    public void OnNameSaveTextChanged(string value)
    {
        // Keeps word characters (letters, digits, underscore), dot and space, so "My/Save?"
        // becomes "MySave". Writing the result back to the field shows the player the filtered
        // text.
        value = Regex.Replace(value, @"[^\w\._ ]", ""); // Remove Unusual Characters
        SaveNameInput.text = value;
        NewGameAcceptButton.interactable = value.Length > 0;


        NewGameAcceptPrompt.UpdateUI();
    }

    public void StartNewGame()
    {
        // Non-ironman games get the next automatic save name; ironman games replace it with the
        // typed name below.
        string saveName = GlobalSceneManager.GetNextSaveName();
        if (IronmanToggle.isOn)
        {
            saveName = NewGameSaveName = SaveNameInput.text;
            
            // If a file with that name exists, a confirm/cancel box appears instead. HandleOption
            // resumes with NewGameSaveName, already set on the line above, when confirm (index 0)
            // is chosen.
            if (GlobalSceneManager.SaveSystem.FileAlreadyExist(saveName))
            {
                string confirmText = TextManager.GetTextByID("CONFIRM");
                string cancelText = TextManager.GetTextByID("CANCEL");

                MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(OverwriteWarningTitleTextKey, OverwriteWarningTitleText),
                    UtilityClass.GetLocalizedStringTextWithVariables(OverwriteWarningTextKey, OverwriteWarningText),
                    new List<string>() { confirmText, cancelText }, this);
                return;
            }
        }

        StartPlayIntroCutscene(saveName);
    }

    public void OpenDiscord()
    {
        UtilityClass.OpenLink(DiscordLink);
    }

    public void OnLoadGame()
    {
        SaveSlotWindowUI.OpenWindow(SaveSlotWindowUI.Modes.LOAD, GlobalSceneManager, TextManager, MessageBox, GlobalSoundManager);
    }

    public void OnNewGamePlus()
    {
        SaveSlotWindowUI.OpenWindow(SaveSlotWindowUI.Modes.NEWGAMEPLUS, GlobalSceneManager, TextManager, MessageBox, GlobalSoundManager);
    }

    public void OnOptions()
    {
        OptionsMenuUI.InitWindow(GlobalSoundManager, GlobalSceneManager.Database, GlobalSceneManager, TextManager, EventManager, false);
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void CloseNewGameSettings()
    {
        NewGameSetting.SetActive(false);
    }


    public void StartPlayIntroCutscene(string saveName)
    {
        // Controller input is locked during the 2-second fade to black and unlocked in its
        // completion.
        ControllerInputManager.AddLock(gameObject);

        NewGameSaveName = saveName;

        GlobalSoundManager.PlayEffectSound(NewGameSoundEffect, false);
        GlobalSoundManager.ChangeBGMTo(IntroMusic);
        
        TransitionImage.gameObject.SetActive(true);
        MainMenuBackground.SetActive(false);

        LeanTween.value(gameObject, 0f, 1f, 2f).setOnUpdate((float value) =>
        {
            TransitionImage.color = new Color(TransitionImage.color.r, TransitionImage.color.g, TransitionImage.color.b, value);
        }).setOnComplete(() =>
        {
            // After the fade the whole menu canvas is hidden and the overlay made transparent
            // again, so the letter scene shows through.
            MainCanvas.alpha = 0f;
            TransitionImage.color = new Color(0, 0, 0, 0);
            ControllerInputManager.RemoveLock(gameObject);
            IntroduceLetter();
        });
    }

    public void IntroduceLetter()
    {
        // A controller gets its own skip prompt; otherwise the localized Escape-to-skip text is
        // shown.
        if(ControllerInputManager.GetConnectState())
        {
            ControllerSkipPrompt.gameObject.SetActive(true);
        }
        else
        {
            ContinueText.text = UtilityClass.GetLocalizedStringTextWithVariables(EscapeToSkipTextKey, EscapeToSkipText);
            ContinueText.gameObject.SetActive(true);
        }

        // Endless 2-second ping-pong fade of the prompt text.
        LeanTween.value(gameObject, 0f, 1f, 2f).setOnUpdate((float value) =>
        {
            ContinueText.alpha = value;
        }).setLoopPingPong();

        // After a 1 s delay the spotlight grows from radius 0 to 20 while the letter fades in over
        // 1 s. Then the radius pulses between 20 and 15 every 4 s, and the letter coroutine
        // starts.
        LeanTween.value(gameObject, 0f, 1f, 1f).setOnUpdate((float value) =>
        {
            SpotLight.pointLightOuterRadius = value * 20f;
            Letter.color = new Color(1f, 1f, 1f, value);
        }).setDelay(1f).setOnComplete(() =>
        {
            LeanTween.value(gameObject, 20f, 15f, 4f).setOnUpdate((float value) =>
            {
                SpotLight.pointLightOuterRadius = value;
            }).setLoopPingPong();

            LetterCoroutine = GlobalSceneManager.StartCoroutine(ShowLetterContentRoutinePart1());
        });
    }

    public IEnumerator ShowLetterContentRoutinePart1()
    {
        // From here on, Escape, a click and the south button act on the letter.
        NewGameStartIntro = true;
        CurrentLetterIndex = 0;

        yield return new WaitForSeconds(1f);

        // After a 1-second pause, the second stage starts on this component and replaces
        // LetterCoroutine.
        LetterCoroutine = StartCoroutine(ShowLetterContentRoutinePart2(CurrentLetterIndex));
    }

    public IEnumerator ShowLetterContentRoutinePart2(int index)
    {
        // Fills in the localized letter and shows its canvas within a single frame.
        LetterText.text = UtilityClass.GetLocalizedStringTextWithVariables(LetterGameTextKey, LetterGameText);
        LetterCanvas.gameObject.SetActive(true);

        yield return null;
    }

    public void OnLetterDone()
    {
        // Moves from the skip stage to the continue stage, where any key or the south button calls
        // EndIntro.
        NewGameStartIntro = false;
        NewGameEndIntro = true;

        if (ControllerInputManager.GetConnectState())
        {
            // Swaps the controller skip prompt for the continue prompt; the keyboard path only
            // changes the text.
            ControllerSkipPrompt.gameObject.SetActive(false);
            ControllerContinuePrompt.gameObject.SetActive(true);
        }
        else
        {
            ContinueText.text = UtilityClass.GetLocalizedStringTextWithVariables(AnyKeyToContinueTextKey, AnyKeyToContinueText);
        }
    }

    public void OnDifficultyChanged(int value)
    {
        CurrentSelectedDifficulty = value;
        // The dropdown index is compared with the CUSTOM enum value, so the dropdown order has to
        // match Database.Difficulties.
        if (CurrentSelectedDifficulty == (int)Database.Difficulties.CUSTOM)
        {
            CustomDifficulyButton.SetActive(true);
            CurrentDifficultyDescription.gameObject.SetActive(false);

            // With a controller connected, the options window is not opened automatically; the
            // custom button remains the way in.
            if (!ControllerInputManager.GetConnectState())
            {
                DifficultyOptionsWindow.SetInteractable(true);
                DifficultyOptionsWindow.gameObject.SetActive(true);
            }
        }
        else
        {
            CustomDifficulyButton.SetActive(false);
            CurrentDifficultyDescription.gameObject.SetActive(true);

            // Indexes past the description list leave the previous description in place.
            // DifficultyDescriptionsKeys must be at least as long as DifficultyDescriptions, since
            // both are read at the same index.
            if (CurrentSelectedDifficulty < DifficultyDescriptions.Count)
            {
                Database.Difficulties difficulty = Database.Difficulties.NORMAL;
                // Example: index 2 maps to HARD, and that preset's settings are loaded into the
                // options window, which EndIntro later reads back.
                switch (CurrentSelectedDifficulty)
                {
                    case 0:
                        difficulty = Database.Difficulties.EASY;
                        break;
                    case 1:
                        difficulty = Database.Difficulties.NORMAL;
                        break;
                    case 2:
                        difficulty = Database.Difficulties.HARD;
                        break;
                    case 3:
                        difficulty = Database.Difficulties.VERY_HARD;
                        break;
                    case 4:
                        difficulty = Database.Difficulties.CUSTOM;
                        break;
                }

                CurrentDifficultyDescription.text = UtilityClass.GetLocalizedStringTextWithVariables(DifficultyDescriptionsKeys[CurrentSelectedDifficulty], DifficultyDescriptions[CurrentSelectedDifficulty]);
                DifficultyOptionsWindow.SetDifficultySettings(GlobalVariableTable.GetInstance().GetDifficultySetting(difficulty));
            }
        }
    }

    public void CloseCustomDifficultyOptions()
    {
        DifficultyOptionsWindow.gameObject.SetActive(false);
    }

    public void OnOpenCustomDifficultyOptions()
    {
        DifficultyOptionsWindow.SetInteractable(true);

        // Moves the dropdown to CUSTOM so the selection matches the options window being edited.
        CurrentSelectedDifficulty = (int)Database.Difficulties.CUSTOM;
        DifficultyDropDown.value = CurrentSelectedDifficulty;

        DifficultyOptionsWindow.gameObject.SetActive(true);
    }

    public void EndIntro()
    {
        ContinueText.gameObject.SetActive(false);
        // The radius is captured once, so the fade shrinks the spotlight from wherever the pulse
        // was. For example, from 17.5 it reaches 8.75 halfway through the 1-second fade.
        float currentSpotlightValue = SpotLight.pointLightOuterRadius;

        Database.Difficulties difficulty = Database.Difficulties.NORMAL;
        // Same index mapping as OnDifficultyChanged; unexpected values fall back to NORMAL.
        switch(CurrentSelectedDifficulty)
        {
            case 0:
                difficulty = Database.Difficulties.EASY;
                break;
            case 1:
                difficulty = Database.Difficulties.NORMAL;
                break;
            case 2:
                difficulty = Database.Difficulties.HARD;
                break;
            case 3:
                difficulty = Database.Difficulties.VERY_HARD;
                break;
            case 4:
                difficulty = Database.Difficulties.CUSTOM;
                break;
        }

        LeanTween.value(gameObject, 1f, 0f, 1f).setOnUpdate((float value) =>
        {
            LetterCanvas.alpha = value;
            Letter.color = new Color(1f, 1f, 1f, value);

            SpotLight.pointLightOuterRadius = value * currentSpotlightValue;


        }).setOnComplete(() =>
        {
            // The settings come from the options window, which holds either the chosen preset or
            // the player's custom values.
            GlobalSceneManager.StartNewGame(NewGameSaveName, IronmanToggle.isOn, SkipTutorialToggle.isOn, difficulty, DifficultyOptionsWindow.GetDifficultySettings());
        });
    }

    public void HandleOption(int index)
    {
        // Index 0 is the confirm entry of the overwrite box; any other choice leaves the new-game
        // settings open.
        if(index == 0)
        {
            StartPlayIntroCutscene(NewGameSaveName);
        }
    }

    public void HandleConfirm()
    {
        
    }

    public void OnContinueInput()
    {
        
    }

    public void OnStartInput()
    {
        
    }

    public void OnSouthButton()
    {
        // Controller counterpart of the letter handling in Update, active only while the letter
        // input window is.
        if (LetterControllerInputWindow.IsActive())
        {
            if (NewGameStartIntro)
            {
                if (LetterCoroutine != null)
                {
                    LetterTextAnimator.SkipTypewriter();
                }
            }
            else if (NewGameEndIntro)
            {
                NewGameStartIntro = false;
                NewGameEndIntro = false;

                EndIntro();
            }
        }

        // The same press also cuts the credits short while they are running.
        if (CreditsDescr != null)
            InterruptCredits();
    }

    public void OnEastButton()
    {
        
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

    public void OnMoveUp()
    {
        
    }

    public void OnMoveDown()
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
        if(NewGameControllerInputWindow.IsActive() && NewGameAcceptButton.interactable)
        {
            // The button is disabled first so repeated presses cannot start the game twice.
            // Because it must be interactable, an empty ironman name also blocks this path.
            NewGameAcceptButton.interactable = false;
            StartNewGame();
        }
        else if(CustomDifficultyInputWindow.IsActive())
        {
            // Start closes the custom difficulty window when that window is the active input
            // context.
            CloseCustomDifficultyOptions();
        }
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
        
    }
}
