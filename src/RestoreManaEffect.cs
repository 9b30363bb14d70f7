/*
 * Restores mana to hero targets and builds a localized text describing the amount. Both
 * description overloads pass whichever character they were given into GetDescription, which reads
 * that character's magical damage, or uses 0 when neither is given. The three TriggerEffect
 * overloads differ only in where the magical damage comes from: the caster's current stat, the
 * quest-map character's own stat, or zero. Each passes that value, the Restoration settings and
 * the target's max mana to UtilityClass.CalculateRestoration with random variance. Battle targets
 * that are not heroes are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New RestoreManaEffect", menuName = "Effects/RestoreManaEffect")]
public class RestoreManaEffect : BaseEffect
{
    /// <summary>
    /// GetDescription reads these settings as follows: BaseValue is a flat amount, ScaleValue is a
    /// percentage of magical damage, Variance is a plus-or-minus percentage, and RelativeValue is a
    /// percentage of max mana.
    /// </summary>
    public Restoration Restoration;

    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetDescription(baseCharacter, null, textManager);
    }

    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetDescription(null, battleCharacter, textManager);
    }

    public string GetDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        var test = textManager.GetTextByID("RESTORE_EFFECT_TEXT");
        var restoreType = textManager.GetBattleStatDescription(UtilityClass.BattleStats.MANA);
        var baseText = textManager.GetTextByID("BASE");
        var bonusText = textManager.GetTextByID("MAGICAL_ATTACK_BONUS");

        // If neither character is given, magic damage stays 0, so the displayed range comes from
        // BaseValue alone.
        int magicDamage = 0;
        if (baseCharacter != null)
        {
            magicDamage = baseCharacter.GetBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE);
        }
        else if (battleCharacter != null)
        {
            magicDamage = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE);
        }
        // Example: BaseValue 10, ScaleValue 50 and magic damage 30 give 10 + round(15) = 25.
        // RelativeValue is not part of this number; it appears only in the composition text.
        int baseAmount = (this.Restoration.BaseValue + Mathf.RoundToInt(this.Restoration.ScaleValue * magicDamage / 100f));
        // With Variance 20 the bounds become round(25 * 80 / 100) = 20 and round(25 * 120 / 100) =
        // 30.
        var lowerAmount = Mathf.RoundToInt(baseAmount * (100 - this.Restoration.Variance) / 100f);
        var upperAmount = Mathf.RoundToInt(baseAmount * (100 + this.Restoration.Variance) / 100f);

        var amount = "";
        // A Variance of 0, or a rounding that collapses the range, shows a single number such as
        // "25".
        if (lowerAmount != upperAmount)
        {
            amount = lowerAmount.ToString() + "-" + upperAmount.ToString();
        }
        else
        {
            amount = lowerAmount.ToString();
        }

        var composition = "";
        if (this.Restoration.ScaleValue > 0)
        {
            if (this.Restoration.Variance > 0)
            {
                // The scale part is shown as a percent range widened by Variance in points, e.g.
                // ScaleValue 50 and Variance 20 give "30%-70%" followed by the bonus text.
                composition = (this.Restoration.ScaleValue - this.Restoration.Variance).ToString() + "%-" + (this.Restoration.ScaleValue + this.Restoration.Variance).ToString() + "% " + bonusText;
            }
            else
            {
                composition = this.Restoration.ScaleValue.ToString() + "% " + bonusText;
            }
        }

        if (this.Restoration.BaseValue > 0)
        {
            // The separator is added only after an earlier part, so the text never starts with " +
            // ".
            if (composition != "")
            {
                composition += " + ";
            }
            if (this.Restoration.Variance > 0)
            {
                // With variance, this part reuses the lowerAmount-upperAmount range computed
                // above, which includes the scaled magic-damage share as well as BaseValue.
                composition += lowerAmount.ToString() + "-" + upperAmount.ToString() + " " + baseText;
            }
            else
            {
                composition += this.Restoration.BaseValue.ToString() + " " + baseText;
            }
        }

        if (this.Restoration.RelativeValue > 0)
        {
            if (composition != "")
            {
                composition += " + ";
            }
            // RelativeValue is written as a percent into the OF_MAX_MANA text through its #AMOUNT
            // placeholder.
            composition += textManager.GetTextByID("OF_MAX_MANA", new() { new VariableReplacer("#AMOUNT", this.Restoration.RelativeValue.ToString() + "%")});
        }
        
        // AMOUNT is wrapped in a light-blue rich-text color tag. UPPERAMOUNT receives the integer
        // upper bound.
        return textManager.GetTextByID("RESTORE_EFFECT_TEXT", new() { 
            new VariableReplacer("COMPOSITION", composition), 
            new VariableReplacer("RESTORETYPE", restoreType),
            new VariableReplacer("AMOUNT", "(<color=lightblue>" + amount + "</color>)"),
            new VariableReplacer("UPPERAMOUNT", upperAmount)
        });
    }

    public override UtilityClass.EffectTypes GetEffectType()
    {
        return UtilityClass.EffectTypes.RESTORE;
    }

    /// <summary>
    /// The list records characters already handled, so a character that appears on several of the
    /// given tiles is restored only once. Scaling uses the caster's current magical damage.
    /// </summary>
    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        List<BattleCharacter> battleCharacters = new();
        foreach (var tile in targets)
        {
            if (tile.GetBattleCharacter() != null && !battleCharacters.Contains(tile.GetBattleCharacter()))
            {
                battleCharacters.Add(tile.GetBattleCharacter());
                if (tile.GetBattleCharacter().IsCharacterHero())
                {
                    // The hero's base character is treated as a Character only to read its max
                    // mana, which is then passed to CalculateRestoration.
                    Character Character = tile.GetBattleCharacter().GetBaseCharacter() as Character;
                    tile.GetBattleCharacter().RestoreMana(UtilityClass.CalculateRestoration(Caster.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE), this.Restoration, Character.GetMaxMana(), 1f, UtilityClass.DamageVariances.RANDOM));
                }
            }
        }
    }

    public override void TriggerEffect(Character character, bool potion)
    {
        // Only an object whose runtime type is exactly Character gets mana here; a type derived
        // from Character fails this check and is left unchanged.
        if (character.GetType() == typeof(Character))
        {
            Character Character = character;
            Character.IncreaseMana(UtilityClass.CalculateRestoration(character.GetBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE), this.Restoration, Character.GetMaxMana(), 1f, UtilityClass.DamageVariances.RANDOM));
        }
    }

    public override bool IsCritRelevant()
    {
        return false;
    }

    public override void HandleMultisizeTargets()
    {
    }

    /// <summary>
    /// Passes 0 as magical damage, so the restoration is computed as if the caster had no magical
    /// damage. Otherwise it uses the same distinct-target and hero-only filtering as the caster
    /// version.
    /// </summary>
    public override void TriggerEffect(List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        //doesnt regard luck or crit, only for simple triggers like cleansing or walking potions, etc.
        List<BattleCharacter> battleCharacters = new();
        foreach (var tile in targets)
        {
            if (tile.GetBattleCharacter() != null && !battleCharacters.Contains(tile.GetBattleCharacter()))
            {
                battleCharacters.Add(tile.GetBattleCharacter());
                if (tile.GetBattleCharacter().IsCharacterHero())
                {
                    Character Character = tile.GetBattleCharacter().GetBaseCharacter() as Character;
                    tile.GetBattleCharacter().RestoreMana(UtilityClass.CalculateRestoration(0, this.Restoration, Character.GetMaxMana(), 1f, UtilityClass.DamageVariances.RANDOM));
                }
            }
        }
    }

    public override List<StatusEffect> GetContainingStatusEffects()
    {
        return new();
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
