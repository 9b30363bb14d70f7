using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "BarrierEffect", menuName = "Effects/BarrierEffect")]
public class BarrierEffect : BaseEffect
{
    public int BaseAmount;

    public float ScaledAmount;

    public UtilityClass.BattleStats ScaledStat;

    public SimpleStatusEffect BarrierStatus;

    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)

    {
        int barrierValue = 0;
        if (baseCharacter != null)
        {
            // Without a character only the composition is shown and the amount stays blank. E.g.
            // 10 + 0.5 × 30 = 25.
            barrierValue = BaseAmount + Mathf.RoundToInt(ScaledAmount * (float)baseCharacter.GetBattleStat(ScaledStat));
        }
        return GetBaseDescription(textManager, barrierValue);
    }

    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        int barrierValue = BaseAmount + Mathf.RoundToInt(ScaledAmount * (float)battleCharacter.GetCurrentBattleStat(ScaledStat));
        return GetBaseDescription(textManager, barrierValue);
    }

    public string GetBaseDescription(TextManager textManager, int barrierValue)
    {
        string text = "";
        if (BaseAmount > 0)
        {
            text = BaseAmount.ToString();
        }
        if ((double)ScaledAmount > 0.0)
        {
            if (text != "")
            {
                text += " + ";
            }
            // A scale of 0.25 shows as "25% <stat>".
            text = text + Mathf.RoundToInt(ScaledAmount * 100f) + "% " + textManager.GetBattleStatDescription(ScaledStat);
        }
        string text2 = "";
        // A zero or negative value leaves #AMOUNT empty.
        if (barrierValue > 0)
        {
            text2 = barrierValue.ToString();
        }
        VariableReplacer variableReplacer = new VariableReplacer("#COMPOSITION", text);
        VariableReplacer variableReplacer2 = new VariableReplacer("#AMOUNT", text2);
        return textManager.GetTextByID("BARRIER_EFFECT_DESCRIPTION", new List<VariableReplacer>
        {
            variableReplacer, variableReplacer2
        });
    }

    public override UtilityClass.EffectTypes GetEffectType()
    {
        return UtilityClass.EffectTypes.BARRIER;
    }

    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        int num = this.BaseAmount + Mathf.RoundToInt(this.ScaledAmount * (float)Caster.GetCurrentBattleStat(this.ScaledStat));
        List<BattleCharacter> list = new List<BattleCharacter>();
        using (List<BattleMapTile>.Enumerator enumerator = targets.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                BattleMapTile battleMapTile = enumerator.Current;
                // A character covering several tiles is shielded once.
                if (battleMapTile.GetBattleCharacter() != null && !list.Contains(battleMapTile.GetBattleCharacter()))
                {
                    list.Add(battleMapTile.GetBattleCharacter());
                    // The barrier status is added only when there is no shield yet, so refreshes
                    // do not stack statuses.
                    if (battleMapTile.GetBattleCharacter().CurrentShield <= 0)
                    {
                        StatusEffect item = UnityEngine.Object.Instantiate<SimpleStatusEffect>(this.BarrierStatus);
                        item.SetSource(Caster);
                        battleMapTile.GetBattleCharacter().AddEffects(new List<StatusEffect>
                        {
                            item
                        }, false, false);
                    }
                    if (battleMapTile.GetBattleCharacter().CurrentShield < num)
                    {
                        battleMapTile.GetBattleCharacter().CurrentShield = num;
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
        // No caster, so no stat scaling and no source on the status: only BaseAmount applies.
        int num = this.BaseAmount;
        List<BattleCharacter> list = new List<BattleCharacter>();
        using (List<BattleMapTile>.Enumerator enumerator = targets.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                BattleMapTile battleMapTile = enumerator.Current;
                if (battleMapTile.GetBattleCharacter() != null && !list.Contains(battleMapTile.GetBattleCharacter()))
                {
                    list.Add(battleMapTile.GetBattleCharacter());
                    if (battleMapTile.GetBattleCharacter().CurrentShield <= 0)
                    {
                        StatusEffect item = UnityEngine.Object.Instantiate<SimpleStatusEffect>(this.BarrierStatus);
                        battleMapTile.GetBattleCharacter().AddEffects(new List<StatusEffect>
                        {
                            item
                        }, false, false);
                    }
                    if (battleMapTile.GetBattleCharacter().CurrentShield < num)
                    {
                        battleMapTile.GetBattleCharacter().CurrentShield = num;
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
