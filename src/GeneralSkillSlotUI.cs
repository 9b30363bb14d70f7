/*
 * One hotkey slot in the skill-organizing window: it shows an ActiveSkill through a SkillLineUI,
 * accepts dropped skills and brightens its highlight on hover. A drop writes the dragged skill's
 * ID into the character's SkillHotkeys at this slot's Index and, when the skills differ, writes
 * the displaced skill's ID or null back into the source slot, so the two swap. The source slot is
 * looked up in OrganizeSkillWindow.SkillSlotUIs by the dragged slot's Index, so each slot's Index
 * must match its position there.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GeneralSkillSlotUI : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    public SkillLineUI SkillLineUI;
    public SkillLineUIDraggable SkillLineUIDraggable;
    public Image HighlightImage;
    private int Index;
    public OrganizeSkillWindow OrganizeSkillWindow;

    public ActiveSkill ActiveSkill;
    public void SetSkill(ActiveSkill activeSkill, int index)
    {
        ActiveSkill = activeSkill;
        Index = index;
        if (activeSkill != null)
        {
            SkillLineUI.SetSkill(activeSkill, OrganizeSkillWindow.Character, OrganizeSkillWindow.TextManager, OrganizeSkillWindow.EventManager);
            SkillLineUI.gameObject.SetActive(true);
            SkillLineUIDraggable.Canvas.overrideSorting = false;
        }
        else
        {
            SkillLineUI.gameObject.SetActive(false);
        }
    }

    public void SetHightlightImage(bool active)
    {
        HighlightImage.gameObject.SetActive(active);
        // Shown at half alpha with RGB kept; hover raises it to 0.75 and exit returns it to 0.5.
        HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.5f);
    }

    public void OnDrop(PointerEventData eventData)
    {
        if (OrganizeSkillWindow.DraggedSkillUI != null)
        {
            OrganizeSkillWindow.GlobalSoundManager.PlayDropSoundEffect();
            // Saved before SetSkill overwrites ActiveSkill, so it can be moved into the source
            // slot.
            var skillSwapped = this.ActiveSkill;
            OrganizeSkillWindow.Character.SkillHotkeys[Index] = OrganizeSkillWindow.DraggedSkillUI.GeneralSkillSlotUI.ActiveSkill.ID;
            SetSkill(OrganizeSkillWindow.DraggedSkillUI.GeneralSkillSlotUI.ActiveSkill, Index);

            // E.g. dragging A from slot 2 onto slot 0 holding B gives hotkeys[0] = A's ID and
            // hotkeys[2] = B's ID; dropping the same skill skips this and OnEndDrag.
            if (skillSwapped != OrganizeSkillWindow.DraggedSkillUI.GeneralSkillSlotUI.ActiveSkill)
            {
                if (skillSwapped != null)
                {
                    OrganizeSkillWindow.Character.SkillHotkeys[OrganizeSkillWindow.DraggedSkillUI.GeneralSkillSlotUI.Index] = skillSwapped.ID;
                }
                else
                {
                    OrganizeSkillWindow.Character.SkillHotkeys[OrganizeSkillWindow.DraggedSkillUI.GeneralSkillSlotUI.Index] = null;
                }

                OrganizeSkillWindow.SkillSlotUIs[OrganizeSkillWindow.DraggedSkillUI.GeneralSkillSlotUI.Index].SetSkill(skillSwapped, OrganizeSkillWindow.DraggedSkillUI.GeneralSkillSlotUI.Index);
                OrganizeSkillWindow.OnEndDrag();
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Alpha changes only while the highlight is visible.
        if (HighlightImage.gameObject.activeSelf)
        {
            HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.75f);
        }
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        if (HighlightImage.gameObject.activeSelf)
        {
            HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.5f);
        }
    }
}
