/*
 * Moves difficulty settings between a Database.DifficultySettings value and a panel of toggles and
 * sliders. SetDifficultySettings loads a setting into the controls, and GetDifficultySettings
 * builds a new setting from them, each field using the inverse scaling of the other.
 * SetInteractable locks or unlocks the whole panel. The two enemy level growth sliders are usable
 * only while the growth toggle is both on and interactable, and that rule is repeated in all three
 * places that touch them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DifficultyOptionsWindow : MonoBehaviour
{
    public Toggle NoPermaDeathToggle;
    public Toggle NoHitChanceCapToggle;
    public Toggle AdventurerScoutingToggle;
    public Toggle LevelCapToggle;
    public Toggle StaticGrowthToggle;
    public Slider EnemyDamageSlider;
    public Slider EnemyHealthSlider;
    public Slider EnemyAccuracySlider;
    public Slider AdventurerAccuracySlider;
    public Slider QuestRewardSlider;
    public Slider LootSlider;
    public Slider EnemyExpSlider;
    public Slider QuestExpSlider;
    public Slider ÉnemyPointsSlider;
    public Slider AdventurerHealSlider;
    public Slider ÉnemyHealSlider;
    public Slider AttributeCheckSlider;
    public Slider MinHPLossInjurySlider;
    public Toggle EnemyLevelGrowthToggle;
    public Slider EnemyLevelStartDaySlider;
    public Slider EnemyLevelIncreasePeriodSlider;

    /// <summary>
    /// Labels that display slider values; Init lets each one run its own setup.
    /// </summary>
    public List<SliderValueLabelUI> SliderValueLabelUIs;
    public void SetDifficultySettings(Database.DifficultySettings difficultySetting)
    {
        NoPermaDeathToggle.isOn = difficultySetting.NoPermaDeath;
        NoHitChanceCapToggle.isOn = difficultySetting.NoHitChanceLimit;
        AdventurerScoutingToggle.isOn = difficultySetting.AdventurerScouting;
        LevelCapToggle.isOn = difficultySetting.LevelCap;
        StaticGrowthToggle.isOn = difficultySetting.StaticStatGrowth;
        // Multiplier fields are shown at ten times their value, so an enemy damage modifier of 1.5
        // puts the slider at 15. GetDifficultySettings divides by 10.0f to reverse this. Unity's
        // Slider clamps to its own range, so an out-of-range value changes on the round trip.
        EnemyDamageSlider.value = difficultySetting.EnemyDamageModifier * 10;
        EnemyHealthSlider.value = difficultySetting.EnemyHealthModifier * 10;
        // Accuracy and heal fields scale the other way: they are divided by 10 and rounded. A
        // bonus of 24 becomes slider 2 and is read back as 20, so values that are not multiples of
        // 10 do not survive a round trip.
        AdventurerAccuracySlider.value = Mathf.RoundToInt(difficultySetting.AdventurerBonusAccuracy / 10.0f);
        EnemyAccuracySlider.value = Mathf.RoundToInt(difficultySetting.EnemyAccuracyModifier / 10.0f);
        QuestRewardSlider.value = difficultySetting.EconomyRewardModifier * 10;
        LootSlider.value = difficultySetting.LootModifier * 10;
        EnemyExpSlider.value = difficultySetting.EnemyExpModifier * 10;
        QuestExpSlider.value = difficultySetting.EXPRewardModifier * 10;
        ÉnemyPointsSlider.value = difficultySetting.EnemyEncounterPointModifier * 10;
        EnemyLevelGrowthToggle.isOn = difficultySetting.LevelGrowthOverTime;
        EnemyLevelIncreasePeriodSlider.value = difficultySetting.LevelGrowth.DayPeriod;
        EnemyLevelStartDaySlider.value = difficultySetting.LevelGrowth.StartDay;
        AdventurerHealSlider.value = Mathf.RoundToInt(difficultySetting.AllyHealPotencyModifier / 10.0f);
        ÉnemyHealSlider.value = Mathf.RoundToInt(difficultySetting.EnemyHealPotencyModifier / 10.0f);
        // These two are multiplied by 10 and rounded, so 0.34 shows as 3 and is read back as 0.3.
        AttributeCheckSlider.value = Mathf.RoundToInt(difficultySetting.SkillCheckModifier * 10);
        MinHPLossInjurySlider.value = Mathf.RoundToInt(difficultySetting.MinInjuryDuringQuest * 10);

        // The dependent sliders are computed from the toggle state just loaded, so they follow the
        // incoming setting.
        EnemyLevelIncreasePeriodSlider.interactable = EnemyLevelGrowthToggle.isOn && EnemyLevelGrowthToggle.interactable;
        EnemyLevelStartDaySlider.interactable= EnemyLevelGrowthToggle.isOn && EnemyLevelGrowthToggle.interactable;
    }

    public void Init()
    {
        foreach(SliderValueLabelUI s in SliderValueLabelUIs)
        {
            s.Init();
        }
    }
    
     /// <summary>
     /// Every control takes the flag directly except the two level growth sliders. Those are
     /// derived last because they read the growth toggle's interactable value assigned above;
     /// computing them earlier would use the old lock state.
     /// </summary>
     public void SetInteractable(bool interactable)
    {
        AdventurerAccuracySlider.interactable = interactable;
         NoPermaDeathToggle.interactable = interactable;
        StaticGrowthToggle.interactable = interactable;
        NoHitChanceCapToggle.interactable = interactable;
        AdventurerScoutingToggle.interactable = interactable;
        LevelCapToggle.interactable = interactable;
        EnemyDamageSlider.interactable = interactable;
        EnemyHealthSlider.interactable = interactable;
        EnemyAccuracySlider.interactable = interactable;
        QuestRewardSlider.interactable = interactable;
        LootSlider.interactable = interactable;
        EnemyExpSlider.interactable = interactable;
        QuestExpSlider.interactable = interactable;
        ÉnemyPointsSlider.interactable = interactable;
        EnemyLevelGrowthToggle.interactable = interactable;
        AdventurerHealSlider.interactable = interactable;
        ÉnemyHealSlider.interactable = interactable;
        AttributeCheckSlider.interactable = interactable;
        MinHPLossInjurySlider.interactable = interactable;

        EnemyLevelIncreasePeriodSlider.interactable = EnemyLevelGrowthToggle.isOn && EnemyLevelGrowthToggle.interactable;
        EnemyLevelStartDaySlider.interactable = EnemyLevelGrowthToggle.isOn && EnemyLevelGrowthToggle.interactable;
    }

    /// <summary>
    /// Takes the toggle's new state as value. A locked toggle keeps both sliders locked even when
    /// it is switched on.
    /// </summary>
    public void OnEnemyLevelGrowthToggle(bool value)
    {
        EnemyLevelIncreasePeriodSlider.interactable = value && EnemyLevelGrowthToggle.interactable;
        EnemyLevelStartDaySlider.interactable = value && EnemyLevelGrowthToggle.interactable;
    }

    /// <summary>
    /// Builds a new settings object on every call instead of editing the one last loaded.
    /// </summary>
    public Database.DifficultySettings GetDifficultySettings()
    {
        Database.DifficultySettings difficulty = new Database.DifficultySettings();
        difficulty.NoPermaDeath = NoPermaDeathToggle.isOn;
        difficulty.NoHitChanceLimit = NoHitChanceCapToggle.isOn;
        difficulty.AdventurerScouting = AdventurerScoutingToggle.isOn;
        difficulty.LevelCap = LevelCapToggle.isOn;
        difficulty.StaticStatGrowth = StaticGrowthToggle.isOn;
        difficulty.EnemyDamageModifier = EnemyDamageSlider.value/10.0f;
        difficulty.EnemyHealthModifier = EnemyHealthSlider.value / 10.0f;
        // The slider value is truncated to int before multiplying, so slider 3 gives 30 and the
        // stored value is always a multiple of 10.
        difficulty.EnemyAccuracyModifier = ((int)EnemyAccuracySlider.value * 10);
        difficulty.AdventurerBonusAccuracy = ((int)AdventurerAccuracySlider.value * 10);
        difficulty.EconomyRewardModifier = QuestRewardSlider.value / 10.0f;
        difficulty.LootModifier = LootSlider.value / 10.0f;
        difficulty.EnemyExpModifier = EnemyExpSlider.value / 10.0f;
        difficulty.EXPRewardModifier = QuestExpSlider.value/10.0f;
        difficulty.EnemyEncounterPointModifier = ÉnemyPointsSlider.value / 10.0f;
        difficulty.LevelGrowthOverTime = EnemyLevelGrowthToggle.isOn;
        // Day sliders map one to one, with the float value truncated to int.
        difficulty.LevelGrowth.DayPeriod = (int)EnemyLevelIncreasePeriodSlider.value;
        difficulty.LevelGrowth.StartDay = (int)EnemyLevelStartDaySlider.value;
        difficulty.AllyHealPotencyModifier = ((int)AdventurerHealSlider.value*10);
        difficulty.EnemyHealPotencyModifier = ((int)ÉnemyHealSlider.value*10);
        difficulty.SkillCheckModifier = AttributeCheckSlider.value / 10.0f;
        difficulty.MinInjuryDuringQuest = MinHPLossInjurySlider.value / 10.0f;
        return difficulty;
    }
}
