/*
 * Shows one character's detail window in the hub, covering stats, experience, title progress,
 * mood, wage and party, along with four tabbed sub-panels. Init must run first: it stores the
 * shared managers, initialises the sub-panels and registers for UPDATE_UI events. InitWindow then
 * binds a character, hides the child windows, opens the first tab and activates the window.
 * UpdateUI is the central refresh, and most actions end by calling it or by broadcasting
 * UPDATE_UI. Dismissal and renaming share one MessageBox, and MessageState records which question
 * is open so HandleOption can read the chosen index. Gamepad input arrives through the handler
 * interfaces and is routed by which ControllerInputWindow is active.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using MyBox;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class AdventurerOverviewUI : MonoBehaviour, IListener, IMessageBoxHandler, CustomPortraitsWindow.ICustomPortraitsWindowHandler, ChangeAppearanceWindowUI.IChangeAppearanceWindowHandler, ControllerInputWindow.IControllerInputWindowHandler, ControllerSelectable.IControllerSelectableListener
{
	public enum OpenedTabs
	{
		CHARACTER_OVERVIEW,
		EQUIPMENT,
		SKILLS_OVERVIEW,
		SKILLS_LOADOUT,
		RELATIONS
	}

	/// <summary>
	/// Records which MessageBox question is pending, so HandleOption can tell a dismissal answer
	/// from a rename answer. It is reset to NONE after every answer and in InitWindow.
	/// </summary>
	private enum MessageStates
	{
		NONE,
		DISMISS,
		NEW_NAME
	}

	public bool UIUpdate;

	public PreparationWindowUI PreparationWindowUI;

	public Character Character;

	public GameObject CurrentOpenTab;

	/// <summary>
	/// True only while InitWindow runs its first OpenTab, so that opening the tab from code plays
	/// no click sound.
	/// </summary>
	private bool Initializing;

	public GameMenu GameMenu;

	public PartyBackgroundUI PartyBackgroundUI;

	public HubManager HubManager;

	/// <summary>
	/// Objects shown only while the character is alive; UpdateUI toggles every entry on each
	/// refresh.
	/// </summary>
	public List<GameObject> StateDependentObjects = new List<GameObject>();

	public LocalizedString ChangeNameTitleGameTextKey;

	public LocalizedString ChangeNameGameTextKey;

	public LocalizedString DismissWarningTitleGameTextKey;

	public LocalizedString DismissWarningGameTextKey;

	public LocalizedString DismissWarningOption1TextKey;

	public LocalizedString DismissWarningOption2TextKey;

	public LocalizedString AttributeStatTextKey;

	public LocalizedString BattleStatTextKey;

	public LocalizedString ResistanceStatTextKey;

	public LocalizedString EmpowerStatTextKey;

	public LocalizedString PenetrationStatTextKey;

	public LocalizedString AttributeStatGrowthTextKey;

	public GameText.GameTextStruct ChangeNameTitleGameText;

	public GameText.GameTextStruct ChangeNameGameText;

	public GameText.GameTextStruct DismissWarningTitleGameText;

	public GameText.GameTextStruct DismissWarningGameText;

	public GameText.GameTextStruct DismissWarningOption1Text;

	public GameText.GameTextStruct DismissWarningOption2Text;

	public GameText.GameTextStruct AttributeStatText;

	public GameText.GameTextStruct BattleStatText;

	public GameText.GameTextStruct ResistanceStatText;

	public GameText.GameTextStruct EmpowerStatText;

	public GameText.GameTextStruct PenetrationStatText;

	public GameText.GameTextStruct AttributeStatGrowthText;

	/// <summary>
	/// Index of the stat table on show, kept in 0..5 by the left and right buttons. InitWindow does
	/// not reset it, so the last table viewed stays selected when the window is reopened.
	/// </summary>
	public int StatwindowCounter;

	public LevelObject LevelObject;

	public TextMeshProUGUI StatwindowCounterText;

	public TextMeshProUGUI StatwindowLabelText;

	public StatWindowUI StatWindowUI;

	public TextMeshProUGUI HitpointsText;

	public TextMeshProUGUI ManaText;

	public TextMeshProUGUI MoraleText;

	public TextMeshProUGUI RankText;

	public CharacterClassLabelUI ClassText;

	public CharacterClassLabelUI TargetClassText;

	public GameObject TargetClassObject;

	public TextMeshProUGUI ExperienceText;

	public TextMeshProUGUI WageText;

	public TextMeshProUGUI PartyText;

	public GameObject PartyObject;

	public Image ExperienceBar;

	public MoodUI MoodUI;

	public MessageBox MessageBox;

	public Button LevelButton;

	public ControllerPrompt LevelPrompt;

	public Toggle HideHelmetToggle;

	public AdventurerOverviewCO AdventurerOverviewCO;

	public AdventurerOverviewEquipment AdventurerOverviewEquipment;

	public AdventurerOverviewSO AdventurerOverviewSO;

	public AdventurerOverviewRelations AdventurerOverviewRelations;

	public PortraitUI PortraitUI;

	public TextMeshProUGUI Name;

	public Button ButtonCO;

	public Button ButtonEquipment;

	public Button ButtonSO;

	public Button ButtonRelations;

	protected Database Database;

	public EventManager EventManager;

	public CharacterClassDetailsUI CharacterClassDetailsUI;

	public Button PayBonusButton;

	public TextMeshProUGUI PayBonusText;

	public LocalizedString PayBonusGameTextKey;

	public GameText.GameTextStruct PayBonusGameText;

	public GameObject ChangeNameWindow;

	public TMP_InputField NewNameText;

	public GameObject ChangeNameButton;

	public GameObject ChangeBioWindow;

	public TMP_InputField NewBioText;

	public GameObject ChangeBioButton;

	public GlobalSoundManager GlobalSoundManager;

	protected TextManager TextManager;

	public ChangeAppearanceWindowUI ChangeAppearanceWindowUI;

	public GameObject ChangeAppearanceButton;

	public CustomPortraitsWindow CustomPortraitsWindow;

	public GameObject CustomPortraitButton;

	public ClassGoalWindowUI ClassGoalWindowUI;

	public PromotionWindowUI PromotionWindowUI;

	public DraggableAdventurersOverview DraggableAdventurersOverview;

	public Button DismissButton;

	public TextMeshProUGUI OverviewAdventurerTitleText;

	public GameObject AdventurerTitleObject;

	public GameObject AdventurerTitleInfoObject;

	/// <summary>
	/// One button per title stage. The single non-interactable button marks the stage currently
	/// shown, and the shoulder handlers read that state back to find their position.
	/// </summary>
	public List<Button> TitleStageButtons;

	/// <summary>
	/// Stage markers coloured green when the stage is reached and black otherwise, set in
	/// OnAdventurerTitleInfoClicked.
	/// </summary>
	public List<Image> TitleStageButtonImages;

	public TextMeshProUGUI InfoAdventurerTitleText;

	public TextMeshProUGUI InfoAdventurerTitleDescriptionText;

	public TextMeshProUGUI InfoAdventurerTitleBonusText;

	public GameObject BonusSkillGroup;

	public List<SkillLineUI> InfoAdventurerTitleSkillLineUIs;

	public ForceTextRefresh InfoAdventurerTitleForceTextRefresh;

	public ForceLayoutRefresh InfoAdventurerTitleForceLayoutRefresh;

	public Image IntermediateProgressImage;

	public Image EndProgressImage;

	public List<BattleStatCompositionTooltipTrigger> BattleStatCompositionTooltipTriggers = new List<BattleStatCompositionTooltipTrigger>();

	public ControllerInputWindow ControllerInputWindow;

	public ControllerInputWindow ChangeNameControllerInputWindow;

	public ControllerInputWindow ChangeBioControllerInputWindow;

	public ControllerInputWindow TitleControllerInputWindow;

	/// <summary>
	/// Set by OnDismiss or AcceptNewName just before the MessageBox opens, and consumed by
	/// HandleOption.
	/// </summary>
	private MessageStates MessageState;

	public GameObject ControllerAdvancedActionsGroup;

	public ControllerButtonLinkGroup ControllerButtonLinkGroup;

	/// <summary>
	/// Fills the title info panel for one stage. It disables that stage's button to mark it as
	/// selected, writes the name and description, joins the unlocked bonuses and shows one skill
	/// line per unlocked skill.
	/// </summary>
	public void LoadCharacterTitle(int stage)
	{
		for (int i = 0; i < TitleStageButtons.Count; i++)
		{
			if (i == stage)
			{
				TitleStageButtons[i].interactable = false;
			}
			else
			{
				TitleStageButtons[i].interactable = true;
			}
		}
		InfoAdventurerTitleText.text = Character.AdventurerTitle.GetTitleNameText(TextManager, Character, stage);
		InfoAdventurerTitleDescriptionText.text = Character.AdventurerTitle.GetTitleDescriptionText(TextManager, Character, stage);
		// The bonus text starts empty so that the check below puts a newline only between entries;
		// two bonuses A and B give "A\nB" with no trailing newline.
		InfoAdventurerTitleBonusText.text = "";
		foreach (EquipmentBonus item in Character.AdventurerTitle.GetUnlockedBonus(stage))
		{
			if (InfoAdventurerTitleBonusText.text != "")
			{
				InfoAdventurerTitleBonusText.text += "\n";
			}
			InfoAdventurerTitleBonusText.text += TextManager.GetEquipmentBonusDescription(item);
		}
		// The skill heading is hidden when the stage unlocks no skills.
		BonusSkillGroup.SetActive(Character.AdventurerTitle.GetUnlockedSkills(stage).Count > 0);
		for (int j = 0; j < InfoAdventurerTitleSkillLineUIs.Count; j++)
		{
			// Line widgets beyond the skill count are hidden. Skills beyond the number of widgets
			// have no line and are not shown.
			if (j < Character.AdventurerTitle.GetUnlockedSkills(stage).Count)
			{
				InfoAdventurerTitleSkillLineUIs[j].gameObject.SetActive(value: true);
				InfoAdventurerTitleSkillLineUIs[j].SetSkill(Character.AdventurerTitle.GetUnlockedSkills(stage)[j], Character, TextManager);
			}
			else
			{
				InfoAdventurerTitleSkillLineUIs[j].gameObject.SetActive(value: false);
			}
		}
		// Text and layout are rebuilt after the content changes, so the panel sizes match the new
		// text.
		InfoAdventurerTitleForceTextRefresh.RefreshLayout();
		InfoAdventurerTitleForceLayoutRefresh.RefreshLayout();
	}

	public void CloseAdventurerTitleInfoGroup()
	{
		AdventurerTitleInfoObject.SetActive(value: false);
	}

	private void OnDestroy()
	{
		// Clears this component's references through the shared utility when the object is
		// destroyed.
		UtilityClass.NullifyAllReferences(this);
	}

	/// <summary>
	/// Sets the two progress bars from the character's fame progress. Example with thresholds of
	/// 100 and 300: progress 50 gives 0.5 and 0 on the two bars, progress 200 gives 1 and
	/// (200-100)/(300-100) = 0.5, and progress 300 or more fills both bars.
	/// </summary>
	public void OnAdventurerTitleInfoClicked()
	{
		int characterProgress = Character.AdventurerTitle.GetCharacterProgress(Character);
		int fameStage = Character.AdventurerTitle.GetFameStage(Character);
		if (characterProgress >= GlobalVariableTable.GetInstance().EndFameThreshold)
		{
			IntermediateProgressImage.fillAmount = 1f;
			EndProgressImage.fillAmount = 1f;
		}
		else if (characterProgress >= GlobalVariableTable.GetInstance().IntermediateFameThreshold)
		{
			IntermediateProgressImage.fillAmount = 1f;
			EndProgressImage.fillAmount = (float)(characterProgress - GlobalVariableTable.GetInstance().IntermediateFameThreshold) / (float)(GlobalVariableTable.GetInstance().EndFameThreshold - GlobalVariableTable.GetInstance().IntermediateFameThreshold);
		}
		else
		{
			EndProgressImage.fillAmount = 0f;
			IntermediateProgressImage.fillAmount = (float)characterProgress / (float)GlobalVariableTable.GetInstance().IntermediateFameThreshold;
		}
		// Fame stage 0 marks the first image green and stage 1 the first two. Any other value,
		// including negative ones, marks every image green.
		switch (fameStage)
		{
		case 0:
			for (int i = 0; i < TitleStageButtonImages.Count; i++)
			{
				if (i < 1)
				{
					TitleStageButtonImages[i].color = Color.green;
				}
				else
				{
					TitleStageButtonImages[i].color = Color.black;
				}
			}
			break;
		case 1:
			for (int i = 0; i < TitleStageButtonImages.Count; i++)
			{
				if (i < 2)
				{
					TitleStageButtonImages[i].color = Color.green;
				}
				else
				{
					TitleStageButtonImages[i].color = Color.black;
				}
			}
			break;
		default:
			{
				foreach (Image titleStageButtonImage in TitleStageButtonImages)
				{
					titleStageButtonImage.color = Color.green;
				}
				break;
			}
		}
		// Opens the stage returned by GetCurrentFameStage, and the shoulder handlers step from
		// there. The panel is activated only after its content is filled.
		LoadCharacterTitle(Character.AdventurerTitle.GetCurrentFameStage());
		AdventurerTitleInfoObject.SetActive(value: true);
	}

	/// <summary>
	/// Must run before InitWindow or UpdateUI, because those read the Database, TextManager,
	/// EventManager and sound manager stored here. The appearance window is initialised only when
	/// it is assigned.
	/// </summary>
	public virtual void Init(EventManager eventManager, GlobalSoundManager globalSoundManager, TextManager textManager, Database database, GlobalSceneManager globalSceneManager)
	{
		if (ChangeAppearanceWindowUI != null)
		{
			ChangeAppearanceWindowUI.Init(database, textManager, this);
		}
		ClassGoalWindowUI.ControllerInit();
		ControllerInputWindow.SetHandler(this);
		ChangeNameControllerInputWindow.SetHandler(this);
		ChangeBioControllerInputWindow.SetHandler(this);
		StatWindowUI.SetControllerSelectableListeners(this);
		Database = database;
		EventManager = eventManager;
		GlobalSoundManager = globalSoundManager;
		TextManager = textManager;
		// Registers for UPDATE_UI so that handleEvent refreshes this window when other code
		// broadcasts changes.
		EventManager.addListener(this, Event.EventTypes.UPDATE_UI);
		AdventurerOverviewEquipment.Init(textManager, EventManager, GlobalSoundManager, database);
		AdventurerOverviewSO.Init(EventManager, textManager, globalSoundManager);
		AdventurerOverviewRelations.Init(textManager, globalSoundManager, database, eventManager, globalSceneManager);
		TitleControllerInputWindow.SetHandler(this);
	}

	public TextManager GetTextManager()
	{
		return TextManager;
	}

	/// <summary>
	/// Debug builds of the data get two shortcuts: Ctrl+X grants a skill point and Ctrl+Y grants
	/// 1000 experience. Escape closes the window only when no child window blocks it.
	/// </summary>
	protected virtual void Update()
	{
		if (HubManager.Database.Debugging)
		{
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyUp(KeyCode.X))
			{
				GlobalSoundManager.PlayEffectSound(GlobalSoundManager.MoraleGainSound, false);
				Character.AddSkillPoint();
			}
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyUp(KeyCode.Y))
			{
				GlobalSoundManager.PlayEffectSound(GlobalSoundManager.MoraleGainSound, false);
				Character.AddExperiencePoints(1000, true);
			}
		}
		if (Input.GetKeyUp(KeyCode.Escape) && CanBeClosed())
		{
			GlobalSoundManager.PlayButtonClickedSound();
			Close();
		}
	}

	/// <summary>
	/// Returns false while any child window is open: promotion, appearance, bio, name, class goal,
	/// custom portraits or the class details overview. This keeps Escape from closing the overview
	/// underneath one of them. The null checks let these references be left unassigned.
	/// </summary>
	public virtual bool CanBeClosed()
	{
		if ((PromotionWindowUI != null && PromotionWindowUI.gameObject.activeSelf) || (ChangeAppearanceWindowUI != null && ChangeAppearanceWindowUI.gameObject.activeSelf) || (ChangeBioWindow != null && ChangeBioWindow.gameObject.activeSelf) || (ChangeNameWindow != null && ChangeNameWindow.gameObject.activeSelf) || (ClassGoalWindowUI != null && ClassGoalWindowUI.gameObject.activeSelf) || (CustomPortraitsWindow != null && CustomPortraitsWindow.gameObject.activeSelf) || (CharacterClassDetailsUI != null && CharacterClassDetailsUI.OverviewObject.activeSelf))
		{
			return false;
		}
		return true;
	}

	public void OnChangeAppearance()
	{
		ChangeAppearanceWindowUI.InitWindow(Character);
	}

	public void OnCustomPortrait()
	{
		CustomPortraitsWindow.InitWindow(Character, this);
	}

	/// <summary>
	/// Hides all six stat tables, then shows the one at the index and sets its localised label. The
	/// counter text is 1-based, so count 2 shows the resistance table and "3/6". An index outside
	/// 0..5 leaves every table hidden but still writes the counter.
	/// </summary>
	public void OpenStatWindow(int count)
	{
		StatWindowUI.AttributeTableUI.gameObject.SetActive(value: false);
		StatWindowUI.BattleStatsTableUI.gameObject.SetActive(value: false);
		StatWindowUI.DamageResistanceTableUI.gameObject.SetActive(value: false);
		StatWindowUI.EmpowerementTable.gameObject.SetActive(value: false);
		StatWindowUI.PenetrationTable.gameObject.SetActive(value: false);
		StatWindowUI.AttributeGrowthTableUI.gameObject.SetActive(value: false);
		switch (count)
		{
		case 0:
			StatWindowUI.AttributeTableUI.gameObject.SetActive(value: true);
			StatwindowLabelText.text = UtilityClass.GetLocalizedStringTextWithVariables(AttributeStatTextKey, AttributeStatText);
			break;
		case 1:
			StatWindowUI.BattleStatsTableUI.gameObject.SetActive(value: true);
			StatwindowLabelText.text = UtilityClass.GetLocalizedStringTextWithVariables(BattleStatTextKey, BattleStatText);
			break;
		case 2:
			StatWindowUI.DamageResistanceTableUI.gameObject.SetActive(value: true);
			StatwindowLabelText.text = UtilityClass.GetLocalizedStringTextWithVariables(ResistanceStatTextKey, ResistanceStatText);
			break;
		case 3:
			StatWindowUI.EmpowerementTable.gameObject.SetActive(value: true);
			StatwindowLabelText.text = UtilityClass.GetLocalizedStringTextWithVariables(EmpowerStatTextKey, EmpowerStatText);
			break;
		case 4:
			StatWindowUI.PenetrationTable.gameObject.SetActive(value: true);
			StatwindowLabelText.text = UtilityClass.GetLocalizedStringTextWithVariables(PenetrationStatTextKey, PenetrationStatText);
			break;
		case 5:
			StatWindowUI.AttributeGrowthTableUI.gameObject.SetActive(value: true);
			StatwindowLabelText.text = UtilityClass.GetLocalizedStringTextWithVariables(AttributeStatGrowthTextKey, AttributeStatGrowthText);
			break;
		}
		StatwindowCounterText.text = (count + 1) + "/" + 6;
		ControllerInputWindow.CheckDisableControllerSelectable();
	}

	/// <summary>
	/// Steps back one table and wraps from 0 to 5.
	/// </summary>
	public void OnLeftStatButton()
	{
		if (StatwindowCounter > 0)
		{
			StatwindowCounter--;
		}
		else
		{
			StatwindowCounter = 5;
		}
		OpenStatWindow(StatwindowCounter);
	}

	/// <summary>
	/// Steps forward one table and wraps from 5 to 0.
	/// </summary>
	public void OnRightStatButton()
	{
		if (StatwindowCounter < 5)
		{
			StatwindowCounter++;
		}
		else
		{
			StatwindowCounter = 0;
		}
		OpenStatWindow(StatwindowCounter);
	}

	public void LevelUpCharacter()
	{
		PromotionWindowUI.InitWindow(Character, TextManager, EventManager, GlobalSoundManager, Database);
	}

	/// <summary>
	/// Applies the configured mood change, then charges half the wage rounded by Mathf.RoundToInt,
	/// which rounds halves to even: a wage of 25 costs 12 and a wage of 27 costs 14. No gold check
	/// happens here; the button is enabled through CanPayBonus, which uses the same amount.
	/// </summary>
	public void PayBonus()
	{
		Character.AddMoodChange(GlobalVariableTable.GetInstance().PayedBonusMoodChange);
		HubManager.RemoveGold(Mathf.RoundToInt(Character.GetWage() / 2f));
		EventManager.UpdateUI();
	}

	/// <summary>
	/// The order matters. State is reset and Initializing is set so that OpenTab stays silent, and
	/// child windows are hidden so that none is left open from a previous character. UpdateUI and
	/// OpenTab(0) refresh the content, and the window is activated last.
	/// </summary>
	public virtual void InitWindow(Character character)
	{
		MessageState = MessageStates.NONE;
		Initializing = true;
		Character = character;
		ControllerAdvancedActionsGroup.SetActive(value: false);
		ChangeAppearanceWindowUI.gameObject.SetActive(value: false);
		CustomPortraitsWindow.gameObject.SetActive(value: false);
		ChangeNameWindow.SetActive(value: false);
		ChangeBioWindow.SetActive(value: false);
		UpdateUI();
		OpenTab(0);
		OpenStatWindow(StatwindowCounter);
		Initializing = false;
		if (AdventurerTitleInfoObject != null)
		{
			AdventurerTitleInfoObject.SetActive(value: false);
		}
		foreach (BattleStatCompositionTooltipTrigger battleStatCompositionTooltipTrigger in BattleStatCompositionTooltipTriggers)
		{
			battleStatCompositionTooltipTrigger.SetCharacter(Character);
		}
		base.gameObject.SetActive(value: true);
		// The level-up tutorial fires at most once per database, because the flag is set before
		// the event is triggered.
		if (!HubManager.Database.LevelupTutorial && character.LevelUpReady)
		{
			HubManager.Database.LevelupTutorial = true;
			HubManager.EventManager.triggerEvent(Event.EventTypes.LEVELUP_TUTORIAL, null);
		}
	}

	/// <summary>
	/// Switches to another character while keeping the current tab open. It pushes the character
	/// directly to every sub-panel and the stat window instead of calling OpenTab, then refreshes
	/// everything.
	/// </summary>
	public virtual void ChangeCharacter(Character character)
	{
		Character = character;
		foreach (BattleStatCompositionTooltipTrigger battleStatCompositionTooltipTrigger in BattleStatCompositionTooltipTriggers)
		{
			battleStatCompositionTooltipTrigger.SetCharacter(Character);
		}
		StatWindowUI.SetCharacter(character);
		AdventurerOverviewCO.Character = character;
		AdventurerOverviewEquipment.SetCharacter(character, HubManager.Database.GuildInventory, 99);
		AdventurerOverviewSO.Character = character;
		AdventurerOverviewRelations.Character = character;
		UpdateUI();
		if (!HubManager.Database.LevelupTutorial && character.LevelUpReady)
		{
			HubManager.Database.LevelupTutorial = true;
			HubManager.EventManager.triggerEvent(Event.EventTypes.LEVELUP_TUTORIAL, null);
		}
	}

	/// <summary>
	/// The cost is SettlementCostPerRank × level, for example 50 × 4 = 200. The paid option is
	/// offered only when gold covers it, so the option indices shift. With enough gold they are 0 =
	/// paid, 1 = unpaid and 2 = cancel; without it they are 0 = unpaid and 1 = cancel. HandleOption
	/// recomputes affordability to read the index the same way.
	/// </summary>
	public void OnDismiss()
	{
		List<string> options = new List<string>();
		int dismissalCost = GlobalVariableTable.GetInstance().SettlementCostPerRank * Character.GetLevel();
		if (dismissalCost <= HubManager.GetGold())
		{
			options.Add(UtilityClass.GetLocalizedStringTextWithVariables(DismissWarningOption1TextKey, DismissWarningOption1Text));
		}
		options.Add(UtilityClass.GetLocalizedStringTextWithVariables(DismissWarningOption2TextKey, DismissWarningOption2Text));
		options.Add(TextManager.GetTextByID("CANCEL", null));
		string title = UtilityClass.GetLocalizedStringTextWithVariables(DismissWarningTitleGameTextKey, DismissWarningTitleGameText, new List<VariableReplacer>
		{
			new VariableReplacer("#CHARACTER1", Character.GetName(TextManager))
		});
		string message = UtilityClass.GetLocalizedStringTextWithVariables(DismissWarningGameTextKey, DismissWarningGameText, new List<VariableReplacer>
		{
			new VariableReplacer("#COST", dismissalCost.ToString())
		});
		MessageState = MessageStates.DISMISS;
		MessageBox.InitWindow(title, message, options, this);
	}

	/// <summary>
	/// Stores the choice on the character and redraws the portrait so the change shows at once.
	/// </summary>
	public void OnToggleHelmet(bool value)
	{
		Character.HideHelmet = value;
		PortraitUI.setCharacter(Character);
		GlobalSoundManager.PlayButtonClickedSound();
	}

	/// <summary>
	/// Rebuilds every label from the current Character. It runs from InitWindow, OpenTab,
	/// ChangeCharacter, the name, bio and appearance accept paths, and from UPDATE_UI events while
	/// the window is active.
	/// </summary>
	public virtual void UpdateUI()
	{
		if (HideHelmetToggle != null)
		{
			HideHelmetToggle.gameObject.SetActive(Character.CharacterClass.Helmet != null);
			HideHelmetToggle.isOn = Character.HideHelmet;
		}
		foreach (GameObject stateDependentObject in StateDependentObjects)
		{
			stateDependentObject.SetActive(!Character.IsCharacterDead());
		}
		// The name, bio and appearance buttons appear only for living characters without a custom
		// portrait. The custom portrait button appears only for living characters with one.
		ChangeNameButton.SetActive(Character.GetCustomPortrat() == null && !Character.IsCharacterDead());
		ChangeBioButton.SetActive(Character.GetCustomPortrat() == null && !Character.IsCharacterDead());
		ChangeAppearanceButton.SetActive(Character.GetCustomPortrat() == null && !Character.IsCharacterDead());
		CustomPortraitButton.SetActive(Character.GetCustomPortrat() != null && !Character.IsCharacterDead());
		LevelObject.SetCharacter(Character);
		StatWindowUI.SetCharacter(Character);
		PartyBackgroundUI.SetCharacter(Character);
		// A ready level-up replaces the party emblem with the level button. In the other case the
		// emblem keeps whatever state PartyBackgroundUI.SetCharacter gave it.
		if (Character.LevelUpReady && !Character.IsCharacterDead())
		{
			LevelButton.gameObject.SetActive(value: true);
			PartyBackgroundUI.PartyEmblem.gameObject.SetActive(value: false);
		}
		else
		{
			LevelButton.gameObject.SetActive(value: false);
		}
		LevelPrompt.UpdateUI();
		if (!Character.LevelCapReached())
		{
			ExperienceText.text = Character.ExperiencePoints + "/" + UtilityClass.GetExperienceAmountNextlevel(Character.GetLevel());
			// The fraction is capped at 1 because stored points can exceed the requirement. For
			// example, 1200 of 1000 shows "1200/1000" with a full bar.
			float experienceFraction = (float)Character.ExperiencePoints / (float)UtilityClass.GetExperienceAmountNextlevel(Character.GetLevel());
			if (experienceFraction > 1f)
			{
				experienceFraction = 1f;
			}
			ExperienceBar.fillAmount = experienceFraction;
		}
		else
		{
			ExperienceText.text = "Current Experience Limit Reached";
			ExperienceBar.fillAmount = 1f;
		}
		UpdateAdventurerTitle();
		// Uses the same rounded half wage as PayBonus and CanPayBonus, so the shown, checked and
		// charged amounts agree.
		PayBonusText.text = UtilityClass.GetLocalizedStringTextWithVariables(PayBonusGameTextKey, PayBonusGameText, new List<VariableReplacer>
		{
			new VariableReplacer("#AMOUNT", Mathf.RoundToInt(Character.GetWage() / 2f).ToString())
		});
		PayBonusButton.interactable = CanPayBonus();
		DismissButton.interactable = CanBeDismissed();
		MoodUI.SetMood(Character, TextManager);
		HitpointsText.text = Character.getHitpoints().ToString();
		ManaText.text = Character.GetMaxMana().ToString();
		ClassText.SetCharacterClass(Character.CharacterClass, Character, CharacterClassDetailsUI, TextManager);
		if (TargetClassText != null)
		{
			if (Character.TargetClass != null && !Character.IsCharacterDead())
			{
				TargetClassText.SetCharacterTargetClass(Character.TargetClass, Character, CharacterClassDetailsUI, TextManager);
				TargetClassObject.SetActive(value: true);
			}
			else
			{
				TargetClassObject.SetActive(value: false);
			}
		}
		MoraleText.text = Character.GetBravery(false).ToString();
		RankText.text = TextManager.GetAdventurerRankDescription(UtilityClass.GetAdventurerRank(Character.GetLevel()));
		WageText.text = Character.GetWage().ToString();
		if (PartyObject != null)
		{
			// The Japanese and Chinese locales get a smaller minimum font size for the party name,
			// 7 instead of 9.
			if (LocalizationSettings.SelectedLocale.Identifier.Code == "ja" || LocalizationSettings.SelectedLocale.Identifier.Code == "zh")
			{
				PartyText.fontSizeMin = 7f;
			}
			else
			{
				PartyText.fontSizeMin = 9f;
			}
			if (Character.Party != null)
			{
				PartyObject.SetActive(value: true);
				PartyText.text = Character.Party.Name;
			}
			else
			{
				PartyObject.SetActive(value: false);
			}
		}
		PortraitUI.setCharacter(Character);
		Name.text = Character.GetName(TextManager);
		// All four sub-panels are refreshed, not only the visible tab.
		AdventurerOverviewCO.PublicUpdateUI();
		AdventurerOverviewEquipment.PublicUpdateUI();
		AdventurerOverviewSO.PublicUpdateUI();
		AdventurerOverviewRelations.PublicUpdateUI();
	}

	public void OnSetClassGoal()
	{
		ClassGoalWindowUI.InitWindow(Character, this, Database);
	}

	/// <summary>
	/// Hides the title row when the character has no title. OnWestButton checks this row's active
	/// state before it opens the title info.
	/// </summary>
	protected void UpdateAdventurerTitle()
	{
		if (Character.AdventurerTitle != null)
		{
			OverviewAdventurerTitleText.text = Character.AdventurerTitle.GetTitleNameText(TextManager);
			AdventurerTitleObject.SetActive(value: true);
		}
		else
		{
			AdventurerTitleObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// The bonus is affordable when gold is at least the rounded half wage.
	/// </summary>
	public bool CanPayBonus()
	{
		if (HubManager.GetGold() >= Mathf.RoundToInt(Character.GetWage() / 2f))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Re-enables all four tab buttons; OpenTab then disables the chosen one to mark it as the open
	/// tab.
	/// </summary>
	public virtual void ResetButtons()
	{
		ButtonCO.interactable = true;
		ButtonEquipment.interactable = true;
		ButtonRelations.interactable = true;
		ButtonSO.interactable = true;
	}

	/// <summary>
	/// Adds a GameMenu lock keyed by this object while the window is active; OnDisable removes it.
	/// </summary>
	protected virtual void OnEnable()
	{
		if (GameMenu != null)
		{
			GameMenu.AddGameMenuLocks(base.gameObject);
		}
	}

	protected virtual void OnDisable()
	{
		if (GameMenu != null)
		{
			GameMenu.RemoveGameMnuLock(base.gameObject);
		}
	}

	/// <summary>
	/// Index 0..3 selects the CO, Equipment, SO or Relations panel, and any other index falls back
	/// to CO. The panel receives the character before UpdateUI runs, the previous tab is hidden,
	/// and the new one is shown after the refresh. The raw index, even an out-of-range one, is
	/// passed to the controller category group.
	/// </summary>
	public virtual void OpenTab(int i)
	{
		if (!Initializing)
		{
			GlobalSoundManager.PlayButtonClickedSound();
		}
		Button button;
		GameObject gameObject;
		switch (i)
		{
		case 0:
			button = ButtonCO;
			AdventurerOverviewCO.SetCharacter(Character);
			gameObject = AdventurerOverviewCO.gameObject;
			break;
		case 1:
			button = ButtonEquipment;
			AdventurerOverviewEquipment.SetCharacter(Character, HubManager.Database.GuildInventory, 99);
			gameObject = AdventurerOverviewEquipment.gameObject;
			break;
		case 2:
			button = ButtonSO;
			AdventurerOverviewSO.SetCharacter(Character);
			gameObject = AdventurerOverviewSO.gameObject;
			break;
		case 3:
			button = ButtonRelations;
			AdventurerOverviewRelations.SetCharacter(Character);
			gameObject = AdventurerOverviewRelations.gameObject;
			break;
		default:
			button = ButtonCO;
			AdventurerOverviewCO.SetCharacter(Character);
			gameObject = AdventurerOverviewCO.gameObject;
			break;
		}
		ResetButtons();
		button.interactable = false;
		if (CurrentOpenTab != null)
		{
			CurrentOpenTab.SetActive(value: false);
		}
		CurrentOpenTab = gameObject;
		UpdateUI();
		gameObject.SetActive(value: true);
		ControllerInputWindow.CheckDisableControllerSelectable();
		ControllerInputWindow.ControllerCategoryGroup.OnChangeCategory(i);
	}

	public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
	{
		// Refreshes only while this window's object is active, so broadcasts made while the window
		// is closed are ignored.
		if (eventType == Event.EventTypes.UPDATE_UI && base.gameObject.activeSelf)
		{
			UpdateUI();
		}
	}

	/// <summary>
	/// Deactivates first, then broadcasts UPDATE_UI so other listeners refresh; this window's own
	/// handleEvent skips the refresh because it is now inactive. The EventManager reference is
	/// looked up again through UtilityClass before use.
	/// </summary>
	public virtual void Close()
	{
		base.gameObject.SetActive(value: false);
		UtilityClass.FindEventManager(ref EventManager);
		EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
		if (HubManager != null)
		{
			HubManager.HintsUI.CheckHints();
		}
	}

	public void OnChangeName()
	{
		// Prefills the field with GetName(null), passing no TextManager, unlike the
		// GetName(TextManager) calls elsewhere.
		NewNameText.text = Character.GetName(null);
		ChangeNameWindow.gameObject.SetActive(value: true);
	}

	/// <summary>
	/// Asks Yes/No/Cancel. HandleOption maps Yes to renaming and replacing the name in the
	/// biography, No to renaming only, and Cancel to no change.
	/// </summary>
	public void AcceptNewName()
	{
		MessageState = MessageStates.NEW_NAME;
		MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(ChangeNameTitleGameTextKey, ChangeNameTitleGameText), UtilityClass.GetLocalizedStringTextWithVariables(ChangeNameGameTextKey, ChangeNameGameText), new List<string>
		{
			TextManager.YesKey.GetLocalizedString(),
			TextManager.NoKey.GetLocalizedString(),
			TextManager.GetTextByID("CANCEL", null)
		}, this);
	}

	public void RandomizeName()
	{
		NewNameText.text = Database.GetRandomName(Character.Gender, TextManager);
	}

	private void ChangeToNewName()
	{
		Character.Name = NewNameText.text;
		UpdateUI();
		ChangeNameWindow.SetActive(value: false);
	}

	/// <summary>
	/// Replaces every occurrence of the old name in the biography; string.Replace is ordinal and
	/// case-sensitive. It is skipped when either name is empty, because Replace throws on an empty
	/// search string.
	/// </summary>
	public void AcceptNewNameAndReplaceBio()
	{
		string oldName = Character.GetName(TextManager);
		string newName = NewNameText.text;
		if (!string.IsNullOrEmpty(oldName) && !string.IsNullOrEmpty(newName))
		{
			Character.Biography = Character.Biography.Replace(oldName, newName);
		}
		ChangeToNewName();
	}

	public void CancelNewName()
	{
		ChangeNameWindow.SetActive(value: false);
	}

	/// <summary>
	/// Opens the bio editor and gives the controller input manager the field's position and size
	/// with the multi-line floating keyboard mode, then focuses the field.
	/// </summary>
	public void OnChangeBio()
	{
		NewBioText.text = Character.Biography;
		ChangeBioWindow.SetActive(value: true);
		RectTransform bioRectTransform = NewBioText.GetComponent<RectTransform>();
		if (bioRectTransform != null)
		{
			ControllerInputWindow.ControllerInputManager.OnTextInputfieldActivated(EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeMultipleLines, Mathf.RoundToInt(NewBioText.transform.position.x), Mathf.RoundToInt(NewBioText.transform.position.y), Mathf.RoundToInt(bioRectTransform.rect.width), Mathf.RoundToInt(bioRectTransform.rect.height));
		}
		NewBioText.ActivateInputField();
	}

	public void AcceptNewBio()
	{
		Character.Biography = NewBioText.text;
		UpdateUI();
		ChangeBioWindow.SetActive(value: false);
	}

	public void CancelNewBio()
	{
		ChangeBioWindow.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Reads the answer according to the pending question. Affordability is recomputed so the index
	/// maps to the same option list OnDismiss built.
	/// </summary>
	public void HandleOption(int index)
	{
		switch (MessageState)
		{
		case MessageStates.DISMISS:
		{
			int dismissalCost = GlobalVariableTable.GetInstance().SettlementCostPerRank * Character.GetLevel();
			bool canAffordSettlement = false;
			if (dismissalCost <= HubManager.GetGold())
			{
				canAffordSettlement = true;
			}
			// A paid settlement removes the gold and the character without any mood penalty for
			// the rest of the guild.
			if (canAffordSettlement && index == 0)
			{
				HubManager.RemoveGold(dismissalCost);
				HubManager.RemoveCharacterFromGuild(Character);
				Character.SetCharacterState(global::Character.CharacterStates.LEFT, -1);
				Close();
			}
			else if ((!canAffordSettlement && index == 0) || (canAffordSettlement && index == 1))
			{
				HubManager.RemoveCharacterFromGuild(Character);
				Character.SetCharacterState(global::Character.CharacterStates.LEFT, -1);
				foreach (Character recruitedCharacter in HubManager.Database.GetRecruitedCharacters())
				{
					if (recruitedCharacter != Character)
					{
						recruitedCharacter.AddMoodChange(GetMoodChangeFromDismissal(Character, recruitedCharacter));
					}
				}
				Close();
			}
			// UPDATE_UI is broadcast even when Cancel was chosen and neither branch ran.
			EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, null);
			break;
		}
		case MessageStates.NEW_NAME:
			// Index 2 (Cancel) matches no case and leaves the name unchanged with the window still
			// open.
			switch (index)
			{
			case 0:
				AcceptNewNameAndReplaceBio();
				break;
			case 1:
				ChangeToNewName();
				break;
			}
			break;
		}
		MessageState = MessageStates.NONE;
	}

	/// <summary>
	/// Maps the relationship stage to a configured mood change. Every stage not listed uses the
	/// acquaintance value. GetOrCreateRelationship is called, so a relationship may be created for
	/// a pair that had none.
	/// </summary>
	private MoodChange GetMoodChangeFromDismissal(Character dismissedCharacter, Character relatedCharacter)
	{
		RelationShip relationship = UtilityClass.GetOrCreateRelationship(dismissedCharacter, relatedCharacter, HubManager.Database);
		GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
		switch (relationship.GetCurrentRelationStage())
		{
		case RelationShip.RelationStages.FRIEND:
			return globalVariableTable.DismissalMoodChangeFriend;
		case RelationShip.RelationStages.LOVER:
			return globalVariableTable.DismissalMoodChangeLover;
		case RelationShip.RelationStages.NEMESIS:
			return globalVariableTable.DismissalMoodChangeNemesis;
		case RelationShip.RelationStages.OATHSWORN:
			return globalVariableTable.DismissalMoodChangeOathsworn;
		case RelationShip.RelationStages.RIVAL:
			return globalVariableTable.DismissalMoodChangeRival;
		default:
			return globalVariableTable.DismissalMoodChangeAquaintance;
		}
	}

	/// <summary>
	/// Dismissal is blocked while the character is on assignment or is selected in the open
	/// preparation window.
	/// </summary>
	public bool CanBeDismissed()
	{
		if (Character.GetCurrentCharacterState() == global::Character.CharacterStates.ON_ASSIGNMENT)
		{
			return false;
		}
		if (PreparationWindowUI.gameObject.activeInHierarchy && PreparationWindowUI.GetSelectedCharacters().Contains(Character))
		{
			return false;
		}
		return true;
	}

	public void HandleConfirm()
	{
	}

	public void OnCustomPortraitChanged()
	{
		PortraitUI.setCharacter(Character);
	}

	public void OnWindowDisabled()
	{
	}

	public void OnAcceptChangeAppearance()
	{
		UpdateUI();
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

	/// <summary>
	/// Closes only when the main overview has controller focus, not while a name or bio sub-window
	/// does.
	/// </summary>
	public void OnEastButton()
	{
		if (ControllerInputWindow.IsActive())
		{
			Close();
		}
	}

	/// <summary>
	/// Its effect depends on which window has controller focus. On the main overview it refreshes
	/// the button links and opens the advanced actions group. In the name or bio editor it opens
	/// the single-line or multi-line floating keyboard over that field and focuses it.
	/// </summary>
	public virtual void OnNorthButton()
	{
		if (ControllerInputWindow.IsActive())
		{
			GlobalSoundManager.PlayButtonClickedSound();
			ControllerButtonLinkGroup.UpdateUI();
			ControllerAdvancedActionsGroup.SetActive(value: true);
		}
		else if (ChangeNameControllerInputWindow != null && ChangeNameControllerInputWindow.IsActive())
		{
			GlobalSoundManager.PlayButtonClickedSound();
			RectTransform nameRectTransform = NewNameText.GetComponent<RectTransform>();
			if (nameRectTransform != null)
			{
				ControllerInputWindow.ControllerInputManager.OnTextInputfieldActivated(EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeSingleLine, Mathf.RoundToInt(NewNameText.transform.position.x), Mathf.RoundToInt(NewNameText.transform.position.y), Mathf.RoundToInt(nameRectTransform.rect.width), Mathf.RoundToInt(nameRectTransform.rect.height));
			}
			NewNameText.ActivateInputField();
		}
		else if (ChangeBioControllerInputWindow != null && ChangeBioControllerInputWindow.IsActive())
		{
			GlobalSoundManager.PlayButtonClickedSound();
			RectTransform bioRectTransform = NewBioText.GetComponent<RectTransform>();
			if (bioRectTransform != null)
			{
				ControllerInputWindow.ControllerInputManager.OnTextInputfieldActivated(EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeMultipleLines, Mathf.RoundToInt(NewBioText.transform.position.x), Mathf.RoundToInt(NewBioText.transform.position.y), Mathf.RoundToInt(bioRectTransform.rect.width), Mathf.RoundToInt(bioRectTransform.rect.height));
			}
			NewBioText.ActivateInputField();
		}
	}

	/// <summary>
	/// On the main overview it opens the title info, but only while the title row is shown. In the
	/// rename window it fills in a random name.
	/// </summary>
	public virtual void OnWestButton()
	{
		if (ControllerInputWindow.IsActive() && AdventurerTitleObject.activeSelf)
		{
			GlobalSoundManager.PlayButtonClickedSound();
			OnAdventurerTitleInfoClicked();
		}
		else if (ChangeNameControllerInputWindow.IsActive())
		{
			RandomizeName();
		}
	}

	public void OnMoveRight()
	{
	}

	public void OnMoveLeft()
	{
	}

	/// <summary>
	/// Finds the displayed stage from the first non-interactable stage button, defaulting to 0, and
	/// loads the previous stage unless it is already at 0.
	/// </summary>
	public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
	{
		if (controllerInputWindow == TitleControllerInputWindow)
		{
			int currentStage = 0;
			for (int i = 0; i < TitleStageButtons.Count; i++)
			{
				if (!TitleStageButtons[i].interactable)
				{
					currentStage = i;
					break;
				}
			}
			if (currentStage > 0)
			{
				LoadCharacterTitle(currentStage - 1);
				GlobalSoundManager.PlayButtonClickedSound();
			}
		}
	}

	/// <summary>
	/// Steps forward through stages 0..2. For example, when stage 1 is shown it loads stage 2, and
	/// at stage 2 it does nothing.
	/// </summary>
	public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
	{
		if (controllerInputWindow == TitleControllerInputWindow)
		{
			int currentStage = 0;
			for (int i = 0; i < TitleStageButtons.Count; i++)
			{
				if (!TitleStageButtons[i].interactable)
				{
					currentStage = i;
					break;
				}
			}
			if (currentStage < 2)
			{
				LoadCharacterTitle(currentStage + 1);
				GlobalSoundManager.PlayButtonClickedSound();
			}
		}
	}

	public void OnUnselect(ControllerSelectable controllerSelectable)
	{
		StatWindowUI.OnUnselect();
	}

	public void OnSelect(ControllerSelectable controllerSelectable)
	{
		StatWindowUI.OnSelect();
	}

	public void OnMoveRightThumb(Vector2 vector2)
	{
	}

	/// <summary>
	/// The shoulder buttons on the stat selectable cycle through the six stat tables with a click
	/// sound.
	/// </summary>
	public void OnFrontLeftShoulder(ControllerSelectable controllerSelectable)
	{
		GlobalSoundManager.PlayButtonClickedSound();
		OnLeftStatButton();
	}

	public void OnFrontRightShoulder(ControllerSelectable controllerSelectable)
	{
		GlobalSoundManager.PlayButtonClickedSound();
		OnRightStatButton();
	}

	public void OnButtonNorth(ControllerSelectable controllerSelectable)
	{
	}

	/// <summary>
	/// Start submits the active editor. For the name it opens the confirmation box through
	/// AcceptNewName; for the bio it saves directly.
	/// </summary>
	public void OnStartPress(ControllerInputWindow controllerInputWindow)
	{
		if (ChangeNameControllerInputWindow.IsActive())
		{
			GlobalSoundManager.PlayButtonClickedSound();
			AcceptNewName();
		}
		else if (ChangeBioControllerInputWindow.IsActive())
		{
			GlobalSoundManager.PlayButtonClickedSound();
			AcceptNewBio();
		}
	}

	public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
	{
	}

	public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
	{
	}

	public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
	{
	}

	/// <summary>
	/// Opens promotion only when the level button is visible and the promotion window is not
	/// already open.
	/// </summary>
	public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
	{
		if (ControllerInputWindow.IsActive() && LevelButton.gameObject.activeSelf && !PromotionWindowUI.gameObject.activeSelf)
		{
			LevelUpCharacter();
		}
	}

	public void OnMoveUp()
	{
	}

	public void OnMoveDown()
	{
	}

	/// <summary>
	/// Shows the mood tooltip only while the main overview has controller focus.
	/// </summary>
	public virtual void OnSelectPress(ControllerInputWindow controllerInputWindow)
	{
		if (ControllerInputWindow.IsActive())
		{
			MoodUI.ShowControllerTooltip();
		}
	}
}
