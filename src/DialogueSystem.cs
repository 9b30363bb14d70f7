/*
 * Runs a visual-novel dialogue window over a chain of DialogueScene objects linked through
 * NextScene, each holding a list of spoken lines. Init must run once to wire the keybinding
 * listener, the typewriter event callback and the database. Each InitWindow variant then resets
 * state through BaseInitWindow and plays an intro tween that ends in HandleNextScene.
 * HandleNextScene applies scene music and backgrounds and hands over to ProgressCurrentScene,
 * which speaks line SceneCounter through SpeakDialogueText and SpeakText. OnCharVisible and
 * OnTextDone react to the typewriter, and Continueable, CurrentlySpeaking and EscapedPressed
 * decide what keyboard and controller input may do. When the chain runs out, EndDialogue shows
 * options, a name prompt or the end effect, and FinalEndDialogueLogic reports to Handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Febucci.UI.Examples;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static DialogueScene;
using static StringInputWindowUI;
using Febucci.UI;

/// <summary>
/// Implements IListener to react to keybinding updates, IStringInputHandler to receive the player
/// name typed in StringInputWindowUI, and the controller handler so gamepad buttons mirror the
/// keyboard handling in Update.
/// </summary>
public class DialogueSystem : MonoBehaviour, IListener, IStringInputHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public UnityEngine.UI.Image NPC;
    public DialogueScene CurrentScene;
    /// <summary>
    /// Reloaded for each line from that line's NPC and emotion in SpeakDialogueText; index 0 is the
    /// resting closed-mouth frame, so the list must hold at least one sprite.
    /// </summary>
    private List<Sprite> ClosedMouthSpriteSheet = new List<Sprite>();
    private List<Sprite> OpenMouthSpriteSheet = new List<Sprite>();
    [SerializeField] protected Image BackgroundSprite;
    public UnityEngine.UI.Image BackgroundShade;
    public TextMeshProUGUI NameTag;
    public GameObject NameTagObject;
    public GameObject DialogueObject;
    public GameObject DialogueOptionGroup;
    public GameMenu GameMenu;
    public TextMeshProUGUI ContinueText;
    public ControllerPrompt ContinuePrompt;
    public LocalizedString ContinueGameTextKey;
    public LocalizedString AnyKeyGameTextKey;
    public GameText.GameTextStruct ContinueGameText;
    public GameText.GameTextStruct AnyKeyGameText;
    /// <summary>
    /// True once the current line has finished typing, or was skipped, and the next press should
    /// advance; cleared whenever a new line, scene or option list starts.
    /// </summary>
    private bool Continueable = false;
    public ControllerInputWindow ControllerInputWindow;
    public GameObject DialogueButton;
    public Color NPCTextColor;
    public Color MainCharacterTextColor;
    public StringInputWindowUI StringInputWindowUI;
    public TextAnimator TextAnimator;
    public TAnimSoundWriter Soundwriter;
    /// <summary>
    /// Set on every window start by BaseInitWindow and used for per-scene outcomes, the
    /// dialogue-level outcome and both end callbacks.
    /// </summary>
    public IDialogueSystemHandler Handler;
    public enum Emotions { NORMAL, SAD, HAPPY, COMEDIC_ANGRY, SURPRISED, SMILING, EYE_ROLL, CUSTOM1, WORRIED, CONFIDENT, ANGRY, SAD_SMILE, SERIOUS, CRYING, DRUNK_SMILING, DRUNK_HAPPY, DRUNK_EYEROLL, DRUNK_ANGRY, CUSTOM2};
    public TextMeshProUGUI DialogueText;

    public interface IDialogueSystemHandler
    {
        void HandleOnEndEventDialogue(EventDialogue eventDialogue);
        void HandleDialogueOutcome(EventDialogueOutcome eventDialogueOutcome);
        void HandleOnEndDialogue(Dialogue dialogue);
    }

    [Serializable]
    public class DialogueOption
    {
        public LocalizedString DialogueOptionTextKey;
        public GameText.GameTextStruct DialogueOptionText;
        public DialogueScene NextScene;
        public ObjectRequirements.ObjectRequirementStruct ObjectRequirement;

        /// <summary>
        /// A non-repeatable target scene stops being offered once its ID is in the database list,
        /// which HandleNextScene and SkipDialogue add to. Otherwise the object requirement decides,
        /// and an inactive requirement always passes.
        /// </summary>
        public bool IsAvailable(Database database)
        {
            // Check filters
            if (!NextScene.Repeatable)
            {
                if (database.NotRepeatableDialogueScenes.Contains(NextScene.ID))
                {
                    return false;
                }
            }
            return (!ObjectRequirement.Active || ObjectRequirement.DoesStateFulfillRequirements(database));
        }
    }

    /// <summary>
    /// Fixed pool of option buttons filled in order by LoadDialogueOptions; available options
    /// beyond its size are not shown.
    /// </summary>
    public List<DialogueOptionUI> DialogueOptionUIs;
    private TextManager TextManager;
    private Dialogue CurrentDialogue;
    private EventDialogue CurrentEventDialogue;
    private GlobalSoundManager GlobalSoundManager;
    private EventManager EventManager;
    /// <summary>
    /// While true, SkipSpeaking fast-forwards the GradualChange tween instead of cancelling every
    /// tween on this object, so the background swap and its ProgressCurrentScene call still happen.
    /// </summary>
    private bool GradualBackgroundChange = false;
    private LTDescr GradualChange;
    private Database Database;
    /// <summary>
    /// While true, Update and the south and west controller buttons ignore input. BaseInitWindow
    /// sets it for the intro, EndDialogue sets it for options and name entry, and HandleNextScene
    /// clears it.
    /// </summary>
    private bool EscapedPressed;
    /// <summary>
    /// Read from PlayerPrefs in UpdateKeybinding; used only when AnyKeyDialogueSkip is off.
    /// </summary>
    private KeyCode SkipDialogueKey;


    public GeneralButtonUI HistoryButton;
    public ControllerPrompt HistoryPrompt;


    /// <summary>
    /// Keyboard handling is skipped while paused, while input is locked and while a controller is
    /// connected, because controller presses arrive through the On...Button methods instead.
    /// </summary>
    void Update()
    {
        if (Time.timeScale == 0f || EscapedPressed)
        {
            return;
        }

        if (ControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            return;
        }

        // The first branch covers a finished line. With any-key mode on, a press advances unless
        // the pointer is over the history button or the history window is open, so clicking the
        // button does not also continue. With any-key mode off, only the release of the configured
        // key counts.
        if (Continueable)
        {
            // Handle Any key skip
            if ((Database.AnyKeyDialogueSkip && Input.anyKeyDown && !HistoryButton.IsMouseOver() && !DialogueHistoryWindow.gameObject.activeSelf) || (!Database.AnyKeyDialogueSkip && Input.GetKeyUp(SkipDialogueKey)))
            {
                // Escape is reserved
                if (!Input.GetKeyDown(KeyCode.Escape))
                {
                    ProgressCurrentScene();
                }
            }
        }
        else if (CurrentlySpeaking)
        {
            // Handle Any key skip or normal key
            if ((Database.AnyKeyDialogueSkip && Input.anyKeyDown) || (!Database.AnyKeyDialogueSkip && Input.GetKeyUp(SkipDialogueKey)))
            {
                // Escape is reserved
                if (!Input.GetKeyDown(KeyCode.Escape))
                {
                    // You may not skip an auto continue
                    if (CurrentScene != null && SceneCounter < CurrentScene.DialogueSceneDialogues.Count && CurrentScene.DialogueSceneDialogues[SceneCounter].AutoContinue)
                    {
                        // Auto-continue lines cannot be cut short, because OnTextDone advances
                        // them itself when typing ends.
                        return;
                    }
                    // Continueable is set before SkipSpeaking so the next press advances. Passing
                    // false leaves SkipSpeaking's tag scan empty, so no effects are replayed.
                    Continueable = true;
                    SkipSpeaking(false);
                }
            }
        }
        //instakip dialogue
        if(Input.GetKeyUp(KeyCode.Escape))
        {
            EscapedPressed = true;
            if(CurrentlySpeaking)
            {
                CurrentlySpeaking = false;
            }
            // Clears any offset left by a shake or punch tween before the skip.
            RectTransform.anchoredPosition = Vector2.zero;
            SkipDialogue();
        }
    }

    /// <summary>
    /// Starts from CurrentScene and follows the scenes' own NextScene links, not the NextScene
    /// field. Each visited scene is marked non-repeatable and has its outcomes fired. For example,
    /// with A current and A→B→C, the outcomes of A, B and C all fire and CurrentScene ends on C.
    /// EndDialogue then runs on that last scene, so options or name entry can still appear.
    /// </summary>
    public void SkipDialogue()
    {
        //stop any lean tween
        LeanTween.cancel(this.gameObject);
        
        TextAnimatorPlayer.SkipTypewriter();
        SceneCounter = 0;
        while (CurrentScene != null)
        {
            if (!CurrentScene.Repeatable)
            {
                Database.NotRepeatableDialogueScenes.Add(CurrentScene.ID);
            }
            foreach (EventDialogueOutcome eventDialogueOutcome in CurrentScene.EventDialogueOutcomes)
            {
                Handler.HandleDialogueOutcome(eventDialogueOutcome);
            }
            if (CurrentScene.NextScene != null)
            {
                CurrentScene = CurrentScene.NextScene;
            }
            else
            {
                break;
            }
        }
        EndDialogue();
    }

    /// <summary>
    /// Must run before any InitWindow call. The onEvent subscription routes typewriter event tags
    /// in the text to OnEvent.
    /// </summary>
    public void Init(TextManager textManager, GlobalSoundManager globalSoundManager, Database database, EventManager eventManager)
    {
        this.EventManager = eventManager;
        this.EventManager.addListener(this, Event.EventTypes.UPDATE_KEYBINDINGS);
        TextAnimatorPlayer.textAnimator.onEvent += OnEvent;
        this.TextManager = textManager;
        this.GlobalSoundManager = globalSoundManager;
        this.Database = database;
        UpdateTypeWriterSpeed();
        ControllerInputWindow.SetHandler(this);
    }

    /// <summary>
    /// PlayerPrefs value 0 gives 1x speed, 1 (also the default when unset) gives 2x, and 2 gives
    /// 4x. Value 3 returns before the speed is set, and AlwaysSkipSpeaking makes OnCharVisible
    /// complete each line at its first visible character. Unknown values fall back to 1x.
    /// </summary>
    private void UpdateTypeWriterSpeed()
    {
        // Reset first so that moving away from instant mode turns typing back on when settings
        // change.
        AlwaysSkipSpeaking = false;
        float speedMultiplier;
        
        //Check speed of text
        switch (PlayerPrefs.GetInt("DIALOGUE_SPEED", 1))
        {
            case 0:
                speedMultiplier = 1f;
                break;
            case 1:
                speedMultiplier = 2f;
                break;
            case 2:
                speedMultiplier = 4f;
                break;
            case 3:
                AlwaysSkipSpeaking = true;
                return;
            default:
                speedMultiplier = 1f;
                break;
        }
        TextAnimatorPlayer.SetTypewriterSpeed(speedMultiplier);
    }

    private void UpdateDialogueSound()
    {
        DialogueAudioSource.volume = GlobalSoundManager.DialogueVolume;
    }

    public void InitWindow(Dialogue dialogue, IDialogueSystemHandler dialogueSystemHandler)
    {
        BaseInitWindow(dialogue, dialogueSystemHandler);
        Intro();
    }

    /// <summary>
    /// The hotkey is stored under "HOTKEY" plus the enum name, with the table's standard key as the
    /// default. The continue prompt's #KEY becomes either that key's display string or the
    /// localized any-key text, depending on AnyKeyDialogueSkip.
    /// </summary>
    private void UpdateKeybinding()
    {

        GlobalVariableTable.HotKeyStandardKey continueDialogueStandardHotkey = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.CONTINUE_DIALOGUE_HOTKEY);
        this.SkipDialogueKey = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.CONTINUE_DIALOGUE_HOTKEY.ToString(), (int)continueDialogueStandardHotkey.StandardKeycode);
        VariableReplacer anyReplacer = new VariableReplacer("#KEY", "");

        if (!Database.AnyKeyDialogueSkip)
        {
            anyReplacer.Replacer = TextManager.GetKeyCodeString(this.SkipDialogueKey);
        } else
        {
            anyReplacer.Replacer = UtilityClass.GetLocalizedStringTextWithVariables(AnyKeyGameTextKey, AnyKeyGameText);
        }

        this.ContinueText.text = UtilityClass.GetLocalizedStringTextWithVariables(ContinueGameTextKey, ContinueGameText, new List<VariableReplacer>() { anyReplacer } );
    }

    /// <summary>
    /// Puts the window into a blank, transparent state and locks input until the intro finishes. It
    /// runs on every start, so state from a previous dialogue cannot leak in.
    /// </summary>
    private void BaseInitWindow(Dialogue dialogue, IDialogueSystemHandler dialogueSystemHandler)
    {
        GradualBackgroundChange = false;
        GradualChange = null;
        // History is kept per dialogue, and SpeakText appends to it.
        DialogueHistoryText.text = "";

        UpdateKeybinding();
        EscapedPressed = true;
        FlashImage.color = new Color(0, 0, 0, 0);
        DialogueObject.SetActive(false);
        DialogueOptionGroup.SetActive(false);
        this.NPC.color = new Color(0, 0, 0, 0);
        BackgroundSprite.gameObject.SetActive(false);
        BackgroundShade.color = new Color(0, 0, 0, 0);
        DialogueText.text = "";
        UpdateDialogueSound();

        this.GameMenu.SetAvailable(false);
        Handler = dialogueSystemHandler;
        if (dialogue.BGMToPlay != null)
        {
            GlobalSoundManager.ChangeBGMTo(dialogue.BGMToPlay);
        }

        // CurrentScene starts null so the first HandleNextScene has no scene to close, and
        // NextScene is seeded with the first scene for it to promote.
        CurrentScene = null;
        CurrentEventDialogue = null;
        Continueable = false;
        CurrentDialogue = dialogue;
        NextScene = CurrentDialogue.FirstScene;
    }

    /// <summary>
    /// Activates the object before the intro so the black overlay is visible from the first frame.
    /// </summary>
    public void InitWindowStartWithBlackIntro(Dialogue dialogue, IDialogueSystemHandler dialogueSystemHandler)
    {
        BaseInitWindow(dialogue, dialogueSystemHandler);
        this.gameObject.SetActive(true);
        IntroStartWithBlack();
    }

    /// <summary>
    /// The screen starts fully black. If a background exists, it is placed behind the overlay and
    /// the black fades out over 1 s before the first scene starts. Without one, the scene starts at
    /// once and SpeakDialogueText later clears the overlay.
    /// </summary>
    private void IntroStartWithBlack()
    {
        HistoryButton.gameObject.SetActive(false);
        HistoryPrompt.UpdateUI();
        //lock cursor
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        this.gameObject.SetActive(true);
        FlashImage.color = new Color(0, 0, 0, 1);
        // The dialogue-level background takes priority over the first scene's background.
        if (CurrentDialogue.BackGround != null || NextScene.Background != null)
        {
            if (CurrentDialogue.BackGround != null)
            {
                this.BackgroundSprite.sprite = CurrentDialogue.BackGround;
            }
            else
            {
                this.BackgroundSprite.sprite = NextScene.Background;
            }
            this.BackgroundSprite.gameObject.SetActive(true);
            LeanTween.value(1f, 0f, 1f)
            .setOnUpdate((float value) =>
            {
                FlashImage.color = new Color(0, 0, 0, value);
            }).setOnComplete(() =>
            {
                HistoryButton.gameObject.SetActive(true);
                HistoryPrompt.UpdateUI();
                //unlock cursor
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                HandleNextScene();
            });
        }
        else
        {
            HistoryButton.gameObject.SetActive(true);
            HistoryPrompt.UpdateUI();
            //unlock cursor
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            HandleNextScene();
        }
    }

    /// <summary>
    /// This intro has two stages. A 1 s tween fades in the background shade and, if a background
    /// exists, darkens the screen to black. The sprite is then swapped in behind the black and
    /// faded in over another 1 s before the first scene starts.
    /// </summary>
    private void Intro()
    {
        HistoryButton.gameObject.SetActive(false);
        HistoryPrompt.UpdateUI();
        //lock cursor
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        this.gameObject.SetActive(true);
        LeanTween.value(0f, 1f, 1f)
            .setOnUpdate((float value) =>
            {
                if (!CurrentDialogue.RemoveBackgroundShade)
                {
                    // Multiplying the colour scales every channel, including alpha, so the shade
                    // reaches half opacity. For example, value 0.5 gives alpha 0.25.
                    BackgroundShade.color = new Color(0, 0, 0, 0.5f) * value;
                }
                
                if (CurrentDialogue.BackGround != null || NextScene.Background != null)
                {
                    FlashImage.color = new Color(0, 0, 0, value);
                }
            }).setOnComplete(() =>
            {
                HistoryButton.gameObject.SetActive(true);
                HistoryPrompt.UpdateUI();
                //unlock cursor
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                if (CurrentDialogue.BackGround != null || NextScene.Background != null)
                {
                    if (CurrentDialogue.BackGround != null)
                    {
                        this.BackgroundSprite.sprite = CurrentDialogue.BackGround;
                    }
                    else
                    {
                        this.BackgroundSprite.sprite = NextScene.Background;
                    }
                    this.BackgroundSprite.gameObject.SetActive(true);
                    LeanTween.value(1f, 0f, 1f)
                    .setOnUpdate((float value) =>
                    {
                        FlashImage.color = new Color(0, 0, 0, value);
                    }).setOnComplete(() =>
                    {
                        HandleNextScene();
                    });
                }
                else
                {
                    HandleNextScene();
                }
            });
    }

    /// <summary>
    /// Receives the names of event tags reached by the typewriter. "triggerEvent=NAME" is parsed
    /// into an Event.EventTypes member and forwarded to the event manager, and names that fail to
    /// parse are ignored. For example, "triggerEvent=UPDATE_KEYBINDINGS" fires that event.
    /// </summary>
    public void OnEvent(string message)
    {
        switch (message)
        {
            case "shakeScreen":
                PlayShakeEffect();
                break;
            case "shakeScreenWeak":
                PlayWeakShakeEffect();
                break;
            case "whiteFlash":
                // The NoWhiteFlashDialogue setting suppresses both the white and the gray flash.
                if (Database.NoWhiteFlashDialogue)
                {
                    break;
                }
                PlayColoredFlashEffect(Color.white);
                break;
            case "grayFlash":
                if (Database.NoWhiteFlashDialogue)
                {
                    break;
                }
                PlayColoredFlashEffect(Color.grey);
                break;
            case "fadeOutNPC":
                FadeOutNPC();
                break;
            default:
                if (message.StartsWith("triggerEvent="))
                {
                    // Replace removes every occurrence of the prefix, not only the leading one.
                    string name = message.Replace("triggerEvent=", "");
                    Event.EventTypes eventType;
                    if (Enum.TryParse(name, out eventType))
                    {
                        EventManager.triggerEvent(eventType, null);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// CurrentEventDialogue is assigned after InitWindow because BaseInitWindow resets it to null.
    /// The intro tween has not finished yet, so the value is in place before the dialogue can end.
    /// </summary>
    public void InitWindow(EventDialogue eventDialogue, IDialogueSystemHandler dialogueSystemHandler)
    {
        InitWindow(eventDialogue.Dialogue, dialogueSystemHandler);
        CurrentEventDialogue = eventDialogue;
    }

    /// <summary>
    /// First closes the scene being left by recording it as non-repeatable and firing its outcomes.
    /// It then promotes NextScene, pre-loads that scene's own successor and applies music and
    /// background. OnHandleInput can replace the pre-loaded successor before this runs.
    /// </summary>
    public void HandleNextScene()
    {
        // Input is unlocked here, which ends the lock set by the intro, option or name-entry
        // states.
        EscapedPressed = false;
        if (CurrentScene != null)
        {
            if (!CurrentScene.Repeatable)
            {
                Database.NotRepeatableDialogueScenes.Add(CurrentScene.ID);
            }

            //PERFORM DIALOGUE OUTCOMES PER DIALOGUE SCENE
            foreach (EventDialogueOutcome eventDialogueOutcome in CurrentScene.EventDialogueOutcomes)
            {
                Handler.HandleDialogueOutcome(eventDialogueOutcome);
            }
        }

        DialogueObject.SetActive(false);
        DialogueOptionGroup.SetActive(false);
        Continueable = false;
        // Every scene starts from its first line.
        SceneCounter = 0;

        if (NextScene != null)
        {
            CurrentScene = NextScene;
            NextScene = CurrentScene.NextScene;

            if (CurrentScene.BGMToChangeTo != null)
            {
                // If a scene both changes and stops music, the stop is issued after the change.
                GlobalSoundManager.ChangeBGMTo(CurrentScene.BGMToChangeTo, CurrentScene.MusicTransitionTime);
            }
            if (CurrentScene.StopMusic)
            {
                GlobalSoundManager.StopBGM(CurrentScene.MusicTransitionTime);
            }

            if (CurrentScene.Background != null)
            {
                if (!CurrentScene.GradualBackgroundChange)
                {
                    this.BackgroundSprite.sprite = CurrentScene.Background;
                    this.BackgroundSprite.gameObject.SetActive(true);
                }
                else
                {
                    FlashImage.color = new Color(0, 0, 0, 0);
                    GradualBackgroundChange = true;
                    // A single 1.5 s tween runs from 0 to 2. Below 1 the overlay darkens. From 1
                    // on, the new sprite is shown and the overlay lightens as 2 − value, so 1.25
                    // gives alpha 0.75. The NPC is kept transparent until SpeakDialogueText sets
                    // it white again.
                    GradualChange = LeanTween.value(this.gameObject, 0f, 2f, 1.5f)
                        .setOnUpdate((float value) =>
                        {
                            if (value < 1f)
                            {
                                FlashImage.color = new Color(0, 0, 0, value);
                            }
                            else if (value >= 1f)
                            {
                                this.BackgroundSprite.sprite = CurrentScene.Background;
                                this.BackgroundSprite.gameObject.SetActive(true);
                                FlashImage.color = new Color(0, 0, 0, 2 - value);
                                if (CurrentScene.DialogueSceneDialogues.Count > 0)
                                {
                                    this.NPC.color = new Color(1f, 1f, 1f, 0f);
                                }
                            }
                        }).setOnComplete( () =>
                        {
                            GradualBackgroundChange = false;
                            ProgressCurrentScene();
                        });
                    // Returning here leaves the first line to the tween's onComplete, so it does
                    // not start under the black overlay.
                    return;
                }
            }
            else
            {
                // A scene with no background of its own falls back to the dialogue-level
                // background, either gradually or at once. The sprite object is hidden when that
                // background is null.
                if (CurrentScene.GradualBackgroundChange)
                {
                    FlashImage.color = new Color(0, 0, 0, 0);
                    GradualBackgroundChange = true;
                    GradualChange = LeanTween.value(this.gameObject, 0f, 2f, 1.5f)
                        .setOnUpdate((float value) =>
                        {
                            if (value < 1f)
                            {
                                FlashImage.color = new Color(0, 0, 0, value);
                            }
                            else if (value >= 1f)
                            {
                                this.BackgroundSprite.sprite = CurrentDialogue.BackGround;
                                this.BackgroundSprite.gameObject.SetActive(this.BackgroundSprite.sprite != null);
                                FlashImage.color = new Color(0, 0, 0, 2 - value);
                                if (CurrentScene.DialogueSceneDialogues.Count > 0)
                                {
                                    this.NPC.color = new Color(1f, 1f, 1f, 0f);
                                }
                            }
                        }).setOnComplete(() =>
                        {
                            GradualBackgroundChange = false;
                            ProgressCurrentScene();
                        });
                    return;
                }
                else
                {

                    this.BackgroundSprite.sprite = CurrentDialogue.BackGround;
                    this.BackgroundSprite.gameObject.SetActive(this.BackgroundSprite.sprite != null);

                }

            }
            
            ProgressCurrentScene();
        }
        else
        {
            // A null NextScene means the chain is finished.
            EndDialogue();
        }
    }

    /// <summary>
    /// Full-screen overlay shared by the intro fades, scene transitions, colour flashes and end
    /// fades; its alpha is 0 while a line is shown.
    /// </summary>
    public Image FlashImage;
    public CanvasGroup EndingGroup;
    public TextMeshProUGUI EndingText;
    public List<LocalizedString> EndingGameTextKeys;
    public List<GameText.GameTextStruct> EndingGameTexts;
    public AudioClip EndingTheme;

    /// <summary>
    /// Runs when the chain runs out or is skipped. Available options take priority over name entry.
    /// Both branches redisplay the scene's last line, fully typed, behind the choice, which needs
    /// the scene to have at least one line. Otherwise the dialogue's end effect runs.
    /// </summary>
    public void EndDialogue()
    {
        if (CurrentScene != null)
        {
            // Uses the same availability filter as LoadDialogueOptions, so an empty result here
            // also means no buttons would be shown.
            List<DialogueOption> options = CurrentScene.DialogueOptions.Where(option => option.IsAvailable(Database)).ToList();
            if (options.Count > 0)
            {
                SceneCounter = CurrentScene.DialogueSceneDialogues.Count - 1;
                // Locking input stops continue presses from acting while the option buttons are
                // up.
                EscapedPressed = true;
                SpeakDialogueText(UtilityClass.GetLocalizedStringTextWithVariables(CurrentScene.DialogueSceneDialogues[SceneCounter].DialogueKey, CurrentScene.DialogueSceneDialogues[SceneCounter].Dialogue, GetVariableReplacers()));
                // Shows the redisplayed line at once, without typing it out.
                SkipSpeaking(false);
                LoadDialogueOptions();
                // The dialogue box is hidden so only the option group remains.
                DialogueObject.SetActive(false);
            }
            else if (CurrentScene.GetInput)
            {
                SceneCounter = CurrentScene.DialogueSceneDialogues.Count - 1;
                Continueable = false;
                EscapedPressed = true;
                SpeakDialogueText(UtilityClass.GetLocalizedStringTextWithVariables(CurrentScene.DialogueSceneDialogues[SceneCounter].DialogueKey, CurrentScene.DialogueSceneDialogues[SceneCounter].Dialogue, GetVariableReplacers()));
                SkipSpeaking(false);
                // The typed name comes back through OnHandleInput.
                StringInputWindowUI.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(WhatsYourNameGameTextKey, WhatsYourNameGameText), 12, this, false);
            }
            else
            {
                OnDialogueEnd();
            }
        }
        else
        {
            OnDialogueEnd();
        }
    }

    /// <summary>
    /// Built fresh for each line, so a name entered through OnHandleInput appears in every later
    /// #PROTAGONIST.
    /// </summary>
    private List<VariableReplacer> GetVariableReplacers()
    {
        List<VariableReplacer> variableReplacers = new List<VariableReplacer>()
        {
            new VariableReplacer("#PROTAGONIST", Database.GuildMasterName)
        };
        return variableReplacers;
    }

    public LocalizedString WhatsYourNameGameTextKey;
    public GameText.GameTextStruct WhatsYourNameGameText;
    public Scrollbar Scrollbar;
    public GameObject DialogueHistoryWindow;
    public TextMeshProUGUI DialogueHistoryText;
    public ForceLayoutRefresh ForceLayoutRefresh;

    /// <summary>
    /// Chooses the closing effect. Every branch ends in FinalEndDialogueLogic, and the two fading
    /// branches lock input while they run.
    /// </summary>
    public void OnDialogueEnd()
    {
        switch (CurrentDialogue.OnDialogueEndEffect)
        {
            // Fades to black over 2 s and leaves the screen black when it finishes.
            case Dialogue.OnDialogueEndEffects.BLEND_TO_DARK:
                EscapedPressed = true;
                LeanTween.value(this.gameObject, 0f, 1f, 2f)
                    .setOnUpdate((float value) =>
                    {
                        FlashImage.color = new Color(0, 0, 0, value);
                    }).setOnComplete(() =>
                    {
                        FinalEndDialogueLogic();
                    });
                break;
            // After a 2 s fade to black, the ending theme starts with a 5 s transition. Ending
            // text i begins at 1 + 9i s, fades in for 2 s, waits 5 s and fades out for 2 s, so it
            // is clear by the time the next one starts. With two texts, the group fades in at 19
            // s, waits 9 s, fades out by 32 s, and then the game saves and loads the next scene.
            case Dialogue.OnDialogueEndEffects.END_GAME:
                EscapedPressed = true;
                HistoryButton.gameObject.SetActive(false);
                HistoryPrompt.UpdateUI();
                GlobalSoundManager.StopBGM(true);
                LeanTween.value(this.gameObject, 0f, 1f, 2f)
                    .setOnUpdate((float value) =>
                    {
                        FlashImage.color = new Color(0, 0, 0, value);
                    }).setOnComplete(() =>
                    {
                        float time = 1f;
                        GlobalSoundManager.ChangeBGMTo(EndingTheme, 5f);
                        EndingText.alpha = 0;
                        this.EndingText.gameObject.SetActive(true);
                        EndingGroup.alpha = 0f;
                        this.EndingGroup.gameObject.SetActive(true);
                        int counter = 0;
                        foreach (GameText.GameTextStruct gameTextStruct in EndingGameTexts)
                        {
                            // Keys are read in parallel with EndingGameTexts by position, so the
                            // key list needs at least as many entries.
                            LocalizedString localizedString = EndingGameTextKeys[counter];
                            LeanTween.value(0f, 1f, 2f)
                                .setOnUpdate((float value) =>
                                {
                                    // Each text tween captures its own key and struct, so
                                    // re-setting the text on every update always shows that
                                    // tween's string.
                                    this.EndingText.text = UtilityClass.GetLocalizedStringTextWithVariables(localizedString,gameTextStruct);
                                    EndingText.alpha = value;
                                }).setOnComplete(() =>
                                {
                                    LeanTween.value(1f, 0f, 2f)
                                        .setOnUpdate((float value) =>
                                        {
                                            EndingText.alpha = value;
                                        }).setDelay(5f);
                                }).setDelay(time);
                            time += 9f;
                            counter += 1;
                        }
                        LeanTween.value(this.gameObject, 0f, 1f, 2f)
                            .setOnUpdate((float value) =>
                            {
                                EndingGroup.alpha = value;
                            }).setOnComplete(() =>
                            {
                                LeanTween.value(1f, 0f, 2f)
                                    .setOnUpdate((float value) =>
                                    {
                                        EndingGroup.alpha = value;
                                    }).setOnComplete(() =>
                                    {
                                        GlobalSceneManager globalSceneManager = null;
                                        UtilityClass.FindGlobalSceneManager(ref globalSceneManager);
                                        // FinalEndDialogueLogic runs before the save is made.
                                        FinalEndDialogueLogic();
                                        globalSceneManager.SaveGameForNGP();
                                        globalSceneManager.LoadNextScene("CityHubScene", "MainMenuScene", false);
                                    }).setDelay(9f);
                            }).setDelay(time);
                    });
                break;
            default:
                FinalEndDialogueLogic();
                break;
        }

    }

    /// <summary>
    /// Fires the dialogue-level outcome and the event-dialogue end, then restores the menu and
    /// clears state. HandleOnEndDialogue comes last, so a new dialogue started from that callback
    /// is not wiped by the clearing here.
    /// </summary>
    private void FinalEndDialogueLogic()
    {
        if (CurrentDialogue.EventDialogueOutcome != null)
        {
            Handler.HandleDialogueOutcome(CurrentDialogue.EventDialogueOutcome);
        }

        if (CurrentEventDialogue != null)
        {
            Handler.HandleOnEndEventDialogue(CurrentEventDialogue);
        }

        this.GameMenu.SetAvailable(true);
        this.gameObject.SetActive(false);
        CurrentEventDialogue = null;
        Dialogue endedDialogue = CurrentDialogue;
        CurrentDialogue = null;
        EscapedPressed = false;
        // CurrentDialogue has already been cleared above, so the handler receives the finished
        // dialogue kept before clearing.
        Handler.HandleOnEndDialogue(endedDialogue);
    }

    /// <summary>
    /// Fills the button pool with available options in order and links consecutive shown buttons as
    /// controller up and down neighbours. For example, with three options where the second is
    /// unavailable, slot 0 holds option 1 and slot 1 holds option 3, their neighbour links are set,
    /// and the remaining slots are hidden.
    /// </summary>
    public void LoadDialogueOptions()
    {
        int counter = 0;
        Continueable = false;

        foreach (DialogueOption option in CurrentScene.DialogueOptions)
        {
            if (option.IsAvailable(Database))
            {
                // Options past the pool size still raise the counter but get no button.
                if (counter < DialogueOptionUIs.Count)
                {
                    DialogueOptionUIs[counter].SetDialogueOption(option, this, this.TextManager);
                    DialogueOptionUIs[counter].gameObject.SetActive(true);
                }

                //setup controller button neighbors
                if (counter > 0 && counter < DialogueOptionUIs.Count)
                {
                    DialogueOptionUIs[counter].ControllerSelectable.TopNeighbor = DialogueOptionUIs[counter - 1].ControllerSelectable;
                    DialogueOptionUIs[counter - 1].ControllerSelectable.BottomNeighbor = DialogueOptionUIs[counter].ControllerSelectable;
                }

                counter += 1;
            }
        }

        if (counter < DialogueOptionUIs.Count)
        {
            for (int counter2 = counter; counter2 < DialogueOptionUIs.Count; counter2++)
            {
                DialogueOptionUIs[counter2].gameObject.SetActive(false);
            }
        }

        DialogueOptionGroup.SetActive(true);
    }

    /// <summary>
    /// SceneCounter is only advanced by OnTextDone, so calling this again before a line finishes
    /// replays the same line. Once the counter passes the last line, control moves to the next
    /// scene.
    /// </summary>
    public void ProgressCurrentScene()
    {
        Continueable = false;
        ContinueText.gameObject.SetActive(false);
        ContinuePrompt.UpdateUI();

        if (SceneCounter < CurrentScene.DialogueSceneDialogues.Count)
        {
            SpeakDialogueText(UtilityClass.GetLocalizedStringTextWithVariables(CurrentScene.DialogueSceneDialogues[SceneCounter].DialogueKey, CurrentScene.DialogueSceneDialogues[SceneCounter].Dialogue, GetVariableReplacers()));
            if (CurrentScene.DialogueSceneDialogues[SceneCounter].AudioClip != null)
            {
                GlobalSoundManager.PlayEffectSound(CurrentScene.DialogueSceneDialogues[SceneCounter].AudioClip, false);
            }
        }
        else
        {
            HandleNextScene();
        }
    }

    /// <summary>
    /// Loads this line's mouth sprite sheets, which needs a non-null NPC on the line, and sets the
    /// name tag colour and text. The tag object is shown only for NPC lines, while nameText still
    /// feeds the history entry.
    /// </summary>
    public void SpeakDialogueText(string text)
    {
        ForceLayoutRefresh.RefreshLayout();
        ClosedMouthSpriteSheet = CurrentScene.DialogueSceneDialogues[SceneCounter].NPC.GetClosedMouthSprite(CurrentScene.DialogueSceneDialogues[SceneCounter].NPCEmotion);
        OpenMouthSpriteSheet = CurrentScene.DialogueSceneDialogues[SceneCounter].NPC.GetOpenMouthSprite(CurrentScene.DialogueSceneDialogues[SceneCounter].NPCEmotion);
        // White at zero alpha clears any black overlay left from a transition.
        FlashImage.color = new Color(1, 1, 1, 0);
        DialogueObject.SetActive(true);
        DialogueText.text = "";

        this.NPC.gameObject.SetActive(!CurrentScene.DialogueSceneDialogues[SceneCounter].HideNPC);
        this.NPC.color = Color.white;
        if (CurrentScene.DialogueSceneDialogues[SceneCounter].NPCTalking)
        {
            NameTag.color = DialogueText.color = NPCTextColor;
            NameTag.text = CurrentScene.DialogueSceneDialogues[SceneCounter].NPC.GetName(Database, TextManager);
            NameTagObject.SetActive(true);
        }
        else
        {
            NameTag.color = DialogueText.color = MainCharacterTextColor;
            NameTag.text = Database.GuildMasterName;
            NameTagObject.SetActive(false);
        }

        string nameText = NameTag.text;

        switch (CurrentScene.DialogueSceneDialogues[SceneCounter].SceneEffect)
        {
            // The portrait fades in over 1 s with the dialogue box hidden. OnNpcIntroductionDone
            // then rebuilds and speaks the line, so the text argument is not used on this path.
            case SceneEffects.NPC_INTRODUCTION:
                this.NPC.sprite = CurrentScene.DialogueSceneDialogues[SceneCounter].NPC.GetClosedMouthSprite(CurrentScene.DialogueSceneDialogues[SceneCounter].NPCEmotion)[0];
                DialogueObject.SetActive(false);
                this.NPC.color = new Color(1f, 1f, 1f, 0f);
                LeanTween.value(this.gameObject, 0f, 1f, 1f)
                    .setOnUpdate((float value) =>
                    {
                        this.NPC.color = new Color(this.NPC.color.r, this.NPC.color.g, this.NPC.color.b, value);
                    }).setOnComplete(() =>
                    {
                        OnNpcIntroductionDone();
                    });

                return;
            case SceneEffects.INTERACT_KEY_REPLACER:
                // #KEY becomes "LT" when a controller is connected. Otherwise it becomes the
                // display name of the character-page hotkey, read from PlayerPrefs in the same way
                // as the continue key.
                if (ControllerInputWindow.ControllerInputManager.GetConnectState())
                {
                    text = text.Replace("#KEY", "LT");
                }
                else
                {
                    GlobalVariableTable.HotKeyStandardKey characterPageStandardHotkey = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.EXPLORATION_HOTKEY_CHARACTERPAGE);
                    KeyCode characterPageHotkey = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.EXPLORATION_HOTKEY_CHARACTERPAGE.ToString(), (int)characterPageStandardHotkey.StandardKeycode);
                    text = text.Replace("#KEY", TextManager.GetKeyCodeString(characterPageHotkey));
                }
                break;
            case SceneEffects.SHAKE:
                break;
        }

        SpeakText(nameText, text);
    }

    /// <summary>
    /// The same flash sound plays for both colours. The tween has no target object, so
    /// LeanTween.cancel on this.gameObject does not stop it.
    /// </summary>
    public void PlayColoredFlashEffect(Color color)
    {
        GlobalSoundManager.PlayEffectSound(WhiteFlashSoundEffect, false);
        LeanTween.value(0f, 1f, 0.3f)
            .setOnUpdate((float value) =>
            {
                FlashImage.color = new Color(color.r, color.g, color.b, value);
            }).setEaseShake();
    }

    public void OnTextDone()
    {
        NPC.sprite = ClosedMouthSpriteSheet[0];
        DialogueAudioSource.Stop();
        if (CurrentScene != null && SceneCounter < CurrentScene.DialogueSceneDialogues.Count && CurrentScene.DialogueSceneDialogues[SceneCounter].AutoContinue)
        {
            SceneCounter += 1;
            ProgressCurrentScene();
        }
        else
        {
            SceneCounter += 1;
            ContinueText.gameObject.SetActive(true);
            Continueable = true;
        }
        ContinuePrompt.UpdateUI();
    }

    /// <summary>
    /// Targets this.gameObject, so SkipSpeaking cancels it, and SkipSpeaking then also resets the
    /// NPC colour to white.
    /// </summary>
    public void FadeOutNPC()
    {
        LeanTween.value(this.gameObject, 1f, 0f, 1f)
            .setOnUpdate((float value) =>
            {
                this.NPC.color = new Color(this.NPC.color.r, this.NPC.color.g, this.NPC.color.b, value);
            });
    }

    /// <summary>
    /// Reset after skips, while ShakeTarget is the transform the shake effects move.
    /// </summary>
    public RectTransform RectTransform;
    public RectTransform ShakeTarget;

    public void PlayShakeEffect()
    {
        StartCoroutine(ShakeCamera(5f, 0.2f));
    }

    /// <summary>
    /// Each step places the target at a random offset scaled by amplitude, which decays by 10% per
    /// step (5, 4.5, 4.05 …). The loop waits 0.02 s between steps and stops once the accumulated
    /// frame time reaches duration, then returns the target to the origin.
    /// </summary>
    IEnumerator ShakeCamera(float amplitude, float duration)
    {
        float timer = 0;
        GlobalSoundManager.PlayEffectSound(Shaking, false);
        while (timer < duration)
        {
            float x = UnityEngine.Random.Range(-1, 1) * amplitude;
            float y = UnityEngine.Random.Range(-1, 1) * amplitude;
            timer += Time.deltaTime;
            ShakeTarget.anchoredPosition = new Vector2(x, y);
            amplitude *= 0.9f;
            yield return new WaitForSeconds(0.02f);
        }

        ShakeTarget.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Runs a milder shake together with a punch-eased move, followed by a second punch move once
    /// the first completes.
    /// </summary>
    public void PlayWeakShakeEffect()
    {
        StartCoroutine(ShakeCamera(1f, 0.2f));
        LeanTween.move(ShakeTarget, ShakeTarget.transform.position + new Vector3(0.5f, 5, 0), 0.2f).setEasePunch().setOnComplete(
             () =>
             {
                LeanTween.move(ShakeTarget, ShakeTarget.transform.position + new Vector3(-0.5f, -0.5f, 0), 0.2f).setEasePunch();
             }
            );
    }

    /// <summary>
    /// Shows the player's name unless the line has an NPC who is talking, then re-localizes the
    /// line with the protagonist replacer before speaking it.
    /// </summary>
    public void OnNpcIntroductionDone()
    {
        DialogueObject.SetActive(true);
        DialogueText.text = "";

        string name = Database.GuildMasterName;
        if (CurrentScene.DialogueSceneDialogues[SceneCounter].NPC != null && CurrentScene.DialogueSceneDialogues[SceneCounter].NPCTalking)
        {
            name = CurrentScene.DialogueSceneDialogues[SceneCounter].NPC.GetName(Database, TextManager);
        }
        SpeakText(name, UtilityClass.GetLocalizedStringTextWithVariables(CurrentScene.DialogueSceneDialogues[SceneCounter].DialogueKey, CurrentScene.DialogueSceneDialogues[SceneCounter].Dialogue, GetVariableReplacers()));
    }

    /// <summary>
    /// Set by SpeakText and cleared by SkipSpeaking or a full skip. It lets a press finish typing
    /// instead of advancing.
    /// </summary>
    bool CurrentlySpeaking = false;

    public TextAnimatorPlayer TextAnimatorPlayer;
    public AudioSource DialogueAudioSource;

    /// <summary>
    /// Runs for each character the typewriter reveals. Punctuation closes the mouth. Every third
    /// other character flips between a random closed frame and a random open frame, but only while
    /// the NPC is talking. With Counter at 0, 3 and 6, SpriteSheetCounter becomes 1, 2 and 3, which
    /// gives open, closed and open.
    /// </summary>
    public void OnCharVisible(char letter)
    {
        // In instant mode, the first visible character completes the whole line, and the tag scan
        // in SkipSpeaking replays its effects.
        if (AlwaysSkipSpeaking)
        {
            SkipSpeaking(true);
        }

        if (".!?,".Contains(letter))
        {
            NPC.sprite = ClosedMouthSpriteSheet[0];
        }
        else
        {
            if (CurrentScene == null)
            {
                //cancel if current dialogue is null, dialogue ended but the final character event has yet to come
                return;
            }

            if (Counter % 3 == 0 && CurrentScene.DialogueSceneDialogues[SceneCounter].NPCTalking)
            {
                SpriteSheetCounter += 1;
                if (SpriteSheetCounter % 2 == 0)
                {
                    NPC.sprite = ClosedMouthSpriteSheet[UnityEngine.Random.Range(0, ClosedMouthSpriteSheet.Count)];
                }
                else
                {
                    NPC.sprite = OpenMouthSpriteSheet[UnityEngine.Random.Range(0, OpenMouthSpriteSheet.Count)];
                }
            }

            Counter += 1;
        }
    }

    public AudioClip WhiteFlashSoundEffect;
    public AudioClip Shaking;

    /// <summary>
    /// Resets the mouth animation counters and starts the typewriter. The history entry strips
    /// every rich-text or event tag with a lazy match, so "Hi &lt;b&gt;you&lt;/b&gt;" is stored as
    /// "Hi you".
    /// </summary>
    public void SpeakText(string name, string text)
    {
        CurrentlySpeaking = true;
        this.NPC.sprite = ClosedMouthSpriteSheet[0];
        Counter = 0;
        SpriteSheetCounter = 0;
        DialogueText.text = text;
        TextAnimatorPlayer.StartShowingText(false);
        DialogueHistoryText.text += "<b>" + name + "</b>:\n" + Regex.Replace(text, "<.*?>", String.Empty) + "\n\n";
    }

    private bool AlwaysSkipSpeaking = false;

    public int SceneCounter = 0;
    private int Counter = 0;
    private int SpriteSheetCounter = 0;

    /// <summary>
    /// A running gradual background change is fast-forwarded by setting its elapsed time to its
    /// full 1.5 s, so the sprite swap and its ProgressCurrentScene still occur. Otherwise every
    /// tween targeting this object is cancelled. Text is scanned for event tags only when immediate
    /// is true, to replay effects the typewriter did not reach.
    /// </summary>
    public void SkipSpeaking(bool immediate)
    {
        if (GradualBackgroundChange && GradualChange != null)
        {
            GradualChange.passed = 1.5f;
            GradualBackgroundChange = false;
            GradualChange = null;
        }
        else
        {
            LeanTween.cancel(this.gameObject);
        }
        CurrentlySpeaking = false;
        TextAnimatorPlayer.SkipTypewriter();
        // Guards the case where OnTextDone has already moved the counter past the last line.
        if (SceneCounter < CurrentScene.DialogueSceneDialogues.Count)
        {
            NPC.sprite = CurrentScene.DialogueSceneDialogues[SceneCounter].NPC.GetClosedMouthSprite(CurrentScene.DialogueSceneDialogues[SceneCounter].NPCEmotion)[0];
        }
        NPC.color = Color.white;
        RectTransform.anchoredPosition = Vector2.zero;

        string text = "";
        if (immediate)
        {
            text = DialogueText.text;
        }

        if (text.Contains("<?shakeScreen>"))
        {
            PlayShakeEffect();
        }
        if (text.Contains("<?shakeScreenWeak>"))
        {
            PlayWeakShakeEffect();
        }
        if (text.Contains("<?whiteFlash>"))
        {
            PlayColoredFlashEffect(Color.white);
        }
        if (text.Contains("<?grayFlash>"))
        {
            PlayColoredFlashEffect(Color.gray);
        }
        if (text.Contains("<?fadeOutNPC>"))
        {
            FadeOutNPC();
        }
    }

    /// <summary>
    /// A keybinding update also re-reads the typewriter speed and dialogue volume, since those
    /// settings arrive through the same event.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_KEYBINDINGS)
        {
            UpdateKeybinding(); 
            UpdateTypeWriterSpeed();
            UpdateDialogueSound();
        }
    }

    /// <summary>
    /// The scene HandleNextScene will promote next. BaseInitWindow, HandleNextScene and
    /// OnHandleInput set it.
    /// </summary>
    public DialogueScene NextScene;

    /// <summary>
    /// Saves the entered name and branches to the scene's InputNextScene in place of its usual
    /// successor. HandleNextScene then closes the input scene with its outcomes.
    /// </summary>
    public void OnHandleInput(string input)
    {
        Database.GuildMasterName = input;
        NextScene = CurrentScene.InputNextScene;
        HandleNextScene();
    }

    public void OpenDialogueHistory()
    {
        DialogueHistoryWindow.SetActive(true);
       
        StartCoroutine(ResetScrollbar());
    }

    /// <summary>
    /// Waits for the next fixed update after the window activates before resetting the scrollbar
    /// value.
    /// </summary>
    public IEnumerator ResetScrollbar()
    {
        yield return new WaitForFixedUpdate();
        Scrollbar.value = 0f;
    }

    public void CloseDialogueHistory()
    {
        DialogueHistoryWindow.SetActive(false);
    }



    /// <summary>
    /// A cancel from name entry does nothing, so the dialogue keeps waiting on the input window.
    /// </summary>
    public void OnHandleCancel()
    {
    }

    public void OnContinueInput()
    {
        
    }

    public void OnStartInput()
    {
        
    }

    /// <summary>
    /// Controller counterpart of the keyboard continue. It blocks advancing while the history
    /// window is open, but it does not check that window while a line is still typing.
    /// </summary>
    public void OnSouthButton()
    {
        if (Time.timeScale == 0f || EscapedPressed)
        {
            return;
        }

        if (Continueable)
        {        
            if (!DialogueHistoryWindow.gameObject.activeSelf)
            {
                ProgressCurrentScene();
            }
        }
        else if (CurrentlySpeaking)
        {
            // You may not skip an auto continue
            if (CurrentScene != null && SceneCounter < CurrentScene.DialogueSceneDialogues.Count && CurrentScene.DialogueSceneDialogues[SceneCounter].AutoContinue)
            {
                return;
            }
            Continueable = true;
            SkipSpeaking(false);
        }
    }

    public void OnEastButton()
    {
    }

    /// <summary>
    /// Opens the history without checking the pause or input lock.
    /// </summary>
    public void OnNorthButton()
    {
        GlobalSoundManager.PlayButtonClickedSound();

        OpenDialogueHistory();
    }

    /// <summary>
    /// Controller counterpart of Escape: locks input, stops the speaking state and ends the whole
    /// dialogue through SkipDialogue.
    /// </summary>
    public void OnWestButton()
    {
        if (Time.timeScale == 0f || EscapedPressed)
        {
            return;
        }

        GlobalSoundManager.PlayButtonClickedSound();

        EscapedPressed = true;
        if (CurrentlySpeaking)
        {
            CurrentlySpeaking = false;
        }
        RectTransform.anchoredPosition = Vector2.zero;
        SkipDialogue();
    }

    /// <summary>
    /// Required by the controller handler interface and has no effect in this window.
    /// </summary>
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
}
