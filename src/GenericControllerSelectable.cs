using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// A generic controller selectable script, to make the interaction with the controller work!
/// </summary>
public class GenericControllerSelectable : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler
{
	public ControllerSelectable ControllerSelectable;

	/// <summary>
	///  This object will be active, if this controllable has been selected.
	/// </summary>
	public GameObject HighlightObject;
	/// <summary>
	/// If this selectable opens a window, you can link the window here to open the window properly.
	/// </summary>
	public ControllerInputWindow ControllerInputWindow;
	public SimpleTooltipUI SimpleTooltipUI;
	public SimpleToolTipUIV2 SimpleToolTipUIV2;
	public bool CanBeSelected()
	{
		// Always selectable.
		return true;
	}

	/// <summary>
	/// This function gets if a tooltip is available on this selectable (to determine if this selectable can show one or not).
	/// </summary>
	/// <returns></returns>
	public bool HasTooltip()
	{
		return SimpleTooltipUI != null || this.SimpleToolTipUIV2 != null;
	}

	/// <summary>
	/// THis function inits the connection between the controller selectable script and this selectable.
	/// </summary>
	public void Init()
	{
		this.ControllerSelectable.Init(this);
	}


	#region interface
	public void OnButtonNorth()
	{
		
	}

	public void OnButtonWest()
	{
		
	}

	/// <summary>
	/// Any controller state change clears the highlight, whether the controller connected or
	/// disconnected.
	/// </summary>
	public void OnControllerStateChanged(bool connected)
	{
		if (HighlightObject != null)
		{
			HighlightObject.SetActive(false);
		}
	}

	public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
	{
		
	}

	public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
	{
		
	}

	public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
	{
		
	}

	public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
	{
		
	}

	/// <summary>
	/// Plays the click sound only when a window is linked; with no window the press does nothing.
	/// </summary>
	public void OnPress()
	{
		if (this.ControllerInputWindow != null)
		{
			UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
			this.ControllerInputWindow.StartControllerInput();
		}

	}

	public void OnSelect()
	{
		// HighlightObject must be set here, unlike OnControllerStateChanged, which checks for
		// null.
		HighlightObject.SetActive(true);
	}

	public void ShowTooltipController()
	{
		// SimpleTooltipUI takes priority over SimpleToolTipUIV2 when both are set.
		if (this.SimpleTooltipUI != null)
		{
			this.SimpleTooltipUI.ToolTip.ControllerPosition = gameObject.transform;
			this.SimpleTooltipUI.ShowTooltip();	
		}
		else if (this.SimpleToolTipUIV2 != null)
		{
			this.SimpleToolTipUIV2.ToolTip.ControllerPosition = gameObject.transform;
			this.SimpleToolTipUIV2.ShowTooltip();
		}
		
	}

	public void UnSelect()
	{
		HighlightObject.SetActive(false);
	}

	public void OnSelect(ControllerSelectable controllerSelectable)
	{
		OnSelect();
	}

	public void OnPress(ControllerSelectable controllerSelectable)
	{
		OnPress();
	}

	public void UnSelect(ControllerSelectable controllerSelectable)
	{
		UnSelect();
	}
	

    #endregion

    #region Valiadator
    private void OnValidate()
    {
	    if (ControllerSelectable == null)
	    {
		    Debug.LogError(name + ": Missing controllerselectable",this);
	    }
    }
    #endregion
}
