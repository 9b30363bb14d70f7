/*
 * Holds a damage definition as integer Base and Scale pairs for physical, air, fire, earth, water,
 * holy, dark, true and custom damage, plus a variance, a custom damage type and a scaling stat.
 * SaveData copies every one of these fields into the nested SaveDataDamage, and LoadData copies
 * them back one by one, so a new field must be added in all three places to survive a save and
 * load. SaveDataDamage.GetLoadedData builds a fresh Damage from saved data by way of LoadData.
 * HasNoDamage and GetHalfDamage read and derive from the same Base and Scale fields.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "New Damage", menuName = "Effects/Damage")]
public class Damage : ScriptableObject, IInfoObject, ISavable
{
    /// <summary>
    /// HasNoDamage does not check this value and GetHalfDamage does not halve it, so a Damage whose
    /// only nonzero value is the variance still counts as having no damage.
    /// </summary>
    public int DamageVariance;
    public int PhysicalDamageScale;
    public int PhysicalDamageBase;
    public int AirDamageScale;
    public int AirDamageBase;
    public int FireDamageScale;
    public int FireDamageBase;
    public int EarthDamageScale;
    public int EarthDamageBase;
    public int WaterDamageScale;
    public int WaterDamageBase;
    public int HolyDamageBase;
    public int HolyDamageScale;
    public int DarkDamageBase;
    public int DarkDamageScale;
    /// <summary>
    /// True damage has one shared base but two scales, one physical and one spell; all three are
    /// saved, checked by HasNoDamage and halved by GetHalfDamage.
    /// </summary>
    public int TruePhysicalDamageScale;
    public int TrueSpellDamageScale;
    public int TrueDamageBase;
    public int CustomDamageBase;
    public int CustomDamageScale;
    public UtilityClass.DamageTypes CustomDamageTypes;
    public UtilityClass.BattleStats ScalingStat;
    /// <summary>
    /// Returns a new SaveDataDamage snapshot; every copied field is an int or an enum, so later
    /// edits to this asset do not change the snapshot.
    /// </summary>
    public SaveDataType SaveData()
    {
        return new SaveDataDamage
        {
            DamageVariance = DamageVariance,
            PhysicalDamageScale = PhysicalDamageScale,
            PhysicalDamageBase = PhysicalDamageBase,
            AirDamageScale = AirDamageScale,
            AirDamageBase = AirDamageBase,
            FireDamageScale = FireDamageScale,
            FireDamageBase = FireDamageBase,
            EarthDamageScale = EarthDamageScale,
            EarthDamageBase = EarthDamageBase,
            WaterDamageScale = WaterDamageScale,
            WaterDamageBase = WaterDamageBase,
            HolyDamageScale = HolyDamageScale,
            HolyDamageBase = HolyDamageBase,
            DarkDamageScale = DarkDamageScale,
            DarkDamageBase = DarkDamageBase,
            TruePhysicalDamageScale = TruePhysicalDamageScale,
            TrueSpellDamageScale = TrueSpellDamageScale,
            TrueDamageBase = TrueDamageBase,
            CustomDamageBase = CustomDamageBase,
            CustomDamageScale = CustomDamageScale,
            CustomDamageTypes = CustomDamageTypes,
            ScalingStat = ScalingStat
        };
    }

    /// <summary>
    /// The argument must be a SaveDataDamage: the as cast yields null for any other type, and the
    /// first field read then throws a NullReferenceException.
    /// </summary>
    public void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataDamage saveDataDamage = saveDataType as SaveDataDamage;
        DamageVariance = saveDataDamage.DamageVariance;
        PhysicalDamageScale = saveDataDamage.PhysicalDamageScale;
        PhysicalDamageBase = saveDataDamage.PhysicalDamageBase;
        AirDamageScale = saveDataDamage.AirDamageScale;
        AirDamageBase = saveDataDamage.AirDamageBase;
        FireDamageScale = saveDataDamage.FireDamageScale;
        FireDamageBase = saveDataDamage.FireDamageBase;
        EarthDamageScale = saveDataDamage.EarthDamageScale;
        EarthDamageBase = saveDataDamage.EarthDamageBase;
        WaterDamageScale = saveDataDamage.WaterDamageScale;
        WaterDamageBase = saveDataDamage.WaterDamageBase;
        TruePhysicalDamageScale = saveDataDamage.TruePhysicalDamageScale;
        TrueSpellDamageScale = saveDataDamage.TrueSpellDamageScale;
        TrueDamageBase = saveDataDamage.TrueDamageBase;
        HolyDamageScale = saveDataDamage.HolyDamageScale;
        HolyDamageBase = saveDataDamage.HolyDamageBase;
        DarkDamageScale = saveDataDamage.DarkDamageScale;
        DarkDamageBase = saveDataDamage.DarkDamageBase;
        CustomDamageBase = saveDataDamage.CustomDamageBase;
        CustomDamageScale = saveDataDamage.CustomDamageScale;
        CustomDamageTypes = saveDataDamage.CustomDamageTypes;
        ScalingStat = saveDataDamage.ScalingStat;
    }

    public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {

    }

    /// <summary>
    /// True only when every Base and Scale field is exactly zero; negative values count as damage,
    /// and the variance, custom type and scaling stat are ignored. Example: a Damage whose only
    /// nonzero field is FireDamageScale = 1 returns false, but its GetHalfDamage copy returns true
    /// because 1 / 2 is 0.
    /// </summary>
    public bool HasNoDamage()
    {
        return PhysicalDamageBase == 0 && PhysicalDamageScale == 0 && AirDamageBase == 0 && AirDamageScale == 0 && FireDamageBase == 0 && FireDamageScale == 0 && CustomDamageBase == 0 && CustomDamageScale == 0 &&
            EarthDamageBase == 0 && EarthDamageScale == 0 && WaterDamageBase == 0 && WaterDamageScale == 0 && TrueDamageBase == 0 && TruePhysicalDamageScale == 0 && TrueSpellDamageScale == 0 && HolyDamageBase == 0
            && HolyDamageScale == 0 && DarkDamageBase == 0 && DarkDamageScale == 0;
    }

    /// <summary>
    /// Works on a clone made by Instantiate, so this asset is left unchanged and the caller gets a
    /// separate object. Integer division truncates toward zero: 7 becomes 3, 1 becomes 0 and -7
    /// becomes -3.
    /// </summary>
    public Damage GetHalfDamage()
    {
        Damage halfDamage = Instantiate(this);

        // DamageVariance and the custom type and stat are not halved and keep their full value
        // in the copy.
        halfDamage.PhysicalDamageBase = halfDamage.PhysicalDamageBase / 2;
        halfDamage.PhysicalDamageScale = halfDamage.PhysicalDamageScale / 2;
        halfDamage.AirDamageScale = halfDamage.AirDamageScale / 2;
        halfDamage.AirDamageBase = halfDamage.AirDamageBase / 2;
        halfDamage.EarthDamageScale = halfDamage.EarthDamageScale / 2;
        halfDamage.EarthDamageBase = halfDamage.EarthDamageBase / 2;
        halfDamage.FireDamageScale = halfDamage.FireDamageScale / 2;
        halfDamage.FireDamageBase = halfDamage.FireDamageBase / 2;
        halfDamage.WaterDamageScale = halfDamage.WaterDamageScale / 2;
        halfDamage.WaterDamageBase = halfDamage.WaterDamageBase / 2;
        halfDamage.TruePhysicalDamageScale = halfDamage.TruePhysicalDamageScale / 2;
        halfDamage.TrueSpellDamageScale = halfDamage.TrueSpellDamageScale / 2;
        halfDamage.TrueDamageBase = halfDamage.TrueDamageBase / 2;
        halfDamage.CustomDamageBase = halfDamage.CustomDamageBase / 2;
        halfDamage.CustomDamageScale = halfDamage.CustomDamageScale / 2;
        halfDamage.HolyDamageBase = halfDamage.HolyDamageBase / 2;
        halfDamage.HolyDamageScale = halfDamage.HolyDamageScale / 2;
        halfDamage.DarkDamageBase = halfDamage.DarkDamageBase / 2;
        halfDamage.DarkDamageScale = halfDamage.DarkDamageScale / 2;

        return halfDamage;
    }

    /// <summary>
    /// Marked Serializable so these plain fields can be written by serializers that require the
    /// attribute; the field names match the Damage fields they are copied to and from.
    /// </summary>
    [Serializable]
    public class SaveDataDamage : SaveDataType
    {
        public int DamageVariance;
        public int PhysicalDamageScale;
        public int PhysicalDamageBase;
        public int AirDamageScale;
        public int AirDamageBase;
        public int FireDamageScale;
        public int FireDamagePhysicalScale;
        public int FireDamageBase;
        public int EarthDamageScale;
        public int EarthDamageBase;
        public int WaterDamageScale;
        public int WaterDamageBase;
        public int HolyDamageBase;
        public int HolyDamageScale;
        public int DarkDamageBase;
        public int DarkDamageScale;
        public int TruePhysicalDamageScale;
        public int TrueSpellDamageScale;
        public int TrueDamageBase;

        /// <summary>
        /// Creates an empty Damage by type name with ScriptableObject.CreateInstance and fills it
        /// through LoadData, so each call yields a new instance rather than a shared asset.
        /// </summary>
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            Damage newItem = CreateInstance("Damage") as Damage;
            newItem.LoadData(this, globalDatabase);
            return newItem;
        }
        public int CustomDamageBase;
        public int CustomDamageScale;
        public UtilityClass.DamageTypes CustomDamageTypes;
        public UtilityClass.BattleStats ScalingStat;
    }
}
