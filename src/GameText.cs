/*
 * Holds a text asset's ID, default text, German text and localized key, and turns them into
 * display strings. The asset's GetText packs its fields into a GameTextStruct and hands it with
 * TextKey to UtilityClass.GetLocalizedStringTextWithVariables. The struct's own GetText picks the
 * German or default text, substitutes variables, then capitalises sentence starts unless
 * CaseInsensitive is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// This scriptable object is a little bit unnecessary. But it makes it a little bit easier to work with translations (well, at least before I implemeted localization...)
/// </summary>
[CreateAssetMenu(fileName = "New Text", menuName = "GameText/GameText")]
public class GameText : ScriptableObject
{

    public string ID;
    [TextArea]
    public string Text;
    public LocalizedString TextKey;
    [TextArea]
    public string GermanText;
    public bool CaseInsensitive;

    public GameText.GameTextStruct GetGameTextStruct()
    {
	    // Only CaseInsensitive and Text are copied, so ID and GermanText are left at their
	    // defaults in the returned struct.
	    return new GameTextStruct()
	    {
		    CaseInsensitive = this.CaseInsensitive,
		    Text = this.Text
		    
	    };
    }

    /// <summary>
    /// Gets the localized text of this asset with the variables replaced.
    /// </summary>
    public string GetText(UtilityClass.Languages language, List<VariableReplacer> variableReplacers = null)
    {
	    return UtilityClass.GetLocalizedStringTextWithVariables(TextKey, GetGameTextStruct(), variableReplacers);
    }

    [Serializable]
    public struct GameTextStruct
    {

        public string ID;
        [TextArea(minLines:9,maxLines: 9)]
        public string Text;
        [TextArea]
        public string GermanText;
        public bool CaseInsensitive;

        public string GetText(UtilityClass.Languages language)
        {
            return GetText(language, null);
        }
        public string GetText(UtilityClass.Languages language, List<VariableReplacer> variableReplacers)
        {
            string copyText;
            if (language == UtilityClass.Languages.GERMAN)
            {
                copyText = this.GermanText;
            }
            else
            {
                copyText = this.Text;
            }

            // Null or empty text is returned as is, before any replacement or capitalisation.
            if (string.IsNullOrEmpty(copyText))
            {
                return copyText;
            }

            if (variableReplacers != null)
            {
                foreach (VariableReplacer variableReplacer in variableReplacers)
                {
                    string replacer = "";
                    // Any variable type other than STRING is written as IntVariable in its decimal
                    // form.
                    if (variableReplacer.VariableType == VariableReplacer.VariableTypes.STRING) {
                        replacer = variableReplacer.Replacer;
                    } 
                    else 
                    {
                        replacer = variableReplacer.IntVariable.ToString();
                    }
                    // Replace swaps every occurrence, and replacers run in list order, so a later
                    // replacer also sees text inserted by an earlier one.
                    copyText = copyText.Replace(variableReplacer.Variable, replacer);
                }
            }
            if (!this.CaseInsensitive)
            {
                bool upperCase = true;
                // Example: "hi. you" gives "Hi. you" at index 0, the '.' re-arms upperCase, the
                // space is skipped, and 'y' gives "Hi. You". Only spaces and "\n" are skipped, not
                // other whitespace.
                for (int i = 0; i < copyText.Length; i++)
                {
                    if (upperCase && copyText.Substring(i, 1) != " " && copyText.Substring(i, 1) != "\n")
                    {
                        upperCase = false;
                        copyText = copyText.Substring(0, i) + copyText.Substring(i, 1).ToUpper() + copyText.Substring(i + 1, copyText.Length - (i + 1));
                    }

                    if (copyText.Substring(i, 1) == ".")
                    {
                        upperCase = true;
                    }
                }
            }
            return copyText;
        }
        
        public void OnValidate(ScriptableObject obj, int characterLimit)
        {
           // Only logs an error naming the asset when either text exceeds the limit; nothing is
           // cut.
           if (Text.Length > characterLimit || GermanText.Length > characterLimit)
           {
               Debug.LogError(obj.name + ": Text is over the character limit");
           }
        }
        
    }
}
