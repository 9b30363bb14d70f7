/*
 * Restores health or mana to the targets that the base class picks by relationship. ActionPossible
 * and ExecuteAction both read targets through GetTargetsByRelationship, which fills its list on
 * the first call and returns that same list while it is non-empty, so the targets that were
 * checked are the ones later restored. Amounts come from UtilityClass.CalculateRestoration, with
 * the actor's magical damage as the base.
 */
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.UI.Image;

[CreateAssetMenu(fileName = "OutActionRestoration", menuName = "OutActions/OutActionRestoration")]
public class OutActionRestoration : OutAction
{
    public Restoration Restoration;
    public enum RestorationTypes
    {
        HEALTH,
        MANA 
    }
    public RestorationTypes RestorationType;

    /// <summary>
    /// Returns true as soon as one target is below its maximum for the chosen resource, and an
    /// empty target list gives false. For example, with one target at full health and one at 40 of
    /// 100 hit points, a HEALTH action is possible.
    /// </summary>
    public override bool ActionPossible(BattleCharacter battleCharacter)
    {
        List<BattleCharacter> battleChars = GetTargetsByRelationship(battleCharacter);
        if (battleChars.Count == 0)
        {
            return false;
        }
        else
        {
            //Check whether if any of the targets need healing
            foreach (BattleCharacter currentTarget in battleChars)
            {
                switch (RestorationType)
                {
                    case RestorationTypes.HEALTH:
                        if (currentTarget.GetCurrentHitPoints() < currentTarget.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS))
                        {
                            return true;
                        }
                        break;
                    case RestorationTypes.MANA:
                        // A target whose base character is not a Character gives null here and is
                        // skipped for mana.
                        Character targetCharacter = currentTarget.GetBaseCharacter() as Character;
                        if(targetCharacter != null && targetCharacter.GetCurrentMana() < targetCharacter.GetMaxMana())
                        {
                            return true;
                        }
                        break;
                }
            }
        }
        return false;

    }

    /// <summary>
    /// Every target in the list is restored, even one already at its maximum, because
    /// ActionPossible only needs one target to be below it.
    /// </summary>
    public override void ExecuteAction(BattleCharacter battleCharacter)
    {
        List<BattleCharacter> battleChars = GetTargetsByRelationship(battleCharacter);
        foreach (BattleCharacter currentTarget in battleChars)
        {
            switch (RestorationType)
            {
                case RestorationTypes.HEALTH:
                    // The target's hit point stat is the maximum passed to the calculation, and
                    // the actor's heal multiplier toward that target scales the amount.
                    currentTarget.healCharacter(
                        UtilityClass.CalculateRestoration(
                            battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE),
                            Restoration,
                            currentTarget.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS),
                            battleCharacter.GetCurrentHealMultiplier(currentTarget),
                            UtilityClass.DamageVariances.RANDOM));
                    break;
                case RestorationTypes.MANA:
                    // Only hero targets get mana, and their restoration uses a fixed multiplier of
                    // 1.
                    if (currentTarget.IsCharacterHero()) //no mana available for enemies
                    {
                        Character targetCharacter = currentTarget.GetBaseCharacter() as Character;
                        currentTarget.RestoreMana(
                          UtilityClass.CalculateRestoration(
                              battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE),
                              Restoration,
                              targetCharacter.GetMaxMana(),
                              1f,
                              UtilityClass.DamageVariances.RANDOM));
                    }
                    break;
            }
        }
    }

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }
}
