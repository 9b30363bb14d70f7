/*
 * Removes simple status effects of one configured subtype. In battle, it strips matching SIMPLE
 * status effects from each distinct character on the target tiles. On the quest map, it removes
 * matching entries from each of the character's quest-map status groups and drops any group left
 * empty. The caster-less trigger forwards to the battle version with a null caster, which that
 * version never reads. The description inserts the subtype's name into a localized template.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New SimpleStatusCleanseEffect", menuName = "Effects/SimpleStatusCleanseEffect")]
public class SimpleStatusCleanseEffect : BaseEffect
{
    /// <summary>
    /// Every status effect of this subtype is removed, not just one.
    /// </summary>
    public SimpleStatusEffect.SimpleStatusEffectTypes SimpleStatusEffectType;

    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetBaseDescription(textManager);
    }

    public override int GetPossibleDamage(UtilityClass.DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        return 0;
    }

    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetBaseDescription(textManager);
    }

    public string GetBaseDescription(TextManager textManager)
    {
        var statusEffect = new VariableReplacer("#STATUS_EFFECT", textManager.GetSimpleStatusTypeDescription(SimpleStatusEffectType, null));
        return textManager.GetTextByID("SIMPLE_STATUS_CLEANSE_EFFECT_DESCR", new() { statusEffect });
    }

    public override UtilityClass.EffectTypes GetEffectType()
    {
        return UtilityClass.EffectTypes.CLEANSE;
    }

    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        List<BattleCharacter> battleCharacters = new();
        foreach (var tile in targets)
        {
            if (tile.GetBattleCharacter() != null && !battleCharacters.Contains(tile.GetBattleCharacter()))
            {
                battleCharacters.Add(tile.GetBattleCharacter());
                BattleCharacter victim = tile.GetBattleCharacter();
                // The Where filter runs before Cast, so only entries reporting SIMPLE are cast to
                // SimpleStatusEffect. ToList takes a snapshot, so RemoveStatusEffect can change
                // the character's list while the loop runs.
                foreach (SimpleStatusEffect effect in victim.GetStatusEffects().Where(statusEffect => statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE).Cast<SimpleStatusEffect>().ToList())
                {
                    if (effect.SimpleStatusEffectType == this.SimpleStatusEffectType)
                    {
                        victim.RemoveStatusEffect(effect);
                    }
                }
            }
        }
    }

    public override void TriggerEffect(Character character, bool potion)
    {
        List<QuestMapStatusEffect> statusEffectsToRemove = new();
        // The groups are copied first, so RemoveQuestMapStatusEffect can remove a group without
        // breaking this loop.
        statusEffectsToRemove.AddRange(character.GetQuestMapStatusEffects());
        foreach (var questMapStatusEffect in statusEffectsToRemove)
        {
            List<StatusEffect> effectsToRemove = new();
            // The copy lets matching entries be removed from questMapStatusEffect.StatusEffects
            // while they are iterated.
            effectsToRemove.AddRange(questMapStatusEffect.StatusEffects);
            foreach (var effect in effectsToRemove)
            {
                if (effect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
                {
                    if ((effect as SimpleStatusEffect).SimpleStatusEffectType == this.SimpleStatusEffectType)
                    {
                        questMapStatusEffect.StatusEffects.Remove(effect);
                    }
                }
            }
            // A group is dropped only when cleansing left it empty. Groups that still hold other
            // effects stay on the character.
            if (questMapStatusEffect.StatusEffects.Count == 0)
            {
                character.RemoveQuestMapStatusEffect(questMapStatusEffect);
            }
        }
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
        // A null caster is accepted, because the battle trigger uses only the target tiles.
        this.TriggerEffect(null, targets, attackResult, potion);
    }

    public override List<StatusEffect> GetContainingStatusEffects()
    {
        return new();
    }

    public override bool HasDamagingEffect(bool onlyAllyRelevant)
    {
        return false;
    }
}
