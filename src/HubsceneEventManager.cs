using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// Manages all the events that happen in the hubscene between the different characters
/// </summary>
public class HubsceneEventManager : MonoBehaviour, IListener
{
    /// <summary>
    /// The hubsceneEvents are not saved to a database because they are temporary only for ONE day moved to the database on endday and after that on progressaday they are removed from the database because the days ends
    /// </summary>
    [SerializeField]
    private List<HubsceneEvent> HubsceneEvents = new List<HubsceneEvent>();
    private static HubsceneEventManager Instance;

    public RelationshipEvent FailureBlameEvent;
    public CharacterEvent ScarredEvent;
    public AdventurerPartyEvent PartyEvent;
    public CharacterEvent Mourning;

    private Database GlobalDatabase;

    private EventManager EventManager;

    void Awake()
    {
        // One instance lives across scene loads; any later copy destroys itself, so events
        // gathered during the day are kept.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Handles the assignment events and adds hubscene events depending on the chance and the text variables of the different events is initialized with the different text variables corresponding to the event type
    /// </summary>
    /// <param name="infoObjects"></param>
    /// <param name="eventType"></param>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        switch (eventType)
        {
            case Event.EventTypes.FAILURE_BLAME_EVENT:
                // Each event type makes a chance roll first, and if the roll fails the incoming
                // event is simply dropped.
                if (!UtilityClass.RandomChance(FailureBlameEvent.Chance))
                {
                    break;
                }

                Character firstBlameCharacter = null;
                Character secondBlameCharacter = null;

                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.CHARACTER1)
                    {
                        firstBlameCharacter = infoObject.infoObject as Character;
                    }
                    else if (infoObject.InfoType == InfoObject.InfoTypes.CHARACTER2)
                    {
                        secondBlameCharacter = infoObject.infoObject as Character;
                    }
                }

                // A blame event is added only if both characters were found; otherwise nothing is
                // recorded.
                if (firstBlameCharacter != null && secondBlameCharacter != null)
                {
                    // The database is looked up here because handleEvent can run before anything
                    // else has set it.
                    UtilityClass.FindGlobalDatabase(ref GlobalDatabase);
                    RelationShip reln = UtilityClass.GetOrCreateRelationship(firstBlameCharacter, secondBlameCharacter, GlobalDatabase);

                    AddRelationshipEvent(FailureBlameEvent, reln);
                }

                break;

