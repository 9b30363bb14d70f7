/*
 * Abstract base for passive skills, which always report themselves as passive. Both description
 * overloads put the localized "PASSIVE" text before the subclass's own passive description.
 * Subclasses supply the passive category and the descriptions, and save and load pass straight
 * through to the base skill routines.
 */
using UnityEngine;

public abstract class PassiveSkill : BaseSkill
{
    [System.Serializable]
    public abstract class SaveDataPassiveSkill : SaveDataBaseSkill
    {

    }
 
    public override bool IsPassive()
    {
        return true;
    }

    /// <summary>
    /// Each subclass reports its category here; the trigger subclass below returns TRIGGER.
    /// </summary>
    public abstract PassiveTypes GetPassiveType();

    public abstract string getPassiveDescription(BaseCharacter baseCharacter, TextManager textManager);
    
    public override string getDescription(BaseCharacter baseCharacter, bool potion , TextManager textManager)
    {
    
          return textManager.GetTextByID("PASSIVE", null) + getPassiveDescription(baseCharacter, textManager);
    }

    public abstract string getPassiveDescription(BattleCharacter battleCharacter, TextManager textManager);

    public override string getDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager)
    {
       
        return textManager.GetTextByID("PASSIVE", null) + getPassiveDescription(battleCharacter, textManager);
    }

    #region SaveData
    public enum PassiveTypes
    {
        SIMPLE_STATTBUFF,
        SKILLTAG,
        STATUS_EFFECT,
        ON_DEATH,
        SIMPLE,
        TRIGGER
    }

    /// <summary>
    /// A subclass creates its own save-data object and passes it in here, so the base skill fields
    /// are written into that object.
    /// </summary>
    public SaveDataType SavePassiveSkillData(SaveDataPassiveSkill saveDataPassiveSkill)
    {
        return SaveBaseSkillData(saveDataPassiveSkill);
    }

    public void LoadSavePassiveSkillData(SaveDataPassiveSkill saveDataPassiveSkill, Database database)
    {
        LoadSaveBaseSkillData(saveDataPassiveSkill, database);
    }
    #endregion
}
