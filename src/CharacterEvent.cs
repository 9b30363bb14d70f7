/*
 * Defines a hub event aimed at one character, with an optional second character used only in event
 * text. It checks whether a candidate meets its requirements, and the dead-character variant also
 * checks a dead character and the relationship between the two. It applies its outcomes to the
 * main character and to the guild's item stock, and it saves and restores itself. Saving stores
 * only character IDs plus the base event data. Loading runs in two passes: first it copies
 * requirements and display data from the database template with the same ID, then it resolves the
 * saved IDs into Character objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New CharacterEvent", menuName = "HubsceneEvents/CharacterEvent")]
public class CharacterEvent : HubsceneEvent
{
    /// <summary>
    /// Copied from the template on load; this class does not read it itself.
    /// </summary>
    public bool RelatedToDeadCharacter;
    /// <summary>
    /// Main character that the outcomes act on; set by SetEvent or restored from its saved ID by
    /// LoadReferencesCharacterEventData.
    /// </summary>
    protected Character Character;
    /// <summary>
    /// Second character; it only feeds #CHARACTER2 and its pronouns, and no outcome touches it
    /// here.
    /// </summary>
    protected Character OptionalCharacter;
    /// <summary>
    /// Requirements checked against the candidate character in both requirement checks below.
    /// </summary>
    public ObjectRequirements.ObjectRequirementStruct ObjectRequirement;
    /// <summary>
    /// Requirements on the dead character itself; only DoesDeadCharacterFullfillRequirements uses
    /// them.
    /// </summary>
    public ObjectRequirements.ObjectRequirementStruct RelatedDeadCharacterObjectRequirement;
    /// <summary>
    /// Requirements on the relationship between the candidate and the dead character.
    /// </summary>
    public ObjectRequirements.ObjectRequirementStruct RelatedDeadCharacterRelationObjectRequirement;
    /// <summary>
    /// Requirements on the guild's overall state, evaluated against the Database.
    /// </summary>
    public ObjectRequirements.ObjectRequirementStruct GuildStateRequirements;

    [System.Serializable]
    public class SaveDataCharacterEvent : SaveDataHubsceneEvent
    {
        /// <summary>
        /// Character IDs; they stay null when the matching character was unset at save time, and
        /// loading skips them then.
        /// </summary>
        public string Character;
        public string OptionalCharacter;

        /// <summary>
        /// Builds a fresh CharacterEvent and fills it from this save data; the character references
        /// are resolved later in LoadReferences.
        /// </summary>
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            CharacterEvent newData = ScriptableObject.CreateInstance("CharacterEvent") as CharacterEvent;
            newData.LoadData(this, globalDatabase);
            return newData;
        }
    }

    /// <summary>
    /// Binds the event to its characters; optionalCharacter may be null, which only drops the
    /// #CHARACTER2 placeholders.
    /// </summary>
    public void SetEvent(Character character, Character optionalCharacter)
    {
        this.Character = character;
        this.OptionalCharacter = optionalCharacter;
    }

    public Character GetCharacter()
    {
        return this.Character;
    }

    public override EventTypes GetEventType()
    {
        return EventTypes.CHARACTER_EVENT;
    }

    /// <summary>
    /// Both checks run before their results are combined; the result is true only when the
    /// character and the guild state both pass.
    /// </summary>
    public bool DoesCharacterFullfillRequirements(Character character, Database database)
    {
        bool characterRequirement = ObjectRequirement.DoesCharacterFulfillRequirements(character);
        bool guildStateRequirement = GuildStateRequirements.DoesStateFulfillRequirements(database);

        return characterRequirement && guildStateRequirement;
    }

    /// <summary>
    /// Combines four checks with AND. Each check is computed first, so GetOrCreateRelationship is
    /// called even when an earlier check has already failed. For example, a passing character and
    /// guild state with a failing relationship check still give false.
    /// </summary>
    public bool DoesDeadCharacterFullfillRequirements(Character character, Character deadCharacter, Database database)
    {
        bool characterRequirement = ObjectRequirement.DoesCharacterFulfillRequirements(character);
        bool guildStateRequirement = GuildStateRequirements.DoesStateFulfillRequirements(database);
        bool deadCharacterRelationShipRequirement = RelatedDeadCharacterRelationObjectRequirement.DoesRelationShipFullfillRequirements(UtilityClass.GetOrCreateRelationship(character, deadCharacter, database));
        bool deadCharacterRequirement = RelatedDeadCharacterObjectRequirement.DoesCharacterFulfillRequirements(deadCharacter);

        return characterRequirement && guildStateRequirement && deadCharacterRelationShipRequirement && deadCharacterRequirement;
    }

    /// <summary>
    /// Builds placeholder replacements for event text: #CHARACTER1 plus pronoun set 1 for the main
    /// character, and #CHARACTER2 plus set 2 for the optional one. An absent character adds
    /// nothing, so with both null the list is empty.
    /// </summary>
    public override List<VariableReplacer> GetVariableReplacers(TextManager textManager)
    {
        List<VariableReplacer> variableReplacers = new List<VariableReplacer>();

        if (this.Character != null)
        {
            variableReplacers.Add(new VariableReplacer("#CHARACTER1", Character.GetName(textManager)));
            variableReplacers.AddRange(textManager.GetPronounReplacers(Character.Gender, 1));
        }

        if (OptionalCharacter != null)
        {
            variableReplacers.Add(new VariableReplacer("#CHARACTER2", OptionalCharacter.GetName(textManager)));
            variableReplacers.AddRange(textManager.GetPronounReplacers(OptionalCharacter.Gender, 2));
        }

        return variableReplacers;
    }
    /// <summary>
    /// Writes the character IDs into the given save object, then lets the base class add the ID,
    /// cooldown and relationship changes and return it.
    /// </summary>
    public SaveDataType SaveCharacterEventData(SaveDataCharacterEvent save)
    {
        if (this.Character != null)
        {
            save.Character = this.Character.GetID();
        }

        if (OptionalCharacter != null)
        {
            save.OptionalCharacter = OptionalCharacter.GetID();
        }

        return SaveHubsceneEventData(save);
    }

    /// <summary>
    /// First load pass: restores the base fields, then copies the requirement settings from the
    /// database template, since the save data does not hold them. If no template has this ID, the
    /// requirements keep their current values.
    /// </summary>
    public void LoadSaveCharacterEventData(SaveDataCharacterEvent saveDataCharacterEvent, Database database)
    {
        LoadSaveHubsceneEventData(saveDataCharacterEvent, database);

        HubsceneEvent hubsceneEvent = database.GetHubsceneEvent(ID);
        if (hubsceneEvent != null)
        {
            CharacterEvent characterEvent = hubsceneEvent as CharacterEvent;
            this.ObjectRequirement = characterEvent.ObjectRequirement;
            this.GuildStateRequirements = characterEvent.GuildStateRequirements;
            this.RelatedToDeadCharacter = characterEvent.RelatedToDeadCharacter;
            this.RelatedDeadCharacterObjectRequirement = characterEvent.RelatedDeadCharacterObjectRequirement;
            this.RelatedDeadCharacterRelationObjectRequirement = characterEvent.RelatedDeadCharacterRelationObjectRequirement;
        }
    }

    /// <summary>
    /// Second load pass: resolves the saved IDs into characters through the database. An empty or
    /// missing ID leaves its field unchanged.
    /// </summary>
    public void LoadReferencesCharacterEventData(SaveDataCharacterEvent saveDataCharacterEvent, Database database)
    {
        // Relationship changes are resolved before the characters, pairing saved and live entries
        // by index.
        LoadReferencesHubsceneEvent(saveDataCharacterEvent, database);

        if (!string.IsNullOrEmpty(saveDataCharacterEvent.Character))
        {
            this.Character = database.GetCharacter(saveDataCharacterEvent.Character);
        }

        if (!string.IsNullOrEmpty(saveDataCharacterEvent.OptionalCharacter))
        {
            this.OptionalCharacter = database.GetCharacter(saveDataCharacterEvent.OptionalCharacter);
        }
    }

    /// <summary>
    /// Applies each outcome in list order to the main character or to the guild's item stock. If
    /// the main character is dead, the whole event does nothing.
    /// </summary>
    public override void ExecuteEvent(EventManager eventManager, Database globalDatabase)
    {
        if (Character.IsCharacterDead())
        {
            return;
        }

        foreach (HubsceneEventOutcome outcome in this.Outcomes)
        {
            HubsceneEventOutcome.OutcomeTypes outcomeType = outcome.GetOutcomeType();
            switch (outcomeType)
            {
                // Simple outcomes have no effect here, and types without a case, such as
                // relationship changes and guild effects, are ignored.
                case HubsceneEventOutcome.OutcomeTypes.SIMPLE:
                    break;

                case HubsceneEventOutcome.OutcomeTypes.INJURY:
                    HubsceneEventInjuryOutcome hubsceneEventInjuryOutcome = outcome as HubsceneEventInjuryOutcome;

                    // InjuryValue lies in 0..1 per the outcome's inspector range; Heal chooses
                    // between adding and removing that amount.
                    if (!hubsceneEventInjuryOutcome.Heal)
                    {
                        this.Character.IncreaseInjuries(hubsceneEventInjuryOutcome.InjuryValue);
                    }
                    else
                    {
                        this.Character.HealInjuries(hubsceneEventInjuryOutcome.InjuryValue);
                    }
                    break;

                case HubsceneEventOutcome.OutcomeTypes.MOOD:
                    HubsceneEventMoodOutcome hubsceneEventMoodOutcome = outcome as HubsceneEventMoodOutcome;
                    this.Character.AddMoodChange(hubsceneEventMoodOutcome.MoodChange);

                    break;

                case HubsceneEventOutcome.OutcomeTypes.CHARACTER_STATE:
                    HubsceneEventForcedCharacterStateOutcome hubsceneEventForcedCharacterStateOutcome = outcome as HubsceneEventForcedCharacterStateOutcome;
                    this.Character.SetCharacterState(hubsceneEventForcedCharacterStateOutcome.CharacterState, hubsceneEventForcedCharacterStateOutcome.ForcedLength);
                    break;

                case HubsceneEventOutcome.OutcomeTypes.TRAIT:
                    HubsceneEventTraitOutcome traitOutcome = outcome as HubsceneEventTraitOutcome;
                    // Losing removes the trait; gaining adds it only when the character lacks it,
                    // so the same trait is never added twice.
                    if (traitOutcome.Lose)
                    {
                        this.Character.RemoveTrait(traitOutcome.Trait.ID);
                    }
                    else if (this.Character.GetTrait(traitOutcome.Trait.ID) == null)
                    {
                        this.Character.AddTrait(traitOutcome.Trait);
                    }
                    break;

                case HubsceneEventOutcome.OutcomeTypes.EXPERIENCE:
                    HubsceneEventOutcomeExperience outcomeExperience = outcome as HubsceneEventOutcomeExperience;
                    // The list holds only this character, so the average level is its own level;
                    // e.g. 10 base points at level 2 give 10 × (1 + 0.5 × 2) = 20.
                    this.Character.AddExperiencePoints(outcomeExperience.GetExperiencePoints(new List<Character>() { this.Character }), true);
                    break;

                // Item outcomes act on the guild's shared stock through the global database, not
                // on the character.
                case HubsceneEventOutcome.OutcomeTypes.ITEM_LOST:
                    HubsceneEventLoseItemOutcome loseItemOutcome = outcome as HubsceneEventLoseItemOutcome;
                    foreach (HubsceneEventLoseItemOutcome.LoseItemStruct loseItem in loseItemOutcome.LostItems)
                    {
                        globalDatabase.RemoveItemStackless(loseItem.BaseItem, loseItem.Amount);
                    }
                    break;

                // Gained items are read from the same LostItems list; the outcome's GainItems flag
                // is what sends it to this case.
                case HubsceneEventOutcome.OutcomeTypes.ITEM_GAINED:
                    HubsceneEventLoseItemOutcome gainItemOutcome = outcome as HubsceneEventLoseItemOutcome;
                    foreach (HubsceneEventLoseItemOutcome.LoseItemStruct loseItem in gainItemOutcome.LostItems)
                    {
                        globalDatabase.AddGuildItem(loseItem.BaseItem, loseItem.Amount);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Uses a fresh save object each time because the base save appends to its relationship list.
    /// </summary>
    public override SaveDataType SaveData()
    {
        SaveDataCharacterEvent saveDataCharacterEvent = new SaveDataCharacterEvent();

        return SaveCharacterEventData(saveDataCharacterEvent);
    }

    /// <summary>
    /// Expects the SaveDataCharacterEvent produced by SaveData above.
    /// </summary>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        LoadSaveCharacterEventData(saveDataType as SaveDataCharacterEvent, globalDatabase);
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        LoadReferencesCharacterEventData(saveDataType as SaveDataCharacterEvent, globalDatabase);
    }
}
