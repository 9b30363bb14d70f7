/*
 * Drives the character customization window used during recruitment, where the player edits a
 * character's name, biography and personality, searches and sorts the traits that can still be
 * added, and then accepts or returns to the recruitment window. Init wires the grid,
 * controller-input and controller-filter handlers and stores the services, so it must run before
 * InitWindow, which binds a Character and fills every widget. Trait browsing runs from
 * FilterTraits, which rebuilds TraitsFiltered from AllTraits, to OptimizedGridlayout, which asks
 * for the count and calls SetItems to fill a fixed pool of line UIs. SortingType and
 * SortingDirection are shared by the mouse context menu and the controller filter, and both paths
 * refilter and then re-init the grid.
 */
using MyBox;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

/// <summary>
/// Serves as handler for the grid, the message box, controller input and the controller filter;
/// most controller callbacks are left empty, and only east, north, start and the front shoulder
/// inputs act.
/// </summary>
public class CharacterCustomizeWindow : MonoBehaviour, OptimizedGridlayout.IOptimizedGridlayoutHandler, IMessageBoxHandler, ControllerInputWindow.IControllerInputWindowHandler, ControllerGenericFilter.IControllerGenericFilterHandler
{
    /// <summary>
    /// Title and description of the confirmation box that OnAccept shows when points are left
    /// unspent.
    /// </summary>
    public LocalizedString PointsLeftWarningTitleGameTextKey;
    public LocalizedString PointsLeftWarningDescriptionGameTextKey;

    public GameText.GameTextStruct PointsLeftWarningTitleGameText;
    public GameText.GameTextStruct PointsLeftWarningDescriptionGameText;

    Character Character;

    public PortraitUI PortraitUI;

    /// <summary>
    /// Remaining customization points, which this class only reads: the accept button needs it at
    /// zero or above, and OnAccept asks for confirmation while it is above zero.
    /// </summary>
    public int TotalPoints;

    public OptimizedGridlayout OptimizedGridlayout;

    public LocalizedString RemainingPointsGameTextKey;
    public LocalizedString PersonalitiesGameTextKey;


    public GameText.GameTextStruct RemainingPointsGameText;
    public GameText.GameTextStruct PersonalitiesGameText;


    public TextMeshProUGUI RemainingPointsText;
    public TextMeshProUGUI PersonalitiesText;
    public Button LeftPersonalityButton;
    public Button RightPersonalityButton;


    public List<AttributeChangeLine> AttributeChangeLines = new List<AttributeChangeLine>();

    /// <summary>
    /// Index into Personalities that OnChangeCurrentPersonality keeps within 0 to Count - 1.
    /// </summary>
    int CurrentPersonalityIndex;

    public List<TraitCustomizationLineUI> TraitCustomizationLineUIs = new List<TraitCustomizationLineUI>();
    public List<CustomizationTraitUI> CustomizationTraitUIs = new List<CustomizationTraitUI>();

    public TMP_InputField TraitsInputField;
    public TMP_InputField NameInputField;
    public TMP_InputField BiographyInputField;
    public Scrollbar TraitsScrollbar;

    public Button AcceptButton;

    public GeneralSpeechbubbleScript GeneralSpeechbubbleScript;

    /// <summary>
    /// Pool of traits that can be offered, rebuilt on every InitWindow from the database traits
    /// with positive Weight.
    /// </summary>
    List<Trait> AllTraits = new List<Trait>();
    public List<Personality> Personalities = new List<Personality>();
    /// <summary>
    /// The list the grid displays; FilterTraits replaces it with a new list instead of editing it
    /// in place.
    /// </summary>
    List<Trait> TraitsFiltered = new List<Trait>();

    /// <summary>
    /// 0 sorts by localized name, 1 by customize cost and 4 keeps pool order; a negative type skips
    /// sorting, and any other value leaves the order unchanged.
    /// </summary>
    int SortingType;
    /// <summary>
    /// 0 sorts ascending and 1 descending for name and cost; for type 4, 1 reverses the pool order.
    /// </summary>
    int SortingDirection;

