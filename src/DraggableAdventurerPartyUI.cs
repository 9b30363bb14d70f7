/*
 * Lets a whole adventurer party be dragged onto drop areas coordinated by a shared overview
 * object. Beginning a drag registers this element with the overview, stores its position, lifts it
 * above other canvases and stops it blocking raycasts so drop areas underneath receive the
 * pointer. Ending a drag notifies the overview, restores the element and raises a UI update event.
 * SetParty must run first, since it supplies the overview and event manager the handlers use.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DraggableAdventurerPartyUI : DraggableAdventurerBaseUI
{

    public AdventurerGroupUI AdventurerGroupUI;
    public AdventurerParty AdventurerParty;
    private HubManager HubManager;

    public override void OnBeginDrag(PointerEventData eventData)
    {
        if (!CantBeDragged)
        {
            // play drag sound
            DraggableAdventurersOverview.GlobalSoundManager.PlayDragSound();


            DraggableAdventurersOverview.OnDrag(this);

            // save current pos
            OriginalPosition = transform.position;

            // move element to top
            Canvas.overrideSorting = true;
            Canvas.sortingOrder = 100;

            CanvasGroup.interactable = false;
            CanvasGroup.blocksRaycasts = false;

            if (InfoBox != null)
            {
                InfoBox.SetActive(false);
                // Narrows the element to 48 units over a tenth of a second while the info box is
                // hidden, so only a compact piece follows the cursor.
                LeanTween.value(OriginalWidth, 48, 0.1f).setOnUpdate((float value) =>
                {
                    RectTransform.sizeDelta = new Vector2(value, RectTransform.sizeDelta.y);
                });
            }
        }
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        if (!CantBeDragged)
        {

            DraggableAdventurersOverview.OnEndDrag();
            ResetPosition();
            EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, null);
        }
    }

    public void SetParty(AdventurerParty adventurerParty, HubManager hubManager, DraggableAdventurersOverview draggableAdventurersOverview, PartyOverviewUI partyOverviewUI)
    {
        DraggableAdventurersOverview = draggableAdventurersOverview;
        AdventurerParty = adventurerParty;
        HubManager = hubManager;
        // The event manager is read from the hub manager, so hubManager must not be null here.
        EventManager = HubManager.EventManager;

        AdventurerGroupUI.SetParty(adventurerParty, HubManager.TextManager, partyOverviewUI);
    }


    public override void ResetPosition()
    {
        CanvasGroup.interactable = true;
        CanvasGroup.blocksRaycasts = true;
        transform.position = OriginalPosition;
        Canvas.overrideSorting = false;
        // Clearing both references means the overview no longer treats any adventurer or party as
        // being dragged.
        DraggableAdventurersOverview.CurrentDraggedAdventurerUI = null;
        DraggableAdventurersOverview.CurrentDraggedAdventurerPartyUI = null;

        if (InfoBox != null)
        {
            LeanTween.value(RectTransform.rect.width, OriginalWidth, 0.1f).setOnUpdate((float value) =>
            {
                RectTransform.sizeDelta = new Vector2(value, RectTransform.sizeDelta.y);
            }).setOnComplete(() =>
            {
                // The info box reappears and the overview refreshes only after the width tween
                // back to the original size has finished.
                InfoBox.SetActive(true);
                DraggableAdventurersOverview.UpdateUI();
            });
        }


    }

    public override void AutoAssign()
    {
        if (DraggableAdventurersOverview.DropAdventurerPartyAreaUIs != null)
        {
            DraggableAdventurersOverview.OnDrag(this);
            foreach (DropAdventurerPartyAreaUI dropAdventurerPartyAreaUI in DraggableAdventurersOverview.DropAdventurerPartyAreaUIs)
            {
                // Only the first active area that accepts the party receives it; if none does,
                // nothing is dropped, but the drag state is still cleared below.
                if (dropAdventurerPartyAreaUI.gameObject.activeSelf == true && dropAdventurerPartyAreaUI.IsDroppable())
                {
                    dropAdventurerPartyAreaUI.SimpleDrop();
                    break;
                }
            }

            DraggableAdventurersOverview.CurrentDraggedAdventurerPartyUI = null;
            DraggableAdventurersOverview.OnEndDrag();

        }
    }
}
