/*
 * Armor item asset with a weight class. Saving writes the ID through the shared equipment save
 * step. Loading copies the weight class from the database item with that ID, not from the save
 * record.
 */
using System;
using UnityEngine;


[CreateAssetMenu(fileName = "New Armor", menuName = "Items/Armor")]
public class BaseArmor : BaseEquipment, IInfoObject
{
    public enum WeightClasses { LIGHT, MEDIUM, HEAVY, NONE }

    public WeightClasses WeightClass;

    public override ItemTypes GetItemType()
    {
        return ItemTypes.ARMOR;
    }

    public override SaveDataType SaveData()
    {
        SaveDataBaseArmor SavedBaseArmor = new SaveDataBaseArmor();
        // Only the ID is set here because the weight class is not stored; LoadData restores it
        // from the database by this ID.
        SavedBaseArmor.ID = ID;
        return SaveBaseEquipementData(SavedBaseArmor);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataBaseArmor SavedBaseArmor = saveDataType as SaveDataBaseArmor;

        LoadSaveBaseEquipmentData(SavedBaseArmor, globalDatabase);

        BaseItem baseItem = globalDatabase.GetBaseItem(SavedBaseArmor.ID);
        // With no database match, WeightClass keeps its current value, which on a fresh instance
        // is LIGHT (enum value 0).
        if (baseItem != null)
        {
            BaseArmor baseArmor = baseItem as BaseArmor;
            this.WeightClass = baseArmor.WeightClass;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {

    }

    public override bool CanEquipEquipmentType(Character character)
    {
        return character.GetEquipabbleArmors().Contains(this.WeightClass);
    }

    [System.Serializable]
    public class SaveDataBaseArmor : SaveDataBaseEquipment
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Loading builds a new instance and fills it through LoadData, instead of returning
            // the database asset itself.
            BaseArmor NewBaseArmor = ScriptableObject.CreateInstance("BaseArmor") as BaseArmor;
            NewBaseArmor.LoadData(this, globalDatabase);
            return NewBaseArmor;
        }
    }
}