    TextManager TextManager;
    Database Database;
    RecruitmentWindowUI RecruitmentWindowUI;
    GlobalSoundManager GlobalSoundManager;

    public ControllerInputWindow ControllerInputWindow;
    public ControllerPrompt AddPrompt;
    public ControllerPrompt RemoveTraitPrompt;
    public ControllerPrompt AcceptPrompt;

    public ControllerSelectable NameInputFieldSelectable;
    public ControllerSelectable PersonalityControllerSelectable;

    public ControllerGenericFilter ControllerGenericFilter;

    /// <summary>
    /// Must run once before InitWindow, because InitWindow and the filter and sort code use the
    /// Database, TextManager and sound manager stored here; each attribute line gets a back
    /// reference to this window.
    /// </summary>
    public void Init(GlobalSoundManager globalSoundManager, TextManager textManager, Database database, RecruitmentWindowUI recruitmentWindowUI)
    {
        ControllerInputWindow.SetHandler(this);


        RecruitmentWindowUI = recruitmentWindowUI;

        TextManager = textManager;
        Database = database;
        GlobalSoundManager = globalSoundManager;

        foreach (AttributeChangeLine attributeChangeLine in AttributeChangeLines)
        {
            attributeChangeLine.Init(this, globalSoundManager);
        }

        // The controller filter starts from the current sorting type and direction, so both input
        // paths begin from the same state.
        ControllerGenericFilter.Init(this, -1, SortingType, SortingDirection);

        OptimizedGridlayout.SetHandler(this);
    }

    void Update()
    {
        // Holding the right mouse button while the sort menu is open dismisses it and re-enables
        // the sort button without refiltering, although a type already picked in
        // OnSelectSortingType stays stored.
        if (SortingContextMenu.gameObject.activeSelf && Input.GetMouseButton(1))
        {
            CloseSortContextMenu();
        }
    }

    public bool InitWindowMode;

