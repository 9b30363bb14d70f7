/*
 * Requirement asset that can pass only through the database check, when the configured guild
 * upgrade is present and researched; every other subject returns false.
 */
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "GuildUpgradeRequirement", menuName = "Requirement/GuildUpgradeRequirement")]
public class GuildUpgradeRequirement : SingleRequirement
{
	public GuildUpgrade GuildUpgrade;
	public override bool DoesFulfillRequirement(Character character)
	{
		return false;
	}

	public override bool DoesFulfillRequirement(Database database)
	{
		// The ID match and Researched must both hold on the same entry; an upgrade that is listed
		// but not researched fails.
		return database.CurrentGuildUpgrades.FirstOrDefault((upgrade) => upgrade.ID == GuildUpgrade.ID && upgrade.Researched) != null;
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
		return false;
	}

	public override RequirementTypes GetRequirementType()
	{
		return RequirementTypes.GUILD_UPGRADE_REQUIREMENT;
	}
}
