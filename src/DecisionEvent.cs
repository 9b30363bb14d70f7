/*
 * Holds the decisions offered by a world event. InitEvent initializes each decision with the
 * event's popup. When the description ends, only decisions whose IsDecisionAvailable check passes
 * are sent to the popup to show. Variable replacers come straight from the popup.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New DecisionEvent", menuName = "WorldEvent/DecisionEvent")]

public class DecisionEvent : WorldEvent
{

    public List<EventDecision> Decisions = new List<EventDecision>();

    public override void InitEvent()
    {
        foreach (EventDecision eventDecision in Decisions)
        {

            eventDecision.InitEventDecision(EventPopup);
        }
    }

    public override List<VariableReplacer> GetVariableReplacers()
    {
        return EventPopup.GetCustomVariableReplacers();
    }

    public override void HandleEndOfDescription()
    {
        List<EventDecision> availableDecisions = new List<EventDecision>();
        foreach (EventDecision eventDecision in Decisions)
        {
            if (eventDecision.IsDecisionAvailable())
            {
                availableDecisions.Add(eventDecision);
            }
        }

        EventPopup.ShowAvailableDecisions(availableDecisions);
    }

    /// <summary>
    /// In the editor, logs an error for an empty decision list. For null entries it logs a single
    /// error, however many there are, because the loop stops at the first null.
    /// </summary>
    protected override void OnValidate()
    {
        base.OnValidate();
        if (Decisions.Count == 0)
        {
            Debug.LogError(name + "has no decisions!", this);
        }
        else
        {
            foreach (EventDecision eventDecision in Decisions)
            {
                if (eventDecision == null)
                {
                    Debug.LogError(name + "has null decision!", this);
                    break;
                }
            }
        }
    }
}
