/*
 * Restores morale by an amount that scales with charisma and the character's morale restore
 * multiplier. When no hero's own value applies, charisma defaults to 5. The description overloads
 * choose a charisma and pass it to GetBaseDescription. The trigger overloads compute lower and
 * upper bounds from UtilityClass.GetMoraleRestorationAmount, widened by Variance, and pick a
 * random whole number between them, inclusive. Battle triggers change only targets whose base
 * character is BASE_NONPLAYABLE_CHARACTER or ENEMY_BOSS; other targets are still recorded so that
 * none is processed twice.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New RestoreMoraleEffect", menuName = "Effects/RestoreMoraleEffect")]
public class RestoreMoraleEffect : BaseEffect
{
    /// <summary>
    /// As the description reads them, BaseValue is a flat amount, ScaleValue is a percentage tied
    /// to charisma, and Variance is a plus-or-minus percentage.
    /// </summary>
    public MoraleRestoration MoraleRestoration;

    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        // The default charisma of 5 applies to potions, to a null character and to any type that
        // is not exactly Character, so potion text does not depend on who reads it.
        int charisma = 5;
        if (baseCharacter != null && !potion && baseCharacter.GetType() == typeof(Character))
        {
            charisma = (baseCharacter as Character).getCharisma();
        }
        return GetBaseDescription(textManager, charisma, baseCharacter);
    }

    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        int charisma = 5;

        //if not potion, use normal charisma score.
        if (battleCharacter.IsCharacterHero() && !potion)
        {
            charisma = (battleCharacter.GetBaseCharacter() as Character).getCharisma();
        }
        // The base character is passed even for potions, so its morale restore multiplier still
        // shapes this text.
        return GetBaseDescription(textManager, charisma, battleCharacter.GetBaseCharacter());
    }

    public string GetBaseDescription(TextManager textManager, int charismaBonus, BaseCharacter character)
    {
        // A null character keeps the multiplier at 1.
        float moraleRestoreMultiplier = 1f;

        if (character != null)
        {
            moraleRestoreMultiplier = character.GetMoraleRestoreMultiplier();
        }

        // Example: if GetMoraleRestorationAmount returns 20 and Variance is 25, the bounds are
        // round(20 * 0.75) = 15 and round(20 * 1.25) = 25, shown as "15-25".
        var lowerAmount = Mathf.RoundToInt(UtilityClass.GetMoraleRestorationAmount(this.MoraleRestoration, charismaBonus, moraleRestoreMultiplier) * ((100 - this.MoraleRestoration.Variance) / 100f));
        var upperAmount = Mathf.RoundToInt(UtilityClass.GetMoraleRestorationAmount(this.MoraleRestoration, charismaBonus, moraleRestoreMultiplier) * ((100 + this.MoraleRestoration.Variance) / 100f));

        string restoreAmount;
        if (lowerAmount == upperAmount)
        {
            restoreAmount = lowerAmount.ToString();
        }
        else
        {
            restoreAmount = lowerAmount.ToString() + "-" + upperAmount.ToString();
        }

        VariableReplacer restoreReplacer = new VariableReplacer("#RESTORE_AMOUNT", restoreAmount);

        var baseText = textManager.GetTextByID("BASE");


        var composition = "";
        // The composition branches on Variance first. With variance, both the charisma part and
        // the base part are shown as ranges.
        if (this.MoraleRestoration.Variance > 0)
        {
            if (this.MoraleRestoration.ScaleValue > 0)
            {
                // Example: ScaleValue 40 and Variance 10 give "30%-50%" followed by the charisma
                // attribute name. The spread here is in percentage points, not a percent of the
                // value.
                composition = (this.MoraleRestoration.ScaleValue - this.MoraleRestoration.Variance).ToString() + "%-" + (this.MoraleRestoration.ScaleValue + this.MoraleRestoration.Variance).ToString() + "% " + textManager.GetAttributeDescription(UtilityClass.Attributes.CHARISMA);
            }
            if (this.MoraleRestoration.BaseValue > 0)
            {
                if (composition != "")
                {
                    composition += " + ";
                }
                // The base part is widened as a percentage. For example, BaseValue 10 with
                // Variance 20 gives round(8)-round(12), shown as "8-12".
                composition += Mathf.RoundToInt(this.MoraleRestoration.BaseValue * ((100f - this.MoraleRestoration.Variance) / 100f)).ToString() + "-" + Mathf.RoundToInt(this.MoraleRestoration.BaseValue * ((100f + this.MoraleRestoration.Variance) / 100f)).ToString() + " " + baseText;
            }
        }
        else
        {
            if (this.MoraleRestoration.ScaleValue > 0)
            {
                composition = this.MoraleRestoration.ScaleValue.ToString() + "% " + textManager.GetAttributeDescription(UtilityClass.Attributes.CHARISMA);
            }

            if (this.MoraleRestoration.BaseValue > 0)
            {
                if (composition != "")
                {
                    composition += " + ";
                }
                composition += this.MoraleRestoration.BaseValue.ToString() + " " + baseText;
            }
        }
        VariableReplacer compReplacer = new VariableReplacer("#COMPOSITION", composition);

        // The template is filled with the amount range and the composition breakdown.
        return textManager.GetTextByID("RESTORE_MORALEEFFECT_DESCRIPTION", new() { restoreReplacer, compReplacer });
    }

    public override UtilityClass.EffectTypes GetEffectType()
    {
        return UtilityClass.EffectTypes.RESTORE;
    }

    /// <summary>
    /// The caster's own charisma and multiplier are used only when the caster is a hero and the
    /// effect is not a potion. Otherwise charisma is 5 and the multiplier is 1.
    /// </summary>
    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        int charisma = 5;
        Character character = null;
        if (Caster.IsCharacterHero() && !potion)
        {
            character = Caster.GetBaseCharacter() as Character;
            charisma = character.getCharisma();

        }
        float moraleRestoreMultiplier = 1f;
        if (character != null && !potion)
        {
            moraleRestoreMultiplier = character.GetMoraleRestoreMultiplier();
        }
        List<BattleCharacter> battleCharacters = new();
        foreach (var tile in targets)
        {
            if (tile.GetBattleCharacter() != null && !battleCharacters.Contains(tile.GetBattleCharacter()))
            {
                battleCharacters.Add(tile.GetBattleCharacter());
                // Only characters of type BASE_NONPLAYABLE_CHARACTER or ENEMY_BOSS get morale. The
                // rest are still recorded, so none is handled twice.
                if(tile.GetBattleCharacter().GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.BASE_NONPLAYABLE_CHARACTER
                   || tile.GetBattleCharacter().GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ENEMY_BOSS)
                {
                    var lowerAmount = Mathf.RoundToInt(UtilityClass.GetMoraleRestorationAmount(this.MoraleRestoration, charisma, moraleRestoreMultiplier) * ((100 - this.MoraleRestoration.Variance) / 100f));
                    var upperAmount = Mathf.RoundToInt(UtilityClass.GetMoraleRestorationAmount(this.MoraleRestoration, charisma, moraleRestoreMultiplier) * ((100 + this.MoraleRestoration.Variance) / 100f));

                    // UnityEngine.Random.Range with int arguments excludes the maximum, so the +1
                    // makes upperAmount reachable. For example, bounds 15 and 25 yield any value
                    // from 15 to 25.
                    int moraleAmount = UnityEngine.Random.Range(lowerAmount, upperAmount + 1);
                    tile.GetBattleCharacter().RestoreMorale(moraleAmount);
                }
            }
        }
    }

    /// <summary>
    /// Here the character's own charisma and multiplier are always used, whether or not the effect
    /// is a potion, and no character-type filter is applied.
    /// </summary>
    public override void TriggerEffect(Character character, bool potion)
    {
        int charisma = character.getCharisma();

        var lowerAmount = Mathf.RoundToInt(UtilityClass.GetMoraleRestorationAmount(this.MoraleRestoration, charisma, character.GetMoraleRestoreMultiplier()) * ((100 - this.MoraleRestoration.Variance) / 100f));
        var upperAmount = Mathf.RoundToInt(UtilityClass.GetMoraleRestorationAmount(this.MoraleRestoration, charisma, character.GetMoraleRestoreMultiplier()) * ((100 + this.MoraleRestoration.Variance) / 100f));

        int moraleAmount = UnityEngine.Random.Range(lowerAmount, upperAmount + 1);
        character.IncreaseMorale(moraleAmount);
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
        //doesnt regard luck or crit, only for simple triggers like cleansing or walking potions, etc.
        int charisma = 5;

        List<BattleCharacter> battleCharacters = new();
        foreach (var tile in targets)
        {
            if (tile.GetBattleCharacter() != null && !battleCharacters.Contains(tile.GetBattleCharacter()))
            {
                battleCharacters.Add(tile.GetBattleCharacter());
                if (tile.GetBattleCharacter().GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.BASE_NONPLAYABLE_CHARACTER
                   || tile.GetBattleCharacter().GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ENEMY_BOSS)
                {
                    var lowerAmount = Mathf.RoundToInt(UtilityClass.GetMoraleRestorationAmount(this.MoraleRestoration, charisma, 1f) * ((100 - this.MoraleRestoration.Variance) / 100f));
                    var upperAmount = Mathf.RoundToInt(UtilityClass.GetMoraleRestorationAmount(this.MoraleRestoration, charisma, 1f) * ((100 + this.MoraleRestoration.Variance) / 100f));

                    int moraleAmount = UnityEngine.Random.Range(lowerAmount, upperAmount + 1);
                    tile.GetBattleCharacter().RestoreMorale(moraleAmount);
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
