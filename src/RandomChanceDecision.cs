/// <summary>
/// Editor validation forces this decision's type to RANDOM_CHANCE before running the base
/// validation.
/// </summary>
public class RandomChanceDecision : EventDecision
{
    public override void OnValidate()
    {
        if (EventDecisionType != EventDecisionTypes.RANDOM_CHANCE)
        {
            EventDecisionType = EventDecisionTypes.RANDOM_CHANCE;
        }

        base.OnValidate();
    }
}
