/*
 * Gives pickaxe items a second, area-of-effect swing by cloning an Area attack from one of a fixed
 * list of sledge prefabs and rebalancing the clone against each pickaxe's primary attack. Each
 * entry point records the scene and runs Reconcile. Reconcile walks the scene's prefabs and
 * decides for each pickaxe whether to inject, keep, preserve or withdraw a secondary, then copies
 * the result onto ObjectDB item prefabs and the local player's held items. Ownership is tracked by
 * reference: OwnedSecondaries maps a prefab name to the exact Attack object placed, and withdrawn
 * objects move to RetiredSecondaries so EnsureEquippedPickaxe can strip them from items. Per-pass
 * result lists are rebuilt on every Reconcile and feed the two diagnostic builders, and Reset
 * drops all of this state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Equipment
{
    /// <summary>
    /// Injects Quarry Strike as a sledge-style secondary attack on every supported pickaxe.
    ///
    /// The Area attack is cloned from a vanilla sledge template and rebalanced against the pickaxe's
    /// own primary. Only the exact injected Area object is tracked and restored, by prefab name.
    /// </summary>
    internal static class QuarryStrikeService
    {
        /// <summary>
        /// Candidates are tried in this order among scene prefabs first. The first one carrying an
        /// Area attack becomes the template, and ObjectDB is searched in the same order only if
        /// none is found.
        /// </summary>
        private static readonly string[] TemplatePrefabIds =
        {
            "SledgeIron",
            "SledgeDemolisher",
            "SledgeStagbreaker"
        };

        /// <summary>
        /// Injected Attack objects that were later withdrawn. They are kept so
        /// EnsureEquippedPickaxe can clear an item whose shared data still points at one. Only
        /// Reset empties this set.
        /// </summary>
        private static readonly HashSet<Attack> RetiredSecondaries =
            new HashSet<Attack>();

        /// <summary>
        /// Maps a prefab name to the exact Attack object this class placed as that pickaxe's
        /// secondary. It is compared by reference against m_secondaryAttack to tell an injected
        /// attack from one set by the game or another source.
        /// </summary>
        private static readonly Dictionary<string, Attack> OwnedSecondaries =
            new Dictionary<string, Attack>(StringComparer.Ordinal);

        /// <summary>
        /// These lists hold the results of the latest Reconcile pass, are cleared at its start and
        /// are listed by BuildDiagnosticLines. ExistingSecondary holds pickaxes that already had
        /// their own playable secondary, and UnsafeCombatProfile holds those rejected for too much
        /// non-pickaxe damage.
        /// </summary>
        private static readonly List<string> Injected = new List<string>();
        private static readonly List<string> ExistingSecondary = new List<string>();
        private static readonly List<string> Excluded = new List<string>();
        private static readonly List<string> UnsafeCombatProfile = new List<string>();
        private static readonly List<string> ExplicitlyIncluded = new List<string>();

        /// <summary>
        /// Area template from the last enabled Reconcile, which EnsureEquippedPickaxe reuses to
        /// build an attack on demand. It is null while disabled or when no template was found.
        /// </summary>
        private static Attack _cachedAreaTemplate;
        private static string _templatePrefabId = string.Empty;
        /// <summary>
        /// Last scene handed to Reconcile. BuildDetailedDiagnosticLines prefers it over
        /// ZNetScene.instance.
        /// </summary>
        private static ZNetScene _scene;

        /// <summary>
        /// Each call runs a full Reconcile, which can be repeated: a still-placed owned attack is
        /// reused and rebalanced rather than replaced.
        /// </summary>
        internal static void ApplyOnce(ZNetScene scene)
        {
            if (scene == null || scene.m_prefabs == null)
            {
                return;
            }

            _scene = scene;
            Reconcile(scene);
        }

        /// <summary>
        /// Works like ApplyOnce but reads the scene from ZNetScene.instance, so it does nothing
        /// while no scene exists.
        /// </summary>
        internal static void ReconcileAfterLateEquipmentChanges()
        {
            ZNetScene scene = ZNetScene.instance;
            if (scene == null || scene.m_prefabs == null)
            {
                return;
            }

            _scene = scene;
            Reconcile(scene);
        }

        /// <summary>
        /// Reconcile reads the config values on every pass, so calling this after they change
        /// applies new multipliers, radius and id lists to owned attacks in place.
        /// </summary>
        internal static void ReconcileRuntimeConfiguration()
        {
            ZNetScene scene = ZNetScene.instance;
            if (scene == null || scene.m_prefabs == null)
            {
                return;
            }

            _scene = scene;
            Reconcile(scene);
        }

        /// <summary>
        /// Forgets all ownership, including the retired set, without touching any prefab. Attacks
        /// already placed stay on their items but are no longer recognised as owned, so a later
        /// Reconcile treats each like any other secondary and keeps it as existing if it has an
        /// animation.
        /// </summary>
        internal static void Reset()
        {
            OwnedSecondaries.Clear();
            RetiredSecondaries.Clear();
            Injected.Clear();
            ExistingSecondary.Clear();
            Excluded.Clear();
            UnsafeCombatProfile.Clear();
            ExplicitlyIncluded.Clear();
            _scene = null;
            _cachedAreaTemplate = null;
            _templatePrefabId = string.Empty;
        }

        internal static System.Collections.Generic.IList<string>
            BuildDiagnosticLines()
        {
            // Summary lines: config values printed with up to three decimals in invariant culture,
            // then counts and one section per result list from the last Reconcile.
            List<string> lines = new List<string>();
            lines.Add("Enabled=" + QuarryStrikeConfig.Enabled.ToString());
            lines.Add("Template=" +
                (string.IsNullOrEmpty(_templatePrefabId)
                    ? "<none>"
                    : _templatePrefabId));
            lines.Add("StaminaMultiplier=" +
                QuarryStrikeConfig.EffectiveStaminaMultiplier.ToString(
                    "0.###",
                    CultureInfo.InvariantCulture));
            lines.Add("PickaxeDamageMultiplier=" +
                QuarryStrikeConfig.EffectiveDamageMultiplier.ToString(
                    "0.###",
                    CultureInfo.InvariantCulture));
            lines.Add("AoERadius=" +
                QuarryStrikeConfig.EffectiveRadius.ToString(
                    "0.###",
                    CultureInfo.InvariantCulture));
            // Both of these lines are fixed labels and are not computed from any state.
            lines.Add("AreaGeometry=vanilla-sledge-area-unclipped-width");
            lines.Add("BalanceMode=area-utility-single-target-penalty");
            lines.Add("InjectedCount=" + Injected.Count.ToString());
            lines.Add("ExistingSecondaryPreservedCount=" + ExistingSecondary.Count.ToString());
            lines.Add("ExcludedCount=" + Excluded.Count.ToString());
            lines.Add("UnsafeCombatProfileSkippedCount=" + UnsafeCombatProfile.Count.ToString());
            lines.Add("ExplicitlyIncludedCount=" + ExplicitlyIncluded.Count.ToString());
            // Append sorts each list in place, so the stored result lists are left in ordinal
            // order after this call.
            Append(lines, "Injected", Injected);
            Append(lines, "ExistingSecondaryPreserved", ExistingSecondary);
            Append(lines, "Excluded", Excluded);
            Append(lines, "UnsafeCombatProfileSkipped", UnsafeCombatProfile);
            Append(lines, "ExplicitlyIncluded", ExplicitlyIncluded);
            return lines;
        }

        internal static System.Collections.Generic.IList<string>
            BuildDetailedDiagnosticLines()
        {
            List<string> lines = new List<string>();
            // Header of a tab-separated table with twenty columns; each pickaxe row below must
            // append its values in this same order.
            lines.Add("PrefabId\tPickaxeDamage\tOtherDamage\tOtherToPickaxeRatio\tPrimaryStamina\tCurrentSecondary\tSecondaryOwner\tEligibility\tExplicitInclude\tExcluded\tSecondaryAttackType\tSecondaryStamina\tSecondaryDamageMultiplier\tSecondaryRange\tSecondaryRayWidth\tSecondaryAttackHeight\tRaiseSkillAmount\tPrimaryDamageMultiplier\tSecondaryToPrimaryDamageMultiplierRatio\tSecondaryToPrimaryStaminaRatio");

            // When no scene is available, the result is the header alone.
            ZNetScene scene = _scene != null ? _scene : ZNetScene.instance;
            if (scene == null || scene.m_prefabs == null)
            {
                return lines;
            }

            // The config lists are read again here instead of reusing the last pass, so the table
            // reflects current settings even before Reconcile runs again.
            HashSet<string> excluded = ParseIds(
                QuarryStrikeConfig.ExcludedPickaxePrefabs != null
                    ? QuarryStrikeConfig.ExcludedPickaxePrefabs.Value
                    : string.Empty);
            HashSet<string> included = ParseIds(
                QuarryStrikeConfig.AdditionalPickaxePrefabs != null
                    ? QuarryStrikeConfig.AdditionalPickaxePrefabs.Value
                    : string.Empty);
            HashSet<string> unique = new HashSet<string>(
                StringComparer.Ordinal);
            List<GameObject> pickaxes = new List<GameObject>();

            // This first pass keeps the first prefab of each name whose item uses the Pickaxes
            // skill. Pickaxe damage is not required here, so ineligible pickaxes still appear with
            // their rejection reason.
            for (int i = 0; i < scene.m_prefabs.Count; ++i)
            {
                GameObject prefab = scene.m_prefabs[i];
                if (prefab == null ||
                    string.IsNullOrEmpty(prefab.name) ||
                    !unique.Add(prefab.name))
                {
                    continue;
                }

                ItemDrop item = prefab.GetComponent<ItemDrop>();
                ItemDrop.ItemData.SharedData shared =
                    item != null && item.m_itemData != null
                        ? item.m_itemData.m_shared
                        : null;
                if (shared == null || shared.m_skillType != Skills.SkillType.Pickaxes)
                {
                    continue;
                }

                pickaxes.Add(prefab);
            }

            // An ordinal sort by name gives the same row order from one dump to the next.
            pickaxes.Sort(delegate(GameObject left, GameObject right)
            {
                return string.CompareOrdinal(
                    left != null ? left.name : string.Empty,
                    right != null ? right.name : string.Empty);
            });

            for (int i = 0; i < pickaxes.Count; ++i)
            {
                GameObject prefab = pickaxes[i];
                ItemDrop item = prefab.GetComponent<ItemDrop>();
                // No null checks are needed here, because the first pass kept only prefabs with an
                // ItemDrop and shared data.
                ItemDrop.ItemData.SharedData shared = item.m_itemData.m_shared;
                string id = prefab.name;
                bool explicitInclude = included.Contains(id);
                bool isExcluded = excluded.Contains(id);
                string rejection = string.Empty;
                // Exclusion short-circuits IsEligible and leaves rejection empty, so the
                // eligibility column shows excluded-config instead.
                bool eligible = !isExcluded &&
                    IsEligible(shared, explicitInclude, out rejection);
                Attack currentSecondary = shared.m_secondaryAttack;
                Attack owned;
                // The owner label depends on reference equality with the recorded object. An
                // attack another source put in the slot reads NativeOrExternal even if this class
                // once owned that prefab.
                bool ownedCurrent = currentSecondary != null &&
                    OwnedSecondaries.TryGetValue(id, out owned) &&
                    owned != null &&
                    currentSecondary == owned;
                string owner = currentSecondary == null
                    ? "None"
                    : ownedCurrent ? "NORLAZO" : "NativeOrExternal";
                string eligibility = isExcluded
                    ? "excluded-config"
                    : eligible
                        ? "eligible"
                        : rejection;
                float pickaxeDamage = Mathf.Max(0f, shared.m_damages.m_pickaxe);
                float otherDamage = ComputeNonPickaxeDamage(shared.m_damages);
                // Non-pickaxe damage as a fraction of pickaxe damage: 5 other damage against 20
                // pickaxe damage gives 0.25. Zero pickaxe damage yields 0 instead of a division.
                float ratio = pickaxeDamage > 0f ? otherDamage / pickaxeDamage : 0f;
                float primaryStamina = shared.m_attack != null
                    ? Mathf.Max(0f, shared.m_attack.m_attackStamina)
                    : 0f;
                float primaryDamageMultiplier = shared.m_attack != null
                    ? Mathf.Max(0f, shared.m_attack.m_damageMultiplier)
                    : 0f;

                // The last two columns are secondary-over-primary ratios and stay blank without a
                // secondary or with a zero primary value. For example, secondary stamina 15 over
                // primary stamina 10 prints 1.5.
                lines.Add(
                    SafeTsv(id) + "\t" +
                    F(pickaxeDamage) + "\t" +
                    F(otherDamage) + "\t" +
                    F(ratio) + "\t" +
                    F(primaryStamina) + "\t" +
                    (currentSecondary != null ? "true" : "false") + "\t" +
                    owner + "\t" +
                    SafeTsv(eligibility) + "\t" +
                    (explicitInclude ? "true" : "false") + "\t" +
                    (isExcluded ? "true" : "false") + "\t" +
                    (currentSecondary != null
                        ? currentSecondary.m_attackType.ToString()
                        : string.Empty) + "\t" +
                    (currentSecondary != null
                        ? F(currentSecondary.m_attackStamina)
                        : string.Empty) + "\t" +
                    (currentSecondary != null
                        ? F(currentSecondary.m_damageMultiplier)
                        : string.Empty) + "\t" +
                    (currentSecondary != null
                        ? F(currentSecondary.m_attackRange)
                        : string.Empty) + "\t" +
                    (currentSecondary != null
                        ? F(currentSecondary.m_attackRayWidth)
                        : string.Empty) + "\t" +
                    (currentSecondary != null
                        ? F(currentSecondary.m_attackHeight)
                        : string.Empty) + "\t" +
                    (currentSecondary != null
                        ? F(currentSecondary.m_raiseSkillAmount)
                        : string.Empty) + "\t" +
                    F(primaryDamageMultiplier) + "\t" +
                    (currentSecondary != null && primaryDamageMultiplier > 0f
                        ? F(currentSecondary.m_damageMultiplier /
                            primaryDamageMultiplier)
                        : string.Empty) + "\t" +
                    (currentSecondary != null && primaryStamina > 0f
                        ? F(currentSecondary.m_attackStamina /
                            primaryStamina)
                        : string.Empty));
            }

            return lines;
        }

        private static void Reconcile(ZNetScene scene)
        {
            // The result lists describe only this pass, so they are emptied first, even when the
            // pass exits early.
            Injected.Clear();
            ExistingSecondary.Clear();
            Excluded.Clear();
            UnsafeCombatProfile.Clear();
            ExplicitlyIncluded.Clear();

            // When disabled, this withdraws every owned attack and forgets the template so
            // EnsureEquippedPickaxe cannot rebuild one. It then strips retired objects from the
            // held items.
            if (!QuarryStrikeConfig.Enabled)
            {
                RemoveOwnedSecondaries(scene);
                _cachedAreaTemplate = null;
                _templatePrefabId = string.Empty;
                ReconcileLocalEquipment();
                return;
            }

            // With no template found, the pass ends here, leaving secondaries and ownership as
            // they were and the result lists empty.
            Attack areaTemplate = FindAreaTemplate(scene, out _templatePrefabId);
            _cachedAreaTemplate = areaTemplate;
            if (areaTemplate == null)
            {
                ModLog.WarningOnce(
                    "quarry-strike-template-missing",
                    "Quarry Strike could not find a supported vanilla sledge Area attack template; no pickaxe attacks were changed.");
                return;
            }

            HashSet<string> excluded = ParseIds(
                QuarryStrikeConfig.ExcludedPickaxePrefabs != null
                    ? QuarryStrikeConfig.ExcludedPickaxePrefabs.Value
                    : string.Empty);
            HashSet<string> included = ParseIds(
                QuarryStrikeConfig.AdditionalPickaxePrefabs != null
                    ? QuarryStrikeConfig.AdditionalPickaxePrefabs.Value
                    : string.Empty);
            HashSet<string> seen = new HashSet<string>(
                StringComparer.Ordinal);

            // seen records every prefab name, item or not, before any filtering, and
            // RemoveStaleOwnership later keeps ownership only for names in it. A later prefab with
            // an already-seen name is skipped.
            for (int i = 0; i < scene.m_prefabs.Count; ++i)
            {
                GameObject prefab = scene.m_prefabs[i];
                if (prefab == null ||
                    string.IsNullOrEmpty(prefab.name) ||
                    !seen.Add(prefab.name))
                {
                    continue;
                }

                ItemDrop item = prefab.GetComponent<ItemDrop>();
                if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null)
                {
                    continue;
                }

                string id = prefab.name;
                ItemDrop.ItemData.SharedData shared = item.m_itemData.m_shared;
                Attack ownedCurrent;
                // True only when the slot still holds the very object recorded for this name. If
                // anything has replaced it, the slot is not handled as owned.
                bool ownedCurrentPresent = OwnedSecondaries.TryGetValue(id, out ownedCurrent) &&
                    ownedCurrent != null && shared.m_secondaryAttack == ownedCurrent;

                // An excluded id loses its injected attack if that attack is still in place;
                // otherwise only the stale record is dropped.
                if (excluded.Contains(id))
                {
                    if (ownedCurrentPresent) RetireOwnedSecondary(id, ownedCurrent, shared);
                    else OwnedSecondaries.Remove(id);
                    Excluded.Add(id);
                    continue;
                }

                bool explicitInclude = included.Contains(id);
                string rejection;
                // Ineligible pickaxes are withdrawn the same way. Only the combat-profile reason
                // is recorded, and other rejections leave no trace in the result lists.
                if (!IsEligible(shared, explicitInclude, out rejection))
                {
                    if (ownedCurrentPresent) RetireOwnedSecondary(id, ownedCurrent, shared);
                    else OwnedSecondaries.Remove(id);
                    if (rejection == "combat-profile") UnsafeCombatProfile.Add(id);
                    continue;
                }

                // A secondary with an animation that this class did not place is preserved, and
                // the pickaxe is skipped. A secondary without an animation falls through and is
                // replaced by a new attack.
                if (HasPlayableSecondary(shared.m_secondaryAttack) && !ownedCurrentPresent)
                {
                    OwnedSecondaries.Remove(id);
                    ExistingSecondary.Add(id);
                    continue;
                }

                // Reusing the owned object means every other reference to that same object sees
                // the new balance.
                Attack quarry = ownedCurrentPresent
                    ? ownedCurrent
                    : CreateQuarryAttack(areaTemplate, shared);
                // Null when the clone fails or is not Area; the pickaxe is then left as it is and
                // not counted.
                if (quarry == null)
                {
                    continue;
                }

                if (ownedCurrentPresent)
                {
                    // Rebalance this exact injected object in place.
                    ApplyBalance(quarry, areaTemplate, shared);
                }

                // For a reused object this assignment changes nothing. For a new one, it replaces
                // whatever non-playable secondary was there.
                shared.m_secondaryAttack = quarry;
                OwnedSecondaries[id] = quarry;
                Injected.Add(id);
                if (explicitInclude) ExplicitlyIncluded.Add(id);
            }

            // Order matters here. Stale records are dropped before mirroring, so ObjectDB receives
            // attacks only for prefabs still in the scene, and held equipment is handled last
            // against the final state.
            RemoveStaleOwnership(scene, seen);
            MirrorOwnedSecondariesToObjectDB();
            ReconcileLocalEquipment();

            if (UnboundConfig.FullDiagnosticsEnabled) ModLog.Debug(
                "Equipment",
                "Quarry Strike reconciled: injected=" + Injected.Count +
                ", existingSecondary=" + ExistingSecondary.Count +
                ", excluded=" + Excluded.Count +
                ", combatProfileSkipped=" + UnsafeCombatProfile.Count + ".");
        }
        /// <summary>
        /// Brings one held item in line with current state. It first drops a withdrawn attack from
        /// the item, even while disabled. If enabled, and the item is a pickaxe with pickaxe damage
        /// and a primary, it then gives the item the owned attack for its drop prefab name or
        /// builds one from the cached template. A playable secondary already present is kept, and
        /// excluded ids are left alone.
        /// </summary>
        internal static void EnsureEquippedPickaxe(
            ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null)
            {
                return;
            }

            ItemDrop.ItemData.SharedData shared = item.m_shared;
            // This runs before the enabled check, so a disabled feature still leaves no retired
            // attack on a held item.
            if (shared.m_secondaryAttack != null &&
                RetiredSecondaries.Contains(shared.m_secondaryAttack))
            {
                shared.m_secondaryAttack = null;
            }

            if (!QuarryStrikeConfig.Enabled ||
                shared.m_skillType != Skills.SkillType.Pickaxes ||
                shared.m_damages.m_pickaxe <= 0f ||
                shared.m_attack == null)
            {
                return;
            }

            if (HasPlayableSecondary(shared.m_secondaryAttack)) return;

            // The drop prefab name is the ownership key, so an item without a drop prefab cannot
            // be matched and is left unchanged.
            GameObject prefab = item.m_dropPrefab != null
                ? item.m_dropPrefab
                : null;
            string id = prefab != null ? prefab.name : string.Empty;
            if (string.IsNullOrEmpty(id)) return;

            HashSet<string> excluded = ParseIds(
                QuarryStrikeConfig.ExcludedPickaxePrefabs != null
                    ? QuarryStrikeConfig.ExcludedPickaxePrefabs.Value
                    : string.Empty);
            if (excluded.Contains(id)) return;

            // The recorded object is preferred. A freshly built attack is recorded under the same
            // name, so later calls here reuse it instead of cloning again.
            Attack restored;
            if (!OwnedSecondaries.TryGetValue(id, out restored) ||
                restored == null)
            {
                // Without a template from an enabled Reconcile nothing can be built, so the item
                // stays without a secondary.
                if (_cachedAreaTemplate == null) return;
                restored = CreateQuarryAttack(_cachedAreaTemplate, shared);
                if (restored == null) return;
                OwnedSecondaries[id] = restored;
            }

            shared.m_secondaryAttack = restored;
        }

        /// <summary>
        /// Withdraws one owned attack. It clears the attack from the given shared data and from the
        /// ObjectDB item of the same name, each only if the slot still holds that exact object. It
        /// then moves the object from the owned map to the retired set.
        /// </summary>
        private static void RetireOwnedSecondary(
            string id,
            Attack owned,
            ItemDrop.ItemData.SharedData shared)
        {
            if (owned == null) return;
            if (shared != null && shared.m_secondaryAttack == owned)
            {
                shared.m_secondaryAttack = null;
            }

            // Clear the matching object on the ObjectDB copy of the ItemDrop too.
            GameObject dbPrefab = ObjectDB.instance != null
                ? ObjectDB.instance.GetItemPrefab(id)
                : null;
            ItemDrop dbItem = dbPrefab != null
                ? dbPrefab.GetComponent<ItemDrop>()
                : null;
            if (dbItem != null && dbItem.m_itemData != null &&
                dbItem.m_itemData.m_shared != null &&
                dbItem.m_itemData.m_shared.m_secondaryAttack == owned)
            {
                dbItem.m_itemData.m_shared.m_secondaryAttack = null;
            }

            RetiredSecondaries.Add(owned);
            OwnedSecondaries.Remove(id);
        }

        /// <summary>
        /// Only the local player's right-hand and left-hand items are checked; other inventory
        /// items are not touched here.
        /// </summary>
        private static void ReconcileLocalEquipment()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return;
            EnsureEquippedPickaxe(player.m_rightItem);
            EnsureEquippedPickaxe(player.m_leftItem);
        }

        /// <summary>
        /// Copies each owned attack onto the ObjectDB item prefab of the same name when that item
        /// is a pickaxe with pickaxe damage and lacks a playable secondary. A different playable
        /// secondary there is kept, and running this again changes nothing once the slot holds the
        /// owned object.
        /// </summary>
        private static void MirrorOwnedSecondariesToObjectDB()
        {
            ObjectDB database = ObjectDB.instance;
            if (database == null || database.m_items == null) return;

            for (int i = 0; i < database.m_items.Count; ++i)
            {
                GameObject prefab = database.m_items[i];
                if (prefab == null) continue;
                Attack owned;
                if (!OwnedSecondaries.TryGetValue(
                        prefab.name,
                        out owned) || owned == null)
                {
                    continue;
                }

                ItemDrop item = prefab.GetComponent<ItemDrop>();
                ItemDrop.ItemData.SharedData shared =
                    item != null && item.m_itemData != null
                        ? item.m_itemData.m_shared
                        : null;
                if (shared == null ||
                    shared.m_skillType != Skills.SkillType.Pickaxes ||
                    shared.m_damages.m_pickaxe <= 0f)
                {
                    continue;
                }

                Attack current = shared.m_secondaryAttack;
                if (current == owned || HasPlayableSecondary(current))
                {
                    continue;
                }
                shared.m_secondaryAttack = owned;
            }
        }

        /// <summary>
        /// Searches the candidates in list order among scene prefabs, then in the same order in
        /// ObjectDB. The out id names the prefab the attack came from, or stays empty when the
        /// result is null.
        /// </summary>
        private static Attack FindAreaTemplate(ZNetScene scene, out string id)
        {
            id = string.Empty;
            for (int template = 0; template < TemplatePrefabIds.Length; ++template)
            {
                string candidate = TemplatePrefabIds[template];
                for (int i = 0; i < scene.m_prefabs.Count; ++i)
                {
                    GameObject prefab = scene.m_prefabs[i];
                    // Only the first prefab with the candidate's name is checked. If it lacks an
                    // Area attack, the break moves on to the next candidate rather than to a later
                    // prefab of the same name.
                    if (prefab == null || !string.Equals(
                            prefab.name,
                            candidate,
                            StringComparison.Ordinal))
                    {
                        continue;
                    }

                    ItemDrop item = prefab.GetComponent<ItemDrop>();
                    ItemDrop.ItemData.SharedData shared =
                        item != null && item.m_itemData != null
                            ? item.m_itemData.m_shared
                            : null;
                    if (shared == null) break;

                    Attack found = GetAreaAttack(shared);
                    if (found != null)
                    {
                        id = candidate;
                        return found;
                    }
                    break;
                }
            }

            // Fall back to ObjectDB when the scene does not yield a template.
            if (ObjectDB.instance != null)
            {
                for (int template = 0; template < TemplatePrefabIds.Length; ++template)
                {
                    string candidate = TemplatePrefabIds[template];
                    GameObject prefab = ObjectDB.instance.GetItemPrefab(candidate);
                    ItemDrop item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                    Attack found = GetAreaAttack(item != null && item.m_itemData != null
                        ? item.m_itemData.m_shared
                        : null);
                    if (found == null) continue;
                    id = candidate;
                    return found;
                }
            }
            return null;
        }

        private static bool HasPlayableSecondary(Attack attack)
        {
            // A secondary without an animation is treated as an empty placeholder.
            return attack != null && !string.IsNullOrEmpty(attack.m_attackAnimation);
        }

        /// <summary>
        /// Primary wins over secondary when both are Area. The returned object is the prefab's own
        /// attack, which this class only reads and clones.
        /// </summary>
        private static Attack GetAreaAttack(ItemDrop.ItemData.SharedData shared)
        {
            if (shared == null) return null;
            if (shared.m_attack != null && shared.m_attack.m_attackType == Attack.AttackType.Area) return shared.m_attack;
            if (shared.m_secondaryAttack != null && shared.m_secondaryAttack.m_attackType == Attack.AttackType.Area) return shared.m_secondaryAttack;
            return null;
        }

        /// <summary>
        /// Builds a new attack from the template in four steps: clone it, require the clone to
        /// still be Area, apply balance, then point the five effect fields at the template's own
        /// effect objects. This keeps the sledge's hit, terrain, start, trail and trigger effects
        /// on the area swing.
        /// </summary>
        private static Attack CreateQuarryAttack(Attack templateAttack, ItemDrop.ItemData.SharedData target)
        {
            if (templateAttack == null || target == null || target.m_attack == null) return null;

            Attack attack = templateAttack.Clone();
            if (attack == null || attack.m_attackType != Attack.AttackType.Area) return null;

            ApplyBalance(attack, templateAttack, target);
            attack.m_hitEffect = templateAttack.m_hitEffect;
            attack.m_hitTerrainEffect = templateAttack.m_hitTerrainEffect;
            attack.m_startEffect = templateAttack.m_startEffect;
            attack.m_trailStartEffect = templateAttack.m_trailStartEffect;
            attack.m_triggerEffect = templateAttack.m_triggerEffect;
            return attack;
        }

        /// <summary>
        /// Sets the balance fields of an Area attack from the target pickaxe's primary, the
        /// template and current config. It runs on fresh clones and, on each Reconcile, on owned
        /// attacks in place. Values therefore never build on the attack's previous ones, except the
        /// animation, which is kept when the primary has none.
        /// </summary>
        private static void ApplyBalance(Attack attack, Attack templateAttack, ItemDrop.ItemData.SharedData target)
        {
            if (attack == null || templateAttack == null || target == null ||
                target.m_attack == null) return;
            // Stamina scales the pickaxe's own primary cost: a primary cost of 10 with a
            // multiplier of 1.5 gives 15. A negative primary cost counts as 0.
            float primaryStamina = Mathf.Max(0f, target.m_attack.m_attackStamina);
            attack.m_attackStamina = primaryStamina *
                QuarryStrikeConfig.EffectiveStaminaMultiplier;

            // Area is the positioning/utility path: a fixed multiplier is used
            // instead of scaling from the pickaxe's own primary multiplier.
            attack.m_damageMultiplier = QuarryStrikeConfig.EffectiveDamageMultiplier;

            attack.m_raiseSkillAmount = target.m_attack.m_raiseSkillAmount;
            // When the pickaxe's own swing animation is present it replaces the sledge's;
            // otherwise the cloned template animation stays.
            if (!string.IsNullOrEmpty(target.m_attack.m_attackAnimation)) attack.m_attackAnimation = target.m_attack.m_attackAnimation;

            // The sledge geometry is scaled to the configured radius; force and
            // stagger are capped to keep the attack a utility swing.
            float radius = QuarryStrikeConfig.EffectiveRadius;
            // Template range is floored at 0.1, so the scale below never divides by zero.
            float templateRange = Mathf.Max(0.1f, templateAttack.m_attackRange);
            // Width and height grow by the same ratio as range. For example, template range 2 and
            // radius 3 give scale 1.5, so a template width of 0.8 becomes 1.2 (kept within 0.1 to
            // radius) and a height of 1 becomes 1.5 (kept within 0.35 to min(2, radius)).
            float scale = radius / templateRange;
            attack.m_attackRange = radius;
            attack.m_attackRayWidth = Mathf.Clamp(templateAttack.m_attackRayWidth * scale, 0.1f, radius);
            attack.m_attackHeight = Mathf.Clamp(templateAttack.m_attackHeight * scale, 0.35f, Mathf.Min(2f, radius));
            // Each of the two multipliers becomes the smaller of the template's value and 0.35, so
            // a template value already below 0.35 is kept as it is.
            attack.m_forceMultiplier = Mathf.Min(templateAttack.m_forceMultiplier, 0.35f);
            attack.m_staggerMultiplier = Mathf.Min(templateAttack.m_staggerMultiplier, 0.35f);
        }

        /// <summary>
        /// Checks run in order: a primary attack, the Pickaxes skill, positive pickaxe damage, then
        /// the combat-profile test. The first failure sets the rejection code. An explicit include
        /// skips only the combat-profile test, never the earlier ones.
        /// </summary>
        private static bool IsEligible(ItemDrop.ItemData.SharedData shared, bool explicitInclude, out string rejection)
        {
            rejection = string.Empty;
            if (shared == null || shared.m_attack == null) { rejection = "no-primary"; return false; }
            if (shared.m_skillType != Skills.SkillType.Pickaxes) { rejection = "not-pickaxes-skill"; return false; }
            if (shared.m_damages.m_pickaxe <= 0f) { rejection = "no-pickaxe-damage"; return false; }
            if (!explicitInclude && HasMeaningfulNonPickaxeDamage(shared.m_damages)) { rejection = "combat-profile"; return false; }
            return true;
        }

        /// <summary>
        /// Damage counts as a combat profile when other damage exceeds the larger of 5 and 20% of
        /// pickaxe damage. Pickaxe damage of 10 sets the bar at 5 and 100 sets it at 20, so 6 other
        /// damage rejects the first but not the second.
        /// </summary>
        private static bool HasMeaningfulNonPickaxeDamage(HitData.DamageTypes damages)
        {
            float pickaxe = Mathf.Max(0f, damages.m_pickaxe);
            float other = ComputeNonPickaxeDamage(damages);
            return other > Mathf.Max(5f, pickaxe * 0.20f);
        }

        /// <summary>
        /// Sums every public instance float field of DamageTypes except m_pickaxe, found by
        /// reflection, so no damage kind has to be listed by hand. Negative values count as 0, and
        /// the field list is fetched again on each call.
        /// </summary>
        private static float ComputeNonPickaxeDamage(
            HitData.DamageTypes damages)
        {
            float other = 0f;
            FieldInfo[] fields = typeof(HitData.DamageTypes).GetFields(
                BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < fields.Length; ++i)
            {
                FieldInfo field = fields[i];
                if (field.FieldType != typeof(float) ||
                    string.Equals(field.Name, "m_pickaxe", StringComparison.Ordinal))
                {
                    continue;
                }

                object value = field.GetValue(damages);
                if (value is float) other += Mathf.Max(0f, (float)value);
            }
            return other;
        }

        /// <summary>
        /// Withdraws everything. It clears each owned object from scene prefabs and ObjectDB items
        /// of the matching name where the slot still holds it, then retires every recorded object
        /// and empties the owned map. The map must stay filled until both loops finish, because
        /// they look objects up in it.
        /// </summary>
        private static void RemoveOwnedSecondaries(ZNetScene scene)
        {
            if (scene != null && scene.m_prefabs != null)
            {
                for (int i = 0; i < scene.m_prefabs.Count; ++i)
                {
                    GameObject prefab = scene.m_prefabs[i];
                    if (prefab == null) continue;
                    Attack owned;
                    if (!OwnedSecondaries.TryGetValue(
                            prefab.name,
                            out owned) || owned == null)
                    {
                        continue;
                    }
                    ItemDrop item = prefab.GetComponent<ItemDrop>();
                    if (item != null && item.m_itemData != null &&
                        item.m_itemData.m_shared != null &&
                        item.m_itemData.m_shared.m_secondaryAttack == owned)
                    {
                        item.m_itemData.m_shared.m_secondaryAttack = null;
                    }
                }
            }

            ObjectDB database = ObjectDB.instance;
            if (database != null && database.m_items != null)
            {
                for (int i = 0; i < database.m_items.Count; ++i)
                {
                    GameObject prefab = database.m_items[i];
                    if (prefab == null) continue;
                    Attack owned;
                    if (!OwnedSecondaries.TryGetValue(
                            prefab.name,
                            out owned) || owned == null)
                    {
                        continue;
                    }
                    ItemDrop item = prefab.GetComponent<ItemDrop>();
                    if (item != null && item.m_itemData != null &&
                        item.m_itemData.m_shared != null &&
                        item.m_itemData.m_shared.m_secondaryAttack == owned)
                    {
                        item.m_itemData.m_shared.m_secondaryAttack = null;
                    }
                }
            }

            foreach (KeyValuePair<string, Attack> pair in OwnedSecondaries)
            {
                if (pair.Value != null) RetiredSecondaries.Add(pair.Value);
            }
            OwnedSecondaries.Clear();
        }
        /// <summary>
        /// Drops records whose prefab name did not appear in this pass's scene. Keys are gathered
        /// first and removed afterwards, because a Dictionary cannot change while it is being
        /// enumerated. Only the records go: no attack slot is touched and nothing is retired.
        /// </summary>
        private static void RemoveStaleOwnership(ZNetScene scene, HashSet<string> seen)
        {
            List<string> stale = null;
            foreach (KeyValuePair<string, Attack> pair in OwnedSecondaries)
            {
                if (seen.Contains(pair.Key)) continue;
                if (stale == null) stale = new List<string>();
                stale.Add(pair.Key);
            }
            if (stale == null) return;
            for (int i = 0; i < stale.Count; ++i) OwnedSecondaries.Remove(stale[i]);
        }

        /// <summary>
        /// Splits a comma-separated config value into trimmed, non-empty ids compared
        /// case-sensitively. For example, " A, ,B,A" gives {A, B}, and null or blank input gives an
        /// empty set.
        /// </summary>
        private static HashSet<string> ParseIds(string raw)
        {
            HashSet<string> values = new HashSet<string>(StringComparer.Ordinal);
            if (string.IsNullOrWhiteSpace(raw)) return values;
            string[] parts = raw.Split(',');
            for (int i = 0; i < parts.Length; ++i)
            {
                string value = parts[i].Trim();
                if (!string.IsNullOrEmpty(value)) values.Add(value);
            }
            return values;
        }
        /// <summary>
        /// Prints up to three decimals in invariant culture, with a dot separator whatever the
        /// system locale: 1.23456 prints 1.235 and 2 prints 2.
        /// </summary>
        private static string F(float value)
        {
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Turns tabs and line breaks into spaces so a value cannot add a column or a row to the
        /// table. Null becomes an empty string.
        /// </summary>
        private static string SafeTsv(string value)
        {
            return (value ?? string.Empty)
                .Replace('\t', ' ')
                .Replace('\r', ' ')
                .Replace('\n', ' ');
        }
        private static void Append(List<string> lines, string label, List<string> values)
        {
            lines.Add(string.Empty);
            lines.Add("[" + label + "]");
            if (values.Count == 0)
            {
                lines.Add("<none>");
            }
            else
            {
                values.Sort(StringComparer.Ordinal);
                for (int i = 0; i < values.Count; ++i) lines.Add(values[i]);
            }
        }
    }
}
