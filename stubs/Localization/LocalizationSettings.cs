// Stand-in for UnityEngine.Localization.Settings (Unity Localization package): locales from Resources/Localization/<code>.json, the selected locale, and the string database that looks entries up and formats them with SmartFormat.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using SmartFormat;
using SmartFormat.Core.Settings;
using UnityEngine.Localization.SmartFormat;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace UnityEngine.Localization.Settings
{
    public static class LocalizationSettings
    {
        private static LocalesProvider availableLocales;
        private static Locale selectedLocale;

        internal static string TablesFolder => Path.Combine(AppContext.BaseDirectory, "Resources", "Localization");

        // Loading is synchronous, so the operation is done as soon as it is yielded.
        public static IEnumerator InitializationOperation
        {
            // The package returns an AsyncOperationHandle here; this stub loads the locale list
            // and gives an empty IEnumerator.
            get
            {
                _ = AvailableLocales;
                return Enumerable.Empty<object>().GetEnumerator();
            }
        }

        public static LocalesProvider AvailableLocales => availableLocales ??= new LocalesProvider(TablesFolder);

        public static Locale SelectedLocale
        {
            // With no locale set, this takes the first available one, which is en when present,
            // where the package asks its startup locale selectors.
            get { return selectedLocale ??= AvailableLocales.Locales.FirstOrDefault(); }
            // Setting raises no change event, unlike the package's SelectedLocaleChanged.
            set { selectedLocale = value; }
        }

        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
    }

    public class LocalesProvider
    {
        public List<Locale> Locales { get; }

        public LocalesProvider(string folder)
        {
            Locales = Directory.GetFiles(folder, "*.json")
                .Select(Path.GetFileNameWithoutExtension)
                .OrderBy(code => code == "en" ? 0 : 1)
                .ThenBy(code => code, StringComparer.Ordinal)
                .Select(code => new Locale(code))
                .ToList();
        }
    }

    public class LocalizedStringDatabase
    {
        private readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();
        private readonly SmartFormatter formatter;

        public LocalizedStringDatabase()
        {
            // A missing variable leaves its {token} in the text instead of throwing.
            var settings = new SmartSettings();
            settings.Formatter.ErrorAction = FormatErrorAction.MaintainTokens;
            settings.Parser.ErrorAction = ParseErrorAction.MaintainTokens;
            formatter = Smart.CreateDefaultSmartFormat(settings);
            formatter.InsertExtension(0, new LocalVariablesSource());
        }

        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, Locale locale)
        {
            return GetLocalizedString(tableReference, tableEntryReference, locale, null, null);
        }

        // All tables of a locale share its one file; a missing entry shows its key.
        internal string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, Locale locale, IList<object> arguments, IDictionary<string, IVariable> variables)
        {
            string key = tableEntryReference.Key;
            if (key == null || !GetTable(locale ?? LocalizationSettings.SelectedLocale).TryGetValue(key, out string text))
            {
                return key;
            }
            var args = new List<object>();
            if (arguments != null)
            {
                args.AddRange(arguments);
            }
            if (variables != null)
            {
                args.Add(new LocalVariables { Variables = variables });
            }
            // Formats with the invariant culture, where the package uses the selected locale's
            // culture.
            return formatter.Format(CultureInfo.InvariantCulture, text, args);
        }

        private Dictionary<string, string> GetTable(Locale locale)
        {
            string code = locale.Identifier.Code;
            if (!tables.TryGetValue(code, out Dictionary<string, string> table))
            {
                string path = Path.Combine(LocalizationSettings.TablesFolder, code + ".json");
                table = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                    : new Dictionary<string, string>();
                tables[code] = table;
            }
            return table;
        }
    }
}
