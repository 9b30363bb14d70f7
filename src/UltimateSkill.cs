using System;
using UnityEngine;

/// <summary>
/// Active skill that also costs morale. The cost is MoraleCost, lowered by 5 for FEARLESS users.
/// </summary>
[CreateAssetMenu(fileName = "New UltimateSkill", menuName = "SkillSystem/UltimateSkill")]
public class UltimateSkill : ActiveSkill
{
    [SerializeField] protected int MoraleCost;

    /// <summary>
    /// When using this skill, reduce Morale value of users
    /// </summary>
    /// <param name="battleCharacter"></param>
    public override void OnUse(BattleCharacter battleCharacter)
    {
        base.OnUse(battleCharacter);
        // Morale is deducted after the base use logic, using the same per-character cost that
        // CanBeUsed checks.
        battleCharacter.ReduceMoraleBase(GetBPCost(battleCharacter), false);
    }

    public override bool CanBeUsed(BattleCharacter battleCharacter)
    {
        // Usable when the cost does not exceed current morale. Cost 15 with 15 morale is allowed;
        // with 14 it is not.
        return base.CanBeUsed(battleCharacter) && !(GetBPCost(battleCharacter) > battleCharacter.GetCurrentMorale());
    }

    /// <summary>
    /// Get the associated cost for a specific BattleCharacter
    /// </summary>
    /// <param name="battleCharacter"></param>
    /// <returns></returns>
    public int GetBPCost(BattleCharacter battleCharacter)
    {
        // A null battle character falls back to the raw MoraleCost, without the FEARLESS
        // reduction.
        if(battleCharacter != null)
        {
            return GetBPCost(battleCharacter.GetBaseCharacter());
        }
        else
        {
            return MoraleCost;
        }
    }

    /// <summary>
    /// Get the associated cost for a specific BaseCharacter
    /// </summary>
    /// <param name="baseCharacter"></param>
    /// <returns></returns>
    public int GetBPCost(BaseCharacter baseCharacter)
    {
        int bpCost = MoraleCost;

        // Check wether the user is fearless and reduce BP cost by 5
        if(baseCharacter != null && baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.FEARLESS) != null)
        {
            // E.g. MoraleCost 20 becomes 15 for a FEARLESS character.
            bpCost -= 5;
        }

        return bpCost;
    }

    /// <summary>
    /// Load Skill-Data
    /// </summary>
    /// <param name="saveDataType">The loaded Save-Data-Object</param>
    /// <param name="globalDatabase">Reference to global Database. Used to load active skill data</param>
    /// <returns></returns>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        base.LoadData(saveDataType, globalDatabase);

        SaveDataUltimateSkill saveDataOverworldSpell = saveDataType as SaveDataUltimateSkill;

        // Get the related skill
        BaseSkill baseSkill = globalDatabase.GetSkill(saveDataOverworldSpell.ID);

        // If base skill exists and is of type UltimateSkill
        if (baseSkill != null && baseSkill.GetType() == typeof(UltimateSkill))
        {
            UltimateSkill ultimateSkill = baseSkill as UltimateSkill;

            // Load the data associated with the scriptable object
            MoraleCost = ultimateSkill.MoraleCost;
        }
    }
    /// <summary>
    /// Save the ultimate skill data
    /// </summary>
    /// <returns></returns>
    public override SaveDataType SaveData()
    {
        SaveDataUltimateSkill saveDataSkill = new SaveDataUltimateSkill();

        // Data always required to save
        return SaveActiveSkillData(saveDataSkill);
    }

    #region Save & Load
    /// <summary>
    /// Save data for ultimate skill
    /// </summary>
    [Serializable]
    public class SaveDataUltimateSkill : ActiveSkill.SaveDataActiveSkill
    {
        // Get Loaded Data in Form of a new ultimate skill instance
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            UltimateSkill loadedSkill = ScriptableObject.CreateInstance("UltimateSkill") as UltimateSkill;
            loadedSkill.LoadData(this, globalDatabase);
            return loadedSkill;
        }
    } 
    #endregion
}
