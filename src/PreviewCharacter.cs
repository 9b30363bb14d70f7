/*
 * Character copy used to try out equipment. The constructor takes the source's base stats, gear
 * and class, and the PreviewEquip methods replace gear on this instance only, never assigning to
 * the source character's fields.
 */
using UnityEngine;

public class PreviewCharacter : Character
{
    public PreviewCharacter(Character character)
    {
        // Values come from the GetBase getters, so the preview's stat fields hold the source's
        // base values.
        Strength = character.GetBaseStrength();
        Agility = character.GetBaseAgility();
        Intelligence = character.GetBaseIntelligence();
        Endurance = character.GetBaseEndurance();
        Wisdom = character.GetBaseWisdom();
        Charisma = character.GetBaseCharisma();
        Accuracy = character.GetBaseAccuracy();
        CritChance = character.GetBaseCritChance();
        Dodge = character.GetBaseDodge();
        Block = character.GetBaseBlock();
        Speed = character.GetBaseSpeed();
        EquippedArmor = character.EquippedArmor;
        EquippedWeapon = character.EquippedWeapon;
        Accessoir1 = character.Accessoir1;
        Accessoir2 = character.Accessoir2;
        CharacterClass = character.CharacterClass;
    }

    public void PreviewEquipArmor(BaseArmor baseArmor)
    {
        EquippedArmor = baseArmor;
    }

    public void PreviewEquipWeapon(BaseWeapon baseWeapon)
    {
        EquippedWeapon = baseWeapon;
    }

    public void PreviewEquipAccessoir1(BaseAccessoir baseAccessoir)
    {
        Accessoir1 = baseAccessoir;
    }

    public void PreviewEquipAccessoir2(BaseAccessoir baseAccessoir)
    {
        Accessoir2 = baseAccessoir;
    }
}
