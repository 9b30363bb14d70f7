/*
 * Base for tiles that run a skill check: interacting locks the quest map and hands the check to
 * the adventurer, who reports back through HandleSkillCheckResult or HandleCancel. Subclasses
 * decide what success, failure and cancel do. InitSkillCheckTile must run before GetDifficulty,
 * since it sets the difficulty level that GetDifficulty scales by.
 */
using System.Collections.Generic;
using UnityEngine;
using Kryz.CharacterStats;

public abstract class SkillcheckTile : InteractableTile, ISkillCheckHandler
{
    [SerializeField]
    protected int Difficulty;
    public UtilityClass.Attributes AttributeToCheck;
    public SkillCheckDifficultyPrompt SkillCheckDifficultyPrompt;
    public int ExperienceValue;
    public List<SkillTagPassive.SkillTags> SkillTagRequirements = new List<SkillTagPassive.SkillTags>();
    public int BonusDifficultyPerDifficultyLevel;
    protected int DifficultyLevel;

    public override void OnInteract(AdventurerFigure adventurerFigure)
    {
        if (Interactable)
        {
            this.AdventurerFigure = adventurerFigure;
            adventurerFigure.DungeonV2.QuestMapManager.AddLock(this);
            // The check receives the raw Difficulty and the per-level bonus, not the scaled
            // GetDifficulty value; the prompt is hidden whether or not the tile is interactable.
            adventurerFigure.StartSkillCheck(AttributeToCheck, Difficulty, this, SkillTagRequirements, ExperienceValue, BonusDifficultyPerDifficultyLevel);
        }
        ButtonPrompt.SetActive(false, TextManager, adventurerFigure.DungeonV2.QuestMapManager.GetInteractKey());
    }

    public abstract void HandleResult(bool success, List<Character> characters);

    public virtual void InitSkillCheckTile(BaseQuest baseQuest)
    {
        DifficultyLevel = baseQuest.Difficulty;
        SkillCheckDifficultyPrompt.Init(AttributeToCheck, GetDifficulty());
    }

    public int GetDifficulty()
    {
        // Scales the base difficulty by level, adds the level bonus, then applies the difficulty
        // setting: base 10, level 2, modifier 0.1, bonus 1 and setting 0 gives round(1.2*10) = 12,
        // plus 2 is 14, times 1 stays 14.
        return Mathf.RoundToInt((Mathf.RoundToInt((1 + ( DifficultyLevel *GlobalVariableTable.GetInstance().SkillCheckDifficultyModifier)) * Difficulty) + (DifficultyLevel * BonusDifficultyPerDifficultyLevel)) * (1 + UtilityClass.GetDatabaseInstance().CurrentDifficultySetting.SkillCheckModifier));      
    }

    public void HandleSkillCheckResult(List<ISkillCheckHandler.DiceResultStruct> diceResults)
    {
        List<Character> characters = new List<Character>();
        bool successful = true;
        // Stops at the first failed result, so on failure only characters up to and including that
        // one are passed on; experience is given only when every result succeeded.
        foreach (var item in diceResults)
        {
            characters.Add(item.Character);
            if (!item.Success)
            {
                successful = false;
                break;
            }
        }
        if (successful)
        {
            foreach (var item in characters)
            {
                item.AddExperiencePoints(ExperienceValue, true);
            }
        }
        HandleResult(successful, characters);
    }

    public void HandleCancel()
    {
        this.SkillCheckTileHandleCancel();
    }

    public abstract void SkillCheckTileHandleCancel();
}
