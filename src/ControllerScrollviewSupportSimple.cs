/*
 * Scrolls a scroll view with the right stick while one selectable is selected, registering itself
 * as that selectable's listener on Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControllerScrollviewSupportSimple : MonoBehaviour, ControllerSelectable.IControllerSelectableListener
{
    public Scrollbar VerticalScrollbar;
    public Scrollbar HorizontalScrollbar;
    public ControllerSelectable ControllerSelectable;

    private void Awake()
    {
        ControllerSelectable.AddListener(this);
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        
    }

    /// <summary>
    /// Moves each scrollbar by 0.025 per unit of deflection and clamps to 0..1; a stick of (1,
    /// -0.4) adds 0.025 horizontally and subtracts 0.01 vertically. An axis whose scrollbar is
    /// inactive in the hierarchy is left alone, and selection itself never scrolls here.
    /// </summary>
    public void OnMoveRightThumb(Vector2 vector2)
    {
        float carriageReturn = 0.025f;
        float valueX = vector2.x * carriageReturn;
        float valueY = vector2.y * carriageReturn;

        if (!HorizontalScrollbar.gameObject.activeInHierarchy)
        {
            valueX = 0;
        }
        if (!VerticalScrollbar.gameObject.activeInHierarchy)
        {
            valueY = 0;
        }

        HorizontalScrollbar.value = Mathf.Clamp(HorizontalScrollbar.value + valueX, 0, 1);
        VerticalScrollbar.value = Mathf.Clamp(VerticalScrollbar.value + valueY, 0, 1);
    }

    

    public void OnUnselect(ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnFrontLeftShoulder(ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnFrontRightShoulder(ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnButtonNorth(ControllerSelectable controllerSelectable)
    {
        
    }
}
