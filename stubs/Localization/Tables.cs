// Stand-in for UnityEngine.Localization.Tables (com.unity.localization): string tables, the key data shared by a table collection, and the references that name a table and an entry. Tables hold only what is put in them.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;

namespace UnityEngine.Localization.Tables
{
    /// <summary>Names a table collection.</summary>
    [Serializable]
    public struct TableReference : IEquatable<TableReference>
    {
        [SerializeField] private string m_TableCollectionName;

        public string TableCollectionName => m_TableCollectionName ?? "";
        public bool IsEmpty => string.IsNullOrEmpty(m_TableCollectionName);

        public static implicit operator TableReference(string tableCollectionName) => new TableReference { m_TableCollectionName = tableCollectionName };
        public static implicit operator string(TableReference tableReference) => tableReference.TableCollectionName;

        public bool Equals(TableReference other) => TableCollectionName == other.TableCollectionName;
        public override bool Equals(object obj) => obj is TableReference other && Equals(other);
        public override int GetHashCode() => TableCollectionName.GetHashCode();
        public override string ToString() => "TableReference(" + TableCollectionName + ")";
    }

    /// <summary>Names an entry of a table collection by its key.</summary>
    [Serializable]
    public struct TableEntryReference : IEquatable<TableEntryReference>
    {
        public enum Type { Empty, Name }

        [SerializeField] private string m_Key;

        public Type ReferenceType => string.IsNullOrEmpty(m_Key) ? Type.Empty : Type.Name;
        public string Key => m_Key;

        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };

