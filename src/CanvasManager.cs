/*
 * Hides the battle parent panel and end-turn button on ZOOM_IN_SLOW_TIME and shows them again on
 * RESET_CAMERA. It ignores any other event type it receives. Only CanvasGroup alpha changes, so
 * interactability and raycast blocking are left alone.
 */
using System.Collections.Generic;
using UnityEngine;

public class CanvasManager : MonoBehaviour, IListener
{
    public CanvasGroup CanvasGroupParentPanel;

    public CanvasGroup CanvasGroupEndTurnButton;
    
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        switch (eventType){
            case Event.EventTypes.RESET_CAMERA:
                CanvasGroupParentPanel.alpha = 1;
                CanvasGroupEndTurnButton.alpha = 1;
                break;
             case Event.EventTypes.ZOOM_IN_SLOW_TIME:
                CanvasGroupParentPanel.alpha = 0;
                CanvasGroupEndTurnButton.alpha = 0;
                break;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
