/*
 * Builds a mood tooltip for a character. It fills a header with the current mood, the total value,
 * the initial morale and a leave hint. It groups identical mood changes and lays them out as
 * pooled lines stacked from the top. Finally it resizes the change group and the whole tooltip to
 * fit.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class MoodTooltip1 : MonoBehaviour
{
    public RectTransform RectTransform;
    public List<RectTransform> Children;

    public RectTransform MoodChangesGroup;
    public List<MoodChangeTooltipLine> MoodChangeLines;
    public GameObject MoodChangeLinePrefab;

    public TextMeshProUGUI CurrentMoodText;
    public TextMeshProUGUI QuestInfoTextText;
    public UnityEngine.Localization.LocalizedString QuestInfoGameTextKey;
    public GameText.GameTextStruct QuestInfoGameText;
    public TextMeshProUGUI TotalValueText;
    public UnityEngine.Localization.LocalizedString CurrentMoodGameTextKey;
    public GameText.GameTextStruct CurrentMoodGameText;
    public GameObject LeaveHint;

    public void SetMoodChanges(List<MoodChange> moodChanges, Character character, TextManager textManager)
    {
        CurrentMoodText.text = UtilityClass.GetLocalizedStringTextWithVariables(CurrentMoodGameTextKey, CurrentMoodGameText, new List<VariableReplacer> { new VariableReplacer("#MOOD", textManager.GetTextForMood(character.GetCurrentMood())) });
        TotalValueText.text = character.GetMoodValue().ToString();

        // Changes are grouped by ID and Duration. Two changes of ID X with duration 2 and one with
        // duration 3 give two lines: X×2 and X×1. Each line shows the values of the first change
        // in its group.
        List<MoodChangeStackStruct> moodChangeStructs = new List<MoodChangeStackStruct>();
        foreach (MoodChange moodChange in moodChanges)
        {
            MoodChangeStackStruct struc = moodChangeStructs.FirstOrDefault(moodChangestr => moodChangestr.MoodChange.ID == moodChange.ID && moodChangestr.Duration == moodChange.Duration);
            if (struc != null)
            {
                struc.Amount++;
            }
            else
            {
                struc = new MoodChangeStackStruct();
                struc.MoodChange = moodChange;
                struc.Amount = 1;

                struc.Duration = moodChange.Duration;

                moodChangeStructs.Add(struc);
            }
        }

        QuestInfoTextText.text = UtilityClass.GetLocalizedStringTextWithVariables(QuestInfoGameTextKey, QuestInfoGameText, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", character.GetInitialMorale().ToString()) });
        // The leave hint is shown only in the DESPAIR mood and is hidden otherwise.
        LeaveHint.SetActive(character.GetCurrentMood() == Character.Moods.DESPAIR);

        int moodChangeLinesAmount = 0;
        float heightOfItems = 0;
        // Each line is placed below the previous ones. With heights 20 and 30, the lines sit at y
        // 0, -20 and then -50. SetMoodChange must run before the height is read, because it is
        // what sets the height.
        foreach (MoodChangeStackStruct struc in moodChangeStructs)
        {
            if (moodChangeLinesAmount < MoodChangeLines.Count)
            {
                MoodChangeLines[moodChangeLinesAmount].SetMoodChange(struc.MoodChange, textManager, struc.Amount);
                MoodChangeLines[moodChangeLinesAmount].gameObject.SetActive(true);
            }
            else
            {
                // New lines are cloned from the prefab into MoodChangesGroup and kept in
                // MoodChangeLines, so later calls reuse them.
                MoodChangeTooltipLine moodChangeLine = GameObject.Instantiate(MoodChangeLinePrefab, MoodChangesGroup.transform).GetComponent<MoodChangeTooltipLine>();
                moodChangeLine.SetMoodChange(struc.MoodChange, textManager, struc.Amount);

                MoodChangeLines.Add(moodChangeLine);
            }

            MoodChangeLines[moodChangeLinesAmount].Text.rectTransform.anchoredPosition = new Vector2(0, -heightOfItems);
            heightOfItems += MoodChangeLines[moodChangeLinesAmount].Text.rectTransform.sizeDelta.y;

            moodChangeLinesAmount++;
        }

        // Lines left over from a longer earlier list are hidden.
        for (int i = moodChangeLinesAmount; i < MoodChangeLines.Count; i++)
        {
            MoodChangeLines[i].gameObject.SetActive(false);
        }

        // The group's height is the sum of the visible line heights, so an empty list gives it a
        // height of 0.
        MoodChangesGroup.sizeDelta = new Vector2(MoodChangesGroup.sizeDelta.x, heightOfItems);

        // The outer tooltip is resized last, after the change group has its final height.
        UtilityClass.SetRectransformPreferredValues(RectTransform, Children, 2.0f, true);
    }

    /// <summary>
    /// Declared as a class, not a struct, so incrementing Amount on the FirstOrDefault result
    /// changes the entry in the list itself.
    /// </summary>
    private class MoodChangeStackStruct
    {
        public MoodChange MoodChange;
        public int Amount;
        public int Duration;
    }
}
