/*
 * A damage effect that hits each distinct character on the target tiles with the inherited Damage
 * settings and sums the damage those calls report. It then heals the caster by LifestealPercentage
 * of that sum. The description appends the lifesteal percentage to the inherited damage text.
 */
using System.Collections.Generic;
using UnityEngine;
using static BattleCharacter;
using static UtilityClass;

[CreateAssetMenu(fileName = "New LifestealEffect", menuName = "Effects/LifestealEffect")]
public class LifestealEffect : DamageEffect
{
    /// <summary>
    /// The inspector slider is limited to 0 to 1, so 0.25 heals a quarter of the damage dealt.
    /// </summary>
    [Range(0,1)]
    public float LifestealPercentage;
    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, AttackResults attackResult = AttackResults.HIT, bool potion = false)
    {
        int totalDamageDone = 0;
        List<BattleCharacter> usedTargets = new List<BattleCharacter>();

        foreach (BattleMapTile mapTile in targets)
        {
            if (mapTile.GetBattleCharacter() != null)
            {
                if (!usedTargets.Contains(mapTile.GetBattleCharacter()))
                {
                    usedTargets.Add(mapTile.GetBattleCharacter());

                    // A crit passes true as the third argument. Any other result passes false
                    // there and sets the glancing-blow argument when the result is GLANCING_BLOW.
                    if (attackResult == AttackResults.CRIT)
                    {
                        totalDamageDone += mapTile.GetBattleCharacter().DamageCharacter(Caster, Damage, true, null, true, IgnoreBarrier, false, false, false, IgnoreLifeSteal);
                    }
                    else
                    {
                        totalDamageDone += mapTile.GetBattleCharacter().DamageCharacter(Caster, Damage, false, null, true, IgnoreBarrier, false, false, attackResult == AttackResults.GLANCING_BLOW, IgnoreLifeSteal);
                    }
                }
            }
        }

        // Example: 30 and 10 damage on two targets at 0.25 heals round(40 × 0.25) = 10. No heal
        // happens when the total is zero.
        if (totalDamageDone > 0)
        {
            Caster.healCharacter(Mathf.RoundToInt(totalDamageDone * LifestealPercentage));
        }
    }

    public override string GetEffectDescription(BaseCharacter character, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return base.GetEffectDescription(character, potion, textManager, activeSkill) + ". " + GetBaseDescription(textManager);
    }

    public string GetBaseDescription(TextManager textManager)
    {
        return textManager.GetTextByID("LIFESTEAL_EFFECT_DESCRIPTION", GetVariableReplacers(textManager));
    }

    public List<VariableReplacer> GetVariableReplacers(TextManager textManager)
    {
        // Example: 0.25 is shown as "25%".
        return new List<VariableReplacer>()
        {
            new VariableReplacer("#PERCENTAGE", (Mathf.RoundToInt(LifestealPercentage * 100.0f)).ToString() + "%")
        };
    }

    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return base.GetEffectDescription(battleCharacter, potion, textManager, activeSkill) + ". " + GetBaseDescription(textManager);
    }

    /// <summary>
    /// Lifesteal has no out-of-battle effect.
    /// </summary>
    public override void TriggerEffect(Character character, bool potion)
    {
        //Do Nothing
    }

    public override EffectTypes GetEffectType()
    {
        return EffectTypes.DAMAGE;
    }

    public override bool IsCritRelevant()
    {
        return true;
    }
}
