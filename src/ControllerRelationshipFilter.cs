/*
 * Applies controller-chosen filter and sorting options to the adventurer relations overview.
 * ControllerInit must run first, so that the input listener routes button events here and each
 * option line is prepared. The north button opens the options panel. Turning the controller toggle
 * on then reads every option line whose toggle is on, copies its value into the relation filter or
 * the sorting button, and re-filters the overview once.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControllerRelationshipFilter : MonoBehaviour, ControllerInputWindowInputListeners.IControllerInputWindowListenerHandler
{
    public ControllerInputWindowInputListeners ControllerInputWindowInputListeners;
    public GameObject ControllerFilterOptions;
    public List<FilterControllerOptionLine> FilterControllerOptionLines = new List<FilterControllerOptionLine>();
    public GeneralSortingButton GeneralSortingButton;
    public AdventurerOverviewRelations AdventurerOverviewRelations;

    public void ControllerInit()
    {
        ControllerInputWindowInputListeners.Init(this);

        foreach(FilterControllerOptionLine filterLine in FilterControllerOptionLines)
        {
            filterLine.Init();
        }
    }


    public void OnMoveRightThumb(Vector2 vector2)
    {
        
    }

    /// <summary>
    /// Does nothing when it is turned off or when this object is inactive in the hierarchy. Lines
    /// are read in list order, so if two lines of the same option type are both on, the later
    /// line's value is the one kept.
    /// </summary>
    public void OnControllerToggle(bool isOn)
    {
        if (gameObject.activeInHierarchy && isOn)
        {
            foreach (FilterControllerOptionLine filterLine in FilterControllerOptionLines)
            {
                if (filterLine.Toggle.isOn)
                {
                    switch (filterLine.FilterOptionType)
                    {
                        case FilterControllerOptionLine.FilterOptionTypes.FILTERTYPE:
                            AdventurerOverviewRelations.CurrentRelationFilter = filterLine.Value;
                            break;
                        case FilterControllerOptionLine.FilterOptionTypes.SORTINGTYPE:
                            GeneralSortingButton.SortingType = filterLine.Value;
                            break;
                        case FilterControllerOptionLine.FilterOptionTypes.SORTINGDIRECTION:
                            GeneralSortingButton.SortingDirection = filterLine.Value;
                            break;
                    }
                }
            }
            // Runs once after all lines are applied, so the sorting type and direction are already
            // set when the overview rebuilds. The filter passed is the stored current one, whether
            // or not a line changed it.
            AdventurerOverviewRelations.FilterByRelationType(AdventurerOverviewRelations.CurrentRelationFilter);
        }
    }

    public void OnBackLeftShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        
    }

    public void OnBackRightShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
       
    }

    public void OnButtonNorth()
    {
        // Only opens the panel and plays the book sound; nothing is applied until the toggle is
        // turned on.
        ControllerFilterOptions.SetActive(true);
        GlobalSoundManager globalSoundManager = UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager();
        globalSoundManager.PlayEffectSound(globalSoundManager.BookSound, false);
    }

    public void OnLeftStickPress(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
        
    }
}
