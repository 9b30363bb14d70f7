/*
 * Keeps the equipped skill list and shows it as a pool of drag rows: UpdateUI reuses rows by
 * index, adds rows from the prefab when the list outgrows the pool, and hides the extra rows.
 * Drops go through the shared selection window. A dragged row that is not already in this pool and
 * passes its equippability check moves its skill from the available list into this one.
 * GetEquippedSkills reads the skills back from the active rows, not from Skills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EquippedSkillsUI : DropAreaHandler
{
    public List<BaseSkill> Skills = new List<BaseSkill>();

    public List<SkillDragObject> SkillDragObjects;
    public GameObject SkillDragObjectPrefab;

    public Image SelectionImage;
    public Transform SkillsGroup;

    public SkillSelectionWindowUI SkillSelectionWindowUI;

    private TextManager TextManager;
    
    public void LoadSkills(List<BaseSkill> skills)
    {
        // Clearing and then copying means later changes to the caller's list do not affect this
        // one.
        Skills.Clear();
        Skills.AddRange(skills);
        UpdateUI();
        UnHighLight();
    }

    public void RemoveSkill(BaseSkill skill)
    {
        Skills.Remove(skill);
        UpdateUI();
    }
    
    public void UpdateUI()
    {
        // The lookup takes the field by ref, so it can fill it in and keep it for later calls.
        UtilityClass.FindTextManager(ref TextManager);
        
        int i = 0;
        foreach (BaseSkill skill in Skills)
        {
            if (i < SkillDragObjects.Count)
            {
                //Reuse
                SkillDragObjects[i].SkillLineUI.SetSkill(skill, SkillSelectionWindowUI.Character, TextManager);
                SkillDragObjects[i].Init(SkillSelectionWindowUI);
                SkillDragObjects[i].gameObject.SetActive(true);
            }
            else
            {
                //Create new one
                SkillDragObject instantiatedSkillDragObject = Instantiate(SkillDragObjectPrefab, SkillsGroup).transform.GetChild(0).GetComponent<SkillDragObject>();
                instantiatedSkillDragObject.SkillLineUI.SetSkill(skill, SkillSelectionWindowUI.Character, TextManager);
                instantiatedSkillDragObject.Init(SkillSelectionWindowUI);
                SkillDragObjects.Add(instantiatedSkillDragObject);
            }

            i++;
        }

        // For example, with 3 skills and 5 pooled rows, rows 3 and 4 are deactivated but kept for
        // reuse.
        if (i < SkillDragObjects.Count)
        {
            //Hide not needed objects
            for (int j = i; j < SkillDragObjects.Count; j++)
            {
                SkillDragObjects[j].gameObject.SetActive(false);
            }
        }
    }

    public void HighLight()
    {
        SkillDragObject draggedId = SkillSelectionWindowUI.GetCurrentlyDragged();
        // A row already in this pool is being reordered or dragged out, so no drop highlight
        // appears for it.
        if (!SkillDragObjects.Contains(draggedId))
        {
            SelectionImage.gameObject.SetActive(true);
        }
    }

    public void UnHighLight()
    {
        SelectionImage.gameObject.SetActive(false);
    }

    public override void OnDrop()
    {
        SkillDragObject draggedSkill = SkillSelectionWindowUI.GetCurrentlyDragged();
        if (!SkillDragObjects.Contains(draggedSkill) && SkillSelectionWindowUI.CheckSkillEquippable(draggedSkill))
        {
            draggedSkill.ResetPosition();
            Skills.Add(draggedSkill.SkillLineUI.Skill);
            SkillSelectionWindowUI.AvailableSkillsUI.RemoveSkill(draggedSkill.SkillLineUI.Skill);
            
            UpdateUI();

            this.SkillSelectionWindowUI.OnEndDrag();
        }
        
        // Reached whether or not the drop was accepted, so a rejected drop still ends the drag.
        this.SkillSelectionWindowUI.OnEndDrag();
    }

    public List<BaseSkill> GetEquippedSkills()
    {
        List<BaseSkill> skills = new List<BaseSkill>();
        foreach (SkillDragObject skillDragObject in SkillDragObjects)
        {
            // After UpdateUI the active rows are the first Skills.Count entries, so the result
            // follows the order of Skills.
            if (skillDragObject.gameObject.activeSelf)
            {
                skills.Add(skillDragObject.SkillLineUI.Skill);
            }
        }

        return skills;
    }

    public override bool IsDragging()
    {
        return this.SkillSelectionWindowUI.IsDragging;
    }
}
