/*
 * Decides what an equipment prefab counts as by checking sources in a fixed order. The ignore list
 * comes first, then the weapon, shield, armor and ring tables (authoritative), then overrides
 * parsed from config, then inference from the item type. Override text is re-parsed only when the
 * config string changes. Inferred results are cached by prefab name until InvalidateRuntimeCache
 * clears both caches, which EquipmentTierConfigService does whenever its tier tables change.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Equipment
{
    /// <summary>
    /// What an equipment prefab is treated as. Names are parsed case-insensitively from the
    /// Unknown Equipment Overrides config entry.
    /// </summary>
    internal enum EquipmentKind
    {
        Unresolved, Ignore, Weapon, Shield, Armor, Ring
    }

    /// <summary>Where a classification came from.</summary>
    internal enum ClassificationSource
    {
        Unresolved, Authoritative, ConfigOverride, Inference
    }

    /// <summary>
    /// Pairs a kind with the source that decided it, so callers can tell a table match from a
    /// guess.
    /// </summary>
    internal struct EquipmentClassification
    {
        internal EquipmentKind Kind;
        internal ClassificationSource Source;
        internal EquipmentClassification(EquipmentKind kind, ClassificationSource source) { Kind = kind; Source = source; }
    }

    internal static class EquipmentClassifier
    {
        /// <summary>
        /// Holds only inferred results, keyed by exact prefab name; authoritative and override
        /// results are never stored here.
        /// </summary>
        private static readonly Dictionary<string, EquipmentClassification> UnknownCache = new Dictionary<string, EquipmentClassification>(StringComparer.Ordinal);
        /// <summary>
        /// Override ids are matched case-sensitively, even though kind names are parsed
        /// case-insensitively.
        /// </summary>
        private static readonly Dictionary<string, EquipmentKind> OverrideCache = new Dictionary<string, EquipmentKind>(StringComparer.Ordinal);
        /// <summary>
        /// The override text last parsed, used to detect a config change; null forces a parse on
        /// the next call.
        /// </summary>
        private static string _parsedOverrideText;

        internal static void InvalidateRuntimeCache()
        {
            UnknownCache.Clear();
            OverrideCache.Clear();
            _parsedOverrideText = null;
        }

        internal static EquipmentClassification Classify(GameObject prefab)
        {
            // A null or unnamed prefab cannot be looked up, so it is Unresolved and is not cached.
            if (prefab == null || string.IsNullOrEmpty(prefab.name)) return new EquipmentClassification(EquipmentKind.Unresolved, ClassificationSource.Unresolved);
            string id = prefab.name;
            // The checks run in priority order: the ignore list wins over every table, and an id
            // present in both the weapon and shield tables counts as Weapon.
            if (EquipmentIgnoreWeaponIds.ShouldIgnore(id)) return new EquipmentClassification(EquipmentKind.Ignore, ClassificationSource.Authoritative);
            if (WeaponTierIndex._map.ContainsKey(id)) return new EquipmentClassification(EquipmentKind.Weapon, ClassificationSource.Authoritative);
            if (ShieldTierIndex._map.ContainsKey(id)) return new EquipmentClassification(EquipmentKind.Shield, ClassificationSource.Authoritative);
            if (ArmorTierIndex._map.ContainsKey(id) || ResistanceUtils.ArmorTypeByPrefab.ContainsKey(id)) return new EquipmentClassification(EquipmentKind.Armor, ClassificationSource.Authoritative);
            if (RingBootstrap.RingLookup.ContainsKey(id)) return new EquipmentClassification(EquipmentKind.Ring, ClassificationSource.Authoritative);

            // Overrides are checked before the inference cache, so a changed override applies even
            // to names already inferred.
            EnsureOverridesParsed();
            if (OverrideCache.TryGetValue(id, out EquipmentKind overridden)) return new EquipmentClassification(overridden, ClassificationSource.ConfigOverride);
            // Unresolved inference results are cached too, so a prefab without item data is not
            // inspected again.
            if (UnknownCache.TryGetValue(id, out EquipmentClassification cached)) return cached;

            EquipmentClassification inferred = Infer(prefab);
            UnknownCache[id] = inferred;
            return inferred;
        }

        private static EquipmentClassification Infer(GameObject prefab)
        {
            ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData shared = itemDrop != null && itemDrop.m_itemData != null ? itemDrop.m_itemData.m_shared : null;
            // Without shared item data there is no item type to infer from.
            if (shared == null) return new EquipmentClassification(EquipmentKind.Unresolved, ClassificationSource.Unresolved);
            ItemDrop.ItemData.ItemType type = shared.m_itemType;
            if (type == ItemDrop.ItemData.ItemType.Shield) return new EquipmentClassification(EquipmentKind.Shield, ClassificationSource.Inference);
            if (IsWeaponType(type)) return new EquipmentClassification(EquipmentKind.Weapon, ClassificationSource.Inference);
            if (IsArmorType(type)) return new EquipmentClassification(EquipmentKind.Armor, ClassificationSource.Inference);
            // Matches "Ring" anywhere in the name, ignoring case, so both "IronRing" and
            // "ringband" count.
            if (prefab.name.IndexOf("Ring", StringComparison.OrdinalIgnoreCase) >= 0) return new EquipmentClassification(EquipmentKind.Ring, ClassificationSource.Inference);
            // Equipment matching none of the rules is ignored rather than left unresolved.
            return new EquipmentClassification(EquipmentKind.Ignore, ClassificationSource.Inference);
        }

        private static bool IsWeaponType(ItemDrop.ItemData.ItemType type) =>
            type == ItemDrop.ItemData.ItemType.OneHandedWeapon ||
            type == ItemDrop.ItemData.ItemType.TwoHandedWeapon ||
            type == ItemDrop.ItemData.ItemType.Bow ||
            type == ItemDrop.ItemData.ItemType.Torch ||
            type == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft;

        /// <summary>
        /// Utility items count as armor in inference.
        /// </summary>
        private static bool IsArmorType(ItemDrop.ItemData.ItemType type) =>
            type == ItemDrop.ItemData.ItemType.Helmet ||
            type == ItemDrop.ItemData.ItemType.Chest ||
            type == ItemDrop.ItemData.ItemType.Legs ||
            type == ItemDrop.ItemData.ItemType.Shoulder ||
            type == ItemDrop.ItemData.ItemType.Utility;

        private static void EnsureOverridesParsed()
        {
            string text = UnboundConfig.UnknownEquipmentOverrides != null ? UnboundConfig.UnknownEquipmentOverrides.Value : string.Empty;
            // A missing config entry is treated as empty text, and identical text means the cache
            // is already current.
            if (string.Equals(text, _parsedOverrideText, StringComparison.Ordinal)) return;

            OverrideCache.Clear();
            _parsedOverrideText = text ?? string.Empty;
            if (string.IsNullOrWhiteSpace(_parsedOverrideText)) return;

            // Entries look like "Id=Kind" separated by ';' or line breaks; for example,
            // "Foo=Weapon; Bar = shield" maps Foo to Weapon and Bar to Shield.
            string[] entries = _parsedOverrideText.Split(new[] { ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < entries.Length; i++)
            {
                string entry = entries[i].Trim();
                int separator = entry.IndexOf('=');
                // Entries are skipped when there is no '=', when '=' is the first character, or
                // when nothing follows it.
                if (separator <= 0 || separator >= entry.Length - 1) continue;
                string id = entry.Substring(0, separator).Trim();
                string value = entry.Substring(separator + 1).Trim();
                // Kind names that do not parse are skipped, and a later entry for the same id
                // replaces an earlier one.
                if (string.IsNullOrEmpty(id) || !Enum.TryParse(value, true, out EquipmentKind kind)) continue;
                OverrideCache[id] = kind;
            }
        }
    }
}
