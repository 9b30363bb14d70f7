/*
 * Guild upgrade whose outcome adds a fixed set of item stacks to the market's replenishable
 * merchandise. Saving stores only the shared base data, inside a container specific to this
 * subtype. On load, that container's GetLoadedData creates a fresh instance and refills its
 * definition fields, including the item list, from the global database entry with the same ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New GuildUpgradeMerchantMerchandise", menuName = "Others/GuildUpgradeMerchantMerchandise")]
public class GuildUpgradeMerchantMerchandise : GuildUpgrade
{
    [SerializeField] public List<ItemStack.ItemStackStruct> ItemStacks;

    /// <summary>
    /// Each call builds new ItemStack instances from the structs and appends them, so running it
    /// twice adds the merchandise twice.
    /// </summary>
    public override void HandleOutCome(HubManager hubManager)
    {
        Researched = true;

        foreach (ItemStack.ItemStackStruct itemStackStruct in ItemStacks)
        {
            ItemStack itemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
            itemStack.InitItemStack(itemStackStruct.BaseItem, itemStackStruct.Amount);
            hubManager.Database.MarketCurrentReplenishableMerchandise.Add(itemStack);
        }
    }

    /// <summary>
    /// Saved base state is read first, then definition fields are copied from the database entry
    /// with the matching ID. If there is no entry, only the saved base data is set. The entry must
    /// be this same subtype: otherwise the as-cast gives null and reading its ItemStacks throws.
    /// </summary>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        LoadBaseGuildUpgradeData(saveDataType);
        GuildUpgrade localGuildUpgrade = globalDatabase.GetGuildUpgrade(ID);

        if (localGuildUpgrade != null)
        {
            GuildUpgradeMerchantMerchandise localGuildUpgradeMerchantMerchandise = localGuildUpgrade as GuildUpgradeMerchantMerchandise;

            UpgradeRequirements = localGuildUpgrade.UpgradeRequirements;
            GoldCost = localGuildUpgrade.GoldCost;
            UpgradeNameKey = localGuildUpgrade.UpgradeNameKey;
            DescriptionKey = localGuildUpgrade.DescriptionKey;
            OutcomeDescriptionKey = localGuildUpgrade.OutcomeDescriptionKey;
            UpgradeName = localGuildUpgrade.UpgradeName;
            Description = localGuildUpgrade.Description;
            OutComeDescription = localGuildUpgrade.OutComeDescription;
            Icon = localGuildUpgrade.Icon;
            Proposer = localGuildUpgrade.Proposer;
            UpgradeType = localGuildUpgrade.UpgradeType;

            ItemStacks = localGuildUpgradeMerchantMerchandise.ItemStacks;
        }
    }

    public override SaveDataType SaveData()
    {
        SaveDataGuildUpgradeMerchandise localSaveDataGuildUpgradeMerchandise = new SaveDataGuildUpgradeMerchandise();
        
        return SaveGuildUpgradeBaseData(localSaveDataGuildUpgradeMerchandise);
    }

    [Serializable]
    public class SaveDataGuildUpgradeMerchandise : SaveDataGuildUpgrade
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // The instance is created by type name, and the save data is then applied to it
            // through LoadData.
            GuildUpgradeMerchantMerchandise localGuildUpgradeMerchantMerchandise = ScriptableObject.CreateInstance("GuildUpgradeMerchantMerchandise") as GuildUpgradeMerchantMerchandise;
            localGuildUpgradeMerchantMerchandise.LoadData(this, globalDatabase);
            return localGuildUpgradeMerchantMerchandise;
        }
    }
}
