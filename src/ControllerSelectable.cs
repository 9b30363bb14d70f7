/*
 * Models one controller-navigable UI element. A single handler, set by Init, decides selectability
 * and receives presses, moves and face buttons. Any number of listeners hear selection,
 * right-stick, shoulder and north-button events. OnSelect shows the element's extra objects,
 * notifies the listeners and then the handler, optionally shows the tooltip, and moves the shared
 * controller cursor; UnSelect hides those objects and the tooltip. GetNextSelectable picks the
 * element to move to in a given direction from the choice lists and the single neighbor links.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControllerSelectable : MonoBehaviour
{
    public List<GameObject> ObjectsToShow = new List<GameObject>();
    public List<IControllerSelectableListener> Listeners = new List<IControllerSelectableListener>();
    public ControllerSelectable TopNeighbor;
    public ControllerSelectable RightNeighbor;
    public ControllerSelectable BottomNeighbor;
    public ControllerSelectable LeftNeighbor;

    /// <summary>
    /// These lists are tried before the single neighbor links, in list order, and the first active,
    /// selectable entry wins.
    /// </summary>
    public List<ControllerSelectable> TopNeighborChoices = new List<ControllerSelectable>();
    public List<ControllerSelectable> RightNeighborChoices = new List<ControllerSelectable>();
    public List<ControllerSelectable> BottomNeighborChoices = new List<ControllerSelectable>();
    public List<ControllerSelectable> LeftNeighborChoices = new List<ControllerSelectable>();

    public ControllerInputManager ControllerInputManager;
    /// <summary>
    /// Selection, presses, moves and face buttons call the handler directly. Only CanBeSelected and
    /// OnControllerStateChanged check it for null.
    /// </summary>
    public IControllerSelectableHandler Handler;

    public Transform ControllerCursorPosition;

    public bool ReverseControllerCursor;
    public bool CursorLookingDown;
    public bool NoCategoryInput;
    public bool ShowTooltipOnSelect;
    /// <summary>
    /// Tracks whether this element's tooltip is showing, so that the right stick press can toggle
    /// it; UnSelect resets it.
    /// </summary>
    private bool ShowingTooltip;

    public List<ControllerSelectable> AlternateSelectablesOnDisable = new List<ControllerSelectable>();

    public ControllerSelectable GetAlternateSelectable()
    {
        // Returns the first fallback that is active in the hierarchy and selectable, or null if
        // there is none.
        foreach(ControllerSelectable controllerSelectable in AlternateSelectablesOnDisable)
        {
            if(controllerSelectable.gameObject.activeInHierarchy && controllerSelectable.CanBeSelected())
            {
                return controllerSelectable;
            }
        }
        return null;
    }

    public void Init(IControllerSelectableHandler handler)
    {
        Handler = handler;
    }

    public void SetControllerInputManager(ControllerInputManager controllerInputManager)
    {
        ControllerInputManager = controllerInputManager;
    }

    /// <summary>
    /// showToolTip forces the tooltip for this selection even when ShowTooltipOnSelect is off; in
    /// either case the handler must report that it has a tooltip.
    /// </summary>
    public void OnSelect(bool showToolTip)
    {
        foreach(GameObject gameObject in ObjectsToShow)
        {
            gameObject.SetActive(true);
        }

        foreach (IControllerSelectableListener controllerSelectableListener in Listeners)
        {
            controllerSelectableListener.OnSelect(this);
        }
        Handler.OnSelect(this);
        if (Handler.HasTooltip() && (ShowTooltipOnSelect || showToolTip))
        {
            ShowingTooltip = true;
            Handler.ShowTooltipController();
        }
        // The shared cursor is hidden for elements without a cursor position. The info prompt, if
        // there is one, is shown only when the handler has a tooltip.
        ControllerInputManager.ControllerCursor.SetActive(ControllerCursorPosition != null);
        if(ControllerInputManager.CurrentInfoPrompt != null)
        {
            ControllerInputManager.CurrentInfoPrompt.SetActive(Handler.HasTooltip());
        }
        
        if (ControllerCursorPosition != null)
        {
            // The cursor is parented to the window's cursor canvas when one is set, and otherwise
            // to the target transform itself. SetParent keeps world scale by default, so the local
            // scale is reset to one afterward.
            if (ControllerInputManager.CurrentCanvasForCursor != null)
            {
                ControllerInputManager.ControllerCursor.transform.SetParent(ControllerInputManager.CurrentCanvasForCursor.transform);
            }
            else
            {
                ControllerInputManager.ControllerCursor.transform.SetParent(ControllerCursorPosition.transform);
            }
            ControllerInputManager.ControllerCursor.SetTarget(ControllerCursorPosition, ReverseControllerCursor, CursorLookingDown);
            ControllerInputManager.ControllerCursor.transform.localScale = Vector3.one;
        }
    }

    public void AddListener(IControllerSelectableListener listener)
    {
        Listeners.Add(listener);
    }

    public void OnMoveRightThumb(Vector2 vector2)
    {
        foreach(IControllerSelectableListener listener in Listeners)
        {
            listener.OnMoveRightThumb(vector2);
        }
    }
    
    public void OnPress()
    {
        Handler.OnPress(this);
    }

    public void UnSelect()
    {
        foreach (GameObject gameObject in ObjectsToShow)
        {
            gameObject.SetActive(false);
        }
        foreach (IControllerSelectableListener controllerSelectableListener in Listeners)
        {
            controllerSelectableListener.OnUnselect(this);
        }
        Handler.UnSelect(this);
        ControllerInputManager.ToolTip.HideToolTip();
        ShowingTooltip = false;
    }

    public void OnRightStickPress()
    {
        // Only acts when tooltips are not shown automatically on select; each press shows or hides
        // the tooltip and flips ShowingTooltip.
        if (!ShowTooltipOnSelect)
        {
            if (!ShowingTooltip)
            {
                Handler.ShowTooltipController();
            }
            else
            {
                ControllerInputManager.ToolTip.HideToolTip();
            }
            ShowingTooltip = !ShowingTooltip;
        }
    }

    public bool CanBeSelected()
    {
        // Returns false without a handler, so such elements are skipped by navigation and by the
        // fallbacks.
        return Handler != null && Handler.CanBeSelected();
    }

    public void OnMoveUp(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        Handler.OnMoveUp(context, this);
    }

    public void OnMoveDown(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        Handler.OnMoveDown(context, this);
    }

    public void OnMoveRight(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        Handler.OnMoveRight(context, this);
    }

    public void OnMoveLeft(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        Handler.OnMoveLeft(context, this);
    }

    /// <summary>
    /// The handler hears the north button before the listeners do.
    /// </summary>
    public void OnButtonNorth()
    {
        Handler.OnButtonNorth();
        foreach (IControllerSelectableListener controllerSelectableListener in Listeners)
        {
            controllerSelectableListener.OnButtonNorth(this);
        }
    }

    public void OnButtonWest()
    {
        Handler.OnButtonWest();
    }

    public ControllerSelectable GetNextSelectable(UtilityClass.ControllerDirections direction)
    {
        // This element's choice list for the given direction is checked first. Then the neighbor
        // links are followed from element to element, skipping any element that is inactive or not
        // selectable, until one qualifies or a link is null. For example, if A's right neighbor B
        // is inactive and B's right neighbor C is active and selectable, moving right from A
        // returns C.
        ControllerSelectable otherNeighbor = this;
        ControllerSelectable validNeighbor = null;
        while(otherNeighbor != null && validNeighbor == null)
        {
            switch (direction)
            {
                case UtilityClass.ControllerDirections.BOTTOM:
                    foreach(ControllerSelectable bottomNeighborChoice in BottomNeighborChoices)
                    {
                        if (bottomNeighborChoice.gameObject.activeInHierarchy && bottomNeighborChoice.CanBeSelected())
                        {
                            return bottomNeighborChoice;
                        }
                    }
                    // The link followed belongs to the element reached so far, but the choice list
                    // checked is always this element's own.
                    otherNeighbor = otherNeighbor.BottomNeighbor;
                    break;
                case UtilityClass.ControllerDirections.RIGHT:
                    foreach (ControllerSelectable rightNeighborChoice in RightNeighborChoices)
                    {
                        if (rightNeighborChoice.gameObject.activeInHierarchy && rightNeighborChoice.CanBeSelected())
                        {
                            return rightNeighborChoice;
                        }
                    }
                    otherNeighbor = otherNeighbor.RightNeighbor;
                    break;
                case UtilityClass.ControllerDirections.LEFT:
                    foreach (ControllerSelectable leftNeighborChoice in LeftNeighborChoices)
                    {
                        if (leftNeighborChoice.gameObject.activeInHierarchy && leftNeighborChoice.CanBeSelected())
                        {
                            return leftNeighborChoice;
                        }
                    }
                    otherNeighbor = otherNeighbor.LeftNeighbor;
                    break;
                case UtilityClass.ControllerDirections.UP:
                    foreach (ControllerSelectable topNeighborChoice in TopNeighborChoices)
                    {
                        if (topNeighborChoice.gameObject.activeInHierarchy && topNeighborChoice.CanBeSelected())
                        {
                            return topNeighborChoice;
                        }
                    }
                    otherNeighbor = otherNeighbor.TopNeighbor;
                    break;
                // Any other direction returns null.
                default:
                    otherNeighbor = null;
                    break;
            }
            if(otherNeighbor != null && otherNeighbor.gameObject.activeInHierarchy && otherNeighbor.CanBeSelected())
            {
                validNeighbor = otherNeighbor;
            }
        }
        return validNeighbor;
    }

    public void OnControllerStateChanged(bool connected)
    {
        if(Handler != null)
        {
            Handler.OnControllerStateChanged(connected);
        }
    }

    public void OnFrontLeftShoulder()
    {
        foreach (IControllerSelectableListener controllerSelectableListener in Listeners)
        {
            controllerSelectableListener.OnFrontLeftShoulder(this);
        }
    }

    public void OnFrontRightShoulder()
    {
        foreach (IControllerSelectableListener controllerSelectableListener in Listeners)
        {
            controllerSelectableListener.OnFrontRightShoulder(this);
        }
    }

    /// <summary>
    /// Contract for the single handler set by Init. It decides selectability and whether a tooltip
    /// exists, and it receives the movement callbacks for this element.
    /// </summary>
    public interface IControllerSelectableHandler
    {
        void OnSelect(ControllerSelectable controllerSelectable);
        void OnPress(ControllerSelectable controllerSelectable);
        void OnControllerStateChanged(bool connected);
        void UnSelect(ControllerSelectable controllerSelectable);
        bool CanBeSelected();
        void OnMoveUp(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable);
        void OnMoveDown(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable);
        void OnMoveRight(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable);
        void OnMoveLeft(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable);
        void OnButtonNorth();
        void OnButtonWest();
        bool HasTooltip();
        void ShowTooltipController();
    }

    /// <summary>
    /// Contract for the listeners added with AddListener; they are notified in the order they were
    /// added.
    /// </summary>
    public interface IControllerSelectableListener
    {
        void OnUnselect(ControllerSelectable controllerSelectable);
        void OnSelect(ControllerSelectable controllerSelectable);
        void OnMoveRightThumb(Vector2 vector2);
        void OnFrontLeftShoulder(ControllerSelectable controllerSelectable);
        void OnFrontRightShoulder(ControllerSelectable controllerSelectable);
        void OnButtonNorth(ControllerSelectable controllerSelectable);
    }
}
