/*
 * Fills a TMP dropdown with the localized text of a list of strings, in list order.
 */
using Febucci.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class DropDownLocalizedOptions : MonoBehaviour
{
    public TMP_Dropdown TMP_Dropdown;
    public List<LocalizedString> Options;

    /// <summary>
    /// Each enable replaces the whole option list, so the labels follow the current locale.
    /// </summary>
    protected virtual void OnEnable()
    {
        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
        foreach(LocalizedString localizedString in Options)
        {
            options.Add(new TMP_Dropdown.OptionData() { text = localizedString.GetLocalizedString() });
        }
        TMP_Dropdown.options = options;
    }

    /// <summary>
    /// Relabels existing options in place without rebuilding them. Options past the end of Options
    /// keep their text, and for the selected option the caption and item text are updated as well.
    /// </summary>
    public void UpdateText()
    {
        int index = 0;
        foreach (TMP_Dropdown.OptionData optionData in TMP_Dropdown.options)
        {
            if(index < Options.Count)
            {
                optionData.text = Options[index].GetLocalizedString();
                if (TMP_Dropdown.value == index)
                {
                    TMP_Dropdown.captionText.text = optionData.text;
                    TMP_Dropdown.itemText.text = optionData.text;
                }
            }
            index++;
        }
    }
}
