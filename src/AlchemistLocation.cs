/*
 * Alchemist hub location that builds the crafting recipe list from tiered recipe sets plus
 * conditionally unlocked recipes, and starts an introduction dialogue on the first visit. On each
 * press, CheckUnlockedRecipes first records newly met conditional recipes in the shared database.
 * GetCurrentUnlockedRecipes then reads that record and the database's alchemist tier, so the
 * unlock check has to run before the list is built.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlchemistLocation : Location {
    public Dialogue AlchemistIntroductionDialogue;

    public CraftingWindowUI CraftingWindowUI;

    public List<CraftingRecipe> ConditionalRecipes = new List<CraftingRecipe>();

    public List<CraftingRecipe> UnlockedRecipesTier1;

    public List<CraftingRecipe> UnlockedRecipesTier2;

    public List<CraftingRecipe> UnlockedRecipesTier3;

    public List<CraftingRecipe> UnlockedRecipesTier4;

    /// <summary>
    /// Read from the story point in CustomInit and set locally on the first press, so the
    /// introduction starts at most once until CustomInit runs again.
    /// </summary>
    bool Introduced;

    public void UpgradeTier() {
        ++HubManager.Database.AlchemistCurrentTier;
    }

    public override void CustomInit() {
        Introduced = HubManager.Database.StoryPointReached(StoryManager.StoryPoints.ALCHEMIST_INTRODUCED);
        CraftingWindowUI.Init(this);
    }

    public override void OnNewGameSkip() {
    }

    /// <summary>
    /// Recipes already in the unlocked list are skipped, so an ID is never added twice, and nothing
    /// is removed here.
    /// </summary>
    public void CheckUnlockedRecipes() {
        foreach(CraftingRecipe craftingRecipe in ConditionalRecipes) {
            if(!HubManager.Database.UnlockedAlchemistRecipes.Contains(craftingRecipe.ID)) {
                if(craftingRecipe.GuildRequirement.DoesStateFulfillRequirements(HubManager.Database)) {
                    HubManager.Database.UnlockedAlchemistRecipes.Add(craftingRecipe.ID);
                }
            }
        }
    }

    /// <summary>
    /// Tier 1 is always included. A tier value of 0 gives tier 1 only, 2 gives tiers 1 to 3, and 3
    /// or more gives all four; unlocked conditional recipes are appended after the tier lists.
    /// </summary>
    public List<CraftingRecipe> GetCurrentUnlockedRecipes() {
        List<CraftingRecipe> recipes = new List<CraftingRecipe>();
        recipes.AddRange(UnlockedRecipesTier1);
        if(HubManager.Database.AlchemistCurrentTier > 0) {
            recipes.AddRange(UnlockedRecipesTier2);
        }
        if(HubManager.Database.AlchemistCurrentTier > 1) {
            recipes.AddRange(UnlockedRecipesTier3);
        }
        if(HubManager.Database.AlchemistCurrentTier > 2) {
            recipes.AddRange(UnlockedRecipesTier4);
        }
        foreach(CraftingRecipe craftingRecipe in ConditionalRecipes) {
            if(HubManager.Database.UnlockedAlchemistRecipes.Contains(craftingRecipe.ID)) {
                recipes.Add(craftingRecipe);
            }
        }
        return recipes;
    }

    public override void CustomOnPress() {
        CheckUnlockedRecipes();
        CraftingWindowUI.InitWindow(TextManager, GlobalSoundManager, GetCurrentUnlockedRecipes());
        if(!Introduced) {
            Introduced = true;
            HubManager.DialogueSystem.InitWindowStartWithBlackIntro(AlchemistIntroductionDialogue, HubManager);
        }
    }
}
