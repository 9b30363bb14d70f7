/*
 * Shows an interaction prompt with either a controller button glyph or the keyboard key text, then
 * sets the prompt's own active state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ButtonPromptUI : MonoBehaviour
{
	public Image ButtonIcon;

	public GameText PrompText;

	public TextMeshProUGUI TextMesh;

	public TextMeshProUGUI PromptText;

	private bool TextSet;

	public GameObject XControllerKey;

	public GameObject PControllerKey;

	public void SetActive(bool active, TextManager textManager, KeyCode interactKeycode)
	{
		bool connectState = UtilityClass.GetGlobalSceneManager().ControllerInputManager.GetConnectState();
		bool isPlaystationController = UtilityClass.GetGlobalSceneManager().ControllerInputManager.IsPlaystationController();
		// XControllerKey shows for a connected non-PlayStation controller and PControllerKey for a
		// PlayStation one. With no controller, the key name text shows instead.
		if (XControllerKey != null && PControllerKey != null)
		{
			XControllerKey.gameObject.SetActive(connectState && !isPlaystationController);
			PControllerKey.SetActive(connectState && isPlaystationController);
		}
		if (PromptText != null)
		{
			PromptText.gameObject.SetActive(!connectState);
		}
		if (PromptText != null && textManager != null)
		{
			PromptText.text = textManager.GetKeyCodeString(interactKeycode);
		}
		// The label from PrompText is set only once, the first time a TextManager is given, so
		// later calls do not refresh it.
		if (!TextSet && textManager != null)
		{
			TextMesh.text = PrompText.GetText(textManager.CurrentLanguage);
			TextMesh.ForceMeshUpdate();
			TextSet = true;
		}
		base.gameObject.SetActive(active);
	}
}
