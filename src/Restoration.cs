using UnityEngine;

/// <summary>
/// Saveable healing values: a base amount, an amount scaled by the character, and a percentage of
/// total hitpoints, with random variance.
/// </summary>
[CreateAssetMenu(fileName = "New Restoration", menuName = "Effects/Restoration")]
public class Restoration : ScriptableObject, ISavable
{
    // The Higher the variance, the higher the possible randomization. e.g. variance 20 -> + or - 10% of hp
    public int Variance; 

    // Base heal that will be applied first
    public int BaseValue;

    // Heal based on the scaling of the character
    public int ScaleValue;

    // Percentage based healing based on the total hitpoints that a character has
    public int RelativeValue;

    public enum RestoreTypes
    {
        HEALTH,
        MANA
    }

    #region Save/Load
    [System.Serializable]
    public class SaveDataRestoration : SaveDataType
    {
        public int Variance;
        public int BaseValue;
        public int ScaleValue;
        public int RelativeValue;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Loads into a new instance, so loaded data never changes a shared asset.
            Restoration restoration = Restoration.CreateInstance("Restoration") as Restoration;

            restoration.LoadData(this, globalDatabase);

            return restoration;
        }
    }

    public void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        // Expects a SaveDataRestoration; any other type makes saveData null and the copy below
        // throws.
        SaveDataRestoration saveData = saveDataType as SaveDataRestoration;

        Variance = saveData.Variance;
        BaseValue = saveData.BaseValue;
        ScaleValue = saveData.ScaleValue;
        RelativeValue = saveData.RelativeValue;
    }

    public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        // no references to load
    }

    /// <summary>
    /// Variance is ignored here: with all three amounts zero there is nothing for it to vary.
    /// </summary>
    public bool HasNoHealing()
    {
        return (BaseValue == 0 && ScaleValue == 0 && RelativeValue == 0);
    }

    public SaveDataType SaveData()
    {
        SaveDataRestoration saveData = new SaveDataRestoration();

        saveData.Variance = Variance;
        saveData.BaseValue = BaseValue;
        saveData.ScaleValue = ScaleValue;
        saveData.RelativeValue = RelativeValue;

        return saveData;
    }
    #endregion Save/Load
}
