/*
 * Shows one character's portrait as a selectable button in the quest inventory, using the darken
 * overlay's alpha as its state: 0.5 idle, 0.25 hovered, 0 selected. Hover changes apply only while
 * the button is interactable, and Select turns that off, so the selected portrait stays fully
 * bright until UnSelect or ResetPortrait restores the idle look.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventoryPortraitUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public PortraitUI Portrait;
    public Character Character;
    public Image DarkenLayer;

    public Button Button;

    public QuestInventoryUI QuestInventoryUI;

    public TextMeshProUGUI CharacterName;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (Button.interactable)
        {
            DarkenLayer.color = new Color(0, 0, 0, 0.25f);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (Button.interactable)
        {
            DarkenLayer.color = new Color(0, 0, 0, 0.5f);
        }
    }

    public void SetCharacter(Character character)
    {
        Portrait.setCharacter(character);
        this.Character = character;
        DarkenLayer.color = new Color(0, 0, 0, 0.5f);
        Button.interactable = true;

        // Needs QuestInventoryUI assigned, since the name is read through its TextManager.
        CharacterName.text = Character.GetName(QuestInventoryUI.TextManager);
    }

    public void OnSelect()
    {
        // Selection is handed to the inventory UI rather than applied here.
        QuestInventoryUI.SelectCharacter(this);
    }

    public void Select()
    {
        DarkenLayer.color = new Color(0, 0, 0, 0f);
        Button.interactable = false;
    }

    public void UnSelect()
    {
        ResetPortrait();
    }


    public void ResetPortrait()
    {
        DarkenLayer.color = new Color(0, 0, 0, 0.5f);
        Button.interactable = true;
    }
}
