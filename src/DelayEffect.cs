/*
 * Pushes each distinct character on the target tiles along the turn order by DelayAmount through a
 * BattleManager. A character with the JUGGERNAUT passive is not delayed; it only gets a popup with
 * the passive's icon and name. The caster and caster-less overloads differ only in whose
 * BattleManager performs the delay. The description picks a delay text or a forward text by the
 * sign of DelayAmount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static UtilityClass;
using static BattleCharacter;

[CreateAssetMenu(fileName = "DelayEffect", menuName = "Effects/DelayEffect")]
public class DelayEffect : BaseEffect
{
    /// <summary>
    /// Signed value: a positive amount selects the delay text, while zero or a negative amount
    /// selects the forward text.
    /// </summary>
    public int DelayAmount;

    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetBaseDescription(textManager);
    }

    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetBaseDescription(textManager);
    }

    /// <summary>
    /// The forward text shows the magnitude, so a DelayAmount of -2 is shown as "2". Zero also
    /// takes the forward branch and shows "0".
    /// </summary>
    public string GetBaseDescription(TextManager textManager)
    {
        string description;

        if (DelayAmount > 0)
        {
            description = textManager.GetTextByID("DELAY_EFFECT_DESCRIPTION", new List<VariableReplacer>() { new VariableReplacer("#DELAY_AMOUNT", DelayAmount.ToString()) });
        }
        else
        {
            description = textManager.GetTextByID("DELAY_FORWARD_EFFECT_DESCRIPTION", new List<VariableReplacer>() { new VariableReplacer("#DELAY_AMOUNT", Mathf.Abs(DelayAmount).ToString()) });
        }
        return description;
    }

    public override EffectTypes GetEffectType()
    {
        return EffectTypes.DELAY;
    }

    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, AttackResults attackResult = AttackResults.HIT, bool potion = false)
    {
        // Keeps a character covering several target tiles from being delayed more than once.
        List<BattleCharacter> alreadyGoneOverBattleCharacters = new List<BattleCharacter>();
        foreach (BattleMapTile target in targets)
        {
            if (target.GetBattleCharacter() != null)
            {
                if (!alreadyGoneOverBattleCharacters.Contains(target.GetBattleCharacter()))
                {
                    alreadyGoneOverBattleCharacters.Add(target.GetBattleCharacter());

                    SimplePassiveSkill spasm = target.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.JUGGERNAUT);
                    // A target with this passive is never delayed by this effect and only sees the
                    // popup.
                    if (spasm != null)
                    {
                        target.GetBattleCharacter().PopupController.setUp(spasm.GetIcon(), spasm.GetName());
                    }
                    else
                    {
                        // DelayAmount is passed on unchanged, sign included.
                        Caster.BattleManager.DelayCharacter(target.GetBattleCharacter(), DelayAmount);
                    }

                    
                }
            }
        }
    }

    /// <summary>
    /// Delay has no out-of-battle effect.
    /// </summary>
    public override void TriggerEffect(Character character, bool potion)
    {
        //Do Nothing
    }

    public override bool IsCritRelevant()
    {
        return false;
    }

    public override void HandleMultisizeTargets()
    {
    }

    public override void TriggerEffect(List<BattleMapTile> targets, AttackResults attackResult = AttackResults.HIT, bool potion = false)
    {
        List<BattleCharacter> alreadyGoneOverBattleCharacters = new List<BattleCharacter>();
        foreach (BattleMapTile target in targets)
        {
            if (target.GetBattleCharacter() != null)
            {
                if (!alreadyGoneOverBattleCharacters.Contains(target.GetBattleCharacter()))
                {
                    alreadyGoneOverBattleCharacters.Add(target.GetBattleCharacter());

                    SimplePassiveSkill spasm = target.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.JUGGERNAUT);
                    if (spasm != null)
                    {
                        target.GetBattleCharacter().PopupController.setUp(spasm.GetIcon(), spasm.GetName());
                    }
                    else
                    {
                        // With no caster available, the delay goes through the target's own
                        // BattleManager.
                        target.GetBattleCharacter().BattleManager.DelayCharacter(target.GetBattleCharacter(), DelayAmount);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Delay carries no status effects.
    /// </summary>
    public override List<StatusEffect> GetContainingStatusEffects()
    {
        return new List<StatusEffect>();
    }

    public override bool HasDamagingEffect(bool onlyAllyRelevant)
    {
        return false;
    }

    public override int GetPossibleDamage(DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        return 0;
    }
}
