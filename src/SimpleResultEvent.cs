/*
 * A world event that, after its description pages, hands off to one configured result. InitEvent
 * gives the result this event's popup, so it must run before the pages end and HandleResult is
 * called.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New SimpleResultEvent", menuName = "WorldEvent/SimpleResultEvent")]
public class SimpleResultEvent : WorldEvent
{
    public EventDecisionResult Result;

    public override List<VariableReplacer> GetVariableReplacers()
    {
        return EventPopup.GetCustomVariableReplacers();
    }

    public override void HandleEndOfDescription()
    {
        Result.HandleResult();
    }

    public override void InitEvent()
    {
        Result.EventPopup = EventPopup;
    }
    protected override void OnValidate()
    {
        base.OnValidate();
        if (Result == null)
            Debug.LogError(name + ": Missing result in Decision");
    }
}
