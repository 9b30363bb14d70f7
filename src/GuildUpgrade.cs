/*
 * Research upgrade asset for the guild. HandleOutCome marks it researched and applies one effect,
 * chosen by UpgradeType, to the hub database or marketplace. DoesGuildHaveNecessaryUpgrades checks
 * that every listed prerequisite is already owned. Save data keeps only the ID, the research
 * length and the researched and paid flags. Loading builds a fresh instance from those and copies
 * the design-time fields from the database asset with the same ID.
 */
using MyBox;
using UnityEngine;
using UnityEngine.Localization;
[CreateAssetMenu(fileName = "New GuildUpgrade", menuName = "Others/GuildUpgrade")]
public class GuildUpgrade : BaseScriptableObject, ISavable, IInfoObject
{
    public enum UpgradeTypes
    {
        PARTY_LEADER_RESEARCH,
        UPGRADE_MERCHANT_BUDGETANDTIER,
        EXPAND_MERCHANT_MERCHANDISE,
        INFIRMARY_UPGRADE,
        TRAININGSGROUND_UNLOCK,
        DONATION_UNLOCK,
        MOOD_IMPROVEMENT,
        CONFESSION_BOOTH_UNLOCK,
        CELEBRATION_ROOM_UNLOCK,
        TRAININGSGROUND_UPGRADE,
        ALCHEMY_UPGRADE,
        BLACKSMITH_UPGRADE,
        ASSIGNMENT_UPGRADE,
        INSTRUCTOR_UPGRADE,
        MONSTER_KNOWLEDGE_UPGRADE,
        TEAMBUILDING_EXCERCISE_UNLOCKED,
        PARTY_SYSTEM,
        EXTRA_SUPPLIES,
        DINER_ROOM_UNLOCK,
        SPREADING_NAMEADVENTURER_UNLOCK,
        TEAMWOR_TRAINING_UNLOCK,
        PARTY_SIZE,
        ENHANCE_EQUIPMENT_UPGRADE,
        INVENTORY_UPGRADE,
        ADVENTURER_LIMIT,
        TEAMWORK_TRAINING_EXPAND,
        SPYGLASS,
    }

