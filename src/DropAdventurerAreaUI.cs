/*
 * Makes a slot a drop target for single adventurers dragged from a shared
 * DraggableAdventurersOverview. That overview holds the drag state: whether a drag is running,
 * what kind it is, and which adventurer UI is being dragged. Pointer enter and exit move the
 * highlight alpha between 0.75 and 0.5, but only during an adventurer drag over a slot the handler
 * accepts. A drop hands the dragged character to the handler and then ends the drag. The full
 * SetCharacter must run first, because it stores the handler, hub manager and overview that the
 * short SetCharacter and every pointer callback read.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DropAdventurerAreaUI :  DropAdventurerBaseAreaUI, IPointerClickHandler
{
    private float DoubleClickTimer = 0.0f;

    private HubManager HubManager;

    /// <summary>
    /// Nothing happens unless an adventurer UI is being dragged. The drag is ended even when the
    /// handler refuses this slot, so a rejected drop still finishes the drag. OnDropAdventurer runs
    /// only after HandleDrop has received the character.
    /// </summary>
    public override void OnDrop(PointerEventData eventData)
    {
        if (DraggableAdventurersOverview.CurrentDraggedAdventurerUI != null)
        {
            if (Handler.Droppable(this))
            {
                DraggableAdventurersOverview.GlobalSoundManager.PlayDropSoundEffect();
                Handler.HandleDrop(this,DraggableAdventurersOverview.CurrentDraggedAdventurerUI.AdventurerUICircle.Character);

                DraggableAdventurersOverview.OnDropAdventurer();
            }

            // The dragged element is read again after the handler calls. If it is null by then,
            // the overview's own OnEndDrag ends the drag instead of the element's.
            if (DraggableAdventurersOverview.IsDragging)
            {
                if (DraggableAdventurersOverview.CurrentDraggedAdventurerUI != null)
                {
                    DraggableAdventurersOverview.CurrentDraggedAdventurerUI.OnEndDrag(null);
                }
                else
                {
                    DraggableAdventurersOverview.OnEndDrag();
                }
            }
        }

    }

    public bool IsDismissable()
    {
        return Dismissable;
    }

    /// <summary>
    /// Unlike OnDrop, this skips the handler's Droppable check, does not call OnDropAdventurer and
    /// does not end the drag. Callers that need the acceptance check can use IsDroppable first.
    /// </summary>
    public override void SimpleDrop()
    {
        if (DraggableAdventurersOverview.CurrentDraggedAdventurerUI != null)
        {
            DraggableAdventurersOverview.GlobalSoundManager.PlayDropSoundEffect();
            Handler.HandleDrop(this, DraggableAdventurersOverview.CurrentDraggedAdventurerUI.AdventurerUICircle.Character);

        }
    }

    public bool IsDroppable()
    {
        return Handler.Droppable(this);

    }

    /// <summary>
    /// Hovering an accepted slot during an adventurer drag raises the alpha from the 0.5 target
    /// level to 0.75. It also cancels any LeanTween running on the dragged adventurer's object and
    /// plays the hover sound.
    /// </summary>
    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (DraggableAdventurersOverview.IsDragging)
        {
            if (Handler.Droppable(this))
            {
                if (DraggableAdventurersOverview.CurrentDragState == DraggableAdventurersOverview.DragStates.ADVENTURER)
                {
                    HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.75f);
                    LeanTween.cancel(DraggableAdventurersOverview.CurrentDraggedAdventurerUI.gameObject);

                    DraggableAdventurersOverview.GlobalSoundManager.PlayHoverOverSound();
                }
            }
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        if (DraggableAdventurersOverview.IsDragging)
        {
            if (Handler.Droppable(this))
            {
                if (DraggableAdventurersOverview.CurrentDragState == DraggableAdventurersOverview.DragStates.ADVENTURER)
                {
                    // Returns the slot to 0.5, the level Highlight uses for a valid target, not to
                    // 0, so the slot stays marked while the drag goes on.
                    HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.5f);
                }
            }
        }
    }

    /// <summary>
    /// The cost label appears only for an empty slot. For example, GoldCost true, goldCost 50 and a
    /// null character show "50"; with a character present the label is hidden.
    /// </summary>
    public void SetCharacter(Character character, IDropAdventurerAreaUIHandler dropAdventurerAreaUIHandler, HubManager hubManager, DraggableAdventurersOverview draggableAdventurersOverview, bool GoldCost = false, int goldCost = 0, bool dismissable = false)
    {
        Handler = dropAdventurerAreaUIHandler;
        HubManager = hubManager;
        DraggableAdventurersOverview = draggableAdventurersOverview;
        Character = character;
        this.Dismissable = dismissable;
        // Hidden first, so the button only comes back below when a character is present and the
        // slot is dismissable.
        DismissableButton.SetActive(false);

        if (GoldCost == true && Character == null)
        {
            CostText.text = "" + goldCost;
            CostLabel.SetActive(true);

        }
        else
        {
            CostLabel.SetActive(false);
        }

        if (Character != null)
        {
            AdventurerUICircle.SetCharacter(character, hubManager.TextManager,hubManager,draggableAdventurersOverview.AdventurerOverviewUI);
            AdventurerUICircle.gameObject.SetActive(true);
            if (Dismissable == true)
            {
                // With a controller window present, the dismiss button is shown only while its
                // controller reports not connected.
                if(this.DraggableAdventurersOverview.AdventurerControllerInputWindow == null || this.DraggableAdventurersOverview.AdventurerControllerInputWindow.ControllerInputManager.GetConnectState() == false)
                    DismissableButton.SetActive(true);
            }

        }
        else
        {
            AdventurerUICircle.gameObject.SetActive(false);

        }
        // Clears the highlight to alpha 0 and shows the default portrait again.
        UnHighlight();

    }


    /// <summary>
    /// Short update that relies on HubManager and DraggableAdventurersOverview from the full
    /// SetCharacter. It leaves the cost label untouched and skips the controller-connection check.
    /// </summary>
    public void SetCharacter(Character character)
    {
        Character=character;

        if (Character != null)
        {
            AdventurerUICircle.SetCharacter(character, HubManager.TextManager, HubManager, DraggableAdventurersOverview.AdventurerOverviewUI);
            AdventurerUICircle.gameObject.SetActive(true);
            if (Dismissable == true)
                DismissableButton.SetActive(true);
        }
        else
        {
            AdventurerUICircle.gameObject.SetActive(false);

        }
        UnHighlight();

    }

    /// <summary>
    /// The base call notifies the handler first, and only then is the overview told which slot was
    /// dismissed.
    /// </summary>
    public override void Dismiss()
    {
        base.Dismiss();
        DraggableAdventurersOverview.OnDismissAdventurer(this);
    }

    /// <summary>
    /// Counts the timer down by frame time while it is positive. It can end slightly below zero,
    /// and the check treats any such value as expired.
    /// </summary>
    private void Update()
    {
        if (DoubleClickTimer > 0.0f)
        {
            DoubleClickTimer -= Time.deltaTime;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {

    }
}
