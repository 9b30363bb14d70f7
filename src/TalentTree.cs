/*
 * Holds all skill tree panels for a character, showing those whose requirement the character
 * fulfils and hiding the rest. Both Init forms pass the call on to each shown panel, either for
 * learning or for display only. CanCharacterHaveSkill returns true when any panel available to the
 * character contains the skill, matched by ID.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TalentTree : MonoBehaviour
{
    public List<SkillTreeUI> SkillTreeUIs;

    public void Init(Character character, HubManager hubManager, TextManager textManager, TrainingsGroundTeachSkillUI trainingsGroundTeachSkillUI)
    {
        foreach(SkillTreeUI skillTreeUI in SkillTreeUIs)
        {
            if(skillTreeUI.IsAvailableToCharacter(character) == true)
            {
                skillTreeUI.Init(character, hubManager, textManager,trainingsGroundTeachSkillUI);
                skillTreeUI.gameObject.SetActive(true);
            }
            else
            {
                skillTreeUI.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns false for an empty tree list, or when the skill appears only in trees the character
    /// cannot use.
    /// </summary>
    public bool CanCharacterHaveSkill(Character character, BaseSkill baseSkill)
    {
        foreach (SkillTreeUI skillTreeUI in SkillTreeUIs)
        {
            if (skillTreeUI.IsAvailableToCharacter(character) == true && skillTreeUI.IsSkillPartOfTree(baseSkill) == true)
            {
                return true;
            }
            
        }
        return false;
    }

    /// <summary>
    /// Hidden panels are not initialised, so they keep whatever state an earlier Init left in them.
    /// </summary>
    public void Init(Character character, TextManager textManager)
    {
        foreach (SkillTreeUI skillTreeUI in SkillTreeUIs)
        {
            if (skillTreeUI.IsAvailableToCharacter(character) == true)
            {
                skillTreeUI.Init(character, textManager);
                skillTreeUI.gameObject.SetActive(true);
            }
            else
            {
                skillTreeUI.gameObject.SetActive(false);
            }
        }
    }
}