    /// <summary>
    /// Binds a character and resets every widget for it; it relies on the services from Init.
    /// </summary>
    public void InitWindow(Character character)
    {
        AllTraits.Clear();
        // Only traits with a Weight above zero can be offered for customization.
        AllTraits = Database.CharactersDB.AllTraits.Where(trait => trait.Weight > 0).ToList();
        // TraitsFiltered is cleared here and rebuilt by FilterTraits once the character is set.
        TraitsFiltered.Clear();

        // Character must be set before RandomizeName, the attribute lines and FilterTraits, since
        // all of them read it.
        Character = character;

        RandomizeName();

        BiographyInputField.text = Character.Biography;

        // The sort type returns to by-name on every open, while SortingDirection keeps its last
        // value.
        SortingType = 0;

        // If the character's personality is not in Personalities, the display falls back to the
        // first entry without changing Character.Personality.
        CurrentPersonalityIndex = Personalities.IndexOf(Character.Personality);

        if (CurrentPersonalityIndex < 0)
            CurrentPersonalityIndex = 0;

        foreach (AttributeChangeLine attributeChangeLine in AttributeChangeLines)
        {
            attributeChangeLine.SetCharacter(Character);
        }

        PortraitUI.setCharacter(Character);
        TraitsInputField.text = "";
        FilterTraits();

        List<Trait> traits = Character.GetTraits();

        // Slots mirror the character's current traits in order; spare slots are hidden, and traits
        // beyond the slot count get no slot.
        for (int i = 0; i < CustomizationTraitUIs.Count; i++)
        {
            if (i < traits.Count)
            {
                CustomizationTraitUIs[i].SetTrait(Character, traits[i], this, TextManager, GlobalSoundManager);
                CustomizationTraitUIs[i].gameObject.SetActive(true);
            }
            else
            {
                CustomizationTraitUIs[i].gameObject.SetActive(false);
            }
        }

        // Runs after FilterTraits so that the grid reads the new item count.
        OptimizedGridlayout.Init();

        UpdatePersonalityUI();
        RemainingPointsText.text = UtilityClass.GetLocalizedStringTextWithVariables(RemainingPointsGameTextKey, RemainingPointsGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", TotalPoints.ToString()) });

        gameObject.SetActive(true);
    }

    public void RandomizeName()
    {
        NameInputField.text = Database.GetRandomName(Character.Gender, TextManager);
    }

    public void UpdatePersonalityUI()
    {
        // #COUNT shows a 1-based position, so index 2 of 5 personalities reads "3/5".
        PersonalitiesText.text = UtilityClass.GetLocalizedStringTextWithVariables(PersonalitiesGameTextKey, PersonalitiesGameText, new List<VariableReplacer>() { new VariableReplacer("#COUNT", (CurrentPersonalityIndex + 1).ToString() + "/" + Personalities.Count.ToString()), new VariableReplacer("#NAME", UtilityClass.GetLocalizedStringTextWithVariables(Personalities[CurrentPersonalityIndex].NameKey, Personalities[CurrentPersonalityIndex].Name)) });


        // The step buttons are disabled at either end of the list, which matches the clamping in
        // OnChangeCurrentPersonality.
        LeftPersonalityButton.interactable = CurrentPersonalityIndex > 0;
        RightPersonalityButton.interactable = CurrentPersonalityIndex < Personalities.Count - 1;
    }

    /// <summary>
    /// The argument is a step, not a position: buttons and shoulder inputs pass -1 or +1. The
    /// result is clamped, so at index 0 a step of -1 stays at 0, and the new personality is written
    /// to the character and a random line is spoken.
    /// </summary>
    public void OnChangeCurrentPersonality(int index)
    {
        CurrentPersonalityIndex += index;

        if (CurrentPersonalityIndex < 0)
        {
            CurrentPersonalityIndex = 0;
        }
        else if (CurrentPersonalityIndex >= Personalities.Count)
        {
            CurrentPersonalityIndex = Personalities.Count - 1;
        }

        // This only fails when Personalities is empty, because the clamping then leaves the index
        // at -1 or 0.
        if (0 <= CurrentPersonalityIndex && CurrentPersonalityIndex < Personalities.Count)
        {
            Character.Personality = Personalities[CurrentPersonalityIndex];
        }

        UpdatePersonalityUI();
        PlayRandomSpeechline();
    }

    public void PlayRandomSpeechline()
    {
        GeneralSpeechbubbleScript.ResetSpeechLine();

        List<Personality.SpeechSitutations> speechSitutations = new List<Personality.SpeechSitutations>()
        {
            Personality.SpeechSitutations.LOW_HEALTH,
            Personality.SpeechSitutations.LOW_MORALE,
            Personality.SpeechSitutations.CRITICAL_HIT,
            Personality.SpeechSitutations.LOOT_BIGVALUE,
            Personality.SpeechSitutations.DEATH_RESISTED
        };

        // Random.Range with integers excludes its upper bound, so each of the five situations can
        // be picked, with equal chance.
        GeneralSpeechbubbleScript.SpeakLine(Character.GetARandomLine(speechSitutations[UnityEngine.Random.Range(0, speechSitutations.Count)], TextManager, null));
    }

    /// <summary>
    /// Name edits are written straight to the character, and the accept button is re-evaluated
    /// because an empty name disables it.
    /// </summary>
    public void OnChangeNameText(string value)
    {
        Character.Name = value;

        UpdateAcceptButton();
    }

    public void OnChangeBiographyText(string value)
    {
        Character.Biography = value;
    }

    public void UpdateAcceptButton()
    {
        // Accept needs a non-empty name and a TotalPoints value that is not negative; a positive
        // remainder is still allowed and is handled by OnAccept.
        AcceptButton.interactable = !string.IsNullOrEmpty(Character.Name) && TotalPoints >= 0;
        AcceptPrompt.UpdateUI();
    }

    /// <summary>
    /// Drops traits the character already has and, when search text is present, keeps only traits
    /// whose localized name contains it, ignoring case, so "str" matches "Strong". The result is
    /// sorted by the current type and direction, and callers must re-init the grid to show it.
    /// </summary>
    public void FilterTraits()
    {
        if (!string.IsNullOrEmpty(TraitsInputField.text))
        {
            TraitsFiltered = SortItemBy(SortingType, SortingDirection, TextManager, AllTraits.Where(trait => UtilityClass.GetLocalizedStringTextWithVariables(trait.NameKey, trait.Name).IndexOf(TraitsInputField.text, StringComparison.OrdinalIgnoreCase) >= 0 && Character.GetTrait(trait.ID) == null).ToList());
        }
        else
        {
            TraitsFiltered = SortItemBy(SortingType, SortingDirection, TextManager, AllTraits.Where(trait => Character.GetTrait(trait.ID) == null).ToList());
        }
    }

    public void OnChangeTraitFilter(string value)
    {
        FilterTraits();

        // Each refilter moves the scrollbar to value 1 and re-inits the grid, so the rows are
        // rebuilt from the new TraitsFiltered.
        TraitsScrollbar.value = 1;
        OptimizedGridlayout.Init();
    }

    /// <summary>
    /// Refreshes widgets after the character changes but does not refilter, so traits just added
    /// still appear in the list until the next FilterTraits.
    /// </summary>
    public void UpdateUI()
    {
        PortraitUI.setCharacter(Character);
        RemainingPointsText.text = UtilityClass.GetLocalizedStringTextWithVariables(RemainingPointsGameTextKey, RemainingPointsGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", TotalPoints.ToString()) });

        foreach (AttributeChangeLine attributeChangeLine in AttributeChangeLines)
        {
            attributeChangeLine.UpdateUI();
        }

        foreach (TraitCustomizationLineUI traitCustomizationLineUI in TraitCustomizationLineUIs)
        {
            traitCustomizationLineUI.UpdateUI();
        }

        List<Trait> traits = Character.GetTraits();

        for (int i = 0; i < CustomizationTraitUIs.Count; i++)
        {
            if (i < traits.Count)
            {
                CustomizationTraitUIs[i].SetTrait(Character, traits[i], this, TextManager, GlobalSoundManager);
                CustomizationTraitUIs[i].gameObject.SetActive(true);
            }
            else
            {
                CustomizationTraitUIs[i].gameObject.SetActive(false);
            }
        }

        UpdateAcceptButton();
    }

    #region Optimized Gridlayout

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return TraitsFiltered.Count;
    }

    /// <summary>
    /// Maps a pooled line index to the position of that line's trait in TraitsFiltered; it returns
    /// -1 for a negative index or for a trait that is no longer in the list.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0) return -1;

        return TraitsFiltered.IndexOf(TraitCustomizationLineUIs[index].TraitUI.Trait);
    }

    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        List<Trait> list = TraitsFiltered;

