using MyBox;
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class IniFileParser : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// These are parallel lists: index i of keys, vals and comments describes one entry, so every
    /// add or removal must touch all three to keep their counts equal. Keys and values are stored
    /// as the exact substrings read from the file, without trimming.
    /// </summary>
    ArrayList keys = new ArrayList();
    ArrayList vals = new ArrayList();
    ArrayList comments = new ArrayList();
    #endregion

    /// <summary>
    /// Walks the entries in file order and assigns each recognised key to its table field; keys
    /// without a case are ignored. Matching is exact and case-sensitive, so "StartingGold = 50"
    /// stores the key "StartingGold " with a trailing space and matches nothing. A key that appears
    /// twice in the file holds only its last value, because Set overwrote the first.
    /// </summary>
    public void SetGlobalVariables(Database database)
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        // The same index i is used for keys and vals, which relies on the two lists staying
        // aligned.
        for (int i = 0; i < keys.Count; i++)
        {
            // Each entry has its own try, so a value that fails to parse leaves that table field
            // at its previous value while later entries still apply. For example,
            // "StartingGold=abc" throws a FormatException, StartingGold stays as it was, and the
            // loop continues.
            try
            {
                switch (keys[i].ToString())
                {
                    // These key strings must match the ones WriteCurrentConfiguration writes,
                    // letter for letter and including spellings such as
                    // RequiredLevelExperinceIncreaseExponent, or a saved file will not load back
                    // into the same field.
                    case "RequiredLevelBaseExperienceAmount":
                        // int.Parse rejects decimals: "1.5" for this key throws, the exception is
                        // caught below, and BaseLevelExperienceAmount keeps its previous value.
                        globalVariableTable.BaseLevelExperienceAmount = int.Parse(vals[i].ToString());
                        break;
                    case "RequiredLevelExperinceIncreaseExponent":
                        // float.Parse uses the current culture, so the decimal separator it
                        // expects follows that culture, matching what ToString writes in
                        // WriteCurrentConfiguration on the same machine.
                        globalVariableTable.LevelExponent = float.Parse(vals[i].ToString());
                        break;
                    case "StartingGold":
                        globalVariableTable.StartingGold = int.Parse(vals[i].ToString());
                        break;
                    // This key is read here but not written by WriteCurrentConfiguration, so it
                    // only takes effect if it is added to the file by hand. The same holds for
                    // TalentGrowth.
                    case "ResfreshRecruitsPeriod":
                        globalVariableTable.RefreshRecruitsPeriod = int.Parse(vals[i].ToString());
                        break;
                    case "DismissalSettlementCostPerRank":
                        globalVariableTable.SettlementCostPerRank = int.Parse(vals[i].ToString());
                        break;
                    case "HealthMultiplierUninjured":
                        globalVariableTable.HealthMultiplierUninjured = float.Parse(vals[i].ToString());
                        break;
                    case "HealthMultiplierLightlyInjury":
                        globalVariableTable.HealthMultiplierLightInjury = float.Parse(vals[i].ToString());
                        break;
                    case "HealthMultiplierMediumInjury":
                        globalVariableTable.HealthMultiplierMediumInjury = float.Parse(vals[i].ToString());
                        break;
                    case "HealthMultiplierHeavyInjury":
                        globalVariableTable.HealthMultiplierHeavyInjury = float.Parse(vals[i].ToString());
                        break;
                    case "BPEvenMultiplier":
                        // File keys do not always match field names. The BP keys fill the Morale
                        // fields, TotalScoutingPoints fills TotalCustomizationPoints, and
                        // StartOfRoundEncourageChanceBestFriends fills the Oathsworn field.
                        // Renaming either side means updating both this switch and
                        // WriteCurrentConfiguration.
                        globalVariableTable.MoraleNormalMultiplier = float.Parse(vals[i].ToString());
                        break;
                    case "BPDissatisfiedMultiplier":
                        globalVariableTable.MoraleDissatisfiedMultiplier = float.Parse(vals[i].ToString());
                        break;
                    case "BPDisgruntledMultiplier":
                        globalVariableTable.MoraleDisgruntledMultiplier = float.Parse(vals[i].ToString());
                        break;
                    case "BPEagerMultiplier":
                        globalVariableTable.MoraleEagerMultiplier = float.Parse(vals[i].ToString());
                        break;
                    case "BPEuphoricMultiplier":
                        globalVariableTable.MoraleEuphoricMultiplier = float.Parse(vals[i].ToString());
                        break;
                    case "TalentGrowth":
                        globalVariableTable.TalentGrowth = int.Parse(vals[i].ToString());
                        break;
                    case "DGrowth":
                        globalVariableTable.DGrowth = int.Parse(vals[i].ToString());
                        break;
                    case "CGrowth":
                        globalVariableTable.CGrowth = int.Parse(vals[i].ToString());
                        break;
                    case "BGrowth":
                        globalVariableTable.BGrowth = int.Parse(vals[i].ToString());
                        break;
                    case "AGrowth":
                        globalVariableTable.AGrowth = int.Parse(vals[i].ToString());
                        break;
                    case "SGrowth":
                        globalVariableTable.SGrowth = int.Parse(vals[i].ToString());
                        break;
                    case "SkillPointsAmountLevelup":
                        globalVariableTable.SkillpointsAmountLevelup = int.Parse(vals[i].ToString());
                        break;
                    case "SkillPointsEveryXLevel":
                        globalVariableTable.SkillPointsEveryXLevel = int.Parse(vals[i].ToString());
                        break;
                    case "BaseWagePerRank":
                        globalVariableTable.BaseWagePerRank = int.Parse(vals[i].ToString());
                        break;
                    case "SexualityChanceHeteroWeight":
                        globalVariableTable.HeteroChance = int.Parse(vals[i].ToString());
                        break;
                    case "SexualityChanceHomoWeight":
                        globalVariableTable.HomoChance = int.Parse(vals[i].ToString());
                        break;
                    case "SexualityChanceBiWeight":
                        globalVariableTable.BiChance = int.Parse(vals[i].ToString());
                        break;
                    case "RomanceChance":
                        globalVariableTable.RomanceChance = int.Parse(vals[i].ToString());
                        break;
                    case "ForcedHealingCost":
                        globalVariableTable.ForcedHealingCost = int.Parse(vals[i].ToString());
                        break;
                    case "DonateCost":
                        globalVariableTable.DonateCost = int.Parse(vals[i].ToString());
                        break;
                    case "ConfessionPerSkillCost":
                        globalVariableTable.ConfessionPerSkillCost = int.Parse(vals[i].ToString());
                        break;
                    case "DrinkingCost":
                        globalVariableTable.DrinkingCost = int.Parse(vals[i].ToString());
                        break;
                    case "SpreadNameCost":
                        globalVariableTable.SpreadNameCost = int.Parse(vals[i].ToString());
                        break;
                    case "TrainingCostMultiplier":
                        globalVariableTable.TrainingsCostMultiplier = int.Parse(vals[i].ToString());
                        break;
                    case "TrainingDuration":
                        globalVariableTable.TrainingDuration = int.Parse(vals[i].ToString());
                        break;
                    case "ClassTrainingDuration":
                        globalVariableTable.ClassRetrainDuration = int.Parse(vals[i].ToString());
                        break;
                    case "ReputationGainPerQuestDifficulty":
                        globalVariableTable.ReputationGainPerQuestDifficulty = int.Parse(vals[i].ToString());
                        break;
                    case "QuestBaseExperienceReward":
                        globalVariableTable.NormalQuestBaseExperienceReward = int.Parse(vals[i].ToString());
                        break;
                    case "QuestBaseExperienceRewardDifficultyModifier":
                        globalVariableTable.NormalQuestExperienceRewardDifficultyModifier = float.Parse(vals[i].ToString());
                        break;
                    case "QuestRewardDifficultyModifier":
                        globalVariableTable.NormalQuestTypeRewardValueDifficultyModifier = float.Parse(vals[i].ToString());
                        break;
                    case "SkillCheckDifficultyModifier":
                        globalVariableTable.SkillCheckDifficultyModifier = float.Parse(vals[i].ToString());
                        break;
                    case "BaseCampingPointPerAdventurer":
                        globalVariableTable.BaseCampingPoints = int.Parse(vals[i].ToString());
                        break;
                    case "BaseVigor":
                        globalVariableTable.BaseVigor = int.Parse(vals[i].ToString());
                        break;
                    case "BaseVigorRate":
                        globalVariableTable.BaseVigorRate = int.Parse(vals[i].ToString());
                        break;
                    case "ChestUncommonBaseLockDifficulty":
                        globalVariableTable.ChestUncommonDifficulty = int.Parse(vals[i].ToString());
                        break;
                    case "ChestRareBaseLockDifficulty":
                        globalVariableTable.ChestRareDifficulty = int.Parse(vals[i].ToString());
                        break;
                    case "ChestEpicBaseLockDifficulty":
                        globalVariableTable.ChestEpicDifficulty = int.Parse(vals[i].ToString());
                        break;
                    case "ChestLegendaryBaseLockDifficulty":
                        globalVariableTable.ChestLegendaryDifficulty = int.Parse(vals[i].ToString());
                        break;
                    case "ChestUncommonBaseValue":
                        globalVariableTable.UncommonChestValueModifier = int.Parse(vals[i].ToString());
                        break;
                    case "ChestRareBaseValue":
                        globalVariableTable.RareChestValueModifier = int.Parse(vals[i].ToString());
                        break;
                    case "ChestEpicBaseValue":
                        globalVariableTable.EpicChestValueModifier = int.Parse(vals[i].ToString());
                        break;
                    case "ChestLegendaryBaseValue":
                        globalVariableTable.LegendaryChestValueModifier = int.Parse(vals[i].ToString());
                        break;
                    case "BaseFleeDifficulty":
                        globalVariableTable.FleeDifficulty = int.Parse(vals[i].ToString());
                        break;
                    case "ChainAttackBaseChanceRival":
                        globalVariableTable.FriendshipAttackChanceRival = int.Parse(vals[i].ToString());
                        break;
                    case "ChainAttackBaseChanceAquaintance":
                        globalVariableTable.FriendshipAttackAquaintance = int.Parse(vals[i].ToString());
                        break;
                    case "ChainAttackBaseChanceFriends":
                        globalVariableTable.FriendshipAttackChanceFriend = int.Parse(vals[i].ToString());
                        break;
                    case "ChainAttackBaseChanceBestFriends":
                        globalVariableTable.FriendshipAttackChanceBestFriends = int.Parse(vals[i].ToString());
                        break;
                    case "ChainAttackBaseChanceLovers":
                        globalVariableTable.FriendshipAttackChanceLovers = int.Parse(vals[i].ToString());
                        break;
                    case "BaseBraveryDeathblowResist":
                        globalVariableTable.BaseBraveryDeathblowResist = int.Parse(vals[i].ToString());
                        break;
                    case "DeathBlowResistDebuffStack":
                        globalVariableTable.DeathBlowResistDebuffStack = int.Parse(vals[i].ToString());
                        break;
                    case "DeathBlowRestoreHealthAmount":
                        globalVariableTable.DeathBlowRestoreHealthAmount = float.Parse(vals[i].ToString());
                        break;
                    case "StartOfRoundEncourageChanceFriend":
                        globalVariableTable.StartOfRoundRandomEventChanceFriend = float.Parse(vals[i].ToString());
                        break;
                    case "StartOfRoundEncourageChanceBestFriends":
                        globalVariableTable.StartOfRoundRandomEventChanceOathsworn = float.Parse(vals[i].ToString());
                        break;
                    case "StartOfRoundEncourageChanceLovers":
                        globalVariableTable.StartOfRoundRandomEventChanceLover = float.Parse(vals[i].ToString());
                        break;
                    case "StartOfRoundDiscourageChanceRivals":
                        globalVariableTable.StartOfRoundRandomEventChanceRival = float.Parse(vals[i].ToString());
                        break;
                    case "StartOfRoundDiscourageChanceNemesis":
                        globalVariableTable.StartOfRoundRandomEventChanceNemesis = float.Parse(vals[i].ToString());
                        break;
                    case "TotalScoutingPoints":
                        globalVariableTable.TotalCustomizationPoints = int.Parse(vals[i].ToString());
                        break;
                    case "TavernMaleAdventurerWeight":
                        globalVariableTable.MaleAdventurerWeight = int.Parse(vals[i].ToString());
                        break;
                    case "TavernFemaleAdventurerWeight":
                        globalVariableTable.FemaleAdventurerWeight = int.Parse(vals[i].ToString());
                        break;
                    case "QuestmapEnemyStandardMapSpeed":
                        globalVariableTable.QuestmapEnemyStandardSpeed = float.Parse(vals[i].ToString());
                        break;
                    case "SmallQuestMapEventMinAmount":
                        // The minimum and exclusive maximum of each range come from separate keys
                        // and are assigned independently. A missing key leaves that one bound
                        // unchanged.
                        globalVariableTable.PointOfInterestAmountRangeShortQuest.MinValue = int.Parse(vals[i].ToString());
                        break;
                    case "SmallQuestMapEventMaxExclAmount":
                        globalVariableTable.PointOfInterestAmountRangeShortQuest.MaxExclValue = int.Parse(vals[i].ToString());
                        break;
                    case "MediumQuestMapEventMinAmount":
                        globalVariableTable.PointOfInterestAmountRangeMediumQuest.MinValue = int.Parse(vals[i].ToString());
                        break;
                    case "MediumQuestMapEventMaxExclAmount":
                        globalVariableTable.PointOfInterestAmountRangeMediumQuest.MaxExclValue = int.Parse(vals[i].ToString());
                        break;
                    case "BigQuestMapEventMinAmount":
                        globalVariableTable.PointOfInterestAmountRangeLongQuest.MinValue = int.Parse(vals[i].ToString());
                        break;
                    case "BigQuestMapEventMaxExclAmount":
                        globalVariableTable.PointOfInterestAmountRangeLongQuest.MaxExclValue = int.Parse(vals[i].ToString());
                        break;
                    case "CheckAchievementButton":
                        // Only the integer 1 turns the option on; "0", "2" or "-1" all turn it
                        // off. A non-number throws, and the option keeps its previous value.
                        globalVariableTable.SteamAchievementCheckOption = (1 == int.Parse(vals[i].ToString()));
                        break;
                }
            }
            catch(Exception)
            {
                //nothing
            }
        }
        // Assigned even when no key matched, so after a successful load the Database references
        // the shared table instance.
        database.GlobalVariableTable = globalVariableTable;
    }

    #region Public Functions
    /// <summary>
    /// Does the configuration file exist?
    /// </summary>
    public bool DoesExist(string file)
    {
        // The path is the persistent data folder plus "/" plus the name plus ".ini"; for "config"
        // this checks <persistentDataPath>/config.ini. SaveNewFile and LoadConfiguration build the
        // same path.
        if (!File.Exists(Application.persistentDataPath + "/" + file + ".ini"))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Sets or adds a key to the Data class
    /// </summary>
    /// <param name="key"></param>
    /// <param name="val"></param>
    public void Set(string key, string val)
    {
        // Linear search over the keys. An existing key keeps its position and only its value
        // changes. A new key is appended with an empty comment so that the three lists stay the
        // same length. Set("A","1") followed by Set("A","2") leaves one entry with value "2".
        for (int i = 0; i < keys.Count; i++)
        {
            if (keys[i].Equals(key))
            {
                vals[i] = val;
                return;
            }
        }
        //Not Found, Add it
        keys.Add(key);
        vals.Add(val);
        comments.Add("");
    }

    /// <summary>
    /// Builds the file text from the table, not from the stored entries, grouping lines under
    /// [General], [Hub], [Quest], [Battle] and [Other] headers. Lines are joined with "\n", and the
    /// result has no trailing newline. A value loads back only if its key also has a case in
    /// SetGlobalVariables.
    /// </summary>
    public string WriteCurrentConfiguration(GlobalVariableTable globalVariableTable)
    {
        // Header and blank lines contain no "=", so they are skipped on load. Moving a key to
        // another section therefore changes nothing when the file is read.
        string configuration = "[General]";
        configuration+= "\nRequiredLevelBaseExperienceAmount=" + globalVariableTable.BaseLevelExperienceAmount.ToString();
        configuration+= "\nRequiredLevelExperinceIncreaseExponent=" + globalVariableTable.LevelExponent.ToString();
        configuration+= "\nHealthMultiplierUninjured=" + globalVariableTable.HealthMultiplierUninjured.ToString();
        configuration+= "\nHealthMultiplierLightlyInjury=" + globalVariableTable.HealthMultiplierLightInjury.ToString();
        configuration+= "\nHealthMultiplierMediumInjury=" + globalVariableTable.HealthMultiplierMediumInjury.ToString();
        configuration+= "\nHealthMultiplierHeavyInjury=" + globalVariableTable.HealthMultiplierHeavyInjury.ToString();
        configuration+= "\nBPEvenMultiplier=" + globalVariableTable.MoraleNormalMultiplier.ToString();
        configuration+= "\nBPDissatisfiedMultiplier=" + globalVariableTable.MoraleDissatisfiedMultiplier.ToString();
        configuration+= "\nBPDisgruntledMultiplier=" + globalVariableTable.MoraleDisgruntledMultiplier.ToString();
        configuration+= "\nBPEagerMultiplier=" + globalVariableTable.MoraleEagerMultiplier.ToString();
        configuration+= "\nBPEuphoricMultiplier=" + globalVariableTable.MoraleEuphoricMultiplier.ToString();
        configuration+= "\nDGrowth=" + globalVariableTable.DGrowth.ToString();
        configuration+= "\nCGrowth=" + globalVariableTable.CGrowth.ToString();
        configuration+= "\nBGrowth=" + globalVariableTable.BGrowth.ToString();
        configuration+= "\nAGrowth=" + globalVariableTable.AGrowth.ToString();
        configuration+= "\nSGrowth=" + globalVariableTable.SGrowth.ToString();
        configuration+= "\nSkillPointsAmountLevelup=" + globalVariableTable.SkillpointsAmountLevelup.ToString();
        configuration+= "\nSkillPointsEveryXLevel=" + globalVariableTable.SkillPointsEveryXLevel.ToString();
        configuration+= "\nSexualityChanceHeteroWeight=" + globalVariableTable.HeteroChance.ToString();
        configuration+= "\nSexualityChanceHomoWeight=" + globalVariableTable.HomoChance.ToString();
        configuration+= "\nSexualityChanceBiWeight=" + globalVariableTable.BiChance.ToString();
        configuration+= "\nRomanceChance=" + globalVariableTable.RomanceChance.ToString();
        configuration+= "\nTotalScoutingPoints=" + globalVariableTable.TotalCustomizationPoints.ToString();
        configuration+= "\nTavernMaleAdventurerWeight=" + globalVariableTable.MaleAdventurerWeight.ToString();
        configuration+= "\nTavernFemaleAdventurerWeight=" + globalVariableTable.FemaleAdventurerWeight.ToString();
        configuration += "\n\n[Hub]";
        configuration+= "\nBaseWagePerRank=" + globalVariableTable.BaseWagePerRank.ToString();
        configuration+= "\nStartingGold=" + globalVariableTable.StartingGold.ToString();
        configuration+= "\nDrinkingCost=" + globalVariableTable.DrinkingCost.ToString();
        configuration+= "\nSpreadNameCost=" + globalVariableTable.SpreadNameCost.ToString();
        configuration+= "\nTrainingCostMultiplier=" + globalVariableTable.TrainingsCostMultiplier.ToString();
        configuration+= "\nTrainingDuration=" + globalVariableTable.TrainingDuration.ToString();
        configuration+= "\nClassTrainingDuration=" + globalVariableTable.ClassRetrainDuration.ToString();
        configuration+= "\nForcedHealingCost=" + globalVariableTable.ForcedHealingCost.ToString();
        configuration+= "\nDonateCost=" + globalVariableTable.DonateCost.ToString();
        configuration+= "\nConfessionPerSkillCost=" + globalVariableTable.ConfessionPerSkillCost.ToString();
        configuration+= "\nDismissalSettlementCostPerRank=" + globalVariableTable.SettlementCostPerRank.ToString();
        configuration += "\n\n[Quest]";
        configuration+= "\nReputationGainPerQuestDifficulty=" + globalVariableTable.ReputationGainPerQuestDifficulty.ToString();
        configuration+= "\nQuestBaseExperienceReward="+ globalVariableTable.NormalQuestBaseExperienceReward.ToString();
        configuration+= "\nQuestBaseExperienceRewardDifficultyModifier="+ globalVariableTable.NormalQuestExperienceRewardDifficultyModifier.ToString();
        configuration+= "\nQuestRewardDifficultyModifier="+ globalVariableTable.NormalQuestTypeRewardValueDifficultyModifier.ToString();
        configuration += "\nSkillCheckDifficultyModifier=" + globalVariableTable.SkillCheckDifficultyModifier.ToString();
        configuration+= "\nBaseCampingPointPerAdventurer="+ globalVariableTable.BaseCampingPoints.ToString();
        configuration+= "\nBaseVigor="+ globalVariableTable.BaseVigor.ToString();
        configuration+= "\nBaseVigorRate="+ globalVariableTable.BaseVigorRate.ToString();
        configuration+= "\nChestUncommonBaseLockDifficulty="+ globalVariableTable.ChestUncommonDifficulty.ToString();
        configuration+= "\nChestRareBaseLockDifficulty=" + globalVariableTable.ChestRareDifficulty.ToString();
        configuration+= "\nChestEpicBaseLockDifficulty="+ globalVariableTable.ChestEpicDifficulty.ToString();
        configuration+= "\nChestLegendaryBaseLockDifficulty="+ globalVariableTable.ChestLegendaryDifficulty.ToString();
        configuration+= "\nChestUncommonBaseValue="+ globalVariableTable.UncommonChestValueModifier.ToString();
        configuration+= "\nChestRareBaseValue="+ globalVariableTable.RareChestValueModifier.ToString();
        configuration+= "\nChestEpicBaseValue="+ globalVariableTable.EpicChestValueModifier.ToString();
        configuration+= "\nChestLegendaryBaseValue="+ globalVariableTable.LegendaryChestValueModifier.ToString();
        configuration+= "\nQuestmapEnemyStandardMapSpeed="+ globalVariableTable.QuestmapEnemyStandardSpeed.ToString();
        configuration+= "\nSmallQuestMapEventMinAmount="+ globalVariableTable.PointOfInterestAmountRangeShortQuest.MinValue.ToString();
        configuration+= "\nSmallQuestMapEventMaxExclAmount="+ globalVariableTable.PointOfInterestAmountRangeShortQuest.MaxExclValue.ToString();
        configuration+= "\nMediumQuestMapEventMinAmount="+ globalVariableTable.PointOfInterestAmountRangeMediumQuest.MinValue.ToString();
        configuration+= "\nMediumQuestMapEventMaxExclAmount="+ globalVariableTable.PointOfInterestAmountRangeMediumQuest.MaxExclValue.ToString();
        configuration+= "\nBigQuestMapEventMinAmount="+ globalVariableTable.PointOfInterestAmountRangeLongQuest.MinValue.ToString();
        configuration+= "\nBigQuestMapEventMaxExclAmount="+ globalVariableTable.PointOfInterestAmountRangeLongQuest.MaxExclValue.ToString();
        configuration += "\n\n[Battle]";
        configuration+= "\nBaseFleeDifficulty="+ globalVariableTable.FleeDifficulty.ToString();
        configuration+= "\nChainAttackBaseChanceRival="+ globalVariableTable.FriendshipAttackChanceRival.ToString();
        configuration+= "\nChainAttackBaseChanceAquaintance="+ globalVariableTable.FriendshipAttackAquaintance.ToString();
        configuration+= "\nChainAttackBaseChanceFriends="+ globalVariableTable.FriendshipAttackChanceFriend.ToString();
        configuration+= "\nChainAttackBaseChanceBestFriends="+ globalVariableTable.FriendshipAttackChanceBestFriends.ToString();
        configuration+= "\nChainAttackBaseChanceLovers="+ globalVariableTable.FriendshipAttackChanceLovers.ToString();
        configuration+= "\nBaseBraveryDeathblowResist="+ globalVariableTable.BaseBraveryDeathblowResist.ToString();
        configuration+= "\nDeathBlowResistDebuffStack="+ globalVariableTable.DeathBlowResistDebuffStack.ToString();
        configuration+= "\nDeathBlowRestoreHealthAmount="+ globalVariableTable.DeathBlowRestoreHealthAmount.ToString();
        configuration+= "\nStartOfRoundEncourageChanceFriend=" + globalVariableTable.StartOfRoundRandomEventChanceFriend.ToString();
        configuration+= "\nStartOfRoundEncourageChanceBestFriends="+ globalVariableTable.StartOfRoundRandomEventChanceOathsworn.ToString();
        configuration+= "\nStartOfRoundEncourageChanceLovers="+ globalVariableTable.StartOfRoundRandomEventChanceLover.ToString();
        configuration+= "\nStartOfRoundDiscourageChanceRivals=" + globalVariableTable.StartOfRoundRandomEventChanceRival.ToString();
        configuration+= "\nStartOfRoundDiscourageChanceNemesis=" + globalVariableTable.StartOfRoundRandomEventChanceNemesis.ToString();
        configuration += "\n\n[Other]";
        // Written as 1 or 0 because SetGlobalVariables turns this option on only for the integer
        // 1.
        if (globalVariableTable.SteamAchievementCheckOption)
        {
            configuration += "\nCheckAchievementButton=1";
        }
        else
        {
            configuration += "\nCheckAchievementButton=0";
        }

        return configuration;
    }

    /// <summary>
    /// Sets or adds a key and comment to the Data class
    /// </summary>
    /// <param name="key"></param>
    /// <param name="val"></param>
    /// <param name="comment"></param>
    public void Set(string key, string val, string comment)
    {
        // Same lookup as the two-argument Set, except that an existing entry also has its comment
        // replaced. LoadConfiguration uses this overload for lines that carry a "//" comment.
        for (int i = 0; i < keys.Count; i++)
        {
            if (keys[i].Equals(key))
            {
                vals[i] = val;
                comments[i] = comment;
                return;
            }
        }
        //Not Found, Add it
        keys.Add(key);
        vals.Add(val);
        comments.Add(comment);
    }
    /// <summary>
    /// Returns the Value associated to a key in the Data class
    /// </summary>
    /// <returns>Value</returns>
    /// <param name="key"></param>
    public string Get(string key)
    {
        // Returns the value of the first match. A missing key gives "", which cannot be told apart
        // from a key stored with an empty value.
        for (int i = 0; i < keys.Count; i++)
        {
            if (keys[i].Equals(key))
            {
                return vals[i].ToString();
            }
        }
        return "";
    }
    /// <summary>
    /// Returns the entire line containing the specific key in the Data class
    /// </summary>
    /// <returns>Key, value and comment</returns>
    /// <param name="key"></param>
    public string[] GetLine(string key)
    {
        // Holds the key, value and comment in that order. When the key is missing, the array is
        // returned with all three elements null.
        string[] result = new string[3];

        for (int i = 0; i < keys.Count; i++)
        {
            if (keys[i].Equals(key))
            {
                result[0] = keys[i].ToString();
                result[1] = vals[i].ToString();
                result[2] = comments[i].ToString();
                return result;
            }
        }
        return result;
    }
    /// <summary>
    /// Removes a key and value at a specified position
    /// </summary>
    /// <param name="key"></param>
    public void Remove(string key)
    {
        for (int i = 0; i < keys.Count; i++)
        {
            if (keys[i].Equals(key))
            {
                // The same index is removed from all three lists so that entries stay aligned.
                // Only the first match is removed, but Set never creates a duplicate key.
                keys.RemoveAt(i);
                vals.RemoveAt(i);
                comments.RemoveAt(i);
                return;
            }
        }
        // A missing key is only logged as a warning; no exception is thrown.
        Debug.LogWarning("Key not found");
    }
    /// <summary>
    /// Saves a configuration file with the name specified
    /// </summary>
    /// <param name="file"></param>
    public void SaveNewFile(string file)
    {
        // A StreamWriter built from just a path creates the file or overwrites an existing one.
        // Any hand-edited values or comments in that file are replaced by the table's current
        // values.
        using (StreamWriter sw = new StreamWriter(Application.persistentDataPath + "/" + file + ".ini"))
        {
            sw.Write(WriteCurrentConfiguration(GlobalVariableTable.GetInstance()));
            sw.Close();
        }

        // Reached only after the writer is disposed without an exception, so the message means the
        // file was written.
        Debug.Log(file + ".ini Saved");
    }

    public void CheckFile(string file)
    {
        // Creates a default file only when none exists; an existing file is neither read nor
        // changed.
        if(!DoesExist(file))
        {
            SaveNewFile(file);
        }
    }
    /// <summary>
    /// Loads the configuration file
    /// </summary>
    /// <param name="file">Filename without extension</param>
    public void LoadConfiguration(string file, Database database)
    {
        // New lists drop every entry from an earlier load, so keys from a previous file cannot
        // carry over into this one.
        keys = new ArrayList();
        vals = new ArrayList();
        comments = new ArrayList();

        // On first run, the default file is written from the table's current values and the method
        // returns without calling SetGlobalVariables. The table keeps its values, and the Database
        // reference is not assigned by this call.
        if (!DoesExist(file))
        {
            //Auto Save a NEW file
            SaveNewFile(file);
            return;
        }

        string line = "";
        // Built the same way as in DoesExist, so the existence check and the read refer to the
        // same file.
        string path = Application.persistentDataPath + "/" + file + ".ini";
        int splitPoint = 0;
        int commentsSplitPoint = 0;
        try
        {
            // The using block disposes the reader even if ReadLine throws, before control reaches
            // the IOException handler.
            using (StreamReader sr = new StreamReader(path))
            {                
                // ReadLine strips line endings and returns null at the end of the file, which ends
                // the loop.
                while ((line = sr.ReadLine()) != null)
                {
                    // Lines where '=' is missing, is the first character or comes after "//" are
                    // skipped, which covers section headers, blank lines and comment lines.
                    splitPoint = line.IndexOf("=");
                    commentsSplitPoint = line.IndexOf("//");

                    if (splitPoint > 0 && (commentsSplitPoint == -1 || commentsSplitPoint > splitPoint))
                    {
                        if (commentsSplitPoint != -1)
                        {
                            // Trace for "StartingGold=100//gold": splitPoint is 12 and
                            // commentsSplitPoint is 16. The key is Substring(0, 12) =
                            // "StartingGold", the value is Substring(13, 3) = "100", and the
                            // comment is Substring(17) = "/gold".
                            Set(line.Substring(0, splitPoint), line.Substring(splitPoint + 1, (commentsSplitPoint - (splitPoint + 1))), line.Substring(commentsSplitPoint + 1));
                        }

                        else
                        {
                            // With no comment, everything after the first "=" is the value, so
                            // "a=b=c" stores the key "a" with the value "b=c".
                            Set(line.Substring(0, splitPoint), line.Substring(splitPoint + 1));
                        }
                    }
                }
                sr.Close();
                Debug.Log(file + " Loaded");
            }
            // Runs only after the whole file has been read. An IOException while reading jumps to
            // the catch and skips this call, leaving the table untouched even though the lists may
            // hold a partial read.
            SetGlobalVariables(database);
        }
        catch (IOException e)
        {
            // Only IOException is handled here; other exceptions thrown while opening or reading
            // the file propagate to the caller.
            Debug.Log("Error opening " + file + ".ini");
            Debug.LogWarning(e);
        }
    }
    /// <summary>
    /// returns the amount of keys in the Data class
    /// </summary>
    public int Count()
    {
        // Counts the entries from the last load plus any added with Set, not the number of table
        // fields.
        return keys.Count;
    }
    #endregion
}
