using System.Collections.Generic;
using static GameText;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// The event popup is the overlay in the questmap that handles the events.
/// </summary>
public class EventPopup : MonoBehaviour, IListener, ControllerInputWindow.IControllerInputWindowHandler
{
    /// <summary>
    /// Controller input window used when actively browsing through the event popup and all of it's content. Such as: <see cref="EventDecisionUI"/>s, <see cref="ItemUI"/>s, <see cref="TraitUI"/>s and <see cref="QuestmapStatusEffectUI"/>.
    /// </summary>
    public ControllerInputWindow MainControllerInputWindow;

    /// <summary>
    /// Controller input window used when navigating through <see cref="EventDecisionUI"/>.
    /// </summary>
    public ControllerInputWindow DecisionControllerInputWindow;

    /// <summary>
    /// The scrollview support component required to handle fully controller support when the decisions are placed inside a scrollview such as in combat.
    /// </summary>
    public ControllerScrollviewSupport DecisionControllerScrollviewSupport;

    /// <summary>
    /// Controller input window used when navigating through <see cref="ItemUI"/> when "showing" <see cref="ItemStack"/> rewards.
    /// </summary>
    public ControllerInputWindow RewardControllerInputWindow;

    /// <summary>
    /// Controller input window used when navigating through a <see cref="TraitUI"/> gained or lost.
    /// </summary>
    public ControllerInputWindow TraitControllerInputWindow;

    /// <summary>
    /// Controller input window used when navigating through <see cref="QuestmapStatusEffectUI"/> gained or lost.
    /// </summary>
    public ControllerInputWindow StatusEffectControllerInputWindow;

    /// <summary>
    /// <see cref="StringInputWindowUI"/> used when having to require a string from the player such as when naming a <see cref="Character"/>.
    /// </summary>
    public StringInputWindowUI StringInputWindowUI;

    /// <summary>
    /// Localized string key used when a new adventurer has joined the party through the occurence of a quest event.
    /// </summary>
    public LocalizedString QuestCharacterJoinedGameTextKey;

    /// <summary>
    /// Parsed version of QuestCharacterJoinedGameTextKey.
    /// </summary>
    public GameTextStruct QuestCharacterJoinedGameText;
    /// <summary>
    /// <see cref="CanvasGroup"/> on the event window.
    /// </summary>
    public CanvasGroup WindowObject;

    /// <summary>
    /// <see cref="RectTransform"/> on the event window. Used in animations.
    /// </summary>
    public RectTransform WindowRectransform;
    /// <summary>
    /// <see cref="CanvasGroup"/> used to fade in/out the description when animating fading between text segments to avoid text jumps in animation.
    /// </summary>
    public CanvasGroup DescriptionCanvasGroup;
    /// <summary>
    /// <see cref="CanvasGroup"/> used to fade in the decision group.
    /// </summary>
    public CanvasGroup DecisionCanvasGroup;
    /// <summary>
    /// <see cref="RectTransform"/> used to decide the size of the decision group.
    /// </summary>
    public RectTransform DecisiongroupRectransform;
    /// <summary>
    /// <see cref="QuestBaseEvent"/> which is currently ongoing.
    /// </summary>
    public QuestBaseEvent WorldEvent;
    /// <summary>
    /// <see cref="TextMeshProUGUI"/> which displays the continue text prompt.
    /// </summary>
    public TextMeshProUGUI ContinueText;
    /// <summary>
    /// <see cref="CanvasGroup"/> used to to fade-in the controller continue text prompt when a controller is being used.
    /// </summary>
    public CanvasGroup ControllerContinuePrompt;
    /// <summary>
    /// Async localized string key for the AnyKey. Used when controller <see cref="Database.AnyKeyContinueEvent"/> is used and <see cref="EventPopup.ContinueGameTextKey"/> at the same time.
    /// </summary>
    public LocalizedString AnyKeyGameTextKey;

    /// <summary>
    /// Async localized string key for the continue prompt used in <see cref="ContinueText"/>.
    /// </summary>
    public LocalizedString ContinueGameTextKey;

    /// <summary>
    /// Parsed version of <see cref="EventPopup.AnyKeyGameTextKey"/>.
    /// </summary>
    public GameTextStruct AnyKeyGameText;

    /// <summary>
    /// <inheritdoc cref="EventPopup.ContinueGameTextKey"/>
    /// </summary>
    public GameTextStruct ContinueGameText;

    /// <summary>
    /// <see cref="TextMeshProUGUI"/> where event descriptions are displayed.
    /// </summary>
    public TextMeshProUGUI EventText;

    /// <summary>
    /// The event title.
    /// </summary>
    public TextMeshProUGUI TitleText;
    /// <summary>
    /// <see cref="GameObject"/> containing the different <see cref="EventDecisionUI"/>s.
    /// </summary>
    public GameObject DecisionGroup;
    /// <summary>
    /// All spawned <see cref="EventDecisionUI"/>s in the <see cref="EventPopup"/>.
    /// </summary>
    public List<EventDecisionUI> EventDecisionUIs;
    public string CurrentScene;
    // Event images are shared throughout the whole quest. Therefore events that include images need to swap out the image before play event.
    public UnityEngine.UI.Image EventImage;
    /// <summary>
    /// Reference to the <see cref="QuestMapManager"/>.
    /// </summary>
    public QuestMapManager QuestMapManager;

    /// <summary>
    /// Reference to the <see cref="SkillCheckWindowUI"/> when starting a new skill check in a quest event.
    /// </summary>
    public SkillCheckWindowUI SkillCheckWindowUI;
    /// <summary>
    /// <see cref="GameObject"/> containing the item rewards.
    /// </summary>
    public GameObject RewardPanel;
    /// <summary>
    /// <see cref="ItemUI"/>s used to display item rewards.
    /// </summary>
    public List<ItemUI> ItemUIs;
    /// <summary>
    /// <see cref="EventPopup"/> is an event handler and when next/decision buttons are pressed through the GUI or through a controller this handles it.
    /// </summary>
    public IEventPopupHandler CurrentEventPopupHandler;

    /// <summary>
    /// <see cref="TextManager"/>.
    /// </summary>
    public TextManager TextManager;

