/*
 * Serializable save record holding name, scene, day count and per-scene data; SaveDataType
 * subclasses build loadable objects from the database.
 */
using System;
using static Database;

[Serializable]
public class SaveData
{
    public string SaveName;
    public string CurrentScene;
    public int Days;
    public Database.SaveDataHubScene SaveDataHubScene;
    public SaveDataGeneral SaveDataGeneral;
    public SaveDataQuestMapScene SaveDataQuestMapScene;
    public bool Corrupted;
}

[Serializable]
public abstract class SaveDataType
{
    public abstract ISavable GetLoadedData(Database globalDatabase);
}
