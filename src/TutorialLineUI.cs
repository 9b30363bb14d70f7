/*
 * One entry in the tutorial list. Selected marks the chosen line and drives the background color
 * through UpdateUI. HighlightImage shows mouse hover only on unselected lines, and
 * ControllerHighlightImage shows controller focus. Clicks and controller focus both report the
 * line to TutorialManager, while the parameterless OnSelect and UnSelect flip Selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;

public class TutorialLineUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ControllerSelectable.IControllerSelectableHandler
{
	public ControllerSelectable ControllerSelectable;
	public GameObject ControllerHighlightImage;
	public TutorialManager TutorialManager;
	bool Selected = false;
	public Tutorial Tutorial;
	public Image BackGround;
	public Image HighlightImage;
	public TextMeshProUGUI TutorialTitleText;
	GlobalSoundManager GlobalSoundManager;
	
	private void Awake()
	{
		// Registered in Awake so the controller callbacks below are wired as soon as the object
		// exists.
		this.ControllerSelectable.Init(this);
	}
	public void SetTutorial(Tutorial tutorial, TutorialManager tutorialManager, TextManager textManager, GlobalSoundManager globalSoundManager)
	{
		this.GlobalSoundManager = globalSoundManager;
		this.Tutorial = tutorial;
		this.TutorialManager = tutorialManager;
		this.TutorialTitleText.text = UtilityClass.GetLocalizedStringTextWithVariables(this.Tutorial.TitleKey, this.Tutorial.Title);
		// A newly bound line starts unselected, and UpdateUI resets its background.
		Selected = false;
		UpdateUI();
	}
	public void OnSelect()
	{
		Selected = true;
		// The hover highlight is hidden here because OnPointerExit skips selected lines and would
		// otherwise leave it on.
		this.HighlightImage.gameObject.SetActive(false);
		UpdateUI();
	}
	public void UnSelect()
	{
		Selected = false;
		UpdateUI();
	}
	public void UpdateUI()
	{
		GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
		if(Selected)
		{
			BackGround.color = globalVariableTable.GenericLineSelectedColor;
		}
		else
		{
			BackGround.color = globalVariableTable.GenericLineUnselectedColor;
		}
	}
	public void OnPointerEnter(PointerEventData eventData)
	{
		if(!Selected)
		{
			GlobalSoundManager.PlayHoverOverSound();
			HighlightImage.gameObject.SetActive(true);
		}
	}
	public void OnPointerExit(PointerEventData eventData)
	{
		if(!Selected)
		{
			HighlightImage.gameObject.SetActive(false);
		}
	}
	public void OnPointerClick(PointerEventData eventData)
	{
		// Only left clicks on unselected lines count, so clicking the current line again plays no
		// sound and sends nothing.
		if(eventData.button == PointerEventData.InputButton.Left && !Selected)
		{
			this.GlobalSoundManager.PlayButtonClickedSound();
			this.TutorialManager.OnSelectTutorialLine(this);
		}
	}

	public void OnSelect(ControllerSelectable controllerSelectable)
	{
		ControllerHighlightImage.SetActive(true);
		// Controller focus selects the line directly, with no Selected check and no click sound.
		this.TutorialManager.OnSelectTutorialLine(this);
	}
	public void OnPress(ControllerSelectable controllerSelectable)
	{
	}
	public void OnControllerStateChanged(bool connected)
	{
	}
	public void UnSelect(ControllerSelectable controllerSelectable)
	{
		ControllerHighlightImage.SetActive(false);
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
		// Tutorial lines have no tooltip, so ShowTooltipController stays empty.
		return false;
	}
	public void ShowTooltipController()
	{
	}
}
