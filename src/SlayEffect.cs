/*
 * Raises an effect's damage against each target in proportion to how much of the target's hit
 * points are missing, then applies it. TriggerEffect clones the configured Damage per target, adds
 * the bonus to its scale fields, and sends it through DamageCharacter with flags set by the attack
 * result. The two description overloads append the same localized slay text, filled with the
 * scaling value and the stat name, to the base description.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SlayEffect", menuName = "Effects/SlayEffect")]
public class SlayEffect : DamageEffect
{
    /// <summary>
    /// Multiplied by the missing fraction of hit points and by 100 to give the bonus added to each
    /// active scale; e.g. 2 with 150 of 200 hit points missing gives 0.75 * 2 * 100 = 150.
    /// </summary>
    public int MissingPercentScaling;

    /// <summary>
    /// MAGICAL_DAMAGE picks the elemental, custom and true spell scales; every other value picks
    /// the physical scales.
    /// </summary>
    public UtilityClass.BattleStats ScalingStat;

    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        foreach (BattleMapTile battleMapTile in targets)
        {
            // Tiles without a character are skipped, so empty tiles take no damage.
            if (battleMapTile.GetBattleCharacter() == null)
                continue;
            // Each target gets its own clone, so the bonus, which depends on that target's hit
            // points, never carries over to the next target or changes the shared Damage asset.
            Damage damage = UnityEngine.Object.Instantiate<Damage>(this.Damage);
            // Max hit points minus current, over max, gives the missing fraction; a target at full
            // health gets a bonus of 0.
            int bonus = Mathf.RoundToInt((float)(battleMapTile.GetBattleCharacter().GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) - battleMapTile.GetBattleCharacter().GetCurrentHitPoints()) / (float)battleMapTile.GetBattleCharacter().GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) * this.MissingPercentScaling * 100f);
            if (this.ScalingStat != UtilityClass.BattleStats.MAGICAL_DAMAGE)
            {
                // Only scales already above zero get the bonus, so the effect strengthens the
                // damage types it already deals without adding new ones.
                if (damage.PhysicalDamageScale > 0)
                {
                    damage.PhysicalDamageScale += bonus;
                }
                if (damage.TruePhysicalDamageScale > 0)
                {
                    damage.TruePhysicalDamageScale += bonus;
                }
            }
            else
            {
                if (damage.AirDamageScale > 0)
                {
                    damage.AirDamageScale += bonus;
                }
                if (damage.EarthDamageScale > 0)
                {
                    damage.EarthDamageScale += bonus;
                }
                if (damage.FireDamageScale > 0)
                {
                    damage.FireDamageScale += bonus;
                }
                if (damage.CustomDamageScale > 0)
                {
                    damage.CustomDamageScale += bonus;
                }
                if (damage.WaterDamageScale > 0)
                {
                    damage.WaterDamageScale += bonus;
                }
                if (damage.TrueSpellDamageScale > 0)
                {
                    damage.TrueSpellDamageScale += bonus;
                }
            }
            // A CRIT passes true as the third argument. Every other result passes false and sets
            // the glancing-blow flag only for GLANCING_BLOW.
            if (attackResult == BattleCharacter.AttackResults.CRIT)
            {
                battleMapTile.GetBattleCharacter().DamageCharacter(Caster, damage, true, null, true, this.IgnoreBarrier, false, false, false, false);
                continue;
            }
            battleMapTile.GetBattleCharacter().DamageCharacter(Caster, damage, false, null, true, this.IgnoreBarrier, false, false, attackResult == BattleCharacter.AttackResults.GLANCING_BLOW, false);
        }
    }

    /// <summary>
    /// Fills #SCALING with MissingPercentScaling as stored, not the value multiplied by 100 in
    /// TriggerEffect.
    /// </summary>
    public override string GetEffectDescription(BaseCharacter character, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return base.GetEffectDescription(character, potion, textManager, activeSkill) + "\n" + textManager.GetTextByID("SLAY_EFFECT_DESCRIPTION", new List<VariableReplacer>
        {
            new VariableReplacer("#SCALING", this.MissingPercentScaling.ToString()),
            new VariableReplacer("#BONUS", textManager.GetBattleStatDescription(this.ScalingStat))
        });
    }

    /// <summary>
    /// Builds the same text as the BaseCharacter overload, taking a BattleCharacter instead.
    /// </summary>
    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return base.GetEffectDescription(battleCharacter, potion, textManager, activeSkill) + "\n" + textManager.GetTextByID("SLAY_EFFECT_DESCRIPTION", new List<VariableReplacer>
        {
            new VariableReplacer("#SCALING", this.MissingPercentScaling.ToString()),
            new VariableReplacer("#BONUS", textManager.GetBattleStatDescription(this.ScalingStat))
        });
    }
}
