/*
 * Drives a sort menu for character lists. The sort button opens a context menu of sorting types,
 * and picking a type opens a direction submenu beside that option. Picking a direction closes the
 * menu and asks the handler to re-sort. The controller path supplies the same type and direction
 * through ControllerGenericFilter instead. Either way the handler is told through
 * HandleSortingDirectionSelected and can then call Sort, which needs Init to have supplied the
 * TextManager first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterFilter : MonoBehaviour, ControllerGenericFilter.IControllerGenericFilterHandler
{
    public interface ICharacterFilterHandler{
        void HandleSortingDirectionSelected(CharacterFilter characterFilter);
        List<Character> GetCharactersToSort(CharacterFilter characterFilter);
    }

    public ICharacterFilterHandler Handler;
    public AudioClipScript AudioClipScript;

    /// <summary>
    /// Starts at zero until a direction is picked or the controller filter reports one.
    /// </summary>
    private int SortingDirection;
    /// <summary>
    /// Minus one until a type is chosen. OnSelectSortingType sets it before the direction submenu
    /// appears, so a direction pick pairs with the type whose submenu was last opened.
    /// </summary>
    public int SortingType = -1;
    public List<RectTransform> SortingOptions;
    public RectTransform SortingContextMenu;
    public RectTransform SubSortingContextMenu;
    public Button SortButton;
    public ControllerGenericFilter ControllerGenericFilter;
    TextManager TextManager;

    /// <summary>
    /// GetMouseButton reports a held button, so this check runs on every frame the button is down
    /// while the menu is open. A left press inside either the menu or the submenu leaves it open.
    /// </summary>
    private void Update()
    {
        if (SortingContextMenu.gameObject.activeSelf){
            if (Input.GetMouseButton(1)){
                // we right clicked, close the sorting menu
                CloseSortContextMenu();
            }else if(Input.GetMouseButton(0)){
                if(!RectTransformUtility.RectangleContainsScreenPoint(SortingContextMenu, Input.mousePosition, Camera.main) && 
                !RectTransformUtility.RectangleContainsScreenPoint(SubSortingContextMenu, Input.mousePosition, Camera.main)
                ){
                    // we clicked elsewhere, close the context menu
                    CloseSortContextMenu();
                }
            }
        }
    }

    /// <summary>
    /// Closing here also re-enables the sort button, so it is not left disabled if the object is
    /// hidden while the menu is open.
    /// </summary>
    private void OnDisable()
    {
        CloseSortContextMenu();
    }

    public void Init(ICharacterFilterHandler characterFilterHandler, TextManager textManager){
        Handler = characterFilterHandler;
        TextManager = textManager;

        // The controller filter starts from the same type and direction as the mouse path, so both
        // paths begin in agreement.
        ControllerGenericFilter.Init(this, -1, SortingType, SortingDirection);
    }

    public void OnSelectSortingType(int i){
        AudioClipScript.PlayClickSound();
        SortingType = i;
        // Lines the submenu up with the chosen option's height, so i must be a valid index into
        // SortingOptions.
        SubSortingContextMenu.anchoredPosition = new Vector2(0, SortingOptions[i].anchoredPosition.y);
        SubSortingContextMenu.gameObject.SetActive(true);

    }

    void CloseSortContextMenu(){
        SortingContextMenu.gameObject.SetActive(false);
        // Re-enabled here because OnSortButtonClicked disables the button while the menu is open.
        SortButton.interactable = true;
    }

    public void OnSelectSortingDirection(int i)
    {
        AudioClipScript.PlayClickSound();
        CloseSortContextMenu();
        SortingDirection = i;
        SortButton.interactable = true;
        Handler.HandleSortingDirectionSelected(this);
    }

    /// <summary>
    /// Uses the last type and direction set by either path. With no type chosen, -1 is passed on as
    /// is.
    /// </summary>
    public List<Character> Sort(List<Character> characters){
        return UtilityClass.SortCharacterBy(
            SortingType, SortingDirection, TextManager, characters);
    }

    public void OnSortButtonClicked(){
        SortButton.interactable = false;
        SortingContextMenu.transform.position = SortButton.transform.position;
        SubSortingContextMenu.gameObject.SetActive(false);
        SortingContextMenu.gameObject.SetActive(true);
    }

    public void OnFilterChanged(ControllerGenericFilter controllerGenericFilter)
    {
        // Both values are copied before the handler is notified, since the handler may call Sort,
        // which reads them.
        SortingType = controllerGenericFilter.SortingType;
        SortingDirection = controllerGenericFilter.SortingDirection;
        Handler.HandleSortingDirectionSelected(this);
    }
}
