/*
 * Exports every string table in the active localization settings to CSV files, one per table, in a
 * LocalizationCSV folder under the data path. ExportCSV disables the button and starts the
 * coroutine. The coroutine waits for the tables to load, writes each file with ID, Key and String
 * columns, then re-enables the button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class LocalizationExportTool : MonoBehaviour
{
    public GeneralButtonUI GeneralButtonUI;
    public void ExportCSV()
    {
        GeneralButtonUI.Button.interactable = false;
        StartCoroutine(ExportCSVPrivate());
    }

    private IEnumerator ExportCSVPrivate()
    {
        var settings = LocalizationSettings.Instance;
        var tableCollection = settings.GetStringDatabase().GetAllTables();
        // The load handle is yielded so the coroutine resumes only after Result is available.
        yield return tableCollection;

        string outputPath = Application.dataPath + "/LocalizationCSV/";
        if (!Directory.Exists(outputPath))
        {
            Directory.CreateDirectory(outputPath);
        }

        foreach (var table in tableCollection.Result)
        {
            if (table == null)
                continue;

            string filePath = outputPath + table.TableCollectionName + ".csv";

            List<string> csv = new List<string>() { "ID,Key,String" };

            foreach (var tableEntry in table.SharedData.Entries)
            {
                // ID
                string id = tableEntry.Id.ToString();

                // Key
                string key = tableEntry.Key;

                // String
                var entry = table.GetEntry(key);
                // An entry with no value in this table is written as MISSING.
                string stringValue = entry?.LocalizedValue ?? "MISSING";
                stringValue = EscapeCSVValue(stringValue);

                csv.Add($"{id},{key},{stringValue}");
            }

            File.WriteAllLines(filePath, csv);

            Debug.Log($"Localization table exported: {filePath}");

            // Spreads the work over frames, writing one table per fixed update.
            yield return new WaitForFixedUpdate();
        }

        GeneralButtonUI.Button.interactable = true;
        yield return null;
    }

    private static string EscapeCSVValue(string value)
    {
        // Example: a,"b" becomes "a,""b""" in quotes with doubled quotes. Text without a quote,
        // comma or line break is returned unchanged, and empty text becomes a pair of quotes.
        if (string.IsNullOrEmpty(value))
            return "\"\"";

        if (value.Contains("\"") || value.Contains(",") || value.Contains("\n") || value.Contains("\r"))
        {
            value = value.Replace("\"", "\"\"");
            return $"\"{value}\"";
        }
        return value;
    }
}
