/*
 * Base for hub locations that the player enters and leaves through a fade to black. OnEnter fades
 * to black over 0.3 seconds, sets up the dialogue NPCs and the main NPC, runs the subclass's
 * CustomOnPress and activates the location, then fades back. ExitLocation does the reverse and
 * afterwards refreshes story points, objectives, event dialogues, hints and the event UI. Enabling
 * and disabling the object adds and removes the hub's UI and game menu locks. Subclasses supply
 * OnNewGameSkip, CustomInit and CustomOnPress, and may override CanEscape, CustomOnDisable and
 * ExitLocation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class Location : MonoBehaviour
{
    protected HubManager HubManager;

    public NPC MainNPC;
    /// <summary>
    /// Extra NPCs, each paired with a state requirement, handed to the dialogue box group on entry.
    /// </summary>
    public List<DialogueNPCStruct> DialogueNPCs;
    [System.Serializable]
    public struct DialogueNPCStruct
    {
        public NPC NPC;
        public ObjectRequirements.ObjectRequirementStruct StateRequirement;
    }

    public LocationNPC LocationNPC;
    public GlobalSoundManager GlobalSoundManager;
    public TextManager TextManager;
    public EventManager EventManager;
    public NPCDialogueBoxGroupUI NPCDialogueBoxGroupUI;
    public Image LocationFade;
    public GameObject CursorBlocker;
    /// <summary>
    /// Set on enable and cleared by the first Escape exit, so repeated Escape presses during the
    /// fade do not start a second exit. Re-enabling the location resets it.
    /// </summary>
    private bool Exitable;
    public abstract void OnNewGameSkip();
    public abstract void CustomInit();
    public abstract void CustomOnPress();

    /// <summary>
    /// Stores the shared services first, then calls CustomInit so that subclasses can use them.
    /// </summary>
    public void Init(GlobalSoundManager globalSoundManager, TextManager textManager, EventManager eventManager, HubManager hubManager, Database database)
    {
        HubManager = hubManager;
        TextManager = textManager;
        GlobalSoundManager = globalSoundManager;
        EventManager = eventManager;
        CustomInit();
    }

    private void OnEnable()
    {
        Exitable = true;
        HubManager.AddUILock(gameObject);
        HubManager.GameMenu.AddGameMenuLocks(gameObject);
    }

    public void OnEnter()
    {
        HubManager.DraggableAdventurersOverview.MoveOut();
        LocationFade.color = new Color(0, 0, 0, 0);
        LocationFade.gameObject.SetActive(true);
        // Input is blocked while fading. With a controller connected this is an input lock;
        // otherwise the cursor is hidden and the blocker object is shown.
        if (HubManager.GlobalSceneManager.ControllerInputManager.GetConnectState())
        {
            HubManager.GlobalSceneManager.ControllerInputManager.AddLock(gameObject);
        }
        else
        {
            Cursor.visible = false;
            CursorBlocker.SetActive(true);
        }


        GlobalSoundManager.PlayShopSound();
        LeanTween.value(0, 1, 0.3f).setOnUpdate((float value) =>
        {
            LocationFade.color = new Color(0, 0, 0, value);
        }).
        setOnComplete(() =>
        {
            // Everything in this callback runs at full black, so the NPC and location content
            // appear unseen.
            NPCDialogueBoxGroupUI.Init(DialogueNPCs, TextManager, HubManager, HubManager.Database, EventManager);
            HubManager.LocationOpen = true;
            if (LocationNPC != null)
            {
                LocationNPC.SetNPC(MainNPC, TextManager);
                LocationNPC.SpeakLocationLine();
            }

            CustomOnPress();
            // Activating here triggers OnEnable, which takes the UI locks and marks the location
            // exitable.
            gameObject.SetActive(true);
            LeanTween.value(1, 0, 0.3f).setOnUpdate((float value) =>
            {
                LocationFade.color = new Color(0, 0, 0, value);
            }).
            setOnComplete(() =>
            {
                if (HubManager.GlobalSceneManager.ControllerInputManager.GetConnectState())
                {
                    HubManager.GlobalSceneManager.ControllerInputManager.RemoveLock(gameObject);
                }
                else
                {
                    Cursor.visible = true;
                    CursorBlocker.SetActive(false);
                }
                LocationFade.gameObject.SetActive(false);
            });
        });
    }

    private void OnDisable()
    {
        // Runs when ExitLocation deactivates the object at full black. Subclasses clean up in
        // CustomOnDisable.
        HubManager.RemoveAllLocks();
        HubManager.GameMenu.RemoveGameMnuLock(gameObject);
        CustomOnDisable();
    }

    public virtual void CustomOnDisable()
    {

    }

    private void Update()
    {
        // Escape exits only when no adventurer overview, message box or dialogue is open and the
        // subclass allows it through CanEscape.
        if (Exitable && Input.GetKeyUp(KeyCode.Escape) && !HubManager.AdventurerOverviewUI.gameObject.activeSelf && !HubManager.MessageBox.gameObject.activeInHierarchy && !HubManager.DialogueSystem.gameObject.activeInHierarchy && CanEscape())
        {
            Exitable = false;
            HubManager.GlobalSoundManager.PlayButtonClickedSound();
            ExitLocation();
        }
    }

    public virtual bool CanEscape()
    {
        return true;
    }

    public void ControllerExitLocation()
    {
        // The controller exit bypasses the Escape conditions and the Exitable flag.
        HubManager.GlobalSoundManager.PlayButtonClickedSound();
        ExitLocation();
    }
    public virtual void ExitLocation()
    {
        LocationFade.color = new Color(0, 0, 0, 0);
        LocationFade.gameObject.SetActive(true);
        if (HubManager.GlobalSceneManager.ControllerInputManager.GetConnectState())
        {
            HubManager.GlobalSceneManager.ControllerInputManager.AddLock(gameObject);
        }
        else
        {
            Cursor.visible = false;
            CursorBlocker.gameObject.SetActive(true);
        }
        LeanTween.value(0, 1, 0.3f).setOnUpdate((float value) =>
        {
            LocationFade.color = new Color(0, 0, 0, value);
        }).
        setOnComplete(() =>
        {
            // Deactivating at full black fires OnDisable, which releases the locks before the fade
            // back.
            gameObject.SetActive(false);
            LeanTween.value(1, 0, 0.3f).setOnUpdate((float value) =>
            {
                LocationFade.color = new Color(0, 0, 0, value);
            }).
            setOnComplete(() =>
            {
                LocationFade.gameObject.SetActive(false);
                HubManager.LocationOpen = false;
                // Once the screen is clear again, hub state the visit may have changed is
                // rechecked before input is unblocked.
                HubManager.Database.StoryManager.CheckIfStoryPointsReached();
                HubManager.Database.CheckObjectives();
                HubManager.UpdateObjectives();
                HubManager.UpdateEventDialogues();
                HubManager.HintsUI.CheckHints();
                EventManager.UpdateUI();
                if (HubManager.GlobalSceneManager.ControllerInputManager.GetConnectState())
                {
                    HubManager.GlobalSceneManager.ControllerInputManager.RemoveLock(gameObject);
                }
                else
                {
                    Cursor.visible = true;
                    CursorBlocker.gameObject.SetActive(false);
                }
            });
        });
    }
}
