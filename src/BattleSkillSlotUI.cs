/*
 * Handles one hotkey slot in the battle action menu, which shows a skill, takes dropped skills and
 * brightens its highlight on hover. SetSkill fills or hides the slot. OnDrop writes the dropped
 * skill's ID into the acting hero's SkillHotkeys at this slot's index. It then moves whatever the
 * slot held before back to the slot the drag started from, so the two slots swap.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BattleSkillSlotUI : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    public SkillUI SkillUI;

    public Image HighlightImage;

    private BattleManagerV2 BattleManagerV2;
    private int Index;
    private ActionMenu ActionMenu;

    public void SetSkill(ActiveSkill activeSkill, BattleManagerV2 battleManagerV2, ActionMenu actionMenu, int index)
    {
        BattleManagerV2 = battleManagerV2;
        ActionMenu = actionMenu;
        Index = index;
        // SkillUI.Count stores the slot index; OnDrop reads the dragged SkillUI's Count as the
        // origin slot.
        SkillUI.Count = index;
        if(activeSkill != null)
        {
            SkillUI.SetSkill(activeSkill, battleManagerV2, actionMenu);
            SkillUI.gameObject.SetActive(true);
            SkillUI.Canvas.overrideSorting = false;
        }
        else
        {
            SkillUI.gameObject.SetActive(false);
        }       
    }

    public void SetHightlightImage(bool active)
    {
        HighlightImage.gameObject.SetActive(active);
        // Showing the highlight resets alpha to 0.5, the resting value OnPointerExit returns to.
        HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.5f);
    }

    public void OnDrop(PointerEventData eventData)
    {
        // Drops are only taken on a hero's turn and only while a skill is being dragged.
        if (BattleManagerV2.GetCurrentActingCharacter().IsCharacterHero() && ActionMenu.DraggedSkillUI != null)
        {
            BattleManagerV2.GlobalSoundManager.PlayDropSoundEffect();
            ActiveSkill oldActiveSkill = null;
            if (SkillUI.gameObject.activeSelf)
            {
                oldActiveSkill = SkillUI.Skill;
            }
            Character baseCharacter = BattleManagerV2.GetCurrentActingCharacter().GetBaseCharacter() as Character;

            baseCharacter.SkillHotkeys[Index] = ActionMenu.DraggedSkillUI.Skill.ID;
            SetSkill(ActionMenu.DraggedSkillUI.Skill, BattleManagerV2, ActionMenu, Index);

            // Example: slot 2 holds A and B is dragged from slot 5. Hotkeys[2] becomes B,
            // hotkeys[5] becomes A, and slot 5 shows A. If slot 2 was empty, slot 5 is cleared to
            // null. Dropping a skill onto a slot that already holds it skips the swap and
            // OnEndDrag.
            if(oldActiveSkill != ActionMenu.DraggedSkillUI.Skill)
            {
                if(oldActiveSkill != null)
                {
                    baseCharacter.SkillHotkeys[ActionMenu.DraggedSkillUI.Count] = oldActiveSkill.ID;
                }
                else
                {
                    baseCharacter.SkillHotkeys[ActionMenu.DraggedSkillUI.Count] = null;
                }

                ActionMenu.SkillSlotUIs[ActionMenu.DraggedSkillUI.Count].SetSkill(oldActiveSkill, BattleManagerV2, ActionMenu, ActionMenu.DraggedSkillUI.Count);

                ActionMenu.OnEndDrag();
            }
        }        
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (HighlightImage.gameObject.activeSelf)
        {
            // Hover raises the visible highlight's alpha to 0.75.
            HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, .75f);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (HighlightImage.gameObject.activeSelf)
        {
            HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, .5f);
        }
    }
}
