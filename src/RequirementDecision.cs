/// <summary>
/// Editor validation forces this decision's type to REQUIREMENT before running the base validation.
/// </summary>
public class RequirementDecision : EventDecision
{
    public override void OnValidate()
    {
        if (EventDecisionType != EventDecisionTypes.REQUIREMENT)
        {
            EventDecisionType = EventDecisionTypes.REQUIREMENT;
        }

        base.OnValidate();
    }
}
