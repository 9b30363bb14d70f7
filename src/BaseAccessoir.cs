/*
 * Accessory equipment item. It saves through the base equipment helpers and restores its FaceExtra
 * on load from the database template with the same ID. It also blocks equipping a copy of an
 * accessory whose ID already sits in either accessory slot.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Accessoir", menuName = "Items/Accessoir")]
public class BaseAccessoir : BaseEquipment
{
    public FaceExtra FaceExtra;

    [System.Serializable]
    public class SaveDataAccessoir : SaveDataBaseEquipment
    {
        /// <summary>
        /// Creates a blank instance by type name and loads into it; a record that leaves ID empty
        /// yields null rather than an item.
        /// </summary>
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            BaseAccessoir accessoir = ScriptableObject.CreateInstance("BaseAccessoir") as BaseAccessoir;
            accessoir.LoadData(this, globalDatabase);
            if (string.IsNullOrEmpty(accessoir.ID))
            {
                return null;
            }
            return accessoir;
        }
    }

    public override ItemTypes GetItemType()
    {
        return ItemTypes.ACCESSOIR;
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        BaseAccessoir.SaveDataAccessoir saveData = saveDataType as BaseAccessoir.SaveDataAccessoir;
        LoadSaveBaseEquipmentData(saveData, globalDatabase);

        // FaceExtra is not part of the save record, so it is copied from the database item with
        // this ID; if no item is found, it stays unset.
        BaseItem baseItem = globalDatabase.GetBaseItem(ID);
        if (baseItem != null)
        {
            BaseAccessoir baseArmor = baseItem as BaseAccessoir;
            FaceExtra = baseArmor.FaceExtra;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
    }

    public override SaveDataType SaveData()
    {
        BaseAccessoir.SaveDataAccessoir saveData = new BaseAccessoir.SaveDataAccessoir();
        saveData.ID = ID;
        return SaveBaseEquipementData(saveData);
    }

    /// <summary>
    /// A matching ID in Accessoir1 or Accessoir2 returns false regardless of the base checks;
    /// otherwise the base result stands.
    /// </summary>
    public override bool CanEquip(Character character)
    {
        bool canEquip = base.CanEquip(character);
        if (character.Accessoir1 != null && character.Accessoir1.ID == ID)
        {
            return false;
        }
        if(character.Accessoir2 != null && character.Accessoir2.ID == ID)
        {
            return false;
        }
        return canEquip;
    }

    /// <summary>
    /// Runs the base checks only, without the duplicate-slot rule.
    /// </summary>
    public bool CanEquipBase(Character character)
    {
        return base.CanEquip(character);
    }

    public override bool CanEquipEquipmentType(Character character)
    {
        return true;
    }
}
