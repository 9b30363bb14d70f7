/*
 * Represents one camping action as a selectable button in the camping screen, usable by mouse or
 * controller. SetCampingAction binds the action and the owning CampingUI, clears Used and calls
 * UpdateUI. UpdateUI enables the button with a white cost only when IsAvailable holds; otherwise
 * the button is disabled and the cost turns red. Presses go to
 * CampingUI.OnCampingActionButtonPressed, while the controller west button rests instead.
 */
using MyBox;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class CampActionUIButton : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public RectTransform RectTransform;
    public CampingActionSimpleUI CampingActionSimpleUI;
    public GeneralButtonUI GeneralButtonUI;
    public CampingUI CampingUI;

    [ReadOnly]
    public CampingAction CampingAction;
    [ReadOnly]
    public float NextXPosition;
    [ReadOnly]
    public bool Used = false;

    void Awake()
    {
        // Registers this object as the handler, so the ControllerSelectable forwards selection,
        // press and move events here.
        ControllerSelectable.Init(this);
    }

    public void SetCampingAction(CampingAction campingAction, TextManager textManager, CampingUI campingUI)
    {
        Used = false;
        CampingAction = campingAction;
        CampingUI = campingUI;
        CampingActionSimpleUI.SetCampingAction(campingAction, textManager);

        UpdateUI();
    }

    public void UpdateUI()
    {
        if (IsAvailable())
        {
            GeneralButtonUI.Button.interactable = true;
            CampingActionSimpleUI.ActionCostText.color = Color.white;
        }
        else
        {
            GeneralButtonUI.Button.interactable = false;
            CampingActionSimpleUI.ActionCostText.color = Color.red;
        }
    }

    /// <summary>
    /// Available only when an action is bound, the party inventory holds at least the required
    /// amount of every ingredient, the remaining points cover ActionCost and the button is not
    /// Used. With ActionCost 2 and 1 remaining point it returns false even when every ingredient is
    /// present.
    /// </summary>
    public bool IsAvailable()
    {
        if (CampingAction == null)
        {
            return false;
        }

        if (CampingAction.CraftingRecipeCost.Count > 0)
        {
            foreach (CraftingIngredient craftingIngredient in CampingAction.CraftingRecipeCost)
            {
                if (CampingUI.QuestMapManager.GetPartyInventory().GetAmountOfItem(craftingIngredient.Ingredient.ID) < craftingIngredient.Amount)
                {
                    return false;
                }
            }
        }

        if (CampingUI.GetRemainingPoints() >= CampingAction.ActionCost && !Used)
        {
            return true;
        }

        return false;
    }

    public void OnPress()
    {
        CampingUI.OnCampingActionButtonPressed(this);
    }


    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        GeneralButtonUI.OnSelect(controllerSelectable);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // A controller press is ignored while the button is disabled, matching a non-interactable
        // Button under the mouse.
        if (GeneralButtonUI.Button.interactable)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            OnPress();
        }
    }

    public void OnControllerStateChanged(bool connected)
    {
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        GeneralButtonUI.UnSelect(controllerSelectable);
    }

    /// <summary>
    /// Always selectable, even when unavailable, so controller focus can still land on disabled
    /// actions and show their tooltip.
    /// </summary>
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

    /// <summary>
    /// Rests without checking availability, so this works from any camp action button.
    /// </summary>
    public void OnButtonWest()
    {
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        CampingUI.Rest();
    }

    public bool HasTooltip()
    {
        return true;
    }

    public void ShowTooltipController()
    {
        CampingActionSimpleUI.ShowTooltipController();
    }
}
