/*
 * Runs a window that shows one AdventurerParty: its name, emblem, age, leader, synergy bar with
 * bonus icons, and teamwork skill groups, plus a members tab and a formation tab. Init wires the
 * managers and controller handlers once, and InitWindow then points the window at a party.
 * UpdateUI repaints everything from CurrentParty, both on direct calls and on UPDATE_UI events
 * while the window is active. Name and emblem edits run in sub-windows, and emblem edits are
 * staged in TempParty, the two index fields and the colour pickers until AcceptNewEmblem writes
 * them to the party. Left and right navigation reopens the window on the neighbouring entry of
 * Database.AdventurerParties, and controller callbacks route to the same actions depending on
 * which ControllerInputWindow is active.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine.Localization;


public class PartyOverviewUI : MonoBehaviour, IListener, IAdventureSelectionHandler, ColorPicker.IColorPickerHandler, CustomPortraitsWindow.ICustomPortraitsWindowHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public ControllerInputWindow ChangeEmblemControllerInputWindow;
    public ControllerInputWindow ChangeNameControllerInputWindow;
    public ControllerSelectable SelectIconControllerSelectable;
    public ControllerSelectable SelectBackgroundControllerSelectable;

    public LocalizedString LeaderPartySynergyTextKey;

    public LocalizedString PartyIconCountGameTextKey;
    public LocalizedString PartyBackgroundCountGameTextKey;
    public LocalizedString NoLeaderTextKey;

    public LocalizedString AgeGameTextKey;
    public LocalizedString PartyInformationGameTextKey;
    public LocalizedString PartyTeamworkSkillsGameTextKey;

    /// <summary>
    /// Each GameTextStruct is passed together with the LocalizedString key of the same name into
    /// UtilityClass.GetLocalizedStringTextWithVariables.
    /// </summary>
    public GameText.GameTextStruct LeaderPartySynergyText;

    public GameText.GameTextStruct PartyIconCountGameText;
    public GameText.GameTextStruct PartyBackgroundCountGameText;
    public GameText.GameTextStruct NoLeaderText;


    public GameText.GameTextStruct AgeGameText;
    public GameText.GameTextStruct PartyInformationGameText;
    public GameText.GameTextStruct PartyTeamworkSkillsGameText;

    public List<Button> Tabs;

    /// <summary>
    /// Set by InitWindow. UpdateUI and nearly every handler dereference it, so InitWindow must run
    /// before the window is used.
    /// </summary>
    private AdventurerParty CurrentParty;

    /// <summary>
    /// Holds the tab content shown last so OpenTab can hide it before showing another. It is null
    /// until the first OpenTab.
    /// </summary>
    private GameObject OpenedTab;

    public ColorPicker ColorPickerEmblemBackground;
    public ColorPicker ColorPickerEmlem;

    public PartyOverviewMembers PartyOverviewMembers;
    public PartyOverviewFormation PartyOverviewFormation;
    public DraggableAdventurersOverview DraggableAdventurersOverview;

    public TextMeshProUGUI PartyNameText;
    public Image PartyEmblemBackground;
    public Image PartyEmblem;

    public GameObject LeaderObject;
    public TextMeshProUGUI LeaderNameText;

    public TextMeshProUGUI AgeText;


    public Database Database;

    public SimpleToolTipUIV2 SynergyBarTooltip;
    public HubManager HubManager;

    public Image PartySynergyBonus01;
    public Image PartySynergyBonus02;
    public Image PartySynergyBonus03;
    public Image PartySynergyBonus04;

    public Image PartySynergyBar;

    public TextMeshProUGUI PartySynergyText;

    public List<TeamWorkSkillGroupUI> TeamWorkSkillGroupUIs;

    public GameObject TeamworkSkillGroup;
    public GameObject PartyInformationGroup;

    public TextMeshProUGUI PartyInformationText;
    public Button InformationLeftButton;
    public Button InformationRightButton;
    public GameObject InformationPrompts;

    public Button LeftDirectionButton;
    public Button RightDirectionButton;


    public GameObject ChangeNameWindow;

    public TMP_InputField NameInputField;

    public GameObject EmblemWindow;

    public Image ChangeEmblem;
    public Image ChangeEmblemBackgroundColor;

    public TextMeshProUGUI Count;
    public TextMeshProUGUI BackgroundCount;

    /// <summary>
    /// Set by OnChangeEmblem from List.IndexOf on Database.PartyBackgrounds, so it is -1 when the
    /// party's background object is not in that list.
    /// </summary>
    private int ChangeBackgroundIndex;
    /// <summary>
    /// Same as ChangeBackgroundIndex, but for Database.PartyEmblems.
    /// </summary>
    private int ChangeEmblemIndex;

    public CustomPortraitsWindow CustomPortraitsWindow;

    public List<Button> EmblemButtons;
    public List<Button> BackgroundButtons;

    private EventManager EventManager;
    private TextManager TextManager;
    private GlobalSoundManager GlobalSoundManager;

    /// <summary>
    /// One-time wiring that must run before InitWindow. It stores the managers, subscribes to
    /// UPDATE_UI and makes this object the handler of all three controller windows.
    /// </summary>
    public void Init(EventManager eventManager, TextManager textManager, GlobalSoundManager globalSoundManager, Database database)
    {
        ControllerInputWindow.SetHandler(this);

        Database = database;

        GlobalSoundManager = globalSoundManager;

        TextManager = textManager;
        EventManager = eventManager;
        EventManager.addListener(this, Event.EventTypes.UPDATE_UI);

        PartyOverviewMembers.Init();

        PartyOverviewFormation.Init();

        foreach (TeamWorkSkillGroupUI teamWorkSkillGroupUI in TeamWorkSkillGroupUIs)
        {
            teamWorkSkillGroupUI.ControllerInit();
        }

        ChangeEmblemControllerInputWindow.SetHandler(this);
        ChangeNameControllerInputWindow.SetHandler(this);
    }

    /// <summary>
    /// Also used by OnLeftButton and OnRightButton to switch parties, so each switch closes the
    /// name and emblem windows and returns to tab 0. UpdateUI runs before OpenTab so the header is
    /// filled for the new party before the members tab initialises.
    /// </summary>
    public void InitWindow(AdventurerParty adventurerParty)
    {
        CurrentParty = adventurerParty;

        ChangeNameWindow.SetActive(false);
        EmblemWindow.SetActive(false);

        // With the teamwork upgrade the window opens on the teamwork skills panel and shows the
        // arrows and prompts for switching panels. Without it, only the party information panel is
        // reachable.
        if (Database.TeamworkTrainingUpgrade)
        {
            OpenTeamworkskillInfo();
        } else
        {
            OpenPartyInformationInfo();
        }

        InformationLeftButton.gameObject.SetActive(Database.TeamworkTrainingUpgrade);
        InformationRightButton.gameObject.SetActive(Database.TeamworkTrainingUpgrade);
        InformationPrompts.SetActive(Database.TeamworkTrainingUpgrade);

        UpdateUI();

        OpenTab(0);

        // Moving to the last sibling draws the window above its siblings in the same canvas.
        transform.SetAsLastSibling();
        gameObject.SetActive(true);
    }

    private void OpenTeamworkskillInfo()
    {
        PartyInformationGroup.SetActive(false);
        TeamworkSkillGroup.SetActive(true);

        // Both panels share PartyInformationText, so each opener rewrites it with its own
        // localized heading.
        PartyInformationText.text = UtilityClass.GetLocalizedStringTextWithVariables(PartyTeamworkSkillsGameTextKey, PartyTeamworkSkillsGameText);
    }

    private void OpenPartyInformationInfo()
    {
        PartyInformationGroup.SetActive(true);
        TeamworkSkillGroup.SetActive(false);

        PartyInformationText.text = UtilityClass.GetLocalizedStringTextWithVariables(PartyInformationGameTextKey, PartyInformationGameText);
    }

    /// <summary>
    /// Every tab button is made interactable first, and then the opened tab is made
    /// non-interactable so it works as the active marker. Only 0 and 1 open content; any other
    /// value hides the current tab without opening a new one, but is still passed to the controller
    /// category group.
    /// </summary>
    public void OpenTab(int i)
    {
        foreach (Button tab in Tabs)
        {
            tab.interactable = true;
        }

        if (OpenedTab != null)
        {
            OpenedTab.SetActive(false);
        }

        switch (i)
        {
            case 0:
                PartyOverviewMembers.InitWindow(CurrentParty, EventManager, this);
                OpenedTab = PartyOverviewMembers.gameObject;
                Tabs[0].interactable = false;
                break;

            case 1:
                PartyOverviewFormation.InitWindow(CurrentParty.Members, CurrentParty, TextManager);
                OpenedTab = PartyOverviewFormation.gameObject;
                Tabs[1].interactable = false;
                break;
        }

        // Keeps the controller category group on the same index as the visible tab, then rechecks
        // which controller selectables should be disabled.
        ControllerInputWindow.ControllerCategoryGroup.OnChangeCategory(i);
        ControllerInputWindow.CheckDisableControllerSelectable();
    }

    /// <summary>
    /// Registers a lock on the game menu for as long as this window is enabled. OnDisable removes
    /// it.
    /// </summary>
    void OnEnable()
    {
        HubManager.GameMenu.AddGameMenuLocks(gameObject);
    }

    void OnDisable()
    {
        HubManager.GameMenu.RemoveGameMnuLock(gameObject);
    }

    void Update()
    {
        // Escape closes the window only when CanCloseEscape allows it.
        if (Input.GetKeyUp(KeyCode.Escape) && CanCloseEscape())
        {
            HubManager.GlobalSoundManager.PlayButtonClickedSound();
            Close();
        }
    }

    /// <summary>
    /// Escape is left to whatever sits on top: the emblem window, the name window, the adventurer
    /// overview, or the members tab while it is in edit state.
    /// </summary>
    private bool CanCloseEscape()
    {
        return !EmblemWindow.activeSelf && !ChangeNameWindow.activeSelf && !HubManager.AdventurerOverviewUI.gameObject.activeSelf && !PartyOverviewMembers.EditState;
    }

    public void ToggleInformation()
    {
        // Switches to the other panel, judged by whether the party information group is currently
        // shown.
        if (PartyInformationGroup.activeSelf)
        {
            OpenTeamworkskillInfo();
        } else
        {
            OpenPartyInformationInfo();
        }
    }

    public void Close()
    {
        // Fires UPDATE_UI with an empty payload before hiding, so other listeners refresh after
        // any edits made here.
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Checks activeInHierarchy, which is also false when a parent is inactive, whereas handleEvent
    /// only checks activeSelf.
    /// </summary>
    public void PublicUpdateUI()
    {
        if (gameObject.activeInHierarchy)
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// Repaints the whole window from CurrentParty. It fills the synergy tooltip variables, the
    /// header, the leader, the teamwork groups and both tabs, then the synergy bar, the bonus icons
    /// and the party navigation buttons.
    /// </summary>
    private void UpdateUI()
    {
        List<VariableReplacer> partySynergyVariables = new List<VariableReplacer>();

        // The relationship synergy is tagged with the second argument true when it is zero or
        // above and false below zero, and a plus sign is added for non-negative values. For
        // example, 3.5 shows as "+3.5" and -2 shows as "-2".
        float synergy = CurrentParty.GetPartyRelationshipSynergy(Database);

        string synergyString;
        if (synergy >= 0)
        {
            synergyString = UtilityClass.AddColorTags("+" + synergy.ToString("#.##"), true, true);
        }
        else
        {
            synergyString = UtilityClass.AddColorTags(synergy.ToString("#.##"), false, true);
        }

        partySynergyVariables.Add(new VariableReplacer("#RELATION_SYNERGY", synergyString));

        // Any value at or below zero shows as "+0". Only a positive value is formatted, for
        // example 1.25 shows as "+1.25".
        string experienceString = "+0";
        if (CurrentParty.PartyExperienceSynergy > 0)
        {
            experienceString = "+" + CurrentParty.PartyExperienceSynergy.ToString("#.##");
        }

        partySynergyVariables.Add(new VariableReplacer("#EXPERIENCE_SYNERGY", UtilityClass.AddColorTags(experienceString, true, true)));

        // The leader line starts with a newline so it sits on its own line in the tooltip. Without
        // a leader it is an empty string, so the #LEADER_SYNERGY placeholder disappears.
        string leaderString = "";
        if (CurrentParty.Leader != null)
        {
            leaderString = "\n" + UtilityClass.GetLocalizedStringTextWithVariables(LeaderPartySynergyTextKey, LeaderPartySynergyText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", GlobalVariableTable.GetInstance().PartyLeaderAdditionalSynergy.ToString("#.##")) });
        }

        partySynergyVariables.Add(new VariableReplacer("#LEADER_SYNERGY", leaderString));

        SynergyBarTooltip.SetVariableReplacers(partySynergyVariables);

        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        PartyNameText.text = CurrentParty.Name;
        PartyEmblemBackground.sprite = CurrentParty.GetEmblemBackground();
        PartyEmblemBackground.color = CurrentParty.GetBackgroundColor();

        PartyEmblem.sprite = CurrentParty.GetEmblem();
        PartyEmblem.color = CurrentParty.GetEmblemColor();

        AgeText.text = UtilityClass.GetLocalizedStringTextWithVariables(AgeGameTextKey, AgeGameText, new List<VariableReplacer>() { new VariableReplacer("#DAYS", CurrentParty.Age.ToString()) });

        // LeaderObject may be unassigned. When it is present, it is shown only if
        // Database.LeaderUpgrade is set.
        if (LeaderObject != null)
        {
            LeaderObject.SetActive(Database.LeaderUpgrade);
        }

        if (CurrentParty.Leader != null)
        {
            LeaderNameText.text = CurrentParty.Leader.GetName(TextManager);
        }
        else
        {
            LeaderNameText.text = UtilityClass.GetLocalizedStringTextWithVariables(NoLeaderTextKey, NoLeaderText);
        }

        foreach (TeamWorkSkillGroupUI teamWorkSkillGroupUI in TeamWorkSkillGroupUIs)
        {
            teamWorkSkillGroupUI.SetAdventurerParty(CurrentParty, TextManager, Database);
        }

        // Both tabs are refreshed whether or not they are visible.
        PartyOverviewMembers.PublicUpdateUI();
        PartyOverviewFormation.PublicUpdateUI();

        // The variable is reused here for the overall party synergy on a 0–100 scale. For example,
        // 62.5 fills the bar to 0.625 and prints "62.5%".
        synergy = CurrentParty.GetPartySynergy(Database);

        PartySynergyBar.fillAmount = synergy / 100f;
        PartySynergyText.text = synergy.ToString("#.##") + "%";

        // Each bonus icon loses the grey material once synergy reaches its threshold of 25, 50, 75
        // or 100, and a null material restores the default look. At 62.5, icons 1 and 2 show
        // normally while 3 and 4 stay grey.
        if (synergy >= 25f)
        {
            PartySynergyBonus01.material = null;
        }
        else
        {
            PartySynergyBonus01.material = globalVariableTable.GreyShaderMaterial;
        }

        if (synergy >= 50f)
        {
            PartySynergyBonus02.material = null;
        }
        else
        {
            PartySynergyBonus02.material = globalVariableTable.GreyShaderMaterial ;
        }

        if (synergy >= 75)
        {
            PartySynergyBonus03.material = null;
        }
        else
        {
            PartySynergyBonus03.material = globalVariableTable.GreyShaderMaterial;
        }

        if (synergy >= 100)
        {
            PartySynergyBonus04.material = null;
        }
        else
        {
            PartySynergyBonus04.material = globalVariableTable.GreyShaderMaterial;
        }

        // Both arrows are enabled first and then disabled at the ends of the list. With 3 parties
        // and CurrentParty at index 2, left stays on and right goes off. An IndexOf result of -1
        // also turns left off.
        LeftDirectionButton.interactable = true;
        RightDirectionButton.interactable = true;
        if (HubManager.Database.AdventurerParties.IndexOf(CurrentParty) <= 0)
        {
            LeftDirectionButton.interactable = false;
        }

        if (HubManager.Database.AdventurerParties.IndexOf(CurrentParty) >= HubManager.Database.AdventurerParties.Count - 1)
        {
            RightDirectionButton.interactable = false;
        }
    }

    /// <summary>
    /// This is also reached from the back-left shoulder button, bypassing the button's interactable
    /// state, so the bounds check is repeated here. The switch is ignored while the adventurer
    /// overview is open.
    /// </summary>
    public void OnLeftButton()
    {
        if (!HubManager.AdventurerOverviewUI.gameObject.activeSelf)
        {
            int index = HubManager.Database.AdventurerParties.IndexOf(CurrentParty);
            if (index <= 0)
            {
                return;
            }

            GlobalSoundManager.PlayButtonClickedSound();

            InitWindow(HubManager.Database.AdventurerParties[index - 1]);
        }
    }

    /// <summary>
    /// Mirror of OnLeftButton, stepping to index + 1 and stopping at the last party.
    /// </summary>
    public void OnRightButton()
    {
        if (!HubManager.AdventurerOverviewUI.gameObject.activeSelf)
        {
            int index = HubManager.Database.AdventurerParties.IndexOf(CurrentParty);
            if (index >= HubManager.Database.AdventurerParties.Count - 1)
            {
                return;
            }

            GlobalSoundManager.PlayButtonClickedSound();

            InitWindow(HubManager.Database.AdventurerParties[index + 1]);
        }
    }


    /// <summary>
    /// Repaints only for UPDATE_UI and only while this object is active itself.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_UI && gameObject.activeSelf)
        {
            UpdateUI();
        }

    }

    /// <summary>
    /// Pre-fills the field with the current name and disables party navigation while renaming.
    /// </summary>
    public void OnChangeName()
    {
        ChangeNameWindow.gameObject.SetActive(true);
        NameInputField.text = CurrentParty.Name;
        LeftDirectionButton.interactable = false;
        RightDirectionButton.interactable = false;
    }

    /// <summary>
    /// The text is stored as typed. UpdateUI then recomputes the navigation arrows from the party's
    /// position.
    /// </summary>
    public void AcceptNewName()
    {
        CurrentParty.Name = NameInputField.text;
        ChangeNameWindow.SetActive(false);
        UpdateUI();
    }

    public void CancelNameChange()
    {
        ChangeNameWindow.SetActive(false);
    }

    public AdventurerSelectionWindow AdventurerSelectionWindow;

    /// <summary>
    /// The picker is limited to the party's own members, and the choice comes back through
    /// handleAdventurerSelection.
    /// </summary>
    public void OnChangeLeader()
    {
        AdventurerSelectionWindow.InitWindowWithCharacters(this, CurrentParty.Members);
    }

    public void handleAdventurerSelection(Character character)
    {
        CurrentParty.SetLeader(character);
        UpdateUI();
    }

    /// <summary>
    /// Scratch party used only during an emblem edit. It holds the custom images and their file
    /// paths, while the stock choices live in the two index fields and the colours live in the
    /// pickers.
    /// </summary>
    private AdventurerParty TempParty;

    /// <summary>
    /// Seeds the preview, the indices and both colour pickers from CurrentParty. Nothing is written
    /// to the party until AcceptNewEmblem runs.
    /// </summary>
    public void OnChangeEmblem()
    {
        TempParty = new AdventurerParty();

        TempParty.UserBackground = CurrentParty.UserBackground;
        TempParty.UserEmblem = CurrentParty.UserEmblem;
        TempParty.UserBackgroundFilePath = CurrentParty.UserBackgroundFilePath;
        TempParty.UserEmblemFilePath = CurrentParty.UserEmblemFilePath;

        ChangeEmblemBackgroundColor.sprite = CurrentParty.GetEmblemBackground();
        ChangeEmblemBackgroundColor.color = CurrentParty.GetBackgroundColor();

        ChangeEmblem.sprite = CurrentParty.GetEmblem();
        ChangeEmblem.color = CurrentParty.GetEmblemColor();

        ChangeEmblemIndex = Database.PartyEmblems.IndexOf(CurrentParty.GetEmblemScriptableObject());

        ChangeBackgroundIndex = Database.PartyBackgrounds.IndexOf(CurrentParty.GetBackgroundScriptableObject());

        UpdateCountText();

        ColorPickerEmblemBackground.Init(this, CurrentParty.GetBackgroundColor());
        ColorPickerEmlem.Init(this, CurrentParty.GetEmblemColor());
        EmblemWindow.gameObject.SetActive(true);

        // The stock emblem and background arrow buttons are disabled while a custom image of that
        // kind is set, because the custom image takes the preview's place.
        foreach (Button emblemButton in EmblemButtons) {
            emblemButton.interactable = TempParty.UserEmblem == null;
        }

        foreach (Button emblemButton in BackgroundButtons) {
            emblemButton.interactable = TempParty.UserBackground == null;
        }

        LeftDirectionButton.interactable = false;
        RightDirectionButton.interactable = false;
    }

    /// <summary>
    /// CustomPortraitsWindow edits TempParty directly and reports back through
    /// OnCustomPortraitChanged. The west button passes true and the north button passes false.
    /// </summary>
    public void OnCustomPartyImages(bool partyLogo)
    {
        CustomPortraitsWindow.InitWindow(TempParty, this, partyLogo);
    }

    /// <summary>
    /// Shows positions counting from one: index 4 of 12 emblems reads "5/12", and an index of -1
    /// reads "0/12".
    /// </summary>
    public void UpdateCountText()
    {
        Count.text = UtilityClass.GetLocalizedStringTextWithVariables(PartyIconCountGameTextKey, PartyIconCountGameText, new List<VariableReplacer>() { new VariableReplacer("#COUNT", (ChangeEmblemIndex + 1).ToString() + "/" + Database.PartyEmblems.Count.ToString())});
        BackgroundCount.text = UtilityClass.GetLocalizedStringTextWithVariables(PartyBackgroundCountGameTextKey, PartyBackgroundCountGameText, new List<VariableReplacer>() { new VariableReplacer("#COUNT", (ChangeBackgroundIndex + 1).ToString() + "/" + Database.PartyBackgrounds.Count.ToString()) });
    }

    public void CycleEmblemBack()
    {
        GlobalSoundManager.PlayButtonClickedSound();

        // Wraps around: with 12 emblems, stepping back from 0 gives 11. Starting from -1 also
        // lands on the last entry.
        if (ChangeEmblemIndex > 0)
        {
            ChangeEmblemIndex--;
        }
        else
        {
            ChangeEmblemIndex = Database.PartyEmblems.Count - 1;
        }
            
        // While a custom emblem is set, the index still moves but the preview keeps showing the
        // custom image.
        if (TempParty.UserEmblem == null)
        {
            ChangeEmblem.sprite = Database.PartyEmblems[ChangeEmblemIndex].GetSprite();
        } else
        {
            ChangeEmblem.sprite = TempParty.UserEmblem;
        }

        UpdateCountText();
    }

    public void CycleEmblemForward()
    {
        GlobalSoundManager.PlayButtonClickedSound();

        // Wraps from the last index to 0. Starting from -1 moves to 0.
        if (ChangeEmblemIndex < Database.PartyEmblems.Count - 1)
        {
            ChangeEmblemIndex++;
        } else
        {
            ChangeEmblemIndex = 0;
        }

        if (TempParty.UserEmblem == null)
        {
            ChangeEmblem.sprite = Database.PartyEmblems[ChangeEmblemIndex].GetSprite();
        } else
        {
            ChangeEmblem.sprite = TempParty.UserEmblem;
        }

        UpdateCountText();
    }

    public void CycleBackgroundBack()
    {
        GlobalSoundManager.PlayButtonClickedSound();

        // Wraps around like CycleEmblemBack, but for the background list.
        if (ChangeBackgroundIndex > 0)
        {
            ChangeBackgroundIndex--;
        }
        else
        {
            ChangeBackgroundIndex = Database.PartyBackgrounds.Count - 1;
        }

        if (TempParty.UserBackground == null)
        {
            ChangeEmblemBackgroundColor.sprite = Database.PartyBackgrounds[ChangeBackgroundIndex].GetSprite();
        }
        else
        {
            ChangeEmblemBackgroundColor.sprite = TempParty.UserBackground;
        }

        UpdateCountText();

    }

    public void CycleBackgroundForward()
    {
        GlobalSoundManager.PlayButtonClickedSound();

        // Wraps around like CycleEmblemForward, but for the background list.
        if (ChangeBackgroundIndex < Database.PartyBackgrounds.Count - 1)
        {
            ChangeBackgroundIndex++;
        }
        else
        {
            ChangeBackgroundIndex = 0;
        }

        if (TempParty.UserBackground == null)
        {
            ChangeEmblemBackgroundColor.sprite = Database.PartyBackgrounds[ChangeBackgroundIndex].GetSprite();
        }
        else
        {
            ChangeEmblemBackgroundColor.sprite = TempParty.UserBackground;
        }

        UpdateCountText();
    }

    /// <summary>
    /// Everything is written to CurrentParty here. The stock emblem and background are set when one
    /// from the list is selected, and the user images and paths from TempParty are copied on top.
    /// </summary>
    public void AcceptNewEmblem()
    {
        CurrentParty.SetEmblemColor(ColorPickerEmlem.GetCurrentColor());
        CurrentParty.SetBackgroundColor(ColorPickerEmblemBackground.GetCurrentColor());

        // A -1 index, which means the party's object was not found in the list, leaves that stock
        // choice unchanged.
        if (ChangeEmblemIndex >= 0)
        {
            CurrentParty.SetEmblem(Database.PartyEmblems[ChangeEmblemIndex]);
        }
        if (ChangeBackgroundIndex >= 0)
        {
            CurrentParty.SetEmblemBackground(Database.PartyBackgrounds[ChangeBackgroundIndex]);
        }

        // The custom images and paths are copied even when null, so removing a custom image in
        // TempParty also removes it from the party.
        CurrentParty.UserEmblem = TempParty.UserEmblem;
        CurrentParty.UserBackground = TempParty.UserBackground;

        CurrentParty.UserEmblemFilePath = TempParty.UserEmblemFilePath;
        CurrentParty.UserBackgroundFilePath = TempParty.UserBackgroundFilePath;

        EmblemWindow.gameObject.SetActive(false);

        UpdateUI();
    }

    /// <summary>
    /// Discards the staged choices: TempParty, the indices and the picker colours are simply left
    /// behind, and CurrentParty is not touched.
    /// </summary>
    public void CancelNewEmblem()
    {
        EmblemWindow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only tints the preview that matches the picker. The colour actually applied is read from the
    /// pickers in AcceptNewEmblem.
    /// </summary>
    public void OnHandleColorPicked(Color color, ColorPicker colorPicker)
    {
        if (ColorPickerEmblemBackground == colorPicker)
        {
            ChangeEmblemBackgroundColor.color = color;
        } else if (ColorPickerEmlem == colorPicker)
        {
            ChangeEmblem.color = color;
        }
    }

    /// <summary>
    /// A new custom image resets its tint and its picker to white so the image is previewed
    /// untinted, and that white is what AcceptNewEmblem will store. Without a custom image, the
    /// preview returns to the stock sprite at the current index.
    /// </summary>
    public void OnCustomPortraitChanged()
    {
        if (TempParty.UserBackground == null)
        {
            ChangeEmblemBackgroundColor.sprite = Database.PartyBackgrounds[ChangeBackgroundIndex].GetSprite();
        } else
        {
            ChangeEmblemBackgroundColor.sprite = TempParty.UserBackground;
            ChangeEmblemBackgroundColor.color = Color.white;
            ColorPickerEmblemBackground.Init(this, Color.white);
        }

        if (TempParty.UserEmblem == null)
        {
            ChangeEmblem.sprite = Database.PartyEmblems[ChangeEmblemIndex].GetSprite();
        } else
        {
            ChangeEmblem.sprite = TempParty.UserEmblem;
            ChangeEmblem.color = Color.white;
            ColorPickerEmlem.Init(this, Color.white);

        }

        foreach (Button emblemButton in EmblemButtons)
        {
            emblemButton.interactable = TempParty.UserEmblem == null;
        }

        foreach (Button emblemButton in BackgroundButtons)
        {
            emblemButton.interactable = TempParty.UserBackground == null;
        }
    }

    public void OnWindowDisabled()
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

    public void OnEastButton()
    {
        
    }

    /// <summary>
    /// What the north button does depends on which window is active: the main window opens
    /// renaming, the rename window focuses the name field, and the emblem window opens the custom
    /// image dialog when not running on a Steam Deck.
    /// </summary>
    public void OnNorthButton()
    {
        if (ControllerInputWindow.IsActive())
        {
            GlobalSoundManager.PlayButtonClickedSound();
            OnChangeName();
        }
        else if (ChangeNameControllerInputWindow.IsActive())
        {
            GlobalSoundManager.PlayButtonClickedSound();
            RectTransform rectTransform = NameInputField.GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                // Asks Steamworks for a single-line floating gamepad keyboard placed over the
                // input field. The position comes from the field's transform and the size from its
                // RectTransform, both rounded to whole numbers.
                ControllerInputWindow.ControllerInputManager.OnTextInputfieldActivated(Steamworks.EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeSingleLine, Mathf.RoundToInt(NameInputField.transform.position.x), Mathf.RoundToInt(NameInputField.transform.position.y), Mathf.RoundToInt(rectTransform.rect.width), Mathf.RoundToInt(rectTransform.rect.height));
            }

            NameInputField.ActivateInputField();
        }
        else if (ChangeEmblemControllerInputWindow.IsActive() && !ChangeEmblemControllerInputWindow.ControllerInputManager.IsRunningOnSteamDeck())
        {
            GlobalSoundManager.PlayButtonClickedSound();
            OnCustomPartyImages(false);
        }
    }

    /// <summary>
    /// In the main window this opens the emblem editor. In the emblem window, off a Steam Deck, it
    /// opens the custom image dialog with true.
    /// </summary>
    public void OnWestButton()
    {
        if (ControllerInputWindow.IsActive())
        {
            GlobalSoundManager.PlayButtonClickedSound();
            OnChangeEmblem();
        }
        else if (ChangeEmblemControllerInputWindow.IsActive() && !ChangeEmblemControllerInputWindow.ControllerInputManager.IsRunningOnSteamDeck())
        {
            GlobalSoundManager.PlayButtonClickedSound();
            OnCustomPartyImages(true);
        }
    }

    /// <summary>
    /// Horizontal input in the emblem window cycles whichever selector row, icon or background, has
    /// controller focus.
    /// </summary>
    public void OnMoveRight()
    {
        if (ChangeEmblemControllerInputWindow.IsActive() && ChangeEmblemControllerInputWindow.CurrentSelected == SelectIconControllerSelectable)
        {
            CycleEmblemForward();
        }

        if (ChangeEmblemControllerInputWindow.IsActive() && ChangeEmblemControllerInputWindow.CurrentSelected == SelectBackgroundControllerSelectable)
        {
            CycleBackgroundForward();
        }
    }

    public void OnMoveLeft()
    {
        if (ChangeEmblemControllerInputWindow.IsActive() && ChangeEmblemControllerInputWindow.CurrentSelected == SelectIconControllerSelectable)
        {
            CycleEmblemBack();
        }

        if (ChangeEmblemControllerInputWindow.IsActive() && ChangeEmblemControllerInputWindow.CurrentSelected == SelectBackgroundControllerSelectable)
        {
            CycleBackgroundBack();
        }
    }

    /// <summary>
    /// Both front shoulder buttons toggle the info panel, but only when the selected control is
    /// marked NoCategoryInput. Afterwards the selectables are rechecked because the visible panel
    /// has changed.
    /// </summary>
    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
        if (ControllerInputWindow.IsActive() && ControllerInputWindow.CurrentSelected != null && ControllerInputWindow.CurrentSelected.NoCategoryInput)
        {
            GlobalSoundManager.PlayButtonClickedSound();
            ToggleInformation();
            ControllerInputWindow.CheckDisableControllerSelectable();
        }
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
        if (ControllerInputWindow.IsActive() && ControllerInputWindow.CurrentSelected != null && ControllerInputWindow.CurrentSelected.NoCategoryInput)
        {
            GlobalSoundManager.PlayButtonClickedSound();
            ToggleInformation();
            ControllerInputWindow.CheckDisableControllerSelectable();
        }
    }

    /// <summary>
    /// Start confirms whichever edit window is open, checking the emblem window first.
    /// </summary>
    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        if (ChangeEmblemControllerInputWindow.IsActive())
        {
            GlobalSoundManager.PlayButtonClickedSound();
            AcceptNewEmblem();
        }
        else if (ChangeNameControllerInputWindow.IsActive())
        {
            GlobalSoundManager.PlayButtonClickedSound();
            AcceptNewName();
        }
    }

    /// <summary>
    /// The back shoulder buttons page through parties using the same checks as the arrow buttons.
    /// </summary>
    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
        OnLeftButton();
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
        OnRightButton();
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
