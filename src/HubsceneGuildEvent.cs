/*
 * Event aimed at the guild as a whole: its outcomes change the guild's item stock and guild
 * effects, and its text has no character placeholders. It saves only the base event data and, on
 * load, takes its guild state requirement from the database template with the same ID.
 */
using UnityEngine;
using System.Collections.Generic;
using MyBox;

[CreateAssetMenu(fileName = "New HubsceneGuildEvent", menuName = "HubsceneEvents/HubsceneGuildEvent")]
public class HubsceneGuildEvent : HubsceneEvent
{
    /// <summary>
    /// Guild state requirement; it is not saved but copied from the template in LoadData.
    /// </summary>
    public ObjectRequirements.ObjectRequirementStruct GuildStateRequirement;

    /// <summary>
    /// Applies outcomes in list order; only item and guild effect outcomes have an effect here, and
    /// any other type is ignored.
    /// </summary>
    public override void ExecuteEvent(EventManager eventManager, Database database)
    {
        foreach (HubsceneEventOutcome outcome in this.Outcomes)
        {

            HubsceneEventOutcome.OutcomeTypes outcomeType = outcome.GetOutcomeType();
            switch (outcomeType)
            {

                case HubsceneEventOutcome.OutcomeTypes.ITEM_GAINED:
                    // Gained items are read from the LostItems list; the outcome's GainItems flag
                    // selects this case.
                    HubsceneEventLoseItemOutcome gainItemOutcome = outcome as HubsceneEventLoseItemOutcome;
                    foreach (HubsceneEventLoseItemOutcome.LoseItemStruct loseItem in gainItemOutcome.LostItems)
                    {
                        database.AddGuildItem(loseItem.BaseItem, loseItem.Amount);
                    }
                    break;

                case HubsceneEventOutcome.OutcomeTypes.ITEM_LOST:
                    HubsceneEventLoseItemOutcome loseItemOutcome = outcome as HubsceneEventLoseItemOutcome;
                    foreach (HubsceneEventLoseItemOutcome.LoseItemStruct loseItem in loseItemOutcome.LostItems)
                    {
                        database.RemoveItemStackless(loseItem.BaseItem, loseItem.Amount);
                    }
                    break;

                // Removes the effect when Lose is set, otherwise adds it.
                case HubsceneEventOutcome.OutcomeTypes.GUILD_EFFECT:
                    HubsceneEventOutcomeGuildEffect guildEffect = outcome as HubsceneEventOutcomeGuildEffect;
                    if (guildEffect.Lose)
                    {
                        database.RemoveGuildEffect(guildEffect.GuildEffect);
                    }
                    else
                    {
                        database.AddGuildEffect(guildEffect.GuildEffect);
                    }
                    // Runs after each guild effect change, calling InvalidCachePublic on every
                    // recruited character.
                    foreach (Character character in database.GetRecruitedCharacters())
                    {
                        character.InvalidCachePublic();
                    }
                    break;

            }
        }
    }

    public override EventTypes GetEventType()
    {
        return EventTypes.GUILD_EVENT;
    }

    /// <summary>
    /// No character is bound, so event text gets no placeholder replacements.
    /// </summary>
    public override List<VariableReplacer> GetVariableReplacers(TextManager textManager)
    {
        return new List<VariableReplacer>();
    }

    /// <summary>
    /// Restores the base fields, then copies the guild state requirement from the template; with no
    /// template, the requirement keeps its current value.
    /// </summary>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        LoadSaveHubsceneEventData(saveDataType as SaveDataHubsceneGuildEvent, globalDatabase);

        HubsceneEvent hubsceneEvent = globalDatabase.GetHubsceneEvent(ID);
        if (hubsceneEvent != null)
        {
            HubsceneGuildEvent hubsceneGuildEvent = hubsceneEvent as HubsceneGuildEvent;
            this.GuildStateRequirement = hubsceneGuildEvent.GuildStateRequirement;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        LoadReferencesHubsceneEvent(saveDataType, globalDatabase);
    }

    /// <summary>
    /// Stores only the base event data under the guild event save type, so GetLoadedData rebuilds a
    /// HubsceneGuildEvent.
    /// </summary>
    public override SaveDataType SaveData()
    {
        return SaveHubsceneEventData(new SaveDataHubsceneGuildEvent());
    }

    [System.Serializable]
    public class SaveDataHubsceneGuildEvent : SaveDataHubsceneEvent
    {
        /// <summary>
        /// Creates a new HubsceneGuildEvent by type name and runs LoadData; relationship changes
        /// are linked later in LoadReferences.
        /// </summary>
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            HubsceneGuildEvent newData = ScriptableObject.CreateInstance("HubsceneGuildEvent") as HubsceneGuildEvent;
            newData.LoadData(this, globalDatabase);
            return newData;
        }
    }
}
