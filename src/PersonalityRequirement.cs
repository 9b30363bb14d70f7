/*
 * Tests whether a character's personality has the same ID as the configured Personality. At
 * database level, it tests whether any recruited character matches, or any character at all when
 * AllCharacters is set. Party, relationship and battle contexts always fail, and the pair check
 * looks only at the first character.
 */
using UnityEngine;
using System.Linq;

[CreateAssetMenu(fileName = "New PersonalityRequirement", menuName = "Requirement/PersonalityRequirement")]
public class PersonalityRequirement : SingleRequirement
{
    public Personality Personality;
    public bool AllCharacters;

    public override bool DoesFulfillRequirement(Character character)
    {
        // A missing character or a missing personality fails before the ID comparison is reached.
        if (character == null || character.Personality == null)
        {
            return false;
        }
        return character.Personality.ID == this.Personality.ID;
    }

    public override bool DoesFulfillRequirement(Database database)
    {
        if (AllCharacters)
        {
            // FirstOrDefault followed by a non-null test works as an existence check, so an empty
            // list yields false.
            return database.AllCharacters.FirstOrDefault(character => DoesFulfillRequirement(character)) != null;
        }
        else
        {
            return database.GetRecruitedCharacters().FirstOrDefault(character => DoesFulfillRequirement(character)) != null;
        }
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
        return RequirementTypes.PERSONALITY_REQUIREMENT;
    }
}
