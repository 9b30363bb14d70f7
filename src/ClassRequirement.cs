/*
 * Requirement asset that passes a character whose class matches any class in the list; database,
 * party, relationship and battle targets always fail.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New ClassRequirement", menuName = "Requirement/ClassRequirements")]
public class ClassRequirement : SingleRequirement
{
    public List<CharacterClass> CharacterClassRequirements;

    public override bool DoesFulfillRequirement(Character character)
    {
        foreach (CharacterClass characterClass in CharacterClassRequirements)
        {
            // Classes are compared by ID rather than by reference, so a separate instance with the
            // same ID still matches. An empty list yields false.
            if(character.CharacterClass.ID == characterClass.ID)
            {
                return true;
            }
        }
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
        return RequirementTypes.CLASS;
    }
}
