/*
 * Outcome that reports its story point to the database when handled. Its success text is used only
 * for display, by AssignmentOutcomeUI for STORY outcomes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenuAttribute(fileName = "AssignmentOutcomeStory", menuName = "Assigments/AssignmentOutcomeStory")]
public class AssignmentOutcomeStory : AssignmentOutcome
{
    public StoryManager.StoryPoints StoryPoint;
    public GameText.GameTextStruct SuccessfulOutcomeText;
    public LocalizedString SuccessfulOutcomeLocalizedString;

    //BaseClass
    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.STORY;
    }

    public override void HandleOutcome(HubManager hubManager, List<Character> assignedCharacters, Assignment.AssignmentState assignmentState)
    {
        hubManager.Database.OnStoryPointReached(StoryPoint);
    }

    /// <summary>
    /// Editor check: logs an error when fallback success text is present but the localized string
    /// is empty.
    /// </summary>
    void OnValidate()
    {
        if (!string.IsNullOrEmpty(SuccessfulOutcomeText.Text) && SuccessfulOutcomeLocalizedString.IsEmpty)
        {
            Debug.LogError(name + ": Is missing text", this);
        }
    }
}
