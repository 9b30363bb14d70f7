/*
 * A requirement that looks only at the database's current vigor compared with RequiredAmount;
 * every other overload returns false, so it can only be met in a database context.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New VigorRequirement", menuName = "Requirement/VigorRequirement")]
public class VigorRequirement : SingleRequirement
{
    public int RequiredAmount;

    public override bool DoesFulfillRequirement(Character character)
    {
        return false;
    }

    public override bool DoesFulfillRequirement(Database database)
    {
        // The comparison includes the amount itself: with vigor 5 and RequiredAmount 5, the
        // requirement is met.
        return database.CurrentVigor >= RequiredAmount;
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
        return false;
    }

    public override RequirementTypes GetRequirementType()
    {
        return RequirementTypes.VIGOR_REQUIREMENT;
    }
}
