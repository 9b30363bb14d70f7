/*
 * Quest goal asset that holds a goal category and a localized description filled with variable
 * values on request, and returns an Instantiate copy of itself from GetNewInstance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "New QuestGoal", menuName = "Quests/QuestGoal")]
public class QuestGoal : BaseScriptableObject
{
    public LocalizedString GoalDescriptionKey;
    public GameText.GameTextStruct GoalDescription;
    public GoalTypes GoalType;

    public string GetQuestGoalDescription(TextManager textManager, List<VariableReplacer> variableReplacers)
    {
        // The localized key, the GameTextStruct and the replacers all go to UtilityClass, which
        // builds the final text.
        return UtilityClass.GetLocalizedStringTextWithVariables(GoalDescriptionKey, GoalDescription, variableReplacers);
    }

    public enum GoalTypes
    {
        CLEAR,
        HUNT,
        ESCORT,
        COLLECT,
        EXPLORE,
        CUSTOM,
        SURVIVAL,
        TOWK_FLOORS,
    }

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }
}
