/*
 * Drives the hub-map button for a quest-giver location and holds that location's saveable runtime
 * state. SetState stores the state and the text manager, then refreshes the button so it can be
 * clicked only while the state is unlocked. Button presses are forwarded to HubMapUI along with
 * this component. The nested state class writes its location ID, unlock flag and available quests
 * to a serializable save record, and on load rebuilds each quest from that quest's own save data.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapLocationQuestGiverUI : MonoBehaviour
{
    public MapLocationQuestGiver MapLocationQuestGiver;
    /// <summary>
    /// This must be set through SetState before UpdateUI runs, because UpdateUI reads Unlocked
    /// without a null check.
    /// </summary>
    public MapLocationQuestGiverState CurrentState;
    public HubMapUI HubMapUI;
    public TextMeshProUGUI LocationText;
    public Button ButtonPart;

    private TextManager TextManager;

    public void UpdateQuestList(int days, Database database)
    {
    }

    public void SetState(MapLocationQuestGiverState mapLocationQuestGiverState, TextManager textManager)
    {
        this.TextManager = textManager;
        CurrentState = mapLocationQuestGiverState;
        UpdateUI();
    }

    public void UpdateUI()
    {
        // Interactability mirrors Unlocked directly, so a locked location's button stays in place
        // but cannot be pressed.
        if(CurrentState.Unlocked)
        {
            ButtonPart.interactable = true;
        }
        else
        {
            ButtonPart.interactable = false;
        }
    }

    public void OnButtonPressed()
    {
        HubMapUI.OnMapLocationQuestGiverButtonPressed(this);
    }

    public class MapLocationQuestGiverState : ISavable
    {
        [System.Serializable]
        public class SaveDataMapLocationQuestGiverState : SaveDataType
        {
            public string MapLocationID;
            public List<BaseQuest.SaveDataBaseQuest> AvailableQuests = new List<BaseQuest.SaveDataBaseQuest>();
            public bool Unlocked;

            /// <summary>
            /// The loading system calls this to turn the record back into a live state object, and
            /// LoadData does all of the copying.
            /// </summary>
            public override ISavable GetLoadedData(Database globalDatabase)
            {
                MapLocationQuestGiverState mapLocationQuestGiverState = new MapLocationQuestGiverState();

                mapLocationQuestGiverState.LoadData(this, globalDatabase);

                return mapLocationQuestGiverState;
            }
        }
        public string MapLocationID;
        public List<BaseQuest> AvailableQuests = new List<BaseQuest>(); 

        public bool Unlocked;

        public void LoadData(SaveDataType saveDataType, Database globalDatabase)
        {
            // The cast yields null for any other SaveDataType, so the lines below require a
            // matching record to be passed in.
            SaveDataMapLocationQuestGiverState questGiverState = saveDataType as SaveDataMapLocationQuestGiverState;
            MapLocationID = questGiverState.MapLocationID;
            // The list is replaced rather than appended to, so calling LoadData twice does not
            // duplicate quests.
            AvailableQuests = new List<BaseQuest>();
            foreach (BaseQuest.SaveDataBaseQuest saveDataBaseQuest in questGiverState.AvailableQuests)
            {
                AvailableQuests.Add(saveDataBaseQuest.GetLoadedData(globalDatabase) as BaseQuest);
            }
            Unlocked = questGiverState.Unlocked;
        }

        public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
        {

        }

        public SaveDataType SaveData()
        {
            SaveDataMapLocationQuestGiverState questGiverState = new SaveDataMapLocationQuestGiverState();

            questGiverState.MapLocationID = MapLocationID;
            questGiverState.AvailableQuests = new List<BaseQuest.SaveDataBaseQuest>();
            foreach (BaseQuest baseQuest in AvailableQuests)
            {
                questGiverState.AvailableQuests.Add(baseQuest.SaveData() as BaseQuest.SaveDataBaseQuest);
            }
            questGiverState.Unlocked = Unlocked;

            return questGiverState;
        }

        public void SetInitialQuests(List<QuestTemplate> questTemplates)
        {
        }

    }
}
