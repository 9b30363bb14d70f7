/*
 * Removes regeneration statuses of one configured kind, health or mana, from each character on the
 * targeted tiles, and gives a fixed localized description of that cleanse. The battle trigger
 * walks the tiles and handles each character once, even when it covers several tiles. It filters
 * that character's statuses down to regeneration effects whose kind matches RegenerationType. The
 * caster-less trigger forwards to the same routine with a null caster, which is never read here.
 * The out-of-battle trigger does nothing, and the effect reports no damage, no crit relevance and
 * no contained statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "_RegenerationCleanseEffect", menuName = "Effects/RegenerationCleanseEffect")]
public class RegenerationCleanseEffect : BaseEffect
{
    /// <summary>
    /// Chooses which regeneration kind is stripped and which of the two description texts is shown;
    /// any value other than HEALTH gets the mana text.
    /// </summary>
    public RegenerationEffect.RegenerationTypes RegenerationType;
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
        string text = "";
        if (RegenerationType == RegenerationEffect.RegenerationTypes.HEALTH)
        {
            text = textManager.GetTextByID("HEALTHREGENERATION_CLEANSE_DESCRIPTION");
        }
        else
        {
            text = textManager.GetTextByID("MANAREGENERATION_CLEANSE_DESCRIPTION");
        }

        return text;
    }

    public override UtilityClass.EffectTypes GetEffectType()
    {
        return UtilityClass.EffectTypes.CLEANSE;
    }

    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        // A character that occupies more than one tile appears in several entries of targets; this
        // list keeps it from being processed twice.
        List<BattleCharacter> alreadyProcessedBattleCharacters = new List<BattleCharacter>();

        foreach (BattleMapTile battleMapTile in targets)
        {
            if (battleMapTile.GetBattleCharacter() != null && !alreadyProcessedBattleCharacters.Contains(battleMapTile.GetBattleCharacter()))
            {
                alreadyProcessedBattleCharacters.Add(battleMapTile.GetBattleCharacter());
                // Cast assumes every status reporting the REGENERATION type is a
                // RegenerationEffect; any other class with that type would make Cast throw
                // InvalidCastException. ToList copies the matches, so removing them from the
                // character below does not disturb this loop.
                List<RegenerationEffect> affectedStatuses = battleMapTile.GetBattleCharacter().GetStatusEffects().Where(effect => effect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.REGENERATION).Cast<RegenerationEffect>().ToList();

                if (affectedStatuses != null)
                {
                    foreach (RegenerationEffect StatusEffect in affectedStatuses)
                    {
                        // Only statuses of the same kind are removed, so a health cleanse leaves
                        // mana regeneration in place.
                        if (StatusEffect.RegenerationType == RegenerationType)
                        {
                            battleMapTile.GetBattleCharacter().RemoveStatusEffect(StatusEffect, false, false);
                        }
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

    public override int GetPossibleDamage(UtilityClass.DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        return 0;
    }
}
