/*
 * Base for adventurer cards that can be dragged onto slots and also selected by controller.
 * OnBeginDrag lifts the card to sorting order 100, stops it from blocking raycasts so targets
 * underneath get pointer events, narrows its info box and tells Handler. OnDrag follows the mouse.
 * OnEndDrag calls ResetPosition, fires UPDATE_UI, notifies Handler and refreshes draggable
 * statuses. Init must run before any pointer or controller event, since nearly every path uses
 * DraggableAdventurersOverview. A double click or a controller press calls AutoAssign, which does
 * nothing unless a subclass overrides it.
 */
using static ControllerSelectable;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class DraggableAdventurerBaseUI : TooltipHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IControllerSelectableHandler
{
    public GameObject ControllerHighlight;
    protected DraggableAdventurersOverview DraggableAdventurersOverview;
    public ControllerSelectable ControllerSelectable;
    public interface IDraggableAdventurerUIHandler
    {
        public void HandleOnBeginDrag(DraggableAdventurerBaseUI draggableAdventurerBaseUI);
        public void HandleOnEndDrag(DraggableAdventurerBaseUI draggableAdventurerBaseUI);
    }

    public IDraggableAdventurerUIHandler Handler;

    public AdventurerUICircle AdventurerUICircle;

    public RectTransform RectTransform;

    public bool ScreenCoordination;
    protected EventManager EventManager;

    [SerializeField] protected Canvas Canvas;
    public CanvasGroup CanvasGroup;
    /// <summary>
    /// Captured at drag start and restored in ResetPosition.
    /// </summary>
    protected Vector3 OriginalPosition;
    protected int OriginalSortingOrder;

    public GameObject InfoBox;
    public float OriginalWidth;

    /// <summary>
    /// Also blocks hover scaling. While it is set, ShowTooltip displays CantBeDraggedReason.
    /// </summary>
    protected bool CantBeDragged;
    protected string CantBeDraggedReason;

    public GameObject SelectedIcon;

    /// <summary>
    /// Counts down in CustomUpdate. The first click sets it to 0.5 seconds, and a second click
    /// before it reaches zero calls AutoAssign.
    /// </summary>
    private float DoubleClickTimer;

    /// <summary>
    /// Set only when a drag really began, so OnEndDrag ignores drags that were refused.
    /// </summary>
    private bool DragStarted;

    private bool CursorInsideCustom = false;

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        if (!CantBeDragged)
        {
            DraggableAdventurersOverview.GlobalSoundManager.PlayDragSound();
            OriginalPosition = transform.position;
            DragStarted = true;
            Canvas.overrideSorting = true;
            Canvas.sortingOrder = 100;
            CanvasGroup.interactable = false;
            CanvasGroup.blocksRaycasts = false;

            if (InfoBox != null)
            {
                InfoBox.SetActive(false);
                // Narrows the width from OriginalWidth to the rect height, for example 300 down to
                // 100 on a card 100 high, over 0.1 seconds.
                LeanTween.value(OriginalWidth, RectTransform.rect.height, 0.1f).setOnUpdate((float value) =>
               {
                   RectTransform.sizeDelta = new Vector2(value, RectTransform.sizeDelta.y);
               });
            }

            if (Handler != null)
                Handler.HandleOnBeginDrag(this);
        }
    }

    public void SetSelected(bool selected)
    {
        SelectedIcon.SetActive(selected);
    }

    public void SetCanBeDragged(bool canBeDragged, string cantBeDraggedReason)
    {
        this.CantBeDragged = !canBeDragged;
        ShowingTooltip = canBeDragged;
        this.CantBeDraggedReason = cantBeDraggedReason;
    }

    public bool IsDraggable()
    {
        return !CantBeDragged;
    }

    public override void CustomOnPointerEnter()
    {
        // Enlarges only a draggable card while no drag or card creation is in progress.
        // CursorInsideCustom records that the card grew, so exit shrinks only cards that actually
        // grew.
        if (!CantBeDragged && !DraggableAdventurersOverview.IsDragging && !DraggableAdventurersOverview.CreatingAdventurersObjects)
        {
            CursorInsideCustom = true;
            LeanTween.scale(this.gameObject, new Vector3(1.2f, 1.2f, 1.2f), 0.2f).setOnComplete(() =>
            {
                if(DraggableAdventurersOverview != null)
                    DraggableAdventurersOverview.UpdateUI();
            });
        }
    }

    public override void CustomOnPointerExit()
    {
        if(CursorInsideCustom)
        {
            LeanTween.scale(this.gameObject, new Vector3(1f, 1f, 1f), 0.2f).setOnComplete(() =>
            {
                if (DraggableAdventurersOverview != null)
                    DraggableAdventurersOverview.UpdateUI();
            });
            CursorInside = false;
        }
    }

    public virtual void OnDrag(PointerEventData eventData) {
        if (!CantBeDragged)
        {
            // When false, the mouse position is converted to world space through Camera.main. When
            // true, raw screen pixels are used.
            if (!ScreenCoordination)
            {
                RectTransform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            }
            else
            {
                RectTransform.position = Input.mousePosition;
            }

            // z is forced to 0 so the card is not left at the depth of the converted point.
            RectTransform.position = new Vector3(RectTransform.position.x, RectTransform.position.y, 0);
        }
    }

    /// <summary>
    /// Does nothing when no drag began. Handler has no null check here, unlike in OnBeginDrag.
    /// </summary>
    public virtual void OnEndDrag(PointerEventData eventData)
    {
        if (!DragStarted)
            return;
        DragStarted = false;

        ResetPosition();

        UtilityClass.FindEventManager(ref EventManager);
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, null);

        Handler.HandleOnEndDrag(this);

        DraggableAdventurersOverview.UpdateDraggableStatuses();
    }

    public void Init(IDraggableAdventurerUIHandler draggableAdventurerUIHandler, DraggableAdventurersOverview draggableAdventurersOverview)
    {
        Handler = draggableAdventurerUIHandler;
        this.DraggableAdventurersOverview = draggableAdventurersOverview;
    }

    public void SetManagers(EventManager eventManager)
    {
        this.EventManager = eventManager;
    }
    /// <summary>
    /// Clears both dragged references on the overview, so afterwards nothing counts as being
    /// dragged.
    /// </summary>
    public virtual void ResetPosition()
    {
        CanvasGroup.interactable = true;
        CanvasGroup.blocksRaycasts = true;

        transform.position = OriginalPosition;
        Canvas.overrideSorting = false;
        DraggableAdventurersOverview.CurrentDraggedAdventurerUI = null;
        DraggableAdventurersOverview.CurrentDraggedAdventurerPartyUI = null;

        transform.localScale = Vector3.one;

        if (InfoBox != null)
        {
            // This tween is tied to the gameObject, so LeanTween.cancel in ResetInstant can stop
            // it. The info box returns only when the width tween completes.
            LeanTween.value(this.gameObject, RectTransform.rect.width, OriginalWidth, 0.1f).setOnUpdate((float value) =>
              {
                  RectTransform.sizeDelta = new Vector2(value, RectTransform.sizeDelta.y);
              }).setOnComplete(() =>
            {
                InfoBox.SetActive(true);
                DraggableAdventurersOverview.UpdateUI();
            });
        }
    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();
        if(DoubleClickTimer > 0)
        {
            DoubleClickTimer -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Snaps the visual state back without tweens. Unlike ResetPosition, it leaves the position
    /// alone.
    /// </summary>
    public void ResetInstant()
    {
        LeanTween.cancel(this.gameObject);
        CanvasGroup.interactable = true;
        CanvasGroup.blocksRaycasts = true;

        Canvas.overrideSorting = false;
        transform.localScale = Vector3.one;
        RectTransform.sizeDelta = new Vector2(OriginalWidth, RectTransform.sizeDelta.y);
        InfoBox.SetActive(true);
    }

    public override void ShowTooltip()
    {
        if (CantBeDragged)
        {
            ToolTip.ShowSimpleTooltip(CantBeDraggedReason, DraggableAdventurersOverview.TextManager, this);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Ignored for a dummy overview, and for a card already marked selected.
        if(DraggableAdventurersOverview != null && !DraggableAdventurersOverview.Dummy && SelectedIcon != null && !SelectedIcon.activeSelf)
        {
            if(DoubleClickTimer <= 0)
            {
                DoubleClickTimer = 0.5f;
                return;
            }

            AutoAssign();
        }
    }

    public virtual void AutoAssign()
    {
        return;
    }
    #region controller
    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    } 

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlight.SetActive(true);
        DraggableAdventurersOverview.CheckPosition(RectTransform, DraggableAdventurersOverview.DraggableAdventurersGroupTransform);
        // The tooltip is shown only when a can't-drag reason exists. ControllerPosition anchors it
        // to this card.
        if (!string.IsNullOrEmpty(CantBeDraggedReason))
        {
            ToolTip.ControllerPosition = transform;
            ShowTooltip();
        }
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // A controller press assigns at once, with no double press needed.
        AutoAssign();
    }
    public void OnControllerStateChanged(bool connected)
    {
        return;
    }
    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlight.SetActive(false);
    }
    #endregion

    public bool CanBeSelected()
    {
        return true;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        return;
    }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        return;
    }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        return;
    }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        return;
    }

    public void OnButtonNorth()
    {
        return;
    }

    public void OnButtonWest()
    {
        return;
    }

    public bool HasTooltip()
    {
        // For controllers, the "tooltip" opens the full adventurer overview rather than a simple
        // tooltip.
        return AdventurerUICircle != null;
    }

    public void ShowTooltipController()
    {
        if(AdventurerUICircle != null)
        {
            AdventurerUICircle.OpenAdventurerOverview();
        }
    }
}
