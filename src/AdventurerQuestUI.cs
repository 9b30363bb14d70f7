/*
 * Slot in a quest window that holds one chosen adventurer; Init empties the slot so that only the
 * add button and the "Add Adventurer" prompt show, with the portrait and remove button hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdventurerQuestUI : MonoBehaviour, IAdventureSelectionHandler
{
    public PortraitUI Portrait;

    public Character Character;

    public Button AddButton;

    public Button RemoveButton;

    public QuestWindow QuestWindow;

    public Text Text;

    public AdventurerSelectionWindow AdventurerSelectionWindow;

    public void Init() {
        // A null Character marks the slot as empty.
        Character = null;
        AddButton.gameObject.SetActive(true);
        Portrait.gameObject.SetActive(false);
        RemoveButton.gameObject.SetActive(false);
        Text.text = "Add Adventurer";
    }


    public void OnAddButton() {

    }

    public void OnRemoveButton() {
    }

    public void handleAdventurerSelection(Character character) {
    }
}
