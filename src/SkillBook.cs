/*
 * Defines a stackable item that carries a skill and saves and restores itself through the item
 * save system. Saving writes only the base item data. Loading restores that data, then looks up
 * the catalogue item with the saved ID and gives this instance a new skill instance created from
 * that item's skill.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[CreateAssetMenu(fileName = "New Skillbook", menuName = "Items/Skillbook")]
public class SkillBook : StackableItem
{
    [Serializable]
    public class SaveDataSkillBook : SaveDataBaseItem
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Creates a SkillBook instance by type name and lets LoadData fill it from this save
            // record.
            SkillBook loadedSkillBook = (SkillBook)ScriptableObject.CreateInstance("SkillBook");
            loadedSkillBook.LoadData(this, globalDatabase);
            return loadedSkillBook;
        }
    }

    public BaseSkill Skill;

    public override BaseItem.ItemTypes GetItemType()
    {
        return BaseItem.ItemTypes.SKILLBOOK;
    }

    public override List<VariableReplacer> GetCustomVariableReplacers(TextManager textManager)
    {
        // Lets item text substitute #SKILLNAME with the carried skill's name.
        return new List<VariableReplacer>() { new VariableReplacer("#SKILLNAME", Skill.GetName()) };
    }

    public override SaveDataType SaveData()
    {
        var saveDataSkillBook = new SaveDataSkillBook();
        // SaveBaseItemData fills the inherited fields and returns the record, which is cast back
        // to the skill-book record type.
        saveDataSkillBook = SaveBaseItemData(saveDataSkillBook) as SaveDataSkillBook;
        return saveDataSkillBook;
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        var saveDataSkillBook = saveDataType as SaveDataSkillBook;
        LoadSaveBaseItemData(saveDataSkillBook, globalDatabase);
        var baseItem = globalDatabase.GetBaseItem(saveDataSkillBook.ID);
        // When no catalogue item has the saved ID, Skill is not assigned.
        if (baseItem != null)
        {
            var skillBook = baseItem as SkillBook;
            Skill = skillBook.Skill.GetNewInstance() as BaseSkill;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {

    }
}
