/*
 * A two-state trainings ground window. In the select state it lists recruited characters,
 * optionally only those with skill points above zero, sorted by the CharacterFilter, and fills a
 * virtualized grid from a fixed pool of line widgets. In the teach state it shows one chosen
 * character, steps through the same sorted list with previous/next buttons and hands that
 * character to the TalentTree. CurrentState decides which panel object is active, and UpdateUI
 * refreshes whichever panel matches it. Init must run before InitWindow, and controller buttons
 * act only while their ControllerInputWindow is active.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TrainingsGroundTeachSkillUI : MonoBehaviour, CharacterFilter.ICharacterFilterHandler, OptimizedGridlayout.IOptimizedGridlayoutHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public HubManager HubManager;
    public Trainingsground Trainingsground;
    /// <summary>
    /// Starts at SELECT_CHARACTER, the enum default, and is set before each UpdateUI call, which
    /// reads it to pick the panel.
    /// </summary>
    private TrainingsgroundTeachSkillStates CurrentState;

    public ControllerInputWindow SelectCharacterControllerInputWindow;
    public ControllerInputWindow TeachSkillControllerInputWindow;

    public OptimizedGridlayout SelectCharacterOptimizedLayout;

    public ControllerPrompt TeachSkillPrompt;
    public ControllerPrompt SelectPrompt;

    public Button PreviousCharacterButton;
    public Button NextCharacterButton;

    public List<ControllerPrompt> ControllerPrompts = new List<ControllerPrompt>();

    public GameObject SkillUIGroupPrefab;
    
    public GameObject SelectCharacterPart;
    /// <summary>
    /// Filtered, sorted list shared by the grid callbacks and previous/next navigation; it is
    /// rebuilt by UpdateSelectCharacterPanel and cleared by InitWindow, so any index into it is
    /// stale after a rebuild.
    /// </summary>
    private List<Character> Characters = new List<Character>();

    /// <summary>
    /// Fixed pool of line widgets that SetItems refills with a window of Characters starting at the
    /// grid's lower index.
    /// </summary>
    public List<SkillTrainingLineUI> SkillTrainingLineUIs;
    public Transform SkillTrainingLinesTransform;
    public GameObject SkillTrainingLinePrefab;

    public Button TeachButton;

    /// <summary>
    /// The highlighted grid widget and the character it showed; the character outlives scrolling
    /// and refiltering, while the widget may be reassigned to another character.
    /// </summary>
    public SkillTrainingLineUI CurrentSelectedLine;
    public Character CurrentSelectedCharacter;

    public Toggle OnlySkillpointToggle;

    public CharacterFilter CharacterFilter;


    private enum TrainingsgroundTeachSkillStates
    { 
        SELECT_CHARACTER, TEACH_SKILL,
    }

    public GameObject TeachCharacterPart;
    /// <summary>
    /// Line widget on the teach panel holding the character whose talent tree is loaded.
    /// </summary>
    public SkillTrainingLineUI SelectedCharacter;

    public ForceLayoutRefresh ForceLayoutRefresh;

    public TalentTree TalentTree;

    public GameObject SkillLearnedScreen;
    public GameObject SkillLearnedEffect;
    public HubEffectScreenUI HubEffectScreenUI;
    private TextManager TextManager;
    /// <summary>
    /// Registers this object as handler with the filter, both input windows and the grid, and
    /// initializes every line widget, so it must run before InitWindow or any grid callback.
    /// </summary>
    public void Init(TextManager textManager)
    {
        TextManager = textManager;
        CharacterFilter.Init(this, textManager);
        SelectCharacterControllerInputWindow.SetHandler(this);
        TeachSkillControllerInputWindow.SetHandler(this);

        SelectCharacterOptimizedLayout.SetHandler(this);

        SelectedCharacter.Init(this);
        foreach(SkillTrainingLineUI skillTrainingLineUI in SkillTrainingLineUIs)
        {
            skillTrainingLineUI.Init(this);
        }
    }

    private void UpdatePrompts()
    {
        foreach (ControllerPrompt controllerPrompt in ControllerPrompts)
        {
            controllerPrompt.UpdateUI();
        }
    }

    /// <summary>
    /// Leaves CurrentSelectedCharacter set, so SetItems can re-highlight it when the grid is
    /// refilled.
    /// </summary>
    public void OnBackToSelectCharacter()
    {
        CurrentState = TrainingsgroundTeachSkillStates.SELECT_CHARACTER;
        if (!SelectCharacterPart.activeSelf)
        {
            SelectCharacterPart.SetActive(true);
        }
        if (TeachCharacterPart.activeSelf)
        {
            TeachCharacterPart.SetActive(false);
        }
        UpdateUI();
    }

    /// <summary>
    /// Buttons follow the position in Characters: with 3 characters, index 0 disables previous and
    /// index 2 disables next. A character absent from the list gives index -1, which disables
    /// previous; next stays enabled unless the list is empty.
    /// </summary>
    public void UpdateButton()
    {
        if (SelectedCharacter != null && SelectedCharacter.Character != null)
        {
            if (Characters.IndexOf(SelectedCharacter.Character) <= 0)
            {
                PreviousCharacterButton.interactable = false;
            }
            else
            {
                PreviousCharacterButton.interactable = true;
            }

            if (Characters.IndexOf(SelectedCharacter.Character) >= Characters.Count - 1)
            {
                NextCharacterButton.interactable = false;
            }
            else
            {
                NextCharacterButton.interactable = true;
            }
        }
        else
        {
            PreviousCharacterButton.interactable = false;
            NextCharacterButton.interactable = false;
        }

        // Prompts are refreshed after the buttons so they reflect the new interactable states.
        UpdatePrompts();
    }

    /// <summary>
    /// Rebuilds Characters from the filter's sort of GetCharactersToSort, then re-inits the grid,
    /// which reads its size and items through GetItemsSize and SetItems.
    /// </summary>
    public void UpdateSelectCharacterPanel()
    {
        Characters.Clear();
        Characters.AddRange(CharacterFilter.Sort(GetCharactersToSort(CharacterFilter)));


        SelectCharacterOptimizedLayout.Init();
    }

    /// <summary>
    /// Does nothing at index 0 or when the shown character is absent from the list (index -1).
    /// </summary>
    public void PreviousCharacter()
    {
        int index = Characters.IndexOf(SelectedCharacter.Character);
        if (index > 0)
        {
            SelectedCharacter.SetCharacter(Characters[index - 1], false);
            CurrentState = TrainingsgroundTeachSkillStates.TEACH_SKILL;
            UpdateUI();
        }
    }

    /// <summary>
    /// With the shown character absent, index -1 is below Count - 1 for a non-empty list, so this
    /// jumps to Characters[0].
    /// </summary>
    public void NextCharacter()
    {
        int index = Characters.IndexOf(SelectedCharacter.Character);
        if (index < Characters.Count - 1)
        {
            SelectedCharacter.SetCharacter(Characters[index + 1], false);
            CurrentState = TrainingsgroundTeachSkillStates.TEACH_SKILL;
            UpdateUI();
        }
    }
    
    /// <summary>
    /// A character no longer recruited sends the window back to selection and returns before its
    /// talent tree is loaded.
    /// </summary>
    public void UpdateTeachSkillPanel()
    {
        if (!HubManager.Database.GetRecruitedCharacters().Contains(SelectedCharacter.Character))
        { 
            CurrentState = TrainingsgroundTeachSkillStates.SELECT_CHARACTER;
            UpdateUI();
            return;
        }

        SelectedCharacter.UpdateUI();
        UpdateButton();
        LoadSkillTrees();
    }

    /// <summary>
    /// Called by a line widget; only a different previous line is unselected, so picking the same
    /// line again keeps it highlighted.
    /// </summary>
    public void OnSelectTrainSkillLine(SkillTrainingLineUI skillTrainingLineUI)
    {
        if (CurrentSelectedLine != null && CurrentSelectedLine != skillTrainingLineUI)
        {
            CurrentSelectedLine.UnSelect();
        }
        CurrentSelectedLine = skillTrainingLineUI;
        CurrentSelectedCharacter = skillTrainingLineUI.Character;
        TeachButton.interactable = true;
        SelectPrompt.SetInteractable(true);
    }


    /// <summary>
    /// Opens the teach state for the grid's selected character; the panels are toggled here and
    /// again by UpdateUI, which also loads the panel content.
    /// </summary>
    public void OnTeach()
    {
        SelectedCharacter.SetCharacter(CurrentSelectedCharacter, false);
        CurrentState = TrainingsgroundTeachSkillStates.TEACH_SKILL;

        SelectCharacterPart.SetActive(false);
        TeachCharacterPart.SetActive(true);
        UpdateUI();
        
    }

    public void TriggerSkillLearnedEffect(BaseSkill baseSkill)
    {
       HubEffectScreenUI.TriggerSkillLearnedEffect(baseSkill, SelectedCharacter.Character, TextManager);
    }


    public void OpenCharacterPage()
    {
        HubManager.AdventurerOverviewUI.InitWindow(SelectedCharacter.Character);
    }

    /// <summary>
    /// Each branch calls SetActive only when the active state differs from the target.
    /// </summary>
    public void UpdateUI()
    { 
        switch(CurrentState)
        {
            case TrainingsgroundTeachSkillStates.SELECT_CHARACTER:
                if (!SelectCharacterPart.activeSelf)
                {
                    SelectCharacterPart.SetActive(true);
                }
                if (TeachCharacterPart.activeSelf)
                {
                    TeachCharacterPart.SetActive(false);
                }
                UpdateSelectCharacterPanel();
                break;

            case TrainingsgroundTeachSkillStates.TEACH_SKILL:
                if (SelectCharacterPart.activeSelf)
                {
                    SelectCharacterPart.SetActive(false);
                }
                if (!TeachCharacterPart.activeSelf)
                {
                    TeachCharacterPart.SetActive(true);
                }
                UpdateTeachSkillPanel();
                break;

            default: 
                break;
        }
    }

    /// <summary>
    /// Resets selection and state every time the window opens, then starts controller input on the
    /// select window; OnDisable stops it again.
    /// </summary>
    public void InitWindow()
    {
        Characters.Clear();
        if (CurrentSelectedLine != null)
        {
            CurrentSelectedLine.UnSelect();
            CurrentSelectedLine = null;
        }

        CurrentSelectedCharacter = null;
        CurrentState = TrainingsgroundTeachSkillStates.SELECT_CHARACTER;
        UpdateUI();
        SelectCharacterControllerInputWindow.StartControllerInput();
    }



    public void LoadSkillTrees()
    {
        TalentTree.Init(SelectedCharacter.Character, HubManager, TextManager, this);
    }


    public void HandleSortingDirectionSelected(CharacterFilter characterFilter)
    {
        UpdateSelectCharacterPanel();
    }

    /// <summary>
    /// Returns the database list when the toggle is off; when on, a new list keeps only characters
    /// with GetSkillPoints above zero, e.g. points 0, 2, 1 keep the last two.
    /// </summary>
    public List<Character> GetCharactersToSort(CharacterFilter characterFilter)
    {
        List<Character> characters = HubManager.Database.GetRecruitedCharacters();

        if (OnlySkillpointToggle.isOn)
        {
            characters = characters.Where(character => character.GetSkillPoints() > 0).ToList();
        }

        return characters;
    }

    /// <summary>
    /// Ignored while the object is inactive in the hierarchy. After refiltering, a selected
    /// character that was filtered out is dropped, and the teach button and prompt are disabled.
    /// </summary>
    public void OnToggle(bool boolean)
    {
        if (gameObject.activeInHierarchy)
        {
            UpdateSelectCharacterPanel();
            if (!Characters.Contains(CurrentSelectedCharacter))
            {
                CurrentSelectedCharacter = null;
                TeachButton.interactable = false;
                SelectPrompt.SetInteractable(false);
            }
        }
    }

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return Characters.Count;
    }

    /// <summary>
    /// Widget i shows Characters[lowerIndex + i] or is hidden past the end, e.g. 5 characters, 4
    /// widgets, lowerIndex 3 shows two and hides two. Without a connected controller the old
    /// highlight is cleared and re-applied to the widget now showing CurrentSelectedCharacter; with
    /// one, the highlight is left alone.
    /// </summary>
    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {

        if (CurrentSelectedLine != null && !SelectCharacterControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            CurrentSelectedLine.UnSelect();
            CurrentSelectedLine = null;
        }
        TeachButton.interactable = false;

        for (int i = 0; i < SkillTrainingLineUIs.Count; i++)
        {
            if (lowerIndex + i < Characters.Count)
            {
                SkillTrainingLineUIs[i].gameObject.SetActive(true);
                SkillTrainingLineUIs[i].SetCharacter(Characters[lowerIndex + i], true);
                if ( !SelectCharacterControllerInputWindow.ControllerInputManager.GetConnectState() && Characters[lowerIndex + i] == CurrentSelectedCharacter && CurrentSelectedCharacter != null)
                {
                    CurrentSelectedLine = SkillTrainingLineUIs[i];
                    CurrentSelectedLine.OnSelect();
                }
            }
            else
            {
                SkillTrainingLineUIs[i].gameObject.SetActive(false);
            }
        }

        // Enabled whenever a character is selected, even if it has been scrolled out of the
        // visible widgets.
        TeachButton.interactable = CurrentSelectedCharacter != null;
        SelectPrompt.SetInteractable(TeachButton.interactable);
    }

    /// <summary>
    /// Maps a widget index to its character's position in Characters; returns -1 for a negative
    /// index, an empty list or a character not in the list.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0 || Characters.Count <= 0)
        {
            return -1;
        }
        return Characters.IndexOf(SkillTrainingLineUIs[index].Character);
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
    /// The teach window returns to selection with a click sound; the select window exits the
    /// location instead.
    /// </summary>
    public void OnEastButton()
    {
        if (TeachSkillControllerInputWindow.IsActive())
        {
            HubManager.GlobalSoundManager.PlayButtonClickedSound();
            OnBackToSelectCharacter();
        } else if (SelectCharacterControllerInputWindow.IsActive())
        {
            Trainingsground.ControllerExitLocation();
        }
    }

    private void OnDisable()
    {
        SelectCharacterControllerInputWindow.StopControllerInput();
    }

    public void OnNorthButton()
    {
        if (TeachSkillControllerInputWindow.IsActive())
        {
            HubManager.GlobalSoundManager.PlayButtonClickedSound();
            SelectedCharacter.OpenCharacterWindow();
        }
    }

    /// <summary>
    /// Flips the skill-point toggle, then has the select window recheck its controller selectables,
    /// since the visible lines may have changed.
    /// </summary>
    public void OnWestButton()
    {
        if (SelectCharacterControllerInputWindow.IsActive())
        {
            OnlySkillpointToggle.isOn = !OnlySkillpointToggle.isOn;
            SelectCharacterControllerInputWindow.CheckDisableControllerSelectable();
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
    /// Pages back only in the teach window and only while the matching button is enabled, so
    /// controller paging keeps the bounds set by UpdateButton.
    /// </summary>
    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
        if (TeachSkillControllerInputWindow.IsActive() && PreviousCharacterButton.interactable)
        {
            Trainingsground.GlobalSoundManager.PlayButtonClickedSound();
            PreviousCharacter();
        }
    }

    /// <summary>
    /// Same rule as the left shoulder, paging forward through Characters.
    /// </summary>
    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
        if (TeachSkillControllerInputWindow.IsActive() && NextCharacterButton.interactable)
        {
            Trainingsground.GlobalSoundManager.PlayButtonClickedSound();
            NextCharacter();
        }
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
