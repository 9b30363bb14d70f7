/*
 * Runs the first scene's startup: it installs a table postprocessor, prepares the custom
 * translation folders, picks the display locale, then loads the main menu scene while feeding its
 * progress to the loading screen. Start launches the SetLanguage coroutine, which ends by
 * scheduling StartLoading. Update then polls the resulting scene load each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.Localization.Tables;
using System.Linq;
using System.IO;
using TMPro;

public class LightweightFirstscene : MonoBehaviour
{
    List<TMP_FontAsset> LatinFontAssets = new List<TMP_FontAsset>();

    public LoadingScreen LoadingScreen;
    public List<string> SupportedLanguageCodes = new List<string>();


    AsyncOperation LoadingOperation;

    void Start()
    {
        CustomTablePatcher ctp = new CustomTablePatcher();
        // This is set before SetLanguage requests any string table, so tables loaded afterwards
        // pass through the patcher.
        LocalizationSettings.StringDatabase.TablePostprocessor = ctp;
        StartCoroutine(SetLanguage());

    }

    public IEnumerator SetLanguage()
    {
        LocalizationSettings localizationSettings = LocalizationSettings.Instance;

        // Custom Translation Check
        string path = Application.dataPath + "/CustomTranslation/";
        if (Directory.Exists(path))
        {
            // One .csv file in the folder is enough to offer the "custom" code. It is added both
            // to the global table and to this component's list, which the locale loop below
            // checks.
            if (Directory.EnumerateFiles(path, "*.csv").Any())
            {
                GlobalVariableTable.GetInstance().SupportedLanguageCodes.Add("custom");
                SupportedLanguageCodes.Add("custom");
            }
        }
        else
        {
            Directory.CreateDirectory(path);
        }

        // Export Localizations as Template
        path = Application.dataPath + "/CustomTranslationTemplate/";
        // Templates are exported only when this folder is absent, so deleting it makes the next
        // start export every table again.
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
            var tableCollection = localizationSettings.GetStringDatabase().GetAllTables();
            yield return tableCollection;
            foreach (var e in tableCollection.Result)
            {
                if (e == null)
                {
                    continue;
                }

                string filePath = path + e.TableCollectionName + ".csv";

                List<string> csvData = new List<string>() { "ID,Key,String" };

                foreach (var entry in e.SharedData.Entries)
                {
                    string id = entry.Id.ToString();
                    string key = entry.Key;
                    // Only the string column is escaped, and an entry missing from the table is
                    // written as MISSING.
                    string s = EscapeCSVValue(e.GetEntry(key)?.LocalizedValue ?? "MISSING");

                    csvData.Add(id + "," + key + "," + s);
                }


                File.WriteAllLines(filePath, csvData);
                Debug.Log("Localization table exported: " + filePath);

                // Waits one fixed update after each table so the export is spread over several
                // frames.
                yield return new WaitForFixedUpdate();

            }
        }

        LocaleIdentifier systemLocaleIdentifier = Application.systemLanguage;
        // A saved LANGUAGE preference overrides the system language. A locale is selected only if
        // its code equals this value and also appears in SupportedLanguageCodes; with no match,
        // the selected locale stays as it was.
        string countryCode = PlayerPrefs.GetString("LANGUAGE", systemLocaleIdentifier.Code);
        foreach (var availableLocale in LocalizationSettings.AvailableLocales.Locales)
        {
            if (countryCode == availableLocale.Identifier.Code && SupportedLanguageCodes.FirstOrDefault(cc => cc == availableLocale.Identifier.Code) != null)
            {
                LocalizationSettings.SelectedLocale = availableLocale;
                break;
            }

            yield return new WaitForFixedUpdate();
        }

        UtilityClass.UpdateFonts(LocalizationSettings.SelectedLocale.Identifier.Code);
        // StartLoading is invoked by its name, so renaming that method breaks this call.
        Invoke("StartLoading", 0.5f);
    }


    /// <summary>
    /// Quotes any value that contains a quote, comma or line break and doubles the inner quotes,
    /// e.g. say "hi", now becomes "say ""hi"", now". Null or empty input gives a bare pair of
    /// quotes.
    /// </summary>
    private static string EscapeCSVValue(string value)
    {
        if (string.IsNullOrEmpty(value))
            return "\"\"";
        bool addQuotes = value.Contains("\"") || value.Contains(",") || value.Contains("\n") || value.Contains("\r");
        if (addQuotes)
        {
            value = value.Replace("\"", "\"\"");
            return $"\"{value}\"";
        }
        else
        {
            return value;
        }
    }

    public void StartLoading()
    {
        LoadingOperation = SceneManager.LoadSceneAsync("MainMenuScene");
    }

    private void Update()
    {
        if (LoadingOperation != null)
        {
            // Converts the 0 to 1 load progress to a whole percentage, e.g. 0.456 becomes 46.
            LoadingScreen.UpdateProgress(Mathf.RoundToInt(LoadingOperation.progress * 100), "");
        }
    }
}
