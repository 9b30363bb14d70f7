/*
 * Makes an adventurer slot usable with a gamepad. ControllerInit stores the handler and registers
 * with the ControllerSelectable. Selecting shows a highlight and notifies the handler. Pressing an
 * empty slot opens the adventurer list for assignment, west dismisses the occupant, and either
 * north or the right stick opens the occupant's overview, depending on two flags. While Blocked is
 * set, press, west, north and tooltip actions are ignored, but selection still works. SetCharacter
 * puts a character into the slot and reports it through the drop area's handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class ControllerAdventurerAssignArea : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public interface IControllerAdventurerAssignAreaHandler
    {
        public void HandleOnSelect(ControllerAdventurerAssignArea controllerAdventurerAssignArea);
        public void OnDraggableAdventurerOverviewOpenend(ControllerAdventurerAssignArea controllerAdventurerAssignArea);
    }


    public ControllerSelectable ControllerSelectable;

    public GameObject HighlightImage;

    public DropAdventurerAreaUI DropAdventurerAreaUI;

    /// <summary>
    /// When set, the north button opens the occupant's overview.
    /// </summary>
    public bool CharacterInfoOnButtonNorth;

    /// <summary>
    /// When set, the right stick opens the occupant's overview, and HasTooltip can return true.
    /// </summary>
    public bool CharacterInfoOnRightStick;

    private IControllerAdventurerAssignAreaHandler Handler;

    private bool Blocked;

    public void SetBlocked(bool blocked)
    {
        this.Blocked = blocked;
    }

    public bool CanBeSelected()
    {
        return true;
    }

    public void SetCharacter(Character character)
    {

        DropAdventurerAreaUI.SetCharacter(character);
        // Calling the drop area's handler sends a controller assignment down the same path as a
        // drop onto the area.
        DropAdventurerAreaUI.Handler.HandleDrop(DropAdventurerAreaUI, character);
    }


    public void ControllerInit(IControllerAdventurerAssignAreaHandler controllerAdventurerAssignAreaHandler)
    {
        Handler = controllerAdventurerAssignAreaHandler;
        ControllerSelectable.Init(this);
    }

    public bool IsBlocked()
    {
        return Blocked;
    }

    public bool HasTooltip()
    {
        // A tooltip is offered only when the right stick option is on and a visible portrait
        // circle holds a character. Blocked is not checked here, so ShowTooltipController may
        // still do nothing.
        return CharacterInfoOnRightStick && DropAdventurerAreaUI.AdventurerUICircle.Character != null && DropAdventurerAreaUI.AdventurerUICircle.gameObject.activeSelf;
    }

    public void OnButtonNorth()
    {
        if (!Blocked)
        {
            if (CharacterInfoOnButtonNorth && DropAdventurerAreaUI.AdventurerUICircle.Character != null)
            {
                UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
                DropAdventurerAreaUI.AdventurerUICircle.OpenAdventurerOverview();
            }
        }

    }

    public void OnButtonWest()
    {
        if (!Blocked)
        {
            // Only a dismissable slot that holds a character is cleared. The handler then receives
            // HandleOnSelect again, just as after a new selection.
            if (DropAdventurerAreaUI.IsDismissable())
            {
                if (DropAdventurerAreaUI.Character != null)
                {

                    DropAdventurerAreaUI.Dismiss();
                    UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayDropSoundEffect();
                    Handler.HandleOnSelect(this);
                }
            }
        }
    }

    public void OnControllerStateChanged(bool connected)
    {
        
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
        if (!Blocked)
        {
            if (CharacterInfoOnRightStick && DropAdventurerAreaUI.AdventurerUICircle.Character != null)
            {
                UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
                DropAdventurerAreaUI.AdventurerUICircle.OpenAdventurerOverview();
            }
        }
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        HighlightImage.SetActive(true);

        // ControllerInit must have run before the first selection, because Handler is used here
        // without a null check.
        Handler.HandleOnSelect(this);

    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        if (!Blocked)
        {
            // Pressing an occupied slot does nothing. An empty slot with an adventurer list opens
            // assignment for this slot and tells the handler the list is open.
            if (DropAdventurerAreaUI.DraggableAdventurersOverview != null && DropAdventurerAreaUI.Character == null)
            {
                UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
                DropAdventurerAreaUI.DraggableAdventurersOverview.OnAssignCharacter(this);
                Handler.OnDraggableAdventurerOverviewOpenend(this);
               
               

            }
        }
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        // Unselecting only hides the highlight; the handler is not notified.
        HighlightImage.SetActive(false);
    }
}
