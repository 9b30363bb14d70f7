/*
 * Abstract asset base for event conditions that test a target and report their requirement kind.
 */
using UnityEngine;

public abstract class EventRequirement : ScriptableObject
{
    public enum EventRequirementTypes
    {
        LEADER_PRESENCE_REQUIREMENT
    }

    public abstract bool DoesTargetFullfillCondition(IRequirementTarget requirementTarget, EventPopup eventPopup);
    public abstract EventRequirementTypes GetRequirementType();

}
