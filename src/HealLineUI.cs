/*
 * Shows one injured character in the church's heal window, with portrait, class, mood, injuries
 * and the forced healing price, and heals that character when pressed. HealWindow binds the row
 * through SetCharacter and passes whether this character was already healed during the current
 * opening. That flag, the character's state and HubManager gold then pick one of three displays.
 * OnPress hands the work to HealWindow.HealCharacter, then switches the row to its resting look
 * with a speech line and a flash. The price is a flat ForcedHealingCost from GlobalVariableTable.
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

/// <summary>
/// One pooled row in the heal window; only characters in the NORMAL state with enough gold may be
/// force-healed.
/// </summary>
public class HealLineUI : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;
    public PartyBackgroundUI PartyBackgroundUI;
    public PortraitUI PortraitUI;

    public Image BackgroundImage;
    public Image RestingIcon;

    public TextMeshProUGUI ClassText;
    public InjuryUI InjuryUI;
    public HealWindow HealWindow;
    public Character Character;

    public Button Button;
    public TextMeshProUGUI CostText;

    public TextMeshProUGUI InfoText;

    public LocalizedString ForcedHealingTextKey;
    public GameText.GameTextStruct ForcedHealingText;
    public GameText CharacterIsBusyText;
    public GameText NotEnoughGoldText;
    public LocalizedString InHealingTextKey;
    public GameText.GameTextStruct InHealingText;

    public GeneralSpeechbubbleScript GeneralSpeechbubble;

    public GameObject HealingEffect;
    public Image FlashingImage;
    public MoodUI MoodUI;

    public ControllerPrompt HealPrompt;

    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }

    public void SetCharacter(Character character, HealWindow healWindow, bool healed)
    {
        // The speech bubble and healing effect may remain from an earlier binding of this row, so
        // both are hidden first.
        GeneralSpeechbubble.SpeechBubble.gameObject.SetActive(false);
        MoodUI.SetMood(character, healWindow.HubManager.TextManager);
        PartyBackgroundUI.SetCharacter(character);
        HealingEffect.SetActive(false);
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        Character = character;
        HealWindow = healWindow;
        ClassText.text = character.CharacterClass.GetClassName(healWindow.HubManager.TextManager);
        CostText.text = UtilityClass.GetLocalizedStringTextWithVariables(ForcedHealingTextKey, ForcedHealingText,
            new List<VariableReplacer>(){new VariableReplacer("#AMOUNT", GlobalVariableTable.GetInstance().ForcedHealingCost.ToString())});   

        PortraitUI.setCharacter(character);
        // InjuryUI receives the healing rate that HubManager reports for this character.
        InjuryUI.SetCharacter(character, healWindow.HubManager.GetHealingRate(character), healWindow.HubManager.TextManager);

        // The already-healed case wins over every other check, so a healed row stays resting when
        // it scrolls back into view, whatever its state or the gold now are.
        if (healed)
        {
            SetResting();
            InfoText.gameObject.SetActive(false);
        }
        else if (Character.GetCurrentCharacterState() == Character.CharacterStates.NORMAL 
                 && GlobalVariableTable.GetInstance().ForcedHealingCost <= healWindow.HubManager.GetGold())
        {
            // The row is pressable only in the NORMAL state with gold at least ForcedHealingCost.
            // With a cost of 200, 200 gold passes and 199 does not.
            BackgroundImage.color = globalVariableTable.GenericLineUnselectedColor;
            Button.gameObject.SetActive(true);
            Button.interactable = true;
            InfoText.gameObject.SetActive(false);
            RestingIcon.gameObject.SetActive(false);
        }
        else
        {
            // Otherwise the row is greyed and not interactable, and SetText picks the explanation.
            BackgroundImage.color = globalVariableTable.GenericLineUnSelectableColor;
            Button.interactable = false;
            SetText();
        }
       
        HealPrompt.UpdateUI();
    }

    public void OnPress()
    {
        // HealCharacter charges gold and records the character as healed, so later SetItems calls
        // bind this row with healed set to true.
        HealWindow.HealCharacter(Character);
        GeneralSpeechbubble.SpeakLine(Character.GetARandomLine(Personality.SpeechSitutations.FORCED_HEALING,  HealWindow.HubManager.TextManager));
        // Other rows are not refreshed after the gold is spent; their affordability is recomputed
        // the next time SetItems binds them.
        SetResting();
        HealingEffect.SetActive(true);
        LeanTween.value(FlashingImage.gameObject, 0f, 1f, 0.3f).setOnUpdate((float value) =>
        {
            FlashingImage.color = new Color(1f, 1f, 1f, value);
        }).setEasePunch();
        
        // The prompt is refreshed because the button has just become non-interactable.
        HealPrompt.UpdateUI();
    }

    private void SetResting()
    {
        // The resting look: greyed, not interactable, resting icon shown, injuries shown as
        // healed, and the button hidden.
        BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineUnSelectableColor;
        Button.interactable = false;
        RestingIcon.gameObject.SetActive(true);
        InjuryUI.SetHealed();
        Button.gameObject.SetActive(false);
    }

    public void SetText()
    {
        InfoText.gameObject.SetActive(true);
        RestingIcon.gameObject.SetActive(false);
        Button.gameObject.SetActive(true);
        // State is checked before gold, so a character who is not NORMAL never shows the gold
        // message.
        if (Character.GetCurrentCharacterState() != Character.CharacterStates.NORMAL)
        {
            if (Character.GetCurrentCharacterState() == Character.CharacterStates.FORCED_HEALING)
            {
                // A character already in FORCED_HEALING gets the resting icon and white in-healing
                // text instead of a button.
                Button.gameObject.SetActive(false);
                RestingIcon.gameObject.SetActive(true);
                InfoText.color = Color.white;
                InfoText.text = UtilityClass.GetLocalizedStringTextWithVariables(InHealingTextKey, InHealingText);
                return;
            }
            
            // Any other non-NORMAL state shows the busy text.
            InfoText.text = CharacterIsBusyText.GetText(HealWindow.HubManager.TextManager.CurrentLanguage);
            return;
        }
        
        if (GlobalVariableTable.GetInstance().ForcedHealingCost > HealWindow.HubManager.GetGold())
        {
            InfoText.text = NotEnoughGoldText.GetText(HealWindow.HubManager.TextManager.CurrentLanguage);
        }
        
        
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // Controller presses are ignored on a non-interactable row; here the heal runs before the
        // click sound plays.
        if (Button.interactable)
        {
            OnPress();
            HealWindow.Church.GlobalSoundManager.PlayButtonClickedSound();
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
        return false;
    }

    public void ShowTooltipController()
    {
        return;
    }
}
