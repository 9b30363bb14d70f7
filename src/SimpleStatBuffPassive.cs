/*
 * A passive skill asset that lists flat or percentage bonuses to battle stats. Here its only
 * behavior is description text: it uses the localized description when one exists, and otherwise
 * builds one line per bonus from text entries. It contributes no status effects. Loading copies
 * the StatBonus list from the database's template skill with the same ID, and LoadReferences does
 * nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New SimpleStatBuffPassive", menuName = "SkillSystem/SimpleStatBuffPassive")]
public class SimpleStatbuffPassive : PassiveSkill
{
    [Serializable]
    public struct StatBonusStruct
    {
        /// <summary>
        /// When nonzero, this takes precedence over PercentileBonus in the description.
        /// </summary>
        public int FlatBonus;
        /// <summary>
        /// Shown only when FlatBonus is zero.
        /// </summary>
        public int PercentileBonus;
        public UtilityClass.BattleStats AffectedStat;
    }
    public List<StatBonusStruct> StatBonus;

    /// <summary>
    /// Both overloads ignore the character and return the same text.
    /// </summary>
    public override string getPassiveDescription(BaseCharacter baseCharacter, TextManager textManager)
    {
        return GetBaseDescription(textManager);
    }
    public override string getPassiveDescription(BattleCharacter battleCharacter, TextManager textManager)
    {
        return GetBaseDescription(textManager);
    }

    /// <summary>
    /// Returns the localized text when it is non-empty. Otherwise it joins one generated sentence
    /// per StatBonus entry, so an empty list gives an empty string.
    /// </summary>
    public string GetBaseDescription(TextManager textManager)
    {
        // First try to get the localized description
        string localizedDescripton =
                    UtilityClass.GetLocalizedStringTextWithVariables(DescriptionLocalizedKey, Description);

        // If it exists, return it
        if (!string.IsNullOrEmpty(localizedDescripton))
        {
            return localizedDescripton;
        }
        else // Otherwise calcualte description.
        {
            string description = "";

            foreach (StatBonusStruct statStruct in StatBonus)
            {
                // Is this not the first description
                if (description != "")
                {
                    // Separates entries, so two bonuses produce "first\nsecond" with no trailing
                    // newline.
                    description += "\n";
                }

                // Get the bonus
                string bonus = "";
                // Worked cases: FlatBonus -4 on a percentile stat gives "4%", and on any other
                // stat it gives "4". FlatBonus 0 with PercentileBonus 15 gives "15%". When both
                // are zero, the value stays empty.
                if (Mathf.Abs(statStruct.FlatBonus) > 0)
                {
                    bool isPercentage = UtilityClass.IsPercentile(statStruct.AffectedStat);
                    bonus = Mathf.Abs(statStruct.FlatBonus).ToString();

                    if (isPercentage)
                    {
                        bonus += "%";
                    }
                }
                else if (Mathf.Abs(statStruct.PercentileBonus) > 0)
                {
                    bonus = ((Mathf.Abs(statStruct.PercentileBonus)).ToString()) + "%";
                }

                // Create the variable replacers
                VariableReplacer statNameReplacer = new VariableReplacer("#BATTLE_STAT", textManager.GetBattleStatDescription(statStruct.AffectedStat));
                // The value is always an absolute number; the sign is shown only through which
                // text key is chosen below.
                VariableReplacer statValueReplacer = new VariableReplacer("#BATTLESTAT_VALUE", bonus.ToString());

                // Get the description
                if (statStruct.FlatBonus < 0 || statStruct.PercentileBonus < 0)
                {
                    // A negative value in either field selects the decrease text. For example,
                    // FlatBonus 5 with PercentileBonus -10 shows "5" with the decrease wording.
                    description += textManager.GetTextByID("SIMPLE_STATBUFF_PASSIVE_DECREASE", 
                                                        new List<VariableReplacer> { statNameReplacer, statValueReplacer });
                }
                else
                {
                    description += textManager.GetTextByID("SIMPLE_STATBUFF_PASSIVE",
                                                        new List<VariableReplacer> { statNameReplacer, statValueReplacer });
                }
            }

            return description;
        }
    }
    public override PassiveSkill.PassiveTypes GetPassiveType()
    {
        return PassiveSkill.PassiveTypes.SIMPLE_STATTBUFF;
    }

    #region Save & Load
    [Serializable]
    public class SaveDataSimpleStatbuffPassive : PassiveSkill.SaveDataPassiveSkill
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Creates a new instance by type name and fills it through LoadData.
            SimpleStatbuffPassive loadedPassive = ScriptableObject.CreateInstance("SimpleStatbuffPassive") as SimpleStatbuffPassive;
            loadedPassive.LoadData(this, globalDatabase);
            return loadedPassive;
        }
    }
    public override SaveDataType SaveData()
    {
        // No fields of its own are saved; StatBonus is restored from the template skill instead.
        SaveDataSimpleStatbuffPassive saveDataSimpleStatbuffPassive = new SaveDataSimpleStatbuffPassive();

        // Data always required to save
        return SavePassiveSkillData(saveDataSimpleStatbuffPassive);
    }
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataSimpleStatbuffPassive saveDataSimpleStatbuffPassive = saveDataType as SaveDataSimpleStatbuffPassive;

        // Load Save Data of all passives
        LoadSavePassiveSkillData(saveDataSimpleStatbuffPassive, globalDatabase);

        // Get the related base skill
        BaseSkill baseSkill = globalDatabase.GetSkill(saveDataSimpleStatbuffPassive.ID);

        // If the base skill exists
        if (baseSkill != null)
        {
            // StatBonus is taken from the database asset, so changes to the asset apply to loaded
            // skills.
            SimpleStatbuffPassive simpleStatbuffBaseSkill = baseSkill as SimpleStatbuffPassive;

            // Load the data of the base skill
            StatBonus = simpleStatbuffBaseSkill.StatBonus;
        }
    }
    /// <summary>
    /// Nothing needs resolving, because StatBonus is already copied in LoadData.
    /// </summary>
    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
    }
    #endregion

    #region Battle Stuff
    public override List<StatusEffect> GetContainingStatusEffects(BattleCharacter battleCharacter, BaseCharacter baseCharacter)
    {
        // The bonuses are not expressed as status effects here, so the list is always empty.
        return new List<StatusEffect>();
    }
    #endregion

    /// <summary>
    /// This passive has no item pool to create.
    /// </summary>
    public override void InstantiateItemPool(Transform transform)
    {
    }
}
