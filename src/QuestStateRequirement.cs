/*
 * A requirement that passes only through the database overload, and only while the current quest
 * is a special quest holding RequiredValue. Every other overload returns false.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "QuestStateRequirement", menuName = "Requirement/QuestStateRequirement")]
public class QuestStateRequirement : SingleRequirement
{
    public SpecialQuest.QuestValues RequiredValue;

    public override bool DoesFulfillRequirement(Character character)
    {
        return false;
    }

    public override bool DoesFulfillRequirement(Database database)
    {
        // The null and category checks come before the cast, so the cast is attempted only for
        // special quests.
        if (database.CurrentQuest != null && database.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
        {
            if ((database.CurrentQuest as SpecialQuest).HasQuestValue(RequiredValue))
            {
                return true;
            }
        }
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
    /// Delegates to the single-character overload, so it always returns false.
    /// </summary>
    public override bool DoesFullFillRequirement(Character character, Character relatedCharacter)
    {
        return DoesFulfillRequirement(character);
    }

    public override RequirementTypes GetRequirementType()
    {
        return RequirementTypes.QUESTSTATE_REQUIREMENT;
    }
}
