/*
 * A requirement that passes only on reputation: the database overload maps the current reputation
 * to a rank and passes when that rank is listed. Every other overload returns false, including the
 * two-character one, which forwards to the single-character check.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(fileName = "New ReputationRequirement", menuName = "Requirement/ReputationRequirement")]
public class ReputationRequirement : SingleRequirement
{
    public List<UtilityClass.ReputationRanks> ReputationRanks;

    public override bool DoesFulfillRequirement(Character character)
    {
        return false;
    }

    public override bool DoesFulfillRequirement(Database database)
    {
        // An empty rank list never passes.
        return ReputationRanks.Contains(UtilityClass.GetReputationRank(database.Reputation));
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
        return RequirementTypes.REPUTATION_RANK_REQUIREMENT;
    }
}
