/*
 * Base type for event outcomes; each subclass reports its kind through GetOutcomeType, and events
 * switch on that kind to cast and apply the outcome.
 */
using UnityEngine;

public abstract class HubsceneEventOutcome : ScriptableObject
{
    public enum OutcomeTypes
    {
        SIMPLE,
        INJURY,
        MOOD,
        RELATIONSHIPCHANGE,
        ITEM_GAINED,
        ITEM_LOST,
        TRAIT,
        CHARACTER_STATE,
        EXPERIENCE,
        GUILD_EFFECT
    }

    public abstract OutcomeTypes GetOutcomeType();
}
