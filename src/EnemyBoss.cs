/*
 * Defines a boss variant of the non-player character that adds a dead line, as a localized key
 * plus a text struct, and reports the boss character type. It saves with its own record type so
 * that loading recreates an EnemyBoss, after which the dead line is copied from the database
 * template with the same ID.
 */
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "New EnemyBoss", menuName = "Enemies/EnemyBoss")]
public class EnemyBoss : BaseNonPlayableCharacter
{
    [System.Serializable]
    public class SaveDataEnemyBoss : SaveDataBaseNonPlayableCharacter
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            EnemyBoss loadedEnemyBoss = ScriptableObject.CreateInstance("EnemyBoss") as EnemyBoss;
            loadedEnemyBoss.LoadData(this, globalDatabase);
            return loadedEnemyBoss;
        }
    }

    public LocalizedString DeadLineKey;
    public GameText.GameTextStruct DeadLine;
  

    public override SaveDataType SaveData()
    {
        SaveDataEnemyBoss saveData = new SaveDataEnemyBoss();
        return SaveBaseCharacterData(saveData);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        base.LoadData(saveDataType, globalDatabase);
        BaseNonPlayableCharacter character = globalDatabase.GetNonPlayableCharacter(ID);
        if (character != null)
        {
            EnemyBoss enemyBoss = character as EnemyBoss;
            DeadLineKey = enemyBoss.DeadLineKey;
            DeadLine = enemyBoss.DeadLine;
        }
    }

    public override CharacterTypes GetCharacterType()
    {
        return CharacterTypes.ENEMY_BOSS;
    }

    /// <summary>
    /// Logs an error when the dead line text is filled in but its localized key is empty.
    /// </summary>
    private void OnValidate()
    {
        if (!string.IsNullOrEmpty(DeadLine.Text) && DeadLineKey.IsEmpty)
        {
            Debug.LogError(name + ": is missing dead line", this);
        }
    }
}
