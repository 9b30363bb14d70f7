/*
 * Central event hub. addListener files a listener under its event type and creates the Event for
 * that type on first use, so each type gets one entry. triggerEvent calls every listener of that
 * type with the given payload. Dispatch goes through a coroutine whose body runs up to its first
 * yield inside StartCoroutine, so listeners are called before triggerEvent returns.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class EventManager : MonoBehaviour
{
    public List<Event> Events;

    public void addListener(IListener listener, Event.EventTypes eventType)
    {
        Event eventTryOut = null;

        if (Events != null)
        {
            eventTryOut = Events.FirstOrDefault(eve => eve.EventType == eventType);
        }

        if (eventTryOut != null) {
            eventTryOut.registerListener(listener);
            return;
        }

        eventTryOut = new Event();
        eventTryOut.EventType = eventType;
        eventTryOut.registerListener(listener);
        if (Events == null)
        {
            Events = new List<Event>();
        }
        Events.Add(eventTryOut);
    }

    /// <summary>
    /// Clearing on destroy drops every registration together with the Event objects.
    /// </summary>
    private void OnDestroy()
    {
        if (Events != null)
        {
            Events.Clear();
        }
    }

    public void RemoveListenerCompletely(IListener listener) {
        foreach (Event eve in Events)
        {
            eve.RemoveListener(listener);
        }
    }

    /// <summary>
    /// Stops at the first Event of this type, which is the only one when all Events come from
    /// addListener.
    /// </summary>
    public void RemoveListener(IListener listener, Event.EventTypes eventType)
    {
        foreach (Event eve in Events)
        {
            if (eventType == eve.EventType)
            {
                eve.RemoveListener(listener);
                return;
            }
        }
    }

    /// <summary>
    /// Sends a null payload, so handlers of events raised this way must not expect a list.
    /// </summary>
    public void triggerEvent(Event.EventTypes eventTypes)
    {
        triggerEvent(eventTypes, null);
    }

    public void triggerEvent(Event.EventTypes eventTypes, List<InfoObject> infoObjects)
    {
        StartCoroutine(triggerEventCoroutine(eventTypes, infoObjects));
    }

    public IEnumerator triggerEventCoroutine(Event.EventTypes eventTypes, List<InfoObject> infoObjects)
    {
        Event eventTryOut = Events.FirstOrDefault(eve => eve.EventType == eventTypes);

        if (eventTryOut != null)
        {
            foreach (IListener listener in eventTryOut.Listeners)
            {
                if (listener != null) {
                    listener.handleEvent(infoObjects, eventTypes);
                }
            }
        }
        yield return null;
    }

    public void UpdateUI()
    {
        triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
    }
}
