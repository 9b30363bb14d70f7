/*
 * Handles one attribute row in character customization for the character currently being edited.
 * Its buttons raise or lower that character's base attribute, and its toggle adds or removes a
 * talent. Each change spends or refunds CharacterCustomizeWindow.TotalPoints at costs from
 * GlobalVariableTable, then asks the window to refresh. Init picks the tooltip for the row's
 * attribute and stores the window and sound manager. SetCharacter must run before UpdateUI,
 * because UpdateUI reads Character. On a controller, left and right act as the buttons and a press
 * flips the talent toggle.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class AttributeChangeLine : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    Character Character;
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlight;
    public GameText StrengthTooltip;
    public GameText DexterityTooltip;
    public GameText IntelligenceTooltip;
    public GameText EnduranceTooltip;
    public GameText WisdomTooltip;
    public GameText CharismaTooltip;
    public SimpleTooltipUI SimpleTooltipUI;
    public Button LeftButton;
    public Button RightButton;
    public TextMeshProUGUI AttributeText;
    public Toggle TalentToggle;
    public UtilityClass.Attributes Attribute;
    public CharacterCustomizeWindow CharacterCustomizeWindow;
    GlobalSoundManager GlobalSoundManager;
    public ControllerButtonLinkGroup ControllerButtonLink;
    public ControllerPrompt TalentPrompt;


    /// <summary>
    /// Setting Toggle.isOn from code raises the toggle's value-changed event. This flag lets
    /// OnToggleTalent ignore that event while SetCharacter loads a character, so loading neither
    /// charges nor refunds points.
    /// </summary>
    bool DontTriggerToggleOn = false;

    public void Init(CharacterCustomizeWindow characterCustomizeWindow, GlobalSoundManager globalSoundManager)
    {
        ControllerSelectable.Init(this);
        // AGILITY uses the dexterity tooltip. An attribute with no case here leaves the tooltip
        // unchanged.
        switch (Attribute)
        {
            case UtilityClass.Attributes.AGILITY:
                SimpleTooltipUI.SetGameText(DexterityTooltip);
                break;

            case UtilityClass.Attributes.CHARISMA:
                SimpleTooltipUI.SetGameText(CharismaTooltip);
                break;

            case UtilityClass.Attributes.ENDURANCE:
                SimpleTooltipUI.SetGameText(EnduranceTooltip);
                break;

            case UtilityClass.Attributes.INTELLIGENCE:
                SimpleTooltipUI.SetGameText(IntelligenceTooltip);
                break;

            case UtilityClass.Attributes.STRENGTH:
                SimpleTooltipUI.SetGameText(StrengthTooltip);
                break;

            case UtilityClass.Attributes.WISDOM:
                SimpleTooltipUI.SetGameText(WisdomTooltip);
                break;
        }
        CharacterCustomizeWindow = characterCustomizeWindow;
        GlobalSoundManager = globalSoundManager;
    }

    public void SetCharacter(Character character)
    {
        DontTriggerToggleOn = true;
        Character = character;
        TalentToggle.isOn = character.Talents.Contains(Attribute);
        UpdateUI();
        DontTriggerToggleOn = false;
    }

    public void UpdateUI()
    {
        // Shows the current value, coloured only when it differs from the base value.
        AttributeText.text = GetColoredText(Character.GetAttribute(Attribute), Character.GetBaseAttribute(Attribute));
        // Keeps the base value between 3 and 8. At 3 the left button is locked. At 8, or when the
        // points are below the per-point cost, the right button is locked.
        LeftButton.interactable = Character.GetBaseAttribute(Attribute) > 3;
        RightButton.interactable = CharacterCustomizeWindow.TotalPoints >= GlobalVariableTable.GetInstance().CustomizationAttributePointCost && Character.GetBaseAttribute(Attribute) < 8;
        // A talent that is on can always be switched off for a refund. Switching one on requires
        // enough points for the talent cost.
        TalentToggle.interactable = TalentToggle.isOn || CharacterCustomizeWindow.TotalPoints >= GlobalVariableTable.GetInstance().CustomizationTalentCost;
        ControllerButtonLink.UpdateUI();
        TalentPrompt.SetInteractable(TalentToggle.interactable);
    }

    public void ChangeAttribute(int amount)
    {
        Character.SetBaseAttribute(Attribute, Character.GetBaseAttribute(Attribute) + amount);
        // The points change in step with the amount. If the per-point cost were 2, adding 1 would
        // take 2 points and removing 1 would give 2 back.
        CharacterCustomizeWindow.TotalPoints -= amount * GlobalVariableTable.GetInstance().CustomizationAttributePointCost;
        CharacterCustomizeWindow.UpdateUI();
    }

    /// <summary>
    /// Switching a talent on charges the talent cost and switching it off refunds the same amount,
    /// so toggling back and forth leaves the total unchanged.
    /// </summary>
    public void OnToggleTalent(bool value)
    {
        if (!DontTriggerToggleOn)
        {
            GlobalSoundManager.PlayButtonClickedSound();
            if (value)
            {
                Character.Talents.Add(Attribute);
                CharacterCustomizeWindow.TotalPoints -= GlobalVariableTable.GetInstance().CustomizationTalentCost;
            } else
            {
                Character.Talents.Remove(Attribute);
                CharacterCustomizeWindow.TotalPoints += GlobalVariableTable.GetInstance().CustomizationTalentCost;
            }
            CharacterCustomizeWindow.UpdateUI();
        }
    }

    /// <summary>
    /// Colours the value through AddColorTags, with the first flag true when the value is above its
    /// base and false when it is below. An equal value stays plain.
    /// </summary>
    private string GetColoredText(int value, int baseValue)
    {
        string text = value.ToString();
        if (value > baseValue)
        {
            text = UtilityClass.AddColorTags(text, true, false);
        } else if (value < baseValue)
        {
            text = UtilityClass.AddColorTags(text, false, false);
        }
        return text;
    }

    #region ControllerSelectable.IControllerSelectableHandler
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlight.SetActive(true);
    }

    /// <summary>
    /// Flipping isOn here runs the same path as a click, including OnToggleTalent's point change.
    /// </summary>
    public void OnPress(ControllerSelectable controllerSelectable)
    {
        if (TalentToggle.interactable)
        {
            TalentToggle.isOn = !TalentToggle.isOn;
        }
    }

    public void OnControllerStateChanged(bool connected)
    {
        
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlight.SetActive(false);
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
        // Only acts when the on-screen button would be clickable, so the controller keeps the same
        // 8 cap and point checks as the button.
        if (RightButton.interactable)
        {
            GlobalSoundManager globalSoundManager = UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager();
            globalSoundManager.PlayButtonClickedSound();
            ChangeAttribute(1);
        }
    }

    /// <summary>
    /// Mirrors the right move. The interactable check keeps the base value at 3 or above.
    /// </summary>
    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
        if (LeftButton.interactable)
        {
            GlobalSoundManager globalSoundManager = UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager();
            globalSoundManager.PlayButtonClickedSound();
            ChangeAttribute(-1);
        }
    }

    public void OnButtonNorth()
    {

    }

    public void OnButtonWest()
    {

    }

    /// <summary>
    /// This row offers no controller tooltip, so ShowTooltipController is left empty.
    /// </summary>
    public bool HasTooltip()
    {
        return false;
    }

    public void ShowTooltipController()
    {
    }
    #endregion

}
