/*
 * A status effect that runs a list of effects when it is triggered and an optional health
 * condition holds, then removes itself unless marked Permanent. OnTrigger is the entry point;
 * ApplyEffect calls it only for start-of-turn triggers. If the effect is removed without ever
 * having fired, a separate list of fallback effects runs instead. Descriptions combine the text of
 * each triggered effect under #TRIGGER_EFFECTS.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using MyBox;

[CreateAssetMenu(fileName = "New StatusEffectTrigger", menuName = "Effects/StatusEffectTrigger")]
public class StatusEffectTrigger : StatusEffect
{
    #region Fields

    public LocalizedString SimpleTooltipDescriptionKey;
    public GameText.GameTextStruct SimpleTooltipDescription;

    public ConditionTypes ConditionType;
    public TriggerTypes TriggerType;
    public List<BaseEffect> BaseEffects;
    public bool Permanent;

    /// <summary>
    /// A health fraction between 0 and 1: the single threshold, or the step size for the repeating
    /// condition.
    /// </summary>
    [ConditionalField(nameof(ConditionType), false, ConditionTypes.ON_HEALTH_THRESHOLD_REACHED, ConditionTypes.ON_HEALTH_THRESHOLD_REACHED_MULTIPLE)]
    public float FloatCondition;

    public List<BaseEffect> EffectsOnNotTriggered = new List<BaseEffect>();

    /// <summary>
    /// Runtime state of the repeating health condition and of whether the effect has fired; it
    /// lives only in memory.
    /// </summary>
    private float StartingValue;
    private bool StartingValueInitialized;
    private bool AlreadyTriggered;

    public enum ConditionTypes
    {
        NONE,
        ON_HEALTH_THRESHOLD_REACHED,
        ON_HEALTH_THRESHOLD_REACHED_MULTIPLE,
    }

    public enum TriggerTypes
    {
        ON_GETTING_DAMAGED,
        ON_START_OF_TURN,
        ON_GETTING_DAMAGED_AFTER,
    }

    #endregion

    public void OnTrigger(BattleCharacter battleCharacter)
    {
        if (ConditionFullfilled(battleCharacter)) {
            // Each effect is triggered by this status effect's source and aimed at the first tile
            // the carrier occupies, always counted as a hit.
            this.BaseEffects.ForEach(e => e.TriggerEffect(this.Source, new List<BattleMapTile>() { battleCharacter.BattleMapTiles[0] }, BattleCharacter.AttackResults.HIT, false));
            // Set before any removal, so OnRemove sees that the effect fired and skips the
            // fallback effects.
            AlreadyTriggered = true;
            if (!Permanent)
            {
                battleCharacter.RemoveStatusEffect(this, true, false);
            }
        }
    }

    private bool ConditionFullfilled(BattleCharacter battleCharacter)
    {
        switch(this.ConditionType)
        {
            // Passes when current HP divided by max HP is at or below FloatCondition; for example,
            // 30/100 = 0.3 passes with a threshold of 0.3.
            case ConditionTypes.ON_HEALTH_THRESHOLD_REACHED:
                if ((float)battleCharacter.GetCurrentHitPoints() / (float)battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) <= this.FloatCondition)
                {
                    return true;
                }
                break;
            case ConditionTypes.ON_HEALTH_THRESHOLD_REACHED_MULTIPLE:
                // The first check sets the threshold to 1 - step, and each pass lowers it by one
                // step. For example, a step of 0.25 fires at 0.75, then 0.5, then 0.25. One check
                // moves only one step, so a drop from 1.0 to 0.2 fires once and leaves the next
                // threshold at 0.5.
                if (!StartingValueInitialized)
                {
                    StartingValue = 1 - FloatCondition;
                    StartingValueInitialized = true;
                }
                if ((float)battleCharacter.GetCurrentHitPoints() / (float)battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) <= StartingValue)
                {
                    StartingValue -= FloatCondition;
                    return true;
                }
                break;
            // NONE passes unconditionally.
            default: return true;
        }
        return false;
    }

    public override void ApplyEffect(BattleCharacter battleCharacter)
    {
        // Only start-of-turn triggers fire from ApplyEffect; the damage-based trigger types do not
        // fire here.
        if (this.TriggerType == TriggerTypes.ON_START_OF_TURN)
        {
            OnTrigger(battleCharacter);
        }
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
        // The tooltip describes the effects against the global basic character, since no real
        // character is available.
        return UtilityClass.GetLocalizedStringTextWithVariables(SimpleTooltipDescriptionKey, SimpleTooltipDescription, GetVariableReplacers(textManager, GlobalVariableTable.GetInstance().BasicCharacter, null));
    }

    public override string getStatusDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, GetVariableReplacers(textManager, baseCharacter, battleCharacter));
    }

    private List<VariableReplacer> GetVariableReplacers(TextManager textManager, BaseCharacter baseCharacter, BattleCharacter battleCharacter)
    {
        List<VariableReplacer> variableReplacers = new List<VariableReplacer>();
        string effectDescription = "";
        foreach (BaseEffect baseEffect in this.BaseEffects)
        {
            if (effectDescription != "")
            {
                effectDescription += "\n";
            }
            // A battle character, when given, is used for each effect's text; otherwise the base
            // character is used, which may be null.
            if (battleCharacter != null)
            {
                effectDescription += baseEffect.GetEffectDescription(battleCharacter, false, textManager, null);
            } else
            {
                effectDescription += baseEffect.GetEffectDescription(baseCharacter, false, textManager, null);
            }
        }
        variableReplacers.Add(new VariableReplacer("#TRIGGER_EFFECTS", effectDescription));
        return variableReplacers;
    }

    public override StatusEffectTypes GetStatusEffectType()
    {
        return StatusEffectTypes.TRIGGER_EFFECT;
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        
    }

    public override SaveDataType SaveData()
    {
        return null;
    }

    /// <summary>
    /// The fallback effects use the same source, target tile and hit result as OnTrigger.
    /// </summary>
    public override void OnRemove(BattleCharacter battleCharacter)
    {
        if (!AlreadyTriggered)
        {
            this.EffectsOnNotTriggered.ForEach(e => e.TriggerEffect(this.Source, new List<BattleMapTile>() { battleCharacter.BattleMapTiles[0] }, BattleCharacter.AttackResults.HIT, false));
        }
    }

    /// <summary>
    /// Unity editor validation: logs an error when tooltip text is set without a localization key.
    /// </summary>
    private void OnValidate()
    {
        if (!string.IsNullOrEmpty(SimpleTooltipDescription.Text) && SimpleTooltipDescriptionKey.IsEmpty)
        {
            Debug.LogError(this.name + ": Missing Key", this);
        }
    }

    public override bool IsNegative()
    {
        return false;
    }
}
