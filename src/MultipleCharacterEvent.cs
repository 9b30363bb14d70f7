/*
 * A hub-scene event that involves a group of characters. GetCharactersWhoFullfillRequirements
 * picks a random group meeting the guild-state and per-slot requirements, and SetCharacters stores
 * that group. ExecuteEvent then applies each outcome to the targets chosen by TargetIndexes, and
 * text replacers number the characters in list order. Saving writes character IDs, the bounds and
 * the target indexes. Loading restores those values and copies the requirement data from the
 * database's event with the same ID. A separate references pass resolves the character IDs, so
 * LoadData runs before LoadReferences.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New MultipleCharacterEvent", menuName = "HubsceneEvents/MultipleCharacterEvent")]
public class MultipleCharacterEvent : HubsceneEvent
{
    public ObjectRequirements.ObjectRequirementStruct GuildStateRequirements;
    public List<ObjectRequirements.ObjectRequirementStruct> ObjectRequirements = new List<ObjectRequirements.ObjectRequirementStruct>();
    /// <summary>
    /// Positions in Characters that receive outcomes. An empty list makes every character a target,
    /// and positions at or past Characters.Count are skipped.
    /// </summary>
    public List<int> TargetIndexes = new List<int>();
    /// <summary>
    /// Assigned by SetCharacters or the references load. GetTargets, ExecuteEvent and
    /// GetVariableReplacers use it without a null check, so it must be set first.
    /// </summary>
    protected List<Character> Characters;
    /// <summary>
    /// MinRelated is the fewest fitting characters needed to return anyone, and MaxRelated caps how
    /// many are returned.
    /// </summary>
    public int MinRelated;
    public int MaxRelated;

    public void SetCharacters(List<Character> characters)
    {
        Characters = characters;
    }

    /// <summary>
    /// Returns an empty list when the guild-state requirement is active and fails. Otherwise it
    /// works on a shuffled copy, so the caller's list keeps its order and picks are random.
    /// </summary>
    public List<Character> GetCharactersWhoFullfillRequirements(List<Character> characters, Database database)
    {
        if (GuildStateRequirements.Active && GuildStateRequirements.DoesStateFulfillRequirements(database) == false)
        {
            return new List<Character>();
        }

        List<Character> shuffledCharacters = new List<Character>();
        shuffledCharacters.AddRange(characters);

        UtilityClass.Shuffle(ref shuffledCharacters);

        List<Character> charactersThatFit = new List<Character>();
        List<Character> finalistCharacters = new List<Character>();

        bool characterMissing = false;

        // Each requirement slot takes the first shuffled character that meets it and removes that
        // character, so one character fills at most one slot. The first slot nobody fills stops
        // the loop and leaves characterMissing set, which makes the result empty.
        if (ObjectRequirements.Count > 0)
        {

            characterMissing = true;
            foreach (ObjectRequirements.ObjectRequirementStruct objectRequirement in ObjectRequirements)
            {
                characterMissing = true;
                Character candidateCharacter = null;
                foreach (Character c in shuffledCharacters)
                {
                    if (objectRequirement.DoesCharacterFulfillRequirements(c))
                    {
                        candidateCharacter = c;
                        characterMissing = false;
                        break;
                    }
                }
                if (candidateCharacter != null)
                {
                    charactersThatFit.Add(candidateCharacter);
                    shuffledCharacters.Remove(candidateCharacter);
                }

                if (characterMissing) // other characters do not matter when one is missing
                {
                    break;
                }
            }
        }

        else
        {

            // Without slot requirements, every character fits, in shuffled order.
            charactersThatFit.AddRange(shuffledCharacters);
        }

        int randomPick = 0;

        // Takes up to MaxRelated characters from the front of the fitting list, or none if fewer
        // than MinRelated fit or a slot went unfilled. For example, 3 filled slots with MinRelated
        // 2 and MaxRelated 2 return the fillers of the first two slots.
        if (charactersThatFit.Count >= MinRelated && characterMissing == false)
        {


            for (; randomPick < MaxRelated && randomPick < charactersThatFit.Count; randomPick++)
            {

                finalistCharacters.Add(charactersThatFit[randomPick]);
            }
        }

        return finalistCharacters;
    }

    public List<Character> GetCharacters()
    {
        return Characters;
    }

    public override EventTypes GetEventType()
    {
        return EventTypes.MULTIPLE_CHARACTER_EVENT;
    }


    /// <summary>
    /// Removing shifts later positions down, so TargetIndexes then refer to whoever now holds each
    /// position.
    /// </summary>
    public void RemoveCharacter(Character character)
    {
        Characters.Remove(character);
    }


    /// <summary>
    /// Saves only character IDs, and a null Characters list saves none. TargetIndexes is copied
    /// into a new array before the base hub-scene data is written.
    /// </summary>
    public SaveDataType SaveMultipleCharacterEventData(SaveDataMultipleCharacterEvent save)
    {
        if (Characters != null)
        {


            foreach (Character c in Characters)
            {
                save.Characters.Add(c.GetID());
            }
        }

        save.MinRelated = MinRelated;
        save.MaxRelated = MaxRelated;

        save.TargetIndexes = new int[TargetIndexes.Count];

        for (int i = 0; i < TargetIndexes.Count; i++)
        {
            save.TargetIndexes[i] = TargetIndexes[i];
        }

        return SaveHubsceneEventData(save);
    }

    /// <summary>
    /// First load step: restores the bounds, target indexes and base data. The requirement structs
    /// are not saved, so they are copied from the database's event with this ID. Characters waits
    /// for the references pass.
    /// </summary>
    public void LoadSaveMultipleCharacterEventData(SaveDataMultipleCharacterEvent saveDataMultipleCharacterEvent, Database database)
    {
        MinRelated = saveDataMultipleCharacterEvent.MinRelated;
        MaxRelated = saveDataMultipleCharacterEvent.MaxRelated;

        TargetIndexes = new List<int>();

        for (int i = 0; i < saveDataMultipleCharacterEvent.TargetIndexes.Length; i++)
        {
            TargetIndexes.Add(saveDataMultipleCharacterEvent.TargetIndexes[i]);
        }

        LoadSaveHubsceneEventData(saveDataMultipleCharacterEvent, database);

        HubsceneEvent hubsceneEvent = database.GetHubsceneEvent(ID);
        if (hubsceneEvent != null)
        {
            MultipleCharacterEvent multipleCharacterEvent = hubsceneEvent as MultipleCharacterEvent;
            ObjectRequirements = multipleCharacterEvent.ObjectRequirements;
            GuildStateRequirements = multipleCharacterEvent.GuildStateRequirements;
        }

    }

    /// <summary>
    /// Second load step: resolves the saved character IDs through the database and drops any that
    /// return null. Dropping one shifts the positions that TargetIndexes point at.
    /// </summary>
    public void LoadReferencesSaveMultipleCharacterEventData(SaveDataMultipleCharacterEvent saveDataMultipleCharacterEvent, Database database)
    {
        LoadReferencesHubsceneEvent(saveDataMultipleCharacterEvent, database);

        Characters = new List<Character>();
        foreach (string s in saveDataMultipleCharacterEvent.Characters)
        {
            Character c = database.GetCharacter(s);
            if (c != null)
            {
                Characters.Add(c);
            }
        }

    }

    /// <summary>
    /// Tags characters from 1 in list order as #CHARACTER1, #CHARACTER2 and so on, with pronoun
    /// replacers for the same position. A null entry still uses up its number, so later characters
    /// keep their tags.
    /// </summary>
    public override List<VariableReplacer> GetVariableReplacers(TextManager textManager)
    {
        int position = 1;
        List<VariableReplacer> variableReplacers = new List<VariableReplacer>();

        foreach (Character c in Characters)
        {
            if (c != null)
            {
                variableReplacers.Add(new VariableReplacer("#CHARACTER" + position.ToString(), c.GetName(textManager)));

                variableReplacers.AddRange(textManager.GetPronounReplacers(c.Gender, position));
            }

            position += 1;
        }
        return variableReplacers;
    }

    /// <summary>
    /// For example, Characters [A, B, C] with TargetIndexes [2, 5] gives [C], since 5 is out of
    /// range. With no indexes, all characters are returned.
    /// </summary>
    public List<Character> GetTargets()
    {
        List<Character> targetCharacters = new List<Character>();
        if (TargetIndexes.Count > 0)
        {
            foreach (int i in TargetIndexes)
            {
                if (i < Characters.Count)
                {
                    targetCharacters.Add(Characters[i]);
                }
            }
        }

        else
        {
            targetCharacters.AddRange(Characters);
        }

        return targetCharacters;
    }

    /// <summary>
    /// Targets are computed once, and then each outcome is applied in order. Outcome types without
    /// a case here change nothing. Item outcomes change the guild's stock in the database rather
    /// than any character.
    /// </summary>
    public override void ExecuteEvent(EventManager eventManager, Database globalDatabase)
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
                    HubsceneEventRelationshipChangeOutcome relationshipChangeOutcome = outcome as HubsceneEventRelationshipChangeOutcome;

                    // Links the first character of the whole Characters list, not of the targets,
                    // to every other target and skips itself. Each change created is recorded in
                    // RelationShipChanges.
                    if (relationshipChangeOutcome.OnlyTowardsFirstCharacters)
                    {
                        if (Characters.Count > 0)
                        {
                            Character firstTarget = Characters[0];

                            for (int i = 0; i < targets.Count; i++)
                            {
                                if (firstTarget != targets[i])
                                {
                                    RelationShip relationShip = UtilityClass.GetOrCreateRelationship(firstTarget, targets[i], globalDatabase);
                                    RelationShipChanges.Add(relationShip.AddRelationshipChange(relationshipChangeOutcome.RelationShipChange, eventManager));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Otherwise each unordered pair of targets gets one change. For example, 4
                        // targets give 6 relationship changes.
                        for (int i = 0; i < targets.Count; i++)
                        {
                            for (int j = i + 1; j < targets.Count; j++)
                            {
                                RelationShip relationShip = UtilityClass.GetOrCreateRelationship(targets[i], targets[j], globalDatabase);
                                RelationShipChanges.Add(relationShip.AddRelationshipChange(relationshipChangeOutcome.RelationShipChange, eventManager));
                            }

                        }
                    }

                    break;
                case HubsceneEventOutcome.OutcomeTypes.EXPERIENCE:

                    // Experience is computed once from the whole target group, and that same
                    // amount goes to each target.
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
                        globalDatabase.RemoveItemStackless(loseItemStruct.BaseItem, loseItemStruct.Amount);
                    }
                    break;
                case HubsceneEventOutcome.OutcomeTypes.ITEM_GAINED:
                    // Item gains reuse the lose-item outcome type. Each listed item and amount is
                    // added to the guild's items.
                    HubsceneEventLoseItemOutcome gainingItemOutcome = outcome as HubsceneEventLoseItemOutcome;
                    foreach (HubsceneEventLoseItemOutcome.LoseItemStruct loseItemStruct in gainingItemOutcome.LostItems)
                    {
                        globalDatabase.AddGuildItem(loseItemStruct.BaseItem, loseItemStruct.Amount);
                    }
                    break;

                // Simple outcomes have no mechanical effect here.
                case HubsceneEventOutcome.OutcomeTypes.SIMPLE:

                    break;
            }
        }
    }


    public override SaveDataType SaveData()
    {
        return SaveMultipleCharacterEventData(new SaveDataMultipleCharacterEvent());
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        LoadSaveMultipleCharacterEventData(saveDataType as SaveDataMultipleCharacterEvent, globalDatabase);
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        LoadReferencesSaveMultipleCharacterEventData(saveDataType as SaveDataMultipleCharacterEvent, globalDatabase);
    }


    /// <summary>
    /// Serialized form of the event, holding character IDs only. GetLoadedData builds a new
    /// instance and runs only the first load step, so the references still have to be loaded by a
    /// later call.
    /// </summary>
    [System.Serializable]
    public class SaveDataMultipleCharacterEvent : SaveDataHubsceneEvent
    {
        public int MinRelated;
        public int MaxRelated;

        public int[] TargetIndexes;

        public List<string> Characters = new List<string>();

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            MultipleCharacterEvent multipleCharacterEvent = ScriptableObject.CreateInstance("MultipleCharacterEvent") as MultipleCharacterEvent;
            multipleCharacterEvent.LoadData(this, globalDatabase);
            return multipleCharacterEvent;
        }
    }
}
