/*
 * Shows a character's portrait and animates the experience they just earned. SetCharacter adds the
 * experience to the character straight away. It then returns a two-second LeanTween, started after
 * the given delay, that counts from the old total to the new one. Each tick updates the total
 * label, the fill bar and the earned label. The caller gets the tween back and can chain on it or
 * cancel it.
 */
using UnityEngine;
using UnityEngine.Localization;
using TMPro;
using UnityEngine.UI;

[SelectionBase]
public class ExperiencePortraitUI : MonoBehaviour
{
    public LocalizedString LeveCapReachedGameTextKey;
    public GameText.GameTextStruct LeveCapReachedGameText;
    public PortraitUI PortraitUI;
    public TextMeshProUGUI TotalExperience;
    public TextMeshProUGUI EarnedExperience;
    public Image ExperienceBar;

    public LTDescr SetCharacter(Character character, int earnedXP, float delay, TextManager textManager)
    {
        PortraitUI.setCharacter(character);
        // Read before the experience is added, so the tween and the earned label start from the
        // old total.
        int startingAmount = character.ExperiencePoints;
        character.AddExperiencePoints(earnedXP, false);
        character.GetBonusExp(earnedXP);
        // Evaluated once, after the experience is applied; every tick of the tween uses this
        // result.
        bool levelCapReached = character.LevelCapReached();
        return LeanTween.value(startingAmount, character.ExperiencePoints, 2).setDelay(delay).setOnUpdate(
            (float value) =>
            {
                // Unity's null check also catches UI objects destroyed while the delayed tween is
                // still running.
                if (TotalExperience != null && ExperienceBar != null && character != null)
                {
                    if (levelCapReached)
                    {
                        TotalExperience.text = UtilityClass.GetLocalizedStringTextWithVariables(LeveCapReachedGameTextKey, LeveCapReachedGameText);
                        ExperienceBar.fillAmount = 1;
                    }
                    else
                    {
                        TotalExperience.text = ((int)value).ToString() + "/" + UtilityClass.GetExperienceAmountNextlevel(character.GetLevel());
                        ExperienceBar.fillAmount = value / UtilityClass.GetExperienceAmountNextlevel(character.GetLevel());
                        // The value can pass the next-level amount, for example 150 of 120 gives
                        // 1.25, so the fill is clamped.
                        if (ExperienceBar.fillAmount > 1)
                        {
                            ExperienceBar.fillAmount = 1;
                        }
                    }
                    // With a start of 100 and a tick value of 149.6, this shows +50.
                    EarnedExperience.text = "+" + Mathf.RoundToInt(value - startingAmount);
                }
            }
        );
    }
}
