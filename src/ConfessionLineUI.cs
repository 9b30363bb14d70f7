/*
 * Drives one row of the confession window: it shows a recruited character's portrait, class,
 * learned skills and respec price, and performs the respec when pressed. ConfessionBooth binds a
 * character through SetCharacter, which fills the labels. UpdateButton then decides from the skill
 * count and HubManager gold whether the row can be pressed, and LoadSkills fills the skill rows. A
 * press runs OnPress, which charges gold, calls Respec and asks the booth to refresh all visible
 * rows. Every price here is ConfessionPerSkillCost times the number of learned skills.
 */
using System.Collections.Generic;
using ToolGood.Words;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;

using MyBox;
using TMPro;
using UnityEngine.EventSystems;

public class ConfessionLineUI : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;

    public ControllerPrompt ConfessPrompt;
    
    public PartyBackgroundUI PartyBackgroundUI;
    public PortraitUI PortraitUI;

    public Image BackgroundImage;

    public TextMeshProUGUI ClassText;

    public ConfessionBooth ConfessionBooth;
    public Character Character;

    public Button Button;
    public TextMeshProUGUI CostText;

    public TextMeshProUGUI InfoText;

    public LocalizedString ConfessionGameTextKey;
    public LocalizedString CharacterNoSkillTextKey;

    public GameText.GameTextStruct ConfessionGameText;
    public GameText.GameTextStruct CharacterNoSkillText;
    public GameText NotEnoughGoldText;

    public GeneralSpeechbubbleScript GeneralSpeechbubble;

    public GameObject Effect;
    public Image FlashingImage;

    public TextMeshProUGUI ElipsisText;
    public GameObject ElipsisGameObject;
    public List<SkillLineUI> SkillLineUIs;
    
    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }
    
    public void SetCharacter(Character character, 
        ConfessionBooth confessionBooth)
    {
        // The effect and the speech bubble may still show from a previous character bound to this
        // row, so both are hidden before the new one is shown.
        Effect.SetActive(false);
        GeneralSpeechbubble.SpeechBubble.gameObject.SetActive(false);
        Character = character;
        ConfessionBooth = confessionBooth; 
        ClassText.text = character.CharacterClass.GetClassName(ConfessionBooth.HubManager.TextManager);
        // Example: a cost of 40 per skill and 3 learned skills puts 120 in place of #AMOUNT.
        CostText.text = UtilityClass.GetLocalizedStringTextWithVariables(ConfessionGameTextKey, ConfessionGameText,
            new List<VariableReplacer>(){new VariableReplacer("#AMOUNT", (GlobalVariableTable.GetInstance().ConfessionPerSkillCost * character.GetLearnedSkills().Count).ToString())});  

        PortraitUI.setCharacter(character);
        PartyBackgroundUI.SetCharacter(character);
        UpdateButton();
        LoadSkills();

    }

    public void UpdateButton()
    {
        // Character is null until the first SetCharacter; in that case only the controller prompt
        // is refreshed.
        if (Character != null)
        {
            GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

            // The row is pressable only with at least one learned skill and enough gold. With 3
            // skills at 40 each, 120 gold passes and 119 does not.
            if (Character.GetLearnedSkills().Count > 0 && GlobalVariableTable.GetInstance().ConfessionPerSkillCost * Character.GetLearnedSkills().Count <= ConfessionBooth.HubManager.GetGold())
            {
                BackgroundImage.color = globalVariableTable.GenericLineUnselectedColor;
                Button.gameObject.SetActive(true);
                Button.interactable = true;
                InfoText.gameObject.SetActive(false);
            }
            else
            {
                // The button stays visible but is not interactable, and SetText fills in the
                // reason.
                BackgroundImage.color = globalVariableTable.GenericLineUnSelectableColor;
                Button.interactable = false;
                SetText();
            }
        }
        ConfessPrompt.UpdateUI();
    }
    
    private void LoadSkills()
    {
        // When there are more skills than rows, the surplus is shown as a count. For example, 7
        // skills over 5 rows gives "+2", and rows 0 to 4 show the first five skills.
        if (Character.GetLearnedSkills().Count > SkillLineUIs.Count)
        {
            ElipsisText.text = "+" + (Character.GetLearnedSkills().Count - SkillLineUIs.Count);
            ElipsisGameObject.SetActive(true);
        }
        else
        {
            ElipsisGameObject.SetActive(false);
        }
        
        for (int i = 0; i < SkillLineUIs.Count; i++)
        {
            if (i < Character.GetLearnedSkills().Count)
            {
                SkillLineUIs[i].SetSkill(Character.GetLearnedSkills()[i], Character, ConfessionBooth.HubManager.TextManager);
                SkillLineUIs[i].gameObject.SetActive(true);
            }
            else
            {
                SkillLineUIs[i].gameObject.SetActive(false);
            }
        }
    }

    public void OnPress()
    {
        // Gold is charged from the skill count before Respec runs, so the price matches the skills
        // the character had when the row was pressed.
        ConfessionBooth.HubManager.RemoveGold(GlobalVariableTable.GetInstance().ConfessionPerSkillCost * Character.GetLearnedSkills().Count);
        Character.Respec();
        GeneralSpeechbubble.SpeakLine(Character.GetARandomLine(Personality.SpeechSitutations.CONFESSION,  ConfessionBooth.HubManager.TextManager));
        BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineUnSelectableColor;
        Button.interactable = false;
        // SetText runs after Respec, so it reads the skill count as Respec leaves it.
        SetText();
        Effect.SetActive(true);
        // Tweens FlashingImage's alpha between 0 and 1 over 0.3 seconds, using LeanTween's punch
        // ease.
        LeanTween.value(FlashingImage.gameObject, 0f, 1f, 0.3f).setOnUpdate((float value) =>
        {
            FlashingImage.color = new Color(1f, 1f, 1f, value);
        }).setEasePunch();
        LoadSkills();
        
        // Gold has dropped, so every visible row in the booth rechecks whether its own respec is
        // still affordable.
        ConfessionBooth.UpdateConfessionsButtons();
        
    }

    public void SetText()
    {
        InfoText.gameObject.SetActive(true);
        Button.gameObject.SetActive(true);
        // The no-skill message is checked first, so a character with no skills never shows the
        // gold message.
        if (Character.GetLearnedSkills().Count == 0)
        {
            InfoText.text = UtilityClass.GetLocalizedStringTextWithVariables(CharacterNoSkillTextKey, CharacterNoSkillText);

            return;
        }
        
        if (GlobalVariableTable.GetInstance().ConfessionPerSkillCost * Character.GetLearnedSkills().Count > ConfessionBooth.HubManager.GetGold())
        {
            InfoText.text = NotEnoughGoldText.GetText(ConfessionBooth.HubManager.TextManager.CurrentLanguage);
        }
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        // The controller highlight is separate from the background colour, which shows whether the
        // row is affordable.
        ControllerHighlightImage.SetActive(true);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // Controller presses obey the same gate as the button: they are ignored unless the button
        // is interactable, and the click sound plays before the respec.
        if (Button.interactable)
        {
            ConfessionBooth.HubManager.GlobalSoundManager.PlayButtonClickedSound();
            OnPress();
        }
    }

    public void OnControllerStateChanged(bool connected)
    {
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }

    /// <summary>
    /// Every row can take controller focus, including unaffordable ones; OnPress filters those out.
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

    public void OnButtonWest()
    {
    }

    public bool HasTooltip()
    {
        return false;
    }

    public void ShowTooltipController()
    {
        return;
    }
}
