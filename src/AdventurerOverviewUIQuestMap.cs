/*
 * Drives the adventurer overview window on the quest map, whose tabs show the CO panel,
 * party-inventory equipment, the SO panel, formation and relations. Init wires the managers and
 * sub-panels and subscribes to UPDATE_UI. InitWindow picks a character and tab and activates the
 * window, whose OnEnable locks the quest map and hides the game menu until OnDisable releases
 * both. SetCharacter or ChangeCharacter load a character and end in UpdateUI, which rewrites every
 * label and bar and asks each sub-panel to refresh. Update closes the window on Escape, or on the
 * hotkey that matches the open tab.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdventurerOverviewUIQuestMap : AdventurerOverviewUI, IListener
{
    public QuestMapFormationUI QuestMapFormationUI;
    public QuestMapManager QuestMapManager;
    public Button ButtonFormation;
    public BarUI HealthBar;
    public BarUI SPBar;
    public BarUI MoraleBar;
    public Hotkey CharacterHotKey;
    public Hotkey InventoryHotkey;
    public Hotkey FormationHotkey;
    public GameObject InventoryButton;

    /// <summary>
    /// Must run before the other members: it stores the managers used later, registers this window
    /// as an UPDATE_UI listener, and routes both controller input windows here.
    /// </summary>
    public override void Init(EventManager eventManager, GlobalSoundManager globalSoundManager, TextManager textManager, Database database, GlobalSceneManager globalSceneManager)
    {
        Database = database;
        EventManager = eventManager;
        GlobalSoundManager = globalSoundManager;
        TextManager = textManager;

        EventManager.addListener(this, Event.EventTypes.UPDATE_UI);

        AdventurerOverviewEquipment.Init(textManager, EventManager, globalSoundManager, database);
        AdventurerOverviewSO.Init(EventManager, textManager, globalSoundManager);
        AdventurerOverviewRelations.Init(textManager, globalSoundManager, database, eventManager, globalSceneManager);
        QuestMapFormationUI.Init(eventManager, globalSoundManager);

        TitleControllerInputWindow.SetHandler(this);
        ControllerInputWindow.SetHandler(this);

        StatWindowUI.SetControllerSelectableListeners(this);
    }

    /// <summary>
    /// Unlike SetCharacter, also hands the character to the CO, SO and relations panels, and to the
    /// equipment panel with the party's items and limit. The bars are reset with InitValues here,
    /// and UpdateUI later moves them with UpdateBarNewValue.
    /// </summary>
    public override void ChangeCharacter(Character character)
    {
        Character = character;

        AdventurerOverviewCO.Character = character;
        AdventurerOverviewEquipment.SetCharacter(character, QuestMapManager.GetPartyInventory().Items, QuestMapManager.GetPartyInventory().InventoryLimit);
        AdventurerOverviewSO.Character = character;
        AdventurerOverviewRelations.Character = character;

        HealthBar.InitValues(Character.getCurrentHitpoints(), character.getHitpoints());
        SPBar.InitValues(character.GetCurrentMana(), character.GetMaxMana());
        MoraleBar.InitValues(character.GetCurrentMorale(), character.GetMaxMorale());

        StatWindowUI.SetCharacter(character);

        foreach (BattleStatCompositionTooltipTrigger battleStatCompositionTooltipTrigger in BattleStatCompositionTooltipTriggers)
        {
            battleStatCompositionTooltipTrigger.SetCharacter(Character);
        }

        UpdateUI();
    }

    /// <summary>
    /// Opens on the first entry of GetLivingCharacters, so at least one living character must
    /// exist, and on the tab chosen by index as mapped in OpenTab.
    /// </summary>
    public void InitWindow(int index)
    {
        Character = QuestMapManager.GetLivingCharacters()[0];

        SetCharacter(Character);
        OpenTab(index);

        OpenStatWindow(StatwindowCounter);
        UpdateUI();

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides the title info object when present and always opens tab 0, the CO panel.
    /// </summary>
    public override void InitWindow(Character character)
    {
        if (AdventurerTitleInfoObject != null)
        {
            AdventurerTitleInfoObject.SetActive(false);
        }

        Character = character;
        SetCharacter(Character);
        OpenTab(0);

        OpenStatWindow(StatwindowCounter);
        UpdateUI();

        gameObject.SetActive(true);
    }

    /// <summary>
    /// The lock taken here is released in OnDisable, so activating and deactivating the GameObject
    /// must stay paired; Close relies on this by only deactivating.
    /// </summary>
    protected override void OnEnable()
    {
        QuestMapManager.AddLock(this);
        GameMenu.SetAvailable(false);
    }

    /// <summary>
    /// Keeps the window open while a message box, the amount slider or the class details overview
    /// is showing, so Escape does not close the window underneath them.
    /// </summary>
    public override bool CanBeClosed()
    {
        if (QuestMapManager.MessageBox.gameObject.activeSelf || QuestMapManager.AmountSliderUI.gameObject.activeSelf || CharacterClassDetailsUI.OverviewObject.activeSelf)
        {
            return false;
        }

        return true;
    }

    protected override void OnDisable()
    {
        QuestMapManager.RemoveLock(this);
        GameMenu.SetAvailable(true);
    }

    /// <summary>
    /// Escape closes the window only when CanBeClosed allows it. Otherwise the hotkey matching the
    /// open tab closes it: the inventory key on the equipment tab, the formation key on the
    /// formation tab, and the character key on the CO tab.
    /// </summary>
    protected override void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape) && CanBeClosed())
        {
            GlobalSoundManager.PlayButtonClickedSound();
            Close();
        }
        else if (AdventurerOverviewEquipment.gameObject.activeSelf)
        {
            if (Input.GetKeyUp(InventoryHotkey.GetCurrentKeycode()))
            {
                Close();
            }
        }
        else
        {
            if (QuestMapFormationUI.gameObject.activeSelf && Input.GetKeyUp(FormationHotkey.GetCurrentKeycode()))
            {
                Close();
                // Returns so that a frame which closes through the formation hotkey skips the
                // character hotkey check.
                return;
            }

            if (AdventurerOverviewCO.gameObject.activeSelf && Input.GetKeyUp(CharacterHotKey.GetCurrentKeycode()))
            {
                Close();
            }
        }
    }

    /// <summary>
    /// Lighter than ChangeCharacter: it updates only the stat window, the bars and the tooltip
    /// triggers before UpdateUI. UpdateUI itself passes the character and the inventory to the
    /// equipment panel.
    /// </summary>
    public void SetCharacter(Character character)
    {
        Character = character;

        StatWindowUI.SetCharacter(character);

        HealthBar.InitValues(Character.getCurrentHitpoints(), Character.getHitpoints());
        SPBar.InitValues(Character.GetCurrentMana(), Character.GetMaxMana());
        MoraleBar.InitValues(character.GetCurrentMorale(), character.GetMaxMorale());

        foreach (BattleStatCompositionTooltipTrigger battleStatCompositionTooltipTrigger in BattleStatCompositionTooltipTriggers)
        {
            battleStatCompositionTooltipTrigger.SetCharacter(Character);
        }

        UpdateUI();
    }

    public override void UpdateUI()
    {
        if (HideHelmetToggle != null)
        {
            HideHelmetToggle.gameObject.SetActive(Character.CharacterClass.Helmet != null);
            HideHelmetToggle.isOn = Character.HideHelmet;
        }

        StatWindowUI.PublicUpdateUI();

        LevelObject.SetCharacter(Character);

        // The fill is experience over the amount needed for the next level, capped at 1. For
        // example, 150 of 100 needed gives 1.5, which is shown as a full bar.
        if (!Character.LevelCapReached())
        {
            ExperienceText.text = Character.ExperiencePoints.ToString() + "/" + UtilityClass.GetExperienceAmountNextlevel(Character.GetLevel()).ToString();
            float value = ((float)Character.ExperiencePoints) / ((float)UtilityClass.GetExperienceAmountNextlevel(Character.GetLevel()));
            if (value > 1f)
            {
                value = 1f;
            }
            ExperienceBar.fillAmount = value;
        }
        else
        {
            ExperienceText.text = "Current Experience Limit Reached";
            ExperienceBar.fillAmount = 1f;
        }

        // The inventory button is hidden while the world event popup is open.
        InventoryButton.SetActive(!QuestMapManager.WorldEventManager.Popup.gameObject.activeSelf);

        PartyBackgroundUI.SetCharacter(Character);
        UpdateAdventurerTitle();

        HealthBar.UpdateBarNewValue(Character.getCurrentHitpoints(), Character.getHitpoints());
        SPBar.UpdateBarNewValue(Character.GetCurrentMana(), Character.GetMaxMana());
        MoraleBar.UpdateBarNewValue(Character.GetCurrentMorale(), Character.GetMaxMorale());

        HitpointsText.text = Character.getHitpoints().ToString();
        ManaText.text = Character.GetMaxMana().ToString();

        ClassText.SetCharacterClass(Character.CharacterClass, Character, CharacterClassDetailsUI, TextManager);

        // Bravery depends on whether QuestMapManager reports the party as being led.
        MoraleText.text = Character.GetBravery(QuestMapManager.IsPartyBeingLead()).ToString();

        if (PartyObject != null)
        {
            if (UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code == "ja" || UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code == "zh") //Hack because Chinese and Japanese need a very small min text size
            {
                PartyText.fontSizeMin = 7f;
            }
            else
            {
                PartyText.fontSizeMin = 9f;
            }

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

        RankText.text = TextManager.GetAdventurerRankDescription(UtilityClass.GetAdventurerRank(Character.GetLevel()));
        WageText.text = Character.GetWage().ToString();

        PortraitUI.setCharacter(Character);
        Name.text = Character.GetName(TextManager);

        AdventurerOverviewCO.PublicUpdateUI();
        AdventurerOverviewSO.PublicUpdateUI();
        AdventurerOverviewRelations.PublicUpdateUI();
        AdventurerOverviewEquipment.SetCharacter(Character, QuestMapManager.GetPartyInventory().Items, QuestMapManager.GetPartyInventory().InventoryLimit);
        QuestMapFormationUI.PublicUpdateUI();
    }

    /// <summary>
    /// Maps 0 to CO, 1 to equipment, 2 to SO, 3 to formation and any other value to relations. The
    /// chosen panel is loaded with the current character first, or with the battle characters for
    /// formation.
    /// </summary>
    public override void OpenTab(int i)
    {
        GlobalSoundManager.PlayButtonClickedSound();
        Button buttonTab;
        GameObject tabGameObject;
        switch (i)
        {
            case 0:
                buttonTab = ButtonCO;
                AdventurerOverviewCO.SetCharacter(Character);
                tabGameObject = AdventurerOverviewCO.gameObject;
                break;
            case 1:
                buttonTab = ButtonEquipment;
                AdventurerOverviewEquipment.SetCharacter(Character, QuestMapManager.GetPartyInventory().Items, QuestMapManager.GetPartyInventory().InventoryLimit);
                tabGameObject = AdventurerOverviewEquipment.gameObject;
                break;
            case 2:
                buttonTab = ButtonSO;
                AdventurerOverviewSO.SetCharacter(Character);
                tabGameObject = AdventurerOverviewSO.gameObject;
                break;
            case 3:
                buttonTab = ButtonFormation;
                QuestMapFormationUI.InitWindow(QuestMapManager.GetBattleCharacters(), TextManager);
                tabGameObject = QuestMapFormationUI.gameObject;
                break;
            default:
                buttonTab = ButtonRelations;
                AdventurerOverviewRelations.SetCharacter(Character);
                tabGameObject = AdventurerOverviewRelations.gameObject;
                break;
        }

        // The chosen tab's button stays non-interactable to mark it as open. The previous tab is
        // hidden before UpdateUI runs and the new one is shown after it, then the controller
        // category switches to the same index.
        ResetButtons();
        buttonTab.interactable = false;

        if (CurrentOpenTab != null) CurrentOpenTab.SetActive(false);
        CurrentOpenTab = tabGameObject;

        UpdateUI();

        tabGameObject.SetActive(true);
        ControllerInputWindow.CheckDisableControllerSelectable();
        ControllerInputWindow.ControllerCategoryGroup.OnChangeCategory(i);
    }

    /// <summary>
    /// Also re-enables the formation tab button, so it becomes clickable again once another tab
    /// opens.
    /// </summary>
    public override void ResetButtons()
    {
        base.ResetButtons();

        ButtonFormation.interactable = true;
    }

    /// <summary>
    /// Deactivating triggers OnDisable, which releases the quest-map lock. EventManager is then
    /// looked up again by reference before UPDATE_UI is broadcast with an empty info list.
    /// </summary>
    public override void Close()
    {
        gameObject.SetActive(false);
        UtilityClass.FindEventManager(ref EventManager);
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new System.Collections.Generic.List<InfoObject>());
    }

    /// <summary>
    /// Empty overrides: these controller inputs do nothing in this window.
    /// </summary>
    public override void OnNorthButton()
    {
    }

    public override void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
    }
}
