/*
 * Enemy encounter asset with one extra special enemy, a spawn chance and wandering and detection
 * values, saved and loaded alongside the base encounter data. GetNewInstance builds a runtime
 * copy: static encounters are copied whole, others are filled with randomly drawn enemies up to a
 * point budget. In that second case every drawn enemy, and the special one, is instantiated, so
 * the copy holds its own enemy objects rather than the asset's.
 */
using MyBox;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[CreateAssetMenu(fileName = "New SpecialEncounter", menuName = "Quests/SpecialEncounter")]
public class SpecialEncounter : EnemyEncounter
{
    public ObjectRequirements.ObjectRequirementStruct Requirements;
    [Range(0, 100)]
    public int SpawnChance;
    public int WanderingRadius;
    public int DetectionRange;

    public Enemy SpecialEnemy;


    public override SaveDataType SaveData()
    {
        SaveDataSpecialEncounter data = new SaveDataSpecialEncounter();
        // The special enemy and the spawn and wandering values are saved here; the rest of the
        // encounter goes through the shared base save.
        data.SpecialEnemy = new SaveDataEnemyEncounter.Enemy() { BaseEnemy = SpecialEnemy.BaseEnemy.SaveData() as BaseNonPlayableCharacter.SaveDataBaseNonPlayableCharacter, Position = new int[] { SpecialEnemy.Position.x, SpecialEnemy.Position.y } };
        data.SpawnChance = SpawnChance;
        data.WanderingRadius = WanderingRadius;
        data.DetectionRange = DetectionRange;
        return SaveEnemyEncounterData(data);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        // Expects the save data type written by SaveData; base encounter fields load first, then
        // the special enemy and spawn values.
        var data = saveDataType as SaveDataSpecialEncounter;

        LoadEnemyEncounterData(data, globalDatabase);

        // Position is rebuilt from the two-element array written by SaveData, x then y.
        SpecialEnemy = new Enemy() { BaseEnemy = data.SpecialEnemy.BaseEnemy.GetLoadedData(globalDatabase) as BaseNonPlayableCharacter, Position = new Vector2Int(data.SpecialEnemy.Position[0], data.SpecialEnemy.Position[1]) };
        SpawnChance = data.SpawnChance;
        WanderingRadius = data.WanderingRadius;
        DetectionRange = data.DetectionRange;

        // Requirements hold requirement assets and are not saved; like the other authored
        // settings they come from the database encounter with the same ID.
        SpecialEncounter originalEncounter = globalDatabase.GetEnemyEncounter(ID) as SpecialEncounter;
        if (originalEncounter != null)
        {
            Requirements = originalEncounter.Requirements;
        }
    }

    [Serializable]
    public class SaveDataSpecialEncounter : SaveDataEnemyEncounter
    {
        public SaveDataEnemyEncounter.Enemy SpecialEnemy;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Loading creates a fresh encounter instance and fills it from this data.
            SpecialEncounter specialEncounter = ScriptableObject.CreateInstance("SpecialEncounter") as SpecialEncounter;
            specialEncounter.LoadData(this, globalDatabase);
            return specialEncounter;
        }
        public int SpawnChance;
        public int WanderingRadius;
        public int DetectionRange;
    }

    public override EnemyEncounter GetNewInstance(int points, bool elite)
    {
        if (Static)
        {
            return GetNewInstance() as SpecialEncounter;
        }

        int count = 0;
        List<Enemy> newList = new List<Enemy>();
        // Draws enemies with replacement until their EncounterRating sum reaches points, possibly
        // overshooting: with points 5 and ratings 2 and 3, three draws of 2 stop at 6. A budget of
        // zero or less adds no enemies.
        while (count < points)
        {
            var randomStruct = Enemies[UnityEngine.Random.Range(0, Enemies.Count)];
            newList.Add(randomStruct);
            count += randomStruct.BaseEnemy.EncounterRating;
        }

        SpecialEncounter newEncounter = ScriptableObject.CreateInstance("SpecialEncounter") as SpecialEncounter;
        foreach (var item in newList)
        {
            // ID and EncounterWeight are set inside the loop; each drawn BaseEnemy is instantiated
            // and keeps the template's position.
            newEncounter.ID = ID;
            newEncounter.EncounterWeight = EncounterWeight;
            var newEnemy = Instantiate(item.BaseEnemy);
            newEnemy.Position = item.Position;
            newEncounter.Enemies.Add(new Enemy() { BaseEnemy = newEnemy, Position = item.Position });
        }
        if (FollowEncounter != null)
        {
            // The follow-up encounter is copied as well, so the new instance does not share it
            // with the asset.
            newEncounter.FollowEncounter = FollowEncounter.GetNewInstance() as EnemyEncounter;
        }
        var specialEnemy = new Enemy() { BaseEnemy = Instantiate(SpecialEnemy.BaseEnemy), Position = SpecialEnemy.Position };

        newEncounter.SpecialEnemy = specialEnemy;

        return newEncounter;
    }
}
