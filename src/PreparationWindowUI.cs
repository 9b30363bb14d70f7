using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using TMPro;
using System.Linq;

// This UI is handling the Preparation UI, where the player can view the quest inventory, assign adventurers and set loadouts
public class PreparationWindowUI : MonoBehaviour, IDropAdventurerAreaUIHandler, IDropAdventurerPartyAreaUIHandler, IItemFilterHandler, IMessageBoxHandler, DraggableAdventurersOverview.IDraggableAdventurersOverviewHandler, IListener, IEquipmentSlotUIHandler, StringInputWindowUI.IStringInputHandler, OptimizedGridlayout.IOptimizedGridlayoutHandler, ControllerInputWindow.IControllerInputWindowHandler, ControllerAdventurerAssignArea.IControllerAdventurerAssignAreaHandler, ControllerAdventurerPartyAssignArea.IControllerAdventurerPartyAssignAreaHandler, ControllerInputWindowInputListeners.IControllerInputWindowListenerHandler
{
    // UI element which handles the adventurer overview
    public DraggableAdventurersOverview DraggableAdventurersOverview;
    // All UI elements which are displaying the current inventory of the guild
    public OptimizedGridlayout GuildInventoryLayout;
    // All UI elements which are displaying the current quest inventory
    public OptimizedGridlayout QuestInventoryLayout;
    // A set of all UI elements for the current guild inventory
    public List<PreparationItemUI> GuildItemUIs;
    // A set of all UI elements for the current quest inventory
    public List<PreparationItemUI> QuestItemUIs;
    // Temporary guild inventory for an quest
    private Inventory QuestInventory;
    // The scrollbar for the guild inventory
    public Scrollbar GuildItemScrollbar;
    // Guild item filter UI element
    public ItemFilterUI GuildItemFilter;
    // The scrollbar for the quest inventory
    public Scrollbar PartyItemScrollbar;
    // Quest item filter UI element
    public ItemFilterUI PartyInventoryFilter;
    // Reference to the MessageBox
    public MessageBox MessageBox;
    // Amount of supplies guild has for current quest
    private int AvailableSupplies = 0;
    // Text field which displays the amount of supplies the player has and the amount he needs to proceed
    public TextMeshProUGUI AvailableSuppliesText;
    // Text field which displays the recommend amount of supplies for the quest
    public TextMeshProUGUI RecommendedSupplyAmountText;
    // Button which when pressed adds one supply to the quest inventory
    public Button SingleSupplyButton;
    // Text which displays the price and amount of the single supply amount button
    public TextMeshProUGUI SingleSupplyButtonText;
    // Button which when pressed adds five supplies to the quest inventory
    public Button FiveSupplyButton;
    // Text which displays the price and amount of the five supply amount button
    public TextMeshProUGUI FiveSupplyButtonText;
    public Button TenSupplyButton;

    public enum MessageStates
    {
        NONE = 0,
        SUPPLY_WARNING = 1,
        ADVENTURER_WARNING = 2,
        UNEQUIPALL_WARNING = 3
    }
    // The current state of the message box
    private MessageStates CurrentMessageState;
    // The game text key for the recommended supply amount
    public LocalizedString RecommendedSupplyAmountGameTextKey;
    public LocalizedString StandardSelectedAdventurersGameTextKey;
    // The game text key for the title of the supply warning message box
    public LocalizedString SupplyWarningTitleGameTextKey;
    // The game text key for the supply warning message box
    public LocalizedString SupplyWarningGameTextKey;
    // The game text key for the title of the not enough adventurers message box
    public LocalizedString NotEnoughAdventurerTitleGameTextKey;
    // The game text key for the not enough adventurers message box
    public LocalizedString NotEnoughAdventurerWarningGameTextKey;
    // The game text key for the title of the unequip all items warning
    public LocalizedString UnequipAllWarningTitleGameTextKey;
    // The game text for the unequip all items warning
    public LocalizedString UnequipAllWarningGameTextKey;
    // The game text key for the quest inventory
    public LocalizedString QuestInventoryGameTextKey;
    // The game text key for the donate button
    public LocalizedString DonateGameTextKey;
    // The game text struct of the recommended supply amount
    public GameText.GameTextStruct RecommendedSupplyAmountGameText;
    public GameText.GameTextStruct StandardSelectedAdventurersGameText;
    // The game text struct of the title of the supply warning message box
    public GameText.GameTextStruct SupplyWarningTitleGameText;
    // The game text struct of the supply warning message box
    public GameText.GameTextStruct SupplyWarningGameText;
    // The game text struct of the title of the not enough adventurers message box
    public GameText.GameTextStruct NotEnoughAdventurerTitleGameText;
    // The game text struct of the not enough adventurers message box
    public GameText.GameTextStruct NotEnoughAdventurerWarningGameText;
    // The game text struct of the title of the unequip all items warning
    public GameText.GameTextStruct UnequipAllWarningTitleGameText;
    // The game text struct for the unequip all items warning
    public GameText.GameTextStruct UnequipAllWarningGameText;
    // The game text struct of the quest inventory
    public GameText.GameTextStruct QuestInventoryGameText;
    // The game text struct of the donate button
    public GameText.GameTextStruct DonateGameText;
    // GameTextKey for the message if character is busy
    public LocalizedString CharacterIsBusyGameTextKey;
    // GameText for the message if character is busy
    public GameText.GameTextStruct CharacterIsBusyGameText;
    // The name of the party which was assigned
    public TextMeshProUGUI PartyNameText;
    public AdventurerParty CurrentParty;
    public TextMeshProUGUI QuestInventoryText;
    public BaseQuest CurrentSelectedQuest;
    public GlobalSceneManager GlobalSceneManager;
    public HubManager HubManager;
    public GlobalSoundManager GlobalSoundManager;
    public TextManager TextManager;
    // Reference to the window object
    public RectTransform WindowObject;
    public Button EmbarkButton;
    public GameObject OpenBlacksmithButton;
    public GameObject OpenAlchemistButton;
    public QuestMapEffectUI BlessingUI;
    public TextMeshProUGUI DonateButtonText;
    public Button DonateButton;
    public TextMeshProUGUI SelectedAdventurersCountText;
    public DropAdventurerPartyAreaUI DropAdventurerPartyAreaUI;
    private List<DropAdventurerAreaUI> DropAdventurerAreaUIs;
    public List<PreparationSelectedAdventurerUI> PreparationSelectedAdventurerUIs;
    public ControllerEquipmentWindow ControllerEquipmentWindow;
    // Promt to embark on a quest
    public ControllerPrompt AcceptPrompt;
    // The input window for the select adventurer step
    public ControllerInputWindow SelectAdventurerControllerInputWindow;
    public ControllerInputWindow ItemControllerInputWindow;
    public ControllerInputWindow FormationControllerInputWindow;
    // Complete variant of every ui element of the PreparationWindowUI including a controller input window for every UI element specific to mouse and keyboard player
    public OptimizedGridlayout PCGuildInventoryLayout;
    public OptimizedGridlayout PCQuestInventoryLayout;
    public Scrollbar PCGuildItemScrollbar;
    public ItemFilterUI PCGuildItemFilter;
    public Scrollbar PCPartyItemScrollbar;
    public ItemFilterUI PCPartyInventoryFilter;
    public Scrollbar ControllerGuildItemScrollbar;
    public ItemFilterUI ControllerGuildItemFilter;
    public Scrollbar ControllerPartyItemScrollbar;
    public ItemFilterUI ControllerPartyInventoryFilter;
    public List<PreparationItemUI> PCGuildItemUIs;
    public List<PreparationItemUI> PCQuestItemUIs;
    public OptimizedGridlayout ControllerGuildInventoryLayout;
    public OptimizedGridlayout ControllerQuestInventoryLayout;
    public List<PreparationItemUI> ControllerGuildItemUIs;
    public List<PreparationItemUI> ControllerQuestItemUIs;
    public ControllerButtonLinkGroup QuickLocationButtonGroup;
    public GameObject QuickLocationWindow;
    public List<PreparationSelectedAdventurerUI> PCPreparationSelectedAdventurerUIs;
    public List<PreparationSelectedAdventurerUI> ControllerPreparationSelectedAdventurerUIs;
    public List<ControllerAdventurerAssignArea> ControllerAdventurerAssignAreas;
    public GameObject PCWindow;
    public GameObject ControllerWindow;
    public ControllerPrompt AssignPrompt;
    public ControllerPrompt DismissPrompt;
    public ControllerPrompt DetailsPrompt;
    public ControllerAdventurerPartyAssignArea ControllerAdventurerPartyAssignArea;
    public DropAdventurerPartyAreaUI PCDropAdventurerPartyAreaUI;
    public DropAdventurerPartyAreaUI ControllerDropAdventurerPartyAreaUI;
    public TextMeshProUGUI PCAvailableSuppliesText;
    public TextMeshProUGUI PCPartyNameText;
    public TextMeshProUGUI PCQuestInventoryText;
    public TextMeshProUGUI PCSelectedAdventurersCountText;
    public TextMeshProUGUI ControllerAvailableSuppliesText;
    public TextMeshProUGUI ControllerPartyNameText;
    public TextMeshProUGUI ControllerQuestInventoryText;
    public TextMeshProUGUI ControllerSelectedAdventurersCountText;
    public TextMeshProUGUI PCRecommendedSupplyAmountText;
    public Button PCSingleSupplyButton;
    public TextMeshProUGUI PCSingleSupplyButtonText;
    public Button PCFiveSupplyButton;
    public TextMeshProUGUI PCFiveSupplyButtonText;
    public Button PCTenSupplyButton;
    public TextMeshProUGUI PCTenSupplyButtonText;
    public TextMeshProUGUI ControllerRecommendedSupplyAmountText;
    public Button ControllerSingleSupplyButton;
    public TextMeshProUGUI ControllerSingleSupplyButtonText;
    public Button ControllerFiveSupplyButton;
    public TextMeshProUGUI ControllerFiveSupplyButtonText;
    public Button ControllerTenSupplyButton;
    public TextMeshProUGUI ControllerTenSupplyButtonText;
    // Variant which contains all the input listeners relevant for the exchange of items between guild inventory and quest inventory
    public ControllerInputWindowInputListeners ControllerInputWindowInputListeners;
    // Flag which indicates if the player is currently embarking
    private bool Embarking;
    // Flag which indicates if an item is currently dragged
    private bool CurrentlyDragging;
    // The game object which is currently dragged
    private GameObject DraggingObject;

