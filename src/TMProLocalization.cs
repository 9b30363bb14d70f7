/*
 * Sets the text's minimum font size to the Japanese value when the selected locale code is "ja",
 * otherwise to the default.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;
using TMPro;

public class TMProLocalization : MonoBehaviour
{
    public float JapaneseFontSizeMin;
    public float DefaultFontSizeMin;

    public TextMeshProUGUI TextMeshProUGUI;

    /// <summary>
    /// Checked only on enable; a later locale change waits for the next enable.
    /// </summary>
    void OnEnable()
    {
        if (LocalizationSettings.SelectedLocale.Identifier.Code == "ja")
        {
            TextMeshProUGUI.fontSizeMin = JapaneseFontSizeMin;
        }
        else
        {
            TextMeshProUGUI.fontSizeMin = DefaultFontSizeMin;
        }
    }
}
