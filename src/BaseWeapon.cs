/*
 * Defines a weapon item asset that reports its item type and attack range, checks whether a
 * character may equip it, and saves and restores itself through the equipment save layer. Saving
 * fills a SaveDataBaseWeapon with base item data, then equipment data. Loading creates a fresh
 * instance and copies sprites and weapon type from the database entry with the same ID. The sprite
 * getters refill their lists from that entry when the lists are empty or contain null references.
 */
using System.Collections.Generic;
using UnityEngine;


[CreateAssetMenu(fileName = "New Weapon", menuName = "Items/Weapon")]
public class BaseWeapon : BaseEquipment
{
    [SerializeField]
    protected List<Sprite> WeaponSprites;
    [SerializeField]
    protected List<Sprite> OffWeaponSprites;
    public enum WeaponTypes
    {
        SWORDSHIELD, GREATSWORD, BOW, STAFF, DAGGERS, FISTS, SPEAR,
    }
    public WeaponTypes WeaponType;




    public override ItemTypes GetItemType()
    {
        return BaseItem.ItemTypes.WEAPON;
    }


    /// <summary>
    /// Bows reach 3 squares; every other weapon type reaches 1.
    /// </summary>
    public int GetWeaponRange() //returns how many squares away from the character the weapon can hit
    {
        int value = 1;
        if(WeaponType == WeaponTypes.BOW)
        {
            value = 3;
        }
        return value;
    }


    public override SaveDataType SaveData()
    {
        SaveDataBaseWeapon saveDataBaseWeapon = new SaveDataBaseWeapon();

        // The result is cast back with as, so it must come back as a SaveDataBaseWeapon or the
        // next call receives null.
        saveDataBaseWeapon = SaveBaseItemData(saveDataBaseWeapon) as SaveDataBaseWeapon;


        return SaveBaseEquipementData(saveDataBaseWeapon); 
    }

    [System.Serializable]
    public class SaveDataBaseWeapon : SaveDataBaseEquipment
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // CreateInstance by type name makes a blank weapon, which LoadData then fills from
            // this save data and the database.
            BaseWeapon baseWeapon = ScriptableObject.CreateInstance("BaseWeapon") as BaseWeapon;
            baseWeapon.LoadData(this, globalDatabase);
            
            return baseWeapon;
        }
    }


    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataBaseWeapon saveDataBaseWeapon = saveDataType as SaveDataBaseWeapon;

        // The database entry for the saved ID supplies sprites and weapon type, since LoadData
        // does not read them from the save data; if no entry exists these fields keep their
        // current values.
        BaseItem baseItem = globalDatabase.GetBaseItem(saveDataBaseWeapon.ID);

        LoadSaveBaseEquipmentData(saveDataBaseWeapon, globalDatabase);


        if (baseItem != null)
        {

            BaseWeapon loadedData = baseItem as BaseWeapon;

            OffWeaponSprites = loadedData.OffWeaponSprites;
            WeaponSprites = loadedData.WeaponSprites;
            WeaponType = loadedData.WeaponType;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
    }

    /// <summary>
    /// Equipping is allowed only when the character's list of equippable weapon types contains this
    /// weapon's type.
    /// </summary>
    public override bool CanEquipEquipmentType(Character character)
    {
        return character.GetEquipabbleWeapons().Contains(this.WeaponType);
    }

    public List<Sprite> GetWeaponSprites()
    {
        //Sanitizing loaded sprites 
        if (WeaponSprites.Count > 0)
        {
            if (WeaponSprites.Contains(null))
            {
                var baseWeapon = UtilityClass.GetDatabaseInstance().GetBaseItem(ID) as BaseWeapon;
                WeaponSprites.Clear();
                WeaponSprites.AddRange(baseWeapon.WeaponSprites);

            }
        }
        else
        {
            var baseWeapon = UtilityClass.GetDatabaseInstance().GetBaseItem(ID) as BaseWeapon;
            WeaponSprites.Clear();
            WeaponSprites.AddRange(baseWeapon.WeaponSprites);
        }

        return WeaponSprites;
    }
    public List<Sprite> GetOffWeaponSprites()
    {
        //Sanitizing loaded sprites 

        if (OffWeaponSprites.Count > 0)
        {
            if (OffWeaponSprites.Contains(null))
            {
                var baseWeapon = UtilityClass.GetDatabaseInstance().GetBaseItem(ID) as BaseWeapon;
                OffWeaponSprites.Clear();
                OffWeaponSprites.AddRange(baseWeapon.OffWeaponSprites);

            }
        }
        else if (WeaponType == WeaponTypes.DAGGERS || WeaponType == WeaponTypes.SWORDSHIELD)
        {
            var baseWeapon = UtilityClass.GetDatabaseInstance().GetBaseItem(ID) as BaseWeapon;
            OffWeaponSprites.Clear();
            OffWeaponSprites.AddRange(baseWeapon.OffWeaponSprites);

        }
        return OffWeaponSprites;

    }

    

    protected override void OnValidate() 
    {
        base.OnValidate();
        // The sprite warning fires only when both lists are null or empty.
        if (WeaponSprites == null || WeaponSprites.Count == 0)
        {
            if (OffWeaponSprites == null || OffWeaponSprites.Count == 0)
            {
                Debug.LogWarning(name+ ": Weaponsprites missing" , this);
            }
        }

        if(this.EquipmentSkills.Count == 0)
        {
            Debug.LogWarning(name + ": Skills missing", this);
        }
        

    }

}
