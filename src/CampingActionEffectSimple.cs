/*
 * Carries out one of several simple camp effects chosen by CampingActionEffectSimpleType. The
 * untargeted overload handles the ambush, supplies and story cases. The targeted overload handles
 * the ambush and encourage cases. Any type an overload does not handle does nothing and returns an
 * empty list, so CampingAction.GetTargets falls back to the assigned character.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New CampingActionEffectSimple", menuName = "Camping/CampingActionEffectSimple")]
public class CampingActionEffectSimple : CampingActionEffect
{
    /// <summary>
    /// The relationship change recorded between the assignee and each other living character when
    /// stories are told.
    /// </summary>
    public RelationShipChange SharedStoriesChange;
    public enum CampingActionEffectSimpleTypes
	{
		REDUCE_AMBUSH_CHANCE,
		NO_SUPPLIES_NEEDED,
		ENCOURAGE,
        TELL_STORIES
	}
	/// <summary>
	/// Used as the ambush-chance reduction and as the base morale gain for ENCOURAGE.
	/// </summary>
	[SerializeField]
	protected int Magnitude;
	public CampingActionEffectSimpleTypes CampingActionEffectSimpleType;

    public override List<Character> ApplyEffect(Character assignee, QuestMapManager questMapManager, CampingAction campingAction)
    {
        List<Character> ret = new List<Character>();
        switch (CampingActionEffectSimpleType)
        {
            case CampingActionEffectSimpleTypes.REDUCE_AMBUSH_CHANCE:
                questMapManager.ReduceAmbushChance(Magnitude);
                break;
            case CampingActionEffectSimpleTypes.NO_SUPPLIES_NEEDED:
                // This only clears a flag on the camping UI.
                questMapManager.CampingUI.SuppliesNeeded = false;
                break;
            case CampingActionEffectSimpleTypes.TELL_STORIES:
                foreach (Character character in questMapManager.GetLivingCharacters())
                {
                    // The assignee is skipped, so it gains no relationship with itself and is not
                    // in the returned list.
                    if (assignee != character)
                    {
                        // A relationship is created here if the pair has none yet.
                        UtilityClass.GetOrCreateRelationship(assignee, character, questMapManager.GlobalDatabase).AddRelationshipChange(SharedStoriesChange, questMapManager.EventManager);
                        ret.Add(character);
                    }
                }
                break;
        }
        return ret;
    }
    public override List<Character> ApplyEffect(Character assignee, Character character, CampingAction campingAction, QuestMapManager questMapManager)
    {
        List<Character> ret = new List<Character>();
        switch (CampingActionEffectSimpleType)
        {
            case CampingActionEffectSimpleTypes.REDUCE_AMBUSH_CHANCE:
                questMapManager.ReduceAmbushChance(Magnitude);
                break;
            case CampingActionEffectSimpleTypes.ENCOURAGE:
                RelationShip relationship = UtilityClass.GetOrCreateRelationship(assignee, character, questMapManager.GlobalDatabase);
                // The morale gain grows with relationship stage by 1, 2, 3, 4 or 6 times
                // Magnitude, scaled by the assignee's multiplier. For example, Magnitude 5, a
                // multiplier of 1.2 and FRIEND give RoundToInt(18) = 18.
                switch (relationship.RelationStage)
                {
                    case RelationShip.RelationStages.RIVAL:
                        character.IncreaseMorale(Mathf.RoundToInt(Magnitude * assignee.GetMoraleRestoreMultiplier()));
                        break;
                    case RelationShip.RelationStages.AQUAINTANCE:
                        character.IncreaseMorale(Mathf.RoundToInt(Magnitude * 2 * assignee.GetMoraleRestoreMultiplier()));
                        break;
                    case RelationShip.RelationStages.FRIEND:
                        character.IncreaseMorale(Mathf.RoundToInt(Magnitude * 3 * assignee.GetMoraleRestoreMultiplier()));
                        break;
                    case RelationShip.RelationStages.OATHSWORN:
                        character.IncreaseMorale(Mathf.RoundToInt(Magnitude * 4 * assignee.GetMoraleRestoreMultiplier()));
                        break;
                    case RelationShip.RelationStages.LOVER:
                        character.IncreaseMorale(Mathf.RoundToInt(Magnitude * 6 * assignee.GetMoraleRestoreMultiplier()));
                        break;
                    // A nemesis gains no morale but is still returned as the target.
                    case RelationShip.RelationStages.NEMESIS:
                        break;
                }
                ret.Add(character);
                break;
        }
        return ret;
    }

}
