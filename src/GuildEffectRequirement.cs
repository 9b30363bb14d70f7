/*
 * Requirement asset that can pass only through the database check, when a guild effect with the
 * configured ID is present; all other subjects return false.
 */
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New GuildEffectRequirement", menuName = "Requirement/GuildEffectRequirement")]
public class GuildEffectRequirement : SingleRequirement
{
	public GuildEffect GuildEffect;
	public override bool DoesFulfillRequirement(Character character)
	{
		return false;
	}

	public override bool DoesFulfillRequirement(Database database)
	{
		// Matching is by ID, so any entry sharing the configured effect's ID counts.
		return database.GuildEffects.FirstOrDefault((guildEffect) => guildEffect.ID == GuildEffect.ID) != null;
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
		return RequirementTypes.GUILD_EFFECT_REQUIREMENT;
	}
}
