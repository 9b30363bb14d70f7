using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is a general sorting button, which can be used to sort anything.
/// </summary>
public class GeneralSortingButton : MonoBehaviour {

	public GeneralSortingButton.IGeneralSortingButtonHandler Handler;
	public AudioClipScript AudioClipScript;

	/// <summary>
	///  This variable represents how it should be sorted.
	/// </summary>
	public int SortingType;
	/// <summary>
	/// This variable represents the sorting direction (ascending, descending).
	/// </summary>
	public int SortingDirection;

	/// <summary>
	/// This is a collection of all options that refers to the respective sorting direction.
	/// </summary>
	public List<RectTransform> SortingOptions;
	/// <summary>
	///  This is a gameobject of the sorting context menu, which appears after clicking on the main sorting button.
	/// </summary>
	public RectTransform SortingContextMenu;
	/// <summary>
	///  This is a gameobject of the subsorting context menu, where you can then choose the actual sorting direction after before clicking on the main sorting button.
	/// </summary>
	public RectTransform SubSortingContextMenu;
	/// <summary>
	/// This variable represents if the context menus screenpoint are in relation to the view ground.
	/// </summary>
	public bool ScreenPoint;
	/// <summary>
	/// This is the main sorting button.
	/// </summary>
	public Button SortButton;
	void Update ()
	{
		//Watch if the player closes the context menu
		if (SortingContextMenu.gameObject.activeSelf)
		{
			// With ScreenPoint set, the camera stays null, which is what RectTransformUtility
			// expects for a screen-space overlay canvas; otherwise the main camera is used.
			Camera camera = null;
			if (!this.ScreenPoint)
			{
				camera = Camera.main;
			}
			// Holding the right mouse button closes the menu at once.
			if (Input.GetMouseButton(1))
			{
				this.CloseSortContextMenu();
				return;
			}
			
			if (Input.GetMouseButton(0))
			{
				// A left click closes the menu only when it is outside both the main and the sub
				// menu.
				if (!(RectTransformUtility.RectangleContainsScreenPoint(SortingContextMenu, Input.mousePosition, camera)) &&
				    (!RectTransformUtility.RectangleContainsScreenPoint(SubSortingContextMenu, Input.mousePosition, camera)))
				{ 
					this.CloseSortContextMenu();
				}
			}
			
		}
	}

	void OnDisable()
	{
		this.CloseSortContextMenu();
	}
	public void Init(GeneralSortingButton.IGeneralSortingButtonHandler handler)
	{
		this.Handler = handler;
	}
	
	/// <summary>
	/// If the player clicks on a main sorting option, it will trigger this function.
	/// </summary>
	/// <param name="i"></param>
	public void OnSelectSortingType(int i)
	{
		this.AudioClipScript.PlayClickSound();
		this.SortingType = i;
		
		//Change the position of the sorting direction context menu, depending on the clicked main sorting option (in relations to the y axis!)
		this.SubSortingContextMenu.anchoredPosition = new Vector2(0f, this.SortingOptions[i].anchoredPosition.y);
		this.SubSortingContextMenu.gameObject.SetActive(true);
	}

	/// <summary>
	/// This little function closes the sorting contextmenus.
	/// </summary>
	void CloseSortContextMenu()
	{
		// Hiding the main menu also hides the sub menu when it is nested under it; the sort button
		// becomes clickable again.
		this.SortingContextMenu.gameObject.SetActive(false);
		this.SortButton.interactable = true;
	}
	
	/// <summary>
	/// If the player clicks on a sorting direction option, it will trigger this function.
	/// </summary>
	/// <param name="i"></param>
	public void OnSelectSortingDirection(int i)
	{
		this.AudioClipScript.PlayClickSound();
		this.CloseSortContextMenu();
		this.SortingDirection = i;
		this.SortButton.interactable = true;
		// The handler is called after SortingType and SortingDirection are set, so it reads the
		// new values.
		this.Handler.HandleSorting();
	}
	
	/// <summary>
	/// If the player clicks on the main sorting buton, it will trigger this function.
	/// </summary>
	public void OnSortButtonClicked()
	{
		// The sort button stays disabled until the menu closes, so the menu cannot be reopened on
		// top of itself.
		this.SortButton.interactable = false;
		this.SortingContextMenu.transform.position = SortButton.transform.position;
		this.SubSortingContextMenu.gameObject.SetActive(false);
		this.SortingContextMenu.gameObject.SetActive(true);
	}

    public interface IGeneralSortingButtonHandler
    {
	    void HandleSorting();
    }
}
