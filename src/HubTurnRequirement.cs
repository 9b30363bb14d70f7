/*
 * Day-count requirement: a character passes once DaysHired reaches Day, and the database passes
 * once CurrentDay reaches Day.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DayRequirement", menuName = "Requirement/DayRequirements")]
public class HubTurnRequirement : SingleRequirement
{
	public int Day;
	public override bool DoesFulfillRequirement(Character character)
    {
        return character.DaysHired >= Day;
	}

	public override bool DoesFulfillRequirement(Database database)
	{
		// Inclusive: with Day 5, CurrentDay 5 passes and CurrentDay 4 fails.
		if (database.CurrentDay < Day)
			return false;
        return true;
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
		// Only the first character is checked; relatedCharacter is ignored.
		return DoesFulfillRequirement(character);
	}

	public override RequirementTypes GetRequirementType()
	{
		return RequirementTypes.DAY_REQUIREMENT;
	}
}
