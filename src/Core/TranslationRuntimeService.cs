/*
 * Builds this mod's translation table for a language and writes it into the game's Localization
 * string table. Each hook entry point calls ApplyLanguage, which merges the English table with the
 * selected language's overlay, adds canonical aliases from LocalizationIdentityCatalog, and stores
 * every entry under a key stripped of whitespace and leading '$'. RegisterRuntimeLiteral adds one
 * generated string the same way and returns a '$' token for it.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Assets;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Translation;

namespace Brivovel.Core
{
    internal static class TranslationRuntimeService
    {
        /// <summary>
        /// Ensures the missing-m_translations warning is logged once, until Reset clears it.
        /// </summary>
        private static bool _missingTranslationStorageLogged;

        internal static void ApplySelectedLanguage()
        {
            Localization localization = Localization.instance;
            if (localization == null)
                return;

            ApplyLanguage(localization.GetSelectedLanguage(), localization, false);
        }

        internal static void BeforeSetupLanguage(Localization localization, string language)
        {
            ApplyLanguage(language, localization, true);
        }

        internal static void BeforeLoadCsv(Localization localization, string language)
        {
            ApplyLanguage(language, localization, false);
        }

        internal static void Reset()
        {
            _missingTranslationStorageLogged = false;
        }

        private static void ApplyLanguage(string language, Localization localization, bool refreshMaterials)
        {
            Dictionary<string, string> translations = GetTranslations(language);
            AddTranslations(translations, localization);
            // The material fix runs only from the SetupLanguage hook and never on a dedicated
            // server.
            if (refreshMaterials && !Launch.IsDedicatedServer())
                ShaderReplacment.RunMaterialFix();
        }

        private static Dictionary<string, string> GetTranslations(string language)
        {
            // English is always the complete source. A selected language is an
            // overlay, not a replacement for the whole table.
            Dictionary<string, string> english = BrivovelTranslator.getLanguage("English");
            // A copy is built so that merging the overlay never alters the dictionary returned for
            // English.
            Dictionary<string, string> merged = english != null
                ? new Dictionary<string, string>(english, StringComparer.Ordinal)
                : new Dictionary<string, string>(StringComparer.Ordinal);

            // "english" in any casing skips the overlay and uses the English table alone.
            if (!string.Equals(language, "English", StringComparison.OrdinalIgnoreCase))
            {
                Dictionary<string, string> selected = BrivovelTranslator.getLanguage(language);
                if (selected != null)
                {
                    foreach (KeyValuePair<string, string> pair in selected)
                    {
                        // Overlay keys are normalized, so "$item_axe" in the selected file
                        // overrides an English entry stored as "item_axe". A key that is only '$'
                        // or whitespace is dropped.
                        string normalizedKey = NormalizeLocalizationKey(pair.Key);
                        if (!string.IsNullOrEmpty(normalizedKey))
                            merged[normalizedKey] = pair.Value;
                    }
                }
                else
                {
                    // When the language file is missing, the merged table stays English only.
                    ModLog.Info("RalneZo: Did not find translation file for '" + language + "', loading English");
                }
            }

            AddCanonicalIdentityAliases(merged);
            return merged;
        }

        private static string NormalizeLocalizationKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                return string.Empty;

            string normalized = key.Trim();
            // Example: "  $$ item_sword " trims to "$$ item_sword", loses one '$' to become "$
            // item_sword", then loses the next '$' and the following space to become "item_sword".
            while (normalized.Length > 0 && normalized[0] == '$')
                normalized = normalized.Substring(1).TrimStart(Array.Empty<char>());

            return normalized.Trim();
        }

        private static void AddCanonicalIdentityAliases(Dictionary<string, string> translations)
        {
            if (translations == null || translations.Count == 0)
                return;

            for (int i = 0; i < LocalizationIdentityCatalog.Entries.Length; i++)
            {
                LocalizationIdentity identity = LocalizationIdentityCatalog.Entries[i];
                if (identity == null)
                    continue;

                EnsureCanonicalAlias(translations, identity.NameTag);
                EnsureCanonicalAlias(translations, identity.DescriptionTag);
            }
        }

        private static void EnsureCanonicalAlias(
            Dictionary<string, string> translations,
            string canonicalKey)
        {
            canonicalKey = NormalizeLocalizationKey(canonicalKey);
            // An exact key that is already present is left alone, so existing translations are
            // never overwritten by an alias.
            if (string.IsNullOrEmpty(canonicalKey) || translations.ContainsKey(canonicalKey))
                return;

            string value = null;
            // A linear scan takes the first case-insensitive match in dictionary enumeration
            // order; for example, "Item_Sword" supplies a missing "item_sword".
            foreach (KeyValuePair<string, string> pair in translations)
            {
                string normalized = NormalizeLocalizationKey(pair.Key);
                if (string.Equals(normalized, canonicalKey, StringComparison.OrdinalIgnoreCase))
                {
                    value = pair.Value;
                    break;
                }
            }

            if (value != null)
                translations[canonicalKey] = value;
        }

        /// <summary>
        /// Registers runtime-generated item text as a normal string-table entry.
        /// </summary>
        internal static string RegisterRuntimeLiteral(string key, string value)
        {
            Localization localization = Localization.instance;
            // Without a Localization instance, or with a blank key, the raw value is returned
            // instead of a token, so callers still get displayable text.
            if (localization == null || string.IsNullOrWhiteSpace(key))
                return value ?? string.Empty;

            string normalizedKey = NormalizeLocalizationKey(key);
            if (string.IsNullOrEmpty(normalizedKey))
                return value ?? string.Empty;

            AddWordCompat(localization, normalizedKey, value ?? string.Empty);
            // The returned '$' token resolves to the value just stored in m_translations.
            return "$" + normalizedKey;
        }

        private static void AddWordCompat(Localization localization, string key, string value)
        {
            if (localization == null || string.IsNullOrEmpty(key))
                return;

            Dictionary<string, string> translations = localization.m_translations;
            if (translations == null)
            {
                if (!_missingTranslationStorageLogged)
                {
                    _missingTranslationStorageLogged = true;
                    ModLog.Warning("RalneZo: Localization.m_translations is unavailable; custom translations cannot be registered.");
                }

                return;
            }

            string normalizedKey = NormalizeLocalizationKey(key);
            if (string.IsNullOrEmpty(normalizedKey))
                return;

            // Assignment overwrites, so when two source keys normalize to the same key, the one
            // enumerated last wins.
            translations[normalizedKey] = value ?? string.Empty;
        }

        private static void AddTranslations(Dictionary<string, string> translations, Localization localization)
        {
            if (translations == null)
            {
                ModLog.Warning("RalneZo: No translation file found!");
                return;
            }

            // A null localization argument falls back to Localization.instance.
            Localization owner = localization ?? Localization.instance;
            if (owner == null)
                return;

            foreach (KeyValuePair<string, string> pair in translations)
                AddWordCompat(owner, pair.Key, pair.Value);
        }
    }
}
