/*
 * Guild upgrade whose outcome adds a permanent mood change to the database and can drop an earlier
 * one. Save and load follow the same pattern as the other upgrade types. Only base data is saved,
 * and on load both mood changes and the other definition fields come from the global database
 * entry with the matching ID.
 */
using System;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "New GuildUpgradeMoodImprovement", menuName = "Others/GuildUpgradeMoodImprovement")]
public class GuildUpgradeMoodImprovement : GuildUpgrade
{
    [SerializeField] public MoodChange MoodChange;
    [SerializeField] public MoodChange MoodChangeToRemove;

    public override void HandleOutCome(HubManager hubManager)
    {
        Researched = true;
        // Removal below matches by ID and takes only the first match. It runs after this add, so
        // if MoodChangeToRemove shares MoodChange's ID and no older entry has that ID, the change
        // just added is removed again.
        hubManager.Database.PermanentMoodChanges.Add(MoodChange);

        if (MoodChangeToRemove != null)
        {
            // With no matching ID, FirstOrDefault yields null, and Remove finds nothing unless the
            // list holds a null entry.
            MoodChange localMoodChange = hubManager.Database.PermanentMoodChanges.FirstOrDefault(mood => mood.ID == MoodChangeToRemove.ID);
            hubManager.Database.PermanentMoodChanges.Remove(localMoodChange);
        }
        
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        LoadBaseGuildUpgradeData(saveDataType);
        GuildUpgrade localGuildUpgrade = globalDatabase.GetGuildUpgrade(ID);

        if (localGuildUpgrade != null)
        {
            // The database entry must also be a mood improvement; otherwise this cast is null and
            // the mood change reads below throw.
            GuildUpgradeMoodImprovement localGuildUpgradeMoodImprovement = localGuildUpgrade as GuildUpgradeMoodImprovement;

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

            MoodChange = localGuildUpgradeMoodImprovement.MoodChange;
            MoodChangeToRemove = localGuildUpgradeMoodImprovement.MoodChangeToRemove;
        }
    }

    public override SaveDataType SaveData()
    {
        SaveDataGuildUpgradeMoodImprovement localSaveDataGuildUpgradeMoodImprovement= new SaveDataGuildUpgradeMoodImprovement();
        
        return SaveGuildUpgradeBaseData(localSaveDataGuildUpgradeMoodImprovement);
    }

    [Serializable]
    public class SaveDataGuildUpgradeMoodImprovement : SaveDataGuildUpgrade
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            GuildUpgradeMoodImprovement localGuildUpgradeMoodImprovement = ScriptableObject.CreateInstance("GuildUpgradeMoodImprovement") as GuildUpgradeMoodImprovement;
            localGuildUpgradeMoodImprovement.LoadData(this, globalDatabase);
            return localGuildUpgradeMoodImprovement;
        }
    }
}
