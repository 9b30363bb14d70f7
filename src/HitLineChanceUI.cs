/*
 * Shows one line of an attack preview: a localized label from TextKey and GameText, followed by a
 * number and "%". HitChanceType decides which number SetHitChance computes: hit chance comes from
 * the target, crit chance from the attacker, and debuff chance from a matching status effect in
 * the skill. SNEAK_ATTACK only switches the line on or off. SetHitChanceChain and
 * SetConsumableHitChance are separate entry points for chain attacks and consumables. Each entry
 * point activates the object first, and a branch may then hide it when its value does not apply.
 */
using UnityEngine.Localization;
using UnityEngine;
using TMPro;
using UnityEngine.Localization.Settings;

public class HitLineChanceUI : MonoBehaviour
{
    public TextMeshProUGUI ChanceText;
    public LocalizedString TextKey;
    public GameText.GameTextStruct GameText;
    
    
    /// <summary>
    /// Set per instance, so each preview line shows one kind of chance. A line set to CHAIN only
    /// gets a number through SetHitChanceChain.
    /// </summary>
    public HitChanceTypes HitChanceType;
    /// <summary>
    /// Shows the attacker's chain-attack chance against the target, with the aggressor passed
    /// through. Unlike SetHitChance, the value is not clamped to 0..100 before it is shown.
    /// </summary>
    public void SetHitChanceChain(BattleCharacter aggressor, BattleCharacter attacker, BattleCharacter target, ActiveSkill skill, TextManager textManager)
    {
        
        int chanceToHit = attacker.GetChainAttackChance(aggressor, target);


        ChanceText.text = UtilityClass.GetLocalizedStringTextWithVariables(TextKey, GameText) + chanceToHit + "%";
        gameObject.SetActive(true);


    }



    public void SetHitChance(BattleCharacter attacker, BattleCharacter target, ActiveSkill skill, TextManager textManager)
    {
        // Activating first matters: the branches below may call SetActive(false), and activating
        // afterwards would undo that.
        gameObject.SetActive(true);
        int chanceToHit = 0;
        StatusEffect statusEffect;
        switch (HitChanceType)
        {
            case HitChanceTypes.HIT:
                chanceToHit = target.GetHitChance(attacker, attacker.BattleMapTiles, skill, true);
            break;
            // When the skill is not crit-relevant, the line is hidden and chanceToHit stays 0. The
            // text below is still written, as the label plus "0%".
            case HitChanceTypes.CRIT:
                if (skill.IsSkillCritRelevant())
                {
                    chanceToHit = attacker.GetTotalCritChance(target, skill);
                }
                else
                {
                    gameObject.SetActive(false); 
                }
            
                break;
            case HitChanceTypes.SNEAK_ATTACK:
                // The sneak-attack line carries no number. The return skips both the clamping and
                // the text update, so ChanceText keeps whatever it held before.
                if (!UtilityClass.IsSneakAttack(attacker, target, skill))
                {
                    gameObject.SetActive(false); 
                }

                return;
            default:
                // Status effect cases: the first matching effect wins; STUN matches simple stun
                // effects, BLEEDING matches bleeding damage over time and POISON matches
                // poison.
                statusEffect = null;
                // The default branch also serves CHAIN. For CHAIN the STUN test is false and
                // neither DOT test matches, so statusEffect stays null and the line is hidden.
                foreach (BaseEffect baseEffect in skill.GetSkillEffects(attacker, false))
                {
                    if (baseEffect.GetEffectType() == UtilityClass.EffectTypes.DEBUFF)
                    {
                        // A DEBUFF effect type is taken to mean the object is a DebuffEffect. Its
                        // StatusEffects list is the only place searched.
                        foreach (StatusEffect statEffect in (baseEffect as DebuffEffect).StatusEffects)
                        {
                            if (HitChanceType ==  HitChanceTypes.STUN)
                            {
                                if (statEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE && (statEffect as SimpleStatusEffect).SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.STUNNED)
                                {
                                    // Instantiate clones the effect. SetSource below then changes
                                    // the copy and leaves the effect stored in the skill as it
                                    // was.
                                    statusEffect = Instantiate(statEffect);
                                }
                            }
                            else if (statEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.DOT)
                            {
                                StatusEffectDot dotEffect = statEffect as StatusEffectDot;
                                // && binds tighter than ||, so this reads as (bleeding and
                                // BLEEDING) or (poison and POISON).
                                if (dotEffect.DotType == StatusEffectDot.DotTypes.BLEEDING && HitChanceType == HitChanceTypes.BLEEDING || dotEffect.DotType == StatusEffectDot.DotTypes.POISON && HitChanceType == HitChanceTypes.POISON)
                                {
                                    statusEffect = Instantiate(statEffect);
                                }
                            }
                        }
                    }
                    
                    // The outer loop stops at the first debuff that produced a match. The inner
                    // loop does not stop, so within that debuff the last matching status effect is
                    // the one kept.
                    if (statusEffect != null)
                    {
                        break;
                    }
                }
                
                if (statusEffect != null)
                {
                    // The source is set on the copy before GetDebuffChance is called, so the query
                    // sees the attacker as the effect's origin.
                    statusEffect.SetSource(attacker);

                    chanceToHit = target.GetDebuffChance(statusEffect);
                }
                else
                {
                    gameObject.SetActive(false); 
                }
          
            
            
            
                break;
        }
        
        // Clamps to 0..100 for display; for example, 130 shows as 100% and -5 shows as 0%.
        if (chanceToHit < 0)
        {
            chanceToHit = 0;
        }
        else if (chanceToHit > 100)
        {
            chanceToHit = 100;
        }

        ChanceText.text = UtilityClass.GetLocalizedStringTextWithVariables(TextKey, GameText)  + chanceToHit + "%";
    }

    /// <summary>
    /// For consumables, only the HIT line is shown, and it always reads 100%. Every other type is
    /// hidden, but its text is still set to the label plus "0%".
    /// </summary>
    public void SetConsumableHitChance(TextManager textManager)
    {
        gameObject.SetActive(true);
        int chanceToHit = 0;
        switch (HitChanceType)
        {
            case HitChanceTypes.HIT:
                chanceToHit = 100;
                break;
            default:
                gameObject.SetActive(false);
                break;
        }

        ChanceText.text = UtilityClass.GetLocalizedStringTextWithVariables(TextKey, GameText)  + chanceToHit + "%";
        
    }
    

    /// <summary>
    /// CHAIN is handled by SetHitChanceChain. In SetHitChance it falls into the default branch and
    /// ends up hidden.
    /// </summary>
    public enum HitChanceTypes
    {
        HIT ,
        
        CRIT,
        BLEEDING,
        POISON,
        STUN,
        CHAIN,
        SNEAK_ATTACK


    }
}
