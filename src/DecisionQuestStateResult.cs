/*
 * Shows each result page in turn. After the last page, it merges QuestValues into the current
 * quest when that quest is special, then starts the follow event or closes the popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class DecisionQuestStateResult : EventDecisionResult
{

    public List<SpecialQuest.QuestValues> QuestValues;

    public override void HandleNextPage()
    {
        if (NextIndex < ResultText.Count)
        {
            EventPopup.SetEventDescription(UtilityClass.GetLocalizedStringTextWithVariables(ResultTextKeys[NextIndex],ResultText[NextIndex], GetCustomVariableReplacers()), this);
            NextIndex++;
        }
        else
        {
            // The category check guards the cast. For any other quest category the values are
            // skipped, and the popup still continues or closes.
            if (EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
            {
                ((SpecialQuest) EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest).AddQuestValues(QuestValues, EventPopup.QuestMapManager.Dungeon);
            }
            if (NextEvent != null)
            {
                EventPopup.SetFollowEvent(NextEvent, EventPopup.CurrentEventHandler, EventPopup.TextManager, EventPopup.GetActors(), EventPopup.GetCurrentEventTile());
            }
            else
            {
                EventPopup.CloseEventPopup(PreserveEventTile);
            }
        }
    }
}
