/*
 * Requirement met when a character has at least one of the listed traits, looked up by trait ID;
 * all other contexts return false.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New TraitRequirement", menuName = "Requirement/TraitRequirement")]
public class TraitRequirement : SingleRequirement
{
    public List<Trait> Traits;
    public bool IgnoreNGPCharacters;

    /// <summary>
    /// With IgnoreNGPCharacters set, an NGP character never matches, and an empty list returns
    /// false. Example: if Traits holds two traits and the character has only the second, the check
    /// returns true on the second pass.
    /// </summary>
    public override bool DoesFulfillRequirement(Character character)
    {
        foreach (Trait trait in Traits)
        {
            if (!IgnoreNGPCharacters || (!character.NGPCharacter))
            {
                if (character.GetTrait(trait.ID) != null)
                {
                    return true;
                }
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
        return RequirementTypes.TRAIT_REQUIREMENT;
    }

    /// <summary>
    /// Flags a requirement with no traits, since it could never be met.
    /// </summary>
    private void OnValidate()
    {
        if (Traits == null || Traits.Count == 0)
        {
            Debug.LogError(name + " is missing trait requirements");
        }
    }
}
