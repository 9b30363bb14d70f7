/*
 * Shows one quest goal as text plus a completion toggle. SetQuestGoal stores the progress and the
 * text manager so that UpdateUI can rebuild the text and the toggle later with new variable
 * replacers, which means SetQuestGoal must run before UpdateUI.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestGoalUI: MonoBehaviour
{
    public TextMeshProUGUI GoalText;
    public Toggle Toggle;
    public QuestManager.QuestProgress QuestProgress;
    TextManager TextManager;
    public void SetQuestGoal(QuestManager.QuestProgress questProgress, TextManager textManager, List<VariableReplacer> variableReplacers)
    {
        TextManager = textManager;
        QuestProgress = questProgress;
        GoalText.text = questProgress.QuestGoal.GetQuestGoalDescription(textManager, variableReplacers);
        Toggle.isOn = questProgress.Completed;
    }

    public void UpdateUI(List<VariableReplacer> variableReplacers)
    {
        GoalText.text = QuestProgress.QuestGoal.GetQuestGoalDescription(TextManager, variableReplacers);
        Toggle.isOn = QuestProgress.Completed;
    }
}
