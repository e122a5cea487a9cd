/*
 * Declares a fixed table of legacy-to-canonical prefab ID pairs, each tagged with a category, a
 * policy and a note, and indexes the asset-root renames in both directions. Entries is built
 * first, and the two lookup dictionaries are built from it during static initialization. Only
 * entries whose policy is AssetRootRename enter the lookups, so the Try methods find nothing for
 * IDs under other policies. All matching is ordinal and case-sensitive.
 */
using System;
using System.Collections.Generic;

namespace Brivovel.Core.Assets
{
    /// <summary>
    /// Record of one migration whose readonly fields are set once in the constructor without
    /// validation, so null or empty IDs are stored as given.
    /// </summary>
    internal sealed class PrefabIdMigrationEntry
    {
        internal readonly string LegacyId;
        internal readonly string CanonicalId;
        internal readonly PrefabMigrationCategory Category;
        internal readonly PrefabMigrationPolicy Policy;
        internal readonly string Note;

        internal PrefabIdMigrationEntry(string legacyId, string canonicalId, PrefabMigrationCategory category, PrefabMigrationPolicy policy, string note)
        {
            LegacyId = legacyId;
            CanonicalId = canonicalId;
            Category = category;
            Policy = policy;
            Note = note;
        }
    }

    internal static class PrefabIdMigrationRegistry
    {
        /// <summary>
        /// Legacy IDs are the names found on older assets, and canonical IDs are the names they
        /// become. AssetRootRename rows feed both lookups, while RenameBeforeIdReuse,
        /// ReferenceCanonicalization and DisplayIdentityOnly rows are listed here but left out of
        /// both maps. For example, "DarkIron_bal" resolves to "ThoriumOre_bal" by legacy lookup,
        /// while "AtgeirFlametal_bal" resolves to nothing because its policy is
        /// RenameBeforeIdReuse.
        /// </summary>
        internal static readonly IReadOnlyList<PrefabIdMigrationEntry> Entries = new[]
        {
            E("ArmorAncientChest_bal", "ArmorThoriumChest_bal", PrefabMigrationCategory.Armor, PrefabMigrationPolicy.AssetRootRename, "Thorium heavy chest"),
            E("ArmorAncientLegs_bal", "ArmorThoriumLegs_bal", PrefabMigrationCategory.Armor, PrefabMigrationPolicy.AssetRootRename, "Thorium heavy legs"),
            E("HelmetAncient_bal", "HelmetThorium_bal", PrefabMigrationCategory.Armor, PrefabMigrationPolicy.AssetRootRename, "Thorium heavy helmet"),

            E("BattleaxeHeavyDvergr_bal", "BattleaxeThorium_bal", PrefabMigrationCategory.Weapon, PrefabMigrationPolicy.AssetRootRename, "Thorium battleaxe"),
            E("SwordHeavyDvergr_bal", "SwordThorium_bal", PrefabMigrationCategory.Weapon, PrefabMigrationPolicy.AssetRootRename, "Thorium sword"),
            E("THSwordHeavyDverger_bal", "THSwordThorium_bal", PrefabMigrationCategory.Weapon, PrefabMigrationPolicy.AssetRootRename, "Thorium greatsword"),
            E("ShieldDvergerTower_bal", "ShieldThoriumTower_bal", PrefabMigrationCategory.Weapon, PrefabMigrationPolicy.AssetRootRename, "Thorium tower shield"),

            E("MoltenSteel_bal", "Aurametal_bal", PrefabMigrationCategory.Material, PrefabMigrationPolicy.AssetRootRename, "Aurametal bar"),
            E("MoltenSteelScrap_bal", "AurametalScrap_bal", PrefabMigrationCategory.Material, PrefabMigrationPolicy.AssetRootRename, "Aurametal scrap"),
            E("Amethysteel_bal", "Erythium_bal", PrefabMigrationCategory.Material, PrefabMigrationPolicy.AssetRootRename, "Erythium bar"),
            E("BoraxCrystal_bal", "ErythiumOre_bal", PrefabMigrationCategory.Material, PrefabMigrationPolicy.AssetRootRename, "Erythium ore"),
            E("AmethysteelScrap_bal", "ErythiumScrap_bal", PrefabMigrationCategory.Material, PrefabMigrationPolicy.AssetRootRename, "Erythium scrap"),
            E("Ferroboron_bal", "Thorium_bal", PrefabMigrationCategory.Material, PrefabMigrationPolicy.AssetRootRename, "Thorium bar"),
            E("DarkIron_bal", "ThoriumOre_bal", PrefabMigrationCategory.Material, PrefabMigrationPolicy.AssetRootRename, "Thorium ore"),
            E("FerroboronScrap_bal", "ThoriumScrap_bal", PrefabMigrationCategory.Material, PrefabMigrationPolicy.AssetRootRename, "Thorium scrap"),
            E("IfrytiumScrap_bal", "CeriumScrap_bal", PrefabMigrationCategory.Material, PrefabMigrationPolicy.AssetRootRename, "Cerium scrap"),

            E("piece_dvergerFermenter_bal", "AgingBarrel_bal", PrefabMigrationCategory.BuildPiece, PrefabMigrationPolicy.AssetRootRename, "Agin resistance fermentation barrel"),
            E("MineRock_Borax_bal", "MineRock_Erythium_bal", PrefabMigrationCategory.Vegetation, PrefabMigrationPolicy.AssetRootRename, "Erythium deposit"),
            E("MineRock_DarkIron_bal", "MineRock_Thorium_bal", PrefabMigrationCategory.Vegetation, PrefabMigrationPolicy.AssetRootRename, "Thorium deposit"),

            E("moltensteel_stack_bal", "bar_aurametal_stack_bal", PrefabMigrationCategory.BuildPiece, PrefabMigrationPolicy.AssetRootRename, "Aurametal stack"),
            E("ferroboron_stack_bal", "bar_thorium_stack_bal", PrefabMigrationCategory.BuildPiece, PrefabMigrationPolicy.AssetRootRename, "Thorium stack"),
            E("ifrytium_stack_bal", "bar_cerium_stack_bal", PrefabMigrationCategory.BuildPiece, PrefabMigrationPolicy.AssetRootRename, "Cerium stack"),
            E("darkiron_ore_pile_bal", "thorium_ore_pile_bal", PrefabMigrationCategory.BuildPiece, PrefabMigrationPolicy.AssetRootRename, "Thorium ore pile"),
            E("ifrytium_ore_pile_bal", "cerium_ore_pile_bal", PrefabMigrationCategory.BuildPiece, PrefabMigrationPolicy.AssetRootRename, "Cerium ore pile"),

            E("AtgeirFlametal_bal", "AtgeirVanadium_bal", PrefabMigrationCategory.Weapon, PrefabMigrationPolicy.RenameBeforeIdReuse, "Old standalone Vanadium atgeir; old ID becomes new Flametal family base"),
            E("BattleaxeFlametal_bal", "BattleaxeVanadium_bal", PrefabMigrationCategory.Weapon, PrefabMigrationPolicy.RenameBeforeIdReuse, "Old standalone Vanadium battleaxe; old ID becomes new Flametal family base"),
            E("KnifeFlametal_bal", "KnifeVanadium_bal", PrefabMigrationCategory.Weapon, PrefabMigrationPolicy.RenameBeforeIdReuse, "Old standalone Vanadium knife; old ID becomes new Flametal family base"),
            E("SledgeFlametal_bal", "SledgeVanadium_bal", PrefabMigrationCategory.Weapon, PrefabMigrationPolicy.RenameBeforeIdReuse, "Old standalone Vanadium sledge; old ID becomes new Flametal family base"),
            E("AxeFlametal_bal", "AxeAshclad_bal", PrefabMigrationCategory.Weapon, PrefabMigrationPolicy.AssetRootRename, "Unique Ashclad axe"),
            E("BowMoltenSteel_bal", "BowVanadium_bal", PrefabMigrationCategory.Weapon, PrefabMigrationPolicy.AssetRootRename, "Vanadium bow"),
            E("HelmetMoltenSteel_bal", "HelmetVanadium_bal", PrefabMigrationCategory.Armor, PrefabMigrationPolicy.AssetRootRename, "Vanadium helmet"),
            E("THSwordMagmite_bal", "THSwordMuspellEdge_bal", PrefabMigrationCategory.Weapon, PrefabMigrationPolicy.AssetRootRename, "Muspell Edge greatsword"),
            E("PickaxeFlametal_bal", "PickaxeVanadium_bal", PrefabMigrationCategory.Weapon, PrefabMigrationPolicy.AssetRootRename, "Vanadium pickaxe"),

            E("RingBoraxGold_bal", "RingErythiumBorax_bal", PrefabMigrationCategory.Armor, PrefabMigrationPolicy.AssetRootRename, "Canonical Mistlands Erythium/Borax ring"),
            E("RingTest1_bal", "RingThoriumDiamond_bal", PrefabMigrationCategory.Armor, PrefabMigrationPolicy.AssetRootRename, "Canonical Mistlands Thorium/Diamond ring"),

            E("ArmorBellmetalChest_bal", "ArmorCupronickelChest_bal", PrefabMigrationCategory.Armor, PrefabMigrationPolicy.AssetRootRename, "Late Black Forest Cupronickel heavy chest"),
            E("ArmorBellmetalLegs_bal", "ArmorCupronickelLegs_bal", PrefabMigrationCategory.Armor, PrefabMigrationPolicy.AssetRootRename, "Late Black Forest Cupronickel heavy legs"),

            E("DecayedSoul_bal", "OrbSoulBlight_bal", PrefabMigrationCategory.ReferenceOnly, PrefabMigrationPolicy.ReferenceCanonicalization, "NORLAZO Soulblight staff now shares the BrivovelDNWeapons essence prefab"),
            E("Flametal", "Cerium", PrefabMigrationCategory.VanillaIdentity, PrefabMigrationPolicy.DisplayIdentityOnly, "Legacy vanilla Flametal prefab is NORLAZO Cerium"),
            E("FlametalOre", "CeriumOre", PrefabMigrationCategory.VanillaIdentity, PrefabMigrationPolicy.DisplayIdentityOnly, "Legacy vanilla FlametalOre prefab is NORLAZO Cerium Ore")
        };

