/*
 * Fills and shows the detail window for a battle character. OpenInfo stores the character and
 * fills the portrait, stat tables, skills, status effects and bars. For heroes it also fills
 * traits and equipment, then it activates the object. Skill and trait rows are pooled: rows that
 * exist are reused, new rows come from prefabs and are registered with the controller input and
 * scroll helpers, extra rows are hidden, and neighbouring rows are linked left to right for
 * controller navigation. The shoulder buttons cycle three minor stat tables. Init must run first
 * because it supplies the sound and text managers.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleCharacterInfoUI : MonoBehaviour, ControllerSelectable.IControllerSelectableListener
{
    public ControllerInputWindow SkillsControllerInputWindow;
    public ControllerScrollviewSupport SkillsControllerScrollviewSupport;

    public ControllerInputWindow TraitsControllerInputWindow;
    public ControllerScrollviewSupport TraitsControllerScrollviewSupport;

    public ControllerInputWindow BattleStatsControllerInputWindow;
    public GameMenu GameMenu;

    /// <summary>
    /// This is the character on show. OpenInfo sets it, and the adventurer title methods return
    /// early while it is null or not a hero.
    /// </summary>
    private BattleCharacter BattleCharacter;
    public AudioClip OpenWindowSoundEffect;
    public PortraitUI PortraitUI;
    public BattleStatsTableUI BattleStatsTableUI;
    public DotResistanceTableUI DotResistanceTableUI;
    public DamageResistanceTableUI DamageResistanceTableUI;
    public EmpowerementTable EmpowerementTable;
    public PenetrationTable PenetrationTable;
    public List<SkillLineUI> SkillLineUIs;
    public Transform SkillGroupTransform;
    public GameObject SkillObjectPrefab;
    TextManager TextManager;
    public UnityEngine.UI.Image BackgroundImage;
    public BarUI HealthBar;
    public BarUI ManaBar;
    public BarUI MoraleBar;
    public StatusHorizontalGroupUI StatusHorizontalGroupUI;
    public TMPro.TextMeshProUGUI NameText;
    public TMPro.TextMeshProUGUI TagsText;

    private GlobalSoundManager GlobalSoundManager;
    public List<ControllerSelectable> ListenerTargets = new List<ControllerSelectable>();

    public Transform TraitGroupTransform;
    public GameObject TraitGroupObject;

    //Equipment Stuff
    public List<TraitUI> TraitUIs;
    public GameObject TraitGroupPrefab;
    public GameObject EquipmentGroupObject;
    public ItemUI WeaponItemUI;
    public ItemUI ArmorItemUI;
    public ItemUI Accessoir1ItemUI;
    public ItemUI Accessoir2ItemUI;

    public RectTransform RectTransform;

    public TMPro.TextMeshProUGUI BattlestatMinorText;
    public UnityEngine.Localization.LocalizedString ResistancesGameTextKey;
    public UnityEngine.Localization.LocalizedString EmpowerementGameTextKey;
    public UnityEngine.Localization.LocalizedString PenetrationGameTextKey;
    public GameText.GameTextStruct ResistancesGameText;
    public GameText.GameTextStruct EmpowerementGameText;
    public GameText.GameTextStruct PenetrationGameText;

    /// <summary>
    /// Selects the minor stat view: 0 is resistances, 1 is empowerment and 2 is penetration.
    /// OpenInfo resets it to 0.
    /// </summary>
    int CurrentIndex = 0;

    public TMPro.TextMeshProUGUI OverviewAdventurerTitleText;
    public GameObject AdventurerTitleObject;
    public GameObject AdventurerTitleInfoObject;

    public List<UnityEngine.UI.Button> TitleStageButtons;
    public List<UnityEngine.UI.Image> TitleStageButtonImages;
    public TMPro.TextMeshProUGUI InfoAdventurerTitleText;
    public TMPro.TextMeshProUGUI InfoAdventurerTitleDescriptionText;
    public TMPro.TextMeshProUGUI InfoAdventurerTitleBonusText;
    public GameObject BonusSkillGroup;
    public List<SkillLineUI> InfoAdventurerTitleSkillLineUIs;
    public ForceTextRefresh InfoAdventurerTitleForceTextRefresh;
    public ForceLayoutRefresh InfoAdventurerTitleForceLayoutRefresh;
    public UnityEngine.UI.Image IntermediateProgressImage;
    public UnityEngine.UI.Image EndProgressImage;

    /// <summary>
    /// Fills the title info panel for one stage. The button for that stage is made non-interactable
    /// to mark it as the one on show, and every other stage button stays clickable.
    /// </summary>
    public void LoadCharacterTitle(int stage)
    {
        if (BattleCharacter == null || !BattleCharacter.IsCharacterHero())
        {
            return;
        }

        // The cast to Character comes only after the hero check above has passed.
        Character Character = (Character)BattleCharacter.GetBaseCharacter();
        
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

        // The text is cleared first so that a newline goes only between bonuses and never before
        // the first one.
        InfoAdventurerTitleBonusText.text = "";
        foreach (EquipmentBonus equipmentBonus in Character.AdventurerTitle.GetUnlockedBonus(stage))
        {
            if (InfoAdventurerTitleBonusText.text != "")
            {
                InfoAdventurerTitleBonusText.text += "\n";
            }
            InfoAdventurerTitleBonusText.text += TextManager.GetEquipmentBonusDescription(equipmentBonus);
        }

        
        // The bonus skill group is visible only when the stage unlocks at least one skill.
        BonusSkillGroup.SetActive(Character.AdventurerTitle.GetUnlockedSkills(stage).Count > 0);
        // Shows one row per unlocked skill, up to the number of rows there are. For example, with
        // 3 rows and 2 skills, rows 0 and 1 are filled and row 2 is hidden. Skills beyond the row
        // count get no row.
        for (int i = 0; i < InfoAdventurerTitleSkillLineUIs.Count; i++)
        {
            if (i < Character.AdventurerTitle.GetUnlockedSkills(stage).Count)
            {
                InfoAdventurerTitleSkillLineUIs[i].gameObject.SetActive(true);
                InfoAdventurerTitleSkillLineUIs[i].SetSkill(Character.AdventurerTitle.GetUnlockedSkills(stage)[i], Character, TextManager);
            }
            else
            {
                InfoAdventurerTitleSkillLineUIs[i].gameObject.SetActive(false);
            }
        }

        // Text and layout are refreshed only after all text and rows above are set.
        InfoAdventurerTitleForceTextRefresh.RefreshLayout();
        InfoAdventurerTitleForceLayoutRefresh.RefreshLayout();
    }

    public void CloseAdventurerTitleInfoGroup()
    {
        AdventurerTitleInfoObject.SetActive(false);
    }

    /// <summary>
    /// Opens the title info panel. It fills the two progress bars from the fame progress, colours
    /// the stage buttons by fame stage and then loads a stage into the panel.
    /// </summary>
    public void OnAdventurerTitleInfoClicked()
    {
        if (BattleCharacter == null || !BattleCharacter.IsCharacterHero())
        {
            return;
        }

        Character Character = (Character)BattleCharacter.GetBaseCharacter();

        int TotalFameIncrease = Character.AdventurerTitle.GetCharacterProgress(Character);
        int CurrentFameStage = Character.AdventurerTitle.GetFameStage(Character);
        // With an intermediate threshold of 100 and an end threshold of 300, progress 350 fills
        // both bars. Progress 200 fills the first bar and gives the second (200-100)/(300-100) =
        // 0.5. Progress 50 gives the first bar 50/100 = 0.5 and the second 0. The float casts keep
        // these divisions from truncating to 0.
        if (TotalFameIncrease >= GlobalVariableTable.GetInstance().EndFameThreshold)
        {
            IntermediateProgressImage.fillAmount = 1;
            EndProgressImage.fillAmount = 1;
        }else if(TotalFameIncrease >= GlobalVariableTable.GetInstance().IntermediateFameThreshold) 
        {
            IntermediateProgressImage.fillAmount = 1;
            EndProgressImage.fillAmount = ((float)TotalFameIncrease - GlobalVariableTable.GetInstance().IntermediateFameThreshold) /
                (GlobalVariableTable.GetInstance().EndFameThreshold - GlobalVariableTable.GetInstance().IntermediateFameThreshold);
        }
        else
        {
            EndProgressImage.fillAmount = 0;
            IntermediateProgressImage.fillAmount = (float)TotalFameIncrease / GlobalVariableTable.GetInstance().IntermediateFameThreshold;
        }
           
        // Stage 0 colours the first button green, stage 1 the first two, and any other stage all
        // of them. Every remaining button is black.
        switch (CurrentFameStage)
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
                foreach(UnityEngine.UI.Image image in TitleStageButtonImages)
                {
                    image.color = Color.green;
                }
                break;
        }
        LoadCharacterTitle(Character.AdventurerTitle.GetCurrentFameStage());
        AdventurerTitleInfoObject.SetActive(true);
    }

    /// <summary>
    /// The overview title line is hidden by default and shown only for a hero whose Character has a
    /// non-null AdventurerTitle.
    /// </summary>
    public void CheckAdventurerTitle()
    {
        AdventurerTitleObject.SetActive(false);
        if(BattleCharacter != null && BattleCharacter.IsCharacterHero())
        {
            Character Character = (Character)BattleCharacter.GetBaseCharacter();
            if(Character.AdventurerTitle != null)
            {
                OverviewAdventurerTitleText.text = Character.AdventurerTitle.GetTitleNameText(TextManager);
                AdventurerTitleObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Stores the managers that the other methods use and registers this window as listener on each
    /// ListenerTargets entry. The shoulder handlers below are reached through that registration.
    /// </summary>
    public void Init(GlobalSoundManager globalSoundManager, TextManager textManager)
    {
        this.GlobalSoundManager = globalSoundManager;
        this.TextManager = textManager;
        foreach (ControllerSelectable controllerSelectable in ListenerTargets)
        {
            controllerSelectable.AddListener(this);
        }
    }

    /// <summary>
    /// Moves CurrentIndex by the given step and wraps it into 0 to 2. From 0 a step of -1 gives 2,
    /// and from 2 a step of +1 gives 0. All four tables are hidden first so that only the tables
    /// for the new index end up shown.
    /// </summary>
    public void ToggleBattleStats(int index)
    {
        CurrentIndex += index;
        if(CurrentIndex < 0)
        {
            CurrentIndex = 2;
        }else if(CurrentIndex > 2)
        {
            CurrentIndex = 0;
        }
        GlobalSoundManager.PlayButtonClickedSound();
        EmpowerementTable.gameObject.SetActive(false);
        DotResistanceTableUI.gameObject.SetActive(false);
        DamageResistanceTableUI.gameObject.SetActive(false);
        PenetrationTable.gameObject.SetActive(false);
        switch (CurrentIndex)
        {
            case 0:
                BattlestatMinorText.text = UtilityClass.GetLocalizedStringTextWithVariables(ResistancesGameTextKey, ResistancesGameText);
                DotResistanceTableUI.gameObject.SetActive(true);
                DamageResistanceTableUI.gameObject.SetActive(true);
                break;
            case 1:
                BattlestatMinorText.text = UtilityClass.GetLocalizedStringTextWithVariables(EmpowerementGameTextKey, EmpowerementGameText);
                EmpowerementTable.gameObject.SetActive(true);
                break;
            case 2:
                BattlestatMinorText.text = UtilityClass.GetLocalizedStringTextWithVariables(PenetrationGameTextKey, PenetrationGameText);
                PenetrationTable.gameObject.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// The character is stored before CheckAdventurerTitle because that method reads the field. The
    /// minor stat view is reset to resistances to match CurrentIndex 0.
    /// </summary>
    public void OpenInfo(BattleCharacter battleCharacter)
    {
        this.BattleCharacter = battleCharacter;
        CheckAdventurerTitle();
        GlobalSoundManager.PlayEffectSound(OpenWindowSoundEffect, false);
        BackgroundImage.color = UtilityClass.GetBackgroundColorForBattleCharacter(battleCharacter);
        PortraitUI.setBaseCharacter(battleCharacter.GetBaseCharacter(), TextManager);
        BattleStatsTableUI.SetCharacter(battleCharacter);
        DotResistanceTableUI.SetCharacter(battleCharacter);
        DamageResistanceTableUI.SetCharacter(battleCharacter);
        EmpowerementTable.SetCharacter(battleCharacter);
        BattlestatMinorText.text = UtilityClass.GetLocalizedStringTextWithVariables(ResistancesGameTextKey, ResistancesGameText);
        EmpowerementTable.gameObject.SetActive(false);
        PenetrationTable.SetCharacter(battleCharacter);
        PenetrationTable.gameObject.SetActive(false);
        DotResistanceTableUI.gameObject.SetActive(true);
        DamageResistanceTableUI.gameObject.SetActive(true);
        CurrentIndex = 0;

        NameText.text = battleCharacter.GetBaseCharacter().GetName(battleCharacter.BattleManager.TextManager);

        // Reuses pooled rows first. With 5 rows and 3 skills, rows 0 to 2 are filled and rows 3
        // and 4 are hidden below. With 7 skills, two rows are instantiated and added. Each row
        // after the first links back to the previous row, and that row links forward to it.
        List<BaseSkill> Skills = battleCharacter.GetTotalSkillSubs();
        int index = 0;
        foreach (BaseSkill Skill in Skills)
        {
            SkillLineUI currentSkillLineUI = null;
            if(index < SkillLineUIs.Count)
            {
                currentSkillLineUI = SkillLineUIs[index];
                SkillLineUIs[index].SetSkillBattleCharacter(Skill, battleCharacter, TextManager);
                SkillLineUIs[index].gameObject.SetActive(true);
            }
            else
            {
                currentSkillLineUI = Instantiate(SkillObjectPrefab, SkillGroupTransform).GetComponent<SkillLineUI>();
                currentSkillLineUI.SetSkillBattleCharacter(Skill, battleCharacter, TextManager);
                // A new row starts with no right neighbour, so the last row points to nothing
                // until a later row links to it.
                currentSkillLineUI.ControllerSelectable.RightNeighbor = null;
                SkillsControllerInputWindow.AddControllerSelectable(currentSkillLineUI.ControllerSelectable);
                SkillsControllerScrollviewSupport.AddControllerSelectable(currentSkillLineUI.ControllerSelectable);
                SkillLineUIs.Add(currentSkillLineUI);
            }
            if(index > 0)
            {
                currentSkillLineUI.ControllerSelectable.LeftNeighbor = SkillLineUIs[index - 1].ControllerSelectable;
                SkillLineUIs[index - 1].ControllerSelectable.RightNeighbor = currentSkillLineUI.ControllerSelectable;
            }
            index++;
        }

        // Rows past the skill count are hidden, not destroyed, so a later OpenInfo call can reuse
        // them.
        if (index < SkillLineUIs.Count)
        {
            for(int i = index; i< SkillLineUIs.Count; i++)
            {
                SkillLineUIs[i].gameObject.SetActive(false);
            }
        }
        StatusHorizontalGroupUI.SetStatusEffects(battleCharacter.GetStatusEffects(), battleCharacter);

        // Current and maximum hit points both come from GetBattleCharacterForUI, not from the
        // character passed in.
        HealthBar.InitValues(battleCharacter.GetBattleCharacterForUI().GetCurrentHitPoints(), battleCharacter.GetBattleCharacterForUI().GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS));
        // The mana and morale bars are hidden first and shown again only in the hero branch, so a
        // non-hero never shows bars left over from an earlier hero.
        ManaBar.gameObject.SetActive(false);
        MoraleBar.gameObject.SetActive(false);
        if (battleCharacter.IsCharacterHero())
        {
            Character Character = (Character)battleCharacter.GetBaseCharacter();
            ManaBar.gameObject.SetActive(true);
            ManaBar.InitValues(Character.GetCurrentMana(), Character.GetMaxMana());

            MoraleBar.gameObject.SetActive(true);
            MoraleBar.InitValues(Character.GetCurrentMorale(), Character.GetMaxMorale());
       
            // The hero layout sets the height to 545. The non-hero branch sets 480 and hides the
            // trait and equipment groups.
            RectTransform.sizeDelta = new Vector2(RectTransform.sizeDelta.x, 545);

            TraitGroupObject.SetActive(true);
            EquipmentGroupObject.SetActive(true);

            // Traits use the same pooling and left-right neighbour linking as the skill rows, with
            // index reset to 0 for the trait list.
            index = 0;
            foreach (Trait Trait in Character.GetTraits())
            {
                TraitUI currentTrait = null;
                if (index < TraitUIs.Count)
                {
                    currentTrait = TraitUIs[index];
                    TraitUIs[index].SetTrait(Trait, TextManager, Character);
                    TraitUIs[index].gameObject.SetActive(true);
                }
                else
                {
                    currentTrait = Instantiate(TraitGroupPrefab, TraitGroupTransform).GetComponent<TraitUI>();
                    TraitsControllerInputWindow.AddControllerSelectable(currentTrait.ControllerSelectable);
                    TraitsControllerScrollviewSupport.AddControllerSelectable(currentTrait.ControllerSelectable);
                    currentTrait.ControllerSelectable.RightNeighbor = null;
                    currentTrait.SetTrait(Trait, TextManager, Character);
                    TraitUIs.Add(currentTrait);
                }
                if (index > 0)
                {
                    currentTrait.ControllerSelectable.LeftNeighbor = TraitUIs[index - 1].ControllerSelectable;
                    TraitUIs[index - 1].ControllerSelectable.RightNeighbor = currentTrait.ControllerSelectable;
                }
                index++;
            }

            if (index < TraitUIs.Count)
            {
                for (int i = index; i < TraitUIs.Count; i++)
                {
                    TraitUIs[i].gameObject.SetActive(false);
                }
            }

            //Equipments
            if (Character.EquippedWeapon != null)
            {
                WeaponItemUI.gameObject.SetActive(true);
                // Each equipped item is wrapped in a new one-item ItemStack, because SetItem takes
                // a stack. An empty slot hides its item UI.
                ItemStack weaponStack = (ItemStack)ScriptableObject.CreateInstance("ItemStack");
                weaponStack.InitItemStack(Character.EquippedWeapon, 1);
                WeaponItemUI.SetItem(weaponStack, null, Character, TextManager);
            }else
            {
                WeaponItemUI.gameObject.SetActive(false);
            }
            if (Character.EquippedArmor != null)
            {
                ArmorItemUI.gameObject.SetActive(true);
                ItemStack equipmentStack = (ItemStack)ScriptableObject.CreateInstance("ItemStack");
                equipmentStack.InitItemStack(Character.EquippedArmor, 1);
                ArmorItemUI.SetItem(equipmentStack, null, Character, TextManager);
            }
            else
            {
                ArmorItemUI.gameObject.SetActive(false);
            }
            if (Character.Accessoir1 != null)
            {
                Accessoir1ItemUI.gameObject.SetActive(true);
                ItemStack accessoir1Stack = (ItemStack)ScriptableObject.CreateInstance("ItemStack");
                accessoir1Stack.InitItemStack(Character.Accessoir1, 1);
                Accessoir1ItemUI.SetItem(accessoir1Stack, null, Character, TextManager);
            }
            else
            {
                Accessoir1ItemUI.gameObject.SetActive(false);
            }
            if (Character.Accessoir2 != null)
            {
                Accessoir2ItemUI.gameObject.SetActive(true);
                ItemStack accessoir2Stack = (ItemStack)ScriptableObject.CreateInstance("ItemStack");
                accessoir2Stack.InitItemStack(Character.Accessoir2, 1);
                Accessoir2ItemUI.SetItem(accessoir2Stack, null, Character, TextManager);
            }
            else
            {
                Accessoir2ItemUI.gameObject.SetActive(false);
            }

        }
        else
        {
            RectTransform.sizeDelta = new Vector2(RectTransform.sizeDelta.x, 480);
            TraitGroupObject.SetActive(false);
            EquipmentGroupObject.SetActive(false);
        }

        // Tag names are joined with the enumeration separator, with none before the first tag.
        TagsText.text = "";
        foreach(BaseCharacter.Tags Tag in battleCharacter.GetBaseCharacter().GetTags())
        {
            if (TagsText.text != "")
            {
                TagsText.text += UtilityClass.GetEnumerationSeperator();
            }            
            TagsText.text += TextManager.GetCharacterTagText(Tag);
        }       

        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// Enabling adds this object as a game menu lock and disabling removes it, so the lock is held
    /// while the window is active.
    /// </summary>
    private void OnEnable()
    {
        GameMenu.AddGameMenuLocks(this.gameObject);
    }

    private void OnDisable()
    {
        GameMenu.RemoveGameMnuLock(this.gameObject);
    }

    /// <summary>
    /// Escape is handled on key release and closes the window with a click sound.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            GlobalSoundManager.PlayButtonClickedSound();
            Close();
        }
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// These listener callbacks do nothing here. Of the listener events, only the shoulder buttons
    /// act.
    /// </summary>
    public void OnUnselect(ControllerSelectable controllerSelectable)
    {
        
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
       
    }

    public void OnMoveRightThumb(Vector2 vector2)
    {
        
    }

    /// <summary>
    /// The left shoulder steps back through the minor stat tables and the right shoulder steps
    /// forward. The stat window then rechecks its selectables because the visible tables have
    /// changed.
    /// </summary>
    public void OnFrontLeftShoulder(ControllerSelectable controllerSelectable)
    {
        ToggleBattleStats(-1);
        BattleStatsControllerInputWindow.CheckDisableControllerSelectable();
    }
    

    public void OnFrontRightShoulder(ControllerSelectable controllerSelectable)
    {
        ToggleBattleStats(1);
        BattleStatsControllerInputWindow.CheckDisableControllerSelectable();
    }

    public void OnButtonNorth(ControllerSelectable controllerSelectable)
    {
        
    }
}
