/*
 * Creates, writes, lists and reads game saves as BinaryFormatter files named after the save in
 * Unity's persistent data path, with a ".save" extension. StartNewGame builds a SaveData with
 * starting values and writes it at once. Save gathers the live state through GlobalSceneManager's
 * Database, writes a ".temp" file, then swaps it in for the ".save". The read methods deserialize
 * through a SaveDataBinder; the list methods turn unreadable files into entries flagged Corrupted,
 * while GetQuickSave returns null. Every method builds the path from the name the same way, so a
 * name written by one is found by the others.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

public class SaveSystem : MonoBehaviour
{
    /// <summary>
    /// Supplies the current scene, the Database and the play-time stamp that Save reads; Save
    /// throws a NullReferenceException if this is unassigned.
    /// </summary>
    public GlobalSceneManager GlobalSceneManager;

    /// <summary>
    /// GetAutoSaves matches files whose names start with this prefix, so any autosave name must
    /// begin with it to be listed there.
    /// </summary>
    public const string AUTOSAVE = "autosave";

    public SaveData StartNewGame(string saveName,bool ironMan, bool skipTutorial,
        Database.Difficulties difficulty, Database.DifficultySettings difficultySettings)
    {
        SaveData saveData = new SaveData();

        saveData.SaveName = saveName;
        saveData.SaveDataGeneral = new Database.SaveDataGeneral();
        saveData.SaveDataHubScene = new Database.SaveDataHubScene();

        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        // A new game always begins in the INTRO scene whatever the difficulty or tutorial choice.
        saveData.CurrentScene = "INTRO";

        //default name
        saveData.SaveDataGeneral.GuildMasterName = "????";

        //party size
        saveData.SaveDataHubScene.MaxPartySize = 4;
        //levellimit
        saveData.SaveDataHubScene.MaxLevelTraining = 2;
        // Starting gold and the party and adventurer limits come from the GlobalVariableTable
        // singleton rather than fixed values.
        saveData.SaveDataHubScene.Gold = globalVariableTable.StartingGold;
        //Party limit
        saveData.SaveDataHubScene.PartyLimit = globalVariableTable.StartingPartyLimit;
        //adventurer limit
        saveData.SaveDataHubScene.AdventurerLimit = globalVariableTable.StartingAdventurerLimit;

        //default battlespeed
        saveData.SaveDataGeneral.BattleSpeedScale = 1f;

        saveData.SaveDataGeneral.IronMan = ironMan;
        saveData.SaveDataGeneral.Difficulty = difficulty;
        saveData.SaveDataGeneral.CurrentDifficultySetting = difficultySettings;

        saveData.SaveDataGeneral.SaintUpdate = true;
        saveData.SaveDataGeneral.WitchUpdate = true;
        saveData.SaveDataGeneral.AchievementChecked = true;

        saveData.SaveDataGeneral.Version = Application.version;

        saveData.SaveDataGeneral.SkipTutorial = skipTutorial;

        BinaryFormatter bf = new BinaryFormatter();

        // FileMode.Create writes straight over any existing save of the same name, with no
        // temp-file step as in Save.
        FileStream file = new FileStream(Application.persistentDataPath + "/" + saveName + ".save", FileMode.Create);

        bf.Serialize(file, saveData);
        file.Close();

        return saveData;
    }

    public SaveData Save(string saveName)
    {
        //Save as temp
        string tempFileDirectory = Application.persistentDataPath + "/" + saveName + ".temp";

        // Save as save
        string saveFileDirectory = Application.persistentDataPath + "/" + saveName + ".save";

        SaveData saveData = new SaveData();

        saveData.SaveName = saveName;

        saveData.SaveDataGeneral = new Database.SaveDataGeneral();
        saveData.SaveDataHubScene = new Database.SaveDataHubScene();

        saveData.CurrentScene = GlobalSceneManager.CurrentScene;

        //save questmapscene
        if (GlobalSceneManager.CurrentScene == "QuestMapScene")
        {
            saveData.SaveDataQuestMapScene = new Database.SaveDataQuestMapScene();
            saveData.SaveDataQuestMapScene = GlobalSceneManager.Database.SaveQuestMapSceneData(saveData.SaveDataQuestMapScene);
        }

        //save data from general classes
        saveData.SaveDataGeneral = GlobalSceneManager.Database.SaveGeneralData(saveData.SaveDataGeneral);
        saveData.SaveDataHubScene = GlobalSceneManager.Database.SaveHubData(saveData.SaveDataHubScene);

        // The day count is copied to the top level so save lists can show it without opening the
        // hub data.
        saveData.Days = saveData.SaveDataHubScene.CurrentDay;

        //calculate second between laststamp and save time and add to playtime
        System.TimeSpan timeSpan = System.DateTime.Now - GlobalSceneManager.LastTimeStamp;

        saveData.SaveDataGeneral.Timeplayed = GlobalSceneManager.Database.Timeplayed + (float)timeSpan.TotalSeconds;
        saveData.SaveDataGeneral.Version = Application.version;

        //save the save
        BinaryFormatter bf = new BinaryFormatter();
        // Writing to the temp file first means a failure during serialization leaves the previous
        // ".save" untouched.
        FileStream file = new FileStream(tempFileDirectory, FileMode.Create);

        bf.Serialize(file, saveData);
        file.Close();

        // File.Move throws if the destination exists, so the old save is removed before the
        // rename.
        if (File.Exists(saveFileDirectory))
        {
            File.Delete(saveFileDirectory);
        }

        File.Move(tempFileDirectory, saveFileDirectory);

        return saveData;
    }

    public bool FileAlreadyExist(string save)
    {
        return File.Exists(Application.persistentDataPath + "/" + save + ".save");
    }

    public void DeleteSave(string saveSlot)
    {
        string filename = Application.persistentDataPath + "/" + saveSlot + ".save";
        if (File.Exists(filename))
        {
            File.Delete(filename);
        }
        else
        {
            // A missing file is only logged; callers get no error back.
            Debug.LogError("Save file not found");
        }
    }

    public bool DoesQuickSaveExist()
    {
        return FileAlreadyExist("quickSave");
    }
    public SaveData GetQuickSave()
    {
        SaveData data = null;

        BinaryFormatter bf = new BinaryFormatter { Binder = new SaveDataBinder() };

        // The pattern has no wildcard, so at most the exact quickSave file is returned, and
        // FirstOrDefault yields null when it is absent.
        FileInfo dir = new DirectoryInfo(Application.persistentDataPath).GetFiles("quickSave" + ".save").FirstOrDefault();

        if (dir != null)
        {
            FileStream file = new FileStream(dir.FullName, FileMode.Open);
            try
            {
                // The "as" cast gives null for a file of another type, and exceptions are
                // swallowed, so a null result covers missing, unreadable and wrong-type files
                // alike.
                data = bf.Deserialize(file) as SaveData;
            }
            catch (System.Exception e)
            {

            }
            file.Close();
        }
        return data;
    }

    public List<SaveData> GetAutoSaves()
    {
        List<SaveData> autoSaves = new List<SaveData>();
        BinaryFormatter bf = new BinaryFormatter { Binder = new SaveDataBinder() };

        // Results are ordered newest first by last write time.
        foreach (var dir in new DirectoryInfo(Application.persistentDataPath).GetFiles(AUTOSAVE + "*" + ".save").OrderByDescending(f => f.LastWriteTime).ToArray())
        {
            FileStream file = new FileStream(dir.FullName, FileMode.Open);
            try
            {
                SaveData nextSave = bf.Deserialize(file) as SaveData;
                autoSaves.Add(nextSave);
            }
            catch (System.Exception e)
            {
                // A placeholder keeps a broken file visible in the list, named from its file name
                // without the extension.
                SaveData nextSave = new SaveData();
                nextSave.SaveName = dir.Name.Replace(".save", "");
                nextSave.Corrupted = true;
                autoSaves.Add(nextSave);
            }
            file.Close();
        }

        return autoSaves;
    }

    public List<SaveData> LoadSaveList()
    {
        List<SaveData> saves = new List<SaveData>();
        BinaryFormatter bf = new BinaryFormatter { Binder = new SaveDataBinder() };

        // The "*" pattern also matches autosave and quickSave files, so they appear here alongside
        // manual saves.
        foreach (var dir in new DirectoryInfo(Application.persistentDataPath).GetFiles("*" + ".save").OrderByDescending(f => f.LastWriteTime).ToArray())
        {
            FileStream file = new FileStream(dir.FullName, FileMode.Open);
            try
            {
                SaveData nextSave = bf.Deserialize(file) as SaveData;
                saves.Add(nextSave);
            }
            catch (System.Exception e)
            {
                SaveData nextSave = new SaveData();
                nextSave.SaveName = dir.Name.Replace(".save", "");
                nextSave.Corrupted = true;
                saves.Add(nextSave);
            }
            file.Close();
        }

        return saves;
    }
}
