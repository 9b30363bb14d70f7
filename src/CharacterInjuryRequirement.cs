/*
 * Requirement asset that a character passes when its current injury state matches any state in the
 * configured list; database, party, relationship and battle targets always fail.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New CharacterInjuryRequirement", menuName = "Requirement/CharacterInjuryRequirement")]
public class CharacterInjuryRequirement : SingleRequirement
{
    public List<Character.InjuryStates> InjuryStates;
    /// <summary>
    /// An empty list, or one with no matching state, returns false.
    /// </summary>
    public override bool DoesFulfillRequirement(Character character)
    {
        foreach (Character.InjuryStates injuryState in InjuryStates)
        {
            if (character.GetInjuryState() == injuryState)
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

    /// <summary>
    /// The related character is ignored; only the first character's injury state decides.
    /// </summary>
    public override bool DoesFullFillRequirement(Character character, Character relatedCharacter)
    {
        return DoesFulfillRequirement(character);
    }

    public override RequirementTypes GetRequirementType()
    {
        return RequirementTypes.INJURY_REQUIREMENT;
    }
}
