/*
 * Experience outcome whose payout grows with the average level of the given characters, rising by
 * half the base points per level.
 */
using MyBox;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New HubsceneEventOutcomeExperience", menuName = "HubsceneEvents/HubsceneEventOutcomeExperience")]
public class HubsceneEventOutcomeExperience : HubsceneEventOutcome
{
    [SerializeField]
    protected int ExperiencePoints;

    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.EXPERIENCE;
    }

    /// <summary>
    /// The average uses integer division, so it rounds down; e.g. levels 3 and 4 give 7 / 2 = 3,
    /// and 10 points become 10 × 2.5 = 25. The list must not be empty, since its Count is the
    /// divisor.
    /// </summary>
    public int GetExperiencePoints(List<Character> characters)
    {
        int averageCharacterLevel = 0;
        foreach (Character character in characters)
        {
            averageCharacterLevel += character.GetLevel();
        }
        averageCharacterLevel /= characters.Count;
        return Mathf.RoundToInt(this.ExperiencePoints * (1f+ 0.5f* averageCharacterLevel));
    }
}