    // Initiliase the preparation UI, register the reference to the event manager

    public void Init(GlobalSoundManager globalSoundManager, TextManager textManager, EventManager eventManager)
    {
        ControllerEquipmentWindow.Init(textManager, eventManager);
        ControllerInputWindowInputListeners.Init(this);
        PCGuildInventoryLayout.SetHandler(this);
        PCQuestInventoryLayout.SetHandler(this);
        ControllerGuildInventoryLayout.SetHandler(this);
        ControllerQuestInventoryLayout.SetHandler(this);
        SelectAdventurerControllerInputWindow.SetHandler(this);
        ItemControllerInputWindow.SetHandler(this);
        DraggingObject = null;
        CurrentlyDragging = false;
        eventManager.addListener(this, Event.EventTypes.UPDATE_UI);
        eventManager.addListener(this, Event.EventTypes.UPDATE_CONTROLLERINPUT);
        GlobalSoundManager = globalSoundManager;
        TextManager = textManager;
        foreach (ControllerAdventurerAssignArea controllerAdventurerAssignArea in ControllerAdventurerAssignAreas)
        {
            controllerAdventurerAssignArea.ControllerInit(this);
        }
        ControllerAdventurerPartyAssignArea.ControllerInit(this);
        foreach(PreparationSelectedAdventurerUI preparationSelectedAdventurerUI in PCPreparationSelectedAdventurerUIs)
        {
            preparationSelectedAdventurerUI.Init(globalSoundManager);
        }
        foreach (PreparationSelectedAdventurerUI preparationSelectedAdventurerUI in ControllerPreparationSelectedAdventurerUIs)
        {
            preparationSelectedAdventurerUI.Init(globalSoundManager);
        }
        UpdateControllerState();
        QuestMapFormationUI.Init(eventManager, globalSoundManager);
        FormationControllerInputWindow.SetHandler(this);
    }

    // Update the complete UI setup of the Preparation UI relevant if the controller is connected. The complete UI will be the one for controller inputs or for keyboard and mouse input
    private void UpdateControllerState()
    {
        // This rebuilds the active set of UI references from either the controller or the PC
        // variants. The generic fields, such as GuildItemUIs and TenSupplyButton, then point at
        // the visible window. It must run before InitWindow uses them.
        DropAdventurerAreaUIs = new List<DropAdventurerAreaUI>();
        // Init PreparationSelectedAdventurerUI for controller and PC variant for every ui element used
        if (SelectAdventurerControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            AvailableSuppliesText = ControllerAvailableSuppliesText;
            PartyNameText = ControllerPartyNameText;
            QuestInventoryText = ControllerQuestInventoryText;
            SelectedAdventurersCountText = ControllerSelectedAdventurersCountText;
            DropAdventurerPartyAreaUI = ControllerDropAdventurerPartyAreaUI;
            ControllerWindow.SetActive(true);
            PCWindow.SetActive(false);
            PreparationSelectedAdventurerUIs = ControllerPreparationSelectedAdventurerUIs;
            GuildInventoryLayout = ControllerGuildInventoryLayout;
            QuestInventoryLayout = ControllerQuestInventoryLayout;
            GuildItemUIs = ControllerGuildItemUIs;
            QuestItemUIs = ControllerQuestItemUIs;
            GuildItemScrollbar = ControllerGuildItemScrollbar;
            GuildItemFilter = ControllerGuildItemFilter;
            PartyItemScrollbar = ControllerPartyItemScrollbar;
            PartyInventoryFilter = ControllerPartyInventoryFilter;
            RecommendedSupplyAmountText = ControllerRecommendedSupplyAmountText;
            SingleSupplyButton = ControllerSingleSupplyButton;
            SingleSupplyButtonText = ControllerSingleSupplyButtonText;
            FiveSupplyButton = ControllerFiveSupplyButton;
            FiveSupplyButtonText = ControllerFiveSupplyButtonText;
            TenSupplyButton = ControllerTenSupplyButton;
        }
        else
        {
            AvailableSuppliesText = PCAvailableSuppliesText;
            PartyNameText = PCPartyNameText;
            QuestInventoryText = PCQuestInventoryText;
            SelectedAdventurersCountText = PCSelectedAdventurersCountText;
            DropAdventurerPartyAreaUI = PCDropAdventurerPartyAreaUI;
            ControllerWindow.SetActive(false);
            PCWindow.SetActive(true);
            PreparationSelectedAdventurerUIs = PCPreparationSelectedAdventurerUIs;
            GuildInventoryLayout = PCGuildInventoryLayout;
            QuestInventoryLayout = PCQuestInventoryLayout;
            GuildItemUIs = PCGuildItemUIs;
            QuestItemUIs = PCQuestItemUIs;
            GuildItemScrollbar = PCGuildItemScrollbar;
            GuildItemFilter = PCGuildItemFilter;
            PartyItemScrollbar = PCPartyItemScrollbar;
            PartyInventoryFilter = PCPartyInventoryFilter;
            RecommendedSupplyAmountText = PCRecommendedSupplyAmountText;
            SingleSupplyButton = PCSingleSupplyButton;
            SingleSupplyButtonText = PCSingleSupplyButtonText;
            FiveSupplyButton = PCFiveSupplyButton;
            FiveSupplyButtonText = PCFiveSupplyButtonText;
            TenSupplyButton = PCTenSupplyButton;
        }
        foreach (PreparationSelectedAdventurerUI preparationSelectedAdventurerUI in PreparationSelectedAdventurerUIs)
        {
            DropAdventurerAreaUIs.Add(preparationSelectedAdventurerUI.DropAdventurerAreaUI);
        }
    }

    // Getter for the quest inventory

    public Inventory GetQuestInventory()
    {
        return QuestInventory;
    }

    // Update the complete UI of the PreparationWindowUI

    public void UpdateUI()
    {
        ReloadItems();
        foreach (PreparationSelectedAdventurerUI preparationSelectedAdventurerUI in PreparationSelectedAdventurerUIs)
        {
            preparationSelectedAdventurerUI.SetCharacter(preparationSelectedAdventurerUI.GetCharacter());
        }
        UpdateSuppliesUI();
        UpdateDonateButton();
    }

    // Return the current amount of supplies the player has in his QuestInventory
    private int GetSuppliesAmountInventory()
    {
        int supplies = 0;
        foreach (ItemStack itemStack in QuestInventory.Items)
        {

            if (itemStack.BaseItem.ID == "c1d798b7-2a01-40b0-a9e7-b2db30dd8e56")
            {
                supplies += itemStack.Amount;
            }
        }
        return supplies;
    }

    // Update all UI elements of the supply displaying and supply buying UI elements

