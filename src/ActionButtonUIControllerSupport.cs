/*
 * Drives an action button under gamepad navigation. It registers with a ControllerSelectable. On
 * selection it shows one action point indicator per point of cost and tweens the button larger and
 * visible. On deselection it tweens the button back, and press and tooltip requests go to the
 * linked ActionButtonUI. Init must run first so the selectable has this handler. Directional
 * moves, the north and west buttons and controller state changes are accepted but take no action.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;  // Make sure to include the TMPro namespace for working with TextMeshPro text

public class ActionButtonUIControllerSupport : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;

    public GameObject ControllerHighlightImage;

    public ActionButtonUI ActionButtonUI;

    public List<GameObject> ActionPoints;

    public CanvasGroup CanvasGroup;

    public TextMeshProUGUI TextMeshProUGUI;

    public bool CanBeSelected()
    {
        return true;
    }

    public bool HasTooltip()
    {
        return true;
    }

    public void Init()
    {
        ControllerSelectable.Init(this);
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

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // A press only reaches HandleButtonClicked when the button is interactable and its action
        // menu is active; otherwise it is dropped without feedback.
        if (ActionButtonUI.IsInteractable() && ActionButtonUI.ActionMenu.Active)
        {
            ActionButtonUI.HandleButtonClicked();
        }
    }

    public virtual void OnSelect(ControllerSelectable controllerSelectable)
    {
        int cost = ActionButtonUI.GetActionPointCost();

        // Indicators are filled from the start of the list: with a cost of 2 and four
        // ActionPoints, entries 0 and 1 are shown and entries 2 and 3 are hidden. A cost above the
        // list size shows every entry.
        for (int i = 0; i < ActionPoints.Count; i++)
        {
            if (i < cost)
            {
                ActionPoints[i].SetActive(true);
            }
            else
            {
                ActionPoints[i].SetActive(false);
            }
        }

        // Cancelling any tween still running on this object keeps an unfinished UnSelect tween
        // from competing with this one. Over 0.3 seconds value goes from 0 to 1, so scale grows
        // from 1 to 1.25 and alpha rises from 0 to 1.
        LeanTween.cancel(this.gameObject);
        LeanTween.value(this.gameObject, 0f, 1f, 0.3f).setOnUpdate(
            delegate (float value)
            {

                this.transform.localScale = Vector3.one * (1f + 0.25f * value);
                CanvasGroup.alpha = value;
            }
            );

        

        ActionButtonUI.CustomOnPointerEnter();
    }

    public void ShowTooltipController()
    {

        // The tooltip is anchored to the button's own transform before it is shown, since no mouse
        // position exists under a controller.
        ActionButtonUI.ToolTip.ControllerPosition = this.ActionButtonUI.transform;
        ActionButtonUI.ShowTooltip();

    }

    public virtual void UnSelect(ControllerSelectable controllerSelectable)
    {
        // Mirror of the OnSelect tween: after cancelling any running tween, scale shrinks from
        // 1.25 to 1 and alpha fades from 1 to 0 over 0.3 seconds.
        LeanTween.cancel(this.gameObject);
        LeanTween.value(this.gameObject, 0f, 1f, 0.3f).setOnUpdate(
            delegate (float value)
            {

                this.transform.localScale = Vector3.one  * (1.25f - 0.25f * value);
                CanvasGroup.alpha = 1f - value;

            }
            );

        // Reuses the pointer exit path of ActionButtonUI with no pointer event data, so controller
        // deselection ends the hover state the same way.
        ActionButtonUI.OnPointerExit(null);
    }
}
