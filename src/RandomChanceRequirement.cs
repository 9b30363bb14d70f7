/*
 * A requirement that ignores whatever it is given and passes by a random roll on RandomChance.
 * Each call rolls again, so checking the same requirement twice can give different answers.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New RandomChanceRequirement", menuName = "Requirement/RandomChanceRequirement")]
public class RandomChanceRequirement : SingleRequirement
{
    public int RandomChance;

    /// <summary>
    /// Every overload below makes the same independent roll, so the argument never affects the
    /// result.
    /// </summary>
    public override bool DoesFulfillRequirement(Character character)
    {
        return UtilityClass.RandomChance(RandomChance);
    }

    public override bool DoesFulfillRequirement(Database database)
    {
        return UtilityClass.RandomChance(RandomChance);
    }

    public override bool DoesFulfillRequirement(AdventurerParty adventurerParty)
    {
        return UtilityClass.RandomChance(RandomChance);
    }

    public override bool DoesFulfillRequirement(RelationShip relationShip)
    {
        return UtilityClass.RandomChance(RandomChance);
    }

    public override bool DoesFulfillRequirement(BattleManagerV2 battleManagerV2)
    {
        return UtilityClass.RandomChance(RandomChance);
    }

    /// <summary>
    /// Makes one roll through the character overload. The related character is ignored.
    /// </summary>
    public override bool DoesFullFillRequirement(Character character, Character relatedCharacter)
    {
        return DoesFulfillRequirement(character);
    }

    public override RequirementTypes GetRequirementType()
    {
        return RequirementTypes.RANDOM_REQUIREMENT;
    }
}