    [System.Serializable]
    public class SaveDataGuildUpgrade : SaveDataType
    {
        public string ID;
        public int ResearchLength;
        public bool Researched;
        public bool AlreadyPaid;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            GuildUpgrade guildUpgrade = CreateInstance("GuildUpgrade") as GuildUpgrade;
            guildUpgrade.LoadData(this, globalDatabase);
            return guildUpgrade;
        }
    }

    /// <summary>
    /// DoesGuildHaveNecessaryUpgrades requires the guild to own each of these, and an empty array
    /// passes.
    /// </summary>
    public GuildUpgrade[] UpgradeRequirements;

    /// <summary>
    /// ResearchLength is saved and restored, so a loaded value overrides the asset's. GoldCost is
    /// not saved and comes from the database asset on load.
    /// </summary>
    public int ResearchLength;
    public int GoldCost;

    /// <summary>
    /// Runtime flags kept out of the Inspector; both persist through save data.
    /// </summary>
    [HideInInspector] public bool Researched;
    [HideInInspector] public bool AlreadyPaid;

    public Sprite Icon;
    public LocalizedString UpgradeNameKey;
    public LocalizedString DescriptionKey;
    public LocalizedString OutcomeDescriptionKey;
    public GameText.GameTextStruct UpgradeName;
    public GameText.GameTextStruct Description;
    public GameText.GameTextStruct OutComeDescription;
    public NPC Proposer;
    public UpgradeTypes UpgradeType;
    /// <summary>
    /// Shown in the Inspector only for the listed types, which are the two cases in HandleOutCome
    /// that read LevelIncrease.
    /// </summary>
    [ConditionalField("UpgradeType", false, UpgradeTypes.TRAININGSGROUND_UPGRADE, UpgradeTypes.TEAMWORK_TRAINING_EXPAND)]
    public int LevelIncrease;
    [ConditionalField("UpgradeType", false, UpgradeTypes.INVENTORY_UPGRADE)]
    public Inventory Inventory;//if Invetnory
    [ConditionalField("UpgradeType", false, UpgradeTypes.ADVENTURER_LIMIT)]
    public Vector2Int NewAdventurerLimit;
    public virtual void HandleOutCome(HubManager hubManager)
    {
        Researched = true;
        // Nothing checks whether Researched was already true, so additive cases such as PARTY_SIZE
        // (+1), EXTRA_SUPPLIES (+5) or ADVENTURER_LIMIT apply again on every call. Types without a
        // case only get the flag.
        switch (UpgradeType)
        {
            case UpgradeTypes.PARTY_LEADER_RESEARCH:
                hubManager.Database.LeaderUpgrade = true;
                break;
            case UpgradeTypes.PARTY_SIZE:
                hubManager.Database.MaxPartySize++;
                break;
            case UpgradeTypes.SPYGLASS:
                hubManager.Database.ScoutUpgrade = true;
                break;
            case UpgradeTypes.EXPAND_MERCHANT_MERCHANDISE:
                hubManager.Marketplace.UpgradeMarketBudget();
                break;
            case UpgradeTypes.TEAMBUILDING_EXCERCISE_UNLOCKED:
                hubManager.Database.OnStoryPointReached(StoryManager.StoryPoints.TEAMBUILDING_EXCERCISE_UNLOCKED);
                break;
            case UpgradeTypes.INFIRMARY_UPGRADE:
                hubManager.Database.RestHealingFactor += GlobalVariableTable.GetInstance().HealingFactorUpgrade;
                break;
            case UpgradeTypes.DONATION_UNLOCK:
                hubManager.Database.DonationUpgrade = true;
                break;
            case UpgradeTypes.DINER_ROOM_UNLOCK:
                hubManager.Database.DinerRoomUpgrade = true;
                break;
            case UpgradeTypes.CONFESSION_BOOTH_UNLOCK:
                hubManager.Database.ConfessionBoothUpgrade = true;
                break;
            case UpgradeTypes.CELEBRATION_ROOM_UNLOCK:
                hubManager.Database.CelebrationUpgrade = true;
                break;
            case UpgradeTypes.TRAININGSGROUND_UNLOCK:
                hubManager.Database.TrainingsgroundUpgrade = true;
                // Unlocking sets the training cap to exactly 2, and TRAININGSGROUND_UPGRADE later
                // adds LevelIncrease to it (2 + 3 = 5). Running the unlock after an upgrade would
                // set the cap back to 2.
                hubManager.Database.MaxLevelTraining = 2;
                break;
            case UpgradeTypes.ALCHEMY_UPGRADE:
                hubManager.Database.AlchemistCurrentTier += 1;
                break;
            case UpgradeTypes.BLACKSMITH_UPGRADE:
                hubManager.Database.BlacksmithCurrentTier += 1;
                break;
            case UpgradeTypes.MONSTER_KNOWLEDGE_UPGRADE:
                hubManager.Database.EnemyTierInfoUnlocked += 1;
                break;
            case UpgradeTypes.TRAININGSGROUND_UPGRADE:
                hubManager.Database.MaxLevelTraining += LevelIncrease;
                break;
            case UpgradeTypes.PARTY_SYSTEM:
                hubManager.Database.PartyUnlocked = true;
                hubManager.Database.OnStoryPointReached(StoryManager.StoryPoints.PARTY_CREATION_UNLOCKED);
                break;
            case UpgradeTypes.EXTRA_SUPPLIES:
                hubManager.Database.UnlockedExtraSupplies += 5;
                break;
            case UpgradeTypes.SPREADING_NAMEADVENTURER_UNLOCK:
                hubManager.Database.SpreadingNameAdventurerUpgrade = true;
                break;
            case UpgradeTypes.TEAMWOR_TRAINING_UNLOCK:
                hubManager.Database.TeamworkTrainingUpgrade = true;
                // Sets the teamwork skill count to 2 outright, while TEAMWORK_TRAINING_EXPAND adds
                // LevelIncrease to the current value.
                hubManager.Database.UnlockedTeamworkSkills = 2;
                break;
            case UpgradeTypes.ENHANCE_EQUIPMENT_UPGRADE:
                hubManager.Database.EnhancementUnlocked = true;
                break;
            case UpgradeTypes.INVENTORY_UPGRADE:
                // Replaces the quest inventory reference with this asset's Inventory rather than
                // adding to it.
                hubManager.Database.QuestInventory = Inventory;
                break;
            case UpgradeTypes.ADVENTURER_LIMIT:
                hubManager.Database.AdventurerLimit += NewAdventurerLimit.x;

                hubManager.Database.PartyLimit += NewAdventurerLimit.y;
                break;
            case UpgradeTypes.TEAMWORK_TRAINING_EXPAND:
                hubManager.Database.UnlockedTeamworkSkills += LevelIncrease;
                break;
        }
    }

    public bool DoesGuildHaveNecessaryUpgrades(HubManager hubManager)
    {
        foreach (GuildUpgrade necessaryUpgrade in UpgradeRequirements)
        {
            // Returns false at the first missing prerequisite; with no requirements the loop is
            // skipped and the result is true.
            if (!hubManager.DoesGuildHaveUpgrade(necessaryUpgrade))
            {
                return false;
            }
        }

        return true;
    }

    public override BaseScriptableObject GetNewInstance()
    {
        // Instantiate clones this asset, so changing Researched or AlreadyPaid on the copy leaves
        // the asset untouched.
        return Instantiate(this);
    }

    public virtual SaveDataType SaveData()
    {
        SaveDataGuildUpgrade saveDataGuildUpgrade = new SaveDataGuildUpgrade();
        return SaveGuildUpgradeBaseData(saveDataGuildUpgrade);
    }

    /// <summary>
    /// Fills the four persisted base fields into a record supplied by the caller, which SaveData
    /// creates.
    /// </summary>
    public SaveDataType SaveGuildUpgradeBaseData(SaveDataGuildUpgrade saveDataGuildUpgrade)
    {
        saveDataGuildUpgrade.ID = ID;
        saveDataGuildUpgrade.ResearchLength = ResearchLength;
        saveDataGuildUpgrade.Researched = Researched;
        saveDataGuildUpgrade.AlreadyPaid = AlreadyPaid;
        return saveDataGuildUpgrade;
    }

    public void LoadBaseGuildUpgradeData(SaveDataType saveDataType)
    {
        // The as cast yields null for any other record type, and the next line would then throw a
        // NullReferenceException.
        SaveDataGuildUpgrade saveDataGuildUpgrade = saveDataType as SaveDataGuildUpgrade;
        ID = saveDataGuildUpgrade.ID;
        ResearchLength = saveDataGuildUpgrade.ResearchLength;
        Researched = saveDataGuildUpgrade.Researched;
        AlreadyPaid = saveDataGuildUpgrade.AlreadyPaid;
    }

    public virtual void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        LoadBaseGuildUpgradeData(saveDataType);
        // The ID restored above selects the design-time asset. If none matches, only the four
        // saved fields are set and every other field keeps the empty instance's defaults.
        GuildUpgrade guildUpgrade = globalDatabase.GetGuildUpgrade(ID);
        if (guildUpgrade != null)
        {
            UpgradeRequirements = guildUpgrade.UpgradeRequirements;
            GoldCost = guildUpgrade.GoldCost;
            UpgradeNameKey = guildUpgrade.UpgradeNameKey;
            DescriptionKey = guildUpgrade.DescriptionKey;
            OutcomeDescriptionKey = guildUpgrade.OutcomeDescriptionKey;
            UpgradeName = guildUpgrade.UpgradeName;
            Description = guildUpgrade.Description;
            OutComeDescription = guildUpgrade.OutComeDescription;
            Icon = guildUpgrade.Icon;
            Proposer = guildUpgrade.Proposer;
            UpgradeType = guildUpgrade.UpgradeType;
            LevelIncrease = guildUpgrade.LevelIncrease;
            Inventory = guildUpgrade.Inventory;
            NewAdventurerLimit = guildUpgrade.NewAdventurerLimit;
        }
    }

    public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {

    }
    private void OnValidate()
    {
        // Editor-side check that only warns; a missing Icon does not block use of the asset.
        if (Icon == null)
        {
            Debug.LogWarning(this.name + ": Has no Icon");
        }
    }

}
