/*
 * Assigns a build-menu category and usage flags to this mod's own piece prefabs. Apply ignores any
 * prefab whose name is not in BuildPieceList.Names. It sends station-like prefabs to Crafting with
 * Removable usage. It moves any other piece still in Crafting to a tab chosen by name prefix, then
 * sets usage from PredictUsage using the final category and the name. Both sets are built once
 * when the type initializes and are only read afterwards.
 */
using System;
using System.Collections.Generic;
using Brivovel.Components;
using Brivovel.Core.Assets;
using UnityEngine;

namespace Brivovel.Building
{
    internal static class BuildPieceCategoryService
    {
        /// <summary>
        /// Built from BuildPieceList.Names with ordinal comparison, so lookups are case-sensitive
        /// and a name that differs only in casing is skipped.
        /// </summary>
        private static readonly HashSet<string> Owned = new HashSet<string>(BuildPieceList.Names, StringComparer.Ordinal);

        /// <summary>
        /// Names that count as crafting stations even when they carry none of the component types
        /// checked in Apply; matching is exact and case-sensitive.
        /// </summary>
        private static readonly HashSet<string> CraftingByIdentity = new HashSet<string>(StringComparer.Ordinal)
        {
            "composter_bal", "distillery_bal", "herbPlanter_bal", "Boiler_bal", "oilpress_bal",
            "AgingBarrel_bal", "StoneboundKiln_bal", "piece_alchemylab_bal", "piece_fletcher_bal",
            "piece_grill_bal", "piece_heavy_workbench_bal", "piece_leatherRack_bal", "piece_metalworks_bal",
            "piece_runeforge_bal", "piece_sawmill_bal", "piece_scrapsmelter_bal", "piece_shamantable_bal",
            "piece_silknest_bal", "piece_waterwell_bal",
        };

        internal static void Apply(GameObject prefab, Piece piece)
        {
            // A null prefab or piece, or a name outside Owned, leaves the piece unchanged.
            if (prefab == null || piece == null || !Owned.Contains(prefab.name)) return;

            // Crafting stations, their extensions and the converter stations all go to the crafting tab.
            bool extension = prefab.GetComponent<CraftingStation>() != null
                             || prefab.GetComponent<StationExtension>() != null;
            bool family = prefab.GetComponent<Smelter>() != null
                          || prefab.GetComponent<Fermenter>() != null
                          || prefab.GetComponent<CookingStation>() != null
                          || prefab.GetComponent<BrivovelConverter>() != null
                          || prefab.GetComponent<HerbPlanter>() != null
                          || CraftingByIdentity.Contains(prefab.name);
            // The "_ext" test ignores case, so a name like "forge_EXT2" goes to Crafting on its
            // name alone.
            if (extension || family || prefab.name.IndexOf("_ext", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                piece.m_category = Piece.PieceCategory.Crafting;
                piece.m_usage = Piece.UsageTagFlags.Removable;
                return;
            }

            string id = prefab.name;

            // Only pieces still in Crafting are moved; pieces in any other category keep it and
            // just get recomputed usage below.
            if (piece.m_category == Piece.PieceCategory.Crafting)
            {
                // Re-home the remaining pieces to the tab their name implies.
                if (id.StartsWith("rawstone", StringComparison.Ordinal)
                    || id.StartsWith("magmastone_floor", StringComparison.Ordinal))
                {
                    piece.m_category = Piece.PieceCategory.BuildingStonecutter;
                }
                else if (id.StartsWith("raw_wood", StringComparison.Ordinal)
                         || id.StartsWith("wood_roof", StringComparison.Ordinal)
                         || id.StartsWith("straw_floor", StringComparison.Ordinal)
                         || id == "piece_swamphut_bal")
                {
                    piece.m_category = Piece.PieceCategory.BuildingWorkbench;
                }
                else if (id.StartsWith("rug_", StringComparison.Ordinal)
                         || id.StartsWith("rawood_bed", StringComparison.Ordinal)
                         || id.IndexOf("lantern", StringComparison.OrdinalIgnoreCase) >= 0
                         || id.IndexOf("torch", StringComparison.OrdinalIgnoreCase) >= 0
                         || id.StartsWith("piece_chest_", StringComparison.Ordinal))
                {
                    piece.m_category = Piece.PieceCategory.Furniture;
                }
                else
                {
                    // Any remaining Crafting piece that matched none of the name rules falls to
                    // Misc.
                    piece.m_category = Piece.PieceCategory.Misc;
                }
            }

            // Usage is always recomputed from the final category, overwriting whatever the prefab
            // already had.
            piece.m_usage = PredictUsage(piece.m_category, id);
        }

        internal static Piece.UsageTagFlags PredictUsage(Piece.PieceCategory category, string prefabId)
        {
            Piece.UsageTagFlags usage;
            // Crafting, Food, Meads and Max return a fixed flag at once, so the name-based flags
            // below are never added for them.
            switch (category)
            {
                case Piece.PieceCategory.Crafting:
                    return Piece.UsageTagFlags.Removable;
                case Piece.PieceCategory.BuildingWorkbench:
                case Piece.PieceCategory.BuildingStonecutter:
                case Piece.PieceCategory.Feasts:
                    usage = Piece.UsageTagFlags.Building;
                    break;
                case Piece.PieceCategory.Furniture:
                    usage = Piece.UsageTagFlags.Workbench;
                    break;
                case Piece.PieceCategory.Food:
                    return Piece.UsageTagFlags.Smelter;
                case Piece.PieceCategory.Meads:
                    return Piece.UsageTagFlags.Fermenter;
                case Piece.PieceCategory.Max:
                    return Piece.UsageTagFlags.Cooking;
                default:
                    usage = Piece.UsageTagFlags.Default;
                    break;
            }

            // A null id becomes empty and adds no name flags; lowercasing makes every later check
            // case-insensitive.
            string n = (prefabId ?? string.Empty).ToLowerInvariant();
            if (usage == Piece.UsageTagFlags.Building)
            {
                // Only the first structural word found applies, in this order: "wood_roof_wall"
                // gets Roof, not Wall.
                if (n.Contains("roof")) usage |= Piece.UsageTagFlags.Roof;
                else if (n.Contains("floor")) usage |= Piece.UsageTagFlags.Floor;
                else if (n.Contains("wall")) usage |= Piece.UsageTagFlags.Wall;
                else if (n.Contains("stair") || n.Contains("ladder")) usage |= Piece.UsageTagFlags.NoGrid;
                else if (n.Contains("door")) usage |= Piece.UsageTagFlags.Door;
                else if (n.Contains("gate")) usage |= Piece.UsageTagFlags.Gate;
            }
            // These checks are independent and run for every category that reaches here, including
            // Default, so "torch_chest_pile" gets Fireplace, Container and StoneWood together.
            if (n.Contains("lantern") || n.Contains("torch") || n.Contains("light")) usage |= Piece.UsageTagFlags.Fireplace;
            if (n.Contains("chest") || n.Contains("crate")) usage |= Piece.UsageTagFlags.Container;
            if (n.Contains("rug") || n.Contains("banner")) usage |= Piece.UsageTagFlags.Banner;
            if (n.Contains("stack") || n.Contains("pile")) usage |= Piece.UsageTagFlags.StoneWood;
            return usage;
        }
    }
}
