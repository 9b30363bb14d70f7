/*
 * Shows one adventurer in the tavern's entertainment list with portrait, class, mood, injury and
 * the drink price, and lets the player buy that adventurer a drink with the button or a controller
 * press. SetCharacter fills the line and uses UtilityClass.CanBuyDrink to decide whether the buy
 * button is interactable; when it is not, SetText shows the reason. OnBuyDrink hands the purchase
 * to TavernEntertainmentGroup, rebuilds the line from the updated character and then shows a
 * spoken line.
 */
using static ControllerSelectable;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;

public class BuyDrinkLineUI : MonoBehaviour, IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;
    public PartyBackgroundUI PartyBackgroundUI;
    private TavernEntertainmentGroup TavernEntertainmentGroup;
    public GeneralSpeechbubbleScript GeneralSpeechbubble;
    public Image BackgroundImage;
    public Image DrinkingIcon;
    public PortraitUI PortraitUI;
    public TextMeshProUGUI ClassText;
    public TextMeshProUGUI CostText;
    public TextMeshProUGUI InfoText;
    public Button BuyDrinkButton;
    public ControllerPrompt BuyDrinkPrompt;
    public MoodUI MoodUI;
    Character Character;
    public GameText CharacterIsBusyText;
    public GameText NotEnoughGoldText;
    public LocalizedString DrinkingTextKey;
    public LocalizedString BuyDrinkTextKey;
    public LocalizedString NotAvailableTillDayTextKey;

    public GameText.GameTextStruct DrinkingText;
    public GameText.GameTextStruct BuyDrinkText;
    public GameText.GameTextStruct NotAvailableTillDayText;

    public InjuryUI InjuryUI;
    private TextManager TextManager;
    public void SetCharacter(Character character, TextManager textManager, TavernEntertainmentGroup tavernEntertainmentGroup)
    {
        // Hides any speech bubble left from an earlier purchase. This runs on every refresh, so
        // OnBuyDrink must speak only after it calls SetCharacter.
        GeneralSpeechbubble.SpeechBubble.gameObject.SetActive(false);
        this.TextManager = textManager;
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        Character = character;
        PortraitUI.setCharacter(character);
        PartyBackgroundUI.SetCharacter(character);

        // The #AMOUNT placeholder in the localized cost text is replaced by the global
        // DrinkingCost; a cost of 50 puts 50 into the string.
        CostText.text = UtilityClass.GetLocalizedStringTextWithVariables(BuyDrinkTextKey, BuyDrinkText, new System.Collections.Generic.List<VariableReplacer>() { new VariableReplacer("#AMOUNT", GlobalVariableTable.GetInstance().DrinkingCost.ToString()) });
        ClassText.text = character.CharacterClass.GetClassName(textManager);
        TavernEntertainmentGroup = tavernEntertainmentGroup;
        MoodUI.SetMood(character, textManager);
        InjuryUI.SetCharacter(character, tavernEntertainmentGroup.HubManager.GetHealingRate(character) , textManager);
        // When a drink cannot be bought, the line takes the unselectable colour, the button is
        // disabled and SetText fills in the reason. Otherwise the info text and drinking icon are
        // hidden and the button is enabled.
        if (!UtilityClass.CanBuyDrink(character, TavernEntertainmentGroup.HubManager.Database))
        {
            BackgroundImage.color = globalVariableTable.GenericLineUnSelectableColor;
            BuyDrinkButton.interactable = false;
            SetText();
        }
        else
        {
            InfoText.gameObject.SetActive(false);
            DrinkingIcon.gameObject.SetActive(false);
            BackgroundImage.color = globalVariableTable.GenericLineUnselectedColor;
            BuyDrinkButton.gameObject.SetActive(true);
            BuyDrinkButton.interactable= true;
        }
        // Refreshes the controller prompt after the button's interactable state has been set.
        BuyDrinkPrompt.UpdateUI();

    }

    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }

    public Character GetCharacter()
    {
        return Character;
    }

    public void OnBuyDrink()
    {
        // Calling SetCharacter after the purchase makes the line show the character's new state,
        // such as the drinking icon once the character is in the tavern.
        TavernEntertainmentGroup.BuyDrinkCharacter(Character);
        SetCharacter(Character, TextManager, TavernEntertainmentGroup);
        GeneralSpeechbubble.SpeakLine(Character.GetARandomLine(Personality.SpeechSitutations.BUY_DRINK,TextManager,null));
    }

    public void SetText()
    {
        // Starts from visible info text and button with no icon; the branches below override this
        // default.
        InfoText.gameObject.SetActive(true);
        DrinkingIcon.gameObject.SetActive(false);
        BuyDrinkButton.gameObject.SetActive(true);
    

        // Reasons are checked in order: character state, then gold, then the day. A busy character
        // who also lacks gold shows only the busy text.
        if (Character.GetCurrentCharacterState() != Character.CharacterStates.NORMAL)
        {
            // A character already in the tavern shows the drinking icon instead of the button,
            // with the text in white.
            if (Character.GetCurrentCharacterState() == Character.CharacterStates.IN_TAVERN)
            {
                DrinkingIcon.gameObject.SetActive(true);
                BuyDrinkButton.gameObject.SetActive(false);
                InfoText.color = Color.white;
                InfoText.text = UtilityClass.GetLocalizedStringTextWithVariables(DrinkingTextKey, DrinkingText);
            }
            else
            {
                InfoText.text = CharacterIsBusyText.GetText(TextManager.CurrentLanguage);
            }
        }
        else if (GlobalVariableTable.GetInstance().DrinkingCost > TavernEntertainmentGroup.HubManager.GetGold())
        {

            InfoText.text = NotEnoughGoldText.GetText(TavernEntertainmentGroup.HubManager.TextManager.CurrentLanguage);
        }
        else if (TavernEntertainmentGroup.HubManager.Database.CurrentDay <= 2)
        {
            InfoText.text = UtilityClass.GetLocalizedStringTextWithVariables(NotAvailableTillDayTextKey, NotAvailableTillDayText);
        }
        BuyDrinkPrompt.UpdateUI();
        
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
    }


    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // A controller press buys only while the button is interactable, so it follows the same
        // rules as the mouse button.
        if (BuyDrinkButton.interactable)
        {
            OnBuyDrink();
        }
    }

    public void OnControllerStateChanged(bool connected)
    { }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }

    public bool CanBeSelected()
    {
        return true;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    { }
    
    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    { }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    { }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    { }

    public void OnButtonNorth()
    { }

    public void OnButtonWest()
    { }

    public bool HasTooltip()
    {
        return false;
    }

    public void ShowTooltipController()
    { }
}
