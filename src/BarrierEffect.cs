/*
 * Gives characters on target tiles a shield of BaseAmount plus a share of one battle stat, and
 * builds the matching description. BarrierStatus is attached only when a character has no shield
 * yet. A new barrier only raises CurrentShield and never lowers it, so overlapping barriers keep
 * the largest value instead of adding up.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BarrierEffect", menuName = "Effects/BarrierEffect")]
public class BarrierEffect : BaseEffect
{
    public int BaseAmount;

    /// <summary>
    /// Fraction of ScaledStat added to BaseAmount and rounded with Mathf.RoundToInt. Example:
    /// BaseAmount 10, ScaledAmount 0.5 and a stat of 30 give 10 + 15 = 25.
    /// </summary>
    public float ScaledAmount;

    public UtilityClass.BattleStats ScaledStat;

    /// <summary>
    /// Template status. Each newly shielded character gets its own instantiated copy, and
    /// GetContainingStatusEffects reports this template.
    /// </summary>
    public SimpleStatusEffect BarrierStatus;

    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)

    {
        int barrierValue = 0;
        // With no character the amount stays 0, which GetBaseDescription shows as an empty
        // #AMOUNT.
        if (baseCharacter != null)
        {
            barrierValue = BaseAmount + Mathf.RoundToInt(ScaledAmount * baseCharacter.GetBattleStat(ScaledStat));
        }
        return GetBaseDescription(textManager, barrierValue);
    }

    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        int barrierValue = BaseAmount + Mathf.RoundToInt(ScaledAmount * battleCharacter.GetCurrentBattleStat(ScaledStat));
        return GetBaseDescription(textManager, barrierValue);
    }

    public string GetBaseDescription(TextManager textManager, int barrierValue)
    {
        string composition = "";
        // Each part of the formula appears only when positive. Example: BaseAmount 10 with
        // ScaledAmount 0.5 gives "10 + 50% " followed by the stat name; ScaledAmount 0 gives just
        // "10".
        if (BaseAmount > 0)
        {
            composition = BaseAmount.ToString();
        }
        if (ScaledAmount > 0f)
        {
            if (composition != "")
            {
                composition += " + ";
            }
            composition = composition + Mathf.RoundToInt(ScaledAmount * 100f) + "% " + textManager.GetBattleStatDescription(ScaledStat);
        }
        string amountText = "";
        // A zero or negative computed value leaves #AMOUNT empty.
        if (barrierValue > 0)
        {
            amountText = barrierValue.ToString();
        }
        VariableReplacer compositionReplacer = new VariableReplacer("#COMPOSITION", composition);
        VariableReplacer amountReplacer = new VariableReplacer("#AMOUNT", amountText);
        return textManager.GetTextByID("BARRIER_EFFECT_DESCRIPTION", new List<VariableReplacer>
        {
            compositionReplacer, amountReplacer
        });
    }

    public override UtilityClass.EffectTypes GetEffectType()
    {
        return UtilityClass.EffectTypes.BARRIER;
    }

    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        // Computed once from the caster's current stat and applied equally to every target.
        int barrierValue = this.BaseAmount + Mathf.RoundToInt(this.ScaledAmount * Caster.GetCurrentBattleStat(this.ScaledStat));
        List<BattleCharacter> shieldedCharacters = new List<BattleCharacter>();
        using (List<BattleMapTile>.Enumerator enumerator = targets.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                BattleMapTile battleMapTile = enumerator.Current;
                // A character standing on several target tiles is processed once, because of this
                // list.
                if (battleMapTile.GetBattleCharacter() != null && !shieldedCharacters.Contains(battleMapTile.GetBattleCharacter()))
                {
                    shieldedCharacters.Add(battleMapTile.GetBattleCharacter());
                    // The status copy is added only when the character has no shield, so shielding
                    // an already shielded character adds no second marker.
                    if (battleMapTile.GetBattleCharacter().CurrentShield <= 0)
                    {
                        StatusEffect barrierStatus = UnityEngine.Object.Instantiate<SimpleStatusEffect>(this.BarrierStatus);
                        barrierStatus.SetSource(Caster);
                        battleMapTile.GetBattleCharacter().AddEffects(new List<StatusEffect>
                        {
                            barrierStatus
                        }, false, false);
                    }
                    // Example: a character holding 30 shield keeps 30 against a 25 barrier, while
                    // one at 0 gets the status and 25.
                    if (battleMapTile.GetBattleCharacter().CurrentShield < barrierValue)
                    {
                        battleMapTile.GetBattleCharacter().CurrentShield = barrierValue;
                    }
                }
            }
        }
    }

    public override void TriggerEffect(Character character, bool potion)
    {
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
        // Without a caster there is no stat to scale from, so only BaseAmount is used and the
        // status copy gets no source.
        int barrierValue = this.BaseAmount;
        List<BattleCharacter> shieldedCharacters = new List<BattleCharacter>();
        using (List<BattleMapTile>.Enumerator enumerator = targets.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                BattleMapTile battleMapTile = enumerator.Current;
                if (battleMapTile.GetBattleCharacter() != null && !shieldedCharacters.Contains(battleMapTile.GetBattleCharacter()))
                {
                    shieldedCharacters.Add(battleMapTile.GetBattleCharacter());
                    if (battleMapTile.GetBattleCharacter().CurrentShield <= 0)
                    {
                        StatusEffect barrierStatus = UnityEngine.Object.Instantiate<SimpleStatusEffect>(this.BarrierStatus);
                        battleMapTile.GetBattleCharacter().AddEffects(new List<StatusEffect>
                        {
                            barrierStatus
                        }, false, false);
                    }
                    if (battleMapTile.GetBattleCharacter().CurrentShield < barrierValue)
                    {
                        battleMapTile.GetBattleCharacter().CurrentShield = barrierValue;
                    }
                }
            }
        }
    }

    public override List<StatusEffect> GetContainingStatusEffects()
    {
        return new List<StatusEffect>
        {
            this.BarrierStatus
        };
    }

    public override bool HasDamagingEffect(bool onlyAllyRelevant)
    {
        return false;
    }

    public override int GetPossibleDamage(UtilityClass.DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        return 0;
    }
}
