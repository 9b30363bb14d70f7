/*
 * A hub-scene event built around one relationship between two characters. RequirementsFullfilled
 * decides whether a relationship qualifies in either character order. SetRelationship then assigns
 * the partners so that Partner2 is the outcome target. ExecuteEvent applies outcomes to Partner2
 * alone when TargetedOutcome is set, otherwise to both, and relationship changes go to the stored
 * relationship. Saving keeps only IDs; loading copies the requirement settings from the database's
 * event with this ID, and a later references pass resolves the relationship and partners.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New RelationshipEvent", menuName = "HubsceneEvents/RelationshipEvents")]

public class RelationshipEvent : HubsceneEvent
{
    public bool TargetedOutcome;//if true, only second character is target for outcomes
    /// <summary>
    /// TargetRequirement must be met by the target, checked as (target, other).
    /// CharacterObjectRequirement must be met by the other character, checked as (other, target).
    /// </summary>
    public ObjectRequirements.ObjectRequirementStruct TargetRequirement;
    public ObjectRequirements.ObjectRequirementStruct CharacterObjectRequirement;
    /// <summary>
    /// Checked against the relationship itself in RequirementsFullfilled.
    /// </summary>
    public ObjectRequirements.ObjectRequirementStruct RelationRequirement;
    /// <summary>
    /// Set by SetRelationship or the references load. After SetRelationship, Partner2 is the
    /// outcome target and Partner1 the other character.
    /// </summary>
    protected RelationShip RelationShip;
    protected Character Partner1;
    protected Character Partner2;

    public override EventTypes GetEventType()
    {
        return EventTypes.RELATIONSHIP_EVENT;
    }

    /// <summary>
    /// UtilityClass.RandomChance(50) picks the starting order, with Partner2 as the default target.
    /// Partner1 becomes the target only if it passes the active checks in that role; otherwise the
    /// random order stands, whether or not it passes. For example, with order A, B and only
    /// TargetRequirement active, if A passes as target the result is Partner1 = B and Partner2 = A.
    /// </summary>
    public void SetRelationship(RelationShip relationShip)
    {
        RelationShip = relationShip;

        if (UtilityClass.RandomChance(50))
        {
            Partner1 = RelationShip.RelatedCharacter1;
            Partner2 = RelationShip.RelatedCharacter2;
        }
        else
        {
            Partner1 = RelationShip.RelatedCharacter2;
            Partner2 = RelationShip.RelatedCharacter1;
        }

        Character target = Partner2;
        Character nonTarget = Partner1;

        if (TargetRequirement.Active)
        {
            if (CharacterObjectRequirement.Active)
            {
                // With both requirements active, the swap needs Partner1 to pass as target and
                // Partner2 to pass as the other character.
                if (TargetRequirement.DoesPairCharacterFulfillRequirements(Partner1, Partner2) && CharacterObjectRequirement.DoesPairCharacterFulfillRequirements(Partner2, Partner1))
                {
                    target = Partner1;
                    nonTarget = Partner2;
                }

            }
            else
            {
                if (TargetRequirement.DoesPairCharacterFulfillRequirements(Partner1, Partner2))
                {
                    target = Partner1;
                    nonTarget = Partner2;
                }
            }

        }
        else
        {
            if (CharacterObjectRequirement.Active)
            {
                // With only the character requirement active, the swap happens when Partner2 meets
                // it as the other character, which makes Partner1 the target.
                if (CharacterObjectRequirement.DoesPairCharacterFulfillRequirements(Partner2, Partner1))
                {
                    target = Partner1;
                    nonTarget = Partner2;
                }


            }
        }

        // Normalizes the fields so Partner1 is the other character and Partner2 the target, which
        // GetTargets relies on when TargetedOutcome is set.
        Partner1 = nonTarget;
        Partner2 = target;

    }

    public RelationShip GetRelationship()
    {
        return RelationShip;
    }

    /// <summary>
    /// The relationship requirement must pass, and the character checks must pass for at least one
    /// of the two orders. When neither character requirement is active, characterRequired is true
    /// and only the relationship check decides.
    /// </summary>
    public bool RequirementsFullfilled(RelationShip relationShip)
    {
        bool relationRequired = RelationRequirement.DoesRelationShipFullfillRequirements(relationShip);

        bool characterRequired = false;

        if (CharacterObjectRequirement.Active)
        {
            if (TargetRequirement.Active)
            {
                // Both requirements must hold for the same assignment: one character as the other
                // side and the other as target, tried both ways round.
                if ((CharacterObjectRequirement.DoesPairCharacterFulfillRequirements(relationShip.RelatedCharacter1, relationShip.RelatedCharacter2) && TargetRequirement.DoesPairCharacterFulfillRequirements(relationShip.RelatedCharacter2, relationShip.RelatedCharacter1))
                    || (CharacterObjectRequirement.DoesPairCharacterFulfillRequirements(relationShip.RelatedCharacter2, relationShip.RelatedCharacter1) && TargetRequirement.DoesPairCharacterFulfillRequirements(relationShip.RelatedCharacter1, relationShip.RelatedCharacter2)))
                {
                    characterRequired = true;
                }
            }
            else
            {
                // Either character may meet the requirement as the other side.
                if (CharacterObjectRequirement.DoesPairCharacterFulfillRequirements(relationShip.RelatedCharacter1, relationShip.RelatedCharacter2) || CharacterObjectRequirement.DoesPairCharacterFulfillRequirements(relationShip.RelatedCharacter2, relationShip.RelatedCharacter1))
                {
                    characterRequired = true;
                }
            }

        }
        else
        {
            if (TargetRequirement.Active)
            {
                // Either character may meet the requirement as target.
                if (TargetRequirement.DoesPairCharacterFulfillRequirements(relationShip.RelatedCharacter1, relationShip.RelatedCharacter2) || TargetRequirement.DoesPairCharacterFulfillRequirements(relationShip.RelatedCharacter2, relationShip.RelatedCharacter1))
                {
                    characterRequired = true;
                }
            }
            else
            {
                characterRequired = true;
            }


        }

        return characterRequired && relationRequired;
    }

    /// <summary>
    /// Returns no replacers when there is no relationship. If either partner is missing,
    /// SetRelationship runs again and can draw a new random order. Then #CHARACTER1 and #CHARACTER2
    /// and their pronouns come from Partner1 and Partner2.
    /// </summary>
    public override List<VariableReplacer> GetVariableReplacers(TextManager textManager)
    {
        List<VariableReplacer> variableReplacers = new List<VariableReplacer>();
        if (RelationShip != null)
        {

            if (Partner1 == null || Partner2 == null)
            {
                SetRelationship(RelationShip);
            }

            variableReplacers.Add(new VariableReplacer("#CHARACTER1", Partner1.GetName(textManager)));
            variableReplacers.AddRange(textManager.GetPronounReplacers(Partner1.Gender, 1));
            variableReplacers.Add(new VariableReplacer("#CHARACTER2", Partner2.GetName(textManager)));
            variableReplacers.AddRange(textManager.GetPronounReplacers(Partner2.Gender, 2));
        }
        return variableReplacers;

    }

    /// <summary>
    /// Writes IDs only, and leaves a save field unset when its object is null.
    /// </summary>
    public SaveDataType SaveRelationshipEventData(SaveDataRelationshipEvent saveDataRelationshipEvent)
    {
        if (RelationShip != null)
        {

            saveDataRelationshipEvent.RelationShip = RelationShip.ID;

        }
        if (Partner1 != null)
        {
            saveDataRelationshipEvent.Partner1 = Partner1.GetID();
        }
        if (Partner2 != null)
        {
            saveDataRelationshipEvent.Partner2 = Partner2.GetID();
        }
        return SaveHubsceneEventData(saveDataRelationshipEvent);
    }

    /// <summary>
    /// First load step: base data, then the requirement structs and TargetedOutcome. Those are not
    /// saved, so they are copied from the database's event with this ID. The relationship and
    /// partners wait for the references step.
    /// </summary>
    public void LoadSaveRelationshipEventData(SaveDataRelationshipEvent saveDataRelationshipEvent, Database globalDatabase)
    {
        LoadSaveHubsceneEventData(saveDataRelationshipEvent, globalDatabase);

        HubsceneEvent hubsceneEvent = globalDatabase.GetHubsceneEvent(ID);
        if (hubsceneEvent != null)
        {
            RelationshipEvent relationshipEvent = hubsceneEvent as RelationshipEvent;
            TargetRequirement = relationshipEvent.TargetRequirement;
            CharacterObjectRequirement = relationshipEvent.CharacterObjectRequirement;
            RelationRequirement = relationshipEvent.RelationRequirement;
            TargetedOutcome = relationshipEvent.TargetedOutcome;
        }
    }

    /// <summary>
    /// Second load step: resolves the relationship by ID and, only when it is found, each saved
    /// partner ID. An empty partner ID leaves that partner null until GetVariableReplacers calls
    /// SetRelationship.
    /// </summary>
    public void LoadSaveRelationshipEventDataReferences(SaveDataRelationshipEvent saveDataRelationshipEvent, Database globalDatabase)
    {
        LoadReferencesHubsceneEvent(saveDataRelationshipEvent, globalDatabase);

        RelationShip = globalDatabase.GetRelationShip(saveDataRelationshipEvent.RelationShip);

        if (RelationShip != null)
        {
            if (!string.IsNullOrEmpty(saveDataRelationshipEvent.Partner1))
            {
                Partner1 = globalDatabase.GetCharacter(saveDataRelationshipEvent.Partner1);
            }
            if (!string.IsNullOrEmpty(saveDataRelationshipEvent.Partner2))
            {
                Partner2 = globalDatabase.GetCharacter(saveDataRelationshipEvent.Partner2);
            }
        }

    }

    /// <summary>
    /// When TargetedOutcome is set, the only target is Partner2, the character SetRelationship
    /// chose as target.
    /// </summary>
    public List<Character> GetTargets()
    {
        List<Character> targetCharacters = new List<Character>();
        if (TargetedOutcome)
        {
            targetCharacters.Add(Partner2);
        }
        else
        {
            targetCharacters.Add(Partner1);
            targetCharacters.Add(Partner2);
        }

        return targetCharacters;
    }



    /// <summary>
    /// Applies each outcome in order to the targets from GetTargets. A relationship change is added
    /// once to the stored relationship, whatever the targets are. Item outcomes change the guild's
    /// stock in the database.
    /// </summary>
    public override void ExecuteEvent(EventManager eventManager, Database database)
    {
        List<Character> targets = GetTargets();
        foreach (HubsceneEventOutcome outcome in Outcomes)
        {
            HubsceneEventOutcome.OutcomeTypes outcomeType = outcome.GetOutcomeType();
            switch (outcomeType)
            {
                case HubsceneEventOutcome.OutcomeTypes.INJURY:

                    HubsceneEventInjuryOutcome injuryOutcome = outcome as HubsceneEventInjuryOutcome;
                    foreach (Character character in targets)
                    {
                        if (!injuryOutcome.Heal)
                        {
                            character.IncreaseInjuries(injuryOutcome.InjuryValue);
                        }
                        else
                        {
                            character.HealInjuries(injuryOutcome.InjuryValue);
                        }
                    }
                    break;
                case HubsceneEventOutcome.OutcomeTypes.MOOD:

                    HubsceneEventMoodOutcome moodOutcome = outcome as HubsceneEventMoodOutcome;
                    foreach (Character character in targets)
                    {
                        character.AddMoodChange(moodOutcome.MoodChange);
                    }
                    break;
                // Simple outcomes loop over the targets but change nothing.
                case HubsceneEventOutcome.OutcomeTypes.SIMPLE:

                    foreach (Character character in targets)
                    {

                    }
                    break;
                case HubsceneEventOutcome.OutcomeTypes.CHARACTER_STATE:
                    HubsceneEventForcedCharacterStateOutcome characterStateOutcome = outcome as HubsceneEventForcedCharacterStateOutcome;
                    foreach (Character character in targets)
                    {
                        character.SetCharacterState(characterStateOutcome.CharacterState, characterStateOutcome.ForcedLength);
                    }

                    break;
                case HubsceneEventOutcome.OutcomeTypes.TRAIT:
                    HubsceneEventTraitOutcome traitOutcome = outcome as HubsceneEventTraitOutcome;
                    foreach (Character character in targets)
                    {
                        if (traitOutcome.Lose)
                        {
                            character.RemoveTrait(traitOutcome.Trait.ID);
                        }
                        else if (character.GetTrait(traitOutcome.Trait.ID) == null)
                        {
                            character.AddTrait(traitOutcome.Trait);
                        }
                    }
                    break;
                case HubsceneEventOutcome.OutcomeTypes.RELATIONSHIPCHANGE:
                    HubsceneEventRelationshipChangeOutcome relationshipOutcome = outcome as HubsceneEventRelationshipChangeOutcome;
                    // Uses RelationShip without a null check, so the relationship must already be
                    // set or loaded.
                    RelationShipChanges.Add(RelationShip.AddRelationshipChange(relationshipOutcome.RelationShipChange, eventManager));

                    break;
                case HubsceneEventOutcome.OutcomeTypes.EXPERIENCE:

                    // One experience amount is computed from the target group and given to every
                    // target.
                    int xpGained = (outcome as HubsceneEventOutcomeExperience).GetExperiencePoints(targets); //technical debt
                    foreach (Character character in targets)
                    {
                        character.AddExperiencePoints(xpGained, true);
                    }
                    break;
                case HubsceneEventOutcome.OutcomeTypes.ITEM_LOST:
                    HubsceneEventLoseItemOutcome losingItemOutcome = outcome as HubsceneEventLoseItemOutcome;
                    foreach (HubsceneEventLoseItemOutcome.LoseItemStruct loseItemStruct in losingItemOutcome.LostItems)
                    {
                        database.RemoveItemStackless(loseItemStruct.BaseItem, loseItemStruct.Amount);
                    }
                    break;
                // Gains reuse the lose-item outcome type. Each listed item and amount is added to
                // the guild's items.
                case HubsceneEventOutcome.OutcomeTypes.ITEM_GAINED:
                    HubsceneEventLoseItemOutcome gainingItemOutcome = outcome as HubsceneEventLoseItemOutcome;
                    foreach (HubsceneEventLoseItemOutcome.LoseItemStruct loseItemStruct in gainingItemOutcome.LostItems)
                    {
                        database.AddGuildItem(loseItemStruct.BaseItem, loseItemStruct.Amount);
                    }
                    break;

            }
        }
    }


    public override SaveDataType SaveData()
    {
        return SaveRelationshipEventData(new SaveDataRelationshipEvent());
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        LoadSaveRelationshipEventData(saveDataType as SaveDataRelationshipEvent, globalDatabase);
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        LoadSaveRelationshipEventDataReferences(saveDataType as SaveDataRelationshipEvent, globalDatabase);
    }


    /// <summary>
    /// Serialized form holding the relationship and partner IDs. GetLoadedData creates a new
    /// instance and runs only the first load step.
    /// </summary>
    [System.Serializable]
    public class SaveDataRelationshipEvent : SaveDataHubsceneEvent
    {
        public string RelationShip;
        public string Partner1;
        public string Partner2;


        public override ISavable GetLoadedData(Database globalDatabase)
        {
            RelationshipEvent relationshipEvent = ScriptableObject.CreateInstance("RelationshipEvent") as RelationshipEvent;
            relationshipEvent.LoadData(this, globalDatabase);
            return relationshipEvent;
        }
    }
}
