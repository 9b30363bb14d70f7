/*
 * Runs the tutorial viewer window. Tutorial events from the EventManager arrive in handleEvent,
 * which picks the matching Tutorial, records its ID in Database.CompletedTutorials and opens the
 * window on that tutorial's line. The selected TutorialLineUI decides the title, text, image and
 * page count, and each of these lookups passes whether a controller is connected, so controller
 * and keyboard players can see different pages. Init must run first: it registers the listeners
 * and the controller handler and fills the list. Closing the window releases UI locks, can move
 * the battle stage on, and fires the follow-up event that handleEvent queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class TutorialManager : MonoBehaviour, IListener, ControllerInputWindow.IControllerInputWindowHandler
{
    /// <summary>
    /// Once Init registers this class as its handler, gamepad input arrives in the handler methods
    /// at the end of this class. Its ControllerInputManager's connect state picks the page set for
    /// every text, image and count lookup.
    /// </summary>
    public ControllerInputWindow ControllerInputWindow;


    public AudioClip OpenSoundEffect;

    public Scrollbar Scrollbar;

    /// <summary>
    /// handleEvent uses these slots to map each event type to a tutorial. The menu list is filled
    /// from AllTutorials instead.
    /// </summary>
    public Tutorial BasicTutorial;
    public Tutorial BattleTutorial;
    public Tutorial BattleAdvancedTutorial;
    public Tutorial AttributeCheckTutorial;
    public Tutorial CampingTutorial;
    public Tutorial QuestTutorial;
    public Tutorial AssignmentTutorial;
    public Tutorial ProposalTutorial;
    public Tutorial PartyTutorial;
    public Tutorial TrainingsgroundTutorial;
    public Tutorial LevelUpTutorial;
    public Tutorial EliteTutorial;
    public Tutorial EndingADay;
    public Tutorial RelationTutorial;
    public Tutorial HealingTutorial;
    public Tutorial StoryQuestTutorial;
    public Tutorial DeathResistTuroial;
    public Tutorial KnockbackTutorial;
    public Tutorial TitleTutorial;

    /// <summary>
    /// handleEvent sets this flag with EventToTrigger, and OnClose fires that event once and then
    /// clears the flag.
    /// </summary>
    private bool TriggerEvent = false;
    private Event.EventTypes EventToTrigger;

    /// <summary>
    /// The entries are shown in list order, with entry i on TutorialLineUIs[i].
    /// </summary>
    public List<Tutorial> AllTutorials;

    /// <summary>
    /// Init and InitWindow select index 0, so this list needs at least one entry.
    /// </summary>
    public List<TutorialLineUI> TutorialLineUIs;

    public TutorialLineUI CurrentSelectedLineUI;

    public QuestMapManager QuestMapManager;
    public BattleManagerV2 BattleManager;
    public HubManager HubManager;

    private TextManager TextManager;

    public GameObject Window;
    /// <summary>
    /// Index into the selected tutorial's pages for the current input mode. SetPage resets it to 0,
    /// and the left and right buttons move it by one.
    /// </summary>
    public int CurrentPage;

    public Button LeftButton;
    public Button RightButton;

    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI TutorialText;

    /// <summary>
    /// One counter per possible page. UpdateButtons indexes it by CurrentPage.
    /// </summary>
    public List<Image> PageCounters;

    public Color PageCounterNormalColor;
    public Color PageCounterSelectedColor;

    public Image TutorialPic;

    private Database Database;
    private GlobalSoundManager GlobalSoundManager;

    private EventManager EventManager;

    /// <summary>
    /// InitWindow sets this so that closing a window opened from a menu does not push BattleManager
    /// to a new stage. OnClose resets it.
    /// </summary>
    private bool ContinueBattleStage = false;
    /// <summary>
    /// Blocks repeated OnClose calls while the close tween runs. OnEnable clears it.
    /// </summary>
    private bool Closing = false;

    /// <summary>
    /// Set when OpenTutorial opened the window. While it is set and a controller is connected,
    /// Update keeps ControllerInputWindow active. OnDisable clears it.
    /// </summary>
    private bool ForcedOpen = false;
    /// <summary>
    /// While ForcedScrollbar is set, Update writes this value into Scrollbar every frame. The open
    /// tween's completion clears the flag.
    /// </summary>
    private float ForcedScrollbarValue;
    private bool ForcedScrollbar;

    /// <summary>
    /// Keyboard keys for paging, read by UpdateHotkeys.
    /// </summary>
    private KeyCode LeftCode;
    private KeyCode RightCode;

    /// <summary>
    /// The order matters: the handler and managers are stored before the list is built, and SetPage
    /// runs last because it reads the selected line's Tutorial.
    /// </summary>
    public void Init(EventManager eventManager, TextManager textManager, Database database, GlobalSoundManager globalSoundManager)
    {
        ControllerInputWindow.SetHandler(this);
        EventManager = eventManager;
        GlobalSoundManager = globalSoundManager;
        TextManager = textManager;
        UpdateHotkeys();

        // Lets a rebinding reach LeftCode and RightCode without calling Init again.
        eventManager.addListener(this, Event.EventTypes.UPDATE_KEYBINDINGS);


        eventManager.addListener(this, Event.EventTypes.BASIC_TUTORIAL);
        eventManager.addListener(this, Event.EventTypes.BATTLE_TUTORIAL);
        eventManager.addListener(this, Event.EventTypes.BATTLE_ADVANCED_TUTORIAL);
        eventManager.addListener(this, Event.EventTypes.CAMPING_TUTORIAL);
        eventManager.addListener(this, Event.EventTypes.SKILLCHECK_TUTORIAL);
        eventManager.addListener(this, Event.EventTypes.QUEST_TUTORIAL);
        eventManager.addListener(this, Event.EventTypes.ASSIGNMENT_TUTORIAL);
        eventManager.addListener(this, Event.EventTypes.PROPOSAL_TUTORIAL);
        eventManager.addListener(this, Event.EventTypes.TRAININGSGROUND_TUTORIAL);
        eventManager.addListener(this, Event.EventTypes.LEVELUP_TUTORIAL);
        eventManager.addListener(this, Event.EventTypes.ELITE_TUTORIAL);
        eventManager.addListener(this, Event.EventTypes.RELATION_TUTORIAL);
        eventManager.addListener(this, Event.EventTypes.ENDING_DAY_TUTORIAL);
        eventManager.addListener(this, Event.EventTypes.HEALING_TUTORIAL);
        eventManager.addListener(this, Event.EventTypes.STORYQUEST_TUTORIAL);
        eventManager.addListener(this, Event.EventTypes.TUTORIAL_DEATH_RESIST);
        eventManager.addListener(this, Event.EventTypes.PARTY_TUTORIAL);
        eventManager.addListener(this, Event.EventTypes.TUTORIAL_KNOCKBACK);
        eventManager.addListener(this, Event.EventTypes.TUTORIAL_TITLE);

        Database = database;

        LoadTutorialList();
        CurrentSelectedLineUI = TutorialLineUIs[0];
        CurrentSelectedLineUI.OnSelect();
        // Without a controller the scrollbar is pinned to 1, which is the value OpenTutorial's
        // formula gives for the first line (index 0).
        if (!ControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            ForcedScrollbarValue = 1f;
            ForcedScrollbar = true;
        }

        SetPage();
    }

    /// <summary>
    /// Reads each paging key from PlayerPrefs under "HOTKEY" plus the hotkey name, and falls back
    /// to the standard keycode when nothing is stored.
    /// </summary>
    private void UpdateHotkeys()
    {
        GlobalVariableTable.HotKeyStandardKey leftHotKey = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.EXPLORATION_KEYLEFT);
        LeftCode = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + leftHotKey.Hotkey.ToString(), (int)leftHotKey.StandardKeycode);


        GlobalVariableTable.HotKeyStandardKey rightHotkey = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.EXPLORATION_KEYRIGHT);
        RightCode = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + rightHotkey.Hotkey.ToString(), (int)rightHotkey.StandardKeycode);

    }

    /// <summary>
    /// Opens the window directly instead of through an event. ContinueBattleStage keeps OnClose
    /// from changing the battle stage. The first line is selected only if nothing is selected yet,
    /// and SetPage always shows page 0 of the current line.
    /// </summary>
    public void InitWindow()
    {
        ContinueBattleStage = true;

        if (CurrentSelectedLineUI == null)
        {
            CurrentSelectedLineUI = TutorialLineUIs[0];
            CurrentSelectedLineUI.OnSelect();
            if (!ControllerInputWindow.ControllerInputManager.GetConnectState())
            {
                ForcedScrollbarValue = 1f;
                ForcedScrollbar = true;
            }
        }
        SetPage();
        gameObject.SetActive(true);
    }
    public void LoadTutorialList()
    {
        for (int i = 0; i < TutorialLineUIs.Count; ++i)
        {
            if (i < AllTutorials.Count)
            {
                TutorialLineUIs[i].gameObject.SetActive(true);
                TutorialLineUIs[i].SetTutorial(AllTutorials[i], this, TextManager, GlobalSoundManager);
            }
            else
            {
                TutorialLineUIs[i].gameObject.SetActive(false);
            }

            if (i > 0)
            {
                TutorialLineUIs[i].ControllerSelectable.TopNeighbor = TutorialLineUIs[i - 1].ControllerSelectable;
                TutorialLineUIs[i - 1].ControllerSelectable.BottomNeighbor = TutorialLineUIs[i].ControllerSelectable;
            }
        }
    }

    /// <summary>
    /// Finds the line by tutorial ID and selects it. Without a controller it scrolls so the line is
    /// in view: with 11 lines and index 5 the value is 1 - 5/10 = 0.5, where the first line gives 1
    /// and the last gives 0. With a controller it focuses the line's selectable instead. If no line
    /// matches, only ForcedOpen changes.
    /// </summary>
    public void OpenTutorial(Tutorial tutorial)
    {
        ForcedOpen = true;
        TutorialLineUI tutorialLineUI = TutorialLineUIs.FirstOrDefault(tut => tut.Tutorial.ID == tutorial.ID);
        if (tutorialLineUI != null)
        {
            OnSelectTutorialLine(tutorialLineUI);
            if (!ControllerInputWindow.ControllerInputManager.GetConnectState())
            {
                int idx = TutorialLineUIs.IndexOf(tutorialLineUI);
                ForcedScrollbarValue = 1f - (float)idx / ((float)TutorialLineUIs.Count - 1);
                ForcedScrollbar = true;
            }
            else
            {
                ControllerInputWindow.SetCurrentSelected(tutorialLineUI.ControllerSelectable);
            }
        }


    }

    /// <summary>
    /// Locks the quest map or hub and the game menu while the window is shown, then grows the
    /// window from zero scale over 0.5 s. Forced scrolling ends when the tween completes.
    /// </summary>
    private void OnEnable()
    {
        if (QuestMapManager != null)
        {
            QuestMapManager.AddLock(this);
            QuestMapManager.GameMenu.AddGameMenuLocks(gameObject);
        }
        if (HubManager != null)
        {
            HubManager.AddUILock(gameObject);
            HubManager.GameMenu.AddGameMenuLocks(gameObject);
        }
        Closing = false;
        GlobalSoundManager.PlayEffectSound(OpenSoundEffect);

        Window.transform.localScale = Vector3.zero;
        LeanTween.scale(Window, Vector3.one, .5f)
            .setEaseOutBack()
            .setOnComplete(() => 
            { 
                ForcedScrollbar = false;
            });
    }

    /// <summary>
    /// Releases the hub and game-menu locks and refreshes the hub's event dialogues. The
    /// QuestMapManager lock itself is removed in OnClose, not here.
    /// </summary>
    private void OnDisable()
    {
        if (HubManager != null)
        {
            HubManager.RemoveUILock(gameObject);
            HubManager.UpdateEventDialogues();
            HubManager.GameMenu.RemoveGameMnuLock(gameObject);
        }
        if (QuestMapManager != null)
        {
            QuestMapManager.GameMenu.RemoveGameMnuLock(gameObject);
        }
        ForcedOpen = false;
    }

    /// <summary>
    /// Moves the highlight from the previous line to the new one. SetPage then shows the new
    /// tutorial from page 0.
    /// </summary>
    public void OnSelectTutorialLine(TutorialLineUI tutorialLineUI)
    {
        if (CurrentSelectedLineUI != null)
        {
            CurrentSelectedLineUI.UnSelect();
        }
        tutorialLineUI.OnSelect();
        CurrentSelectedLineUI = tutorialLineUI;
        SetPage();
    }

    /// <summary>
    /// Escape closes the window. The paging keys click a button only while it is interactable,
    /// which keeps CurrentPage within the page range.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            GlobalSoundManager.PlayButtonClickedSound();
            OnClose();
        }
        if (Input.GetKeyUp(LeftCode))
        {
            if (LeftButton.interactable)
            {
                LeftButton.onClick.Invoke();
            }
        }
        if (Input.GetKeyUp(RightCode))
        {

            if (RightButton.interactable)
            {
                RightButton.onClick.Invoke();
            }
        }
        // Rewriting the value each frame keeps the scroll position at the chosen value until the
        // flag is cleared.
        if (ForcedScrollbar)
        {
            Scrollbar.value = ForcedScrollbarValue;
        }
        if (ForcedOpen && ControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            if (!ControllerInputWindow.IsActive())
            {
                ControllerInputWindow.SetAsActiveOne();
            }
        }
    }

    /// <summary>
    /// Shows the title and page 0 of the selected tutorial. It shows as many counters as the
    /// tutorial has pages in the current input mode: with 3 pages and 5 counters, counters 0 to 2
    /// are shown and 3 and 4 are hidden.
    /// </summary>
    private void SetPage()
    {
        CurrentPage = 0;
        TitleText.text = UtilityClass.GetLocalizedStringTextWithVariables(CurrentSelectedLineUI.Tutorial.TitleKey, CurrentSelectedLineUI.Tutorial.Title);
        TutorialText.text = CurrentSelectedLineUI.Tutorial.GetTutorialText(ControllerInputWindow.ControllerInputManager.GetConnectState(), CurrentPage);
        TutorialPic.sprite = CurrentSelectedLineUI.Tutorial.GetTutorialImage(ControllerInputWindow.ControllerInputManager.GetConnectState(), CurrentPage);

        for (int i = 0; i < PageCounters.Count; ++i)
        {
            if (i < CurrentSelectedLineUI.Tutorial.GetPages(ControllerInputWindow.ControllerInputManager.GetConnectState()).Count)
            {
                PageCounters[i].gameObject.SetActive(true);
            }
            else
            {
                PageCounters[i].gameObject.SetActive(false);
            }
        }
        UpdateButtons();

    }

    /// <summary>
    /// Disables left on page 0 and right on the last page. With 3 pages, page 2 disables right, and
    /// a single-page tutorial disables both. It then resets every counter and draws the current one
    /// at twice the scale in the selected colour.
    /// </summary>
    public void UpdateButtons()
    {
        if (CurrentPage == 0)
        {
            LeftButton.interactable = false;
        }
        else
        {
            LeftButton.interactable = true;
        }

        if (CurrentPage == CurrentSelectedLineUI.Tutorial.GetPages(ControllerInputWindow.ControllerInputManager.GetConnectState()).Count - 1)
        {
            RightButton.interactable = false;
        }
        else
        {
            RightButton.interactable = true;
        }

        foreach (Image image in PageCounters)
        {
            image.transform.localScale = Vector3.one;
            image.color = PageCounterNormalColor;
        }

        Image selectedCounter = PageCounters[CurrentPage];
        selectedCounter.transform.localScale = Vector3.one * 2f;
        selectedCounter.color = PageCounterSelectedColor;
    }



    /// <summary>
    /// Steps back one page and refreshes only the image, text and buttons; the title stays. Callers
    /// check LeftButton.interactable first so the index stays at 0 or above.
    /// </summary>
    public void OnLeftButton()
    {
        CurrentPage--;
        TutorialPic.sprite = CurrentSelectedLineUI.Tutorial.GetTutorialImage(ControllerInputWindow.ControllerInputManager.GetConnectState(), CurrentPage);
        TutorialText.text = CurrentSelectedLineUI.Tutorial.GetTutorialText(ControllerInputWindow.ControllerInputManager.GetConnectState(), CurrentPage);
        UpdateButtons();
    }

    /// <summary>
    /// Steps forward one page. Callers check RightButton.interactable first so the index stays
    /// below the page count.
    /// </summary>
    public void OnRightButton()
    {
        CurrentPage++;
        TutorialPic.sprite = CurrentSelectedLineUI.Tutorial.GetTutorialImage(ControllerInputWindow.ControllerInputManager.GetConnectState(), CurrentPage);
        TutorialText.text = CurrentSelectedLineUI.Tutorial.GetTutorialText(ControllerInputWindow.ControllerInputManager.GetConnectState(), CurrentPage);
        UpdateButtons();
    }

    /// <summary>
    /// Shrinks the window over 0.3 s and then deactivates it, which runs OnDisable. The quest-map
    /// lock is released at once rather than after the tween. The battle stage moves to
    /// DETERMINE_CURRENT_CHARACTER only for windows not opened through InitWindow.
    /// </summary>
    public void OnClose()
    {
        if (Closing)
        {
            return;
        }
        Closing = true;
        LeanTween.scale(Window, Vector3.zero, .3f)
            .setEaseInBack()
            .setOnComplete(() =>
            {
                gameObject.SetActive(false);
            });

        if (QuestMapManager != null)
        {
            QuestMapManager.RemoveLock(this);

        }
        if (BattleManager != null && !ContinueBattleStage)
        {
            BattleManager.ChangeBattleStage(BattleManagerV2.BattleMenuStages.DETERMINE_CURRENT_CHARACTER);
        }

        if (TriggerEvent)
        {
            // Fires the done event queued by handleEvent exactly once per queue.
            EventManager.triggerEvent(EventToTrigger);
            TriggerEvent = false;
        }

        ContinueBattleStage = false;
    }

    /// <summary>
    /// Maps each tutorial event to its Tutorial slot. Some cases also set Database flags or queue a
    /// done event for the next close. A done event is queued even when the window then stays shut
    /// because the tutorial was already completed, so it fires at whatever close comes next.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        Tutorial newTutorial = null;

        switch (eventType)
        {
            case Event.EventTypes.UPDATE_KEYBINDINGS:
                UpdateHotkeys();
                break;

            case Event.EventTypes.TUTORIAL_KNOCKBACK:
                newTutorial = KnockbackTutorial;
                break;

            case Event.EventTypes.BASIC_TUTORIAL:
                newTutorial = BasicTutorial;
                EventToTrigger = Event.EventTypes.BASIC_TUTORIAL_DONE;
                TriggerEvent = true;
                break;
            case Event.EventTypes.BATTLE_TUTORIAL:
                newTutorial = BattleTutorial;
                break;
            case Event.EventTypes.BATTLE_ADVANCED_TUTORIAL:
                newTutorial = BattleAdvancedTutorial;
                // This flag is set every time the event arrives, whether or not the window opens.
                Database.BraveryTutorial = true;
                EventToTrigger = Event.EventTypes.BRAVERY_TUTORIAL_DONE;
                TriggerEvent = true;
                break;
            case Event.EventTypes.TUTORIAL_DEATH_RESIST:
                newTutorial = DeathResistTuroial;
                break;
            case Event.EventTypes.CAMPING_TUTORIAL:
                newTutorial = CampingTutorial;
                EventToTrigger = Event.EventTypes.CAMP_TUTORIAL_DONE;
                TriggerEvent = true;
                break;
            case Event.EventTypes.SKILLCHECK_TUTORIAL:
                newTutorial = AttributeCheckTutorial;
                break;
            case Event.EventTypes.QUEST_TUTORIAL:
                newTutorial = QuestTutorial;
                Database.GuildIntroductionDone = true;
                EventToTrigger = Event.EventTypes.QUEST_TUTORIAL_DONE;
                TriggerEvent = true;
                break;
            case Event.EventTypes.ASSIGNMENT_TUTORIAL:
                newTutorial = AssignmentTutorial;
                EventToTrigger = Event.EventTypes.ASSIGNMENT_TUTORIAL_DONE;
                TriggerEvent = true;
                break;
            case Event.EventTypes.PROPOSAL_TUTORIAL:
                // If the proposal tutorial was already completed, proposals are unlocked and the
                // done event fires at once, and the window does not open.
                if (!Database.CompletedTutorials.Contains(ProposalTutorial.ID)) {
                    newTutorial = ProposalTutorial;
                    EventToTrigger = Event.EventTypes.PROPOSAL_TUTORIAL_DONE;
                    TriggerEvent = true;
                }
                else
                {
                    Database.ProposalUnlocked = true;
                    EventManager.triggerEvent(Event.EventTypes.PROPOSAL_TUTORIAL_DONE);
                }

                break;
            case Event.EventTypes.PARTY_TUTORIAL:
                newTutorial = PartyTutorial;
                break;
            case Event.EventTypes.STORYQUEST_TUTORIAL:
                newTutorial = StoryQuestTutorial;
                break;
            case Event.EventTypes.TUTORIAL_TITLE:
                newTutorial = TitleTutorial;
                break;
            case Event.EventTypes.TRAININGSGROUND_TUTORIAL:
                newTutorial = TrainingsgroundTutorial;
                break;
            case Event.EventTypes.LEVELUP_TUTORIAL:
                // The done event fires when the window is closed.
                newTutorial = LevelUpTutorial;
                EventToTrigger = Event.EventTypes.LEVEL_UP_TUTORIAL_DONE;
                TriggerEvent = true;
                break;
            case Event.EventTypes.ELITE_TUTORIAL:
                newTutorial = EliteTutorial;
                break;
            case Event.EventTypes.RELATION_TUTORIAL:
                newTutorial = RelationTutorial;
                break;
            case Event.EventTypes.ENDING_DAY_TUTORIAL:
                newTutorial = EndingADay;
                break;
            case Event.EventTypes.HEALING_TUTORIAL:
                newTutorial = HealingTutorial;
                break;
        }

        // Opens a tutorial only if its ID is not yet in CompletedTutorials. The death-resist,
        // knockback, battle-advanced and battle tutorials are the exceptions and open every time.
        // The window is activated before OpenTutorial so that OnEnable's locks and tween run.
        if (newTutorial != null && (!Database.CompletedTutorials.Contains(newTutorial.ID) || newTutorial == DeathResistTuroial || newTutorial == KnockbackTutorial || newTutorial == BattleAdvancedTutorial || newTutorial == BattleTutorial))
        {
            gameObject.SetActive(true);
            Database.CompletedTutorials.Add(newTutorial.ID);
            OpenTutorial(newTutorial);
        }
    }

    /// <summary>
    /// These controller handlers and the other empty ones below leave those inputs without effect
    /// in this window.
    /// </summary>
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
    /// Closes with a click sound, the same as Escape on the keyboard.
    /// </summary>
    public void OnEastButton()
    {
        GlobalSoundManager.PlayButtonClickedSound();
        OnClose();
    }

    public void OnNorthButton()
    {
    }

    public void OnWestButton()
    {
    }

    /// <summary>
    /// Pages forward only while RightButton is interactable, with the same bounds as the keyboard
    /// key.
    /// </summary>
    public void OnMoveRight()
    {
        if (RightButton.interactable)
        {
            GlobalSoundManager.PlayButtonClickedSound();
            OnRightButton();
        }
    }

    /// <summary>
    /// Pages back only while LeftButton is interactable.
    /// </summary>
    public void OnMoveLeft()
    {
        if (LeftButton.interactable)
        {
            GlobalSoundManager.PlayButtonClickedSound();
            OnLeftButton();
        }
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
