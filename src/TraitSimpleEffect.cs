/*
 * Trait effect defined by a simple effect type, a potency and an optional mood change or skill.
 * Its description is localized text with #POTENCY and, for SKILL_TRAIT, #SKILL filled in.
 */
using static GameText;
using MyBox;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "TraitSimpleEffect", menuName = "Character/TraitSimpleEffect")]
public class TraitSimpleEffect : TraitEffect
{
    public enum SimpleEffectTypes{SCARED_OF_FIRE,PRETTY,KIND,ARCANE_WEAKNESS,IMPATIENT,GREEDY,BLOODTHIRSTY,
    LUCKY,ORGANIZED,DEATHWISH,GLUTTON,DETERMINED,RATIONALE,OPTIMIST,PESSIMIST,POPULAR,ASCETIC,PACIFIST, MAGICALLY_DEAF, TALENTED_SWORDSMANSHIP, GUILLIBLE
    , TALENTED, SELFISH, FAST_LEARNER, BORING, MASOCHIST, CORPSE_PILFERER, INTIMIDATING, ANIMAL_HATER, CURSED, CREATIVE, LONEWOLF, MERCHANT_EYE
    ,MISASA_COWARD, SKILL_TRAIT, MOODCHANCE, TRUE_LOVE, NOTHING, BORN_LEADER, LOYALFRIEND};

    public LocalizedString EffectDescriptionKey;
    public GameTextStruct EffectDescription;
    public SimpleEffectTypes SimpleEffectType;
    public int Potency;

    /// <summary>
    /// MyBox shows MoodChange only for OPTIMIST, PESSIMIST and MOODCHANCE.
    /// </summary>
    [ConditionalField(nameof(SimpleEffectType),false,SimpleEffectTypes.OPTIMIST,SimpleEffectTypes.PESSIMIST,SimpleEffectTypes.MOODCHANCE)]
    public MoodChange MoodChange;

    /// <summary>
    /// Shown only for SKILL_TRAIT, which is also the only type whose description reads it.
    /// </summary>
    [ConditionalField(nameof(SimpleEffectType), false, SimpleEffectTypes.SKILL_TRAIT)]
    public BaseSkill BaseSkill;

    public override string GetDescription(TextManager textManager, BaseCharacter baseCharacter, BattleCharacter battleCharacter)
    {
        List<VariableReplacer> variableReplaers = new List<VariableReplacer>();
        variableReplaers.Add(new VariableReplacer("#POTENCY", Potency));
        // Only SKILL_TRAIT adds the skill name, so other types never touch BaseSkill.
        if (SimpleEffectType == SimpleEffectTypes.SKILL_TRAIT)
        {
            variableReplaers.Add(new VariableReplacer("#SKILL", BaseSkill.GetName()));
        }

        return UtilityClass.GetLocalizedStringTextWithVariables(EffectDescriptionKey, EffectDescription, variableReplaers);
    }

    private void OnValidate()
    {
        // Reports an effect whose localization key is empty.
        if (EffectDescriptionKey.IsEmpty)
        {
            Debug.LogError(name + ":Is missing key",this);
        }
    }

    public override TraitEffectTypes GetTraitEffectType()
    {
        return TraitEffectTypes.SIMPLE_TRAITEFFECT;
    }
}
