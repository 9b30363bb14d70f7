/*
 * Requirement met when a character's current morale state is one of the listed states. Every other
 * context returns false, and the two-character check ignores the related character.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New MoraleRequirement", menuName = "Requirement/MoraleRequirement")]
public class MoraleRequirement : SingleRequirement
{
    public List<Character.MoraleStates> MoraleStates;

    public override bool DoesFulfillRequirement(Character character)
    {
        // An empty list never matches.
        return MoraleStates.Contains(character.GetCurrentMoraleState());
    }

    public override bool DoesFulfillRequirement(Database database)
    {
        return false;
    }

    public override bool DoesFulfillRequirement(AdventurerParty adventurerParty)
    {
        return false;
    }

    public override bool DoesFulfillRequirement(RelationShip relationShip)
    {
        return false;
    }

    public override bool DoesFulfillRequirement(BattleManagerV2 battleManagerV2)
    {
        return false;
    }

    public override bool DoesFullFillRequirement(Character character, Character relatedCharacter)
    {
        return DoesFulfillRequirement(character);
    }

    public override RequirementTypes GetRequirementType()
    {
        return RequirementTypes.MORALE_REQUIREMENT;
    }
}
