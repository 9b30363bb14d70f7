/*
 * The Trainingsground location has four tabs: 0 teach skill, 1 teach class, 2 level training and 3
 * teamwork training. CustomInit reads the intro story point, registers for UI and language events,
 * and initialises the four sub-UIs. CustomOnPress and OnEnter show tabs 2 and 3 only when the
 * matching database upgrades are owned, and then open a tab. OnEnter fades to black with the
 * cursor locked, sets up the NPC dialogue and tab while the screen is dark, fades back in and only
 * then restores the cursor. handleEvent refreshes panels on UPDATE_UI and UPDATE_LANGUAGE.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Event;

public class Trainingsground : Location, IListener
{
    public ControllerCategoryGroup ControllerCategoryGroup;
    public Dialogue TrainingsgroundIntroDialogue;

    public TrainingsGroundTrainingGroupUI TrainingsGroundTrainingGroupUI;

    public TrainingsGroundTeachSkillUI TrainingsGroundTeachSkillUI;
    public TeachClassGroupUI TeachClassGroupUI;
    public TrainingsgroundTeamworkTrainingWindowUI TrainingsgroundTeamworkTrainingWindowUI;

    /// <summary>
    /// Written by OnOpenTab.
    /// </summary>
    public int CurrentOpenendTab = 0;
    /// <summary>
    /// Tabs and TabOjects are indexed in parallel, and the code reads Tabs[2] and Tabs[3], so both
    /// lists need at least four entries.
    /// </summary>
    public List<Button> Tabs;
    public List<GameObject> TabOjects;

    public GameObject DayCounter;
    public GameObject TrainingNewButtonGlow;

    /// <summary>
    /// Taken from the story point at init, and set true by OnNewGameSkip or on the first
    /// CustomOnPress.
    /// </summary>
    private bool Introduced;

    public override void CustomInit()
    {
        Introduced = this.HubManager.Database.StoryPointReached(StoryManager.StoryPoints.TRAININGSGROUND_INTRODUCED);

        this.EventManager.addListener(this, Event.EventTypes.UPDATE_UI);
        this.EventManager.addListener(this, Event.EventTypes.UPDATE_LANGUAGE);

        TrainingsgroundTeamworkTrainingWindowUI.Init(this.TextManager, this.HubManager.Database, HubManager.GlobalSoundManager);
        TrainingsGroundTrainingGroupUI.Init(this.EventManager, this.TextManager);
        TeachClassGroupUI.Init(this.TextManager);
        TrainingsGroundTeachSkillUI.Init(this.TextManager);
    }

    public override void OnNewGameSkip()
    {
        Introduced = true;
    }

    public override void CustomOnPress()
    {
        DayCounter.SetActive(false);

        Tabs[2].gameObject.SetActive(this.HubManager.Database.TrainingsgroundUpgrade);

        Tabs[3].gameObject.SetActive(this.HubManager.Database.TeamworkTrainingUpgrade);

        // The glow shows only once: the database flag is set before showing it, so later opens
        // skip it, and CustomOnDisable hides it again.
        if (this.HubManager.Database.TrainingsgroundUpgrade && !HubManager.Database.LevelTrainingUnlockedNotified)
        {
            this.HubManager.Database.LevelTrainingUnlockedNotified = true;
            TrainingNewButtonGlow.SetActive(true);
        }

        // CustomOnPress always lands on tab 0, even when the level-training glow is showing.
        OnOpenTab(0);

        if (!Introduced)
        {
            // Set before the dialogue starts so a later CustomOnPress won't start it again.
            Introduced = true;
            this.HubManager.DialogueSystem.InitWindowStartWithBlackIntro(TrainingsgroundIntroDialogue, this.HubManager);
        }
    }

    public void OnEnter(int tabToOpen)
    {
        // Starts the overlay as fully transparent black so the fade can raise its alpha from zero.
        LocationFade.color = new Color(0f, 0f, 0f, 0f);
        LocationFade.gameObject.SetActive(true);

        // The pointer is hidden and locked for the whole transition; only the final completion
        // callback frees it.
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;

        GlobalSoundManager.PlayShopSound();

        // A 0.3-second fade to opaque. Everything in the completion callback runs while the screen
        // is fully black.
        LeanTween.value(0f, 1f, 0.3f)
        .setOnUpdate((float value) =>
        {
            LocationFade.color = new Color(0f, 0f, 0f, value);
        })
        .setOnComplete(() =>
        {
            NPCDialogueBoxGroupUI.Init(this.DialogueNPCs, this.TextManager, HubManager, this.HubManager.Database, this.EventManager);
            this.HubManager.LocationOpen = true;

            if (LocationNPC != null)
            {
                LocationNPC.SetNPC(this.MainNPC, this.TextManager);
                LocationNPC.SpeakLocationLine();
            }

            DayCounter.SetActive(false);

            // Repeats CustomOnPress's tab visibility rules but opens the requested tab, with no
            // glow or intro handling.
            Tabs[2].gameObject.SetActive(this.HubManager.Database.TrainingsgroundUpgrade);

            Tabs[3].gameObject.SetActive(this.HubManager.Database.TeamworkTrainingUpgrade);

            OnOpenTab(tabToOpen);

            // Activated only after the tab is set up, while the overlay still hides the screen.
            this.gameObject.SetActive(true);

            LeanTween.value(1f, 0f, 0.3f)
            .setOnUpdate((float value) =>
            {
                LocationFade.color = new Color(0f, 0f, 0f, value);
            })
            .setOnComplete(() =>
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                LocationFade.gameObject.SetActive(false);

            });
        });
    }

    /// <summary>
    /// Hides every panel and enables every button, then shows the chosen panel and disables its
    /// button to mark it as current. An index outside either list throws; an in-range index above 3
    /// skips the switch.
    /// </summary>
    public void OnOpenTab(int i)
    {
        CurrentOpenendTab = i;

        foreach (var panel in TabOjects)
        {
            panel.SetActive(false);
        }

        foreach (var button in Tabs)
        {
            button.interactable = true;
        }

        TabOjects[i].SetActive(true);
        Tabs[i].interactable = false;

        switch(i)
        {
            case 0:
                {
                    this.TrainingsGroundTeachSkillUI.InitWindow();
                    break;
                }
            case 1:
                {
                    this.TeachClassGroupUI.InitWindow();
                    break;
                }
            case 2:
                {
                    this.TrainingsGroundTrainingGroupUI.InitWindow();
                    break;
                }
            case 3:
                {
                    TrainingsgroundTeamworkTrainingWindowUI.InitWindow();
                    break;
                }
        }

        // Controller categories share the tab indices.
        ControllerCategoryGroup.OnChangeCategory(i);
    }

    public override void CustomOnDisable()
    {
        // Restores the day counter that CustomOnPress and OnEnter hide.
        DayCounter.SetActive(true);
        TrainingNewButtonGlow.SetActive(false);
    }

    public void handleEvent(List<InfoObject> infoObjects, EventTypes eventType)
    {
        switch (eventType)
        {
            case Event.EventTypes.UPDATE_UI:
            {
                // Ignored while the location is inactive, and only the teach-skill panel, or
                // failing that the teach-class panel, is refreshed; tabs 2 and 3 are not refreshed
                // here.
                if (this.gameObject.activeSelf)
                {
                    if (this.TrainingsGroundTeachSkillUI.gameObject.activeSelf)
                    {
                        this.TrainingsGroundTeachSkillUI.UpdateUI();
                    }
                    else if(this.TeachClassGroupUI.gameObject.activeSelf)
                    {
                        this.TeachClassGroupUI.UpdateUI();
                    }
                }
                break;
            }
            case Event.EventTypes.UPDATE_LANGUAGE:
            {
                // Runs even while the location is inactive, refreshing the level-training text and
                // the teach-class panel.
                this.TrainingsGroundTrainingGroupUI.UpdateText();
                this.TeachClassGroupUI.UpdateUI();
                break;
            }
        }
    }
}
