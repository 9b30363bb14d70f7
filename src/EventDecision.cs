/*
 * One choice offered in an event popup, stored as a ScriptableObject asset. InitEventDecision must
 * run first: it stores the popup and hands it to every result the decision can reach.
 * IsDecisionAvailable filters the choice by its requirement structs and records the characters it
 * matched in DecisionActors. GetText and GetCustomVariableReplacers build the button label from
 * those actors. HandleDecision applies the recorded actors and dispatches on EventDecisionType.
 * Most types end by calling HandleResult on Result or an alternate result. Skill checks and input
 * checks open a window and finish later through HandleSkillCheckResult or OnHandleInput.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using MyBox;

[CreateAssetMenu(fileName = "New SimpleEventDecision", menuName = "WorldEvent/SimpleEventDecision")]
public class EventDecision : ScriptableObject, ISkillCheckHandler, StringInputWindowUI.IStringInputHandler
{
    /// <summary>
    /// One candidate outcome of a REQUIREMENT decision. HandleDecision uses the first candidate, in
    /// shuffled order, whose IsResultPossible returns true.
    /// </summary>
    [Serializable]
    public class RequirementDecisionResult
    {
        public int ResultChance;
        public ObjectRequirements.ObjectRequirementStruct ResultCharacterRequirement;
        public ObjectRequirements.ObjectRequirementStruct ResultAllCharactersRequirement;
        public ObjectRequirements.ObjectRequirementStruct ResultPartyRequirements;
        public ObjectRequirements.ObjectRequirementStruct ResultRelationshipRequirements;
        public ObjectRequirements.ObjectRequirementStruct ResultStateRequirements;
        public EventDecisionResult AlternateResult;

        public bool RequirementsFromActors;
        /// <summary>
        /// Runs the chance roll, then the single-character, all-characters, party, state and
        /// relationship checks in that order. It returns false at the first one that fails. Each
        /// passing actor-setting check replaces the popup's actors, so the last passing one decides
        /// who the actors are.
        /// </summary>
        public bool IsResultPossible(EventPopup eventPopup)
        {
            // A ResultChance of 0 or less skips the roll. A positive value must pass
            // UtilityClass.RandomChance before any requirement is looked at.
            if (ResultChance > 0 && !UtilityClass.RandomChance(ResultChance))
            {

                return false;
            }
            
            if (ResultCharacterRequirement.Active)
            {

                List<Character> characterList;
                // Actors are copied into a new list before the shuffle below reorders it.
                if (RequirementsFromActors)
                {
                    characterList = new List<Character>();
                    characterList.AddRange(eventPopup.GetActors());

                }
                else
                {
                    characterList = eventPopup.QuestMapManager.GetLivingCharacters();
                }


                UtilityClass.Shuffle(ref characterList);
                
                // The flag stays true while no character has matched, and is cleared on the first
                // match. True therefore means failure.
                bool characterFound = true;
                foreach (Character character in characterList)
                {
                    if (ResultCharacterRequirement.DoesCharacterFulfillRequirements(character))
                    {
                        characterFound = false;
                        // Because the list was shuffled, a random qualifying character becomes the
                        // sole actor.
                        eventPopup.SetActors(new List<Character>(){character});
                        break;
                    }
                }

                if (characterFound)
                {
                    return false;
                }
              
            }
            
            if (ResultAllCharactersRequirement.Active)
            {
                List<Character> characterList;
                if (RequirementsFromActors)
                {
                    characterList = new List<Character>();
                    characterList.AddRange(eventPopup.GetActors());

                }
                else
                {
                    characterList = eventPopup.QuestMapManager.GetLivingCharacters();
                }
                
                // Every character must qualify. An empty list passes and sets the actors to that
                // empty list.
                foreach (Character character in characterList)
                {
                    if (!ResultAllCharactersRequirement.DoesCharacterFulfillRequirements(character))
                    {
                        return false;
                    }
                }
                
                eventPopup.SetActors(characterList);
            }
            
            if (ResultPartyRequirements.Active)
            {
                // With no adventurer party, an active party requirement always fails.
                if (eventPopup.QuestMapManager.GlobalDatabase.AdventurerParty == null)
                {
                    return false;
                }
                if (ResultPartyRequirements.DoesPartyFullfillRequirements(eventPopup.QuestMapManager.GlobalDatabase.AdventurerParty))
                {
                    eventPopup.SetActors(eventPopup.QuestMapManager.GetLivingCharacters());
                }
                else
                {
                    return false;
                }
            }

            if (ResultStateRequirements.Active)
            {
                if (!ResultStateRequirements.DoesStateFulfillRequirements(eventPopup.QuestMapManager.GlobalDatabase))
                {
                    return false;
                }
            }

            if (ResultRelationshipRequirements.Active)
            {
                // Pairs are always built from the living characters, whatever
                // RequirementsFromActors says. n characters give n(n-1)/2 pairs, for example 4
                // give 6. Fewer than two give none, so the check fails.
                List<Character> characters =  eventPopup.QuestMapManager.GetLivingCharacters();

                List<RelationShip> relationShips = new List<RelationShip>();
                
                for (int i = 0; i < characters.Count; i++)
                {
                    for (int j = i + 1; j < characters.Count; j++)
                    {
                        relationShips.Add(UtilityClass.GetOrCreateRelationship(characters[i], characters[j], eventPopup.QuestMapManager.GlobalDatabase));
                    }
                }
                UtilityClass.Shuffle(ref relationShips);

                bool characterFound = true;
                foreach (RelationShip relationShip in relationShips)
                {
                    if (ResultRelationshipRequirements.DoesRelationShipFullfillRequirements(relationShip))
                    {
                        characterFound = false;
                        eventPopup.SetActors(new List<Character>(){relationShip.RelatedCharacter1, relationShip.RelatedCharacter2});
                        break;
                    }
                }

                if (characterFound)
                {
                    return false;
                }
                
                
            }
            
            return true;
        }
    }

    /// <summary>
    /// Candidates tried by a REQUIREMENT decision. If none is possible, Result is used instead.
    /// </summary>
    [ConditionalField("EventDecisionType", false, EventDecisionTypes.REQUIREMENT)]
    public CollectionWrapper<RequirementDecisionResult> RequirementDecisionsResults = new CollectionWrapper<RequirementDecisionResult>();
    
    /// <summary>
    /// The default outcome, used by every decision type.
    /// </summary>
    public EventDecisionResult Result;

    /// <summary>
    /// The failure or branch outcome for a failed skill check, a won RANDOM_CHANCE roll, or a wrong
    /// input.
    /// </summary>
    [ConditionalField("EventDecisionType", false, EventDecisionTypes.SKILLCHECK, EventDecisionTypes.RANDOM_CHANCE, EventDecisionTypes.INPUT_CHECK)]
    public EventDecisionResult AlternateResult;

    protected EventPopup EventPopup;
    
    /// <summary>
    /// When set, IsDecisionAvailable draws from the popup's current actors instead of all living
    /// characters.
    /// </summary>
    public bool ChooseFromPreviousActors;

    public ObjectRequirements.ObjectRequirementStruct CharacterRequirement;
    
    public ObjectRequirements.ObjectRequirementStruct AllCharactersRequirement;
    
    public ObjectRequirements.ObjectRequirementStruct PartyRequirements;

    public ObjectRequirements.ObjectRequirementStruct RelationshipRequirements;
    
    public ObjectRequirements.ObjectRequirementStruct StateRequirements;

    /// <summary>
    /// Filled by IsDecisionAvailable, pushed to the popup in HandleDecision, and numbered into text
    /// variables by GetCustomVariableReplacers.
    /// </summary>
    private List<Character> DecisionActors = new List<Character>();

    [ConditionalField("EventDecisionType", false, EventDecisionTypes.ACTIVITY_POINT_DECISION)]
    public int VigorCost;
    

    [ConditionalField("EventDecisionType", false, EventDecisionTypes.SKILLCHECK)]
    public SkillCheck SkillCheck;

    [ConditionalField("EventDecisionType", false, EventDecisionTypes.SKILLCHECK)]
    public bool SkillCheckFromActors;

    [ConditionalField("EventDecisionType", false, EventDecisionTypes.SKILLCHECK)]
    public bool PartialSuccessPossible;

    [ConditionalField("EventDecisionType", false, EventDecisionTypes.SKILLCHECK)]
    public ObjectRequirements.ObjectRequirementStruct SkillCheckRequirement;

    [ConditionalField("EventDecisionType", false, EventDecisionTypes.RANDOM_CHANCE)]
    public int AlternateResultChance;
    
    
    [ConditionalField("EventDecisionType", false, EventDecisionTypes.INPUT_CHECK)]
    public LocalizedString StringToCheckAgainstKey;

    /// <summary>
    /// Passed together with StringToCheckAgainstKey when the expected answer is resolved.
    /// </summary>
    public GameText.GameTextStruct StringToCheckAgainst;
    
    [ConditionalField("EventDecisionType", false, EventDecisionTypes.INPUT_CHECK)]
    public LocalizedString RelatedTextKey;

    /// <summary>
    /// Passed together with RelatedTextKey to build the prompt of the input window.
    /// </summary>
    public GameText.GameTextStruct RelatedGameText;
    
    [ConditionalField("EventDecisionType", false, EventDecisionTypes.INPUT_CHECK)]
    public int InputCharacterLimit;

    public LocalizedString DecisionKey;

    [SerializeField]
    public GameText.GameTextStruct DecisionText;

    /// <summary>
    /// Set only through SetCharacterDecision, on the per-character copies that CHOOSE_CHARACTER
    /// creates.
    /// </summary>
    private Character Character;

    public EventDecisionTypes EventDecisionType;

    public enum EventDecisionTypes
    {
        SIMPLE,
        ACTIVITY_POINT_DECISION,
        CHOOSE_CHARACTER,
        SKILLCHECK,
        RANDOM_CHANCE,
        REQUIREMENT,
        CHARACTER,
        INPUT_CHECK
    }
    

    public void SetCharacterDecision(Character character)
    {
        Character = character;
    }

    /// <summary>
    /// Must run before any other member that uses EventPopup. For REQUIREMENT, every candidate must
    /// have an AlternateResult; for the three alternate types, AlternateResult must be set, or the
    /// assignments below fail.
    /// </summary>
    public virtual void InitEventDecision(EventPopup eventPopup)
    {
        EventPopup = eventPopup;
        Result.EventPopup = EventPopup;
        switch (EventDecisionType)
        {
            case EventDecisionTypes.REQUIREMENT:
                foreach (var requirementDecisionsResult in RequirementDecisionsResults.Value)
                {
                    requirementDecisionsResult.AlternateResult.EventPopup = EventPopup;
                }
                
                break;
            case EventDecisionTypes.SKILLCHECK:
            case EventDecisionTypes.RANDOM_CHANCE:
            case EventDecisionTypes.INPUT_CHECK:
                AlternateResult.EventPopup = eventPopup;
                break;
        }

    }
    
    
    /// <summary>
    /// SKILLCHECK labels become "text(attribute: difficulty)", with the difficulty taken for the
    /// current quest's difficulty. ACTIVITY_POINT_DECISION appends the lose-vigor text, whose
    /// #AMOUNT comes from GetCustomVariableReplacers. CHOOSE_CHARACTER shows the bound character's
    /// name, or falls through to the plain text when none is bound.
    /// </summary>
    public virtual string GetText()
    {
        switch (EventDecisionType)
        {
            case EventDecisionTypes.SKILLCHECK:
                return UtilityClass.GetLocalizedStringTextWithVariables(DecisionKey, DecisionText, GetCustomVariableReplacers()) + "(" +
                       EventPopup.TextManager.GetAttributeDescription(SkillCheck.AttributeToCheck) + ": " +
                       SkillCheck.GetDifficulty(EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest
                           .Difficulty) + ")";
            case EventDecisionTypes.CHOOSE_CHARACTER:
                if (Character != null)
                {
                    return Character.GetName(EventPopup.TextManager);
                }
                break;
            case EventDecisionTypes.ACTIVITY_POINT_DECISION:
                return UtilityClass.GetLocalizedStringTextWithVariables(DecisionKey, DecisionText, GetCustomVariableReplacers()) + "(" +
                       EventPopup.TextManager
                           .GetTextByID("DECISION_LOSE_VIGOR", GetCustomVariableReplacers()) + ")";
        }

        return UtilityClass.GetLocalizedStringTextWithVariables(DecisionKey, DecisionText, GetCustomVariableReplacers());

    }

    #region WORLD EVENT

    /// <summary>
    /// Starts from the popup's replacers and adds #AMOUNT for vigor decisions. It then adds
    /// numbered entries per decision actor, counting from 1. Two actors give #DECISIONCHARACTER1
    /// and #DECISIONCHARACTER2, plus pronoun replacers under the #DECISION prefix with the same
    /// index.
    /// </summary>
    public virtual List<VariableReplacer> GetCustomVariableReplacers()
    {
        List<VariableReplacer> customVariableReplacers = EventPopup.GetCustomVariableReplacers();
        switch (EventDecisionType)
        {
            case EventDecisionTypes.ACTIVITY_POINT_DECISION:
                customVariableReplacers.Add(new VariableReplacer("#AMOUNT", VigorCost.ToString()));
                break;
            case EventDecisionTypes.SKILLCHECK:
   
                break;
            
        }

        int i = 1;
        foreach (Character character in DecisionActors)
        {
            customVariableReplacers.Add(new VariableReplacer("#DECISIONCHARACTER" + i.ToString(), character.GetName(null)));
            customVariableReplacers.AddRange(EventPopup.TextManager.GetPronounReplacers("#DECISION", character.Gender, i));
            i++;
        }
        
        return customVariableReplacers;
    }

    #endregion

    #region CHECKS

    

    /// <summary>
    /// Returns true when no requirement is active. DecisionActors is not cleared at the start, so
    /// actors from an earlier call stay when no actor-setting check passes. Later passing checks
    /// overwrite earlier ones: party after character, relationship after party.
    /// </summary>
    public virtual bool IsDecisionAvailable()
    {
        List<Character> allPossibleCharacters = new List<Character>();

        if (ChooseFromPreviousActors)
        {
            allPossibleCharacters.AddRange(EventPopup.GetActors());
        }
        else
        {
            allPossibleCharacters.AddRange(EventPopup.QuestMapManager.GetLivingCharacters());
        }

        if (CharacterRequirement.Active)
        {
            // chars is the same list object as allPossibleCharacters. The shuffle therefore also
            // reorders the pool that the later checks use.
            List<Character> chars = allPossibleCharacters;
            
            UtilityClass.Shuffle(ref chars);
            // True means no match yet, as in IsResultPossible.
            bool characterFound = true;
            foreach (Character character in chars)
            {
                if (CharacterRequirement.DoesCharacterFulfillRequirements(character))
                {
                    characterFound = false;
                    DecisionActors = new List<Character>(){character};
                   break;
                }
            }

            if (characterFound)
            {
                return false;
            }

        }            
            
        
        if (AllCharactersRequirement.Active)
        {
            // Unlike ResultAllCharactersRequirement, this check only filters and does not set
            // DecisionActors.
            foreach (Character character in allPossibleCharacters)
            {
                if (!AllCharactersRequirement.DoesCharacterFulfillRequirements(character))
                {
                    return false;
                }
            }
        }
        
        if (PartyRequirements.Active)
        {
            if (EventPopup.QuestMapManager.GlobalDatabase.AdventurerParty == null)
            {
                return false;
            }
            if (PartyRequirements.DoesPartyFullfillRequirements(EventPopup.QuestMapManager.GlobalDatabase.AdventurerParty))
            {
                // The party check selects all living characters, even when
                // ChooseFromPreviousActors restricts the pool.
                DecisionActors = EventPopup.QuestMapManager.GetLivingCharacters();
            }
            else
            {
                return false;
            }
        }

        if (RelationshipRequirements.Active)
        {
            // Pairs here come from the chosen pool, not always from the living characters as in
            // IsResultPossible.
            List<Character> characters =  allPossibleCharacters;

            List<RelationShip> relationShips = new List<RelationShip>();
            
            for (int i = 0; i < characters.Count; i++)
            {
                for (int j = i + 1; j < characters.Count; j++)
                {
                    relationShips.Add(UtilityClass.GetOrCreateRelationship(characters[i], characters[j], EventPopup.QuestMapManager.GlobalDatabase));
                }
            }
            UtilityClass.Shuffle(ref relationShips);

            bool characterFound = true;
            foreach (RelationShip relationShip in relationShips)
            {
                if (RelationshipRequirements.DoesRelationShipFullfillRequirements(relationShip))
                {
                    characterFound = false;
                    DecisionActors = new List<Character>(){relationShip.RelatedCharacter1, relationShip.RelatedCharacter2};
                    break;
                }
            }

            if (characterFound)
            {
                return false;
            }
            
            
        }

        if (StateRequirements.Active)
        {
            if (!StateRequirements.DoesStateFulfillRequirements(EventPopup.QuestMapManager.GlobalDatabase))
            {
                return false;
            }
        }

        return true;
    }


    #endregion
    #region SKILL CHECK

    /// <summary>
    /// Called back by the skill check window opened in HandleDecision. With PartialSuccessPossible,
    /// any success wins, and only the successful characters become actors. Otherwise every roll
    /// must succeed, and all rollers become actors. Three rolls with one success give partial:
    /// success with 1 actor; strict: failure with 3 actors. An empty result list gives failure when
    /// partial success is allowed, and success with no actors when it is not.
    /// </summary>
    public void HandleSkillCheckResult(List<ISkillCheckHandler.DiceResultStruct> diceResults)
    {
        List<Character> diceResultCharacters = new List<Character>();
        bool success = !PartialSuccessPossible;
        foreach (ISkillCheckHandler.DiceResultStruct diceResult in diceResults)
        {
            if (PartialSuccessPossible) //one success is enough
            {
                if (diceResult.Success)
                {
                    success = true;
                    diceResultCharacters.Add(diceResult.Character);
                }
            }
            else
            {
                diceResultCharacters.Add(diceResult.Character);
                if (!diceResult.Success)
                {
                    success = false;
                }
            }
            
        }
        
        EventPopup.SetActors(diceResultCharacters);
        
        if (success)
        {
            // If fewer characters succeeded than are alive, each one gets the full
            // ExperienceValue. For example, 2 of 4 each get it. Otherwise
            // DistributeExperiencePoints shares it across the party.
            if (diceResultCharacters.Count < EventPopup.QuestMapManager.GetLivingCharacters().Count)
            {
                foreach (Character character in diceResultCharacters)
                {
                    character.AddExperiencePoints(SkillCheck.ExperienceValue, true);
                }
            }
            else
            {
                EventPopup.QuestMapManager.DistributeExperiencePoints(SkillCheck.ExperienceValue);
            }
            
            Result.HandleResult();
            
        }
        else
        {
            AlternateResult.HandleResult();
        }
    }

    #endregion

    #region INPUT CHECK

    #endregion
    
    /// <summary>
    /// Entry point when the player picks this decision. IsDecisionAvailable should have run first
    /// so that DecisionActors is current.
    /// </summary>
    public virtual void HandleDecision()
    {

        // An empty DecisionActors list leaves the popup's existing actors untouched.
        if (DecisionActors.Count > 0)
        {
            EventPopup.SetActors(DecisionActors);
        }
        
        switch (EventDecisionType)
        {
            case EventDecisionTypes.SIMPLE:
                
                Result.HandleResult();
                
                break;
            
            case EventDecisionTypes.ACTIVITY_POINT_DECISION:
                EventPopup.QuestMapManager.ReduceVigor(VigorCost);
                Result.HandleResult();
                break;

            case EventDecisionTypes.SKILLCHECK:
                // Only characters in the pool that meet SkillCheckRequirement roll dice. The
                // outcome arrives later in HandleSkillCheckResult.
                List<Character> diceThrowingCharacters = new List<Character>();

                List<Character> characterPool;
                if (SkillCheckFromActors)
                {
                    characterPool = new List<Character>();
                    characterPool.AddRange(EventPopup.GetActors());

                }
                else
                {
                    characterPool = EventPopup.QuestMapManager.GetLivingCharacters();
                }
                
                foreach (Character character in characterPool)
                {
                    if (SkillCheckRequirement.DoesCharacterFulfillRequirements(character))
                    {
                        diceThrowingCharacters.Add(character);
                    }
                }

                EventPopup.OpenSkillCheckWindow(diceThrowingCharacters, SkillCheck, this);
                
                break;
            
            case EventDecisionTypes.INPUT_CHECK:
                // The window is limited to the length of the expected answer. The answer comes
                // back through OnHandleInput or OnHandleCancel.
                string correctAnswer = UtilityClass.GetLocalizedStringTextWithVariables(StringToCheckAgainstKey, StringToCheckAgainst);
                EventPopup.StringInputWindowUI.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(RelatedTextKey, RelatedGameText), correctAnswer.Length, this, true);

                break;
                
            case EventDecisionTypes.RANDOM_CHANCE:

                // Winning the roll leads to AlternateResult, so AlternateResultChance is the
                // chance of the alternate branch.
                if (UtilityClass.RandomChance(AlternateResultChance))
                {
                    AlternateResult.HandleResult();
                }
                else
                {
                    Result.HandleResult();
                }
                
                break;

            case EventDecisionTypes.REQUIREMENT:
                // Candidates are copied and shuffled so that the first possible one is picked at
                // random. If none is possible, the default Result is used.
                List<RequirementDecisionResult> possibleResultsList = new List<RequirementDecisionResult>();
                RequirementDecisionResult result = null;
                possibleResultsList.AddRange(RequirementDecisionsResults.Value);
                UtilityClass.Shuffle(ref possibleResultsList);
                foreach (RequirementDecisionResult alternateResult in possibleResultsList)
                {
                    if (alternateResult.IsResultPossible(EventPopup))
                    {
                        result = alternateResult;
                        break;
                    }
                }

                if (result == null)
                {
                    Result.HandleResult();
                }
                else
                {
                    result.AlternateResult.HandleResult();
                }
                
                break;
            case EventDecisionTypes.CHOOSE_CHARACTER:
                // On the first pick, the asset is cloned once per living character that meets
                // CharacterRequirement. Each copy is bound to that character and initialised, and
                // the copies are shown as a new decision list. Picking a copy takes the else
                // branch. CharacterRequirement.Active is not consulted here.
                if (Character == null)
                {
                    List<EventDecision> possibleDecisions = new List<EventDecision>();
                    foreach (Character character in EventPopup.QuestMapManager.GetLivingCharacters())
                    {
                        if (CharacterRequirement.DoesCharacterFulfillRequirements(character))
                        {
                            EventDecision newEventDecision = Instantiate(this);
                            newEventDecision.SetCharacterDecision(character);
                            newEventDecision.InitEventDecision(EventPopup);
                            possibleDecisions.Add(newEventDecision);
                        }
                    }
                    
                    EventPopup.ShowAvailableDecisions(possibleDecisions, EventPopup.TextManager.GetTextByID("CHOOSE_A_CHARACTER", null));
                }
                else
                {
                    EventPopup.SetActors(new List<Character>(){Character});
                    
                    Result.HandleResult();

                }

                break;
        }
    }

    /// <summary>
    /// Returns to the popup's decision list.
    /// </summary>
    public void HandleCancel()
    {
        EventPopup.ShowAvailableDecisions();
    }
    /// <summary>
    /// Editor-time check that logs missing references. AlternateResult is checked only for
    /// RANDOM_CHANCE and SKILLCHECK.
    /// </summary>
    public virtual void OnValidate()
    {
        if (Result == null)
        {
            Debug.LogError("Result missing for DecisionEvent " + name + "!");
        }
        if (DecisionKey.IsEmpty)    
        {
            Debug.LogError(("Decision Key is missing " + name + "!"), this);
        }
        
        switch (EventDecisionType)
        {
            case EventDecisionTypes.RANDOM_CHANCE:
            case EventDecisionTypes.SKILLCHECK:
                if (AlternateResult == null) 
                {    
                    Debug.LogError(("Alternate Result missing for DecisionEvent " + name + "!"), this);
                }
                break;
        }

        if (EventDecisionType == EventDecisionTypes.SKILLCHECK)
        {
            if (SkillCheck == null)
            {
                Debug.LogError(("Skillcheck is missing for DecisionEvent " + name + "!"), this);
            }
        }
    }

    /// <summary>
    /// Both strings are trimmed at both ends and lowercased, then compared exactly. For example, "
    /// Door " matches an expected "door", while "doors" takes AlternateResult.
    /// </summary>
    public void OnHandleInput(string input)
    {
        string playerInput = input.TrimStart();
        playerInput = playerInput.TrimEnd();
        
        string expectedInput = UtilityClass.GetLocalizedStringTextWithVariables(StringToCheckAgainstKey, StringToCheckAgainst).TrimStart().TrimEnd().ToLower();
        
        playerInput = playerInput.ToLower();

        if (expectedInput == playerInput)
        {
            Result.HandleResult();
        }
        else
        {
            AlternateResult.HandleResult();
        }
    }

    /// <summary>
    /// Cancelling the input window returns to the decision list without any result.
    /// </summary>
    public void OnHandleCancel()
    {
        EventPopup.ShowAvailableDecisions();
    }
}
