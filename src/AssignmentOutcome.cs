/*
 * Abstract base for assignment outcome assets. Each subclass reports its kind through
 * GetOutcomeType, which AssignmentOutcomeUI switches on to cast and display it, and applies its
 * effect to the hub and the assigned characters through HandleOutcome.
 */
using UnityEngine;
using UnityEngine.Localization;
using System.Collections.Generic;

public abstract class AssignmentOutcome : BaseScriptableObject
{
    public enum OutcomeTypes
    {
        SIMPLE, ITEM_REWARD, STORY, RELATIONSHIP_CHANGE, GOLD_REWARD, TRAIT, GUILD_EFFECT
    }

    public GameText.GameTextStruct OutcomeDescription;
    public LocalizedString OutcomeDescriptionLocalizedKey;

    public abstract void HandleOutcome(HubManager hubManager, List<Character> assignedCharacters, Assignment.AssignmentState assignmentState);
    public abstract OutcomeTypes GetOutcomeType();
    /// <summary>
    /// Returns a runtime copy made with Instantiate, so changes to the copy leave the asset
    /// untouched.
    /// </summary>
    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }
    /// <summary>
    /// Editor check: logs an error when the fallback description text is filled in but no localized
    /// key is set.
    /// </summary>
    void OnValidate()
    {
        if (!string.IsNullOrEmpty(OutcomeDescription.Text) && OutcomeDescriptionLocalizedKey.IsEmpty)
        {
            Debug.LogError(name + ": missing outcome description", this);
        }
    }
}
