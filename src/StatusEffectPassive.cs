using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Wraps one StatusEffect, which must be assigned. OnValidate logs an error when it is missing, and
/// the description and effect methods dereference it.
/// </summary>
[CreateAssetMenu(fileName = "New StatusEffectPassive", menuName = "SkillSystem/StatusEffectPassive")]
public class StatusEffectPassive : PassiveSkill
{
    /// <summary>
    /// The connected status effect. Is applied to equipped party members
    /// </summary>
    public StatusEffect StatusEffect;

    /// <summary>
    /// Get the description of this passive skill
    /// </summary>
    /// <param name="baseCharacter">The character to get specified description regarding this character</param>
    /// <returns></returns>
    public override string getPassiveDescription(BaseCharacter baseCharacter, TextManager textManager)
    {
        // Localized text wins when non-empty. Otherwise the effect describes itself for the base
        // character.
        string localizedString = UtilityClass.GetLocalizedStringTextWithVariables(DescriptionLocalizedKey, Description);

        if (string.IsNullOrEmpty(localizedString))
        {
            return StatusEffect.getStatusDescription(baseCharacter, null, textManager);
        }
        else
        {
            return localizedString;
        }
    }

    /// <summary>
    /// Get the description of this passive skill
    /// </summary>
    /// <param name="battleCharacter">The character to get specified description regarding this character</param>
    /// <returns></returns>
    public override string getPassiveDescription(BattleCharacter battleCharacter, TextManager textManager)
    {
        // Unlike the base-character overload, no localized override is checked here.
        return StatusEffect.getStatusDescription(null, battleCharacter, textManager);
    }

    public override PassiveSkill.PassiveTypes GetPassiveType()
    {
        return PassiveTypes.STATUS_EFFECT;
    }

    #region Save & Load
    [Serializable]
    public class SaveDataStatusEffectPassive : PassiveSkill.SaveDataPassiveSkill
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            StatusEffectPassive loadedPassive = ScriptableObject.CreateInstance("StatusEffectPassive") as StatusEffectPassive;
            loadedPassive.LoadData(this, globalDatabase);
            return loadedPassive;
        }
    }
    public override SaveDataType SaveData()
    {
        SaveDataStatusEffectPassive saveDataStatusEffectPassive = new SaveDataStatusEffectPassive();

        // Data always required to save
        return SavePassiveSkillData(saveDataStatusEffectPassive);
    }
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        // StatusEffect is taken from the database skill with the same ID. The save holds only
        // shared passive data.
        SaveDataStatusEffectPassive saveDataStatusEffectPassive = saveDataType as SaveDataStatusEffectPassive;

        // Load Save Data of all passives
        LoadSavePassiveSkillData(saveDataStatusEffectPassive, globalDatabase);

        // Get the related base skill
        BaseSkill baseSkill = globalDatabase.GetSkill(saveDataStatusEffectPassive.ID);

        // If the base skill exists
        if (baseSkill != null)
        {
            StatusEffectPassive statusEffectBaseSkill = baseSkill as StatusEffectPassive;

            // Load the data of the base skill
            StatusEffect = statusEffectBaseSkill.StatusEffect;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
    }
    #endregion

    #region Battle Stuff
    public override List<StatusEffect> GetContainingStatusEffects(BattleCharacter battleCharacter, BaseCharacter baseCharacter)
    {
        // Create a new list containing genericly all contained status effects
        List<StatusEffect> statusEffects = new List<StatusEffect>();

        // If this is an aura effect, get all status effects from this aura and return this
        if (StatusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.AURA)
        {
            AuraEffect auraEffect = StatusEffect as AuraEffect;

            // Add these status effects
            statusEffects.AddRange(auraEffect.StatusEffects);
        }
        // Otherwise, we simply add our described status effect
        else
        {
            statusEffects.Add(StatusEffect);
        }

        return statusEffects;
    }
    #endregion
        /// <summary>
        /// Base validation runs first, then the missing-effect check.
        /// </summary>
        protected override void OnValidate()
    {
        base.OnValidate();

        if(StatusEffect == null)
        {
            Debug.LogError(name + ": has no StatusEffect");
        }
    }

    public override void InstantiateItemPool(Transform transform)
    {
    }

}
