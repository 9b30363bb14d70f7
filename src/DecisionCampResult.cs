/*
 * Shows each localized result page in turn. After the last page, it makes the quest map camp,
 * moves NextIndex past the end and closes the popup.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New DecisionCampingResult", menuName = "WorldEvent/DecisionCampResult")]
public class DecisionCampResult : EventDecisionResult
{
    public override void HandleNextPage()
    {
        if (NextIndex < ResultText.Count)
        {
            EventPopup.SetEventDescription(UtilityClass.GetLocalizedStringTextWithVariables(ResultTextKeys[NextIndex], ResultText[NextIndex], GetCustomVariableReplacers()), this);
            NextIndex++;
        }
        else
        {
            EventPopup.QuestMapManager.Camp();
            NextIndex++;
            EventPopup.CloseEventPopup(PreserveEventTile);
        }
    }
}