        /// <summary>
        /// Returns false for null or empty input before touching the dictionary, whose lookup would
        /// throw on null. Example: "Erythium_bal" yields the entry with legacy ID
        /// "Amethysteel_bal". PrefabIdCompatibilityService relies on this both to find a legacy
        /// bundle path and to confirm a rename.
        /// </summary>
        internal static bool TryGetAssetRootMigrationByCanonical(string canonicalId, out PrefabIdMigrationEntry entry)
        {
            // Cleared first so a false result leaves it null, including on the empty-ID path where
            // TryGetValue is never reached.
            entry = null;
            return !string.IsNullOrEmpty(canonicalId) && AssetRootByCanonical.TryGetValue(canonicalId, out entry);
        }

        /// <summary>
        /// Mirror of the canonical lookup, keyed by legacy ID: "MineRock_Borax_bal" yields the
        /// entry whose canonical ID is "MineRock_Erythium_bal", while "Flametal" yields nothing
        /// because its policy is DisplayIdentityOnly.
        /// </summary>
        internal static bool TryGetAssetRootMigrationByLegacy(string legacyId, out PrefabIdMigrationEntry entry)
        {
            entry = null;
            return !string.IsNullOrEmpty(legacyId) && AssetRootByLegacy.TryGetValue(legacyId, out entry);
        }

