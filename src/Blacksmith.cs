/*
 * Runs the blacksmith location. On each press it unlocks any conditional recipes that now qualify,
 * shows or hides the enhancement tab, lights a glow the first time enhancement is seen unlocked,
 * opens the crafting tab and plays the introduction dialogue once. All progress lives in
 * HubManager.Database. The current tier decides which tier recipe lists and rarity-gated
 * conditional recipes are available, and UnlockedBlacksmithRecipes holds the IDs of conditional
 * recipes that have been unlocked. OnTab switches between the crafting and enhancement windows,
 * and it rebuilds the crafting list from GetCurrentUnlockedRecipes every time the crafting tab
 * opens.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Blacksmith : Location
{    
    public ControllerCategoryGroup ControllerCategoryGroup;

    public Dialogue BlacksmithIntroductionDialogue;

    public CraftingWindowUI CraftingWindowUI; 
    public EnhancementWindowUI EnhancementWindowUI; 
    /// <summary>
    /// These recipes unlock one by one: CheckUnlockedRecipes adds a recipe's ID to the database
    /// when it qualifies, and GetCurrentUnlockedRecipes shows only recipes whose IDs are there.
    /// </summary>
    public List<CraftingRecipe> ConditionalRecipes = new List<CraftingRecipe>(); 
    public List<Button> Tabs; 
    /// <summary>
    /// The tier lists add up: tier 1 is always shown, and tiers 2, 3 and 4 join once
    /// BlacksmithCurrentTier is above 0, 1 and 2.
    /// </summary>
    public List<CraftingRecipe> UnlockedRecipesTier1;
    public List<CraftingRecipe> UnlockedRecipesTier2;
    public List<CraftingRecipe> UnlockedRecipesTier3;
    public List<CraftingRecipe> UnlockedRecipesTier4;
    private bool Introduced;
    public GameObject EnhanceNewButtonGlow; 
    public override void CustomInit()
    {
        // The value is cached from the story point, and the introduction check in CustomOnPress
        // reads this field, not the database.
        Introduced = HubManager.Database.StoryPointReached(StoryManager.StoryPoints.BLACKSMITH_INTRODUCED);
        CraftingWindowUI.Init(this); 
        EnhancementWindowUI.Init(); 
    }

    public void UpgradeTier() 
    {  
        HubManager.Database.BlacksmithCurrentTier++;
    }

    public override void OnNewGameSkip()
    {
        Introduced = true; 
    }

    public void CheckUnlockedRecipes()
    {
        foreach(CraftingRecipe craftingRecipe in ConditionalRecipes)
        {
            if(!HubManager.Database.UnlockedBlacksmithRecipes.Contains(craftingRecipe.ID))
            {
                // A recipe unlocks when the current tier covers its item's rarity or when its
                // guild requirement is met. For example, an EPIC item at tier 2 qualifies because
                // 2 > 1.
                if(ItemUnlockedRank(craftingRecipe.baseItem) || craftingRecipe.GuildRequirement.DoesStateFulfillRequirements(HubManager.Database))
                {
                    HubManager.Database.UnlockedBlacksmithRecipes.Add(craftingRecipe.ID); 
                }            
            }
        }
    }

    bool ItemUnlockedRank(BaseItem baseItem)
    {
        switch(baseItem.Tier)
        {
            case UtilityClass.Tiers.RARE: 
                return HubManager.Database.BlacksmithCurrentTier > 0;
            case UtilityClass.Tiers.EPIC: 
                return HubManager.Database.BlacksmithCurrentTier > 1; 
            case UtilityClass.Tiers.LEGENDARY: 
                return HubManager.Database.BlacksmithCurrentTier > 2;  
        }
        // Any tier not listed returns false, so such recipes can unlock only through their guild
        // requirement.
        return false; 
    }

    public List<CraftingRecipe> GetCurrentUnlockedRecipes()
    { 
        List <CraftingRecipe> UnlockedCraftingRecipes = new List<CraftingRecipe>(); 
        UnlockedCraftingRecipes.AddRange(UnlockedRecipesTier1); 
        if(HubManager.Database.BlacksmithCurrentTier > 0)
        {
            UnlockedCraftingRecipes.AddRange(UnlockedRecipesTier2); 
        }
        if(HubManager.Database.BlacksmithCurrentTier > 1)
        {
            UnlockedCraftingRecipes.AddRange(UnlockedRecipesTier3); 
        }
        if(HubManager.Database.BlacksmithCurrentTier > 2)
        {
            UnlockedCraftingRecipes.AddRange(UnlockedRecipesTier4); 
        }
        // Unlocked conditional recipes are appended after the tier lists, in ConditionalRecipes
        // order.
        foreach(CraftingRecipe craftingRecipe in ConditionalRecipes)
        {  
            if(HubManager.Database.UnlockedBlacksmithRecipes.Contains(craftingRecipe.ID))
            {
                UnlockedCraftingRecipes.Add(craftingRecipe);
            }
        }
        return UnlockedCraftingRecipes;  
    }

    public int GetCurrentTier()
    {
        return HubManager.Database.BlacksmithCurrentTier;
    }

    public void OnTab(int i)
    {
        // Every tab is re-enabled and both windows are hidden first, so that only the chosen
        // window opens and only the chosen tab is left non-interactable as the active one.
        foreach(Button button in Tabs)
        {
            button.interactable = true; 
        }
        CraftingWindowUI.gameObject.SetActive(false);
        EnhancementWindowUI.gameObject.SetActive(false);        
        switch(i)
        {
            case 0:
                CraftingWindowUI.InitWindow(TextManager, GlobalSoundManager, GetCurrentUnlockedRecipes()); 
                break; 
            case 1:
                EnhancementWindowUI.InitWindow(); 
                break; 
        }
        // An index past the end of the tab list disables no tab, but it is still passed to the
        // category group.
        if(i < Tabs.Count)
        {
            Tabs[i].interactable = false; 
        }
        ControllerCategoryGroup.OnChangeCategory(i); 
    }

    public override void CustomOnDisable()
    {
        base.CustomOnDisable();
        EnhanceNewButtonGlow.SetActive(false);
    }

    public override void CustomOnPress()
    { 
        // Unlocking runs before OnTab(0), so the crafting list built there already includes
        // recipes unlocked on this press.
        CheckUnlockedRecipes(); 
        Tabs[1].gameObject.SetActive(HubManager.Database.EnhancementUnlocked);
        if(HubManager.Database.EnhancementUnlocked && !HubManager.Database.EnhancementUnlockedNotified)
        {
            // Setting the notified flag keeps the glow to the first press after enhancement
            // unlocks. CustomOnDisable hides the glow again.
            HubManager.Database.EnhancementUnlockedNotified = true; 
            EnhanceNewButtonGlow.SetActive(true);
        }
        OnTab(0); 
        if(!Introduced)
        {
            Introduced = true; 
            HubManager.DialogueSystem.InitWindowStartWithBlackIntro(BlacksmithIntroductionDialogue, HubManager);
        }
    }
} 
