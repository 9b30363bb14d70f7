/*
 * Marketplace location that builds and restocks the merchant's stock and opens the trading window.
 * On a new game it sets the starting market budget, adds the one-time stock, replaces the
 * restockable template list and then calls RefreshMerchandise. RefreshMerchandise rebuilds
 * Database.MarketCurrentMerchandise from cloned templates plus random loot chosen by value. The
 * current tier and the guaranteed-rarity list, both grown by UpgradeMarketBudget, shape that loot.
 * Pressing the location merges the regular stock with the remaining one-time stock, opens the
 * window and plays the introduction dialogue once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Marketplace : Location
{
    public Dialogue MarketplaceIntroductionDialogue;
    public List<ItemStack.ItemStackStruct> MerchantMerchandiseTier1;
    public List<ItemStack.ItemStackStruct> NonReplenishableMerchandiseTier1;
    public LootTableValueDriven LootTableValueDriven;
    public TradingWindowUI TradingWindowUI;

    /// <summary>
    /// CustomInit sets this from the saved story point, so the introduction plays at most once per
    /// save; a new-game skip sets it directly.
    /// </summary>
    bool MarketplaceIntroduced = false;

    public override void CustomInit()
    {
        TradingWindowUI.Init();

        MarketplaceIntroduced = HubManager.Database.StoryPointReached(StoryManager.StoryPoints.MARKETPLACE_INTRODUCED);
    }

    public override void OnNewGameSkip()
    {
        MarketplaceIntroduced = true;
    }

    public override void CustomOnPress()
    {
        // A fresh list is passed, so items sold into the window are added to this list and not to
        // the Database lists. The ItemStack objects themselves are shared, so purchases lower
        // their amounts in the Database.
        List<ItemStack> newMerchandise = new();
        newMerchandise.AddRange(HubManager.Database.MarketCurrentMerchandise);
        // One-time stock that has sold out, with Amount 0, is left out.
        newMerchandise.AddRange(HubManager.Database.MarketCurrentNonReplenishableMerchandise.Where(item => item.Amount > 0));
        TradingWindowUI.InitWindow(newMerchandise, HubManager.TextManager);
        if (!MarketplaceIntroduced)
        {
            MarketplaceIntroduced = true;
            HubManager.DialogueSystem.InitWindowStartWithBlackIntro(MarketplaceIntroductionDialogue, HubManager);
        }
    }

    public void OnNewGame()
    {
        // The non-replenishable stock is appended without being cleared first, while the
        // replenishable templates are replaced outright.
        HubManager.Database.MarketCurrentRandomizedValue = GlobalVariableTable.GetInstance().MarketplaceStartingValue;
        HubManager.Database.MarketCurrentNonReplenishableMerchandise.AddRange(UtilityClass.ConvertItemstackStruct(NonReplenishableMerchandiseTier1));
        HubManager.Database.MarketCurrentReplenishableMerchandise.Clear();
        HubManager.Database.MarketCurrentReplenishableMerchandise.AddRange(UtilityClass.ConvertItemstackStruct(GlobalVariableTable.GetInstance().MerchantMerchandiseTier1));
        RefreshMerchandise();
    }

    #region PublicMethods

    /// <summary>
    /// Every call raises the loot budget, but the tier stops rising at 8. Reaching tiers 1, 3, 5
    /// and 7 adds one guaranteed item of uncommon, rare, epic and legendary rarity; tiers 2, 4, 6
    /// and 8 add nothing.
    /// </summary>
    public void UpgradeMarketBudget()
    {
        HubManager.Database.MarketCurrentRandomizedValue += GlobalVariableTable.GetInstance().MarketExtraValuePerRank;
        if (HubManager.Database.MarketCurrentTier < 8)
        {
            HubManager.Database.MarketCurrentTier += 1;
            switch (HubManager.Database.MarketCurrentTier)
            {
                case 1:
                    LootTableBase.GuaranteedRarityAmountStruct guaranteedRarityAmountStruct = new();
                    guaranteedRarityAmountStruct.GuaranteedAmount = 1;
                    guaranteedRarityAmountStruct.Tier = UtilityClass.Tiers.UNCOMMON;
                    HubManager.Database.GuaranteedRarityAmountStructs.Add(guaranteedRarityAmountStruct);
                    break;
                case 2:
                case 4:
                case 6:
                default:
                    break;
                case 3:
                    guaranteedRarityAmountStruct = new();
                    guaranteedRarityAmountStruct.GuaranteedAmount = 1;
                    guaranteedRarityAmountStruct.Tier = UtilityClass.Tiers.RARE;
                    HubManager.Database.GuaranteedRarityAmountStructs.Add(guaranteedRarityAmountStruct);
                    break;
                case 5:
                    guaranteedRarityAmountStruct = new();
                    guaranteedRarityAmountStruct.GuaranteedAmount = 1;
                    guaranteedRarityAmountStruct.Tier = UtilityClass.Tiers.EPIC;
                    HubManager.Database.GuaranteedRarityAmountStructs.Add(guaranteedRarityAmountStruct);
                    break;
                case 7:
                    guaranteedRarityAmountStruct = new();
                    guaranteedRarityAmountStruct.GuaranteedAmount = 1;
                    guaranteedRarityAmountStruct.Tier = UtilityClass.Tiers.LEGENDARY;
                    HubManager.Database.GuaranteedRarityAmountStructs.Add(guaranteedRarityAmountStruct);
                    break;
            }
        }
    }

    /// <summary>
    /// Replaces the current stock wholesale. The replenishable templates are cloned with
    /// Instantiate, so buying from the stock never changes the templates.
    /// </summary>
    public void RefreshMerchandise()
    {
        HubManager.Database.MarketCurrentMerchandise = new List<ItemStack>();
        List<ItemStack> rewards = new List<ItemStack>();
        rewards.AddRange(HubManager.Database.MarketCurrentReplenishableMerchandise);
        // Both tier arguments come from MarketCurrentTier: the first is ceil(tier/2+1) and the
        // second is ceil(tier/2). Tier 0 gives 1 and 0, tier 3 gives 3 and 2, and tier 8 gives 5
        // and 4.
        rewards.AddRange(LootTableValueDriven.GetRandomRewardsWithValue(HubManager.Database.MarketCurrentRandomizedValue, (UtilityClass.Tiers)Mathf.CeilToInt(HubManager.Database.MarketCurrentTier/2f+1f), (UtilityClass.Tiers)Mathf.CeilToInt(HubManager.Database.MarketCurrentTier/2f), HubManager.Database.GuaranteedRarityAmountStructs));
        foreach (ItemStack itemStack in rewards)
        {
            HubManager.Database.MarketCurrentMerchandise.Add(Instantiate(itemStack));
        }
    }

    #endregion

}
