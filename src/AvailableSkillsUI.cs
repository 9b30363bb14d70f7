/*
 * Holds the skills that are not equipped in the skill selection window, and acts as the drop
 * target for skills taken back from the equipped list. UpdateUI reuses pooled drag objects for the
 * current list. When the list outgrows the pool, it creates more from the prefab, and it hides any
 * objects left over. Dropping a skill dragged from outside this list adds it here, removes it from
 * the equipped list, rebuilds the view and ends the drag in the window.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using TMPro;
using Febucci.UI;

public class AvailableSkillsUI : DropAreaHandler
{
    public List<BaseSkill> Skills = new List<BaseSkill>();
    public List<SkillDragObject> SkillDragObjects;
    public Transform SkillGroup;
    public SkillSelectionWindowUI SkillSelectionWindowUI;
    public GameObject SkillDragObjectPrefab;
    public Image SelectionImage;
    private TextManager TextManager;

    public void LoadSkills(List<BaseSkill> skills)
    {
        Skills.Clear();
        // The list is copied, so later changes to the caller's list do not affect this panel.
        Skills.AddRange(skills);
        UpdateUI();
        UnHighLight();
    }

    public void UpdateUI()
    {
        // The text manager is resolved through a ref parameter on every update, before any line is
        // filled.
        UtilityClass.FindTextManager(ref TextManager);
        int index = 0;
        foreach(BaseSkill skill in Skills)
        {
            if (index < SkillDragObjects.Count)
            {
                SkillDragObjects[index].SkillLineUI.SetSkill(skill, SkillSelectionWindowUI.Character, TextManager);
                SkillDragObjects[index].Init(SkillSelectionWindowUI);
                SkillDragObjects[index].gameObject.SetActive(true);
            }
            else
            {
                // The drag component sits on the prefab's first child. That instance is added to
                // SkillDragObjects, so later updates reuse it.
                SkillDragObject skillLine = Instantiate(SkillDragObjectPrefab, SkillGroup).transform.GetChild(0).GetComponent<SkillDragObject>();
                skillLine.SkillLineUI.SetSkill(skill, SkillSelectionWindowUI.Character, TextManager);
                skillLine.Init(SkillSelectionWindowUI);
                SkillDragObjects.Add(skillLine);
            }
            index++;
        }

        if(index < SkillDragObjects.Count)
        {
            // With 5 skills and 8 pooled objects, objects 5 to 7 are hidden, not destroyed.
            for (int i = index; i < SkillDragObjects.Count; i++)
            {
                SkillDragObjects[i].gameObject.SetActive(false);
            }
        }
    }

    public void RemoveSkill(BaseSkill skill)
    {
        Skills.Remove(skill);
        UpdateUI();
    }

    public override void OnDrop()
    {
        SkillDragObject skillDragObject = SkillSelectionWindowUI.GetCurrentlyDragged();
        // A drag object already in this pool holds one of these skills, so dropping it here again
        // changes nothing.
        if (!SkillDragObjects.Contains(skillDragObject))
        {
            // The skill is added here and removed from the equipped panel before UpdateUI rebuilds
            // the view and OnEndDrag finishes the drag.
            skillDragObject.ResetPosition();
            Skills.Add(skillDragObject.SkillLineUI.Skill);
            SkillSelectionWindowUI.EquippedSkillsUI.RemoveSkill(skillDragObject.SkillLineUI.Skill);
            UpdateUI();
            SkillSelectionWindowUI.OnEndDrag();
        }
    }

    public void HighLight()
    {
        SkillDragObject skillDragObject = SkillSelectionWindowUI.GetCurrentlyDragged();
        // Highlights only for skills coming from elsewhere, the same rule OnDrop uses.
        if (!SkillDragObjects.Contains(skillDragObject))
        {
            SelectionImage.gameObject.SetActive(true);

        }
    }

    public void UnHighLight()
    {
        SelectionImage.gameObject.SetActive(false);
    }

    public override bool IsDragging()
    {
        return SkillSelectionWindowUI.IsDragging;
    }
}
