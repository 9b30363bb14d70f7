/// <summary>
/// Editor validation forces this decision's type to SKILLCHECK before running the base validation.
/// </summary>
public class EventDecisionSkillCheck : EventDecision
{
    public override void OnValidate()
    {
        if(EventDecisionType != EventDecisionTypes.SKILLCHECK)
        {
            EventDecisionType = EventDecisionTypes.SKILLCHECK;
        }

        base.OnValidate();
    }
}
