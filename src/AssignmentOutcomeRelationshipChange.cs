/*
 * Outcome that applies one relationship change to every pair of assigned characters, creating the
 * relationship record when none exists.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "AssignmentOutcomeRelationshipChange", menuName = "Assigments/AssignmentOutcomeRelationshipChange")]
public class AssignmentOutcomeRelationshipChange : AssignmentOutcome
{
    public RelationShipChange RelationShipChange;

    //BaseClass
    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.RELATIONSHIP_CHANGE;
    }

    public override void HandleOutcome(HubManager hubManager, List<Character> assignedCharacters, Assignment.AssignmentState assignmentState)
    {
        for (int i = 0; i < assignedCharacters.Count; i++)
        {
            // Starting j at i + 1 visits each unordered pair once and skips self-pairs. Three
            // characters give the pairs (0,1), (0,2) and (1,2), and fewer than two characters give
            // no change at all.
            for (int j = i + 1; j < assignedCharacters.Count; j++)
            {
                RelationShip relationship = UtilityClass.GetOrCreateRelationship(assignedCharacters[i], assignedCharacters[j], hubManager.Database);
                relationship.AddRelationshipChange(RelationShipChange, hubManager.EventManager);
            }
        }
    }
}
