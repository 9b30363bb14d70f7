/*
 * Base class for hub events kept as ScriptableObject assets. It holds the shared display data,
 * trigger settings, relationship changes and outcome list, and leaves execution, text placeholders
 * and the save format to subclasses. Saving records only the event ID, the running cooldown and
 * the relationship changes. On load, everything else is copied from the database's template event
 * with the same ID, and a later reference pass links relationship changes to their saved data by
 * index.
 */
using UnityEngine;
using System.Collections.Generic;
using MyBox;
using UnityEngine.Localization;

public abstract class HubsceneEvent : BaseScriptableObject, ISavable
{
    public enum EventTypes
    {
        CHARACTER_EVENT,
        RELATIONSHIP_EVENT,
        MULTIPLE_CHARACTER_EVENT,
        ADVENTURERPARTY_EVENT,
        GUILD_EVENT
    }
    /// <summary>
    /// Localized title; GetEventTitle combines it with Title and the subclass's placeholder
    /// replacements.
    /// </summary>
    public LocalizedString TitleKey;
    [SerializeField]
    public GameText.GameTextStruct Title;
    public bool NotRandomlyTriggerable;
    public bool Repeatable;
    /// <summary>
    /// MyBox shows CooldownPeriod in the inspector only when Repeatable is set.
    /// </summary>
    [ConditionalField(nameof(Repeatable), false)]
    public int CooldownPeriod;
    public string SteamAPIAchievement;

    [System.Serializable]
    public abstract class SaveDataHubsceneEvent : SaveDataType
    {
        public string ID;
        /// <summary>
        /// Only the running cooldown is saved; CooldownPeriod comes back from the template.
        /// </summary>
        public int CurrentCooldown;
        public List<RelationShipChange.SaveDataRelationShipChange> RelationShipChanges = new List<RelationShipChange.SaveDataRelationShipChange>();
    }

    /// <summary>
    /// Cooldown still running at save time, kept across save and load.
    /// </summary>
    public int CurrentCooldown;
    public Sprite Image;
    public LocalizedString EventDescriptionKey;
    [SerializeField]
    public GameText.GameTextStruct EventDescription;

    /// <summary>
    /// Trigger chance, edited in the inspector as a value from 0 to 100.
    /// </summary>
    [Range(0, 100)]
    public float Chance;
    public List<RelationShipChange> RelationShipChanges = new List<RelationShipChange>();
    /// <summary>
    /// On load this list is taken from the template by reference, so loaded instances share it with
    /// the template.
    /// </summary>
    public List<HubsceneEventOutcome> Outcomes;
    public abstract EventTypes GetEventType();

    public abstract void ExecuteEvent(EventManager eventManager, Database database);


    public string GetEventDescription(TextManager textManager)
    {
        return UtilityClass.GetLocalizedStringTextWithVariables(this.EventDescriptionKey, this.EventDescription, GetVariableReplacers(textManager));
    }

    public string GetEventTitle(TextManager textManager)
    {
        return UtilityClass.GetLocalizedStringTextWithVariables(this.TitleKey, this.Title, GetVariableReplacers(textManager));
    }

    /// <summary>
    /// Clones the asset so that runtime changes, such as the cooldown, do not alter the original.
    /// </summary>
    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }

    /// <summary>
    /// Appends to the save object's relationship list, so it needs an empty save object to avoid
    /// duplicate entries.
    /// </summary>
    public SaveDataType SaveHubsceneEventData(SaveDataHubsceneEvent saveDataHubsceneEvent)
    {
        saveDataHubsceneEvent.ID = this.ID;
        saveDataHubsceneEvent.CurrentCooldown = CurrentCooldown;
        foreach (RelationShipChange relationShipChange in RelationShipChanges)
        {
            saveDataHubsceneEvent.RelationShipChanges.Add(relationShipChange.SaveData() as RelationShipChange.SaveDataRelationShipChange);
        }
        return saveDataHubsceneEvent;
    }

    /// <summary>
    /// Restores the saved fields and appends the loaded relationship changes to the existing list.
    /// It then copies display and trigger settings from the template with this ID; with no
    /// template, only the ID, cooldown and relationship changes are set.
    /// </summary>
    public void LoadSaveHubsceneEventData(SaveDataHubsceneEvent saveDataHubsceneEvent, Database globalDatabase)
    {
        ID = saveDataHubsceneEvent.ID;
        foreach (RelationShipChange.SaveDataRelationShipChange saveDataRelationShipChange in saveDataHubsceneEvent.RelationShipChanges)
        {
            RelationShipChanges.Add(saveDataRelationShipChange.GetLoadedData(globalDatabase) as RelationShipChange);
        }
        CurrentCooldown = saveDataHubsceneEvent.CurrentCooldown;
        HubsceneEvent hubsceneEvent = globalDatabase.GetHubsceneEvent(ID);
        if (hubsceneEvent != null)
        {
            this.TitleKey = hubsceneEvent.TitleKey;
            this.Title = hubsceneEvent.Title;
            Image = hubsceneEvent.Image;
            EventDescription = hubsceneEvent.EventDescription;
            EventDescriptionKey = hubsceneEvent.EventDescriptionKey;
            Chance = hubsceneEvent.Chance;
            Outcomes = hubsceneEvent.Outcomes;
            Repeatable = hubsceneEvent.Repeatable;
            CooldownPeriod = hubsceneEvent.CooldownPeriod;
            NotRandomlyTriggerable = hubsceneEvent.NotRandomlyTriggerable;
            SteamAPIAchievement = hubsceneEvent.SteamAPIAchievement;
        }
    }

    public abstract void LoadData(SaveDataType saveDataType, Database globalDatabase);

    /// <summary>
    /// Pairs saved and live relationship changes by position and skips entries beyond the shorter
    /// list, so both lists must keep the order written by SaveHubsceneEventData.
    /// </summary>
    public void LoadReferencesHubsceneEvent(SaveDataType saveDataType, Database database)
    {
        SaveDataHubsceneEvent saveDataHubsceneEvent = saveDataType as SaveDataHubsceneEvent;
        for (int i = 0; i < this.RelationShipChanges.Count; i++)
        {
            if (i < saveDataHubsceneEvent.RelationShipChanges.Count)
            {
                this.RelationShipChanges[i].LoadReferences(saveDataHubsceneEvent.RelationShipChanges[i], database);
            }
        }
    }

    public abstract void LoadReferences(SaveDataType saveDataType, Database globalDatabase);

    /// <summary>
    /// Editor check that warns when an event asset has no Image.
    /// </summary>
    protected virtual void OnValidate()
    {
        if (this.Image == null)
        {
            Debug.LogWarning(this.name + ": Has no Image");
        }
    }
    public abstract SaveDataType SaveData();
    public abstract List<VariableReplacer> GetVariableReplacers(TextManager textManager);
}