    /// <summary>
    /// Reference to the <see cref="Database"/>.
    /// </summary>
    private Database Database;

    /// <summary>
    /// Used to refresh the layopu of the event window before an animation could otherwise play.
    /// </summary>
    public ForceLayoutRefresh ForceLayoutRefresh;

    /// <summary>
    /// Component to play the audio of the new page.
    /// </summary>
    public AudioClipScript AudioClipScript;

    /// <summary>
    /// <see cref="EventDecisionResult"/> that two events in succession uses to tell that the direction must be maintained even if the event succeeds.
    /// </summary>
    public EventDecisionResult EventDecisionResult;
    /// <summary>
    /// <see cref="Scrollbar"/> in the event description. Used to ensure that the scrollbar is at the bottom as the controller focus is always on the "continue" text.
    /// </summary>
    public Scrollbar DescriptionScrollbar;
    /// <summary>
    /// <see cref="RectTransform"/> of the content holding all the decisions.
    /// </summary>
    public RectTransform DecisionContent;
    /// <summary>
    /// <see cref="GameObject"/> holding the Adventurer shout for <see cref="ShoutDecisionAction"/>.
    /// </summary>
    public GameObject AdventurersPanel;
    /// <summary>
    /// <see cref="TextMeshProUGUI"/> for displaying basic shouts.
    /// </summary>
    public TextMeshProUGUI AdventurersPanelText;
    [SerializeField]
    protected List<Character> Actors = new List<Character>();
    [SerializeField]
    protected List<Character> PreActors = new List<Character>();
    [SerializeField]
    protected List<Character> Targets = new List<Character>();

    /// <summary>
    /// All <see cref="PortraitUI"/>s on the shout panel used which are booted up to exclamate the shout speech.
    /// </summary>
    public List<PortraitUI> AdventurerPortraitUIs;

    /// <summary>
    /// All <see cref="RawImage"/>s on the shout panel used which are booted up to exclamate the shout speech.
    /// </summary>
    public List<RawImage> AdventurerPortraitUIsRawImages;

    /// <summary>
    /// The <see cref="Trait"/> that the queued event must display.
    /// </summary>
    private Trait NextTrait;

    /// <summary>
    /// The <see cref="QuestMapStatusEffect"/> that the queued event must display.
    /// </summary>
    private QuestMapStatusEffect NextQuestMapStatusEffect;
    /// <summary>
    /// Animation lock. If it is true no next page interaction should be possible.
    /// </summary>
    private bool AnimationIsPlaying;
    /// <summary>
    /// Queued experience points that must be distributed to the active adventurers after the event is done.
    /// </summary>
    private int ExperiencePointsToDistribute;

    /// <summary>
    /// <see cref="GameObject"/> containing the <see cref="TraitUI"/> that the queued event must display.
    /// </summary>
    public GameObject TraitChangeGroup;

    /// <summary>
    /// <see cref="TraitUI"/> that the queued event must display.
    /// </summary>
    public TraitUI TraitUI;

    /// <summary>
    /// <see cref="TextMeshProUGUI"/> for describing the <see cref="TraitUI"/> shout.
    /// </summary>
    public TextMeshProUGUI TraitText;
    /// <summary>
    /// <see cref="GameObject"/> containing the <see cref="QuestmapStatusEffectUI"/> that the queued event must display.
    /// </summary>
    public GameObject QuestMapStatusEffectsGroup;

    /// <summary>
    /// <see cref="TextMeshProUGUI"/> for describing the <see cref="QuestmapStatusEffectUI"/> shout.
    /// </summary>
    public TextMeshProUGUI QuestMapStatusEffectText;

    /// <summary>
    /// <see cref="QuestmapStatusEffectUI"/> that the queued event must display.
    /// </summary>
    public QuestmapStatusEffectUI QuestmapStatusEffectUI;

    /// <summary>
    /// Async <see cref="LocalizedString"/> key used when <see cref="Character"/>s gains traits.
    /// </summary>
    public LocalizedString TraitGainedGameTextKey;

    /// <summary>
    /// Async <see cref="LocalizedString"/> key used when <see cref="Character"/>s lose traits <see cref="RemoveTraitDecisionAction"/>.
    /// </summary>
    public LocalizedString TraitLostGameTextKey;

    /// <summary>
    /// Parsed version of <see cref="EventPopup.TraitGainedGameTextKey"/>.
    /// </summary>
    public GameTextStruct TraitGainedGameText;

    /// <summary>
    /// Parsed version of <see cref="EventPopup.TraitLostGameTextKey"/>.
    /// </summary>
    public GameTextStruct TraitLostGameText;

    /// <summary>
    /// The current stage the event is in.
    /// </summary>
    public EventStages EventStage = EventStages.EVENTDESCRIPTION;

    /// <summary>
    /// Async <see cref="LocalizedString"/> key used when items are gained.
    /// </summary>
    public LocalizedString ItemGainedTextKey;
    /// <summary>
    /// Async <see cref="LocalizedString"/> key used when items are lost.
    /// </summary>
    public LocalizedString ItemLostTextKey;

    /// <summary>
    /// Parsed version of <see cref="ItemGainedTextKey"/>.
    /// </summary>
    public GameTextStruct ItemGainedText;

    /// <summary>
    /// Parsed version of <see cref="ItemLostTextKey"/>.
    /// </summary>
    public GameTextStruct ItemLostText;
    /// <summary>
    /// <see cref="TextMeshProUGUI"/> gotten item rewards.
    /// </summary>
    public TextMeshProUGUI ItemText;

    /// <summary>
    /// The queued event description.
    /// </summary>
    private string NextDescription;
    private List<ItemStack> Items;
    /// <summary>
    /// Sets itself to false after having called UpdateQuestStatus in the Quest object with result false to make the whole quest completed as failed.
    /// </summary>
    public bool QuestFailed;

    /// <summary>
    /// Used to make available when queuing new event.
    /// </summary>
    private List<EventDecision> NextEventDecisions;

    /// <summary>
    /// Used to make available when queuing new event.
    /// </summary>
    private List<Character> NextCharacters;
    private EventTile CurrentEventTile;
    public IWorldEventHandler CurrentEventHandler;

