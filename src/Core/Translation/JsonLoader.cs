using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Core.Translation
{
    /// <summary>
    /// Reads the translation tables shipped inside the plug-in. Each table is an embedded JSON
    /// object of key to text, named "Translations.&lt;Language&gt;.json"; keys may carry a leading
    /// '$'. English is the complete table and the others are overlays on it.
    /// </summary>
    public class JsonLoader
    {
        internal const string ResourcePrefix = "Translations.";
        internal const string ResourceSuffix = ".json";

        /// <summary>
        /// Replaces every loaded table. A table that cannot be read is skipped with a warning.
        /// </summary>
        public void LoadJson()
        {
            BrivovelTranslator.Clear();
            Assembly assembly = typeof(JsonLoader).Assembly;
            foreach (string resourceName in assembly.GetManifestResourceNames())
            {
                if (!resourceName.StartsWith(ResourcePrefix, StringComparison.Ordinal)
                    || !resourceName.EndsWith(ResourceSuffix, StringComparison.OrdinalIgnoreCase))
                    continue;

                string language = resourceName.Substring(ResourcePrefix.Length, resourceName.Length - ResourcePrefix.Length - ResourceSuffix.Length);
                try
                {
                    using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                    {
                        Dictionary<string, string> table = JsonSerializer.Deserialize<Dictionary<string, string>>(stream);
                        BrivovelTranslator.SetLanguage(language, table);
                    }
                }
                catch (Exception ex) when (ex is JsonException || ex is IOException)
                {
                    ModLog.Warning("RalneZo: translation table '" + resourceName + "' could not be read: " + ex.Message);
                }
            }
            ModLog.Info("RalneZo: loaded translations for " + BrivovelTranslator.LanguageCount + " language(s).");
        }
    }

    /// <summary>
    /// The loaded translation tables by language name, compared without case.
    /// </summary>
    internal static class BrivovelTranslator
    {
        private static readonly Dictionary<string, Dictionary<string, string>> Languages =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        internal static int LanguageCount
        {
            get { return Languages.Count; }
        }

        /// <summary>
        /// The table for the language, or null when none was shipped. Callers copy it before
        /// changing anything.
        /// </summary>
        internal static Dictionary<string, string> getLanguage(string language)
        {
            Dictionary<string, string> table;
            return !string.IsNullOrEmpty(language) && Languages.TryGetValue(language, out table) ? table : null;
        }

        internal static void SetLanguage(string language, Dictionary<string, string> table)
        {
            if (string.IsNullOrEmpty(language) || table == null) return;
            Languages[language] = new Dictionary<string, string>(table, StringComparer.Ordinal);
        }

        internal static void Clear()
        {
            Languages.Clear();
        }
    }
}
