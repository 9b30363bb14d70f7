using System.Collections.Generic;

/// <summary>
/// Receives the event types it registered for with EventManager.addListener.
/// </summary>
public interface IListener
{
    void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType);
}
