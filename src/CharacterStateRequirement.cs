/*
 * Requirement asset that passes a character whose current state equals the one configured state;
 * database, party, relationship and battle targets always fail.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New CharacterStateRequirement", menuName = "Requirement/CharacterStateRequirement")]
public class CharacterStateRequirement : SingleRequirement
{
    public Character.CharacterStates CharacterState;
    public override bool DoesFulfillRequirement(Character character)
    {
        return character.GetCurrentCharacterState() == CharacterState;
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
    /// The second character plays no part; the result is the single-character check.
    /// </summary>
    public override bool DoesFullFillRequirement(Character character, Character relatedCharacter)
    {
        return DoesFulfillRequirement(character);
    }

    public override RequirementTypes GetRequirementType()
    {
        return RequirementTypes.CHARACTER_STATE_REQUIREMENT;
    }
}
