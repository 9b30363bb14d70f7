/*
 * Serializable record of a base character's tags, level, combat stats, resistances, current hit
 * points, saved skills and position. GetLoadedData turns the record back into a live object: it
 * creates a BaseCharacter ScriptableObject and gives it this record and the global database
 * through LoadData.
 */
using System;
using System.Collections.Generic;
using static BaseCharacter;
using static Character;
using static UtilityClass;

[Serializable]
public class SaveDataBaseCharacter : SaveDataType
{
    public string ID;
    public List<Tags> CharacterTags;

    public int Level;

    public int HitPoints;
    public int Accuracy;
    public int CritChance;
    public int Dodge;
    public int Block;
    public int Speed;
    public int MovementRange;

    public int CurrentHitPoints;

    public int ActionAmount;

    public int PhysicalDamage;
    public int MagicalDamage;
    public int PhysicalResistance;
    public int StunResistance;
    public int BleedResistance;
    public int PoisonResistance;

    public int FireResistance;
    public int AirResistance;
    public int WaterResistance;
    public int EarthResistance;

    public int AdditionalRowsBattle;

    /// <summary>
    /// Starts as an empty list, so a record with no skills serializes an empty collection rather
    /// than null.
    /// </summary>
    public List<BaseSkill.SaveDataBaseSkill> Skills = new List<BaseSkill.SaveDataBaseSkill>();

    public int[] Position;

    public override ISavable GetLoadedData(Database globalDatabase)
    {
        // CreateInstance gets the type as a name string, so renaming BaseCharacter would make it
        // return null and leave saveData null after the as-cast.
        BaseCharacter saveData = UnityEngine.ScriptableObject.CreateInstance("BaseCharacter") as BaseCharacter;

        saveData.LoadData(this, globalDatabase);

        return saveData;
    }
}
