/*
 * Base for dialogue outcomes: each subclass applies its effect in HandleOutCome and reports which
 * kind of outcome it is.
 */
using UnityEngine;
using MyBox;
using UnityEngine.Localization;
using ToolGood.Words;

public abstract class EventDialogueOutcome : BaseScriptableObject
{
    /// <summary>
    /// Members have no explicit numbers, so inserting or reordering them changes what values Unity
    /// has stored in serialized OutcomeType fields mean.
    /// </summary>
    public enum OutcomeTypes
    {
        STORYPOINT,
        EVENT,
        UNLOCK_TRAINER,
        EXPAND_MERCHANDISE,
        CHARACTER_JOINS,
        ITEM_OUTCOME
    }

    public abstract void HandleOutCome(Database database, EventManager eventManager, TextManager textManager);

    public abstract OutcomeTypes GetOutcomeType();
}
