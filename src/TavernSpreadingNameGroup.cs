/*
 * Drives the tavern screen where a recruited adventurer is picked and then given a title, or has a
 * held title improved, for gold. The window has two parts. The character part lists recruited
 * adventurers through an optimized grid that calls back GetItemsSize, SetItems and
 * GetItemIndexOfSelectedIndex. The title part lists titles in a pool of reused lines, and picking
 * one calls back OnSelect, which prices the action, fills the stage bar and loads the title
 * details. Init must run before InitWindow, since it stores the Database and registers the
 * handlers; UPDATE_UI events and gamepad buttons route into the same methods as mouse clicks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class TavernSpreadingNameGroup : MonoBehaviour, IMessageBoxHandler, IListener, OptimizedGridlayout.IOptimizedGridlayoutHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    private Database Database;
    public HubEffectScreenUI HubEffectScreenUI;
    public TextManager TextManager;
    public GlobalSoundManager GlobalSoundManager;
    //Select character part
    public List<AdventurerTitleLineUI> AdventurerTitleLineUIs;
    public Transform AdventurerTitleLinesGroup;
    public GameObject AdventurerTitleLinePrefab;
    public Tavern Tavern;
    public GameObject SelectCharacterPart;
    public GameObject SelectTitlePart;
    public Button ConfirmSelectedAdventurerPart;
    /// <summary>
    /// Line highlighted in the character part; CurrentSelectedCharacter mirrors its character, and
    /// the two are cleared together whenever the selection is reset.
    /// </summary>
    public AdventurerTitleLineUI CurrentSelectedAdventurerLineUI;
    public Character CurrentSelectedCharacter;



    //Select title part
    public AdventurerTitleLineUI SelectedAdventurerLineUI;
    /// <summary>
    /// Pooled title lines: LoadTitles reuses them in order and instantiates new ones only when the
    /// pool runs out, and it never removes any.
    /// </summary>
    public List<TitleLineUI> TitleLineUIs;
    public Transform TitleLinesGroup;
    public GameObject TitleLinePrefab;
    public TitleLineUI CurrentSelectedTitleLineUI;
    public Button SpreadNameButton;
    public Toggle EligibleToggle;


    public GameObject TitleInfoGroup;
    public TextMeshProUGUI TitleNameText;
    public TextMeshProUGUI DescriptionText;
    public TextMeshProUGUI RequirementsText;
    public TextMeshProUGUI BonusText;

    public GameObject BonusSkillGroup;
    public List<SkillLineUI> SkillLineUIs;
    public ForceLayoutRefresh ForceLayoutRefresh;
    public ForceTextRefresh ForceTextRefresh;

    public LocalizedString TitleAlreadyAssignedTitleGameTextKey;
    public LocalizedString TitleAlreadyAssignedDescriptionGameTextKey;
    public GameText.GameTextStruct TitleAlreadyAssignedTitleGameText;
    public GameText.GameTextStruct TitleAlreadyAssignedDescriptionGameText;
    public MessageBox MessageBox;


    public TextMeshProUGUI SpreadNameButtonText;
    public LocalizedString SpreadNameButtonGameTextKey;
    public LocalizedString ImproveTitleButtonGameTextKey;
    public GameText.GameTextStruct SpreadNameButtonGameText;
    public GameText.GameTextStruct ImproveTitleButtonGameText;
    public HubManager HubManager;
    /// <summary>
    /// Indexed by fame stage; the one button that is not interactable marks the stage whose details
    /// are shown, and GetCurrentDisplayedStage reads that back.
    /// </summary>
    public List<Button> TitleStageButtons;
    public List<Image> TitleStageButtonImages;
    public Image IntermediateProgressImage;
    public Image EndProgressImage;

    //Controller support
    public ControllerInputWindow SelectAdventurerControllerInputWindow;
    public ControllerInputWindow SelectTitleControllerInputWindow;
    public ControllerInputWindow TitleOverviewControllerInputWindow;
    public OptimizedGridlayout AdventurersOptimizedGridLayout;
    public ControllerScrollviewSupport SelectTitleControllerScrollviewSupport;
    public ControllerPrompt SpreadNamePrompt;


    /// <summary>
    /// Stores the shared services, subscribes to UPDATE_UI and registers itself as handler of the
    /// grid and the three controller windows. Lines already in the pools get their controller
    /// hookup here, while lines created later by LoadTitles do it themselves.
    /// </summary>
    public void Init(
        TextManager textManager,
        GlobalSoundManager globalSoundManager,
        Database database,
        EventManager eventManager)
    {
        Database = database;
        TextManager = textManager;
        GlobalSoundManager = globalSoundManager;

        eventManager.addListener(this, Event.EventTypes.UPDATE_UI);

        AdventurersOptimizedGridLayout.SetHandler(this);
        SelectAdventurerControllerInputWindow.SetHandler(this);
        SelectTitleControllerInputWindow.SetHandler(this);
        TitleOverviewControllerInputWindow.SetHandler(this);

        foreach(AdventurerTitleLineUI adventurerTitleLineUI in AdventurerTitleLineUIs)
        {
            adventurerTitleLineUI.ControllerInit();
        }
        foreach(TitleLineUI titleLineUI in TitleLineUIs)
        {
            titleLineUI.ControllerInit();
        }
    }

    public void InitWindow()
    {
        // A line left highlighted from an earlier visit is cleared, so the confirm button starts
        // disabled until OnSelect picks a character.
        if(CurrentSelectedAdventurerLineUI != null)
        {
            CurrentSelectedAdventurerLineUI.UnSelect();
            CurrentSelectedAdventurerLineUI = null;
        }
        CurrentSelectedCharacter = null;
        ConfirmSelectedAdventurerPart.interactable = false;
        SelectCharacterPart.gameObject.SetActive(true);
        SelectTitlePart.SetActive(false);
        LoadAdventurers();
        // The button shows the flat cost up front; when gold falls short, the number is wrapped in
        // colour tags before it fills the #AMOUNT slot.
        int spreadNameCost = GlobalVariableTable.GetInstance().SpreadNameCost;
        string spreadNameCostText = spreadNameCost.ToString();
        if (spreadNameCost > Database.Gold)
        {
            spreadNameCostText = UtilityClass.AddColorTags(spreadNameCostText, false, false);
        }
        SpreadNameButtonText.text = UtilityClass.GetLocalizedStringTextWithVariables(SpreadNameButtonGameTextKey, SpreadNameButtonGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", spreadNameCostText) });

        gameObject.SetActive(true);
        SelectAdventurerControllerInputWindow.StartControllerInput();
        SpreadNamePrompt.UpdateUI();
    }

    

    public void LoadAdventurers()
    {
        AdventurersOptimizedGridLayout.Init();
    }

    /// <summary>
    /// Called by an adventurer line. The previous line is unselected only when it differs, so
    /// clicking the same line again keeps it highlighted, and confirming becomes possible.
    /// </summary>
    public void OnSelect(AdventurerTitleLineUI adventurerTitleLineUI)
    {
        if(CurrentSelectedAdventurerLineUI != null && CurrentSelectedAdventurerLineUI != adventurerTitleLineUI)
        {
            CurrentSelectedAdventurerLineUI.UnSelect();
        }
        CurrentSelectedCharacter = adventurerTitleLineUI.Character;
        CurrentSelectedAdventurerLineUI = adventurerTitleLineUI;
        ConfirmSelectedAdventurerPart.interactable = true;
    }

    public void OpenCharacterPage()
    {
        // Only acts once a character is chosen, so the North button does nothing on an empty
        // selection.
        if(CurrentSelectedCharacter != null)
        {
            HubManager.AdventurerOverviewUI.InitWindow(CurrentSelectedCharacter);
        }
    }

    /// <summary>
    /// Prices the button for the current character and title. Giving a title the character does not
    /// hold costs the flat SpreadNameCost; improving the held title costs (stage + 2) times it, so
    /// with a cost of 100 at stage 1 the button reads 300. The button is enabled only when the
    /// character meets the title's requirements, is not the holder of a title that can no longer be
    /// improved, and has at least the cost in gold.
    /// </summary>
    private void UpdateSpreadNameButton()
    {
        int cost = 0;
        string costText;
        if (CurrentSelectedCharacter.AdventurerTitle != CurrentSelectedTitleLineUI.Title)
        {
            cost = GlobalVariableTable.GetInstance().SpreadNameCost;
            if (cost > Database.Gold)
            {
                costText = UtilityClass.AddColorTags(cost.ToString(), false, false);
            }
            else
            {
                costText = cost.ToString();
            }
            SpreadNameButtonText.text = UtilityClass.GetLocalizedStringTextWithVariables(SpreadNameButtonGameTextKey, SpreadNameButtonGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", costText) });
        }
        else
        {
            cost = (CurrentSelectedTitleLineUI.Title.GetFameStage(CurrentSelectedCharacter) + 2) * GlobalVariableTable.GetInstance().SpreadNameCost;
            if (cost > Database.Gold)
            {
                costText = UtilityClass.AddColorTags(cost.ToString(), false, false);
            }
            else
            {
                costText = cost.ToString();
            }
            SpreadNameButtonText.text = UtilityClass.GetLocalizedStringTextWithVariables(ImproveTitleButtonGameTextKey, ImproveTitleButtonGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", costText) });
        }

        SpreadNameButton.interactable = CurrentSelectedTitleLineUI.Title.CharacterRequirement.DoesCharacterFulfillRequirements(CurrentSelectedCharacter) && !(CurrentSelectedCharacter == CurrentSelectedTitleLineUI.Title.GetAssignedCharacter() && !CurrentSelectedCharacter.AdventurerTitleCanBeImproved()) && !(Database.Gold < cost);
        SpreadNamePrompt.UpdateUI();
    }

    /// <summary>
    /// Shows a picked title for the current character: it unselects the old line, reprices the
    /// button, fills the two progress bars, colours the stage buttons, loads the details at the
    /// character's own stage and moves controller input to the overview.
    /// </summary>
    public void OnSelect(TitleLineUI titleLineUI)
    {
        if(CurrentSelectedTitleLineUI != null && CurrentSelectedTitleLineUI != titleLineUI)
        {
            CurrentSelectedTitleLineUI.UnSelect();
        }
        CurrentSelectedTitleLineUI = titleLineUI;
        TitleInfoGroup.SetActive(true);
        UpdateSpreadNameButton();
        int characterProgress = CurrentSelectedTitleLineUI.Title.GetCharacterProgress(CurrentSelectedCharacter);
        int stage = CurrentSelectedTitleLineUI.Title.GetFameStage(CurrentSelectedCharacter);
        // The intermediate bar fills up to IntermediateFameThreshold and the end bar fills between
        // the two thresholds. With thresholds 10 and 30, a progress of 5 gives 0.5 and 0; a
        // progress of 20 gives 1 and (20 - 10) / (30 - 10) = 0.5; a progress of 30 or more fills
        // both bars.
        if (characterProgress >= GlobalVariableTable.GetInstance().EndFameThreshold)
        {
            IntermediateProgressImage.fillAmount = 1.0f;
            EndProgressImage.fillAmount = 1.0f;
        }
        else if (characterProgress >= GlobalVariableTable.GetInstance().IntermediateFameThreshold)
        {
            IntermediateProgressImage.fillAmount = 1.0f;
            EndProgressImage.fillAmount = (float)(characterProgress - GlobalVariableTable.GetInstance().IntermediateFameThreshold) / (float)(GlobalVariableTable.GetInstance().EndFameThreshold - GlobalVariableTable.GetInstance().IntermediateFameThreshold);
        }
        else
        {
            EndProgressImage.fillAmount = 0.0f;
            IntermediateProgressImage.fillAmount = (float)characterProgress / (float)GlobalVariableTable.GetInstance().IntermediateFameThreshold;
        }
        // Stage 0 turns the first stage image green, stage 1 the first two, and any other stage
        // all of them; the rest are set to black.
        switch (stage)
        {
            case 0:
                for(int i = 0; i < TitleStageButtonImages.Count; i++)
                {
                    if(i < 1)
                    {
                        TitleStageButtonImages[i].color = Color.green;
                    }
                    else
                    {
                        TitleStageButtonImages[i].color = Color.black;
                    }
                }
                break;
            case 1:
                for (int i = 0; i < TitleStageButtonImages.Count; i++)
                {
                    if (i < 2)
                    {
                        TitleStageButtonImages[i].color = Color.green;
                    }
                    else
                    {
                        TitleStageButtonImages[i].color = Color.black;
                    }
                }
                break;
            default:
                {
                    foreach (Image img in TitleStageButtonImages)
                    {
                        img.color = Color.green;
                    }
                    break;
                }
        }
        LoadSelectedTitle(stage);
        TitleOverviewControllerInputWindow.StartControllerInput();
    }

    /// <summary>
    /// Gives the selected title for the flat cost, plays the title effect and returns to the
    /// character part. It also runs when the already-assigned box is confirmed, so the title is
    /// then given to this character even though another character holds it, at the same flat price.
    /// </summary>
    public void SpreadName()
    {
        HubManager.RemoveGold(GlobalVariableTable.GetInstance().SpreadNameCost);
        CurrentSelectedCharacter.SetAdventurerTitle(CurrentSelectedTitleLineUI.Title);
        HubEffectScreenUI.TriggerCharacterTitleGained(CurrentSelectedCharacter, CurrentSelectedTitleLineUI.Title, TextManager);
        OnBack();
        // OnBack hides the title part before its UpdateUI runs, so that refresh is skipped; the
        // adventurer line is refreshed here instead so it shows the new title.
        if(CurrentSelectedAdventurerLineUI != null)
        {
            CurrentSelectedAdventurerLineUI.UpdateUI();
        }
    }

    public void ImproveTitle()
    {
        // Charges the same (stage + 2) multiple that UpdateSpreadNameButton shows, reading the
        // stage before IncreaseFameStage raises it.
        HubManager.RemoveGold((CurrentSelectedTitleLineUI.Title.GetFameStage(CurrentSelectedCharacter) + 2) * GlobalVariableTable.GetInstance().SpreadNameCost);
        CurrentSelectedTitleLineUI.Title.IncreaseFameStage();
        HubEffectScreenUI.TriggerCharacterTitleGained(CurrentSelectedCharacter, CurrentSelectedTitleLineUI.Title, TextManager);
        OnBack();
        if (CurrentSelectedAdventurerLineUI != null)
        {
            CurrentSelectedAdventurerLineUI.UpdateUI();
        }
    }

    /// <summary>
    /// Chooses the action by the title's holder. No holder gives the title; the current character
    /// as holder improves it; any other holder opens a confirm or cancel box whose answer comes
    /// back through HandleOption.
    /// </summary>
    public void OnSpreadNameButton()
    {
        if(CurrentSelectedTitleLineUI.Title.GetAssignedCharacter() == null)
        {
            SpreadName();
        }
        else if(CurrentSelectedTitleLineUI.Title.GetAssignedCharacter() != null && CurrentSelectedTitleLineUI.Title.GetAssignedCharacter() == CurrentSelectedCharacter)
        {
            ImproveTitle();
        }
        else
        {
            MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(TitleAlreadyAssignedTitleGameTextKey, TitleAlreadyAssignedTitleGameText),
                UtilityClass.GetLocalizedStringTextWithVariables(TitleAlreadyAssignedDescriptionGameTextKey, TitleAlreadyAssignedDescriptionGameText),
                    new List<string>() { TextManager.GetTextByID("CONFIRM"), TextManager.GetTextByID("CANCEL") }, this);
        }
    }

    /// <summary>
    /// Returns to the character part. UpdateUI runs after the title part is hidden, so it changes
    /// nothing here.
    /// </summary>
    public void OnBack()
    {
        SelectTitlePart.SetActive(false);
        SelectCharacterPart.SetActive(true);
        UpdateUI();
        SelectTitleControllerInputWindow.StopControllerInput();
    }

    /// <summary>
    /// Moves to the title part for the chosen character: the header line shows it, any old title
    /// selection is dropped, titles are reloaded and the details stay hidden until a title is
    /// picked. The header line is filled first because LoadTitles filters on its character.
    /// </summary>
    public void ConfirmSelectedAdventurer()
    {
        
        SelectedAdventurerLineUI.SetCharacter(CurrentSelectedCharacter, this, false);

        if (CurrentSelectedTitleLineUI != null)
        {
            CurrentSelectedTitleLineUI.UnSelect();
            CurrentSelectedTitleLineUI = null;
        }
        SpreadNameButton.interactable = false;
        SelectCharacterPart.SetActive(false);
        LoadTitles();
        TitleInfoGroup.SetActive(false);
        SelectTitlePart.SetActive(true);
        SelectTitleControllerInputWindow.StartControllerInput();

        // With a controller connected and a title already held, the line for that title is found
        // by ID and selected, and OnSelect then opens its overview.
        if (SelectedAdventurerLineUI.Character.AdventurerTitle != null && SelectTitleControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            foreach(TitleLineUI titleLineUI in TitleLineUIs)
            {
                if(titleLineUI.Title != null && titleLineUI.Title.ID == SelectedAdventurerLineUI.Character.AdventurerTitle.ID)
                {
                    if(SelectTitleControllerInputWindow.ControllerInputManager.GetConnectState())
                    {
                        SelectTitleControllerInputWindow.OnChangeSelected(titleLineUI.ControllerSelectable, false);
                    }
                    else
                    {
                        titleLineUI.OnSelect();
                    }
                    OnSelect(titleLineUI);
                    
                    break;
                }
            }
        }

        SpreadNamePrompt.UpdateUI();
    }

    /// <summary>
    /// Fills title lines in sorted order, skipping titles the character fails whenever the eligible
    /// toggle exists and is on. Each shown line is linked to the line above as a controller
    /// neighbour, so up and down follow the visible order. New lines start with no bottom neighbour
    /// and are registered with scrolling and controller input. Lines past the last shown title are
    /// hidden, not destroyed.
    /// </summary>
    public void LoadTitles()
    {

        int count = 0;
        foreach (AdventurerTitle adventurerTitle in UtilityClass.SortAdventurerTitlesByName(Database.GetAllCurrentAdventurerTitles(), TextManager, CurrentSelectedCharacter))
        {
            if(EligibleToggle == null || !EligibleToggle.isOn || adventurerTitle.CharacterRequirement.DoesCharacterFulfillRequirements(SelectedAdventurerLineUI.Character))
            {
                TitleLineUI titleLineUI = null;

                if (count < TitleLineUIs.Count)
                {
                    titleLineUI = TitleLineUIs[count];
                    TitleLineUIs[count].gameObject.SetActive(true);
                    TitleLineUIs[count].SetCharacter(adventurerTitle, this);
                }
                else
                {
                    titleLineUI = GameObject.Instantiate(TitleLinePrefab, TitleLinesGroup).GetComponent<TitleLineUI>();
                    titleLineUI.ControllerInit();
                    titleLineUI.ControllerSelectable.BottomNeighbor = null;
                    titleLineUI.SetCharacter(adventurerTitle, this);
                    TitleLineUIs.Add(titleLineUI);
                    SelectTitleControllerScrollviewSupport.AddControllerSelectable(titleLineUI.ControllerSelectable);
                    SelectTitleControllerInputWindow.AddControllerSelectable(titleLineUI.ControllerSelectable);
                }

                if (titleLineUI != null)
                {
                    if (count > 0)
                    {
                        titleLineUI.ControllerSelectable.TopNeighbor = TitleLineUIs[count - 1].ControllerSelectable;
                        TitleLineUIs[count - 1].ControllerSelectable.BottomNeighbor = titleLineUI.ControllerSelectable;
                    }
                }

                count++;
            }
        }
        for (int i = count; i < TitleLineUIs.Count; i++)
        {
            TitleLineUIs[i].gameObject.SetActive(false);
        }
        
    }

    /// <summary>
    /// Shows a title's details at the given stage. This can differ from the character's own stage
    /// when the shoulder buttons browse the stages.
    /// </summary>
    public void LoadSelectedTitle(int stage)
    {
        for (int i = 0; i < TitleStageButtons.Count; i++)
        {
            // The button for the shown stage is disabled and serves as the marker of what is
            // displayed.
            if (i == stage)
            {
                TitleStageButtons[i].interactable = false;
            }
            else
            {
                TitleStageButtons[i].interactable = true;
            }
        }
        TitleNameText.text = CurrentSelectedTitleLineUI.Title.GetTitleNameText(TextManager, CurrentSelectedCharacter, stage);
        DescriptionText.text = CurrentSelectedTitleLineUI.Title.GetTitleDescriptionText(TextManager, CurrentSelectedCharacter, stage);

        // Requirements are joined with the enumeration separator and bonuses with line breaks;
        // checking for empty text keeps a separator from leading the list.
        RequirementsText.text = "";
        foreach(SingleRequirement requirement in CurrentSelectedTitleLineUI.Title.CharacterRequirement.Requirements)
        {
            if (RequirementsText.text != "")
            {
                RequirementsText.text += UtilityClass.GetEnumerationSeperator();
            }
            RequirementsText.text += TextManager.GetRequirementDescription(requirement, CurrentSelectedCharacter);
        }

        BonusText.text = "";
        foreach(EquipmentBonus bonus in CurrentSelectedTitleLineUI.Title.GetUnlockedBonus(stage))
        {
            if(BonusText.text != "")
            {
                BonusText.text += "\n";
            }
            BonusText.text += TextManager.GetEquipmentBonusDescription(bonus);
        }

        

        // Skill lines beyond the unlocked count are hidden, and unlocked skills beyond the number
        // of pooled SkillLineUIs are not shown.
        BonusSkillGroup.SetActive(CurrentSelectedTitleLineUI.Title.GetUnlockedSkills(stage).Count > 0);
        for(int i = 0; i < SkillLineUIs.Count; i++)
        {
            if(i < CurrentSelectedTitleLineUI.Title.GetUnlockedSkills(stage).Count)
            {
                SkillLineUIs[i].gameObject.SetActive(true);
                SkillLineUIs[i].SetSkill(CurrentSelectedTitleLineUI.Title.GetUnlockedSkills(stage)[i], CurrentSelectedCharacter, TextManager);
            }
            else
            {
                SkillLineUIs[i].gameObject.SetActive(false);
            }
            
        }

        ForceTextRefresh.RefreshLayout();
        ForceLayoutRefresh.RefreshLayout();
    }

    /// <summary>
    /// Answer from the already-assigned box. Index 0 is CONFIRM, in the order the options were
    /// passed, and any other answer does nothing.
    /// </summary>
    public void HandleOption(int index)
    {
        if(index == 0)
        {
            SpreadName();
        }
    }

    public void HandleConfirm()
    {
        
    }


    /// <summary>
    /// Only acts while the title part is open. If the chosen character is no longer recruited, the
    /// window falls back to the character part with nothing selected. Otherwise the title line, the
    /// adventurer line and its portrait are redrawn.
    /// </summary>
    private void UpdateUI()
    {
        if (SelectTitlePart.gameObject.activeSelf)
        {
            if (!HubManager.Database.GetRecruitedCharacters().Contains(CurrentSelectedCharacter))
            {
                SelectTitlePart.SetActive(false);
                SelectCharacterPart.SetActive(true);
                CurrentSelectedCharacter = null;
                ConfirmSelectedAdventurerPart.interactable = false;
                if (CurrentSelectedAdventurerLineUI != null)
                {
                    CurrentSelectedAdventurerLineUI.UnSelect();
                    LoadAdventurers();
                }
            }
            else
            {
                if (CurrentSelectedTitleLineUI != null)
                {
                    CurrentSelectedTitleLineUI.UpdateUI();
                }
                CurrentSelectedAdventurerLineUI.UpdateUI();
                CurrentSelectedAdventurerLineUI.PortraitUI.setCharacter(CurrentSelectedAdventurerLineUI.Character);

            }
        }
    }

    /// <summary>
    /// Reloads the titles when the filter changes while the window is visible; if the toggle is set
    /// while the window is inactive, both the sound and the reload are skipped.
    /// </summary>
    public void OnToggleEligibleTitles(bool value)
    {
        if (gameObject.activeInHierarchy)
        {
            GlobalSoundManager.PlayButtonClickedSound();
            AdventurerTitle selectedTitle = CurrentSelectedTitleLineUI != null ? CurrentSelectedTitleLineUI.Title : null;
            LoadTitles();
            // The lines are reused, so a selected line that the new filter hides or fills with
            // another title drops the selection, as ConfirmSelectedAdventurer does.
            if (CurrentSelectedTitleLineUI != null && (!CurrentSelectedTitleLineUI.gameObject.activeSelf || CurrentSelectedTitleLineUI.Title != selectedTitle))
            {
                CurrentSelectedTitleLineUI.UnSelect();
                CurrentSelectedTitleLineUI = null;
                SpreadNameButton.interactable = false;
                TitleInfoGroup.SetActive(false);
                SpreadNamePrompt.UpdateUI();
            }
            SelectTitleControllerInputWindow.CheckDisableControllerSelectable();
        }
    }


    /// <summary>
    /// Events that arrive while the object is hidden are ignored.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_UI && gameObject.activeInHierarchy)
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// The grid's item count is the number of recruited characters.
    /// </summary>
    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return Database.GetRecruitedCharacters().Count;
    }

    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        if(!SelectAdventurerControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            if(CurrentSelectedAdventurerLineUI != null)
            {
                CurrentSelectedAdventurerLineUI.UnSelect();
                CurrentSelectedAdventurerLineUI = null;
            }
        }


        for (int i = 0; i < AdventurerTitleLineUIs.Count; i++)
        {
            
            if (lowerIndex + i < Database.GetRecruitedCharacters().Count)
            {
                AdventurerTitleLineUIs[i].gameObject.SetActive(true);
                AdventurerTitleLineUIs[i].SetCharacter(Database.GetRecruitedCharacters()[lowerIndex + i], this, true);

                if(!SelectAdventurerControllerInputWindow.ControllerInputManager.GetConnectState() && Database.GetRecruitedCharacters()[lowerIndex + i] == CurrentSelectedCharacter)
                {
                    CurrentSelectedAdventurerLineUI = AdventurerTitleLineUIs[i];
                    CurrentSelectedAdventurerLineUI.OnSelect();
                }
            }
            else
            {
                AdventurerTitleLineUIs[i].gameObject.SetActive(false);
            }
        }
    }



    /// <summary>
    /// Maps a line index to its character's position in the recruited list. A negative index means
    /// nothing is selected and returns -1; a character no longer in the list also gives -1 from
    /// IndexOf.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0)
        {
            return -1;
        }

        return Database.GetRecruitedCharacters().IndexOf(AdventurerTitleLineUIs[index].Character);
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
    /// East steps back one level: from titles to characters, and from characters out of the tavern.
    /// In the overview it stops the overview's input. The title window is checked before the
    /// overview.
    /// </summary>
    public void OnEastButton()
    {
        if (SelectTitleControllerInputWindow.IsActive())
        {
            OnBack();
        }
        else if (SelectAdventurerControllerInputWindow.IsActive())
        {
            Tavern.ControllerExitLocation();
        }
        else if (TitleOverviewControllerInputWindow.IsActive())
        {
            TitleOverviewControllerInputWindow.StopControllerInput();
        }
    }

    public void OnNorthButton()
    {
        if(SelectTitleControllerInputWindow.IsActive() || TitleOverviewControllerInputWindow.IsActive())
        {
            OpenCharacterPage();
        }
    }

    public void OnWestButton()
    {
        // Setting isOn raises the toggle's value-changed event just as a click does.
        if (SelectTitleControllerInputWindow.IsActive())
        {
            EligibleToggle.isOn = !EligibleToggle.isOn;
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

    /// <summary>
    /// Reads the shown stage back from the single disabled stage button, and returns -1 when every
    /// button is enabled.
    /// </summary>
    private int GetCurrentDisplayedStage()
    {
        for (int i = 0; i < TitleStageButtons.Count; i++)
        {
            if (!TitleStageButtons[i].interactable)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Start acts as the spread name button, but only while that button is enabled.
    /// </summary>
    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        if (TitleOverviewControllerInputWindow.IsActive())
        {
            if (SpreadNameButton.interactable)
            {
                OnSpreadNameButton();
            }
        }
    }

    /// <summary>
    /// Stops character selection input whenever the object is disabled.
    /// </summary>
    private void OnDisable()
    {
        SelectAdventurerControllerInputWindow.StopControllerInput();
    }

    /// <summary>
    /// Steps the shown stage down and wraps below 0 to stage 2; starting from -1, it also lands on
    /// 2.
    /// </summary>
    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
        if (TitleOverviewControllerInputWindow.IsActive())
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            int stage = GetCurrentDisplayedStage();
            stage--;
            if (stage < 0)
            {
                stage = 2;
            }
            LoadSelectedTitle(stage);
        }
    }

    /// <summary>
    /// Steps the shown stage up and stays at 2 at the top; starting from -1, it goes to stage 0.
    /// </summary>
    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
        if (TitleOverviewControllerInputWindow.IsActive())
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            int stage = GetCurrentDisplayedStage();
            stage++;
            if (stage > 2)
            {
                stage = 2;
            }
            LoadSelectedTitle(stage);
        }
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
