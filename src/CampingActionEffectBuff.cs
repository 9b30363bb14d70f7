/*
 * Applies a set of status effects for a number of encounters. The untargeted overload applies the
 * targeted one to every living character and collects them. The targeted overload clones each
 * configured status effect, marks the assignee as its source, and bundles the clones with Duration
 * and the action's icon. It then adds that bundle to the character.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New CampingAction", menuName = "Camping/CampingActionBuff")]
public class CampingActionEffectBuff : CampingActionEffect
{
	public List<StatusEffect> StatusEffects;
	public int Duration;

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
		List<StatusEffect> statusEffects = new List<StatusEffect>();
		foreach(StatusEffect statusEffect_Prefab in StatusEffects)
		{
			// Instantiate clones the asset, so setting the source alters only this copy and not
			// the shared prefab.
			StatusEffect statusEffect = Instantiate(statusEffect_Prefab);
			statusEffect.SetSource(assignee);
			statusEffects.Add(statusEffect);
		}
		QuestMapStatusEffect questMapStatusEffect = new QuestMapStatusEffect(QuestMapStatusEffect.DurationTypes.ENCOUNTER, Duration, campingAction.Icon, statusEffects);
        character.AddQuestMapStatusEffect(questMapStatusEffect);
        return new List<Character>() { character };
    }
}
