/*
 * Outcome that gives the character a trait, or takes it away when Lose is set.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New HubsceneEventTraitOutcome", menuName = "HubsceneEvents/HubsceneEventTraitOutcome")]
public class HubsceneEventTraitOutcome : HubsceneEventOutcome
{
    public Trait Trait;
    public bool Lose;
    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.TRAIT;
    }
}
