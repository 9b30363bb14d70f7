/*
 * Raises morale by an amount based on the target's charisma and the assignee's morale multiplier,
 * with random variance. The untargeted overload applies this to every living character.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "CampingActionEffectMoraleRestoration", menuName = "Camping/CampingActionEffectMoraleRestoration")]
public class CampingActionEffectMoraleRestoration : CampingActionEffect
{
	public MoraleRestoration MoraleRestoration;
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
        // The base amount is scaled by 100% plus or minus a random percentage within Variance. For
        // example, a base of 20 with Variance 10 gives about 18 to 22 after rounding.
        int amount = Mathf.RoundToInt(UtilityClass.GetMoraleRestorationAmount(MoraleRestoration, character.getCharisma(), assignee.GetMoraleRestoreMultiplier()) * ((100f + Random.Range(-MoraleRestoration.Variance, MoraleRestoration.Variance)) / 100f));
        character.IncreaseMorale(amount);
        return new List<Character>() { character };
    }
}
