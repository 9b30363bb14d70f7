/*
 * Lists the NPCs the player can talk to by filling a fixed pool of option slots, and manages the
 * controller prompts for that list. Init hands this object to the input window and the input
 * listeners. It then fills slots in list order with each NPC whose state requirement the database
 * meets, and hides the slots left over. A left stick press starts controller input, and
 * OnStartInput shows the back prompt in place of the talk prompt. The east button stops input and
 * restores the talk prompt. The empty handlers do nothing and exist only to complete the two
 * handler interfaces.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NPCDialogueBoxGroupUI : MonoBehaviour, ControllerInputWindowInputListeners.IControllerInputWindowListenerHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public List<NPCDialogueOptionUI> NPCDialogueOptionUIs = new List<NPCDialogueOptionUI>();

    public DialogueSystem DialogueSystem;

    public ControllerInputWindow ControllerInputWindow;

    public ControllerPrompt TalkPrompt;

    public ControllerPrompt BackPrompt;

	public ControllerInputWindowInputListeners ControllerInputWindowInputListeners;

    public void Init(List<Location.DialogueNPCStruct> npcs, TextManager textManager, HubManager hubManager, Database database, EventManager eventManager)
    {
        ControllerInputWindow.SetHandler(this);
        ControllerInputWindowInputListeners.Init(this);
        int activeNPCs = 0;
        foreach (Location.DialogueNPCStruct npcStruct in npcs)
        {
            ObjectRequirements.ObjectRequirementStruct objectRequirements = npcStruct.StateRequirement;
            if (objectRequirements.DoesStateFulfillRequirements(database))
            {
                // Qualifying NPCs beyond the slot count are still counted but get no slot.
                // Example: with 3 slots and 4 qualifying NPCs, slots 0 to 2 show the first three,
                // activeNPCs ends at 4 and no slot is hidden. With 2 qualifying NPCs, slots 0 and
                // 1 are shown and slot 2 is hidden below.
                if (activeNPCs < NPCDialogueOptionUIs.Count)
                {
                    NPCDialogueOptionUIs[activeNPCs].SetNPC(npcStruct.NPC, DialogueSystem, textManager, hubManager, database, eventManager);
                    NPCDialogueOptionUIs[activeNPCs].gameObject.SetActive(true);
                }
                activeNPCs++;
            }
           
        }

        // The hiding runs on every Init, so slots shown by an earlier call with more qualifying
        // NPCs are turned off again.
        if (activeNPCs < NPCDialogueOptionUIs.Count)
        {
            for (int i = activeNPCs; i < NPCDialogueOptionUIs.Count; i++)
            {
                NPCDialogueOptionUIs[i].gameObject.SetActive(false);
            }
        }
    }

    public void OnButtonNorth()
    {

    }

    #region Input Listener Handler
    public void OnBackLeftShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
    }

    public void OnBackRightShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
    }

    public void OnMoveRightThumb(Vector2 vector2)
    {
    }
    /// <summary>
    /// This overload, called from the input listeners, starts controller input; the overload taking
    /// a ControllerInputWindow further down does nothing.
    /// </summary>
    public void OnLeftStickPress(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        ControllerInputWindow.StartControllerInput();
    }
    #endregion

    #region ControllerInputWindow.IControllerInputWindowHandler
    public void OnContinueInput()
    {
    }

    public void OnStartInput()
    {
        TalkPrompt.gameObject.SetActive(false);
        BackPrompt.gameObject.SetActive(true);
    }

    public void OnSouthButton()
    {
    }

    public void OnEastButton()
    {
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        ControllerInputWindow.StopControllerInput();
        TalkPrompt.gameObject.SetActive(true);
        BackPrompt.gameObject.SetActive(false);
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
