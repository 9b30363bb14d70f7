/*
 * Tracks progress toward the current quest's goals and decides when the quest ends. One
 * QuestProgress per goal lives in the global database's QuestProgresses; InitQuest builds that
 * list, UpdateQuestGoalsSimple recomputes each entry from live dungeon and inventory state, and
 * CheckQuestgoalsCompleted completes the quest once every entry is done and someone still lives. A
 * BATTLE_OVER event either raises UPDATE_QUESTGOALS or fails the quest, and Init must run first
 * because it supplies the event manager and database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static QuestManager;

public class QuestManager : MonoBehaviour, IListener
{
    public DungeonV2 Dungeon;
    public QuestMapManager QuestMapManager;
    private EventManager EventManager;
    private Database GlobalDatabase;
    /// <summary>
    /// Per-goal state saved by goal ID; a Progress of 1 means the goal's target has been reached.
    /// </summary>
    public class QuestProgress : ISavable
    {
        public QuestGoal QuestGoal;
        public float Progress;
        public bool Completed;
        [System.Serializable]
        public class SaveDataQuestProgress : SaveDataType
        {

            public string QuestGoal;
            public float Progress;
            public bool Completed;
            /// <summary>
            /// Rebuilds a QuestProgress, turning the saved goal ID back into a QuestGoal through
            /// the database.
            /// </summary>
            public override ISavable GetLoadedData(Database globalDatabase)
            {


                QuestProgress questProgress = new QuestProgress();
                questProgress.LoadData(this, globalDatabase);
                return questProgress;
            }
        }
        public QuestProgress()
        {

        }

        public QuestProgress(QuestGoal questGoal)
        {
            QuestGoal = questGoal;
            Completed = false;
            Progress = 0;
        }
        public SaveDataType SaveData()
        {
            return new SaveDataQuestProgress
            {
                QuestGoal = QuestGoal.ID,
                Completed = Completed,
                Progress = Progress

            };
        }

        public void LoadData(SaveDataType saveDataType, Database globalDatabase)
        {
            var data = saveDataType as QuestProgress.SaveDataQuestProgress;
            Completed = data.Completed;
            Progress = data.Progress;
            QuestGoal = globalDatabase.GetQuestGoal(data.QuestGoal);
        }

        /// <summary>
        /// Empty; LoadData already resolves the goal reference.
        /// </summary>
        public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
        {

        }
    }

    public void Init(EventManager eventManager, Database globalDatabase)
    {
        EventManager = eventManager;
        GlobalDatabase = globalDatabase;
        EventManager.addListener(this, Event.EventTypes.BATTLE_OVER);
    }

    /// <summary>
    /// A new quest starts one fresh entry per goal. Loading a save rebuilds the list in goal order
    /// and keeps a saved entry only for CUSTOM goals; other goal types restart at zero to be
    /// recomputed from the world, and saved entries for goals no longer in the quest are dropped.
    /// </summary>
    public void InitQuest(bool fromSave)
    {



        if (!fromSave)
        {
            GlobalDatabase.QuestProgresses.Clear();
            foreach (QuestGoal goal in GlobalDatabase.CurrentQuest.Goals)
            {
                QuestProgress questProgress = new QuestProgress(goal);
                GlobalDatabase.QuestProgresses.Add(questProgress);
            }



        }
        else
        {
            var intermediateProgress = new List<QuestProgress>();


            foreach (QuestGoal goal in GlobalDatabase.CurrentQuest.Goals)
            {

                var questProgress = GlobalDatabase.QuestProgresses.FirstOrDefault(qp => qp.QuestGoal.ID == goal.ID);
                if (questProgress == null || goal.GoalType != QuestGoal.GoalTypes.CUSTOM)
                {
                     questProgress = new QuestProgress(goal);
                }

                intermediateProgress.Add(questProgress);
            }
            GlobalDatabase.QuestProgresses = intermediateProgress;
        }
    }

    /// <summary>
    /// Marks each entry with the goal's ID as done, then checks whether that finished the quest.
    /// </summary>
    public void SetQuestGoalCompleted(QuestGoal questGoal)
    {
        foreach (var questProgress in GlobalDatabase.QuestProgresses)
        {
            if (questProgress.QuestGoal.ID == questGoal.ID)
            {
                questProgress.Progress = 1;
                questProgress.Completed = true;
            }

        }
        CheckQuestgoalsCompleted();
    }

    /// <summary>
    /// QuestMapManager is notified first; once the quest is completed, progress is no longer
    /// recalculated or rechecked.
    /// </summary>
    public void UpdateQuestGoals()
    {
        QuestMapManager.UpdateQuestGoals();
        if (!GlobalDatabase.QuestCompleted)
        {
            UpdateQuestGoalsSimple();

            CheckQuestgoalsCompleted();
        }

    }

    public void UpdateQuestGoalsSimple()
    {

        foreach (var questProgress in GlobalDatabase.QuestProgresses)
        {
            switch (questProgress.QuestGoal.GoalType)
            {
                case QuestGoal.GoalTypes.CLEAR:
                    if (GlobalDatabase.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL)
                    {
                        var normalQuest = GlobalDatabase.CurrentQuest as NormalQuest;
                        if (normalQuest.GetQuestType() == NormalQuest.QuestTypes.CLEAR)
                        {
                            var clearQuest = normalQuest as ClearQuest;
                            var monstersCleared = 0;
                            foreach (var monsterFigure in QuestMapManager.Dungeon.MonsterFigures)
                            {
                                if (monsterFigure.IsDefeated())
                                {
                                    monstersCleared += 1;
                                }
                            }


                            // Counts defeated monsters across the whole dungeon; 3 defeated with
                            // an EncounterNumber of 4 gives 0.75, and completion needs at least 4.
                            questProgress.Progress = (float)monstersCleared / (float)clearQuest.EncounterNumber;
                            if (monstersCleared >= clearQuest.EncounterNumber)
                            {
                                questProgress.Completed = true;
                            }

                        }

                    }


                    break;


                case QuestGoal.GoalTypes.HUNT:

                    // HUNT jumps straight from its previous value to 1 once the boss is defeated.
                    if (Dungeon.BossFigure.IsDefeated())
                    {
                        questProgress.Progress = 1;
                        questProgress.Completed = true;
                    }


                    break;


                case QuestGoal.GoalTypes.COLLECT:
                    var normalQuestCol = GlobalDatabase.CurrentQuest as NormalQuest;
                    if (normalQuestCol.GetQuestType() == NormalQuest.QuestTypes.COLLECT)
                    {
                        var collectQuest = normalQuestCol as CollectQuest;
                        // Counts by item ID in the party inventory, so discarding items later
                        // lowers Progress, while Completed, once set, stays true.
                        var inventoryCollected = QuestMapManager.GetPartyInventory();
                        var amountCollected = inventoryCollected.GetAmountOfItem(collectQuest.QuestItem.ID);
                        // Completion requires at least the amount; holding more than Amount, for
                        // example 4 of 3, leaves Progress at 1.33 and the goal completed.
                        questProgress.Progress = (float)amountCollected / (float)collectQuest.Amount;

                        if (amountCollected >= collectQuest.Amount)
                        {
                            questProgress.Completed = true;
                        }
                    }

                    break;


                case QuestGoal.GoalTypes.EXPLORE:
                    if (GlobalDatabase.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL)
                    {
                        var normalQuestExp = GlobalDatabase.CurrentQuest as NormalQuest;
                        if (normalQuestExp.GetQuestType() == NormalQuest.QuestTypes.EXPLORE)
                        {
                            var exploreQuest = normalQuestExp as ExploreQuest;

                            // Progress is the explored share divided by the required share: 60 of
                            // 100 tiles with MinExplorePercentage 0.5 gives 0.6 / 0.5 = 1.2, which
                            // completes the goal.
                            var percentage = (float)Dungeon.ExploredTiles.Count / (float)Dungeon.AllTiles.Count;

                            questProgress.Progress = percentage / exploreQuest.MinExplorePercentage;
                            if (questProgress.Progress >= 1)
                            {
                                questProgress.Completed = true;
                            }
                        }
                    }
                    break;

                default:
                    break;



            }

        }

    }

    /// <summary>
    /// Only the last info object's outcome counts. With a living character and any outcome other
    /// than PROTECT_TARGET_DIED it raises UPDATE_QUESTGOALS; a wiped party or a dead protect target
    /// fails the quest.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.BATTLE_OVER)
        {
            // Stays NONE when no info objects arrive, which is treated like any surviving outcome.
            BattleManagerV2.BattleOutcomes battleOutcomes = BattleManagerV2.BattleOutcomes.NONE;
            foreach (InfoObject infoObject in infoObjects)
            {
                battleOutcomes = (BattleManagerV2.BattleOutcomes)infoObject.infoObjectInt;
            }

            if (QuestMapManager.GetLivingCharacters().Count > 0 && battleOutcomes != BattleManagerV2.BattleOutcomes.PROTECT_TARGET_DIED)
            {
                EventManager.triggerEvent(Event.EventTypes.UPDATE_QUESTGOALS, new List<InfoObject>());
            }
            else
            {
                QuestMapManager.CompleteQuest(false);
            }

        }
        else if(eventType == Event.EventTypes.UPDATE_QUESTGOALS)
        {

            UpdateQuestGoals();

        }
    }

    /// <summary>
    /// An empty QuestProgresses list counts as all completed, so a quest with no goals completes at
    /// the first check if anyone lives.
    /// </summary>
    public void CheckQuestgoalsCompleted()
    {
        bool allCompleted = true;
        foreach (var questProgress in GlobalDatabase.QuestProgresses)
        {
            if (questProgress.Completed == false)
            {
                allCompleted = false;
                break;
            }
        }

        if (allCompleted && QuestMapManager.GetLivingCharacters().Count > 0)
        {

            QuestMapManager.CompleteQuest(true);
        }
 
    }


    public void OnLeaveQuest()
    {

    }


    public void LeaveQuest()
    {

    }
}
