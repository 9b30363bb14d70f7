/*
 * Outcome tagged as left, mourning or dead; CharacterEvent treats it as having no direct effect.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New HubsceneEventSimpleOutcome", menuName = "HubsceneEvents/HubsceneEventSimpleOutcome")]
public class HubsceneEventSimpleOutcome : HubsceneEventOutcome
{
    public enum SimpleOutcomeTypes
    {
        LEFT,
        MOURNING,
        DEAD
    }

    public SimpleOutcomeTypes SimpleOutcomeType;

    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.SIMPLE;
    }
}
