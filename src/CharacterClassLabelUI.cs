/*
 * Class name label that shows a class tooltip on hover, opens the class details window on right
 * click, and can be selected by controller. It keeps two characters: CharacterContext, which is
 * passed to the details window, and CharacterContextForTargetClass, which is passed to the
 * tooltip.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class CharacterClassLabelUI : TooltipHandler, ControllerSelectable.IControllerSelectableHandler
{
	private Character CharacterContextForTargetClass;

	private Character CharacterContext;

	private CharacterClass CharacterClass;

	private CharacterClassDetailsUI CharacterClassDetailsUI;

	private TextManager TextManager;

	public ControllerSelectable ControllerSelectable;

	public GameObject ControllerHighlightImage;

	public TextMeshProUGUI ClassNameText;

	/// <summary>
	/// Registers with ControllerSelectable and stores what the tooltip and the details window use
	/// later. CharacterContextForTargetClass is left as it was.
	/// </summary>
	public void SetCharacterClass(CharacterClass characterClass, Character characterContext, CharacterClassDetailsUI characterClassDetailsUI, TextManager textManager)
	{
		ControllerSelectable.Init(this);
		CharacterContext = characterContext;
		TextManager = textManager;
		CharacterClass = characterClass;
		CharacterClassDetailsUI = characterClassDetailsUI;
		ClassNameText.text = CharacterClass.GetClassName(textManager);
	}

	/// <summary>
	/// For a target class, the character goes only to the tooltip. The details window gets null and
	/// builds its own placeholder character for the class.
	/// </summary>
	public void SetCharacterTargetClass(CharacterClass characterClass, Character characterContext, CharacterClassDetailsUI characterClassDetailsUI, TextManager textManager)
	{
		CharacterContextForTargetClass = characterContext;
		SetCharacterClass(characterClass, null, characterClassDetailsUI, textManager);
	}

	public override void ShowTooltip()
	{
		ToolTip.ShowClassTooltip(CharacterClass, CharacterContextForTargetClass, TextManager);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Only the right button opens the details window. Other buttons do nothing here.
		if (eventData.button == PointerEventData.InputButton.Right)
		{
			OpenCharacterCharacterclass();
		}
	}

	public void OpenCharacterCharacterclass()
	{
		CharacterClassDetailsUI.Init(CharacterClass, CharacterContext, TextManager);
	}

	public void OnSelect(ControllerSelectable controllerSelectable)
	{
		ControllerHighlightImage.SetActive(value: true);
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
	/// Sets ToolTip.ControllerPosition to this transform, then shows the same tooltip as the
	/// pointer path.
	/// </summary>
	public void ShowTooltipController()
	{
		ToolTip.ControllerPosition = base.transform;
		ShowTooltip();
	}
}