        /// <summary>
        /// Static field initializers run in textual order, so these must stay below Entries. Moved
        /// above it, they would read Entries while it is still null, and the type initializer would
        /// fail.
        /// </summary>
        private static readonly Dictionary<string, PrefabIdMigrationEntry> AssetRootByCanonical = BuildAssetRootByCanonical();
        private static readonly Dictionary<string, PrefabIdMigrationEntry> AssetRootByLegacy = BuildAssetRootByLegacy();

        private static Dictionary<string, PrefabIdMigrationEntry> BuildAssetRootByCanonical()
        {
            // Uses indexer assignment rather than Add, so a repeated canonical ID would silently
            // replace the earlier entry instead of throwing. The current table has no repeats
            // among asset-root renames.
            Dictionary<string, PrefabIdMigrationEntry> map = new Dictionary<string, PrefabIdMigrationEntry>(StringComparer.Ordinal);
            for (int i = 0; i < Entries.Count; i++)
            {
                PrefabIdMigrationEntry e = Entries[i];
                // "BowMoltenSteel_bal" is an AssetRootRename row and enters the map, while
                // "KnifeFlametal_bal" is RenameBeforeIdReuse and is skipped.
                if (IsAssetRootMigration(e))
                    map[e.CanonicalId] = e;
            }

            return map;
        }

        private static Dictionary<string, PrefabIdMigrationEntry> BuildAssetRootByLegacy()
        {
            // Same filtering as the canonical map; a repeated legacy ID would likewise keep only
            // the last entry.
            Dictionary<string, PrefabIdMigrationEntry> map = new Dictionary<string, PrefabIdMigrationEntry>(StringComparer.Ordinal);
            for (int i = 0; i < Entries.Count; i++)
            {
                PrefabIdMigrationEntry e = Entries[i];
                if (IsAssetRootMigration(e))
                    map[e.LegacyId] = e;
            }

            return map;
        }

        /// <summary>
        /// The single filter for both maps: a null entry, or any policy other than AssetRootRename,
        /// is excluded.
        /// </summary>
        private static bool IsAssetRootMigration(PrefabIdMigrationEntry entry)
        {
            return entry != null && entry.Policy == PrefabMigrationPolicy.AssetRootRename;
        }

        /// <summary>
        /// Short factory that keeps the table rows compact; it adds no checks.
        /// </summary>
        private static PrefabIdMigrationEntry E(string legacyId, string canonicalId, PrefabMigrationCategory category, PrefabMigrationPolicy policy, string note)
        {
            return new PrefabIdMigrationEntry(legacyId, canonicalId, category, policy, note);
        }
    }
}
