/*
 * Checks that the database's current quest has a difficulty within an inclusive range; every other
 * evaluation context returns false.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "QuestDifficultyRequirement", menuName = "Requirement/QuestDifficultyRequirement")]
public class QuestDifficultyRequirement : SingleRequirement
{
    public int MinDifficulty;
    public int MaxDifficulty;

    public override bool DoesFulfillRequirement(Character character)
    {
        return false;
    }

    public override bool DoesFulfillRequirement(Database database)
    {
        // With no current quest, the requirement fails instead of comparing.
        if (database.CurrentQuest == null)
        {
            return false;
        }
        else
        {
            // Both bounds are inclusive: with MinDifficulty 2 and MaxDifficulty 4, difficulty 4
            // passes and 5 fails. If MinDifficulty is greater than MaxDifficulty, no difficulty
            // passes.
            return database.CurrentQuest.Difficulty >= MinDifficulty && database.CurrentQuest.Difficulty <= MaxDifficulty;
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
        return false;
    }

    public override RequirementTypes GetRequirementType()
    {
        return RequirementTypes.QUEST_DIFFICULTY_REQUIREMENT;
    }
}
