/*
 * Drives the sort menu of the recruited-adventurer overview, either by mouse through a two-level
 * context menu or by controller through ControllerGenericFilter. Choosing a sorting type opens a
 * submenu aligned with that option. Choosing a direction closes the menus, writes the sorted
 * characters back to the hub database as the new order, and reloads the overview. Update closes
 * the open menu on a right click, or on a left click outside both menus. The sort button stays
 * non-interactable while the menu is open.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AdventurerOverviewSorter : MonoBehaviour, ControllerGenericFilter.IControllerGenericFilterHandler
{
    public HubAdventurersOverviewUI AdventurerOverviewUI;
    public AudioClipScript AudioClipScript;
    private int SortingType;
    private int SortingDirection;
    public List<RectTransform> SortingOptions;
    public RectTransform SortingContextMenu;
    public RectTransform SubSortingContextMenu;
    public Button SortButton;
    public ControllerGenericFilter ControllerGenericFilter;

    public void Init()
    {
        // -1 marks that no sorting type has been chosen yet; the controller filter starts from
        // this value and the current direction.
        SortingType = -1;
        ControllerGenericFilter.Init(this, -1, SortingType, SortingDirection);
    }

    private void Update()
    {
        if (SortingContextMenu.gameObject.activeSelf)
        {
            if (Input.GetMouseButton(1))
            {
                CloseSortContextMenu();
                return;
            }

            if (Input.GetMouseButton(0))
            {
                // Both rectangles are tested, so a click inside the submenu keeps the menu open
                // even where it lies outside the main menu.
                if (!RectTransformUtility.RectangleContainsScreenPoint(SortingContextMenu, Input.mousePosition, Camera.main) && !RectTransformUtility.RectangleContainsScreenPoint(SubSortingContextMenu, Input.mousePosition, Camera.main))
                {
                    CloseSortContextMenu();
                }
            }
        }
    }

    private void OnDisable()
    {
        CloseSortContextMenu();
    }

    public void OnSelectSortingType(int i)
    {
        AudioClipScript.PlayClickSound();
        SortingType = i;
        // Moves the submenu to the height of the chosen option so it sits level with the row that
        // was clicked.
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
        AudioClipScript.PlayClickSound();
        CloseSortContextMenu();
        SortingDirection = i;
        SortButton.interactable = true;
        SortCharacters();
        AdventurerOverviewUI.LoadCharacters();
    }

    public void OnSortButtonClicked()
    {
        SortButton.interactable = false;
        // Opens the menu at the sort button's position. The submenu stays hidden until a type is
        // picked.
        SortingContextMenu.transform.position = SortButton.transform.position;
        SubSortingContextMenu.gameObject.SetActive(false);
        SortingContextMenu.gameObject.SetActive(true);
       
    }

    private void SortCharacters()
    {
        // The sorted list becomes the database's character order. Both callers reload the overview
        // right after this call.
        AdventurerOverviewUI.HubManager.Database.SetCharacterOrder(UtilityClass.SortCharacterBy(SortingType, SortingDirection, AdventurerOverviewUI.HubManager.TextManager, AdventurerOverviewUI.HubManager.Database.GetRecruitedCharacters()));
    }

    public void OnFilterChanged(ControllerGenericFilter controllerGenericFilter)
    {
        // Controller input skips the menus and takes the type and direction directly from the
        // filter.
        SortingType = controllerGenericFilter.SortingType;
        SortingDirection = controllerGenericFilter.SortingDirection;
        SortCharacters();
        AdventurerOverviewUI.LoadCharacters();
    }
}
