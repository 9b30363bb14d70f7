/*
 * Encounter table asset that picks one enemy encounter for a rank by weighted random choice and
 * returns a new instance built from points and the elite flag. GetEnemyEncounterByRank inflates
 * the points, chooses the list for the rank, and GetRandomEncounter rolls over that list's
 * weights. LoadAssets preloads all five lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New EncounterTable", menuName = "Enemies/EncounterTable")]
public class EncounterTable : ScriptableObject
{
    public List<EnemyEncounter> EnemyEncounters;
    public List<EnemyEncounter> AdeptEncounters;
    public List<EnemyEncounter> VeteranEncounters;
    public List<EnemyEncounter> ExpertEncounters;
    public List<EnemyEncounter> HeroEncounters;
    public float PointsExtraMultiplier;

    public EnemyEncounter GetEnemyEncounterByRank(int rank, int points, bool elite)
    {
        // Example: 100 points with a multiplier of 0.2 gives 120, and a multiplier of 0 passes the
        // points through unchanged.
        int total = Mathf.RoundToInt(points * (1 + PointsExtraMultiplier));

        switch (rank)
        {
            case 1:
                return GetRandomEncounter(AdeptEncounters, total, elite);
            case 2:
                return GetRandomEncounter(VeteranEncounters, total, elite);
            case 3:
                return GetRandomEncounter(ExpertEncounters, total, elite);
            case 4:
                return GetRandomEncounter(HeroEncounters, total, elite);
            // Rank 0, negative ranks and ranks above 4 all fall back to the basic EnemyEncounters
            // list.
            default:
                return GetRandomEncounter(EnemyEncounters, total, elite);
        }

    }

    private EnemyEncounter GetRandomEncounter(List<EnemyEncounter> enemyEncounters, int points, bool elite)
    {
        int totalWeight = 0;

        foreach (EnemyEncounter charEncounter in enemyEncounters)
        {
            totalWeight += charEncounter.EncounterWeight;
        }


        // The integer overload of Random.Range excludes the upper bound, so the roll lies between
        // 0 and totalWeight - 1.
        int randomValue = UnityEngine.Random.Range(0, totalWeight);

        int currentWeight = 0;

        // The default pick is the first entry of the EnemyEncounters field. It is kept only if the
        // loop below matches no band.
        EnemyEncounter selectedEnemyEncounter = EnemyEncounters[0];

        //selecting character to spawn 
        foreach (EnemyEncounter charEncounter in enemyEncounters)
        {
            // Each encounter owns the half-open band from currentWeight up to currentWeight +
            // weight. Example: with weights 3 and 1, a roll of 3 misses the first band (0 to 2)
            // and picks the second.
            if (randomValue >= currentWeight && randomValue < charEncounter.EncounterWeight + currentWeight)
            {
                selectedEnemyEncounter = charEncounter;
                break;
            }
            currentWeight += charEncounter.EncounterWeight;
        }

        return selectedEnemyEncounter.GetNewInstance(points, elite);
    }




    public void LoadAssets(GlobalSceneManager globalSceneManager)
    {
        foreach (EnemyEncounter enemyEncounter in EnemyEncounters)
        {
            enemyEncounter.LoadAssets(globalSceneManager);
        }

        foreach (EnemyEncounter enemyEncounter in AdeptEncounters)
        {
            enemyEncounter.LoadAssets(globalSceneManager);
        }

        foreach (EnemyEncounter enemyEncounter in VeteranEncounters)
        {
            enemyEncounter.LoadAssets(globalSceneManager);
        }

        foreach (EnemyEncounter enemyEncounter in ExpertEncounters)
        {
            enemyEncounter.LoadAssets(globalSceneManager);
        }

        foreach (EnemyEncounter enemyEncounter in HeroEncounters)
        {
            enemyEncounter.LoadAssets(globalSceneManager);
        }
    }
}
