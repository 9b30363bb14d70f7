/*
 * A status-effect asset describing one morale action, selected by MoraleActionType. GetMoraleLoss
 * computes its morale cost from a base value for the type, raises it by any battle map cost
 * multiplier, then lowers it by the character's FEARLESS passive. Stacking is allowed for two
 * types, and the level requirement is looked up for the type passed in rather than the asset's own
 * type. The remaining overrides give a text description through TextManager and otherwise do
 * nothing: no reduction type, not negative, and no save data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static UtilityClass;
using static GlobalVariableTable;
using static BattleCharacter;
using MyBox;

[CreateAssetMenu(fileName = "New MoraleAction", menuName = "Effects/MoraleAction")]
public class MoraleAction : StatusEffect
{
    public enum MoraleActionTypes
    {
        SURE_HIT,
        INSTANTENOUS,
        SUREDODGE,
        ADRENALINE,
        RUSH,
        UNWORTHY_SPECIAL,
    }

    public MoraleActionTypes MoraleActionType;

    public int StackAmount;

    /// <summary>
    /// Only SURE_HIT and INSTANTENOUS can stack; every other type returns false.
    /// </summary>
    public bool CanStack() {
        switch (MoraleActionType)
        {
            case MoraleActionTypes.SURE_HIT:
            case MoraleActionTypes.INSTANTENOUS:
                // Can Stack
                return true;
                
        }

        return false;
    }

    public int GetMoraleLoss(BattleCharacter battleCharacter)
    {
        int nReturn = 0;

        // Base cost: SUREDODGE 40, RUSH 20 (15 with the TEAMWORK_ELITES passive), and 10 for every
        // other type.
        switch (MoraleActionType)
        {
            case MoraleActionTypes.SUREDODGE:
                nReturn = 40; break;
            case MoraleActionTypes.INSTANTENOUS:
                nReturn = 10; break;
            case MoraleActionTypes.RUSH:
                if (battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_ELITES) != null) {
                    nReturn = 15;
                } else {
                    nReturn = 20;
                }
                break;
            case MoraleActionTypes.UNWORTHY_SPECIAL:
                nReturn = 10; break;
            default:
                nReturn = 10; break;
        }

        //Cost Multiplier
        BattleMapEffect battleMapEffect = battleCharacter.BattleManager.GetBattleMapEffect(BattleMapEffect.BattleMapEffectTypes.BP_COST_MULTIPLIER);
        if (battleMapEffect != null) {
            // IntValue is a percentage increase; RUSH at 20 with IntValue 50 gives RoundToInt(20 ×
            // 1.5) = 30.
            nReturn = Mathf.RoundToInt(nReturn * (1 + battleMapEffect.IntValue * 0.01f));
        }

        // Resolve
        SimplePassiveSkill simplePassiveSkill = battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.FEARLESS);
        if (simplePassiveSkill != null) {
            // Magnitude is a percentage reduction applied after the multiplier; continuing the
            // example, magnitude 20 takes RoundToInt(30 × 0.2) = 6 off, so the cost is 24.
            nReturn -=Mathf.RoundToInt(nReturn * simplePassiveSkill.Magnitude * 0.01f);
        }

        return nReturn;
    }

    /// <summary>
    /// Uses the argument, not this asset's MoraleActionType. UNWORTHY_SPECIAL has no case and
    /// returns 0.
    /// </summary>
    public int GetLevelRequirement(MoraleActionTypes moraleActionType)
    {
        int nReturn = 0;
        switch (moraleActionType)
        {
            case MoraleActionTypes.SURE_HIT:
                nReturn = 1;
                break;
            case MoraleActionTypes.INSTANTENOUS:
                nReturn = 2;
                break;
            case MoraleActionTypes.SUREDODGE:
                nReturn = 5;
                break;
            case MoraleActionTypes.ADRENALINE:
                nReturn = 15;
                break;
            case MoraleActionTypes.RUSH:
                nReturn = 10;
                break;
        }

        return nReturn;
    }

    /// <summary>
    /// Every type, listed or not, costs 0 actions.
    /// </summary>
    public int GetActionCost() {
        switch (MoraleActionType)
        {
            case MoraleActionTypes.SURE_HIT:
                return 0;
            case MoraleActionTypes.ADRENALINE:
                return 0;
            case MoraleActionTypes.INSTANTENOUS:
                return 0;
            case MoraleActionTypes.RUSH:
                return 0;
            case MoraleActionTypes.SUREDODGE:
                return 0;
        }

        return 0;
    }

    public override void OnRemove(BattleCharacter battleCharacter)
    {
        
    }

    public override EffectReductionTypes GetEffectReductionType()
    {
        return EffectReductionTypes.NONE;
    }

    public override string getStatusDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        return textManager.GetMoraleActionEffectText(this);
    }
    public override string GetSimpleTooltipDescription(TextManager textManager) { return textManager.GetMoraleActionEffectText(this); }

    public override void ApplyEffect(BattleCharacter battleCharacter)
    {
        
    }

    public override void ApplyEffect(Character character)
    {
        
    }

    public override StatusEffectTypes GetStatusEffectType()
    {
        return StatusEffectTypes.MORALE_SKILL;
    }

    public override SaveDataType SaveData()
    {
        return null;
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        
    }

    public override bool IsNegative()
    {
        return false;
    }
}
