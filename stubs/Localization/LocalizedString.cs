// Stand-in for UnityEngine.Localization.LocalizedString, TableReference and TableEntryReference (Unity Localization package): a table/entry pair with local variables and arguments, formatted by SmartFormat.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace UnityEngine.Localization
{
    /// <summary>
    /// Holds names only; the package's TableReference can also point to a table collection by GUID.
    /// </summary>
    public struct TableReference
    {
        public string TableCollectionName { get; private set; }

        public static implicit operator TableReference(string name)
        {
            return new TableReference { TableCollectionName = name };
        }

        public override string ToString()
        {
            return TableCollectionName;
        }
    }

    /// <summary>
    /// Holds keys only; the package's TableEntryReference can also hold a numeric key id.
    /// </summary>
    public struct TableEntryReference
    {
        public string Key { get; private set; }

        public static implicit operator TableEntryReference(string key)
        {
            return new TableEntryReference { Key = key };
        }

        public override string ToString()
        {
            return Key;
        }
    }

    [Serializable]
    public class LocalizedString : IEnumerable<KeyValuePair<string, IVariable>>
    {
        [SerializeField] private string table;
        [SerializeField] private string entry;

        // Not in the asset JSON; created on first use (clones may skip field initializers).
        [NonSerialized] private Dictionary<string, IVariable> variables;

        public LocalizedString()
        {
        }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            table = tableReference.TableCollectionName;
            entry = entryReference.Key;
        }

        public TableReference TableReference
        {
            get { return table; }
            set { table = value.TableCollectionName; }
        }

        public TableEntryReference TableEntryReference
        {
            get { return entry; }
            set { entry = value.Key; }
        }

        public bool IsEmpty => string.IsNullOrEmpty(entry);

        [field: NonSerialized]
        public IList<object> Arguments { get; set; }

        public IVariable this[string name]
        {
            get { return Variables[name]; }
            set { Variables[name] = value; }
        }

        private Dictionary<string, IVariable> Variables => variables ??= new Dictionary<string, IVariable>();

        public void Add(string name, IVariable variable)
        {
            Variables.Add(name, variable);
        }

        /// <summary>
        /// Formats on each call; unlike the package's LocalizedString, this one has no
        /// StringChanged event or RefreshString.
        /// </summary>
        public string GetLocalizedString()
        {
            return LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference, LocalizationSettings.SelectedLocale, Arguments, variables);
        }

        public IEnumerator<KeyValuePair<string, IVariable>> GetEnumerator()
        {
            return Variables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
