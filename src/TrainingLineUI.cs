/*
 * One character row in the level-training tab. SetCharacter binds the character, text manager and
 * owning group, and UpdateUI then fills in the cost, class and level text and decides whether
 * training is allowed. When training is blocked, SetText shows a single reason; otherwise the
 * Train button is shown. OnTrain, reached from the button or a controller press, plays a sound,
 * asks the group to train the character, has the character speak a training line and repaints the
 * row. A right-click or the controller tooltip action opens the character overview window instead.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;


public class TrainingLineUI : MonoBehaviour, IPointerClickHandler, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlight;
    public ControllerPrompt TrainPrompt;

    public AudioClip TrainSound;
    public GeneralSpeechbubbleScript GeneralSpeechbubble;


    /// <summary>
    /// All sound, gold, database and training calls go through this group's HubManager, so
    /// SetCharacter must run before any other method.
    /// </summary>
    private TrainingsGroundTrainingGroupUI TrainingsGroundTrainingGroupUI;

    public Image BackgroundImage;
    public Image TrainingIcon;

    public PortraitUI PortraitUI;

    public TMPro.TextMeshProUGUI ClassText;
    public TMPro.TextMeshProUGUI CostText;
    public TMPro.TextMeshProUGUI InfoText;
    public Button TrainButton;
    public TMPro.TextMeshProUGUI LevelText;
    Character Character;

    public GameText CharacterIsBusyText;
    public GameText NotEnoughGoldText;

    public UnityEngine.Localization.LocalizedString InTrainingTextKey;
    public UnityEngine.Localization.LocalizedString TrainTextKey;
    public UnityEngine.Localization.LocalizedString LevelToHighTextKey;
    public UnityEngine.Localization.LocalizedString LevelUpReadyTextKey;

    public GameText.GameTextStruct InTrainingText;
    public GameText.GameTextStruct TrainText;
    public GameText.GameTextStruct LevelToHighText;
    public GameText.GameTextStruct LevelUpReadyText;


    public PartyBackgroundUI PartyBackgroundUI;

    private TextManager TextManager;

    public void SetCharacter(Character character, TextManager textManager, TrainingsGroundTrainingGroupUI trainingsGroundTrainingGroupUI)
    {
        // Each new binding starts with the speech bubble hidden; OnTrain is what shows it.
        GeneralSpeechbubble.SpeechBubble.gameObject.SetActive(false);

        this.TextManager = textManager;

        this.TrainingsGroundTrainingGroupUI = trainingsGroundTrainingGroupUI;

        this.Character = character;
        this.PortraitUI.setCharacter(character);
        this.PartyBackgroundUI.SetCharacter(character);
        UpdateUI();
    }

    public Character GetCharacter()
    {
        return this.Character;
    }

    public void ControllerInit()
    {
        // Kept separate from SetCharacter; controller callbacks reach this row only after this
        // call.
        this.ControllerSelectable.Init(this);
    }

    /// <summary>
    /// OnTrain checks nothing itself. OnPress only calls it while TrainButton is interactable,
    /// which UpdateUI sets from the blocking test.
    /// </summary>
    public void OnTrain()
    {
        this.TrainingsGroundTrainingGroupUI.HubManager.GlobalSoundManager.PlayEffectSound(TrainSound, false);
        this.TrainingsGroundTrainingGroupUI.TrainCharacter(Character);
        GeneralSpeechbubble.SpeakLine(this.Character.GetARandomLine(Personality.SpeechSitutations.TRAINING, this.TextManager, null));
        // Repainted after TrainCharacter so the row picks up whatever state and gold that call
        // changed.
        UpdateUI();
    }

    public void UpdateUI()
    {
        GlobalVariableTable table = GlobalVariableTable.GetInstance();
        // Cost is TrainingsCostMultiplier times the next level; with a multiplier of 10 and level
        // 4 it is 10 * (4 + 1) = 50, shown in place of #AMOUNT.
        CostText.text = UtilityClass.GetLocalizedStringTextWithVariables(TrainTextKey, TrainText, new System.Collections.Generic.List<VariableReplacer>
        {
            new VariableReplacer("#AMOUNT", (GlobalVariableTable.GetInstance().TrainingsCostMultiplier * (Character.GetLevel() + 1)).ToString())
        });
        ClassText.text = Character.CharacterClass.GetClassName(this.TextManager);
        // Shows the current and next level, for example "4>5".
        LevelText.text = Character.GetLevel().ToString() + ">" + (Character.GetLevel() + 1).ToString();

        // Training is blocked when the character is not NORMAL, cannot be afforded, is at or above
        // MaxLevelTraining, or already has a level-up pending. SetText must test the same
        // conditions to pick the message.
        if (Character.GetCurrentCharacterState() != Character.CharacterStates.NORMAL || (GlobalVariableTable.GetInstance().TrainingsCostMultiplier * (Character.GetLevel() + 1)) > this.TrainingsGroundTrainingGroupUI.HubManager.GetGold() || Character.GetLevel() >= this.TrainingsGroundTrainingGroupUI.HubManager.Database.MaxLevelTraining || Character.LevelUpReady)
        {
            BackgroundImage.color = table.GenericLineUnSelectableColor;
            TrainButton.interactable = false;
            SetText();
        }
        else
        {
            // Hides the icon and InfoText again and re-shows the Train button, which SetText may
            // have hidden on an earlier repaint.
            TrainingIcon.gameObject.SetActive(false);
            BackgroundImage.color = table.GenericLineUnselectedColor;
            TrainButton.gameObject.SetActive(true);
            TrainButton.interactable = true;
            InfoText.gameObject.SetActive(false);
        }

        TrainPrompt.UpdateUI();
    }

    /// <summary>
    /// Resets the shared display to a dark-red info message with the icon and button hidden. Only
    /// the in-training branch then shows the icon and switches to white text.
    /// </summary>
    public void SetText()
    {
        InfoText.gameObject.SetActive(true);
        UnityEngine.Color test;
        // If the colour string fails to parse, InfoText keeps its previous colour.
        if (ColorUtility.TryParseHtmlString(UtilityClass.DARKRED_HEX_COLOR, out test))
        {
            InfoText.color = test;
        }
        TrainingIcon.gameObject.SetActive(false);
        TrainButton.gameObject.SetActive(false);

        // Because these are else-if branches, only the first matching reason is shown. For
        // example, a busy character who also lacks gold gets the busy text, and any non-NORMAL
        // state other than TRAINING gets the generic busy text.
        if (Character.GetCurrentCharacterState() != Character.CharacterStates.NORMAL)
        {
            if (Character.GetCurrentCharacterState() == Character.CharacterStates.TRAINING)
            {
                TrainingIcon.gameObject.SetActive(true);
                TrainButton.gameObject.SetActive(false);
                InfoText.color = UnityEngine.Color.white;
                InfoText.text = UtilityClass.GetLocalizedStringTextWithVariables(InTrainingTextKey, InTrainingText);
            }
            else
            {
                InfoText.text = CharacterIsBusyText.GetText(this.TextManager.CurrentLanguage, null);
            }
        }
        else if ((GlobalVariableTable.GetInstance().TrainingsCostMultiplier * (Character.GetLevel() + 1)) > this.TrainingsGroundTrainingGroupUI.HubManager.GetGold())
        {
            InfoText.text = NotEnoughGoldText.GetText(this.TrainingsGroundTrainingGroupUI.HubManager.TextManager.CurrentLanguage, null);
        }
        else if (Character.GetLevel() >= this.TrainingsGroundTrainingGroupUI.HubManager.Database.MaxLevelTraining)
        {
            InfoText.text = UtilityClass.GetLocalizedStringTextWithVariables(LevelToHighTextKey, LevelToHighText);
        }
        else if (Character.LevelUpReady)
        {
            InfoText.text = UtilityClass.GetLocalizedStringTextWithVariables(LevelUpReadyTextKey, LevelUpReadyText);
        }
        TrainPrompt.UpdateUI();
    }

    

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only the right button is handled here; a left click does nothing in this handler, and
        // training goes through the Train button.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            OpenCharacterWindow();
        }

    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlight.SetActive(true);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        // The button's interactable state, set by UpdateUI, doubles as the eligibility flag for
        // controller presses.
        if (TrainButton.interactable)
        {
            this.TrainingsGroundTrainingGroupUI.HubManager.GlobalSoundManager.PlayButtonClickedSound();
            OnTrain();
        }
    }

    public void OpenCharacterWindow()
    {
        this.TrainingsGroundTrainingGroupUI.HubManager.GlobalSoundManager.PlayButtonClickedSound();
        this.TrainingsGroundTrainingGroupUI.HubManager.AdventurerOverviewUI.InitWindow(Character);
    }

    public void OnControllerStateChanged(bool connected)
    {
        
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlight.SetActive(false);
    }

    /// <summary>
    /// Rows are always reachable by navigation, even when training is blocked.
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

    /// <summary>
    /// Reports a tooltip so the controller's tooltip action reaches ShowTooltipController, which
    /// opens the character overview window.
    /// </summary>
    public bool HasTooltip()
    {
        return true;
    }

    public void ShowTooltipController()
    {
        OpenCharacterWindow();
    }
}
