/*
 * Displays one trait's icon and, where the name label is active, its localized name, and shows the
 * trait tooltip on hover or controller selection. SetTrait stores the trait, the TextManager and
 * an optional character, which ShowTooltip later passes on to the tooltip. Controller selection
 * toggles ControllerSelectedObject. Registration with ControllerSelectable happens in Awake only
 * when one is assigned, so the element also works without a controller selectable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class TraitUI : TooltipHandler, ControllerSelectable.IControllerSelectableHandler
{
    TextManager TextManager;
    public TextMeshProUGUI Name;
    public Image Icon;

    public Trait Trait;

    Character Character;

    public GameObject ControllerSelectedObject;
    public ControllerSelectable ControllerSelectable;
    void Awake()
    {
        if (ControllerSelectable != null)
        {
            ControllerSelectable.Init(this);
        }
    }

    public void SetTrait(Trait trait, TextManager textManager, Character character = null, bool localizationFontSize = false)
    {
        TextManager = textManager;
        Trait = trait;
        Character = character;
        // On Steam Deck the active name label is hidden and its text is never set, leaving only
        // the icon. A label that starts inactive is left inactive and unchanged.
        if (Name.gameObject.activeSelf && UtilityClass.GetGlobalSceneManager().ControllerInputManager.IsRunningOnSteamDeck())
        {
            Name.gameObject.SetActive(false);
        }
        else if (Name.gameObject.activeSelf)
        {
            // When this is true, the auto-sized font is capped at 7.5 for Japanese and at 10 for
            // every other locale; when false, the existing cap is kept.
            if (localizationFontSize)
            {
                if (LocalizationSettings.SelectedLocale.Identifier.Code == "ja")
                {
                    Name.fontSizeMax = 7.5f;
                }
                else
                {
                    Name.fontSizeMax = 10;
                }
            }

            Name.text = UtilityClass.GetLocalizedStringTextWithVariables(trait.NameKey, trait.Name);
        }
        Icon.sprite = trait.GetIcon();
    }

    public override void ShowTooltip()
    {
        ToolTip.ShowTraitTooltip(Trait, TextManager, this, Character);
    }

    public void ShowTooltipController()
    {
        // Anchors the tooltip at this element before showing it.
        ToolTip.ControllerPosition = transform;
        ShowTooltip();
    }

    public void OnSelect()
    {
        ControllerSelectedObject.SetActive(true);
    }

    public void OnPress()
    {


    }

    public void OnControllerStateChanged(bool connected)
    {
    }

    public void UnSelect()
    {
        ControllerSelectedObject.SetActive(false);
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
