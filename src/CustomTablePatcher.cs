/*
 * Localization table postprocessor that acts only on string tables whose locale code is "custom".
 * It reads a CSV named after the table collection from a CustomTranslation folder under
 * Application.dataPath and, for each data row, treats the second column as the key and the third
 * as the value, updating an existing entry or adding a new one. Each written entry is then marked
 * smart only if the Smart Format parser finds anything in its value other than literal text.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class CustomTablePatcher : ITablePostprocessor
{
    public void PostprocessTable(LocalizationTable table)
    {
        if (table is StringTable stringTable)
        {
            if (table.LocaleIdentifier.Code != "custom")
            {
                return;
            }

            var provider = LocalizationSettings.Instance;

            string path = Application.dataPath + "/" + "CustomTranslation" + "/" + table.SharedData.TableCollectionName + ".csv";

            if (File.Exists(path))
            {
                var data = UtilityClass.ReadCSV(path);

                if (table != null)
                {
                    // Starts at 1 to skip the header row; rows with fewer than three columns are
                    // ignored.
                    for (int i = 1; i < data.Count; i++)
                    {
                        var arr = data[i];
                        if (arr.Length >= 3)
                        {
                            var sharedKey = arr[1].Trim();
                            var entry = stringTable.GetEntry(sharedKey);
                            if (entry == null)
                            {
                                try
                                {
                                    entry = stringTable.AddEntry(sharedKey, arr[2].Trim());
                                }
                                catch (System.Exception ex)
                                {
                                    // A failed add is logged and the row skipped, so the
                                    // smart-format check below never receives a null entry.
                                    Debug.Log(ex);
                                    continue;
                                }
                            }
                            else
                            {
                                entry.Value = arr[2].Trim();
                            }

                            var parsed = LocalizationSettings.StringDatabase.SmartFormatter.Parser.ParseFormat(entry.Value, LocalizationSettings.StringDatabase.SmartFormatter.GetNotEmptyFormatterExtensionNames());
                            entry.IsSmart = !parsed.Items.All(i => i is UnityEngine.Localization.SmartFormat.Core.Parsing.LiteralText);
                        }
                    }
                }
            }
        }
    }
}
