/*
 * Represents one skill tree panel. A requirement decides which characters may use it, and each
 * SkillUIGroupLearn entry shows one skill. Both Init overloads initialise every entry, count how
 * many of the skills the character already has, and write that count into the label through the
 * #AMOUNT variable. The four-argument form wires the entries for learning, while the two-argument
 * form sets them up for display only.
 */
using Febucci.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
        
[System.Serializable]
public class SkillTreeUI : MonoBehaviour
{
    public LocalizedString LabelTextKey;
    public GameText.GameTextStruct LabelText;

    public TMPro.TextMeshProUGUI Label;

    public ObjectRequirements.ObjectRequirementStruct SkillTreeCharacterRequirement;

    public List<SkillUIGroupLearn> SkillUIGroupLearns;

    public bool IsAvailableToCharacter(Character character)
    {
        return SkillTreeCharacterRequirement.DoesCharacterFulfillRequirements(character);
    }

    
    
    public void Init(Character character, HubManager hubManager, TextManager textManager, TrainingsGroundTeachSkillUI trainingsGroundTeachSkillUI)
    {
        int amount = 0;
        foreach(SkillUIGroupLearn skillUIGroupLearn in SkillUIGroupLearns)
        {
            if (skillUIGroupLearn.InitSkill(character, hubManager, textManager, trainingsGroundTeachSkillUI) == true)
            {
                amount++;
            }
        }
        // With 5 entries of which 2 are already learned, #AMOUNT becomes "2".
        Label.text = UtilityClass.GetLocalizedStringTextWithVariables(LabelTextKey, LabelText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", amount.ToString()) });
    }

    public void Init(Character character, TextManager textManager)
    {
        int amount = 0;
        foreach (SkillUIGroupLearn skillUIGroupLearn in SkillUIGroupLearns)
        {
            if (skillUIGroupLearn.InitSkill(character, textManager) == true)
            {
                amount++;
            }
        }
        Label.text =  UtilityClass.GetLocalizedStringTextWithVariables(LabelTextKey, LabelText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", amount.ToString()) });
    }

    /// <summary>
    /// Compares skill IDs rather than object references and returns at the first match. It returns
    /// false for an empty list.
    /// </summary>
    public bool IsSkillPartOfTree(BaseSkill baseSkill)
    {
        foreach (SkillUIGroupLearn skillUIGroupLearn in SkillUIGroupLearns)
        {
            if(skillUIGroupLearn.GetSkill().ID == baseSkill.ID)
            {
                return true;
            }
        }
        return false;
       
    }


}
