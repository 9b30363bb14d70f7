/*
 * Drives the crafting window: it filters the recipe list by category, tier and affordability,
 * sorts it, and feeds it slice by slice into a fixed pool of CraftingItemUI rows through the
 * OptimizedGridlayout handler callbacks. Selecting a row stores CurrentSelectedRecipe, and
 * CheckCraftable compares that recipe, multiplied by Amount, against the hub's gold and item
 * counts to enable the craft button. Crafting removes ingredients and gold through HubManager,
 * adds the result, raises one-time story points and reloads the list. Init wires controller input
 * once, and InitWindow then opens the window with fresh recipes and Amount reset to 1. Controller
 * buttons map to exit, the craftable toggle, the rarity dropdown and the category group.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;
public class CraftingWindowUI : MonoBehaviour, OptimizedGridlayout.IOptimizedGridlayoutHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    /// <summary>
    /// Full recipe set handed in by InitWindow; GetRecipes filters from it on every reload and does
    /// not modify it.
    /// </summary>
    public List<CraftingRecipe> CraftingRecipes = new List<CraftingRecipe>();
    /// <summary>
    /// Fixed pool of row widgets reused for whatever slice of CurrentFilteredRecipes the grid
    /// shows; its size, not the recipe count, limits how many rows are drawn.
    /// </summary>
    [SerializeField] public List<CraftingItemUI> CraftingItemUIs;
    [SerializeField] public GameObject CraftingItemUIPrefab;
    [SerializeField] public Transform RecipesGroup;
    [SerializeField] public Transform IngredientGroup;
    [SerializeField] public HubManager HubManager;
    [SerializeField] public Button CraftButton;
    [SerializeField] public HubEffectScreenUI HubEffectScreenUI;
    [SerializeField] public AudioClip CraftingSound;
    [SerializeField] public TMP_InputField AmountInputField;
    [SerializeField] public Button AmountLeftButton;
    [SerializeField] public List<Button> FilterButtons = new List<Button>();
    [SerializeField] public ControllerInputWindow ControllerInputWindow;
    [SerializeField] public ControllerCategoryGroup ItemFilterControllerCategoryGroup;
    [SerializeField] public ControllerPrompt CraftPrompt;
    private Location Location;
    /// <summary>
    /// Number of crafts batched into one action; every cost and ingredient check multiplies by it,
    /// and the input methods keep it at 1 or more.
    /// </summary>
    public int Amount;
    public OptimizedGridlayout OptimizedGridlayout;
    /// <summary>
    /// Result of the last GetRecipes call; the grid callbacks read the count and the row slices
    /// from this list, not from CraftingRecipes.
    /// </summary>
    private List<CraftingRecipe> CurrentFilteredRecipes = new List<CraftingRecipe>();
    /// <summary>
    /// Category index matching both the switch in GetRecipes and the positions in FilterButtons; 0
    /// shows every category.
    /// </summary>
    public int RecipeFilter;
    /// <summary>
    /// 0 means no tier filter; any other value keeps only tier RarityFilter - 1.
    /// </summary>
    private int RarityFilter;
    public Toggle ShowOnlyCraftableToggle;
    public ItemUI SelectedItem;
    public CraftingRecipe CurrentSelectedRecipe;
    public TextManager TextManager;

    private GlobalSoundManager GlobalSoundManager;
    public DropdownControllerSupport RarityDropdownController;

    [MyBox.ButtonMethod]
    public void Init(Location location)
    {
        this.Location = location;
        foreach (CraftingItemUI craftingItemUI in CraftingItemUIs)
        {
            craftingItemUI.ControllerInit();
        }
        RarityDropdownController.ControllerSelectable.ControllerInputManager = ControllerInputWindow.ControllerInputManager;
        ControllerInputWindow.SetHandler(this);
    }

    public void InitWindow(TextManager textManager, GlobalSoundManager globalSoundManager, List<CraftingRecipe> craftingRecipes)
    {
        OptimizedGridlayout.SetHandler(this);
        Amount = 1; AmountInputField.text = "1"; CheckAmountButton();
        CraftingRecipes = craftingRecipes;
        TextManager = textManager;
        GlobalSoundManager = globalSoundManager;
        CraftButton.interactable = false;
        CraftPrompt.UpdateUI();
        LoadRecipes(RecipeFilter);
        if (CurrentSelectedRecipe != null) { CurrentSelectedRecipe = null; UpdateSelected(); }
        gameObject.SetActive(true);
    }

    public void Select(CraftingItemUI craftingItemUI)
    {
        CurrentSelectedRecipe = craftingItemUI.CraftingRecipe;
        SelectedItem.SetItem(craftingItemUI.ItemUI.ItemStack, null, null, TextManager);

        UpdateSelected();
        CheckCraftable();
    }
    public void UpdateSelected()
    {
        ControllerInputWindow.CurrentSelected = null;
        foreach (CraftingItemUI craftingItemUI in CraftingItemUIs)
        {
            if (craftingItemUI.CraftingRecipe == CurrentSelectedRecipe && CurrentSelectedRecipe != null && craftingItemUI.gameObject.activeSelf)
            {
                if (ControllerInputWindow.ControllerInputManager.GetConnectState())
                {
                    craftingItemUI.ControllerSelect();
                    ControllerInputWindow.CurrentSelected = craftingItemUI.ControllerSelectable;
                }
                else
                {
                    craftingItemUI.Select();
                }
            }
            else
            {
                if (ControllerInputWindow.ControllerInputManager.GetConnectState())
                {
                    // With a controller both UnSelect overloads run, which clears both the pointer
                    // and the controller highlight.
                    craftingItemUI.UnSelect();
                    craftingItemUI.UnSelect(craftingItemUI.ControllerSelectable);
                }
                else
                {
                    craftingItemUI.UnSelect();
                }

            }
        }
    }

    public void UpdateUI()
    {
        LoadRecipes(RecipeFilter);
    }

    public void CheckInput(string value)
    {
        if (int.TryParse(value, out int result) && result > 0)
        {
            Amount = result;
            LoadRecipes(RecipeFilter);

        }
        else
        {
            AmountInputField.text = Amount.ToString();
        }
        CheckAmountButton();
        CheckCraftable();
    }

    public void AddAmount(int i)
    {
        if (Amount + i > 0)
        {
            Amount += i;
            LoadRecipes(RecipeFilter);
            AmountInputField.text = Amount.ToString();
        }
        GlobalSoundManager.PlayButtonClickedSound();

        CheckAmountButton();
        CheckCraftable();
    }

    private void CheckAmountButton()
    {
        AmountLeftButton.interactable = Amount > 1;
    }

    public void CheckCraftable()
    {
        bool craftable = true;
        if (CurrentSelectedRecipe == null)
        {
            craftable = false;
        }
        else if (CurrentSelectedRecipe.GoldCost * Amount > HubManager.GetGold())
        {
            craftable = false;
        }
        else
        {
            foreach (CraftingIngredient ingredient in CurrentSelectedRecipe.Ingredients)
            {
                if (HubManager.GetItemAmount(ingredient.Ingredient) < ingredient.Amount * Amount)
                {
                    craftable = false;
                    break;
                }
            }
        }

        if (craftable)
        {
            CraftButton.interactable = true;
        }
        else
        {
            CraftButton.interactable = false;
        }
        CraftPrompt.UpdateUI();
    }

    public void OnCraftButtonClicked()
    {
        GlobalSoundManager.PlayEffectSound(CraftingSound, false);
        CraftItem();
    }

    private void CraftEquipment()
    {
        BaseItem baseItem = CurrentSelectedRecipe.baseItem;
        for (int i = 0; i < Amount; i++)
        {
            List<EnhancementGem> enhancementGems = new();
            foreach (CraftingIngredient ingredient in CurrentSelectedRecipe.Ingredients)
            {
                ItemStack removedItemStack = HubManager.RemoveItemStackless(ingredient.Ingredient, ingredient.Amount);
                switch (removedItemStack.BaseItem.GetItemType())
                {
                    case BaseItem.ItemTypes.WEAPON:
                    case BaseItem.ItemTypes.ARMOR:
                        foreach (BaseEquipment.EquipmentEnhancementSlot enhancementSlot in (removedItemStack.BaseItem as BaseEquipment).EquipmentEnhancementSlots)
                        {
                            if (enhancementSlot.EnhancementGem != null)
                            {
                                enhancementGems.Add(enhancementSlot.EnhancementGem);
                            }
                        }
                        break;
                    case BaseItem.ItemTypes.MATERIAL:
                    default:
                        break;
                }
            }
            // Each unit gets its own new instance, so every crafted piece has its own slot list
            // and gems.
            baseItem = CurrentSelectedRecipe.baseItem.GetNewInstance() as BaseItem;
            switch (baseItem.GetItemType())
            {
                case BaseItem.ItemTypes.WEAPON:
                case BaseItem.ItemTypes.ARMOR:
                    BaseEquipment baseEquipment = baseItem as BaseEquipment;
                    // Slot j takes gem j. With 3 slots and 2 collected gems, slot 2 keeps whatever
                    // the new instance had, and gems beyond the slot count are not placed.
                    for (int j = 0; j < baseEquipment.EquipmentEnhancementSlots.Count; j++)
                    {
                        if (j < enhancementGems.Count)
                        {
                            baseEquipment.EquipmentEnhancementSlots[j].EnhancementGem = enhancementGems[j];
                        }
                    }
                    break;
                case BaseItem.ItemTypes.MATERIAL:
                default:
                    break;
            }
            HubManager.AddItem(baseItem, 1);
        }
        HubManager.RemoveGold(CurrentSelectedRecipe.GoldCost * Amount);
        // The Database flag makes this story point fire only on the first equipment craft.
        if (!HubManager.Database.FirstItemCrafted)
        {
            HubManager.Database.FirstItemCrafted = true;
            HubManager.Database.OnStoryPointReached(StoryManager.StoryPoints.FIRST_ITEM_CRAFTED);
        }

        // The result screen gets one stack of Amount built from the last instance crafted in the
        // loop.
        ItemStack craftedItem = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
        craftedItem.InitItemStack(baseItem, Amount);
        HubEffectScreenUI.TriggerItemCrafted(craftedItem, null, TextManager);
        HubManager.UpdateUI();
        HubManager.Database.SteamAchievementManager.OnCraftItem(baseItem);
        UpdateUI();
    }

    [MyBox.ButtonMethod]
    public void CraftItem()
    {
        BaseItem.ItemTypes itemType = CurrentSelectedRecipe.baseItem.GetItemType();
        switch (itemType)
        {
            case BaseItem.ItemTypes.WEAPON:
            case BaseItem.ItemTypes.ARMOR:
                CraftEquipment();
                break;
            case BaseItem.ItemTypes.CONSUMABLE:
            case BaseItem.ItemTypes.MATERIAL:
            default:
                foreach (CraftingIngredient ingredient in CurrentSelectedRecipe.Ingredients)
                {
                    HubManager.RemoveItemStackless(ingredient.Ingredient, ingredient.Amount * Amount);
                }
                HubManager.RemoveGold(CurrentSelectedRecipe.GoldCost * Amount);
                HubManager.AddItem(CurrentSelectedRecipe.baseItem, Amount);
                // Only consumables trigger the first-potion story point, and only once, guarded by
                // the Database flag.
                if (CurrentSelectedRecipe.baseItem.GetItemType() == BaseItem.ItemTypes.CONSUMABLE && !HubManager.Database.FirstPotionCrafted)
                {
                    HubManager.Database.FirstPotionCrafted = true;
                    HubManager.Database.OnStoryPointReached(StoryManager.StoryPoints.FIRST_POTION_CRAFTED);
                }

                ItemStack craftedItem = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                craftedItem.InitItemStack(CurrentSelectedRecipe.baseItem, Amount);
                HubEffectScreenUI.TriggerItemCrafted(craftedItem, null, TextManager);
                HubManager.UpdateUI();
                UpdateUI();
                break;
        }
        CheckCraftable();
    }

    public List<CraftingRecipe> SortRecipeListByRarity(List<CraftingRecipe> craftingRecipes, TextManager textManager)
    {
        if (craftingRecipes.Count > 1)
        {
            return SortRecipeListByRarityRecursive(craftingRecipes[0], craftingRecipes, textManager);
        }
        else
        {
            return craftingRecipes;
        }
    }

    private List<CraftingRecipe> SortRecipeListByRarityRecursive(CraftingRecipe craftingRecipe, List<CraftingRecipe> recipes, TextManager textManager)
    {
        recipes.Remove(craftingRecipe);
        if (recipes.Count == 0)
        {
            List<CraftingRecipe> newList = new List<CraftingRecipe>();
            newList.Add(craftingRecipe);
            return newList;
        }
        else
        {
            List<CraftingRecipe> laterRecipes = new List<CraftingRecipe>();
            List<CraftingRecipe> earlierRecipes = new List<CraftingRecipe>();
            foreach (CraftingRecipe recipe in recipes)
            {
                if (recipe.baseItem.Tier >= craftingRecipe.baseItem.Tier)
                {
                    laterRecipes.Add(recipe);
                }
                else
                {
                    earlierRecipes.Add(recipe);
                }
            }
            if (laterRecipes.Count > 0)
            {
                laterRecipes = SortRecipeListByRarityRecursive(laterRecipes[0], laterRecipes, textManager);
            }
            if (earlierRecipes.Count > 0)
            {
                earlierRecipes = SortRecipeListByRarityRecursive(earlierRecipes[0], earlierRecipes, textManager);
            }
            List<CraftingRecipe> sortedRecipes = new List<CraftingRecipe>();
            sortedRecipes.AddRange(laterRecipes);
            sortedRecipes.Add(craftingRecipe);
            sortedRecipes.AddRange(earlierRecipes);
            return sortedRecipes;
        }
    }
    public List<CraftingRecipe> SortRecipeListByName(List<CraftingRecipe> recipes, TextManager textManager)
    {
        if (recipes.Count > 1)
        {
            return SortRecipeListByNameRecursive(recipes[0], recipes, textManager);
        }
        else
        {
            return recipes;
        }
    }

    public void OnRarityFilter(int i)
    {
        HubManager.GlobalSoundManager.PlayButtonClickedSound();
        RarityFilter = i;
        LoadRecipes(RecipeFilter);
        CheckCraftable();
    }

    private List<CraftingRecipe> SortRecipeListByNameRecursive(CraftingRecipe craftingRecipe, List<CraftingRecipe> recipes, TextManager textManager)
    {
        recipes.Remove(craftingRecipe);
        if (recipes.Count == 0)
        {
            List<CraftingRecipe> newList = new List<CraftingRecipe>();
            newList.Add(craftingRecipe);
            return newList;
        }
        else
        {
            List<CraftingRecipe> laterRecipes = new List<CraftingRecipe>();
            List<CraftingRecipe> earlierRecipes = new List<CraftingRecipe>();
            foreach (CraftingRecipe recipe in recipes)
            {
                if (string.Compare(recipe.baseItem.GetName(textManager), craftingRecipe.baseItem.GetName(textManager)) >= 0)
                {
                    laterRecipes.Add(recipe);
                }
                else
                {
                    earlierRecipes.Add(recipe);
                }
            }
            if (laterRecipes.Count > 0)
            {
                laterRecipes = SortRecipeListByNameRecursive(laterRecipes[0], laterRecipes, textManager);
            }
            if (earlierRecipes.Count > 0)
            {
                earlierRecipes = SortRecipeListByNameRecursive(earlierRecipes[0], earlierRecipes, textManager);
            }
            List<CraftingRecipe> sortedRecipes = new List<CraftingRecipe>();
            sortedRecipes.AddRange(laterRecipes);
            sortedRecipes.Add(craftingRecipe);
            sortedRecipes.AddRange(earlierRecipes);
            return sortedRecipes;
        }
    }

    private List<CraftingRecipe> GetRecipes()
    {

        int i = 0;
        foreach (Button button in FilterButtons)
        {
            if (i == RecipeFilter)
            {
                button.interactable = false;
            }
            else
            {
                button.interactable = true;
            }
            i += 1;
        }
        List<CraftingRecipe> craftingRecipes = new List<CraftingRecipe>();
        foreach (CraftingRecipe recipe in CraftingRecipes)
        {
            if (RarityFilter > 0)
            {
                // RarityFilter 2, for example, keeps only recipes whose tier has the underlying
                // value 1.
                if (recipe.baseItem.Tier != (UtilityClass.Tiers)(RarityFilter - 1))
                {
                    continue;
                }
            }
            if (ShowOnlyCraftableToggle.isOn && !recipe.IsCraftable(HubManager, Amount))
            {
                continue;
            }
            switch (RecipeFilter)
            {
                case 0:
                    craftingRecipes.Add(recipe);
                    break;
                case 1:
                    // Cases 1 to 5 pick a weapon type and cases 6 to 8 an armour weight class.
                    // GetType() == typeof requires the exact class, so subclasses do not match,
                    // and a filter outside 0 to 8 keeps nothing.
                    if (recipe.baseItem.GetType() == typeof(BaseWeapon) && (recipe.baseItem as BaseWeapon).WeaponType == BaseWeapon.WeaponTypes.BOW)
                    {
                        craftingRecipes.Add(recipe);
                    }
                    break;
                case 2:
                    if (recipe.baseItem.GetType() == typeof(BaseWeapon) && (recipe.baseItem as BaseWeapon).WeaponType == BaseWeapon.WeaponTypes.FISTS)
                    {
                        craftingRecipes.Add(recipe);
                    }
                    break;
                case 3:
                    if (recipe.baseItem.GetType() == typeof(BaseWeapon) && (recipe.baseItem as BaseWeapon).WeaponType == BaseWeapon.WeaponTypes.GREATSWORD)
                    {
                        craftingRecipes.Add(recipe);
                    }
                    break;
                case 4:
                    if (recipe.baseItem.GetType() == typeof(BaseWeapon) && (recipe.baseItem as BaseWeapon).WeaponType == BaseWeapon.WeaponTypes.DAGGERS)
                    {
                        craftingRecipes.Add(recipe);
                    }
                    break;
                case 5:
                    if (recipe.baseItem.GetType() == typeof(BaseWeapon) && (recipe.baseItem as BaseWeapon).WeaponType == BaseWeapon.WeaponTypes.STAFF)
                    {
                        craftingRecipes.Add(recipe);
                    }
                    break;
                case 6:
                    if (recipe.baseItem.GetType() == typeof(BaseArmor) && (recipe.baseItem as BaseArmor).WeightClass == BaseArmor.WeightClasses.HEAVY)
                    {
                        craftingRecipes.Add(recipe);
                    }
                    break;
                case 7:
                    if (recipe.baseItem.GetType() == typeof(BaseArmor) && (recipe.baseItem as BaseArmor).WeightClass == BaseArmor.WeightClasses.MEDIUM)
                    {
                        craftingRecipes.Add(recipe);
                    }
                    break;
                case 8:
                    if (recipe.baseItem.GetType() == typeof(BaseArmor) && (recipe.baseItem as BaseArmor).WeightClass == BaseArmor.WeightClasses.LIGHT)
                    {
                        craftingRecipes.Add(recipe);
                    }
                    break;
            }
        }
        if (CurrentSelectedRecipe != null)
        {
            if (!craftingRecipes.Contains(CurrentSelectedRecipe))
            {
                CurrentSelectedRecipe = null;
                CraftButton.interactable = false;
            }
        }

        craftingRecipes = SortRecipeListByName(craftingRecipes, TextManager);
        craftingRecipes = SortRecipeListByRarity(craftingRecipes, TextManager);
        CraftPrompt.UpdateUI();
        return craftingRecipes;
    }

    [MyBox.ButtonMethod]
    public void LoadRecipes(int filter)
    {
        RecipeFilter = filter;
        CurrentFilteredRecipes = GetRecipes();
        OptimizedGridlayout.Init();
        if (ItemFilterControllerCategoryGroup != null)
        {
            ItemFilterControllerCategoryGroup.OnChangeCategory(filter);
        }
    }

    public void OnOnlyCraftableToggle(bool isOn)
    {
        if (gameObject.activeInHierarchy)
        {
            HubManager.GlobalSoundManager.PlayButtonClickedSound();
            LoadRecipes(RecipeFilter);
            CheckCraftable();
        }
    }

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return CurrentFilteredRecipes.Count;
    }

    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0)
        {
            return -1;
        }
        return CurrentFilteredRecipes.IndexOf(CraftingItemUIs[index].CraftingRecipe);
    }

    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        for (int i = 0; i < CraftingItemUIs.Count; i++)
        {
            if (lowerIndex + i < CurrentFilteredRecipes.Count)
            {
                CraftingItemUIs[i].SetRecipe(CurrentFilteredRecipes[lowerIndex + i], this);
                if (!ControllerInputWindow.ControllerInputManager.GetConnectState())
                {
                    if (CraftingItemUIs[i].CraftingRecipe == CurrentSelectedRecipe)
                    {
                        CraftingItemUIs[i].Select();
                    }
                    else
                    {
                        CraftingItemUIs[i].UnSelect();
                    }
                }
                CraftingItemUIs[i].gameObject.SetActive(true);
            }
            else
            {
                CraftingItemUIs[i].gameObject.SetActive(false);
            }
        }
        UpdateSelected();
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
        // East button leaves the location from the controller.
        Location.ControllerExitLocation();
    }

    public void OnNorthButton()
    {

    }

    public void OnWestButton()
    {
        // West button flips the only-craftable toggle.
        ShowOnlyCraftableToggle.isOn = !ShowOnlyCraftableToggle.isOn;
    }

    public void OnMoveRight()
    {
        // The dropdown's move handlers take a callback context, so a default CallbackContext is
        // passed.
        RarityDropdownController.OnMoveRight(new InputAction.CallbackContext(), RarityDropdownController.ControllerSelectable);
    }

    public void OnMoveLeft()
    {
        RarityDropdownController.OnMoveLeft(new InputAction.CallbackContext(), RarityDropdownController.ControllerSelectable);
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
        // Back shoulder buttons step the filter category when a category group is assigned.
        if (ItemFilterControllerCategoryGroup != null)
        {
            ItemFilterControllerCategoryGroup.OnShoulderBackLeft(new InputAction.CallbackContext());
        }
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
        if (ItemFilterControllerCategoryGroup != null)
        {
            ItemFilterControllerCategoryGroup.OnShoulderBackRight(new InputAction.CallbackContext());
        }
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
