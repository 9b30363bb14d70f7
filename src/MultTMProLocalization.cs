/*
 * Applies per-language font size limits and an optional line-length rule to a list of TextMeshPro
 * texts whenever this component is enabled. The entry matching the selected locale's code
 * overrides the defaults. With no match, FirstOrDefault yields a struct of zeros, so the defaults
 * stay and no line split is scheduled.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class MultTMProLocalization : MonoBehaviour
{
    [System.Serializable]
    public struct LocalizedFontSize
    {
        public string LanguageCode;
        public float MaxFontSize;
        public float MinFontSize;
        public int MaxCharactersLine;
    }

    public List<LocalizedFontSize> LocalizedFontSizes = new List<LocalizedFontSize>();


    public List<TextMeshProUGUI> TextMeshProUGUIs = new List<TextMeshProUGUI>();
    public float DefaultMaxFontSize;
    public float DefaultMinFontSize;

    private void OnEnable()
    {
        float minFontSize = DefaultMinFontSize;
        float maxFontSize = DefaultMaxFontSize;

        var locale = LocalizedFontSizes.FirstOrDefault(font => font.LanguageCode == LocalizationSettings.SelectedLocale.Identifier.Code);

        // Only positive values override, so an entry can change one bound and keep the default for
        // the other.
        if (locale.MinFontSize > 0f)
        {
            minFontSize = locale.MinFontSize;
        }

        if (locale.MaxFontSize > 0f)
        {
            maxFontSize = locale.MaxFontSize;
        }

        foreach (var ui in TextMeshProUGUIs)
        {
            ui.fontSizeMin = minFontSize;
            ui.fontSizeMax = maxFontSize;
        }

        if (locale.MaxCharactersLine > 0)
        {
            StartCoroutine(UpdateMaxCharactersLine(locale.MaxCharactersLine));
        }

    }

    IEnumerator UpdateMaxCharactersLine(int maxCharacters)
    {
        // Runs after the frame has rendered, so texts set during this frame are measured.
        yield return new WaitForEndOfFrame();

        foreach (var ui in TextMeshProUGUIs)
        {
            // Example: with a limit of 30, a 41-character text gets a line break after its 20th
            // character. Texts at or under the limit are untouched, and each run inserts at most
            // one break per text.
            if(ui.text.Length > maxCharacters)
            {
                int middleString = ui.text.Length / 2;
                ui.text = ui.text.Substring(0, middleString) + "\n" + ui.text.Substring(middleString);
            }
        }
    }
}
