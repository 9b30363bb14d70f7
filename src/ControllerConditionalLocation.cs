/*
 * Moves a set of UI objects between two parent transforms depending on whether a controller is
 * connected: under ControllerLocation when connected, under PCLocation otherwise. Init stores the
 * input manager, subscribes to controller input updates and applies the layout at once. The layout
 * therefore matches the current state before any event arrives, and each later event applies it
 * again.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControllerConditionalLocation : MonoBehaviour, IListener
{
    public List<GameObject> UIObjects = new List<GameObject>();
    public Transform PCLocation;
    public Transform ControllerLocation;
    public ControllerInputManager ControllerInputManager;

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if(eventType == Event.EventTypes.UPDATE_CONTROLLERINPUT)
        {
            UpdateUI();
        }
    }

    public void Init(EventManager eventManager, ControllerInputManager controllerInputManager)
    {
        ControllerInputManager = controllerInputManager;
        eventManager.addListener(this, Event.EventTypes.UPDATE_CONTROLLERINPUT);
        UpdateUI();
    }

    public void UpdateUI()
    {
        foreach (UnityEngine.GameObject uIObject in UIObjects)
        {
            if (ControllerInputManager.GetConnectState())
            {
                uIObject.transform.parent = ControllerLocation;
            }
            else
            {
                uIObject.transform.parent = PCLocation;
            }
        }
    }
}
