using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;


/// <summary>
/// This script refreshes textmeshpro components after one fixed update frame.
/// </summary>
public class ForceTextRefresh : MonoBehaviour {
	
	public List<TextMeshProUGUI> TextMeshProUGUIs;

    /// <summary>
    /// This is a coroutine, because the layout has to be updated at least once, before the textmesh pro components can be refreshed.
    /// </summary>
    /// <returns></returns>
    public IEnumerator RefreshLayout()
	{
		// Waits one fixed-update step so the layout has run once before the texts are re-enabled.
		yield return new WaitForFixedUpdate();
		foreach (TextMeshProUGUI text in this.TextMeshProUGUIs)
	    {
		    // Disabling and enabling again makes TextMeshPro regenerate its mesh against the
		    // updated layout.
		    text.enabled = false;
		    text.enabled = true;
	    }
	}

}
