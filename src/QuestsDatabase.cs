/*
 * Quest database asset with lists of quest goals, quests and objectives. Each is looked up by ID
 * through a FirstOrDefault scan that returns the first match or null.
 */
using System.Collections.Generic;
using UnityEngine;
using  System.Linq;

[CreateAssetMenu(fileName = "New ItemDatabase", menuName = "Databases/QuestsDatabase")]
public class QuestsDatabase : ScriptableObject
{
    /// <summary>
    /// List order matters only for duplicate IDs, where the earlier entry wins.
    /// </summary>
    public List <QuestGoal> AllQuestGoals = new List<QuestGoal>();
    public List<BaseQuest> AllQuests = new List<BaseQuest>();
    public List<GameObjective> AllObjectives = new List<GameObjective>();

    public BaseQuest GetBaseQuest(string ID) {
        return AllQuests.FirstOrDefault(quest => { return quest.ID == ID; });
    }

    public QuestGoal GetQuestGoal(string ID) {
        return AllQuestGoals.FirstOrDefault(goal => { return goal.ID == ID; });
    }

    public GameObjective GetObjective(string ID) {
        return AllObjectives.FirstOrDefault(objective => { return objective.ID == ID; });
    }
}
