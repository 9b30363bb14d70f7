/*
 * Holds four float weights, one each for battle, treasure, resource and point-of-interest rooms.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New QuestMapWeights", menuName = "Quests/QuestMapWeights")]
public class QuestMapWeights : ScriptableObject
{
    public float BattleRoomWeight;
    public float TreasureRoomWeight;
    public float RessourceRoomWeight;
    public float PointOfInterestWeight;
}
