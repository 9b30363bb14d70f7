/*
 * Item database asset with ID lookups for inventories and affixes. It also holds tables that map
 * weapon types and armor weight classes to basic gear, which EquipStandardEquipmentForAdventurer
 * uses to equip a character according to its class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[CreateAssetMenu(fileName = "New ItemDatabase", menuName = "Databases/ItemsDB")]
public class ItemDatabase : ScriptableObject
{
    public List<BasicWeaponEquipmentStruct> BasicWeaponEquipments = new List<BasicWeaponEquipmentStruct>();
    public List<BasicArmorEquipmentStruct> BasicArmorEquipments = new List<BasicArmorEquipmentStruct>();
    public List<BaseItem> AllItems = new List<BaseItem>();
    public List<Inventory> AllInventories = new List<Inventory>();
    public List<EquipmentAffix> AllEquipmentAffixes = new List<EquipmentAffix>();

    /// <summary>
    /// Returns null when no inventory has the ID, and the first match wins if IDs repeat.
    /// </summary>
    public Inventory GetInventory(string ID) {
        return AllInventories.FirstOrDefault(Inventory => { return Inventory.ID == ID; });
    }

    public EquipmentAffix GetEquipmentAffix(string ID) {
        return AllEquipmentAffixes.FirstOrDefault(aff => { return aff.ID == ID; });
    }

    public void EquipStandardEquipmentForAdventurer(Character character)
    {
        // The table entries are structs, so when no weapon type matches, FirstOrDefault yields a
        // default struct and the character gets a null weapon. Armor behaves the same way.
        character.EquippedWeapon = BasicWeaponEquipments.FirstOrDefault(weapon => {
            return weapon.WeaponType == character.CharacterClass.WeaponType;
        }).BaseWeapon;
        character.EquippedArmor = BasicArmorEquipments.FirstOrDefault(armor => {
            return armor.ArmorType == character.CharacterClass.ArmorType;
        }).BaseArmor;
    }

    [Serializable]
    public struct BasicWeaponEquipmentStruct
    {
        public BaseWeapon.WeaponTypes WeaponType;
        public BaseWeapon BaseWeapon;
    }
    [Serializable]
    public struct BasicArmorEquipmentStruct
    {
        public BaseArmor.WeightClasses ArmorType;
        public BaseArmor BaseArmor;
    }
}
