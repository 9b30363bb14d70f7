/*
 * Asset describing a skill check: the skill tags and attribute involved, whether the whole group
 * is checked, the experience awarded, and how the target number scales with quest difficulty and
 * the game's difficulty setting.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New SkillCheck", menuName = "WorldEvent/SkillCheck")]
public class SkillCheck : ScriptableObject
{
    public List<SkillTagPassive.SkillTags> SkillTagRequirements = new List<SkillTagPassive.SkillTags>();
    public UtilityClass.Attributes AttributeToCheck;
    [SerializeField] protected int Difficulty;
    public int BonusDifficultyPerDifficultyLevel;
    public bool GroupCheck;
    public int ExperienceValue;

    public void Init(List<SkillTagPassive.SkillTags> skillTagRequirements, UtilityClass.Attributes attribute, int difficulty, bool groupCheck, int experienceValue, int bonusDifficultyPerLevel)
    {
        SkillTagRequirements = skillTagRequirements;
        AttributeToCheck = attribute;
        Difficulty = difficulty;
        GroupCheck = groupCheck;
        ExperienceValue = experienceValue;
        BonusDifficultyPerDifficultyLevel = bonusDifficultyPerLevel;
    }

    public int GetDifficulty(int questDifficulty)
    {        
        // Rounds twice: first the base Difficulty scaled by the per-level modifier plus a flat
        // bonus per level, then that sum scaled by the setting modifier. For example, with
        // Difficulty 10, questDifficulty 2, bonus 1 and modifiers 0.1 and 0: (1+0.2)*10 = 12, 12+2
        // = 14, 14*1 = 14.
        return Mathf.RoundToInt((Mathf.RoundToInt((1 + questDifficulty * GlobalVariableTable.GetInstance().SkillCheckDifficultyModifier) * Difficulty) + questDifficulty * BonusDifficultyPerDifficultyLevel)*(1+ UtilityClass.GetDatabaseInstance().CurrentDifficultySetting.SkillCheckModifier));
    }

    private void OnValidate()
    {
        if (Difficulty == 0)
        {
            Debug.LogWarning(name + "has Zero difficulty", this);
        }
    }
}