        public bool Equals(TableEntryReference other) => ReferenceType == other.ReferenceType && m_Key == other.m_Key;
        public override bool Equals(object obj) => obj is TableEntryReference other && Equals(other);
        public override int GetHashCode() => (m_Key ?? "").GetHashCode();
        public override string ToString() => "TableEntryReference(" + m_Key + ")";
    }

    /// <summary>The keys of a table collection, shared by its table of each locale.</summary>
    public class SharedTableData : ScriptableObject
    {
        public const long EmptyId = 0;

        [Serializable]
        public class SharedTableEntry
        {
            public long Id;
            public string Key;
        }

        [SerializeField] private string m_TableCollectionName;
        [SerializeField] private List<SharedTableEntry> m_Entries = new List<SharedTableEntry>();
        [SerializeField] private long m_NextId = 1;

        public string TableCollectionName
        {
            get => m_TableCollectionName;
            set => m_TableCollectionName = value;
        }

        public List<SharedTableEntry> Entries
        {
            get => m_Entries;
            set => m_Entries = value;
        }

        public SharedTableEntry GetEntry(string key) => key == null ? null : m_Entries.Find(e => e.Key == key);
        public SharedTableEntry GetEntry(long id) => m_Entries.Find(e => e.Id == id);
        public bool Contains(string key) => GetEntry(key) != null;
        public bool Contains(long id) => GetEntry(id) != null;

        /// <summary>The id of a key, EmptyId when the key is unknown.</summary>
        public long GetId(string key) => GetEntry(key)?.Id ?? EmptyId;

        /// <summary>The id of a key; an unknown key is added first when addNewKey is set.</summary>
        public long GetId(string key, bool addNewKey)
        {
            long id = GetId(key);
            if (id == EmptyId && addNewKey)
            {
                SharedTableEntry added = AddKey(key);
                id = added == null ? EmptyId : added.Id;
            }
            return id;
        }

        public string GetKey(long id) => GetEntry(id)?.Key;

        /// <summary>Adds a key with a new id; null when the key is empty or already there.</summary>
        public SharedTableEntry AddKey(string key)
        {
            if (string.IsNullOrEmpty(key) || Contains(key))
            {
                return null;
            }
            while (Contains(m_NextId))
            {
                m_NextId++;
            }
            SharedTableEntry entry = new SharedTableEntry { Id = m_NextId++, Key = key };
            m_Entries.Add(entry);
            return entry;
        }
    }

    /// <summary>The table of one locale in a table collection.</summary>
    public abstract class LocalizationTable : ScriptableObject
    {
        [SerializeField] private LocaleIdentifier m_LocaleId;
        [SerializeField] private SharedTableData m_SharedData;

        public LocaleIdentifier LocaleIdentifier
        {
            get => m_LocaleId;
            set => m_LocaleId = value;
        }

        public SharedTableData SharedData
        {
            get => m_SharedData;
            set => m_SharedData = value;
        }

        public string TableCollectionName => SharedData == null ? null : SharedData.TableCollectionName;

        public override string ToString() => TableCollectionName + "(" + LocaleIdentifier + ")";
    }

    /// <summary>A table whose entries are kept by key id.</summary>
    public abstract class DetailedLocalizationTable<TEntry> : LocalizationTable where TEntry : TableEntry, new()
    {
        private readonly Dictionary<long, TEntry> m_TableEntries = new Dictionary<long, TEntry>();

        public TEntry GetEntry(long keyId) => m_TableEntries.TryGetValue(keyId, out TEntry entry) ? entry : null;

        public TEntry GetEntry(string key) => SharedData == null ? null : GetEntry(SharedData.GetId(key));

        public TEntry GetEntryFromReference(TableEntryReference entryReference)
        {
            switch (entryReference.ReferenceType)
            {
                case TableEntryReference.Type.Name: return GetEntry(entryReference.Key);
                default: return null;
            }
        }

        /// <summary>Sets the value of a key, adding the key to the shared data if it is new.</summary>
        public TEntry AddEntry(string key, string localized)
        {
            if (SharedData == null)
            {
                throw new InvalidOperationException("The table " + name + " has no SharedTableData.");
            }
            long keyId = SharedData.GetId(key, true);
            if (keyId == SharedTableData.EmptyId)
            {
                throw new ArgumentException("An entry needs a key.", nameof(key));
            }
            return AddEntry(keyId, localized);
        }

        /// <summary>Sets the value of a key id, creating its entry if there is none.</summary>
        public TEntry AddEntry(long keyId, string localized)
        {
            TEntry entry = GetEntry(keyId);
            if (entry == null)
            {
                entry = new TEntry();
                entry.Table = this;
                entry.KeyId = keyId;
                m_TableEntries[keyId] = entry;
            }
            entry.Value = localized;
            return entry;
        }
    }

    /// <summary>One entry of a table: a key id and its localized value.</summary>
    public class TableEntry
    {
        public LocalizationTable Table { get; internal set; }
        public long KeyId { get; internal set; }
        public string Key => Table == null || Table.SharedData == null ? null : Table.SharedData.GetKey(KeyId);

        public string LocalizedValue => Value;

        /// <summary>The raw value of the entry.</summary>
        public string Value { get; set; }

        public override string ToString() => Key + "(" + KeyId + "): " + Value;
    }

    public class StringTableEntry : TableEntry
    {
        /// <summary>When set, the value is a smart string: its placeholders are formatted with SmartFormat.</summary>
        public bool IsSmart { get; set; }

        /// <summary>
        /// The value formatted for the table's locale (or formatProvider): a smart string by the string
        /// database's smart formatter, any other string by string.Format when there are arguments.
        /// </summary>
        internal string GetLocalizedString(IFormatProvider formatProvider, IList<object> args, IReadOnlyDictionary<string, SmartFormat.PersistentVariables.IVariable> localVariables)
        {
            if (formatProvider == null)
            {
                formatProvider = LocalizationSettings.AvailableLocales.GetLocale(Table == null ? default : Table.LocaleIdentifier)?.Formatter;
            }
            if (Value == null)
            {
                return null;
            }
            if (IsSmart)
            {
                return LocalizationSettings.StringDatabase.SmartFormatter.FormatWithVariables(formatProvider, Value, args, localVariables);
            }
            if (args != null && args.Count > 0)
            {
                object[] argArray = new object[args.Count];
                args.CopyTo(argArray, 0);
                return string.Format(formatProvider, Value, argArray);
            }
            return Value;
        }
    }

    public class StringTable : DetailedLocalizationTable<StringTableEntry>
    {
    }
}
