/*
 * A status effect that carries another effect (EffectToApply) together with an ApplyCondition. Its
 * own apply, remove and tick hooks have empty bodies. It forwards its battle source to the carried
 * effect and builds its description from the carried effect's description. It saves and loads the
 * carried effect as a nested record inside its own.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "StatusEffectApplyStatusEffect", menuName = "Effects/StatusEffectApplyStatusEffect")]
public class StatusEffectApplyStatusEffect : StatusEffect
{
    public StatusEffect EffectToApply;
    public ApplyConditions ApplyCondition;

    public override void ApplyEffect(BattleCharacter battleCharacter)
    {
    }
    /// <summary>
    /// Passing the source on matters for effects that derive values from it, such as a
    /// damage-over-time effect recomputing its stack amount.
    /// </summary>
    public override void SetSource(BattleCharacter source)
    {
        base.SetSource(source);
        EffectToApply.SetSource(source);
    }
    public override string getStatusDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        string Description = textManager.GetStatusEffectApplyStatusEffectDescription(ApplyCondition, EffectToApply.getStatusDescription(baseCharacter, battleCharacter, textManager));
        return Description;
    }

    public override StatusEffectTypes GetStatusEffectType()
    {
        return StatusEffectTypes.APPLY_STATUSEFFECT;
    }

    public override SaveDataType SaveData()
    {
        SaveDataStatusEffectApplyStatusEffect saveDataStatusEffectApplyStatusEffect = new SaveDataStatusEffectApplyStatusEffect();
        // The carried effect writes a record of its own subtype. The cast to the base record type
        // keeps whichever subclass it produced.
        saveDataStatusEffectApplyStatusEffect.EffectToApply = EffectToApply.SaveData() as StatusEffect.SaveDataStatusEffect;

        return SaveStatusEffectData(saveDataStatusEffectApplyStatusEffect);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataStatusEffectApplyStatusEffect saveDataStatusEffectApplyStatusEffect = saveDataType as SaveDataStatusEffectApplyStatusEffect;
        LoadSaveStatusEffectData(saveDataStatusEffectApplyStatusEffect, globalDatabase);
        // GetLoadedData on the nested record creates a new instance of the carried effect's own
        // type, so EffectToApply is replaced rather than updated in place. LoadData must run
        // before LoadReferences, which reads EffectToApply.
        EffectToApply = saveDataStatusEffectApplyStatusEffect.EffectToApply.GetLoadedData(globalDatabase) as StatusEffect;
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataStatusEffectApplyStatusEffect saveDataStatusEffectApplyStatusEffect = saveDataType as SaveDataStatusEffectApplyStatusEffect;
        LoadSaveStatusEffectReferences(saveDataStatusEffectApplyStatusEffect, globalDatabase);
        EffectToApply.LoadSaveStatusEffectReferences(saveDataStatusEffectApplyStatusEffect.EffectToApply, globalDatabase);
    }
    public override void ApplyEffect(Character character)
    {
    }

    public override void OnRemove(BattleCharacter battleCharacter)
    {
    }

    public override string GetSimpleTooltipDescription(TextManager textManager)
    {
        // Unlike getStatusDescription, this uses the stored Source for both character arguments.
        // SetSource(BattleCharacter) must therefore be called first, since a null Source throws
        // here.
        return textManager.GetStatusEffectApplyStatusEffectDescription(ApplyCondition, EffectToApply.getStatusDescription(Source.GetBaseCharacter(), Source, textManager));
    }
    public override EffectReductionTypes GetEffectReductionType()
    {
        return EffectReductionTypes.END_OF_TURN;
    }

    public override bool IsNegative()
    {
        return false;
    }

    [System.Serializable]
    public class SaveDataStatusEffectApplyStatusEffect : StatusEffect.SaveDataStatusEffect
    {

        public StatusEffect.SaveDataStatusEffect EffectToApply;

      
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Creates a blank instance by type name and fills it through LoadData. Its references
            // are resolved later by LoadReferences.
            StatusEffectApplyStatusEffect statusEffectApplyStatusEffect = ScriptableObject.CreateInstance("StatusEffectApplyStatusEffect") as StatusEffectApplyStatusEffect;
            statusEffectApplyStatusEffect.LoadData(this, globalDatabase);
            return statusEffectApplyStatusEffect;
        }
    }

    public enum ApplyConditions { ON_DAMAGE_PHYSICAL};
    
}
