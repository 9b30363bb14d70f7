/*
 * Runs a skill-check dialog in two modes. A single check lets the player page through the
 * qualifying characters, sorted by the checked attribute, and roll one die. A group check gives
 * each qualifying character a portrait and a die, and all of them roll together. InitWindow must
 * run first: it resets state, filters characters by required skill tags, fills the texts and
 * animates the panel in. One button first rolls and, once the dice report back through
 * HandleDiceResult, confirms. OnConfirm or Cancel then reports to the caller and hides the window,
 * and the controller callbacks route to these same actions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using MyBox;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

public class SkillCheckWindowUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow SingleSkillcheckControllerInputWindow;
    public ControllerInputWindow GroupSkillcheckControllerInputWindow;
    public ControllerInputWindow GroupSkillcheckSelectControllerInputWindow;
    public RectTransform SingeSkillCheckRectTransform;

    public Sprite AButtonSprite;
    public Sprite XButtonSprite;
    public List<ControllerPrompt> ControllerRollPrompts;
    public List<ControllerPrompt> CancelRollPrompts;

    public List<PortraitUI> SkillCheckPortraits;
    public List<GameObject> UnavailableObjects;
    /// <summary>
    /// Receives the results or the cancel, so it must be set by InitWindow before OnConfirm or
    /// Cancel runs.
    /// </summary>
    public ISkillCheckHandler Caller;
    public bool GroupCheck;
    public int CharacterAmount;

    public List<DiceUI> GroupDiceUIs;
    /// <summary>
    /// Holds the dice that have reported during the current roll. It is cleared on init and on each
    /// roll, and a re-rolled die is taken out until it reports again.
    /// </summary>
    public List<DiceUI> DiceResults = new List<DiceUI>();

    public DiceUI PrimaryDice;
    public List<Button> Buttons;
    public Button PreviousButton;
    public Button NextButton;
    public List<TextMeshProUGUI> AttributeTexts;
    public List<TextMeshProUGUI> ButtonTexts;
    public List<Hotkey> ConfirmHotkeys;
    public LocalizedString RollGameTextKey;
    public LocalizedString ConfirmGameTextKey;
    public LocalizedString AttributeCheckGameTextKey;

    public GameText.GameTextStruct RollGameText;
    public GameText.GameTextStruct ConfirmGameText;
    public GameText.GameTextStruct AttributeCheckGameText;

    public TextMeshProUGUI SingleDCText;
    public TextMeshProUGUI GroupDCText;
    public TextMeshProUGUI SingleCharacterText;
    public SkillCheck SkillCheck;
    public List<Character> Characters;
    public Character SingleCharacter;
    public PortraitUI SinglePortraitUI;
    public GameObject SingleCheckGroup;
    public CanvasGroup SingleCanvasGroup;
    public GameObject PartyCheckGroup;
    public CanvasGroup PartyCanvasGroup;

    public bool Interactable;

    /// <summary>
    /// Stays false until a roll starts. It switches OnClickButton and the South and West controller
    /// buttons from rolling to confirming, and only InitWindow resets it.
    /// </summary>
    private bool DiceRolled;

    private TextManager TextManager;

    /// <summary>
    /// The difficulty level passed to SkillCheck.GetDifficulty to get each die's target.
    /// </summary>
    private int CurrentDifficultyModifier;

    public AudioClipScript AudioClipScript;

    public QuestMapManager QuestMapManager;
    public List<Button> CancelButtons;

    /// <summary>
    /// Prepares the window for one check and overwrites all per-check state, so the window can be
    /// reused by calling this again. The cancellable flag shows and enables every cancel button,
    /// and OnEastButton later reads the first of them.
    /// </summary>
    public void InitWindow(List<Character> characters, SkillCheck skillCheck, ISkillCheckHandler caller, bool groupCheck, TextManager textManager, int difficultyLevel, bool cancellable)
    {
        SingleSkillcheckControllerInputWindow.SetHandler(this);
        GroupSkillcheckControllerInputWindow.SetHandler(this);
        GroupSkillcheckSelectControllerInputWindow.SetHandler(this);

        foreach (Button cancelButton in CancelButtons)
        {
            cancelButton.interactable = cancellable;
            cancelButton.gameObject.SetActive(cancellable);
        }

        CurrentDifficultyModifier = difficultyLevel;
        this.TextManager = textManager;
        DiceResults.Clear();
        foreach (Button button in Buttons)
        {
            button.interactable = true;
        }

        // Reads the player's binding for the exploration interact key from PlayerPrefs, stored
        // under "HOTKEY" plus the hotkey name, and falls back to the standard key when no binding
        // is saved.
        GlobalVariableTable.HotKeyStandardKey hotkey = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.EXPLORATION_HOTKEY_INTERACT);   
        KeyCode keyCode = (KeyCode) PlayerPrefs.GetInt("HOTKEY"+hotkey.Hotkey.ToString(), (int)hotkey.StandardKeycode);
        foreach(TextMeshProUGUI buttonText in ButtonTexts)
        {
            // Without a controller, #KEY becomes the keyboard key in parentheses. With a
            // controller it is blanked, and the roll prompts below show the button instead.
            if (!SingleSkillcheckControllerInputWindow.ControllerInputManager.GetConnectState())
            {
                buttonText.text = UtilityClass.GetLocalizedStringTextWithVariables(RollGameTextKey, RollGameText, new List<VariableReplacer>() { new VariableReplacer("#KEY", "(" + this.TextManager.GetKeyCodeString(keyCode) + ")") });
            }
            else
            {
                buttonText.text = UtilityClass.GetLocalizedStringTextWithVariables(RollGameTextKey, RollGameText, new List<VariableReplacer>() { new VariableReplacer("#KEY", "") });
            }
        }

        // Roll prompts use the A sprite, swapped for its PlayStation counterpart on such a
        // controller. AfterDiceRolls later switches them to the X sprite.
        Sprite buttonSprite = AButtonSprite;
        if (SingleSkillcheckControllerInputWindow.ControllerInputManager.IsPlaystationController())
        {
            buttonSprite = SingleSkillcheckControllerInputWindow.ControllerInputManager.GetControllerPlaystationSprite(AButtonSprite);
        }

        foreach (ControllerPrompt controllerPrompt in ControllerRollPrompts)
        {
            controllerPrompt.ButtonImage.sprite = buttonSprite;
            controllerPrompt.UpdateUI();
        }

        foreach (ControllerPrompt controllerPrompt in CancelRollPrompts)
        {
            controllerPrompt.UpdateUI();
        }

        // Turns the confirm hotkeys back on for the roll stage, since AfterDiceRolls may have
        // turned them off after a failed single check.
        foreach (Hotkey hotkeyObject in ConfirmHotkeys)
        {
            hotkeyObject.enabled = true;
        }
            
        Interactable = true;
        this.SkillCheck = skillCheck;
        foreach (TextMeshProUGUI attributeText in AttributeTexts)
        {
            attributeText.text = UtilityClass.GetLocalizedStringTextWithVariables(AttributeCheckGameTextKey, AttributeCheckGameText, new List<VariableReplacer>() { new VariableReplacer("#ATTRIBUTE", this.TextManager.GetAttributeDescription(skillCheck.AttributeToCheck)) }); ;
        }

        DiceRolled = false;
        // Works on a copy, so dropping unqualified characters leaves the caller's list alone and
        // the loop below can iterate the original while removing from the copy.
        this.Characters = new List<Character>();
        this.Characters.AddRange(characters);
        // Remove characters not fulfilling skill tags
        if (skillCheck.SkillTagRequirements.Count > 0)
        {
            // A character is dropped at its first missing required tag. Example: requirements [A,
            // B] against tags [A] removes it when B is checked.
            foreach(Character character in characters)
            {
                List<SkillTagPassive.SkillTags> availableSkillTags = character.GetAllAvailableSkillTags();

                foreach(SkillTagPassive.SkillTags requiredSkillTag in skillCheck.SkillTagRequirements)
                {
                    if(!availableSkillTags.Contains(requiredSkillTag))
                    {
                        Characters.Remove(character);
                        break;
                    }
                }
            }
        }

        int index = 0;
		// Counts the filtered list, so in a group check portraits, dice and the result count only
		// include characters with the required tags.
		this.CharacterAmount = Characters.Count;
        this.Caller = caller;
        this.GroupCheck = groupCheck;
        CanvasGroup canvasGroup;
        GameObject checkWindow;
        if (GroupCheck)
        {
            GroupDCText.text = skillCheck.GetDifficulty(difficultyLevel).ToString();
            canvasGroup = PartyCanvasGroup;
            checkWindow = PartyCheckGroup;

            this.SingleCharacter = null;
            SingleCheckGroup.gameObject.SetActive(false);
            // index counts every qualifying character, but portraits and dice are filled only
            // while it stays below SkillCheckPortraits.Count. GroupDiceUIs must hold at least as
            // many entries as the portraits used.
            foreach (Character character in Characters)
            {
                if (index < SkillCheckPortraits.Count)
                {
                    SkillCheckPortraits[index].gameObject.SetActive(true);
                    SkillCheckPortraits[index].setCharacter(character);
                    GroupDiceUIs[index].InitDice(character, UtilityClass.GetSkillCheckModifier(skillCheck.AttributeToCheck, character, this.QuestMapManager.GetGeneralSkillcheckBonus()), skillCheck.GetDifficulty(CurrentDifficultyModifier));
                }
                index++;
            }
            if(index < SkillCheckPortraits.Count)
            {
                for (int i = index; i < SkillCheckPortraits.Count; i++)
                {
                    SkillCheckPortraits[i].gameObject.SetActive(false);
                }
            }
            // Shows the first 6 - index placeholders and hides the rest. With 4 characters,
            // entries 0 and 1 appear, and with 6 or more characters all are hidden.
            for (int i = 0; i < UnavailableObjects.Count; i++)
            {   
                if(i < (6 - index))
                {
                    UnavailableObjects[i].gameObject.SetActive(true);
                }
                else
                {
                    UnavailableObjects[i].gameObject.SetActive(false);
                }
            }
            PartyCheckGroup.SetActive(true);
        }
        else
        {
            // Single mode sorts the filtered characters by the checked attribute and shows the
            // first one, so at least one character must qualify.
            Characters = UtilityClass.SortCharactersByAttribute(Characters, SkillCheck.AttributeToCheck);
            SingleDCText.text = skillCheck.GetDifficulty(difficultyLevel).ToString();
            canvasGroup = SingleCanvasGroup;
            checkWindow = SingleCheckGroup;

            PartyCheckGroup.SetActive(false);
            SingleCharacter = Characters[0];
            UpdateSingleCharacter();
            // The window opens on the first sorted character, so there is nothing before it.
            PreviousButton.interactable = false;
            // Uses the filtered count, so Next is enabled only when more than one character
            // qualifies.
            if (CharacterAmount > 1)
            {
                NextButton.interactable = true;
            }
            else
            {
                NextButton.interactable = false;
            }

            // The panel height is set to 640 when a controller is connected and to 609 otherwise,
            // keeping the current width.
            if (SingleSkillcheckControllerInputWindow.ControllerInputManager.GetConnectState())
            {
                SingeSkillCheckRectTransform.sizeDelta = new Vector2(SingeSkillCheckRectTransform.sizeDelta.x, 640);
            }
            else
            {
                SingeSkillCheckRectTransform.sizeDelta = new Vector2(SingeSkillCheckRectTransform.sizeDelta.x, 609);
            }
            SingleCheckGroup.SetActive(true);
        }
            
        // The window is activated before the tween. Over 0.5 s the value moves from -1 to 0, so
        // the panel rises from 20 units below its saved position while alpha goes from 0 to 1.
        // Example: at -0.5 it sits 10 units low at half alpha. The ease-out-back curve can briefly
        // pass the end point.
        this.gameObject.SetActive(true);

        canvasGroup.alpha = 0;
        Vector3 currentYPostion = checkWindow.transform.position;
        LeanTween.value(-1, 0, 0.5f).setOnUpdate((float value) => {
            checkWindow.transform.position = currentYPostion + Vector3.up * (value * 20);
            canvasGroup.alpha = 1 + value;
        }).setEaseOutBack();
    }
    public TextManager GetTextManager()
    {
        return this.TextManager;
    }
    /// <summary>
    /// Locks controller input on this object until RemoveControllerLock runs. It disables
    /// navigation, the main buttons and cancel, clears the old results and starts each die's
    /// RollDice coroutine with a punch-scale tween. The results arrive later through
    /// HandleDiceResult.
    /// </summary>
    public void RollDices()
    {
        this.SingleSkillcheckControllerInputWindow.ControllerInputManager.AddLock(this.gameObject);
        PreviousButton.interactable = false;
        NextButton.interactable = false;
        DiceRolled = true;
        DiceResults.Clear();
        Interactable = false;
        if (GroupCheck)
        {
            // Rolls exactly CharacterAmount group dice, which is the count HandleDiceResult waits
            // for.
            for (int index = 0; index < CharacterAmount; index++)
            {
                StartCoroutine(GroupDiceUIs[index].RollDice());
                LeanTween.scale(GroupDiceUIs[index].gameObject, GroupDiceUIs[index].transform.localScale + Vector3.one * 0.5f, 1f).setEasePunch();
            }
        }
        else
        {
            StartCoroutine(PrimaryDice.RollDice());
            LeanTween.scale(PrimaryDice.gameObject, PrimaryDice.transform.localScale + Vector3.one * 0.5f, 1f).setEasePunch();
        }
        AudioClipScript.PlaySoundOf(0);
        foreach (Button button in Buttons)
        {
            button.interactable = false;
        }

        foreach (Button cancelButton in CancelButtons)
        {
            cancelButton.interactable = false;
        }

        foreach (ControllerPrompt controllerPrompt in ControllerRollPrompts)
        {
            controllerPrompt.UpdateUI();
        }

        foreach (ControllerPrompt controllerPrompt in CancelRollPrompts)
        {
            controllerPrompt.UpdateUI();
        }
    }

    /// <summary>
    /// Re-rolls one die after the results are in. Removing it from DiceResults drops the group
    /// count below CharacterAmount, so its new report refills the count and runs AfterDiceRolls
    /// again. Example: 3 reported, one removed leaves 2, and its new result brings it back to 3.
    /// </summary>
    public void ReRollDice(DiceUI diceUI)
    {
        this.SingleSkillcheckControllerInputWindow.ControllerInputManager.AddLock(this.gameObject);
        PreviousButton.interactable = false;
        NextButton.interactable = false;
        DiceRolled = true;
        DiceResults.Remove(diceUI);
        Interactable = false;
        
        StartCoroutine(diceUI.RollDice());
        LeanTween.scale(diceUI.gameObject, diceUI.transform.localScale + Vector3.one * 0.5f, 1f).setEasePunch();
        AudioClipScript.PlaySoundOf(0);
        foreach (Button button in Buttons)
        {
            button.interactable = false;
        }

        foreach (Button cancelButton in CancelButtons)
        {
            cancelButton.interactable = false;
        }

        foreach(ControllerPrompt controllerPrompt in ControllerRollPrompts)
        {
            controllerPrompt.UpdateUI();
        }

        foreach (ControllerPrompt controllerPrompt in CancelRollPrompts)
        {
            controllerPrompt.UpdateUI();
        }
    }

    /// <summary>
    /// The same button rolls first, then confirms once DiceRolled is set.
    /// </summary>
    public void OnClickButton()
    {
        if (DiceRolled)
        {
            OnConfirm();
        }
        else
        {
            RollDices();
        }
    }

    /// <summary>
    /// Steps forward from the shown character and updates the paging buttons. At the last entry the
    /// index stays put. Example: with 3 characters at index 1, the index becomes 2, Previous is
    /// enabled and Next is disabled.
    /// </summary>
    public void CycleNextCharacter()
    {
        AudioClipScript.PlaySoundOf(1);
        int index = Characters.IndexOf(SingleCharacter);
        if(index < Characters.Count - 1)
        {
            index++;
            SingleCharacter = Characters[index];
        }

        if(index > 0)
        {
            PreviousButton.interactable = true;
        }
        if(index == Characters.Count - 1)
        {
            NextButton.interactable = false;
        }
        UpdateSingleCharacter();
    }

    /// <summary>
    /// Mirrors CycleNextCharacter: at index 0 the index stays put and Previous is disabled.
    /// </summary>
    public void CyclePreviousCharacter()
    {
        AudioClipScript.PlaySoundOf(1);
        int index = Characters.IndexOf(SingleCharacter);
        if (index > 0)
        {
            index--;
            SingleCharacter = Characters[index];
        }

        if(index < Characters.Count - 1)
        {
            NextButton.interactable = true;
        }
        if(index == 0)
        {
            PreviousButton.interactable = false;
        }
        UpdateSingleCharacter();
    }

    /// <summary>
    /// Rebinds the portrait, name and primary die to SingleCharacter. The die's modifier combines
    /// the checked attribute, the character and the quest map's general bonus.
    /// </summary>
    public void UpdateSingleCharacter()
    {
        SinglePortraitUI.setCharacter(SingleCharacter);
        SingleCharacterText.text = SingleCharacter.GetName(TextManager);
        PrimaryDice.InitDice(SingleCharacter, UtilityClass.GetSkillCheckModifier(SkillCheck.AttributeToCheck, SingleCharacter, QuestMapManager.GetGeneralSkillcheckBonus()), SkillCheck.GetDifficulty(CurrentDifficultyModifier));
    }

    /// <summary>
    /// Called as each die reports. In a group check the dice are collected and AfterDiceRolls runs
    /// once all CharacterAmount have reported. In a single check every report runs it directly.
    /// </summary>
    public void HandleDiceResult(DiceUI diceUI)
    {
        if (GroupCheck)
        {
            DiceResults.Add(diceUI);
            if (DiceResults.Count == CharacterAmount)
            {
                AfterDiceRolls();
            }
        }
        else
        {
            AfterDiceRolls();
        }
    }

    /// <summary>
    /// Called by name through Invoke, so renaming it stops the controller lock from being removed.
    /// </summary>
    private void RemoveControllerLock()
    {
        this.SingleSkillcheckControllerInputWindow.ControllerInputManager.RemoveLock(this.gameObject);
    }

    private void AfterDiceRolls()
    {
        foreach (Button button in Buttons)
        {
            button.interactable = true;
        }

        // Releases the lock taken in RollDices or ReRollDice 0.1 s later rather than at once.
        Invoke("RemoveControllerLock", 0.1f);

        GlobalVariableTable.HotKeyStandardKey hotkey = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.EXPLORATION_HOTKEY_INTERACT);
        KeyCode keyCode = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + hotkey.Hotkey.ToString(), (int)hotkey.StandardKeycode);

        foreach (TextMeshProUGUI buttonText in ButtonTexts)
        {
            // After a group check or a successful single roll, #BUTTON shows the key (keyboard) or
            // nothing (controller). After a failed single roll it is always blank.
            if (GroupCheck || PrimaryDice.IsSuccessful())
            {
                if (!SingleSkillcheckControllerInputWindow.ControllerInputManager.GetConnectState())
                {
                    buttonText.text = UtilityClass.GetLocalizedStringTextWithVariables(ConfirmGameTextKey, ConfirmGameText, new List<VariableReplacer>() { new VariableReplacer("#BUTTON", "(" + this.TextManager.GetKeyCodeString(keyCode) + ")") });
                }
                else
                {
                    buttonText.text = UtilityClass.GetLocalizedStringTextWithVariables(ConfirmGameTextKey, ConfirmGameText, new List<VariableReplacer>() { new VariableReplacer("#BUTTON", "") });
                }
            }
            else
            {
                buttonText.text = UtilityClass.GetLocalizedStringTextWithVariables(ConfirmGameTextKey, ConfirmGameText, new List<VariableReplacer>() { new VariableReplacer("#BUTTON", "") });
            }
        }

        // Opens controller selection over the group dice, which OnNorthButton uses to pick a die
        // for spending morale.
        if(GroupCheck)
        {
            GroupSkillcheckSelectControllerInputWindow.StartControllerInput();
        }

        foreach (Hotkey hotkeyObject in ConfirmHotkeys)
        {
            // Confirm hotkeys stay on only for a group check or a successful single roll.
            hotkeyObject.enabled = GroupCheck || PrimaryDice.IsSuccessful();
        }

        Sprite buttonSprite = XButtonSprite;
        if (SingleSkillcheckControllerInputWindow.ControllerInputManager.IsPlaystationController())
        {
            buttonSprite = SingleSkillcheckControllerInputWindow.ControllerInputManager.GetControllerPlaystationSprite(XButtonSprite);
        }

        foreach (ControllerPrompt controllerPrompt in ControllerRollPrompts)
        {
            controllerPrompt.ButtonImage.sprite = buttonSprite;
            controllerPrompt.UpdateUI();
        }
    }

    /// <summary>
    /// Builds one result per reported die in a group check, or one from the primary die in a single
    /// check, then hands them to Caller and hides the window. Group results follow the order in
    /// which the dice reported, not the order of the portraits.
    /// </summary>
    public void OnConfirm()
    {
        List<ISkillCheckHandler.DiceResultStruct> results = new List<ISkillCheckHandler.DiceResultStruct>();
        if(GroupCheck)
        {
            foreach(DiceUI diceUI in DiceResults)
            {
                results.Add(new ISkillCheckHandler.DiceResultStruct() {Character = diceUI.GetCharacter(), Success = diceUI.IsSuccessful()});
            }
        }
        else
        {
            results.Add(new ISkillCheckHandler.DiceResultStruct() {Character = PrimaryDice.GetCharacter(), Success = PrimaryDice.IsSuccessful()});
        }
        Caller.HandleSkillCheckResult(results);
        this.gameObject.SetActive(false);
    }

    public void Cancel()
    {
        Caller.HandleCancel();
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns false both when the character failed and when no die for it has reported. It uses
    /// the first matching die.
    /// </summary>
    public bool GetSingleResult(Character character)
    {
        DiceUI requestedDice = DiceResults.FirstOrDefault(dice => dice.GetCharacter() == character);
        return requestedDice != null && requestedDice.IsSuccessful();
    }

    /// <summary>
    /// These interface callbacks have no action in this window.
    /// </summary>
    public void OnContinueInput()
    {
    }

    public void OnStartInput()
    {
    }

    /// <summary>
    /// Rolls from the controller only before any roll and only while the single or group roll
    /// window is active.
    /// </summary>
    public void OnSouthButton()
    {
        if (!DiceRolled)
        {
            if (GroupSkillcheckControllerInputWindow.IsActive() || SingleSkillcheckControllerInputWindow.IsActive())
            {
                UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
                RollDices();
            }
        }
    }

    /// <summary>
    /// Treats the first cancel button's interactable state as the cancel flag, which InitWindow
    /// sets and rolling clears. At least one cancel button must exist.
    /// </summary>
    public void OnEastButton()
    {
        if (CancelButtons[0].interactable)
        {
            Cancel();
        }
    }

    /// <summary>
    /// Spends morale on a die, but only while that die's morale control is both visible and
    /// interactable.
    /// </summary>
    public void OnNorthButton()
    {
        if (SingleSkillcheckControllerInputWindow.IsActive())
        {
            if (PrimaryDice.SpendMoraleCanvasGroup.gameObject.activeSelf && PrimaryDice.SpendMoraleButton.interactable)
            {
                UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
                PrimaryDice.SpendMoraleToSucceed();
            }
        }
        else if (GroupSkillcheckSelectControllerInputWindow.IsActive())
        {
            // Maps the selected controller element to a group die by list position, so
            // ControllerSelectables must be ordered like GroupDiceUIs. A result of -1 means
            // nothing is selected and the input is skipped.
            int currentIndex = GroupSkillcheckSelectControllerInputWindow.ControllerSelectables.IndexOf(GroupSkillcheckSelectControllerInputWindow.CurrentSelected);
            if (currentIndex >= 0 && currentIndex < GroupDiceUIs.Count)
            {
                DiceUI selectedDiceUI = GroupDiceUIs[currentIndex];
                if (selectedDiceUI.SpendMoraleCanvasGroup.gameObject.activeSelf && selectedDiceUI.SpendMoraleButton.interactable)
                {
                    UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
                    selectedDiceUI.SpendMoraleToSucceed();
                }
            }
        }
    }

    /// <summary>
    /// Confirms whenever a roll has happened, including a failed single roll where the confirm
    /// hotkeys are off.
    /// </summary>
    public void OnWestButton()
    {
        if (DiceRolled)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            OnConfirm();
        }
    }

    public void OnMoveRight()
    {
    }

    public void OnMoveLeft()
    {
    }

    public void OnMoveUp()
    {
    }

    public void OnMoveDown()
    {
    }

    /// <summary>
    /// The shoulder buttons page through characters only when the matching button is interactable,
    /// so they stop at the ends and during a roll.
    /// </summary>
    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
        if (SingleSkillcheckControllerInputWindow.IsActive())
        {
            if (PreviousButton.interactable)
            {
                CyclePreviousCharacter();
            }
        }
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
        if (SingleSkillcheckControllerInputWindow.IsActive())
        {
            if (NextButton.interactable)
            {
                CycleNextCharacter();
            }
        }
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
    }
}
