/*
 * Makes a slot a drop target for whole adventurer parties. It works like the single-adventurer
 * slot but acts only when DraggableAdventurersOverview's drag state is PARTY. Acceptance and the
 * drop itself go to an IDropAdventurerPartyAreaUIHandler, and the dragged party is read from the
 * overview's current dragged party UI. The full SetParty stores the handler, hub manager and
 * overview that the short SetParty and the pointer callbacks use later. A right click on a filled,
 * dismissable slot clears the party and reports the dismissal to the handler.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DropAdventurerPartyAreaUI : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public AdventurerGroupUI AdventurerGroupUI;
    public AdventurerParty AdventurerParty;
    public IDropAdventurerPartyAreaUIHandler Handler;
    public DraggableAdventurersOverview DraggableAdventurersOverview;
    public Image HighlightImage;
    private bool Dismissable;
    public GameObject CostLabel;
    public GameObject DismissableButton;
    public TextMeshProUGUI CostText;

    private HubManager HubManager;

    /// <summary>
    /// Only a party drag is handled here. The drag is ended after the handler step whether or not
    /// the slot accepted it: through the dragged party UI when one is present, otherwise through
    /// the overview.
    /// </summary>
    public void OnDrop(PointerEventData eventData)
    {
       

        if (DraggableAdventurersOverview.CurrentDragState == DraggableAdventurersOverview.DragStates.PARTY)
        {
            if (Handler.Droppable(this))
            {
                DraggableAdventurersOverview.GlobalSoundManager.PlayDropSoundEffect();
                Handler.HandleDrop(this, DraggableAdventurersOverview.CurrentDraggedAdventurerPartyUI.AdventurerParty);
            }

            if (DraggableAdventurersOverview.IsDragging)
            {
                if (DraggableAdventurersOverview.CurrentDraggedAdventurerPartyUI != null)
                {
                    DraggableAdventurersOverview.CurrentDraggedAdventurerPartyUI.OnEndDrag(null);
                }
                else
                {
                    DraggableAdventurersOverview.OnEndDrag();
                }
            }
        }

        
    }

    public bool IsDroppable()
    {
        return Handler.Droppable(this);
    }

    /// <summary>
    /// Drops the dragged party without asking Droppable and without ending the drag. IsDroppable is
    /// available for callers that want the check.
    /// </summary>
    public void SimpleDrop()
    {
        if (DraggableAdventurersOverview.CurrentDraggedAdventurerPartyUI != null)
        {
            DraggableAdventurersOverview.GlobalSoundManager.PlayDropSoundEffect();
            Handler.HandleDrop(this, DraggableAdventurersOverview.CurrentDraggedAdventurerPartyUI.AdventurerParty);
        }
    }

    /// <summary>
    /// During a party drag over an accepted slot, this raises the highlight alpha to 0.75 and plays
    /// the hover sound. Exit lowers it back to 0.5.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (DraggableAdventurersOverview.IsDragging)
        {
            if (Handler.Droppable(this))
            {
                if (DraggableAdventurersOverview.CurrentDragState == DraggableAdventurersOverview.DragStates.PARTY)
                {
                    HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.75f);

                    DraggableAdventurersOverview.GlobalSoundManager.PlayHoverOverSound();
                }
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (DraggableAdventurersOverview.IsDragging)
        {
            if (Handler.Droppable(this))
            {
                if (DraggableAdventurersOverview.CurrentDragState == DraggableAdventurersOverview.DragStates.PARTY)
                {
                    HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.5f);
                }
            }
        }
    }

    /// <summary>
    /// The cost text shows only while the slot has no party. For example, GoldCost true and
    /// goldCost 100 on an empty slot display "100".
    /// </summary>
    public void SetParty(AdventurerParty party, IDropAdventurerPartyAreaUIHandler dropAdventurerPartyAreaUIHandler, HubManager hubManager, DraggableAdventurersOverview draggableAdventurersOverview, bool GoldCost = false, int goldCost = 0, bool dismissable = false)
    {
        Handler = dropAdventurerPartyAreaUIHandler;
        HubManager = hubManager;
        this.DraggableAdventurersOverview = draggableAdventurersOverview;
        AdventurerParty = party;
        Dismissable = dismissable;
        // Hidden first, so it reappears only for a filled, dismissable slot.
        DismissableButton.SetActive(false);


        if (GoldCost == true && AdventurerParty == null)
        {
            CostText.text = "" + goldCost;
            CostLabel.SetActive(true);

        }
        else
        {
            CostLabel.SetActive(false);
        }


        if (AdventurerParty != null)
        {
            AdventurerGroupUI.SetParty(AdventurerParty, hubManager.TextManager,null);
            AdventurerGroupUI.gameObject.SetActive(true);
            if(Dismissable == true)
                DismissableButton.SetActive(true);
        }
        else
        {
            AdventurerGroupUI.gameObject.SetActive(false);

        }
        // Resets the alpha to 0. Unlike the adventurer slot, there is no default portrait to
        // toggle.
        UnHighlight();

    }

    /// <summary>
    /// Short update that uses the HubManager stored by the full SetParty. It hides the dismiss
    /// button when the slot empties and leaves the cost label and highlight as they were.
    /// </summary>
    public void SetParty(AdventurerParty party)
    {
        AdventurerParty = party;

        if (AdventurerParty != null)
        {
            AdventurerGroupUI.SetParty(AdventurerParty, HubManager.TextManager,null);
            AdventurerGroupUI.gameObject.SetActive(true);
            if (Dismissable == true)
                DismissableButton.SetActive(true);

        }
        else
        {
            AdventurerGroupUI.gameObject.SetActive(false);
            DismissableButton.SetActive(false);

        }

    }

    /// <summary>
    /// Marks an accepted slot at alpha 0.5, the same level that exit restores during a drag.
    /// </summary>
    public void Highlight()
    {
        if (Handler.Droppable(this))
        {
            HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.5f);
        }
    }

    public void UnHighlight()
    {
        HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.0f);
    }

    public void Dismiss()
    {
        Handler.OnDismiss(this);
    }

    /// <summary>
    /// Acts only on a right click over a filled, dismissable slot. The party is cleared before
    /// OnDismiss, so the slot's AdventurerParty is already null while the handler runs. Dismiss, by
    /// contrast, leaves the field set.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (AdventurerParty != null)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                if (Dismissable == true)
                {
                    AdventurerParty = null;
                    Handler.OnDismiss(this);

                }
            }
        }


    }


}
