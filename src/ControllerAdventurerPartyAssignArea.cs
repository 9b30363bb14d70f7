/*
 * Adapts a party drop slot to controller navigation. Its ControllerSelectable calls in on
 * selection and on press, and it passes these on to DropAdventurerPartyAreaUI and to a handler
 * stored by ControllerInit. Selecting lights HighlightImage and reports the slot to the handler.
 * Pressing, unless blocked, opens the slot's draggable adventurers overview for assignment and
 * then reports that too. ControllerInit must run before any selection or press, because both call
 * Handler.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ControllerAdventurerPartyAssignArea : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject HighlightImage;
    public DropAdventurerPartyAreaUI DropAdventurerPartyAreaUI;
    public bool CharacterInfoOnButtonNorth;

    public interface IControllerAdventurerPartyAssignAreaHandler
    {
        public void HandleOnSelect(ControllerAdventurerPartyAssignArea controllerAdventurerPartyAssignArea);
        public void OnDraggableAdventurerOverviewOpenend(ControllerAdventurerPartyAssignArea controllerAdventurerPartyAssignArea);
    }

    /// <summary>
    /// Set only by ControllerInit; OnSelect and OnPress call it with no null check.
    /// </summary>
    private ControllerAdventurerPartyAssignArea.IControllerAdventurerPartyAssignAreaHandler Handler;
    /// <summary>
    /// While true, OnPress does nothing, but selection and highlighting still work.
    /// </summary>
    private bool Blocked;

    public void SetBlocked(bool blocked)
    {
        Blocked = blocked;
    }

    public bool CanBeSelected()
    {
        return true;
    }

    /// <summary>
    /// Shows the party in the drop area, then calls the drop area's own handler as if the party had
    /// been dropped there, so controller assignment runs the same drop logic.
    /// </summary>
    public void SetParty(AdventurerParty party)
    {
        DropAdventurerPartyAreaUI.SetParty(party);
        DropAdventurerPartyAreaUI.Handler.HandleDrop(DropAdventurerPartyAreaUI, party);
    }

    public void ControllerInit(ControllerAdventurerPartyAssignArea.IControllerAdventurerPartyAssignAreaHandler adventurerPartyAssignAreaHandler)
    {
        Handler = adventurerPartyAssignAreaHandler;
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
        
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        HighlightImage.SetActive(true);
        Handler.HandleOnSelect(this);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // Nothing happens when blocked or when the drop area has no overview; otherwise the click
        // sound plays before the overview is asked to assign a party.
        if(!Blocked && DropAdventurerPartyAreaUI.DraggableAdventurersOverview != null)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            DropAdventurerPartyAreaUI.DraggableAdventurersOverview.OnAssignParty(this);
            Handler.OnDraggableAdventurerOverviewOpenend(this);
        }
    }

    /// <summary>
    /// Only hides the highlight; the handler hears about selection but not about unselection.
    /// </summary>
    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        HighlightImage.SetActive(false);
    }
}
