/*
 * Builds the economy side of the city hub in code and drives it through the same calls its
 * buttons, drags and clicks use, with xUnit checks on gold, guild inventory and UI state.
 * HubEconomyScene builds the global variable table, the database, the managers and a wired
 * HubManager. It also offers builders for each hub window (market, crafting, equipment,
 * enhancement, proposals, promotion) and for item, stack, recipe and upgrade assets that it
 * registers in the database. HubEconomyTest gives every test a fresh scene and captures console
 * output, so a test can fail on any logged exception or error. Each test class sets up gold and
 * items through the hub, opens a window, acts on it and checks the outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The city hub as its scene holds it for the economy: the global database (with its item
/// database), the event and sound managers, the global scene manager, and the HubManager with the
/// overlay pieces its UpdateUI refreshes. Items are assets registered in the item database.
/// </summary>
public sealed class HubEconomyScene
{
    /// <summary>
    /// Fixed ID for the gold item made in the constructor. Item&lt;T&gt; uses it in place of a
    /// generated "item-N" ID, and tests reach that asset through Table.GoldItem.
    /// </summary>
    public const string GoldID = "6b6e6f54-99b6-4f02-a460-4c020cd222a2";

    /// <summary>
    /// Parent of the hub overlay objects and of every window the Open helpers build.
    /// </summary>
    public readonly GameObject Root;
    public readonly Database Database;
    public readonly GlobalVariableTable Table;
    public readonly EventManager EventManager;
    public readonly GlobalSoundManager Sound;
    public readonly TextManager TextManager;
    public readonly GlobalSceneManager GlobalSceneManager;
    public readonly HubManager Hub;
    public readonly ToolTip ToolTip;
    /// <summary>
    /// Running counter shared by Item&lt;T&gt; and Upgrade. Each generated ID takes the next
    /// number, so an "item-" ID and an "upgrade-" ID never share a number within one scene.
    /// </summary>
    int m_Ids;

    /// <summary>
    /// Construction follows dependencies: the table comes first, then the database, then the gold
    /// item, which needs Database.ItemDB. The managers follow, and last the HubManager, whose Init
    /// receives the objects made before it.
    /// </summary>
    public HubEconomyScene()
    {
        Table = ScriptableObject.CreateInstance<GlobalVariableTable>();
        // A wage of 10 per rank is the base of the sums expected in HubEconomyExpensesTests: 20 at
        // level 1 and 40 at level 3.
        Table.RefreshMerchandisePeriod = 5;
        Table.BaseWagePerRank = 10;
        // Thresholds of 300, 100 and 0 points. The upgrade tests set Reputation to 100, which
        // meets the barely-known requirement but falls short of the 300 for recognized.
        Table.ReputationRanksPointRequirements = new List<GlobalVariableTable.ReputationRanksPointRequirement>
        {
            new GlobalVariableTable.ReputationRanksPointRequirement { ReputationRank = UtilityClass.ReputationRanks.RECOGNIZED, RequiredPoints = 300 },
            new GlobalVariableTable.ReputationRanksPointRequirement { ReputationRank = UtilityClass.ReputationRanks.BARELY_KNOWN, RequiredPoints = 100 },
            new GlobalVariableTable.ReputationRanksPointRequirement { ReputationRank = UtilityClass.ReputationRanks.UNRECOGNIZED, RequiredPoints = 0 },
        };
        // The table is registered under the name of its type before the database, managers and hub
        // are created.
        UnityEngine.StandIn.Player.RegisterResource(nameof(GlobalVariableTable), Table);

        // The database's sub-databases and managers are assigned inside the wiring callback, so
        // they are in place before its GameObject is activated.
        Database = Make<Database>("GlobalDataBase", null, db =>
        {
            db.ItemDB = ScriptableObject.CreateInstance<ItemDatabase>();
            db.StoryManager = db.gameObject.AddComponent<StoryManager>();
            // The story manager keeps a back-reference to this database.
            db.StoryManager.Database = db;
            db.SteamAchievementManager = db.gameObject.AddComponent<SteamAchievementManager>();
            db.SkillsDB = ScriptableObject.CreateInstance<SkillsDatabase>();
            // Each of the three unprepared-weapon skills gets an empty ActiveSkill asset rather
            // than staying unset.
            db.SkillsDB.UnpreparedWeaponSlashSkill = ScriptableObject.CreateInstance<ActiveSkill>();
            db.SkillsDB.UnpreparedWeaponShootSkill = ScriptableObject.CreateInstance<ActiveSkill>();
            db.SkillsDB.UnpreparedWeaponStrikeSKill = ScriptableObject.CreateInstance<ActiveSkill>();
            db.MiscDatabase = ScriptableObject.CreateInstance<MiscDatabase>();
            db.CharactersDB = ScriptableObject.CreateInstance<CharactersDB>();
            // The game starts on day 1 with the guild introduction already marked as done.
            db.CurrentDay = 1;
            db.GuildIntroductionDone = true;
        });
        // Value 0 and the fixed gold ID. This has to follow the database's creation, because
        // Item<T> adds the asset to Database.ItemDB.AllItems.
        Table.GoldItem = Item<ItemMiscallenous>(0, GoldID);
        EventManager = Make<EventManager>("EventManager", null);
        Sound = Make<GlobalSoundManager>("GlobalSoundManager", null);
        // The input manager is made first so the global scene manager's wiring can hand it over.
        // InputWindow later reads it back from there.
        ControllerInputManager input = Make<ControllerInputManager>("ControllerInputManager", null);
        GlobalSceneManager = Make<GlobalSceneManager>("GlobalSceneManager", null, gsm =>
        {
            gsm.ControllerInputManager = input;
            gsm.ControllerInputWindow = Make<ControllerInputWindow>("GlobalInput", gsm.transform);
        });
        ToolTip = Make<ToolTip>("ToolTip", null);
        TextManager = Make<TextManager>("TextManager", null);

        // A plain GameObject with no component, only the shared parent for everything below.
        Root = new GameObject("CityHub");
        Transform ui = Root.transform;
        // The hub stays inactive until every overlay reference its UpdateUI touches has been
        // assigned.
        Hub = Make<HubManager>("HubManager", ui, hub =>
        {
            hub.GoldText = Make<TextMeshProUGUI>("Gold", ui);
            hub.GoldChangeText = Make<TextMeshProUGUI>("GoldChange", ui);
            hub.CurrentDayText = Make<TextMeshProUGUI>("Day", ui);
            hub.DayText = ScriptableObject.CreateInstance<GameText>();
            hub.AssignmentCounterText = Make<TextMeshProUGUI>("Assignments", ui);
            // Each building comes from Building, which leaves its object inactive and wires only
            // its button.
            hub.TavernLocation = Building("Tavern", ui);
            hub.MemorialLocation = Building("Memorial", ui);
            hub.BlacksmithLocation = Building("Blacksmith", ui);
            hub.DormitoryLocation = Building("Dormitory", ui);
            hub.TrainingsgroundLocation = Building("Trainingsground", ui);
            hub.AlchemistLocation = Building("Alchemist", ui);
            hub.MarketplaceLocation = Building("Marketplace", ui);
            hub.ChurchLocation = Building("Church", ui);
            hub.ProposalButton = Child("Proposals", ui);
            hub.MainObjective = Make<ObjectiveUI>("MainObjective", ui);
            hub.SideStoryButton = Make<Button>("SideStories", ui);
            hub.ReputationMeterUI = Make<ReputationMeterUI>("Reputation", ui, r =>
            {
                r.ReputationBar = Make<Image>("Bar", r.transform);
                r.ReputationText = Make<TextMeshProUGUI>("Text", r.transform);
            });
            // The reputation meter is initialised during the hub's wiring, while the hub object is
            // still inactive, so the meter already has its text manager and database when the hub
            // activates.
            hub.ReputationMeterUI.Init(TextManager, Database);
            hub.LevelCapObject = Child("LevelCap", ui);
            hub.EnemyStrengthModifierObject = Child("EnemyStrength", ui);
            // The report board is given its own RectTransform, added to its plain GameObject.
            hub.ReportBoardUI = Make<ReportBoardUI>("Reports", ui, r => r.RectTransform = r.gameObject.AddComponent<RectTransform>());
            hub.ProposalCounter = Child("ProposalCounter", ui);
            // The counter text is parented under the ProposalCounter object rather than the hub
            // root.
            hub.ProposalCounterText = Make<TextMeshProUGUI>("ProposalCounterText", hub.ProposalCounter.transform);
            hub.ProposalAttentionIcon = Child("ProposalAttention", ui);
            // The guild-upgrade window starts inactive and knows only its hub. OpenProposals later
            // adds its input, content and lines, then opens it.
            hub.GuildUpgradeWindowUI = Make<GuildUpgradeWindowUI>("GuildUpgrades", ui, w => w.HubManager = hub, active: false);
            hub.HubAdventurersOverviewUI = Make<HubAdventurersOverviewUI>("Adventurers", ui, o =>
            {
                o.HubManager = hub;
                o.MultiRowButton = Make<Button>("MultiRow", o.transform);
                o.SingleRowButton = Make<Button>("SingleRow", o.transform);
                // A single inactive circle with a RectTransform is the only entry of the
                // overview's circle list.
                AdventurerUICircle circle = Make<AdventurerUICircle>("Circle", o.transform, active: false);
                circle.RectTransform = circle.gameObject.AddComponent<RectTransform>();
                o.AdventurerUICircles = new List<AdventurerUICircle> { circle };
                o.AdventurersTransform = Rect("AdventurersContent", o.transform);
                o.TotalRectTransform = Rect("Total", o.transform);
                o.MaskRectTransform = Rect("Mask", o.transform);
                o.AlchemistDialogueGroupTransform = Rect("AlchemistGroup", o.transform);
                o.AlchemistUnexpandLocation = Rect("AlchemistUnexpand", o.transform);
                o.AlchemistExpandLocation = Rect("AlchemistExpand", o.transform);
                o.TavernDialogueGroupTransform = Rect("TavernGroup", o.transform);
                o.TavernUnexpandLocation = Rect("TavernUnexpand", o.transform);
                o.TavernExpandLocation = Rect("TavernExpand", o.transform);
            });
            hub.EndTurnButton = Make<Button>("EndTurn", ui);
            hub.EndTurnTooltip = Make<SimpleToolTipUIV2>("EndTurnTooltip", ui);
            hub.QuestButton = Make<Button>("Quests", ui);
            hub.ControllerButtonLinkGroup = Make<ControllerButtonLinkGroup>("ControllerLinks", ui);
            hub.GameMenu = Make<GameMenu>("GameMenu", ui);
        });
        // Runs after Make has activated the hub. The two null arguments are passed as null on
        // purpose, and the database and global scene manager come last.
        Hub.Init(Sound, TextManager, EventManager, null, null, Database, GlobalSceneManager);
    }

    // ---------------------------------------------------------------- windows

    /// <summary>An item view as the prefabs hold it: icon, frame, amount and name, a canvas group for dragging.</summary>
    public ItemUI NewItemUI(string name, Transform parent)
    {
        // The item view gets a Canvas and a CanvasGroup on its own object. It shares the
        // scene-wide tooltip.
        return Make<ItemUI>(name, parent, item =>
        {
            item.ItemIcon = Make<Image>("Icon", item.transform);
            item.Frame = Make<Image>("Frame", item.transform);
            item.CanvasGroup = item.gameObject.AddComponent<CanvasGroup>();
            item.AmountText = Make<TextMeshProUGUI>("Amount", item.transform);
            item.NameText = Make<TextMeshProUGUI>("Name", item.transform);
            item.ToolTip = ToolTip;
            item.Canvas = item.gameObject.AddComponent<Canvas>();
        });
    }

    /// <summary>
    /// The grid has one column and as many visible rows as there are given rows, so every row is
    /// within view. Items holds a RectTransform added to each row's GameObject, in the given order.
    /// </summary>
    public OptimizedGridlayout NewGrid(string name, Transform parent, IEnumerable<Component> rows)
    {
        return Make<OptimizedGridlayout>(name, parent, grid =>
        {
            grid.Content = Rect("Content", grid.transform);
            grid.Viewport = Rect("Viewport", grid.transform);
            // An empty rows sequence leaves Items empty and VisibleRowsAmount 0.
            grid.Items = rows.Select(row => row.gameObject.AddComponent<RectTransform>()).ToList();
            grid.MaxColumns = 1;
            grid.VisibleRowsAmount = grid.Items.Count;
            grid.ItemHeight = 10;
        });
    }

    /// <summary>
    /// A filter bar with eight buttons, a sort button, two sort context menus and an inactive
    /// auto-sort button.
    /// </summary>
    public ItemFilterUI NewFilter(string name, Transform parent)
    {
        return Make<ItemFilterUI>(name, parent, filter =>
        {
            filter.FilterButtons = MakeList<Button>("Filter", 8, filter.transform);
            filter.AudioClipScript = Make<AudioClipScript>("Sound", filter.transform);
            filter.ControllerInputWindowInputListener = Make<ControllerInputWindowInputListeners>("Listener", filter.transform);
            filter.ControllerAutoSortButton = Make<GeneralButtonUI>("AutoSort", filter.transform, active: false);
            filter.SortingContextMenu = Rect("SortMenu", filter.transform);
            filter.SubSortingContextMenu = Rect("SubSortMenu", filter.transform);
            filter.SortButton = Make<Button>("Sort", filter.transform);
        });
    }

    /// <summary>
    /// The marketplace with its trading window (a few rows per side), entered: it shows the
    /// database's current merchandise. The market introduction is taken as already played.
    /// </summary>
    public TradingWindowUI OpenMarket(int rows = 3)
    {
        // The trading window is built inactive. Marketplace.CustomOnPress below is what brings it
        // up with the current merchandise.
        TradingWindowUI window = Make<TradingWindowUI>("TradingWindow", Root.transform, w =>
        {
            w.HubManager = Hub;
            // The last argument selects the handler wired in NewShopRow: false gives buy rows
            // (merchant side), true gives sell rows (guild side).
            w.BuyShopItems = Enumerable.Range(0, rows).Select(i => NewShopRow("Buy" + i, w.transform, false)).ToList();
            w.SellShopItems = Enumerable.Range(0, rows).Select(i => NewShopRow("Sell" + i, w.transform, true)).ToList();
            // Each grid is built over its own side's rows, so the rows double as grid items.
            w.MerchantInventoryLayout = NewGrid("MerchantGrid", w.transform, w.BuyShopItems);
            w.GuildInventoryLayout = NewGrid("GuildGrid", w.transform, w.SellShopItems);
            w.MerchantItemScrollbar = Make<Scrollbar>("MerchantScroll", w.transform);
            w.GuildItemScrollbar = Make<Scrollbar>("GuildScroll", w.transform);
            w.MerchantItemFilter = NewFilter("MerchantFilter", w.transform);
            w.GuildItemsFilter = NewFilter("GuildFilter", w.transform);
            w.ControllerInputWindow = Make<ControllerInputWindow>("Input", w.transform);
            w.BuyPrompt = Prompt("BuyPrompt", w.transform);
        }, active: false);
        Marketplace market = Make<Marketplace>("Marketplace", Root.transform, m => m.TradingWindowUI = window, active: false);
        Hub.Marketplace = market;
        // Adding the MARKETPLACE_INTRODUCED story point before Init and CustomOnPress is what
        // makes the market introduction count as played.
        Database.StoryPointsReached.Add(new Database.ReachedStorypoint { StoryPoint = StoryManager.StoryPoints.MARKETPLACE_INTRODUCED });
        market.Init(Sound, TextManager, EventManager, Hub, Database);
        // Acts as a press on the marketplace building.
        market.CustomOnPress();
        return window;
    }

    /// <summary>A row of the promotion window for one attribute of the adventurer.</summary>
    public UpgradeLineUI PromotionLine(Character character, UtilityClass.Attributes attribute)
    {
        // A separate inactive promotion window whose only field is the database. The line reaches
        // it through PromotionWindowUI.
        PromotionWindowUI promotion = Make<PromotionWindowUI>("PromotionWindow", Root.transform, w => w.Database = Database, active: false);
        UpgradeLineUI line = Make<UpgradeLineUI>("Line", Root.transform, l =>
        {
            l.Attribute = attribute;
            l.PromotionWindowUI = promotion;
            l.AttributeValue = Make<TextMeshProUGUI>("Value", l.transform);
            l.UpgradePointsText = Make<TextMeshProUGUI>("Points", l.transform);
            // The particle system is added to the line's own object rather than to a child.
            l.UpgradeEffect = l.gameObject.AddComponent<ParticleSystem>();
            l.EffectSound = Make<AudioClipScript>("Sound", l.transform);
            l.UpgradeIcon = Make<Image>("Icon", l.transform);
            l.GrowthBar = Child("GrowthBar", l.transform);
            l.GrowthBarImage = Make<Image>("GrowthFill", l.GrowthBar.transform);
            l.GrowthText = Make<TextMeshProUGUI>("Growth", l.transform);
        });
        // InitLine runs after wiring and activation, so the line reads the character with every
        // text and image in place.
        line.InitLine(character);
        return line;
    }

    /// <summary>The popup that shows a crafted or enhanced item.</summary>
    public HubEffectScreenUI NewEffectScreen()
    {
        // Created inactive. The crafting and enhancement windows each get their own instance.
        return Make<HubEffectScreenUI>("EffectScreen", Root.transform, e =>
        {
            e.ItemUI = NewItemUI("Item", e.transform);
            e.EffectBody = Child("Body", e.transform);
            e.EffectSound = Make<AudioClipScript>("Sound", e.transform);
            e.LabelText = Make<TextMeshProUGUI>("Label", e.transform);
        }, active: false);
    }

    /// <summary>The blacksmith's (or alchemist's) crafting window with a few recipe rows, opened on the given recipes.</summary>
    public CraftingWindowUI OpenCrafting(List<CraftingRecipe> recipes, int rows = 3)
    {
        // Fetched before the window is built so the rarity dropdown's selectable can be given the
        // same input manager.
        ControllerInputManager input = GlobalSceneManager.ControllerInputManager;
        CraftingWindowUI window = Make<CraftingWindowUI>("CraftingWindow", Root.transform, w =>
        {
            w.HubManager = Hub;
            // Rows are named "Recipe0", "Recipe1" and so on. Rows beyond the recipe count exist
            // but show no recipe.
            w.CraftingItemUIs = Enumerable.Range(0, rows).Select(i => NewRecipeRow("Recipe" + i, w.transform)).ToList();
            w.OptimizedGridlayout = NewGrid("Grid", w.transform, w.CraftingItemUIs);
            w.CraftButton = Make<Button>("Craft", w.transform);
            // Both the craft button and the only-craftable toggle are hooked up here, during
            // wiring, so clicks and toggle changes in the tests reach the window's handlers.
            w.CraftButton.onClick.AddListener(w.OnCraftButtonClicked);
            w.HubEffectScreenUI = NewEffectScreen();
            w.AmountInputField = Make<TMP_InputField>("Amount", w.transform);
            w.AmountLeftButton = Make<Button>("Less", w.transform);
            w.FilterButtons = MakeList<Button>("Filter", 9, w.transform);
            w.ControllerInputWindow = InputWindow("Input", w.transform);
            w.CraftPrompt = Prompt("CraftPrompt", w.transform);
            w.ShowOnlyCraftableToggle = Make<Toggle>("OnlyCraftable", w.transform);
            w.ShowOnlyCraftableToggle.onValueChanged.AddListener(w.OnOnlyCraftableToggle);
            w.SelectedItem = NewItemUI("Selected", w.transform);
            w.RarityDropdownController = Make<DropdownControllerSupport>("Rarity", w.transform, d =>
            {
                d.DropDown = Make<TMP_Dropdown>("Dropdown", d.transform);
                d.DropDown.captionText = Make<TextMeshProUGUI>("Caption", d.DropDown.transform);
                d.ControllerObject = Child("ControllerIcon", d.transform);
                d.ControllerSelectable = Make<ControllerSelectable>("Selectable", d.transform, c => c.ControllerInputManager = input);
            });
        }, active: false);
        // Init runs with a null argument first, then InitWindow gets the text manager, sound and
        // recipe list.
        window.Init(null);
        window.InitWindow(TextManager, Sound, recipes);
        return window;
    }

    CraftingItemUI NewRecipeRow(string name, Transform parent)
    {
        return Make<CraftingItemUI>(name, parent, row =>
        {
            row.ControllerSelectable = Make<ControllerSelectable>("Selectable", row.transform);
            row.ControllerHighlightImage = Child("Highlight", row.transform);
            row.ItemUI = NewItemUI("Item", row.transform);
            // Slot 0 shows the gold cost, the others the ingredients.
            row.IngredientUIs = MakeList<IngredientUI>("Ingredient", 3, row.transform, ing =>
            {
                ing.IngredientImage = Make<Image>("Image", ing.transform);
                ing.Amount = Make<TextMeshProUGUI>("Amount", ing.transform);
            });
            row.NameBackGround = Make<Image>("NameBack", row.transform);
            row.IngredientBackGround = Make<Image>("IngredientBack", row.transform);
            row.HighlightImage = Make<Image>("Highlight", row.transform);
            row.AudioClipScript = Make<AudioClipScript>("Sound", row.transform);
            row.CurrentAmountText = Make<TextMeshProUGUI>("Owned", row.transform);
        });
    }

    /// <summary>
    /// Builds a recipe asset that is not added to any database. Each (item, amount) pair becomes a
    /// CraftingIngredient in the order given.
    /// </summary>
    public CraftingRecipe Recipe(BaseItem result, int goldCost, params (BaseItem item, int amount)[] ingredients)
    {
        CraftingRecipe recipe = ScriptableObject.CreateInstance<CraftingRecipe>();
        recipe.baseItem = result;
        recipe.GoldCost = goldCost;
        recipe.Ingredients = ingredients.Select(i => new CraftingIngredient { Ingredient = i.item, Amount = i.amount }).ToList();
        return recipe;
    }

    /// <summary>A left click on a button or a clickable row.</summary>
    public static void Click(Component target)
    {
        ((UnityEngine.EventSystems.IPointerClickHandler)target).OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
    }

    /// <summary>
    /// For objects that hold a Button directly, such as the gem slots' Add objects. A null
    /// GetComponent result would reach the cast in the other overload.
    /// </summary>
    public static void Click(GameObject target)
    {
        Click(target.GetComponent<Button>());
    }

    /// <summary>An adventurer of a class that wields the given weapon and armour types.</summary>
    public Character Adventurer(BaseWeapon.WeaponTypes weapon, BaseArmor.WeightClasses armor, int level = 1)
    {
        // The class gets only a weapon type and armour weight. Level is set before hitpoints are
        // set to 20.
        Character character = ScriptableObject.CreateInstance<Character>();
        character.CharacterClass = ScriptableObject.CreateInstance<CharacterClass>();
        character.CharacterClass.WeaponType = weapon;
        character.CharacterClass.ArmorType = armor;
        character.SetLevel(level);
        character.setHitpoints(20);
        return character;
    }

    /// <summary>The equipment panel of the adventurer overview, showing one adventurer.</summary>
    public EquipmentWindowUI OpenEquipment(Character character)
    {
        // The weapon slot sits under an extra "WeaponFrame" RectTransform. The other slots are
        // direct children. EquipmentSlotUIs lists all six slots in a fixed order.
        EquipmentWindowUI window = Make<EquipmentWindowUI>("EquipmentWindow", Root.transform, w =>
        {
            w.ControllerSelectable = Make<ControllerSelectable>("Selectable", w.transform);
            w.Armor = NewSlot("Armor", w.transform, EquipmentSlotUI.EquipmentSlotTypes.ARMOR);
            w.Weapon = NewSlot("Weapon", Rect("WeaponFrame", w.transform), EquipmentSlotUI.EquipmentSlotTypes.WEAPON);
            w.AccessoirA = NewSlot("AccessoirA", w.transform, EquipmentSlotUI.EquipmentSlotTypes.ACCESSOIR_A);
            w.AccessoirB = NewSlot("AccessoirB", w.transform, EquipmentSlotUI.EquipmentSlotTypes.ACCESSOIR_B);
            w.ItemA = NewSlot("ItemA", w.transform, EquipmentSlotUI.EquipmentSlotTypes.CONSUMABLE_A);
            w.ItemB = NewSlot("ItemB", w.transform, EquipmentSlotUI.EquipmentSlotTypes.CONSUMABLE_B);
            w.EquipmentSlotUIs = new List<EquipmentSlotUI> { w.Armor, w.Weapon, w.AccessoirA, w.AccessoirB, w.ItemA, w.ItemB };
        });
        // The window is initialised, then registered for UPDATE_UI events. The character is set
        // last, so the window is already listening when the character is shown.
        window.Init(TextManager, EventManager, Sound, Database);
        EventManager.addListener(window, Event.EventTypes.UPDATE_UI);
        window.SetCharacter(character);
        return window;
    }

    /// <summary>
    /// The equipment tab of the adventurer overview: the guild inventory (one row per stack, each
    /// with its context menu handler) beside the equipment panel, showing one adventurer.
    /// </summary>
    public AdventurerOverviewEquipment OpenGuildInventory(Character character, int rows = 3)
    {
        // The equipment panel is built first, inside the tab's wiring, so the tab holds it before
        // activation.
        AdventurerOverviewEquipment overview = Make<AdventurerOverviewEquipment>("EquipmentTab", Root.transform, o =>
        {
            o.EquipmentWindowUI = OpenEquipment(character);
            o.ItemUIs = Enumerable.Range(0, rows).Select(i => NewItemUI("InventoryItem" + i, o.transform)).ToList();
            foreach (ItemUI item in o.ItemUIs)
            {
                // Each item view is deactivated while its context-menu handler and selectable are
                // attached, then reactivated. This follows the same fields-first, then-activate
                // order as Make.
                item.gameObject.SetActive(false);
                GuildInventoryContextMenuHandler handler = item.gameObject.AddComponent<GuildInventoryContextMenuHandler>();
                handler.ItemUI = item;
                handler.ControllerSelectable = Make<ControllerSelectable>("Selectable", item.transform);
                item.gameObject.SetActive(true);
            }
            o.ItemFilterUI = NewFilter("Filter", o.transform);
            o.OptimizedGridlayout = NewGrid("Grid", o.transform, o.ItemUIs);
        });
        overview.Init(TextManager, EventManager, Sound, Database);
        // The tab shows the character next to the database's guild inventory. The 0 is passed as
        // given.
        overview.SetCharacter(character, Database.GuildInventory, 0);
        return overview;
    }

    /// <summary>The controller's item picker of an equipment panel, a few rows.</summary>
    public ControllerEquipmentWindow EquipmentPicker(EquipmentWindowUI window, int rows = 3)
    {
        // The picker is stored on the equipment window, which is how that window finds it when a
        // slot's controller button is pressed.
        window.ControllerEquipmentWindow = Make<ControllerEquipmentWindow>("EquipmentPicker", Root.transform, w =>
        {
            w.ControllerInputWindow = InputWindow("Input", w.transform);
            w.ItemFilterUI = NewFilter("Filter", w.transform);
            w.ControllerEquipmentLineUIs = MakeList<ControllerEquipmentLineUI>("Line", rows, w.transform, line =>
            {
                line.ItemUI = NewItemUI("Item", line.transform);
                line.ControllerSelectable = Make<ControllerSelectable>("Selectable", line.transform);
            });
            w.OptimizedGridlayout = NewGrid("Grid", w.transform, w.ControllerEquipmentLineUIs);
        }, active: false);
        window.ControllerEquipmentWindow.Init(TextManager, EventManager);
        return window.ControllerEquipmentWindow;
    }

    /// <summary>
    /// The slot and its item view point at each other. The item view's EquipmentSlotUI marks it as
    /// belonging to that slot.
    /// </summary>
    EquipmentSlotUI NewSlot(string name, Transform parent, EquipmentSlotUI.EquipmentSlotTypes type)
    {
        return Make<EquipmentSlotUI>(name, parent, slot =>
        {
            slot.EquipmentSlotType = type;
            slot.ItemUI = NewItemUI("Item", slot.transform);
            slot.ItemUI.EquipmentSlotUI = slot;
            slot.HighlightImage = Make<Image>("Highlight", slot.transform);
        });
    }

    /// <summary>The view of one guild inventory stack in the adventurer overview; it drags into the equipment panel.</summary>
    public ItemUI InventoryItem(ItemStack stack, EquipmentWindowUI window)
    {
        // A fresh view is placed under its own "InventorySlot" RectTransform. SetItem ties it to
        // the equipment window and that window's current character, which is what Drag then drops
        // into a slot.
        ItemUI item = NewItemUI("InventoryItem", Rect("InventorySlot", Root.transform));
        item.SetItem(stack, window, window.Character, TextManager);
        return item;
    }

    /// <summary>A mouse drag of an item view dropped onto a slot.</summary>
    public static void Drag(ItemUI item, EquipmentSlotUI slot)
    {
        // One PointerEventData object is reused across begin-drag, drop and end-drag, in the order
        // a mouse drag produces them.
        var pointer = new UnityEngine.EventSystems.PointerEventData(null);
        item.OnBeginDrag(pointer);
        slot.OnDrop(pointer);
        item.OnEndDrag(pointer);
    }

    /// <summary>The blacksmith's enhancement window with its gear rows, gem slots and gem picker, opened.</summary>
    public EnhancementWindowUI OpenEnhancement(int rows = 3)
    {
        // Two gem slots and a nested gem picker that starts inactive. The picker becomes active on
        // a slot's Add button and inactive again on confirm or cancel.
        EnhancementWindowUI window = Make<EnhancementWindowUI>("EnhancementWindow", Root.transform, w =>
        {
            w.HubManager = Hub;
            w.ControllerInputWindow = InputWindow("Input", w.transform);
            w.SelectItemWindow = InputWindow("SelectInput", w.transform);
            w.ItemFilterCategoryGroup = Make<ControllerCategoryGroup>("Categories", w.transform);
            w.ConfirmEnhancementPrompt = Prompt("ConfirmPrompt", w.transform);
            w.ItemUI = NewItemUI("Selected", w.transform);
            w.EnhancementLinesGroup = Rect("Lines", w.transform);
            w.EnhancementItemLineUIs = MakeList<EnhancementItemLineUI>("Line", rows, w.EnhancementLinesGroup, line =>
            {
                line.ControllerSelectable = Make<ControllerSelectable>("Selectable", line.transform);
                line.ControllerHighlightImage = Child("ControllerHighlight", line.transform);
                line.ItemUI = NewItemUI("Item", line.transform);
                line.PartyBackgroundUI = Make<PartyBackgroundUI>("Party", line.transform, b =>
                {
                    b.Background = Make<Image>("Background", b.transform);
                    b.PartyEmblem = Make<Image>("Emblem", b.transform);
                });
                line.PortraitObject = Child("Portrait", line.transform);
                line.BackGround = Make<Image>("Back", line.transform);
                line.HighlightImage = Child("Highlight", line.transform);
                line.AudioClipScript = Make<AudioClipScript>("Sound", line.transform);
            });
            w.OptimizedGridlayout = NewGrid("Grid", w.transform, w.EnhancementItemLineUIs);
            w.EnhancementSlotUIs = MakeList<BlacksmithEnhancementSlotUI>("Slot", 2, w.transform, slot =>
            {
                slot.ControllerSelectable = Make<ControllerSelectable>("Selectable", slot.transform);
                slot.ControllerHighlightImage = Child("ControllerHighlight", slot.transform);
                slot.EnhancementText = Make<TextMeshProUGUI>("Text", slot.transform);
                slot.ItemImage = Make<Image>("Image", slot.transform);
                slot.AddButton = Child("Add", slot.transform);
                // The Add object is a bare GameObject. A Button is added to it and wired to the
                // slot's OnAddButton, so Click(GameObject) can press it.
                slot.AddButton.AddComponent<Button>().onClick.AddListener(slot.OnAddButton);
                slot.EnhancementGemDescription = Child("Description", slot.transform);
                slot.LockObject = Child("Lock", slot.transform);
                slot.EnhancementWindowUI = w;
            });
            w.NoEnhancableItemsText = Child("Nothing", w.transform);
            w.ConfirmEnhancementButton = Make<Button>("Confirm", w.transform);
            // The confirm handlers of the window and of the picker are wired here, so Click on
            // either button runs them.
            w.ConfirmEnhancementButton.onClick.AddListener(w.Confirm);
            w.HubEffectScreenUI = NewEffectScreen();
            w.FilterButtons = MakeList<Button>("Filter", 10, w.transform);
            w.EnhancementGemSelectionWindowUI = Make<EnhancementGemSelectionWindowUI>("GemPicker", w.transform, g =>
            {
                g.HubManager = Hub;
                g.ControllerInputWindow = InputWindow("Input", g.transform);
                g.EnhancementGemSelectionLines = MakeList<EnhancementGemSelectionLineUI>("Gem", rows, g.transform, line =>
                {
                    line.ControllerSelectable = Make<ControllerSelectable>("Selectable", line.transform);
                    line.ControllerHighlightImage = Child("ControllerHighlight", line.transform);
                    line.ItemUI = NewItemUI("Item", line.transform);
                    line.EffectText = Make<TextMeshProUGUI>("Effect", line.transform);
                    line.BackGround = Make<Image>("Back", line.transform);
                    line.HighlightImage = Child("Highlight", line.transform);
                    line.AudioClipScript = Make<AudioClipScript>("Sound", line.transform);
                });
                g.OptimizedGridlayout = NewGrid("Grid", g.transform, g.EnhancementGemSelectionLines);
                g.ConfirmButton = Make<Button>("Confirm", g.transform);
                g.ConfirmButton.onClick.AddListener(g.Confirm);
            }, active: false);
        }, active: false);
        // Init runs before InitWindow, which fills the gear rows from the guild inventory.
        window.Init();
        window.InitWindow();
        return window;
    }

    /// <summary>
    /// A null parent leaves the new object at the scene root, as with the global managers made in
    /// the constructor.
    /// </summary>
    public static GameObject Child(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }

    /// <summary>A window's controller input, run by the scene's input manager.</summary>
    ControllerInputWindow InputWindow(string name, Transform parent)
    {
        // Every window input built this way shares the one input manager held by the global scene
        // manager.
        return Make<ControllerInputWindow>(name, parent, c => c.ControllerInputManager = GlobalSceneManager.ControllerInputManager);
    }

    static ControllerPrompt Prompt(string name, Transform parent)
    {
        return Make<ControllerPrompt>(name, parent, p => p.ButtonImage = Make<Image>("Image", p.transform));
    }

    /// <summary>A guild upgrade asset of the misc database.</summary>
    public GuildUpgrade Upgrade(GuildUpgrade.UpgradeTypes type, int goldCost, int researchDays, params GuildUpgrade[] requirements)
    {
        // Adds the upgrade to MiscDatabase.AllGuildUpgrades. The requirements array is stored as
        // passed, and an empty params call gives an empty array.
        GuildUpgrade upgrade = ScriptableObject.CreateInstance<GuildUpgrade>();
        // The pre-increment means the first generated ID uses 1, and numbers continue from
        // whatever Item<T> has already used.
        upgrade.ID = "upgrade-" + (++m_Ids);
        upgrade.UpgradeType = type;
        upgrade.GoldCost = goldCost;
        upgrade.ResearchLength = researchDays;
        upgrade.UpgradeRequirements = requirements;
        Database.MiscDatabase.AllGuildUpgrades.Add(upgrade);
        return upgrade;
    }

    /// <summary>The proposals window of the hub with one row per given upgrade asset (rows of the barely-known rank, then recognized), opened.</summary>
    public GuildUpgradeWindowUI OpenProposals(GuildUpgrade[] barelyKnown, GuildUpgrade[] recognized = null)
    {
        // Reuses the window that the hub's wiring already created. Calling this twice on one scene
        // would add the lines a second time to the same lists.
        GuildUpgradeWindowUI window = Hub.GuildUpgradeWindowUI;
        window.ControllerInputWindow = InputWindow("Input", window.transform);
        window.Content = Rect("Content", window.transform);
        window.BarelyKnownUpgradesLinesUI.AddRange(barelyKnown.Select(u => NewUpgradeLine(u, window.Content)));
        // When recognized is null, an empty array is used, so no lines are added for that rank.
        window.RecognizedUpgradesLinesUI.AddRange((recognized ?? new GuildUpgrade[0]).Select(u => NewUpgradeLine(u, window.Content)));
        window.Init();
        window.OpenWindow();
        return window;
    }

    GuildUpgradeLineUI NewUpgradeLine(GuildUpgrade upgrade, Transform parent)
    {
        // Each line's GameObject is named after its upgrade's ID.
        return Make<GuildUpgradeLineUI>(upgrade.ID, parent, line =>
        {
            line.GuildUpgrade = upgrade;
            line.ControllerSelectable = Make<ControllerSelectable>("Selectable", line.transform);
            line.ControllerHighlightImage = Child("ControllerHighlight", line.transform);
            line.BackgroundImage = Make<Image>("Background", line.transform);
            // The background image is the only entry of Images.
            line.Images = new List<Image> { line.BackgroundImage };
            line.DurationObject = Child("Duration", line.transform);
            line.DurationText = Make<TextMeshProUGUI>("DurationText", line.transform);
            line.CostObject = Child("Cost", line.transform);
            line.CostText = Make<TextMeshProUGUI>("CostText", line.transform);
            line.CheckMarkObject = Child("Check", line.transform);
            line.ResearchingObject = Child("Researching", line.transform);
            line.ParticleEffect = Make<ParticleEffectScript>("Effect", line.transform, active: false);
            line.UpgradeText = Make<TextMeshProUGUI>("Name", line.transform);
            line.UpgradeIcon = Make<Image>("Icon", line.transform);
            line.HighlightImage = Child("Highlight", line.transform);
            line.ToolTip = ToolTip;
        });
    }

    /// <summary>
    /// Buy and sell rows share one layout. Selling decides the handler, and the button keeps the
    /// name BuyButton either way.
    /// </summary>
    ShopItemUI NewShopRow(string name, Transform parent, bool selling)
    {
        return Make<ShopItemUI>(name, parent, row =>
        {
            row.ControllerSelectable = Make<ControllerSelectable>("Selectable", row.transform);
            row.ControllerHighlightImage = Child("Highlight", row.transform);
            row.ItemUI = NewItemUI("Item", row.transform);
            row.BuyButton = Make<Button>("Button", row.transform);
            row.ValueText = Make<TextMeshProUGUI>("Value", row.transform);
            row.SoldOutItem = Make<Image>("SoldOut", row.transform);
            row.Selling = selling;
            // Half value on selling: a value of 15 gives 7.5, which the sell test expects to show
            // as 8.
            row.SellModifier = 0.5f;
            row.BuyButton.onClick.AddListener(selling ? row.Sell : row.Buy);
        });
    }

    // ---------------------------------------------------------------- objects and assets

    /// <summary>A scene object: created inactive, wired, then activated (as a scene loads: fields first, then Awake).</summary>
    public static T Make<T>(string name, Transform parent, Action<T> wire = null, bool active = true) where T : Component
    {
        // Unity defers Awake for components added to an inactive GameObject. Creating the object
        // inactive, wiring it, then activating it therefore gives the component its fields before
        // Awake, as a loaded scene would. With active set to false, Awake waits until something
        // activates the object.
        GameObject go = Child(name, parent);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        // A null wire callback skips straight to activation.
        wire?.Invoke(component);
        go.SetActive(active);
        return component;
    }

    /// <summary>Scene objects made alike, named with a running number.</summary>
    public static List<T> MakeList<T>(string name, int count, Transform parent, Action<T> wire = null) where T : Component
    {
        // Objects are named name0, name1 and so on, under one parent. A count of 0 gives an empty
        // list.
        return Enumerable.Range(0, count).Select(i => Make(name + i, parent, wire)).ToList();
    }

    public static RectTransform Rect(string name, Transform parent)
    {
        // Adding a RectTransform to a plain GameObject turns its Transform into a RectTransform.
        return Child(name, parent).AddComponent<RectTransform>();
    }

    static InteractableBuilding Building(string name, Transform parent)
    {
        // The building's own graphics are not needed: the hub only sets its button.
        InteractableBuilding building = Make<InteractableBuilding>(name, parent, active: false);
        building.ButtonPart = Make<Button>("Button", building.transform);
        return building;
    }

    /// <summary>An item asset of the item database (value, and stack size for stackable items).</summary>
    public T Item<T>(int value, string id = null, int maxStack = 99) where T : BaseItem
    {
        // Every item asset made here is added to the item database. Its ID doubles as the Unity
        // object name.
        T item = ScriptableObject.CreateInstance<T>();
        // The counter advances only when no ID is passed. The gold item therefore does not use up
        // a number.
        item.ID = id ?? "item-" + (++m_Ids);
        item.name = item.ID;
        item.Value = value;
        // The name is an inspector field of the asset (the localized key stays empty, so the text is used).
        typeof(BaseItem).GetField("Name", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .SetValue(item, new GameText.GameTextStruct { Text = item.ID });
        // maxStack applies only to stackable items. For equipment and other non-stackable items it
        // is ignored.
        if (item is StackableItem stackable)
        {
            stackable.MaxStackInventory = maxStack;
        }
        Database.ItemDB.AllItems.Add(item);
        return item;
    }

    public ItemStack Stack(BaseItem item, int amount)
    {
        // Stacks made here are not placed in any inventory. Tests add them to market merchandise
        // or pass them to loot and space checks.
        ItemStack stack = ScriptableObject.CreateInstance<ItemStack>();
        stack.InitItemStack(item, amount);
        return stack;
    }

    /// <summary>Total amount of an item in the guild inventory, counted over its stacks.</summary>
    public int Held(BaseItem item)
    {
        // Matches by ID rather than by reference, because each equipment piece in the guild
        // inventory holds its own copy of the item. Stack amounts are summed, giving 0 when no
        // stack matches.
        return Database.GuildInventory.Where(stack => stack.BaseItem.ID == item.ID).Sum(stack => stack.Amount);
    }
}

/// <summary>A world with the hub scene; log output is kept so a test can check that nothing threw.</summary>
public abstract class HubEconomyTest : WorldTest
{
    protected readonly HubEconomyScene Scene;
    /// <summary>
    /// Field initialisers run before the constructor body, so m_Out keeps the writer that was
    /// current before SetOut swaps it.
    /// </summary>
    readonly TextWriter m_Out = Console.Out;
    readonly StringWriter m_Log = new StringWriter();

    protected HubEconomyTest()
    {
        // Output is redirected before the scene is built, so anything written while components
        // wake up during construction is captured too.
        Console.SetOut(m_Log);
        Scene = new HubEconomyScene();
    }

    protected Database Database => Scene.Database;
    protected HubManager Hub => Scene.Hub;

    /// <summary>Fails with the log when a message (Awake, an event handler, a coroutine) logged an exception or error.</summary>
    protected void AssertNothingLogged()
    {
        string log = m_Log.ToString();
        // Looks only for the substrings "Exception: " and "Error: " anywhere in the captured text,
        // and puts the whole log in the failure message.
        Assert.False(log.Contains("Exception: ") || log.Contains("Error: "), log);
    }

    public override void Dispose()
    {
        // The original writer is restored before the base class disposes, so later output goes
        // back to the console.
        Console.SetOut(m_Out);
        base.Dispose();
    }
}


public class HubEconomyShopTests : HubEconomyTest
{
    /// <summary>
    /// Single throws unless exactly one active row shows the item. Rows without an item should be
    /// inactive, since inactive rows are skipped before their stack is read.
    /// </summary>
    static ShopItemUI Row(List<ShopItemUI> rows, BaseItem item)
    {
        return rows.Single(row => row.gameObject.activeSelf && row.ItemUI.ItemStack.BaseItem.ID == item.ID);
    }

    [Fact]
    public void BuyingAtTheMarketPaysTheValueAndMovesTheItemIntoTheGuild()
    {
        ItemMaterial ore = Scene.Item<ItemMaterial>(30);
        // Gold 100 and a 30-value ore: one purchase should leave 70 gold. That is checked in the
        // database and on the hub's gold text.
        Hub.AddGold(100);
        Database.MarketCurrentMerchandise.Add(Scene.Stack(ore, 5));
        TradingWindowUI shop = Scene.OpenMarket();
        ShopItemUI row = Row(shop.BuyShopItems, ore);

        HubEconomyScene.Click(row.BuyButton);

        Assert.Equal(70, Database.Gold);
        Assert.Equal("70", Hub.GoldText.text);
        Assert.Equal(1, Scene.Held(ore));
        Assert.Equal(1, Hub.GetItemAmount(ore));
        // One unit leaves the merchant's stack of 5, leaving 4.
        Assert.Equal(4, Database.MarketCurrentMerchandise[0].Amount);
        // The sell side shows the very stack now in the guild inventory, not a copy.
        Assert.Same(Database.GuildInventory.Single(), Row(shop.SellShopItems, ore).ItemUI.ItemStack);
        AssertNothingLogged();
    }

    [Fact]
    public void SellingAtTheMarketPaysHalfTheValueAndHandsTheItemToTheMerchant()
    {
        ItemMaterial ore = Scene.Item<ItemMaterial>(15);
        // The guild holds 3 ore and the merchant already offers 2. After one sale the guild should
        // hold 2 and the merchant 3.
        Hub.AddItem(ore, 3);
        Database.MarketCurrentMerchandise.Add(Scene.Stack(ore, 2));
        TradingWindowUI shop = Scene.OpenMarket();
        ShopItemUI row = Row(shop.SellShopItems, ore);
        // The sell row shows the value times its SellModifier: 15 x 0.5 = 7.5, rounded to 8.
        Assert.Equal("8", row.ValueText.text);

        HubEconomyScene.Click(row.BuyButton);

        Assert.Equal(8, Database.Gold);
        Assert.Equal(2, Scene.Held(ore));
        Assert.Equal(2, Hub.GetItemAmount(ore));
        // The merchant's stack grows in place, so Merchandise still holds a single stack, now of
        // 3.
        Assert.Equal(3, shop.Merchandise.Single().Amount);
        AssertNothingLogged();
    }

    [Fact]
    public void TheBuyButtonIsOffWhileTheGoldDoesNotCoverOneUnit()
    {
        ItemMaterial ore = Scene.Item<ItemMaterial>(30);
        ItemMaterial gem = Scene.Item<ItemMaterial>(60);
        // 50 gold covers one 30-value ore but not one 60-value gem. The buy buttons' interactable
        // flags show this before any click.
        Hub.AddGold(50);
        Database.MarketCurrentMerchandise.Add(Scene.Stack(ore, 5));
        Database.MarketCurrentMerchandise.Add(Scene.Stack(gem, 5));
        TradingWindowUI shop = Scene.OpenMarket();
        ShopItemUI oreRow = Row(shop.BuyShopItems, ore);
        Assert.True(oreRow.BuyButton.interactable);
        Assert.False(Row(shop.BuyShopItems, gem).BuyButton.interactable);

        HubEconomyScene.Click(oreRow.BuyButton);
        // 50 - 30 = 20, below the 30 one more ore costs, so the ore button switches off too.
        Assert.Equal(20, Database.Gold);
        Assert.False(oreRow.BuyButton.interactable);
        // Both clicks reach non-interactable buttons, so gold, holdings and the merchant's 4 ore
        // are expected to stay as they were.
        HubEconomyScene.Click(oreRow.BuyButton);
        HubEconomyScene.Click(Row(shop.BuyShopItems, gem).BuyButton);

        Assert.Equal(20, Database.Gold);
        Assert.Equal(1, Scene.Held(ore));
        Assert.Equal(0, Scene.Held(gem));
        Assert.Equal(4, Database.MarketCurrentMerchandise[0].Amount);
        AssertNothingLogged();
    }

    [Fact]
    public void BuyingTheOnlyPieceOfEquipmentLeavesItSoldOut()
    {
        BaseWeapon sword = Scene.Item<BaseWeapon>(40);
        Hub.AddGold(100);
        // The offer is kept so its amount can be checked after the purchase drops it to 0.
        ItemStack offer = Scene.Stack(sword, 1);
        Database.MarketCurrentMerchandise.Add(offer);
        TradingWindowUI shop = Scene.OpenMarket();
        ShopItemUI row = Row(shop.BuyShopItems, sword);

        HubEconomyScene.Click(row.BuyButton);

        Assert.Equal(60, Database.Gold);
        Assert.Equal(1, Scene.Held(sword));
        Assert.Equal(0, offer.Amount);
        // A sold-out row stays visible with its sold-out image shown and its button off. The
        // second click below changes nothing: 100 - 40 = 60 gold and one sword.
        Assert.True(row.SoldOutItem.gameObject.activeSelf);
        Assert.False(row.BuyButton.interactable);
        HubEconomyScene.Click(row.BuyButton);
        Assert.Equal(60, Database.Gold);
        Assert.Equal(1, Scene.Held(sword));
        AssertNothingLogged();
    }

    [Fact]
    public void TheMarketShowsItsStockAndOnlyTheOneOffStockThatIsLeft()
    {
        ItemMaterial ore = Scene.Item<ItemMaterial>(10);
        ItemMaterial rareOre = Scene.Item<ItemMaterial>(100);
        ItemMaterial soldOut = Scene.Item<ItemMaterial>(100);
        Database.MarketCurrentMerchandise.Add(Scene.Stack(ore, 5));
        // Regular stock is shown as is. Non-replenishable stock appears only while its amount is
        // above zero, so the empty soldOut stack is left out.
        Database.MarketCurrentNonReplenishableMerchandise.Add(Scene.Stack(rareOre, 1));
        Database.MarketCurrentNonReplenishableMerchandise.Add(Scene.Stack(soldOut, 0));

        TradingWindowUI shop = Scene.OpenMarket();

        Assert.Equal(new[] { ore.ID, rareOre.ID }, shop.Merchandise.Select(stack => stack.BaseItem.ID));
        // Two items are offered, so two of the three buy rows are active.
        Assert.Equal(2, shop.BuyShopItems.Count(row => row.gameObject.activeSelf));
        AssertNothingLogged();
    }

    [Fact]
    public void SoldEquipmentLeavesTheGuildAndIsOfferedAsAPieceOfItsOwn()
    {
        BaseWeapon sword = Scene.Item<BaseWeapon>(40);
        Hub.AddItem(sword, 1);
        // The merchant already has one sword. Selling another adds a second one-piece stack
        // instead of raising the first, and pays half of 40.
        Database.MarketCurrentMerchandise.Add(Scene.Stack(sword, 1));
        TradingWindowUI shop = Scene.OpenMarket();

        HubEconomyScene.Click(Row(shop.SellShopItems, sword).BuyButton);

        Assert.Equal(20, Database.Gold);
        Assert.Empty(Database.GuildInventory);
        Assert.Equal(0, Hub.GetItemAmount(sword));
        Assert.Equal(new[] { 1, 1 }, shop.Merchandise.Select(stack => stack.Amount));
        // Both merchant stacks hold the sword's ID, each with amount 1.
        Assert.All(shop.Merchandise, stack => Assert.Equal(sword.ID, stack.BaseItem.ID));
        AssertNothingLogged();
    }
}

/// <summary>The inventory asset that limits stacks by slots (the party's and the quest's inventory).</summary>
public class HubEconomyInventoryTests : HubEconomyTest
{
    Inventory NewInventory(int limit)
    {
        // A standalone inventory asset with a slot limit. It is not connected to the guild
        // inventory in the database.
        Inventory inventory = ScriptableObject.CreateInstance<Inventory>();
        inventory.InventoryLimit = limit;
        return inventory;
    }

    [Fact]
    public void AddingTopsUpThePartialStackThenOpensFullStacksAndARemainder()
    {
        // Stack size 20 and a limit of 5 slots. After 15 and then 30, the first stack is topped up
        // by 5 to 20, then one full stack of 20 opens and a remainder of 5, for 45 in 3 slots and
        // 2 slots free.
        ItemMaterial ore = Scene.Item<ItemMaterial>(1, maxStack: 20);
        Inventory inventory = NewInventory(5);
        inventory.addItem(ore, 15);

        inventory.addItem(ore, 30);

        Assert.Equal(new[] { 20, 20, 5 }, inventory.Items.Select(stack => stack.Amount));
        Assert.Equal(45, inventory.GetAmountOfItem(ore.ID));
        Assert.Equal(2, inventory.GetFreeSpace());
    }

    [Fact]
    public void EquipmentTakesOneSlotPerPiece()
    {
        BaseWeapon sword = Scene.Item<BaseWeapon>(1);
        Inventory inventory = NewInventory(3);

        // Each sword takes a slot, so 3 fit into 3 slots and 4 do not. After two are added, one
        // slot is left.
        Assert.True(inventory.EnoughSpaceForItem(sword, 3));
        Assert.False(inventory.EnoughSpaceForItem(sword, 4));
        inventory.addItem(sword, 2);

        Assert.Equal(new[] { 1, 1 }, inventory.Items.Select(stack => stack.Amount));
        // Each added piece gets its own item object, like equipment in the guild inventory.
        Assert.NotSame(inventory.Items[0].BaseItem, inventory.Items[1].BaseItem);
        Assert.True(inventory.EnoughSpaceForOneEquipment());
        Assert.False(inventory.EnoughSpaceForItem(sword, 2));
    }

    [Fact]
    public void TheSpaceCheckCountsRoomInThePartialStackAndAgreesWithTheMostThatFits()
    {
        ItemMaterial ore = Scene.Item<ItemMaterial>(1, maxStack: 20);
        // Limit 3 with one stack of 15 in use, leaving 2 free slots.
        Inventory inventory = NewInventory(3);
        inventory.addItem(ore, 15);

        // 5 fit into the stack of 15 and 20 into each of the 2 free slots.
        Assert.Equal(45, inventory.GetMaxAddableAmountForStackItem(ore));
        // Adding 45 needs 2 new stacks: 5 go into the existing one, then 20 into each new one.
        Assert.Equal(2, inventory.GetStackAmountForStackItem(ore, 45));
        Assert.True(inventory.EnoughSpaceForItem(ore, 45));
        Assert.False(inventory.EnoughSpaceForItem(ore, 46));
    }

    [Fact]
    public void LootNeedsTheSlotsOfAllItsStacksTogether()
    {
        ItemMaterial ore = Scene.Item<ItemMaterial>(1, maxStack: 20);
        BaseWeapon sword = Scene.Item<BaseWeapon>(1);
        Inventory inventory = NewInventory(3);

        // 30 ore need 2 slots of 20, and a sword needs one more, which is exactly 3. A second
        // sword would need 4.
        Assert.True(inventory.EnoughSpaceForLoot(new List<ItemStack> { Scene.Stack(ore, 30), Scene.Stack(sword, 1) }));
        Assert.False(inventory.EnoughSpaceForLoot(new List<ItemStack> { Scene.Stack(ore, 30), Scene.Stack(sword, 2) }));
    }

    [Fact]
    public void RemovingTakesStacksInOrderAndRemovingMoreThanHeldEmptiesTheItem()
    {
        ItemMaterial ore = Scene.Item<ItemMaterial>(1, maxStack: 20);
        ItemMaterial herb = Scene.Item<ItemMaterial>(1, maxStack: 20);
        Inventory inventory = NewInventory(5);
        // 25 ore become stacks of 20 and 5, and the herbs take a third slot.
        inventory.addItem(ore, 25);
        inventory.addItem(herb, 4);

        // Removing 22 empties the first ore stack of 20 and takes 2 from the next, leaving 3. With
        // its stack gone, only two stacks remain.
        inventory.removeItem(ore, 22);
        Assert.Equal(3, inventory.GetAmountOfItem(ore.ID));
        Assert.Equal(2, inventory.Items.Count);

        // Asking for 10 with 3 held removes the ore entirely instead of failing, and FindItem then
        // returns null.
        inventory.removeItem(ore, 10);
        Assert.Equal(0, inventory.GetAmountOfItem(ore.ID));
        Assert.Null(inventory.FindItem(ore.ID));

        // The stack overload also accepts more than the stack holds: 9 from 4 herbs empties the
        // inventory.
        inventory.removeItem(inventory.FindItem(herb.ID), 9);
        Assert.Empty(inventory.Items);
    }
}

/// <summary>The guild's own inventory and gold, kept in the database and changed through the hub manager.</summary>
public class HubEconomyGuildInventoryTests : HubEconomyTest
{
    [Fact]
    public void StackableItemsGoIntoOneStackWithoutLimitAndTheTallyFollows()
    {
        // A stack size of 10 is given, yet the guild inventory keeps 8 + 7 = 15 in the one stack
        // AddItem returned both times.
        ItemMaterial ore = Scene.Item<ItemMaterial>(1, maxStack: 10);

        ItemStack first = Hub.AddItem(ore, 8);
        ItemStack second = Hub.AddItem(ore, 7);

        Assert.Same(first, second);
        Assert.Equal(15, Database.GuildInventory.Single().Amount);
        Assert.Equal(15, Hub.GetItemAmount(ore));
    }

    [Fact]
    public void EquipmentGetsOneStackPerPieceEachWithItsOwnItem()
    {
        BaseWeapon sword = Scene.Item<BaseWeapon>(1);
        // The slot on the registered asset lets the test check that each piece gets its own slot
        // objects, not shared ones.
        sword.EquipmentEnhancementSlots.Add(new BaseEquipment.EquipmentEnhancementSlot());

        Hub.AddItem(sword, 2);

        Assert.Equal(new[] { 1, 1 }, Database.GuildInventory.Select(stack => stack.Amount));
        // Both stacks carry separate copies of the sword. Counting by ID still gives 2.
        BaseWeapon a = (BaseWeapon)Database.GuildInventory[0].BaseItem, b = (BaseWeapon)Database.GuildInventory[1].BaseItem;
        Assert.NotSame(a, b);
        Assert.NotSame(a.EquipmentEnhancementSlots[0], b.EquipmentEnhancementSlots[0]);
        Assert.Equal(2, Hub.GetItemAmount(sword));
    }

    [Fact]
    public void TheGoldItemIsKeptAsGoldAndNotAsAStack()
    {
        // The gold item, made in the constructor with the fixed gold ID.
        BaseItem gold = Scene.Table.GoldItem;

        // Adding gold returns no stack and raises Database.Gold. Removing it without a stack also
        // returns null, leaving 50 - 20 = 30 and no inventory entry.
        Assert.Null(Hub.AddItem(gold, 50));
        Assert.Equal(50, Database.Gold);
        Assert.Equal(50, Hub.GetItemAmount(gold));
        Assert.Null(Hub.RemoveItemStackless(gold, 20));

        Assert.Equal(30, Hub.GetGold());
        Assert.Empty(Database.GuildInventory);
    }

    [Fact]
    public void RemovingMoreThanAStackHoldsDropsTheStackAndTheTallyStopsAtZero()
    {
        ItemMaterial ore = Scene.Item<ItemMaterial>(1);
        BaseWeapon sword = Scene.Item<BaseWeapon>(1);
        // Three ore in one stack and two swords in two one-piece stacks.
        ItemStack ores = Hub.AddItem(ore, 3);
        Hub.AddItem(sword, 2);

        // Removing 5 from a stack of 3 drops that stack and leaves the ore count at 0 rather than
        // below it.
        Hub.RemoveItem(ores, 5);
        Hub.RemoveItem(Database.GuildInventory.First(stack => stack.BaseItem.ID == sword.ID), 5);

        Assert.Equal(0, Hub.GetItemAmount(ore));
        Assert.Equal(0, Scene.Held(ore));
        // A piece of equipment is one stack: only that one goes.
        Assert.Equal(1, Scene.Held(sword));
        Assert.Equal(1, Hub.GetItemAmount(sword));
    }

    [Fact]
    public void RemovingWithoutAStackTakesFromTheFirstStackOrOnePiecePerUnit()
    {
        ItemMaterial ore = Scene.Item<ItemMaterial>(1);
        BaseWeapon sword = Scene.Item<BaseWeapon>(1);
        Hub.AddItem(ore, 5);
        Hub.AddItem(sword, 2);

        // Stackless removal of ore takes 2 from the one stack, 5 - 2 = 3. For swords it takes one
        // piece per unit, and 3 asked for with 2 held removes both.
        Hub.RemoveItemStackless(ore, 2);
        Hub.RemoveItemStackless(sword, 3);

        Assert.Equal(3, Scene.Held(ore));
        Assert.Equal(3, Hub.GetItemAmount(ore));
        Assert.Equal(0, Scene.Held(sword));
        Assert.Equal(0, Hub.GetItemAmount(sword));
    }

    [Fact]
    public void AnExactSearchTellsEquipmentApartByItsGems()
    {
        BaseWeapon sword = Scene.Item<BaseWeapon>(1);
        sword.EquipmentEnhancementSlots.Add(new BaseEquipment.EquipmentEnhancementSlot());
        EnhancementGem ruby = Scene.Item<EnhancementGem>(1);
        Hub.AddItem(sword, 2);
        // Only the first piece gets a ruby in its slot, set on its own copy of the sword.
        ItemStack gemmed = Database.GuildInventory[0];
        ((BaseWeapon)gemmed.BaseItem).EquipmentEnhancementSlots[0].EnhancementGem = ruby;

        // The exact search for the plain sword skips the gemmed piece and returns the second
        // stack. The loose search matches by item and returns the first stack. Searching exactly
        // with the gemmed copy finds its own stack.
        Assert.Same(Database.GuildInventory[1], Hub.FindItem(sword, true));
        Assert.Same(gemmed, Hub.FindItem(sword, false));
        Assert.Same(gemmed, Hub.FindItem(gemmed.BaseItem, true));
    }
}

public class HubEconomyCraftingTests : HubEconomyTest
{
    [Fact]
    public void CraftingAPotionConsumesIngredientsAndGoldAndAddsThePotion()
    {
        ItemMaterial herb = Scene.Item<ItemMaterial>(5);
        ItemMaterial water = Scene.Item<ItemMaterial>(1);
        Consumable potion = Scene.Item<Consumable>(40);
        // Gold 50, 5 herbs and 1 water against a recipe costing 20 gold, 2 herbs and 1 water.
        Hub.AddItem(herb, 5);
        Hub.AddItem(water, 1);
        Hub.AddGold(50);
        CraftingWindowUI window = Scene.OpenCrafting(new List<CraftingRecipe> { Scene.Recipe(potion, 20, (herb, 2), (water, 1)) });
        // No recipe row is selected yet, so the craft button starts off.
        Assert.False(window.CraftButton.interactable);

        HubEconomyScene.Click(window.CraftingItemUIs[0]);
        HubEconomyScene.Click(window.CraftButton);

        // 50 - 20 = 30 gold, herbs 5 - 2 = 3, and the one water is spent.
        Assert.Equal(30, Database.Gold);
        Assert.Equal(3, Scene.Held(herb));
        Assert.Equal(0, Scene.Held(water));
        Assert.Equal(1, Scene.Held(potion));
        Assert.Equal(1, Hub.GetItemAmount(potion));
        Assert.True(Database.StoryPointReached(StoryManager.StoryPoints.FIRST_POTION_CRAFTED));
        // The effect screen's item view shows the crafted potion.
        Assert.Equal(potion.ID, window.HubEffectScreenUI.ItemUI.ItemStack.BaseItem.ID);
        // The one water is used up: the recipe cannot be made again.
        Assert.False(window.CraftButton.interactable);
        AssertNothingLogged();
    }

    [Fact]
    public void WithoutEnoughIngredientsOrGoldTheCraftButtonStaysOff()
    {
        ItemMaterial herb = Scene.Item<ItemMaterial>(5);
        Consumable potion = Scene.Item<Consumable>(40);
        Consumable elixir = Scene.Item<Consumable>(90);
        // 3 herbs and 25 gold. The elixir recipe needs 30 gold, and the potion recipe 10 gold and
        // 2 herbs.
        Hub.AddItem(herb, 3);
        Hub.AddGold(25);
        CraftingRecipe potionRecipe = Scene.Recipe(potion, 10, (herb, 2));
        CraftingRecipe elixirRecipe = Scene.Recipe(elixir, 30, (herb, 1));
        CraftingWindowUI window = Scene.OpenCrafting(new List<CraftingRecipe> { potionRecipe, elixirRecipe });
        // Finds the row showing a recipe. Single throws unless exactly one row has it.
        CraftingItemUI Row(CraftingRecipe recipe) => window.CraftingItemUIs.Single(row => row.CraftingRecipe == recipe);

        HubEconomyScene.Click(Row(elixirRecipe));
        // The elixir is blocked by gold alone: 25 is below 30 even though the one herb is there.
        Assert.False(window.CraftButton.interactable);
        HubEconomyScene.Click(Row(potionRecipe));
        Assert.True(window.CraftButton.interactable);
        // Two potions need 4 herbs and 20 gold.
        window.AddAmount(1);
        Assert.False(window.CraftButton.interactable);
        // With the amount at 2 the craft button is off. Clicking it should change neither herbs
        // nor gold, and no potion appears.
        HubEconomyScene.Click(window.CraftButton);

        Assert.Equal(3, Scene.Held(herb));
        Assert.Equal(25, Database.Gold);
        Assert.Equal(0, Scene.Held(potion));
        // Back to one potion: 2 herbs and 10 gold are covered, so the button turns on again.
        window.AddAmount(-1);
        Assert.True(window.CraftButton.interactable);
        AssertNothingLogged();
    }

    [Fact]
    public void OnlyCraftableHidesTheRecipesThatCannotBeMade()
    {
        ItemMaterial herb = Scene.Item<ItemMaterial>(5);
        Consumable potion = Scene.Item<Consumable>(40);
        Consumable elixir = Scene.Item<Consumable>(90);
        Hub.AddItem(herb, 2);
        // Zero gold cost, so only herbs decide: 2 herbs allow the potion (needs 2) but not the
        // elixir (needs 3).
        CraftingRecipe potionRecipe = Scene.Recipe(potion, 0, (herb, 2));
        CraftingRecipe elixirRecipe = Scene.Recipe(elixir, 0, (herb, 3));
        CraftingWindowUI window = Scene.OpenCrafting(new List<CraftingRecipe> { potionRecipe, elixirRecipe });
        Assert.Equal(2, window.CraftingItemUIs.Count(row => row.gameObject.activeSelf));

        // Setting isOn raises onValueChanged, which the scene wired to OnOnlyCraftableToggle, so
        // the rows are refiltered at once.
        window.ShowOnlyCraftableToggle.isOn = true;

        Assert.Equal(new[] { potionRecipe }, window.CraftingItemUIs.Where(row => row.gameObject.activeSelf).Select(row => row.CraftingRecipe));
        AssertNothingLogged();
    }

    [Fact]
    public void CraftedEquipmentTakesOverTheGemsOfTheEquipmentItIsMadeFrom()
    {
        BaseWeapon oldSword = Scene.Item<BaseWeapon>(20);
        BaseWeapon newSword = Scene.Item<BaseWeapon>(80);
        // Both swords get one enhancement slot so a gem can carry over from the old sword to the
        // new one.
        newSword.EquipmentEnhancementSlots.Add(new BaseEquipment.EquipmentEnhancementSlot());
        oldSword.EquipmentEnhancementSlots.Add(new BaseEquipment.EquipmentEnhancementSlot());
        EnhancementGem ruby = Scene.Item<EnhancementGem>(10);
        ItemMaterial ore = Scene.Item<ItemMaterial>(5);
        Hub.AddItem(oldSword, 2);
        ((BaseWeapon)Database.GuildInventory[0].BaseItem).EquipmentEnhancementSlots[0].EnhancementGem = ruby;
        Hub.AddItem(ore, 5);
        Hub.AddGold(100);
        CraftingWindowUI window = Scene.OpenCrafting(new List<CraftingRecipe> { Scene.Recipe(newSword, 30, (oldSword, 1), (ore, 2)) });

        HubEconomyScene.Click(window.CraftingItemUIs[0]);
        // Amount 2 costs 60 gold, 2 old swords and 4 ore, leaving 100 - 60 = 40 gold and 5 - 4 = 1
        // ore.
        window.AddAmount(1);
        HubEconomyScene.Click(window.CraftButton);

        Assert.Equal(40, Database.Gold);
        Assert.Equal(0, Scene.Held(oldSword));
        Assert.Equal(1, Scene.Held(ore));
        List<BaseWeapon> crafted = Database.GuildInventory.Where(stack => stack.BaseItem.ID == newSword.ID).Select(stack => (BaseWeapon)stack.BaseItem).ToList();
        Assert.Equal(2, crafted.Count);
        // The first crafted sword takes the ruby of the first old sword and the second stays
        // empty. The registered newSword asset itself gets no gem.
        Assert.Equal(ruby.ID, crafted[0].EquipmentEnhancementSlots[0].EnhancementGem.ID);
        Assert.Null(crafted[1].EquipmentEnhancementSlots[0].EnhancementGem);
        Assert.Null(newSword.EquipmentEnhancementSlots[0].EnhancementGem);
        Assert.Equal(2, Hub.GetItemAmount(newSword));
        Assert.True(Database.StoryPointReached(StoryManager.StoryPoints.FIRST_ITEM_CRAFTED));
        AssertNothingLogged();
    }
}

public class HubEconomyEquipmentTests : HubEconomyTest
{
    [Fact]
    public void EquippingAWeaponTakesItFromTheGuildAndUnequippingGivesItBack()
    {
        BaseWeapon sword = Scene.Item<BaseWeapon>(50);
        // The weapon type matches the knight's class, so the drop is accepted.
        sword.WeaponType = BaseWeapon.WeaponTypes.SWORDSHIELD;
        Hub.AddItem(sword, 1);
        Character knight = Scene.Adventurer(BaseWeapon.WeaponTypes.SWORDSHIELD, BaseArmor.WeightClasses.HEAVY);
        EquipmentWindowUI window = Scene.OpenEquipment(knight);

        // Dragging a guild-inventory view onto the weapon slot equips the sword and removes its
        // stack from the guild.
        HubEconomyScene.Drag(Scene.InventoryItem(Database.GuildInventory[0], window), window.Weapon);

        Assert.Equal(sword.ID, knight.EquippedWeapon.ID);
        Assert.Empty(Database.GuildInventory);
        Assert.Equal(0, Hub.GetItemAmount(sword));
        Assert.True(window.Weapon.ItemUI.gameObject.activeSelf);

        // Unequipping puts the sword back into the guild inventory and hides the slot's item view.
        window.UnEquipWeapon();

        Assert.Null(knight.EquippedWeapon);
        Assert.Equal(1, Scene.Held(sword));
        Assert.Equal(1, Hub.GetItemAmount(sword));
        Assert.False(window.Weapon.ItemUI.gameObject.activeSelf);
        AssertNothingLogged();
    }

    [Fact]
    public void EquippingASecondWeaponSendsTheFirstBackToTheGuild()
    {
        BaseWeapon sword = Scene.Item<BaseWeapon>(50);
        BaseWeapon betterSword = Scene.Item<BaseWeapon>(90);
        Hub.AddItem(sword, 1);
        Hub.AddItem(betterSword, 1);
        Character knight = Scene.Adventurer(BaseWeapon.WeaponTypes.SWORDSHIELD, BaseArmor.WeightClasses.HEAVY);
        EquipmentWindowUI window = Scene.OpenEquipment(knight);
        // The first drag equips the plain sword. The better sword then becomes GuildInventory[0],
        // so the second drag picks it.
        HubEconomyScene.Drag(Scene.InventoryItem(Database.GuildInventory[0], window), window.Weapon);

        HubEconomyScene.Drag(Scene.InventoryItem(Database.GuildInventory[0], window), window.Weapon);

        Assert.Equal(betterSword.ID, knight.EquippedWeapon.ID);
        // The replaced sword is back in the guild as its only stack, and the slot shows the better
        // sword.
        Assert.Equal(new[] { sword.ID }, Database.GuildInventory.Select(stack => stack.BaseItem.ID));
        Assert.Equal(1, Hub.GetItemAmount(sword));
        Assert.Equal(0, Hub.GetItemAmount(betterSword));
        Assert.Equal(betterSword.ID, window.Weapon.ItemUI.ItemStack.BaseItem.ID);
        AssertNothingLogged();
    }

    [Fact]
    public void AnAccessoryDropsOntoAnAccessorySlotButAWeaponDoesNot()
    {
        BaseAccessoir ring = Scene.Item<BaseAccessoir>(20);
        BaseWeapon bow = Scene.Item<BaseWeapon>(20);
        bow.WeaponType = BaseWeapon.WeaponTypes.BOW;
        Hub.AddItem(ring, 1);
        Hub.AddItem(bow, 1);
        Character archer = Scene.Adventurer(BaseWeapon.WeaponTypes.BOW, BaseArmor.WeightClasses.LIGHT);
        EquipmentWindowUI window = Scene.OpenEquipment(archer);

        // GuildInventory[1] is the bow. An accessory slot refuses it, so neither the accessory nor
        // the weapon changes.
        HubEconomyScene.Drag(Scene.InventoryItem(Database.GuildInventory[1], window), window.AccessoirA);
        Assert.Null(archer.Accessoir1);
        Assert.Null(archer.EquippedWeapon);

        HubEconomyScene.Drag(Scene.InventoryItem(Database.GuildInventory[0], window), window.AccessoirA);

        Assert.Equal(ring.ID, archer.Accessoir1.ID);
        // Once the ring is equipped, only the bow is left in the guild.
        Assert.Equal(new[] { bow.ID }, Database.GuildInventory.Select(stack => stack.BaseItem.ID));
        AssertNothingLogged();
    }

    [Fact]
    public void AWeaponOfAnotherClassIsRefusedAndStaysInTheGuild()
    {
        BaseWeapon staff = Scene.Item<BaseWeapon>(20);
        // A staff does not match the sword-and-shield class, so the drag is refused and the staff
        // stays in the guild.
        staff.WeaponType = BaseWeapon.WeaponTypes.STAFF;
        Hub.AddItem(staff, 1);
        Character knight = Scene.Adventurer(BaseWeapon.WeaponTypes.SWORDSHIELD, BaseArmor.WeightClasses.HEAVY);
        EquipmentWindowUI window = Scene.OpenEquipment(knight);

        HubEconomyScene.Drag(Scene.InventoryItem(Database.GuildInventory[0], window), window.Weapon);

        Assert.Null(knight.EquippedWeapon);
        Assert.Equal(1, Scene.Held(staff));
        AssertNothingLogged();
    }

    [Fact]
    public void TheControllerPickerOfAConsumableSlotOffersNoAccessory()
    {
        BaseAccessoir ring = Scene.Item<BaseAccessoir>(20);
        Hub.AddItem(ring, 1);
        Character archer = Scene.Adventurer(BaseWeapon.WeaponTypes.BOW, BaseArmor.WeightClasses.LIGHT);
        EquipmentWindowUI window = Scene.OpenEquipment(archer);
        // The picker must be attached to the window before the controller button is pressed on a
        // slot.
        ControllerEquipmentWindow picker = Scene.EquipmentPicker(window);

        // On an accessory slot the picker lists the ring as its single active line. On a
        // consumable slot it lists nothing.
        window.OnControllerSouthButton(window.AccessoirA);
        Assert.Equal(ring.ID, picker.ControllerEquipmentLineUIs.Single(line => line.gameObject.activeSelf).ItemUI.ItemStack.BaseItem.ID);

        window.OnControllerSouthButton(window.ItemA);

        Assert.DoesNotContain(picker.ControllerEquipmentLineUIs, line => line.gameObject.activeSelf);
        AssertNothingLogged();
    }
}

/// <summary>Reading books from the guild inventory of the adventurer overview.</summary>
public class HubEconomyBookTests : HubEconomyTest
{
    [Fact]
    public void ARightClickOnASkillBookTeachesTheSkillOnceAndTakesOneBookFromTheGuild()
    {
        SkillBook book = Scene.Item<SkillBook>(30);
        // The book teaches a fresh ActiveSkill whose ID the test can read back from the learned
        // skills.
        book.Skill = ScriptableObject.CreateInstance<ActiveSkill>();
        book.Skill.ID = "fireball";
        Hub.AddItem(book, 2);
        Character mage = Scene.Adventurer(BaseWeapon.WeaponTypes.STAFF, BaseArmor.WeightClasses.LIGHT);
        AdventurerOverviewEquipment overview = Scene.OpenGuildInventory(mage);
        // Right-button event data, sent straight to the first inventory row's context-menu
        // handler.
        var rightClick = new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Right };

        // One right click teaches the skill and uses up one of the two books.
        overview.ItemUIs[0].GetComponent<GuildInventoryContextMenuHandler>().OnPointerClick(rightClick);

        Assert.Equal(new[] { "fireball" }, mage.GetLearnedSkills().Select(skill => skill.ID));
        Assert.Equal(1, Scene.Held(book));

        // The skill is known now, so the second book is not read.
        overview.ItemUIs[0].GetComponent<GuildInventoryContextMenuHandler>().OnPointerClick(rightClick);

        // The second right click is expected to leave one learned skill and one book.
        Assert.Single(mage.GetLearnedSkills());
        Assert.Equal(1, Scene.Held(book));
        AssertNothingLogged();
    }
}

public class HubEconomyBlacksmithTests : HubEconomyTest
{
    [Fact]
    public void SettingAGemIntoAWeaponConsumesTheGem()
    {
        BaseWeapon sword = Scene.Item<BaseWeapon>(50);
        sword.EquipmentEnhancementSlots.Add(new BaseEquipment.EquipmentEnhancementSlot());
        EnhancementGem ruby = Scene.Item<EnhancementGem>(10);
        // The ruby may go into weapons, so the picker offers it for the sword.
        ruby.EnhancableEquipment.Add(EnhancementGem.EnhancementTypes.WEAPON);
        Hub.AddItem(sword, 1);
        Hub.AddItem(ruby, 2);
        EnhancementWindowUI window = Scene.OpenEnhancement();
        // The sword copy held by the guild stack, which is the one the window should select and
        // enhance.
        BaseWeapon guildSword = (BaseWeapon)Database.GuildInventory[0].BaseItem;

        HubEconomyScene.Click(window.EnhancementItemLineUIs[0]);
        Assert.Same(guildSword, window.CurrentSelectedEquipment);
        // Confirm stays off until a gem is chosen for a slot.
        Assert.False(window.ConfirmEnhancementButton.interactable);
        // Press Add on the first gem slot to open the picker, choose the first gem line, then
        // confirm, which closes the picker.
        HubEconomyScene.Click(window.EnhancementSlotUIs[0].AddButton);
        EnhancementGemSelectionWindowUI picker = window.EnhancementGemSelectionWindowUI;
        Assert.True(picker.gameObject.activeSelf);
        HubEconomyScene.Click(picker.EnhancementGemSelectionLines[0]);
        HubEconomyScene.Click(picker.ConfirmButton);
        Assert.False(picker.gameObject.activeSelf);
        // Confirming sets the ruby into the guild's sword and uses up one of the two rubies.
        // Confirm is then off again.
        HubEconomyScene.Click(window.ConfirmEnhancementButton);

        Assert.Equal(ruby.ID, guildSword.EquipmentEnhancementSlots[0].EnhancementGem.ID);
        Assert.Equal(1, Scene.Held(ruby));
        Assert.Equal(1, Hub.GetItemAmount(ruby));
        Assert.False(window.ConfirmEnhancementButton.interactable);
        AssertNothingLogged();
    }

    [Fact]
    public void ThePickerOffersTheGemsForTheKindOfGearAndEveryGemForAnAccessory()
    {
        BaseArmor mail = Scene.Item<BaseArmor>(50);
        mail.EquipmentEnhancementSlots.Add(new BaseEquipment.EquipmentEnhancementSlot());
        BaseAccessoir ring = Scene.Item<BaseAccessoir>(50);
        ring.EquipmentEnhancementSlots.Add(new BaseEquipment.EquipmentEnhancementSlot());
        EnhancementGem ruby = Scene.Item<EnhancementGem>(10);
        // The ruby is limited to weapons and the jade to armour. For the ring, an accessory, the
        // test expects both.
        ruby.EnhancableEquipment.Add(EnhancementGem.EnhancementTypes.WEAPON);
        EnhancementGem jade = Scene.Item<EnhancementGem>(10);
        jade.EnhancableEquipment.Add(EnhancementGem.EnhancementTypes.ARMOR);
        Hub.AddItem(mail, 1);
        Hub.AddItem(ring, 1);
        Hub.AddItem(ruby, 1);
        Hub.AddItem(jade, 1);
        EnhancementWindowUI window = Scene.OpenEnhancement();
        EnhancementGemSelectionWindowUI picker = window.EnhancementGemSelectionWindowUI;
        // IDs of the offered gems, sorted so the check does not depend on line order.
        List<string> Offered() => picker.EnhancementGemSelectionLines.Where(line => line.gameObject.activeSelf).Select(line => line.EnhancementGem.ID).OrderBy(id => id).ToList();
        // Finds the active gear line showing the item, matched by ID because the guild holds
        // copies.
        EnhancementItemLineUI Line(BaseItem item) => window.EnhancementItemLineUIs.Single(line => line.gameObject.activeSelf && line.BaseEquipment.ID == item.ID);

        HubEconomyScene.Click(Line(mail));
        HubEconomyScene.Click(window.EnhancementSlotUIs[0].AddButton);
        Assert.Equal(new[] { jade.ID }, Offered());
        // Cancel closes the picker before the ring is selected.
        picker.Cancel();

        HubEconomyScene.Click(Line(ring));
        HubEconomyScene.Click(window.EnhancementSlotUIs[0].AddButton);
        Assert.Equal(new[] { ruby.ID, jade.ID }.OrderBy(id => id), Offered());
        AssertNothingLogged();
    }
}

public class HubEconomyGuildUpgradeTests : HubEconomyTest
{
    [Fact]
    public void ResearchingAnUpgradePaysOnceAndAppliesItWhenTheDaysHavePassed()
    {
        GuildUpgrade partySize = Scene.Upgrade(GuildUpgrade.UpgradeTypes.PARTY_SIZE, 200, 2);
        // Reputation 100 meets the barely-known rank of the table. Party size starts at 4, and 300
        // gold covers the 200 cost.
        Database.Reputation = 100;
        Database.MaxPartySize = 4;
        Hub.AddGold(300);
        GuildUpgradeWindowUI window = Scene.OpenProposals(new[] { partySize });
        GuildUpgradeLineUI line = window.BarelyKnownUpgradesLinesUI[0];
        Assert.True(line.Interactable);

        // Clicking the line starts the research: 300 - 200 = 100 gold, the line turns off and
        // shows its researching marker.
        HubEconomyScene.Click(line);

        GuildUpgrade research = Database.CurrentResearch;
        Assert.Equal(partySize.ID, research.ID);
        Assert.Equal(100, Database.Gold);
        Assert.False(line.Interactable);
        Assert.True(line.ResearchingObject.activeSelf);
        // The counter shows 2, the research length of this upgrade.
        Assert.Equal("2", Hub.ProposalCounterText.text);

        // After one of two days the research is still running and party size is unchanged.
        Hub.UpdateResearch(1);
        Assert.Same(research, Database.CurrentResearch);
        Assert.Equal(4, Database.MaxPartySize);
        // The second day completes it: research is cleared, the upgrade is marked researched and
        // party size goes from 4 to 5, with no further gold taken.
        Hub.UpdateResearch(1);

        Assert.Null(Database.CurrentResearch);
        Assert.True(research.Researched);
        Assert.Equal(5, Database.MaxPartySize);
        Assert.True(Hub.DoesGuildHaveUpgrade(partySize));
        Assert.Equal(100, Database.Gold);
        AssertNothingLogged();
    }

    [Fact]
    public void AnUpgradeCanOnlyBeStartedWithTheGoldTheRankAndItsPrerequisites()
    {
        GuildUpgrade supplies = Scene.Upgrade(GuildUpgrade.UpgradeTypes.EXTRA_SUPPLIES, 100, 0);
        // The spyglass requires supplies. The leader upgrade belongs to the recognized rank, which
        // needs 300 points.
        GuildUpgrade spyglass = Scene.Upgrade(GuildUpgrade.UpgradeTypes.SPYGLASS, 50, 0, supplies);
        GuildUpgrade leader = Scene.Upgrade(GuildUpgrade.UpgradeTypes.PARTY_LEADER_RESEARCH, 10, 0);
        Database.Reputation = 100;
        // 90 gold is short of the 100 that supplies cost, so all three lines start off.
        Hub.AddGold(90);
        GuildUpgradeWindowUI window = Scene.OpenProposals(new[] { supplies, spyglass }, new[] { leader });
        GuildUpgradeLineUI suppliesLine = window.BarelyKnownUpgradesLinesUI[0], spyglassLine = window.BarelyKnownUpgradesLinesUI[1];
        GuildUpgradeLineUI leaderLine = window.RecognizedUpgradesLinesUI[0];
        Assert.False(suppliesLine.Interactable);
        Assert.False(spyglassLine.Interactable);
        Assert.False(leaderLine.Interactable);
        // The leader line's name is hidden while its rank is not reached.
        Assert.Equal("??????", leaderLine.UpgradeText.text);

        // All three clicks reach lines that are off, so gold stays 90 and no research starts.
        HubEconomyScene.Click(suppliesLine);
        HubEconomyScene.Click(spyglassLine);
        HubEconomyScene.Click(leaderLine);
        Assert.Equal(90, Database.Gold);
        Assert.Null(Database.CurrentResearch);

        Hub.AddGold(10);
        // UpdateUI re-evaluates the lines after the gold change, so supplies becomes clickable at
        // exactly 100 gold.
        window.UpdateUI();
        HubEconomyScene.Click(suppliesLine);

        // A research of no days is done at once and opens its follow-up.
        Assert.Equal(0, Database.Gold);
        // Completing supplies unlocks 5 extra supplies and shows its check mark.
        Assert.Equal(5, Database.UnlockedExtraSupplies);
        Assert.True(suppliesLine.CheckMarkObject.activeSelf);
        Hub.AddGold(50);
        // With supplies done and 50 gold, the spyglass opens. The leader line stays off because
        // reputation is still below 300.
        window.UpdateUI();
        Assert.True(spyglassLine.Interactable);
        Assert.False(leaderLine.Interactable);
        AssertNothingLogged();
    }

    [Fact]
    public void AResearchThatWasReplacedCostsNothingWhenTakenUpAgain()
    {
        GuildUpgrade supplies = Scene.Upgrade(GuildUpgrade.UpgradeTypes.EXTRA_SUPPLIES, 100, 3);
        GuildUpgrade spyglass = Scene.Upgrade(GuildUpgrade.UpgradeTypes.SPYGLASS, 150, 2);
        Database.Reputation = 100;
        Hub.AddGold(500);
        GuildUpgradeWindowUI window = Scene.OpenProposals(new[] { supplies, spyglass });
        GuildUpgradeLineUI suppliesLine = window.BarelyKnownUpgradesLinesUI[0], spyglassLine = window.BarelyKnownUpgradesLinesUI[1];
        // Supplies costs 100 of 500 gold and runs for 3 days. One day passes before switching.
        HubEconomyScene.Click(suppliesLine);
        Hub.UpdateResearch(1);

        // With a research running, starting another asks first; the answer 0 confirms.
        spyglassLine.HandleOption(0);
        // Switching to the spyglass charges its 150, leaving 250.
        Assert.Equal(spyglass.ID, Database.CurrentResearch.ID);
        Assert.Equal(250, Database.Gold);
        // Taking supplies up again costs nothing, and it keeps only the 3 - 1 = 2 days it had
        // left.
        suppliesLine.HandleOption(0);

        Assert.Equal(250, Database.Gold);
        Assert.Equal(supplies.ID, Database.CurrentResearch.ID);
        Assert.Equal(2, Database.CurrentResearch.ResearchLength);
        // Two days finish supplies. The spyglass was dropped before finishing, so no scout upgrade
        // is granted.
        Hub.UpdateResearch(2);
        Assert.Equal(5, Database.UnlockedExtraSupplies);
        Assert.False(Database.ScoutUpgrade);
        AssertNothingLogged();
    }
}

public class HubEconomyExpensesTests : HubEconomyTest
{
    [Fact]
    public void TheWeeklyExpensesAreTheWagesOfAllRecruitedAdventurers()
    {
        Trait expensive = ScriptableObject.CreateInstance<Trait>();
        // This fixed trait ID is registered in the characters database before AddTrait. The test
        // expects this trait alone to raise the diva's wage.
        expensive.ID = "8efec870-ee61-4637-a2f4-485faf339dd4";
        Database.CharactersDB.AllTraits.Add(expensive);
        Character novice = Scene.Adventurer(BaseWeapon.WeaponTypes.BOW, BaseArmor.WeightClasses.LIGHT, level: 1);
        Character veteran = Scene.Adventurer(BaseWeapon.WeaponTypes.STAFF, BaseArmor.WeightClasses.LIGHT, level: 3);
        Character diva = Scene.Adventurer(BaseWeapon.WeaponTypes.STAFF, BaseArmor.WeightClasses.LIGHT, level: 3);
        diva.AddTrait(expensive);
        // No characters are set yet, so expenses are 0.
        Assert.Equal(0, Hub.GetTotalExpenses());

        // Expenses only count once the characters are set in the database.
        Database.SetCharacters(new List<Character> { novice, veteran, diva });

        // 10 per rank times (level + 1): 20 and 40, and 40 x 1.5 for the costly trait.
        Assert.Equal(20 + 40 + 60, Hub.GetTotalExpenses());
    }
}

public class HubEconomyPromotionTests : HubEconomyTest
{
    /// <summary>
    /// Every recruit has strength 7 and a growth grade for strength. The tests set the matching
    /// growth value in the table.
    /// </summary>
    Character Recruit(string strengthGrowth)
    {
        Character character = Scene.Adventurer(BaseWeapon.WeaponTypes.SWORDSHIELD, BaseArmor.WeightClasses.HEAVY);
        character.CharacterClass.StrengthGrowth = strengthGrowth;
        character.IncreaseAttribute(UtilityClass.Attributes.STRENGTH, 7);
        return character;
    }

    [Fact]
    public void WithStaticGrowthARollAddsAPointPerFullHundredAndCarriesTheRest()
    {
        Scene.Table.AGrowth = 60;
        // A grade A growth of 60 with static growth on. A carried overflow of 50 shows as a
        // half-filled bar.
        Database.CurrentDifficultySetting.StaticStatGrowth = true;
        Character character = Recruit("A");
        character.StrengthGrowthOverflow = 50;
        UpgradeLineUI line = Scene.PromotionLine(character, UtilityClass.Attributes.STRENGTH);
        Assert.Equal("60%", line.GrowthText.text);
        Assert.Equal(0.5f, line.GrowthBarImage.fillAmount);

        // 50 carried plus 60 gives 110: one point (7 shown as 8), 10 carried over, and a wait of
        // 0.5 is returned.
        float wait = line.RollStat();

        Assert.Equal(1, line.UpgradeValue);
        Assert.Equal(10, line.CurrentGrowth);
        Assert.Equal("+1", line.UpgradePointsText.text);
        Assert.Equal("8", line.AttributeValue.text);
        Assert.Equal(0.5f, wait);
        // After accepting, the next roll gives 10 + 60 = 70, below 100: no point, 70 carried, 0
        // wait. The accepted point stays in TotalValue.
        line.AcceptRoll();
        Assert.Equal(0f, line.RollStat());
        Assert.Equal(0, line.UpgradeValue);
        Assert.Equal(70, line.CurrentGrowth);
        Assert.Equal(1, line.TotalValue);
        AssertNothingLogged();
    }

    [Fact]
    public void WithRandomGrowthEveryFullHundredIsASurePoint()
    {
        // A grade S growth of 200 with static growth left off.
        Scene.Table.SGrowth = 200;
        Character character = Recruit("S");
        UpgradeLineUI line = Scene.PromotionLine(character, UtilityClass.Attributes.STRENGTH);

        // Two rolls of 200% at 2 points each add 4 points, taking strength from 7 to 11 with
        // nothing carried over.
        line.RollStat(2);

        // 200% is one sure point and a 100% chance for another, twice.
        Assert.Equal(4, line.UpgradeValue);
        Assert.Equal("11", line.AttributeValue.text);
        Assert.Equal(0, line.CurrentGrowth);
        AssertNothingLogged();
    }
}
