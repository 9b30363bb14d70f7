/*
 * Builds a boss fight from a normal enemy encounter plus one boss entry, which is kept apart from
 * Enemies both in the asset and in save data. Both GetNewInstance overloads rebuild Enemies with
 * fresh character instances and append the boss as the last entry. The spawned boss therefore
 * lives in Enemies, while Boss keeps pointing at the template entry. GetEnemies then moves
 * characters with the boss's ID to the front.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New BossEncounter", menuName = "Quests/BossEncounter")]
public class BossEncounter : EnemyEncounter
{
    /// <summary>
    /// Adds the boss entry to the encounter's save record. GetLoadedData creates an empty
    /// BossEncounter and fills it through LoadData.
    /// </summary>
    [System.Serializable]
    public class SaveDataBossEncounter: SaveDataEnemyEncounter
    {
        public SaveDataEnemyEncounter.Enemy Boss;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            BossEncounter loadedEncounter = ScriptableObject.CreateInstance("BossEncounter") as BossEncounter;
            loadedEncounter.LoadData(this, globalDatabase);
            return loadedEncounter;
        }
    }

    public Enemy Boss;

    public override GameObject GetFittingEnemyPrefab()
    {
        return Boss.BaseEnemy.GetPrefab();
    }

    /// <summary>
    /// The boss is saved through its own SaveData, so an EnemyBoss writes its own record type and
    /// is recreated as that type on load. The position is stored as a two-element array.
    /// </summary>
    public override SaveDataType SaveData()
    {
        SaveDataBossEncounter saveData = new SaveDataBossEncounter();
        saveData.Boss = new SaveDataEnemyEncounter.Enemy();
        saveData.Boss.BaseEnemy = Boss.BaseEnemy.SaveData() as BaseNonPlayableCharacter.SaveDataBaseNonPlayableCharacter;
        saveData.Boss.Position = new int[] { Boss.Position.x, Boss.Position.y };
        saveData.Boss.StartingBehaviour = Boss.StartingBehaviour;
        saveData.Boss.GroupNumber = Boss.GroupNumber;
        return SaveEnemyEncounterData(saveData);
    }

    public override void LoadAssets(GlobalSceneManager globalSceneManager)
    {
        base.LoadAssets(globalSceneManager);
        if (Boss != null &&  Boss.BaseEnemy != null)
        {
            Boss.BaseEnemy.LoadAsset(globalSceneManager);
        }
    }

    /// <summary>
    /// Rebuilds Boss from save data in the reverse of SaveData, reading the position array as x
    /// then y.
    /// </summary>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataBossEncounter loadedSaveData = saveDataType as SaveDataBossEncounter;
        LoadEnemyEncounterData(loadedSaveData, globalDatabase);
        Boss = new Enemy();
        Boss.BaseEnemy = loadedSaveData.Boss.BaseEnemy.GetLoadedData(globalDatabase) as BaseNonPlayableCharacter;
        Boss.Position = new Vector2Int(loadedSaveData.Boss.Position[0], loadedSaveData.Boss.Position[1]);
        Boss.GroupNumber = loadedSaveData.Boss.GroupNumber;
        Boss.StartingBehaviour = loadedSaveData.Boss.StartingBehaviour;
    }

    /// <summary>
    /// Fixed-layout copy with one fresh instance per configured enemy. The second in command is
    /// added only when the new-game-plus settings enable it, the follow-up encounter is cloned, and
    /// the boss is appended last.
    /// </summary>
    public override BaseScriptableObject GetNewInstance()
    {
        BossEncounter instance = Instantiate(this);
        instance.Enemies.Clear();
        BaseNonPlayableCharacter tempEnemy;
        foreach (var enemy in Enemies)
        {
            tempEnemy = enemy.BaseEnemy.GetNewInstance();
            tempEnemy.Position = enemy.Position;
            instance.Enemies.Add(new Enemy
            {
                BaseEnemy = tempEnemy,
                Position = enemy.Position,
                StartingBehaviour = enemy.StartingBehaviour,
                GroupNumber = enemy.GroupNumber
            });
        }
        if (SecondInCommand != null && SecondInCommand.BaseEnemy != null 
                && UtilityClass.GetDatabaseInstance().NGPSetting.SecondInCommand)
        {
            BaseNonPlayableCharacter tempEnemySIC = SecondInCommand.BaseEnemy.GetNewInstance();
            // The clone keeps the template's SecondInCommand entry and gets a separate entry
            // holding the fresh character.
            instance.SecondInCommand = SecondInCommand;
            tempEnemySIC.Position = SecondInCommand.Position;
            instance.SecondInCommandInstance = new Enemy()
            {
                BaseEnemy = tempEnemySIC,
                Position = SecondInCommand.Position,
                MinMaxAmount = SecondInCommand.MinMaxAmount,
                GroupNumber = SecondInCommand.GroupNumber,
                StartingBehaviour = SecondInCommand.StartingBehaviour
            };
        }
        if (FollowEncounter != null)
        {
            instance.FollowEncounter = FollowEncounter.GetNewInstance() as EnemyEncounter;
        }
        BaseNonPlayableCharacter tempBoss = Boss.BaseEnemy.GetNewInstance();
        tempBoss.Position = Boss.Position;
        instance.Enemies.Add(new Enemy { BaseEnemy = tempBoss, Position = Boss.Position, StartingBehaviour = Boss.StartingBehaviour, GroupNumber = Boss.GroupNumber });
        instance.Boss = Boss;
        return instance;
    }

    /// <summary>
    /// Moves every character whose ID equals the boss's to the front. The Count &gt; 0 check simply
    /// appends while the list is empty, which puts the first character first anyway. Several
    /// matches end up in reverse order at the front.
    /// </summary>
    public override List<BaseNonPlayableCharacter> GetEnemies()
    {
        List<BaseNonPlayableCharacter> characters = base.GetEnemies();
        List<BaseNonPlayableCharacter> sortedList = new List<BaseNonPlayableCharacter>();
        
        foreach (BaseNonPlayableCharacter character in characters)
        {
            if (Boss != null && Boss.BaseEnemy != null && sortedList.Count > 0 && character.GetID() == Boss.BaseEnemy.GetID()){
                sortedList.Insert(0, character);
            }
            else
            {
                sortedList.Add(character);
            }
        }
        return sortedList;
    }

    /// <summary>
    /// Random layout. First each entry's minimum count (MinMaxAmount.x) is spawned, then entries
    /// are drawn weighted by MinMaxAmount.z until the summed EncounterRating reaches points. Each
    /// maximum MinMaxAmount.y is respected, where 0 means unlimited. The boss is added last and its
    /// rating is not counted, and static encounters use the fixed layout instead.
    /// </summary>
    public override EnemyEncounter GetNewInstance(int points, bool elite)
    {
        if (Static)
        {
            return GetNewInstance() as BossEncounter;
        }

        BossEncounter instance = Instantiate(this);
        instance.Enemies.Clear();
        int currentRating = 0;
        List<Enemy> encounterDraft = new List<Enemy>();
        BaseNonPlayableCharacter tempEnemy;

        foreach (Enemy enemy in Enemies)
        {
            // Counters track how many of each entry have been placed; resetting here keeps counts
            // from an earlier call from limiting this one.
            enemy.ResetCounter();
            for (int i = 0; i < enemy.MinMaxAmount.x; i++)
            {
                tempEnemy = enemy.BaseEnemy.GetNewInstance();
                tempEnemy.Position = enemy.Position;
                instance.Enemies.Add(new Enemy { BaseEnemy = tempEnemy, Position = enemy.Position, StartingBehaviour = enemy.StartingBehaviour, GroupNumber = enemy.GroupNumber });
                currentRating += enemy.BaseEnemy.EncounterRating;
                enemy.IncreaseCounter();
            }
        }

        List<Enemy> possiblePool = new List<Enemy>();
        possiblePool.AddRange(Enemies.Where(enemy => enemy.GetCounter() < enemy.MinMaxAmount.y || enemy.MinMaxAmount.y == 0));

        float totalChance = 0;
        foreach (Enemy enemy in possiblePool)
        {
            totalChance += enemy.MinMaxAmount.z;
        }
        // The rating is checked before each draw, so the total can overshoot. With points 10 and a
        // rating of 8, drawing an enemy rated 5 ends at 13.
        while (currentRating < points && possiblePool.Count > 0)
        {
            // generate random number for chance, deduct form total chance while enemy choices are deducted
            float rand = Random.Range(0, totalChance);
            // get chosen enemy
            Enemy chosenEnemy = new Enemy();
            float current = 0;
            foreach (Enemy option in possiblePool)
            {
                // Walks the cumulative weights. Example: weights 2 and 1 give a total of 3, and a
                // roll of 2.4 passes the first threshold of 2 and picks the second entry at
                // threshold 3.
                if (rand < option.MinMaxAmount.z + current)
                {
                    chosenEnemy = option;
                    break;
                }
                current += option.MinMaxAmount.z;
            }
            // No entry matched, which leaves the placeholder without a character, so drafting
            // stops.
            if (chosenEnemy.BaseEnemy == null)
            {
                break;
            }
            // add chosen enemy
            encounterDraft.Add(chosenEnemy);
            chosenEnemy.IncreaseCounter();
            // remove enemy if max is reached
            if (chosenEnemy.MinMaxAmount.y > 0 && chosenEnemy.GetCounter() >= chosenEnemy.MinMaxAmount.y && chosenEnemy.GetCounter() > 0)
            {
                possiblePool.Remove(chosenEnemy);
                // Dropping the entry's weight from the total keeps later rolls inside the
                // remaining pool's range.
                totalChance -= chosenEnemy.MinMaxAmount.z;
            }
            currentRating += chosenEnemy.BaseEnemy.EncounterRating;
            if (possiblePool.Count == 0)
            {
                break;
            }
        }

        // The drafted enemies are added after the minimum-count enemies, followed by the boss.
        foreach (Enemy enemy in encounterDraft)
        {
            tempEnemy = enemy.BaseEnemy.GetNewInstance();
            tempEnemy.Position = enemy.Position;
            instance.Enemies.Add(new Enemy { BaseEnemy = tempEnemy, Position = enemy.Position, StartingBehaviour = enemy.StartingBehaviour, GroupNumber = enemy.GroupNumber });
        }

        if (FollowEncounter != null)
        {
            instance.FollowEncounter = FollowEncounter.GetNewInstance() as EnemyEncounter;
        }

        instance.Enemies.Add(new Enemy { BaseEnemy = Boss.BaseEnemy.GetNewInstance(), Position = Boss.Position, StartingBehaviour = Boss.StartingBehaviour, GroupNumber = Boss.GroupNumber });
        instance.Boss = Boss;
        return instance;
    }

    /// <summary>
    /// Logs an error and returns when the boss entry has no character; otherwise the entry
    /// validates itself against this encounter.
    /// </summary>
    protected override void OnValidate()
    {
        base.OnValidate();
        if (Boss.BaseEnemy == null)
        {
            Debug.LogError(name + ": Bossencounter is missing boss", this);
            return;
        }
        Boss.OnValidate(this);
    }
}
