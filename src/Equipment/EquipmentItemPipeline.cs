/*
 * Applies tier-based balancing to item prefabs from ObjectDB and the network scene. ApplySingle
 * does the work for one prefab: it skips ignored names, classifies the item, puts it back to its
 * baseline, looks up or predicts a tier, and runs the matching applier. On success it also runs
 * the follow-up services and then records the applied state. ApplyObjectDb and DiscoverLate feed
 * it prefabs, the latter skipping any already processed, while ReapplyAfterConfigurationChange
 * clears all tracking and runs every prefab again. IsManaged reads the tier indexes and the
 * unresolved set.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Equipment
{
    internal static class EquipmentItemPipeline
    {
        /// <summary>
        /// Instance IDs that have already passed through ApplySingle, including skipped and
        /// unresolved ones; DiscoverLate uses it to avoid repeating work.
        /// </summary>
        private static readonly HashSet<int> ProcessedInstances = new HashSet<int>();
        /// <summary>
        /// Prefab IDs classified as weapon, armor or shield for which no tier could be applied;
        /// IsManaged reports these as unmanaged.
        /// </summary>
        private static readonly HashSet<string> Unresolved =
            new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// The unresolved IDs not owned by AssetRegistry; these are only counted in a summary log
        /// instead of being warned about one by one.
        /// </summary>
        private static readonly HashSet<string> ExternalUnresolved =
            new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// A listed ID still needs a weapon tier, but a match counts as applied without calling
        /// WeaponTierApplier or the two-handed defense applier.
        /// </summary>
        private static readonly HashSet<string> StaticAuthoredWeaponIds =
            new HashSet<string>(StringComparer.Ordinal)
        {
            "StaffFireball",
            "StaffIceShards",
            "StaffShield",
            "StaffClusterbomb",
            "StaffLightning",
            "StaffGreenRoots",
            "StaffRedTroll",
            "StaffThunderBlood",
            "StaffOrbofAhri",
            "StaffFrostOrbs",
            "StaffSpiritCaller",
            "StaffSkeleton",
            "ScepterStormbranch_bal",
            "ScepterSkullface_bal",
            "ScepterDragon_bal",
            "ScepterMoonwell_bal",
            "ScepterCinderbreath_bal",
            "ScepterPitchbind_bal",
            "StaffEmberroot_bal",
            "StaffBarkward_bal",
            "StaffDruid_bal",
            "StaffMirefrost_bal",
            "StaffThunderroot_bal",
            "StaffCrystalRime_bal",
            "StaffPyreglass_bal",
            "StaffChainstorm_bal",
            "StaffTotemward_bal",
            "StaffFireballNew_bal",
            "StaffVileSkull_bal",
            "StaffDvergerFire_bal",
            "StaffDvergerIce_bal",
            "StaffDvergerShield_bal",
            "StaffDvergerHeal_bal",
            "StaffCharred_bal",
            "StaffCharredRaiser_bal",
            "StaffGold_bal",
            "StaffGold_BloodLightning_bal",
            "StaffGold_FrostFire_bal",
            "StaffGold_Soulblight_bal"
        };

        /// <summary>
        /// Tier mappings are applied even when items is null. The unresolved count taken before the
        /// loop lets the summary report only what this pass added.
        /// </summary>
        internal static void ApplyObjectDb(System.Collections.Generic.IList<UnityEngine.GameObject> items)
        {
            EquipmentTierConfigService.ApplyConfiguredMappings(false);
            if (items == null) return;
            int before = ExternalUnresolved.Count;
            for (int i = 0; i < items.Count; i++)
                ApplySingle(items[i], false);
            LogExternalUnresolvedSummary("ObjectDB", before);
        }

        internal static void DiscoverLate(ZNetScene scene)
        {
            if (scene == null || scene.m_prefabs == null) return;
            EquipmentTierConfigService.ApplyConfiguredMappings(false);
            int before = ExternalUnresolved.Count;
            for (int i = 0; i < scene.m_prefabs.Count; i++)
            {
                UnityEngine.GameObject go = scene.m_prefabs[i];
                if (go == null || go.GetComponent<ItemDrop>() == null) continue;
                // Prefabs handled by an earlier pass, even unresolved ones, are not retried here.
                if (ProcessedInstances.Contains(go.GetInstanceID())) continue;
                ApplySingle(go, true);
            }
            LogExternalUnresolvedSummary("late ZNetScene discovery", before);
            EquipmentRuntime.LogIdentityAmbiguitySummary("late ZNetScene discovery");
        }

        /// <summary>
        /// Starts from empty tracking and identity mappings, so every prefab is processed again. A
        /// GameObject that appears in both ObjectDB and the scene goes through ApplySingle twice,
        /// and each run first restores its baseline.
        /// </summary>
        internal static void ReapplyAfterConfigurationChange()
        {
            Unresolved.Clear();
            ExternalUnresolved.Clear();
            ProcessedInstances.Clear();
            EquipmentRuntime.ResetIdentityMappings();
            ObjectDB db = ObjectDB.instance;
            if (db != null && db.m_items != null)
                for (int i = 0; i < db.m_items.Count; i++) ApplySingle(db.m_items[i], false);
            var scene = ZNetScene.instance;
            if (scene != null && scene.m_prefabs != null)
                for (int i = 0; i < scene.m_prefabs.Count; i++)
                {
                    var go = scene.m_prefabs[i];
                    if (go != null && go.GetComponent<ItemDrop>() != null) ApplySingle(go, true);
                }
            // The previous count is 0 because the set was just cleared, so the summary covers
            // every external unresolved ID.
            LogExternalUnresolvedSummary("configuration reapply", 0);
        }

        /// <summary>
        /// True only for a non-empty ID that has an entry in any of the weapon, armor or shield
        /// tier maps and is not in the unresolved set.
        /// </summary>
        internal static bool IsManaged(string prefabId)
        {
            return !string.IsNullOrEmpty(prefabId) && !Unresolved.Contains(prefabId)
                && (WeaponTierIndex._map.ContainsKey(prefabId) ||
                    ArmorTierIndex._map.ContainsKey(prefabId) ||
                    ShieldTierIndex._map.ContainsKey(prefabId));
        }

        /// <summary>
        /// Also clears all equipment baselines, so the next pass captures current item values as
        /// new baselines.
        /// </summary>
        internal static void Reset()
        {
            ProcessedInstances.Clear();
            Unresolved.Clear();
            ExternalUnresolved.Clear();
            EquipmentBaselineRegistry.Reset();
            EquipmentRuntime.ResetIdentityMappings();
        }

        private static void ApplySingle(UnityEngine.GameObject go, bool late)
        {
            if (go == null || string.IsNullOrEmpty(go.name)) return;
            ItemDrop itemDrop = go.GetComponent<ItemDrop>();
            if (itemDrop == null || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null)
                return;

            string prefabId = ResistanceUtils.NormalizePrefabId(go.name);
            // Any name containing "attack" in any letter case, or on the ignore list, is marked
            // processed and left unchanged.
            if (prefabId.IndexOf("attack", StringComparison.OrdinalIgnoreCase) >= 0 ||
                EquipmentIgnoreWeaponIds.ShouldIgnore(prefabId))
            {
                ProcessedInstances.Add(go.GetInstanceID());
                return;
            }

            EquipmentClassification classification = EquipmentClassifier.Classify(go);
            bool applied = false;
            // Restored before any tier work, so appliers start from the baseline values; an item
            // that ends up unresolved is also left at its baseline.
            EquipmentBaselineRegistry.RestoreOrCapture(go);

            // The shield path is used if either the classifier or the item's own type marks it as
            // a shield.
            if (classification.Kind == EquipmentKind.Shield ||
                itemDrop.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
            {
                ShieldTierData shieldTier;
                // A predicted tier is registered into the index, so the lookup just below and
                // later passes find it without predicting again.
                if (!ShieldTierIndex.TryGet(prefabId, out shieldTier) &&
                    EquipmentTierPredictor.TryPredictShield(go, out shieldTier))
                    ShieldTierIndex.Register(prefabId, shieldTier.Tier, shieldTier.Archetype);
                if (ShieldTierIndex.TryGet(prefabId, out shieldTier))
                {
                    applied = ShieldTierApplier.Apply(go, shieldTier, true);
                }
            }
            else if (classification.Kind == EquipmentKind.Armor)
            {
                TierTriple tier;
                ResistanceUtils.ArmorType armorType;
                // Armor needs both a tier and an armor type. A predicted tier registers both; a
                // known tier without a recorded type gets one inferred from the shared data.
                if (!ArmorTierIndex.TryGet(prefabId, out tier))
                {
                    if (EquipmentTierPredictor.TryPredictArmor(go, out tier, out armorType))
                    {
                        ArmorTierIndex.Register(prefabId, tier.StatsTier, tier.ItemPerkTier, tier.ArmorPerkTier);
                        ResistanceUtils.RegisterArmorType(prefabId, armorType);
                    }
                }
                else if (!ResistanceUtils.ArmorTypeByPrefab.ContainsKey(prefabId))
                {
                    armorType = EquipmentTierPredictor.InferArmorType(itemDrop.m_itemData.m_shared);
                    ResistanceUtils.RegisterArmorType(prefabId, armorType);
                }
                if (ArmorTierIndex.TryGet(prefabId, out tier) && ResistanceUtils.ArmorTypeByPrefab.ContainsKey(prefabId))
                {
                    // For armor, reaching this call is what counts as applied.
                    ArmorBalancer.GetArmors(go);
                    applied = true;
                }
            }
            else if (classification.Kind == EquipmentKind.Weapon)
            {
                WeaponTierTriple tier;
                if (!WeaponTierIndex.TryGet(prefabId, out tier) && EquipmentTierPredictor.TryPredictWeapon(go, out tier))
                    WeaponTierIndex.Register(prefabId, tier.Skill, tier.Subtype, tier.StatsTier, tier.SkillPerkTier, tier.SubtypePerkTier);
                if (WeaponTierIndex.TryGet(prefabId, out tier))
                {
                    // These staffs and scepters keep their authored values.
                    if (StaticAuthoredWeaponIds.Contains(prefabId))
                    {
                        applied = true;
                    }
                    else
                    {
                        // The two-handed defense applier runs only after WeaponTierApplier
                        // succeeds for a prefab with a two-handed archetype.
                        TwoHandedArchetype archetype; bool isTwoHanded = TwoHandedDefenseApplier.TryGetArchetype(prefabId, out archetype);
                        applied = WeaponTierApplier.Apply(prefabId, go, tier, isTwoHanded, true, true, true, true);
                        if (applied && isTwoHanded) TwoHandedDefenseApplier.Apply(go, tier.StatsTier);
                    }
                }
            }

            if (applied)
            {
                // Success removes the ID from both unresolved sets and then runs the follow-up
                // services. MarkApplied comes last, so the recorded applied state includes their
                // changes too.
                Unresolved.Remove(prefabId);
                ExternalUnresolved.Remove(prefabId);
                EquipmentRuntime.RegisterPrefabIdentity(go, itemDrop);
                SpecialItemOverrideService.Apply(go);
                EquipmentQualityWeightService.Apply(go, prefabId, classification);
                EquipmentBaselineRegistry.MarkApplied(go);
            }
            else if ((classification.Kind == EquipmentKind.Weapon ||
                      classification.Kind == EquipmentKind.Armor ||
                      classification.Kind == EquipmentKind.Shield))
            {
                // Only weapon, armor and shield kinds are recorded as unresolved; other kinds are
                // just marked processed.
                Unresolved.Add(prefabId);

                // Owned items get one warning per ID when full diagnostics are on; others are only
                // counted for the summary.
                if (Brivovel.Core.Assets.AssetRegistry.ContainsOwnedItemPrefabId(prefabId))
                {
                    if (ShouldLogUnresolvedEquipment())
                        ModLog.WarningOnce(
                            "equipment-unresolved-owned:" + prefabId,
                            "NORLAZO-owned equipment tier unresolved; SKIP without modification: "
                            + prefabId + (late ? " [late discovery]" : ""));
                }
                else
                {
                    ExternalUnresolved.Add(prefabId);
                }
            }

            // Marked even when unresolved, which is why DiscoverLate does not retry it.
            ProcessedInstances.Add(go.GetInstanceID());
        }

        private static bool ShouldLogUnresolvedEquipment()
        {
            return Brivovel.Core.Configuration.UnboundConfig.FullDiagnosticsEnabled;
        }

        /// <summary>
        /// Logs only the growth since previousCount: 3 before and 7 now gives "+4 (total=7, ...)".
        /// Nothing is logged when the count did not rise or diagnostics are off.
        /// </summary>
        private static void LogExternalUnresolvedSummary(string phase, int previousCount)
        {
            if (!ShouldLogUnresolvedEquipment()) return;
            int delta = ExternalUnresolved.Count - previousCount;
            if (delta <= 0) return;

            ModLog.DiagnosticInfo(
                "Equipment",
                "Unresolved external/vanilla items skipped without modification: +" + delta +
                " (total=" + ExternalUnresolved.Count + ", phase=" + phase +
                "). NORLAZO-owned unresolved items remain individual warnings.");
        }
    }
}
