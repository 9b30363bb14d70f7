/*
 * Filters and sorts the quest list that a QuestWindow shows. Three values drive everything: the
 * filter index, the sorting type and the sorting direction. Filter buttons, a two-step sort
 * context menu and a controller filter all change these values, then ask the window to reload, and
 * the reload is expected to call Filter. Each change is saved in the Database under ID as a
 * Vector3Int (type, direction, filter). BaseInit must run first so QuestWindow is set, and
 * InitSetting then restores the saved values and pushes them to the controller filter.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using static NormalQuest;
using UnityEngine.UI;
using System.Linq;

public class QuestFilter : MonoBehaviour, ControllerGenericFilter.IControllerGenericFilterHandler
{

    public ControllerGenericFilter ControllerGenericFilter; 

    public List<Button> FilterButtons;
    public QuestWindow QuestWindow;
    /// <summary>
    /// Index into FilterButtons and the case used in Filter. 0 keeps every quest, and 1 to 5 keep
    /// only EXPLORE, COLLECT, CLEAR, HUNT or SURVIVAL quests.
    /// </summary>
    public int CurrentFilter;

    public AudioClipScript AudioClipScript;
    private Database Database;
    public string ID;

    /// <summary>
    /// -1 leaves quests unsorted. 0, 1 and 2 sort by quest type, difficulty and days until expiry.
    /// </summary>
    private int SortingType;
    /// <summary>
    /// With 1, higher values come first. With 0, lower values come first (see
    /// SortQuestsByRecursive).
    /// </summary>
    int SortingDirection;
    public List<RectTransform> SortingOptions;
    public RectTransform SortingContextMenu;
    /// <summary>
    /// Second-level menu for choosing the direction, placed beside the sorting option that was
    /// picked.
    /// </summary>
    public RectTransform SubSortingContextMenu;
    public Button SortButton;

    public void BaseInit(QuestWindow questWindow)
    {
        CurrentFilter = 0;
        QuestWindow = questWindow;

        // Starts unsorted with the sort menu hidden, until InitSetting restores saved values.
        SortingType = -1;
        SortingDirection = 0;
        SortingContextMenu.gameObject.SetActive(false);
    }

    public void InitSetting(Database database)
    {
        Database = database;
        // A saved setting packs the sorting type in x, the direction in y and the filter in z, the
        // same order OnFilterChanged writes.
        if (database.FilterSettings.TryGetValue(ID, out var value))
        {
            SortingType = value.x;
            SortingDirection = value.y;
            CurrentFilter = value.z;
        }
        else
        {
            CurrentFilter = 0;
            SortingType = -1;
            SortingDirection = 0;
        }

        foreach(Button button in FilterButtons)
        {
            button.interactable = true;
        }

        // Disabling the active filter's button marks it as selected. CurrentFilter must be a valid
        // index into FilterButtons.
        FilterButtons[CurrentFilter].interactable = false;
        ControllerGenericFilter.Init(this, CurrentFilter, SortingType, SortingDirection);
    }

    public void OnFilterChanged()
    {
        // Nothing is saved until InitSetting has supplied a Database and an ID has been set.
        if (Database != null && !string.IsNullOrEmpty(ID))
        {
            Database.OnFilterChanged(ID, new Vector3Int(SortingType, SortingDirection, CurrentFilter));
        }
    }

    private void Update()
    {
        // While the sort menu is open, holding the right button closes it. So does holding the
        // left button with the cursor outside both the main menu and the sub menu.
        if (SortingContextMenu.gameObject.activeSelf)
        {
            if (Input.GetMouseButton(1))
            {
                CloseSortContextMenu();
                return;
            }

            if (Input.GetMouseButton(0) && !RectTransformUtility.RectangleContainsScreenPoint(SortingContextMenu, Input.mousePosition, Camera.main) && !RectTransformUtility.RectangleContainsScreenPoint(SubSortingContextMenu, Input.mousePosition, Camera.main))
            {
                CloseSortContextMenu();
            }
        }
    }

    /// <summary>
    /// Closing on disable keeps the menu from staying open and SortButton from staying disabled
    /// when the window returns.
    /// </summary>
    private void OnDisable()
    {
        CloseSortContextMenu();
    }

    /// <summary>
    /// Always builds a new list, even for filter 0, and then sorts it. A filter index outside 0 to
    /// 5 gives an empty list. QuestWindow must be set, because its TextManager is passed to the
    /// sort.
    /// </summary>
    public List<NormalQuest> Filter(List<NormalQuest> normalQuests)
    {
        List<NormalQuest> filteredQuest = new List<NormalQuest>();

        switch (CurrentFilter)
        {
            case 0:
                filteredQuest.AddRange(normalQuests);
                break;
            case 1:
                filteredQuest.AddRange(normalQuests.Where(quest => quest.GetQuestType() == NormalQuest.QuestTypes.EXPLORE).ToList());
                break;
            case 2:
                filteredQuest.AddRange(normalQuests.Where(quest => quest.GetQuestType() == NormalQuest.QuestTypes.COLLECT).ToList());
                break;
            case 3:
                filteredQuest.AddRange(normalQuests.Where(quest => quest.GetQuestType() == NormalQuest.QuestTypes.CLEAR).ToList());
                break;
            case 4:
                filteredQuest.AddRange(normalQuests.Where(quest => quest.GetQuestType() == NormalQuest.QuestTypes.HUNT).ToList());
                break;
            case 5:
                filteredQuest.AddRange(normalQuests.Where(quest => quest.GetQuestType() == NormalQuest.QuestTypes.SURVIVAL).ToList());
                break;
        }

        filteredQuest = SortQuestsBy(SortingType, SortingDirection, QuestWindow.TextManager, filteredQuest);

        return filteredQuest;
    }

    /// <summary>
    /// Records the type right away but does not reload or save. That happens only when a direction
    /// is chosen. The sub menu is moved to the height of the chosen option in SortingOptions.
    /// </summary>
    public void OnSelectSortingType(int i)
    {
        AudioClipScript.PlayClickSound();
        SortingType = i;
        SubSortingContextMenu.anchoredPosition = new Vector2(0, SortingOptions[i].anchoredPosition.y);
        SubSortingContextMenu.gameObject.SetActive(true);
    }

    private void CloseSortContextMenu()
    {
        SortingContextMenu.gameObject.SetActive(false);
        SortButton.interactable = true;
    }

    /// <summary>
    /// Finishes the two-step sort choice: closes the menu, sets the direction, reloads the window
    /// (which runs Filter) and saves the settings.
    /// </summary>
    public void OnSelectSortingDirection(int i)
    {
        AudioClipScript.PlayClickSound();

        CloseSortContextMenu();
        SortingDirection = i;
        SortButton.interactable = true;
        QuestWindow.LoadQuest();
        OnFilterChanged();
    }

    /// <summary>
    /// The sort button stays disabled while the menu is open. The menu opens at the button's
    /// position, always with the direction sub menu hidden.
    /// </summary>
    public void OnSortButtonClicked()
    {
        SortButton.interactable = false;
        SortingContextMenu.transform.position = SortButton.transform.position;
        SubSortingContextMenu.gameObject.SetActive(false);
        SortingContextMenu.gameObject.SetActive(true);        
    }

    /// <summary>
    /// A negative type returns the caller's list itself. Otherwise the list is copied first,
    /// because the recursive sort removes items from the list it is given.
    /// </summary>
    private List<NormalQuest> SortQuestsBy(int sortingType, int direction, TextManager textManager, List<NormalQuest> normalQuests)
    {
        if (sortingType < 0 ) return normalQuests;

        List<NormalQuest> sortedQuests = new List<NormalQuest>();
        sortedQuests.AddRange(normalQuests);

        if (sortedQuests.Count > 1)
        {
            return SortQuestsByRecursive(sortedQuests[0], sortingType, direction, sortedQuests, textManager);
        }
        return sortedQuests;
    }

    /// <summary>
    /// Quicksort-style recursion. The first item is the pivot and is removed from the passed list,
    /// which is changed in place. The other items split into a group placed before the pivot and a
    /// group placed after it. Direction 1 puts items &gt;= pivot first (descending). Direction 0
    /// puts items &lt; pivot first (ascending). Example, difficulty [2,5,1] with direction 1: pivot
    /// 2, before [5], after [1], result [5,2,1]. With direction 0 the result is [1,2,5]. An unknown
    /// type puts every item after the pivot, so the input order is kept.
    /// </summary>
    private List<NormalQuest> SortQuestsByRecursive(NormalQuest normalQuest, int sortingType, int direction, List<NormalQuest> normalQuests, TextManager textManager)
    {
        normalQuests.Remove(normalQuest);
        if (normalQuests.Count == 0)
        {
            return new List<NormalQuest>() { normalQuest };
        }

        List<NormalQuest> greaterQuests = new List<NormalQuest>();
        List<NormalQuest> smallerQuests = new List<NormalQuest>();
        foreach (NormalQuest quest in normalQuests)
        {
            bool isGreater = false;
            switch (sortingType)
            {
                case 0:
                    if((quest.GetQuestType() >= normalQuest.GetQuestType() && direction == 1) || (quest.GetQuestType() < normalQuest.GetQuestType() && direction == 0)) isGreater = true;
                    break;
                case 1:
                    if ((quest.Difficulty >= normalQuest.Difficulty && direction == 1) || (quest.Difficulty < normalQuest.Difficulty && direction == 0)) isGreater = true;
                    break;
                case 2:
                    if ((quest.DaysUntilExpired >= normalQuest.DaysUntilExpired && direction == 1) || (quest.DaysUntilExpired < normalQuest.DaysUntilExpired && direction == 0)) isGreater = true;
                    break;
            }
            if (!isGreater)
            {
                smallerQuests.Add(quest);
            }
            else
            {
                greaterQuests.Add(quest);
            }
        }

        if (greaterQuests.Count > 0)
        {
            greaterQuests = SortQuestsByRecursive(greaterQuests[0], sortingType, direction, greaterQuests, textManager);
        }
        if (smallerQuests.Count > 0)
        {
            smallerQuests = SortQuestsByRecursive(smallerQuests[0], sortingType, direction, smallerQuests, textManager);
        }

        List<NormalQuest> sortedQuests = new List<NormalQuest>();
        sortedQuests.AddRange(greaterQuests);
        sortedQuests.Add(normalQuest);
        sortedQuests.AddRange(smallerQuests);

        return sortedQuests;
    }

    /// <summary>
    /// Button path for filtering. It closes the sort menu, moves the disabled-button marker to the
    /// chosen filter, reloads and saves. It plays PlaySound rather than the click sound used by the
    /// sort menu.
    /// </summary>
    public void FilterBy(int i)
    {
        CloseSortContextMenu();
        AudioClipScript.PlaySound();
        foreach(Button button in FilterButtons)
        {
            button.interactable = true;
        }
        FilterButtons[i].interactable = false;
        CurrentFilter = i;
        QuestWindow.LoadQuest();
        OnFilterChanged();
    }

    /// <summary>
    /// Controller path. It takes all three values from the controller filter at once and does not
    /// change which filter button is interactable.
    /// </summary>
    public void OnFilterChanged(ControllerGenericFilter controllerGenericFilter)
    {
        CurrentFilter = controllerGenericFilter.FilterType;
        SortingType = controllerGenericFilter.SortingType;
        SortingDirection = controllerGenericFilter.SortingDirection;
        QuestWindow.LoadQuest();
        OnFilterChanged();
    }
}