    /// <summary>
    /// Queued image to change to during the next event page.
    /// </summary>
    private Sprite ImageToSwitchTo;

    /// <summary>
    /// Queued <see cref="AudioClip"/> effect to play after the next event page has gone through.
    /// </summary>
    private AudioClip EffectSoundToPlay;

    /// <summary>
    /// Queued <see cref="AudioClip"/> BGM to transition after the next event page.
    /// </summary>
    private AudioClip BGMToChangeTo;

    /// <summary>
    /// Used to determine if the event ongoing must stop the <see cref="EventPopup.QuestMapManager"/> <see cref="GlobalSoundManager"/>.
    /// </summary>
    private bool StopMusic;

    /// <summary>
    /// The keycode to use when having "<see cref="Database.AnyKeyContinueEvent"/>" off.
    /// </summary>
    private KeyCode SpecificContinueKey;

    /// <summary>
    /// Freeze first frame when activating a new event popup.
    /// </summary>
    private bool JustEnabling = false;
    // Used to avoid skipping text due to residual key presses 

    /// <summary>
    /// Stages that an <see cref="EventPopup"/> can be in.
    /// </summary>

    public enum EventStages
    {
        EVENTDESCRIPTION,
        EVENTDECISION,

        /// <summary>
        /// If no "Continue" input is allowed.
        /// </summary>
        NO_INTERACTION,
        EVENT_DESCRIPTION_NEXT,
        EVENT_REWARDS_NEXT,

        EVENT_DECISIONS_NEXT,
        EVENT_ADVENTURERS_NEXT,
    }
    public List<ItemStack.ItemStackStruct> ItemsToRemoveFromParty = new List<ItemStack.ItemStackStruct>();
    public List<ItemStack.ItemStackStruct> ItemsToRemoveFromGuild = new List<ItemStack.ItemStackStruct>();
    public List<QuestGoal> QuestGoalsToComplete = new List<QuestGoal>();

    public void AddExperiencePointsToDistribute(int amount)
    {
        ExperiencePointsToDistribute += amount;
    }

    public EventTile GetCurrentEventTile()
    {
        return CurrentEventTile;
    }

    public void Init(Database database, EventManager eventManager, TextManager textManager)
    {
        this.TextManager = textManager;
        this.Database = database;
        eventManager.addListener(this, Event.EventTypes.UPDATE_KEYBINDINGS);
        UpdateHotkey();
        MainControllerInputWindow.SetHandler(this);
        foreach (EventDecisionUI eventDecisionUI in EventDecisionUIs)
        {
            eventDecisionUI.ControllerInit();
        }
    }

    /// <summary>
    /// Sets the <see cref="EventPopup"/> event asynchronously behind the scenes. 
    /// <see cref="QuestBaseEvent"/> must handle the reset event when expected.
    /// </summary>
    /// <param name="worldEvent"></param>
    /// <param name="worldEventHandler"></param>
    /// <param name="textManager"></param>
    public void SetEvent(QuestBaseEvent worldEvent, IWorldEventHandler worldEventHandler, TextManager textManager, EventTile eventTile)
    {
        List<Character> actors = new List<Character>();
        if (worldEvent.SetCharactersAsActors())
        {
            actors.AddRange(QuestMapManager.GetLivingCharacters());
        }
        BaseSetEvent(worldEvent, worldEventHandler, textManager, actors, eventTile);
        EventImage.sprite = worldEvent.GetEventImage();
        ImageToSwitchTo = null;
    }

    public void SetEffectSound(AudioClip audioClip)
    {
        this.EffectSoundToPlay = audioClip;
    }

    public void SetBGMToChangeTo(AudioClip audioClip)
    {
        this.BGMToChangeTo = audioClip;
    }

