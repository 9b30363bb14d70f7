// Stand-in for UnityEngine.Localization.LocalizedReference and LocalizedString (com.unity.localization): a reference to a table entry that is looked up in the string database of the selected locale, with its local variables and arguments for smart strings.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    /// <summary>Names a table collection and an entry in it; a locale may be forced instead of the selected one.</summary>
    [Serializable]
    public abstract class LocalizedReference
    {
        [SerializeField] private TableReference m_TableReference;
        [SerializeField] private TableEntryReference m_TableEntryReference;
        [SerializeField] private Locale m_LocaleOverride;

        public TableReference TableReference
        {
            get => m_TableReference;
            set => m_TableReference = value;
        }

        public TableEntryReference TableEntryReference
        {
            get => m_TableEntryReference;
            set => m_TableEntryReference = value;
        }

        /// <summary>When set, lookups use this locale instead of LocalizationSettings.SelectedLocale.</summary>
        public Locale LocaleOverride
        {
            get => m_LocaleOverride;
            set => m_LocaleOverride = value;
        }

        /// <summary>True when the table or the entry is not set.</summary>
        public bool IsEmpty => TableReference.IsEmpty || TableEntryReference.ReferenceType == TableEntryReference.Type.Empty;

        public void SetReference(TableReference table, TableEntryReference entry)
        {
            m_TableReference = table;
            m_TableEntryReference = entry;
        }

        public override string ToString() => TableReference + "/" + TableEntryReference;
    }

    /// <summary>
    /// A localized text. GetLocalizedString looks the entry up in the table of the selected locale
    /// (or LocaleOverride); a smart entry is formatted with the local variables (by name) and the
    /// arguments given (by index). A missing table entry gives an empty string.
    /// </summary>
    [Serializable]
    public class LocalizedString : LocalizedReference
    {
        [SerializeField] private Dictionary<string, IVariable> m_LocalVariables = new Dictionary<string, IVariable>();

        public LocalizedString()
        {
        }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            SetReference(tableReference, entryReference);
        }

        public string GetLocalizedString() => GetLocalizedString(null);

        public string GetLocalizedString(IList<object> arguments)
        {
            return LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference, arguments, LocaleOverride, m_LocalVariables);
        }

        #region Local variables

        public IVariable this[string name]
        {
            get => m_LocalVariables[name];
            set => m_LocalVariables[name] = value;
        }

        public void Add(string name, IVariable variable) => m_LocalVariables.Add(name, variable);
        public bool TryGetValue(string name, out IVariable variable) => m_LocalVariables.TryGetValue(name, out variable);

        #endregion
    }
}
