/*
 * Debug row showing one special quest's title with a button that adds a fresh copy of it to the
 * current available quests. The button is enabled only in two named scenes and only while the
 * quest's ID is in neither the remaining nor the available quest list.
 */
using UnityEngine;
using System.Linq;

public class DebugSpecialQuestsAddable : MonoBehaviour
{
    public TMPro.TextMeshProUGUI QuestText;
    public UnityEngine.UI.Button AddButton;

    private SpecialQuest SpecialQuest;
    private GlobalSceneManager GlobalSceneManager;

    public void SetSpecialQuest(SpecialQuest specialQuest, GlobalSceneManager globalSceneManager, TextManager textManager)
    {
        SpecialQuest = specialQuest;
        QuestText.text = UtilityClass.GetLocalizedStringTextWithVariables(SpecialQuest.QuestTitleKey, SpecialQuest.QuestTitle);
        GlobalSceneManager = globalSceneManager;
    }

    public void UpdateUI()
    {
        // Both ID lookups must find nothing, so a quest already in either list cannot be added
        // twice.
        AddButton.interactable = (GlobalSceneManager.CurrentScene == "CityHubScene" || GlobalSceneManager.CurrentScene == "QuestMapScene") && GlobalSceneManager.Database.SpecialQuestsLeft.FirstOrDefault(quest => quest.ID == SpecialQuest.ID) == null && GlobalSceneManager.Database.CurrentAvailableQuests.FirstOrDefault(quest => quest.ID == SpecialQuest.ID) == null;
    }

    public void OnAddButton()
    {
        GlobalSceneManager.Database.CurrentAvailableQuests.Add(SpecialQuest.GetNewInstance() as SpecialQuest);
        // Refreshing right after adding disables the button, since the quest's ID is now in the
        // available list.
        UpdateUI();
    }
}
