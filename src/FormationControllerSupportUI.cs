/*
 * Lets a gamepad move adventurers between formation slots with two presses instead of a mouse
 * drag. The first press on a slot with a visible adventurer asks the shared handler to enter drag
 * mode and marks this slot as selected. A press on any slot while in drag mode passes a character
 * to that slot's drop handler and then leaves drag mode. That character comes from the slot the
 * handler reports as current. The handler keeps the drag state and the current slot for every slot
 * that shares it. Init must be called with a handler before any input arrives.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class FormationControllerSupportUI : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject SelectedImage;
    public GameObject ControllerHighlightImage;
    public DropAdventurerAreaUI DropAdventurerAreaUI;
    public DraggableAdventurerUI DraggableAdventurerUI;
    /// <summary>
    /// Assigned only in Init; OnSelect, OnPress and OnControllerStateChanged use it without a null
    /// check.
    /// </summary>
    private IFormationControllerSupportUIHandler Handler;

    public interface IFormationControllerSupportUIHandler
    {
        void OnSelect(FormationControllerSupportUI formationControllerSupportUI);

        bool IsOnDragMode();

        void SetDragMode(bool mode);

        FormationControllerSupportUI GetCurrentFormationControllerSupportUI();

        void OnStartDragMode(FormationControllerSupportUI formationControllerSupportUI);
    }

    public void Init(IFormationControllerSupportUIHandler formationControllerSupportUIHandler)
    {
        ControllerSelectable.Init(this);
        Handler = formationControllerSupportUIHandler;
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
        Handler.OnSelect(this);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        if (Handler.IsOnDragMode())
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayDropSoundEffect();
            // The character is read from the slot the handler reports as current, which need not
            // be this slot.
            DropAdventurerAreaUI.Handler.HandleDrop(DropAdventurerAreaUI, Handler.GetCurrentFormationControllerSupportUI().DraggableAdventurerUI.AdventurerUICircle.Character);
            Handler.SetDragMode(false);
        }
        else if (DraggableAdventurerUI.AdventurerUICircle.gameObject.activeSelf)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayDragSound();
            Handler.OnStartDragMode(this);
            SelectedImage.SetActive(true);
        }
    }

    public void OnControllerStateChanged(bool connected)
    {
        // On disconnect, drag mode ends and both highlights are cleared, so no half-finished move
        // stays visible.
        if (!connected)
        {
            Handler.SetDragMode(false);
            ControllerHighlightImage.SetActive(false);
            SelectedImage.SetActive(false);
        }
    }

    /// <summary>
    /// This clears only the selected marker; the overload below clears only the controller
    /// highlight.
    /// </summary>
    public void UnSelect()
    {
        SelectedImage.SetActive(false);
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }

    public bool CanBeSelected()
    {
        return true;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnButtonNorth()
    {
    }

    public void OnButtonWest()
    {
    }

    public bool HasTooltip()
    {
        return false;
    }

    public void ShowTooltipController()
    {
    }
}
