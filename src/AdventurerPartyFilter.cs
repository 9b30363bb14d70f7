/*
 * Lets the player choose how a list of adventurer parties is ordered, through a two-level sort
 * context menu. Choosing a type stores it and opens the direction submenu beside that option.
 * Choosing a direction closes the menu and notifies the handler, which then passes its parties
 * through Sort. Sort applies the stored type and direction with the text manager given to Init, so
 * Init must run before a direction is chosen. Update closes the menu on a right click, or on a
 * left click outside both menus.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AdventurerPartyFilter : MonoBehaviour
{
    public IAdventurerPartyFilterHandler Handler;
    public AudioClipScript AudioClipScript;
    /// <summary>
    /// Stays -1 until a type is picked from the menu.
    /// </summary>
    public int SortingType = -1;
    private int SortingDirection;
    public List<RectTransform> SortingOptions;
    public RectTransform SortingContextMenu;
    public RectTransform SubSortingContextMenu;
    public Button SortButton;
    private TextManager TextManager;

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
                // A click inside either the menu or its submenu keeps the menu open.
                if (!RectTransformUtility.RectangleContainsScreenPoint(SortingContextMenu, Input.mousePosition, Camera.main) && !RectTransformUtility.RectangleContainsScreenPoint(SubSortingContextMenu, Input.mousePosition, Camera.main))
                {
                    CloseSortContextMenu();
                }
            }
        }
    }

    private void OnDisable()
    {
        // Closing on disable also makes the sort button interactable again, so it is usable when
        // the window is shown again.
        CloseSortContextMenu();
    }

    public void Init(IAdventurerPartyFilterHandler adventurerPartyFilterHandler, TextManager textManager)
    {
        Handler = adventurerPartyFilterHandler;
        TextManager = textManager;
    }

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

    public void OnSelectSortingDirection(int i)
    {
        AudioClipScript.PlayClickSound();
        CloseSortContextMenu();
        SortingDirection = i;
        SortButton.interactable = true;
        // This call only notifies the handler; the handler decides which parties to pass back
        // through Sort.
        Handler.HandleSortingDirectionSelectedPartyFilter();
    }

    public List<AdventurerParty> Sort(List<AdventurerParty> parties)
    {
        // Returns a new ordering built by UtilityClass from the stored type and direction; this
        // component does not keep the parties.
        return UtilityClass.SortAdventurerPartyBy(SortingType, SortingDirection, TextManager, parties);
    }

    public void OnSortButtonClicked()
    {
        SortButton.interactable = false;
        SortingContextMenu.transform.position = SortButton.transform.position;
        SubSortingContextMenu.gameObject.SetActive(false);
        SortingContextMenu.gameObject.SetActive(true);
    }
    public interface IAdventurerPartyFilterHandler
    {
        public void HandleSortingDirectionSelectedPartyFilter();
        public List<AdventurerParty> GetPartiesToSort();
    }
}
