/*
 * Requirement met when a character's current mood is one of the listed moods. Every other context
 * returns false, and the two-character check ignores the related character.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New MoodRequirement", menuName = "Requirement/MoodRequirement")]
public class MoodRequirement : SingleRequirement
{
    public List<Character.Moods> Moods;

    public override bool DoesFulfillRequirement(Character character)
    {
        // An empty list never matches.
        return Moods.Contains(character.GetCurrentMood());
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
        return RequirementTypes.MOOD_REQUIREMENT;
    }
}
