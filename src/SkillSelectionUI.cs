/*
 * Displays one skill's icon and name, set through SetSkill. A pointer click with any button only
 * sets the inherited Selected flag and takes no other action.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkillSelectionUI : SelectionScript
{
    public Image SkillIcon;
    public TextMeshProUGUI SkillName;

    public BaseSkill Skill;

    public SkillSelectionWindowUI SkillSelectionWindowUI;

    public void SetSkill(BaseSkill skill, TextManager textManager)
    {
        Skill = skill;
        SkillIcon.sprite = skill.GetIcon();
        SkillName.text = skill.GetName();
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        Selected = true;
    }
}
