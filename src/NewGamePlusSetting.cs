/*
 * Runs the new-game-plus setup window. Init wires the adventurer, item and modifier pages and the
 * controller windows. InitWindow fades in a blocker, shows a loading window and starts Database's
 * NG+ loading coroutine, passing it this window. OnLoadingDone fills the pages, sets the point
 * budget and fades everything back out. Modifier costs reach TotalPoints through OnCost, and
 * UpdateUI enables Start when the points are non-negative or Unlimited is on. OnAccept may show a
 * proposal warning and then an ironman warning before StartNewGamePlus hands the settings, chosen
 * characters and items to GlobalSceneManager. MessageState tells HandleOption which box an answer
 * belongs to.
 */
using Febucci.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using static NGPlusModifierLineUI;
using Steamworks;

public class NewGamePlusSetting : MonoBehaviour, IMessageBoxHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public MessageBox MessageBox;
    public AudioClip SpecialClickSound;

    public List<ControllerInputWindow> ControllerInputWindows = new List<ControllerInputWindow>();
    public GlobalSceneManager GlobalSceneManager;

    public NGPSettingAdventurerPage NGPSettingAdventurerPage;
    public NGPSettingItemPage NGPSettingItemPage;
    public NGPSettingModifierPage NGPSettingModifierPage;


    public List<GeneralButtonUI> Tabs;

    public ControllerPrompt StartNGControllerPrompt;
    public Button StartNGButton;

    public Toggle UnlimitedToggle;

    Database Database;
    TextManager TextManager;
    GlobalSoundManager GlobalSoundManager;

    /// <summary>
    /// Remaining points. OnLoadingDone sets this value, OnCost changes it, and it can go below
    /// zero.
    /// </summary>
    int TotalPoints = 0;
    public TextMeshProUGUI NGTimesText;

    public TextMeshProUGUI RemainingPointsLabel;

    public LocalizedString RemainingPointsTextKey;
    public GameText.GameTextStruct RemainingPointsText;

    public CanvasGroup Blocker;

    public GameObject LoadingWindow;

    public Toggle IronmanToggle;
    private bool Loading;

    SaveData SaveData;

    public enum MessageStates
    {
        IRONMAN_WARNING,
        PROPOSAL_WARNING
    }

    /// <summary>
    /// Records which message box is open, so HandleOption reads the chosen index correctly.
    /// </summary>
    MessageStates MessageState;

    public LocalizedString IronManWarningTitleTextKey;
    public LocalizedString IronManWarningTextKey;
    public LocalizedString ProposalWarningTitleTextKey;
    public LocalizedString ProposalWarningTextKey;

    public SaveSlotWindowUI SaveSlotWindowUI;

    private void OnEnable()
    {
        // While this window is open the save slot window cannot return on Escape, which leaves
        // Escape to this window's Update.
        SaveSlotWindowUI.ToggleCanReturnWithEscape(false);
    }

    private void OnDisable()
    {
        SaveSlotWindowUI.ToggleCanReturnWithEscape(true);
    }

    public void Init(Database database, TextManager textManager, GlobalSoundManager globalSoundManager, GlobalSceneManager globalSceneManager, ControllerInputManager controllerInputManager)
    {
        GlobalSoundManager = globalSoundManager;
        Database = database;
        TextManager = textManager;


        NGPSettingModifierPage.Init(globalSoundManager, this);
        NGPSettingAdventurerPage.Init(textManager, controllerInputManager);
        NGPSettingItemPage.Init(globalSoundManager, this);
        GlobalSceneManager = globalSceneManager;

        foreach (ControllerInputWindow controllerInputWindow in ControllerInputWindows)
        {
            controllerInputWindow.SetHandler(this);
        }
    }

    public void InitWindow(SaveData saveData)
    {
        SaveData = saveData;
        Loading = true;
        // Unlimited is switched off each time the window opens. OnToggleUnlimited ignores that
        // reset if the window is inactive.
        UnlimitedToggle.isOn = false;
        Blocker.alpha = 0f;
        Blocker.gameObject.SetActive(true);
        LoadingWindow.SetActive(false);

        //in
        LeanTween.value(LoadingWindow.gameObject, 0f, 1.0f, .25f).setIgnoreTimeScale(true).setOnUpdate((float value) =>
        {
            Blocker.alpha = value;
        }).setOnComplete(() =>
        {
            LoadingWindow.transform.localScale = Vector3.zero;
            LoadingWindow.SetActive(true);
            LeanTween.scale(LoadingWindow, Vector3.one, .3f).setIgnoreTimeScale(true).setOnComplete(() =>
            {
                Database.StartCoroutine(Database.LoadDataForNGPlus(saveData, this));
            });
        });
    }

    public void OnLoadingDone()
    {
        NGPSettingAdventurerPage.SetCharacters(Database.GetRecruitedCharacters());
        NGPSettingItemPage.SetAvailableItems(Database.GuildInventory);
        // The pages receive the next NG+ count. For example, NPGTimes 2 gives 3, and the label
        // shows "+3".
        NGPSettingModifierPage.SetSettings(Database.NGPSetting.NPGTimes + 1);
        NGTimesText.text = "+" + (Database.NGPSetting.NPGTimes + 1).ToString();
        gameObject.SetActive(true);
        OpenTab(0);
        // The budget is 100 points per NG+ level: NPGTimes 0 gives 100, and NPGTimes 2 gives 300.
        TotalPoints = 100 * (Database.NGPSetting.NPGTimes + 1);
        UpdateUI();

        //out
        LeanTween.scale(LoadingWindow, Vector3.zero, .3f).setIgnoreTimeScale(true).setOnComplete(() =>
        {
            LoadingWindow.SetActive(false);
            LeanTween.value(LoadingWindow.gameObject, 1f, 0f, .25f).setIgnoreTimeScale(true).setOnUpdate((float value) =>
            {
                Blocker.alpha = value;
            }).setOnComplete(() =>
            {
                Blocker.gameObject.SetActive(false);
            });
        });
    }

    public void PlayButtonClicked()
    {
        GlobalSoundManager.PlayButtonClickedSound();
    }

    public void OnToggleUnlimited(bool value)
    {
        // Changes to the toggle while the window is inactive, such as the reset in InitWindow,
        // play no sound and skip the UI refresh.
        if (gameObject.activeInHierarchy)
        {
            GlobalSoundManager.PlayButtonClickedSound();
            UpdateUI();
        }
    }

    public void UpdateUI()
    {
        string pointsString = TotalPoints.ToString();
        if (UnlimitedToggle.isOn)
        {
            // With Unlimited on, a dash replaces the number.
            pointsString = "-";
        }

        // The remaining points are substituted for #POINTS in the localized label.
        RemainingPointsLabel.text = UtilityClass.GetLocalizedStringTextWithVariables(RemainingPointsTextKey, RemainingPointsText, new List<VariableReplacer>() { new VariableReplacer("#POINTS", pointsString) });

        // For example, a budget of 100 and modifiers costing 130 leave -30, which disables Start
        // unless Unlimited is on.
        StartNGButton.interactable = (TotalPoints >= 0 || UnlimitedToggle.isOn);
        StartNGControllerPrompt.SetInteractable(StartNGButton.interactable);
    }

    private void Update()
    {
        // Escape, acted on when the key is released, closes the window only while the game is not
        // paused and the adventurer overview is not showing.
        if (Time.timeScale > 0
            &&
            !NGPSettingAdventurerPage.AdventurerOverviewUINGPlus.gameObject.activeSelf
            &&
            Input.GetKeyUp(KeyCode.Escape))
        {
            GlobalSoundManager.PlayButtonClickedSound();
            OnCancel();
        }
    }

    public void OnCancel()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// A positive cost lowers the points and a negative one raises them. For example, OnCost(-30)
    /// takes 100 to 130.
    /// </summary>
    public void OnCost(int cost)
    {
        TotalPoints -= cost;
        UpdateUI();
    }

    public void OnAccept()
    {
        // The proposal warning comes first. Confirming it in HandleOption leads on to the same
        // ironman check as the else branch.
        if (SettingWouldCauseMoodProblem())
        {
            MessageState = MessageStates.PROPOSAL_WARNING;
            MessageBox.InitWindow(ProposalWarningTitleTextKey.GetLocalizedString(), ProposalWarningTextKey.GetLocalizedString(), new List<string>() { TextManager.GetTextByID("CONFIRM"), TextManager.GetTextByID("CANCEL") }, this);
        }
        else
        {
            // Ironman saves ask a Yes, No or Cancel question, and HandleOption reads the answer as
            // index 0, 1 or 2.
            if (SaveData.SaveDataGeneral.IronMan)
            {
                MessageState = MessageStates.IRONMAN_WARNING;
                MessageBox.InitWindow(IronManWarningTitleTextKey.GetLocalizedString(), IronManWarningTextKey.GetLocalizedString(), new List<string>() { TextManager.YesKey.GetLocalizedString(), TextManager.NoKey.GetLocalizedString(), TextManager.GetTextByID("CANCEL") }, this);

            }
            else
            {
                StartNewGamePlus(false);
            }
        }
    }

    /// <summary>
    /// Returns true when any added character is level 8 or above and neither KeepProposals nor
    /// RestartGrowth is on.
    /// </summary>
    private bool SettingWouldCauseMoodProblem()
    {
        bool characthersOver8 = false;
        foreach (Character character in NGPSettingAdventurerPage.AddedCharacters)
        {
            if (character.GetLevel() >= 8)
            {
                characthersOver8 = true;
                break;
            }
        }

        if (characthersOver8 && !NGPSettingModifierPage.NGPSettings.KeepProposals && !NGPSettingModifierPage.NGPSettings.RestartGrowth)
        {
            return true;
        }

        return false;

    }

    public void StartNewGamePlus(bool ironMan)
    {
        GlobalSoundManager.PlayEffectSound(SpecialClickSound);
        GlobalSoundManager.StopBGM();
        // The Database receives the modifier page's NGPSettings object as the settings for the new
        // run.
        Database.NGPSetting = NGPSettingModifierPage.NGPSettings;
        string targetName = SaveData.SaveName;
        // Ironman starts keep the loaded save's name; every other start takes the next free save
        // name.
        if (!ironMan) //for a new save always use the next save name
        {
            targetName = GlobalSceneManager.GetNextSaveName();
        }
        GlobalSceneManager.StartNewGamePlus(targetName, ironMan, Database, NGPSettingAdventurerPage.AddedCharacters, NGPSettingItemPage.AddedItems);
    }

    public void OpenTab(int index)
    {
        // Every tab is reset to clickable with white text, then the chosen tab is disabled and
        // tinted with its normal color. Index 0 is adventurers, 1 is items and 2 is modifiers.
        foreach (GeneralButtonUI ui in Tabs)
        {
            ui.Button.interactable = true;
            ui.ButtonText.color = Color.white;
        }

        Tabs[index].ButtonText.color = Tabs[index].Button.colors.normalColor;
        Tabs[index].Button.interactable = false;

        switch (index)
        {
            case 0:
                NGPSettingAdventurerPage.InitWindow();
                NGPSettingItemPage.gameObject.SetActive(false);
                NGPSettingModifierPage.gameObject.SetActive(false);
                break;
            case 1:
                NGPSettingAdventurerPage.gameObject.SetActive(false);
                NGPSettingItemPage.InitWindow(TextManager);
                NGPSettingModifierPage.gameObject.SetActive(false);
                break;
            case 2:
                NGPSettingAdventurerPage.gameObject.SetActive(false);
                NGPSettingItemPage.gameObject.SetActive(false);
                NGPSettingModifierPage.gameObject.SetActive(true);
                break;
        }
    }

    public void HandleOption(int index)
    {
        // Under the ironman warning, 0 starts as ironman, 1 starts without ironman and 2 does
        // nothing. Under the proposal warning, only 0 (Confirm) continues; any other index closes
        // without starting.
        switch (MessageState)
        {
            case MessageStates.IRONMAN_WARNING:
                switch (index)
                {
                    case 0:
                        StartNewGamePlus(true);
                        break;
                    case 1:
                        StartNewGamePlus(false);
                        break;
                    case 2:
                        break;
                }
                break;
            case MessageStates.PROPOSAL_WARNING:
                switch (index)
                {
                    case 0:
                        if (SaveData.SaveDataGeneral.IronMan)
                        {
                            MessageState = MessageStates.IRONMAN_WARNING;
                            MessageBox.InitWindow(IronManWarningTitleTextKey.GetLocalizedString(), IronManWarningTextKey.GetLocalizedString(), new List<string>() { TextManager.YesKey.GetLocalizedString(), TextManager.NoKey.GetLocalizedString(), TextManager.GetTextByID("CANCEL") }, this);

                        }
                        else
                        {
                            StartNewGamePlus(false);
                        }
                        break;
                }
                break;
        }
    }

    public void HandleConfirm()
    {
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
    /// The east button closes the window, as Escape does.
    /// </summary>
    public void OnEastButton()
    {
        OnCancel();
    }

    public void OnNorthButton()
    {

    }

    public void OnWestButton()
    {
        // The west button flips Unlimited.
        UnlimitedToggle.isOn = !UnlimitedToggle.isOn;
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

        // Start accepts only when the Start button is enabled, the same points-or-Unlimited
        // condition that UpdateUI sets.
        if (StartNGButton.interactable)
        {
            OnAccept();
        }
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

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {

    }
}
