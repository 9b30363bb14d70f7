/*
 * Defines a camp conversation between a set number of party members, with per-character,
 * pair-relationship and game-state requirements, and a cooldown saved with the game.
 * GetCharacterDialogues shuffles the portraits of characters still on the quest and searches
 * ordered combinations of CharacterAmount of them through RecursiveCheckAllCombinations. Each
 * combination is tested with DoesCurrentCharacterCombinationFulfillRequirements, optionally paired
 * with a dead character from the database. A matched combination fills the slots from CHARACTER1
 * onward, and their names and pronouns are substituted into each localized line.
 * OnCampDialogueExecuted starts the cooldown and ReduceCoolDown counts it down.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using static GameText;

[CreateAssetMenu(fileName = "New CampDialogue", menuName = "DialogueSystem/CampDialogue")]
public class CampDialogue : BaseScriptableObject, ISavable
{
    /// <summary>
    /// Slot identifiers whose integer values 0 to 5 index the matched portrait list; DEAD_CHARACTER
    /// (6) refers instead to the dead character found for death-related dialogues.
    /// </summary>
    public enum Characters
    {
        CHARACTER1,
        CHARACTER2,
        CHARACTER3,
        CHARACTER4,
        CHARACTER5,
        CHARACTER6,
        DEAD_CHARACTER
    }

    public struct CharacterDialogueResult
    {
        public QuestPortraitUI QuestPortraitUI;
        public string Line;
    }

    [System.Serializable]
    public struct RelationshipRequirementStruct
    {
        public ObjectRequirements.ObjectRequirementStruct RelationRequirement;
        public Characters Character1;
        public Characters Character2;
    }

    [System.Serializable]
    public struct CharacterRequirementStruct
    {
        public ObjectRequirements.ObjectRequirementStruct Requirement;
        public Characters Character;
    }

    [System.Serializable]
    public struct CharacterDialogueStruct
    {
        public Characters Character;
        public GameTextStruct Line;
        public LocalizedString LineKey;
    }

    /// <summary>
    /// When set, a combination only matches together with a dead character taken from the
    /// database's DeathsToProcess.
    /// </summary>
    public bool RelatedToDeathPerson = false;
    public bool NotRepeatable = false;
    /// <summary>
    /// Counts down through ReduceCoolDown, and is saved and restored through SaveData and LoadData.
    /// </summary>
    protected int CoolDown = 0;

    /// <summary>
    /// Number of living portraits a combination must hold; OnValidate checks that every speaking
    /// slot lies below it.
    /// </summary>
    public int CharacterAmount;
    public List<CharacterRequirementStruct> CharacterRequirements = new List<CharacterRequirementStruct>();
    public List<RelationshipRequirementStruct> RelationshipRequirements = new List<RelationshipRequirementStruct>();
    public ObjectRequirements.ObjectRequirementStruct StateRequirement;

    public List<CharacterDialogueStruct> Dialogue;

    public int GetCurrentCooldown()
    {
        return CoolDown;
    }

    public void ReduceCoolDown()
    {
        CoolDown--;
    }

    /// <summary>
    /// Non-repeatable dialogues get int.MaxValue, which ReduceCoolDown would need over two billion
    /// calls to bring down; repeatable ones wait 10 decrements.
    /// </summary>
    public void OnCampDialogueExecuted()
    {
        if (NotRepeatable)
        {
            CoolDown = int.MaxValue;
        }
        else
        {
            CoolDown = 10;
        }

    }

    /// <summary>
    /// Returns the lines in Dialogue order, each with the portrait that speaks it, or an empty list
    /// when no combination of CharacterAmount valid portraits passes the requirements. Shuffling
    /// first makes the chosen characters vary between calls.
    /// </summary>
    public List<CharacterDialogueResult> GetCharacterDialogues(List<QuestPortraitUI> questPortraitUIs, TextManager textManager, Database database)
    {
        List<CharacterDialogueResult> characterDialogueResults = new List<CharacterDialogueResult>();

        //Initialize Result Lists
        List<QuestPortraitUI> questPortraitUIResult = new List<QuestPortraitUI>();

        //Get List of all portraits with characters
        List<QuestPortraitUI> validPortraits = questPortraitUIs.Where(portrait => portrait.Character != null && !portrait.Character.IsCharacterGoneFromQuest()).ToList();

        //Randomize list
        UtilityClass.Shuffle(ref validPortraits);

        //Get Characters
        Character deadCharacter = null;
        // The search only runs when at least CharacterAmount valid portraits exist.
        if (validPortraits.Count >= CharacterAmount)
        {
            // Each valid portrait is tried in turn as the first slot, and the search stops at the
            // first start that yields a result. For CharacterAmount 2 and shuffled portraits A, B
            // and C, starting at A, the recursion tests [A, B] and then [A, C].
            foreach (QuestPortraitUI firstCharacter in validPortraits)
            {
                List<QuestPortraitUI> currentList = new List<QuestPortraitUI>();
                currentList.Add(firstCharacter);

                RecursiveCheckAllCombinations(CharacterAmount, validPortraits, currentList, ref deadCharacter, ref questPortraitUIResult, database);

                if (questPortraitUIResult.Count > 0)
                {
                    break;
                }
            }
        }

        //Fill Dialogue
        if (questPortraitUIResult.Count == CharacterAmount)
        {
            List<VariableReplacer> pronounReplacers = GetVariableReplacers(questPortraitUIResult, deadCharacter, textManager);

            foreach (CharacterDialogueStruct currentCharacterReference in Dialogue)
            {
                // A line whose slot has no matched portrait discards the whole dialogue. A line
                // spoken by DEAD_CHARACTER (6) does this whenever fewer than seven portraits were
                // matched.
                if ((int)currentCharacterReference.Character < questPortraitUIResult.Count)
                {
                    CharacterDialogueResult characterDialogueResult = new CharacterDialogueResult()
                    {
                        QuestPortraitUI = questPortraitUIResult[(int)currentCharacterReference.Character],
                        Line = UtilityClass.GetLocalizedStringTextWithVariables(currentCharacterReference.LineKey, currentCharacterReference.Line, pronounReplacers),
                    };

                    characterDialogueResults.Add(characterDialogueResult);
                }
                else
                {
                    return new List<CharacterDialogueResult>();
                }
            }
        }

        return characterDialogueResults;
    }

    /// <summary>
    /// Numbers slots from 1, so the first portrait fills #CHARACTER1 and its pronoun variables for
    /// index 1, and so on. The dead character uses DEAD_CHARACTER + 1, that is #CHARACTER7, so its
    /// variables never clash with the six living slots.
    /// </summary>
    public List<VariableReplacer> GetVariableReplacers(List<QuestPortraitUI> questPortraitUIs, Character deadCharacter, TextManager textManager)
    {
        int currentChar = 1;
        List<VariableReplacer> pronounReplacers = new List<VariableReplacer>();

        foreach (var portrait in questPortraitUIs)
        {
            pronounReplacers.Add(new VariableReplacer("#CHARACTER" + currentChar.ToString(), portrait.Character.GetName(textManager)));
            pronounReplacers.AddRange(textManager.GetPronounReplacers(portrait.Character.Gender, currentChar));
            currentChar++;
        }

        if (deadCharacter != null)
        {
            pronounReplacers.Add(new VariableReplacer("#CHARACTER" + ((int)Characters.DEAD_CHARACTER + 1).ToString(), deadCharacter.GetName(textManager)));
            pronounReplacers.AddRange(textManager.GetPronounReplacers(deadCharacter.Gender, (int)Characters.DEAD_CHARACTER + 1));
        }

        return pronounReplacers;
    }

    /// <summary>
    /// Checks, in order, the dead-character demand, the game-state requirement, every per-slot
    /// requirement and every relationship requirement, and returns false at the first failure.
    /// Slots are read by enum value, so CHARACTER3 reads questPortraitUIs[2]. DEAD_CHARACTER reads
    /// deadCharacter instead, which is null for dialogues not related to a death.
    /// </summary>
    public bool DoesCurrentCharacterCombinationFulfillRequirements(List<QuestPortraitUI> questPortraitUIs, Character deadCharacter, Database database)
    {
        if (RelatedToDeathPerson && deadCharacter == null)
        {
            return false;
        }

        if (!StateRequirement.DoesStateFulfillRequirements(database))
        {
            return false;
        }

        //Check Requirments
        foreach (CharacterRequirementStruct characterRequirement in CharacterRequirements)
        {
            if (characterRequirement.Character == Characters.DEAD_CHARACTER)
            {
                if (!characterRequirement.Requirement.DoesCharacterFulfillRequirements(deadCharacter))
                {
                    return false;
                }
            }
            else
            {
                if (!characterRequirement.Requirement.DoesCharacterFulfillRequirements(questPortraitUIs[(int)characterRequirement.Character].Character))
                {
                    return false;
                }
            }
        }

        //Check Relations
        foreach (RelationshipRequirementStruct relationshipRequirementStruct in RelationshipRequirements)
        {
            // When either side is DEAD_CHARACTER, the relationship is looked up between the dead
            // character and the living slot, keeping the configured order of the two.
            if (relationshipRequirementStruct.Character1 != Characters.DEAD_CHARACTER && relationshipRequirementStruct.Character2 != Characters.DEAD_CHARACTER)
            {
                RelationShip relationShip = UtilityClass.GetOrCreateRelationship(questPortraitUIs[(int)relationshipRequirementStruct.Character1].Character, questPortraitUIs[(int)relationshipRequirementStruct.Character2].Character, database);

                if (!relationshipRequirementStruct.RelationRequirement.DoesRelationShipFullfillRequirements(relationShip))
                {
                    return false;
                }
            }
            else
            {
                RelationShip relationShip = null;
                if (relationshipRequirementStruct.Character1 == Characters.DEAD_CHARACTER)
                {
                    relationShip = UtilityClass.GetOrCreateRelationship(deadCharacter, questPortraitUIs[(int)relationshipRequirementStruct.Character2].Character, database);
                }
                else
                {
                    relationShip = UtilityClass.GetOrCreateRelationship(questPortraitUIs[(int)relationshipRequirementStruct.Character1].Character, deadCharacter, database);
                }

                if (!relationshipRequirementStruct.RelationRequirement.DoesRelationShipFullfillRequirements(relationShip))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Extends currentList with each portrait not yet in it, copying the list for each branch so
    /// sibling branches do not see each other's additions. Once a list reaches maxLength it is
    /// tested. For death-related dialogues, each dead entry of DeathsToProcess is tried in turn,
    /// and the first that passes is written to deadCharacter together with the list.
    /// </summary>
    private void RecursiveCheckAllCombinations(int maxLength, List<QuestPortraitUI> questPortraitUIs, List<QuestPortraitUI> currentList,
        ref Character deadCharacter, ref List<QuestPortraitUI> resultList, Database database)
    {
        foreach (QuestPortraitUI questPortraitUIToAdd in questPortraitUIs)
        {
            List<QuestPortraitUI> copyOfCurrentList = new List<QuestPortraitUI>();
            copyOfCurrentList.AddRange(currentList);

            if (!copyOfCurrentList.Contains(questPortraitUIToAdd))
            {
                copyOfCurrentList.Add(questPortraitUIToAdd);

                if (copyOfCurrentList.Count < maxLength)
                {
                    RecursiveCheckAllCombinations(maxLength, questPortraitUIs, copyOfCurrentList, ref deadCharacter, ref resultList, database);
                }
                else
                {
                    if (RelatedToDeathPerson)
                    {
                        foreach (Character character in database.DeathsToProcess)
                        {
                            if (character.IsCharacterDead() && DoesCurrentCharacterCombinationFulfillRequirements(copyOfCurrentList, character, database))
                            {
                                deadCharacter = character;
                                resultList = copyOfCurrentList;
                                return;
                            }
                        }
                    }
                    else
                    {
                        if (DoesCurrentCharacterCombinationFulfillRequirements(copyOfCurrentList, null, database))
                        {
                            resultList = copyOfCurrentList;
                            return;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Editor check: the highest slot used in Dialogue plus one must not exceed CharacterAmount.
    /// For example, a line by CHARACTER3 (value 2) needs a CharacterAmount of at least 3.
    /// </summary>
    private void OnValidate()
    {
        int highestCharacterReference = 0;
        foreach (CharacterDialogueStruct currentCharacterReference in Dialogue)
        {
            if (highestCharacterReference < (int)currentCharacterReference.Character)
            {
                highestCharacterReference = (int)currentCharacterReference.Character;
            }
        }

        if (highestCharacterReference + 1 > CharacterAmount)
        {
            Debug.LogError(name + ": More characters involved than configured");
        }
    }

    /// <summary>
    /// Returns a copy made with Instantiate, so cooldown changes on it do not touch this asset.
    /// </summary>
    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }

    public SaveDataType SaveData()
    {
        return new SaveDataCampDialogue()
        {
            ID = ID,
            Cooldown = CoolDown
        };
    }

    /// <summary>
    /// Only the ID and the cooldown come from the save. The rest of the configuration is copied
    /// from the database's CampDialogue with that ID, and is left untouched when none exists.
    /// </summary>
    public void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataCampDialogue saveDataCampDialogue = saveDataType as SaveDataCampDialogue;

        ID = saveDataCampDialogue.ID;
        CoolDown = saveDataCampDialogue.Cooldown;

        CampDialogue campDialogue = globalDatabase.GetCampDialogue(ID);

        if (campDialogue != null)
        {
            NotRepeatable = campDialogue.NotRepeatable;
            CharacterAmount = campDialogue.CharacterAmount;
            CharacterRequirements = campDialogue.CharacterRequirements;
            RelationshipRequirements = campDialogue.RelationshipRequirements;
            StateRequirement = campDialogue.StateRequirement;
            Dialogue = campDialogue.Dialogue;
            RelatedToDeathPerson = campDialogue.RelatedToDeathPerson;
        }
    }

    public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
    }

    [System.Serializable]
    public class SaveDataCampDialogue : SaveDataType
    {
        public string ID;
        public int Cooldown;

        /// <summary>
        /// Builds a blank instance and fills it through LoadData, so the loaded object takes its
        /// configuration from the database entry.
        /// </summary>
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            CampDialogue campDialogue = ScriptableObject.CreateInstance("CampDialogue") as CampDialogue;

            campDialogue.LoadData(this, globalDatabase);

            return campDialogue;
        }
    }
}
