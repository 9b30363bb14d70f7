/*
 * A status effect that carries only a stack count. It changes nothing when applied or removed,
 * reports no reduction type and is not negative. The count goes into the localized description as
 * #AMOUNT. For saving, SaveData copies the count out, GetLoadedData creates a fresh instance and
 * passes itself to LoadData, and LoadReferences resolves shared references as a separate step.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpecialStatusEffectStackType : StatusEffect
{
    /// <summary>
    /// Only LoadData writes the count, so it stays 0 unless loaded from a save or set elsewhere.
    /// </summary>
    private int StackAmount;

    public override void ApplyEffect(BattleCharacter battleCharacter)
    {

    }

    public override void OnRemove(BattleCharacter battleCharacter)
    {

    }

    public override void ApplyEffect(Character character)
    {

    }

    public int GetStackAmount()
    {
        return this.StackAmount;
    }

    public override EffectReductionTypes GetEffectReductionType()
    {
        return EffectReductionTypes.NONE;
    }

    public override StatusEffectTypes GetStatusEffectType()
    {
        return StatusEffectTypes.SPECIAL_STATUSEFFECT_STACK;
    }

    public override string getStatusDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        // #AMOUNT in the localized text is replaced by the current count, so a count of 3 shows as
        // 3.
        return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", StackAmount) });
    }

    public override string GetSimpleTooltipDescription(TextManager textManager)
    {
        // Tooltips reuse the full description with no characters passed, which works because the
        // text depends only on the count.
        return getStatusDescription(null, null, textManager);
    }

    public override bool IsNegative()
    {
        return false;
    }

    #region Saving
    public override SaveDataType SaveData()
    {
        SaveDataSpecialStatusEffectStackType saveData = new SaveDataSpecialStatusEffectStackType();
        saveData.StackAmount = StackAmount;
        return SaveStatusEffectData(saveData);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        // The cast gives null for any other save type, and the next line would then throw, so this
        // must only receive data produced by this class's SaveData.
        SaveDataSpecialStatusEffectStackType saveData = saveDataType as SaveDataSpecialStatusEffectStackType;
        StackAmount = saveData.StackAmount;
        LoadSaveStatusEffectData(saveData, globalDatabase);
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        LoadSaveStatusEffectReferences(saveDataType as SaveDataSpecialStatusEffectStackType, globalDatabase);
    }

    [System.Serializable]
    public class SaveDataSpecialStatusEffectStackType : StatusEffect.SaveDataStatusEffect
    {
        public int StackAmount;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Created by type name through ScriptableObject.CreateInstance, since
            // ScriptableObjects are not built with new.
            SpecialStatusEffectStackType statusEffect = ScriptableObject.CreateInstance("SpecialStatusEffectStackType") as SpecialStatusEffectStackType;
            statusEffect.LoadData(this, globalDatabase);
            return statusEffect;
        }
    }
    #endregion
}
