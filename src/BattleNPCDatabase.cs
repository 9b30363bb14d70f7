/*
 * Holds the non-playable characters and enemy encounters as editable lists and looks them up by ID
 * with a linear search that returns the first match, or null when none matches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(fileName = "New BattleNPCDatabase", menuName = "Databases/BattleNPCDatabase")]
public class BattleNPCDatabase : ScriptableObject
{
    /// <summary>
    /// Keeps data saved under the older field name when the asset is loaded.
    /// </summary>
    [FormerlySerializedAs("Enemies")]
    public List<BaseNonPlayableCharacter> NonplayableCharacters = new List<BaseNonPlayableCharacter>();

    public List<EnemyEncounter> AllEnemyEncounters = new List<EnemyEncounter>();

    public BaseNonPlayableCharacter FindNonPlayableCharacter(string enemyID)
    {
        return NonplayableCharacters.FirstOrDefault(enemy => enemy.GetID() == enemyID);
    }

    public EnemyEncounter GetEnemyEncounter(string ID)
    {
        return AllEnemyEncounters.FirstOrDefault(encounter => encounter.ID == ID);
    }

    private void OnValidate()
    {
        // Editor-time check that logs an error when either list has an empty slot.
        if (NonplayableCharacters.Contains(null) || AllEnemyEncounters.Contains(null))
        {
            Debug.LogError(name + ": contains null values");
        }
    }
}