    private void UpdateSuppliesUI()
    {
        AvailableSuppliesText.text = AvailableSupplies.ToString();
        GlobalVariableTable gvt = GlobalVariableTable.GetInstance();
        // Shortfall between the recommended supply count and the supplies already packed. It goes
        // negative when more than recommended are packed and is clamped to 0 only for display. For
        // example, recommended 12 with 5 packed gives amount 7 and a displayed cost of 7 *
        // SupplyItem.Value.
        int amount = UtilityClass.GetRecommendedSupplyAmount(CurrentSelectedQuest, GetSelectedCharacters()) - GetSuppliesAmountInventory();
        int amountFive = 5;
        // The "buy recommended" button (TenSupplyButton) is enabled only when something is
        // missing, the per-quest supply allowance covers it, the gold covers it, and the quest
        // inventory has room for the whole amount.
        if (amount <= 0 || AvailableSupplies < amount || HubManager.GetGold() < amount * gvt.SupplyItem.Value || !QuestInventory.EnoughSpaceForItem(GlobalVariableTable.GetInstance().SupplyItem, amount))
        {
            TenSupplyButton.interactable = false;
            if(amount < 0)
            {
                amount = 0;
            }
        }
        else
        {
            TenSupplyButton.interactable = true;
        }
        if (amountFive <= 0 || AvailableSupplies < amountFive || HubManager.GetGold() < 5 * gvt.SupplyItem.Value || !QuestInventory.EnoughSpaceForItem(GlobalVariableTable.GetInstance().SupplyItem, amountFive))
        {
            FiveSupplyButton.interactable = false;
        }
        else
        {
            FiveSupplyButton.interactable = true;
        }
        // A single supply needs only a non-zero allowance, the price of one, and room for one
        // item.
        if (AvailableSupplies == 0 || HubManager.GetGold() < gvt.SupplyItem.Value || !QuestInventory.EnoughSpaceForItem(GlobalVariableTable.GetInstance().SupplyItem, 1))
        {
            SingleSupplyButton.interactable = false;
        }
        else
        {
            SingleSupplyButton.interactable = true;
        }
        FiveSupplyButtonText.text = "+" + amountFive + "\n(" + (gvt.SupplyItem.Value * amountFive).ToString() + ")";
        RecommendedSupplyAmountText.text = UtilityClass.GetLocalizedStringTextWithVariables(RecommendedSupplyAmountGameTextKey, RecommendedSupplyAmountGameText, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", amount), new VariableReplacer("#COST", amount * gvt.SupplyItem.Value) });
    }

    // Remove all equipment and accessoirs from every adventurer that is not selected

    public void UnequipAllNonSelectedAdventurers()
    {
        CurrentMessageState = MessageStates.UNEQUIPALL_WARNING;
        List<string> options = new List<string>();
        options.Add(TextManager.GetTextByID("CONFIRM"));
        options.Add(TextManager.GetTextByID("CANCEL"));
        string msgTitle = UtilityClass.GetLocalizedStringTextWithVariables(UnequipAllWarningTitleGameTextKey, UnequipAllWarningTitleGameText);
        string msg = UtilityClass.GetLocalizedStringTextWithVariables(UnequipAllWarningGameTextKey, UnequipAllWarningGameText);
        MessageBox.InitWindow(msgTitle, msg, options, this);
    }

    // Adds supplies to the quest inventory. The first attribute of the function is the amount of supplies that should be added to the QuestInventory

    public void AddSupplies(int amount)
    {
        // AvailableSupplies is a per-quest purchase allowance, not a stock count, and it is
        // reduced here together with the gold. Callers must check the allowance, gold and space
        // first, because this method does not.
        AvailableSupplies -= amount;
        QuestInventory.addItem(GlobalVariableTable.GetInstance().SupplyItem, amount);
        HubManager.RemoveGold(amount * GlobalVariableTable.GetInstance().SupplyItem.Value);
        UpdateSuppliesUI();
        UpdateDonateButton();
        ReloadItems();
    }

    // Buys five suppiles action

    public void BuyGroupAmount()
    {
        // Fixed group size of 5. Unlike BuyRecommended, this path does not check the allowance,
        // gold or space, so it relies on FiveSupplyButton being disabled by UpdateSuppliesUI.
        int amount = 5;
        if (amount > 0)
        {
            AddSupplies(amount);
        }
    }

    // Buys the recommended amount of supplies

    public void BuyRecommended()
    {
        // Buys exactly the missing amount. Nothing happens when the inventory already holds the
        // recommended count or more.
        int amount = UtilityClass.GetRecommendedSupplyAmount(CurrentSelectedQuest, GetSelectedCharacters()) - GetSuppliesAmountInventory();
        if (amount > 0)
        {
            AddSupplies(amount);
        }
    }

    // Update the donate button if the player can afford to donate in order to reduce amounts of supplies needed

    public void UpdateDonateButton()
    {
        DonateButton.interactable = HubManager.GetGold() >= GlobalVariableTable.GetInstance().DonateCost;
    }

    // Action of the donate button

    public void OnDonateButton()
    {
        UpdateSuppliesUI();
        UpdateDonateButton();
    }

    // Init the windows of the Preparation UI

    public void InitWindow(BaseQuest baseQuest)
    {
        // AvailableSupplies has to be set before LoadLastSettings further down, because restoring
        // supplies is capped by it. A NO_CAMPING quest gives an allowance of 0, so no supplies can
        // be bought.
        BlessingUI.gameObject.SetActive(HubManager.Database.DonationUpgrade);
        BlessingUI.SetQuestMapEffect(HubManager.Database.CurrentActiveBlessing, TextManager);
        DonateButton.gameObject.SetActive(HubManager.Database.DonationUpgrade);
        DonateButtonText.text = UtilityClass.GetLocalizedStringTextWithVariables(DonateGameTextKey, DonateGameText, new List<VariableReplacer> { new VariableReplacer("#COST", GlobalVariableTable.GetInstance().DonateCost.ToString()) });
        GlobalVariableTable gvt = GlobalVariableTable.GetInstance();
        if (!baseQuest.HasSimpleQuestMapEffect(QuestMapSimpleEffect.SimpleEffectTypes.NO_CAMPING))
        {
            switch (baseQuest.QuestLength)
            {
                case BaseQuest.QuestLengths.SHORT:
                    AvailableSupplies = gvt.AvailableSuppliesShortQuest;
                    break;
                case BaseQuest.QuestLengths.MEDIUM:
                    AvailableSupplies = gvt.AvailableSuppliesMediumQuest;
                    break;
                case BaseQuest.QuestLengths.LONG:
                    AvailableSupplies = gvt.AvailableSuppliesLongQuest;
                    break;
            }
        }
        else
        {
            AvailableSupplies = 0;
        }
        OpenBlacksmithButton.gameObject.SetActive(HubManager.BlacksmithLocation.ButtonPart.interactable);
        OpenAlchemistButton.gameObject.SetActive(HubManager.AlchemistLocation.ButtonPart.interactable);
        SingleSupplyButtonText.text = "+1\n(" + gvt.SupplyItem.Value.ToString() + ")";
        Embarking = false;
        CurrentSelectedQuest = baseQuest;
        // Init drop areas for the adventurer party and for single adventurer
        int adventurerPartyCount = 0;
        // The overview is given at most one party drop area, and none when the guild has no
        // parties.
        if(HubManager.Database.AdventurerParties.Count > 0)
        {
            adventurerPartyCount = 1;
        }
        DraggableAdventurersOverview.Init(adventurerPartyCount, DropAdventurerAreaUIs, new List<DropAdventurerPartyAreaUI> { DropAdventurerPartyAreaUI }, HubManager, this);
        // Works on a new instance of the database's quest inventory. Items only leave the guild
        // through explicit moves, and ResetInventory returns them.
        QuestInventory = HubManager.Database.QuestInventory.GetNewInstance() as Inventory;
        // Init filters for both inventories
        GuildItemFilter.Init(this);
        PartyInventoryFilter.Init(this);
        int index = 0;
        foreach (PreparationSelectedAdventurerUI preparationSelectedAdventurerUI in PreparationSelectedAdventurerUIs)
        {
            preparationSelectedAdventurerUI.SetCharacter(null);
            // Cards beyond the quest's maximum party size are shown as unavailable.
            preparationSelectedAdventurerUI.SetAvailable(index < CurrentSelectedQuest.GetMaxPartySizeForQuest(HubManager.Database));
            index++;
        }
        // The order matters. LoadLastSettings needs QuestInventory, the allowance and the cleared
        // cards, and the later checks and reloads read the state it restores.
        LoadLastSettings();
        CheckQuestStartable(); 
        CheckGroup();
        ReloadItems();
        // Activate UI element
        gameObject.SetActive(true);
        UpdateSuppliesUI();
    }

    // Returns the current selected adventurers for the quest

    public List<Character> GetCurrentSelection()
    {
        List<Character> currentSelection = new List<Character>();
        foreach(PreparationSelectedAdventurerUI item in PreparationSelectedAdventurerUIs)
        {
            if (item.GetCharacter() != null)
            {
                currentSelection.Add(item.GetCharacter());
            }  
        }
        return currentSelection;
    }

    // Checks if the current party selected is a valid adventurer party. If a adventuer party is selected, it will be set to be displayed in the DropAdventurerPartyAreaUI

    public void CheckGroup()
    {
        // The selection counts as a party only when the first member's party has exactly as many
        // members as are selected, and every selected character belongs to that party. A partial
        // party or a mix of characters falls back to the standard label, and CurrentParty becomes
        // null.
        List<Character> currentSelection = GetCurrentSelection();
        bool isGroup = false;
        AdventurerParty adventurerParty = null;
        if(currentSelection.Count > 0)
        {
            adventurerParty = currentSelection[0].Party;
            if(adventurerParty != null)
            {
                if (adventurerParty.Members.Count == currentSelection.Count)
                {
                    isGroup = true;
                    foreach (Character character in currentSelection)
                    {
                        if (character.Party != adventurerParty)
                        {
                            isGroup = false;
                        }
                    }
                }
            }
        }
        if (isGroup)
        {
            DropAdventurerPartyAreaUI.SetParty(adventurerParty, this, HubManager, DraggableAdventurersOverview);
            PartyNameText.text = adventurerParty.Name;
            CurrentParty = adventurerParty;
        }
        else
        {
            DropAdventurerPartyAreaUI.SetParty(null, this, HubManager, DraggableAdventurersOverview);
            PartyNameText.text = UtilityClass.GetLocalizedStringTextWithVariables(StandardSelectedAdventurersGameTextKey, StandardSelectedAdventurersGameText);
            CurrentParty = null;
        }
    }

    private void OnEnable()
    {
        // The window slides in horizontally from x = 750 to 65 over half a second and keeps its
        // current y.
        LeanTween.value(750.0f, 65.0f, 0.5f).setOnUpdate((float value) =>
        {
            WindowObject.anchoredPosition = new Vector2(value, WindowObject.anchoredPosition.y);
        });
        // While the window is open, saving is blocked and the game menu is locked. OnDisable lifts
        // both.
        HubManager.GameMenu.SetDontSave(true);
        HubManager.GameMenu.AddGameMenuLocks(this.gameObject);
    }

    private void Update()
    {
        // Escape closes the window only when no overlay is open (adventurer overview, loadout
        // window, equipment loadouts or a location). This stops one key press from closing two
        // layers.
        if (Input.GetKeyUp(KeyCode.Escape) && !HubManager.AdventurerOverviewUI.gameObject.activeSelf && !LoadoutWindow.activeSelf && !AnyEquipmentLoadoutWindowOpen() && !AnyLocationOpen())
        {
            ClosePreparationWindow();
        }
    }

    // Checks if any location UI element is open

    public bool AnyLocationOpen()
    {
        return HubManager.AlchemistLocation.gameObject.activeSelf || HubManager.BlacksmithLocation.gameObject.activeSelf || HubManager.ChurchLocation.gameObject.activeSelf || HubManager.MarketplaceLocation.gameObject.activeSelf;
    }

    // Checks if any of the equipment loadout UIs are open on a character card

    private bool AnyEquipmentLoadoutWindowOpen()
    {
        foreach (PreparationSelectedAdventurerUI preparationSelectedAdventurerUI in PreparationSelectedAdventurerUIs)
        {
            if (preparationSelectedAdventurerUI.EquipmentLoadoutsWindowUI.gameObject.activeInHierarchy)
            {
                return true;
            }
        }
        return false;
    }

    // Checks if the selected quest is startable. If at leat one adventurer is selected its set to startable, otherwise not

    public void CheckQuestStartable()
    {
        if (GetCurrentSelection().Count > 0)
        {
            EmbarkButton.interactable = true;
        }
        else
        {
            EmbarkButton.interactable = false;
        }
        AcceptPrompt.UpdateUI();
    }

    // Reload all items in the guild inventory

    public void LoadGuildItems()
    {
        GuildItemFilter.Filter(HubManager.Database.GuildInventory);
        GuildInventoryLayout.Init();
    }

    // Reload all items in the quest inventory

    public void LoadQuestItems()
    {
        PartyInventoryFilter.Filter(QuestInventory.Items);
        QuestInventoryLayout.Init();
    }

    // Legacy embark action, now its used to check all the warnings before the actually start the quest

    public void OnEmbark()
    {
        // Compares the packed supplies with the recommendation for the current selection. Both
        // warnings appear only when EmbarkWarning is on, and the supply warning takes priority
        // over the party-size warning.
        int currentSupplies = QuestInventory.GetAmountOfItem("c1d798b7-2a01-40b0-a9e7-b2db30dd8e56");
        List<Character> selectedCharacters = GetCurrentSelection();
        int recommendedSupplyAmount = UtilityClass.GetRecommendedSupplyAmount(CurrentSelectedQuest, selectedCharacters);
        if (HubManager.Database.EmbarkWarning && currentSupplies < recommendedSupplyAmount)
        {
            CurrentMessageState = MessageStates.SUPPLY_WARNING;
            List<string> options = new List<string>();
            options.Add(TextManager.GetTextByID("CONFIRM"));
            options.Add(TextManager.GetTextByID("CANCEL"));
            string msgTitle = UtilityClass.GetLocalizedStringTextWithVariables(SupplyWarningTitleGameTextKey, SupplyWarningTitleGameText);
            string msg = UtilityClass.GetLocalizedStringTextWithVariables(SupplyWarningGameTextKey, SupplyWarningGameText, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", recommendedSupplyAmount.ToString()) });
            MessageBox.InitWindow(msgTitle, msg, options, this);
            return;
        }
        else if (HubManager.Database.EmbarkWarning && selectedCharacters.Count < CurrentSelectedQuest.GetMaxPartySizeForQuest(HubManager.Database))
        {
            // A smaller group is not warned about when the selected party has the TEAMWORK_ELITES
            // passive.
            if(CurrentParty == null || !CurrentParty.HasSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_ELITES))
            {
                CurrentMessageState = MessageStates.ADVENTURER_WARNING;
                List<string> options = new List<string>();
                options.Add(TextManager.GetTextByID("CONFIRM"));
                options.Add(TextManager.GetTextByID("CANCEL"));
                string msgTitle = UtilityClass.GetLocalizedStringTextWithVariables(NotEnoughAdventurerTitleGameTextKey, NotEnoughAdventurerTitleGameText); 
                string msg = UtilityClass.GetLocalizedStringTextWithVariables(NotEnoughAdventurerWarningGameTextKey, NotEnoughAdventurerWarningGameText, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", CurrentSelectedQuest.GetMaxPartySizeForQuest(HubManager.Database).ToString()) });
                MessageBox.InitWindow(msgTitle, msg, options, this);
                return;
            }
        }
        Embark();
    }

    // Start the actual quest with the selected adventurers

    public void Embark()
    {
        List<Character> selectedCharacters = GetCurrentSelection();
        GlobalSoundManager.PlayEmbarkSound();
        bool isParty = false;
        // Set before anything else so that OnDisable, which runs when the scene unloads, does not
        // give the quest inventory back to the guild.
        Embarking = true;
        if (CurrentParty != null)
        {
            // It only counts as a party quest when the party has a leader who is not gone.
            if(CurrentParty.Leader != null)
            {
                isParty = !CurrentParty.Leader.IsCharacterGone();
            }
        }
        // Set selected adventurers to be in adventure
        foreach (Character character in selectedCharacters)
        {
            character.OnEmbarkOnQuest(isParty);
        }
        // Handle story outcomes if quest was a special quest with an story outcome
        if (CurrentSelectedQuest.GetQuestCategory() == global::BaseQuest.QuestCategories.SPECIAL)
        {
            // The cast relies on every SPECIAL-category quest being a SpecialQuest. Otherwise
            // specialQuest would be null here.
            SpecialQuest specialQuest = CurrentSelectedQuest as SpecialQuest;
            if (specialQuest.StoryOutcomeOnEmbark)
            {
                HubManager.Database.OnStoryPointReached(specialQuest.RelatedStoryPointOnEmbark);
            }
        }
        // Recharge item equipment in quest inventory
        foreach (ItemStack itemStack in QuestInventory.Items)
        {
            switch (itemStack.BaseItem.GetItemType())
            {
                case global::BaseItem.ItemTypes.WEAPON:
                case global::BaseItem.ItemTypes.ARMOR:
                case global::BaseItem.ItemTypes.ACCESSOIR:
                    (itemStack.BaseItem as BaseEquipment).RechargeSkills();
                    break;
            }
        }
        // The quest is removed from the available list before the scene changes, so it cannot be
        // chosen again.
        HubManager.Database.CurrentAvailableQuests.Remove(CurrentSelectedQuest);
        GlobalSceneManager gm = UtilityClass.FindGlobalSceneManager(ref GlobalSceneManager);
        gm.SetDataForQuest(selectedCharacters, CurrentSelectedQuest, CurrentParty, QuestInventory);
        gm.LoadNextScene("CityHubScene", "QuestMapScene", false);
    }

    // Reloads of items of the quest inventory and the guild inventory

    public void ReloadItems()
    {
        LoadGuildItems();
        LoadQuestItems();
        VariableReplacer questInventoryLimit = new VariableReplacer("#INVENTORY_LIMIT", QuestInventory.Items.Count.ToString() + "/" + QuestInventory.InventoryLimit.ToString());
        QuestInventoryText.text = UtilityClass.GetLocalizedStringTextWithVariables(QuestInventoryGameTextKey, QuestInventoryGameText, new List<VariableReplacer> { questInventoryLimit });
        DraggableAdventurersOverview.UpdateLines();
        CheckSaveLoadoutButton();
    }

    // Method which is called when an item from the guild inventory was clicked

    public void OnGuildItemClicked(PreparationItemUI preparationItemUI)
    {
        int amount = 1;
        // Stackable items move 1, 5 (left back shoulder or LeftShift) or 10 (right back shoulder
        // or LeftControl) at a time, capped at the stack size. Moving 10 from a stack of 3 moves
        // 3.
        if (preparationItemUI.ItemUI.ItemStack.BaseItem.IsStackable())
        {
            if (ItemControllerInputWindow.ControllerInputManager.GetConnectState())
            {
                if (ItemControllerInputWindow.ControllerInputManager.ButtonIsBeingHold(ControllerInputManager.ControllerButtons.LEFTSHOULDERBACK_BUTTON))
                {
                    amount = 5;
                }
                else if (ItemControllerInputWindow.ControllerInputManager.ButtonIsBeingHold(ControllerInputManager.ControllerButtons.RIGHTSHOULDERBACK_BUTTON))
                {
                    amount = 10;
                }
                if (amount > preparationItemUI.ItemUI.ItemStack.Amount)
                {
                    amount = preparationItemUI.ItemUI.ItemStack.Amount;
                }
            }
            else 
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    amount = 5;
                }
                else if (Input.GetKey(KeyCode.LeftControl))
                {
                    amount = 10;
                }
                if (amount > preparationItemUI.ItemUI.ItemStack.Amount)
                {
                    amount = preparationItemUI.ItemUI.ItemStack.Amount;
                }
            }
        }
        // The item leaves the guild only when the quest inventory has room for the whole amount.
        // Otherwise an error sound plays and nothing moves.
        if (QuestInventory.EnoughSpaceForItem(preparationItemUI.ItemUI.ItemStack.BaseItem, amount))
        {
            QuestInventory.addItem(preparationItemUI.ItemUI.ItemStack.BaseItem, amount);
            HubManager.RemoveItem(preparationItemUI.ItemUI.ItemStack, amount);
            ReloadItems();
            UpdateSuppliesUI();
        }
        else
        {
            GlobalSoundManager.PlayErrorSound();
        }
    }