            case Event.EventTypes.SCARRED_EVENT:
                if (!UtilityClass.RandomChance(ScarredEvent.Chance))
                {
                    break;
                }

                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.CHARACTER1)
                    {
                        Character character = infoObject.infoObject as Character;
                        // Every CHARACTER1 entry gets its own scarred event, and duplicates for
                        // the same character are filtered out in AddCharacterEvent.
                        AddCharacterEvent(ScarredEvent, character, null);
                    }
                }

                break;

            case Event.EventTypes.PARTY_EVENT:
                if (!UtilityClass.RandomChance(PartyEvent.Chance))
                {
                    break;
                }

                AdventurerParty adventurerParty = null;
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.ADVENTURER_PARTY)
                    {
                        adventurerParty = infoObject.infoObject as AdventurerParty;
                    }
                }

                AddAdventurerPartyEvent(PartyEvent, adventurerParty);

                break;

            case Event.EventTypes.MOURNING_EVENT:
                Character characterLeftMourning = null;
                Character causeOfDeath = null;

                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.CHARACTER1)
                    {
                        characterLeftMourning = infoObject.infoObject as Character;
                    }

                    if (infoObject.InfoType == InfoObject.InfoTypes.CHARACTER2)
                    {
                        causeOfDeath = infoObject.infoObject as Character;
                    }
                }

                // A character already mourning does not get a second mourning event.
                if(characterLeftMourning.GetCurrentCharacterState() != Character.CharacterStates.MOURNING)
                {
                    AddCharacterEvent(Mourning, characterLeftMourning, causeOfDeath);
                }

                break;

            case Event.EventTypes.LEFT_EVENT:
                break;
        }

    }

    /// <summary>
    /// to create an adventurer party event
    /// </summary>
    /// <param name="adventurerPartyEvent"></param>
    /// <param name="adventurerParty"></param>
    public void AddAdventurerPartyEvent(AdventurerPartyEvent adventurerPartyEvent, AdventurerParty adventurerParty)
    {
        // Each added event is an Instantiate copy of the template, so setting its data never
        // changes the shared asset.
        AdventurerPartyEvent offSpringEvent = Instantiate(adventurerPartyEvent);
        offSpringEvent.SetParty(adventurerParty);

        HubsceneEvents.Add(offSpringEvent);
    }

    /// <summary>
    /// to create an event consisting of multiple characters
    /// </summary>
    /// <param name="multipleCharacterEvent"></param>
    /// <param name="characters"></param>
    public void AddMultipleCharacterEvent(MultipleCharacterEvent multipleCharacterEvent, List<Character> characters)
    {
        MultipleCharacterEvent group = Instantiate(multipleCharacterEvent);
        group.SetCharacters(characters);

        HubsceneEvents.Add(group);
    }

    /// <summary>
    /// to create an event between two characters
    /// </summary>
    /// <param name="relationshipEvent"></param>
    /// <param name="relationship"></param>
    public void AddRelationshipEvent(RelationshipEvent relationshipEvent, RelationShip relationship)
    {
        RelationshipEvent relationEvent = Instantiate(relationshipEvent);
        relationEvent.SetRelationship(relationship);

        HubsceneEvents.Add(relationEvent);
    }

    /// <summary>
    /// to create an event on the guild
    /// </summary>
    /// <param name="guildEvent"></param>
    public void AddGuildEvent(HubsceneGuildEvent guildEvent)
    {
        HubsceneGuildEvent newGuildEvent = Instantiate(guildEvent);
        HubsceneEvents.Add(newGuildEvent);
    }

    /// <summary>
    /// to create a character event, the optional character is used for the char that may have caused the death or has undergone something
    /// </summary>
    /// <param name="characterEvent"></param>
    /// <param name="character"></param>
    /// <param name="optionalCharacter"></param>
    public void AddCharacterEvent(CharacterEvent characterEvent, Character character, Character optionalCharacter = null)
    {
        // Only the first event with the same ID is checked, so a duplicate for the same character
        // is caught only if that character owns the first match; the "&& eve" part skips entries
        // whose object has been destroyed.
        HubsceneEvent existingEvent = HubsceneEvents.FirstOrDefault(eve => eve.ID == characterEvent.ID && eve);

        // An event with this ID that already exists for the same character stops a second one from
        // being added on the same day.
        if (existingEvent != null && (((existingEvent as CharacterEvent).GetCharacter() == character)))
        {
            return;
        }

        CharacterEvent eventCharacter = Instantiate(characterEvent);
        eventCharacter.SetEvent(character, optionalCharacter);

        HubsceneEvents.Add(eventCharacter);
    }

    /// <summary>
    /// to trigger the events that affect a character in a way that the character will not return for assignments anymore in this case the deaths, and all the other events related to the dead character will also be removed
    /// </summary>
    /// <returns></returns>
    public List<HubsceneEvent> ExecuteGoneEvents()
    {
        List<HubsceneEvent> executedEvents = new List<HubsceneEvent>();
        List<HubsceneEvent> returnEvents = new List<HubsceneEvent>();

        // The first pass only collects events, because the list is changed later when related
        // events are removed.
        foreach (var hubsceneEvent in this.HubsceneEvents)
        {
            foreach (HubsceneEventOutcome outcome in hubsceneEvent.Outcomes)
            {
                if (outcome.GetOutcomeType() == HubsceneEventOutcome.OutcomeTypes.SIMPLE)
                {
                    HubsceneEventSimpleOutcome characterOutcome = outcome as HubsceneEventSimpleOutcome;

                    if(characterOutcome.SimpleOutcomeType == HubsceneEventSimpleOutcome.SimpleOutcomeTypes.DEAD || characterOutcome.SimpleOutcomeType == HubsceneEventSimpleOutcome.SimpleOutcomeTypes.LEFT)
                    {
                        returnEvents.Add(hubsceneEvent);
                        // One DEAD or LEFT outcome is enough to mark the event as a gone
                        // event, so the rest of its outcomes are skipped.
                        break;
                    }
                }
            }
        }

        foreach (var hubsceneEvent in returnEvents)
        {
            // Gone events are cast to CharacterEvent, so only character events should have DEAD or
            // LEFT outcomes.
            CharacterEvent charEvent = (hubsceneEvent as CharacterEvent);
            charEvent.ExecuteEvent(EventManager, GlobalDatabase);

            executedEvents.Add(hubsceneEvent);

            // This replaces HubsceneEvents with the events that do not involve the character, so
            // those events will not run later in ExecuteAllEvents.
            RemoveAllEventsRelatedToCharacter(charEvent.GetCharacter());

        }

        return executedEvents;
    }

    /// <summary>
    /// to figure out what events should trigger on the next progression of the day and remove them from the list of hubsceneEvents and also triggers the achievement and cooldown
    /// </summary>
    /// <returns></returns>
    public List<HubsceneEvent> ExecuteAllEvents()
    {
        List<HubsceneEvent> executedEvents = new List<HubsceneEvent>();

        foreach (var hubsceneEvent in this.HubsceneEvents)
        {
            //to trigger outcome
            hubsceneEvent.ExecuteEvent(EventManager, GlobalDatabase);

            //set cooldown if repeatable or remove event from database completely
            if (hubsceneEvent.Repeatable)
            {
                // A repeatable event goes on cooldown, and a one-off event is removed from the
                // possible events for good; only one-off events trigger achievements.
                GlobalDatabase.SetHubsceneEventOnCooldown(hubsceneEvent.ID);
            }
            else
            {
                GlobalDatabase.RemoveHubsceneEventFromPossibleEvents(hubsceneEvent.ID);

                //trigger achievement
                if (!string.IsNullOrEmpty(hubsceneEvent.SteamAPIAchievement))
                {
                    GlobalDatabase.SteamAchievementManager.CheckAchievementDirectly(hubsceneEvent.SteamAPIAchievement, true);
                }
            }

            //reset cooldown
            hubsceneEvent.CurrentCooldown = hubsceneEvent.CooldownPeriod;

            executedEvents.Add(hubsceneEvent);
        }

        // The list is cleared after the loop because changing it during the foreach would throw.
        HubsceneEvents.Clear();

        return executedEvents;
    }

    /// <summary>
    /// Used to remove all the events relating to a certain character
    /// </summary>
    /// <param name="character"></param>
    public void RemoveAllEventsRelatedToCharacter(Character character)
    {
        // Despite its name, this list holds the events to keep, the ones that do not involve the
        // character.
        List<HubsceneEvent> toBeRemoved = new List<HubsceneEvent>();

        foreach (var hubsceneEvent in this.HubsceneEvents)
        {
            //remove events with this character in it from the list
            switch (hubsceneEvent.GetEventType())
            {
                case HubsceneEvent.EventTypes.RELATIONSHIP_EVENT:
                    RelationShip rel = (hubsceneEvent as RelationshipEvent).GetRelationship();

                    //remove event if the character remains in one of the relationships
                    if (rel.RelatedCharacter1 != character && rel.RelatedCharacter2 != character)
                    {
                        toBeRemoved.Add(hubsceneEvent);
                    }

                    break;
                case HubsceneEvent.EventTypes.MULTIPLE_CHARACTER_EVENT:
                    //remove events that related to the character
                    if (!(hubsceneEvent as MultipleCharacterEvent).GetCharacters().Contains(character))
                    {
                        toBeRemoved.Add(hubsceneEvent);
                    }

                    break;
                case HubsceneEvent.EventTypes.CHARACTER_EVENT:
                    //remove event if the character is related to the event 
                    if ((hubsceneEvent as CharacterEvent).GetCharacter() != character)
                    {
                        toBeRemoved.Add(hubsceneEvent);
                    }

                    break;
                case HubsceneEvent.EventTypes.ADVENTURERPARTY_EVENT:
                    //remove event if the character is in the party
                    if (!(hubsceneEvent as AdventurerPartyEvent).AdventurerParty.Members.Contains(character))
                    {
                        toBeRemoved.Add(hubsceneEvent);
                    }

                    break;
                default:
                    // Event types with no character, such as guild events, are always kept.
                    toBeRemoved.Add(hubsceneEvent);

                    break;
            }
        }

        // The kept events replace the whole list.
        this.HubsceneEvents = toBeRemoved;
    }


    #region Init

    /// <summary>
    /// Only the event types listed here are delivered to handleEvent.
    /// </summary>
    public void Init(EventManager eventManager, Database globalDatabase)
    {
        this.EventManager = eventManager;
        this.GlobalDatabase = globalDatabase;

        eventManager.addListener(this, Event.EventTypes.FAILURE_BLAME_EVENT);
        eventManager.addListener(this, Event.EventTypes.SCARRED_EVENT);
        eventManager.addListener(this, Event.EventTypes.LEFT_EVENT);
        eventManager.addListener(this, Event.EventTypes.PARTY_EVENT);
        eventManager.addListener(this, Event.EventTypes.MOURNING_EVENT);
    }


    #endregion

}
