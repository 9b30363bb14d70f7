/*
 * Filters and sorts a list of item stacks for one inventory view. It keeps the chosen filter, sort
 * type and sort direction in sync across the mouse buttons, a sort context menu, controller toggle
 * lines and a per-ID entry in the Database. Each change path updates the fields, then calls
 * Handler.OnFilterChanged so the owner can re-run Filter, and then saves the triple through
 * Database.OnFilterChanged. Filter reads CurrentFilter, SortingType and SortingDirection, so these
 * must be set before the handler asks for a refresh. BaseInit must run before any path that calls
 * the handler. Without InitSetting the Database stays null and nothing is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemFilterUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ControllerInputWindowInputListeners.IControllerInputWindowListenerHandler
{
    public string ID;
    /// <summary>
    /// Rebuilt on each Filter call and then replaced by the sorted result; AutoSort instead refills
    /// the same list in place.
    /// </summary>
    private List<ItemStack> FilteredItemStacks = new List<ItemStack>();
    public List<Button> FilterButtons;
    public IItemFilterHandler Handler;
    /// <summary>
    /// Index into FilterButtons and the case used in Filter: 0 keeps all stacks, and 1 to 7 select
    /// item types.
    /// </summary>
    public int CurrentFilter;
    public AudioClipScript AudioClipScript;
    private bool Inside;
    private Database Database;
    public List<GameObject> AlphabeticalSortingOptions = new List<GameObject>();
    public List<FilterControllerOptionLine> FilterControllerOptionLines = new List<FilterControllerOptionLine>();
    public ControllerInputWindowInputListeners ControllerInputWindowInputListener;
    public GeneralButtonUI ControllerAutoSortButton;
    public GameObject ControllerFilterOptions;
    /// <summary>
    /// -1 is the default when no saved setting exists and is also what AutoSort writes; it is
    /// passed unchanged to UtilityClass.SortItemBy.
    /// </summary>
    private int SortingType;
    private int SortingDirection;
    public List<RectTransform> SortingOptions;
    public RectTransform SortingContextMenu;
    public RectTransform SubSortingContextMenu;
    public Button SortButton;

    private void Awake()
    {
        ControllerAutoSortButton.InitControllerSelectable();
    }

    /// <summary>
    /// BaseInit sets Handler before FilterBy calls it. FilterBy re-applies whatever CurrentFilter
    /// already holds, for example a value restored by InitSetting.
    /// </summary>
    public void Init(IItemFilterHandler handler)
    {
        BaseInit(handler);
        FilterBy(CurrentFilter);
    }

    public void ControllerInit()
    {
        ControllerInputWindowInputListener.Init(this);
        foreach (FilterControllerOptionLine line in FilterControllerOptionLines)
        {
            line.Init();
        }
    }

    public void InitSetting(Database database)
    {
        this.Database = database;
        Vector3Int sortingInformation;
        // The saved Vector3Int packs x as sorting type, y as sorting direction and z as filter
        // index, the same order OnFilterChanged writes.
        if (database.FilterSettings.TryGetValue(this.ID, out sortingInformation))
        {
            this.SortingType = sortingInformation.x;
            this.SortingDirection = sortingInformation.y;
            this.CurrentFilter = sortingInformation.z;
        }
        else
        {
            // With no saved entry the view shows all items, with sort type -1 and direction 0.
            this.CurrentFilter = 0;
            this.SortingType = -1;
            this.SortingDirection = 0;
        }
        this.UpdateControllerFilterOption();

        // Only the active filter's button is left non-interactable, so it reads as selected.
        // CurrentFilter must be a valid FilterButtons index or the indexing below throws.
        foreach (Button button in FilterButtons)
        {
            button.interactable = true;
        }
        this.FilterButtons[this.CurrentFilter].interactable = false;
    }

    /// <summary>
    /// Turns each controller toggle on exactly when its Value equals the current setting for its
    /// option type, so the toggles mirror the fields after loading or after the controller panel
    /// closes.
    /// </summary>
    private void UpdateControllerFilterOption()
    {
        foreach (FilterControllerOptionLine line in FilterControllerOptionLines)
        {
            switch (line.FilterOptionType)
            {

                case FilterControllerOptionLine.FilterOptionTypes.FILTERTYPE:
                    if (line.Value == this.CurrentFilter)
                    {
                        line.Toggle.isOn = true;
                    }
                    else
                    {
                        line.Toggle.isOn = false;
                    }
                    break;
                case FilterControllerOptionLine.FilterOptionTypes.SORTINGTYPE:
                    if (line.Value == this.SortingType)
                    {
                        line.Toggle.isOn = true;
                    }
                    else
                    {
                        line.Toggle.isOn = false;
                    }
                    break;
                case FilterControllerOptionLine.FilterOptionTypes.SORTINGDIRECTION:
                    if (line.Value == this.SortingDirection)
                    {
                        line.Toggle.isOn = true;
                    }
                    else
                    {
                        line.Toggle.isOn = false;
                    }
                    break;
            }
        }
    }


    /// <summary>
    /// Saves only when InitSetting supplied a Database and the ID is non-empty. The packing order
    /// must match the read in InitSetting.
    /// </summary>
    public void OnFilterChanged()
    {
        if (this.Database != null && !String.IsNullOrEmpty(this.ID))
        {
            this.Database.OnFilterChanged(this.ID, new Vector3Int(this.SortingType, this.SortingDirection, this.CurrentFilter));
        }
    }

    /// <summary>
    /// Hides the sort menu and resets Inside, so a menu or pointer state left over from earlier
    /// does not carry into the new handler.
    /// </summary>
    public void BaseInit(IItemFilterHandler handler)
    {
        this.ControllerInit();
        this.Handler = handler;
        this.SortingContextMenu.gameObject.SetActive(false);
        this.Inside = false;
    }

    /// <summary>
    /// Closes an open sort menu when the right mouse button is held anywhere, or when the left
    /// button is held while the pointer is outside this object. Inside comes from the pointer enter
    /// and exit callbacks.
    /// </summary>
    void Update()
    {
        if (SortingContextMenu.gameObject.activeSelf)
        {
            if (Input.GetMouseButton(1))
            {
                CloseSortContextMenu();
            }
            else if (Input.GetMouseButton(0) && !Inside)
            {
                this.CloseSortContextMenu();
            }
        }

    }

    private void OnDisable()
    {
        this.CloseSortContextMenu();
    }

    /// <summary>
    /// A CurrentFilter outside 0 to 7 matches no case and leaves the list empty before sorting.
    /// </summary>
    public void Filter(List<ItemStack> itemStacks)
    {
        FilteredItemStacks = new List<ItemStack>();
        switch (CurrentFilter)
        {
            case 0:
                FilteredItemStacks.AddRange(itemStacks);
                break;
            case 1:
                FilteredItemStacks.AddRange(itemStacks.Where(item => item.BaseItem.GetItemType() == BaseItem.ItemTypes.WEAPON).ToList());
                break;
            case 2:
                FilteredItemStacks.AddRange(itemStacks.Where(item => item.BaseItem.GetItemType() == BaseItem.ItemTypes.ARMOR).ToList());
                break;
            case 3:
                FilteredItemStacks.AddRange(itemStacks.Where(item => item.BaseItem.GetItemType() == BaseItem.ItemTypes.ACCESSOIR).ToList());
                break;
            case 4:
                // Filter 4 gathers both consumable kinds, and filter 6 gathers both book kinds.
                FilteredItemStacks.AddRange(itemStacks.Where(item => item.BaseItem.GetItemType() == BaseItem.ItemTypes.CONSUMABLE ||
                                                                     item.BaseItem.GetItemType() == BaseItem.ItemTypes.CONSUMABLE_QUESTMAP_EFFECT).ToList());
                break;
            case 5:
                FilteredItemStacks.AddRange(itemStacks.Where(item => item.BaseItem.GetItemType() == BaseItem.ItemTypes.MATERIAL).ToList());
                break;
            case 6:
                FilteredItemStacks.AddRange(itemStacks.Where(item => item.BaseItem.GetItemType() == BaseItem.ItemTypes.SKILLBOOK ||
                                                                     item.BaseItem.GetItemType() == BaseItem.ItemTypes.CLASSBOOK).ToList());
                break;
            case 7:
                FilteredItemStacks.AddRange(itemStacks.Where(item => item.BaseItem.GetItemType() == BaseItem.ItemTypes.MISC));
                break;
        }
        // Sorting runs on the already reduced list, using the handler's TextManager for text-based
        // orderings.
        this.FilteredItemStacks = UtilityClass.SortItemBy(this.SortingType, this.SortingDirection, this.Handler.GetTextManager(), this.FilteredItemStacks);
    }

    /// <summary>
    /// Returns the field itself, so a caller sees AutoSort's in-place refill. Filter, by contrast,
    /// swaps in a new list.
    /// </summary>
    public List<ItemStack> GetFilteredItemStacks()
    {
        return this.FilteredItemStacks;
    }

    /// <summary>
    /// Only picks the sort type. The direction submenu is moved to the chosen option's vertical
    /// position and shown, and nothing is reported until OnSelectSortingDirection. i must index
    /// SortingOptions.
    /// </summary>
    public void OnSelectSortingType(int i)
    {
        this.AudioClipScript.PlayClickSound();
        this.SortingType = i;
        this.SubSortingContextMenu.anchoredPosition = new Vector2(0, this.SortingOptions[i].anchoredPosition.y);
        this.SubSortingContextMenu.gameObject.SetActive(true);
    }

    private void CloseSortContextMenu()
    {
        this.SortingContextMenu.gameObject.SetActive(false);
        this.SortButton.interactable = true;
    }

    /// <summary>
    /// Completes a sort choice. The handler is told first so it can refilter with the new type and
    /// direction, and then the setting is saved.
    /// </summary>
    public void OnSelectSortingDirection(int i)
    {
        this.AudioClipScript.PlayClickSound();
        this.CloseSortContextMenu();
        this.SortingDirection = i;
        this.SortButton.interactable = true;
        this.Handler.OnFilterChanged(this);
        OnFilterChanged();
    }

    /// <summary>
    /// The sort button stays disabled while the menu is open, and CloseSortContextMenu re-enables
    /// it. The submenu is hidden so a direction can only follow a type choice.
    /// </summary>
    public void OnSortButtonClicked()
    {
        this.SortButton.interactable = false;
        this.SortingContextMenu.transform.position = this.SortButton.transform.position;
        this.SubSortingContextMenu.gameObject.SetActive(false);
        this.SortingContextMenu.gameObject.SetActive(true);
    }



    public void FilterBy(int i)
    {
        // A sort type picked in the menu without a direction stays in SortingType and is first
        // applied and saved by the next change, such as this one.
        this.CloseSortContextMenu();
        this.AudioClipScript.PlaySound();
        foreach (Button button in FilterButtons)
        {
            button.interactable = true;
        }
        this.FilterButtons[i].interactable = false;
        this.CurrentFilter = i;
        this.Handler.OnFilterChanged(this);
        OnFilterChanged();
    }


    public void OnPointerEnter(PointerEventData eventData)
    {
        this.Inside = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        this.Inside = false;
    }

    /// <summary>
    /// Sets sort type -1 and direction 1, then replaces the filtered list in place with the
    /// handler's result. It neither notifies the handler of a filter change nor saves. Because the
    /// list is cleared first, GetFilteredItemStacks returns an empty list during the OnAutoSort
    /// call.
    /// </summary>
    public void AutoSort()
    {
        this.SortingType = -1;
        this.SortingDirection = 1;
        this.FilteredItemStacks.Clear();

        this.FilteredItemStacks.AddRange(Handler.OnAutoSort(this));
    }

    public void OnMoveRightThumb(Vector2 vector2)
    {

    }

    /// <summary>
    /// Opens the controller option panel; ControllerCloseContextMenu hides it again.
    /// </summary>
    public void OnButtonNorth()
    {
        ControllerFilterOptions.SetActive(true);

        GlobalSoundManager soundManager = UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager();
        soundManager.PlayEffectSound(soundManager.BookSound, false);
    }

    /// <summary>
    /// Reacts only to a toggle being switched on while this object is active in the hierarchy.
    /// Every line whose toggle is on writes its Value into the field for its option type, so if
    /// several lines of one type are on, the last one in FilterControllerOptionLines wins.
    /// </summary>
    public void OnControllerToggle(bool val)
    {
        if (gameObject.activeInHierarchy && val)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            foreach (FilterControllerOptionLine line in FilterControllerOptionLines)
            {
                if (line.Toggle.isOn)
                {
                    switch (line.FilterOptionType)
                    {
                        case FilterControllerOptionLine.FilterOptionTypes.FILTERTYPE:
                            this.CurrentFilter = line.Value;
                            break;
                        case FilterControllerOptionLine.FilterOptionTypes.SORTINGTYPE:
                            this.SortingType = line.Value;
                            break;
                        case FilterControllerOptionLine.FilterOptionTypes.SORTINGDIRECTION:
                            this.SortingDirection = line.Value;
                            break;
                    }
                }
            }
            this.Handler.OnFilterChanged(this);
            this.OnFilterChanged();
        }
    }

    public void OnBackLeftShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        
    }

    public void OnBackRightShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        
    }

    public void OnLeftStickPress(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        
    }

    /// <summary>
    /// Resyncing after hiding resets any toggle that does not match the stored fields.
    /// </summary>
    public void ControllerCloseContextMenu()
    {
        this.ControllerFilterOptions.SetActive(false);
        this.UpdateControllerFilterOption();
    }
}
