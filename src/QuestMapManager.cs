/*
 * Runs one quest-map session: party vigor and exhaustion, ambush chance, bonus experience, loot,
 * keys, commentary, camping and the start and end of battles. Nearly all lasting quest state is
 * read from and written to GlobalDatabase, so this component mostly applies rules to that state
 * and refreshes the UI. Camping and battles begin by storing a switch state on GlobalDatabase and
 * starting a QuestMapSceneSwitcher transition; its two completion callbacks then branch on that
 * stored state. Message-box replies return through HandleOption or HandleConfirm, which branch on
 * the stored message state and then reset it. The Locks list together with EncounterStarted
 * decides whether the map buttons can be used.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static QuestMapSimpleEffect;

/// <summary>
/// Implements the handler interfaces so this one object can be passed as the callback target to
/// MessageBox, WorldEventManager, the scene switcher and the camp-dialogue controller input window.
/// </summary>
public class QuestMapManager : MonoBehaviour, IListener, IMessageBoxHandler, IRequirementTarget, IWorldEventHandler, IQuestMapSceneHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    /// <summary>
    /// The current phase is stored on GlobalDatabase.PartyExhaustion rather than here, so it
    /// survives scene loads, and it is passed into BattleManager.SetUpMap when a battle begins.
    /// </summary>
    public enum ExhaustionPhases
    {
        NONE = 0,
        EXHAUSTED = 1,
        SEVERELY_EXHAUSTED = 2
    }

    /// <summary>
    /// Written to GlobalDatabase.CurrentMessageState just before a MessageBox opens with this
    /// object as handler, so HandleOption and HandleConfirm can tell which dialog replied. Both
    /// reset it to NONE afterward, and CheckExhaustion only raises its prompt while it is NONE.
    /// </summary>
    public enum MessageStates
    {
        NONE = 0,
        EXHAUSTION_MESSAGE = 1,
        SKILLCHECK_USE_ITEM_MESSAGE = 2,
        ITEM_MESSAGE = 3,
        AMBUSH_MESSAGE = 4,
        ABANDON_QUEST_WARNING_MESSAGE = 5
    }

    /// <summary>
    /// Stored on GlobalDatabase.CurrentSwitchState before every transition and read by both
    /// HandleSwitchPart1Done and HandleSwitchPart2Done. Camping runs NORMAL_TO_CAMPFIRE, then
    /// CAMPFIRE_TO_CAMPING (or CAMPFIRE_TO_NORMAL to cancel), then CAMPING_TO_NORMAL, or
    /// CAMPING_TO_BATTLE when an ambush is accepted.
    /// </summary>
    public enum SwitchStates
    {
        NONE = 0,
        SWITCH_TO_BATTLESCENE = 1,
        SWITCH_NORMAL_TO_CAMPFIRE = 2,
        SWITCH_CAMPING_TO_NORMAL = 3,
        SWITCH_CAMPING_TO_BATTLE = 4,
        SWITCH_CAMPFIRE_TO_CAMPING = 5,
        SWITCH_CAMPFIRE_TO_NORMAL = 6
    }

    /// <summary>
    /// Holds the arguments of a pending battle between the moment the transition starts and
    /// SwitchToBattleScene, which builds the battle map from them. The same copy is read again
    /// after the battle for the monster's after-battle dialogue and goal.
    /// </summary>
    private struct NextBattleInformations
    {
        public List<BaseNonPlayableCharacter> Allies;
        public MonsterFigure MonsterFigure;
        public EnemyEncounter EnemyEncounter;
        public BattleManagerV2.BattleStarts BattleStart;
        public List<ItemStack> AdditionalRewards;
        public QuestBaseEvent WinEvent;
        public QuestBaseEvent FleeEvent;
    }

    /// <summary>
    /// Objects currently holding the map buttons disabled. AddLock skips duplicates, so each holder
    /// counts once and one RemoveLock call releases it fully.
    /// </summary>
    [SerializeField] protected List<Object> Locks = new List<Object>();

    public ControllerPrompt AdditionalActionPrompt;
    public ControllerPrompt ScoutPrompt;
    public GameObject AdditionalActionsWindow;
    public ControllerInputWindow CampDialogueControllerInputWindow;
    public ControllerScoutingCursor ControllerScoutingCursor;
    public GameObject AdditionalNewButtonGlow;
    public GameObject InspectHint;
    public SortingGroup SelectionMarker;
    public GameMenu GameMenu;
    public GameObject LeaveButton;
    public List<GameObject> CampingIrrelevantUIs;
    public AmountSliderUI AmountSliderUI;
    public CameraBehaviour CameraBehaviour;
    public QuestCompletedUI QuestCompletedUI;
    public DungeonV2 Dungeon;
    public QuickMessageManager QuickMessageManager;
    public GlobalSceneManager GlobalSceneManager;
    public List<Button> QuestMapButtons;
    public Color StandardEmblemBackgroundColor;
    public Image PartyEmblemBackground;
    public Image PartyIcon;
    public AdventurerOverviewUIQuestMap AdventurerOverviewUIQuestMap;
    public QuestReportUI QuestReportUI;
    public QuestMapUI QuestMapUI;
    public GameObject QuestGoalUI;
    public Transform QuestGoalTransform;
    public QuestManager QuestManager;
    public bool EventRunning;
    public WorldEventManager WorldEventManager;
    public GameText ExhaustionMessageTitle;
    public GameText ExhaustionMessageDescription;
    public GameText ExhaustionMessageOption1;
    public GameText ExhaustionMessageOption2;
    public VigorBarUI VigorBarUI;
    public TextMeshProUGUI DayCounter;
    public TextMeshProUGUI BonusExp;
    public Image BonusExpBar;
    public RectTransform BonusExpRectransform;
    public ParticleSystem BonusExpEffect;
    public CampingUI CampingUI;
    public GeneralButtonUI CampButton;
    public GameObject CampButtonNewButtonGlow;
    public GeneralButtonUI CharacterButton;
    public GameObject CharacterButtonNewButtonGlow;
    public LootTransferWindowUI LootTransferWindowUI;
    public BattleManagerV2 BattleManager;
    public GameObject QuestMapscene;
    public GameObject BattleScene;
    public Light2D QuestMapLight;
    public Color NightColor;
    public TextMeshProUGUI UncommonKeysText;
    public TextMeshProUGUI RareKeysText;
    public TextMeshProUGUI EpicKeysText;
    public TextMeshProUGUI LegendaryKeysText;
    public MessageBox MessageBox;
    public TextManager TextManager;
    public GlobalSoundManager GlobalSoundManager;
    public EventManager EventManager;
    public Database GlobalDatabase;
    public SkillCheckWindowUI SkillCheckWindowUI;
    public QuestMapSceneSwitcher SceneSwitcher;
    public List<QuestPortraitUI> QuestPortraitUIs = new List<QuestPortraitUI>();
    public List<QuestGoalUI> QuestGoalUIs = new List<QuestGoalUI>();
    public List<QuestMapEffectUI> QuestMapEffectUIs;
    public QuestMapEffectUI NonLethalUI;
    /// <summary>
    /// Cached by UpdateInteractKey from PlayerPrefs and refreshed when an UPDATE_KEYBINDINGS event
    /// arrives.
    /// </summary>
    private KeyCode InteractKey;

    public KeyCode GetInteractKey()
    {
        return InteractKey;
    }

    private void UpdateInteractKey()
    {
        // Looks up the default binding for the exploration interact hotkey; its enum name also
        // forms the PlayerPrefs key.
        GlobalVariableTable.HotKeyStandardKey standardKey = GlobalVariableTable.GetInstance()
            .GetStandardKey(GlobalVariableTable.Hotkeys.EXPLORATION_HOTKEY_INTERACT);
        // PlayerPrefs.GetInt returns the stored key code, or the table's standard keycode when the
        // player never rebound it.
        InteractKey = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + standardKey.Hotkey.ToString(),
            (int)standardKey.StandardKeycode);
    }

    /// <summary>
    /// Stores the shared managers that almost every other member uses, so it has to run before
    /// them. It also subscribes this object to the events that handleEvent handles and subscribes
    /// each portrait to UPDATE_UI.
    /// </summary>
    public void Init(EventManager eventManager, GlobalSoundManager globalSoundManager, TextManager textManager,
        Database globalDatabase, GlobalSceneManager globalSceneManager)
    {
        // Lets the camp-dialogue input window route its button presses (OnSouthButton and the
        // rest) back to this manager.
        CampDialogueControllerInputWindow.SetHandler(this);
        GlobalSceneManager = globalSceneManager;
        EventManager = eventManager;
        GlobalSoundManager = globalSoundManager;
        TextManager = textManager;
        GlobalDatabase = globalDatabase;
        ControllerScoutingCursor.Init(globalSceneManager.ControllerInputManager);
        EventManager.addListener(this, Event.EventTypes.EQUIP_ITEM);
        EventManager.addListener(this, Event.EventTypes.UNEQUIP_ITEM);
        eventManager.addListener(this, Event.EventTypes.SHOW_QUESTOVERVIEW);
        eventManager.addListener(this, Event.EventTypes.UPDATE_KEYBINDINGS);
        eventManager.addListener(this, Event.EventTypes.DEATH);
        eventManager.addListener(this, Event.EventTypes.PERMADEATH_TOGGLE);
        eventManager.addListener(this, Event.EventTypes.UPDATE_LANGUAGE);
        // Portraits are subscribed to UPDATE_UI directly, so a refresh event reaches them without
        // passing through this manager.
        foreach (var questPortraitUI in QuestPortraitUIs)
        {
            eventManager.addListener(questPortraitUI, Event.EventTypes.UPDATE_UI);
        }

        // The non-lethal label needs the text manager before LoadQuestMapEffects can make it
        // visible.
        NonLethalUI.SetTextManager(textManager);
        UpdateInteractKey();
    }

    public bool IsRaining()
    {
        // True when a SIMPLE map effect of type RAINY is active; GetSimpleQuestMapEffect returns
        // null otherwise.
        return GetSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.RAINY) != null;
    }

    public bool IsNighttime()
    {
        // NightAmbush makes the battle fought after a camp ambush count as nighttime even without
        // a NIGHTIME map effect.
        return NightAmbush || GetSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.NIGHTIME) != null;
    }

    /// <summary>
    /// Sums two signed parts. Example: a WEAKLINGS effect with magnitude 2 gives -2; if the
    /// difficulty has level growth enabled, the current day has reached its start day, and the
    /// growth helper returns 3, the result is 1.
    /// </summary>
    public int GetEnemyLevelModifier()
    {
        var levelModifier = 0;
        var weaknessEffect = GetSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.WEAKLINGS);
        if (weaknessEffect != null)
        {
            levelModifier = -weaknessEffect.Magnitude;
        }

        if (GlobalDatabase.CurrentDifficultySetting.LevelGrowthOverTime &&
            GlobalDatabase.CurrentDay >= GlobalDatabase.CurrentDifficultySetting.LevelGrowth.StartDay)
        {
            levelModifier += UtilityClass.GetDifficultyLevelModifier(GlobalDatabase);
        }

        return levelModifier;
    }

    /// <summary>
    /// Fills the effect slots in order from CurrentQuestMapEffects. Slots past the number of
    /// effects are hidden, and effects past the number of slots get no slot. The NON_LETHAL search
    /// only looks at effects that received a slot.
    /// </summary>
    public void LoadQuestMapEffects()
    {
        var simpleEffectFound = false;
        for (var i = 0; i < QuestMapEffectUIs.Count; i++)
        {
            if (i < GlobalDatabase.CurrentQuestMapEffects.Count)
            {
                // The cast to QuestMapSimpleEffect is evaluated only after the SIMPLE type check
                // passes, because && short-circuits.
                if (GlobalDatabase.CurrentQuestMapEffects[i].QuestMapEffectType ==
                    QuestMapEffect.QuestMapEffectTypes.SIMPLE &&
                    (GlobalDatabase.CurrentQuestMapEffects[i] as QuestMapSimpleEffect).SimpleEffectType == QuestMapSimpleEffect.SimpleEffectTypes.NON_LETHAL)
                {
                    simpleEffectFound = true;
                }

                QuestMapEffectUIs[i].SetQuestMapEffect(GlobalDatabase.CurrentQuestMapEffects[i], TextManager);
                QuestMapEffectUIs[i].gameObject.SetActive(true);
            }
            else
            {
                QuestMapEffectUIs[i].gameObject.SetActive(false);
            }
        }

        // The non-lethal label shows only when the difficulty disables permadeath and no
        // NON_LETHAL effect sits in a slot, so the label is never shown alongside that effect's
        // own slot.
        NonLethalUI.gameObject.SetActive(!simpleEffectFound && GlobalDatabase.CurrentDifficultySetting.NoPermaDeath);
    }

    /// <summary>
    /// Returns the highest wisdom among living characters, not a sum. Example: wisdoms 4, 7 and 5
    /// give 7; with nobody alive it returns 0.
    /// </summary>
    public int GetSpotModifier()
    {
        var charactersToCheck = GetLivingCharacters();
        var highestWIS = 0;
        foreach (var character in charactersToCheck)
            if (highestWIS < character.GetBattleStat(UtilityClass.BattleStats.WISDOM))
                highestWIS = character.GetBattleStat(UtilityClass.BattleStats.WISDOM);

        return highestWIS;
    }

    /// <summary>
    /// When the inventory has room for every stack, the items are added directly. Otherwise nothing
    /// is added here, and the stacks go to the loot transfer window so the player can choose what
    /// to keep.
    /// </summary>
    public void AddItems(List<ItemStack> itemStacks)
    {
        if (GlobalDatabase.PartyInventory.EnoughSpaceForLoot(itemStacks))
        {
            foreach (var itemStack in itemStacks)
            {
                GlobalDatabase.PartyInventory.addItem(itemStack.BaseItem, itemStack.Amount);
            }

            // The cast to NormalQuest is reached only after the category check confirms a NORMAL
            // quest. Goal progress is refreshed only for COLLECT quests, whose goals depend on
            // inventory contents.
            if (GlobalDatabase.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL &&
                (GlobalDatabase.CurrentQuest as NormalQuest).GetQuestType() == NormalQuest.QuestTypes.COLLECT)
            {
                EventManager.triggerEvent(Event.EventTypes.UPDATE_QUESTGOALS);
            }

            // The key counters are refreshed because the added loot may include chest keys.
            UpdateKeys();
        }
        else
        {
            // A new list is built here, so clearing GlobalDatabase.ItemsToAdd afterward in
            // AddItemsFinal does not empty the window's list.
            var openLootStacks = new List<ItemStack>();
            foreach (var itemStack in itemStacks)
            {
                if (itemStack.BaseItem.IsStackable())
                {
                    openLootStacks.Add(itemStack);
                }
                else
                {
                    // Non-stackable stacks are split into single-item stacks so each copy can be
                    // moved on its own. Example: a stack of 3 non-stackable items becomes three
                    // stacks of amount 1.
                    for (var i = 0; i < itemStack.Amount; i++)
                    {
                        var newItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                        newItemStack.InitItemStack(itemStack.BaseItem, 1);
                        openLootStacks.Add(newItemStack);
                    }
                }
            }

            LootTransferWindowUI.InitWindow(openLootStacks, GlobalDatabase.PartyInventory);
            LootTransferWindowUI.gameObject.SetActive(true);
        }
    }

    public void WarnAbandonQuest()
    {
        // Confirm sits at index 0 and cancel at index 1; HandleOption abandons the quest only for
        // index 0.
        GlobalDatabase.CurrentMessageState = MessageStates.ABANDON_QUEST_WARNING_MESSAGE;
        var optionStrings = new List<string>();
        optionStrings.Add(ConfirmText.GetText(TextManager.CurrentLanguage));
        optionStrings.Add(CancelText.GetText(TextManager.CurrentLanguage));
        MessageBox.InitWindow(
            UtilityClass.GetLocalizedStringTextWithVariables(AbandonQuestTitleTextKey, AbandonQuestTitleText),
            UtilityClass.GetLocalizedStringTextWithVariables(AbandongQuestDescriptionTextKey, AbandongQuestDescriptionText), optionStrings,
            this);
    }

    /// <summary>
    /// Adds the GUIDANCE_OF_THE_DIVINE magnitude to the best single BACKGROUND_MUSICIAN bonus.
    /// Musicians do not stack. Example: guidance 2, plus musicians with charisma 17 and 10, gives
    /// floor(5.1) = 5 and floor(3.0) = 3; the best is 5, so the result is 7.
    /// </summary>
    public int GetGeneralSkillcheckBonus()
    {
        var additionalBonusses = 0;
        var guidanceEffect =
            GetSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.GUIDANCE_OF_THE_DIVINE);
        if (guidanceEffect != null)
        {
            additionalBonusses += guidanceEffect.Magnitude;
        }

        var bestBackgroundMusician = 0;
        foreach (var adventurer in GetLivingCharacters())
        {
            if (adventurer.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.BACKGROUND_MUSICIAN) != null)
            {
                var potentialBonus = Mathf.FloorToInt(adventurer.GetBattleStat(UtilityClass.BattleStats.CHARISMA) * 0.3f);
                if (potentialBonus > bestBackgroundMusician) bestBackgroundMusician = potentialBonus;
            }
        }

        additionalBonusses += bestBackgroundMusician;
        return additionalBonusses;
    }

    /// <summary>
    /// Only queues the items on GlobalDatabase.ItemsToAdd; they reach the inventory through
    /// AddItemsFinal. A queued total value above 600 gives a chance of loot commentary.
    /// </summary>
    public void AddItemsToAdd(List<ItemStack> itemStacks)
    {
        GlobalDatabase.ItemsToAdd.AddRange(itemStacks);
        if (UtilityClass.GetTotalValue(itemStacks) > 600)
        {
            PlayRandomCommentary(Personality.SpeechSitutations.LOOT_BIGVALUE);
        }
    }

    /// <summary>
    /// The lock taken here stays until the player confirms the item message; HandleConfirm then
    /// removes it and calls AddItemsFinal.
    /// </summary>
    public void AddItemsPreview(List<ItemStack> itemStacks)
    {
        AddLock(this);
        AddItemsToAdd(itemStacks);
        GlobalDatabase.CurrentMessageState = MessageStates.ITEM_MESSAGE;
        MessageBox.InitWindow(AquiredItemsText.GetText(TextManager.CurrentLanguage),
            AquiredItemsDescriptionText.GetText(TextManager.CurrentLanguage), null, this, itemStacks);
    }

    public float GetLootModifier()
    {
        // A party-based modifier plus a flat amount per quest difficulty. Example: with
        // LootExtraValuePerDifficulty 0.1 and difficulty 3, the difficulty part adds 0.3.
        return UtilityClass.GetLoodModifier(GetLivingCharacters(), GlobalDatabase) +
               (GlobalVariableTable.GetInstance().LootExtraValuePerDifficulty *
                GlobalDatabase.CurrentQuest.Difficulty);
    }

    public UtilityClass.Tiers GetLootMinTier()
    {
        // Finds the QuestDifficultyLootTiers row whose x matches the quest difficulty and takes
        // its y as the minimum tier.
        var minTier = GlobalVariableTable.GetInstance().QuestDifficultyLootTiers
            .FirstOrDefault(tier => tier.x == GlobalDatabase.CurrentQuest.Difficulty).y;
        // A negative table value is raised to 0 before the party-based adjustment is applied.
        if (minTier < 0)
        {
            minTier = 0;
        }

        minTier = UtilityClass.GetLootMinTier(minTier, GetLivingCharacters());
        return (UtilityClass.Tiers)minTier;
    }

    /// <summary>
    /// Splits the points evenly among living characters and rounds up, so the total handed out can
    /// exceed the input. Example: 10 points over 3 characters gives ceil(3.33) = 4 each, 12 in
    /// total, while the party message still reports 10. Zero or negative points do nothing.
    /// </summary>
    public void DistributeExperiencePoints(int points)
    {
        if (points > 0)
        {
            var charactersToCheck = GetLivingCharacters();
            //Rounded up always
            var expOnOneAdventurer = Mathf.CeilToInt((float)points / (float)charactersToCheck.Count);
            foreach (var character in charactersToCheck)
                character.AddExperiencePoints(expOnOneAdventurer, false);
            QuickMessageManager.AddPartyReceivedExpMessage(points);
        }
    }

    /// <summary>
    /// The button refresh runs as a coroutine on GlobalSceneManager, so deactivating this object
    /// cannot stop it. When GlobalSceneManager is not set yet, lock changes refresh nothing.
    /// </summary>
    public void OnChangeLock()
    {
        if (GlobalSceneManager != null)
        {
            GlobalSceneManager.StartCoroutine(OnChangeLockInvoke());
        }
    }

    private IEnumerator OnChangeLockInvoke()
    {
        // The realtime wait ignores Time.timeScale. It also delays the refresh so that several
        // lock changes in the same moment are settled before the buttons are read.
        yield return new WaitForSecondsRealtime(0.01f);
        UpdateButtons();
    }

    /// <summary>
    /// Every non-null button follows the lock state. The camp button also stays disabled whenever
    /// NoCamping is set, even when nothing is locked.
    /// </summary>
    private void UpdateButtons()
    {
        if (QuestMapButtons != null)
        {
            foreach (var button in QuestMapButtons)
            {
                if (button != null)
                {
                    var toState = true;
                    if (button == CampButton.Button && NoCamping)
                    {
                        toState = false;
                    }
                    button.interactable = !IsLocked() && toState;
                }
            }
        }
    }

    /// <summary>
    /// Scans upward from the chest's own tier and returns the first key the party holds, so a
    /// higher key can open a lower chest. Example: for a RARE chest with no rare key but an epic
    /// key, the epic stack is returned. Returns null when no key at or above that tier is found.
    /// </summary>
    public ItemStack GetLowestTierKey(UtilityClass.Tiers chestTier)
    {
        var variableTable = GlobalVariableTable.GetInstance();
        ItemStack key = null;
        var tierAsInt = (int)chestTier;
        // Values that match none of the four cases leave key null, so the loop simply moves on to
        // the next tier.
        for (var i = tierAsInt; i < 6; i++)
        {
            switch (i)
            {
                case (int)UtilityClass.Tiers.UNCOMMON:
                    key = GetPartyInventory().FindItem(variableTable.ChestKeyUncommon.ID);
                    break;
                case (int)UtilityClass.Tiers.RARE:
                    key = GetPartyInventory().FindItem(variableTable.ChestKeyRare.ID);
                    break;
                case (int)UtilityClass.Tiers.EPIC:
                    key = GetPartyInventory().FindItem(variableTable.ChestKeyEpic.ID);
                    break;
                case (int)UtilityClass.Tiers.LEGENDARY:
                    key = GetPartyInventory().FindItem(variableTable.ChestKeyLegendary.ID);
                    break;
            }

            if (key != null)
            {
                break;
            }
        }

        return key;
    }

    /// <summary>
    /// Any UnityEngine.Object can be a holder. This manager, monster figures and other callers each
    /// add and remove their own entry.
    /// </summary>
    public void AddLock(Object @object)
    {
        if (!Locks.Contains(@object))
            Locks.Add(@object);
        OnChangeLock();
    }

    public bool IsLocked()
    {
        // EncounterStarted also locks the map even when no holder is registered;
        // IsLockedIgnoreEncounterStarted checks only the registered holders.
        return Locks.Count > 0 || EncounterStarted;
    }

    public bool IsLockedIgnoreEncounterStarted()
    {
        return Locks.Count > 0;
    }

    public void RemoveLock(Object @object)
    {
        // List.Remove returns false for an absent holder, so releasing a lock twice or without
        // holding it has no effect, but the button refresh is still scheduled.
        Locks.Remove(@object);
        OnChangeLock();
    }

    public void OpenQuestOverview()
    {
        QuestCompletedUI.OpenQuestOverview(GlobalDatabase.CurrentQuest, TextManager, GlobalDatabase);
    }

    public UtilityClass.Tiers GetLootMaxTier()
    {
        // Same lookup as GetLootMinTier, but reads the row's z as the maximum tier; no clamping is
        // applied before the party adjustment.
        var maxTier = GlobalVariableTable.GetInstance().QuestDifficultyLootTiers
            .FirstOrDefault(tier => tier.x == GlobalDatabase.CurrentQuest.Difficulty).z;
        maxTier = UtilityClass.GetLootMaxTier(maxTier, GetLivingCharacters());
        return (UtilityClass.Tiers)maxTier;
    }

    /// <summary>
    /// Picks the current location's table for the resource type; any other type returns null.
    /// </summary>
    public LootTableValueDriven GetRessourceLootTable(RessourceTile.RessourceTypes ressourceTypes)
    {
        LootTableValueDriven lootTable = null;
        switch (ressourceTypes)
        {
            case RessourceTile.RessourceTypes.HERBS:
                lootTable = GlobalDatabase.CurrentQuest.QuestLocation.HerbsRessourceTable;
                break;
            case RessourceTile.RessourceTypes.WOOD:
                lootTable = GlobalDatabase.CurrentQuest.QuestLocation.WoodRessourceTable;
                break;
            case RessourceTile.RessourceTypes.ORE:
                lootTable = GlobalDatabase.CurrentQuest.QuestLocation.OreRessourceTable;
                break;
        }

        return lootTable;
    }

    /// <summary>
    /// Base vigor plus five per point of summed living-party endurance, scaled by BLESSING_OF_VIGOR
    /// as a percentage. Example: base 100, endurance sum 12, blessing 20 gives 100 + round(12 × 5 ×
    /// 1.2) = 172. Fewer survivors lower the maximum.
    /// </summary>
    public int GetMaxVigor()
    {
        var baseVigor = GlobalVariableTable.GetInstance().BaseVigor;
        var effect = GetSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.BLESSING_OF_VIGOR);
        var vigorBonus = 1.0f;
        if (effect != null)
        {
            vigorBonus += effect.Magnitude / 100f;
        }

        return baseVigor + Mathf.RoundToInt(GetSumOfAbility(UtilityClass.Attributes.ENDURANCE) * 5 * vigorBonus);
    }

    /// <summary>
    /// One USED_TO_TRAVELLING character halves the rate, rounding up, and the break stops further
    /// halving. Example: base 5 becomes ceil(2.5) = 3, however many characters have the skill.
    /// </summary>
    public int GetVigorConsumptionRate()
    {
        var baseConsumptionRate = GlobalVariableTable.GetInstance().BaseVigorRate;
        var charactersToCheck = GetLivingCharacters();
        foreach (var character in charactersToCheck)
        {
            if (character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.USED_TO_TRAVELLING) != null)
            {
                baseConsumptionRate = Mathf.CeilToInt(baseConsumptionRate * 0.5f);
                break;
            }
        }

        return baseConsumptionRate;
    }

    /// <summary>
    /// With NoCamping set, vigor is not tracked at all. Otherwise vigor is clamped at 0, the bar is
    /// updated and exhaustion is checked, which may open the exhaustion prompt.
    /// </summary>
    public void ReduceVigor(int amount)
    {
        if (!NoCamping)
        {
            GlobalDatabase.CurrentVigor -= amount;
            if (GlobalDatabase.CurrentVigor < 0)
            {
                GlobalDatabase.CurrentVigor = 0;
            }

            VigorBarUI.SetVigor(GlobalDatabase.CurrentVigor, GetMaxVigor());
            CheckExhaustion(false);
        }
    }

    /// <summary>
    /// Clamps at GetMaxVigor but updates neither the bar nor the exhaustion state; callers such as
    /// Camp do that themselves.
    /// </summary>
    public void IncreaseVigor(int amount)
    {
        if (!NoCamping)
        {
            GlobalDatabase.CurrentVigor += amount;
            if (GlobalDatabase.CurrentVigor > GetMaxVigor())
            {
                GlobalDatabase.CurrentVigor = GetMaxVigor();
            }
        }
    }

    /// <summary>
    /// At zero vigor the party becomes EXHAUSTED and a prompt may open. Option 0 goes to camping
    /// and option 1 sets IgnoreExhaustion, which stays set until the next Camp. Any vigor above
    /// zero clears the exhaustion.
    /// </summary>
    public void CheckExhaustion(bool noMessage)
    {
        if (GlobalDatabase.CurrentVigor <= 0)
        {
            VigorBarUI.SetExhaustionActive(true);
            GlobalDatabase.PartyExhaustion = ExhaustionPhases.EXHAUSTED;
            // The prompt is skipped when the player already dismissed it, the caller passed
            // noMessage, another message is open, a world event popup is showing, or enemies are
            // next to the party figure.
            if (!GlobalDatabase.IgnoreExhaustion && !noMessage &&
                GlobalDatabase.CurrentMessageState == MessageStates.NONE &&
                !WorldEventManager.Popup.gameObject.activeSelf && Dungeon.AdventurerFigure.HasNoSurroundingEnemies())
            {
                GlobalDatabase.CurrentMessageState = MessageStates.EXHAUSTION_MESSAGE;
                MessageBox.InitWindow(ExhaustionMessageTitle.GetText(TextManager.CurrentLanguage),
                    ExhaustionMessageDescription.GetText(TextManager.CurrentLanguage),
                    new List<string>()
                    {
                        ExhaustionMessageOption1.GetText(TextManager.CurrentLanguage),
                        ExhaustionMessageOption2.GetText(TextManager.CurrentLanguage)
                    }, this);
            }
        }
        else
        {
            VigorBarUI.SetExhaustionActive(false);
            GlobalDatabase.PartyExhaustion = ExhaustionPhases.NONE;
        }
    }

    public ExhaustionPhases GetCurrentExhaustion()
    {
        return GlobalDatabase.PartyExhaustion;
    }

    /// <summary>
    /// Counts adventurers that are not dead, so ones that fled still count, and compares that with
    /// the number of items with the fixed ID. Example: 3 alive and 2 items gives false.
    /// </summary>
    public bool EnoughSupplies()
    {
        var aliveAdventurers = 0;
        foreach (var character in GlobalDatabase.Adventurers)
        {
            if (!character.IsCharacterDead())
            {
                aliveAdventurers++;
            }
        }

        var amountOfSupply = GlobalDatabase.PartyInventory.GetAmountOfItem("c1d798b7-2a01-40b0-a9e7-b2db30dd8e56");
        if (aliveAdventurers <= amountOfSupply)
        {
            return true;
        }

        return false;
    }

    public int GetSupplyAmount()
    {
        return GlobalDatabase.PartyInventory.GetAmountOfItem("c1d798b7-2a01-40b0-a9e7-b2db30dd8e56");
    }

    public void UpdateDayCounter()
    {
    }

    /// <summary>
    /// Delegates to the current quest and is used for the variables in quest goal texts.
    /// </summary>
    public List<VariableReplacer> GetPossibleVariableReplacers()
    {
        return GlobalDatabase.CurrentQuest.GetPossibleVariableReplacers(this, TextManager);
    }

    /// <summary>
    /// Called when a battle ends. It decides whether the quest has failed, then stores eventToStart
    /// for HandleSwitchPart2Done to run once the return transition has finished.
    /// </summary>
    public void OnEndBattle(QuestBaseEvent eventToStart, BattleManagerV2.BattleOutcomes outcome)
    {
        // Fleeing fails the quest only when the battle had the ALL_OR_NOTHING map effect.
        if (outcome == BattleManagerV2.BattleOutcomes.PARTY_FLED)
        {
            var battleEffect = BattleManager.GetBattleMapEffect(BattleMapEffect.BattleMapEffectTypes.ALL_OR_NOTHING);

            if (battleEffect != null)
            {
                GlobalDatabase.QuestFailed = true;
            }
        }

        // Losing the protected target or running out of time fails the quest regardless of map
        // effects.
        if (outcome == BattleManagerV2.BattleOutcomes.PROTECT_TARGET_DIED ||
            outcome == BattleManagerV2.BattleOutcomes.TIMER_OVER)
        {
            GlobalDatabase.QuestFailed = true;
        }

        EventToStart = eventToStart;
        // Every monster figure on the map is set to SKIP_A_TURN.
        foreach (var dungeonMonster in Dungeon.MonsterFigures)
        {
            dungeonMonster.CurrentEnemyState = MonsterFigure.EnemyStates.SKIP_A_TURN;
        }

        foreach (var character in GetLivingCharacters())
        {
            character.RechargeLimitedSkills(ActiveSkillLimited.LimitedTypes.PER_ENCOUNTER);
        }

        // BattleStarted is cleared here, so StartBattleEncounter accepts new battles again after
        // this point.
        GlobalDatabase.BattleStarted = false;
        // The outcome travels as an int in the info object for BATTLE_OVER listeners.
        EventManager.triggerEvent(Event.EventTypes.BATTLE_OVER, new List<InfoObject>()
        {
            new InfoObject()
            {
                infoObjectInt = (int)outcome
            }
        });
    }

    public void ReduceAmbushChance(int amount)
    {
        // Clamped at zero so later RandomChance rolls never receive a negative chance.
        GlobalDatabase.CurrentAmbushChance -= amount;
        if (GlobalDatabase.CurrentAmbushChance < 0)
        {
            GlobalDatabase.CurrentAmbushChance = 0;
        }
    }

    /// <summary>
    /// Resets all per-quest values on GlobalDatabase and fills vigor to the maximum. The order
    /// matters: TimesCamped is zeroed before ResetAmbushChance, so the starting chance includes
    /// only WATCHFUL_EYES, and NoCamping is read before the vigor bar is set up.
    /// </summary>
    public void StartQuest()
    {
        QuestIsOver = false;
        GlobalDatabase.IgnoreExhaustion = false;
        GlobalDatabase.QuestFailed = false;
        GlobalDatabase.BonusExp = 0;
        GlobalDatabase.TimesCamped = 0;
        // Uses TimesCamped, which was set to zero just above.
        ResetAmbushChance();
        // The NO_CAMPING effect is checked once per quest here and again in ContinueQuest;
        // ReduceVigor, IncreaseVigor and UpdateButtons read the cached flag.
        NoCamping = GetSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.NO_CAMPING) != null;
        GlobalDatabase.AdditionalQuestCharacters = new List<Character>();
        GlobalDatabase.AdditionalAllies = new List<BaseNonPlayableCharacter>();
        GlobalDatabase.TimePassed = 0;
        GlobalDatabase.PartyExhaustion = ExhaustionPhases.NONE;
        // GetMaxVigor reads the quest map effects and the living party, so both must already be in
        // place.
        GlobalDatabase.CurrentVigor = GetMaxVigor();
        if (NoCamping)
        {
            VigorBarUI.OnNoCamping();
        }
        else
        {
            VigorBarUI.SetVigor(GlobalDatabase.CurrentVigor, GetMaxVigor());
        }

        // With animation off, the previous-amount argument is not used.
        UpdateBonusExpText(false, GlobalDatabase.BonusExp);
        LoadQuestMapEffects();
        GlobalDatabase.QuestCompleted = false;
        // One goal UI is instantiated per quest progress entry and appended to QuestGoalUIs, which
        // UpdateQuestGoals iterates.
        foreach (var questProgress in GlobalDatabase.QuestProgresses)
        {
            var questGoalUI = Instantiate(QuestGoalUI, QuestGoalTransform).GetComponent<QuestGoalUI>();
            questGoalUI.SetQuestGoal(questProgress, TextManager, GetPossibleVariableReplacers());
            QuestGoalUIs.Add(questGoalUI);
        }

        EventRunning = false;
        if (GlobalDatabase.AdventurerParty != null)
        {
            PartyIcon.sprite = GlobalDatabase.AdventurerParty.GetEmblem();
            PartyIcon.color = GlobalDatabase.AdventurerParty.GetEmblemColor();
            PartyEmblemBackground.color = GlobalDatabase.AdventurerParty.GetBackgroundColor();
            PartyEmblemBackground.sprite = GlobalDatabase.AdventurerParty.GetEmblemBackground();
        }

        // Portraits are assigned in adventurer order, and the remaining portraits are hidden.
        var usedIndices = 0;
        foreach (var character in GlobalDatabase.Adventurers)
        {
            QuestPortraitUIs[usedIndices].gameObject.SetActive(true);
            QuestPortraitUIs[usedIndices].setCharacter(character, TextManager, this, CampingUI);
            usedIndices++;
        }

        if (usedIndices < QuestPortraitUIs.Count)
        {
            for (var i = usedIndices; i < QuestPortraitUIs.Count; i++)
            {
                QuestPortraitUIs[i].gameObject.SetActive(false);
            }
        }

        UpdateKeys();
        // Releases this manager's own lock, if held, so the map buttons become usable once setup
        // is done.
        RemoveLock(this);
        Dungeon.CheckConditionalQuestMapObjects();
    }

    /// <summary>
    /// Returns the first SIMPLE effect of the given type, or null. Callers use a non-null result as
    /// presence and read its Magnitude.
    /// </summary>
    public QuestMapSimpleEffect GetSimpleQuestMapEffect(SimpleEffectTypes simpleEffectType)
    {
        return GlobalDatabase.CurrentQuestMapEffects.Where(effect =>
                effect.QuestMapEffectType == QuestMapEffect.QuestMapEffectTypes.SIMPLE).Cast<QuestMapSimpleEffect>()
            .ToList().FirstOrDefault(effect => effect.SimpleEffectType == simpleEffectType);
    }

    /// <summary>
    /// Resumes a saved quest. It does the same UI setup as StartQuest but keeps the saved vigor,
    /// bonus experience, ambush chance and camp count.
    /// </summary>
    public void ContinueQuest()
    {
        QuestIsOver = false;
        NoCamping = GetSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.NO_CAMPING) != null;
        if (NoCamping)
        {
            VigorBarUI.OnNoCamping();
        }
        else
        {
            VigorBarUI.SetVigor(GlobalDatabase.CurrentVigor, GetMaxVigor());
        }

        UpdateBonusExpText(false, GlobalDatabase.BonusExp);
        LoadQuestMapEffects();
        foreach (var questProgress in GlobalDatabase.QuestProgresses)
        {
            var questGoalUI = Instantiate(QuestGoalUI, QuestGoalTransform).GetComponent<QuestGoalUI>();
            questGoalUI.SetQuestGoal(questProgress, TextManager, GetPossibleVariableReplacers());
            QuestGoalUIs.Add(questGoalUI);
        }

        EventRunning = false;
        if (GlobalDatabase.AdventurerParty != null)
        {
            PartyIcon.sprite = GlobalDatabase.AdventurerParty.GetEmblem();
            PartyIcon.color = GlobalDatabase.AdventurerParty.GetEmblemColor();
            PartyEmblemBackground.color = GlobalDatabase.AdventurerParty.GetBackgroundColor();
            PartyEmblemBackground.sprite = GlobalDatabase.AdventurerParty.GetEmblemBackground();
        }

        var usedIndices = 0;
        foreach (var character in GlobalDatabase.Adventurers)
        {
            QuestPortraitUIs[usedIndices].gameObject.SetActive(true);
            QuestPortraitUIs[usedIndices].setCharacter(character, TextManager, this, CampingUI);
            usedIndices++;
        }

        if (usedIndices < QuestPortraitUIs.Count)
        {
            for (var i = usedIndices; i < QuestPortraitUIs.Count; i++)
            {
                QuestPortraitUIs[i].gameObject.SetActive(false);
            }
        }

        UpdateKeys();
        // Exhaustion is re-evaluated with noMessage true, so loading at zero vigor restores the
        // exhausted state without opening the prompt.
        CheckExhaustion(true);
        RemoveLock(this);
        Dungeon.CheckConditionalQuestMapObjects();
    }

    public bool IsPartyBeingLead()
    {
        //an adventurer is leading, if the leader is not in the deathlist
        var leadershipCheck = false;
        // Without a party or a designated leader, the party counts as not led.
        if (GlobalDatabase.AdventurerParty != null && GlobalDatabase.AdventurerParty.Leader != null)
        {
            leadershipCheck = !GlobalDatabase.AdventurerParty.Leader.IsCharacterGoneFromQuest();
        }

        return leadershipCheck;
    }

    /// <summary>
    /// Does nothing while IntroNotDone is set. During a battle the result screen is not opened and
    /// only the game is saved; a failure flagged in battle reaches this method again through
    /// HandleSwitchPart2Done.
    /// </summary>
    public void CompleteQuest(bool success)
    {
        if (!IntroNotDone)
        {
            if (!GlobalDatabase.BattleStarted)
            {
                GlobalDatabase.QuestCompleted = success;
                QuestCompletedUI.StartQuestCompletedUI(GlobalDatabase.CurrentQuest, success,
                    GlobalDatabase.CurrentQuest.IsQuestContinuable(), TextManager, GlobalDatabase);
            }

            GlobalSceneManager.SaveGame();
        }
    }

    public void OnPressReturnToCity()
    {
        // The abandon warning appears only while the quest is neither completed nor failed and
        // someone is still alive; otherwise the report opens straight away.
        if (!GlobalDatabase.QuestCompleted && !GlobalDatabase.QuestFailed && GetLivingCharacters().Count > 0)
        {
            WarnAbandonQuest();
        }
        else
        {
            OpenQuestReport();
        }
    }

    public void OnPressMap()
    {
        QuestMapUI.OpenMap();
    }

    public void ReturnToCity()
    {
        // The extra quest characters are cleared before the city scene loads.
        QuestReportUI.SecondPageButton.interactable = false;
        GlobalDatabase.AdditionalQuestCharacters.Clear();
        GlobalSceneManager.LoadNextScene("QuestMapScene", "CityHubScene", false);
    }

    public int GetSightRadius()
    {
        return 5;
    }

    /// <summary>
    /// First step of camping. The lock taken here is held through the camp and released in
    /// HandleSwitchPart2Done when camping ends.
    /// </summary>
    public void OnCampButton()
    {
        AddLock(this);
        GlobalDatabase.CurrentSwitchState = SwitchStates.SWITCH_NORMAL_TO_CAMPFIRE;
        SceneSwitcher.StartSwitchPart1(this, this, QuestMapSceneSwitcher.Switches.BLEND);
    }

    /// <summary>
    /// Applies a rest once camping ends. It may respawn enemies, recharges per-rest skills,
    /// advances TimePassed by 50, clears the ignore-exhaustion flag and refills vigor.
    /// </summary>
    public void Camp()
    {
        if (GlobalDatabase.CurrentQuest.RespawnEnemies())
        {
            RandomMonsterSpawning();
        }

        foreach (var character in GetLivingCharacters())
        {
            character.RechargeLimitedSkills(ActiveSkillLimited.LimitedTypes.PER_REST);
        }

        GlobalDatabase.TimePassed += 50;
        GlobalDatabase.IgnoreExhaustion = false;
        GlobalDatabase.CurrentVigor = GetMaxVigor();
        // TimesCamped grows before ResetAmbushChance at the end, so each camp raises the base
        // ambush chance for the next one.
        GlobalDatabase.TimesCamped += 1;
        VigorBarUI.SetVigor(GlobalDatabase.CurrentVigor, GetMaxVigor());
        CheckExhaustion(false);
        UpdateDayCounter();
        PlayRandomCommentary(Personality.SpeechSitutations.AFTER_CAMPING);
        ResetAmbushChance();
    }

    /// <summary>
    /// Replaces the current chance instead of adding to it. Example: 2 camps × ExtraAmbushPerCamp 5
    /// + WATCHFUL_EYES magnitude 10 gives 20.
    /// </summary>
    private void ResetAmbushChance()
    {
        var additionalChance = GlobalDatabase.TimesCamped * GlobalVariableTable.GetInstance().ExtraAmbushPerCamp;
        var watchfulEffect =
            GetSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.WATCHFUL_EYES);
        if (watchfulEffect != null)
        {
            additionalChance += watchfulEffect.Magnitude;
        }

        GlobalDatabase.CurrentAmbushChance = additionalChance;
    }

    /// <summary>
    /// Adds 1 to a cap of wandering monsters at random rooms. The cap is the quest length's
    /// exclusive maximum starting count minus (existing figures + 1), and it is never below 1.
    /// Example: MaxExclValue 8 with 4 figures gives a cap of 3, so 1 to 3 are spawned.
    /// </summary>
    public void RandomMonsterSpawning()
    {
        var variableTable = GlobalVariableTable.GetInstance();
        var maxAmountOfEnemiesOnMap = 0;
        switch (GlobalDatabase.CurrentQuest.QuestLength)
        {
            case BaseQuest.QuestLengths.LONG:
                maxAmountOfEnemiesOnMap = variableTable.BigMapEnemyStartingAmount.MaxExclValue -
                                          (Dungeon.MonsterFigures.Count + 1);
                break;
            case BaseQuest.QuestLengths.MEDIUM:
                maxAmountOfEnemiesOnMap = variableTable.MediumMapEnemyStartingAmount.MaxExclValue -
                                          (Dungeon.MonsterFigures.Count + 1);
                break;
            case BaseQuest.QuestLengths.SHORT:
                maxAmountOfEnemiesOnMap = variableTable.SmallMapEnemyStartingAmount.MaxExclValue -
                                          (Dungeon.MonsterFigures.Count + 1);
                break;
        }

        // A quest length matching no case leaves the cap at 0, which is raised to 1 here.
        if (maxAmountOfEnemiesOnMap < 1)
        {
            maxAmountOfEnemiesOnMap = 1;
        }

        // Random.Range with int arguments excludes its maximum, so the +1 makes the cap itself
        // possible.
        var amountOfMonsterFigures = UnityEngine.Random.Range(1, maxAmountOfEnemiesOnMap + 1);
        for (var i = 0; i < amountOfMonsterFigures; i++)
        {
            //Find a random room
            var currentRoom = Dungeon.AllRooms.FirstOrDefault(room =>
                room.AllTiles.Contains(Dungeon.AdventurerFigure.CurrentTile));
            var possibleRooms = new List<RoomV2>();
            possibleRooms.AddRange(Dungeon.AllRooms);
            possibleRooms.Remove(currentRoom);
            var newPosition = UnityEngine.Random.Range(0, possibleRooms.Count);
            // Each encounter is rolled with the same point budget and level modifier rules as
            // other random encounters.
            Dungeon.MonsterFigures.Add(possibleRooms[newPosition].SpawnEnemy(Dungeon.MonsterFigurePrefab,
                GlobalDatabase.CurrentQuest.QuestLocation.GetRandomEnemyEncounter(
                    GlobalDatabase.CurrentQuest.EnemyRank, GlobalDatabase.CurrentQuest.Difficulty,
                    GetEnemyEncounterPoints(), GetEnemyLevelModifier()), Dungeon, this,
                variableTable.QuestmapEnemyStandardWanderingRadius,
                variableTable.QuestmapEnemyStandardDetectionRadius, variableTable.QuestmapEnemyStandardSpeed));
        }
    }

    private void UpdatePortraitsUI()
    {
        foreach (var questPortrait in QuestPortraitUIs)
        {
            questPortrait.refreshUI();
        }
    }

    /// <summary>
    /// Refreshes the key counters and every portrait.
    /// </summary>
    public void UpdateUI()
    {
        UpdateKeys();
        UpdatePortraitsUI();
    }

    /// <summary>
    /// Reads each chest-key count from the party inventory using the key IDs in the variable table.
    /// </summary>
    public void UpdateKeys()
    {
        var variableTable = GlobalVariableTable.GetInstance();
        var inventory = GetPartyInventory();
        UncommonKeysText.text = inventory.GetAmountOfItem(variableTable.ChestKeyUncommon.ID).ToString();
        RareKeysText.text = inventory.GetAmountOfItem(variableTable.ChestKeyRare.ID).ToString();
        EpicKeysText.text = inventory.GetAmountOfItem(variableTable.ChestKeyEpic.ID).ToString();
        LegendaryKeysText.text = inventory.GetAmountOfItem(variableTable.ChestKeyLegendary.ID).ToString();
    }

    /// <summary>
    /// Ends the quest locally. QuestIsOver makes StartBattleEncounter ignore further battle starts,
    /// and the fanfare follows GlobalDatabase.QuestCompleted.
    /// </summary>
    public void OpenQuestReport()
    {
        QuestIsOver = true;
        if (GlobalDatabase.QuestCompleted)
        {
            GlobalSoundManager.PlayWinFanfare();
        }
        else
        {
            GlobalSoundManager.PlayLostFanfare();
        }

        UpdateStatistics(GlobalDatabase.QuestCompleted);
        if (QuestCompletedUI.gameObject.activeSelf)
        {
            QuestCompletedUI.gameObject.SetActive(false);
        }

        // With no survivor, the party inventory is emptied and the game goes straight back to the
        // city, skipping the report.
        if (GetLivingCharacters().Count > 0)
        {
            QuestReportUI.StartReport(GlobalDatabase.Adventurers, GlobalDatabase.PartyInventory.Items,
                GlobalDatabase.CurrentQuest, GlobalDatabase.QuestCompleted, this);
        }
        else
        {
            GlobalDatabase.PartyInventory.Items.Clear();
            ReturnToCity();
        }
    }

    /// <summary>
    /// Adds a success or failure to every living adventurer and to the party record, then sends the
    /// credited adventurers to achievement listeners.
    /// </summary>
    public void UpdateStatistics(bool success)
    {
        //Character statistcs
        var infoObjectList = new List<InfoObject>();
        foreach (var adventurer in GetLivingCharacters())
        {
            if (success)
            {
                adventurer.QuestSucceded++;
            }
            else
            {
                adventurer.QuestFailed++;
            }

            InfoObject infoObject = new InfoObject()
            {
                infoObject = adventurer,
                InfoType = InfoObject.InfoTypes.CHARACTER1
            };
            infoObjectList.Add(infoObject);
        }

        //Party statistics
        if (GlobalDatabase.AdventurerParty != null)
        {
            // The party tally reads GlobalDatabase.QuestCompleted rather than the success
            // argument; OpenQuestReport passes that same value.
            if (GlobalDatabase.QuestCompleted)
            {
                GlobalDatabase.AdventurerParty.QuestsCleared++;
            }
            else
            {
                GlobalDatabase.AdventurerParty.QuestsFailed++;
            }
        }

        EventManager.triggerEvent(Event.EventTypes.UPDATE_ACHIEVEMENTS, infoObjectList);
    }

    /// <summary>
    /// Ignored while a battle is already running or after the quest report has opened. Otherwise it
    /// schedules a plain map-to-battle switch.
    /// </summary>
    public void StartBattleEncounter(MonsterFigure monsterFigure, List<BaseNonPlayableCharacter> allies,
        EnemyEncounter enemyEncounter, BattleManagerV2.BattleStarts battleStart, List<ItemStack> additionalRewards,
        QuestBaseEvent winEvent = null, QuestBaseEvent fleeEvent = null)
    {
        if (!GlobalDatabase.BattleStarted && !QuestIsOver)
        {
            SetUpBattleManager(monsterFigure, allies, enemyEncounter, battleStart, additionalRewards,
                SwitchStates.SWITCH_TO_BATTLESCENE, winEvent, fleeEvent);
        }
    }

    /// <summary>
    /// Shared by map encounters and the camp ambush; the switch state tells the callbacks which
    /// path to follow afterward.
    /// </summary>
    public void SetUpBattleManager(MonsterFigure monsterFigure, List<BaseNonPlayableCharacter> allies,
        EnemyEncounter enemyEncounter, BattleManagerV2.BattleStarts battleStart, List<ItemStack> additionalRewards,
        SwitchStates switchState, QuestBaseEvent winEvent, QuestBaseEvent fleeEvent)
    {
        // Setting BattleStarted first makes any further StartBattleEncounter calls no-ops until
        // OnEndBattle clears it.
        GlobalDatabase.BattleStarted = true;
        AddLock(this);
        GlobalDatabase.CurrentSwitchState = switchState;
        var battleInformation = new NextBattleInformations()
        {
            Allies = allies,
            MonsterFigure = monsterFigure,
            AdditionalRewards = additionalRewards,
            BattleStart = battleStart,
            EnemyEncounter = enemyEncounter,
            WinEvent = winEvent,
            FleeEvent = fleeEvent
        };
        NextBattleInformation = battleInformation;
        // SwitchToBattleScene runs from HandleSwitchPart1Done and reads the NextBattleInformation
        // stored just above.
        SceneSwitcher.StartSwitchPart1(this, BattleManager, QuestMapSceneSwitcher.Switches.CIRCLE);
    }

    public void UpdateQuestGoals()
    {
        foreach (var questGoalUI in QuestGoalUIs)
        {
            questGoalUI.UpdateUI(GetPossibleVariableReplacers());
        }
    }

    private NextBattleInformations NextBattleInformation;

    /// <summary>
    /// Receives the events registered in Init.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        switch (eventType)
        {
            // Equipping removes one of the item from the party inventory; unequipping adds the
            // stack object itself back.
            case Event.EventTypes.EQUIP_ITEM:
                //Remove Item
                foreach (var infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.ITEM)
                    {
                        var itemStack = (ItemStack)infoObject.infoObject;
                        GlobalDatabase.PartyInventory.removeItem(itemStack, 1);
                    }
                }

                EventManager.UpdateUI();
                break;
            case Event.EventTypes.DEATH:
                // The last BATTLECHARACTER_USER info object wins if there are several.
                BattleCharacter battleCharacter = null;
                //Find the user
                foreach (var infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.BATTLECHARACTER_USER)
                    {
                        battleCharacter = infoObject.infoObject as BattleCharacter;
                    }
                }

                // Only heroes whose character is actually dead are queued; StartCampDialogues
                // reads DeathsToProcess and clears it.
                if (battleCharacter.IsCharacterHero())
                {
                    Character character = battleCharacter.GetBaseCharacter() as Character;
                    if (character.IsCharacterDead())
                    {
                        GlobalDatabase.DeathsToProcess.Add(character);
                    }
                }

                break;
            case Event.EventTypes.UNEQUIP_ITEM:
                //Add item
                foreach (var infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.ITEM)
                    {
                        var itemStack = (ItemStack)infoObject.infoObject;
                        GlobalDatabase.PartyInventory.Items.Add(itemStack);
                    }
                }

                EventManager.UpdateUI();
                break;
            case Event.EventTypes.SHOW_QUESTOVERVIEW:
                OpenQuestOverview();
                break;
            case Event.EventTypes.UPDATE_KEYBINDINGS:
                UpdateInteractKey();
                break;
            // Toggling permadeath changes whether NonLethalUI should be shown, so the effect slots
            // are reloaded.
            case Event.EventTypes.PERMADEATH_TOGGLE:
                LoadQuestMapEffects();
                break;
            case Event.EventTypes.UPDATE_LANGUAGE:
                CampingUI.UpdateText();
                UpdateQuestGoals();
                // The quest overview text is refreshed only when it is visible in the hierarchy.
                if (QuestCompletedUI.QuestOverviewUI.gameObject.activeInHierarchy)
                {
                    QuestCompletedUI.QuestOverviewUI.UpdateText();
                }
                WorldEventManager.Popup.UpdateText();
                break;
        }
    }

    /// <summary>
    /// Builds a new list on every call, with the core adventurers not gone from the quest, in
    /// GlobalDatabase order. Additional quest characters are excluded; GetBattleCharacters adds
    /// them.
    /// </summary>
    public List<Character> GetLivingCharacters()
    {
        var aliveList = new List<Character>();
        foreach (var character in GlobalDatabase.Adventurers)
        {
            if (!character.IsCharacterGoneFromQuest())
            {
                aliveList.Add(character);
            }
        }

        return aliveList;
    }

    public void OpenInventory()
    {
        AdventurerOverviewUIQuestMap.InitWindow(1);
    }

    public void OpenFormation()
    {
        AdventurerOverviewUIQuestMap.InitWindow(3);
    }

    public void OpenCharacter()
    {
        AdventurerOverviewUIQuestMap.InitWindow(0);
    }

    public Inventory GetPartyInventory()
    {
        return GlobalDatabase.PartyInventory;
    }

    /// <summary>
    /// Reply from a multi-option message box. The message state is reset afterward whichever option
    /// was chosen, including cancel.
    /// </summary>
    public void HandleOption(int index)
    {
        switch (GlobalDatabase.CurrentMessageState)
        {
            case MessageStates.EXHAUSTION_MESSAGE:
                switch (index)
                {
                    case 0:
                        // Choosing to camp starts the camping transition, which later refills
                        // vigor.
                        OnCampButton();
                        break;
                    case 1:
                        // Suppresses further exhaustion prompts until Camp clears the flag.
                        GlobalDatabase.IgnoreExhaustion = true;
                        PlayRandomCommentary(Personality.SpeechSitutations.LOW_VIGOR);
                        break;
                }

                break;
            case MessageStates.ABANDON_QUEST_WARNING_MESSAGE:
                if (index == 0)
                {
                    OpenQuestReport();
                }

                break;
        }

        GlobalDatabase.CurrentMessageState = MessageStates.NONE;
    }

    /// <summary>
    /// Prefers the designated leader while still on the quest, otherwise the first living
    /// adventurer in list order; returns null when nobody is left.
    /// </summary>
    public Character GetLeader()
    {
        Character leader = null;
        if (GlobalDatabase.AdventurerParty != null && GlobalDatabase.AdventurerParty.Leader != null &&
            !GlobalDatabase.AdventurerParty.Leader.IsCharacterGoneFromQuest())
        {
            leader = GlobalDatabase.AdventurerParty.Leader;
        }

        if (leader == null)
        {
            var aliveCharacters = GetLivingCharacters();
            if (aliveCharacters.Count > 0)
            {
                leader = aliveCharacters[0];
            }
        }

        return leader;
    }

    public MessageStates GetCurrentMessageState()
    {
        return GlobalDatabase.CurrentMessageState;
    }

    /// <summary>
    /// Reply from a single-confirm message box, for the item preview and the camp ambush.
    /// </summary>
    public void HandleConfirm()
    {
        switch (GlobalDatabase.CurrentMessageState)
        {
            case MessageStates.ITEM_MESSAGE:
                RemoveLock(this);
                AddItemsFinal();
                break;
            case MessageStates.AMBUSH_MESSAGE:
                // The ambush battle uses CAMPING_TO_BATTLE, so HandleSwitchPart2Done can finish
                // the camp afterward.
                SetUpBattleManager(NextBattleInformation.MonsterFigure, NextBattleInformation.Allies,
                    NextBattleInformation.EnemyEncounter, NextBattleInformation.BattleStart,
                    NextBattleInformation.AdditionalRewards, SwitchStates.SWITCH_CAMPING_TO_BATTLE,
                    NextBattleInformation.WinEvent, NextBattleInformation.FleeEvent);
                break;
        }

        GlobalDatabase.CurrentMessageState = MessageStates.NONE;
    }

    public void AddItemsFinal()
    {
        // AddItems either stores the items or hands a separate list to the loot window, so
        // clearing the queue afterward is done either way.
        AddItems(GlobalDatabase.ItemsToAdd);
        GlobalDatabase.ItemsToAdd.Clear();
    }

    /// <summary>
    /// Only the portrait showing this character can speak. If it has no line for the situation,
    /// nothing is said.
    /// </summary>
    public void CharacterGivesCommentary(Personality.SpeechSitutations speechSitutation,
        List<VariableReplacer> variableReplacers, Character character)
    {
        foreach (var questPortraitUI in QuestPortraitUIs)
        {
            if (questPortraitUI.Character == character)
            {
                var speechLine = questPortraitUI.Character.GetARandomLine(speechSitutation, TextManager, variableReplacers);
                if (!string.IsNullOrEmpty(speechLine))
                {
                    questPortraitUI.SpeakLine(speechLine);
                    return;
                }
            }
        }
    }

    public void PlayRandomCommentary(Personality.SpeechSitutations speechSitutation,
        List<VariableReplacer> variableReplacers = null)
    {
        // A single roll decides whether anyone speaks at all. Nothing is said while this manager's
        // object is inactive.
        if (UtilityClass.RandomChance(GlobalVariableTable.GetInstance().CommentaryChance) && gameObject.activeInHierarchy)
        {
            var randomSequence = new List<QuestPortraitUI>();
            randomSequence.AddRange(QuestPortraitUIs);
            // Shuffling a copy picks a random speaker without reordering QuestPortraitUIs; the
            // first eligible portrait with a non-empty line speaks.
            UtilityClass.Shuffle(ref randomSequence);
            foreach (var questPortrait in randomSequence)
            {
                if (questPortrait.Character != null && !questPortrait.Character.IsCharacterGoneFromQuest() &&
                    questPortrait.gameObject.activeInHierarchy)
                {
                    {
                        var speechLine = questPortrait.Character.GetARandomLine(speechSitutation, TextManager, variableReplacers);
                        if (!string.IsNullOrEmpty(speechLine))
                        {
                            questPortrait.SpeakLine(speechLine);
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Registers an extra quest character and gives it the first formation slot, scanning rows 0 to
    /// 4 and columns 0 to 1, not used by a living core adventurer. Other additional characters are
    /// not checked. When all ten slots are taken, its position is left unchanged.
    /// </summary>
    public void AddQuestCharacter(Character character)
    {
        GlobalDatabase.AdditionalQuestCharacters.Add(character);
        //Add to List of allCharacters, if not already there
        if (!GlobalDatabase.AllCharacters.Contains(character))
        {
            GlobalDatabase.AllCharacters.Add(character);
        }

        for (var row = 0; row < 5; row++)
        {
            for (var column = 0; column < 2; column++)
            {
                if (GetLivingCharacters().FirstOrDefault(adv => adv.Position.x == row && adv.Position.y == column) ==
                    null)
                {
                    character.Position = new Vector2Int(row, column);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Plays the scout sound, hides the inspect hint and shows the figure's enemy list in a message
    /// box.
    /// </summary>
    public void ScoutMonsterFigure(MonsterFigure monsterFigure)
    {
        GlobalSoundManager.PlayEffectSound(ScoutSound, false);
        InspectHint.SetActive(false);
        MessageBox.InitWindow(
            UtilityClass.GetLocalizedStringTextWithVariables(ScoutMonsterTitleGameTextKey, ScoutMonsterTitleGameText),
            UtilityClass.GetLocalizedStringTextWithVariables(ScoutMonsterDescriptionGameTextKey, ScoutMonsterDescriptionGameText),
            null, this,
            monsterFigure.EnemyEncounter.GetEnemies());
    }

    public void CloseAdditionalActions()
    {
        AdditionalActionsWindow.SetActive(false);
    }

    /// <summary>
    /// Called to resolve characters at zero or fewer hitpoints. Each one first gets a bravery-based
    /// survival roll that heals a share of max HP. If that fails, the character dies when
    /// permadeath is on and the NON_LETHAL map effect is absent. Otherwise the character
    /// flees. The quest fails once nobody is left.
    /// </summary>
    public void CheckCharacterStates()
    {
        // Iterates a snapshot from GetLivingCharacters, so a character that flees or dies during
        // the loop does not disturb the iteration.
        var variableTable = GlobalVariableTable.GetInstance();
        foreach (var character in GetLivingCharacters())
        {
            if (character.getCurrentHitpoints() <= 0)
            {
                if (UtilityClass.RandomChance(UtilityClass.GetSurvivalBraveryCheck(character, IsPartyBeingLead())))
                {
                    // Restores a fixed share of maximum HP. Example: 40 max HP with
                    // DeathBlowRestoreHealthAmount 0.25 heals round(10) = 10.
                    character.HealCharacter(
                        Mathf.RoundToInt(character.GetBattleStat(UtilityClass.BattleStats.HITPOINTS) *
                                         variableTable.DeathBlowRestoreHealthAmount),
                        character.GetBattleStat(UtilityClass.BattleStats.HITPOINTS));
                    GetQuestPortraitUI(character).PlayHealingEffect();
                }
                else if (!GlobalDatabase.CurrentDifficultySetting.NoPermaDeath && !HasQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.NON_LETHAL))
                {
                    //sets state to dead
                    character.SetCharacterState(Character.CharacterStates.DEAD);
                    // Death details are filled in only when nothing has set a death source yet, so
                    // a known killer is kept.
                    if (string.IsNullOrEmpty(character.DeathInformation.Source))
                    {
                        character.DeathInformation.DeathType = Character.DeathInformations.DeathTypes.KILLED_BY_UNKNOWN;
                        character.DeathInformation.DeathDay = GlobalDatabase.CurrentDay;
                    }
                }
                else
                {
                    character.OnFled();
                }
            }
        }

        // The UI refresh happens before the wipe check, so portraits show the final states before
        // the quest is ended.
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI);

        if (GetLivingCharacters().Count == 0)
        {
            CompleteQuest(false);
        }
    }

    /// <summary>
    /// Sums an attribute over living characters only. Example: endurance 4, 5 and 3 give 12, which
    /// GetMaxVigor uses.
    /// </summary>
    public int GetSumOfAbility(UtilityClass.Attributes attribute)
    {
        var sum = 0;
        foreach (var character in GetLivingCharacters())
            sum += character.GetAttribute(attribute);
        return sum;
    }

    /// <summary>
    /// Releases the lock held during the world event and re-checks which tiles the party figure can
    /// interact with.
    /// </summary>
    public void OnCloseWorldEvent(QuestBaseEvent worldEvent)
    {
        RemoveLock(this);
        Dungeon.AdventurerFigure.CheckInteractableTiles();
    }

    /// <summary>
    /// Total camping action points contributed by all living characters.
    /// </summary>
    public int GetCampingPoints()
    {
        var points = 0;
        foreach (var adventurer in GetLivingCharacters())
        {
            points += adventurer.GetCampingActionPointAmount();
        }

        return points;
    }

    /// <summary>
    /// Called when the first half of a transition ends, with origin true when this manager started
    /// it. Each branch swaps what is shown and then starts part two; the battle branches do so
    /// inside SwitchToBattleScene.
    /// </summary>
    public void HandleSwitchPart1Done(bool origin)
    {
        if (origin)
        {
            switch (GlobalDatabase.CurrentSwitchState)
            {
                case SwitchStates.SWITCH_TO_BATTLESCENE:
                    SwitchToBattleScene();
                    break;
                case SwitchStates.SWITCH_CAMPFIRE_TO_CAMPING:
                    Dungeon.AdventurerFigure.PlayCampingAnimationState();
                    SceneSwitcher.StartSwitchPart2();
                    break;
                case SwitchStates.SWITCH_NORMAL_TO_CAMPFIRE:
                    CampButtonNewButtonGlow.SetActive(false);
                    // Prompts visible on nearby tiles are added to CampingIrrelevantUIs for the
                    // camp, so they are hidden with the rest of the map UI.
                    foreach (var tile in Dungeon.AdventurerFigure.CurrentInteractableTiles)
                    {
                        if (tile.ButtonPrompt.gameObject.activeSelf)
                        {
                            CampingIrrelevantUIs.Add(tile.ButtonPrompt.gameObject);
                        }
                    }

                    foreach (var uiElement in CampingIrrelevantUIs)
                    {
                        uiElement.SetActive(false);
                    }

                    Dungeon.AdventurerFigure.PlayCampFireAnimationState();
                    SceneSwitcher.StartSwitchPart2();
                    break;
                case SwitchStates.SWITCH_CAMPFIRE_TO_NORMAL:
                    // The hidden UI is shown again, then the tile prompts that are still active
                    // are removed from the list so it returns to its fixed members.
                    foreach (var uiElement in CampingIrrelevantUIs)
                    {
                        uiElement.SetActive(true);
                    }

                    foreach (var tile in Dungeon.AdventurerFigure.CurrentInteractableTiles)
                    {
                        if (tile.ButtonPrompt.gameObject.activeSelf)
                        {
                            CampingIrrelevantUIs.Remove(tile.ButtonPrompt.gameObject);
                        }
                    }

                    Dungeon.AdventurerFigure.ResetAnimationState();
                    SceneSwitcher.StartSwitchPart2();
                    break;
                case SwitchStates.SWITCH_CAMPING_TO_NORMAL:
                    foreach (var uiElement in CampingIrrelevantUIs)
                    {
                        uiElement.SetActive(true);
                    }

                    foreach (var tile in Dungeon.AdventurerFigure.CurrentInteractableTiles)
                    {
                        if (tile.ButtonPrompt.gameObject.activeSelf)
                        {
                            CampingIrrelevantUIs.Remove(tile.ButtonPrompt.gameObject);
                        }
                    }

                    Dungeon.AdventurerFigure.ResetAnimationState();
                    SceneSwitcher.StartSwitchPart2();
                    break;
                case SwitchStates.SWITCH_CAMPING_TO_BATTLE:
                    SwitchToBattleScene();
                    break;
            }
        }
    }

    /// <summary>
    /// Does not schedule a button refresh; the buttons update at the next AddLock or RemoveLock.
    /// </summary>
    public void ClearLocks()
    {
        Locks.Clear();
    }

    public bool HasQuestMapEffect(string id)
    {
        // Matches any map effect by ID, of any effect type.
        return GlobalDatabase.CurrentQuestMapEffects.FirstOrDefault(effect => effect.ID == id) != null;
    }

    /// <summary>
    /// Presence check by simple effect type; the cast runs only after the SIMPLE check passes.
    /// </summary>
    public bool HasQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes simpleEffectTypes)
    {
        foreach (var effect in GlobalDatabase.CurrentQuestMapEffects)
        {
            if (effect.QuestMapEffectType == QuestMapEffect.QuestMapEffectTypes.SIMPLE && (effect as QuestMapSimpleEffect).SimpleEffectType == simpleEffectTypes)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each living character rolls its own morale loss from the range. A low-morale line is chosen
    /// only when the character newly enters MAYOR_BREAK.
    /// </summary>
    public void ReduceMorale(UtilityClass.RandomRange randomRange)
    {
        foreach (var character in GetLivingCharacters())
        {
            var previousMoraleState = character.GetCurrentMoraleState();
            character.ReduceMorale(Random.Range(randomRange.MinValue, randomRange.MaxExclValue));
            var portraitUI = GetQuestPortraitUI(character);
            var speechLine = "";
            if (previousMoraleState != Character.MoraleStates.MAYOR_BREAK &&
                character.GetCurrentMoraleState() == Character.MoraleStates.MAYOR_BREAK)
            {
                speechLine = character.GetARandomLine(Personality.SpeechSitutations.LOW_MORALE_QUESTMAP, TextManager);
            }

            // A character at zero morale that is not yet shaken gets a shaken status effect with
            // ENCOUNTER duration. The effect is a fresh Instantiate copy, so the shared asset in
            // the variable table is never modified.
            if (character.GetCurrentMorale() == 0 && !character.IsShaken())
            {
                var shakenEffect =
                    Instantiate(GlobalVariableTable.GetInstance().ShakenStatusEffect);
                var questMapStatusEffect = new QuestMapStatusEffect(QuestMapStatusEffect.DurationTypes.ENCOUNTER, -1,
                    shakenEffect.Sprite, new List<StatusEffect>() { shakenEffect });
                character.AddQuestMapStatusEffect(questMapStatusEffect);
                if (portraitUI != null)
                {
                    portraitUI.PlayGenericIconEffect(shakenEffect.Sprite.GetSprite());
                }
            }

            if (speechLine != "" && portraitUI != null)
            {
                portraitUI.SpeakLine(speechLine);
            }
        }

        GlobalSoundManager.PlayMoraleLossSound();
        Dungeon.AdventurerFigure.OnMoraleLoss();
        UpdateUI();
    }

    /// <summary>
    /// The bar fill is the bonus divided by MaxEncounterBonusEpx. Example: 30 of 60 fills half.
    /// With animation on, text and fill tween from previousAmount over one second and end exactly
    /// on the stored value.
    /// </summary>
    public void UpdateBonusExpText(bool animation, int previousAmount)
    {
        if (animation)
        {
            LeanTween.value(gameObject, previousAmount, GlobalDatabase.BonusExp, 1.0f)
                .setOnUpdate((float value) =>
                {
                    BonusExp.text = Mathf.RoundToInt(value).ToString() + "%";
                    BonusExpBar.fillAmount = value / GlobalVariableTable.GetInstance().MaxEncounterBonusEpx;
                })
                .setOnComplete(() =>
                {
                    BonusExp.text = GlobalDatabase.BonusExp.ToString() + "%";
                    BonusExpBar.fillAmount = (float)GlobalDatabase.BonusExp /
                                             (float)GlobalVariableTable.GetInstance().MaxEncounterBonusEpx;
                });
        }
        else
        {
            BonusExp.text = GlobalDatabase.BonusExp.ToString() + "%";
            BonusExpBar.fillAmount = (float)GlobalDatabase.BonusExp /
                                     (float)GlobalVariableTable.GetInstance().MaxEncounterBonusEpx;
        }
    }

    /// <summary>
    /// Adds the per-encounter bonus while below the cap. The check is made before the addition, so
    /// 45 with a step of 10 and a cap of 50 ends at 55.
    /// </summary>
    public void AddBonusExp(MonsterFigure monsterFigure)
    {
        var previousAmount = GlobalDatabase.BonusExp;
        if (GlobalDatabase.BonusExp < GlobalVariableTable.GetInstance().MaxEncounterBonusEpx)
        {
            GlobalDatabase.BonusExp += GlobalVariableTable.GetInstance().BonusExpPerEncounter;
        }

        if (monsterFigure.BonusExpParticleEffect != null)
        {
            RemoveLock(monsterFigure);
            monsterFigure.BonusExpParticleEffect.sortingLayerID = SortingLayer.NameToID("UI");
            // The particle moves toward the bonus bar over 0.7 seconds. The UI point is recomputed
            // every frame so it still follows the bar if the camera moves.
            LeanTween.value(monsterFigure.BonusExpParticleEffect.gameObject, 0.0f, 1f, 0.7f)
                .setOnUpdate((float value) =>
                {
                    //update position
                    var position = BonusExpRectransform.TransformPoint(Vector3.zero);
                    var worldPosition = Camera.main.ScreenToWorldPoint(position);

                    BonusExpEffect.transform.position = worldPosition;
                    monsterFigure.BonusExpParticleEffect.transform.position =
                        Vector3.Lerp(monsterFigure.BonusExpParticleEffect.transform.position,
                            worldPosition, value);
                })
                .setEaseInQuint()
                .setOnComplete(() =>
                {
                    AddBonusExpLogic(monsterFigure, previousAmount);
                    // After the bonus is applied, the effect keeps following the bar for one more
                    // second.
                    LeanTween.value(0.0f, 1, 1f).setOnUpdate((float value) =>
                    {
                        //update position
                        var position = BonusExpRectransform.TransformPoint(Vector3.zero);
                        var worldPosition = Camera.main.ScreenToWorldPoint(position);
                        //move the effect (after) to the top bar
                        BonusExpEffect.transform.position = worldPosition;
                        monsterFigure.BonusExpParticleEffect.transform.position =
                            worldPosition;
                    });
                });
        }
        else
        {
            //No particle effect!
            RemoveLock(monsterFigure);
            // Without a particle effect, the figure is hidden at once and no bonus animation
            // plays.
            monsterFigure.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Plays the effect, animates the text from the old value and releases the figure's lock again;
    /// removing an absent lock has no effect.
    /// </summary>
    private void AddBonusExpLogic(MonsterFigure monsterFigure, int previousAmount)
    {
        BonusExpEffect.Play();
        UpdateBonusExpText(true, previousAmount);
        LeanTween.scale(BonusExp.gameObject, Vector3.one * 1.2f, 0.3f).setEasePunch();
        GlobalSoundManager.PlayMoraleGainSound();
        RemoveLock(monsterFigure);
        monsterFigure.MarkForDisable();
    }

    /// <summary>
    /// Returns null when no portrait shows the character, which ReduceMorale checks for.
    /// </summary>
    private QuestPortraitUI GetQuestPortraitUI(Character character)
    {
        foreach (var questPortrait in QuestPortraitUIs)
        {
            if (questPortrait.Character == character)
            {
                return questPortrait;
            }
        }

        return null;
    }

    /// <summary>
    /// Swaps the map for the battle scene and chooses the map size. Survival starts get the
    /// survival map. Otherwise enemy count decides: up to 8 gives SMALL, 9 to 20 gives MEDIUM,
    /// above 20 gives BIG.
    /// </summary>
    public void SwitchToBattleScene()
    {
        QuestMapscene.SetActive(false);
        BattleScene.SetActive(true);
        CameraBehaviour.SetBattleCamera();
        var size = BattleMap.GenericMapSizes.SMALL;
        if (NextBattleInformation.BattleStart == BattleManagerV2.BattleStarts.SURVIVAL)
        {
            size = BattleMap.GenericMapSizes.SURVIVAL_MAP;
        }
        else if (NextBattleInformation.EnemyEncounter.Enemies.Count is > 8 and <= 20)
        {
            size = BattleMap.GenericMapSizes.MEDIUM;
        }
        else if (NextBattleInformation.EnemyEncounter.Enemies.Count > 20)
        {
            size = BattleMap.GenericMapSizes.BIG;
        }

        // The fighting side includes additional quest characters through GetBattleCharacters, and
        // the stored exhaustion phase is passed along.
        BattleManager.SetUpMap(NextBattleInformation.MonsterFigure, NextBattleInformation.Allies, GetBattleCharacters(), NextBattleInformation.EnemyEncounter,
            GlobalDatabase.CurrentQuest.QuestLocation, GlobalDatabase.PartyExhaustion, size,
            NextBattleInformation.BattleStart, GetPartyInventory(), NextBattleInformation.AdditionalRewards, NextBattleInformation.WinEvent, NextBattleInformation.FleeEvent);
        SceneSwitcher.StartSwitchPart2();
    }

    /// <summary>
    /// Living core adventurers first, then the additional quest characters still on the quest.
    /// </summary>
    public List<Character> GetBattleCharacters()
    {
        var battleCharacters = new List<Character>();
        battleCharacters.AddRange(GetLivingCharacters());
        foreach (var additional in GlobalDatabase.AdditionalQuestCharacters)
        {
            if (!additional.IsCharacterGoneFromQuest())
            {
                battleCharacters.Add(additional);
            }
        }

        return battleCharacters;
    }

    /// <summary>
    /// Moves from the campfire screen into the camping animation; HandleSwitchPart2Done then starts
    /// the camp dialogues.
    /// </summary>
    public void StartCampingAnimation()
    {
        GlobalDatabase.CurrentSwitchState = SwitchStates.SWITCH_CAMPFIRE_TO_CAMPING;
        SceneSwitcher.StartSwitchPart1(this, this, QuestMapSceneSwitcher.Switches.BLEND);
    }

    /// <summary>
    /// Cancels the campfire and returns to the normal map without a rest.
    /// </summary>
    public void BreakCamping()
    {
        GlobalDatabase.CurrentSwitchState = SwitchStates.SWITCH_CAMPFIRE_TO_NORMAL;
        SceneSwitcher.StartSwitchPart1(this, this, QuestMapSceneSwitcher.Switches.BLEND);
    }

    /// <summary>
    /// Waits one second, then picks one camp dialogue from the shuffled list: the first off
    /// cooldown that yields lines. While deaths are pending, the scan continues to prefer a
    /// dialogue about the dead person. If none is found, the last one that yielded lines is kept.
    /// </summary>
    public IEnumerator StartCampDialogues()
    {
        CampDialogueControllerInputWindow.StartControllerInput();
        yield return new WaitForSeconds(1.0f);
        UtilityClass.Shuffle(ref GlobalDatabase.AvailableCampDialogues);
        CurrentCampDialogue.Clear();
        CampDialogueCounter = 0;
        CampDialogue workingCampDialogue = null;
        var dialogueLines = new List<CampDialogue.CharacterDialogueResult>();
        if (!GlobalDatabase.DisableCampDialogue)
        {
            foreach (var campDialogue in GlobalDatabase.AvailableCampDialogues)
            {
                if (campDialogue.GetCurrentCooldown() <= 0)
                {
                    // The field is overwritten on every attempt. When no dialogue is chosen, every
                    // attempt returned no lines, so iteration goes straight to the ambush roll.
                    CurrentCampDialogue = campDialogue.GetCharacterDialogues(QuestPortraitUIs, TextManager,
                        GlobalDatabase);
                    if (CurrentCampDialogue.Count > 0)
                    {
                        workingCampDialogue = campDialogue;
                        dialogueLines.Clear();
                        dialogueLines.AddRange(CurrentCampDialogue);
                        if (GlobalDatabase.DeathsToProcess.Count == 0)
                        {
                            break;
                        }

                        //regardless of the above, if the dialogue is tied to the death check that speaks to the dead, that's just better
                        if (campDialogue.RelatedToDeathPerson)
                        {
                            break;
                        }
                    }
                }
            }
        }

        if (workingCampDialogue != null)
        {
            // The chosen dialogue's lines are restored here, because later attempts may have
            // overwritten the field.
            CurrentCampDialogue = dialogueLines;
            GlobalDatabase.DeathsToProcess.Clear();
            workingCampDialogue.OnCampDialogueExecuted();
        }

        // StartCoroutine runs the body up to its first yield at once, so cooldowns are reduced
        // before the first line is spoken.
        StartCoroutine(ReduceCampDialogueCoolDown());
        IterateCampDialogue();
        yield return null;
    }

    /// <summary>
    /// Picks a random value from the difficulty row's y to z range, scaled by the difficulty
    /// setting's encounter modifier. Example: y 40, z 60 and modifier 0.2 give 40 to 60 times 1.2,
    /// about 48 to 72. The starting 50 is always replaced.
    /// </summary>
    public int GetEnemyEncounterPoints()
    {
        var points = 50;
        var variableTable = GlobalVariableTable.GetInstance();
        var complexityModifier = 1 + GlobalDatabase.CurrentDifficultySetting.EnemyEncounterPointModifier;
        var pointsRange = variableTable.DifficultyEncounterPointsRange.FirstOrDefault(pointsRange =>
        {
            return pointsRange.x == GlobalDatabase.CurrentQuest.Difficulty;
        });
        points = Mathf.RoundToInt(Random.Range(pointsRange.y, pointsRange.z) * complexityModifier);
        return points;
    }

    public IEnumerator ReduceCampDialogueCoolDown()
    {
        foreach (var campDialogue in GlobalDatabase.AvailableCampDialogues)
        {
            // Dialogues flagged NotRepeatable keep their cooldown and never count down.
            if (campDialogue.GetCurrentCooldown() > 0 && !campDialogue.NotRepeatable)
            {
                campDialogue.ReduceCoolDown();
            }
        }

        yield return null;
    }

    /// <summary>
    /// Index of the next line to speak in CurrentCampDialogue; OnSouthButton uses the previous
    /// index to cancel the line being spoken.
    /// </summary>
    public int CampDialogueCounter;
    public List<CampDialogue.CharacterDialogueResult> CurrentCampDialogue = new List<CampDialogue.CharacterDialogueResult>();

    /// <summary>
    /// Each call speaks the next stored line. After the last line, the camp is marked to end and
    /// the ambush roll decides how it ends.
    /// </summary>
    public void IterateCampDialogue()
    {
        if (CampDialogueCounter < CurrentCampDialogue.Count)
        {
            CurrentCampDialogue[CampDialogueCounter].QuestPortraitUI.SpeakCampDialogueLine(
                CurrentCampDialogue[CampDialogueCounter].Line);
            CampDialogueCounter++;
        }
        else
        {
            GlobalDatabase.CurrentSwitchState = SwitchStates.SWITCH_CAMPING_TO_NORMAL;
            CampDialogueControllerInputWindow.StopControllerInput();
            StartCoroutine(RollForAmbush());
        }
    }

    public IEnumerator RollForAmbush()
    {
        // The roll is made before the one-second pause, so the outcome is fixed before the wait.
        var ambushed = UtilityClass.RandomChance(GlobalDatabase.CurrentAmbushChance);
        yield return new WaitForSeconds(1f);
        if (ambushed)
        {
            NightAmbush = true;
            var encounterStart = new NextBattleInformations();
            encounterStart.AdditionalRewards = new List<ItemStack>();
            encounterStart.BattleStart = BattleManagerV2.BattleStarts.NORMAL;
            // The ambush uses half the usual encounter points, and its map effects are replaced by
            // the night battle effect.
            var enemyEncounter = GlobalDatabase.CurrentQuest.QuestLocation.GetRandomEnemyEncounter(
                GlobalDatabase.CurrentQuest.EnemyRank,
                GlobalDatabase.CurrentQuest.Difficulty, GetEnemyEncounterPoints() / 2, GetEnemyLevelModifier());
            enemyEncounter.BattleMapEffects = new BattleMapEffect[] { GlobalVariableTable.GetInstance().NightBattleMapEffect };
            encounterStart.EnemyEncounter = enemyEncounter;
            encounterStart.MonsterFigure = null;
            //Handle Allies
            encounterStart.Allies = GetGlobalAllies();
            encounterStart.WinEvent = null;
            encounterStart.FleeEvent = null;

            GlobalDatabase.CurrentMessageState = MessageStates.AMBUSH_MESSAGE;
            MessageBox.InitWindow(AmbushTitleText.GetText(TextManager.CurrentLanguage),
                AmushMessageText.GetText(TextManager.CurrentLanguage), null, this);
            // Stored for HandleConfirm, which starts the battle with CAMPING_TO_BATTLE once the
            // player confirms.
            NextBattleInformation = encounterStart;
        }
        else
        {
            // No ambush: the state is already CAMPING_TO_NORMAL, so this transition ends in
            // Camp().
            SceneSwitcher.StartSwitchPart1(this, this, QuestMapSceneSwitcher.Switches.BLEND);
        }
    }

    public List<BaseNonPlayableCharacter> GetGlobalAllies()
    {
        var livingAllies = new List<BaseNonPlayableCharacter>();
        foreach (var ally in GlobalDatabase.AdditionalAllies)
        {
            if (ally.getCurrentHitpoints() > 0)
            {
                livingAllies.Add(ally);
            }
        }

        return livingAllies;
    }

    /// <summary>
    /// Called when the second half of a transition ends, with origin false. Afterward, any event
    /// stored by OnEndBattle starts under a new lock, and a failed quest is ended.
    /// </summary>
    public void HandleSwitchPart2Done(bool origin)
    {
        if (!origin)
        {
            switch (GlobalDatabase.CurrentSwitchState)
            {
                case SwitchStates.SWITCH_CAMPFIRE_TO_CAMPING:
                    // Camping clears the exhaustion phase before the dialogues begin.
                    GlobalDatabase.PartyExhaustion = ExhaustionPhases.NONE;
                    StartCoroutine(StartCampDialogues());
                    break;
                case SwitchStates.SWITCH_NORMAL_TO_CAMPFIRE:
                    CampingUI.InitWindow();
                    break;
                case SwitchStates.SWITCH_CAMPING_TO_NORMAL:
                    NightAmbush = false;
                    RemoveLock(this);
                    // The rest is applied only after the camping scene has fully closed.
                    Camp();
                    GlobalSoundManager.ChangeBGMTo(GlobalDatabase.CurrentQuest.QuestLocation.MainTheme);
                    GameMenu.SetDontSave(false);
                    break;
                case SwitchStates.SWITCH_CAMPING_TO_BATTLE:
                    AddLock(this);
                    // After an ambush battle, a second blend is started with CAMPING_TO_NORMAL so
                    // the interrupted camp still ends in Camp().
                    GlobalDatabase.CurrentSwitchState = SwitchStates.SWITCH_CAMPING_TO_NORMAL;
                    SceneSwitcher.StartSwitchPart1(this, this, QuestMapSceneSwitcher.Switches.BLEND);
                    break;
                case SwitchStates.SWITCH_CAMPFIRE_TO_NORMAL:
                    RemoveLock(this);
                    GlobalSoundManager.ChangeBGMTo(GlobalDatabase.CurrentQuest.QuestLocation.MainTheme);
                    break;
                // Reached after an ordinary battle (SWITCH_TO_BATTLESCENE). A night ambush's battle
                // returns through SWITCH_CAMPING_TO_NORMAL instead, which clears NightAmbush.
                default:
                    NightAmbush = false;
                    RemoveLock(this);
                    GlobalSoundManager.ChangeBGMTo(GlobalDatabase.CurrentQuest.QuestLocation.MainTheme);
                    Dungeon.AdventurerFigure.UpdateCharacter();
                    //start after battle dialog or goal
                    if (NextBattleInformation.MonsterFigure != null && NextBattleInformation.MonsterFigure.AfterBattleDialogue != null && !GlobalDatabase.QuestFailed && GetLivingCharacters().Count > 0)
                    {
                        Dungeon.StartPlayDialogue(NextBattleInformation.MonsterFigure.AfterBattleDialogue);
                    }

                    // The monster's goal is completed only if the monster was actually defeated,
                    // not when the party fled.
                    if (NextBattleInformation.MonsterFigure != null && NextBattleInformation.MonsterFigure.GoalToAchiveAfterDefeat != null && NextBattleInformation.MonsterFigure.IsDefeated())
                    {
                        QuestManager.SetQuestGoalCompleted(NextBattleInformation.MonsterFigure.GoalToAchiveAfterDefeat);
                    }
                    break;
            }

            // The event is started once and then cleared, so a later transition does not run it
            // again.
            if (EventToStart != null)
            {
                AddLock(this);
                WorldEventManager.StartEvent(EventToStart, this, TextManager, WorldEventManager.Popup.GetCurrentEventTile());
                EventToStart = null;
            }

            if (GlobalDatabase.QuestFailed)
            {
                CompleteQuest(false);
            }
        }
    }

    /// <summary>
    /// Set by OnEndBattle and consumed at the end of HandleSwitchPart2Done.
    /// </summary>
    public QuestBaseEvent EventToStart;
    /// <summary>
    /// Counts as a lock in IsLocked but is not part of the Locks list.
    /// </summary>
    public bool EncounterStarted;
    /// <summary>
    /// While set, CompleteQuest neither shows results nor saves.
    /// </summary>
    public bool IntroNotDone;
    /// <summary>
    /// Recomputed from the NO_CAMPING effect in StartQuest and ContinueQuest; it disables vigor
    /// tracking and the camp button.
    /// </summary>
    public bool NoCamping;
    /// <summary>
    /// Set for the battle that follows a camp ambush so IsNighttime reports night, and cleared when
    /// the camp or battle transition finishes.
    /// </summary>
    private bool NightAmbush;
    /// <summary>
    /// Set by OpenQuestReport and cleared at quest start or continue; blocks new battle encounters.
    /// </summary>
    private bool QuestIsOver;
    public GameText AmbushTitleText;
    public GameText AmushMessageText;
    public GameText AquiredItemsText;
    public GameText AquiredItemsDescriptionText;
    public LocalizedString AbandonQuestTitleTextKey;
    public LocalizedString AbandongQuestDescriptionTextKey;
    public GameText.GameTextStruct AbandonQuestTitleText;
    public GameText.GameTextStruct AbandongQuestDescriptionText;
    public GameText ConfirmText;
    public GameText CancelText;
    public LocalizedString ScoutMonsterTitleGameTextKey;
    public LocalizedString ScoutMonsterDescriptionGameTextKey;
    public GameText.GameTextStruct ScoutMonsterTitleGameText;
    public GameText.GameTextStruct ScoutMonsterDescriptionGameText;
    public AudioClip ScoutSound;

    public void OnContinueInput()
    {
    }

    public void OnStartInput()
    {
    }

    /// <summary>
    /// Cancels the line currently being spoken, which is the entry before CampDialogueCounter
    /// because the counter has already moved past it. The index check keeps the lookup within the
    /// stored lines.
    /// </summary>
    public void OnSouthButton()
    {
        if(CampDialogueControllerInputWindow.IsActive() && CampDialogueCounter > 0 && CampDialogueCounter - 1 < CurrentCampDialogue.Count)
        {
            CurrentCampDialogue[CampDialogueCounter - 1].QuestPortraitUI.CancelDialogueController();
        }
    }

    public void OnEastButton()
    {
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

    public void OnMoveUp()
    {
    }

    public void OnMoveDown()
    {
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
    }
}