    /// <summary>
    /// Gets the current hotkey to use if <see cref="Database.AnyKeyContinueEvent"/> is off.
    /// </summary>
    private void UpdateHotkey()
    {
        GlobalVariableTable.HotKeyStandardKey hotKeyStandardKey = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.CONTINUE_EVENT_HOTKEY);
        SpecificContinueKey = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.CONTINUE_EVENT_HOTKEY.ToString(), (int)hotKeyStandardKey.StandardKeycode);
        VariableReplacer variableReplacer = new VariableReplacer("#KEY", "");
        if (!Database.AnyKeyContinueEvent)
        {
            variableReplacer.Replacer = TextManager.GetKeyCodeString(SpecificContinueKey);
        }
        else
        {
            variableReplacer.Replacer = UtilityClass.GetLocalizedStringTextWithVariables(AnyKeyGameTextKey, AnyKeyGameText);
        }
        ContinueText.text = UtilityClass.GetLocalizedStringTextWithVariables(ContinueGameTextKey, ContinueGameText, new List<VariableReplacer> { variableReplacer });
    }

    /// <summary>
    /// Updates the continue text keys.
    /// </summary>
    public void UpdateText()
    {
        if (gameObject.activeInHierarchy)
        {
            VariableReplacer variableReplacer = new VariableReplacer("#KEY", "");
            if (!Database.AnyKeyContinueEvent)
            {
                variableReplacer.Replacer = TextManager.GetKeyCodeString(SpecificContinueKey);
            }
            else
            {
                variableReplacer.Replacer = UtilityClass.GetLocalizedStringTextWithVariables(AnyKeyGameTextKey, AnyKeyGameText);
            }
            ContinueText.text = UtilityClass.GetLocalizedStringTextWithVariables(ContinueGameTextKey, ContinueGameText, new List<VariableReplacer> { variableReplacer });
        }
    }

    /// <summary>
    /// Asynchronously sets the <see cref="WorldEvent"/> and all other important data for the <see cref="EventPopup"/>.
    /// </summary>
    /// <param name="worldEvent"></param>
    /// <param name="worldEventHandler"></param>
    /// <param name="textManager"></param>
    /// <param name="actors"></param>
    public void BaseSetEvent(QuestBaseEvent worldEvent, IWorldEventHandler worldEventHandler, TextManager textManager, List<Character> actors, EventTile eventTile)
    {
        CurrentEventTile = eventTile;
        //If action events must take place before an event occurs for some reason
        Targets = QuestMapManager.GetLivingCharacters();
        PreActors.Clear();
        Actors = actors;
        this.TextManager = textManager;
        if (TextManager == null)
        {
            UtilityClass.FindTextManager(ref TextManager);
        }
        this.WorldEvent = worldEvent;
        CurrentEventHandler = worldEventHandler;
        // When the popup is closed, BaseInit is deferred to the end of the OnEnable blend-in. When
        // it is already open, the event starts at once.
        if (gameObject.activeInHierarchy)
        {
            //When activating the window since the game object is currently active this does not occur but asynchronously behind the scenes.
            worldEvent.BaseInit(this);
        }

        BGMToChangeTo = worldEvent.GetBGMToChangeTo();
        StopMusic = worldEvent.StopMusic();
    }

    /// <summary>
    /// Used when fetching events that are connected through the text making them follow events.
    /// </summary>
    /// <param name="worldEvent"></param>
    /// <param name="worldEventHandler"></param>
    /// <param name="textManager"></param>
    /// <param name="actors"></param>
    public void SetFollowEvent(QuestBaseEvent worldEvent, IWorldEventHandler worldEventHandler, TextManager textManager, List<Character> actors, EventTile eventTile)
    {
        BaseSetEvent(worldEvent, worldEventHandler, textManager, actors, eventTile);
        // If we are using the same image, ignore switching the image again. Otherwise switch image accordingly
        if (ImageToSwitchTo != worldEvent.GetEventImage())
        {
            ImageToSwitchTo = worldEvent.GetEventImage();
        }
    }

    /// <summary>
    /// Every open starts from a hidden description and hidden decisions, and the window slides in
    /// from 60 units up. JustEnabling blocks continue input until the blend-in finishes, so a key
    /// still held from the previous screen does not skip the first page. WorldEvent.BaseInit runs
    /// only once the blend completes, so the first page's animations start on a fully visible
    /// window.
    /// </summary>
    private void OnEnable()
    {
        JustEnabling = true;
        DecisionGroup.SetActive(false);
        DescriptionCanvasGroup.alpha = 0;
        DecisionCanvasGroup.alpha = 0;
        AudioClipScript.PlaySound();
        WindowRectransform.anchoredPosition = new Vector2(0, 60);
        UtilityClass.BlendInWindow(WindowObject, WindowRectransform, 22.5f).setOnComplete(() =>
            {
                //Processes the event asynchronously behind the scenes ready for the animations to start playing.
                WorldEvent.BaseInit(this);
                JustEnabling = false;
            });
        // The lock and the no-save flag are released only in OnDisable, so every enable must be
        // matched by a disable.
        QuestMapManager.AddLock(this);
        QuestMapManager.GameMenu.SetDontSave(true);
    }

    private void OnDisable()
    {
        QuestMapManager.RemoveLock(this);
        QuestMapManager.GameMenu.SetDontSave(false);
    }

    /// <summary>
    /// The previous actors become PreActors, so text can still refer to them as #PRECHARACTER after
    /// the actors change.
    /// </summary>
    public void SetActors(List<Character> characters)
    {
        PreActors.Clear();
        PreActors.AddRange(Actors);
        Actors.Clear();
        Actors.AddRange(characters);
    }

    public List<Character> GetActors()
    {
        return Actors;
    }

    public void SetTargets(List<Character> characters)
    {
        Targets = characters;
    }

    /// <summary>
    /// Returns a copy, so callers can change the list without affecting Targets.
    /// </summary>
    public List<Character> GetTargets()
    {
        List<Character> characters = new List<Character>();
        characters.AddRange(Targets);
        return characters;
    }

    /// <summary>
    /// Gets the various text variables to be used regarding the various characters active in the <see cref="EventPopup"/> <see cref="WorldEvent"/>.
    /// </summary>
    /// <returns></returns>
    public List<VariableReplacer> GetCustomVariableReplacers()
    {
        List<VariableReplacer> variableReplacers = new List<VariableReplacer>();
        int count = 1;
        foreach (Character character in Actors)
        {
            variableReplacers.Add(new VariableReplacer("#CHARACTER" + count, character.GetName(TextManager)));
            variableReplacers.AddRange(TextManager.GetPronounReplacers(character.Gender, count));
            count++;
        }
        count = 1;
        foreach (Character character in Targets)
        {
            variableReplacers.Add(new VariableReplacer("#TARGET" + count, character.GetName(TextManager)));
            variableReplacers.AddRange(TextManager.GetPronounReplacers("TARGET", character.Gender, count));
            count++;
        }
        count = 1;
        foreach (Character character in PreActors)
        {
            variableReplacers.Add(new VariableReplacer("#PRECHARACTER" + count, character.GetName(TextManager)));
            variableReplacers.AddRange(TextManager.GetPronounReplacers("PRE", character.Gender, count));
            count++;
        }
        return variableReplacers;
    }

    /// <summary>
    /// Nothing here runs while the game is paused (timeScale 0), including the queued music change
    /// and the continue keys.
    /// </summary>
    private void Update()
    {
        if (Time.timeScale > 0)
        {
            if (BGMToChangeTo != null)
            {
                QuestMapManager.GlobalSoundManager.ChangeBGMTo(BGMToChangeTo);
                BGMToChangeTo = null;
            }
            if (StopMusic)
            {
                QuestMapManager.GlobalSoundManager.StopBGM(false);
                StopMusic = false;
            }

            // Make "continue" via keyboard/mouse only available when controller is absent.
            if (MainControllerInputWindow.ControllerInputManager == null || !MainControllerInputWindow.ControllerInputManager.GetConnectState())
            {
                switch (EventStage)
                {
                    case EventStages.EVENTDESCRIPTION:
                    case EventStages.EVENT_REWARDS_NEXT:
                    case EventStages.EVENT_ADVENTURERS_NEXT:
                        // With AnyKeyContinueEvent on, any key press continues. With it off, only
                        // the release of the configured key continues, so the press that opened
                        // the page cannot also advance it.
                        if (Input.anyKeyDown && Database.AnyKeyContinueEvent || Input.GetKeyUp(SpecificContinueKey) && !Database.AnyKeyContinueEvent)
                        {
                            // F1 and Escape are excluded so opening help or the menu does not also
                            // turn the page. The animation and enable checks stop a press mid-fade
                            // from starting a second page transition over the first.
                            if (!Input.GetKeyDown(KeyCode.F1) && !Input.GetKeyDown(KeyCode.Escape) && !AnimatorIsPlaying() && !JustEnabling)  // Fixes the dissapearing text problem
                            {
                                if (CurrentEventPopupHandler != null)
                                {
                                    //Go to next page
                                    CurrentEventPopupHandler.HandleNextPage();
                                }
                            }
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Returns true if an animation is playing.
    /// </summary>
    /// <returns></returns>
    private bool AnimatorIsPlaying()
    {
        return AnimationIsPlaying;
    }

    /// <summary>
    /// Sets only the event description. 
    /// </summary>
    /// <param name="description"></param>
    /// <param name="eventPopupHandler"></param>
    public void SetEventDescription(string description, IEventPopupHandler eventPopupHandler)
    {
        CurrentEventPopupHandler = eventPopupHandler;
        //Sets the event and disable the positions for decisions when active.
        if (!AnimatorIsPlaying())
        {
            EventStage = EventStages.EVENT_DESCRIPTION_NEXT;
            NextDescription = description;
            StartNextPage();
        }
        else
        {
            //Used when initially opening the desceiption when an animation is still playing
            EventText.gameObject.SetActive(true);
            EventText.text = description;
            SetActiveContinueText();
            DecisionGroup.SetActive(false);
            RewardPanel.SetActive(false);
            AdventurersPanel.SetActive(false);
            EventStage = EventStages.EVENTDESCRIPTION;
        }
    }

    /// <summary>
    /// Toggles the continue text which is dependent on the current input. Two-step "Continue" text which makes the player perceive that it is slightly delayed.
    /// </summary>
    public void SetActiveContinueText()
    {
        // Like Update, this checks ControllerInputManager for null.
        if (MainControllerInputWindow.ControllerInputManager != null && MainControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            // Use continue text for controller
            LeanTween.cancel(ControllerContinuePrompt.gameObject);
            LeanTween.value(ControllerContinuePrompt.gameObject, 0, 2, 2).setOnUpdate((float value) =>
            {
                ControllerContinuePrompt.alpha = Mathf.Abs(1 - value);
            }).setRepeat(-1);
            ControllerContinuePrompt.gameObject.SetActive(true);
        }
        else
        {
            // Use standard continue text
            LeanTween.cancel(ContinueText.gameObject);
            LeanTween.value(ContinueText.gameObject, 0, 2, 2).setOnUpdate((float value) =>
            {
                ContinueText.color = new Color(ContinueText.color.r, ContinueText.color.g, ContinueText.color.b, Mathf.Abs(1 - value));
            }).setRepeat(-1);
            ContinueText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Make the continue text inactive.
    /// </summary>
    public void SetInactiveContinueText()
    {
        LeanTween.cancel(ContinueText.gameObject);
        ContinueText.gameObject.SetActive(false);
        LeanTween.cancel(ControllerContinuePrompt.gameObject);
        ControllerContinuePrompt.gameObject.SetActive(false);
    }

    /// <summary>
    /// Animate a new <see cref="Sprite"/> into the next event segment.
    /// </summary>
    /// <param name="sprite"></param>
    public void SetImageToSwitchTo(Sprite sprite)
    {
        ImageToSwitchTo = sprite;
    }

    /// <summary>
    /// Starts the animation for the next event segment.
    /// </summary>
    private void StartNextPage()
    {
        AnimationIsPlaying = true;
        if (DescriptionCanvasGroup.alpha == 1)
        {
            AudioClipScript.PlaySound();
            LeanTween.value(1, 0, 0.5f).setOnUpdate((float value) =>
            {
                // The image fades together with the text only when a new sprite is queued;
                // otherwise it stays visible across the page change.
                if (ImageToSwitchTo != null)
                {
                    EventImage.color = new Color(1f, 1f, 1f, value);
                }
                DescriptionCanvasGroup.alpha = value;
            }).setOnComplete(() =>
            {
                OnNextPagePart2();
            });
        }
        else
        {
            OnNextPagePart2();
        }
    }

    /// <summary>
    /// Fades back in the <see cref="WindowObject"/>.
    /// </summary>
    private void EndNextPage()
    {
        LeanTween.value(0, 1, 0.5f).setOnUpdate((float value) =>
        {
            if (ImageToSwitchTo != null)
            {
                EventImage.sprite = ImageToSwitchTo;
                EventImage.color = new Color(1f, 1f, 1f, value);
            }
            DescriptionCanvasGroup.alpha = value;
        }).setOnComplete(() =>
        {
            if (EffectSoundToPlay != null)
            {
                QuestMapManager.GlobalSoundManager.PlayEffectSound(EffectSoundToPlay, false);
                EffectSoundToPlay = null;
            }
            AnimationIsPlaying = false;
            ImageToSwitchTo = null;
        });
    }

    /// <summary>
    /// After the event segment has faded out this method is used to update the event window with the various new stuff to display. Decisions, images, buffs/debuffs and experience.
    /// </summary>
    public void OnNextPagePart2()
    {
        int counter = 0;
        // Make sure we reset the scroll view controller to bottom.
        DescriptionScrollbar.value = 1;
        switch (EventStage)
        {
            case EventStages.EVENT_DECISIONS_NEXT:
                EventText.gameObject.SetActive(true);
                EventText.text = NextDescription;
                DecisionGroup.SetActive(true);
                counter = 0;
                float height = 0;
                // Only available decisions take a UI slot, so the numbering passed as counter + 1
                // counts visible choices only. With 3 decisions where the second is unavailable,
                // the shown choices are numbered 1 and 2.
                foreach (EventDecision eventDecision in NextEventDecisions)
                {
                    if (eventDecision.IsDecisionAvailable())
                    {
                        EventDecisionUI lastEventDecisionUI = null;
                        if (counter < EventDecisionUIs.Count)
                        {
                            lastEventDecisionUI = EventDecisionUIs[counter];
                            EventDecisionUIs[counter].gameObject.SetActive(true);
                            EventDecisionUIs[counter].SetEventDecision(eventDecision, this, counter + 1);
                            // Each decision starts one width to the right and stacked below the
                            // previous ones. SetUpDecisionGroup then slides it in to x = 0. The
                            // summed height sizes the group.
                            EventDecisionUIs[counter].RectTransform.anchoredPosition = new Vector2(EventDecisionUIs[counter].RectTransform.rect.width, -height);
                            height += EventDecisionUIs[counter].RectTransform.rect.height;
                        }
                        else
                        {
                            //First decision is always the template for the other decisions.
                            EventDecisionUI newEventDecisionUI = Instantiate(EventDecisionUIs[0].gameObject, EventDecisionUIs[0].transform.parent).GetComponent<EventDecisionUI>();
                            newEventDecisionUI.ControllerInit();
                            newEventDecisionUI.ControllerSelectable.BottomNeighbor = null;
                            DecisionControllerInputWindow.AddControllerSelectable(newEventDecisionUI.ControllerSelectable);
                            DecisionControllerScrollviewSupport.AddControllerSelectable(newEventDecisionUI.ControllerSelectable);
                            lastEventDecisionUI = newEventDecisionUI;
                            // Must take into account previous decision for when appending new decsions in the middle of an event sequence.
                            newEventDecisionUI.ControllerSelectable.BottomNeighbor = null;
                            newEventDecisionUI.SetEventDecision(eventDecision, this, counter + 1);
                            newEventDecisionUI.RectTransform.anchoredPosition = new Vector2(newEventDecisionUI.RectTransform.rect.width, -height);
                            height += newEventDecisionUI.RectTransform.rect.height;
                            EventDecisionUIs.Add(newEventDecisionUI);
                        }

                        // Setup decision order which is used to move up and down between them with a controller.
                        if (lastEventDecisionUI != null && counter > 0)
                        {
                            lastEventDecisionUI.ControllerSelectable.TopNeighbor = EventDecisionUIs[counter - 1].ControllerSelectable;
                            EventDecisionUIs[counter - 1].ControllerSelectable.BottomNeighbor = lastEventDecisionUI.ControllerSelectable;
                        }
                        counter++;
                    }
                }
                // Slots beyond the shown count are hidden but kept for reuse by later events.
                if (counter < EventDecisionUIs.Count)
                {
                    for (int i = counter; i < EventDecisionUIs.Count; i++)
                    {
                        EventDecisionUIs[i].gameObject.SetActive(false);
                    }
                }
                //Size decision group depending on the decisions viable.
                DecisiongroupRectransform.sizeDelta = new Vector2(DecisiongroupRectransform.sizeDelta.x, height);
                SetUpDecisionGroup();
                break;
            case EventStages.EVENT_DESCRIPTION_NEXT:
                EventText.gameObject.SetActive(true);
                EventText.text = NextDescription;
                SetActiveContinueText();
                DecisionGroup.SetActive(false);
                RewardPanel.SetActive(false);
                AdventurersPanel.SetActive(false);
                EventStage = EventStages.EVENTDESCRIPTION;
                break;
            case EventStages.EVENT_REWARDS_NEXT:
                EventText.gameObject.SetActive(false);
                DecisionGroup.SetActive(false);
                EventStage = EventStages.EVENTDESCRIPTION;
                SetActiveContinueText();
                AdventurersPanel.SetActive(false);
                RewardPanel.gameObject.SetActive(true);
                counter = 0;
                foreach (ItemStack item in Items)
                {
                    // Only as many items as there are ItemUIs are shown; any extra rewards get no
                    // slot, since no slots are created here.
                    if (counter < ItemUIs.Count)
                    {
                        ItemUIs[counter].SetItem(item, null, null, TextManager);
                        ItemUIs[counter].gameObject.SetActive(true);
                    }
                    counter++;
                }
                if (counter < ItemUIs.Count)
                {
                    for (int i = counter; i < ItemUIs.Count; i++)
                    {
                        ItemUIs[i].gameObject.SetActive(false);
                    }
                }
                break;
            case EventStages.EVENT_ADVENTURERS_NEXT:
                EventText.gameObject.SetActive(false);
                SetActiveContinueText();
                DecisionGroup.SetActive(false);
                RewardPanel.SetActive(false);
                DecisionGroup.SetActive(false);
                AdventurersPanel.SetActive(true);
                // Trait and status effect groups can both show, each with the same description
                // text. The plain shout text shows only when neither is set.
                if (NextTrait != null)
                {
                    AdventurersPanelText.gameObject.SetActive(false);
                    // NextCharacters must hold at least one character whenever a trait is shown.
                    TraitUI.SetTrait(NextTrait, TextManager, NextCharacters[0], false);
                    TraitText.text = NextDescription;
                    TraitChangeGroup.SetActive(true);
                }
                else
                {
                    TraitChangeGroup.SetActive(false);
                }
                if (NextQuestMapStatusEffect != null)
                {
                    AdventurersPanelText.gameObject.SetActive(false);
                    QuestmapStatusEffectUI.SetQuestMapStatusEffect(null, NextQuestMapStatusEffect, TextManager);
                    QuestMapStatusEffectText.text = NextDescription;
                    QuestMapStatusEffectsGroup.SetActive(true);
                }
                else
                {
                    QuestMapStatusEffectsGroup.SetActive(false);
                }
                if (NextTrait == null && NextQuestMapStatusEffect == null)
                {
                    AdventurersPanelText.text = NextDescription;
                    AdventurersPanelText.gameObject.SetActive(true);
                }
                counter = 0;
                foreach (Character character in NextCharacters)
                {
                    // Portraits beyond the available slots are not shown, and the RawImage list
                    // must be at least as long as the portrait list.
                    if (counter < AdventurerPortraitUIs.Count)
                    {
                        AdventurerPortraitUIs[counter].setCharacter(character);
                        AdventurerPortraitUIsRawImages[counter].gameObject.SetActive(true);
                    }
                    counter++;
                }
                if (counter < AdventurerPortraitUIs.Count)
                {
                    for (int i = counter; i < AdventurerPortraitUIs.Count; i++)
                    {
                        AdventurerPortraitUIsRawImages[i].gameObject.SetActive(false);
                    }
                }
                break;
        }
        ForceLayoutRefresh.RefreshLayout();
        EndNextPage();
    }

    /// <summary>
    /// Fades the decision group in over 0.2 s, then slides each visible decision in, each one
    /// starting 0.2 s after the previous. The lock is released when the last slide starts. With 3
    /// decisions the delays are 0, 0.2 and 0.4 s, and input unlocks at 0.6 s.
    /// </summary>
    public void SetUpDecisionGroup()
    {
        AnimationIsPlaying = true;
        LeanTween.value(0, 1, 0.2f).setOnUpdate((float value) =>
        {
            DecisionCanvasGroup.alpha = value;
        }).setOnComplete(() =>
        {
            float delayTimer = 0;
            foreach (EventDecisionUI eventDecisionUI in EventDecisionUIs)
            {
                if (eventDecisionUI.gameObject.activeSelf)
                {
                    LeanTween.value(eventDecisionUI.RectTransform.anchoredPosition.x, 0, 0.3f).setDelay(delayTimer).setOnUpdate((float value) =>
                    {
                        eventDecisionUI.RectTransform.anchoredPosition = new Vector2(value, eventDecisionUI.RectTransform.anchoredPosition.y);
                    });
                    delayTimer += 0.2f;
                }
            }
            // Scrolls the decision list back to the top for the new set.
            DecisionContent.anchoredPosition = new Vector2(DecisionContent.anchoredPosition.x, 0);
            LeanTween.delayedCall(delayTimer, () =>
            {
                AnimationIsPlaying = false;
            });
        });
    }

    /// <summary>
    /// Null rewards leave the stage and page unchanged. An empty list still shows the reward page,
    /// with every item slot hidden.
    /// </summary>
    public void ShowRewards(List<ItemStack> rewards, IEventPopupHandler eventPopupHandler)
    {
        if (rewards == null)
        {
            return;
        }
        EventStage = EventStages.EVENT_REWARDS_NEXT;
        ItemText.text = UtilityClass.GetLocalizedStringTextWithVariables(ItemGainedTextKey, ItemGainedText);
        Items = rewards;
        CurrentEventPopupHandler = eventPopupHandler;
        StartNextPage();
    }

    public void ShowLostItem(List<ItemStack> items, IEventPopupHandler eventPopupHandler)
    {
        EventStage = EventStages.EVENT_REWARDS_NEXT;
        ItemText.text = UtilityClass.GetLocalizedStringTextWithVariables(ItemLostTextKey, ItemLostText);
        Items = items;
        CurrentEventPopupHandler = eventPopupHandler;
        StartNextPage();
    }

    /// <summary>
    /// Lays out the decisions immediately on the current page, without the fade-out/in page
    /// transition. The steps match the decision branch of OnNextPagePart2.
    /// </summary>
    public void ShowAvailableDecisions(List<EventDecision> eventDecisions)
    {
        EventStage = EventStages.EVENT_DECISIONS_NEXT;
        NextEventDecisions = eventDecisions;
        SetInactiveContinueText();
        DecisionGroup.SetActive(true);
        int counter = 0;
        float height = 0;
        foreach (EventDecision eventDecision in NextEventDecisions)
        {
            if (eventDecision.IsDecisionAvailable())
            {
                EventDecisionUI lastEventDecisionUI = null;
                if (counter < EventDecisionUIs.Count)
                {
                    lastEventDecisionUI = EventDecisionUIs[counter];
                    EventDecisionUIs[counter].gameObject.SetActive(true);
                    EventDecisionUIs[counter].SetEventDecision(eventDecision, this, counter + 1);
                    EventDecisionUIs[counter].RectTransform.anchoredPosition = new Vector2(EventDecisionUIs[counter].RectTransform.rect.width, -height);
                    height += EventDecisionUIs[counter].RectTransform.rect.height;
                }
                else
                {
                    //First decision is always the template for the other decisions.
                    EventDecisionUI newEventDecisionUI = Instantiate(EventDecisionUIs[0].gameObject, EventDecisionUIs[0].transform.parent).GetComponent<EventDecisionUI>();
                    newEventDecisionUI.ControllerInit();
                    newEventDecisionUI.ControllerSelectable.BottomNeighbor = null;
                    DecisionControllerInputWindow.AddControllerSelectable(newEventDecisionUI.ControllerSelectable);
                    DecisionControllerScrollviewSupport.AddControllerSelectable(newEventDecisionUI.ControllerSelectable);
                    lastEventDecisionUI = newEventDecisionUI;
                    newEventDecisionUI.SetEventDecision(eventDecision, this, counter + 1);
                    newEventDecisionUI.RectTransform.anchoredPosition = new Vector2(newEventDecisionUI.RectTransform.rect.width, -height);
                    height += newEventDecisionUI.RectTransform.rect.height;
                    EventDecisionUIs.Add(newEventDecisionUI);
                }

                // Setup decision order which is used to move up and down between them with a controller.
                if (lastEventDecisionUI != null && counter > 0)
                {
                    lastEventDecisionUI.ControllerSelectable.TopNeighbor = EventDecisionUIs[counter - 1].ControllerSelectable;
                    EventDecisionUIs[counter - 1].ControllerSelectable.BottomNeighbor = lastEventDecisionUI.ControllerSelectable;
                }
                counter++;
            }
        }
        if (counter < EventDecisionUIs.Count)
        {
            for (int i = counter; i < EventDecisionUIs.Count; i++)
            {
                EventDecisionUIs[i].gameObject.SetActive(false);
            }
        }
        //Size decision group depending on the decisions viable.
        DecisiongroupRectransform.sizeDelta = new Vector2(DecisiongroupRectransform.sizeDelta.x, height);
        SetUpDecisionGroup();
    }

    public void ShowAvailableDecisions()
    {
        ShowAvailableDecisions(NextEventDecisions);
    }

    /// <summary>
    /// Queues a new description with decisions and plays the full page transition. The layout
    /// happens in OnNextPagePart2.
    /// </summary>
    public void ShowAvailableDecisions(List<EventDecision> eventDecisions, string description)
    {
        EventStage = EventStages.EVENT_DECISIONS_NEXT;
        NextDescription = description;
        NextEventDecisions = eventDecisions;
        SetInactiveContinueText();
        StartNextPage();
    }

    /// <summary>
    /// Fades the window out, then settles everything queued during the event in a fixed order:
    /// music, deactivation, tile dissolve, the close callback, experience, items added, items
    /// removed from party and guild, quest goals, and finally quest failure. Quest failure runs
    /// last so every reward and removal is applied before the quest ends. AnimationIsPlaying stays
    /// true for the whole fade so no page input can slip in while the window closes.
    /// </summary>
    public void CloseEventPopup(bool preserveEventTile)
    {
        AnimationIsPlaying = true;
        UtilityClass.BlendOutWindow(WindowObject, WindowRectransform, 100f).setOnComplete(() =>
            {
                if (!QuestMapManager.GlobalSoundManager.IsFollowingBGMCurrentlyPlaying(QuestMapManager.GlobalDatabase.CurrentQuest.QuestLocation.MainTheme))
                {
                    QuestMapManager.GlobalSoundManager.ChangeBGMTo(QuestMapManager.GlobalDatabase.CurrentQuest.QuestLocation.MainTheme);
                }
                // Deactivating here triggers OnDisable, which releases the questmap lock and
                // re-enables saving before the close callback and the settling steps run.
                gameObject.SetActive(false);
                AnimationIsPlaying = false;
                // A preserved tile is left in place and still referenced, so the next event can
                // reuse it through GetCurrentEventTile.
                if (CurrentEventTile != null && !preserveEventTile)
                {
                    CurrentEventTile.Dissolve(QuestMapManager);
                    CurrentEventTile = null;
                }

                CurrentEventHandler.OnCloseWorldEvent(WorldEvent);
                QuestMapManager.DistributeExperiencePoints(ExperiencePointsToDistribute);
                // Reset right after distributing so a later event does not award the same points
                // twice.
                ExperiencePointsToDistribute = 0;
                QuestMapManager.AddItemsFinal();

                foreach (ItemStack.ItemStackStruct itemStackStruct in ItemsToRemoveFromParty)
                {
                    QuestMapManager.GetPartyInventory().removeItem(itemStackStruct.BaseItem, itemStackStruct.Amount);
                }
                // Each removal list is cleared after it is applied, so queued removals are applied
                // once per close and never carried into the next event.
                ItemsToRemoveFromParty.Clear();

                foreach (ItemStack.ItemStackStruct itemStackStruct in ItemsToRemoveFromGuild)
                {
                    QuestMapManager.GlobalDatabase.RemoveItemStackless(itemStackStruct.BaseItem, itemStackStruct.Amount);
                }
                ItemsToRemoveFromGuild.Clear();

                foreach (QuestGoal questGoal in QuestGoalsToComplete)
                {
                    QuestMapManager.QuestManager.SetQuestGoalCompleted(questGoal);
                }
                QuestGoalsToComplete.Clear();

                if (QuestFailed)
                {
                    QuestMapManager.CompleteQuest(false);
                    // Cleared so the next event opened on this popup does not fail the quest
                    // again.
                    QuestFailed = false;
                }
            });
    }

    public void SetAdventurersPanel(string text, Trait trait, QuestMapStatusEffect questMapStatusEffect, List<Character> characters, IEventPopupHandler eventPopupHandler)
    {
        EventStage = EventStages.EVENT_ADVENTURERS_NEXT;
        CurrentEventPopupHandler = eventPopupHandler;
        NextDescription = text;
        NextCharacters = characters;
        NextTrait = trait;
        NextQuestMapStatusEffect = questMapStatusEffect;
        StartNextPage();
    }

    /// <summary>
    /// Initialize <see cref="SkillCheckWindowUI"/> and play the skill check.
    /// </summary>
    /// <param name="characters"></param>
    /// <param name="skillCheck"></param>
    /// <param name="skillCheckHandler"></param>
    public void OpenSkillCheckWindow(List<Character> characters, SkillCheck skillCheck, ISkillCheckHandler skillCheckHandler)
    {
        // The stage blocks all continue input while the skill check window is open; the skill
        // check handler must set a new stage.
        EventStage = EventStages.NO_INTERACTION;
        this.SkillCheckWindowUI.gameObject.SetActive(true);
        SkillCheckWindowUI.InitWindow(characters, skillCheck, skillCheckHandler, skillCheck.GroupCheck, TextManager, QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty, true);
    }

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_KEYBINDINGS)
        {
            UpdateHotkey();
        }
    }

    public void OnContinueInput()
    {

    }

    public void OnStartInput()
    {

    }

    /// <summary>
    /// The controller version of the Update continue check. No F1/Escape filter applies, but the
    /// same animation and enable locks do.
    /// </summary>
    public void OnSouthButton()
    {
        // When controller input new event on
        switch (EventStage)
        {
            case EventStages.EVENTDESCRIPTION:
            case EventStages.EVENT_REWARDS_NEXT:
            case EventStages.EVENT_ADVENTURERS_NEXT:
                if (!AnimatorIsPlaying() && !JustEnabling)  // Fixes the dissapearing text problem
                {
                    if (CurrentEventPopupHandler != null)
                    {
                        //Go to next page
                        CurrentEventPopupHandler.HandleNextPage();
                    }
                }
                break;
            case EventStages.EVENTDECISION:
                break;
        }
    }

    public void OnEastButton()
    {

    }

    public void OnNorthButton()
    {
    }

    /// <summary>
    /// Opens browsing for whichever detail panel is visible: rewards first, then trait, then status
    /// effect.
    /// </summary>
    public void OnWestButton()
    {
        if (RewardPanel.activeInHierarchy)
        {
            QuestMapManager.GlobalSoundManager.PlayButtonClickedSound();
            RewardControllerInputWindow.StartControllerInput();
        }
        else if (TraitChangeGroup.activeInHierarchy)
        {
            QuestMapManager.GlobalSoundManager.PlayButtonClickedSound();
            TraitControllerInputWindow.StartControllerInput();
        }
        else if (QuestMapStatusEffectsGroup.activeInHierarchy)
        {
            QuestMapManager.GlobalSoundManager.PlayButtonClickedSound();
            StatusEffectControllerInputWindow.StartControllerInput();
        }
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
}
