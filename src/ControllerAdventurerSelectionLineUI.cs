/*
 * Makes one adventurer row in a selection window usable by controller. The ControllerSelectable
 * callbacks forward to parameterless OnSelect, OnPress and UnSelect, which toggle HighlightObject
 * or report the row to ControllerSelectAdventurerWindow. The west button opens the adventurer
 * overview through the row's AdventurerUICircle. ControllerInit must be called so that the
 * ControllerSelectable sends its events here.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ControllerAdventurerSelectionLineUI : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public AdventurerUICircle AdventurerUICircle;
    public ControllerSelectAdventurerWindow ControllerSelectAdventurerWindow;
    public GameObject HighlightObject;

    /// <summary>
    /// Fills the circle from the character, taking the text manager and the overview UI from the
    /// same HubManager.
    /// </summary>
    public void SetCharacter(Character character, HubManager hubManager)
    {
        AdventurerUICircle.SetCharacter(character, hubManager.TextManager, hubManager, hubManager.AdventurerOverviewUI);
    }

    public bool CanBeSelected()
    {
        return true;
    }

    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }

    public bool HasTooltip()
    {
        return false;
    }

    public void OnButtonNorth()
    {
        
    }

    public void OnButtonWest()
    {
        AdventurerUICircle.OpenAdventurerOverview();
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

    public void OnPress()
    {
        // Passes the row itself, not a character, to the window as the chosen entry.
        ControllerSelectAdventurerWindow.OnSelectAdventurer(this);
    }

    public void OnSelect()
    {
        HighlightObject.SetActive(true);
    }

    public void ShowTooltipController()
    {
        
    }

    public void UnSelect()
    {
        HighlightObject.SetActive(false);
    }

    /// <summary>
    /// These overloads exist for the ControllerSelectable interface and only forward, so the
    /// parameterless versions give the same result when called directly.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        OnSelect();
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        OnPress();
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        UnSelect();
    }
}
