/*
 * Lets an adventurer circle on the adventurers overview be dragged with the mouse or picked up
 * with a controller. A mouse drag notifies HubAdventurersOverviewUI at the beginning and end,
 * moves the circle to the pointer's world position in between, and overrides canvas sorting for
 * the duration of the drag. On a controller, pressing plays a click sound and hands this object to
 * the overview's controller drag, while the tooltip action opens the adventurer's overview.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class OverviewDraggableAdventurerUICircle : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, ControllerSelectable.IControllerSelectableHandler
{
    public Canvas Canvas;
    public AdventurerUICircle AdventurerUICircle;
    public HubAdventurersOverviewUI HubAdventurersOverviewUI;
    public ControllerSelectable ControllerSelectable;

    public bool CanBeSelected()
    {
        return true;
    }

    public bool HasTooltip()
    {
        return true;
    }

    /// <summary>
    /// This must be called to register the handler before controller input can reach it.
    /// </summary>
    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        HubAdventurersOverviewUI.OnDrag(AdventurerUICircle);
        // Gives the canvas its own sort order while the circle is dragged, and OnEndDrag switches
        // this back off.
        Canvas.overrideSorting = true;
    }

    public void OnButtonNorth()
    {
        
    }

    public void OnButtonWest()
    {
        
    }

    public void OnControllerStateChanged(bool connected)
    {
        
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Converts the mouse position to world space through the main camera and sets z to 0, so
        // only x and y follow the pointer.
        Vector3 mouseScreenToWorld = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        this.transform.position = new Vector3(mouseScreenToWorld.x, mouseScreenToWorld.y, 0);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Canvas.overrideSorting = false;
        HubAdventurersOverviewUI.OnEndDrag();
    }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        
    }

    public void ShowTooltipController()
    {
        HubAdventurersOverviewUI.HubManager.GlobalSoundManager.PlayButtonClickedSound();
        AdventurerUICircle.OpenAdventurerOverview();
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        HubAdventurersOverviewUI.HubManager.GlobalSoundManager.PlayButtonClickedSound();
        HubAdventurersOverviewUI.OnStartControllerDrag(this);
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        
    }
}
