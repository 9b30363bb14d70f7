/*
 * Requirement asset that is met when the character's chosen attribute reaches ValueRequirement.
 * Database, party, relationship and battle contexts never meet it, and the two-character check
 * judges only the first character.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New AttributeRequirement", menuName = "Requirement/AttributeRequirements")]
public class AttributeRequirement : SingleRequirement
{
    public UtilityClass.Attributes Attribute;
    public int ValueRequirement;

    public override bool DoesFulfillRequirement(Character character)
    {
        // Stays 0 for an attribute the switch does not list, so such a requirement passes only
        // when ValueRequirement is 0 or less.
        int value = 0;
        switch(Attribute)
        {
            case UtilityClass.Attributes.AGILITY:
                value = character.getAgility();
                break;
            case UtilityClass.Attributes.CHARISMA:
                value = character.getCharisma();
                break;
            case UtilityClass.Attributes.ENDURANCE:
                value = character.getEndurance();
                break;
            case UtilityClass.Attributes.INTELLIGENCE:
                value = character.getIntelligence();
                break;
            case UtilityClass.Attributes.STRENGTH:
                value = character.getStrength();
                break;
            case UtilityClass.Attributes.WISDOM:
                value = character.getWisdom();
                break;
        }
        // Inclusive threshold: a strength of 10 against a requirement of 10 passes, while 9 fails;
        // a negative requirement passes every character.
        if(value < ValueRequirement)
        {
            return false;
        }
        return true;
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
        return RequirementTypes.ATTRIBUTE;
    }
}
