/*
 * Drives a two-step screen for retraining recruited characters into new classes: first a filtered,
 * sorted grid of characters, then a panel of learnable classes for the chosen one. CurrentState
 * picks which panel is shown and which refresh UpdateUI runs. SetSelectionPart rebuilds the
 * private Characters list, which both the grid callbacks and previous/next paging read.
 * OnSelectCharacterToTeach fills three tiered pools of class buttons, reusing or instantiating
 * them, and wires their controller neighbours in rows of six. Init must run before InitWindow
 * because it registers this object as handler of the input windows, grid and filter. Training adds
 * a ClassTraining to the database and removes the class cost from gold.
 */
using System.Collections.Generic;
using System.Linq;
using MyBox;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;

public class TeachClassGroupUI : MonoBehaviour, CharacterFilter.ICharacterFilterHandler,
    OptimizedGridlayout.IOptimizedGridlayoutHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    /// <summary>
    /// SELECT_CHARACTER shows SelectionPart and makes UpdateUI rebuild the character grid;
    /// TEACH_CLASS shows TeachClassPart and makes UpdateUI re-check the Train button and the
    /// previous/next buttons.
    /// </summary>
    public enum TeachClassStates
    {
        SELECT_CHARACTER,
        TEACH_CLASS,
    }

    public ControllerInputWindow SelectCharacterControllerInputWindow;

    public ControllerInputWindow TeachClassControllerInputWindow;
    public ControllerScrollviewSupport TeachClassControllerScrollviewSupport;

    public OptimizedGridlayout OptimizedGridlayout;

    public ControllerPrompt SelectToTeachPrompt;
    public ControllerPrompt SelectClassPrompt;
    public ControllerPrompt ConfirmClassPrompt;
    public Trainingsground Trainingsground;

    public Button PreviousCharacterButton;
    public Button NextCharacterButton;
    public ControllerPrompt PreviousCharacterPrompt;
    public ControllerPrompt NextCharacterPrompt;

    public TeachClassStates CurrentState = TeachClassStates.SELECT_CHARACTER;

    public GameObject SelectionPart;

    /// <summary>
    /// Fixed pool of row widgets the grid fills; SetItems hides rows past the end of Characters, so
    /// the pool size caps how many characters show at once.
    /// </summary>
    public List<ClassTrainingLineUI> ClassTrainingLineUIs;

    public GameObject ClassTrainingPrefab;
    public Transform ClassTrainingLinesTransform;

    /// <summary>
    /// The highlighted row and the character it showed are kept separately because rows are reused
    /// while scrolling, and SetItems re-finds the row by character.
    /// </summary>
    public ClassTrainingLineUI CurrentSelectedLine;
    public Character CurrentSelectedCharacter;

    public Button SelectToTeachButton;

    public CharacterFilter CharacterFilter;

    public Toggle OnlyHigherClassesToggle;


    /// <summary>
    /// Filtered and sorted snapshot of recruited characters. Its order drives the grid,
    /// GetItemIndexOfSelectedIndex and previous/next paging, and only SetSelectionPart rebuilds it.
    /// </summary>
    private List<Character> Characters = new List<Character>();

    public GameObject TeachClassPart;
    public GameObject ClasslearnUIPrefab;

    /// <summary>
    /// Row in the teach panel showing the character being retrained; its Character is what
    /// training, paging and the recruited check act on.
    /// </summary>
    public ClassTrainingLineUI SelectedCharacterLine;


    /// <summary>
    /// Button pools per tier, grown on demand by OnSelectCharacterToTeach and never shrunk; surplus
    /// buttons are only deactivated.
    /// </summary>
    public List<ClassLearnUIButton> NoviceClassLearnUIButtons;
    public Transform NoviceClassLearnTransform;

    public List<ClassLearnUIButton> VeteranClassLearnUIButtons;
    public Transform VeteranClassLearnTransform;

    public List<ClassLearnUIButton> MasterClassLearnUIButtons;
    public Transform MasterClassLearnTransform;
    /// <summary>
    /// Class picked in the teach panel, or null; it is reset whenever a new character is chosen,
    /// and OnTrain needs it non-null.
    /// </summary>
    public ClassLearnUIButton CurrentSelectClassLearnUIButton;


    public Button TeachClassButton;


    public HubManager HubManager;

    public CharacterClassDetailsUI ClassOverviewUI;

    private TextManager TextManager;

    /// <summary>
    /// Registers this object as handler for both input windows, the grid and the filter, and
    /// initialises every row and class button in the lists at that time; buttons instantiated later
    /// are initialised where they are created.
    /// </summary>
    public void Init(TextManager textManager)
    {
        SelectCharacterControllerInputWindow.SetHandler(this);
        TeachClassControllerInputWindow.SetHandler(this);
        OptimizedGridlayout.SetHandler(this);
        TextManager = textManager;
        foreach (var classTrainingLine in ClassTrainingLineUIs)
        {
            classTrainingLine.Init(this);
        }

        foreach (var classLearnUiButton in NoviceClassLearnUIButtons)
        {
            classLearnUiButton.Init(this);
        }

        foreach (var classLearnUiButton in VeteranClassLearnUIButtons)
        {
            classLearnUiButton.Init(this);
        }

        foreach (var classLearnUiButton in MasterClassLearnUIButtons)
        {
            classLearnUiButton.Init(this);
        }

        SelectedCharacterLine.Init(this);
        CharacterFilter.Init(this, textManager);
    }

    /// <summary>
    /// Opens the window at the character list. Characters is cleared here, then refilled by
    /// SetSelectionPart, and UpdateUI in SELECT_CHARACTER state rebuilds it once more, so the grid
    /// matches the current filter.
    /// </summary>
    public void InitWindow()
    {
        Characters.Clear();

        CurrentState = TeachClassStates.SELECT_CHARACTER;

        SelectionPart.SetActive(true);
        TeachClassPart.SetActive(false);
        SetSelectionPart();

        UpdateUI();
        UpdateText();
        SelectCharacterControllerInputWindow.StartControllerInput();
    }

    public void SetSelectionPart()
    {
        Characters.Clear();
        // The filter sorts whatever GetCharactersToSort returns, so the higher-classes toggle is
        // applied before sorting.
        Characters.AddRange(CharacterFilter.Sort(GetCharactersToSort(CharacterFilter)));

        // The grid is re-initialised after Characters is refilled, since its handler callbacks
        // below read that list.
        OptimizedGridlayout.Init();
    }

    /// <summary>
    /// Enables paging only where a neighbour exists in Characters. IndexOf yields -1 for a
    /// character filtered out of the list. Previous is then off. With three characters Next stays
    /// on, since -1 is below 2, and NextCharacter would then move to the first one.
    /// </summary>
    public void UpdateButton()
    {
        if (SelectedCharacterLine != null && SelectedCharacterLine.Character != null)
        {
            if (Characters.IndexOf(SelectedCharacterLine.Character) <= 0)
            {
                PreviousCharacterButton.interactable = false;
            }
            else
            {
                PreviousCharacterButton.interactable = true;
            }

            if (Characters.IndexOf(SelectedCharacterLine.Character) >= Characters.Count - 1)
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

        PreviousCharacterPrompt.UpdateUI();
        NextCharacterPrompt.UpdateUI();
    }


    public LocalizedString TrainingDurationGameTextKey;

    public GameText.GameTextStruct TrainingDurationGameText;

    public TMPro.TextMeshProUGUI TrainingDurationText;

    /// <summary>
    /// Fills the training duration label, replacing #DURATION with the global ClassRetrainDuration.
    /// </summary>
    public void UpdateText()
    {
        TrainingDurationText.text = UtilityClass.GetLocalizedStringTextWithVariables(TrainingDurationGameTextKey,
            TrainingDurationGameText,
            new List<VariableReplacer>() {
                new VariableReplacer("#DURATION",
                    GlobalVariableTable.GetInstance().ClassRetrainDuration)
            });
    }

    public void UpdateTeachClassPart()
    {
        TrainingDurationText.text = UtilityClass.GetLocalizedStringTextWithVariables(TrainingDurationGameTextKey,
            TrainingDurationGameText,
            new List<VariableReplacer>() {
                new VariableReplacer("#DURATION",
                    GlobalVariableTable.GetInstance().ClassRetrainDuration)
            });
        // If the shown character is no longer among the recruited characters, the panel cannot act
        // on it, so the view falls back to character selection and the list is rebuilt.
        if (!HubManager.Database.GetRecruitedCharacters().Contains(SelectedCharacterLine.Character))
        {
            CurrentState = TeachClassStates.SELECT_CHARACTER;
            SelectionPart.gameObject.SetActive(true);
            SetSelectionPart();
            TeachClassPart.gameObject.SetActive(false);
            return;
        }

        // Train stays disabled unless every check below passes: a class is picked, the row allows
        // a class change, the character can retrain to that class, and its cost does not exceed
        // current gold. For example, a cost of 300 with 250 gold keeps it disabled.
        TeachClassButton.interactable = false;
        SelectedCharacterLine.UpdateUI();


        if (CurrentSelectClassLearnUIButton != null && SelectedCharacterLine.CanChangeClass() &&
            SelectedCharacterLine.Character.CanRetrainToClass(CurrentSelectClassLearnUIButton.CharacterClass) &&
            HubManager.GetClassLearnCost(CurrentSelectClassLearnUIButton.CharacterClass) <= HubManager.GetGold())
        {
            TeachClassButton.interactable = true;
        }

        ConfirmClassPrompt.UpdateUI();
    }

    /// <summary>
    /// Uses the character remembered from the grid, which can still be set when its row has
    /// scrolled off screen.
    /// </summary>
    public void OnConfirmCharacterToTeachButton()
    {
        OnSelectCharacterToTeach(CurrentSelectedCharacter);
    }

    /// <summary>
    /// Switches to the teach panel for a character and rebuilds its class buttons. Previous/next
    /// paging also calls this, which is why the earlier class choice is cleared first.
    /// </summary>
    public void OnSelectCharacterToTeach(Character character)
    {
        SelectedCharacterLine.SetCharacter(character, null, false);

        if (CurrentSelectClassLearnUIButton != null)
        {
            CurrentSelectClassLearnUIButton.Unselect();
        }

        CurrentSelectClassLearnUIButton = null;

        List<CharacterClass> availableClasses = new List<CharacterClass>();

        // Classes are gathered from every unlocked trainer; a class taught by two trainers is
        // added twice, since nothing removes duplicates.
        foreach (var trainer in HubManager.Database.UnlockedTrainers)
        {
            availableClasses.AddRange(trainer.LearnableClasses);
        }

        // Tiers map to panels: COMMON to novice, RARE to veteran, LEGENDARY to master.
        List<CharacterClass> noviceCharacterClasses = availableClasses.Where((characterClass) =>
            characterClass.Tier == UtilityClass.Tiers.COMMON).ToList();
        List<CharacterClass> veteranCharacterClasses = availableClasses.Where((characterClass) =>
            characterClass.Tier == UtilityClass.Tiers.RARE).ToList();
        List<CharacterClass> masterCharacterClasses = availableClasses
            .Where((characterClass) => characterClass.Tier == UtilityClass.Tiers.LEGENDARY).ToList();

        {
            // Veteran and master lists are padded with null up to the number of classes of that
            // tier in the whole database, so unavailable classes still take a button slot. With 5
            // rare classes and 2 learnable, 3 nulls are added. A negative difference adds nothing,
            // and the novice list is not padded.
            int emptyCharacterClassAmount =
                HubManager.Database.CharactersDB.AllCharacterClasses.Where((characterClass) =>
                    characterClass.Tier == UtilityClass.Tiers.RARE).ToList().Count - veteranCharacterClasses.Count;
            for (int i = 0; i < emptyCharacterClassAmount; i++)
            {
                veteranCharacterClasses.Add(null);
            }
        }
        {
            int emptyCharacterClassAmount =
                HubManager.Database.CharactersDB.AllCharacterClasses.Where((characterClass) =>
                    characterClass.Tier == UtilityClass.Tiers.LEGENDARY).ToList().Count - masterCharacterClasses.Count;
            for (int i = 0; i < emptyCharacterClassAmount; i++)
            {
                masterCharacterClasses.Add(null);
            }
        }

        // Pooled buttons are reused by position. When the pool runs out, a prefab is instantiated
        // under the tier's transform, initialised, registered with the input window and scroll
        // support, and added to the pool so later calls reuse it.
        int index = 0;
        List<ControllerSelectable> noviceControllerSelectables = new List<ControllerSelectable>();
        foreach (var characterClass in noviceCharacterClasses)
        {
            ClassLearnUIButton classLearnUiButton = null;
            if (index < NoviceClassLearnUIButtons.Count)
            {
                classLearnUiButton = NoviceClassLearnUIButtons[index];
                NoviceClassLearnUIButtons[index].SetCharacterClass(SelectedCharacterLine, characterClass,
                    ClassOverviewUI);
                NoviceClassLearnUIButtons[index].gameObject.SetActive(true);
            }
            else
            {
                classLearnUiButton =
                    Instantiate(ClasslearnUIPrefab, NoviceClassLearnTransform).GetComponent<ClassLearnUIButton>();
                classLearnUiButton.Init(this);
                TeachClassControllerInputWindow.AddControllerSelectable(classLearnUiButton.ControllerSelectable);
                TeachClassControllerScrollviewSupport.AddControllerSelectable(classLearnUiButton
                    .ControllerSelectable);
                classLearnUiButton.SetCharacterClass(SelectedCharacterLine, characterClass, ClassOverviewUI);
                NoviceClassLearnUIButtons.Add(classLearnUiButton);
            }

            if (classLearnUiButton != null)
            {
                noviceControllerSelectables.Add(classLearnUiButton.ControllerSelectable);
            }

            index++;
        }

        // Pool entries past the last class are hidden rather than destroyed.
        for (int i = index; i < NoviceClassLearnUIButtons.Count; i++)
        {
            NoviceClassLearnUIButtons[i].gameObject.SetActive(false);
        }

        // Builds controller navigation for a grid six wide. Each button links left and right to
        // its list neighbours. Each button from the second row on becomes the bottom neighbour of
        // previous-row buttons from its own column rightward, with later buttons overwriting
        // earlier ones. With 8 buttons, button 0 goes down to 6 and buttons 1 to 4 go down to 7.
        // Each lower button's top is the one six places before it.
        for (int i = 0; i < noviceControllerSelectables.Count; i++)
        {
            if (i > 0)
            {
                noviceControllerSelectables[i].LeftNeighbor = noviceControllerSelectables[i - 1];
                noviceControllerSelectables[i - 1].RightNeighbor = noviceControllerSelectables[i];
            }

            if (i >= 6)
            {
                int row = Mathf.FloorToInt(i / 6f);
                int posInRow = i % 6;

                for (int j = (row - 1) * 6 + posInRow; j < (row) * 6 - 1; j++)
                {
                    noviceControllerSelectables[j].BottomNeighbor = noviceControllerSelectables[i];
                }

                noviceControllerSelectables[i].TopNeighbor = noviceControllerSelectables[i - 6];
            }
        }

        index = 0;
        List<ControllerSelectable> veteranControllerSelectables = new List<ControllerSelectable>();
        foreach (var characterClass in veteranCharacterClasses)
        {
            ClassLearnUIButton classLearnUiButton = null;
            if (index < VeteranClassLearnUIButtons.Count)
            {
                classLearnUiButton = VeteranClassLearnUIButtons[index];
                VeteranClassLearnUIButtons[index].SetCharacterClass(SelectedCharacterLine, characterClass,
                    ClassOverviewUI);
                VeteranClassLearnUIButtons[index].gameObject.SetActive(true);
            }
            else
            {
                classLearnUiButton =
                    Instantiate(ClasslearnUIPrefab, VeteranClassLearnTransform).GetComponent<ClassLearnUIButton>();
                classLearnUiButton.Init(this);
                TeachClassControllerInputWindow.AddControllerSelectable(classLearnUiButton.ControllerSelectable);
                TeachClassControllerScrollviewSupport.AddControllerSelectable(classLearnUiButton
                    .ControllerSelectable);
                classLearnUiButton.SetCharacterClass(SelectedCharacterLine, characterClass, ClassOverviewUI);
                VeteranClassLearnUIButtons.Add(classLearnUiButton);
            }

            if (classLearnUiButton != null)
            {
                veteranControllerSelectables.Add(classLearnUiButton.ControllerSelectable);
            }

            index++;
        }

        for (int i = index; i < VeteranClassLearnUIButtons.Count; i++)
        {
            VeteranClassLearnUIButtons[i].gameObject.SetActive(false);
        }

        // Veteran navigation continues from the novice grid, and its first button is chained right
        // of the last novice button. For the first veteran row, posInRow2 counts the buttons in
        // the last novice row, with a full row counting as 6. Novice last-row buttons from column
        // i onward point down to veteran i. With 8 novice buttons, novice 6 goes down to veteran 0
        // and novice 7 to veteran 1. Veterans 0 and 1 go up to novice 6 and 7, and veterans 2 to 5
        // go up to novice 7.
        for (int i = 0; i < veteranControllerSelectables.Count; i++)
        {
            if (i > 0)
            {
                veteranControllerSelectables[i].LeftNeighbor = veteranControllerSelectables[i - 1];
                veteranControllerSelectables[i - 1].RightNeighbor = veteranControllerSelectables[i];
            }

            if (i == 0 && noviceControllerSelectables.Count > 0)
            {
                veteranControllerSelectables[i].LeftNeighbor =
                    noviceControllerSelectables[noviceControllerSelectables.Count - 1];
                noviceControllerSelectables[noviceControllerSelectables.Count - 1].RightNeighbor =
                    veteranControllerSelectables[i];
            }


            if (i <= 5)
            {
                int posInRow2 = noviceControllerSelectables.Count % 6;
                if (posInRow2 == 0 && noviceControllerSelectables.Count > 0)
                {
                    posInRow2 = 6;
                }

                for (int j = (noviceControllerSelectables.Count - posInRow2 + i);
                     j < noviceControllerSelectables.Count;
                     j++)
                {
                    noviceControllerSelectables[j].BottomNeighbor = veteranControllerSelectables[i];
                }

                // With no novice buttons neither branch applies, so the first veteran row gets no
                // top neighbour.
                if ((noviceControllerSelectables.Count - posInRow2 + i) < noviceControllerSelectables.Count)
                {
                    veteranControllerSelectables[i].TopNeighbor =
                        noviceControllerSelectables[noviceControllerSelectables.Count - posInRow2 + i];
                }
                else if (noviceControllerSelectables.Count > 0)
                {
                    veteranControllerSelectables[i].TopNeighbor =
                        noviceControllerSelectables[noviceControllerSelectables.Count - 1];
                }
            }
            else
            {
                // Later veteran rows link within the tier the same way the novice rows do.
                int row = Mathf.FloorToInt(i / 6f);
                int posInRow = i % 6;

                for (int j = (row - 1) * 6 + posInRow; j < (row) * 6 - 1; j++)
                {
                    veteranControllerSelectables[j].BottomNeighbor = veteranControllerSelectables[i];
                }

                veteranControllerSelectables[i].TopNeighbor = veteranControllerSelectables[i - 6];
            }
        }

        index = 0;
        List<ControllerSelectable> masterControllerSelectables = new List<ControllerSelectable>();
        foreach (var characterClass in masterCharacterClasses)
        {
            ClassLearnUIButton classLearnUiButton = null;
            if (index < MasterClassLearnUIButtons.Count)
            {
                classLearnUiButton = MasterClassLearnUIButtons[index];
                MasterClassLearnUIButtons[index].SetCharacterClass(SelectedCharacterLine, characterClass,
                    ClassOverviewUI);
                MasterClassLearnUIButtons[index].gameObject.SetActive(true);
            }
            else
            {
                classLearnUiButton =
                    Instantiate(ClasslearnUIPrefab, MasterClassLearnTransform).GetComponent<ClassLearnUIButton>();
                classLearnUiButton.Init(this);
                TeachClassControllerInputWindow.AddControllerSelectable(classLearnUiButton.ControllerSelectable);
                TeachClassControllerScrollviewSupport.AddControllerSelectable(classLearnUiButton
                    .ControllerSelectable);
                classLearnUiButton.SetCharacterClass(SelectedCharacterLine, characterClass, ClassOverviewUI);
                MasterClassLearnUIButtons.Add(classLearnUiButton);
            }

            if (classLearnUiButton != null)
            {
                masterControllerSelectables.Add(classLearnUiButton.ControllerSelectable);
            }

            index++;
        }

        for (int i = index; i < MasterClassLearnUIButtons.Count; i++)
        {
            MasterClassLearnUIButtons[i].gameObject.SetActive(false);
        }

        // Master buttons connect to the veteran grid by the same scheme the veteran grid uses
        // toward the novice one.
        for (int i = 0; i < masterControllerSelectables.Count; i++)
        {
            if (i > 0)
            {
                masterControllerSelectables[i].LeftNeighbor = masterControllerSelectables[i - 1];
                masterControllerSelectables[i - 1].RightNeighbor = masterControllerSelectables[i];
            }

            if (i == 0)
            {
                masterControllerSelectables[i].LeftNeighbor =
                    veteranControllerSelectables[veteranControllerSelectables.Count - 1];
                veteranControllerSelectables[veteranControllerSelectables.Count - 1].RightNeighbor =
                    masterControllerSelectables[i];
            }


            if (i <= 5)
            {
                int posInRow2 = veteranControllerSelectables.Count % 6;
                if (posInRow2 == 0 && veteranControllerSelectables.Count > 0)
                {
                    posInRow2 = 6;
                }

                for (int j = (veteranControllerSelectables.Count - posInRow2 + i);
                     j < veteranControllerSelectables.Count;
                     j++)
                {
                    veteranControllerSelectables[j].BottomNeighbor = masterControllerSelectables[i];
                }

                if ((veteranControllerSelectables.Count - posInRow2 + i) < veteranControllerSelectables.Count)
                {
                    masterControllerSelectables[i].TopNeighbor =
                        veteranControllerSelectables[veteranControllerSelectables.Count - posInRow2 + i];
                }
                else
                {
                    masterControllerSelectables[i].TopNeighbor =
                        veteranControllerSelectables[veteranControllerSelectables.Count - 1];
                }
            }
            else
            {
                int row = Mathf.FloorToInt(i / 6f);
                int posInRow = i % 6;

                for (int j = (row - 1) * 6 + posInRow; j < (row) * 6 - 1; j++)
                {
                    masterControllerSelectables[j].BottomNeighbor = masterControllerSelectables[i];
                }

                masterControllerSelectables[i].TopNeighbor = masterControllerSelectables[i - 6];
            }
        }

        // The view switches only after every tier is rebuilt; Train starts disabled because the
        // class choice was cleared above.
        CurrentState = TeachClassStates.TEACH_CLASS;
        SelectionPart.SetActive(false);
        TeachClassPart.SetActive(true);
        TeachClassButton.interactable = false;
        ConfirmClassPrompt.UpdateUI();
    }

    /// <summary>
    /// Steps to the previous character in the current filtered, sorted order; at the first one
    /// nothing changes, but the buttons are still refreshed.
    /// </summary>
    public void PreviousCharacter()
    {
        int characterIndex = Characters.IndexOf(SelectedCharacterLine.Character);

        if (characterIndex > 0)
        {
            OnSelectCharacterToTeach(Characters[characterIndex - 1]);
        }

        UpdateButton();
        // Lets the controller window re-check its current selectable against the changed buttons.
        TeachClassControllerInputWindow.CheckDisableControllerSelectable();
    }

    public void NextCharacter()
    {
        int characterIndex = Characters.IndexOf(SelectedCharacterLine.Character);

        if (characterIndex < Characters.Count - 1)
        {
            OnSelectCharacterToTeach(Characters[characterIndex + 1]);
        }

        UpdateButton();
        TeachClassControllerInputWindow.CheckDisableControllerSelectable();
    }

    /// <summary>
    /// Returns to the grid and rebuilds Characters, so the list reflects the roster and filter as
    /// they are now.
    /// </summary>
    public void OnBackToSelectCharacter()
    {
        CurrentState = TeachClassStates.SELECT_CHARACTER;
        SelectionPart.SetActive(true);
        TeachClassPart.gameObject.SetActive(false);
        SetSelectionPart();
    }

    /// <summary>
    /// Keeps at most one class button highlighted; UpdateUI then re-evaluates the Train button for
    /// the new choice.
    /// </summary>
    public void OnClassSelected(ClassLearnUIButton classLearnUIButton)
    {
        if (CurrentSelectClassLearnUIButton != null)
        {
            CurrentSelectClassLearnUIButton.Unselect();
        }

        classLearnUIButton.OnSelect();
        CurrentSelectClassLearnUIButton = classLearnUIButton;
        UpdateUI();
    }

    /// <summary>
    /// Selecting the row that is already selected skips UnSelect, so its highlight stays on.
    /// Select-to-teach is enabled only if the row reports itself interactable.
    /// </summary>
    public void OnCharacterSelected(ClassTrainingLineUI classTrainingLineUI)
    {
        if (CurrentSelectedLine != null && CurrentSelectedLine != classTrainingLineUI)
        {
            CurrentSelectedLine.UnSelect();
        }

        CurrentSelectedLine = classTrainingLineUI;
        CurrentSelectedCharacter = classTrainingLineUI.Character;
        SelectToTeachButton.interactable = CurrentSelectedLine != null && CurrentSelectedLine.IsInteractable();
        SelectToTeachPrompt.SetInteractable(SelectToTeachButton.interactable);
    }

    public void OpenCharacterPage()
    {
        HubManager.AdventurerOverviewUI.InitWindow(SelectedCharacterLine.Character);
    }

    /// <summary>
    /// Puts the character into RETRAINING, queues a ClassTraining with the duration and class taken
    /// from HubManager, and deducts the class cost. A class must be selected; controller Start only
    /// calls this while Train is interactable, which requires one. UpdateUI then re-runs the teach
    /// checks against the new gold and state.
    /// </summary>
    public void OnTrain()
    {
        SelectedCharacterLine.Character.SetCharacterState(Character.CharacterStates.RETRAINING, -1);


        Database.ClassTraining classTraining =
            new Database.ClassTraining(SelectedCharacterLine.Character,
                HubManager.GetRetrainDuration(
                    CurrentSelectClassLearnUIButton.CharacterClass), CurrentSelectClassLearnUIButton.CharacterClass);


        HubManager.Database.ClassTrainings.Add(classTraining);
        HubManager.RemoveGold(
            HubManager.GetClassLearnCost(CurrentSelectClassLearnUIButton.CharacterClass));
        UpdateUI();
    }

    /// <summary>
    /// Refresh entry point after selections and training. In SELECT_CHARACTER it only rebuilds the
    /// grid; otherwise it re-checks the teach panel and the paging buttons.
    /// </summary>
    public void UpdateUI()
    {
        if (CurrentState == TeachClassStates.SELECT_CHARACTER)
        {
            SetSelectionPart();
        }
        else
        {
            UpdateTeachClassPart();
            UpdateButton();
        }
    }

    #region CharacterMethods

    /// <summary>
    /// A sort change reorders rows, so the highlighted row and remembered character are dropped and
    /// select-to-teach is disabled before the list is rebuilt.
    /// </summary>
    public void HandleSortingDirectionSelected(CharacterFilter characterFilter)
    {
        if (CurrentSelectedLine != null)
        {
            CurrentSelectedLine.UnSelect();
            CurrentSelectedLine = null;
        }

        CurrentSelectedCharacter = null;
        SelectToTeachButton.interactable = false;
        SelectToTeachPrompt.SetInteractable(SelectToTeachButton.interactable);
        SetSelectionPart();
    }

    /// <summary>
    /// Starts from recruited characters and, with the toggle on, keeps only those whose
    /// HasRetrainableClass is true. The filter argument is not used here.
    /// </summary>
    public List<Character> GetCharactersToSort(CharacterFilter characterFilter)
    {
        List<Character> charactersToSort = HubManager.Database.GetRecruitedCharacters();
        if (OnlyHigherClassesToggle.isOn)
        {
            charactersToSort = charactersToSort.Where((character) => { return character.HasRetrainableClass(); })
                .ToList();
        }

        return charactersToSort;
    }

    /// <summary>
    /// Ignored while the window is inactive. If the remembered character no longer passes the
    /// filter, it is forgotten, so select-to-teach cannot act on a hidden character.
    /// </summary>
    public void OnToggle(bool boolean)
    {
        if (gameObject.activeInHierarchy)
        {
            SetSelectionPart();
            if (!Characters.Contains(CurrentSelectedCharacter))
            {
                CurrentSelectedCharacter = null;
                SelectToTeachButton.interactable = false;
                SelectToTeachPrompt.SetInteractable(SelectToTeachButton.interactable);
            }
        }
    }

    #endregion

    #region Controller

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
    /// East backs out one level: from the grid it leaves the location, and from the teach panel it
    /// returns to the grid with a click sound.
    /// </summary>
    public void OnEastButton()
    {
        if (SelectCharacterControllerInputWindow.IsActive())
        {
            Trainingsground.ControllerExitLocation();
        }
        else if (TeachClassControllerInputWindow.IsActive())
        {
            HubManager.GlobalSoundManager.PlayButtonClickedSound();
            OnBackToSelectCharacter();
        }
    }

    /// <summary>
    /// Only the selection window's input is stopped here.
    /// </summary>
    private void OnDisable()
    {
        SelectCharacterControllerInputWindow.StopControllerInput();
    }

    public void OnNorthButton()
    {
        if (TeachClassControllerInputWindow.IsActive() && SelectedCharacterLine != null)
        {
            Trainingsground.GlobalSoundManager.PlayButtonClickedSound();
            SelectedCharacterLine.OpenCharacterWindow();
        }
    }

    /// <summary>
    /// West flips the higher-classes toggle while the grid is active, then lets the window re-check
    /// its current selectable.
    /// </summary>
    public void OnWestButton()
    {
        if (SelectCharacterControllerInputWindow
            .IsActive())
        {
            OnlyHigherClassesToggle.isOn = !OnlyHigherClassesToggle.isOn;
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
    /// Back shoulders page only while the matching button is interactable, so the bounds set by
    /// UpdateButton also limit controller paging.
    /// </summary>
    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
        if (TeachClassControllerInputWindow.IsActive() && PreviousCharacterButton.interactable)
        {
            Trainingsground.
                GlobalSoundManager.PlayButtonClickedSound();
            PreviousCharacter();
        }
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
        if (TeachClassControllerInputWindow.IsActive() && NextCharacterButton.interactable)
        {
            Trainingsground.
                GlobalSoundManager.PlayButtonClickedSound();

            NextCharacter();
        }
    }

    /// <summary>
    /// Start trains with the picked class and immediately returns to the grid.
    /// </summary>
    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        if (TeachClassControllerInputWindow.IsActive() && TeachClassButton.interactable)
        {
            Trainingsground.GlobalSoundManager.PlayButtonClickedSound();
            OnTrain();
            OnBackToSelectCharacter();
        }
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    #endregion

    #region OptimizedGridlayoutMethods

    /// <summary>
    /// Grid callbacks: the item count and contents all come from Characters.
    /// </summary>
    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return Characters.Count;
    }

    /// <summary>
    /// Fills the pooled rows with Characters from lowerIndex on. With 4 rows, 12 characters and
    /// lowerIndex 10, rows 0 and 1 show characters 10 and 11, and rows 2 and 3 are hidden. Without
    /// a connected controller, the highlight moves to whichever row now shows the remembered
    /// character, since rows are reused while scrolling. With one connected, the current row stays
    /// selected.
    /// </summary>
    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        if (CurrentSelectedLine != null && !SelectCharacterControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            CurrentSelectedLine.UnSelect();
            CurrentSelectedLine = null;
        }
        SelectToTeachButton.interactable = false;
        for (int i = 0; i < ClassTrainingLineUIs.Count; i++)
        {
            if (lowerIndex + i < Characters.Count)
            {
                ClassTrainingLineUIs[i].gameObject.SetActive(true);
                ClassTrainingLineUIs[i].SetCharacter(Characters[lowerIndex + i], null, true);
                if (!SelectCharacterControllerInputWindow.ControllerInputManager.GetConnectState() &&
                    Characters[lowerIndex + i] == CurrentSelectedCharacter)
                {
                    CurrentSelectedLine = ClassTrainingLineUIs[i];
                    CurrentSelectedLine.OnSelect();
                }
            }
            else
            {
                ClassTrainingLineUIs[i].gameObject.SetActive(false);
            }
        }

        // Select-to-teach follows the remembered character, even when its row is not on screen.
        SelectToTeachButton.interactable = CurrentSelectedCharacter != null;
        SelectToTeachPrompt.SetInteractable(SelectToTeachButton.interactable);
        ConfirmClassPrompt.UpdateUI();
    }

    /// <summary>
    /// Maps a visible row index to its position in Characters. It returns -1 for an index outside
    /// the row pool, an empty list, or a row whose character is not in the list.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0 || index >= ClassTrainingLineUIs.Count || Characters.Count <= 0)
        {
            return -1;
        }

        return Characters.IndexOf(ClassTrainingLineUIs[index].Character);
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

    #endregion
}
