/*
 * Lets the rear shoulder buttons step through category tabs. CurrentControllerSelectable marks the
 * active tab, and each shoulder press moves it to the neighbour in that direction and presses that
 * neighbour. OnChangeCategory sets the current tab directly by its index in ControllerSelectables.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class ControllerCategoryGroup : MonoBehaviour
{
    public List<ControllerSelectable> ControllerSelectables = new List<ControllerSelectable>();
    public List<GameObject> CategoryButtons = new List<GameObject>();

    public ControllerSelectable CurrentControllerSelectable;

    public void OnChangeCategory(int index)
    {
        // The index must lie within ControllerSelectables, or the list indexer throws.
        CurrentControllerSelectable = ControllerSelectables[index];
    }

    public void OnShoulderBackLeft(InputAction.CallbackContext context)
    {
        if (CurrentControllerSelectable != null)
        {
            CurrentControllerSelectable.OnMoveLeft(context);
            // The move goes to the current selectable first; the neighbour is then looked up from
            // that same selectable.
            OnChangeSelectedShoulder(CurrentControllerSelectable.GetNextSelectable(UtilityClass.ControllerDirections.LEFT));

        }
    }

    private void OnChangeSelectedShoulder(ControllerSelectable nextSelectable)
    {
        // At the end of the row there is no neighbour, so the current tab stays as it was and
        // nothing is pressed.
        if(nextSelectable != null)
        {
            CurrentControllerSelectable = nextSelectable;
            CurrentControllerSelectable.OnPress();
        }
    }

    public void OnShoulderBackRight(InputAction.CallbackContext context)
    {
        if (CurrentControllerSelectable != null)
        {
            CurrentControllerSelectable.OnMoveRight(context);
            OnChangeSelectedShoulder(CurrentControllerSelectable.GetNextSelectable(UtilityClass.ControllerDirections.RIGHT));
        }
    }

    public void SetCategoryButtons(bool active)
    {
        foreach(GameObject controllerCateogryButton in CategoryButtons)
        {
            controllerCateogryButton.SetActive(active);
        }
    }
}
