/*
 * Offers one trait in the character customization window, with a button that adds the trait to the
 * character and charges its cost from the window's point pool. UpdateUI decides whether the button
 * is enabled by checking, in order, the three-trait limit, available points, incompatibility with
 * an owned trait, and whether the trait is already owned. The first failing check sets the
 * explanatory tooltip text, and that tooltip is enabled only while the button is disabled. The
 * line also handles controller selection, where a press adds the trait only if the button is
 * enabled.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;


/// <summary>
/// This script takes a trait and allows it to be added to the character through a button,
/// This will call the CharacterCustomizeWindows AddTrait
/// </summary>

public class TraitCustomizationLineUI : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;
    public TraitUI TraitUI;
    public GeneralButtonUI GeneralButtonUI;
    public TextMeshProUGUI TraitCustomizationCostText;
    public SimpleToolTipUIV2 SimpleToolTipUIV2;

    public GameText.GameTextStruct NotEnoughPointsText;
    public GameText.GameTextStruct AlreadyHasTrait;
    public GameText.GameTextStruct IncompatibleText;
    public GameText.GameTextStruct AlreadyHitTraitLimit;


    /// <summary>
    /// The characterCustomizeWindow calls AddTrait to the character, and deducts points at the window
    /// </summary>
    public CharacterCustomizeWindow CharacterCustomizeWindow;
    Character Character;

    TextManager TextManager;

    private void Awake()
    {
        // Registers this handler with its ControllerSelectable on Awake, before any selection
        // event can arrive.
        ControllerSelectable.Init(this);
    }

    public void SetTrait(Trait trait, CharacterCustomizeWindow characterCustomizeWindow, Character character, TextManager textManager)
    {
        TextManager = textManager;
        CharacterCustomizeWindow = characterCustomizeWindow;
        Character = character;
        TraitUI.SetTrait(trait, textManager, character, false);
        // The cost is shown negated, so a trait costing 2 is displayed as -2.
        TraitCustomizationCostText.text = UtilityClass.AddColorTags(-trait.TraitCustomizeCost, false);
        UpdateUI();
    }

    public void UpdateUI()
    {
        // A character with three or more traits can take no more.
        bool notAddable = Character.GetTraits().Count >= 3;
        if (notAddable)
        {
            SimpleToolTipUIV2.TooltipText = AlreadyHitTraitLimit;
        }
        if (!notAddable)
        {
            // Equal points are enough: with 2 points, a trait costing 2 stays addable.
            notAddable = CharacterCustomizeWindow.TotalPoints < TraitUI.Trait.TraitCustomizeCost;
            if (notAddable)
            {
                SimpleToolTipUIV2.TooltipText = NotEnoughPointsText;
            }
        }

        if (!notAddable)
        {
            // Looks for an owned trait whose IncompatibleTraits list contains this trait's ID. The
            // first one found blocks the add, and its localized name replaces #TRAIT in the
            // tooltip.
            Trait foundIncompatible = Character.GetTraits().FirstOrDefault(trait => trait.IncompatibleTraits.FirstOrDefault(incompatipleTrait => incompatipleTrait.ID == TraitUI.Trait.ID) != null);

            notAddable = foundIncompatible != null;

            if (foundIncompatible != null)
            {
                SimpleToolTipUIV2.TooltipText = IncompatibleText;
                SimpleToolTipUIV2.SetVariableReplacers(new List<VariableReplacer>
                {
                    new VariableReplacer("#TRAIT", UtilityClass.GetLocalizedStringTextWithVariables(foundIncompatible.NameKey, foundIncompatible.Name))
                });
            }
        }

        if (!notAddable)
        {
            notAddable = Character.GetTrait(TraitUI.Trait.ID) != null;

            if (notAddable)
            {
                SimpleToolTipUIV2.TooltipText = AlreadyHasTrait;
            }
        }

        // Each check runs only while the earlier ones passed, so the tooltip text always comes
        // from the first failure.
        GeneralButtonUI.Button.interactable = !notAddable;
        SimpleToolTipUIV2.enabled = !GeneralButtonUI.Button.interactable;
    }

    /// <summary>
    /// Performs no checks of its own; controller presses reach it only through OnPress's
    /// interactable check. After adding the trait and deducting the cost, it refreshes the window
    /// and reinitializes its grid layout.
    /// </summary>
    public void OnAdd()
    {
        Character.AddTrait(TraitUI.Trait);
        CharacterCustomizeWindow.TotalPoints -= TraitUI.Trait.TraitCustomizeCost;
        CharacterCustomizeWindow.UpdateUI();
        CharacterCustomizeWindow.OptimizedGridlayout.Init();
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
        // The window's add prompt mirrors this line's button state while the line is selected.
        CharacterCustomizeWindow.AddPrompt.SetInteractable(GeneralButtonUI.Button.interactable);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        if (GeneralButtonUI.Button.interactable)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            OnAdd();
        }
    }

    public void OnControllerStateChanged(bool connected)
    {

    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }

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

    public void OnButtonWest()
    {
    }

    public bool HasTooltip()
    {
        return true;
    }

    /// <summary>
    /// Places the trait tooltip at this line. It also shows the reason tooltip, but only when the
    /// trait limit is reached.
    /// </summary>
    public void ShowTooltipController()
    {
        bool notAddable = Character.GetTraits().Count >= 3;


        TraitUI.ToolTip.ControllerPosition = transform;
        TraitUI.ShowTooltip();

        if (notAddable)
        {
            SimpleToolTipUIV2.ShowTooltip();
        }
    }
}
