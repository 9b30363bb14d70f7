using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New SkillTagPassive", menuName = "SkillSystem/SkillTagPassive")]
public class SkillTagPassive : PassiveSkill
{
    /// <summary>
    /// Unity stores enum fields by numeric value, so append new tags at the end. Reordering would
    /// change the tag of existing assets.
    /// </summary>
    public enum SkillTags
    {
        ARCANE_LEVEL1,
        ARCANE_LEVEL2,
        ARCANE_LEVEL3,
        DIVINE_LEVEL1,
        DIVINE_LEVEL2,
        DIVINE_LEVEL3,
        BATTLE_TACTICS,
        SCOUNDREL
    }

    /// <summary>
    /// With this character, all battlecharacters know this skilltag
    /// </summary>
    public SkillTags AssociatedSkillTag;

    /// <summary>
    /// Get the description of this passive skill
    /// </summary>
    /// <param name="baseCharacter">The character to get specified description regarding this character</param>
    /// <returns></returns>
    public override string getPassiveDescription(BaseCharacter baseCharacter, TextManager textManager)
    {
        return GetBaseDescription(textManager);
    }

    /// <summary>
    /// Get the description of this passive skill
    /// </summary>
    /// <param name="battleCharacter">The character to get specified description regarding this character</param>
    /// <returns></returns>
    public override string getPassiveDescription(BattleCharacter battleCharacter, TextManager textManager)
    {
        return GetBaseDescription(textManager);
    }

    /// <summary>
    /// Returns Description.Text unchanged. The character and textManager arguments play no part.
    /// </summary>
    public string GetBaseDescription(TextManager textManager)
    {
        return Description.Text;
    }

    public override PassiveSkill.PassiveTypes GetPassiveType()
    {
        return PassiveTypes.SKILLTAG;
    }

    #region Save & Load
    [Serializable]
    public class SaveDataSkillTagPassive : PassiveSkill.SaveDataPassiveSkill
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            SkillTagPassive loadedPassive = ScriptableObject.CreateInstance("SkillTagPassive") as SkillTagPassive;
            loadedPassive.LoadData(this, globalDatabase);
            return loadedPassive;
        }
    }
    public override SaveDataType SaveData()
    {
        SaveDataSkillTagPassive saveDataSkillTagPassive = new SaveDataSkillTagPassive();

        // Data always required to save
        return SavePassiveSkillData(saveDataSkillTagPassive);
    }
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        // Only shared passive data is saved. AssociatedSkillTag comes from the database skill with
        // the same ID and stays ARCANE_LEVEL1 (the enum default) if that skill is missing.
        SaveDataSkillTagPassive saveDataSkillTagPassive = saveDataType as SaveDataSkillTagPassive;

        // Load Save Data of all passives
        LoadSavePassiveSkillData(saveDataSkillTagPassive, globalDatabase);

        // Get the related base skill
        BaseSkill baseSkill = globalDatabase.GetSkill(saveDataSkillTagPassive.ID);

        // If the base skill exists
        if (baseSkill != null)
        {
            SkillTagPassive simpleStatbuffBaseSkill = baseSkill as SkillTagPassive;

            // Load the data of the base skill
            AssociatedSkillTag = simpleStatbuffBaseSkill.AssociatedSkillTag;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
    }
    #endregion

    #region Battle Stuff
    /// <summary>
    /// Skill tags add no status effects.
    /// </summary>
    public override List<StatusEffect> GetContainingStatusEffects(BattleCharacter battleCharacter, BaseCharacter baseCharacter)
    {
        return new List<StatusEffect>();
    }
    #endregion

    public override void InstantiateItemPool(Transform transform)
    {
    }
}
