/*
 * Runs the tavern location: it sets up four service panels, keeps the tab buttons and panels in
 * step, and fills the shared list of available recruits from role-based template pools. CustomInit
 * must run first, because it initializes the panels and reads the intro and title-tutorial flags
 * from the database; OnNewGameSkip can then mark both as done. Each open through CustomOnPress
 * applies upgrade-gated visibility and switches to a tab. It then plays the intro dialogue and the
 * title tutorial only while their flags are still false, and sets those flags. HintLineOnEnter is
 * a faded entry path that opens the fourth tab and holds input during the fade.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using static DialogueSystem;

public class Tavern : Location, IListener, IDialogueSystemHandler
{
    public Dialogue TavernIntroductionDialogue;

    public ControllerCategoryGroup ControllerCategoryGroup;

    public List<Button> Tabs;

    public List<CharacterTemplate> NoviceSupportRecruitsTemplate;
    public List<CharacterTemplate> NoviceCarryRecruitsTemplate;
    public List<CharacterTemplate> NoviceStrikerRecruitsTemplate;
    public List<CharacterTemplate> NoviceTankRecruitsTemplate;
    public List<CharacterTemplate> NoviceRangeRecruitsTemplate;

    public List<CharacterTemplate> AdeptSupportRecruitsTemplate;
    public List<CharacterTemplate> AdeptCarryRecruitsTemplate;
    public List<CharacterTemplate> AdeptStrikerRecruitsTemplate;
    public List<CharacterTemplate> AdeptTankRecruitsTemplate;
    public List<CharacterTemplate> AdeptRangeRecruitsTemplate;

    public RecruitmentWindowUI RecruitmentWindowUI;
    public TavernEntertainmentGroup TavernEntertainmentGroup;
    public TavernDinerGroup TavernDinerGroup;
    public TavernSpreadingNameGroup TavernSpreadingNameGroup;

    public AudioClip DrinkingSound;

    public List<GameObject> ServiceGroup;

    public GameObject EatMealOption;
    public GameObject EatMealNewButtonGlow;

    /// <summary>
    /// Cached from the database in CustomInit. Once it is true, CustomOnPress does not start the
    /// intro dialogue again.
    /// </summary>
    private bool TavernIntroduced = false;
    private bool TitleTutorialPlayed = false;
    public Tutorial TitleTutorial;
    

    public override void CustomInit()
    {
        
        TavernSpreadingNameGroup.Init(TextManager, GlobalSoundManager, HubManager.Database, HubManager.EventManager);
        TavernEntertainmentGroup.Init(TextManager);
        TavernDinerGroup.Init();

        TavernIntroduced = HubManager.Database.StoryPointReached(StoryManager.StoryPoints.TAVERN_INTRODUCED);

        RecruitmentWindowUI.Init(TextManager, HubManager.Database, GlobalSoundManager);

        TitleTutorialPlayed = HubManager.Database.TutorialCompleted(TitleTutorial);

        EventManager.addListener(this, Event.EventTypes.UPDATE_UI);
    }

    /// <summary>
    /// Marks both one-time events as done, so a skipped new game opens the tavern without the intro
    /// dialogue or the title tutorial.
    /// </summary>
    public override void OnNewGameSkip()
    {
        TavernIntroduced = true;
        TitleTutorialPlayed = true;
    }

    public void GenerateNewRecruits(Database database, TextManager textManager)
    {
        List<List<CharacterTemplate>> recruitTemplateLists = new List<List<CharacterTemplate>>() { NoviceCarryRecruitsTemplate, NoviceRangeRecruitsTemplate, NoviceStrikerRecruitsTemplate,
        NoviceSupportRecruitsTemplate, NoviceTankRecruitsTemplate };

        int recruitCount;
        // Clearing first makes this a full replacement of the current offer, unlike
        // GenerateInitialRecruits, which appends.
        HubManager.Database.CurrentlyAvailableRecruits.Clear();
        // Integer Random.Range excludes its upper bound. Without UnsafeRoads the count is 6 to 8
        // plus twice the reputation rank, so rank 2 gives 10 to 12. With the effect the count is 1
        // to 3, regardless of reputation.
        if (!database.HasGuildEffect(GeneralIDListClass.GE_UnsafeRoads))
        {
            recruitCount = UnityEngine.Random.Range(6, 9) + (int)UtilityClass.GetReputationRank(database.Reputation) * 2;
        }
        else
        {
            recruitCount = UnityEngine.Random.Range(1, 4);
        }
        for (int i = 0; i < recruitCount; i++)
        {
            // A role list is chosen uniformly first, then a template inside it, so each role is
            // equally likely however many templates its list holds. Every list must be non-empty,
            // or the indexing throws.
            List<CharacterTemplate> characterTemplates = recruitTemplateLists[UnityEngine.Random.Range(0, recruitTemplateLists.Count)];

            HubManager.Database.CurrentlyAvailableRecruits.Add(characterTemplates[UnityEngine.Random.Range(0, characterTemplates.Count)].GetRandomCharacter(database, textManager, 1, true));
        }
    }

    

    /// <summary>
    /// Appends exactly ten candidates, two from each novice role list, without clearing existing
    /// entries. Each list must hold at least one template.
    /// </summary>
    public void GenerateInitialRecruits(Database database, TextManager textManager, AchievementManager achievementManager)
    {
        HubManager.Database.CurrentlyAvailableRecruits.Add(NoviceSupportRecruitsTemplate[UnityEngine.Random.Range(0, NoviceSupportRecruitsTemplate.Count)].GetRandomCharacter(database, textManager, 1, true));
        HubManager.Database.CurrentlyAvailableRecruits.Add(NoviceSupportRecruitsTemplate[UnityEngine.Random.Range(0, NoviceSupportRecruitsTemplate.Count)].GetRandomCharacter(database, textManager, 1, true));
        HubManager.Database.CurrentlyAvailableRecruits.Add(NoviceCarryRecruitsTemplate[UnityEngine.Random.Range(0, NoviceCarryRecruitsTemplate.Count)].GetRandomCharacter(database, textManager, 1, true));
        HubManager.Database.CurrentlyAvailableRecruits.Add(NoviceCarryRecruitsTemplate[UnityEngine.Random.Range(0, NoviceCarryRecruitsTemplate.Count)].GetRandomCharacter(database, textManager, 1, true));
        HubManager.Database.CurrentlyAvailableRecruits.Add(NoviceStrikerRecruitsTemplate[UnityEngine.Random.Range(0, NoviceStrikerRecruitsTemplate.Count)].GetRandomCharacter(database, textManager, 1, true));
        HubManager.Database.CurrentlyAvailableRecruits.Add(NoviceStrikerRecruitsTemplate[UnityEngine.Random.Range(0, NoviceStrikerRecruitsTemplate.Count)].GetRandomCharacter(database, textManager, 1, true));
        HubManager.Database.CurrentlyAvailableRecruits.Add(NoviceTankRecruitsTemplate[UnityEngine.Random.Range(0, NoviceTankRecruitsTemplate.Count)].GetRandomCharacter(database, textManager, 1, true));
        HubManager.Database.CurrentlyAvailableRecruits.Add(NoviceTankRecruitsTemplate[UnityEngine.Random.Range(0, NoviceTankRecruitsTemplate.Count)].GetRandomCharacter(database, textManager, 1, true));
        HubManager.Database.CurrentlyAvailableRecruits.Add(NoviceRangeRecruitsTemplate[UnityEngine.Random.Range(0, NoviceRangeRecruitsTemplate.Count)].GetRandomCharacter(database, textManager, 1, true));
        HubManager.Database.CurrentlyAvailableRecruits.Add(NoviceRangeRecruitsTemplate[UnityEngine.Random.Range(0, NoviceRangeRecruitsTemplate.Count)].GetRandomCharacter(database, textManager, 1, true));
    }

    

    /// <summary>
    /// Hides every ServiceGroup object and re-enables every tab, then disables the chosen tab's
    /// button to mark it as current. Indexes 0 to 3 open the recruitment, entertainment, diner and
    /// name-spreading panels. An index past the end of Tabs throws before any panel opens, and the
    /// controller category is synced last.
    /// </summary>
    public void OpenTab(int i)
    {
        foreach(GameObject gameObject in ServiceGroup)
        {
            gameObject.SetActive(false);
        }

        foreach (Button button in Tabs)
        {
            button.interactable = true;
        }

        Tabs[i].interactable = false;

        switch (i)
        {
            case 0: RecruitmentWindowUI.InitWindow(); break;
            case 1: TavernEntertainmentGroup.InitWindow(); break;
            case 2: TavernDinerGroup.InitWindow(); break;
            
            case 3: TavernSpreadingNameGroup.InitWindow(); break;

        }
        ControllerCategoryGroup.OnChangeCategory(i);
    }

    /// <summary>
    /// Refreshes only while the tavern is active, and only the recruitment and entertainment panels
    /// react to UPDATE_UI.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_UI)
        {
            if (gameObject.activeSelf)
            {
                RecruitmentWindowUI.PublicUpdateUI();
                TavernEntertainmentGroup.PublicUpdateUI();
            }
        }
    }

    public override void CustomOnDisable()
    {
        base.CustomOnDisable();

        // Hiding the glow on close means the new-meal highlight appears only on the visit where it
        // was first raised.
        EatMealNewButtonGlow.SetActive(false);
    }

    public override void CustomOnPress()
    {
        CustomOnPress(0);
        
    }

    void CustomOnPress(int i)
    {
        // The meal option and the fourth tab appear only once their upgrades are owned, so both
        // are re-evaluated on every open.
        EatMealOption.SetActive(HubManager.Database.DinerRoomUpgrade);
        Tabs[3].gameObject.SetActive(HubManager.Database.SpreadingNameAdventurerUpgrade);

        // MealUnlockedNotified lives in the database, so the glow is raised once, on the first
        // open after the diner upgrade.
        if (HubManager.Database.DinerRoomUpgrade && !HubManager.Database.MealUnlockedNotified)
        {
            HubManager.Database.MealUnlockedNotified = true;

            EatMealNewButtonGlow.SetActive(true);
        }
        

        OpenTab(i);
        // The tab is already open when the intro dialogue starts, and HandleOnEndDialogue switches
        // back to tab 0 afterwards.
        if (!TavernIntroduced)
        {           
            HubManager.DialogueSystem.InitWindowStartWithBlackIntro(TavernIntroductionDialogue, HubManager);
            TavernIntroduced = true;
        }
        // The title tutorial waits for the name-spreading upgrade, the same condition that makes
        // tab 3 visible.
        if(!TitleTutorialPlayed && HubManager.Database.SpreadingNameAdventurerUpgrade)
        {
            EventManager.triggerEvent(Event.EventTypes.TUTORIAL_TITLE);
            TitleTutorialPlayed = true;
        }
    }

    /// <summary>
    /// Fades a black overlay in over 0.3 seconds, runs the normal open on tab 3 while the screen is
    /// covered, then fades back out.
    /// </summary>
    public void HintLineOnEnter()
    {
        LocationFade.color = new Color(0, 0, 0, 0);
        LocationFade.gameObject.SetActive(true);
  
        // Input is held during the fade: a connected controller gets a lock keyed to this object;
        // otherwise the mouse cursor is hidden and locked. The matching branch in the final
        // callback undoes this.
        if(HubManager.GlobalSceneManager.ControllerInputManager.GetConnectState())
        {
            HubManager.GlobalSceneManager.ControllerInputManager.AddLock(this.gameObject);
        }
        else
        {
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        GlobalSoundManager.PlayShopSound();
        LeanTween.value(0, 1, 0.3f).setOnUpdate((float value) =>
        {
            LocationFade.color = new Color(0, 0, 0, value);

        }).setOnComplete(() =>
        {
            // Setup runs only after the screen is fully black, so the panel switch is not visible.
            NPCDialogueBoxGroupUI.Init(DialogueNPCs, TextManager, HubManager, HubManager.Database, EventManager);

            HubManager.LocationOpen = true;

            if (LocationNPC != null)
            {
                LocationNPC.SetNPC(MainNPC, TextManager);
                LocationNPC.SpeakLocationLine();
            }
            // Unlike CustomOnPress(), this entry opens tab 3, the name-spreading panel.
            CustomOnPress(3);
            gameObject.SetActive(true);

            LeanTween.value(1, 0, 0.3f).setOnUpdate((float value) =>
            {
                LocationFade.color = new Color(0, 0, 0, value);

            }).setOnComplete(() =>
            {
                if (HubManager.GlobalSceneManager.ControllerInputManager.GetConnectState())
                {
                    HubManager.GlobalSceneManager.ControllerInputManager.RemoveLock(this.gameObject);

                }
                else
                {
                    Cursor.visible = true;
                    Cursor.lockState = CursorLockMode.None;
                }

                LocationFade.gameObject.SetActive(false);

            });
        });
    }


    public void HandleOnEndEventDialogue(EventDialogue eventDialogue)
    {
    }

    public void HandleDialogueOutcome(EventDialogueOutcome eventDialogueOutcome)
    {
    }

    /// <summary>
    /// Hands the finished dialogue to HubManager, then shows the recruitment tab again.
    /// </summary>
    public void HandleOnEndDialogue(Dialogue dialogue)
    {
        HubManager.HandleOnEndDialogue(dialogue);
        OpenTab(0);
    }
}
