/*
 * Outcome that gives a trait to every assigned character, or removes it from each of them when
 * Lose is set.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "AssignmentOutcomeTrait", menuName = "Assigments/AssignmentOutcomeTrait")]
public class AssignmentOutcomeTrait : AssignmentOutcome
{
    public Trait Trait;
    public bool Lose;

    //BaseClass
    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.TRAIT;
    }

    public override void HandleOutcome(HubManager hubManager, System.Collections.Generic.List<Character> assignedCharacters, Assignment.AssignmentState assignmentState)
    {
        foreach (Character character in assignedCharacters)
        {
            if (Lose)
            {
                // Removal passes only the trait's ID, while adding passes the Trait object.
                character.RemoveTrait(Trait.ID);
            }
            else
            {
                character.AddTrait(Trait);
            }
        }
    }
}
