/*
 * Listens to a hub button's ControllerSelectable. When the gamepad lands on a button that is not
 * interactable, it shows the button's tooltip anchored at this transform. All other listener
 * events are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public class HubMainButtonControllerSupport : MonoBehaviour, ControllerSelectable.IControllerSelectableListener
{
    public ControllerSelectable ControllerSelectable;
    public GeneralButtonUI GeneralButtonUI;
    public SimpleTooltipUI SimpleTooltipUI;

    private void Awake()
    {
        // Registered in Awake, so ControllerSelectable must already be assigned in the scene.
        ControllerSelectable.AddListener(this);
    }

    public void OnButtonNorth(ControllerSelectable controllerSelectable)
    {
    }

    public void OnFrontLeftShoulder(ControllerSelectable controllerSelectable)
    {
    }

    public void OnFrontRightShoulder(ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveRightThumb(Vector2 vector2)
    {
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        // Interactable buttons show no tooltip from here.
        if (!GeneralButtonUI.Button.interactable)
        {
            SimpleTooltipUI.ToolTip.ControllerPosition = transform;
            SimpleTooltipUI.ShowTooltip();
        }
    }

    public void OnUnselect(ControllerSelectable controllerSelectable)
    {
    }
}
