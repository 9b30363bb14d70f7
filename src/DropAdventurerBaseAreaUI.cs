/*
 * Shared base for slots that receive a dragged adventurer. It holds the slot's widgets and leaves
 * every decision to an IDropAdventurerAreaUIHandler, which reports whether the slot accepts a
 * drop, whether a drag is running and which character is dragged. The highlight alpha has three
 * levels: 0 when idle, 0.5 when marked as a valid target and 0.75 while hovered during a drag.
 * DropAdventurerAreaUI overrides the drop and pointer methods to read drag state from
 * DraggableAdventurersOverview instead of the handler.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DropAdventurerBaseAreaUI : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    public AdventurerUICircle AdventurerUICircle;
    public Character Character;
    public IDropAdventurerAreaUIHandler Handler;
    public Image HighlightImage;
    public Image DefaultPortrait;
    protected bool Dismissable;
    public DraggableAdventurersOverview DraggableAdventurersOverview;
    public GameObject CostLabel;
    public GameObject DismissableButton;
    public TextMeshProUGUI CostText;

    /// <summary>
    /// Both the handler's acceptance and its drag flag must hold. The dropped character comes from
    /// the handler, not from the overview.
    /// </summary>
    public virtual void OnDrop(PointerEventData eventData)
    {
        if (Handler.Droppable(this))
        {
            if (Handler.IsDragging())
            {
                // DraggableAdventurersOverview must be assigned even on this path, because the
                // drop sound comes from its sound manager.
                DraggableAdventurersOverview.GlobalSoundManager.PlayDropSoundEffect();
                Handler.HandleDrop(this, Handler.GetDraggedCharacter());
            }
        }
    }

    /// <summary>
    /// Does nothing here; only the override in DropAdventurerAreaUI performs a drop.
    /// </summary>
    public virtual void SimpleDrop()
    {
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (Handler.Droppable(this))
        {
            if (Handler.IsDragging())
            {
                HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.75f);

            }
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (Handler.Droppable(this))
        {
            if (Handler.IsDragging())
            {
                HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.5f);

            }
        }
    }

    public void SpeakLine(string Text)
    {
        if (Character != null)
        {
            AdventurerUICircle.SpeakLine(Text);
        }
    }

    /// <summary>
    /// Setup without a hub manager or overview, so the circle receives null for both. In the empty
    /// case the circle's Character is also cleared, so it holds no reference to a previous
    /// character.
    /// </summary>
    public void SetCharacter(Character character, IDropAdventurerAreaUIHandler dropAdventurerAreaUIHandler, bool GoldCost, int goldCost, bool dismissable,TextManager textManager)
    {
        Handler = dropAdventurerAreaUIHandler;

        Character = character;
        Dismissable = dismissable;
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
            AdventurerUICircle.SetCharacter(character, textManager, null,null);
            AdventurerUICircle.gameObject.SetActive(true);
            if(this.Dismissable == true)
                DismissableButton.SetActive(true);

        }
        else
        {
            AdventurerUICircle.Character = null;
            AdventurerUICircle.gameObject.SetActive(false);

        }
        UnHighlight();
    }

    /// <summary>
    /// Marks the slot as a valid target at alpha 0.5 and hides the default portrait, but only if
    /// the handler accepts it. UnHighlight undoes both changes.
    /// </summary>
    public void Highlight()
    {
        if (Handler.Droppable(this))
        {
            HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.5f);
            DefaultPortrait.gameObject.SetActive(false);
        }
    }

    public void UnHighlight()
    {
        HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.0f);
        DefaultPortrait.gameObject.SetActive(true);
    }

    /// <summary>
    /// Virtual, so overrides can add work after the handler has been notified.
    /// </summary>
    public virtual void Dismiss()
    {
        Handler.OnDismiss(this);
    }
}
