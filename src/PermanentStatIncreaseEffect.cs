/*
 * Defines a buff effect asset that raises one battle stat by Amount on the underlying base
 * character. Both description overloads use the same localized text with the stat name and amount
 * filled in. In battle, each distinct character standing on the target tiles is raised once.
 * Outside battle, the raise is applied straight to the given Character. The effect deals no
 * damage, holds no status effects and ignores crits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New PermanentStatIncreaseEffect", menuName = "Effects/PermanentStatIncreaseEffect")]
public class PermanentStatIncreaseEffect : BaseEffect
{
    /// <summary>
    /// Added through IncreaseBattleStat and also shown through #AMOUNT.
    /// </summary>
    public int Amount;
    public UtilityClass.BattleStats BattleStats;
    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetBaseDescription(textManager);
    }

    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetBaseDescription(textManager);
    }

    public string GetBaseDescription(TextManager textManager)
    {
        // Fills #BATTLE_STAT with the stat's display text and #AMOUNT with the raw number.
        List<VariableReplacer> variableReplacers = new List<VariableReplacer>() { new VariableReplacer("#BATTLE_STAT", textManager.GetBattleStatDescription(BattleStats)),
                                                                                   new VariableReplacer("#AMOUNT", Amount.ToString()) };

        return textManager.GetTextByID("PERMANENTSTATINCREASE_EFFECT", variableReplacers);
    }

    public override int GetPossibleDamage(UtilityClass.DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        return 0;
    }

    public override UtilityClass.EffectTypes GetEffectType()
    {
        return UtilityClass.EffectTypes.BUFF;
    }

    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        // Tracks characters already raised, so one character covering three target tiles gets
        // Amount once, not three times.
        List<BattleCharacter> battleCharacters = new List<BattleCharacter>(); 
        foreach (BattleMapTile node in targets)
        {
            if (node.GetBattleCharacter() != null)
            {
                if(!battleCharacters.Contains(node.GetBattleCharacter()))
                {
                    battleCharacters.Add(node.GetBattleCharacter());
                    // The raise goes to the base character and not to the battle character.
                    node.GetBattleCharacter().GetBaseCharacter().IncreaseBattleStat(BattleStats, Amount);
                }
            }
        }
    }

    public override void TriggerEffect(Character character, bool potion)
    {
        character.IncreaseBattleStat(BattleStats, Amount);
    }

    public override bool IsCritRelevant()
    {
        return false;
    }

    public override void HandleMultisizeTargets()
    {
    }

    public override void TriggerEffect(List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        // Caster is not used by the tile overload, so null is passed.
        TriggerEffect(null, targets, attackResult, potion);
    }

    public override List<StatusEffect> GetContainingStatusEffects()
    {
        return new List<StatusEffect>();
    }

    public override bool HasDamagingEffect(bool onlyAllyRelevant)
    {
        return false;
    }
}
