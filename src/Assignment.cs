using System.Collections.Generic;
using MyBox;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// A job on the assignment board: adventurers are sent away for CompletionTime days and, on
/// success, bring back the AssignmentOutcome. The asset holds the settings; the progress of each
/// assignment is kept in its AssignmentState in the database.
/// </summary>
[CreateAssetMenuAttribute(fileName = "New Assignment", menuName = "Assigments/Assignment")]
public class Assignment : BaseScriptableObject
{
    /// <summary>
    /// Each point of BattleStat, summed over the assigned characters, adds Impact percent to the
    /// success chance and takes as much from the injury chance.
    /// </summary>
    [System.Serializable]
    public struct BattleStatImpact
    {
        public UtilityClass.BattleStats BattleStat;
        public int Impact;
    }

    public LocalizedString NameLocalizedString;
    public GameText.GameTextStruct NameText;
    public LocalizedString DescriptionString;
    public GameText.GameTextStruct DescriptionText;
    public LocalizedString FailureLocalizedString;
    public GameText.GameTextStruct FailureDescription;
    public LocalizedString CharacterNotFullfilledTextKey;
    public GameText.GameTextStruct CharacterNotFullfilledText;
    public Sprite Image;

    public bool Repeatable;
    /// <summary>
    /// Days a repeatable assignment waits in the open list before it comes back.
    /// </summary>
    [ConditionalField(nameof(Repeatable), false)]
    public int CooldownPeriod;
    public int CompletionTime;
    /// <summary>
    /// Days an unassigned assignment stays on the board; -1 means it never expires.
    /// </summary>
    public int TimeLimit = -1;
    public int MinAmountOfAdventurers = 1;
    public int MaxAmountOfAdventurers = 1;
    public int ExperienceReward;
    /// <summary>
    /// Whether injuries of the assigned characters heal while they are away.
    /// </summary>
    public bool HealInjuries;
    public bool ReportImmediately;

    /// <summary>
    /// Guild state needed before the assignment appears on the board.
    /// </summary>
    public ObjectRequirements.ObjectRequirementStruct StateRequirement;
    public ObjectRequirements.ObjectRequirementStruct CharacterRequirement;

    [Range(0, 100)]
    public int BaseSuccessChance;
    [Range(0, 100)]
    public int BaseInjuryChance;
    public List<BattleStatImpact> RelevantStats = new List<BattleStatImpact>();

