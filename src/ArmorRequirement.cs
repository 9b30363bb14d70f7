/*
 * Requirement asset that is met when the character can equip at least one of the listed armor
 * weight classes; an empty list is never met.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New ArmorRequirement", menuName = "Requirement/ArmorRequirements")]
public class ArmorRequirement : SingleRequirement
{
    public List<BaseArmor.WeightClasses> WeightClassRequirements;

    public override bool DoesFulfillRequirement(Character character)
    {
        // A single match is enough, so requiring two classes passes a character who can wear
        // either one.
        List<BaseArmor.WeightClasses> weightClasses = character.GetEquipabbleArmors();
        foreach(BaseArmor.WeightClasses weightClass in WeightClassRequirements)
        {
            if(weightClasses.Contains(weightClass))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Database, party, relationship and battle contexts never satisfy this requirement.
    /// </summary>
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
    /// Judges only the first character; relatedCharacter is ignored.
    /// </summary>
    public override bool DoesFullFillRequirement(Character character, Character relatedCharacter)
    {
        return DoesFulfillRequirement(character);
    }

    public override RequirementTypes GetRequirementType()
    {
        return RequirementTypes.ARMOR;
    }
}
