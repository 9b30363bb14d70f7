/*
 * Shows a character's current mood as a label, a description and the mood points. The character's
 * name and pronoun replacers are inserted into both texts. Each of the five moods selects its own
 * pair of localized texts.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class MoodTooltip : MonoBehaviour
{
    public UnityEngine.Localization.LocalizedString EvenTextKey;
    public UnityEngine.Localization.LocalizedString EvenLabelTextKey;
    public UnityEngine.Localization.LocalizedString DissatisfiedTextKey;
    public UnityEngine.Localization.LocalizedString DissatisfiedLabelTextKey;
    public UnityEngine.Localization.LocalizedString DisgruntledTextKey;
    public UnityEngine.Localization.LocalizedString DisgruntledLabelTextKey;
    public UnityEngine.Localization.LocalizedString EagerTextKey;
    public UnityEngine.Localization.LocalizedString EagerLabelTextKey;
    public UnityEngine.Localization.LocalizedString EuphoricTextKey;
    public UnityEngine.Localization.LocalizedString EuphoricLabelTextKey;
    public GameText.GameTextStruct EvenText;
    public GameText.GameTextStruct EvenLabelText;
    public GameText.GameTextStruct DissatisfiedText;
    public GameText.GameTextStruct DissatisfiedLabelText;
    public GameText.GameTextStruct DisgruntledText;
    public GameText.GameTextStruct DisgruntledLabelText;
    public GameText.GameTextStruct EagerText;
    public GameText.GameTextStruct EagerLabelText;
    public GameText.GameTextStruct EuphoricText;
    public GameText.GameTextStruct EuphoricLabelText;

    public TextMeshProUGUI MoodLabel;
    public TextMeshProUGUI MoodDescription;
    public TextMeshProUGUI Points;

    public void SetMood(Character character, TextManager textManager)
    {
        // The same replacers fill both texts: #CHARACTER1 with the name, plus the pronoun
        // placeholders for character slot 1.
        List<VariableReplacer> replacers = new List<VariableReplacer>{ new VariableReplacer("#CHARACTER1", character.GetName(textManager)) };
        replacers.AddRange(textManager.GetPronounReplacers(character.Gender, 1));

        // The text fields are named differently from the moods: DESPAIR uses Disgruntled, SAD uses
        // Dissatisfied, NORMAL uses Even, HAPPY uses Eager and EUPHORIC uses Euphoric. A mood
        // outside these five keeps the previous label and description.
        switch (character.GetCurrentMood())
        {
            case Character.Moods.DESPAIR:
                MoodLabel.text = UtilityClass.GetLocalizedStringTextWithVariables(DisgruntledLabelTextKey, DisgruntledLabelText, replacers);
                MoodDescription.text = UtilityClass.GetLocalizedStringTextWithVariables(DisgruntledTextKey, DisgruntledText, replacers);
                break;
            case Character.Moods.SAD:
                MoodLabel.text = UtilityClass.GetLocalizedStringTextWithVariables(DissatisfiedLabelTextKey, DissatisfiedLabelText, replacers);
                MoodDescription.text = UtilityClass.GetLocalizedStringTextWithVariables(DissatisfiedTextKey, DissatisfiedText, replacers);
                break;
            case Character.Moods.NORMAL:
                MoodLabel.text = UtilityClass.GetLocalizedStringTextWithVariables(EvenLabelTextKey, EvenLabelText, replacers);
                MoodDescription.text = UtilityClass.GetLocalizedStringTextWithVariables(EvenTextKey, EvenText, replacers);
                break;
            case Character.Moods.HAPPY:
                MoodLabel.text = UtilityClass.GetLocalizedStringTextWithVariables(EagerLabelTextKey, EagerLabelText, replacers);
                MoodDescription.text = UtilityClass.GetLocalizedStringTextWithVariables(EagerTextKey, EagerText, replacers);
                break;
            case Character.Moods.EUPHORIC:
                MoodLabel.text = UtilityClass.GetLocalizedStringTextWithVariables(EuphoricLabelTextKey, EuphoricLabelText, replacers);
                MoodDescription.text = UtilityClass.GetLocalizedStringTextWithVariables(EuphoricTextKey, EuphoricText, replacers);
                break;
        }
        // The points are refreshed for every mood, including one the switch does not handle.
        Points.text = character.GetMoodValue().ToString();
    }
}
