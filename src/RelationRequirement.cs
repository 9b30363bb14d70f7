/*
 * Passes only for a relationship whose current stage is one of RelationStages. Every other
 * overload returns false, including the two-character overload, which delegates to the character
 * overload.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New RelationRequirement", menuName = "Requirement/RelationRequirement")]
public class RelationRequirement : SingleRequirement
{
    public List<RelationShip.RelationStages> RelationStages;

    public override bool DoesFulfillRequirement(Character character)
    {
        return false;
    }

    public override bool DoesFulfillRequirement(Database database)
    {
        return false;
    }

    public override bool DoesFulfillRequirement(AdventurerParty adventurerParty)
    {
        return false;
    }

    /// <summary>
    /// An empty RelationStages list makes this return false for every relationship. Listing a stage
    /// more than once has no effect.
    /// </summary>
    public override bool DoesFulfillRequirement(RelationShip relationShip)
    {
        return RelationStages.Contains(relationShip.GetCurrentRelationStage());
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
        return RequirementTypes.RELATIONSHIP_REQUIREMENT;
    }


}
