// Stand-in for UnityEngine.Localization.Settings (com.unity.localization): the localization settings with their locales (the project's fixed list, no strings in them), the selected locale and the string database.
//
// Stand-in specifics:
// - AvailableLocales starts with the locales that the game names: en, de, ja, zh and, last, the
//   player-translation locale "custom". "en" is selected at start.
// - Tables hold only what is put in them: LocalizedStringDatabase.RegisterTable(table) adds a table
//   that a caller built, and a table that is asked for but was never registered starts empty (its
//   collection and shared keys are created with it), as the project's table of that name would be
//   before anything is imported into it. TablePostprocessor is called once for each table, when it
//   first loads (its first lookup).
// - A missing entry (or an empty reference) gives "".
// - LocalizationSettings.Instance can be set (null starts afresh), as in Unity.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.SmartFormat;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    /// <summary>Called for each table when it loads, before anything reads it.</summary>
    public interface ITablePostprocessor
    {
        void PostprocessTable(LocalizationTable table);
    }

    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
        Locale GetLocale(LocaleIdentifier id);
    }

    public class LocalesProvider : ILocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();

        public Locale GetLocale(LocaleIdentifier id)
        {
            foreach (Locale locale in Locales)
            {
                if (locale != null && locale.Identifier.Code == id.Code)
                {
                    return locale;
                }
            }
            return null;
        }

        public void AddLocale(Locale locale)
        {
            if (locale != null && GetLocale(locale.Identifier) == null)
            {
                Locales.Add(locale);
            }
        }
    }

    public class LocalizationSettings : ScriptableObject
    {
        /// <summary>The codes of the locales the settings start with; "custom" is kept last.</summary>
        private static readonly string[] s_ProjectLocaleCodes = { "en", "de", "ja", "zh", "custom" };

        private static LocalizationSettings s_Instance;

        private LocalesProvider m_AvailableLocales;
        private LocalizedStringDatabase m_StringDatabase;
        private Locale m_SelectedLocale;

        public static LocalizationSettings Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = CreateInstance<LocalizationSettings>();
                    s_Instance.name = "Localization Settings";
                }
                return s_Instance;
            }
            set => s_Instance = value;
        }

        public static ILocalesProvider AvailableLocales
        {
            get => Instance.GetAvailableLocales();
        }

        public static LocalizedStringDatabase StringDatabase
        {
            get => Instance.GetStringDatabase();
            set => Instance.m_StringDatabase = value;
        }

        public static Locale SelectedLocale
        {
            get => Instance.GetSelectedLocale();
            set => Instance.SetSelectedLocale(value);
        }

        public ILocalesProvider GetAvailableLocales()
        {
            if (m_AvailableLocales == null)
            {
                m_AvailableLocales = new LocalesProvider();
                foreach (string code in s_ProjectLocaleCodes)
                {
                    m_AvailableLocales.AddLocale(Locale.CreateLocale(code));
                }
            }
            return m_AvailableLocales;
        }

        public LocalizedStringDatabase GetStringDatabase()
        {
            if (m_StringDatabase == null)
            {
                m_StringDatabase = new LocalizedStringDatabase();
            }
            return m_StringDatabase;
        }

        public Locale GetSelectedLocale()
        {
            if (m_SelectedLocale == null)
            {
                List<Locale> locales = GetAvailableLocales().Locales;
                m_SelectedLocale = locales.Count > 0 ? locales[0] : null;
            }
            return m_SelectedLocale;
        }

        public void SetSelectedLocale(Locale locale)
        {
            m_SelectedLocale = locale;
        }
    }

    /// <summary>
    /// The tables of one kind, by table collection and locale. Each collection shares one
    /// SharedTableData between the tables of its locales.
    /// </summary>
    public abstract class LocalizedDatabase<TTable, TEntry>
        where TTable : DetailedLocalizationTable<TEntry>
        where TEntry : TableEntry, new()
    {
        private sealed class Collection
        {
            public SharedTableData SharedData;
            public readonly Dictionary<string, TTable> Tables = new Dictionary<string, TTable>();
        }

        private readonly Dictionary<string, Collection> m_Collections = new Dictionary<string, Collection>();
        private readonly List<string> m_CollectionOrder = new List<string>();
        private readonly HashSet<TTable> m_LoadedTables = new HashSet<TTable>();

        /// <summary>Called for each table when it first loads.</summary>
        public ITablePostprocessor TablePostprocessor { get; set; }

        /// <summary>
        /// Stand-in entry point: adds a table that a caller built (its SharedData names the
        /// collection, LocaleIdentifier the locale). A table without SharedData gets the collection's.
        /// </summary>
        public void RegisterTable(TTable table, string tableCollectionName = null)
        {
            string collectionName = tableCollectionName ?? table.TableCollectionName;
            if (string.IsNullOrEmpty(collectionName))
            {
                throw new ArgumentException("The table needs a table collection name.");
            }
            Collection collection = GetCollection(collectionName, table.SharedData);
            if (table.SharedData == null)
            {
                table.SharedData = collection.SharedData;
            }
            collection.Tables[table.LocaleIdentifier.Code] = table;
        }

        /// <summary>
        /// The table of a collection for a locale (the selected one when null), loading it on first
        /// use; null for an empty reference or no locale.
        /// </summary>
        public TTable GetTable(TableReference tableReference, Locale locale = null)
        {
            if (locale == null)
            {
                locale = LocalizationSettings.SelectedLocale;
            }
            if (tableReference.IsEmpty || locale == null)
            {
                return null;
            }
            Collection collection = GetCollection(tableReference.TableCollectionName, null);
            if (!collection.Tables.TryGetValue(locale.Identifier.Code, out TTable table) || table == null)
            {
                table = ScriptableObject.CreateInstance<TTable>();
                table.name = tableReference.TableCollectionName + "_" + locale.Identifier.Code;
                table.SharedData = collection.SharedData;
                table.LocaleIdentifier = locale.Identifier;
                collection.Tables[locale.Identifier.Code] = table;
            }
            if (m_LoadedTables.Add(table) && TablePostprocessor != null)
            {
                try
                {
                    TablePostprocessor.PostprocessTable(table);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return table;
        }

        /// <summary>The table of every known collection for a locale (the selected one when null).</summary>
        public AsyncOperationHandle<IList<TTable>> GetAllTables(Locale locale = null)
        {
            List<TTable> tables = new List<TTable>();
            foreach (string collectionName in m_CollectionOrder.ToArray())
            {
                tables.Add(GetTable(collectionName, locale));
            }
            return AsyncOp<IList<TTable>>.FromResult(tables).Handle;
        }

        public TEntry GetTableEntry(TableReference tableReference, TableEntryReference tableEntryReference, Locale locale = null)
        {
            TTable table = GetTable(tableReference, locale);
            return table == null ? null : table.GetEntryFromReference(tableEntryReference);
        }

        private Collection GetCollection(string collectionName, SharedTableData sharedData)
        {
            if (!m_Collections.TryGetValue(collectionName, out Collection collection))
            {
                collection = new Collection();
                m_Collections.Add(collectionName, collection);
                m_CollectionOrder.Add(collectionName);
            }
            if (collection.SharedData == null)
            {
                if (sharedData == null)
                {
                    sharedData = ScriptableObject.CreateInstance<SharedTableData>();
                    sharedData.name = collectionName + " Shared Data";
                    sharedData.TableCollectionName = collectionName;
                }
                collection.SharedData = sharedData;
            }
            return collection;
        }
    }

    public class LocalizedStringDatabase : LocalizedDatabase<StringTable, StringTableEntry>
    {
        private SmartFormatter m_SmartFormatter;

        public SmartFormatter SmartFormatter
        {
            get => m_SmartFormatter ?? (m_SmartFormatter = new SmartFormatter());
            set => m_SmartFormatter = value;
        }

        internal string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, IList<object> arguments, Locale locale, IReadOnlyDictionary<string, IVariable> localVariables)
        {
            if (locale == null)
            {
                locale = LocalizationSettings.SelectedLocale;
            }
            StringTableEntry entry = GetTableEntry(tableReference, tableEntryReference, locale);
            if (entry == null)
            {
                return "";
            }
            return entry.GetLocalizedString(locale == null ? null : locale.Formatter, arguments, localVariables) ?? "";
        }
    }
}
