/*
 * Shows a character's skill hotkeys in a list of slot UIs that grows on demand, and highlights
 * those slots while a skill line is dragged. InitWindow refreshes the character's hotkeys, builds
 * and fills the slots, then shows the window. OnStartDrag and OnEndDrag bracket a drag and share
 * DraggedSkillUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class OrganizeSkillWindow : MonoBehaviour
{
    public Character Character;
    public List<GeneralSkillSlotUI> SkillSlotUIs = new List<GeneralSkillSlotUI>();
    public SkillLineUIDraggable DraggedSkillUI;
    public TextManager TextManager;
    public GlobalSoundManager GlobalSoundManager;
    public EventManager EventManager;

    public void Init(TextManager textManager, GlobalSoundManager globalSoundManager, EventManager eventManager)
    {
        this.TextManager = textManager;
        this.GlobalSoundManager = globalSoundManager;
        this.EventManager = eventManager;
    }

    public void InitWindow(Character character)
    {
        this.Character = character;

        // Hotkeys are refreshed before LoadSkills reads SkillHotkeys, so the slots show current
        // data.
        this.Character.UpdateSkillHotKeys();

        LoadSkills();

        this.gameObject.SetActive(true);
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    public void LoadSkills()
    {
        // At least 50 slots are shown, or more when a higher hotkey is in use.
        int hightestHotkey = Character.GetHightestHotkey();

        if (hightestHotkey < 50)
        {
            hightestHotkey = 50;
        }

        for (int i = 0; i < hightestHotkey; i++)
        {
            if (i < SkillSlotUIs.Count)
            {
                SkillSlotUIs[i].gameObject.SetActive(true);
            }
            else
            {
                // Extra slots are cloned from the first slot, under the same parent, so
                // SkillSlotUIs must hold at least one slot.
                GameObject gameObject = GameObject.Instantiate(SkillSlotUIs[0].gameObject, SkillSlotUIs[0].transform.parent);
                GeneralSkillSlotUI generalSkillSlotUI = gameObject.GetComponent<GeneralSkillSlotUI>();
                SkillSlotUIs.Add(generalSkillSlotUI);
            }
        }
        // Slots above the needed count stay in the list for reuse but are hidden.
        for (int i = hightestHotkey; i < SkillSlotUIs.Count; i++)
        {
            SkillSlotUIs[i].gameObject.SetActive(false);
        }

        var ownedSkills = Character.GetAllSkillsForHotkey();

        for (int i = 0; i < Character.SkillHotkeys.Length; i++)
        {
            if (i < SkillSlotUIs.Count)
            {
                // Matches the hotkey's stored ID against the skills the character owns; with no
                // match, the slot gets the default value.
                ActiveSkill hotkeySkill = ownedSkills.FirstOrDefault(skill => skill.ID == Character.SkillHotkeys[i]);
                SkillSlotUIs[i].SetSkill(hotkeySkill, i);
            }
        }
    }

    /// <summary>
    /// Highlights every visible slot as a drop target and remembers the dragged line for OnEndDrag.
    /// </summary>
    public void OnStartDrag(SkillLineUIDraggable skillLineUIDraggable)
    {
        foreach (GeneralSkillSlotUI generalSkillSlotUI in SkillSlotUIs)
        {
            if (generalSkillSlotUI.gameObject.activeSelf)
            {
                generalSkillSlotUI.SetHightlightImage(true);
            }
        }

        DraggedSkillUI = skillLineUIDraggable;
    }

    public void OnEndDrag()
    {
        foreach (GeneralSkillSlotUI generalSkillSlotUI in SkillSlotUIs)
        {
            if (generalSkillSlotUI.gameObject.activeSelf)
            {
                generalSkillSlotUI.SetHightlightImage(false);
            }
        }

        if (DraggedSkillUI != null)
        {
            // Returns the dragged line to its place, then clears the reference so a later
            // OnEndDrag does nothing to it.
            DraggedSkillUI.ResetPosition();
        }

        DraggedSkillUI = null;
    }
}
