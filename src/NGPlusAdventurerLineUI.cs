/*
 * A row in the new-game-plus adventurer list. It shows one character's portrait, name, attribute
 * table and traits, and has a button whose label and action depend on whether that character is
 * still available or already added. SetCharacter stores the Character and the owning page.
 * OpenCharacterOverview, OnClickButton and the controller handlers forward to that page, so
 * SetCharacter has to run before any of them. Init registers this row as its
 * ControllerSelectable's handler: selecting tints the background, pressing does the same as a
 * click, and the tooltip action opens the character overview.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization;
using static NGPlusAdventurerLineUI;
using Febucci.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using Steamworks;

public class NGPlusAdventurerLineUI : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public Image BackgroundImage;
    public Color HighlightColor;
    public PortraitUI PortraitUI;
    public TextMeshProUGUI NameText;
    public List<TraitUI> TraitUIs;

    public GameObject EllipsisObject;
    public AttributeTableUI AttributeTableUI;
    public AdventurerOverviewUI AdventurerOverviewUI;

    public List<TextMeshProUGUI> ButtonTexts = new List<TextMeshProUGUI>();
    private NGPSettingAdventurerPage NGPSettingAdventurerPage;

    public ControllerSelectable ControllerSelectable;

    public LocalizedString AddKeyText;
    public LocalizedString RemoveKeyText;

    /// <summary>
    /// AVAILABLE rows send their character to the page's OnAddCharacter; ADDED rows send it to
    /// OnRemoveCharacter.
    /// </summary>
    public enum States
    {
        AVAILABLE,
        ADDED
    }
    /// <summary>
    /// Only SetCharacter writes this, and both the button label and OnClickButton read it, so the
    /// label always matches the action the button performs.
    /// </summary>
    private States State;

    Character Character;
    public GameObject ControllerButtons, PCButtons;

    public void Init(ControllerInputManager controllerInputManager)
    {
        ControllerSelectable.Init(this);
        // Sets the controller or PC hints to match the connection state at setup time; later
        // changes arrive through OnControllerStateChanged.
        OnControllerStateChanged(controllerInputManager.GetConnectState());
    }

    public void SetCharacter(Character character, States state, TextManager textManager, NGPSettingAdventurerPage nGPSettingAdventurerPage)
    {
        Character = character;
        NGPSettingAdventurerPage = nGPSettingAdventurerPage;
        State = state;

        PortraitUI.setCharacter(character);
        NameText.text = character.GetName(textManager);

        AttributeTableUI.SetCharacter(character);

        // index walks the TraitUIs slots alongside the character's trait list; slots past the last
        // trait are hidden. For example, with 5 slots and 3 traits, slots 0 to 2 are filled and
        // slots 3 and 4 are hidden.
        int index = 0;
        EllipsisObject.SetActive(false);
        foreach (TraitUI t in TraitUIs)
        {
            if (index < character.GetTraits().Count)
            {
                t.SetTrait(character.GetTraits()[index], textManager, character);
                t.gameObject.SetActive(true);
            }
            else
            {
                t.gameObject.SetActive(false);
            }
            index++;
        }

        // With more traits than slots, the last slot gives way to the ellipsis. For example, with
        // 5 slots and 7 traits, the first 4 traits show, followed by the ellipsis.
        if (character.GetTraits().Count > TraitUIs.Count)
        {
            TraitUIs[TraitUIs.Count - 1].gameObject.SetActive(false);
            EllipsisObject.SetActive(true);
        }

        // Every button text gets the same localized label, looked up again on each SetCharacter
        // call.
        switch (State)
        {
            case States.AVAILABLE:
                foreach (TextMeshProUGUI text in ButtonTexts)
                {
                    text.text = AddKeyText.GetLocalizedString();
                }
                break;
            case States.ADDED:
                foreach (TextMeshProUGUI text in ButtonTexts)
                {
                    text.text = RemoveKeyText.GetLocalizedString();
                }
                break;
        }
    }

    public Character GetCharacter()
    {
        return Character; 
    }

    public void OpenCharacterOverview()
    {
        NGPSettingAdventurerPage.OpenCharacterOverview(Character);
    }

    /// <summary>
    /// This only notifies the page and leaves State unchanged, so the label and action change only
    /// when SetCharacter is called again.
    /// </summary>
    public void OnClickButton()
    {
        switch (State)
        {
            case States.AVAILABLE:
                NGPSettingAdventurerPage.OnAddCharacter(Character);
                break;
            case States.ADDED:
                NGPSettingAdventurerPage.OnRemoveCharacter(Character);
                break;
        }
    }

    public void OnSelect()
    {
        // UnSelect restores the background to plain white, not to any color it had before.
        BackgroundImage.color = HighlightColor;
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        OnSelect();
    }


    /// <summary>
    /// A controller press plays the click sound itself and then takes the same path as a mouse
    /// click.
    /// </summary>
    public void OnPress(ControllerSelectable controllerSelectable)
    {
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        OnClickButton();
    }


    public void OnControllerStateChanged(bool connected)
    {
        // Exactly one of the two hint groups is active at any time.
        ControllerButtons.SetActive(connected);
        PCButtons.SetActive(!connected);
    }

    public void UnSelect()
    {
        BackgroundImage.color = Color.white;
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        UnSelect();
    }

    public bool CanBeSelected()
    {
        return true;
    }

    /// <summary>
    /// The row handles no directional moves; all four move handlers are left empty.
    /// </summary>
    public void OnMoveUp(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {

    }


    public void OnMoveDown(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {

    }


    public void OnMoveRight(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {

    }


    public void OnMoveLeft(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {

    }


    public void OnButtonNorth()
    {
        
    }

    public void OnButtonWest()
    {
       

    }

    /// <summary>
    /// The controller tooltip button opens the character overview; HasTooltip returning true makes
    /// this row always offer that action.
    /// </summary>
    public void ShowTooltipController()
    {
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        OpenCharacterOverview();
    }

    public bool HasTooltip()
    {
        return true;
    }
}
