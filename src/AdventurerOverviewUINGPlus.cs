/*
 * Shows and refreshes one character's overview window. InitWindow or ChangeCharacter bind the
 * character to the stat window, the stat tooltip triggers and the CO, SO and Relations panels.
 * UpdateUI then reads every displayed value from that character. Init has to run first, because
 * UpdateUI and the class text use the TextManager and managers it stores. InitWindow also returns
 * to the first tab and reopens the stat window, while ChangeCharacter keeps the current tab.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AdventurerOverviewUINGPlus : AdventurerOverviewUI
{
	public override void InitWindow(Character character)
	{
		if (AdventurerTitleInfoObject != null) AdventurerTitleInfoObject.SetActive(false);
		// Character is assigned before UpdateUI because every field UpdateUI fills reads from it.
		Character = character;
		InitCharacter(Character);
		AdventurerOverviewCO.Character = character;
		AdventurerOverviewSO.Character = character;
		AdventurerOverviewRelations.Character = character;
		// Opening tab 0 makes each fresh open start on the first tab, whatever was showing last
		// time.
		OpenTab(0);
		OpenStatWindow(StatwindowCounter);
		UpdateUI();
		gameObject.SetActive(true);
	}

	/// <summary>
	/// Rebinds only the stat window and tooltip triggers. The CO, SO and Relations panels keep the
	/// character they were last given when UpdateUI refreshes them.
	/// </summary>
	public void SetCharacter(Character character)
	{
		InitCharacter(character);
		UpdateUI();
	}

	public override bool CanBeClosed()
	{
		// Closing is refused while the class details overlay is showing, so Escape does nothing
		// here until that overlay is closed.
		return !CharacterClassDetailsUI.OverviewObject.activeSelf;
	}

	public override void ChangeCharacter(Character character)
	{
		Character = character;
		foreach (var trigger in BattleStatCompositionTooltipTriggers) trigger.SetCharacter(Character);
		StatWindowUI.SetCharacter(character);
		AdventurerOverviewCO.Character = character;
		AdventurerOverviewSO.Character = character;
		AdventurerOverviewRelations.Character = character;
		UpdateUI();
	}

	protected override void Update()
	{
		if (Input.GetKeyUp(KeyCode.Escape) && CanBeClosed()) Close();
	}

	public override void UpdateUI()
	{
		if (HideHelmetToggle != null)
		{
			// The hide-helmet toggle appears only for classes that have a helmet, but its state is
			// set from HideHelmet whenever the toggle exists.
			HideHelmetToggle.gameObject.SetActive(Character.CharacterClass.Helmet != null);
			HideHelmetToggle.isOn = Character.HideHelmet;
		}

		StatWindowUI.PublicUpdateUI();
		LevelObject.SetCharacter(Character);
		PartyBackgroundUI.SetCharacter(Character);
		UpdateAdventurerTitle();
		HitpointsText.text = Character.getHitpoints().ToString();
		ManaText.text = Character.GetMaxMana().ToString();
		ClassText.SetCharacterClass(Character.CharacterClass, Character, CharacterClassDetailsUI, TextManager);
		MoraleText.text = Character.GetBravery(false).ToString();
		if (PartyObject != null)
		{
			if (Character.Party != null)
			{
				PartyObject.SetActive(true);
				PartyText.text = Character.Party.Name;
			}
			else
			{
				PartyObject.SetActive(false);
			}
		}

		// The rank label comes from the character level, which UtilityClass maps to a rank before
		// it becomes text.
		RankText.text = TextManager.GetAdventurerRankDescription(UtilityClass.GetAdventurerRank(Character.GetLevel()));
		WageText.text = Character.GetWage().ToString();
		PortraitUI.setCharacter(Character);
		Name.text = Character.GetName(TextManager);
		AdventurerOverviewCO.PublicUpdateUI();
		AdventurerOverviewSO.PublicUpdateUI();
		AdventurerOverviewRelations.PublicUpdateUI();
	}

	public override void Init(EventManager eventManager, GlobalSoundManager globalSoundManager, TextManager textManager,
		Database database, GlobalSceneManager globalSceneManager)
	{
		if (ChangeAppearanceWindowUI != null) ChangeAppearanceWindowUI.Init(database, textManager, this);
		ControllerInputWindow.SetHandler(this);
		StatWindowUI.SetControllerSelectableListeners(this);
		Database = database;
		GlobalSoundManager = globalSoundManager;
		TextManager = textManager;
		EventManager = eventManager;
		AdventurerOverviewSO.Init(EventManager, textManager, globalSoundManager);
		AdventurerOverviewRelations.Init(textManager, globalSoundManager, database, eventManager, globalSceneManager);
		TitleControllerInputWindow.SetHandler(this);
	}

	public void InitCharacter(Character character)
	{
		Character = character;
		StatWindowUI.SetCharacter(character);
		foreach (var trigger in BattleStatCompositionTooltipTriggers) trigger.SetCharacter(Character);
	}

	/// <summary>
	/// Empty override: the controller north button does nothing in this window, and the select
	/// press below does nothing either.
	/// </summary>
	public override void OnNorthButton()
	{
	}

	public override void OnSelectPress(ControllerInputWindow controllerInputWindow)
	{
	}
}
