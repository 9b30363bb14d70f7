/*
 * A status effect that stores one metamagic enhancement type and does nothing itself when applied
 * or removed. It reports END_OF_TURN as its reduction type and is not negative. Its tooltip wraps
 * the localized description in the duration template when duration text exists. Saving writes
 * EnhancementType into a dedicated save class before the common status data. GetLoadedData
 * reverses this by creating a fresh instance and calling LoadData, and references are resolved
 * separately through LoadReferences.
 */
using System.Collections.Generic;
using UnityEngine;
using static StatusEffect;
using static UtilityClass;

[CreateAssetMenu(fileName = "New EnhanceNextSkillEffect", menuName = "Effects/EnhanceNextSkillEffect")]
public class EnhanceNextSkillEffect : StatusEffect
{
    public enum EnhancementTypes
    {
        QUICKEN_METAMAGIC,
        EMPOWER_METAMAGIC,
        EXTEND_DURATION_METAMAGIC,
        EXTEND_RANGE_METAMAGIC,
    }

    /// <summary>
    /// The only state beyond the base status data, and the value carried through save and load.
    /// </summary>
    public EnhancementTypes EnhancementType;

    public override void OnRemove(BattleCharacter battleCharacter)
    {
        //Do Nothing
    }

    public override void ApplyEffect(BattleCharacter battleCharacter)
    {

    }

    public override void ApplyEffect(Character character)
    {
        
    }

    public override EffectReductionTypes GetEffectReductionType()
    {
        return EffectReductionTypes.END_OF_TURN;
    }

    public override string GetSimpleTooltipDescription(TextManager textManager)
    {
        string durationtext = GetDurationText(textManager);

        // Without duration text, the bare localized description is returned.
        if (!string.IsNullOrEmpty(durationtext))
        {
            return GetLocalizedStringTextWithVariables(textManager.StatusEffectWithDuration,
            new List<VariableReplacer>() { new VariableReplacer("#DURATIONTEXT", durationtext), new VariableReplacer("EFFECT", GetLocalizedStringTextWithVariables(DescriptionKey, Description)) });
        }

        return GetLocalizedStringTextWithVariables(DescriptionKey, Description);
    }

    public override string getStatusDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        return GetSimpleTooltipDescription(textManager);
    }

    public override StatusEffectTypes GetStatusEffectType()
    {
        return StatusEffectTypes.ENHANCE_NEXT_SKILL;
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        // Expects a SaveDataEnhanceNextSkillEffect; the as cast yields null for any other save
        // type.
        SaveDataEnhanceNextSkillEffect saveDataStun = saveDataType as SaveDataEnhanceNextSkillEffect;
        this.EnhancementType = saveDataStun.EnhancementType;

        LoadSaveStatusEffectData(saveDataStun, globalDatabase);
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        // Resolves only the common status references; EnhancementType is restored in LoadData
        // instead.
        SaveDataEnhanceNextSkillEffect saveDataStun = saveDataType as SaveDataEnhanceNextSkillEffect;
        LoadSaveStatusEffectReferences(saveDataStun, globalDatabase);
    }

    public override SaveDataType SaveData()
    {
        SaveDataEnhanceNextSkillEffect saveDataStun = new SaveDataEnhanceNextSkillEffect();

        
        saveDataStun.EnhancementType = this.EnhancementType;

        return SaveStatusEffectData(saveDataStun);
    }

    public override bool IsNegative()
    {
        return false;
    }

    public class SaveDataEnhanceNextSkillEffect : SaveDataStatusEffect
    {
        public EnhancementTypes EnhancementType;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Uses CreateInstance because ScriptableObjects are not created with new.
            EnhanceNextSkillEffect stun = ScriptableObject.CreateInstance("EnhanceNextSkillEffect") as EnhanceNextSkillEffect;
            stun.LoadData(this, globalDatabase);
            return stun;
        }
    }
}
