/*
 * Shows one adventurer's line on the quest report and animates the experience they gained.
 * SetCharacter draws the line and records the character's experience at that moment. Later, once
 * Character.ExperiencePoints has grown, DistributeExperiencePoints animates the bar from the
 * recorded value to the new one over AnimationTime seconds. It then reports back to QuestReportUI.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestReportAdventurerLineUI : MonoBehaviour
{
    public PortraitUI PortraitUI;
    public TextMeshProUGUI NameText;
    public Character Character;
    public TextMeshProUGUI RankText;
    public TextMeshProUGUI ExperienceText;
    public GameText ReadyForPromotionText;
    public Image BarImage;
    private int CurrentExperiencePoints;

    private float AnimationTime = 2;
    public AudioClipScript ProgressSound;

    private TextManager TextManager;

    public void SetCharacter(Character character, TextManager textManager, Database database)
    {
        TextManager = textManager;
        Character = character;
        PortraitUI.setCharacter(character);
        NameText.text = character.GetName();
        RankText.text = "LVL. " + Character.GetLevel().ToString();
        // This snapshot is the starting point for the later animation, so SetCharacter must run
        // before the experience is added.
        CurrentExperiencePoints = Character.ExperiencePoints;
        float fillAmount = 0;

        UtilityClass.ReputationRanks reputation = UtilityClass.GetReputationRank(database.Reputation);
        int maxLevel = GlobalVariableTable.GetInstance().GetMaxLevelForReputationRank(reputation);
        // A character can still gain levels only below level 99 and, when the level cap setting is
        // on, below the maximum level for the current reputation rank. Otherwise, the line shows
        // the max-level text with a full bar.
        if (character.GetLevel() < 99 && (!database.CurrentDifficultySetting.LevelCap || character.GetLevel() < maxLevel))
        {
            ExperienceText.text = Character.ExperiencePoints.ToString() + "/" + UtilityClass.GetExperienceAmountNextlevel(Character.GetLevel()).ToString();
            // For example, 150 of 200 experience gives a fill of 0.75. Any value of 1 or more is
            // clamped to 1 and shows the promotion text in place of the rank.
            fillAmount = (float)Character.ExperiencePoints / UtilityClass.GetExperienceAmountNextlevel(Character.GetLevel());

            if (fillAmount > 1)
            {
                fillAmount = 1;
            }

            if (fillAmount >= 1)
            {
                RankText.text = ReadyForPromotionText.GetText(TextManager.CurrentLanguage);
            }
        } else
        {
            ExperienceText.text = TextManager.GetTextByID("MAX_LEVEL_REACHED");
            fillAmount = 1;
        }



        BarImage.fillAmount = fillAmount;
    }

    public IEnumerator DistributeExperiencePoints(QuestReportUI questReportUI, Database database)
    {
        ProgressSound.PlaySoundOf(0);
        float timer = 0;
        // The gain is the difference between the current experience and the snapshot taken in
        // SetCharacter.
        int experienceDifference = Character.ExperiencePoints - CurrentExperiencePoints;

        bool RankupSound = false;
        UtilityClass.ReputationRanks reputation = UtilityClass.GetReputationRank(database.Reputation);
        int maxLevel = GlobalVariableTable.GetInstance().GetMaxLevelForReputationRank(reputation);
        if (Character.GetLevel() < 99 && (!database.CurrentDifficultySetting.LevelCap || Character.GetLevel() < maxLevel))
        {


            while (timer < AnimationTime)
            {
                timer += Time.deltaTime;
                float percentage = timer / AnimationTime;

                if (percentage > 1)
                {
                    percentage = 1;
                }

                // The shown amount moves linearly from the snapshot to the new total. Starting at
                // 100 with a gain of 200, at 1 s of 2 s the bar shows 100 + 100 = 200.
                int amount = CurrentExperiencePoints + Mathf.RoundToInt(percentage * experienceDifference);
                ExperienceText.text = amount.ToString() + "/" + UtilityClass.GetExperienceAmountNextlevel(Character.GetLevel()).ToString();

                float fillAmount = (float)amount / UtilityClass.GetExperienceAmountNextlevel(Character.GetLevel());
                BarImage.fillAmount = fillAmount;

                // The rank-up sound and promotion text fire once, the first time the bar fills.
                // After that, the fill is held at 1.
                if (BarImage.fillAmount >= 1)
                {
                    if (!RankupSound)
                    {
                        ProgressSound.PlaySoundOf(1);
                        RankText.text = ReadyForPromotionText.GetText(TextManager.CurrentLanguage);
                        RankupSound = true;
                    }
                    BarImage.fillAmount = 1;

                }
                yield return new WaitForFixedUpdate();
            }
        } else
        {
            ExperienceText.text = TextManager.GetTextByID("MAX_LEVEL_REACHED");
            BarImage.fillAmount = 1;
        }

        // The report is told that distribution is done in both branches, including for max-level
        // characters that skip the animation.
        questReportUI.OnExperienceDistributed();

        yield return null;
    }
}
