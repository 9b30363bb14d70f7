using UnityEngine;

/// <summary>
/// Status that holds a stack count. Apply and remove do nothing, and it is never shortened by turn
/// ticks.
/// </summary>
public class SpecialStatusEffectStackType : StatusEffect
{
    /// <summary>
    /// Nothing in this class writes the count, so it stays 0 unless set elsewhere.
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

    #region Saving
    /// <summary>
    /// Loading only creates an empty instance and passes this data to LoadData.
    /// </summary>
    public class SaveDataSpecialStatusEffectStackType : SaveDataType
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            SpecialStatusEffectStackType statusEffect = ScriptableObject.CreateInstance("SpecialStatusEffectStackType") as SpecialStatusEffectStackType;
            statusEffect.LoadData(this, globalDatabase);
            return statusEffect;
        }
    }
    #endregion
}
