/*
 * Pairs a skill line with a button for a loadout list, where each entry is marked equipped or
 * unequipped. SetSkill stores the character, event manager and entry type, fills in the line, then
 * updates whether the button can be pressed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkillUILoadoutButton : MonoBehaviour
{
    public SkillLineUI SkillLineUI;

    public Button ButtonPart;

    public CanvasGroup CanvasGroup;

    Character Character;

    public enum SkillLoadOutTypes
    {
        EQUIPPED,
        UNEQUIPPED
    }
    SkillLoadOutTypes SkillLoadOutType;

    EventManager EventManager;
    public void SetSkill(BaseSkill baseSkill, SkillLoadOutTypes skillLoadOutType, Character characterContext, TextManager textManager, EventManager eventManager)
    {
        EventManager = eventManager;
        Character = characterContext;
        SkillLoadOutType = skillLoadOutType;
        SkillLineUI.SetSkill(baseSkill, characterContext, textManager);
        CheckButtonPressable();
    }

    /// <summary>
    /// Equipped entries are always made pressable, and unequipped entries with no character are
    /// disabled. In every other case the button keeps its current state. The CanvasGroup's
    /// interactable flag is then copied from the button.
    /// </summary>
    public void CheckButtonPressable()
    {
        if (SkillLoadOutType == SkillLoadOutTypes.EQUIPPED)
        {
            ButtonPart.interactable = true;
        }
        else if (Character == null)
        {
            ButtonPart.interactable = false;
        }

        if (ButtonPart.interactable)
        {
            CanvasGroup.interactable = true;
        }
        else
        {
            CanvasGroup.interactable = false;
        }
    }

    public void OnPress()
    {

    }

}