    public MoodChange MoodLoss;
    public List<ItemStack.ItemStackStruct> AssignmentCost = new List<ItemStack.ItemStackStruct>();
    public AssignmentOutcome AssignmentOutcome;

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }

    public AssignmentState GetAssignmentState()
    {
        return new AssignmentState(this);
    }

    public bool RequirementsFullfilled(HubManager hubManager)
    {
        return StateRequirement.DoesHubmanagerFulfillRequirements(hubManager.Database);
    }

    /// <summary>
    /// The guild must hold every cost item in the needed amount.
    /// </summary>
    public bool AssignmentCanBeStarted(HubManager hubManager)
    {
        foreach (ItemStack.ItemStackStruct cost in AssignmentCost)
        {
            if (hubManager.GetItemAmount(cost.BaseItem) < cost.Amount)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Example: base 40, STRENGTH at impact 2 and two characters with 5 and 7 strength give
    /// 40 + 24 = 64. The result stays within 0 to 100.
    /// </summary>
    public int GetSuccessChance(List<Character> characters)
    {
        return Mathf.Clamp(BaseSuccessChance + GetStatBonus(characters), 0, 100);
    }

    public int GetInjuryChance(List<Character> characters)
    {
        return Mathf.Clamp(BaseInjuryChance - GetStatBonus(characters), 0, 100);
    }

    private int GetStatBonus(List<Character> characters)
    {
        int bonus = 0;
        foreach (BattleStatImpact battleStatImpact in RelevantStats)
        {
            foreach (Character character in characters)
            {
                bonus += character.GetBattleStat(battleStatImpact.BattleStat) * battleStatImpact.Impact;
            }
        }
        return bonus;
    }

    /// <summary>
    /// The progress of one assignment: whether it is on the board, who was sent, the days left and
    /// what came of it. Its ID is the assignment's ID.
    /// </summary>
    public class AssignmentState : ISavable
    {
        public string ID;
        public Assignment Assignment;
        /// <summary>
        /// On the board, that is in the database's active list.
        /// </summary>
        public bool Active;
        public bool Assigned;
        /// <summary>
        /// Set once the player has seen the assignment's marker on the map.
        /// </summary>
        public bool Noted;
        public bool Succeded;
        public List<Character> AssignedCharacters = new List<Character>();
        public List<Character> InjuredCharacters = new List<Character>();
        public List<ItemStack> GainedItems = new List<ItemStack>();
        public int CompletionTImeLeft;
        public int CurrentCooldown;
        public int TurnsUntilExpired;

        public AssignmentState()
        {
        }

        public AssignmentState(Assignment assignment)
        {
            ID = assignment.ID;
            Assignment = assignment;
            ResetState();
        }

        /// <summary>
        /// Clears the last run, so the assignment comes onto the board unassigned, with its full
        /// time limit and completion time.
        /// </summary>
        public void ResetState()
        {
            Assigned = false;
            Noted = false;
            Succeded = false;
            AssignedCharacters = new List<Character>();
            InjuredCharacters = new List<Character>();
            GainedItems = new List<ItemStack>();
            CompletionTImeLeft = Assignment.CompletionTime;
            TurnsUntilExpired = Assignment.TimeLimit;
        }

        /// <summary>
        /// The copy has its own lists, so a report keeps its characters and items when a
        /// repeatable assignment is reset.
        /// </summary>
        public AssignmentState GetAssignmentStateCopy()
        {
            AssignmentState copy = new AssignmentState();
            copy.ID = ID;
            copy.Assignment = Assignment;
            copy.Active = Active;
            copy.Assigned = Assigned;
            copy.Noted = Noted;
            copy.Succeded = Succeded;
            copy.AssignedCharacters.AddRange(AssignedCharacters);
            copy.InjuredCharacters.AddRange(InjuredCharacters);
            copy.GainedItems.AddRange(GainedItems);
            copy.CompletionTImeLeft = CompletionTImeLeft;
            copy.CurrentCooldown = CurrentCooldown;
            copy.TurnsUntilExpired = TurnsUntilExpired;
            return copy;
        }

        /// <summary>
        /// Rolls success once for the group and injury once per character, both from the chances
        /// of the group as sent. The characters come back, lose the mood and, on success, gain the
        /// experience before the outcome is applied.
        /// </summary>
        public bool OnAssignmentCompleted(HubManager hubManager)
        {
            int successChance = Assignment.GetSuccessChance(AssignedCharacters);
            int injuryChance = Assignment.GetInjuryChance(AssignedCharacters);
            Succeded = UtilityClass.RandomChance(successChance);
            InjuredCharacters = new List<Character>();

            foreach (Character character in AssignedCharacters)
            {
                character.CurrentAssignment = null;
                // A character who left or died meanwhile keeps that state.
                if (character.GetCurrentCharacterState() == Character.CharacterStates.ON_ASSIGNMENT)
                {
                    character.SetCharacterState(Character.CharacterStates.NORMAL, -1);
                }

                if (UtilityClass.RandomChance(injuryChance))
                {
                    character.IncreaseInjuries(GlobalVariableTable.GetInstance().InjuryValueAssignment);
                    InjuredCharacters.Add(character);
                }

                if (Assignment.MoodLoss != null)
                {
                    character.AddMoodChange(Assignment.MoodLoss);
                }

                if (Succeded)
                {
                    character.AddExperiencePoints(Assignment.ExperienceReward, true);
                }
            }

            if (Succeded && Assignment.AssignmentOutcome != null)
            {
                Assignment.AssignmentOutcome.HandleOutcome(hubManager, AssignedCharacters, this);
            }

            return Succeded;
        }

        /// <summary>
        /// The assigned characters fill #CHARACTER1, #CHARACTER2 and so on, each with its pronoun
        /// set.
        /// </summary>
        public List<VariableReplacer> GetVariableReplacers(TextManager textManager)
        {
            int position = 1;
            List<VariableReplacer> variableReplacers = new List<VariableReplacer>();

            foreach (Character character in AssignedCharacters)
            {
                variableReplacers.Add(new VariableReplacer("#CHARACTER" + position.ToString(), character.GetName(textManager)));
                variableReplacers.AddRange(textManager.GetPronounReplacers(character.Gender, position));
                position++;
            }

            return variableReplacers;
        }

        #region LoadingSaving
        [System.Serializable]
        public class SaveDataAssignmentState : SaveDataType
        {
            public string ID;
            public string Assignment;
            public bool Active;
            public bool Assigned;
            public bool Noted;
            public bool Succeded;
            public List<string> AssignedCharacters = new List<string>();
            public List<string> InjuredCharacters = new List<string>();
            public List<ItemStack.SaveDataItemStack> GainedItems = new List<ItemStack.SaveDataItemStack>();
            public int CompletionTImeLeft;
            public int CurrentCooldown;
            public int TurnsUntilExpired;

            public override ISavable GetLoadedData(Database globalDatabase)
            {
                AssignmentState assignmentState = new AssignmentState();
                assignmentState.LoadData(this, globalDatabase);
                return assignmentState;
            }
        }

        public SaveDataType SaveData()
        {
            SaveDataAssignmentState saveData = new SaveDataAssignmentState();
            saveData.ID = ID;
            saveData.Assignment = Assignment.ID;
            saveData.Active = Active;
            saveData.Assigned = Assigned;
            saveData.Noted = Noted;
            saveData.Succeded = Succeded;
            foreach (Character character in AssignedCharacters)
            {
                saveData.AssignedCharacters.Add(character.GetID());
            }
            foreach (Character character in InjuredCharacters)
            {
                saveData.InjuredCharacters.Add(character.GetID());
            }
            foreach (ItemStack itemStack in GainedItems)
            {
                saveData.GainedItems.Add(itemStack.SaveData() as ItemStack.SaveDataItemStack);
            }
            saveData.CompletionTImeLeft = CompletionTImeLeft;
            saveData.CurrentCooldown = CurrentCooldown;
            saveData.TurnsUntilExpired = TurnsUntilExpired;
            return saveData;
        }

        /// <summary>
        /// The assignment and the characters are resolved in LoadReferences, after all characters
        /// exist.
        /// </summary>
        public void LoadData(SaveDataType saveDataType, Database globalDatabase)
        {
            SaveDataAssignmentState saveData = saveDataType as SaveDataAssignmentState;
            ID = saveData.ID;
            Active = saveData.Active;
            Assigned = saveData.Assigned;
            Noted = saveData.Noted;
            Succeded = saveData.Succeded;
            GainedItems = new List<ItemStack>();
            foreach (ItemStack.SaveDataItemStack saveDataItemStack in saveData.GainedItems)
            {
                GainedItems.Add(saveDataItemStack.GetLoadedData(globalDatabase) as ItemStack);
            }
            CompletionTImeLeft = saveData.CompletionTImeLeft;
            CurrentCooldown = saveData.CurrentCooldown;
            TurnsUntilExpired = saveData.TurnsUntilExpired;
        }

        /// <summary>
        /// Characters no longer in the database are dropped. A character still away on this
        /// assignment is linked back to it through CurrentAssignment.
        /// </summary>
        public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
        {
            SaveDataAssignmentState saveData = saveDataType as SaveDataAssignmentState;
            Assignment = globalDatabase.GetAssignment(saveData.Assignment);

            AssignedCharacters = new List<Character>();
            foreach (string characterID in saveData.AssignedCharacters)
            {
                Character character = globalDatabase.GetCharacter(characterID);
                if (character != null)
                {
                    AssignedCharacters.Add(character);
                    if (Assigned && character.GetCurrentCharacterState() == Character.CharacterStates.ON_ASSIGNMENT)
                    {
                        character.CurrentAssignment = this;
                    }
                }
            }

            InjuredCharacters = new List<Character>();
            foreach (string characterID in saveData.InjuredCharacters)
            {
                Character character = globalDatabase.GetCharacter(characterID);
                if (character != null)
                {
                    InjuredCharacters.Add(character);
                }
            }
        }
        #endregion
    }
}
