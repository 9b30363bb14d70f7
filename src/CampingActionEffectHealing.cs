/*
 * Restores health or mana, scaled by the magical damage of the action's assigned character. The
 * untargeted overload applies this to every living character, and the targeted overload restores
 * only the given one.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New CampingActionEffectHealing", menuName = "Camping/CampingActionEffectHealing")]
public class CampingActionEffectHealing : CampingActionEffect
{
	public Restoration Restoration;
	public global::Restoration.RestoreTypes RestoreType;

    public override List<Character> ApplyEffect(Character assignee, QuestMapManager questMapManager, CampingAction campingAction)
    {
        List<Character> ret = new List<Character>();
        foreach (Character c in questMapManager.GetLivingCharacters())
        {
            ApplyEffect(assignee, c, campingAction, questMapManager);
            ret.Add(c);
        }
        return ret;
    }

    public override List<Character> ApplyEffect(Character assignee, Character character, CampingAction campingAction, QuestMapManager questMapManager)
	{
        // A RestoreType other than HEALTH or MANA restores nothing, but the character is still
        // returned.
        switch (RestoreType)
        {
            case global::Restoration.RestoreTypes.HEALTH:
                // The amount comes from CampingAction's assigned character, not the assignee
                // parameter, and uses the target's current hitpoints as the base. The HITPOINTS
                // battle stat is passed as the healing cap argument.
                character.HealCharacter(UtilityClass.CalculateRestoration(campingAction.GetAssignedCharacter().GetBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE), Restoration, character.getHitpoints(), 1f, UtilityClass.DamageVariances.RANDOM), character.GetBattleStat(UtilityClass.BattleStats.HITPOINTS));
                break;
            case global::Restoration.RestoreTypes.MANA:
                // Unlike health, mana uses the target's maximum mana as the base value.
                character.IncreaseMana(UtilityClass.CalculateRestoration(campingAction.GetAssignedCharacter().GetBattleStat(UtilityClass.BattleStats.MAGICAL_DAMAGE), Restoration, character.GetMaxMana(), 1f, UtilityClass.DamageVariances.RANDOM));
                break;
        }
        return new List<Character>() { character };
    }
}
