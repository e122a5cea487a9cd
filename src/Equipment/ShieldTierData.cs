/*
 * Defines the three shield archetypes, a tier record that clamps tiers to 0..7, and a static index
 * from prefab ID to tier data. TryGet and Register both normalize the name before touching the
 * map, so the literal keys must already be in normalized form to be found. Register adds or
 * overwrites entries at runtime, and ShieldTierApplier consumes the data these lookups return.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Equipment
{
    /// <summary>Shield shapes; names are parsed from the Custom Shield Tiers config entry.</summary>
    public enum ShieldArchetype
    {
        /// <summary>
        /// Buckler is the first member, so default(ShieldArchetype), and the archetype of a default
        /// ShieldTierData, is Buckler.
        /// </summary>
        Buckler, Round, Tower
    }

    /// <summary>Runtime shield progression data keyed by the normalized prefab ID.</summary>
    public struct ShieldTierData
    {
        /// <summary>
        /// Assigning this field directly skips the 0..7 clamp done by the constructor.
        /// </summary>
        public float Tier;
        public ShieldArchetype Archetype;

        public ShieldTierData(float tier, ShieldArchetype archetype)
        {
            // Out-of-range tiers are pinned, so 9 becomes 7 and -1 becomes 0.
            Tier = Mathf.Clamp(tier, 0, 7);
            Archetype = archetype;
        }
    }

    /// <summary>
    /// Single source of truth for shield tiers. Keyed by NormalizePrefabId.
    /// New shields must be registered here or they will be treated as missing.
    /// </summary>
    public static class ShieldTierIndex
    {
        /// <summary>
        /// Ordinal comparison makes keys case-sensitive. A duplicate literal key in this
        /// initializer would throw while the type initializes, whereas Register simply overwrites.
        /// </summary>
        public static readonly Dictionary<string, ShieldTierData> _map = new(StringComparer.Ordinal)
        {
            // Round tier anchors.
            { "ShieldWood",           new ShieldTierData(0.0f, ShieldArchetype.Round) },
            { "ShieldCopper_bal",     new ShieldTierData(1.0f, ShieldArchetype.Round) },
            { "ShieldBronze_bal",     new ShieldTierData(1.5f, ShieldArchetype.Round) },
            { "ShieldChitin_bal",     new ShieldTierData(2.0f, ShieldArchetype.Round) },
            { "ShieldBanded",         new ShieldTierData(2.25f, ShieldArchetype.Round) },
            { "ShieldSerpent_bal",    new ShieldTierData(2.25f, ShieldArchetype.Round) },
            { "ShieldDarkSteel_bal",  new ShieldTierData(2.8f, ShieldArchetype.Round) },
            { "ShieldSilver",         new ShieldTierData(3.0f, ShieldArchetype.Round) },
            { "ShieldRunecarved_bal", new ShieldTierData(3.5f, ShieldArchetype.Round) },
            { "ShieldBlackmetal",     new ShieldTierData(4.0f, ShieldArchetype.Round) },
            { "ShieldCarapace",       new ShieldTierData(5.0f, ShieldArchetype.Round) },
            { "ShieldFlametal",       new ShieldTierData(6.0f, ShieldArchetype.Round) },
            { "ShieldDragonTower_bal", new ShieldTierData(6.5f, ShieldArchetype.Round) },
            { "ShieldFrosteel_bal",   new ShieldTierData(7.0f, ShieldArchetype.Round) },
            { "ShieldGold",           new ShieldTierData(7.0f, ShieldArchetype.Round) },

            // Buckler tier ladder.
            { "ShieldGoldBuckler",      new ShieldTierData(7.0f, ShieldArchetype.Buckler) },
            { "ShieldGoldTower",        new ShieldTierData(7.0f, ShieldArchetype.Tower) },
            { "ShieldBronzeBuckler",    new ShieldTierData(1.0f, ShieldArchetype.Buckler) },
            { "ShieldIronBuckler",      new ShieldTierData(2.0f, ShieldArchetype.Buckler) },
            { "ShieldSpiked_bal",       new ShieldTierData(2.5f, ShieldArchetype.Buckler) },
            { "ShieldSilverBuckler_bal",new ShieldTierData(3.0f, ShieldArchetype.Buckler) },
            { "ShieldBlackmetalBuckler_bal", new ShieldTierData(4.0f, ShieldArchetype.Buckler) },
            { "ShieldCarapaceBuckler",  new ShieldTierData(5.0f, ShieldArchetype.Buckler) },
            { "ShieldFlametalBuckler_bal", new ShieldTierData(6.0f, ShieldArchetype.Buckler) },

            // Tower tier ladder.
            { "ShieldWoodTower",        new ShieldTierData(0.0f, ShieldArchetype.Tower) },
            { "ShieldBoneTower",        new ShieldTierData(1.0f, ShieldArchetype.Tower) },
            { "ShieldBrassTower_bal",   new ShieldTierData(1.5f, ShieldArchetype.Tower) },
            { "ShieldIronSquare",       new ShieldTierData(2.0f, ShieldArchetype.Tower) },
            { "ShieldIronTower",        new ShieldTierData(2.0f, ShieldArchetype.Tower) },
            { "ShieldSerpentscale",     new ShieldTierData(2.5f, ShieldArchetype.Tower) },
            { "ShieldDarkSteelTower_bal", new ShieldTierData(3.0f, ShieldArchetype.Tower) },
            { "ShieldSilverTower_bal",  new ShieldTierData(3.5f, ShieldArchetype.Tower) },
            { "ShieldBlackmetalTower",  new ShieldTierData(4.0f, ShieldArchetype.Tower) },
            { "ShieldThoriumTower_bal", new ShieldTierData(5.0f, ShieldArchetype.Tower) },
            { "ShieldFlametalTower",    new ShieldTierData(6.0f, ShieldArchetype.Tower) },
            { "ShieldFrosteelTower_bal", new ShieldTierData(7.0f, ShieldArchetype.Tower) }
        };

        public static bool TryGet(string prefabName, out ShieldTierData data)
        {
            // The query is normalized, but the map keys are used as written.
            return _map.TryGetValue(ResistanceUtils.NormalizePrefabId(prefabName), out data);
        }

        public static void Register(string prefabName, float tier, ShieldArchetype archetype)
        {
            // A null or empty name is ignored.
            if (string.IsNullOrEmpty(prefabName)) return;
            // The indexer replaces any existing entry for the same normalized ID, and the
            // constructor clamps the tier.
            _map[ResistanceUtils.NormalizePrefabId(prefabName)] = new ShieldTierData(tier, archetype);
        }
    }
}
