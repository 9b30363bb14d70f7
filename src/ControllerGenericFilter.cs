/*
 * Holds the filter, sorting type and sorting direction chosen in a controller filter menu. Init
 * sets the option toggles from given values, and OnControllerToggle reads the toggles back into
 * FilterType, SortingType and SortingDirection and reports to the handler. The north button,
 * received through ControllerInputWindowInputListeners, opens FilterMenu with a book sound. Init
 * must run first, since OnControllerToggle calls the handler that Init stores.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControllerGenericFilter : MonoBehaviour, ControllerInputWindowInputListeners.IControllerInputWindowListenerHandler
{
    public ControllerInputWindowInputListeners ControllerInputWindowInputListener;
    public GameObject FilterMenu;

    public interface IControllerGenericFilterHandler
    {
        public void OnFilterChanged(ControllerGenericFilter controllerGenericFilter);
    }

    public List<FilterControllerOptionLine> FilterControllerOptionLines = new List<FilterControllerOptionLine>();
    /// <summary>
    /// Set in Init and called by OnControllerToggle on each change while the object is active.
    /// </summary>
    private ControllerGenericFilter.IControllerGenericFilterHandler Handler;

    /// <summary>
    /// Each holds the Value of the option line of that kind whose toggle was read as on.
    /// </summary>
    public int FilterType;
    public int SortingType;
    public int SortingDirection;

    public void OnControllerToggle()
    {
        // Toggle changes made while the object is inactive in the hierarchy are ignored, and the
        // handler is not told.
        if (gameObject.activeInHierarchy)
        {
            // Sorting type falls back to -1 when no sorting toggle is on, while filter type and
            // direction keep their previous values in that case.
            SortingType = -1;
            foreach (FilterControllerOptionLine filterControllerOptionLine in FilterControllerOptionLines)
            {
                // If several toggles of one kind are on, the last in list order wins; for example,
                // lines with Values 2 and 5 both on leave 5.
                if (filterControllerOptionLine.Toggle.isOn)
                {
                    switch (filterControllerOptionLine.FilterOptionType)
                    {
                        case (FilterControllerOptionLine.FilterOptionTypes.FILTERTYPE):
                            FilterType = filterControllerOptionLine.Value;
                            break;

                        case (FilterControllerOptionLine.FilterOptionTypes.SORTINGTYPE):
                            SortingType = filterControllerOptionLine.Value;
                            break;

                        case (FilterControllerOptionLine.FilterOptionTypes.SORTINGDIRECTION):
                            SortingDirection = filterControllerOptionLine.Value;
                            break;
                    }
                }
            }
            Handler.OnFilterChanged(this);

        }
    }

    public void Init(ControllerGenericFilter.IControllerGenericFilterHandler handler, int filter, int sortingType, int sortingDirection)
    {
        // The handler is stored before any toggle is changed below.
        Handler = handler;
        ControllerInputWindowInputListener.Init(this);
        // Every line is initialised in a first pass before any toggle is set in the second.
        foreach (FilterControllerOptionLine filterControllerOptionLine in FilterControllerOptionLines)
        {
            filterControllerOptionLine.Init();
        }

        foreach (FilterControllerOptionLine filterControllerOptionLine in FilterControllerOptionLines)
        {
            // A line's toggle is on only when its Value equals the value given for its kind, so a
            // value that no line has leaves every toggle of that kind off. For example,
            // sortingType 3 with lines valued 0 and 1 turns both sorting toggles off.
            switch (filterControllerOptionLine.FilterOptionType)
            {
                case (FilterControllerOptionLine.FilterOptionTypes.FILTERTYPE):
                    if(filterControllerOptionLine.Value == filter)
                    {
                        filterControllerOptionLine.Toggle.isOn = true;
                    }
                    else
                    {
                        filterControllerOptionLine.Toggle.isOn = false;
                    }
                    break;

                case (FilterControllerOptionLine.FilterOptionTypes.SORTINGTYPE):
                    if (filterControllerOptionLine.Value == sortingType)
                    {
                        filterControllerOptionLine.Toggle.isOn = true;
                    }
                    else
                    {
                        filterControllerOptionLine.Toggle.isOn = false;
                    }
                    break;

                case (FilterControllerOptionLine.FilterOptionTypes.SORTINGDIRECTION):
                    if (filterControllerOptionLine.Value == sortingDirection)
                    {
                        filterControllerOptionLine.Toggle.isOn = true;
                    }
                    else
                    {
                        filterControllerOptionLine.Toggle.isOn = false;
                    }
                    break;
            }
        }
    }

    public void OnButtonNorth()
    {
        // Opens the menu first, then plays the book sound through the global sound manager.
        FilterMenu.SetActive(true);
        GlobalSoundManager globalSoundManager = UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager();
        globalSoundManager.PlayEffectSound(globalSoundManager.BookSound, false);
    }

    public void OnBackLeftShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        
    }

    public void OnBackRightShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        
    }

    public void OnMoveRightThumb(Vector2 vector2)
    {
        
    }

    public void OnLeftStickPress(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        
    }
}
