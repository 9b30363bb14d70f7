using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// This script is helpful, when you have to update a layout when gameobjects are activated.
/// You can put script onto the parent gameobject of your layout and attach all layout groups
/// that shall have an update to this script.
/// </summary>
public class ForceLayoutRefresh : MonoBehaviour
{

    public List<HorizontalOrVerticalLayoutGroup> LayoutGroups;
    /// <summary>
    /// Set to 1 on enable, counts down to 0 on the next Update, then to -1 after refreshing, so the
    /// refresh runs exactly once, one frame after activation.
    /// </summary>
    private int RefreshCounter;
	
	void OnEnable()
	{
	    this.RefreshCounter = 1;
	}
	
	void Update()
	{
	    if (this.RefreshCounter > 0)
	    {
	        this.RefreshCounter--;
	    }
	    // The decrement above makes this true in the same Update that first sees 1, so the rebuild
	    // happens on the first Update after OnEnable; the second decrement stops it repeating.
	    if (this.RefreshCounter == 0)
	    {
	        this.RefreshCounter--;
	        this.RefreshLayout();
	    }
	}

	
	public void RefreshLayout()
	{
        if (gameObject.activeInHierarchy == true)
	    {
	        foreach (HorizontalOrVerticalLayoutGroup group in this.LayoutGroups)
	        {
	            // Toggling the group marks it dirty before the immediate rebuild, so children that
	            // just got activated are laid out again.
	            group.enabled = false;
	            group.enabled = true;
	            LayoutRebuilder.ForceRebuildLayoutImmediate(group.gameObject.GetComponent<RectTransform>());
	        }
	    }
		
	}

}
