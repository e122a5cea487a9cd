/*
 * Gathers shared compatibility helpers. One is a string hash that can run without the game's hash
 * extension. The others form a fixed table of related mods, each with its ownership contract, and
 * a registry that resolves whether each mod is loaded. BrivovelModRegistry first looks up a
 * descriptor's GUID in the BepInEx Chainloader, and if that fails it matches plugin metadata names
 * against the display name and aliases. It caches one BrivovelModState per id until Reset clears
 * the cache.
 */
using System;
using BepInEx.Bootstrap;
using UnityEngine;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Core.Compatibility
{
    public static class BrivovelHashCompat
    {
        /// <summary>
        /// Null hashes to 0. Otherwise the game's GetStableHashCode extension is tried first, and
        /// any exception from it sends the call to the local fallback.
        /// </summary>
        public static int StableHash(string value)
        {
            if (value == null) return 0;
            try { return value.GetStableHashCode(); }
            catch { return FallbackStableHash(value); }
        }

        private static int FallbackStableHash(string value)
        {
            // Arithmetic is unchecked so that the shifts and the final multiply wrap instead of
            // throwing OverflowException.
            unchecked
            {
                int hash1 = 5381;
                int hash2 = hash1;
                // Characters at even indexes feed hash1 and characters at odd indexes feed hash2.
                // For "a" (code 97), hash1 becomes ((5381 << 5) + 5381) ^ 97 = 177573 ^ 97 =
                // 177604, the loop breaks at the last index, and hash2 stays 5381.
                for (int i = 0; i < value.Length; i += 2)
                {
                    hash1 = ((hash1 << 5) + hash1) ^ value[i];
                    // For an odd-length string the last character has no partner, so the loop
                    // stops here instead of reading past the end at value[i + 1].
                    if (i == value.Length - 1) break;
                    hash2 = ((hash2 << 5) + hash2) ^ value[i + 1];
                }
                return hash1 + hash2 * 1566083941;
            }
        }
    }

    /// <summary>
    /// Holds a mod's static identity. Null strings become empty and null aliases become an empty
    /// array, so later comparisons never have to check for null.
    /// </summary>
    internal sealed class BrivovelModDescriptor
    {
        internal readonly BrivovelModId Id;
        internal readonly string DisplayName;
        /// <summary>
        /// An empty Guid means the mod can only be found through DisplayName or ExactNameAliases.
        /// </summary>
        internal readonly string Guid;
        internal readonly BrivovelModRole Role;
        internal readonly string OwnershipContract;
        internal readonly string[] ExactNameAliases;

        internal BrivovelModDescriptor(BrivovelModId id,
            string displayName,
            string guid,
            BrivovelModRole role,
            string ownershipContract,
            params string[] exactNameAliases)
        {
            Id = id;
            DisplayName = displayName ?? string.Empty;
            Guid = guid ?? string.Empty;
            Role = role;
            OwnershipContract = ownershipContract ?? string.Empty;
            ExactNameAliases = exactNameAliases ?? Array.Empty<string>();
        }
    }

    /// <summary>
    /// Holds the result of one resolution. An unresolved mod keeps Loaded false and leaves its
    /// string fields null.
    /// </summary>
    internal sealed class BrivovelModState
    {
        internal BrivovelModDescriptor Descriptor;
        internal bool Loaded;
        internal string LoadedGuid;
        internal string LoadedName;
        internal string Version;
    }

    internal static class BrivovelModRegistry
    {
        /// <summary>
        /// Several entries have an empty Guid, so GUID matching in Resolve and
        /// TryIdentifyHarmonyOwner always skips them.
        /// </summary>
        private static readonly BrivovelModDescriptor[] Descriptors =
        {
            new BrivovelModDescriptor(
                BrivovelModId.AbsoluteOverhaul,
                "RalneZo",
                "brivovel.beldevio.RalneZo",
                BrivovelModRole.CoreContentProvider,
                "NORLAZO owns canonical real content: _bal prefabs/items, recipes, production, build content and NORLAZO runtime content registration."),
            new BrivovelModDescriptor(
                BrivovelModId.MonsterMayhem,
                "BrivovelMonsterMayhem",
                "brivovel.beldevio.BrivovelMonsterMayhem",
                BrivovelModRole.CreatureSystemsConsumer,
                "One-way content contract: NORLAZO -> MonsterMayhem. MM owns monster/spawn/event/boss/taming/creature behavior and may consume NORLAZO items, vegetation and build-piece prefabs. MM creature attack/drop helper prefabs are not NORLAZO item content."),
            new BrivovelModDescriptor(
                BrivovelModId.HumanoidRandomizer,
                "BrivovelHumanoidRandomizer",
                "brivovel.beldevio.BrivovelHumanoidRandomizer",
                BrivovelModRole.HumanoidSystemsConsumer,
                "HR owns its humanoid randomization systems. NORLAZO supplies canonical content only; NORLAZO must not recreate HR runtime ownership."),
            new BrivovelModDescriptor(
                BrivovelModId.Constructions,
                "BrivovelConstructions",
                "brivovel.beldevio.BrivovelConstructions",
                BrivovelModRole.BuildingConsumer,
                "Constructions may consume NORLAZO materials/content. NORLAZO does not take ownership of Constructions build-system behavior."),
            new BrivovelModDescriptor(
                BrivovelModId.FurnitureReborn,
                "BrivovelFurnitureReborn",
                "brivovel.beldevio.BrivovelFurnitureReborn",
                BrivovelModRole.FurnitureConsumer,
                "Furniture Reborn may consume NORLAZO materials/content. NORLAZO does not take ownership of Furniture Reborn systems."),
            new BrivovelModDescriptor(
                BrivovelModId.ExtraSkills,
                "BrivovelExtraSkills",
                string.Empty,
                BrivovelModRole.SkillOwner,
                "ExtraSkills owns its skills and XP, including Fishing skill/XP. NORLAZO fishing ownership is interaction/feel only."),
            new BrivovelModDescriptor(
                BrivovelModId.Runeforging,
                "Brivovel Runeforging",
                string.Empty,
                BrivovelModRole.ItemEnhancementOwner,
                "Runeforging owns rarity, Improve UI and its item stat mutations. NORLAZO consumes final runtime ItemData values and does not reconstruct Runeforging state.",
                "BrivovelRuneforging",
                "Runeforging"),
            new BrivovelModDescriptor(
                BrivovelModId.DualMastery,
                "BrivovelDualMastery",
                string.Empty,
                BrivovelModRole.EquipmentOwner,
                "DualMastery owns paired weapon/equipment animator and equip-state behavior. NORLAZO must coexist with it rather than normalize its paired state."),
            new BrivovelModDescriptor(
                BrivovelModId.RaceCustomization,
                "BrivovelRaceCustomization",
                string.Empty,
                BrivovelModRole.AppearanceOwner,
                "RaceCustomization owns player customization state. NORLAZO only supplies authored equipment visuals/content.",
                "BrivovelCharacterCustomization"),
            new BrivovelModDescriptor(
                BrivovelModId.ExplorerTools,
                "BrivovelExplorerTools",
                "brivovel.beldevio.BrivovelExplorerTools",
                BrivovelModRole.ExplorerUtilityOwner,
                "ExplorerTools owns its No Map/No Portal/Hardcore/exploration utility features. NORLAZO must not duplicate those systems merely because NORLAZO is core."),
            new BrivovelModDescriptor(
                BrivovelModId.NegativeSkills,
                "BrivovelNegativeSkills",
                string.Empty,
                BrivovelModRole.SkillModifierOwner,
                "NegativeSkills owns its negative-skill behavior. NORLAZO must not clamp or reinterpret those skill values as vanilla-only state."),
            new BrivovelModDescriptor(
                BrivovelModId.SkillsReworked,
                "SkillsReworked",
                string.Empty,
                BrivovelModRole.SkillModifierOwner,
                "SkillsReworked owns the skills it explicitly manages. NORLAZO compatibility must not overwrite that ownership."),
            new BrivovelModDescriptor(
                BrivovelModId.AmazingNature,
                "BrivovelAmazingNature",
                string.Empty,
                BrivovelModRole.LegacyNatureContent,
                "Historical nature content identity. NORLAZO has no runtime hard dependency on the legacy plugin."),
            new BrivovelModDescriptor(
                BrivovelModId.AmazingNatureResource,
                "BrivovelAmazingNatureResource",
                string.Empty,
                BrivovelModRole.LegacyNatureContent,
                "Nature-resource content is treated as external/legacy unless the canonical content is physically part of NORLAZO."),
            new BrivovelModDescriptor(
                BrivovelModId.Biomes,
                "BrivovelBiomes",
                string.Empty,
                BrivovelModRole.WorldBiomeOwner,
                "BrivovelBiomes owns its biome/world extension. NORLAZO must not globally take over its biome classification."),
            new BrivovelModDescriptor(
                BrivovelModId.Shipyard,
                "BrivovelShipyard",
                string.Empty,
                BrivovelModRole.ShipSystemsOwner,
                "Shipyard owns ship systems. Shared NORLAZO materials/content do not transfer ship-system ownership to NORLAZO."),
            new BrivovelModDescriptor(
                BrivovelModId.PersonalBank,
                "BrivovelPersonalBank",
                string.Empty,
                BrivovelModRole.StorageOwner,
                "PersonalBank owns its storage behavior. NORLAZO must avoid competing ownership of its storage state."),
            new BrivovelModDescriptor(
                BrivovelModId.BackpackV1,
                "bagpackV1",
                string.Empty,
                BrivovelModRole.InventoryOwner,
                "Portable-container project owns its item-backed inventory behavior. NORLAZO must not assume a fixed vanilla inventory topology."),
            new BrivovelModDescriptor(
                BrivovelModId.BackpackV2,
                "bagpackV2",
                string.Empty,
                BrivovelModRole.InventoryOwner,
                "Inventory-row upgrade project owns its inventory-size changes. NORLAZO must tolerate non-default inventory row counts.")
        };

        /// <summary>
        /// Exposes the descriptor array through a read-only list type.
        /// </summary>
        internal static System.Collections.Generic.IReadOnlyList<BrivovelModDescriptor> All => Descriptors;

        /// <summary>
        /// Only the cached states are dropped; the descriptor table is fixed. The next GetState
        /// resolves again against the Chainloader as it stands then.
        /// </summary>
        internal static void Reset()
        {
            StateCache.Clear();
        }

        /// <summary>
        /// Linear scan; returns null for an id that has no entry in the table.
        /// </summary>
        internal static BrivovelModDescriptor GetDescriptor(BrivovelModId id)
        {
            for (int i = 0; i < Descriptors.Length; i++)
            {
                if (Descriptors[i].Id == id) return Descriptors[i];
            }
            return null;
        }

        /// <summary>
        /// Each id is resolved at most once until Reset. A not-loaded result is cached too,
        /// including one produced while Chainloader.PluginInfos was still null, so a mod loaded
        /// later is not seen until the cache is cleared.
        /// </summary>
        internal static BrivovelModState GetState(BrivovelModId id)
        {
            if (StateCache.TryGetValue(id, out BrivovelModState cached))
                return cached;

            BrivovelModDescriptor descriptor = GetDescriptor(id);
            // An id with no descriptor still yields a state: Resolve returns an empty not-loaded
            // one, so GetState never returns null.
            BrivovelModState state = Resolve(descriptor);
            StateCache[id] = state;
            return state;
        }

        internal static bool IsLoaded(BrivovelModId id)
        {
            return GetState(id).Loaded;
        }

        /// <summary>
        /// Only descriptors with a non-empty Guid can match, and the comparison ignores case. Names
        /// and aliases are not considered here.
        /// </summary>
        internal static bool TryIdentifyHarmonyOwner(string owner, out BrivovelModDescriptor descriptor)
        {
            descriptor = null;
            if (string.IsNullOrEmpty(owner)) return false;

            for (int i = 0; i < Descriptors.Length; i++)
            {
                BrivovelModDescriptor candidate = Descriptors[i];
                if (!string.IsNullOrEmpty(candidate.Guid) &&
                    string.Equals(owner, candidate.Guid, StringComparison.OrdinalIgnoreCase))
                {
                    descriptor = candidate;
                    return true;
                }
            }
            return false;
        }

        private static readonly System.Collections.Generic.Dictionary<BrivovelModId, BrivovelModState> StateCache =
            new System.Collections.Generic.Dictionary<BrivovelModId, BrivovelModState>();

        private static BrivovelModState Resolve(BrivovelModDescriptor descriptor)
        {
            var state = new BrivovelModState { Descriptor = descriptor };
            // With no plugin table the state stays Loaded false; the caller still caches it.
            if (descriptor == null || Chainloader.PluginInfos == null)
                return state;

            // An exact GUID lookup is preferred, and the name scan runs only when it fails. So a
            // mod with a Guid can still be found by its display name if it was loaded under a
            // different GUID.
            if (!string.IsNullOrEmpty(descriptor.Guid) &&
                Chainloader.PluginInfos.TryGetValue(descriptor.Guid, out BepInEx.PluginInfo byGuid) &&
                byGuid != null)
            {
                Populate(state, byGuid, descriptor.Guid);
                return state;
            }

            // The first plugin in the dictionary's enumeration order whose metadata name matches
            // wins. For example, a plugin named "runeforging" matches the Runeforging descriptor
            // through its alias, ignoring case.
            foreach (var item in Chainloader.PluginInfos)
            {
                BepInEx.PluginInfo info = item.Value;
                if (info == null || info.Metadata == null) continue;

                string name = info.Metadata.Name ?? string.Empty;
                if (!MatchesExactName(descriptor, name))
                    continue;

                // The dictionary key is passed as the fallback GUID for metadata that reports
                // none.
                Populate(state, info, item.Key);
                return state;
            }
            return state;
        }

        private static bool MatchesExactName(BrivovelModDescriptor descriptor, string name)
        {
            // An empty plugin name never matches, even against a descriptor whose DisplayName is
            // empty.
            if (descriptor == null || string.IsNullOrEmpty(name)) return false;
            if (string.Equals(name, descriptor.DisplayName, StringComparison.OrdinalIgnoreCase))
                return true;

            for (int i = 0; i < descriptor.ExactNameAliases.Length; i++)
            {
                if (string.Equals(name, descriptor.ExactNameAliases[i], StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private static void Populate(BrivovelModState state, BepInEx.PluginInfo info, string fallbackGuid)
        {
            state.Loaded = true;
            // Prefers the GUID from the metadata and uses the lookup key only when the metadata
            // GUID is missing or empty.
            state.LoadedGuid = info.Metadata == null || string.IsNullOrEmpty(info.Metadata.GUID)
                ? (fallbackGuid ?? string.Empty)
                : info.Metadata.GUID;
            state.LoadedName = info.Metadata == null ? string.Empty : (info.Metadata.Name ?? string.Empty);
            state.Version = info.Metadata != null && info.Metadata.Version != null
                ? info.Metadata.Version.ToString()
                : string.Empty;
        }
    }
}
