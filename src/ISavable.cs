/// <summary>
/// Save and load contract: SaveData writes the object into its save type, LoadData restores the
/// values, and LoadReferences resolves IDs to other objects once they all exist.
/// </summary>
public interface ISavable
{
    SaveDataType SaveData();
    void LoadData(SaveDataType saveDataType, Database globalDatabase);
    void LoadReferences(SaveDataType saveDataType, Database globalDatabase);
}
