/*
 * Requirement asset that passes only when the target is a quest map manager whose global database
 * holds an adventurer party with a leader.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New LeaderRequirement", menuName = "Requirement/LeaderRequirement")]
public class LeaderRequirement : EventRequirement
{
    public override bool DoesTargetFullfillCondition(IRequirementTarget requirementTarget, EventPopup eventPopup)
    {
        // Compares exact runtime types, so a subclass of QuestMapManager fails; a null target
        // throws when GetType is called on it.
        if (requirementTarget.GetType() == typeof(QuestMapManager))
        {
            QuestMapManager questMapManager = requirementTarget as QuestMapManager;

            // Either a missing party or a party without a leader makes the requirement fail.
            if(questMapManager.GlobalDatabase.AdventurerParty != null)
            {
                if(questMapManager.GlobalDatabase.AdventurerParty.Leader != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    public override EventRequirementTypes GetRequirementType()
    {
        return EventRequirementTypes.LEADER_PRESENCE_REQUIREMENT;
    }
}
