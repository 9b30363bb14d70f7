/*
 * Outcome holding one relationship change, with a flag that limits the change to the first
 * characters.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New HubsceneEventRelationshipChangeOutcome", menuName = "HubsceneEvents/HubsceneEventRelationshipChangeOutcome")]
public class HubsceneEventRelationshipChangeOutcome : HubsceneEventOutcome
{
    public RelationShipChange RelationShipChange;

    public bool OnlyTowardsFirstCharacters;

    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.RELATIONSHIPCHANGE;
    }
}
