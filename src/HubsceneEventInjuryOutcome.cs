/*
 * Outcome that injures a character by InjuryValue, or heals it when Heal is set, with the value
 * limited to 0..1 in the inspector.
 */
using MyBox;
using UnityEngine;

[CreateAssetMenu(fileName = "New HubsceneEventInjuryOutome", menuName = "HubsceneEvents/HubsceneEventInjuryOutome")]
public class HubsceneEventInjuryOutcome : HubsceneEventOutcome
{
    [Range(0, 1f)]
    public float InjuryValue;
    public bool Heal;

    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.INJURY;
    }
}
