/*
 * Requirement that only a database can satisfy, by passing StoryPoint and MinDaysAfter to its
 * StoryPointReached check; the character, party, relationship and battle checks always return
 * false.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New StoryPointRequirement", menuName = "Requirement/StoryPointRequirement")]
public class StoryPointRequirement : SingleRequirement
{
    public StoryManager.StoryPoints StoryPoint;
    public int MinDaysAfter;
    public override bool DoesFulfillRequirement(Character character)
    {
        return false;
    }

    public override bool DoesFulfillRequirement(Database database)
    {
        return database.StoryPointReached(StoryPoint,MinDaysAfter);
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

    /// <summary>
    /// Forwards to the single-character check, so this pair check is always false too.
    /// </summary>
    public override bool DoesFullFillRequirement(Character character, Character relatedCharacter)
    {
        return DoesFulfillRequirement(character);
    }

    public override RequirementTypes GetRequirementType()
    {
        return RequirementTypes.STORYPOINT_REQUIREMENT;
    }
}
