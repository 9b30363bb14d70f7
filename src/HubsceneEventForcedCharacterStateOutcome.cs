/*
 * Outcome that puts the character into a given state for ForcedLength; CharacterEvent passes both
 * straight to SetCharacterState.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New HubsceneEventForcedCharacterStateOutcome", menuName = "HubsceneEvents/HubsceneEventForcedCharacterStateOutcome")]
public class HubsceneEventForcedCharacterStateOutcome : HubsceneEventOutcome
{
    public Character.CharacterStates CharacterState;

    public int ForcedLength;
    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.CHARACTER_STATE;
    }
}
