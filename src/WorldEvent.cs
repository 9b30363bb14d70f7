/*
 * Abstract base for quest map events that play description pages in a popup and then hand off to a
 * subclass. BaseInit binds the popup, runs the subclass setup and shows page zero. Each
 * HandleNextPage call then advances NextIndex through the parallel description, key and audio
 * lists until HandleEndOfDescription takes over. IsAvailable decides whether the event may be
 * offered, using cooldown entries, state and character requirements, and the non-repeatable list
 * that OnTriggered fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;

public abstract class WorldEvent : BaseScriptableObject, IEventPopupHandler, QuestBaseEvent
{
    public List<LocalizedString> EventDescriptionKeys = new List<LocalizedString>();
    public List<GameText.GameTextStruct> EventDescription = new List<GameText.GameTextStruct>();
    public List<AudioClip> AudioCues = new List<AudioClip>();
    public Sprite EventPicture;

    protected EventPopup EventPopup;
    protected int NextIndex;

    public GameObject Prefab;
    public bool NotRepeatable;
    public bool FollowEvent;

    public bool StaticEvent;
    public bool AllCharactersAreActors;

    public bool Cooldown;
    public int MinCooldown;

    public ObjectRequirements.ObjectRequirementStruct StateRequirements;
    public ObjectRequirements.ObjectRequirementStruct CharacterRequirements;
    public ObjectRequirements.ObjectRequirementStruct AnyCharacterRequirements;

    public AudioClip BGM;
    public bool StopBGM;

    public abstract List<VariableReplacer> GetVariableReplacers();
    public abstract void InitEvent();
    public abstract void HandleEndOfDescription();

    public void BaseInit(EventPopup eventPopup)
    {
        EventPopup = eventPopup;
        InitEvent();
        // The reset comes before the first HandleNextPage, so a reused instance starts again from
        // page zero.
        NextIndex = 0;
        HandleNextPage();
    }

    public virtual void HandleNextPage()
    {
        // Audio cues share the page index; a page without a cue skips SetEffectSound, and a cue
        // can still play on the call that ends the description.
        if(NextIndex < AudioCues.Count)
        {
            EventPopup.SetEffectSound(AudioCues[NextIndex]);
        }

        if (NextIndex < EventDescription.Count)
        {
            // EventDescriptionKeys is indexed alongside EventDescription, so it must be at least
            // as long; OnValidate reports mismatched counts.
            EventPopup.SetEventDescription(UtilityClass.GetLocalizedStringTextWithVariables(EventDescriptionKeys[NextIndex], EventDescription[NextIndex], GetVariableReplacers()), this);
            NextIndex += 1;
        }
        else
        {
            HandleEndOfDescription();
        }
    }

    public override BaseScriptableObject GetNewInstance()
    {
        // Returns a clone of the asset, so per-run state such as NextIndex and EventPopup lives on
        // the copy.
        return Instantiate(this);
    }

    /// <summary>
    /// Returns true if this event is available
    /// </summary>
    public bool IsAvailable(Database database,bool loading)
    {
        // If not repeatable and the event was already used, then skip event
        if (NotRepeatable && database.NotRepeatableEvents.FirstOrDefault(eve => eve.ID == ID) != null)
        {
            return false;
        }

        // If still on cooldown, then skip event
        Database.WorldEventOnCooldownStruct worldEventOnCooldownStruct = database.WorldEventsCooldown.FirstOrDefault(eve => eve.ID == ID);
        // When the event has no entry, FirstOrDefault yields a default struct with Cooldown 0, so
        // the event passes. While loading, an event still on cooldown stays allowed if its
        // remaining cooldown is at least MinCooldown: with MinCooldown 3, a remaining cooldown of
        // 5 passes and 2 fails.
        if (Cooldown && worldEventOnCooldownStruct.Cooldown > 0)
        {
            if (!loading || worldEventOnCooldownStruct.Cooldown < MinCooldown)
                return false;
        }

        return AreRequirementsFullfilled(database);
    }

    public bool AreRequirementsFullfilled(Database database)
    {
        // At least one adventurer still on the quest must meet CharacterRequirements; with an
        // empty roster the event is unavailable.
        bool anyCharacter = false;
        foreach (Character character in database.Adventurers)
        {
            if (!character.IsCharacterGoneFromQuest() && CharacterRequirements.DoesCharacterFulfillRequirements(character))
            {
                anyCharacter = true;
                break;
            }
        }

        return StateRequirements.DoesStateFulfillRequirements(database) && anyCharacter;
    }

    public Sprite GetEventImage()
    {
        return EventPicture;
    }

    protected virtual  void OnValidate()
    {
        if (EventPicture == null && !FollowEvent)
            Debug.LogWarning(name + ": has no image", this);
        if (!FollowEvent && !StaticEvent && Prefab == null)
            Debug.LogError(name + ": has no Prefab", this);
        else if (Prefab != null && Prefab.GetComponent<EventTile>() == null)
        {
            Debug.LogError(name +": Prefab has no EventTileScript", this);
    }
        if (EventDescription.Count != EventDescriptionKeys.Count)
            Debug.LogError(name + ": Missing Keys", this);
    }

    #region IEventPopupHandler
    public void OnTriggered(Database database)
    {
        // Marks the event as used so that IsAvailable rejects it later by ID.
        if(NotRepeatable)
            database.NotRepeatableEvents.Add(this);
    }
    #endregion

    #region QuestBaseEvent

    public AudioClip GetBGMToChangeTo()
    {
        return BGM;
    }

    public bool StopMusic()
    {
        return StopBGM;
    }

    public bool SetCharactersAsActors()
    {
        return AllCharactersAreActors;
    }
    #endregion
}
