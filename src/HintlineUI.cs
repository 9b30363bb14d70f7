/*
 * Shows one clickable hint row. SetHintline stores the action kind, the target character and the
 * owning HintsUI, then sets the text and font size and resizes the row to fit. OnPress reads the
 * stored action kind to open the matching window; for every kind except NONE it then stops
 * controller input through the stored HintsUI. OnEnable plays a bounce-in each time the row is
 * activated.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class HintlineUI : MonoBehaviour
{
	public AdventurerOverviewUI AdventurerOverviewUI;
	public Tavern Tavern;
	public Trainingsground Trainingsground;

	public RectTransform RectTransform;

	public Character Character;

	public Button ButtonPart;
	public GameObject Square;

	/// <summary>
	/// Set by SetHintline and switched on in OnPress; with NONE the button is made non-interactable
	/// and OnPress matches no case.
	/// </summary>
	private HintInteractableTypes HintInteractableType;

	public TextMeshProUGUI HintText;

	private HintsUI HintsUI;


	public enum HintInteractableTypes
    {
		NONE,
		OPEN_CHARACTER_VIEW,
		OPEN_TRAININGSGROUND_TEACH_CLASS,
		OPEN_TRAININGSGROUND_TEACHSKILL,
		OPEN_CHARACTER_EQUIPMENT,
		OPEN_TAVERN_SPREADINGNAME
    }

	public void SetHintline(HintInteractableTypes hintInteractableType, Character character, string text, HintsUI hintsUI)
    {
		HintsUI = hintsUI;

		Character = character;
		HintInteractableType = hintInteractableType;

		if(HintInteractableType == HintInteractableTypes.NONE)
        {
			 ButtonPart.interactable = false;
        }
		else
        {
			ButtonPart.interactable = true;
        }

		// Font size is 9 while the controller input manager reports a connected state, otherwise
		// 7.
		if (UtilityClass.GetGlobalSceneManager().ControllerInputManager.GetConnectState())
		{
			HintText.fontSize = 9;
		}
		else
		{
			HintText.fontSize = 7;
		}

		HintText.text = text;

		//Adjust the size of the rectangle
		HintText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(HintText, HintText.rectTransform.sizeDelta.x, text, true);
		RectTransform.sizeDelta = new Vector2(RectTransform.sizeDelta.x, HintText.rectTransform.sizeDelta.y);
	}

    private void OnEnable()
    {
		// Each activation restarts from zero scale and bounces to full size over 1 s.
		transform.localScale = Vector3.zero;
		LeanTween.scale(gameObject, Vector3.one, 1f).setEaseOutBounce();

		// Square is hidden only when the selected locale code is "ja".
		Square.SetActive(UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code != "ja");
	}

    //If the hintline is pressed, open the described view
	public void OnPress()
    {
        switch (HintInteractableType)
        { 

			case HintInteractableTypes.OPEN_CHARACTER_VIEW:
				// Character actions do nothing without a stored character, and controller input is
				// then left running.
				if(Character != null)
                {
					AdventurerOverviewUI.InitWindow(Character);

					HintsUI.ControllerInputWindow.StopControllerInput();
				}
				break;

			case HintInteractableTypes.OPEN_CHARACTER_EQUIPMENT:
				if (Character != null)
				{
					AdventurerOverviewUI.InitWindow(Character);
					// Same window as OPEN_CHARACTER_VIEW, then switched to tab index 1.
					AdventurerOverviewUI.OpenTab(1);

					HintsUI.ControllerInputWindow.StopControllerInput();
				}
				break;

			case HintInteractableTypes.OPEN_TRAININGSGROUND_TEACHSKILL:
				// Training-ground actions ignore Character; the teach-class case passes 1 to
				// OnEnter, this one passes nothing.
				Trainingsground.OnEnter();

				HintsUI.ControllerInputWindow.StopControllerInput();
				break;

			case HintInteractableTypes.OPEN_TRAININGSGROUND_TEACH_CLASS:
				Trainingsground.OnEnter(1);


				HintsUI.ControllerInputWindow.StopControllerInput();
				break;

			case HintInteractableTypes.OPEN_TAVERN_SPREADINGNAME:
				Tavern.HintLineOnEnter();

				HintsUI.ControllerInputWindow.StopControllerInput();
				break;
		}
    }
}
