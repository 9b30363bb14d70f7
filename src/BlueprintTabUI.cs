/*
 * Collapsible blueprint section: ToggleTab shows or hides RecipeGroup and swaps the down and right
 * arrows to match, tracked by openTab.
 */
using UnityEngine;

public class BlueprintTabUI : MonoBehaviour
{
	public GameObject RecipeGroup;

	public GameObject ArrowDown;

	public GameObject ArrowRight;

	private bool openTab;

	public void Awake()
	{
		Init();
	}

	/// <summary>
	/// Resets only the flag and the arrows. RecipeGroup keeps its current active state.
	/// </summary>
	public void Init()
	{
		openTab = false;
		ArrowDown.SetActive(false);
		ArrowRight.SetActive(true);
	}

	public void ToggleTab()
	{
		if (openTab)
		{
			RecipeGroup.SetActive(false);
			ArrowDown.SetActive(false);
			ArrowRight.SetActive(true);
			openTab = false;
		}
		else
		{
			RecipeGroup.SetActive(true);
			ArrowDown.SetActive(true);
			ArrowRight.SetActive(false);
			openTab = true;
		}
	}
}
