/*
 * Passes when a character's level, or a party's rank, reaches Rank. All other contexts return
 * false.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New RankRequirement", menuName = "Requirement/RankRequirement")]
public class RankRequirement : SingleRequirement
{
    public int Rank;

    /// <summary>
    /// The comparison includes equality: with Rank 3, a character of level 3 passes. This uses
    /// GetLevel, while the party overload uses GetRank.
    /// </summary>
    public override bool DoesFulfillRequirement(Character character)
    {
        if (character.GetLevel() >= Rank)
        {
            return true;
        }

        return false;
    }

    public override bool DoesFulfillRequirement(Database database)
    {
        return false;
    }

    public override bool DoesFulfillRequirement(AdventurerParty adventurerParty)
    {
        // A missing party fails the requirement instead of being dereferenced.
        if (adventurerParty == null) return false;

        return adventurerParty.GetRank() >= Rank;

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
    /// Checks only the first character's level. The related character is ignored.
    /// </summary>
    public override bool DoesFullFillRequirement(Character character, Character relatedCharacter)
    {
        return DoesFulfillRequirement(character);
    }

    public override RequirementTypes GetRequirementType()
    {
        return RequirementTypes.RANK_REQUIREMENT;
    }
}
