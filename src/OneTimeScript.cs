/*
 * When the scene starts, loads the binary save file if it exists, marks the hub scene introduction
 * as played, and writes the whole save back to the same file.
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public class OneTimeScript : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // The binder is attached before deserializing, so type lookup goes through SaveDataBinder.
        BinaryFormatter binaryFormatter = new BinaryFormatter { Binder = new SaveDataBinder() };
        string saveFilePath = Application.persistentDataPath + "/Save1.save";

        if (File.Exists(saveFilePath))
        {
            FileStream fileStream = new FileStream(saveFilePath, FileMode.Open);
            SaveData saveData = binaryFormatter.Deserialize(fileStream) as SaveData;
            fileStream.Close();

            saveData.SaveDataGeneral.HubSceneIntroductionPlayed = true;

            // FileMode.Create truncates the file, so the new bytes fully replace the old ones.
            fileStream = new FileStream(saveFilePath, FileMode.Create);
            binaryFormatter.Serialize(fileStream, saveData);
            fileStream.Close();
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
