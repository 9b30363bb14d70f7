using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// This script opens a character window of a character npc on the right mouse button (while hovering).
/// </summary>
public class GenericAdventurerOverviewOpener : MonoBehaviour, IPointerClickHandler
{

    public Character Character;
    public AdventurerOverviewUI AdventurerOverviewUI;


    public void SetCharacter(Character character, AdventurerOverviewUI adventurerOverviewUI)
    {
        this.Character = character;
        this.AdventurerOverviewUI = adventurerOverviewUI;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only a right click opens the window, and only when both the character and the window are
        // set.
        if (eventData.button == PointerEventData.InputButton.Right && Character != null && AdventurerOverviewUI != null)
        {
            AdventurerOverviewUI.InitWindow(Character);
        }

    }
}