        for (int i = 0; i < TraitCustomizationLineUIs.Count; i++)
        {
            if (i + lowerIndex < list.Count)
            {
                TraitCustomizationLineUIs[i].SetTrait(list[i + lowerIndex], this, Character, TextManager);
                TraitCustomizationLineUIs[i].gameObject.SetActive(true);
            }
            else
            {
                TraitCustomizationLineUIs[i].gameObject.SetActive(false);
            }
        }
    }
    #endregion
    /// <summary>
    /// At zero points or below it closes and notifies the recruitment window; otherwise a
    /// confirmation box opens with this window as handler, and HandleOption finishes the
    /// acceptance.
    /// </summary>
    public void OnAccept()
    {
        if (TotalPoints <= 0)
        {
            gameObject.SetActive(false);
            RecruitmentWindowUI.OnAcceptCharacterCustomizeWindow();
        }
        else
        {
            // there are points left, we need to alert the player
            string title = UtilityClass.GetLocalizedStringTextWithVariables(PointsLeftWarningTitleGameTextKey, PointsLeftWarningTitleGameText);
            string value = UtilityClass.GetLocalizedStringTextWithVariables(PointsLeftWarningDescriptionGameTextKey, PointsLeftWarningDescriptionGameText);

            // Order matters: HandleOption treats index 0 (CONFIRM) as accept, while CANCEL at
            // index 1 leaves the window open.
            List<string> options = new List<string>() { TextManager.GetTextByID("CONFIRM"), TextManager.GetTextByID("CANCEL") };

            RecruitmentWindowUI.HubManager.MessageBox.InitWindow(title, value, options, this);
        }
    }

    /// <summary>
    /// Unlike OnReturn, this hides the window without notifying the recruitment window.
    /// </summary>
    public void OnCancel()
    {
        gameObject.SetActive(false);
    }

    public void OnReturn()
    {
        gameObject.SetActive(false);
        RecruitmentWindowUI.OnReturnCharacterCustomizeWindow();
    }

    public void HandleOption(int index)
    {
        if (index == 0)
        {
            gameObject.SetActive(false);
            RecruitmentWindowUI.OnAcceptCharacterCustomizeWindow();
        }
    }

    public void HandleConfirm()
    {

    }

    #region Sorting
    /// <summary>
    /// A negative type returns the caller's list itself. Otherwise the list is copied, because the
    /// recursive sort removes pivots from the list it receives, and lists of zero or one item are
    /// returned as they are.
    /// </summary>
    private List<Trait> SortItemBy(int sortingType, int direction, TextManager textManager, List<Trait> traits)
    {
        if (sortingType < 0)
        {
            return traits;
        }

        List<Trait> itemsSorted = new List<Trait>();

        itemsSorted.AddRange(traits);

        if (itemsSorted.Count > 1)
            return SortItemByRecursive(itemsSorted[0], sortingType, direction, itemsSorted, textManager);
        else
            return itemsSorted;
    }

    /// <summary>
    /// Quicksort with the first element as pivot: items that the comparison marks as bigger are
    /// placed before the pivot and the rest after it, so "bigger" means "comes first". For
    /// ascending cost [3,1,2], pivot 3 sends 1 and 2 ahead of it, then [1,2] with pivot 1 gives
    /// [1,2], so the result is [1,2,3].
    /// </summary>
    private List<Trait> SortItemByRecursive(Trait trait, int sortingType, int direction, List<Trait> traits, TextManager textManager)
    {
        //remove the pivot element from the list
        traits.Remove(trait);

        // there are no more elements to sort
        if (traits.Count == 0)
            return new List<Trait> { trait };

        // Type 4 skips comparison: it keeps the current order and reverses it for direction 1.
        if (SortingType == 4)
        {
            List<Trait> newtraits = new List<Trait>();

            newtraits.Add(trait);
            newtraits.AddRange(traits);

            if (direction == 1)
                newtraits.Reverse();

            return newtraits;
        }

        List<Trait> itemsBigger = new List<Trait>();
        List<Trait> itemsSmaller = new List<Trait>();

        foreach (Trait trait1 in traits)
        {
            bool biggerThan = false;
            bool byName = false;

            switch (sortingType)
            {
                case 0:
                    byName = true;
                    break;
                case 1:
                    {
                        // With direction 1 a higher cost comes first (descending); with direction
                        // 0 a lower cost comes first (ascending); equal costs go after the pivot.
                        if ((trait1.TraitCustomizeCost > trait.TraitCustomizeCost && direction == 1)
                        || (trait1.TraitCustomizeCost < trait.TraitCustomizeCost && direction == 0))
                            biggerThan = true;
                        break;
                    }
                case 4:
                    break;
            }

            if (byName)
            {
                // string.Compare is culture-sensitive. Direction 1 puts names at or after the
                // pivot first (Z to A), and direction 0 puts earlier names first (A to Z).
                if ((string.Compare(UtilityClass.GetLocalizedStringTextWithVariables(trait1.NameKey, trait1.Name), UtilityClass.GetLocalizedStringTextWithVariables(trait.NameKey, trait.Name)) >= 0 && direction == 1)
                || (string.Compare(UtilityClass.GetLocalizedStringTextWithVariables(trait1.NameKey, trait1.Name), UtilityClass.GetLocalizedStringTextWithVariables(trait.NameKey, trait.Name)) < 0 && direction == 0))
                    biggerThan = true;
            }

            // For types other than 0 and 1, biggerThan stays false, so every item follows the
            // pivot and the order is kept, with one recursion level per item.
            if (!biggerThan)
            {
                // trait smaller than pivot element
                itemsSmaller.Add(trait1);
            }
            else
            {
                //trait bigger than pivot
                itemsBigger.Add(trait1);
            }
        }

        //Sort the bigger than list
        if (itemsBigger.Count > 0)
            itemsBigger = SortItemByRecursive(itemsBigger[0], sortingType, direction, itemsBigger, textManager);

        //Sort the smaller than list
        if (itemsSmaller.Count > 0)
            itemsSmaller = SortItemByRecursive(itemsSmaller[0], sortingType, direction, itemsSmaller, textManager);

        List<Trait> output = new List<Trait>();

        output.AddRange(itemsBigger);
        output.Add(trait);
        output.AddRange(itemsSmaller);

        return output;
    }

    public List<RectTransform> SortingOptions;

    public RectTransform SortingContextMenu;
    public RectTransform SubSortingContextMenu;

    public Button SortButton;

    /// <summary>
    /// The type is stored at once and the direction submenu opens level with the chosen option; the
    /// list is only refiltered when a direction is picked.
    /// </summary>
    public void OnSelectSortingType(int i)
    {
        GlobalSoundManager.PlayButtonClickedSound();

        SortingType = i;

        SubSortingContextMenu.anchoredPosition = new Vector2(0, SortingOptions[i].anchoredPosition.y);
        SubSortingContextMenu.gameObject.SetActive(true);
    }

    private void CloseSortContextMenu()
    {
        SortingContextMenu.gameObject.SetActive(false);
        SortButton.interactable = true;
    }

    public void OnSelectSortingDirection(int i)
    {
        GlobalSoundManager.PlayButtonClickedSound();

        CloseSortContextMenu();

        SortingDirection = i;
        SortButton.interactable = true;

        FilterTraits();

        TraitsScrollbar.value = 1;
        OptimizedGridlayout.Init();
    }

    /// <summary>
    /// The sort button stays disabled while the menu is open; picking a direction or right-click
    /// closing enables it again.
    /// </summary>
    public void OnSortButtonClicked()
    {
        SortButton.interactable = false;
        SortingContextMenu.transform.position = SortButton.transform.position;

        SubSortingContextMenu.gameObject.SetActive(false);
        SortingContextMenu.gameObject.SetActive(true);
    }
    #endregion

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
        OnReturn();
    }

    public void OnNorthButton()
    {
        // The north button depends on the selection: on the personality control it plays a sample
        // line, and on the name field it rolls a new random name.
        if (ControllerInputWindow.CurrentSelected == PersonalityControllerSelectable)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            PlayRandomSpeechline();
        }
        else if (ControllerInputWindow.CurrentSelected == NameInputFieldSelectable)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            RandomizeName();
        }
    }

    public void OnWestButton()
    {
    }

    public void OnMoveRight()
    {

    }

    public void OnMoveLeft()
    {

    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
        if (ControllerInputWindow.CurrentSelected == PersonalityControllerSelectable)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();

            OnChangeCurrentPersonality(-1);
        }
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
        if (ControllerInputWindow.CurrentSelected == PersonalityControllerSelectable)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();

            OnChangeCurrentPersonality(1);
        }
    }

    /// <summary>
    /// Start follows the accept button, so it cannot accept with an empty name or negative points.
    /// </summary>
    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        if (AcceptButton.interactable)
            OnAccept();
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

    /// <summary>
    /// Copies the controller filter's sorting state and then refreshes the list the same way as the
    /// mouse menu.
    /// </summary>
    public void OnFilterChanged(ControllerGenericFilter controllerGenericFilter)
    {
        SortingType = controllerGenericFilter.SortingType;
        SortingDirection = controllerGenericFilter.SortingDirection;

        FilterTraits();

        TraitsScrollbar.value = 1;
        OptimizedGridlayout.Init();
    }
}
