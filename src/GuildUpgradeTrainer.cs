/*
 * Guild upgrade whose outcome unlocks a Trainer by adding it to the database's unlocked trainers.
 * Only base data is saved. On load, the definition fields and the Trainer reference come from the
 * global database entry with the same ID.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[CreateAssetMenu(fileName = "New GuildUpgradeTrainer", menuName = "Others/GuildUpgradeTrainer")]
public class GuildUpgradeTrainer :GuildUpgrade
{
    [SerializeField] public Trainer Trainer;

    public override void HandleOutCome(HubManager hubManager)
    {
        Researched = true;
        // There is no duplicate check: calling this again adds the same Trainer a second time.
        hubManager.Database.UnlockedTrainers.Add(Trainer);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        LoadBaseGuildUpgradeData(saveDataType);
        GuildUpgrade localGuildUpgrade = globalDatabase.GetGuildUpgrade(ID);

        // A missing database entry leaves only the saved base data. An entry of another type makes
        // the cast null, and the Trainer read then throws.
        if (localGuildUpgrade != null)
        {
            GuildUpgradeTrainer localGuildUpgradeTrainer = localGuildUpgrade as GuildUpgradeTrainer;

            UpgradeRequirements = localGuildUpgrade.UpgradeRequirements;
            GoldCost = localGuildUpgrade.GoldCost;
            UpgradeName = localGuildUpgrade.UpgradeName;
            Description = localGuildUpgrade.Description;
            OutComeDescription = localGuildUpgrade.OutComeDescription;
            Icon = localGuildUpgrade.Icon;
            Proposer = localGuildUpgrade.Proposer;
            UpgradeType = localGuildUpgrade.UpgradeType;

            Trainer = localGuildUpgradeTrainer.Trainer;
        }
    }

    public override SaveDataType SaveData()
    {
        SaveDataGuildUpgradeTrainer localSaveDataGuildUpgradeTrainer = new SaveDataGuildUpgradeTrainer();
        
        return SaveGuildUpgradeBaseData(localSaveDataGuildUpgradeTrainer);
    }

    [Serializable]
    public class SaveDataGuildUpgradeTrainer : SaveDataGuildUpgrade
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Creates the instance by type name and fills it from this save data through LoadData.
            GuildUpgradeTrainer localGuildUpgradeTrainer = ScriptableObject.CreateInstance("GuildUpgradeTrainer") as GuildUpgradeTrainer;
            localGuildUpgradeTrainer.LoadData(this, globalDatabase);
            return localGuildUpgradeTrainer;
        }
    }
}
