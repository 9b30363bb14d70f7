/*
 * Builds the same localized dropdown as its base, plus one extra entry at the end when the
 * supported language codes include "custom".
 */
using Febucci.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class DropDownLocalizedOptionsLanguage : DropDownLocalizedOptions
{
    public LocalizedString CustomLanguage;
    protected override void OnEnable()
    {

        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
        foreach (LocalizedString localizedString in Options)
        {
            options.Add(new TMP_Dropdown.OptionData() { text = localizedString.GetLocalizedString() });
        }
        
        if (GlobalVariableTable.GetInstance().SupportedLanguageCodes.Contains("custom"))
        {
            // The custom entry is tied to the last available locale, and its label is localized in
            // that locale.
            Locale customLocal = LocalizationSettings.AvailableLocales.Locales[LocalizationSettings.AvailableLocales.Locales.Count - 1];
            CustomLanguage.LocaleOverride = customLocal;
            options.Add(new TMP_Dropdown.OptionData(CustomLanguage.GetLocalizedString()));
        }
        
        TMP_Dropdown.options = options;
    }
}
