/*
 * Runs the side story window, which lists every entry of AllSideStories as a row, shows the diary
 * text of the chosen row and plays that story's dialogue. Init must come first, because it
 * supplies the Database, the sound manager and the event manager that the other methods use.
 * CheckNewSideStoriesAvailable records newly met stories in the Database and unlocks the window
 * button on the first unlock. InitWindow rebuilds the rows with LoadSideStories, selects the first
 * one and activates the window, and activation triggers the sound and blend-in in OnEnable. Rows
 * call back into OnSelect, the south controller button plays the selected dialogue and the east
 * button closes the window.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

public class SideStoryWindowUI : MonoBehaviour, DialogueSystem.IDialogueSystemHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public ControllerScrollviewSupport ControllerScrollviewSupport;

    public RectTransform Window;
    public CanvasGroup WindowCanvasGroup;

    public AudioClip OpenSoundEffect;

    public DialogueSystem DialogueSystem;

    public Transform SideStoryTransform;
    /// <summary>
    /// Pool of rows in story order. Rows beyond the story count are kept but hidden, and
    /// LoadSideStories appends new rows when the pool is too short.
    /// </summary>
    public List<SideStoryLineUI> SideStoryLineUIs;
    public SideStory[] AllSideStories;
    public GameObject SideStoryLinePrefab;

    public TextManager TextManager;
    private EventManager EventManager;
    public Database Database;

    public GlobalSoundManager GlobalSoundManager;
    public TextMeshProUGUI SideStoryDescription;
    private SideStoryLineUI CurrentSelectedLine;

    public GameObject SideStoryNewButtonGlow;

    public UnityEngine.UI.Button SideStoryButton;
    public void HandleDialogueOutcome(EventDialogueOutcome eventDialogueOutcome)
    {

    }

    /// <summary>
    /// Called when a side story dialogue ends. It switches back to the city theme unless that track
    /// is already playing, so the track is not restarted.
    /// </summary>
    public void HandleOnEndDialogue(Dialogue dialogue)
    {
        if (!GlobalSoundManager.IsFollowingBGMCurrentlyPlaying(GlobalSoundManager.CityTheme))
        {
            GlobalSoundManager.ChangeBGMTo(GlobalSoundManager.CityTheme);
        }
    }

    public void HandleOnEndEventDialogue(EventDialogue eventDialogue)
    {
        
    }

    public void Init(TextManager textManager, Database database, EventManager eventManager, GlobalSoundManager globalSoundManager)
    {
        GlobalSoundManager = globalSoundManager;
        EventManager = eventManager;
        Database = database;

        TextManager = textManager;

        // Only rows already in the pool are prepared here, and rows created later get
        // ControllerInit in LoadSideStories.
        foreach(SideStoryLineUI sideStoryLineUI in SideStoryLineUIs)
        {
            sideStoryLineUI.ControllerInit();
        }

        ControllerInputWindow.SetHandler(this);

    }

    public void CheckNewSideStoriesAvailable()
    {
        bool newSideStoryFound = false;

        foreach (SideStory sideStory in AllSideStories)
        {
            // Each story is counted only once, because its ID goes into AlreadyUnlockedSideStories
            // the first time its requirement holds and later calls skip it. If two stories qualify
            // in the same call, both IDs are added but the event fires once.
            if (!Database.AlreadyUnlockedSideStories.Contains(sideStory.ID)
                && sideStory.StateRequirement.DoesStateFulfillRequirements(Database))
            {
                newSideStoryFound = true;
                Database.AlreadyUnlockedSideStories.Add(sideStory.ID);
            }
        }

        if (newSideStoryFound)
        {
            EventManager.triggerEvent(Event.EventTypes.NEW_SIDESTORY_AVAILABLE);
            // The button and glow are enabled only on the first unlock, guarded by the saved
            // SideStoriesUnlocked flag.
            if(!Database.SideStoriesUnlocked)
            {
                Database.SideStoriesUnlocked = true;
                SideStoryButton.interactable = true;
                SideStoryNewButtonGlow.SetActive(true);
            }
        }
    }

    public void InitWindow()
    {
        LoadSideStories();
        // Needs at least one row after loading. The first row is chosen even if it is locked,
        // because OnSelect does not check Interactable.
        OnSelect(SideStoryLineUIs[0]);

        // The window's OnSelect only records the line and sets the description, so the row's own
        // OnSelect is also called to mark the row selected and recolor it.
        CurrentSelectedLine.OnSelect();

        // Activating the object runs OnEnable.
        gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        GlobalSoundManager.PlayEffectSound(OpenSoundEffect, false);

        // Resets the starting offset on every opening, so each blend-in begins from the same
        // position.
        Window.anchoredPosition = new Vector2(0, 100);
        UtilityClass.BlendInWindow(WindowCanvasGroup, Window);
    }

    public void LoadSideStories()
    {
        int i = 0;

        foreach (SideStory sideStory in AllSideStories)
        {
            SideStoryLineUI sideStoryLineUI = null;

            // Existing rows are reused by index and only the missing ones are instantiated. For
            // example, with three stories and two pooled rows, rows 0 and 1 are rebound and one
            // new row is created for index 2.
            if (i < SideStoryLineUIs.Count)
            {
                sideStoryLineUI = SideStoryLineUIs[i];

                SideStoryLineUIs[i].gameObject.SetActive(true);
                SideStoryLineUIs[i].SetSideStory(this, sideStory);
            }
            else
            {
                sideStoryLineUI = Instantiate(SideStoryLinePrefab, SideStoryTransform).GetComponent<SideStoryLineUI>();
                
                sideStoryLineUI.SetSideStory(this, sideStory);
                SideStoryLineUIs.Add(sideStoryLineUI);

                sideStoryLineUI.ControllerInit();
                // A newly created row is the last one, so it starts with no bottom neighbor. It is
                // then registered with both the controller window and the scroll support.
                sideStoryLineUI.ControllerSelectable.BottomNeighbor = null;
                ControllerInputWindow.AddControllerSelectable(sideStoryLineUI.ControllerSelectable);
                ControllerScrollviewSupport.AddControllerSelectable(sideStoryLineUI.ControllerSelectable);
            }

            // Links each row to the row above it, which builds a vertical chain in story order.
            // With three rows, rows 0 and 1 are linked, then rows 1 and 2.
            if (sideStoryLineUI != null && i > 0)
            {
                sideStoryLineUI.ControllerSelectable.TopNeighbor = SideStoryLineUIs[i - 1].ControllerSelectable;
                SideStoryLineUIs[i - 1].ControllerSelectable.BottomNeighbor = sideStoryLineUI.ControllerSelectable;
            }

            i++;
        }

        // Hides leftover pooled rows when there are fewer stories than rows.
        for (int j = i; j < SideStoryLineUIs.Count; j++)
        {
            SideStoryLineUIs[j].gameObject.SetActive(false);
        }
    }

    public void OnSelect(SideStoryLineUI sideStoryLineUI)
    {
        // Skipping UnSelect when the same row is passed again keeps that row's Selected state.
        if(CurrentSelectedLine != null && CurrentSelectedLine != sideStoryLineUI)
        {
            CurrentSelectedLine.UnSelect();
        }

        CurrentSelectedLine = sideStoryLineUI;
        SideStoryDescription.text = UtilityClass.GetLocalizedStringTextWithVariables(sideStoryLineUI.SideStory.DiaryKey, sideStoryLineUI.SideStory.DiaryEntry);
    }

    public void PlayDialogue()
    {
        GlobalSoundManager.PlayButtonClickedSound();
        // Passes this window as the handler, so HandleOnEndDialogue runs when the dialogue
        // finishes.
        DialogueSystem.InitWindow(CurrentSelectedLine.SideStory.Dialogue, this);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void OnContinueInput()
    {
        
    }

    public void OnStartInput()
    {
        
    }

    /// <summary>
    /// The south button plays the dialogue of the currently selected story.
    /// </summary>
    public void OnSouthButton()
    {
        GlobalSoundManager.PlayButtonClickedSound();
        PlayDialogue();
    }

    public void OnEastButton()
    {
        // The east button closes the window.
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
