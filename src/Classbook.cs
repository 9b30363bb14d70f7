/*
 * Stackable item that carries a character class and an object requirement, and gives the class
 * name to text as #CLASSNAME. Saving stores only the stackable item data. On load, the class and
 * requirement are copied back from the database item with the same ID.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Classbook", menuName = "Items/Classbook")]
public class ClassBook : StackableItem
{
    public CharacterClass CharacterClass;
    public ObjectRequirements ObjectRequirement;
    public override BaseItem.ItemTypes GetItemType()
    {
        return BaseItem.ItemTypes.CLASSBOOK;
    }

    public override List<VariableReplacer> GetCustomVariableReplacers(TextManager textManager)
    {
        return new List<VariableReplacer>() { new VariableReplacer("#CLASSNAME", CharacterClass.GetClassName(textManager)) };
    }

    #region SaveLoadMethods
    [System.Serializable]
    public class SaveDataClassBook : SaveDataStackableItem
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Creates a new ClassBook instance and lets LoadData fill it from this save record.
            ClassBook item = ScriptableObject.CreateInstance("ClassBook") as ClassBook;
            item.LoadData(this, globalDatabase);
            return item;
        }
    }

    public override SaveDataType SaveData()
    {
        SaveDataClassBook saveDataClassBook = new SaveDataClassBook();
        return SaveStackableItemData(saveDataClassBook);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataClassBook saveDataClassBook = saveDataType as SaveDataClassBook;
        LoadSaveStackableItemData(saveDataClassBook, globalDatabase);
        BaseItem baseItem = globalDatabase.GetBaseItem(saveDataClassBook.ID);
        // If the database has no item with the saved ID, CharacterClass and ObjectRequirement stay
        // unset on the loaded book.
        if(baseItem != null)
        {
            ClassBook classBook = baseItem as ClassBook;
            CharacterClass = classBook.CharacterClass;
            ObjectRequirement = classBook.ObjectRequirement;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        
    }
    #endregion
}
