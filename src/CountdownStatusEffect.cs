/*
 * Runs its BaseEffects once its Duration has fallen to zero or below, either on the holder's first
 * battle tile or on a quest-map character. Duration drops at the start of each turn, as set by
 * GetEffectReductionType. When a source is set, the countdown starts shorter for each of the
 * source's allies that has a configured passive. SaveData returns null and both load methods do
 * nothing, so this effect keeps no state across a save.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New CountdownStatusEffect", menuName = "Effects/CountdownStatusEffect")]
public class CountdownStatusEffect : StatusEffect
{
    // Passive that shortens the countdown by ReductionAmount for each ally of the source that has it. Only one passive type can be set.
    public SimplePassiveSkill.SimplePassiveTypes SimplePassiveTypesThatReduceCooldown;
    public int ReductionAmount;
    public List<BaseEffect> BaseEffects;
    /// <summary>
    /// The effects fire on every call while Duration is zero or below, with the holder as both
    /// caster and target on its first tile.
    /// </summary>
    public override void ApplyEffect(BattleCharacter battleCharacter)
    {
        if(Duration <= 0)
        {
            foreach (BaseEffect baseEffect in BaseEffects)
            {
                baseEffect.TriggerEffect(battleCharacter, new List<BattleMapTile> { battleCharacter.BattleMapTiles[0] }, BattleCharacter.AttackResults.HIT, false);
            }
        }
    }

    /// <summary>
    /// With Duration 4, ReductionAmount 1 and two allies holding the passive, the countdown starts
    /// at 2. Each call subtracts again, so setting the source twice shortens it twice.
    /// </summary>
    public override void SetSource(BattleCharacter source)
    {
        base.SetSource(source);
        if(source != null && SimplePassiveTypesThatReduceCooldown != SimplePassiveSkill.SimplePassiveTypes.NONE)
        {
            List<BattleCharacter> allies = source.BattleManager.GetAllies(source, false);
            foreach(BattleCharacter battleCharacter in allies)
            {
                if (battleCharacter.GetSimplePassiveSkill(SimplePassiveTypesThatReduceCooldown))
                {
                    Duration -= ReductionAmount;
                }
            }
        }
    }

    public override void ApplyEffect(Character character)
    {
        if (Duration <= 0)
        {
            foreach (BaseEffect baseEffect in BaseEffects)
            {
                baseEffect.TriggerEffect(character, false);
            }
        }
    }

    public override void OnRemove(BattleCharacter battleCharacter)
    {

    }

    /// <summary>
    /// Effect texts come from the Source's view, each on a new line after the localized countdown
    /// line that shows the remaining Duration.
    /// </summary>
    public override string GetSimpleTooltipDescription(TextManager textManager)
    {
        string baseEffectsDescription = "";
        foreach (BaseEffect baseEffect in BaseEffects)
        {

            baseEffectsDescription += "\n" + baseEffect.GetEffectDescription(Source, false, textManager, null);

        }
        return textManager.GetTextByID("COUNTDOWN_STATUSEFFECT_DESCRIPTION_TEXT", new List<VariableReplacer> {
            new VariableReplacer("#DURATION", Duration)}) + baseEffectsDescription;
    }

    /// <summary>
    /// The base character is preferred. When both arguments are null, the effect adds no line at
    /// all.
    /// </summary>
    public override string getStatusDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        string baseEffectsDescription = "";
        foreach (BaseEffect baseEffect in BaseEffects)
        {
            if (baseCharacter != null)
            {
                baseEffectsDescription += "\n" + baseEffect.GetEffectDescription(baseCharacter, false, textManager, null);
            }
            else if (battleCharacter != null)
            {
                baseEffectsDescription += "\n" + baseEffect.GetEffectDescription(battleCharacter, false, textManager, null);
            }

        }
        return textManager.GetTextByID("COUNTDOWN_STATUSEFFECT_DESCRIPTION_TEXT", new List<VariableReplacer> {
            new VariableReplacer("#DURATION", Duration)}) + baseEffectsDescription;

    }

    public override StatusEffectTypes GetStatusEffectType()
    {
        return StatusEffectTypes.COUNTDOWN;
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

    public override EffectReductionTypes GetEffectReductionType()
    {
        return EffectReductionTypes.START_OF_TURN;
    }

    public override bool IsNegative()
    {
        return false;
    }
}
