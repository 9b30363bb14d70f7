/*
 * Hub location that routes numbered buttons to the quest board and to the adventurer and party
 * management windows, and hides the quest map when the location is pressed. The two management
 * windows open by calling InitWindow on the window objects linked in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

public class AdventurerGuild : Location
{
    public GameObject QuestMap;

    public QuestWindow QuestWindow;

    public AdventurerManagementWindowUI AdventurerManagementWindowUI;

    public PartyManagementWindow PartyManagementWindow;

    public List<BaseQuest> AvailableQuests;

    public CurvedText ForestText;
    public CurvedText MountainText;
    public CurvedText AncientBattleFieldText;
    public CurvedText AncientCityText;

    public GameText ForestLocationName;
    public GameText MountainLocationName;
    public GameText AncientBattleFieldName;
    public GameText AncientCityName;

    public override void OnNewGameSkip() {
    }

    /// <summary>
    /// Index 0 opens the quest board, 1 the adventurer window and 2 the party window; any other
    /// index is ignored.
    /// </summary>
    public void HandleButton(int index) {
        if(index == 0) {
            OpenQuestBoard();
        } else if(index == 1) {
            ManageAdventurers();
        } else if(index == 2) {
            ManageParties();

        }
    }

    public void OpenQuestBoard() {

    }

    public void ManageAdventurers() {
        AdventurerManagementWindowUI.InitWindow();
    }

    public void ManageParties() {
        PartyManagementWindow.InitWindow();
    }


    /// <summary>
    /// CloseQuestMap and CustomOnPress both deactivate the same QuestMap object.
    /// </summary>
    public void CloseQuestMap() {
        QuestMap.gameObject.SetActive(false);
    }

    public override void CustomInit() {

    }

    public override void CustomOnPress() {
        QuestMap.SetActive(false);
    }
}
