/*
 * Defines a buff as an asset that holds a list of status-effect templates and hands out Unity
 * clones of them, so duration changes land on the copies and not on the templates. The description
 * paths clone each template through GetStatusEffectInstance, where support mastery adds one turn,
 * and join the non-empty texts. The battle path with a caster clones the templates per target
 * tile, adds duration bonuses from metamagic, a hero trait, the target's potion savant and the
 * caster's support mastery, and applies them once to each distinct character. The quest-map path
 * wraps the clones in one encounter-long QuestMapStatusEffect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[CreateAssetMenu(fileName = "New BuffEffect", menuName = "Effects/BuffEffect")]
public class BuffEffect : BaseEffect
{
    public List<StatusEffect> StatusEffects;

    /// <summary>
    /// The base character is passed as the only character, so the support-mastery check in
    /// GetStatusEffectInstance reads it.
    /// </summary>
    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetDescription(baseCharacter, null, textManager);
    }

    /// <summary>
    /// Joins each clone's text with a newline only between non-empty entries: if three templates
    /// give "A", "" and "C", the result is "A\nC". An empty StatusEffects list gives "".
    /// </summary>
    public string GetDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        string desc = "";
        foreach (StatusEffect statusEffect in StatusEffects)
        {
            string statusDesc = GetStatusEffectInstance(statusEffect, baseCharacter, battleCharacter).getStatusDescription(baseCharacter, battleCharacter, textManager);
            if (statusDesc != "")
            {
                if (desc != "")
                    desc += "\n";
                desc += statusDesc;
            }
        }
        return desc;
    }

    /// <summary>
    /// The battle character is checked before the base character, so its passive wins when both are
    /// given. A template of duration 3 becomes 4 when support mastery is found; with both arguments
    /// null the clone keeps the template's duration.
    /// </summary>
    private StatusEffect GetStatusEffectInstance(StatusEffect statusEffect, BaseCharacter baseCharacter, BattleCharacter battleCharacter)
    {
        StatusEffect instance  = Instantiate(statusEffect);
        SimplePassiveSkill simplePassiveSkill = null;
        if (battleCharacter != null)
        {
            simplePassiveSkill = battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SUPPORT_MASTERY);
        }
        else if (baseCharacter != null)
        {
            simplePassiveSkill = baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SUPPORT_MASTERY);
        }
        if (simplePassiveSkill != null)
        {
            instance.SetDuration(instance.GetDuration() + 1);
        }
        return instance;
    }

    /// <summary>
    /// The battle character is passed as the only character, so the helper reads the
    /// support-mastery passive from it.
    /// </summary>
    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetDescription(null, battleCharacter, textManager);
    }

    public override UtilityClass.EffectTypes GetEffectType()
    {
        return UtilityClass.EffectTypes.BUFF;
    }

    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        // An empty target list does nothing at all, including the hero's buff counter.
        if (targets.Count > 0)
        {
            GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
            List<UtilityClass.BattleStats> modifiedBattleStats = new List<UtilityClass.BattleStats>();
            List<BattleCharacter> addedBattleCharacters = new List<BattleCharacter>();
            SimpleStatusEffect increasedEffectDurationMetamagic = null;
            // Extend metamagic counts only for arcane or divine skills and never for potions.
            if (Caster.CurrentSkillToExecute != null)
            {
                if (Caster.CurrentSkillToExecute.ActiveSkillType == BaseSkill.ActiveSkillTypes.ARCANE
                    || Caster.CurrentSkillToExecute.ActiveSkillType == BaseSkill.ActiveSkillTypes.DIVINE)
                {
                    if (!potion)
                    {
                        increasedEffectDurationMetamagic = Caster.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.METAMAGIC_EXTEND);
                    }
                }
            }

            foreach (BattleMapTile battleMapTile in targets)
            {
                // A fresh list per tile gives each target its own clones, so no two characters
                // share a status-effect object.
                List<StatusEffect> modifiedStatusEffects = new List<StatusEffect>();

                SimplePassiveSkill potionSavant = null;
                // Potion savant is read from the target, not the caster, so the bonus depends on
                // who drinks or receives the potion.
                if (potion && battleMapTile.GetBattleCharacter() != null)
                {
                    potionSavant = battleMapTile.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.POTION_SAVANT);
                }
                foreach (StatusEffect statusEffect in StatusEffects)
                {

                    // The caster's support mastery is added by the check further down, so the
                    // helper gets no character here and the passive grants +1, as in descriptions.
                    StatusEffect modifiedStatusEffect = GetStatusEffectInstance(statusEffect, null, null);
                    modifiedStatusEffect.SetSource(Caster);
                    // Bonuses add up: a base of 3 with metamagic (+2), the trait (+1), potion
                    // savant of magnitude 1 and support mastery (+1) gives 8. Only the trait bonus
                    // is skipped for infinite effects.
                    int duration = modifiedStatusEffect.GetDuration();
                    if (increasedEffectDurationMetamagic != null)
                    {
                        duration += 2;
                    }
                    if (Caster.IsCharacterHero())
                    {
                        // The cast assumes a hero's base character is a Character. The trait is
                        // looked up by a fixed id.
                        if (((Caster.GetBaseCharacter()) as Character).GetTrait("940c5eaf-e7a1-48f7-98c7-7fa38d926ecc") != null)
                        {
                            if (!modifiedStatusEffect.IsInfinte())
                            {
                                duration += 1;
                            }
                        }
                    }
                    if (potionSavant != null)
                    {
                        duration += potionSavant.Magnitude;
                    }
                    if (Caster.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SUPPORT_MASTERY) != null)
                    {
                        duration += 1;
                    }
                    modifiedStatusEffect.SetDuration(duration);
                    modifiedStatusEffects.Add(modifiedStatusEffect);
                }
                // A character standing on several tiles gets the effects only once. Clones built
                // for empty tiles or for repeat tiles are dropped.
                if (battleMapTile.GetBattleCharacter() != null && !addedBattleCharacters.Contains(battleMapTile.GetBattleCharacter()))
                {
                    addedBattleCharacters.Add(battleMapTile.GetBattleCharacter());
                    battleMapTile.GetBattleCharacter().AddEffects(modifiedStatusEffects, false, false);
                }

            }
            // The spent metamagic status is queued once for removal at the next end of turn.
            if (increasedEffectDurationMetamagic != null && !Caster.StatusEffectsToRemoveOnAnyEndTurn.Contains(increasedEffectDurationMetamagic))
            {
                Caster.StatusEffectsToRemoveOnAnyEndTurn.Add(increasedEffectDurationMetamagic);
            }
            if (Caster.IsCharacterHero())
            {
                Character heroCharacter = Caster.GetBaseCharacter() as Character;
                // The counter grows by the number of tiles, which counts empty and repeat tiles as
                // well.
                heroCharacter.BuffAmount += targets.Count;
                Caster.BattleManager.EventManager.triggerEvent(Event.EventTypes.UPDATE_ACHIEVEMENTS, new List<InfoObject>()
                    { new InfoObject { infoObject = heroCharacter, InfoType = InfoObject.InfoTypes.CHARACTER1 } });
            }
        }
    }

    /// <summary>
    /// The helper gets no character here, so no support-mastery bonus applies and only potion
    /// savant adds duration. StatusEffects must not be empty, because the first template's sprite
    /// is read by index.
    /// </summary>
    public override void TriggerEffect(Character character, bool potion)
    {
        List<StatusEffect> modifiedStatusEffects = new List<StatusEffect>();

        SimplePassiveSkill potionSavant = null;
        if (potion)
        {
            potionSavant = character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.POTION_SAVANT);
        }
        foreach (StatusEffect statusEffect in StatusEffects)
        {

            StatusEffect modifiedStatusEffect = GetStatusEffectInstance(statusEffect, null, null);
            if (potionSavant != null)
            {
                modifiedStatusEffect.SetDuration(modifiedStatusEffect.GetDuration() + potionSavant.Magnitude);
            }
            modifiedStatusEffects.Add(modifiedStatusEffect);
        }
        QuestMapStatusEffect questMapStatusEffect = new QuestMapStatusEffect(QuestMapStatusEffect.DurationTypes.ENCOUNTER, 1, StatusEffects[0].Sprite, modifiedStatusEffects);

        character.AddQuestMapStatusEffect(questMapStatusEffect);
    }

    public override bool IsCritRelevant()
    {
        return false;
    }

    public override void HandleMultisizeTargets()
    {
    }

    /// <summary>
    /// Caster-free battle path: it has no caster bonuses, copies templates with Instantiate
    /// directly and adds only the target's potion-savant magnitude.
    /// </summary>
    public override void TriggerEffect(List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        List<BattleCharacter> addedBattleCharacters = new List<BattleCharacter>();

        foreach (BattleMapTile battleMapTile in targets)
        {
            SimplePassiveSkill potionSavant = null;
            if (potion && battleMapTile.GetBattleCharacter() != null)
            {
                potionSavant = battleMapTile.GetBattleCharacter().GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.POTION_SAVANT);
            }
            List<StatusEffect> modifiedStatusEffects = new List<StatusEffect>();
            foreach (StatusEffect statusEffect in StatusEffects)
            {

                StatusEffect instance = Instantiate(statusEffect);
                if (potionSavant != null)
                {
                    instance.SetDuration(instance.GetDuration() + potionSavant.Magnitude);
                }
                modifiedStatusEffects.Add(instance);
            }
            if (battleMapTile.GetBattleCharacter() != null && !addedBattleCharacters.Contains(battleMapTile.GetBattleCharacter()))
            {
                addedBattleCharacters.Add(battleMapTile.GetBattleCharacter());
                battleMapTile.GetBattleCharacter().AddEffects(modifiedStatusEffects, false, false);
            }
        }
    }

    /// <summary>
    /// Flattens the templates: an aura adds its own list one level deep, an add-skill-effects entry
    /// recurses through each additional effect's GetContainingStatusEffects, and anything else adds
    /// itself.
    /// </summary>
    public override List<StatusEffect> GetContainingStatusEffects()
    {
        List<StatusEffect> results = new List<StatusEffect>();
        foreach (StatusEffect statusEffect in StatusEffects)
        {
            if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.AURA)
            {
                AuraEffect auraEffect = statusEffect as AuraEffect;
                results.AddRange(auraEffect.StatusEffects);
            }
            else if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.ADD_EFFECTS_TO_SKILL)
            {
                AddSkillEffectsEffect addSkillEffectsEffect = statusEffect as AddSkillEffectsEffect;
                foreach (BaseEffect addEffect in addSkillEffectsEffect.GetAdditionalEffects())
                {
                    results.AddRange(addEffect.GetContainingStatusEffects());
                }
            }
            else
                results.Add(statusEffect);
        }
        return results;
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
