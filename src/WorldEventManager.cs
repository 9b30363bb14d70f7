/*
 * Shows world events in a popup. StartEvent marks the event triggered against the quest map's
 * database before configuring and showing the popup. The delayed variant runs as a coroutine that
 * waits, starts the event, and then removes the given lock from the quest map.
 */
using System.Collections;
using UnityEngine;

public class WorldEventManager : MonoBehaviour
{
    public EventPopup Popup;

    public void StartEvent(QuestBaseEvent worldEvent, IWorldEventHandler worldEventHandler, TextManager textManager, EventTile eventTile = null)
    {
        worldEvent.OnTriggered(Popup.QuestMapManager.GlobalDatabase);
        Popup.SetEvent(worldEvent, worldEventHandler, textManager, eventTile);
        Popup.gameObject.SetActive(true);
    }

    public IEnumerator StartEventDelayed(QuestBaseEvent worldEvent, IWorldEventHandler worldEventHandler,
                                    TextManager textManager, EventTile eventTile,
                                    float delay, Object lockToRemove)
    {
        yield return new WaitForSeconds(delay);

        StartEvent(worldEvent, worldEventHandler, textManager, eventTile);
        Popup.QuestMapManager.RemoveLock(lockToRemove);
    }
}
