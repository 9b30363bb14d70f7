/*
 * A requirement met when a character can equip at least one of the listed weapon types. Other
 * contexts return false, except the two-character overload, which checks only the first character.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New WeaponRequirement", menuName = "Requirement/WeaponRequirements")]
public class WeaponRequirement : SingleRequirement
{
    public List<BaseWeapon.WeaponTypes> WeaponTypesRequirements;

    public override bool DoesFulfillRequirement(Character character)
    {
        // Stops at the first match. For example, with types A and B listed and equippable types C
        // and B, the result is true at B; an empty list on either side gives false.
        foreach(BaseWeapon.WeaponTypes requirement in character.GetEquipabbleWeapons())
        {
            if (WeaponTypesRequirements.Contains(requirement))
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
        // relatedCharacter is ignored.
        return DoesFulfillRequirement(character);
    }

    public override RequirementTypes GetRequirementType()
    {
        return RequirementTypes.WEAPON;
    }
}
