/*
 * Removes effects from each distinct character on the target tiles. It removes every
 * damage-over-time effect whose DotType is in DotTypes and every simple status effect whose type
 * is in SimpleStatusEffectTypes. The two lists are checked independently, and an empty list skips
 * its pass. Only DotTypes feed the description, with one localized line per listed type. The
 * caster is never read, so the caster-less overload forwards null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static BattleCharacter;
using static StatusEffectDot;
using static UtilityClass;

[CreateAssetMenu(fileName = "New DotCleanseEffect", menuName = "Effects/DotCleanseEffect")]
public class DotCleanseEffect : BaseEffect
{
    /// <summary>
    /// Each entry removes every matching DOT effect on a target, not just one.
    /// </summary>
    public List<DotTypes> DotTypes = new List<DotTypes>();
    public List<SimpleStatusEffect.SimpleStatusEffectTypes> SimpleStatusEffectTypes = new List<SimpleStatusEffect.SimpleStatusEffectTypes>();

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
        string description = "";

        GameText gameText = textManager.GetGameTextByID("CLEANSEEFFECT_DESCRIPTION_TEXT");

        // Example: two listed types give two lines joined by "\n". An empty DotTypes list gives an
        // empty description even when simple types are listed.
        foreach (DotTypes dotType in DotTypes)
        {
            if (description != "")
            {
                description += "\n";
            }

            description += gameText.GetText(textManager.CurrentLanguage, new List<VariableReplacer>() { new VariableReplacer("#STATUSEFFECT", textManager.GetDotDescription(dotType)) });
        }

        return description;
    }

    public override EffectTypes GetEffectType()
    {
        return EffectTypes.CLEANSE;
    }

    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, AttackResults attackResult = AttackResults.HIT, bool potion = false)
    {
        List<BattleCharacter> alreadyGoneOverBattleCharacters = new List<BattleCharacter>();

        foreach (BattleMapTile target in targets)
        {
            if (target.GetBattleCharacter() != null)
            {
                // A character reached through several tiles is cleansed once.
                if (!alreadyGoneOverBattleCharacters.Contains(target.GetBattleCharacter()))
                {
                    alreadyGoneOverBattleCharacters.Add(target.GetBattleCharacter());

                    if (DotTypes.Count > 0)
                    {
                        // The effects are filtered by status type before the cast, so every effect
                        // reported as DOT must be a StatusEffectDot. ToList builds a separate
                        // list, so RemoveStatusEffect changing the character's effects does not
                        // alter the list being looped over.
                        List<StatusEffectDot> statusEffectDots = target.GetBattleCharacter().GetStatusEffects().Where(effect => effect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.DOT).Cast<StatusEffectDot>().ToList();
                        if (statusEffectDots != null)
                        {
                            foreach (StatusEffectDot statusEffect in statusEffectDots)
                            {
                                if (DotTypes.Contains(statusEffect.DotType))
                                {
                                    target.GetBattleCharacter().RemoveStatusEffect(statusEffect, false, false);
                                }
                            }
                        }
                    }

                    if (SimpleStatusEffectTypes.Count > 0)
                    {
                        // Same separate-list pattern as the DOT pass. Every effect reported as
                        // SIMPLE must be a SimpleStatusEffect.
                        List<SimpleStatusEffect> simpleStatusEffects = target.GetBattleCharacter().GetStatusEffects().Where(effect => effect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE).Cast<SimpleStatusEffect>().ToList();
                        if (simpleStatusEffects != null)
                        {
                            foreach (SimpleStatusEffect statusEffect in simpleStatusEffects)
                            {
                                if (SimpleStatusEffectTypes.Contains(statusEffect.SimpleStatusEffectType))
                                {
                                    target.GetBattleCharacter().RemoveStatusEffect(statusEffect, false, false);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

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

    /// <summary>
    /// The cleanse never reads Caster, so null is passed.
    /// </summary>
    public override void TriggerEffect(List<BattleMapTile> targets, AttackResults attackResult = AttackResults.HIT, bool potion = false)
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

    public override int GetPossibleDamage(DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        return 0;
    }
}
