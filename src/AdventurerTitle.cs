/*
 * A title asset with three ranks, stages 0, 1 and 2, each with its own skills, equipment bonuses
 * and gendered name and description texts. One character at a time is assigned, and that
 * character's reputation and stage are held in CharacterReputationProgress and TitleStage.
 * Progress for other characters is kept in AdventurerTitleProgresses, keyed by character ID, and
 * SetCharacter moves values between the two. Loading has two steps: LoadData rebuilds content from
 * the database's template with the same ID, then LoadReferences resolves the assigned character
 * and points it back at this title.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "New AdventurerTitle", menuName = "Character/AdventurerTitle")]
public class AdventurerTitle : BaseScriptableObject, ISavable, IInfoObject, Character.IBattleStatCompositionSource
{
    /// <summary>
    /// Stage 0 bonuses; GetUnlockedBonus returns them for any stage other than 1 or 2.
    /// </summary>
    [SerializeField]
    protected List<EquipmentBonus> EquipmentBonus = new List<EquipmentBonus>();

    /// <summary>
    /// Localization keys for the beginner rank, passed with the matching GameTextStruct to
    /// GetLocalizedStringTextWithVariables.
    /// </summary>
    public LocalizedString BeginnerRankTitleNameKey;
    public LocalizedString BeginnerRankTitleDescriptionKey;

    [SerializeField]
    protected List<BaseSkill> BaseSkills = new List<BaseSkill>();

    /// <summary>
    /// Name texts are chosen by gender: the male text for MALE and the female text for every other
    /// value.
    /// </summary>
    [SerializeField] protected GameText.GameTextStruct TitleNameText;
    [SerializeField] protected GameText.GameTextStruct TitleNameFemaleText;
    [SerializeField] protected GameText.GameTextStruct TitleDescriptionText;
    /// <summary>
    /// Copied from the template in LoadData; nothing in this class reads it.
    /// </summary>
    public ObjectRequirements.ObjectRequirementStruct CharacterRequirement;

    [SerializeField]
    protected List<EquipmentBonus> IntermediateRankEquipmentBonus = new List<EquipmentBonus>();
    [SerializeField]
    protected List<BaseSkill> IntermediateRankSkills = new List<BaseSkill>();

    public LocalizedString IntermediateRankTitleNameKey;
    public LocalizedString IntermediateRankTitleDescriptionKey;

    [SerializeField] protected GameText.GameTextStruct IntermediateRankTitleNameText;
    [SerializeField] protected GameText.GameTextStruct IntermediateRankTitleFemaleNameText;
    [SerializeField]
    protected GameText.GameTextStruct IntermediateTitleDescriptionText;

    [SerializeField]
    protected List<EquipmentBonus> EndRankEquipmentBonus = new List<EquipmentBonus>();
    [SerializeField]
    protected List<BaseSkill> EndRankSkills = new List<BaseSkill>();

    public LocalizedString EndRankTitleNameKey;
    public LocalizedString EndRankTitleDescriptionKey;

    [SerializeField] protected GameText.GameTextStruct EndRankTitleDescriptionText;

    [SerializeField] protected GameText.GameTextStruct EndRankTitleNameText;
    [SerializeField]
    protected GameText.GameTextStruct EndRankTitleFemaleNameText;

    /// <summary>
    /// The character whose progress is held in the two fields below; null means no character is
    /// assigned.
    /// </summary>
    private Character AssignedCharacter;

    /// <summary>
    /// Reputation of the assigned character only; AddFamePoints caps it at the threshold for the
    /// current stage.
    /// </summary>
    private int CharacterReputationProgress;
    /// <summary>
    /// 0 is beginner, 1 intermediate and 2 end; any other value falls through to the beginner
    /// branch in the text, skill and bonus lookups.
    /// </summary>
    private int TitleStage;

    /// <summary>
    /// Stored progress for characters, matched by ID string; the assigned character's entry can be
    /// stale until SetCharacter writes back the live values.
    /// </summary>
    private List<AdventurerTitleProgress> AdventurerTitleProgresses = new List<AdventurerTitleProgress>();

    [System.Serializable]
    public class SaveDataAdventurerTitle : SaveDataType
    {
        public string ID;
        public string AssignedCharacter;
        
        public List<BaseSkill.SaveDataBaseSkill> BaseSkills = new List<BaseSkill.SaveDataBaseSkill>();

        public List<BaseSkill.SaveDataBaseSkill> IntermediateSkills = new List<BaseSkill.SaveDataBaseSkill>();

        public List<BaseSkill.SaveDataBaseSkill> EndSkills = new List<BaseSkill.SaveDataBaseSkill>();

        public List<AdventurerTitleProgress> AdventurerTitleProgresses = new List<AdventurerTitleProgress>();

        public int CharacterReputationProgress;
        public int TitleStage;

        /// <summary>
        /// Creates a blank instance and fills it through LoadData; the assigned character is
        /// resolved later by LoadReferences.
        /// </summary>
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            AdventurerTitle adventurerTitle = ScriptableObject.CreateInstance("AdventurerTitle") as AdventurerTitle;
            adventurerTitle.LoadData(this, globalDatabase);
            return adventurerTitle;
        }
    }

   

    /// <summary>
    /// Drops every entry whose ID matches none of the given characters. For example, with entries
    /// for A and B and a list holding only A, B's entry is removed; an empty list clears them all.
    /// </summary>
    public void ValidateProgresses(List<Character> characters)
    {
        AdventurerTitleProgresses.RemoveAll(progress => (characters.FirstOrDefault(character => character.GetID() == progress.Character) == null));
    }

    public void SetCharacter(Character character)
    {
        // Writes the outgoing character's live values back to its entry, creating that entry if
        // none exists, so the progress survives reassignment.
        if (AssignedCharacter != null)
        {
            AdventurerTitleProgress progress = AdventurerTitleProgresses.FirstOrDefault(progress => progress.Character == AssignedCharacter.GetID());
            if (progress == null)
            {
                progress = new AdventurerTitleProgress();
                progress.Character = AssignedCharacter.GetID();
                AdventurerTitleProgresses.Add(progress);

            }
            progress.ReputationProgress = CharacterReputationProgress;
            progress.TitleStage = TitleStage;
        }
        // Loads the incoming character's stored values, or zeros when there is no entry; a newly
        // created entry is not added to the list here, but only when this character is later
        // replaced.
        if(character != null)
        {
            AdventurerTitleProgress progress = AdventurerTitleProgresses.FirstOrDefault(progress => progress.Character == character.GetID());
            if (progress == null)
            {
                progress = new AdventurerTitleProgress();
                progress.Character = character.GetID();
                progress.ReputationProgress = 0;
                progress.TitleStage = 0;
            }
            AssignedCharacter = character;      
            CharacterReputationProgress = progress.ReputationProgress;
            TitleStage = progress.TitleStage;
            
            return;
        }
        // A null character clears the assignment and resets the live values.
        AssignedCharacter = null;
        CharacterReputationProgress = 0;
        TitleStage = 0;
        return;
    }

    public Character GetAssignedCharacter()
    {
        return AssignedCharacter;
    }

    public int GetFameStage( Character character)
    {
        // Compares references: for the assigned character the live stage is returned, not the
        // stored entry.
        if (AssignedCharacter == character)
        {
            return GetCurrentFameStage();
        }
        else
        {
            AdventurerTitleProgress progress = AdventurerTitleProgresses.FirstOrDefault(titlePr => titlePr.Character == character.GetID());
            // Reading a missing entry creates an empty one and adds it to the list, so this lookup
            // changes state.
            if (progress == null)
            {
                progress = new AdventurerTitleProgress();
                progress.Character = character.GetID();
                AdventurerTitleProgresses.Add(progress);
            }            
            return progress.TitleStage;
        }
    }

    public int GetCurrentFameStage()
    {
        return TitleStage;
    }

    public void IncreaseFameStage()
    {
        // No upper limit and no reset of CharacterReputationProgress; the caller decides when the
        // stage advances.
        TitleStage += 1;
        if (AssignedCharacter != null)
        {
            // Tells the assigned character to drop its cache so that data depending on the title
            // is rebuilt.
            AssignedCharacter.InvalidCachePublic();
        }
    }

    public override BaseScriptableObject GetNewInstance()
    {
        // Returns a clone of this asset, so changes to progress stay off the shared template.
        return Instantiate(this);
    }

    public int GetCurrentCharacterProgress()
    {
        return CharacterReputationProgress;
    }

    public string GetTitleNameText(TextManager textManager, Character character, int stage)
    {
        // textManager is not used. GENDER1 is replaced by the numeric gender value in the chosen
        // text.
        if(stage == 2)
        {
            GameText.GameTextStruct text;
            if (character.Gender == Character.Genders.MALE)
            {
                text = EndRankTitleNameText;
            }
            else
            {
                text = EndRankTitleFemaleNameText;
            }
            return UtilityClass.GetLocalizedStringTextWithVariables(EndRankTitleNameKey, text, new List<VariableReplacer>() { new VariableReplacer("GENDER1", (int)character.Gender) });
        }
        else if(stage == 1)
        {
            GameText.GameTextStruct text;
            if (character.Gender == Character.Genders.MALE)
            {
                text = IntermediateRankTitleNameText;
            }
            else
            {
                text = IntermediateRankTitleFemaleNameText;
            }
            return UtilityClass.GetLocalizedStringTextWithVariables(IntermediateRankTitleNameKey, text, new List<VariableReplacer>() { new VariableReplacer("GENDER1", (int)character.Gender) });
        }
        else
        {
            GameText.GameTextStruct text;
            if (character.Gender == Character.Genders.MALE)
            {
                text = TitleNameText;
            }
            else
            {
                text = TitleNameFemaleText;
            }
            return UtilityClass.GetLocalizedStringTextWithVariables(BeginnerRankTitleNameKey, text, new List<VariableReplacer>() { new VariableReplacer("GENDER1", (int)character.Gender) });
        }
    }

    public string GetTitleNameText(TextManager textManager)
    {
        // With no assigned character, the beginner male name is shown.
        int stage = 0;
        Character.Genders gender = Character.Genders.MALE;
        if(AssignedCharacter != null)
        {
            stage = TitleStage;
            gender = AssignedCharacter.Gender;
        }
        if (stage == 2)
        {
            GameText.GameTextStruct text;
            if (gender != Character.Genders.MALE)
            {
                text = EndRankTitleFemaleNameText;
            }
            else
            {
                text = EndRankTitleNameText;
            }
            return UtilityClass.GetLocalizedStringTextWithVariables(EndRankTitleNameKey, text, new List<VariableReplacer>() { new VariableReplacer("GENDER1", (int)gender) });
        }
        else if (stage == 1)
        {
            GameText.GameTextStruct text;
            if (gender != Character.Genders.MALE)
            {
                text = IntermediateRankTitleFemaleNameText;
            }
            else
            {
                text = IntermediateRankTitleNameText;
            }
            return UtilityClass.GetLocalizedStringTextWithVariables(IntermediateRankTitleNameKey, text, new List<VariableReplacer>() { new VariableReplacer("GENDER1", (int)gender) });
        }
        else
        {
            GameText.GameTextStruct text;
            if (gender != Character.Genders.MALE)
            {
                text = TitleNameFemaleText;
            }
            else
            {
                text = TitleNameText;
            }
            return UtilityClass.GetLocalizedStringTextWithVariables(BeginnerRankTitleNameKey, text, new List<VariableReplacer>() { new VariableReplacer("GENDER1", (int)gender) });
        }
    }

    public string GetTitleDescriptionText(TextManager textManager, Character character, int stage)
    {
        // Pronoun replacers for the character's gender at index 1, plus #CHARACTER1 for the name,
        // are shared by all three stages.
        List<VariableReplacer> variableReplacers = textManager.GetPronounReplacers(character.Gender, 1);
        variableReplacers.Add(new VariableReplacer("#CHARACTER1", character.GetName(textManager)));
        if (stage == 2)
        {
            return UtilityClass.GetLocalizedStringTextWithVariables(EndRankTitleDescriptionKey, EndRankTitleDescriptionText, variableReplacers);
        }
        else if (stage == 1)
        {
            return UtilityClass.GetLocalizedStringTextWithVariables(IntermediateRankTitleDescriptionKey, IntermediateTitleDescriptionText, variableReplacers);
        }
        else
        {
            return UtilityClass.GetLocalizedStringTextWithVariables(BeginnerRankTitleDescriptionKey, TitleDescriptionText, variableReplacers);
        }
    }

    public int GetCharacterProgress(Character character)
    {
        // Works like GetFameStage: the live value for the assigned character, otherwise the stored
        // entry, created empty and added if missing.
        if (AssignedCharacter == character)
        {
            return GetCurrentCharacterProgress();
        }
        else
        {
            AdventurerTitleProgress progress = AdventurerTitleProgresses.FirstOrDefault(titlePr => titlePr.Character == character.GetID());
            if (progress == null)
            {
                progress = new AdventurerTitleProgress();
                progress.Character = character.GetID();
                AdventurerTitleProgresses.Add(progress);
            }
            return progress.ReputationProgress;
        }
    }

    public List<BaseSkill> GetUnlockedSkills( int stage)
    {
        // Returns a new list, so callers can change it without touching the title's own list; the
        // skill objects themselves are shared.
        List<BaseSkill> baseSkills = new List<BaseSkill>();
        if(stage == 2)
        {
            baseSkills.AddRange(EndRankSkills);
        }
        else if (stage == 1)
        {
            baseSkills.AddRange(IntermediateRankSkills);
        }
        else
        {
            baseSkills.AddRange(BaseSkills);
        }
        return baseSkills;
    }

    public List<EquipmentBonus> GetUnlockedBonus( int stage)
    {
        List<EquipmentBonus> equipmentBonuses = new List<EquipmentBonus>();
        if (stage == 2)
        {
            equipmentBonuses.AddRange(EndRankEquipmentBonus);
        }
        else if (stage == 1)
        {
            equipmentBonuses.AddRange(IntermediateRankEquipmentBonus);
        }
        else
        {
            equipmentBonuses.AddRange(EquipmentBonus);
        }
        return equipmentBonuses;
    }

    public void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataAdventurerTitle saveDataAdventurerTitle = saveDataType as SaveDataAdventurerTitle;
        ID = saveDataAdventurerTitle.ID;
        // Skill lists are reset so that only skills matched against the template are added below.
        BaseSkills = new List<BaseSkill>();
        IntermediateRankSkills = new List<BaseSkill>();
        EndRankSkills = new List<BaseSkill>();

        CharacterReputationProgress = saveDataAdventurerTitle.CharacterReputationProgress;
        TitleStage = saveDataAdventurerTitle.TitleStage;

        if (saveDataAdventurerTitle.AdventurerTitleProgresses != null)
        {
            // Uses the saved list object directly rather than a copy.
            AdventurerTitleProgresses = saveDataAdventurerTitle.AdventurerTitleProgresses;
        }
        else
        {
            AdventurerTitleProgresses = new List<AdventurerTitleProgress>();
        }

        AdventurerTitle globalAdventurerTitle = globalDatabase.GetAdventurerTitle(ID);
        // Without a template for this ID, only ID, progress and stage are restored and the three
        // skill lists stay empty.
        if(globalAdventurerTitle != null)
        {
            BeginnerRankTitleNameKey = globalAdventurerTitle.BeginnerRankTitleNameKey;
            BeginnerRankTitleDescriptionKey = globalAdventurerTitle.BeginnerRankTitleDescriptionKey;

            IntermediateRankTitleNameKey = globalAdventurerTitle.IntermediateRankTitleNameKey;
            IntermediateRankTitleDescriptionKey = globalAdventurerTitle.IntermediateRankTitleDescriptionKey;

            EndRankTitleNameKey = globalAdventurerTitle.EndRankTitleNameKey;
            EndRankTitleDescriptionKey = globalAdventurerTitle.EndRankTitleDescriptionKey;


            TitleNameText = globalAdventurerTitle.TitleNameText;
            TitleNameFemaleText = globalAdventurerTitle.TitleNameFemaleText;
            TitleDescriptionText = globalAdventurerTitle.TitleDescriptionText;
            CharacterRequirement = globalAdventurerTitle.CharacterRequirement;

            // Bonuses are copied into this instance's lists from the template's lists.
            EquipmentBonus = new List<EquipmentBonus>();
            EquipmentBonus.AddRange(globalAdventurerTitle.EquipmentBonus);
            IntermediateRankEquipmentBonus.AddRange(globalAdventurerTitle.IntermediateRankEquipmentBonus);
            EndRankEquipmentBonus.AddRange(globalAdventurerTitle.EndRankEquipmentBonus);

            IntermediateRankTitleNameText = globalAdventurerTitle.IntermediateRankTitleNameText;
            IntermediateRankTitleFemaleNameText = globalAdventurerTitle.IntermediateRankTitleFemaleNameText;
            IntermediateTitleDescriptionText = globalAdventurerTitle.IntermediateTitleDescriptionText;

            EndRankTitleDescriptionText = globalAdventurerTitle.EndRankTitleDescriptionText;

            EndRankTitleNameText = globalAdventurerTitle.EndRankTitleNameText;
            EndRankTitleFemaleNameText = globalAdventurerTitle.EndRankTitleFemaleNameText;


            // For each template skill, saved state with the same ID is used if present, otherwise
            // a fresh instance; saved skills whose ID is no longer in the template are dropped,
            // and the order follows the template.
            foreach (BaseSkill baseSkill in globalAdventurerTitle.BaseSkills)
            {
                BaseSkill.SaveDataBaseSkill saveDataBaseSkill = null;
                if (saveDataAdventurerTitle.BaseSkills != null)
                {
                    saveDataBaseSkill = saveDataAdventurerTitle.BaseSkills.FirstOrDefault(skill => skill.ID == baseSkill.ID);
                }

                if (saveDataBaseSkill != null)
                {
                    BaseSkills.Add(saveDataBaseSkill.GetLoadedData(globalDatabase) as BaseSkill);
                }
                else
                {
                    BaseSkills.Add(baseSkill.GetNewInstance() as BaseSkill);
                }

            }

            foreach (BaseSkill baseSkill in globalAdventurerTitle.IntermediateRankSkills)
            {
                BaseSkill.SaveDataBaseSkill saveDataBaseSkill = null;
                if (saveDataAdventurerTitle.IntermediateSkills != null)
                {
                    saveDataBaseSkill = saveDataAdventurerTitle.IntermediateSkills.FirstOrDefault(skill => skill.ID == baseSkill.ID);
                }

                if (saveDataBaseSkill != null)
                {
                    IntermediateRankSkills.Add(saveDataBaseSkill.GetLoadedData(globalDatabase) as BaseSkill);
                }
                else
                {
                    IntermediateRankSkills.Add(baseSkill.GetNewInstance() as BaseSkill);
                }

            }

            foreach (BaseSkill baseSkill in globalAdventurerTitle.EndRankSkills)
            {
                BaseSkill.SaveDataBaseSkill saveDataBaseSkill = null;
                if (saveDataAdventurerTitle.EndSkills != null)
                {
                    saveDataBaseSkill = saveDataAdventurerTitle.EndSkills.FirstOrDefault(skill => skill.ID == baseSkill.ID);
                }

                if (saveDataBaseSkill != null)
                {
                    EndRankSkills.Add(saveDataBaseSkill.GetLoadedData(globalDatabase) as BaseSkill);
                }
                else
                {
                    EndRankSkills.Add(baseSkill.GetNewInstance() as BaseSkill);
                }
            }
        }       
    }

    /// <summary>
    /// Does nothing without an assigned character, and never changes TitleStage.
    /// </summary>
    public void AddFamePoints(int points)
    {
        if(AssignedCharacter != null)
        {
            // Stage 0 caps at the intermediate threshold and every other stage at the end
            // threshold. For example, with a threshold of 100, progress 90 plus 25 gives 115,
            // which is clamped to 100. Negative points have no lower limit.
            int threshold = 0;
            if(TitleStage == 0)
            {
                threshold = GlobalVariableTable.GetInstance().IntermediateFameThreshold;
            }
            else
            {
                threshold = GlobalVariableTable.GetInstance().EndFameThreshold;
            }
            CharacterReputationProgress += points;
            if(CharacterReputationProgress > threshold)
            {
                CharacterReputationProgress = threshold;
            }
        }
    }


    /// <summary>
    /// Run after all objects are loaded, so the character exists in the database; it also sets the
    /// character's back-reference to this title.
    /// </summary>
    public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataAdventurerTitle saveDataAdventurerTitle = saveDataType as SaveDataAdventurerTitle;
        AssignedCharacter = globalDatabase.GetCharacter(saveDataAdventurerTitle.AssignedCharacter);
        if(AssignedCharacter != null)
        {
            AssignedCharacter.AdventurerTitle = this;
        }
    }

    public SaveDataType SaveData()
    {
        SaveDataAdventurerTitle saveDataAdventurerTitle = new SaveDataAdventurerTitle();
        saveDataAdventurerTitle.ID = ID;
        // With no character assigned, the saved ID stays null and LoadReferences looks it up as
        // null.
        if(AssignedCharacter != null)
        {
            saveDataAdventurerTitle.AssignedCharacter = AssignedCharacter.GetID();
        }
        foreach(BaseSkill baseSkill in BaseSkills)
        {
            saveDataAdventurerTitle.BaseSkills.Add(baseSkill.SaveData() as BaseSkill.SaveDataBaseSkill);
        }
        foreach(BaseSkill baseSkill in IntermediateRankSkills)
        {
            saveDataAdventurerTitle.IntermediateSkills.Add(baseSkill.SaveData() as BaseSkill.SaveDataBaseSkill);
        }
        foreach(BaseSkill baseSkill in EndRankSkills)
        {
            saveDataAdventurerTitle.EndSkills.Add(baseSkill.SaveData() as BaseSkill.SaveDataBaseSkill);
        }
        // Stores the live list itself rather than a copy; the assigned character's entry may lag
        // behind the two values saved below.
        saveDataAdventurerTitle.AdventurerTitleProgresses = AdventurerTitleProgresses;
        saveDataAdventurerTitle.CharacterReputationProgress = CharacterReputationProgress;
        saveDataAdventurerTitle.TitleStage = TitleStage;

        return saveDataAdventurerTitle;
    }

    /// <summary>
    /// One character's stored progress; Character holds that character's ID, not a reference.
    /// </summary>
    [System.Serializable]
    public class AdventurerTitleProgress
    {
        public string Character;
        public int ReputationProgress;
        public int TitleStage;
    }
}
