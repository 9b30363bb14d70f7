/*
 * Adds gamepad shortcuts to the selected adventurer shown during preparation. On selection, the
 * change-equipment prompt is enabled only when a character is present. The north button then
 * starts controller input on the linked ControllerInputWindow. Init must be called to register it
 * as a listener.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PreparationSelectedAdventurerUIController : MonoBehaviour, ControllerSelectable.IControllerSelectableListener
{
    public ControllerPrompt ChangeEquipmentPrompt;
    public ControllerSelectable ControllerSelectable;
    public ControllerInputWindow ControllerInputWindow;
    public AdventurerUICircle AdventurerUICircle;

    public void Init()
    {
        ControllerSelectable.AddListener(this);
    }

    public void OnButtonNorth(ControllerSelectable controllerSelectable)
    {
        // A character and a visible circle are both required, so an empty slot ignores the button.
        if (AdventurerUICircle.Character != null && AdventurerUICircle.gameObject.activeSelf)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            ControllerInputWindow.StartControllerInput();
        }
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
        ChangeEquipmentPrompt.SetInteractable(AdventurerUICircle.Character != null);
    }

    public void OnUnselect(ControllerSelectable controllerSelectable)
    {
    }
}
