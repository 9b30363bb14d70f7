/*
 * Shows one skill equipped on an adventurer. SetSkill first fills in the overview's text manager,
 * then passes the overview's character and text manager to the base class. SetSkill must run
 * before RemoveSkill.
 */
using UnityEngine;

public class EquippedSkillUI : SkillLineUI
{
    public AdventurerOverviewSL AdventurerOverviewSL = null;

    public void SetSkill(BaseSkill skill, AdventurerOverviewSL adventurerOverviewSL)
    {
        UtilityClass.FindTextManager(ref adventurerOverviewSL.TextManager);
        SetSkill(skill, adventurerOverviewSL.Character, adventurerOverviewSL.TextManager);
        AdventurerOverviewSL = adventurerOverviewSL;
    }

    public void RemoveSkill()
    {
        AdventurerOverviewSL.RemoveSkill(Skill);
    }
}
