/*
 * Defines a mood modifier asset with an amount, a duration, a stack flag and a localized
 * description, and saves or restores it. Only ID, Duration and MoodAmount are written to the save
 * record. On load, a fresh instance gets those three values back and copies its description fields
 * from the database's shared MoodChange with the same ID.
 */
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "New MoodChange", menuName = "Others/MoodChange")]
public class MoodChange : BaseScriptableObject, ISavable
{
    [System.Serializable]
    public class SaveDataMoodChange : SaveDataType
    {
        public string ID;
        public int Duration;
        public int MoodAmount;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // A new ScriptableObject instance is created by type name, so loading builds its own
            // object instead of writing into an existing asset.
            MoodChange mood_Change = ScriptableObject.CreateInstance("MoodChange") as MoodChange;

            mood_Change.LoadData(this, globalDatabase);

            return mood_Change;
        }
    }

    public int MoodAmount;
    public int Duration;
    public LocalizedString DescriptionKey;
    public GameText.GameTextStruct Description;
    public bool Stackable;

    public int GetMoodValue()
    {
        return MoodAmount;
    }

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }

    #region Data Loading
    public SaveDataType SaveData()
    {
        SaveDataMoodChange saveDataMoodChange = new SaveDataMoodChange();

        saveDataMoodChange.ID = ID;
        saveDataMoodChange.Duration = Duration;
        saveDataMoodChange.MoodAmount = MoodAmount;

        return saveDataMoodChange;
    }

    public void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataMoodChange saveDataMoodChange = saveDataType as SaveDataMoodChange;

        ID = saveDataMoodChange.ID;
        Duration = saveDataMoodChange.Duration;
        MoodAmount = saveDataMoodChange.MoodAmount;

        //Retrieve other shared info from management
        MoodChange sharedMoodChange = globalDatabase.GetMoodChange(ID);

        // If the ID has no shared entry, the description fields keep their defaults while amount
        // and duration are still restored.
        if(sharedMoodChange != null)
        {
            DescriptionKey = sharedMoodChange.DescriptionKey;
            Description = sharedMoodChange.Description;
        }
    }

    public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {

    }

    #endregion
}
