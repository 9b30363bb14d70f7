/*
 * ScriptableObject asset for a quest-giving map location. It holds six pools of quest templates,
 * grouped by difficulty 0 through 5, and reports its location type as QUEST_GIVER.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "MapLocationQuestGiver", menuName = "MapLocations/MapLocationQuestGiver")]
public class MapLocationQuestGiver : MapLocation
{
    public List<QuestTemplate> Difficulty0Quests;
    public List<QuestTemplate> Difficulty1Quests;
    public List<QuestTemplate> Difficulty2Quests;
    public List<QuestTemplate> Difficulty3Quests;
    public List<QuestTemplate> Difficulty4Quests;
    public List<QuestTemplate> Difficulty5Quests;

    public override MapLocationTypes GetMapLocationType()
    {
        return MapLocationTypes.QUEST_GIVER;
    }
}
