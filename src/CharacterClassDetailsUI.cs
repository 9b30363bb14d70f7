/*
 * Class details window that shows a character class's overview, stat and resistance tables and
 * talent tree across two tabs, and takes controller input while open. Init fills every panel,
 * opens tab 0 and starts controller input. Escape while the game is not paused and the controller
 * east button both call Close, which stops controller input and hides the window.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class CharacterClassDetailsUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
	public ControllerInputWindow ControllerInputWindow;

	public ClassOverviewUI ClassOverviewUI;

	public BattleStatsTableUI BattleStatsTableUI;

	public AttributeTableUI AttributeTableUI;

	public DotResistanceTableUI DotResistanceTableUI;

	public DamageResistanceTableUI DamageResistanceTableUI;

	public GameObject OverviewObject;

	public CharacterClassUI CharacterClassUI;

	public TextManager TextManager;

	public TextMeshProUGUI ClassNameText;

	public TalentTree TalentTree;

	public List<Button> Tabs;

	public List<GameObject> Windows;

	/// <summary>
	/// characterContext may be null. In that case a fresh character with 10 of 10 hitpoints and
	/// this class as its primary class is built, so the talent tree has a character to show.
	/// </summary>
	public void Init(CharacterClass characterClass, Character characterContext, TextManager textManager)
	{
		ControllerInputWindow.SetHandler(this);
		TextManager = textManager;
		ClassOverviewUI.Init(characterClass);
		BattleStatsTableUI.SetCharacterClass(characterClass);
		AttributeTableUI.SetCharacterClass(characterClass);
		DotResistanceTableUI.SetCharacterClass(characterClass);
		DamageResistanceTableUI.SetCharacterClass(characterClass);
		CharacterClassUI.SetClass(characterClass, textManager);
		ClassNameText.text = characterClass.GetClassName(textManager);
		OverviewObject.SetActive(value: true);
		Character character;
		if (characterContext != null)
		{
			character = characterContext;
		}
		else
		{
			character = UtilityClass.CreateCharacterInstance();
			character.setCurrentHitpoints(10);
			character.setHitpoints(10);
			character.ChangePrimaryClass(characterClass);
		}
		TalentTree.Init(character, textManager);
		OpenTab(0);
		ControllerInputWindow.StartControllerInput();
	}

	private void LateUpdate()
	{
		// Needs time running and the window open, so Escape does nothing while the game is paused
		// or the window is already hidden.
		if (Time.timeScale > 0f && OverviewObject.activeSelf && Input.GetKeyUp(KeyCode.Escape))
		{
			UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
			Close();
		}
	}

	/// <summary>
	/// Assumes exactly two tabs and two windows, with i equal to 0 or 1, so that 1 - i picks the
	/// other one. For i = 1, tab 1 becomes non-interactable as the current tab, while tab 0 is
	/// re-enabled and its window hidden.
	/// </summary>
	public void OpenTab(int i)
	{
		Tabs[i].interactable = false;
		Windows[i].gameObject.SetActive(value: true);
		Tabs[1 - i].interactable = true;
		Windows[1 - i].gameObject.SetActive(value: false);
		// The controller category follows the chosen tab, and then the window rechecks its
		// controller selectables.
		ControllerInputWindow.ControllerCategoryGroup.OnChangeCategory(i);
		ControllerInputWindow.CheckDisableControllerSelectable();
	}

	public void Close()
	{
		// Controller input is stopped before the window is hidden, so a closed window no longer
		// takes input.
		ControllerInputWindow.StopControllerInput();
		OverviewObject.SetActive(value: false);
	}

	public void OnContinueInput()
	{
	}

	public void OnStartInput()
	{
	}

	public void OnSouthButton()
	{
	}

	public void OnEastButton()
	{
		UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
		Close();
	}

	public void OnNorthButton()
	{
	}

	public void OnWestButton()
	{
	}

	public void OnMoveRight()
	{
	}

	public void OnMoveLeft()
	{
	}

	public void OnMoveUp()
	{
	}

	public void OnMoveDown()
	{
	}

	public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
	{
	}

	public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
	{
	}

	public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
	{
	}

	public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
	{
	}

	public void OnStartPress(ControllerInputWindow controllerInputWindow)
	{
	}

	public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
	{
	}

	public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
	{
	}

	public void OnSelectPress(ControllerInputWindow controllerInputWindow)
	{
	}
}
