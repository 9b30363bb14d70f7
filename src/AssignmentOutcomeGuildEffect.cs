/*
 * Outcome that adds or removes one guild effect in the database, chosen by the Remove flag.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "AssignmentOutcomeGuildEffect", menuName = "Assigments/AssignmentOutcomeGuildEffect")]
public class AssignmentOutcomeGuildEffect : AssignmentOutcome
{
    public GuildEffect GuildEffect;
    public bool Remove;

    //BaseClass
    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.GUILD_EFFECT;
    }

    public override void HandleOutcome(HubManager hubManager, System.Collections.Generic.List<Character> assignedCharacters, Assignment.AssignmentState assignmentState)
    {
        if (Remove)
        {
            hubManager.Database.RemoveGuildEffect(GuildEffect);
        }
        else
        {
            // Adds the asset reference itself, whereas AssignmentOutcomeSimple adds a fresh
            // instance from GetNewInstance.
            hubManager.Database.AddGuildEffect(GuildEffect);
        }
    }
}
