/*
 * Shows one character class as an icon and localized name. SetClass must run first, since it
 * stores the class, character, TextManager and details panel that the click and tooltip handlers
 * use later. A right click opens the class details panel for the class with null as the second
 * argument, while the tooltip is given the stored character as well.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SimpleCharacterClassUI : TooltipHandler, IPointerClickHandler
{
    public CanvasGroup CanvasGroup;

    public CharacterClass CharacterClass;
    public Image ClassImage;
    public TextMeshProUGUI Name;
    public Character Character;
    TextManager TextManager;
    CharacterClassDetailsUI CharacterClassDetailsUI;
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            CharacterClassDetailsUI.Init(CharacterClass, null, TextManager);
        }
    }

    public void SetClass(CharacterClass characterClass, Character character, TextManager textManager, CharacterClassDetailsUI characterClassDetailsUI)
    {
        this.CharacterClassDetailsUI = characterClassDetailsUI;
        Character = character;
        TextManager = textManager;
        CharacterClass = characterClass;
        ClassImage.sprite = characterClass.ClassImage;
        Name.text = characterClass.GetClassName(textManager);
    }

    public override void ShowTooltip()
    {
        ToolTip.ShowClassTooltip(CharacterClass, Character, TextManager);
    }
}
