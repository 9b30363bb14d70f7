using System;
using UnityEngine;
using UnityEngine.Serialization;

public class DecisionQuestGoalAchievedResult : EventDecisionResult
{
    public QuestGoal QuestGoal;

    /// <summary>
    /// Pages through ResultText one entry per call; once past the end, either chains NextEvent or
    /// closes the popup and completes QuestGoal.
    /// </summary>
    public override void HandleNextPage()
    {
        // The NextIndex == 0 test lets an empty ResultText still take one pass here, so the first
        // call only advances NextIndex and the goal is set on the second call.
        if (NextIndex < ResultText.Count || NextIndex == 0)
        {
            if (NextIndex < ResultText.Count)
            {
                EventPopup.SetEventDescription(UtilityClass.GetLocalizedStringTextWithVariables(ResultTextKeys[NextIndex], ResultText[NextIndex], GetCustomVariableReplacers()), this);
            }
            NextIndex++;
        }
        else
        {
            if (NextEvent != null)
            {
                EventPopup.SetFollowEvent(NextEvent, EventPopup.CurrentEventHandler, EventPopup.TextManager, EventPopup.GetActors(), EventPopup.GetCurrentEventTile());
                // Completed when the popup closes after the follow event.
                EventPopup.QuestGoalsToComplete.Add(QuestGoal);
            }
            else
            {
                // NextIndex is pushed further past the end so a repeated call keeps taking this
                // branch rather than showing text again.
                NextIndex++;
                EventPopup.CloseEventPopup(PreserveEventTile);
                // The goal is completed here; with a follow event it is queued on the popup and
                // completed when the popup closes.
                EventPopup.QuestMapManager.QuestManager.SetQuestGoalCompleted(QuestGoal);
            }
        }
    }
}