    // Method which is called when an item from the quest inventory (party inventory) was clicked

    public void OnQuestItemClicked(PreparationItemUI preparationItemUI)
    {
        int amount = 1;
        if (preparationItemUI.ItemUI.ItemStack.BaseItem.IsStackable())
        {
            if (ItemControllerInputWindow.ControllerInputManager.GetConnectState())
            {
                if (ItemControllerInputWindow.ControllerInputManager.ButtonIsBeingHold(ControllerInputManager.ControllerButtons.LEFTSHOULDERBACK_BUTTON))
                {
                    amount = 5;
                }
                else if (ItemControllerInputWindow.ControllerInputManager.ButtonIsBeingHold(ControllerInputManager.ControllerButtons.RIGHTSHOULDERBACK_BUTTON))
                {
                    amount = 10;
                }
                if (amount > preparationItemUI.ItemUI.ItemStack.Amount)
                {
                    amount = preparationItemUI.ItemUI.ItemStack.Amount;
                }
            }
            else
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    amount = 5;
                }
                else if (Input.GetKey(KeyCode.LeftControl))
                {
                    amount = 10;
                }
                if (amount > preparationItemUI.ItemUI.ItemStack.Amount)
                {
                    amount = preparationItemUI.ItemUI.ItemStack.Amount;
                }
            }
        }
        RemoveQuestItem(preparationItemUI, amount);
        UpdateSuppliesUI();
        UpdateDonateButton();
        ReloadItems();
    }

    // Remove an item from the quest inventory with a speceficic amount. If the item is not supplies the guild gets the items back

    public ItemStack RemoveQuestItem(PreparationItemUI preparationItemUI, int amount)
    {
        // Supplies are not returned to the guild as items. They are sold back: the allowance is
        // restored and gold is refunded at item value, and null is returned. Any other item goes
        // back to the guild inventory through HubManager.AddItem.
        QuestInventory.removeItem(preparationItemUI.ItemUI.ItemStack, amount);
        if (preparationItemUI.ItemUI.ItemStack.BaseItem.ID == "c1d798b7-2a01-40b0-a9e7-b2db30dd8e56")
        {
            AvailableSupplies = AvailableSupplies + amount;
            HubManager.AddGold(preparationItemUI.ItemUI.ItemStack.BaseItem.Value * amount);
            return null;
        }
        else
        {
            return HubManager.AddItem(preparationItemUI.ItemUI.ItemStack.BaseItem, amount);
        }
    }

    // Closes the PreparationWindowUI

    public void ClosePreparationWindow()
    {
        DraggableAdventurersOverview.MoveOut();
        gameObject.SetActive(false);
    }

    // Remembers the current selection and moves the quest inventory back to the guild

    private void OnDisable()
    {
        // Remember the selection and items before ResetInventory empties the quest inventory.
        // LoadLastSettings uses them the next time the window opens. The item stacks are added by
        // reference and are not copied.
        LastCharacters.Clear();
        LastItemsSelected.Clear();
        LastCharacters.AddRange(GetCurrentSelection());
        LastItemsSelected.AddRange(QuestInventory.Items);
        ResetInventory();
        HubManager.GameMenu.SetDontSave(false);
        HubManager.GameMenu.RemoveGameMnuLock(this.gameObject);
    }

    // Moves all items or supplies in the quest inventory back to the guild inventory

    public void ResetInventory()
    {
        // Undoes everything the quest inventory holds unless the player is embarking. Items go
        // back to the guild, and supplies are refunded as gold and allowance. The items are
        // cleared in every case, so after an embark the QuestInventory handed to the scene manager
        // is emptied here as well.
        int refillGold = 0;
        if (QuestInventory != null && !Embarking)
        {
            foreach (ItemStack itemStack in QuestInventory.Items)
            {
                if (itemStack.BaseItem.ID != "c1d798b7-2a01-40b0-a9e7-b2db30dd8e56")
                {
                    HubManager.AddItem(itemStack.BaseItem, itemStack.Amount);
                }
                else
                {
                    refillGold += itemStack.BaseItem.Value * itemStack.Amount;
                    AvailableSupplies += itemStack.Amount;
                }
            }
        }
        if (refillGold > 0)
        {
            HubManager.AddGold(refillGold);
        }
        QuestInventory.Items.Clear();
    }

    // Updates all UI elements which are relevant when an adventurer is added or removed
    public void UpdateSelectedAdventurers()
    {
        CheckGroup();
        CheckQuestStartable();
        SelectedAdventurersCountText.text = GetCurrentSelection().Count.ToString() + "/" + CurrentSelectedQuest.GetMaxPartySizeForQuest(HubManager.Database).ToString();
        UpdateSuppliesUI();
    }

    private void SetCharacterPositionAccordingToDropAdventurerAreaUI(DropAdventurerAreaUI dropAdventurerAreaUI, Character character)
    {
        // A slot that is not in DropAdventurerAreaUIs (index -1) leaves the character's position
        // unchanged.
        int index = DropAdventurerAreaUIs.IndexOf(dropAdventurerAreaUI);
        if (index >= 0)
        {
            // Slots are laid out three per row: the row comes from integer division by 3 and the
            // column is shifted to run from -2 to 0. Slot 4 gives y = 1 and x = 4 % 3 - 2 = -1.
            // Slot 0 gives (-2,0).
            int y = Mathf.FloorToInt(index / 3.0f);
            int x = index % 3 - 2;
            character.Position = new Vector2Int(x, y);
        }
    }

    private DropAdventurerAreaUI GetDropAdventurerAreaUIByPosition(Vector2Int vector2Int)
    {
        // Inverse of the slot-to-position mapping for index = x + y * 5 + 2. Position (0,0) gives
        // index 2 and (-2,1) gives index 5. The multiplier 5 differs from the 3 used in
        // SetCharacterPositionAccordingToDropAdventurerAreaUI, so the two methods do not
        // round-trip for every slot.
        int index = vector2Int.x + vector2Int.y * 5 + 2;
        return DropAdventurerAreaUIs[index];
    }

    // Handles the drop of an character from the draggable adventurers overview into the PreparationSelectedAdventurerUI

    public void HandleDrop(DropAdventurerBaseAreaUI dropAdventurerAreaUI, Character character)
    {
        // The dropped character is already on a card, so this is a move between cards. The old
        // card takes whatever was in the target slot (a swap) or becomes empty, so the same
        // character never appears on two cards.
        if (GetCurrentSelection().Contains(character))
        {
            /*
            This case is occuring when the two drop UI elements are swaped instead of switching
            between a character card and the draggable adventurer overview
            */
            if(dropAdventurerAreaUI.Character != null)
            {
                PreparationSelectedAdventurerUI other = GetPreparationSelectedAdventurerUI(character);
                if (other != null)
                {
                    other.SetCharacter(dropAdventurerAreaUI.Character);
                }
            }
            else
            {
                GetPreparationSelectedAdventurerUI(character).SetCharacter(null);
            }
        }
        PreparationSelectedAdventurerUI card = GetPreparationSelectedAdventurerUI(dropAdventurerAreaUI as DropAdventurerAreaUI);
        if (card != null)
        {
            card.SetCharacter(character);
        }
        UpdateSelectedAdventurers();
        UpdateSuppliesUI();
    }

    // Returns the PreparationSelectedAdventurerUI which holds the character, otherwise null
    
    public PreparationSelectedAdventurerUI GetPreparationSelectedAdventurerUI(Character character)
    {
        return PreparationSelectedAdventurerUIs.FirstOrDefault(selected => selected.GetCharacter() == character);
    }

    // Returns the PreparationSelectedAdventurerUI which holds the DropAdventurerAreaUI, otherwise null
    
    private PreparationSelectedAdventurerUI GetPreparationSelectedAdventurerUI(DropAdventurerAreaUI dropAdventurerAreaUI)
    {
        return PreparationSelectedAdventurerUIs.FirstOrDefault(selected => selected.DropAdventurerAreaUI == dropAdventurerAreaUI);
    }

    // Returns a bool if the DropAdventurerAreaUI can hold a character. Returns false if the party is full except if the user switches the position of a DropAdventurerAreaUI
    
    public bool Droppable(DropAdventurerBaseAreaUI dropAdventurerAreaUI)
    {
        // Party drags are always accepted here; HandleDrop(party) caps the members it uses at the
        // party size.
        if(DraggableAdventurersOverview.CurrentDragState == DraggableAdventurersOverview.DragStates.PARTY)
        {
            return true;
        }
        // Slots at or beyond the quest's maximum party size never accept a drop, even when they
        // are shown.
        if(DropAdventurerAreaUIs.IndexOf(dropAdventurerAreaUI as DropAdventurerAreaUI) >= CurrentSelectedQuest.GetMaxPartySizeForQuest(HubManager.Database))
        {
            return false;
        }
        List<Character> selectedCharacters = GetCurrentSelection();
        if(DraggableAdventurersOverview.CurrentDraggedAdventurerUI != null && !DraggableAdventurersOverview.CurrentDraggedAdventurerUI.AdventurerUICircle.Character.IsCharacterAvailable())
        {
            return false;
        }
        // The party is full, but the dragged adventurer is already selected. The move is a swap or
        // reposition, so it is allowed.
        if (selectedCharacters.Count < CurrentSelectedQuest.GetMaxPartySizeForQuest(HubManager.Database))
        {
            return true;
        }
        else if(selectedCharacters.Contains(DraggableAdventurersOverview.CurrentDraggedAdventurerUI.AdventurerUICircle.Character))
        {
            return true;
        }
        return false;
    }

    // Handle the dismiss of a DropAdventurerAreaUI and remove the character from the party

    public void OnDismiss(DropAdventurerBaseAreaUI dropAdventurerAreaUI)
    {
        PreparationSelectedAdventurerUI card = GetPreparationSelectedAdventurerUI(dropAdventurerAreaUI as DropAdventurerAreaUI);
        if(card != null)
        {
            card.SetCharacter(null);
        }
        UpdateSelectedAdventurers();
    }

    // Handle the drop of an adventurer party and switch the current characters in the preparation UI with the characters inside the party

    public void HandleDrop(DropAdventurerPartyAreaUI dropAdventurerPartyAreaUI, AdventurerParty adventurerParty)
    {
        // Busy members are skipped, and the available ones fill the cards in order from the first
        // slot. Cards past the available count, up to the party size, are cleared.
        List<Character> availableCharacters = new List<Character>();
        foreach(Character character in adventurerParty.Members)
        {
            if (character.IsCharacterAvailable())
            {
                availableCharacters.Add(character);
            }
        }
        for(int i = 0; i < PreparationSelectedAdventurerUIs.Count && i < CurrentSelectedQuest.GetMaxPartySizeForQuest(HubManager.Database); i++)
        {
            if(i < availableCharacters.Count)
            {
                PreparationSelectedAdventurerUIs[i].SetCharacter(availableCharacters[i]);
            }
            else
            {
                PreparationSelectedAdventurerUIs[i].SetCharacter(null);
            }
        }
        UpdateSelectedAdventurers();
    }

    // Handles what party can be dropped. For this UI every party can be dropt in the DropAdventurerPartyAreaUI 8always returns true)

    public bool Droppable(DropAdventurerPartyAreaUI dropAdventurerPartyAreaUI)
    {
        return true;
    }

    // Handle the dismiss of an adventurer party

    public void OnDismiss(DropAdventurerPartyAreaUI dropAdventurerPartyAreaUI)
    {

    }

    // Getter to check if the draggable adventurers overview is draggin an adventurer

    public bool IsDragging()
    {
        return DraggableAdventurersOverview.IsDragging;
    }

    // Returns the current dragged adventurer

    public Character GetDraggedCharacter()
    {
        return DraggableAdventurersOverview.CurrentDraggedAdventurerUI.AdventurerUICircle.Character;
    }

    // Handle a filter changed of one of the filter UIs

    public void OnFilterChanged(ItemFilterUI itemFilterUI)
    {
        if (itemFilterUI == GuildItemFilter)
        {
            GuildInventoryLayout.SetNotDrawItems();
            GuildItemScrollbar.value = 1;
            LoadGuildItems();
        }
        else
        {
            QuestInventoryLayout.SetNotDrawItems();
            PartyItemScrollbar.value = 1;
            LoadQuestItems();
        }
    }

    // Handle the message box option pressed
    public void HandleOption(int index)
    {
        // CurrentMessageState is set just before each MessageBox.InitWindow call, so this switch
        // knows which dialog the option index belongs to. NONE and any unset state do nothing.
        switch (CurrentMessageState)
        {
            case MessageStates.SUPPLY_WARNING:
            case MessageStates.ADVENTURER_WARNING:
                if (index == 0)
                {
                    Embark();
                }
                break;
            case MessageStates.UNEQUIPALL_WARNING:
                {
                    if (index == 0)
                    {
                        List<Character> selectedCharacters = GetSelectedCharacters();
                        foreach (Character character in HubManager.Database.GetRecruitedCharacters())
                        {
                            if (!selectedCharacters.Contains(character))
                            {
                                character.UnequipAllItems();
                            }
                        }
                        UpdateUI();
                        if (ControllerEquipmentWindow.gameObject.activeInHierarchy)
                        {
                            ControllerEquipmentWindow.PreparationWindowUIUpdateItemList();
                        }
                    }
                    break;
                }
        }
    }

    public void HandleConfirm()
    {

    }

    // Checks if the save loadout button for the equipment can be shown
    private void CheckSaveLoadoutButton()
    {
        SaveLoadoutButton.interactable = QuestInventory.Items.Count > 0;
    }

    // Open a string input window to save current item selection as an equipment loadout

    public void OnSaveLoadout()
    {
        StringInputWindowUI.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(LoadoutTileGameTextKey, LoadoutTileGameText), 15, this);
    }

    // Action if one of the loadout lines was selected

    public void OnSelectLoadout(QuestInventoryLoadoutLine questInventoryLoadoutLine)
    {
        if (CurrentSelectedQuestInventoryLoadoutLine != null)
        {
            CurrentSelectedQuestInventoryLoadoutLine.Unselect();
        }
        CurrentSelectedQuestInventoryLoadoutLine = questInventoryLoadoutLine;
        LoadLoadoutButton.interactable = true;
        DeleteLoadoutButton.interactable = true;
    }

    // Load selected loadout

    public void LoadSelectedLoadout()
    {
        LoadoutWindow.SetActive(false);
        GlobalSoundManager.PlayEffectSound(LoadloadoutSoundEffect);
        // There is no null check, so this relies on LoadLoadoutButton being enabled only after
        // OnSelectLoadout has set a line.
        LoadLoadout(CurrentSelectedQuestInventoryLoadoutLine.QuestInventoryLoadoutStruct);
    }

    // Deletes selected loadout

    public void DeleteLoadout()
    {
        // Removes only the struct from the database. The selection is cleared by OnLoadLoadouts,
        // which rebuilds the lines.
        if (CurrentSelectedQuestInventoryLoadoutLine != null)
        {
            HubManager.Database.QuestInventoryLoadouts.Remove(CurrentSelectedQuestInventoryLoadoutLine.QuestInventoryLoadoutStruct);
        }
        OnLoadLoadouts();
    }

    // Close loadout window

    public void CloseLoadoutWindow()
    {
        LoadoutWindow.SetActive(false);
    }

    // Action when loadout window is opened

    public void OnLoadLoadouts()
    {
        LoadoutWindow.SetActive(true);
        LoadLoadoutButton.interactable = false;
        DeleteLoadoutButton.interactable = false;
        int index = 0;
        CurrentSelectedQuestInventoryLoadoutLine = null;
        foreach (Database.QuestInventoryLoadoutStruct questInventoryLoadoutStruct in HubManager.Database.QuestInventoryLoadouts)
        {
            if (index < QuestInventoryLoadoutLines.Count)
            {
                QuestInventoryLoadoutLines[index].SetLoadout(questInventoryLoadoutStruct, this);
                QuestInventoryLoadoutLines[index].gameObject.SetActive(true);
            }
            else
            {
                // More loadouts than prepared lines: clone the first line under the same parent.
                // This needs at least one line in QuestInventoryLoadoutLines. Lines beyond the
                // loadout count are then hidden, not destroyed.
                QuestInventoryLoadoutLine newLine = GameObject.Instantiate(QuestInventoryLoadoutLines[0].gameObject, QuestInventoryLoadoutLines[0].transform.parent).GetComponent<QuestInventoryLoadoutLine>();
                newLine.SetLoadout(questInventoryLoadoutStruct, this);
                QuestInventoryLoadoutLines.Add(newLine);
            }
            index++;
        }
        for (int i = index; i < QuestInventoryLoadoutLines.Count; i++)
        {
            QuestInventoryLoadoutLines[i].gameObject.SetActive(false);
        }
    }

    // Load the selected items and the selected selected adventurers. Items and adventurers which where selected before

    public void LoadLastSettings()
    {
        // Restores the last items only up to what is still available. A non-supply item is capped
        // by the guild's current amount. For supplies, the requested count is capped first by the
        // allowance and then by affordable gold: 900 gold at value 40 gives floor(22.5) = 22.
        foreach (ItemStack itemStack in LastItemsSelected)
        {
            int amountToRemove = 0;
            if (itemStack.BaseItem.ID != "c1d798b7-2a01-40b0-a9e7-b2db30dd8e56")
            {
                int itemAmount = HubManager.GetItemAmount(itemStack.BaseItem);
                if (itemStack.Amount > itemAmount)
                {
                    amountToRemove = itemAmount;
                }
                else
                {
                    amountToRemove = itemStack.Amount;
                }
                if (amountToRemove > 0)
                {
                    HubManager.RemoveItemStackless(itemStack.BaseItem, amountToRemove);
                    QuestInventory.addItem(itemStack.BaseItem, amountToRemove);
                }
            }
            else
            {
                // This relies on AvailableSupplies having been set in InitWindow before
                // LoadLastSettings runs. Otherwise the allowance would be stale and the cap would
                // be wrong.
                if (itemStack.Amount > AvailableSupplies)
                {
                    amountToRemove = AvailableSupplies;
                }
                else
                {
                    amountToRemove = itemStack.Amount;
                }
                if (amountToRemove * itemStack.BaseItem.Value > HubManager.GetGold())
                {
                    amountToRemove = Mathf.FloorToInt(HubManager.GetGold() / (float)itemStack.BaseItem.Value);
                }
                if (amountToRemove > 0)
                {
                    AddSupplies(amountToRemove);
                }
            }
        }
        int i = 0;
        foreach (Character character in LastCharacters)
        {
            // Stops once the quest's party size is reached. Characters who are unavailable or no
            // longer recruited are skipped without using up a slot, so the remaining ones move
            // forward.
            if (i >= CurrentSelectedQuest.GetMaxPartySizeForQuest(HubManager.Database))
            {
                break;
            }
            if (character.IsCharacterAvailable() && HubManager.Database.GetRecruitedCharacters().Contains(character) && i < PreparationSelectedAdventurerUIs.Count)
            {
                PreparationSelectedAdventurerUIs[i].SetCharacter(character);
                i++;
            }
        }
        UpdateSelectedAdventurers();
    }

    // Load a specific loadut from db
    public void LoadLoadout(Database.QuestInventoryLoadoutStruct questInventoryLoadoutStruct)
    {
        bool itemMissing = false;
        // The current quest inventory is returned to the guild first, so the items the loadout
        // needs can be counted as owned. Any shortfall in items, allowance or gold fills what it
        // can and then raises LOADOUT_INCOMPLETE.
        ResetInventory();
        foreach (ItemStack itemStack in questInventoryLoadoutStruct.Loadout)
        {
            int amountToRemove = 0;
            if (itemStack.BaseItem.ID != "c1d798b7-2a01-40b0-a9e7-b2db30dd8e56")
            {
                int itemAmount = HubManager.GetItemAmount(itemStack.BaseItem);
                if (itemStack.Amount > itemAmount)
                {
                    amountToRemove = itemAmount;
                    itemMissing = true;
                }
                else
                {
                    amountToRemove = itemStack.Amount;
                }
                if (amountToRemove > 0)
                {
                    HubManager.RemoveItemStackless(itemStack.BaseItem, amountToRemove);
                    QuestInventory.addItem(itemStack.BaseItem, amountToRemove);
                }
            }
            else
            {
                if (itemStack.Amount > AvailableSupplies)
                {
                    amountToRemove = AvailableSupplies;
                    itemMissing = true;
                }
                else
                {
                    amountToRemove = itemStack.Amount;
                }
                if (amountToRemove * itemStack.BaseItem.Value > HubManager.GetGold())
                {
                    amountToRemove = Mathf.FloorToInt(HubManager.GetGold() / (float)itemStack.BaseItem.Value);
                    itemMissing = true;
                }
                if (amountToRemove > 0)
                {
                    AddSupplies(amountToRemove);
                }
            }
        }
        if (itemMissing)
        {
            HubManager.EventManager.triggerEvent(Event.EventTypes.LOADOUT_INCOMPLETE);
        }
        UpdateSuppliesUI();
        UpdateDonateButton();
        ReloadItems();
    }

    // Updates the status of an draggable adventurer circle. Can not be dragged if character is busy (on quest)

    public void UpdateDraggableAdventurerStatus(DraggableAdventurerUI draggableAdventurerUI)
    {
        if (draggableAdventurerUI.gameObject.activeSelf)
        {
            if (!draggableAdventurerUI.AdventurerUICircle.Character.IsCharacterAvailable())
            {
                draggableAdventurerUI.SetCanBeDragged(false, UtilityClass.GetLocalizedStringTextWithVariables(CharacterIsBusyGameTextKey, CharacterIsBusyGameText));
            }
            else
            {
                draggableAdventurerUI.SetCanBeDragged(true, "");
            }
        }
    }

    // Returns all recruited characters which are available for a quest

    public List<Character> GetAvailableCharacters()
    {
        return HubManager.Database.GetRecruitedCharacters().Where(character => character.IsCharacterAvailable()).ToList();
    }

    // Updates the state of an draggable adventurer party

    public void UpdateDraggableAdventurerPartiesStatus(DraggableAdventurerPartyUI draggableAdventurerPartyUI)
    {
        if (draggableAdventurerPartyUI.gameObject.activeSelf)
        {
            draggableAdventurerPartyUI.SetCanBeDragged(true, "");
        }
    }

    public StringInputWindowUI StringInputWindowUI;
    public TextManager GetTextManager()
    {
        return TextManager;
    }

    // Loadout line game text for save window
    public LocalizedString LoadoutTileGameTextKey;
    public GameText.GameTextStruct LoadoutTileGameText;

    // Loadout lines
    public List<QuestInventoryLoadoutLine> QuestInventoryLoadoutLines;
    private QuestInventoryLoadoutLine CurrentSelectedQuestInventoryLoadoutLine = null;

    // Loadout window
    public GameObject LoadoutWindow;

    // Loadout window buttons
    public Button LoadLoadoutButton;
    public Button DeleteLoadoutButton;
    public Button SaveLoadoutButton;

    // Sound which is played if loading loadout
    public AudioClip LoadloadoutSoundEffect;

    // Formation window and its save button and prompt
    public QuestMapFormationUI QuestMapFormationUI;
    public Button SaveFormationButton;
    public ControllerPrompt SaveFormationPrompt;

    public List<Character> GetSelectedCharacters()
    {
        return GetCurrentSelection();
    }

    public AdventurerParty GetSelectedParty()
    {
        return CurrentParty;
    }

    // Check selected adventurers if they are still recrutied and available for questing

    private void CheckSelectedAdventurers()
    {
        foreach(PreparationSelectedAdventurerUI preparationSelectedAdventurerUI in PreparationSelectedAdventurerUIs)
        {
            if(preparationSelectedAdventurerUI.GetCharacter() != null && !HubManager.Database.GetRecruitedCharacters().Contains(preparationSelectedAdventurerUI.GetCharacter()))
            {
                preparationSelectedAdventurerUI.SetCharacter(null);
            }
        }
    }

    // Event method
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_UI)
        {
            // Updates are skipped while the window is hidden or the formation window covers it.
            // The adventurer overview slides in again only in mouse mode.
            if(gameObject.activeSelf && !QuestMapFormationUI.gameObject.activeSelf)
            {
                if (!SelectAdventurerControllerInputWindow.ControllerInputManager.GetConnectState())
                {
                    DraggableAdventurersOverview.MoveIn();
                }
                UpdateUI();
            }
        }
    }

    // Getter to check which game object is currently dragged from preparation UI

    public GameObject GetCurrentlyDraggedItem()
    {
        return DraggingObject;
    }

    // ----- Variation of IEquipmentSlotUIHandler-Interface which is missing functionallity because its the guild inventory ui

    public void UnEquipArmor()
    {

    }

    public void UnEquipAccessoirA()
    {

    }

    public void UnEquipAccessoirB()
    {

    }

    public void UnEquipItemA()
    {

    }

    public void UpdateUIAfterSwap()
    {

    }

    public void UnEquipItemB()
    {

    }

    public void UnEquipWeapon()
    {

    }

    public void EquipArmor(BaseArmor baseArmor, ItemStack itemStack)
    {

    }

    public void EquipWeapon(BaseWeapon baseWeapon, ItemStack itemStack)
    {

    }

    public void EquipItemA(Consumable consumable, ItemStack itemStack)
    {

    }

    public void EquipItemB(Consumable consumable, ItemStack itemStack)
    {

    }

    public void EquipAccessoirA(BaseAccessoir accessoir, ItemStack itemStack)
    {

    }

    public void EquipAccessoirB(BaseAccessoir accessoir, ItemStack itemStack)
    {

    }
    // -------------------------------------------------------------------------------------

    // Action when a drag of an item was stopped
    public void OnEndDrag()
    {
        if (DraggingObject != null)
        {
            ItemUI itemUI = DraggingObject.GetComponent<ItemUI>();
            if (itemUI != null)
            {
                itemUI.ResetPosition();
            }
        }
        foreach (PreparationSelectedAdventurerUI preparationSelectedAdventurerUI in PreparationSelectedAdventurerUIs)
        {
            preparationSelectedAdventurerUI.Unhighlight();
        }
        CurrentlyDragging = false;
        DraggingObject = null;
    }

    // Action when a drag of an item was started
    public void OnDragItem(GameObject gameObject, ItemStack itemStack)
    {
        DraggingObject = gameObject;
        foreach (PreparationSelectedAdventurerUI preparationSelectedAdventurerUI in PreparationSelectedAdventurerUIs)
        {
            preparationSelectedAdventurerUI.Highlight(itemStack.BaseItem);
        }
        CurrentlyDragging = true;
    }

    // Getter to check if currently an item gets dragged

    public bool IsCurrentlyDragging()
    {
        return CurrentlyDragging;
    }

    // Input action when loadout input window is finished
    public void OnHandleInput(string input)
    {
        // The stacks are saved as new instances so the stored loadout does not share objects with
        // the quest inventory, which is later cleared or modified.
        List<ItemStack> itemStacks = new List<ItemStack>();
        foreach (ItemStack itemStack in QuestInventory.Items)
        {
            itemStacks.Add(itemStack.GetNewInstance());
        }
        HubManager.Database.SaveInventoryLoadout(input, itemStacks);
    }

    // Handle if loadout input window was cancelled. NO-OP

    public void OnHandleCancel()
    {

    }

    // Opens the open formation window

    public void OpenFormationWindow()
    {
        List<Character> characters = GetCurrentSelection();
        List<Vector2Int> positions = new List<Vector2Int>();
        foreach (Character character in characters)
        {
            if (CurrentParty == null)
            {
                SaveFormationButton.gameObject.SetActive(false);
                bool isSet = false;
                List<int> yIndices = new List<int>();
                // Without a party, each character takes the first free cell. Cells are tried from
                // the centre outwards (0, -1, 1, -2, 2), and the preferred row comes first: STAFF
                // and BOW users try row 1 first, everyone else row 0. If all ten cells are
                // taken, the position is left unchanged.
                List<int> xIndices = new List<int> { 0, -1, 1, -2, 2 };
                switch (character.CharacterClass.WeaponType)
                {
                    case BaseWeapon.WeaponTypes.STAFF:
                    case BaseWeapon.WeaponTypes.BOW:
                        yIndices = new List<int> { 1, 0 };
                        break;
                    default:
                        yIndices = new List<int> { 0, 1 };
                        break;
                }
                foreach (int yIndex in yIndices)
                {
                    foreach (int xIndex in xIndices)
                    {
                        Vector2Int position = new Vector2Int(xIndex, yIndex);
                        if (!positions.Contains(position))
                        {
                            isSet = true;
                            positions.Add(position);
                            character.Position = position;
                            break;
                        }
                    }
                    if (isSet)
                    {
                        break;
                    }
                }
            }
            else
            {
                // A selected party uses its saved formation, so only then can the formation be
                // saved back.
                SaveFormationButton.gameObject.SetActive(true);
                character.Position = character.GetPositionInParty(CurrentParty);
            }

        }
        SaveFormationPrompt.UpdateUI();
        DraggableAdventurersOverview.MoveOut();
        QuestMapFormationUI.InitWindow(GetCurrentSelection(), TextManager);
    }

    // Action when save formation button was pressed

    public void SaveFormation()
    {
        if (CurrentParty != null)
        {
            foreach (Character character in GetSelectedCharacters())
            {
                character.SetPositionInParty(CurrentParty, character.Position);
            }
            HubManager.EventManager.triggerEvent(Event.EventTypes.FORMATION_SAVED);
        }
    }

    // Cancel and close the formation window

    public void CancelFormation()
    {
        if (!FormationControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            DraggableAdventurersOverview.MoveIn();
        }
        QuestMapFormationUI.gameObject.SetActive(false);
    }

    public bool EnoughSpaceForUnequip()
    {
        return true;
    }

    // Returns the amount of filtered items of the inventory shown by the given layout

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        if(optimizedGridlayout == GuildInventoryLayout)
        {
            return GuildItemFilter.GetFilteredItemStacks().Count;
        }
        else if(optimizedGridlayout == QuestInventoryLayout)
        {
            return PartyInventoryFilter.GetFilteredItemStacks().Count;
        }
        return 0;
    }

    // Returns the index of item of the selected item in the actual index of the draw list index. The order of the active item lists are different in the draw list.

    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        // Maps a visible slot index to the position of its stack in the filtered list. The two
        // orders can differ, so the stack is looked up instead of using the index directly.
        if(index < 0)
        {
            return -1;
        }
        if (optimizedGridlayout == GuildInventoryLayout)
        {
            return GuildItemFilter.GetFilteredItemStacks().IndexOf(GuildItemUIs[index].ItemUI.ItemStack);
        }
        else if (optimizedGridlayout == QuestInventoryLayout)
        {
            return PartyInventoryFilter.GetFilteredItemStacks().IndexOf(QuestItemUIs[index].ItemUI.ItemStack);
        }
        return 0;
    }

    // Action when an item space in a inventory get selected by mouse over or controller selctor

    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        if (optimizedGridlayout == GuildInventoryLayout)
        {
            List<ItemStack> itemsToDraw = GuildItemFilter.GetFilteredItemStacks();
            for (int i = 0; i < GuildItemUIs.Count; i++)
            {
                // Draws a window of the filtered list starting at lowerIndex, and slots past the
                // end are hidden. For example, lowerIndex 20 with 24 items and 10 slots fills 4
                // slots and hides 6. Calling OnEndDrag(null) resets any item that was being
                // dragged.
                if (lowerIndex + i < itemsToDraw.Count)
                {
                    GuildItemUIs[i].SetItem(itemsToDraw[lowerIndex + i], PreparationItemUI.PreparationInventory.GUILD_INVENTORY, this, TextManager);
                    GuildItemUIs[i].ItemUI.gameObject.SetActive(true);
                    GuildItemUIs[i].ItemUI.OnEndDrag(null);
                }
                else
                {
                    GuildItemUIs[i].ItemUI.gameObject.SetActive(false);
                }
            }
        }
        else if (optimizedGridlayout == QuestInventoryLayout)
        {
            List<ItemStack> itemsToDraw = PartyInventoryFilter.GetFilteredItemStacks();
            for (int i = 0; i < QuestItemUIs.Count; i++)
            {
                if (lowerIndex + i < itemsToDraw.Count)
                {
                    QuestItemUIs[i].SetItem(itemsToDraw[lowerIndex + i], PreparationItemUI.PreparationInventory.QUEST_INVENTORY, this, TextManager);
                    QuestItemUIs[i].gameObject.SetActive(true);
                    QuestItemUIs[i].ItemUI.gameObject.SetActive(true);
                    QuestItemUIs[i].ItemUI.OnEndDrag(null);
                }
                else
                {
                    QuestItemUIs[i].ItemUI.gameObject.SetActive(false);
                }
            }
        }
    }

    // Action when the user selects the sort by type button. Sorts the current filtered list by type

    public List<ItemStack> OnAutoSort(ItemFilterUI itemFilterUI)
    {
        if (itemFilterUI == GuildItemFilter)
        {
            // The sort replaces the list reference in the database. The layout is cleared and the
            // scrollbar is reset to the top before reloading.
            HubManager.Database.GuildInventory = UtilityClass.SortItemBy(-2, 1, TextManager, HubManager.Database.GuildInventory);
            GuildInventoryLayout.SetNotDrawItems();
            GuildItemScrollbar.value = 1;
            LoadGuildItems();
            return HubManager.Database.GuildInventory;
        }
        else
        {
            QuestInventory.Items = UtilityClass.SortItemBy(-2, 1, TextManager, QuestInventory.Items);
            QuestInventoryLayout.SetNotDrawItems();
            PartyItemScrollbar.value = 1;
            LoadQuestItems();
            return QuestInventory.Items;
        }
    }

    public void OnContinueInput()
    {
        BlessingUI.gameObject.SetActive(HubManager.Database.DonationUpgrade);
    }

    public void OnStartInput()
    {

    }

    public void OnSouthButton()
    {

    }

    // Action when east button gets pressed

    public void OnEastButton()
    {
        if (FormationControllerInputWindow.IsActive())
        {
            if (QuestMapFormationUI.IsOnDragMode())
            {
                QuestMapFormationUI.OnEastButton();
            }
            else
            {
                GlobalSoundManager.PlayButtonClickedSound();
                CancelFormation();
            }
        }
        else if (ItemControllerInputWindow.IsActive())
        {
            GlobalSoundManager.PlayButtonClickedSound();
            ItemControllerInputWindow.gameObject.SetActive(false);
            SelectAdventurerControllerInputWindow.gameObject.SetActive(true);
        }
        else if (SelectAdventurerControllerInputWindow.IsActive())
        {
            GlobalSoundManager.PlayButtonClickedSound();
            ClosePreparationWindow();
        }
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

    // Action when the start button was pressed

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        // From selecting adventurers, the start button moves to items only when at least one
        // adventurer is selected. From items it opens the formation, and from formation it goes
        // through the embark warnings.
        if (SelectAdventurerControllerInputWindow.IsActive() && EmbarkButton.interactable)
        {
            GlobalSoundManager.PlayButtonClickedSound();
            SelectAdventurerControllerInputWindow.gameObject.SetActive(false);
            ItemControllerInputWindow.gameObject.SetActive(true);
        }
        else if (ItemControllerInputWindow.IsActive())
        {
            GlobalSoundManager.PlayButtonClickedSound();
            OpenFormationWindow();
        }
        else if (FormationControllerInputWindow.IsActive())
        {
            OnEmbark();
        }
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {

    }

    // Action when an PreparationSelectedAdventurerUI is selected

    public void HandleOnSelect(ControllerAdventurerAssignArea controllerAdventurerAssignArea)
    {
        DismissPrompt.SetInteractable(controllerAdventurerAssignArea.DropAdventurerAreaUI.Character != null);
        DetailsPrompt.SetInteractable(controllerAdventurerAssignArea.DropAdventurerAreaUI.Character != null);
        AssignPrompt.SetInteractable(controllerAdventurerAssignArea.DropAdventurerAreaUI.Character == null && !controllerAdventurerAssignArea.IsBlocked());
    }

    // Action when the overview of all adventurer is getting opened

    public void OnDraggableAdventurerOverviewOpenend(ControllerAdventurerAssignArea controllerAdventurerAssignArea)
    {
        BlessingUI.gameObject.SetActive(false);
    }

    // Action when the left stick get pressed

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
        if (SelectAdventurerControllerInputWindow.IsActive()){
            QuickLocationWindow.SetActive(true);
        }
    }

    // Action when an PreparationSelectedAdventurerUI is selected

    public void HandleOnSelect(ControllerAdventurerPartyAssignArea controllerAdventurerPartyAssignArea)
    {
        DismissPrompt.SetInteractable(false);
        AssignPrompt.SetInteractable(true);
    }

    // Action when the overview of all adventurer is getting opened

    public void OnDraggableAdventurerOverviewOpenend(ControllerAdventurerPartyAssignArea controllerAdventurerPartyAssignArea)
    {
        BlessingUI.gameObject.SetActive(false);
    }

    public void OnControllerSelect(EquipmentSlotUI equipmentSlotUI)
    {

    }


    public List<ItemStack> GetItemStacks()
    {
        return HubManager.Database.GuildInventory;
    }

    public void OnControllerSouthButton(EquipmentSlotUI equipmentSlotUI)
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

    public void OnMoveRightThumb(Vector2 vector2)
    {

    }

    // Action when north button is pressed (keyboard or controller)

    public void OnButtonNorth()
    {
        if (SaveFormationButton.gameObject.activeSelf)
        {
            GlobalSoundManager.PlayButtonClickedSound();
            SaveFormation();
        }
    }

    public void OnBackLeftShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {

    }

    public void OnBackRightShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {

    }

    public void OnLeftStickPress(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {

    }

    // Returns all the equipable items from the guild inventory with a specific character

    public List<ItemStack> GetEquipabbleItems(Character character, EquipmentSlotUI.EquipmentSlotTypes equipmentSlotType)
    {
        // Slot types not listed in the switch fall back to ACCESSOIR.
        global::BaseItem.ItemTypes itemType = global::BaseItem.ItemTypes.ACCESSOIR;
        switch (equipmentSlotType)
        {
            case EquipmentSlotUI.EquipmentSlotTypes.ACCESSOIR_A:
            case EquipmentSlotUI.EquipmentSlotTypes.ACCESSOIR_B:
                itemType = global::BaseItem.ItemTypes.ACCESSOIR;
                break;
            case EquipmentSlotUI.EquipmentSlotTypes.ARMOR:
                itemType = global::BaseItem.ItemTypes.ARMOR;
                break;
            case EquipmentSlotUI.EquipmentSlotTypes.WEAPON:
                itemType = global::BaseItem.ItemTypes.WEAPON;
                break;
            // No character can hold a consumable (Character.EquipItemA/B keep nothing), so the
            // equipment check below leaves a consumable slot's list empty.
            case EquipmentSlotUI.EquipmentSlotTypes.CONSUMABLE_A:
            case EquipmentSlotUI.EquipmentSlotTypes.CONSUMABLE_B:
                itemType = global::BaseItem.ItemTypes.CONSUMABLE;
                break;
        }
        List<ItemStack> filteredItemsType = GetItemStacks().Where(stack => stack.BaseItem.GetItemType() == itemType).ToList();
        List<ItemStack> equipableItems = new List<ItemStack>();
        foreach (ItemStack itemStack in filteredItemsType)
        {
            if (itemStack.BaseItem.IsEquipment() && (itemStack.BaseItem as BaseEquipment).CanEquip(character))
            {
                equipableItems.Add(itemStack);
            }
        }
        return equipableItems;
    }

    // Items and adventurers which were selected when the window was closed the last time
    private List<ItemStack> LastItemsSelected = new List<ItemStack>();
    private List<Character> LastCharacters = new List<Character>();
}
