/*
 * Layers custom tier entries from three config strings on top of the built-in armor, weapon and
 * shield tier tables. The first apply takes a snapshot of the tables. Each later reparse restores
 * that snapshot before registering the parsed entries, so deleting a config entry reverts its id.
 * Parsing runs only when one of the texts changed or force is set, and afterwards the classifier's
 * caches are invalidated. Reset puts the built-in tables back and forgets the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Equipment
{
    internal static class EquipmentTierConfigService
    {
        /// <summary>
        /// Copies of the tier tables taken before any custom entry was registered.
        /// </summary>
        private static readonly Dictionary<string, TierTriple> BuiltInArmor = new Dictionary<string, TierTriple>(StringComparer.Ordinal);
        private static readonly Dictionary<string, WeaponTierTriple> BuiltInWeapon = new Dictionary<string, WeaponTierTriple>(StringComparer.Ordinal);
        private static readonly Dictionary<string, ShieldTierData> BuiltInShield = new Dictionary<string, ShieldTierData>(StringComparer.Ordinal);
        /// <summary>
        /// Guards the snapshot so it is taken only once; a second snapshot would include custom
        /// entries as if they were built in.
        /// </summary>
        private static bool _captured;
        /// <summary>
        /// The last applied texts, used for change detection and by the HasConfigured methods.
        /// </summary>
        private static string _armorText, _weaponText, _shieldText;

        internal static void ApplyConfiguredMappings(bool force = false)
        {
            // The snapshot must exist before RestoreBuiltIns runs, or the restore would empty the
            // tables.
            CaptureBuiltIns();
            string armor = UnboundConfig.CustomArmorTiers != null ? UnboundConfig.CustomArmorTiers.Value : string.Empty;
            string weapon = UnboundConfig.CustomWeaponTiers != null ? UnboundConfig.CustomWeaponTiers.Value : string.Empty;
            string shield = UnboundConfig.CustomShieldTiers != null ? UnboundConfig.CustomShieldTiers.Value : string.Empty;

            // When all three texts match what was last applied, nothing changes unless force is
            // set.
            if (!force && string.Equals(_armorText, armor, StringComparison.Ordinal) &&
                string.Equals(_weaponText, weapon, StringComparison.Ordinal) &&
                string.Equals(_shieldText, shield, StringComparison.Ordinal)) return;

            // Restoring first means entries removed from config disappear instead of lingering in
            // the tables.
            RestoreBuiltIns();
            ParseArmor(armor);
            ParseWeapon(weapon);
            ParseShield(shield);
            // The classifier caches inferred results, so they are discarded once the authoritative
            // tables change.
            EquipmentClassifier.InvalidateRuntimeCache();
        }

        /// <summary>
        /// These check only whether the last applied text names the id, so an entry whose other
        /// fields failed to parse still counts.
        /// </summary>
        internal static bool HasConfiguredArmor(string id) => ContainsId(_armorText, id);
        internal static bool HasConfiguredWeapon(string id) => ContainsId(_weaponText, id);
        internal static bool HasConfiguredShield(string id) => ContainsId(_shieldText, id);


        internal static void Reset()
        {
            // Tables are restored before the snapshot is dropped; if no snapshot was ever taken,
            // the tables are left as they are.
            if (_captured) RestoreBuiltIns();
            BuiltInArmor.Clear();
            BuiltInWeapon.Clear();
            BuiltInShield.Clear();
            _captured = false;
            _armorText = null;
            _weaponText = null;
            _shieldText = null;
            EquipmentClassifier.InvalidateRuntimeCache();
        }


        private static void CaptureBuiltIns()
        {
            if (_captured) return;
            foreach (KeyValuePair<string, TierTriple> entry in ArmorTierIndex._map) BuiltInArmor[entry.Key] = entry.Value;
            foreach (KeyValuePair<string, WeaponTierTriple> entry in WeaponTierIndex._map) BuiltInWeapon[entry.Key] = entry.Value;
            foreach (KeyValuePair<string, ShieldTierData> entry in ShieldTierIndex._map) BuiltInShield[entry.Key] = entry.Value;
            _captured = true;
        }

        private static void RestoreBuiltIns()
        {
            // Each table is cleared before refilling, so ids added by custom entries are removed.
            ArmorTierIndex._map.Clear();
            foreach (KeyValuePair<string, TierTriple> entry in BuiltInArmor) ArmorTierIndex._map[entry.Key] = entry.Value;
            WeaponTierIndex._map.Clear();
            foreach (KeyValuePair<string, WeaponTierTriple> entry in BuiltInWeapon) WeaponTierIndex._map[entry.Key] = entry.Value;
            ShieldTierIndex._map.Clear();
            foreach (KeyValuePair<string, ShieldTierData> entry in BuiltInShield) ShieldTierIndex._map[entry.Key] = entry.Value;
        }

        private static void ParseArmor(string text)
        {
            _armorText = text ?? string.Empty;
            foreach (string raw in SplitEntries(_armorText))
            {
                // Format is "Id:stats:itemPerk:armorPerk"; for example, "MyHelmet:3:2.5:2"
                // registers tiers 3, 2.5 and 2 for MyHelmet.
                string[] p = raw.Split(':');
                if (p.Length != 4 || string.IsNullOrWhiteSpace(p[0]) || !F(p[1], out float statsTier) || !F(p[2], out float itemPerkTier) || !F(p[3], out float armorPerkTier))
                {
                    Warn("armor", raw); continue;
                }
                ArmorTierIndex.Register(p[0].Trim(), statsTier, itemPerkTier, armorPerkTier);
            }
        }

        private static void ParseWeapon(string text)
        {
            _weaponText = text ?? string.Empty;
            foreach (string raw in SplitEntries(_weaponText))
            {
                string[] p = raw.Split(':');
                // Format is "Id:stats:skill:subtype:SkillType:Subtype", with integer tiers and
                // case-insensitive enum names; any other field count is rejected.
                if (p.Length != 6 || string.IsNullOrWhiteSpace(p[0]) || !I(p[1], out int statsTier) || !I(p[2], out int skillTier) || !I(p[3], out int subtypeTier) ||
                    !Enum.TryParse(p[4].Trim(), true, out Skills.SkillType skill) || !Enum.TryParse(p[5].Trim(), true, out WeaponUtils.WeaponSubtype subtype))
                {
                    Warn("weapon", raw); continue;
                }
                WeaponTierIndex.Register(p[0].Trim(), skill, subtype, statsTier, skillTier, subtypeTier);
            }
        }

        private static void ParseShield(string text)
        {
            _shieldText = text ?? string.Empty;
            foreach (string raw in SplitEntries(_shieldText))
            {
                string[] p = raw.Split(':');
                // Format is "Id:tier:Archetype", with a float tier and a case-insensitive
                // archetype name.
                if (p.Length != 3 || string.IsNullOrWhiteSpace(p[0]) || !F(p[1], out float tier) || !Enum.TryParse(p[2].Trim(), true, out ShieldArchetype archetype))
                {
                    Warn("shield", raw); continue;
                }
                ShieldTierIndex.Register(p[0].Trim(), tier, archetype);
            }
        }

        /// <summary>
        /// Unlike the override list, commas also separate entries here, so a decimal comma cannot
        /// appear inside a value.
        /// </summary>
        private static IEnumerable<string> SplitEntries(string text) => (text ?? string.Empty).Split(new[] { ',', ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        /// <summary>
        /// Invariant culture makes "2.5" parse the same on every locale, and NaN or infinite values
        /// are rejected.
        /// </summary>
        private static bool F(string s, out float v) => float.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v) && !float.IsNaN(v) && !float.IsInfinity(v);
        private static bool I(string s, out int v) => int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
        /// <summary>
        /// The warning key includes the raw entry, so each distinct bad entry is logged once.
        /// </summary>
        private static void Warn(string kind, string raw) => ModLog.WarningOnce("invalid-custom-tier:" + kind + ":" + raw, "RalneZo: invalid custom " + kind + " tier entry skipped: " + raw);
        /// <summary>
        /// Compares the trimmed text before the first ':' ordinally; entries with no ':' or an
        /// empty id never match.
        /// </summary>
        private static bool ContainsId(string text, string id)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(id)) return false;
            foreach (string raw in SplitEntries(text))
            {
                int index = raw.IndexOf(':');
                if (index > 0 && string.Equals(raw.Substring(0, index).Trim(), id, StringComparison.Ordinal)) return true;
            }
            return false;
        }
    }
}
