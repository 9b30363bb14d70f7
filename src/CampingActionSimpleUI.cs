/*
 * Small camping action icon that shows an action's icon and cost. It opens the action tooltip from
 * the pointer or from controller navigation, and lights a highlight while selected by controller.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class CampingActionSimpleUI : TooltipHandler, ControllerSelectable.IControllerSelectableHandler
{
	public ControllerSelectable ControllerSelectable;

	public GameObject ControllerHighlightImage;

	public Image ActionIcon;

	public TextMeshProUGUI ActionCostText;

	private TextManager TextManager;

	private CampingAction CampingAction;

	/// <summary>
	/// Registers this component as the selection handler of ControllerSelectable, when one is
	/// assigned.
	/// </summary>
	private void Awake()
	{
		if (ControllerSelectable != null)
		{
			ControllerSelectable.Init(this);
		}
	}

	/// <summary>
	/// Must run before ShowTooltip, which passes the stored CampingAction and TextManager on.
	/// ActionCostText is optional.
	/// </summary>
	public void SetCampingAction(CampingAction campingAction, TextManager textManager)
	{
		TextManager = textManager;
		CampingAction = campingAction;
		ActionIcon.sprite = campingAction.Icon.GetSprite();
		if (ActionCostText != null)
		{
			ActionCostText.text = campingAction.ActionCost.ToString();
		}
	}

	public override void ShowTooltip()
	{
		ToolTip.ShowActionTooltip(CampingAction, TextManager, this);
	}

	public void OnSelect(ControllerSelectable controllerSelectable)
	{
		// Passing this goes through Unity's Object-to-bool conversion, which is true while the
		// component exists, so the highlight turns on.
		ControllerHighlightImage.SetActive(this);
	}

	public void OnPress(ControllerSelectable controllerSelectable)
	{
	}

	public void OnControllerStateChanged(bool connected)
	{
	}

	public void UnSelect(ControllerSelectable controllerSelectable)
	{
		ControllerHighlightImage.SetActive(value: false);
	}

	public bool CanBeSelected()
	{
		return true;
	}

	public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
	{
	}

	public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
	{
	}

	public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
	{
	}

	public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
	{
	}

	public void OnButtonNorth()
	{
	}

	public void OnButtonWest()
	{
	}

	public bool HasTooltip()
	{
		return true;
	}

	/// <summary>
	/// Sets ToolTip.ControllerPosition to this transform, so the tooltip has this element's
	/// position, then shows the same tooltip as the pointer path.
	/// </summary>
	public void ShowTooltipController()
	{
		ToolTip.ControllerPosition = base.transform;
		ShowTooltip();
	}
}
