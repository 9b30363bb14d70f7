/*
 * Outcome carrying one MoodChange for the character; an editor check logs an error when the asset
 * has none.
 */
using MyBox;
using UnityEngine;

[CreateAssetMenu(fileName = "New HubsceneEventOutcome", menuName = "HubsceneEvents/HubsceneEventOutcome")]
public class HubsceneEventMoodOutcome : HubsceneEventOutcome
{
    public MoodChange MoodChange;

    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.MOOD;
    }


    private void OnValidate()
    {
        if (MoodChange == null)
        {
            Debug.LogError(name + ": has no MoodChange");
        }
    }
}
