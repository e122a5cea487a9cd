/*
 * Holds a fixed table of seven curse definitions and builds lookup dictionaries from it during
 * type initialization. Entries can be found by id, artifact prefab, passive or active status name,
 * and by the StableHash of either status name. Empty keys are skipped when indexing and rejected
 * on lookup, so an empty field never matches. Static initializers run in textual order, so
 * Definitions must stay above the index fields that read it. A later entry with a duplicate key
 * overwrites an earlier one.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Compatibility;

namespace Brivovel.Features.Forsaken
{
    /// <summary>
    /// Immutable record: the id is required, DisplayName falls back to the id, and every other null
    /// becomes empty.
    /// </summary>
    internal sealed class HiddenCursePowerDefinition
    {
        internal readonly string Id;
        internal readonly string DisplayName;
        internal readonly string BiomeTheme;
        internal readonly string ArtifactPrefabId;
        internal readonly string PassiveStatusName;
        internal readonly string ActiveStatusName;
        internal readonly string IconPrefabId;

        internal HiddenCursePowerDefinition(string id, string displayName, string biomeTheme,
            string artifactPrefabId, string passiveStatusName, string activeStatusName, string iconPrefabId)
        {
            // Because definitions are built in a static initializer, this throw would surface as a
            // TypeInitializationException on first use of the registry.
            if (string.IsNullOrEmpty(id)) throw new ArgumentException("Hidden curse power id is required.", nameof(id));
            Id = id;
            DisplayName = displayName ?? id;
            BiomeTheme = biomeTheme ?? string.Empty;
            ArtifactPrefabId = artifactPrefabId ?? string.Empty;
            PassiveStatusName = passiveStatusName ?? string.Empty;
            ActiveStatusName = activeStatusName ?? string.Empty;
            IconPrefabId = iconPrefabId ?? string.Empty;
        }
    }

    internal static class HiddenCursePowerRegistry
    {
        /// <summary>
        /// These ids must match the keys in HiddenCursePowerConfig's switch table, or the curse is
        /// never enabled.
        /// </summary>
        internal const string Greydwarf = "CurseOfGreydwarf";
        internal const string Draugr = "CurseOfDraugr";
        internal const string Fenring = "CurseOfFenring";
        internal const string Fuling = "CurseOfFuling";
        internal const string Dvergr = "CurseOfDvergr";
        internal const string Charred = "CurseOfCharred";
        internal const string Jotun = "CurseOfJotun";

        internal const string GreydwarfArtifact = "GreydwarfCharm_bal";
        internal const string DraugrArtifact = "VikingTalisman_bal";
        internal const string FenringArtifact = "FenringInsygnia_bal";
        internal const string FulingArtifact = "FulingEffigy_bal";
        internal const string DvergrArtifact = "DvergrRunePendant_bal";
        internal const string CharredArtifact = "SurtrAmulet_bal";
        internal const string JotunArtifact = "JotunInsygnia_bal";

        /// <summary>
        /// Table order is the order All yields, for example when CleanseWithLuckyCharm walks every
        /// curse.
        /// </summary>
        private static readonly HiddenCursePowerDefinition[] Definitions = new[]
        {
            new HiddenCursePowerDefinition(Greydwarf, "Curse of Greydwarf", "Black Forest",
                GreydwarfArtifact, "SE_CurseGreydwarf_bal", "GP_CurseGreydwarf_bal", "TrophyGreydwarfShaman"),
            new HiddenCursePowerDefinition(Draugr, "Curse of Draugr", "Swamp",
                DraugrArtifact, "SE_CurseDraugr_bal", "GP_CurseDraugr_bal", "TrophyDraugrElite"),
            new HiddenCursePowerDefinition(Fenring, "Curse of Fenring", "Mountains",
                FenringArtifact, "SE_CurseFenring_bal", "GP_CurseFenring_bal", "TrophyCultist"),
            new HiddenCursePowerDefinition(Fuling, "Curse of Fuling", "Plains",
                FulingArtifact, "SE_CurseFuling_bal", "GP_CurseFuling_bal", "TrophyGoblinShaman"),
            new HiddenCursePowerDefinition(Dvergr, "Curse of Dvergr", "Mistlands",
                DvergrArtifact, "SE_CurseDvergr_bal", "GP_CurseDvergr_bal", "TrophyDvergr"),
            new HiddenCursePowerDefinition(Charred, "Curse of Charred", "Ashlands",
                CharredArtifact, "SE_CurseCharred_bal", "GP_CurseCharred_bal", "TrophyTrollAshlands_bal"),
            new HiddenCursePowerDefinition(Jotun, "Curse of Jotun", "Deep North",
                JotunArtifact, "SE_CurseJotun_bal", "GP_CurseJotun_bal", "TrophyJotunWarrior")
        };

        internal static IEnumerable<HiddenCursePowerDefinition> All
        {
            // Returns the array itself, typed only as an enumerable.
            get { return Definitions; }
        }

        /// <summary>
        /// Must stay below Definitions; if moved above it, BuildIndex would see a null array during
        /// initialization.
        /// </summary>
        private static readonly Dictionary<string, HiddenCursePowerDefinition> ById = BuildIndex(x => x.Id);
        private static readonly Dictionary<string, HiddenCursePowerDefinition> ByArtifact = BuildIndex(x => x.ArtifactPrefabId);
        private static readonly Dictionary<string, HiddenCursePowerDefinition> ByPassiveStatus = BuildIndex(x => x.PassiveStatusName);
        private static readonly Dictionary<string, HiddenCursePowerDefinition> ByActiveStatus = BuildIndex(x => x.ActiveStatusName);
        /// <summary>
        /// Hash indexes let status-effect checks that only have a hash find the curse without
        /// rehashing every name.
        /// </summary>
        private static readonly Dictionary<int, HiddenCursePowerDefinition> ByActiveHash = BuildHashIndex();
        private static readonly Dictionary<int, HiddenCursePowerDefinition> ByPassiveHash = BuildPassiveHashIndex();

        internal static bool TryGet(string id, out HiddenCursePowerDefinition definition)
        {
            return TryGetFrom(ById, id, out definition);
        }

        internal static bool TryGetByArtifact(string prefabId, out HiddenCursePowerDefinition definition)
        {
            return TryGetFrom(ByArtifact, prefabId, out definition);
        }

        internal static bool TryGetByPassiveStatus(string statusName, out HiddenCursePowerDefinition definition)
        {
            return TryGetFrom(ByPassiveStatus, statusName, out definition);
        }

        internal static bool TryGetByActiveStatus(string statusName, out HiddenCursePowerDefinition definition)
        {
            return TryGetFrom(ByActiveStatus, statusName, out definition);
        }

        internal static bool TryGetByActiveHash(int hash, out HiddenCursePowerDefinition definition)
        {
            // Hash lookups have no empty-key guard; an unknown hash simply misses.
            return ByActiveHash.TryGetValue(hash, out definition);
        }

        internal static bool TryGetByPassiveHash(int hash, out HiddenCursePowerDefinition definition)
        {
            return ByPassiveHash.TryGetValue(hash, out definition);
        }

        /// <summary>
        /// A null or empty key returns false with a null definition, which also keeps a null key
        /// away from Dictionary.TryGetValue.
        /// </summary>
        private static bool TryGetFrom(Dictionary<string, HiddenCursePowerDefinition> map, string key,
            out HiddenCursePowerDefinition definition)
        {
            if (string.IsNullOrEmpty(key))
            {
                definition = null;
                return false;
            }
            return map.TryGetValue(key, out definition);
        }

        /// <summary>
        /// Mirrors BuildHashIndex for passive names; if two names hash the same, the later
        /// definition wins.
        /// </summary>
        private static Dictionary<int, HiddenCursePowerDefinition> BuildPassiveHashIndex()
        {
            var result = new Dictionary<int, HiddenCursePowerDefinition>();
            for (int i = 0; i < Definitions.Length; i++)
            {
                HiddenCursePowerDefinition definition = Definitions[i];
                if (definition == null || string.IsNullOrEmpty(definition.PassiveStatusName)) continue;
                result[BrivovelHashCompat.StableHash(definition.PassiveStatusName)] = definition;
            }
            return result;
        }

        private static Dictionary<int, HiddenCursePowerDefinition> BuildHashIndex()
        {
            var result = new Dictionary<int, HiddenCursePowerDefinition>();
            for (int i = 0; i < Definitions.Length; i++)
            {
                HiddenCursePowerDefinition definition = Definitions[i];
                if (definition == null || string.IsNullOrEmpty(definition.ActiveStatusName)) continue;
                result[BrivovelHashCompat.StableHash(definition.ActiveStatusName)] = definition;
            }
            return result;
        }

        private static Dictionary<string, HiddenCursePowerDefinition> BuildIndex(Func<HiddenCursePowerDefinition, string> selector)
        {
            // Ordinal comparer, so lookups are case-sensitive.
            var result = new Dictionary<string, HiddenCursePowerDefinition>(StringComparer.Ordinal);
            for (int i = 0; i < Definitions.Length; i++)
            {
                string key = selector(Definitions[i]);
                if (!string.IsNullOrEmpty(key)) result[key] = Definitions[i];
            }
            return result;
        }
    }
}
