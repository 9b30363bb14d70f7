/*
 * A hubscene event tied to one adventurer party. It checks whether a party meets its object
 * requirement, and it applies every configured outcome either to each party member or to the
 * global database. Loading runs in two passes. LoadData restores the shared event fields and
 * copies ObjectRequirement from the database's template event with the same ID. LoadReferences
 * then turns the saved party ID back into a party, so AdventurerParty stays unset until that
 * second pass. In description text, #PARTY is replaced with the party's name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New AdventurerPartyEvent", menuName = "HubsceneEvents/AdventurerPartyEvent")]
public class AdventurerPartyEvent : HubsceneEvent
{
    /// <summary>
    /// On load this is copied from the template event in the database, not read from the save.
    /// </summary>
    public ObjectRequirements.ObjectRequirementStruct ObjectRequirement;

    /// <summary>
    /// Saved only as its ID and resolved again in LoadReferences.
    /// </summary>
    public AdventurerParty AdventurerParty;

    #region Parties
    public void SetParty(AdventurerParty adventurerParty)
    {
        AdventurerParty = adventurerParty;
    }

    /// <summary>
    /// Checks the party passed in, not the stored one, so a candidate party can be tested before
    /// SetParty binds it.
    /// </summary>
    public bool RequirementsFullfilled(AdventurerParty adventurerParty)
    {
        return ObjectRequirement.DoesPartyFullfillRequirements(adventurerParty);
    }

    public AdventurerParty GetParty()
    {
        return AdventurerParty;
    }
    #endregion


    /// <summary>
    /// Get the event type
    /// </summary>
    /// <returns></returns>
    public override EventTypes GetEventType()
    {
        return EventTypes.ADVENTURERPARTY_EVENT;
    }

    #region Save & Load
    /// <summary>
    /// Save data for adventurer party events
    /// </summary>
    [Serializable]
    public class SaveDataAdventurerPartyEvent : SaveDataHubsceneEvent
    {
        /// <summary>
        /// Holds the bound party's ID; it keeps its default value when no party was set at save
        /// time.
        /// </summary>
        public string AdventurerParty;

        // Get Loaded Data in Form of a new adventurer party event instance
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Only LoadData runs here, so the party reference is still unset until LoadReferences
            // is called on the result.
            AdventurerPartyEvent loadedAdventurerPartyEvent = ScriptableObject.CreateInstance("AdventurerPartyEvent") as AdventurerPartyEvent;
            loadedAdventurerPartyEvent.LoadData(this, globalDatabase);
            return loadedAdventurerPartyEvent;
        }
    }

    public SaveDataType SaveAdventurerPartyEventData(SaveDataAdventurerPartyEvent save)
    {
        // The party ID is written only when a party is bound; the base call then fills the fields
        // shared by all hubscene events.
        if (AdventurerParty != null)
        {
            save.AdventurerParty = AdventurerParty.ID;
        }

        return SaveHubsceneEventData(save);
    }

    public void LoadSaveAdventurerPartyEventData(SaveDataAdventurerPartyEvent saveDataAdventurerPartyEvent, Database database)
    {
        // Runs before the lookup below, which uses this event's ID.
        LoadSaveHubsceneEventData(saveDataAdventurerPartyEvent, database);

        // Get the related base event
        HubsceneEvent baseAdventurerPartyEvent = database.GetHubsceneEvent(ID);

        // If the base event exists
        if (baseAdventurerPartyEvent != null)
        {
            // Requirements come from the template asset rather than the save, so edits to the
            // asset reach loaded events.
            AdventurerPartyEvent adventurerPartyEvent = baseAdventurerPartyEvent as AdventurerPartyEvent;

            // Load the data of the base event
            ObjectRequirement = adventurerPartyEvent.ObjectRequirement;
        }
    }

    public void LoadReferencesSaveAdventurerPartyEventData(SaveDataAdventurerPartyEvent saveDataAdventurerPartyEvent, Database database)
    {
        LoadReferencesHubsceneEvent(saveDataAdventurerPartyEvent, database);

        // Resolves the saved ID to a party object through the database.
        AdventurerParty = database.GetAdventurerParty(saveDataAdventurerPartyEvent.AdventurerParty);
    }
    #endregion

    #region Description
    public override List<VariableReplacer> GetVariableReplacers(TextManager textManager)
    {
        // The single replacer swaps #PARTY for the bound party's name.
        return new List<VariableReplacer>() { new VariableReplacer("#PARTY", AdventurerParty.Name) };
    }
    #endregion

    /// <summary>
    /// Applies each outcome in list order. Most cases loop over every party member, the two item
    /// cases change the global database instead, and SIMPLE as well as unlisted types do nothing.
    /// </summary>
    public override void ExecuteEvent(EventManager eventManager, Database globalDatabase)
    {
        foreach (HubsceneEventOutcome outcome in Outcomes)
        {
            switch (outcome.GetOutcomeType())
            {
                // Inuries happen directly to character
                case (HubsceneEventOutcome.OutcomeTypes.INJURY):
                    HubsceneEventInjuryOutcome hubsceneEventInjuryOutcome = outcome as HubsceneEventInjuryOutcome;
                    foreach (Character character in AdventurerParty.Members)
                    {
                        // The Heal flag picks the direction; the same InjuryValue is either
                        // removed or added.
                        if (!hubsceneEventInjuryOutcome.Heal)
                        {
                            character.IncreaseInjuries(hubsceneEventInjuryOutcome.InjuryValue);
                        }
                        else
                        {
                            character.HealInjuries(hubsceneEventInjuryOutcome.InjuryValue);
                        }
                    }
                    break;
                // MOOD MULTIPLIER OCCURES IN DUNGEONS
                case (HubsceneEventOutcome.OutcomeTypes.MOOD):
                    HubsceneEventMoodOutcome hubsceneEventMoodOutcome = outcome as HubsceneEventMoodOutcome;
                    foreach (Character character in AdventurerParty.Members)
                    {
                        // Each member receives the same mood change.
                        character.AddMoodChange(hubsceneEventMoodOutcome.MoodChange);
                    }
                    break;
                case (HubsceneEventOutcome.OutcomeTypes.SIMPLE):
                    break;
                case (HubsceneEventOutcome.OutcomeTypes.CHARACTER_STATE):
                    HubsceneEventForcedCharacterStateOutcome hubsceneEventForcedCharacterStateOutcome = outcome as HubsceneEventForcedCharacterStateOutcome;
                    foreach (Character character in AdventurerParty.Members)
                    {
                        character.SetCharacterState(hubsceneEventForcedCharacterStateOutcome.CharacterState, hubsceneEventForcedCharacterStateOutcome.ForcedLength);
                    }
                    break;
                case (HubsceneEventOutcome.OutcomeTypes.TRAIT):
                    HubsceneEventTraitOutcome hubsceneEventTraitOutcome = outcome as HubsceneEventTraitOutcome;
                    foreach (Character character in AdventurerParty.Members)
                    {
                        // Remove
                        if (hubsceneEventTraitOutcome.Lose)
                        {
                            // Removal goes by trait ID. Adding below happens only when the member
                            // has no trait with that ID, so a member never gets it twice.
                            character.RemoveTrait(hubsceneEventTraitOutcome.Trait.ID);
                        }
                        else // Add/Change Trait
                        {
                            // If we can add the trait
                            if (character.GetTrait(hubsceneEventTraitOutcome.Trait.ID) == null)
                            {
                                character.AddTrait(hubsceneEventTraitOutcome.Trait);
                            }
                        }
                    }
                    break;
                case (HubsceneEventOutcome.OutcomeTypes.RELATIONSHIPCHANGE):
                    HubsceneEventRelationshipChangeOutcome hubsceneEventRelationshipChangeOutcome = outcome as HubsceneEventRelationshipChangeOutcome;
                    // Visits each unordered pair once, because j starts at i + 1. A 3-member party
                    // gives pairs (0,1), (0,2) and (1,2), and no member is paired with itself.
                    for (int i = 0; i < AdventurerParty.Members.Count; i++)
                    {
                        for (int j = i + 1; j < AdventurerParty.Members.Count; j++)
                        {
                            RelationShip relationShip = UtilityClass.GetOrCreateRelationship(AdventurerParty.Members[i], AdventurerParty.Members[j], globalDatabase);
                            // Each returned change is kept in this event's RelationShipChanges
                            // list.
                            RelationShipChanges.Add(relationShip.AddRelationshipChange(hubsceneEventRelationshipChangeOutcome.RelationShipChange, eventManager));
                        }
                    }
                    break;
                case (HubsceneEventOutcome.OutcomeTypes.EXPERIENCE):
                    HubsceneEventOutcomeExperience experience = outcome as HubsceneEventOutcomeExperience;
                    // The amount is computed once from the whole party, and every member then gets
                    // that same value.
                    int experiencePoints = experience.GetExperiencePoints(AdventurerParty.Members);

                    // Add exp to all party members
                    foreach (Character character in AdventurerParty.Members)
                    {
                        character.AddExperiencePoints(experiencePoints, true);
                    }
                    break;
                // Event prompts to remove items from players global inventory
                case (HubsceneEventOutcome.OutcomeTypes.ITEM_LOST):
                    foreach (HubsceneEventLoseItemOutcome.LoseItemStruct lostItems in (outcome as HubsceneEventLoseItemOutcome).LostItems)
                    {
                        // Each listed item and amount is taken from the player's global stock.
                        globalDatabase.RemoveItemStackless(lostItems.BaseItem, lostItems.Amount);
                    }
                    break;
                // Event prompts to add items to players global inventory
                case (HubsceneEventOutcome.OutcomeTypes.ITEM_GAINED):
                    foreach (HubsceneEventLoseItemOutcome.LoseItemStruct lostItems in (outcome as HubsceneEventLoseItemOutcome).LostItems)
                    {
                        // Each listed item and amount is added to the guild inventory.
                        globalDatabase.AddGuildItem(lostItems.BaseItem, lostItems.Amount);
                    }
                    break;
                default:
                    break;
            }
        }
    }

    public override SaveDataType SaveData()
    {
        SaveDataAdventurerPartyEvent saveDataAdventurerPartyEvent = new SaveDataAdventurerPartyEvent();
        // The fresh save object is filled first with the party ID and then with the base event
        // fields.
        return SaveAdventurerPartyEventData(saveDataAdventurerPartyEvent);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        // The as-cast gives null when the save is of another type.
        SaveDataAdventurerPartyEvent saveDataStoryHubsceneEvent = saveDataType as SaveDataAdventurerPartyEvent;
        LoadSaveAdventurerPartyEventData(saveDataStoryHubsceneEvent, globalDatabase);
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataAdventurerPartyEvent saveDataAdventurerPartyEvent = saveDataType as SaveDataAdventurerPartyEvent;

        // Must follow LoadData, since it only fills in the party reference.
        LoadReferencesSaveAdventurerPartyEventData(saveDataAdventurerPartyEvent, globalDatabase);
    }
}
