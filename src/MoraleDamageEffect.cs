/*
 * Lowers the morale of each distinct character on the target tiles by one roll of MoraleDamage,
 * which is DamageValue spread by Variance percent either way. All targets take the same roll. A
 * crit doubles the roll and passes true, except with NoHitAnimation, where ReduceMoraleBase gets
 * the plain roll. The out-of-battle overload rolls the same range against a Character, and the
 * description shows either the range or a single value.
 */
using System.Collections.Generic;
using UnityEngine;
using static BattleCharacter;
using static StatusEffect;
using static UtilityClass;

[CreateAssetMenu(fileName = "New MoraleDamageEffect", menuName = "Effects/MoraleDamageEffect")]
public class MoraleDamageEffect : BaseEffect
{
    public MoraleDamage MoraleDamage;
    /// <summary>
    /// When set, ReduceMoraleBase is called instead of ReduceMorale.
    /// </summary>
    public bool NoHitAnimation;

    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetBaseDescription(textManager);
    }

    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetBaseDescription(textManager);
    }

    public override int GetPossibleDamage(DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        return 0;
    }

    public string GetBaseDescription(TextManager textManager)
    {
        // Example: DamageValue 10 and Variance 20 give min round(10 × 80 / 100) = 8 and max 12.
        int minValue = Mathf.RoundToInt(MoraleDamage.DamageValue * (100 - MoraleDamage.Variance) / 100.0f);
        int maxValue = Mathf.RoundToInt(MoraleDamage.DamageValue * (100 + MoraleDamage.Variance) / 100.0f);

        GameText gameText = textManager.GetGameTextByID("MORALE_DAMAGE_EFFECT_DESCRIPTION");

        string damageString = "";
        // With Variance 0, min and max are equal, so only one number is shown.
        if (MoraleDamage.Variance > 0)
        {
            damageString = minValue.ToString() + "-" + maxValue.ToString();
        }
        else
        {
            damageString = minValue.ToString();
        }

        return gameText.GetText(textManager.CurrentLanguage, new List<VariableReplacer>() { new VariableReplacer("#DAMAGE", damageString) });
    }

    public override EffectTypes GetEffectType()
    {
        return EffectTypes.MORAL_DAMAGE;
    }

    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, AttackResults attackResult = AttackResults.HIT, bool potion = false)
    {
        int minValue = Mathf.RoundToInt(MoraleDamage.DamageValue * (100 - MoraleDamage.Variance) / 100.0f);
        int maxValue = Mathf.RoundToInt(MoraleDamage.DamageValue * (100 + MoraleDamage.Variance) / 100.0f);

        // The integer Random.Range excludes its upper bound, so the +1 lets maxValue be rolled.
        // The roll happens once, before the loop, and is shared by all targets.
        int totalDamageDone = Random.Range(minValue, maxValue + 1);
        List<BattleCharacter> usedTargets = new List<BattleCharacter>();

        foreach (BattleMapTile targetMapTile in targets)
        {
            if (targetMapTile.GetBattleCharacter() != null)
            {
                if (!usedTargets.Contains(targetMapTile.GetBattleCharacter()))
                {
                    usedTargets.Add(targetMapTile.GetBattleCharacter());
                    // Only HIT and CRIT reduce morale; any other attack result leaves the targets
                    // unchanged.
                    if (attackResult == AttackResults.HIT)
                    {
                        if (NoHitAnimation)
                        {
                            targetMapTile.GetBattleCharacter().ReduceMoraleBase(totalDamageDone, false);
                        }
                        else
                        {
                            targetMapTile.GetBattleCharacter().ReduceMorale(totalDamageDone, false);
                        }
                    }
                    else if (attackResult == AttackResults.CRIT)
                    {
                        // With NoHitAnimation, a crit applies the undoubled roll and passes false.
                        if (NoHitAnimation)
                        {
                            targetMapTile.GetBattleCharacter().ReduceMoraleBase(totalDamageDone, false);
                        }
                        else
                        {
                            // Example: a roll of 9 becomes 18 on a crit.
                            targetMapTile.GetBattleCharacter().ReduceMorale(totalDamageDone * 2, true);
                        }

                    }



                }
            }
        }
    }

    public override void TriggerEffect(Character character, bool potion)
    {
        int minValue = Mathf.RoundToInt(MoraleDamage.DamageValue * (100 - MoraleDamage.Variance) / 100.0f);
        int maxValue = Mathf.RoundToInt(MoraleDamage.DamageValue * (100 + MoraleDamage.Variance) / 100.0f);

        // A fresh roll is made on each call, using the same range as in battle.
        character.ReduceMorale(Random.Range(minValue, maxValue + 1));
    }

    public override bool IsCritRelevant()
    {
        return true;
    }

    public override void HandleMultisizeTargets()
    {
    }

    public override void TriggerEffect(List<BattleMapTile> targets, AttackResults attackResult = AttackResults.HIT, bool potion = false)
    {
        // The caster is not read here, so null is passed.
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
