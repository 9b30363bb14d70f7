/*
 * Shows one trait slot on the character customization screen. Clicking an occupied slot, with the
 * mouse or the controller west button, removes that trait from the character and refunds its cost
 * to the window's points. The window is then refreshed. Hovering shows an overlay at half alpha.
 * SetTrait must run before any click, because it supplies the character, the window and the sound
 * manager.
 */
using static ControllerSelectable;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class CustomizationTraitUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IControllerSelectableHandler
{
    public TraitUI TraitUI;
    public CharacterCustomizeWindow CharacterCustomizeWindow;

    public CanvasGroup CanvasGroup;

    Character Character;

    GlobalSoundManager GlobalSoundManager;


    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;
    private void Awake()
    {
        ControllerSelectable.Init(this);
    }

    public bool CanBeSelected()
    {
        return true;
    }

    public bool HasTooltip()
    {
        // Only an occupied slot offers a tooltip.
        return TraitUI.Trait != null;
    }

    public void OnButtonNorth()
    {
        return;
    }

    public void OnButtonWest()
    {
        // Passing null is harmless, because OnPointerClick never reads its event data.
        OnPointerClick(null);
    }

    public void OnControllerStateChanged(bool connected)
    {
        return;
    }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        return;
    }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        return;
    }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        return;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        return;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // An empty slot ignores clicks.
        if (TraitUI.Trait != null)
        {
            GlobalSoundManager.PlayButtonClickedSound();
            Character.RemoveTrait(TraitUI.Trait.ID);
            // TraitUI still holds the removed trait, so its cost can be read here. For example, a
            // cost of 3 with TotalPoints at 5 leaves 8.
            CharacterCustomizeWindow.TotalPoints += TraitUI.Trait.TraitCustomizeCost;
            CharacterCustomizeWindow.UpdateUI();
            // The grid is rebuilt after UpdateUI so the removed trait no longer shows.
            CharacterCustomizeWindow.OptimizedGridlayout.Init();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        CanvasGroup.alpha = 0.5f;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CanvasGroup.alpha = 0f;
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        return;
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
        // The remove prompt appears only for slots that hold a trait.
        CharacterCustomizeWindow.RemoveTraitPrompt.gameObject.SetActive(TraitUI.Trait != null);
    }

    public void SetTrait(Character character, Trait trait, CharacterCustomizeWindow characterCustomizeWindow, TextManager textManager, GlobalSoundManager globalSoundManager)
    {
        this.GlobalSoundManager = globalSoundManager;
        // The hover overlay starts hidden until the pointer enters.
        CanvasGroup.alpha = 0;
        Character = character;
        CharacterCustomizeWindow = characterCustomizeWindow;
        TraitUI.SetTrait(trait, textManager, character);
    }

    public void ShowTooltipController()
    {
        TraitUI.ToolTip.ControllerPosition = TraitUI.transform;
        TraitUI.ShowTooltip();
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }
}
