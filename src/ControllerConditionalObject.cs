/*
 * Shows or hides four lists of objects according to the input state. Controller objects show when
 * a controller is connected and keyboard objects when none is. Deckless objects show off a Steam
 * Deck and deck-only objects show on one. Init subscribes to controller input updates and runs the
 * update once at once, and each later event repeats it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControllerConditionalObject : MonoBehaviour, IListener
{
    private ControllerInputManager ControllerInputManager;
    public List<GameObject> ControllerSupportObjects = new List<GameObject>();
    public List<GameObject> KeyboardSupportObjects = new List<GameObject>();
    public List<GameObject> DecklessSupportObjects = new List<GameObject>();
    public List<GameObject> DeckOnlyObjects = new List<GameObject>();

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_CONTROLLERINPUT)
        {
            UpdateObjects();
        }
    }

    public void Init(ControllerInputManager controllerInputManager, EventManager eventManager)
    {
        ControllerInputManager = controllerInputManager;
        eventManager.addListener(this, Event.EventTypes.UPDATE_CONTROLLERINPUT);
        UpdateObjects();
    }

    /// <summary>
    /// The lists are applied in order, so an object placed in two lists ends with the state set by
    /// the later one. For example, an object in both ControllerSupportObjects and DeckOnlyObjects
    /// is active on a Steam Deck even when no controller is connected.
    /// </summary>
    private void UpdateObjects()
    {
        foreach (UnityEngine.GameObject controllerObject in ControllerSupportObjects)
        {
            controllerObject.SetActive(ControllerInputManager.GetConnectState());
        }
        foreach (UnityEngine.GameObject keyboardObject in KeyboardSupportObjects)
        {
            keyboardObject.SetActive(!ControllerInputManager.GetConnectState());
        }
        bool steamDeck = ControllerInputManager.IsRunningOnSteamDeck();
        foreach (UnityEngine.GameObject decklessObject in DecklessSupportObjects)
        {
            decklessObject.SetActive(!steamDeck);
        }
        foreach(UnityEngine.GameObject deckObject in DeckOnlyObjects)
        {
            deckObject.SetActive(steamDeck);
        }
    }
}
