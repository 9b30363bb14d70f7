/*
 * Whenever the asset is validated, forces the decision type to ACTIVITY_POINT_DECISION, then runs
 * the base validation.
 */
using UnityEngine;
public class ActivityPointDecision : EventDecision
{
    public override void OnValidate()
    {
        if (EventDecisionType != EventDecisionTypes.ACTIVITY_POINT_DECISION)
        {
            EventDecisionType = EventDecisionTypes.ACTIVITY_POINT_DECISION;
        }

        base.OnValidate();
    }
}
