/*
 * Names spawned dungeon and cave locations from name pools and stores the name on the location's
 * ZDO so every client shows the same one. It also replaces the game's handling of generated names
 * as known locations with a title shown when the local player stands inside a named location. The
 * SpawnLocation patch picks or restores a name through EnsureAndApplyName, the LoadFields patch
 * reapplies a stored name, and the Awake patch copies a generated name down to nested Location
 * components. ApplyName writes the name to discover labels and teleport texts and records it so
 * IsGeneratedName can recognise it later. Static sets track the names handed out per pool in this
 * session, and Reset clears them along with the title-tracking state.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Locations
{
    internal static class LocationNameRuntimeService
    {
        /// <summary>
        /// ZDO string keys for the chosen name and the pool it came from; the pool is kept so a
        /// reload can mark the name as used in the right pool again.
        /// </summary>
        private const string NameZdoKey = "BrivovelLocationName";
        private const string NamePoolZdoKey = "BrivovelLocationNamePool";
        /// <summary>
        /// Pool key used when a cave template's discover label maps to no known cave pool; its only
        /// candidate is the single entry of GenericCaveCandidates.
        /// </summary>
        private const string GenericCavePoolKey = "TrollCave02:GenericCave";
        /// <summary>
        /// Substrings matched case-insensitively against prefab names by IsCaveTemplate; a match
        /// routes naming through the discover-label lookup instead of the prefab-name lookup.
        /// </summary>
        private static readonly string[] CaveLocationIds =
        {
            "TrollCave02",
            "BearCave",
            "MorgenHole1",
            "MorgenHole2",
            "MorgenHole3"
        };
        private static readonly string[] GenericCaveCandidates = { "Cave" };
        /// <summary>
        /// Names already given out in this session, keyed by pool; SelectName skips these, so
        /// locations sharing a pool get different names until the pool runs out.
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> UsedNamesByPool =
            new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
        /// <summary>
        /// Every applied or registered name in raw and localized form; IsGeneratedName checks these
        /// sets before scanning the name lists.
        /// </summary>
        private static readonly HashSet<string> ManagedNames =
            new HashSet<string>(StringComparer.Ordinal);
        private static readonly HashSet<string> ManagedDisplayNames =
            new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Maps a cave's discover label, raw or localized, to a key in
        /// DungeonNameGenList.dungeonNameList; lookups ignore case, so "wolf den" also resolves to
        /// WolfDen.
        /// </summary>
        private static readonly Dictionary<string, string> CaveDiscoverLabelPools =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "Fenring Cave", "FenringCave" },
                { "Fenring Den", "FenringCave" },
                { "Wolf Den", "WolfDen" },
                { "Bjorn Cave", "BjornCave" },
                { "Bear Den", "BjornCave" },
                { "Skeleton Cave", "SkeletonCave" },
                { "Greydwarf Nest", "GreydwarfNest" },
                { "Neck Nest", "NeckNest" },
                { "Blob Den", "BlobDen" },
                { "Draugr Den", "DraugrDen" },
                { "Outcast Troll Cave", "TrollCave" },
            };

        /// <summary>
        /// Every patch and entry point except the OnDestroy cleanup checks this first, so turning
        /// off the World feature or the naming config leaves the game's behaviour in place.
        /// </summary>
        private static bool NamingEnabled => FeatureGate.Enabled(RuntimeFeature.World) && LocationNamingConfig.IsEnabled;
        /// <summary>
        /// Seconds between position checks for the location title, so UpdateBiome does at most four
        /// location lookups a second.
        /// </summary>
        private const float LocationCheckInterval = 0.25f;
        /// <summary>
        /// Title state for the local player: the player being tracked, the location whose title was
        /// last shown, and the earliest Time.time at which the next check may run.
        /// </summary>
        private static Player _trackedPlayer;
        private static Location _lastDisplayedLocation;
        private static float _nextLocationCheck;

        [HarmonyPatch(typeof(LocationProxy), "SpawnLocation", new Type[] { typeof(ZNetView) })]
        internal static class LocationProxy_SpawnLocation_Patch
        {
            // Runs only when SpawnLocation returned true and created its instance; the ZNetView on
            // the proxy carries the name ZDO, while the Location may sit anywhere under the
            // spawned instance, inactive children included.
            internal static void Postfix(LocationProxy __instance, bool __result, GameObject ___m_instance)
            {
                if (!NamingEnabled)
                    return;
                if (!__result || __instance == null || ___m_instance == null)
                    return;

                ZNetView nview = __instance.GetComponent<ZNetView>();
                Location location = ___m_instance.GetComponentInChildren<Location>(true);
                EnsureAndApplyName(__instance, nview, location);
            }
        }

        [HarmonyPatch(typeof(ZNetView), "LoadFields")]
        internal static class ZNetView_LoadFields_LocationName_Patch
        {
            /// <summary>
            /// Reapplies a stored name whenever a proxy's fields load, so a location already named
            /// by its owner shows that name here too; this path never picks a new name.
            /// </summary>
            internal static void Postfix(ZNetView __instance)
            {
                if (!NamingEnabled)
                    return;
                if (__instance == null || !__instance.IsValid())
                    return;

                LocationProxy proxy = __instance.GetComponent<LocationProxy>();
                if (proxy == null)
                    return;

                Location location = proxy.GetComponentInChildren<Location>(true);
                if (location != null)
                    ApplyStoredName(__instance, location);
            }
        }

        [HarmonyPatch(typeof(Location), "Awake")]
        internal static class Location_Awake_NameInheritance_Patch
        {
            /// <summary>
            /// A Location that wakes nested under another Location already carrying a generated
            /// name takes the same label, so every part of the site shows one name.
            /// </summary>
            internal static void Postfix(Location __instance)
            {
                if (!NamingEnabled)
                    return;
                if (__instance == null || __instance.transform == null)
                    return;

                Transform parent = __instance.transform.parent;
                if (parent == null)
                    return;

                Location sourceLocation = parent.GetComponentInParent<Location>();
                if (sourceLocation == null || !IsGeneratedName(sourceLocation.m_discoverLabel))
                    return;

                ApplyName(__instance, sourceLocation.m_discoverLabel);
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.AddKnownLocationName))]
        internal static class Player_AddKnownLocationName_Patch
        {
            /// <summary>
            /// Returning false skips the original AddKnownLocationName and records the name in
            /// m_shownTutorials instead. For the local player the name under the player's position
            /// is used, which may differ from the label passed in; other players take this path
            /// only when the label itself is generated. Example: the local player passes a vanilla
            /// label while standing in a location with a generated name; the generated name is
            /// recorded and the original call is skipped.
            /// </summary>
            internal static bool Prefix(Player __instance, string label)
            {
                if (!NamingEnabled)
                    return true;

                string actualGeneratedName = null;
                bool localPlayer = __instance != null
                    && __instance == Player.m_localPlayer
                    && TryGetGeneratedLocationName(__instance.transform.position, out actualGeneratedName);
                if (!localPlayer && !IsGeneratedName(label))
                    return true;

                if (__instance != null && __instance.m_shownTutorials != null)
                {
                    string tutorialName = localPlayer ? actualGeneratedName : label;
                    if (!string.IsNullOrEmpty(tutorialName)
                        && !__instance.m_shownTutorials.Contains(tutorialName))
                    {
                        __instance.m_shownTutorials.Add(tutorialName);
                    }
                }

                return false;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.UpdateBiome))]
        internal static class Player_UpdateBiome_LocationTitle_Patch
        {
            /// <summary>
            /// Throttled to LocationCheckInterval and shown once per entry; a new local player
            /// instance resets the state and checks at once.
            /// </summary>
            internal static void Postfix(Player __instance)
            {
                if (!NamingEnabled)
                    return;
                if (__instance == null || __instance != Player.m_localPlayer || __instance.InIntro())
                    return;

                float now = Time.time;
                if (_trackedPlayer != __instance)
                {
                    _trackedPlayer = __instance;
                    _lastDisplayedLocation = null;
                    _nextLocationCheck = now;
                }

                if (now < _nextLocationCheck)
                    return;

                _nextLocationCheck = now + LocationCheckInterval;

                Location location = Location.GetLocation(__instance.transform.position, false);
                // No location here, or its label is not generated: forgetting the last location
                // lets the title show again when the player walks back in.
                if (location == null || !TryGetGeneratedLocationName(__instance.transform.position, out string generatedName))
                {
                    _lastDisplayedLocation = null;
                    return;
                }

                // Same location as the last shown title, so nothing is shown until the player
                // leaves it.
                if (_lastDisplayedLocation == location)
                    return;

                _lastDisplayedLocation = location;
                if (MessageHud.instance != null)
                    MessageHud.instance.ShowBiomeFoundMsg(generatedName, true);
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.OnDestroy))]
        internal static class Player_OnDestroy_LocationTitle_Patch
        {
            /// <summary>
            /// Clears title state when the tracked player is destroyed, so no reference to it or to
            /// its last location is kept.
            /// </summary>
            internal static void Prefix(Player __instance)
            {
                if (!ReferenceEquals(_trackedPlayer, __instance))
                    return;

                _trackedPlayer = null;
                _lastDisplayedLocation = null;
                _nextLocationCheck = 0f;
            }
        }

        [HarmonyPatch(typeof(MessageHud), "UpdateBiomeFound")]
        internal static class MessageHud_UpdateBiomeFound_LocationTitleLayout_Patch
        {
            /// <summary>
            /// The title and its parent are widened only for generated names: preferred text width
            /// plus 120 padding, clamped to 800..1600. Example: text 1000 wide gives 1120, text 300
            /// wide gives 800, text 1700 wide gives 1600.
            /// </summary>
            private const float MinimumTitleWidth = 800f;
            private const float MaximumTitleWidth = 1600f;
            private const float HorizontalPadding = 120f;
            private const float WidthTolerance = 1f;
            /// <summary>
            /// Cache of the last measured width, keyed by message instance id and text, so
            /// GetPreferredValues runs only when the message or its text changes.
            /// </summary>
            private static int _cachedMessageInstanceId;
            private static string _cachedTitleText;
            private static float _cachedRequiredWidth;

            internal static void Postfix(GameObject ___m_biomeMsgInstance)
            {
                if (!NamingEnabled)
                    return;
                // No message instance: the cache is reset so the next message is measured fresh.
                if (___m_biomeMsgInstance == null)
                {
                    ResetCache();
                    return;
                }

                Transform titleTransform = ___m_biomeMsgInstance.transform.Find("UnlockMessage/Title");
                if (titleTransform == null)
                    return;

                TMPro.TMP_Text title = titleTransform.GetComponent<TMPro.TMP_Text>();
                RectTransform titleRect = titleTransform as RectTransform;
                if (title == null || titleRect == null)
                    return;

                string titleText = title.text;
                if (!IsGeneratedName(titleText))
                    return;

                // Overflow keeps long names from being truncated by the rect.
                title.overflowMode = TMPro.TextOverflowModes.Overflow;
                int messageInstanceId = ___m_biomeMsgInstance.GetInstanceID();
                if (_cachedMessageInstanceId != messageInstanceId
                    || !string.Equals(_cachedTitleText, titleText, StringComparison.Ordinal))
                {
                    _cachedMessageInstanceId = messageInstanceId;
                    _cachedTitleText = titleText;
                    _cachedRequiredWidth = Mathf.Clamp(
                        title.GetPreferredValues(titleText).x + HorizontalPadding,
                        MinimumTitleWidth,
                        MaximumTitleWidth);
                }

                EnsureWidth(titleRect, _cachedRequiredWidth);

                RectTransform largeMessageRect = titleTransform.parent as RectTransform;
                EnsureWidth(largeMessageRect, _cachedRequiredWidth);
            }

            /// <summary>
            /// Resizes only when the current width differs by more than WidthTolerance, so an
            /// already sized rect is left alone on later frames.
            /// </summary>
            private static void EnsureWidth(RectTransform rect, float requiredWidth)
            {
                if (rect == null || requiredWidth <= 0f)
                    return;

                if (Mathf.Abs(rect.rect.width - requiredWidth) <= WidthTolerance)
                    return;

                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, requiredWidth);
            }

            private static void ResetCache()
            {
                _cachedMessageInstanceId = 0;
                _cachedTitleText = null;
                _cachedRequiredWidth = 0f;
            }
        }

        /// <summary>
        /// A ZDO with a stored name has it normalised, gets its pool inferred if missing, has both
        /// written back by the owner, and is applied. A ZDO without a stored name gets a new name
        /// only on the owner, chosen from the pool using the ZDO seed, then stored and applied.
        /// Non-owners without a stored name change nothing here.
        /// </summary>
        private static void EnsureAndApplyName(LocationProxy proxy, ZNetView nview, Location location)
        {
            if (!NamingEnabled)
                return;
            if (proxy == null || nview == null || !nview.IsValid() || location == null)
                return;

            ZDO zdo = nview.GetZDO();
            if (zdo == null)
                return;

            // Prefers the prefab of the ZoneSystem location config referenced by the ZDO and falls
            // back to the runtime object's name.
            string prefabName = GetCanonicalLocationPrefabName(zdo);
            if (string.IsNullOrEmpty(prefabName))
            {
                prefabName = GetRuntimePrefabName(location);
            }

            string discoverLabel = location.m_discoverLabel;
            string storedName = zdo.GetString(NameZdoKey, "");
            string storedPoolName = zdo.GetString(NamePoolZdoKey, "");
            if (!string.IsNullOrEmpty(storedName))
            {
                // A stored name ending in " #digits" is stripped, so "Name #3" becomes "Name".
                string normalizedName = RemoveLegacyNumericSuffix(storedName);
                if (string.IsNullOrEmpty(storedPoolName)
                    && TryResolveNameCandidates(prefabName, discoverLabel, out string inferredPoolName, out string[] inferredCandidates))
                {
                    storedPoolName = inferredPoolName;
                }
                // Only the owner writes to the ZDO; every other peer just registers and applies
                // the name locally.
                if (nview.IsOwner())
                {
                    if (!string.Equals(storedName, normalizedName, StringComparison.Ordinal))
                    {
                        zdo.Set(NameZdoKey, normalizedName);
                    }
                    if (!string.IsNullOrEmpty(storedPoolName))
                    {
                        zdo.Set(NamePoolZdoKey, storedPoolName);
                    }
                }

                // Registering marks the name as used in its pool, so later SelectName calls in
                // this session avoid it.
                RegisterPersistedName(storedPoolName, normalizedName);
                ApplyName(location, normalizedName);
                return;
            }

            if (!nview.IsOwner())
                return;
            if (!TryResolveNameCandidates(prefabName, discoverLabel, out string poolName, out string[] candidates))
            {
                return;
            }

            // The location's seed feeds SelectName's start index, so one pool does not always
            // begin at the same candidate.
            int seed = zdo.GetInt(ZDOVars.s_seed, 0);
            string selectedName = SelectName(poolName, seed, candidates);
            if (string.IsNullOrEmpty(selectedName))
                return;

            zdo.Set(NameZdoKey, selectedName);
            zdo.Set(NamePoolZdoKey, poolName);
            RegisterUsedName(poolName, selectedName);
            ApplyName(location, selectedName);
        }

        /// <summary>
        /// Same restore path as the stored-name branch of EnsureAndApplyName, used when a proxy's
        /// fields load; with no stored name it does nothing.
        /// </summary>
        private static void ApplyStoredName(ZNetView nview, Location location)
        {
            if (!NamingEnabled)
                return;
            if (nview == null || !nview.IsValid() || location == null)
                return;

            ZDO zdo = nview.GetZDO();
            if (zdo == null)
                return;

            string storedName = zdo.GetString(NameZdoKey, "");
            if (string.IsNullOrEmpty(storedName))
                return;

            string normalizedName = RemoveLegacyNumericSuffix(storedName);
            string storedPoolName = zdo.GetString(NamePoolZdoKey, "");
            if (string.IsNullOrEmpty(storedPoolName))
            {
                string prefabName = GetCanonicalLocationPrefabName(zdo);
                if (string.IsNullOrEmpty(prefabName))
                {
                    prefabName = GetRuntimePrefabName(location);
                }
                if (TryResolveNameCandidates(prefabName, location.m_discoverLabel, out string inferredPoolName, out string[] inferredCandidates))
                {
                    storedPoolName = inferredPoolName;
                }
            }
            if (nview.IsOwner())
            {
                if (!string.Equals(storedName, normalizedName, StringComparison.Ordinal))
                {
                    zdo.Set(NameZdoKey, normalizedName);
                }
                if (!string.IsNullOrEmpty(storedPoolName))
                {
                    zdo.Set(NamePoolZdoKey, storedPoolName);
                }
            }

            RegisterPersistedName(storedPoolName, normalizedName);
            ApplyName(location, normalizedName);
        }

        /// <summary>
        /// Starts at StableHash(poolName) XOR seed modulo the count and walks forward with
        /// wraparound, returning the first non-empty unused name. Once every candidate is used, the
        /// second loop returns the first non-empty one from the same start, so names repeat instead
        /// of failing. Example: 5 candidates and a hash-XOR-seed of -7 give a start of 3, so the
        /// order tried is 3, 4, 0, 1, 2.
        /// </summary>
        private static string SelectName(string poolName, int seed, string[] candidates)
        {
            if (candidates == null || candidates.Length == 0)
                return null;

            int startIndex = PositiveModulo(BrivovelHashCompat.StableHash(poolName) ^ seed, candidates.Length);
            for (int offset = 0; offset < candidates.Length; offset++)
            {
                string candidate = candidates[(startIndex + offset) % candidates.Length];
                if (string.IsNullOrEmpty(candidate))
                    continue;
                if (IsNameUsed(poolName, candidate))
                    continue;

                return candidate;
            }

            for (int offset = 0; offset < candidates.Length; offset++)
            {
                string candidate = candidates[(startIndex + offset) % candidates.Length];
                if (!string.IsNullOrEmpty(candidate))
                    return candidate;
            }

            return null;
        }

        /// <summary>
        /// Sets the label on every Location and the enter text on every Teleport under the given
        /// location, inactive ones included, and records the name so IsGeneratedName recognises it.
        /// </summary>
        private static void ApplyName(Location location, string name)
        {
            if (location == null || string.IsNullOrEmpty(name))
                return;

            RegisterManagedName(name);
            Location[] locations = location.GetComponentsInChildren<Location>(true);
            foreach (Location childLocation in locations)
            {
                if (childLocation != null)
                {
                    childLocation.m_discoverLabel = name;
                }
            }

            Teleport[] teleports = location.GetComponentsInChildren<Teleport>(true);
            foreach (Teleport teleport in teleports)
            {
                if (teleport != null)
                    teleport.m_enterText = name;
            }
        }

        /// <summary>
        /// C# % keeps the sign of the dividend, so adding the modulo maps -2 mod 5 to 3; a
        /// non-positive modulo returns 0.
        /// </summary>
        private static int PositiveModulo(int value, int modulo)
        {
            if (modulo <= 0)
                return 0;

            int result = value % modulo;
            return result < 0 ? result + modulo : result;
        }

        private static bool IsNameUsed(string poolName, string candidate)
        {
            if (string.IsNullOrEmpty(poolName) || string.IsNullOrEmpty(candidate))
            {
                return false;
            }

            return UsedNamesByPool.TryGetValue(poolName, out HashSet<string> usedNames)
                   && usedNames.Contains(candidate);
        }

        /// <summary>
        /// The name is recorded as managed even without a pool; a pool's set is created on its
        /// first use.
        /// </summary>
        private static void RegisterUsedName(string poolName, string name)
        {
            if (string.IsNullOrEmpty(name))
                return;

            RegisterManagedName(name);
            if (string.IsNullOrEmpty(poolName))
                return;

            if (!UsedNamesByPool.TryGetValue(poolName, out HashSet<string> usedNames))
            {
                usedNames = new HashSet<string>(StringComparer.Ordinal);
                UsedNamesByPool.Add(poolName, usedNames);
            }

            usedNames.Add(name);
        }

        /// <summary>
        /// Without a stored pool, the name is registered in every name-list pool that contains it
        /// exactly, so a name found in two pools is blocked in both.
        /// </summary>
        private static void RegisterPersistedName(string poolName, string name)
        {
            if (string.IsNullOrEmpty(name))
                return;

            if (!string.IsNullOrEmpty(poolName))
            {
                RegisterUsedName(poolName, name);
                return;
            }

            RegisterManagedName(name);
            foreach (KeyValuePair<string, string[]> entry in DungeonNameGenList.dungeonNameList)
            {
                string[] candidates = entry.Value;
                if (candidates == null)
                    continue;

                for (int i = 0; i < candidates.Length; i++)
                {
                    if (!string.Equals(name, candidates[i], StringComparison.Ordinal))
                        continue;

                    RegisterUsedName(entry.Key, name);
                    break;
                }
            }
        }

        /// <summary>
        /// The localized form is kept as well when Localization exists, because labels compared
        /// later may already be localized text.
        /// </summary>
        private static void RegisterManagedName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;

            ManagedNames.Add(name);
            if (Localization.instance == null)
                return;

            string localized = Localization.instance.Localize(name);
            if (!string.IsNullOrEmpty(localized))
                ManagedDisplayNames.Add(localized);
        }

        /// <summary>
        /// True for a managed name, for any name-list candidate or its localized form (exact, or
        /// followed by " #"), and for the generic "Cave" name; null or empty is false.
        /// </summary>
        private static bool IsGeneratedName(string label)
        {
            if (string.IsNullOrEmpty(label))
                return false;

            if (ManagedNames.Contains(label) || ManagedDisplayNames.Contains(label))
            {
                return true;
            }

            foreach (KeyValuePair<string, string[]> entry in DungeonNameGenList.dungeonNameList)
            {
                string[] candidates = entry.Value;
                if (candidates == null)
                    continue;

                for (int i = 0; i < candidates.Length; i++)
                {
                    string candidate = candidates[i];
                    if (string.IsNullOrEmpty(candidate))
                        continue;

                    if (IsCandidateMatch(label, candidate))
                        return true;
                }
            }

            return string.Equals(label, GenericCaveCandidates[0], StringComparison.Ordinal);
        }

        /// <summary>
        /// Example: candidate "Name" matches "Name" and "Name #2" but not "Name2"; the same two
        /// checks are then repeated against the localized candidate.
        /// </summary>
        private static bool IsCandidateMatch(string label, string candidate)
        {
            if (string.Equals(label, candidate, StringComparison.Ordinal))
                return true;

            if (label.StartsWith(candidate + " #", StringComparison.Ordinal))
                return true;

            if (Localization.instance == null)
                return false;

            string localizedCandidate = Localization.instance.Localize(candidate);
            if (string.IsNullOrEmpty(localizedCandidate))
                return false;

            if (string.Equals(label, localizedCandidate, StringComparison.Ordinal))
                return true;

            return label.StartsWith(localizedCandidate + " #", StringComparison.Ordinal);
        }

        /// <summary>
        /// A case-insensitive substring test, so any prefab name containing one of the cave ids
        /// counts as a cave.
        /// </summary>
        private static bool IsCaveTemplate(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName))
                return false;

            for (int i = 0; i < CaveLocationIds.Length; i++)
            {
                if (prefabName.IndexOf(CaveLocationIds[i], StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool TryResolveNameCandidates(
            string prefabName,
            string discoverLabel,
            out string matchedPoolName,
            out string[] candidates)
        {
            if (IsCaveTemplate(prefabName))
            {
                return TryGetCaveCandidatesFromDiscoverLabel(prefabName, discoverLabel, out matchedPoolName, out candidates);
            }

            return TryGetNameCandidates(prefabName, out matchedPoolName, out candidates);
        }

        /// <summary>
        /// Cave templates always resolve. If the label maps to a non-empty name-list entry, the
        /// pool name is that key prefixed with "TrollCave02:" and the candidates come from the
        /// unprefixed key; otherwise the generic cave pool is used with its single name.
        /// </summary>
        private static bool TryGetCaveCandidatesFromDiscoverLabel(
            string prefabName,
            string discoverLabel,
            out string matchedPoolName,
            out string[] candidates)
        {
            matchedPoolName = string.Empty;
            candidates = null;

            if (!IsCaveTemplate(prefabName))
                return false;

            if (TryResolveTrollCavePoolKey(discoverLabel, out string poolKey)
                && DungeonNameGenList.dungeonNameList.TryGetValue(poolKey, out string[] poolCandidates)
                && poolCandidates != null
                && poolCandidates.Length > 0)
            {
                matchedPoolName = "TrollCave02:" + poolKey;
                candidates = poolCandidates;
                return true;
            }

            matchedPoolName = GenericCavePoolKey;
            candidates = GenericCaveCandidates;
            return true;
        }

        /// <summary>
        /// Tries the trimmed label first and then its localized text, so both raw tokens and
        /// display names can map to a pool.
        /// </summary>
        private static bool TryResolveTrollCavePoolKey(string discoverLabel, out string poolKey)
        {
            poolKey = null;
            if (string.IsNullOrEmpty(discoverLabel))
                return false;

            string trimmedLabel = discoverLabel.Trim();
            if (CaveDiscoverLabelPools.TryGetValue(trimmedLabel, out poolKey))
            {
                return true;
            }

            if (Localization.instance == null)
                return false;

            string localizedLabel = Localization.instance.Localize(trimmedLabel);
            if (string.IsNullOrEmpty(localizedLabel))
                return false;

            return CaveDiscoverLabelPools.TryGetValue(localizedLabel.Trim(), out poolKey);
        }

        /// <summary>
        /// Only labels recognised by IsGeneratedName count, so locations without a generated name
        /// return false.
        /// </summary>
        private static bool TryGetGeneratedLocationName(Vector3 position, out string generatedName)
        {
            generatedName = null;
            if (!NamingEnabled)
                return false;

            Location location = Location.GetLocation(position, false);
            if (location != null && IsGeneratedName(location.m_discoverLabel))
            {
                generatedName = location.m_discoverLabel;
                return true;
            }

            return false;
        }

        /// <summary>
        /// An exact key is tried first. Otherwise the longest key that contains, or is contained
        /// in, the prefab name wins, ignoring case, and equal lengths keep the first key seen.
        /// Example: prefab "Crypt2_Large" against keys "Crypt" and "Crypt2" picks "Crypt2".
        /// </summary>
        private static bool TryGetNameCandidates(string prefabName, out string matchedPrefabName, out string[] candidates)
        {
            matchedPrefabName = string.Empty;
            candidates = null;
            if (string.IsNullOrEmpty(prefabName))
                return false;

            if (DungeonNameGenList.dungeonNameList.TryGetValue(prefabName, out candidates)
                && candidates != null
                && candidates.Length > 0)
            {
                matchedPrefabName = prefabName;
                return true;
            }

            int bestMatchLength = -1;
            foreach (KeyValuePair<string, string[]> entry in DungeonNameGenList.dungeonNameList)
            {
                string key = entry.Key;
                string[] candidateSet = entry.Value;
                if (string.IsNullOrEmpty(key) || candidateSet == null || candidateSet.Length == 0)
                    continue;

                if (prefabName.IndexOf(key, StringComparison.OrdinalIgnoreCase) < 0
                    && key.IndexOf(prefabName, StringComparison.OrdinalIgnoreCase) < 0)
                {
                    continue;
                }

                if (key.Length <= bestMatchLength)
                    continue;

                bestMatchLength = key.Length;
                matchedPrefabName = key;
                candidates = candidateSet;
            }

            return bestMatchLength >= 0;
        }

        private static string GetCanonicalLocationPrefabName(ZDO zdo)
        {
            if (zdo == null || ZoneSystem.instance == null)
            {
                return string.Empty;
            }

            // Looks up the location config from the hash stored in the ZDO; a missing config or an
            // invalid prefab gives an empty string.
            ZoneSystem.ZoneLocation locationConfig = ZoneSystem.instance.GetLocation(zdo.GetInt(ZDOVars.s_location, 0));
            return locationConfig != null && locationConfig.m_prefab.IsValid
                ? locationConfig.m_prefab.name
                : string.Empty;
        }

        private static string GetRuntimePrefabName(Location location)
        {
            if (location == null || location.gameObject == null)
            {
                return string.Empty;
            }

            string runtimePrefabName = Utils.GetPrefabName(location.gameObject);
            return string.IsNullOrEmpty(runtimePrefabName)
                ? NormalizePrefabName(location.gameObject.name)
                : runtimePrefabName;
        }

        /// <summary>
        /// Cuts at "(Clone)", then at any '(', then trims: "Cave (1)(Clone)" becomes "Cave (1)",
        /// then "Cave ", then "Cave".
        /// </summary>
        private static string NormalizePrefabName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return string.Empty;

            int cloneIndex = name.IndexOf("(Clone)", StringComparison.Ordinal);
            if (cloneIndex >= 0)
            {
                name = name.Substring(0, cloneIndex);
            }

            int bracketIndex = name.IndexOf('(');
            if (bracketIndex >= 0)
            {
                name = name.Substring(0, bracketIndex);
            }

            return name.Trim();
        }

        /// <summary>
        /// Strips only a final " #" followed by one or more digits and nothing else: "A #12"
        /// becomes "A", while "A #" and "A #1b" stay unchanged.
        /// </summary>
        private static string RemoveLegacyNumericSuffix(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;

            int markerIndex = name.LastIndexOf(" #", StringComparison.Ordinal);
            if (markerIndex < 0)
                return name;

            int digitsStart = markerIndex + 2;
            if (digitsStart >= name.Length)
                return name;

            for (int i = digitsStart; i < name.Length; i++)
            {
                if (!char.IsDigit(name[i]))
                    return name;
            }

            return name.Substring(0, markerIndex);
        }

        /// <summary>
        /// Clears all session state; names registered earlier stop counting as used or managed
        /// until they are registered again.
        /// </summary>
        internal static void Reset()
        {
            _trackedPlayer = null;
            _lastDisplayedLocation = null;
            _nextLocationCheck = 0f;
            UsedNamesByPool.Clear();
            ManagedNames.Clear();
            ManagedDisplayNames.Clear();
        }
    }
}
