/*
 * Asset type for reward loot tables that adds nothing to its value-driven base.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New RewardLootTable", menuName = "Items/RewardLootTable")]
public class RewardLootTable : LootTableValueDriven
{

}
