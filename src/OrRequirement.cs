/*
 * Combines child SingleRequirement assets as a logical OR in every evaluation context. Each method
 * returns true at the first child whose result differs from its Not flag, and false if no child
 * does, including when the list is empty. These methods never read the composite's own Not flag; a
 * caller such as ObjectRequirements applies it to the combined result, so a negated OR behaves as
 * NOR.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "New OrRequirement", menuName = "Requirement/OrRequirement")]
public class OrRequirement : SingleRequirement
{
    /// <summary>
    /// Every override iterates this list directly, so a null list makes foreach throw rather than
    /// return false.
    /// </summary>
    public List<SingleRequirement> SingleRequirements;

    public override bool DoesFulfillRequirement(Character character)
    {
        foreach (SingleRequirement singleRequirement in SingleRequirements)
        {
            // A child passes when its result and its Not flag differ. For example, a child that
            // returns false while Not is set counts as a pass and ends the loop with true. If the
            // first call returns false, the child is evaluated again for the second clause.
            if (singleRequirement.DoesFulfillRequirement(character) && !singleRequirement.Not ||
                (!singleRequirement.DoesFulfillRequirement(character) && singleRequirement.Not))
            {
                return true;
            }
        }

        return false;
    }

    public override bool DoesFulfillRequirement(Database database)
    {
        foreach (SingleRequirement singleRequirement in SingleRequirements)
        {
            if (singleRequirement.DoesFulfillRequirement(database) && !singleRequirement.Not || (!singleRequirement.DoesFulfillRequirement(database) && singleRequirement.Not))
            {
                return true;
            }
        }

        return false;
    }

    public override bool DoesFulfillRequirement(AdventurerParty adventurerParty)
    {
        foreach (SingleRequirement singleRequirement in SingleRequirements)
        {
            if (singleRequirement.DoesFulfillRequirement(adventurerParty) && !singleRequirement.Not || (!singleRequirement.DoesFulfillRequirement(adventurerParty) && singleRequirement.Not))
            {
                return true;
            }
        }

        return false;
    }

    public override bool DoesFulfillRequirement(RelationShip relationShip)
    {
        foreach (SingleRequirement singleRequirement in SingleRequirements)
        {
            if (singleRequirement.DoesFulfillRequirement(relationShip) && !singleRequirement.Not || (!singleRequirement.DoesFulfillRequirement(relationShip) && singleRequirement.Not))
            {
                return true;
            }
        }

        return false;
    }

    public override bool DoesFulfillRequirement(BattleManagerV2 battleManagerV2)
    {
        foreach (SingleRequirement singleRequirement in SingleRequirements)
        {
            if (singleRequirement.DoesFulfillRequirement(battleManagerV2) && !singleRequirement.Not || (!singleRequirement.DoesFulfillRequirement(battleManagerV2) && singleRequirement.Not))
            {
                return true;
            }
        }

        return false;
    }
    /// <summary>
    /// The pair overload hands both characters to each child's two-argument check and uses the same
    /// pass rule.
    /// </summary>
    public override bool DoesFullFillRequirement(Character character, Character relatedCharacter)
    {
        foreach (SingleRequirement singleRequirement in SingleRequirements)
        {
            if (singleRequirement.DoesFullFillRequirement(character, relatedCharacter) && !singleRequirement.Not ||
                (!singleRequirement.DoesFullFillRequirement(character, relatedCharacter) && singleRequirement.Not))
            {
                return true;
            }
        }

        return false;
    }

    public override RequirementTypes GetRequirementType()
    {
        return RequirementTypes.OR_REQUIREMENT;
    }
}
