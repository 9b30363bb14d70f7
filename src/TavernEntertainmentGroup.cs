/*
 * Lists recruited characters in a recycled grid with one buy-drink line per visible slot, and lets
 * the player buy drinks one at a time or for every eligible character at once. InitWindow copies
 * the recruited characters into Characters, which sorting replaces and the grid reads through
 * GetItemsSize and SetItems. Buying a drink sets the character to IN_TAVERN, adds the database's
 * drink mood change, plays a sound and records the character in DrinkingCharacters. The single
 * purchase charges DrinkingCost at once, while buying for everyone first opens a confirmation box
 * and HandleOption charges the summed cost.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class TavernEntertainmentGroup : MonoBehaviour, IMessageBoxHandler, CharacterFilter.ICharacterFilterHandler, ControllerInputWindow.IControllerInputWindowHandler, OptimizedGridlayout.IOptimizedGridlayoutHandler
{
    public Tavern Tavern;

    public OptimizedGridlayout OptimizedGridlayout;
    public ControllerInputWindow ControllerInputWindow;


    public AudioClip DrinkingSound;
    public GameObject BuyDrinkLinePrefab;
    public List<BuyDrinkLineUI> BuyDrinkLineUIs = new();
    public Transform GroupTransform;

    public HubManager HubManager;
    public TextMeshProUGUI DrinkMoodGainText;
    public LocalizedString DrinkMoodGainGameTextKey;
    public LocalizedString BuyDrinkEveyoneGameTextKey;
    public LocalizedString BuyDrinkForEveryoneWarningTitleGameTextKey;
    public LocalizedString BuyDrinkForEveryoneWarningGameTextKey;
    public GameText.GameTextStruct DrinkMoodGainGameText;
    public GameText.GameTextStruct BuyDrinkEveyoneGameText;
    public GameText.GameTextStruct BuyDrinkForEveryoneWarningTitleGameText;
    public GameText.GameTextStruct BuyDrinkForEveryoneWarningGameText;
    public TextMeshProUGUI BuyDrinkEveryoneText;
    public Button BuyDrinkEveryoneButton;
    public ControllerPrompt BuyDrinkEveryoneControllerPrompt;

    /// <summary>
    /// Kept from Init for the confirm and cancel labels of the message box.
    /// </summary>
    TextManager TextManager;

    public CharacterFilter CharacterFilter;

    /// <summary>
    /// Characters shown in the grid, in the current sort order.
    /// </summary>
    List<Character> Characters = new();

    /// <summary>
    /// Registers this object as handler of the input window and grid, and prepares the filter and
    /// every line.
    /// </summary>
    public void Init(TextManager textManager)
    {
        ControllerInputWindow.SetHandler(this);
        OptimizedGridlayout.SetHandler(this);

        TextManager = textManager;


        CharacterFilter.Init(this, textManager);

        foreach (BuyDrinkLineUI buyDrinkLineUI in BuyDrinkLineUIs)
        {
            buyDrinkLineUI.ControllerInit();
        }
    }

    public void InitWindow()
    {
        // The #AMOUNT placeholder is replaced by the mood value of the database's drink mood
        // change.
        DrinkMoodGainText.text = UtilityClass.GetLocalizedStringTextWithVariables(DrinkMoodGainGameTextKey, DrinkMoodGainGameText, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", HubManager.Database.DrinkMoodChange.GetMoodValue().ToString()) });
        // Refilled from the database on every opening, so an earlier sort order is not kept.
        Characters.Clear();
        Characters.AddRange(HubManager.Database.GetRecruitedCharacters());

        UpdateUI();
        
        gameObject.SetActive(true);
    }

    private void UpdateUI()
    {
        // Rebuilds the grid from Characters and refreshes the buy-for-everyone button.
        OptimizedGridlayout.Init();
        UpdateBuyDrinkForEveryone();
    }

    /// <summary>
    /// Does nothing while the window is hidden.
    /// </summary>
    public void PublicUpdateUI()
    {
        if (gameObject.activeSelf)
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// The total is DrinkingCost times the number of eligible characters; e.g. 3 eligible at 5 gold
    /// gives 15, and the button works only with at least one eligible and 15 gold or more.
    /// </summary>
    public void UpdateBuyDrinkForEveryone()
    {
        int costs = 0;
        bool buyDrinkForEveryoneButtonInteractable = false;

        foreach (Character character in HubManager.Database.GetRecruitedCharacters())
        {
            if (UtilityClass.CanBuyDrink(character, HubManager.Database))
            {
                costs += GlobalVariableTable.GetInstance().DrinkingCost;
                buyDrinkForEveryoneButtonInteractable = true;
            }
        }

        BuyDrinkEveryoneButton.interactable = buyDrinkForEveryoneButtonInteractable && (costs <= HubManager.GetGold());
        BuyDrinkEveryoneText.text = UtilityClass.GetLocalizedStringTextWithVariables(BuyDrinkEveyoneGameTextKey, BuyDrinkEveyoneGameText, new List<VariableReplacer> { new VariableReplacer("#COST", costs.ToString())});
        BuyDrinkEveryoneControllerPrompt.UpdateUI();
    }

    /// <summary>
    /// Only asks for confirmation; the purchase happens in HandleOption when the first option,
    /// CONFIRM, is picked.
    /// </summary>
    public void BuyDrinkForEveryone()
    {
        HubManager.MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(BuyDrinkForEveryoneWarningTitleGameTextKey, BuyDrinkForEveryoneWarningTitleGameText),
            UtilityClass.GetLocalizedStringTextWithVariables(BuyDrinkForEveryoneWarningGameTextKey, BuyDrinkForEveryoneWarningGameText),
            new List<string> { this.TextManager.GetTextByID("CONFIRM"), this.TextManager.GetTextByID("CANCEL") }, this);
    }

    /// <summary>
    /// Charges one DrinkingCost without checking gold here, then refreshes the buy-for-everyone
    /// total.
    /// </summary>
    public void BuyDrinkCharacter(Character character)
    {
        BuyDrinkCharacterSimple(character);

        HubManager.RemoveGold(GlobalVariableTable.GetInstance().DrinkingCost);

        UpdateBuyDrinkForEveryone();
    }

    /// <summary>
    /// Shared by both purchase paths and charges nothing itself.
    /// </summary>
    public void BuyDrinkCharacterSimple(Character character)
    {
        character.SetCharacterState(Character.CharacterStates.IN_TAVERN);
        character.AddMoodChange(HubManager.Database.DrinkMoodChange);

        HubManager.GlobalSoundManager.PlayEffectSound(DrinkingSound);

        HubManager.Database.DrinkingCharacters.Add(character);
    }

    /// <summary>
    /// Index 0 matches CONFIRM, the first option passed to the message box; CANCEL does nothing.
    /// </summary>
    public void HandleOption(int index)
    {
        if (index == 0)
        { // confirm
            int costs = 0;

            // Eligibility is checked before BuyDrinkCharacterSimple changes the state, and the
            // gold for all drinks is removed once after the loop.
            foreach (Character character in Characters)
            {
                if (UtilityClass.CanBuyDrink(character, HubManager.Database))
                {
                    costs += GlobalVariableTable.GetInstance().DrinkingCost;
                    BuyDrinkCharacterSimple(character);
                }
            }
            HubManager.RemoveGold(costs);

            UpdateUI();
        }

    }

    public void HandleConfirm()
    {
    }

    /// <summary>
    /// Characters is replaced by the sorted list before the grid is rebuilt.
    /// </summary>
    public void HandleSortingDirectionSelected(CharacterFilter characterFilter)
    {
        Characters = CharacterFilter.Sort(Characters);

        UpdateUI();
    }

    public List<Character> GetCharactersToSort(CharacterFilter characterFilter)
    {
        return Characters;
    }

    public void OnContinueInput()
    {
        
    }

    public void OnStartInput()
    {
        
    }

    public void OnSouthButton()
    {
        
    }

    /// <summary>
    /// Leaves the tavern location.
    /// </summary>
    public void OnEastButton()
    {
        Tavern.ControllerExitLocation();
    }

    public void OnNorthButton()
    {
        
    }

    /// <summary>
    /// Opens the confirmation only when the buy-for-everyone button is interactable.
    /// </summary>
    public void OnWestButton()
    {
        if (BuyDrinkEveryoneButton.interactable)
        {
            BuyDrinkForEveryone();
        }
        
    }
    public void OnMoveRight()
    {
        
    }
    public void OnMoveLeft()
    {
        
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return Characters.Count;
    }

    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        for (int i = 0; i < BuyDrinkLineUIs.Count; i++)
        {
            if (lowerIndex + i < Characters.Count)
            {
                BuyDrinkLineUIs[i].gameObject.SetActive(true);
                BuyDrinkLineUIs[i].SetCharacter(Characters[lowerIndex + i], HubManager.TextManager, this);
            }
            else
            {
                BuyDrinkLineUIs[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Turns a line index into a position in Characters by looking up that line's character; a
    /// negative index gives -1.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0)
        {
            return -1;
        }
        return Characters.IndexOf(BuyDrinkLineUIs[index].GetCharacter());
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
       
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnMoveUp()
    {
        
    }

    public void OnMoveDown()
    {
        
    }

    /// <summary>
    /// Uses the highlighted selectable's position as a line index and shows that line's mood
    /// tooltip if the line exists and is visible.
    /// </summary>
    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
        if (ControllerInputWindow.IsActive())
        {
            int selected = ControllerInputWindow.ControllerSelectables.IndexOf(ControllerInputWindow.CurrentSelected);
            if (selected >= 0 && selected < BuyDrinkLineUIs.Count)
            {
                if (BuyDrinkLineUIs[selected].gameObject.activeSelf)
                {
                    BuyDrinkLineUIs[selected].MoodUI.ShowControllerTooltip();
                }
            }
        }
    }
}
