/*
 * Rewrites build-piece prefabs: for each prefab passed in through ApplySingle, EditBuildPiece
 * picks a branch by the prefab's name and changes its crafting station, category, text tokens,
 * fuel, growth times or container contents, and replaces or extends its build cost. Costs are not
 * written to the Piece directly. BeginPiece, ResetResources and the AddResources helpers collect
 * requirements in a buffer held by the builder, and CommitResources writes that buffer to the
 * piece in one step, or disables the piece when any requested item could not be resolved or had a
 * bad amount. Item lookups go through ContentResolver, and each miss is reported to
 * MissingItemFallbackRegistry. Prepare is a separate setup step that records the scene's prefab
 * list and asks ContentResolver to prepare the object database.
 */
using System.Collections.Generic;
using Brivovel.Crafting;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Brivovel.Building;

/// <summary>
/// The pending cost lives in instance fields, not in locals. Edits of two different pieces
/// interleaved on one instance would therefore restart and clear each other's buffer, because
/// EnsurePieceBuffer and ResetResources rebind the buffer whenever they see a different piece.
/// </summary>
public class BuildPieceBuilder
{
    /// <summary>
    /// Holds the scene's prefab list as captured by Prepare. It stays null until Prepare is called
    /// with a non-null scene whose prefab list is also non-null.
    /// </summary>
    private List<GameObject> scenePrefabs;

    /// <summary>
    /// Returns without any change when either the scene or its prefab list is null. In that case
    /// the object database is not prepared either, and scenePrefabs keeps whatever value it had
    /// before. Otherwise the list reference itself is stored, so later changes to the scene's list
    /// are visible through the field.
    /// </summary>
    public void Prepare(ZNetScene zNetScene)
    {
        if (zNetScene == null || zNetScene.m_prefabs == null)
        {
            return;
        }

        scenePrefabs = zNetScene.m_prefabs;
        // Passes the current ObjectDB instance with false as the second argument. ContentResolver
        // is the same resolver that FindItem, CreateRequirement and FindItemDrop use later, so
        // this call runs before any of those lookups that follow a Prepare.
        ContentResolver.PrepareObjectDb(ObjectDB.instance, false);
    }

    /// <summary>
    /// Entry point for each prefab. A null context, a context without a prefab, or a prefab whose
    /// context yields no Piece component is skipped silently: no buffer state is touched and
    /// nothing is logged.
    /// </summary>
    internal void ApplySingle(PrefabEditContext context)
    {
        if (context == null || context.Prefab == null)
        {
            return;
        }

        Piece piece = context.Get<Piece>();
        if (piece == null)
        {
            return;
        }

        EditBuildPiece(context.Prefab, piece);
    }

    /// <summary>
    /// Applies all changes for one piece in a fixed order. It binds the cost buffer to the piece,
    /// remaps a plain workbench requirement, runs either the banner branch or the name switch, then
    /// calls CommitResources and finally the category service. A name that matches no case still
    /// goes through the remap, the commit and the category service. The commit leaves its resources
    /// untouched because nothing was buffered.
    /// </summary>
    private void EditBuildPiece(GameObject gameObject, Piece piece)
    {
        if (gameObject == null || piece == null)
        {
            return;
        }
        // Binds the buffer to this piece and clears any leftovers. Requirements that were queued
        // for an earlier piece and never committed are dropped here, not written onto this one.
        BeginPiece(piece);
        // Any piece whose station has the same name as the mapped workbench is moved to the heavy
        // workbench before the switch runs. The switch runs afterwards, so a case that sets the
        // workbench again ends with the workbench. This covers the workbench extensions, the
        // ships, the torches and the raw wood pieces. A case that sets null or another station
        // overrides the remap, and unmatched names keep the heavy workbench. A piece with no
        // station is never remapped.
        if (piece.m_craftingStation != null && piece.m_craftingStation.name == TableMapper.workbench.name)
        {
            SetStation(piece, TableMapper.heavyWorkbench);
        }

        // Banner variants get a fixed four-item cost and return before the switch. They use
        // AddResourcesExact, which resolves each item straight to its ItemDrop and reports
        // failures as warnings rather than debug lines.
        if (IsAuthoredBanner(gameObject.name))
        {
            // Clears the banner's existing cost first, so the four items below make up its whole
            // cost rather than being appended to it.
            ResetResources(piece);
            AddResourcesExact(piece, "DyeKit_bal", 1);
            AddResourcesExact(piece, "FineWood", 2);
            AddResourcesExact(piece, "LeatherScraps", 3);
            AddResourcesExact(piece, "StrawThread_bal", 3);
            // Committed here because the return below skips the common commit at the end of the
            // method. If any of the four items failed to resolve, the banner is disabled rather
            // than given a partial cost.
            CommitResources();
            // Called on this path too, so banners go through the same final category step as every
            // other piece.
            BuildPieceCategoryService.Apply(gameObject, piece);
            return;
        }

        // Dispatches on the exact prefab name, case-sensitively, so a name with any suffix matches
        // no case. Most cases call ResetResources and then AddResources, which replaces the whole
        // cost. The order of ResetResources relative to SetStation or category changes does not
        // matter, because they touch different state. An AddResources that should be part of a
        // fresh cost must come after ResetResources, or the reset will clear it.
        switch (gameObject.name)
        {
            // Both waymarker variants get the stonecutter, which overrides any workbench remap,
            // and a cost of 7 Stone only.
            case "waymarker1_bal":
            case "waymarker2_bal":
                SetStation(piece, TableMapper.stoneCutter);
                piece.m_category = Piece.PieceCategory.Misc;
                ResetResources(piece);
                AddResources(piece, "Stone", 7);
                break;
            // The standing lantern is a Furniture piece built at the forge. Its cost is four
            // items, led by 12 CupronickelPlate_bal and 16 BronzeNails.
            case "cupronickel_lantern_standing_bal":
                SetStation(piece, TableMapper.forge);
                ResetResources(piece);
                piece.m_category = Piece.PieceCategory.Furniture;
                AddResources(piece, "CupronickelPlate_bal", 12);
                AddResources(piece, "GreydwarfEye", 6);
                AddResources(piece, "Thunderstone", 1);
                AddResources(piece, "BronzeNails", 16);
                break;
            // Besides its cost, this piece gets name and description token strings, the Furniture
            // category, one point of comfort in the group that BrivovelComfortGroup returns for
            // "Fire", and a Fireplace fuel setup.
            case "piece_beeswaxcandle_bal":
                piece.m_name = "$tag_piece_beeswaxcandle_bal";
                piece.m_description = "$tag_piece_beeswaxcandle_bal_description";
                piece.m_category = Piece.PieceCategory.Furniture;
                piece.m_comfort = 1;
                piece.m_comfortGroup = BrivovelComfortGroup.GetGroup("Fire");
                SetStation(piece, TableMapper.workbench);
                ResetResources(piece);
                AddResources(piece, "BeeWax_bal", 1);
                AddResources(piece, "CandleWick", 1);
                // The fire starts empty and holds at most 4 Resin at 1800 seconds each, so a full
                // load lasts 4 × 1800 = 7200 seconds. If the prefab has no Fireplace or Resin
                // cannot be found, SetCampfire logs and leaves the fire as it was, while the cost
                // above still applies.
                SetCampfire(piece, "Resin", 0, 4, 1800f);
                break;
            // Built at the forge for 2 Cupronickel_bal, 4 FineWood and 1 Amber.
            case "guard_stone":
                SetStation(piece, TableMapper.forge);
                ResetResources(piece);
                AddResources(piece, "Cupronickel_bal", 2);
                AddResources(piece, "FineWood", 4);
                AddResources(piece, "Amber", 1);
                break;
            // Main stations such as this one drop their station requirement and cost a single
            // bundle item. The same pattern appears further down for the stonecutter, cart,
            // artisan station, blackforge, fletcher, heavy workbench, metalworks, runeforge, swamp
            // hut and portals.
            case "forge":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "BundleForgeBench_bal", 1);
                break;
            case "piece_stonecutter":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "BundleStoncutterBench_bal", 1);
                break;
            // Moved to the Crafting category and the heavy workbench, with a five-item cost that
            // includes a single Silkworms_bal.
            case "piece_silknest_bal":
                SetStation(piece, TableMapper.heavyWorkbench);
                piece.m_category = Piece.PieceCategory.Crafting;
                ResetResources(piece);
                AddResources(piece, "DarkSteel_bal", 5);
                AddResources(piece, "Stone", 10);
                AddResources(piece, "Root", 10);
                AddResources(piece, "Silkworms_bal", 1);
                AddResources(piece, "Bloodfruit_bal", 10);
                break;
            // The ceiling brazier and the two dvergr lanterns below take a BrassChain_bal each;
            // the lanterns differ only in their Copper count, 2 or 3.
            case "piece_brazierceiling01":
                SetStation(piece, TableMapper.forge);
                ResetResources(piece);
                AddResources(piece, "Bronze", 3);
                AddResources(piece, "BrassChain_bal", 1);
                AddResources(piece, "Coal", 2);
                break;
            case "piece_dvergr_lantern":
                SetStation(piece, TableMapper.blackforge);
                ResetResources(piece);
                AddResources(piece, "Lantern", 1);
                AddResources(piece, "BrassChain_bal", 1);
                AddResources(piece, "Copper", 2);
                break;
            case "piece_dvergr_lantern_pole":
                SetStation(piece, TableMapper.blackforge);
                ResetResources(piece);
                AddResources(piece, "Lantern", 1);
                AddResources(piece, "BrassChain_bal", 1);
                AddResources(piece, "Copper", 3);
                break;
            // The scrap smelter and its first extension are both Crafting pieces at the heavy
            // workbench. The extension's cost is higher, at 16 Gabro_bal and 10 DarkSteel_bal
            // among five items.
            case "piece_scrapsmelter_bal":
                piece.m_category = Piece.PieceCategory.Crafting;
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "SurtlingCore", 2);
                AddResources(piece, "Stone", 10);
                AddResources(piece, "Copper", 2);
                AddResources(piece, "Clay_bal", 10);
                break;
            case "scrapsmelter_ext1_bal":
                piece.m_category = Piece.PieceCategory.Crafting;
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "Gabro_bal", 16);
                AddResources(piece, "DarkSteel_bal", 10);
                AddResources(piece, "DragonTear", 1);
                AddResources(piece, "Oil_bal", 5);
                AddResources(piece, "SurtlingCore", 3);
                break;
            // The cart becomes a Misc piece with no station, costing one bundle item.
            case "Cart":
                piece.m_category = Piece.PieceCategory.Misc;
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "BundleCart_bal", 1);
                break;
            // Has no station call, so this piece keeps its prefab station, or the heavy workbench
            // if the remap above matched. The same holds for every case below that only changes
            // resources or category.
            case "piece_waterwell_bal":
                piece.m_category = Piece.PieceCategory.Crafting;
                ResetResources(piece);
                AddResources(piece, "Flint", 8);
                AddResources(piece, "Wood", 8);
                AddResources(piece, "Stone", 18);
                AddResources(piece, "StrawThread_bal", 6);
                break;
            case "piece_bathtub":
                piece.m_category = Piece.PieceCategory.Furniture;
                ResetResources(piece);
                AddResources(piece, "WoodBucketWater_bal", 6);
                AddResources(piece, "Tar", 5);
                AddResources(piece, "FineWood", 40);
                AddResources(piece, "Iron", 5);
                break;
            case "piece_spinningwheel":
                piece.m_category = Piece.PieceCategory.Crafting;
                ResetResources(piece);
                AddResources(piece, "LeatherScraps", 4);
                AddResources(piece, "FineWood", 25);
                AddResources(piece, "Cupronickel_bal", 2);
                AddResources(piece, "IronNails", 14);
                break;
            case "windmill":
                piece.m_category = Piece.PieceCategory.Crafting;
                ResetResources(piece);
                AddResources(piece, "Cupronickel_bal", 4);
                AddResources(piece, "Stone", 15);
                AddResources(piece, "Wood", 25);
                AddResources(piece, "IronNails", 33);
                break;
            // The smelter and the charcoal kiln in the next case receive identical four-item
            // costs: 12 Stone, 5 Clay_bal, 5 RoundLog and 4 SurtlingCore.
            case "smelter":
                piece.m_category = Piece.PieceCategory.Crafting;
                ResetResources(piece);
                AddResources(piece, "Stone", 12);
                AddResources(piece, "Clay_bal", 5);
                AddResources(piece, "RoundLog", 5);
                AddResources(piece, "SurtlingCore", 4);
                break;
            case "charcoal_kiln":
                piece.m_category = Piece.PieceCategory.Crafting;
                ResetResources(piece);
                AddResources(piece, "Stone", 12);
                AddResources(piece, "Clay_bal", 5);
                AddResources(piece, "RoundLog", 5);
                AddResources(piece, "SurtlingCore", 4);
                break;
            case "piece_cauldron":
                piece.m_category = Piece.PieceCategory.Crafting;
                ResetResources(piece);
                AddResources(piece, "WoodBucketWater_bal", 3);
                AddResources(piece, "Tin", 9);
                AddResources(piece, "WoodNails_bal", 6);
                AddResources(piece, "StrawThread_bal", 3);
                break;
            // Built at the forge in the Crafting category for 2 each of ClayBrick_bal, FineWood,
            // Brass_bal and SurtlingCore, plus 5 Iron.
            case "distillery_bal":
                piece.m_category = Piece.PieceCategory.Crafting;
                SetStation(piece, TableMapper.forge);
                ResetResources(piece);
                AddResources(piece, "Iron", 5);
                AddResources(piece, "ClayBrick_bal", 2);
                AddResources(piece, "FineWood", 2);
                AddResources(piece, "Brass_bal", 2);
                AddResources(piece, "SurtlingCore", 2);
                break;
            case "herbPlanter_bal":
                ResetResources(piece);
                AddResources(piece, "FineWood", 5);
                AddResources(piece, "EnrichedSoil_bal", 2);
                AddResources(piece, "TrophyGreydwarf", 1);
                break;
            // Turns the piece off without touching its resources. Nothing is buffered, so
            // CommitResources leaves the existing cost in place. m_enabled stays false because the
            // commit only ever sets it to false and never back to true.
            case "meadketll_ext1_bal":
                piece.m_enabled = false;
                piece.m_isUpgrade = false;
                piece.m_craftingStation = null;
                break;
            // The jug's only cost is 10 MeadTasty_bal, and its station is left as it was.
            case "mead_jug_bal":
                ResetResources(piece);
                AddResources(piece, "MeadTasty_bal", 10);
                break;
            // The alchemy lab is built at the shaman table station from 16 FineWood, 5 Brass_bal,
            // 12 GreydwarfEye and 3 ClayPot_bal.
            case "piece_alchemylab_bal":
                SetStation(piece, TableMapper.shamantable);
                ResetResources(piece);
                AddResources(piece, "FineWood", 16);
                AddResources(piece, "Brass_bal", 5);
                AddResources(piece, "GreydwarfEye", 12);
                AddResources(piece, "ClayPot_bal", 3);
                break;
            // The first three alchemy extensions share one pattern: the Crafting category, the
            // mead cauldron station and the upgrade flag set to true, each with its own four-item
            // cost.
            case "alchemy_ext1_bal":
                piece.m_category = Piece.PieceCategory.Crafting;
                SetStation(piece, TableMapper.meadCauldron);
                piece.m_isUpgrade = true;
                ResetResources(piece);
                AddResources(piece, "Iron", 5);
                AddResources(piece, "ElderBark", 10);
                AddResources(piece, "Guck", 4);
                AddResources(piece, "FineWood", 6);
                break;
            case "alchemy_ext2_bal":
                piece.m_category = Piece.PieceCategory.Crafting;
                SetStation(piece, TableMapper.meadCauldron);
                piece.m_isUpgrade = true;
                ResetResources(piece);
                AddResources(piece, "Silver", 6);
                AddResources(piece, "Obsidian", 6);
                AddResources(piece, "Crystal", 4);
                AddResources(piece, "FineWood", 8);
                break;
            case "alchemy_ext3_bal":
                piece.m_category = Piece.PieceCategory.Crafting;
                SetStation(piece, TableMapper.meadCauldron);
                piece.m_isUpgrade = true;
                ResetResources(piece);
                AddResources(piece, "BlackMarble", 10);
                AddResources(piece, "YggdrasilWood", 12);
                AddResources(piece, "Sap", 5);
                AddResources(piece, "Eitr", 4);
                break;
            // Disabled in the same way as meadketll_ext1_bal. In addition, the prefab's
            // StationExtension, if it has one, gets its station link set to null.
            case "alchemy_ext4_bal":
                piece.m_enabled = false;
                piece.m_isUpgrade = false;
                piece.m_craftingStation = null;
                SetStationExtension(gameObject, null);
                break;
            // The aging barrel is built at the shaman table station in the Crafting category,
            // costing 16 FineWood, 4 Brass_bal, 4 Nickel_bal and 8 Resin.
            case "AgingBarrel_bal":
                piece.m_category = Piece.PieceCategory.Crafting;
                SetStation(piece, TableMapper.shamantable);
                ResetResources(piece);
                AddResources(piece, "FineWood", 16);
                AddResources(piece, "Brass_bal", 4);
                AddResources(piece, "Nickel_bal", 4);
                AddResources(piece, "Resin", 8);
                break;
            case "piece_MeadCauldron":
                piece.m_category = Piece.PieceCategory.Crafting;
                ResetResources(piece);
                AddResources(piece, "WoodBucketWater_bal", 2);
                AddResources(piece, "Cupronickel_bal", 3);
                AddResources(piece, "Bronze", 3);
                AddResources(piece, "LeatherScraps", 4);
                break;
            // The exploration service adjusts the prefab itself before the cost is rebuilt. Both
            // names share the same 15 Stone and 1 SurtlingCore cost.
            case "RuneStone_custom_bal":
            case "Vegvisir_Custom_bal":
                Brivovel.Features.Exploration.CustomExplorationPrefabService.Apply(gameObject);
                ResetResources(piece);
                AddResources(piece, "Stone", 15);
                AddResources(piece, "SurtlingCore", 1);
                break;
            // The whistle item is the only cost and no station is required. The description token
            // is replaced, but the name token is left as it is on the prefab.
            case "Haldor_BASE_bal":
                piece.m_description = "$tag_haldor_base_bal_description";
                piece.m_category = Piece.PieceCategory.Misc;
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "HaldorWhistle_bal", 1);
                break;
            case "Hildir_BASE_bal":
                piece.m_description = "$tag_hildir_base_bal_description";
                piece.m_category = Piece.PieceCategory.Misc;
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "HildirWhistle_bal", 1);
                break;
            // The shaman table and its four extensions are all Crafting pieces built at the heavy
            // workbench. Each calls ResetResources before SetStation, which works because neither
            // call touches the other's state.
            case "piece_shamantable_bal":
                piece.m_category = Piece.PieceCategory.Crafting;
                ResetResources(piece);
                SetStation(piece, TableMapper.heavyWorkbench);
                AddResources(piece, "FineWood", 16);
                AddResources(piece, "WatcherHeart_bal", 1);
                AddResources(piece, "GreydwarfEye", 10);
                AddResources(piece, "Nickel_bal", 12);
                break;
            case "shamantable_ext1_bal":
                piece.m_category = Piece.PieceCategory.Crafting;
                ResetResources(piece);
                SetStation(piece, TableMapper.heavyWorkbench);
                AddResources(piece, "Feathers", 10);
                AddResources(piece, "Thistle", 3);
                AddResources(piece, "StrawThread_bal", 10);
                AddResources(piece, "BoneFragments", 10);
                break;
            case "shamantable_ext2_bal":
                piece.m_category = Piece.PieceCategory.Crafting;
                ResetResources(piece);
                SetStation(piece, TableMapper.heavyWorkbench);
                AddResources(piece, "Brass_bal", 10);
                AddResources(piece, "ClayPot_bal", 3);
                AddResources(piece, "RoundLog", 5);
                AddResources(piece, "MeadBase_Minor_bal", 2);
                break;
            case "shamantable_ext3_bal":
                piece.m_category = Piece.PieceCategory.Crafting;
                ResetResources(piece);
                SetStation(piece, TableMapper.heavyWorkbench);
                AddResources(piece, "Iron", 5);
                AddResources(piece, "FineWood", 10);
                AddResources(piece, "CarvedDeerSkull_bal", 1);
                AddResources(piece, "CorruptedEitr_bal", 2);
                AddResources(piece, "LeatherScraps", 15);
                break;
            case "shamantable_ext4_bal":
                piece.m_category = Piece.PieceCategory.Crafting;
                ResetResources(piece);
                SetStation(piece, TableMapper.heavyWorkbench);
                AddResources(piece, "Iron", 5);
                AddResources(piece, "ElderBark", 20);
                AddResources(piece, "Root", 10);
                AddResources(piece, "SoulCore_bal", 1);
                AddResources(piece, "Ectoplasm", 10);
                break;
            // The prep table keeps its station and costs 1 Feaster, 8 Nickel_bal, 10 LeatherScraps
            // and 10 RoundLog.
            case "piece_preptable":
                piece.m_category = Piece.PieceCategory.Crafting;
                ResetResources(piece);
                AddResources(piece, "Feaster", 1);
                AddResources(piece, "Nickel_bal", 8);
                AddResources(piece, "LeatherScraps", 10);
                AddResources(piece, "RoundLog", 10);
                break;
            // A stonecutter-built floor costing 5 MagmaStone_bal, filed under the stonecutter
            // building category.
            case "magmastone_floor_2x2":
                SetStation(piece, TableMapper.stoneCutter);
                ResetResources(piece);
                AddResources(piece, "MagmaStone_bal", 5);
                piece.m_category = Piece.PieceCategory.BuildingStonecutter;
                break;
            // Sets the workbench explicitly, so the heavy-workbench remap above does not stick for
            // this piece.
            case "piece_torch_wall_bal":
                SetStation(piece, TableMapper.workbench);
                ResetResources(piece);
                AddResources(piece, "Torch", 1);
                AddResources(piece, "Resin", 2);
                AddResources(piece, "Flint", 1);
                AddResources(piece, "Wood", 2);
                piece.m_category = Piece.PieceCategory.Furniture;
                break;
            // Only the station changes. The prefab's cost is kept because nothing is buffered, so
            // the commit leaves m_resources as it was.
            case "piece_groundtorch_wood":
                SetStation(piece, TableMapper.workbench);
                break;
            // Raw stone pieces are all built at the heavy workbench and scale their Stone cost
            // with size. The cube takes 2, the 2x2 floor and wall take 3, the 2x4 wall takes 5,
            // and the big beam and pole take 2, with the small ones taking 1. Flint and Clay_bal
            // follow the same pattern.
            case "rawstone_cube_bal":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "Stone", 2);
                AddResources(piece, "Clay_bal", 1);
                AddResources(piece, "Flint", 1);
                piece.m_category = Piece.PieceCategory.BuildingStonecutter;
                break;
            case "rawstone_floor_2x2_bal":
            case "rawstone_Wall_2x2_bal":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "Stone", 3);
                AddResources(piece, "Flint", 2);
                AddResources(piece, "Clay_bal", 2);
                piece.m_category = Piece.PieceCategory.BuildingStonecutter;
                break;
            case "rawstone_Wall_2x4_bal":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "Stone", 5);
                AddResources(piece, "Flint", 4);
                AddResources(piece, "Clay_bal", 2);
                piece.m_category = Piece.PieceCategory.BuildingStonecutter;
                break;
            case "rawstone_big_beam_bal":
            case "rawstone_big_pole_bal":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "Stone", 2);
                AddResources(piece, "Flint", 2);
                AddResources(piece, "Clay_bal", 1);
                piece.m_category = Piece.PieceCategory.BuildingStonecutter;
                break;
            case "rawstone_beam_bal":
            case "rawstone_pole_bal":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "Stone", 1);
                AddResources(piece, "Flint", 1);
                AddResources(piece, "Clay_bal", 1);
                piece.m_category = Piece.PieceCategory.BuildingStonecutter;
                break;
            // The mage table and its extension are built at the shaman table station. The table
            // costs 20 YggdrasilWood and 6 WispCore_bal, and the extension costs 3 BlackCore, with
            // Eitr in both.
            case "piece_magetable":
                SetStation(piece, TableMapper.shamantable);
                ResetResources(piece);
                AddResources(piece, "BlackMetal", 5);
                AddResources(piece, "YggdrasilWood", 20);
                AddResources(piece, "WispCore_bal", 6);
                AddResources(piece, "Eitr", 5);
                AddResources(piece, "Lead_bal", 5);
                break;
            case "piece_magetable_ext":
                SetStation(piece, TableMapper.shamantable);
                ResetResources(piece);
                AddResources(piece, "BlackMarble", 10);
                AddResources(piece, "YggdrasilWood", 5);
                AddResources(piece, "BlackCore", 3);
                AddResources(piece, "Eitr", 5);
                break;
            // The eitr refinery is built at the ironworks from five items, including 1 DragonTear
            // and 10 Lead_bal.
            case "eitrrefinery":
                SetStation(piece, TableMapper.ironworks);
                ResetResources(piece);
                AddResources(piece, "BlackMetal", 5);
                AddResources(piece, "YggdrasilWood", 10);
                AddResources(piece, "BlackMarble", 10);
                AddResources(piece, "DragonTear", 1);
                AddResources(piece, "Lead_bal", 10);
                break;
            // The oil press is a Crafting piece at the forge, and at 33 BronzeNails it has one of
            // the larger nail counts here.
            case "oilpress_bal":
                SetStation(piece, TableMapper.forge);
                ResetResources(piece);
                AddResources(piece, "FineWood", 10);
                AddResources(piece, "Nickel_bal", 4);
                AddResources(piece, "BronzeNails", 33);
                AddResources(piece, "RoundLog", 16);
                piece.m_category = Piece.PieceCategory.Crafting;
                break;
            // These four workbench extensions only get their station set back to the workbench,
            // which undoes the remap. ext4 has its own case further down, with the heavy workbench
            // and a new cost.
            case "piece_workbench_ext5":
            case "piece_workbench_ext1":
            case "piece_workbench_ext3":
            case "piece_workbench_ext2":
                SetStation(piece, TableMapper.workbench);
                break;
            // This extension keeps the workbench, gets a new description token and the Crafting
            // category, and costs 2 HardAntler, 4 Wood, 22 WoodNails_bal and 4 StrawThread_bal.
            case "workbench_ext5_bal":
                SetStation(piece, TableMapper.workbench);
                ResetResources(piece);
                piece.m_description = "$tag_workbench_ext5_bal_description";
                AddResources(piece, "HardAntler", 2);
                AddResources(piece, "Wood", 4);
                AddResources(piece, "WoodNails_bal", 22);
                AddResources(piece, "StrawThread_bal", 4);
                piece.m_category = Piece.PieceCategory.Crafting;
                break;
            // Both dvergr stake pieces are only moved to the heavy workbench; their costs are
            // kept.
            case "piece_dvergr_sharpstakes":
            case "piece_dvergr_stake_wall":
                SetStation(piece, TableMapper.heavyWorkbench);
                break;
            // The leather rack and the sawmill below both rebuild their costs. The rack is built
            // at the heavy workbench and the sawmill at the ironworks.
            case "piece_leatherRack_bal":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "FineWood", 14);
                AddResources(piece, "BronzeNails", 16);
                AddResources(piece, "LeatherScraps", 10);
                AddResources(piece, "StrawThread_bal", 8);
                break;
            case "piece_sawmill_bal":
                SetStation(piece, TableMapper.ironworks);
                ResetResources(piece);
                AddResources(piece, "HardWood_bal", 12);
                AddResources(piece, "BronzeNails", 34);
                AddResources(piece, "Iron", 6);
                AddResources(piece, "StrawThread_bal", 6);
                break;
            // The wooden chest is built at the heavy workbench for 8 Wood and 18 WoodNails_bal.
            // The raw wood chest in the next case stays at the workbench and costs 6 Wood.
            case "piece_chest_wood":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "Wood", 8);
                AddResources(piece, "WoodNails_bal", 18);
                break;
            case "piece_chest_raw_wood_bal":
                SetStation(piece, TableMapper.workbench);
                ResetResources(piece);
                AddResources(piece, "Wood", 6);
                break;
            // Raw wood pieces are all built at the workbench and cost only Wood. Beams, poles and
            // the 1 m wall take 1, fences, floors, 2 m walls and roofs take 2, and the door and
            // stair take 3 and also move to the workbench building category.
            case "raw_wood_beam_bal":
            case "raw_wood_beam_26_bal":
            case "raw_wood_beam_45_bal":
            case "raw_wood_pole_bal":
            case "raw_woodwall_1m_bal":
                SetStation(piece, TableMapper.workbench);
                ResetResources(piece);
                AddResources(piece, "Wood", 1);
                break;
            case "raw_wood_door_bal":
            case "raw_wood_stair_bal":
                SetStation(piece, TableMapper.workbench);
                ResetResources(piece);
                piece.m_category = Piece.PieceCategory.BuildingWorkbench;
                AddResources(piece, "Wood", 3);
                break;
            case "raw_wood_fence_bal":
            case "raw_woodwall_2m_bal":
            case "raw_wood_floor_bal":
                SetStation(piece, TableMapper.workbench);
                ResetResources(piece);
                AddResources(piece, "Wood", 2);
                break;
            case "raw_wood_roof_top_bal":
                SetStation(piece, TableMapper.workbench);
                ResetResources(piece);
                AddResources(piece, "Wood", 2);
                break;
            case "raw_wood_wallroof_45_bal":
            case "raw_wood_roof_45d_top_cap_bal":
            case "raw_wood_roof_45d_top_cap2_bal":
            case "raw_wood_roof_45d_icorner_bal":
            case "raw_wood_roof_45d_top_bal":
            case "raw_wood_roof_45d_bal":
            case "raw_wood_roof_45d_corner_bal":
                SetStation(piece, TableMapper.workbench);
                ResetResources(piece);
                AddResources(piece, "Wood", 2);
                break;
            // The raw wood bed is Furniture at the workbench, made from 5 Straw_bal only.
            case "rawood_bed_bal":
                SetStation(piece, TableMapper.workbench);
                ResetResources(piece);
                piece.m_category = Piece.PieceCategory.Furniture;
                AddResources(piece, "Straw_bal", 5);
                break;
            // Chairs, the bench and the table move to the heavy workbench. Each costs FineWood
            // plus WoodNails_bal: 18 nails for chair02 and 8 for the others, with chair03 also
            // taking 1 Tar.
            case "piece_chair02":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "FineWood", 3);
                AddResources(piece, "WoodNails_bal", 18);
                break;
            case "piece_chair":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "FineWood", 2);
                AddResources(piece, "WoodNails_bal", 8);
                break;
            case "piece_chair03":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "FineWood", 3);
                AddResources(piece, "Tar", 1);
                AddResources(piece, "WoodNails_bal", 8);
                break;
            case "piece_bench01":
            case "piece_table":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "FineWood", 5);
                AddResources(piece, "WoodNails_bal", 8);
                break;
            // The door and gate are built at the heavy workbench; the gate costs twice as much as
            // the door, 10 Wood and 8 nails against 5 and 4.
            case "wood_door":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "Wood", 5);
                AddResources(piece, "WoodNails_bal", 4);
                break;
            case "wood_gate":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "Wood", 10);
                AddResources(piece, "WoodNails_bal", 8);
                break;
            // This workbench extension takes the heavy workbench and a four-item cost that
            // includes 10 HardWood_bal.
            case "piece_workbench_ext4":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "Flint", 12);
                AddResources(piece, "Iron", 5);
                AddResources(piece, "BronzeNails", 12);
                AddResources(piece, "HardWood_bal", 10);
                break;
            case "wood_stair":
            case "wood_stepladder":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "Wood", 3);
                AddResources(piece, "WoodNails_bal", 8);
                break;
            // Both item stand orientations cost 2 FineWood and 2 WoodNails_bal at the heavy
            // workbench.
            case "itemstand":
            case "itemstandh":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "FineWood", 2);
                AddResources(piece, "WoodNails_bal", 2);
                break;
            // Decorative piles and stacks need no station and cost a fixed amount of the material
            // they show, mostly 30. Only some of them also set the Misc category.
            case "skull_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "TrophySkeleton", 10);
                break;
            case "whitemarble_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "WhiteMarble_bal", 30);
                break;
            case "gabro_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Gabro_bal", 30);
                break;
            case "charredbone_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "CharredBone", 30);
                break;
            case "guck_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Guck", 30);
                break;
            // The two carved decorations move to the heavy workbench and cost 5 FineWood each,
            // with the raven also taking 1 Tar.
            case "darkwood_raven":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "FineWood", 5);
                AddResources(piece, "Tar", 1);
                break;
            case "wood_dragon1":
                SetStation(piece, TableMapper.heavyWorkbench);
                ResetResources(piece);
                AddResources(piece, "FineWood", 5);
                break;
            case "ooze_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Ooze", 30);
                break;
            case "piece_artisanstation":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "BundleArtisanBench_bal", 1);
                break;
            // The wisp lure keeps its station and gets a four-item cost led by one YagluthDrop.
            case "piece_wisplure":
                ResetResources(piece);
                AddResources(piece, "YagluthDrop", 1);
                AddResources(piece, "Stone", 5);
                AddResources(piece, "Flint", 5);
                AddResources(piece, "Ectoplasm", 5);
                break;
            // The oven is built at the forge; the blast furnace in the case below is built at the
            // ironworks and needs a DragonTear.
            case "piece_oven":
                SetStation(piece, TableMapper.forge);
                ResetResources(piece);
                AddResources(piece, "BronzeNails", 12);
                AddResources(piece, "Nickel_bal", 10);
                AddResources(piece, "FineWood", 10);
                AddResources(piece, "Stone", 15);
                AddResources(piece, "SurtlingCore", 2);
                break;
            case "blastfurnace":
                SetStation(piece, TableMapper.ironworks);
                ResetResources(piece);
                AddResources(piece, "DragonTear", 1);
                AddResources(piece, "Iron", 10);
                AddResources(piece, "Lead_bal", 5);
                AddResources(piece, "Stone", 15);
                AddResources(piece, "SurtlingCore", 4);
                break;
            // Ship prefabs only get the workbench as their station; their costs are kept.
            case "Karve":
            case "Raft":
            case "Trailership":
            case "VikingShip":
            case "VikingShip_Ashlands":
                SetStation(piece, TableMapper.workbench);
                break;
            // Gets a new cost with no station call, so its station is whatever the prefab or the
            // remap left.
            case "artisan_ext1":
                ResetResources(piece);
                AddResources(piece, "DarkSteel_bal", 4);
                AddResources(piece, "BronzeNails", 16);
                AddResources(piece, "HardWood_bal", 6);
                AddResources(piece, "BlackMarble", 6);
                break;
            case "blackforge":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "BundleBlackforgeBench_bal", 1);
                break;
            // The vise extension keeps its station and costs four items, including 2
            // MechanicalSpring.
            case "blackforge_ext2_vise":
                ResetResources(piece);
                AddResources(piece, "IronNails", 24);
                AddResources(piece, "Brass_bal", 5);
                AddResources(piece, "BlackMetal", 3);
                AddResources(piece, "MechanicalSpring", 2);
                break;
            // The fermenter is built at the heavy workbench from five items, with 20 FineWood as
            // the largest share.
            case "fermenter":
                ResetResources(piece);
                SetStation(piece, TableMapper.heavyWorkbench);
                AddResources(piece, "WoodNails_bal", 16);
                AddResources(piece, "FineWood", 20);
                AddResources(piece, "Brass_bal", 4);
                AddResources(piece, "Resin", 15);
                AddResources(piece, "LeatherScraps", 8);
                break;
            // The forge extensions get a new cost but no station call. They keep the prefab's
            // station, unless it was the workbench, in which case the remap gives them the heavy
            // workbench.
            case "forge_ext1":
                ResetResources(piece);
                AddResources(piece, "RoundLog", 6);
                AddResources(piece, "BronzeNails", 24);
                AddResources(piece, "BrassChain_bal", 4);
                AddResources(piece, "DeerHide", 6);
                break;
            case "forge_ext2":
                ResetResources(piece);
                AddResources(piece, "Nickel_bal", 3);
                AddResources(piece, "RoundLog", 3);
                AddResources(piece, "BronzeNails", 8);
                break;
            case "forge_ext4":
                ResetResources(piece);
                AddResources(piece, "BronzeNails", 8);
                AddResources(piece, "RoundLog", 4);
                AddResources(piece, "Iron", 16);
                AddResources(piece, "Resin", 5);
                break;
            case "forge_ext6":
                ResetResources(piece);
                AddResources(piece, "HardWood_bal", 4);
                AddResources(piece, "Iron", 4);
                AddResources(piece, "Brass_bal", 4);
                AddResources(piece, "WoodNails_bal", 16);
                break;
            // Both chest variants need no station. The blackmetal chest adds BlackMetal, IronNails
            // and Tar to its HardWood_bal.
            case "piece_chest_blackmetal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "HardWood_bal", 4);
                AddResources(piece, "IronNails", 12);
                AddResources(piece, "BlackMetal", 4);
                AddResources(piece, "Tar", 2);
                break;
            case "piece_chest":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "HardWood_bal", 5);
                AddResources(piece, "Iron", 2);
                AddResources(piece, "BronzeNails", 8);
                break;
            // The single iron rack is free of any station and costs 1 Chain and 2 Iron.
            case "piece_singleIronRack_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "Chain", 1);
                AddResources(piece, "Iron", 2);
                break;
            case "piece_cookingstation_iron":
                ResetResources(piece);
                AddResources(piece, "Nickel_bal", 2);
                AddResources(piece, "Chain", 2);
                AddResources(piece, "Iron", 2);
                AddResources(piece, "BronzeNails", 8);
                break;
            // The cooking station above and the three cauldron extensions get new costs but keep
            // their station.
            case "cauldron_ext3_butchertable":
                ResetResources(piece);
                AddResources(piece, "HardWood_bal", 3);
                AddResources(piece, "ElderBark", 3);
                AddResources(piece, "FineWood", 3);
                AddResources(piece, "Silver", 3);
                AddResources(piece, "Iron", 3);
                break;
            case "cauldron_ext4_pots":
                ResetResources(piece);
                AddResources(piece, "HardWood_bal", 6);
                AddResources(piece, "Cupronickel_bal", 4);
                AddResources(piece, "BlackMetal", 4);
                AddResources(piece, "Brass_bal", 4);
                break;
            case "cauldron_ext5_mortarandpestle":
                ResetResources(piece);
                AddResources(piece, "HardWood_bal", 6);
                AddResources(piece, "BlackMarble", 6);
                AddResources(piece, "Silver", 3);
                break;
            // The workbench itself needs no station and costs 6 Wood and 3 Stone. SetStation(null)
            // runs after the remap, so the remap has no lasting effect here.
            case "piece_workbench":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Wood", 6);
                AddResources(piece, "Stone", 3);
                break;
            // Saplings need no station. Most cost their seed item plus one to four
            // EnrichedSoil_bal, and some add a second ingredient such as Mycelium_bal, Moss_bal or
            // Eitr.
            case "sapling_eldermushroom_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "BlackTissue_bal", 2);
                AddResources(piece, "Mycelium_bal", 1);
                AddResources(piece, "Eitr", 1);
                AddResources(piece, "EnrichedSoil_bal", 2);
                break;
            case "sapling_Ygg_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "YggTreeSeed_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 2);
                break;
            case "sapling_wettree_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "HangingMossSeeds_bal", 1);
                AddResources(piece, "Moss_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 2);
                break;
            case "sapling_Yew_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "YewSeeds_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 2);
                break;
            case "sapling_twisted_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "RedwoodSeeds_bal", 1);
                break;
            case "sapling_bush_bearberry_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "BasicSeed_bal", 2);
                AddResources(piece, "Bearberry_bal", 2);
                AddResources(piece, "EnrichedSoil_bal", 2);
                break;
            case "sapling_waterlily_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "WaterLilySeeds_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_Ashtree2_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "Torch", 1);
                AddResources(piece, "AshtreeSeeds_bal", 1);
                AddResources(piece, "Eitr", 1);
                AddResources(piece, "EnrichedSoil_bal", 2);
                break;
            case "sapling_barley":
            case "sapling_flax":
            {
                // Only growth time changes here; the braces give the local plant variable its own
                // scope inside the switch. Grow time becomes 5500 seconds with a maximum of 7500,
                // and the existing cost is kept.
                Plant plant = piece.GetComponent<Plant>();
                plant.m_growTime = 5500f;
                plant.m_growTimeMax = 7500f;
                break;
            }
            case "sapling_bush_blackberry_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "BasicSeed_bal", 2);
                AddResources(piece, "Blackberries_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_MushroomBlue_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "MushroomBlue", 1);
                AddResources(piece, "Mycelium_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_MushroomGray_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "GrayMushroom_bal", 1);
                AddResources(piece, "Mycelium_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_MushroomRandom_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "Mycelium_bal", 2);
                AddResources(piece, "EnrichedSoil_bal", 4);
                break;
            case "sapling_mycelium_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "Mycelium_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 3);
                break;
            case "sapling_MushroomRed_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "Mushroom", 1);
                AddResources(piece, "Mycelium_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_MushroomYellow_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "MushroomYellow", 1);
                AddResources(piece, "Mycelium_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_seedonion":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "Onion", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_seedturnip":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "Turnip", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_seedcarrot":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "Carrot", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_Thistle_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "BasicSeed_bal", 1);
                AddResources(piece, "Thistle", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_Dandelion_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "BasicSeed_bal", 1);
                AddResources(piece, "Dandelion", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_bush_blueberry_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "BasicSeed_bal", 2);
                AddResources(piece, "EnrichedSoil_bal", 1);
                AddResources(piece, "Blueberries", 1);
                break;
            case "sapling_bush_raspberry_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "BasicSeed_bal", 2);
                AddResources(piece, "EnrichedSoil_bal", 1);
                AddResources(piece, "Raspberry", 1);
                break;
            // Two pairs of bush saplings share costs: the first two cost 1 BasicSeed_bal and 1
            // Moss_bal, and the "2" variants double both to 2.
            case "sapling_bush_bal":
            case "sapling_bushPlains_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "BasicSeed_bal", 1);
                AddResources(piece, "Moss_bal", 1);
                break;
            case "sapling_bush2_bal":
            case "sapling_bushPlains2_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "BasicSeed_bal", 2);
                AddResources(piece, "Moss_bal", 2);
                break;
            case "sapling_TentaRoot_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "AncientSeed", 1);
                AddResources(piece, "EnrichedSoil_bal", 3);
                AddResources(piece, "TrophyGreydwarf", 1);
                break;
            case "sapling_AcaiTree_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "AcaiSeeds_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_Swamp_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "SwampTreeSeeds_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_Willow_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "WillowSeeds_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_BirchAtumn_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "BirchSeeds", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_Poplar_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "PoplarSeeds_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_Maple_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "MapleSeeds_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_Cypress_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "CypressSeeds_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_AppleTree_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "AppleSeeds_bal", 3);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_Straw_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "StrawSeeds_bal", 1);
                break;
            case "sapling_garlic_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "GarlicSeeds_bal", 1);
                break;
            case "sapling_seedgarlic_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "Garlic_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            case "sapling_Cabbage_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "CabbageSeeds_bal", 1);
                break;
            case "sapling_CabbageSeed_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "CabbageLeaf_bal", 1);
                AddResources(piece, "EnrichedSoil_bal", 1);
                break;
            // A treasure stack costs 99 Peningar_bal; the treasure pile further down costs 999.
            case "treasure_stack_peningar_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Peningar_bal", 99);
                break;
            case "bar_zinc_stack_bal":
            case "zinc_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Zinc_bal", 30);
                break;
            case "bar_cupronickel_stack_bal":
            case "cupronickel_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Cupronickel_bal", 30);
                break;
            case "iron_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Iron", 30);
                break;
            case "nickel_ore_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "NickelOre_bal", 30);
                break;
            case "bar_lead_stack_bal":
            case "lead_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Lead_bal", 30);
                break;
            case "lead_ore_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "LeadOre_bal", 30);
                break;
            case "zinc_ore_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "ZincOre_bal", 30);
                break;
            case "flametal_ore_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "FlametalOreNew", 30);
                break;
            case "flametal_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "FlametalNew", 30);
                break;
            case "bmetal_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "BlackMetal", 30);
                break;
            case "blackmetal_ore_pile_bal":
            case "bmetal_ore_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "BlackMetalOre_bal", 30);
                break;
            // From here on, the ore piles and bar stacks also move to the Misc category.
            case "copper_ore_pile_bal":
            case "bcopper_ore_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "CopperOre", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "biron_ore_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "IronOre", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "silver_ore_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "SilverOre", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "silver_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Silver", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "bar_cobalt_stack_bal":
            case "cobalt_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Cobalt_bal", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "bar_frosteel_stack_bal":
            case "frosteel_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Frosteel_bal", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "bar_darksteel_stack_bal":
            case "darksteel_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "DarkSteel_bal", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "bar_brass_stack_bal":
            case "bellmetal_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Brass_bal", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "bar_aurametal_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Aurametal_bal", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "bar_vanadium_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Vanadium_bal", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "bar_thorium_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Thorium_bal", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "bar_erythium_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Erythium_bal", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "bar_nickel_stack_bal":
            case "nickel_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Nickel_bal", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "bar_eldmetal_stack_bal":
            case "whitemetal_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Eldmetal_bal", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "tin_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Tin", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "copper_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Copper", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "bronze_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Bronze", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "goldbar_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Gold", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "thorium_ore_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "ThoriumOre_bal", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "quartzite_ore_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Quartzite_bal", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "basalt_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "MagmaStone_bal", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "cerium_ore_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "FlametalOre", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            // Explicitly re-enables the piece. If Flametal cannot be resolved, CommitResources
            // runs after this and sets m_enabled back to false, so the item lookup decides the
            // final state.
            case "bar_ancientmetal_stack":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Flametal", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                piece.m_enabled = true;
                break;
            // The hard wood stack and the clay pile cost 50 of their material rather than the 30
            // used by most stacks.
            case "wood_hard_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "HardWood_bal", 50);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "clay_pile_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Clay_bal", 50);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "clay_stack_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "ClayBrick_bal", 30);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            // The rugs are Furniture with no station, costing 8 Moss_bal or 8 Straw_bal; the straw
            // floor takes 10 Straw_bal and the workbench building category.
            case "rug_moss_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Moss_bal", 8);
                piece.m_category = Piece.PieceCategory.Furniture;
                break;
            case "rug_straw_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Straw_bal", 8);
                piece.m_category = Piece.PieceCategory.Furniture;
                break;
            case "straw_floor_2x2_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "Straw_bal", 10);
                piece.m_category = Piece.PieceCategory.BuildingWorkbench;
                break;
            case "bed":
                ResetResources(piece);
                // Assigns the field directly instead of calling SetStation. The effect is the
                // same, because the piece is already known to be non-null at this point.
                piece.m_craftingStation = TableMapper.heavyWorkbench;
                AddResources(piece, "Wood", 3);
                AddResources(piece, "WoodNails_bal", 12);
                AddResources(piece, "Straw_bal", 3);
                AddResources(piece, "LeatherScraps", 2);
                break;
            case "treasure_pile_peningar_bal":
                ResetResources(piece);
                piece.m_category = Piece.PieceCategory.Misc;
                AddResources(piece, "Peningar_bal", 999);
                break;
            case "piece_sapcollector":
                ResetResources(piece);
                // Besides the new cost, sets the sap collector's block radius to 6.
                piece.m_blockRadius = 6f;
                AddResources(piece, "YggdrasilWood", 12);
                AddResources(piece, "BlackMetal", 7);
                AddResources(piece, "DvergrNeedle", 1);
                AddResources(piece, "DrakeSkin_bal", 2);
                break;
            // Standard wood building pieces move to the heavy workbench, and their Wood cost is 1,
            // 2 or 3 by size. Windows add 4 WoodNails_bal and roofs add one Straw_bal.
            case "wood_beam_1":
            case "wood_pole":
            case "wood_floor_1x1":
                ResetResources(piece);
                piece.m_craftingStation = TableMapper.heavyWorkbench;
                AddResources(piece, "Wood", 1);
                break;
            case "wood_wall_quarter":
                ResetResources(piece);
                piece.m_craftingStation = TableMapper.heavyWorkbench;
                AddResources(piece, "Wood", 1);
                break;
            case "wood_window":
                ResetResources(piece);
                piece.m_craftingStation = TableMapper.heavyWorkbench;
                AddResources(piece, "Wood", 4);
                AddResources(piece, "WoodNails_bal", 4);
                break;
            case "wood_beam":
            case "wood_beam_26":
            case "wood_beam_45":
            case "wood_pole2":
                ResetResources(piece);
                piece.m_craftingStation = TableMapper.heavyWorkbench;
                AddResources(piece, "Wood", 2);
                break;
            case "wood_wall_roof_upsidedown":
            case "wood_wall_roof_top_45":
            case "wood_wall_roof_top":
            case "wood_wall_roof_45_upsidedown":
            case "wood_wall_roof_45":
            case "wood_wall_roof":
            case "wood_wall_half":
                ResetResources(piece);
                piece.m_craftingStation = TableMapper.heavyWorkbench;
                AddResources(piece, "Wood", 2);
                break;
            case "woodwall":
            case "wood_floor":
                ResetResources(piece);
                piece.m_craftingStation = TableMapper.heavyWorkbench;
                AddResources(piece, "Wood", 3);
                break;
            // There is no ResetResources here, so EnsurePieceBuffer seeds the buffer with the
            // prefab's existing requirements and the bundle is appended. For example, a prefab
            // that already costs 10 Wood ends up costing 10 Wood plus 1 BundleHut_bal.
            case "piece_swamphut_bal":
                SetStation(piece, null);
                AddResources(piece, "BundleHut_bal", 1);
                piece.m_category = Piece.PieceCategory.Misc;
                break;
            case "wood_roof":
            case "wood_roof_45":
            case "wood_roof_icorner":
            case "wood_roof_icorner_45":
            case "wood_roof_ocorner":
            case "wood_roof_ocorner_45":
            case "wood_roof_top":
            case "wood_roof_top_45":
            case "wood_roof_flat_bal":
                ResetResources(piece);
                piece.m_craftingStation = TableMapper.heavyWorkbench;
                AddResources(piece, "Wood", 3);
                AddResources(piece, "Straw_bal", 1);
                break;
            // The early ballista keeps its station and costs 6 Nickel_bal, 20 FineWood, 33
            // BronzeNails and 10 Resin.
            case "piece_early_ballista_bal":
                ResetResources(piece);
                AddResources(piece, "Nickel_bal", 6);
                AddResources(piece, "FineWood", 20);
                AddResources(piece, "BronzeNails", 33);
                AddResources(piece, "Resin", 10);
                break;
            case "piece_fletcher_bal":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "BundleFletcherBench_bal", 1);
                break;
            // The first three fletcher extensions are built at the fletcher station itself. The
            // fourth, in a later case, uses the workbench.
            case "fletcher_ext1_bal":
                piece.m_craftingStation = TableMapper.fletcher;
                ResetResources(piece);
                AddResources(piece, "Wood", 10);
                AddResources(piece, "WoodNails_bal", 10);
                AddResources(piece, "BoarHide_bal", 5);
                AddResources(piece, "Raspberry", 4);
                break;
            case "fletcher_ext2_bal":
                piece.m_craftingStation = TableMapper.fletcher;
                ResetResources(piece);
                AddResources(piece, "Wood", 20);
                AddResources(piece, "Copper", 5);
                AddResources(piece, "Flint", 8);
                AddResources(piece, "StrawThread_bal", 6);
                break;
            case "fletcher_ext3_bal":
                piece.m_craftingStation = TableMapper.fletcher;
                ResetResources(piece);
                AddResources(piece, "FineWood", 20);
                AddResources(piece, "SharpeningStone", 1);
                AddResources(piece, "BronzeNails", 8);
                AddResources(piece, "Iron", 4);
                break;
            case "fletcher_ext4_bal":
                piece.m_craftingStation = TableMapper.workbench;
                ResetResources(piece);
                AddResources(piece, "FineWood", 10);
                AddResources(piece, "LeatherScraps", 10);
                AddResources(piece, "Flint", 6);
                AddResources(piece, "Resin", 12);
                break;
            // The two small portals differ in station: the stone one is built at the stonecutter
            // and the nature one at the shaman table. Each takes 10 Ectoplasm.
            case "portal_StoneSmall_bal":
                SetStation(piece, TableMapper.stoneCutter);
                ResetResources(piece);
                AddResources(piece, "Flint", 10);
                AddResources(piece, "Ectoplasm", 10);
                AddResources(piece, "GreydwarfEye", 10);
                AddResources(piece, "Stone", 20);
                break;
            case "portal_NatureSmall_bal":
                SetStation(piece, TableMapper.shamantable);
                ResetResources(piece);
                AddResources(piece, "Mushroom", 10);
                AddResources(piece, "Ectoplasm", 10);
                AddResources(piece, "Bearberry_bal", 20);
                AddResources(piece, "HardWood_bal", 20);
                break;
            case "piece_heavy_workbench_bal":
                piece.m_craftingStation = null;
                ResetResources(piece);
                AddResources(piece, "BundleConstructionBench_bal", 1);
                break;
            // The first three heavy workbench extensions are built at the plain workbench. The
            // fourth, in a later case, needs the heavy workbench itself.
            case "heavyworkbench_ext1_bal":
                piece.m_craftingStation = TableMapper.workbench;
                ResetResources(piece);
                AddResources(piece, "FineWood", 10);
                AddResources(piece, "RoundLog", 10);
                AddResources(piece, "Copper", 5);
                AddResources(piece, "BronzeNails", 24);
                break;
            case "heavyworkbench_ext2_bal":
                piece.m_craftingStation = TableMapper.workbench;
                ResetResources(piece);
                AddResources(piece, "RoundLog", 6);
                AddResources(piece, "Bronze", 2);
                AddResources(piece, "WoodNails_bal", 4);
                break;
            case "heavyworkbench_ext3_bal":
                piece.m_craftingStation = TableMapper.workbench;
                ResetResources(piece);
                AddResources(piece, "RoundLog", 10);
                AddResources(piece, "FineWood", 10);
                AddResources(piece, "Brass_bal", 2);
                AddResources(piece, "BronzeNails", 4);
                break;
            case "heavyworkbench_ext4_bal":
                ResetResources(piece);
                piece.m_craftingStation = TableMapper.heavyWorkbench;
                AddResources(piece, "Wood", 8);
                AddResources(piece, "WoodNails_bal", 12);
                AddResources(piece, "StrawThread_bal", 4);
                AddResources(piece, "LeatherScraps", 4);
                break;
            case "piece_metalworks_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "BundleIronworksBench_bal", 1);
                break;
            // All four ironworks extensions are built at the forge, and each includes between 5
            // and 12 DarkSteel_bal.
            case "ironworks_ext1_bal":
                ResetResources(piece);
                piece.m_craftingStation = TableMapper.forge;
                AddResources(piece, "Resin", 10);
                AddResources(piece, "IronNails", 16);
                AddResources(piece, "DarkSteel_bal", 12);
                break;
            case "ironworks_ext2_bal":
                ResetResources(piece);
                piece.m_craftingStation = TableMapper.forge;
                AddResources(piece, "Chain", 2);
                AddResources(piece, "HardWood_bal", 10);
                AddResources(piece, "DarkSteel_bal", 6);
                break;
            case "ironworks_ext3_bal":
                ResetResources(piece);
                piece.m_craftingStation = TableMapper.forge;
                AddResources(piece, "Brass_bal", 5);
                AddResources(piece, "Moss_bal", 20);
                AddResources(piece, "HardWood_bal", 5);
                AddResources(piece, "DarkSteel_bal", 5);
                break;
            case "ironworks_ext4_bal":
                ResetResources(piece);
                piece.m_craftingStation = TableMapper.forge;
                AddResources(piece, "SurtlingCore", 3);
                AddResources(piece, "IronNails", 12);
                AddResources(piece, "Cupronickel_bal", 3);
                AddResources(piece, "DarkSteel_bal", 6);
                break;
            // The two later artisan extensions are built at the forge, each including 5 Blackwood.
            case "artisan_ext2_bal":
                piece.m_craftingStation = TableMapper.forge;
                ResetResources(piece);
                AddResources(piece, "YggdrasilWood", 10);
                AddResources(piece, "BlackMetal", 4);
                AddResources(piece, "Bronze", 10);
                AddResources(piece, "Blackwood", 5);
                break;
            case "artisan_ext3_bal":
                piece.m_craftingStation = TableMapper.forge;
                ResetResources(piece);
                AddResources(piece, "FlametalNew", 10);
                AddResources(piece, "SulfurStone", 10);
                AddResources(piece, "MagmaStone_bal", 4);
                AddResources(piece, "Blackwood", 5);
                break;
            case "magetable_ext4_bal":
                piece.m_craftingStation = TableMapper.magetable;
                ResetResources(piece);
                // FlametalNew is the only requirement in this class with a per-level amount, 4
                // base and 6 per level. Every other call passes 0, either by default or
                // explicitly.
                AddResources(piece, "FlametalNew", 4, 6);
                AddResources(piece, "MagmaStone_bal", 5);
                AddResources(piece, "Bloodbag", 6);
                AddResources(piece, "GiantBloodSack", 4);
                AddResources(piece, "BlackCore", 2);
                break;
            case "magetable_ext5_bal":
                piece.m_craftingStation = TableMapper.magetable;
                ResetResources(piece);
                AddResources(piece, "Blackwood", 14);
                AddResources(piece, "Chain", 4);
                AddResources(piece, "BlackTissue_bal", 6);
                AddResources(piece, "TrophySurtling", 4);
                AddResources(piece, "BlackCore", 2);
                break;
            case "piece_runeforge_bal":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "BundleRuneforgeBench_bal", 1);
                break;
            // The runeforge extensions are all built at the blackforge, and each uses Cobalt_bal
            // except the fourth.
            case "runeforge_ext1_bal":
                piece.m_craftingStation = TableMapper.blackforge;
                ResetResources(piece);
                AddResources(piece, "Ice", 5);
                AddResources(piece, "Cobalt_bal", 10);
                AddResources(piece, "Thorium_bal", 10);
                AddResources(piece, "Sapphire_bal", 2);
                break;
            case "runeforge_ext2_bal":
                piece.m_craftingStation = TableMapper.blackforge;
                ResetResources(piece);
                AddResources(piece, "Diamond_bal", 5);
                AddResources(piece, "Cobalt_bal", 5);
                AddResources(piece, "Quartzite_bal", 20);
                AddResources(piece, "DarkSteel_bal", 5);
                break;
            case "runeforge_ext3_bal":
                piece.m_craftingStation = TableMapper.blackforge;
                ResetResources(piece);
                AddResources(piece, "BlackMarble", 40);
                AddResources(piece, "Cobalt_bal", 8);
                AddResources(piece, "Cupronickel_bal", 5);
                AddResources(piece, "Erythium_bal", 3);
                break;
            case "runeforge_ext4_bal":
                piece.m_craftingStation = TableMapper.blackforge;
                ResetResources(piece);
                AddResources(piece, "Quartzite_bal", 20);
                AddResources(piece, "MagmaStone_bal", 10);
                AddResources(piece, "BlackCore", 5);
                AddResources(piece, "Lead_bal", 10);
                break;
            // The composter is built at the heavy workbench and the stonebound kiln in the next
            // case at the forge, both with new four-item costs.
            case "composter_bal":
                piece.m_craftingStation = TableMapper.heavyWorkbench;
                ResetResources(piece);
                AddResources(piece, "FineWood", 14);
                AddResources(piece, "Bronze", 2);
                AddResources(piece, "Straw_bal", 10);
                AddResources(piece, "Moss_bal", 10);
                break;
            case "StoneboundKiln_bal":
                piece.m_craftingStation = TableMapper.forge;
                ResetResources(piece);
                AddResources(piece, "SurtlingCore", 10);
                AddResources(piece, "Iron", 6);
                AddResources(piece, "Wood", 10);
                AddResources(piece, "Gabro_bal", 20);
                break;
            // This crate and the stone one below are Misc pieces at the workbench whose only cost
            // is a bundle item with recovery turned off. SetupBundleInChest then gives the crate's
            // Container a fixed default inventory.
            case "PortalBundleCrate_bal":
                piece.m_craftingStation = TableMapper.workbench;
                piece.m_category = Piece.PieceCategory.Misc;
                ResetResources(piece);
                AddResources(piece, "BundlePortal_bal", 1, 0, recover: false);
                SetupBundleInChest(piece);
                break;
            case "PortalStoneBundleCrate_bal":
                piece.m_craftingStation = TableMapper.workbench;
                piece.m_category = Piece.PieceCategory.Misc;
                ResetResources(piece);
                AddResources(piece, "BundlePortalStone_bal", 1, 0, recover: false);
                SetupBundleInChest(piece);
                break;
            // The wooden and stone portals need no station and cost the matching bundle item, this
            // time with recovery left at its default of true.
            case "portal_wood":
                SetStation(piece, null);
                ResetResources(piece);
                AddResources(piece, "BundlePortal_bal", 1);
                break;
            case "portal_stone":
                ResetResources(piece);
                SetStation(piece, null);
                AddResources(piece, "BundlePortalStone_bal", 1);
                break;
            // The grill and its two extensions are Crafting pieces. The grill is built at the
            // stonecutter and the extensions at the heavy workbench.
            case "piece_grill_bal":
                ResetResources(piece);
                SetStation(piece, TableMapper.stoneCutter);
                piece.m_category = Piece.PieceCategory.Crafting;
                AddResources(piece, "Clay_bal", 10);
                AddResources(piece, "IronNails", 14);
                AddResources(piece, "Stone", 20);
                AddResources(piece, "Iron", 4);
                break;
            case "grill_ext1_bal":
                ResetResources(piece);
                SetStation(piece, TableMapper.heavyWorkbench);
                piece.m_category = Piece.PieceCategory.Crafting;
                AddResources(piece, "HardWood_bal", 8);
                AddResources(piece, "Nickel_bal", 4);
                AddResources(piece, "Bronze", 4);
                AddResources(piece, "Iron", 4);
                break;
            case "grill_ext2_bal":
                ResetResources(piece);
                SetStation(piece, TableMapper.heavyWorkbench);
                piece.m_category = Piece.PieceCategory.Crafting;
                AddResources(piece, "FishRaw", 6);
                AddResources(piece, "FineWood", 8);
                AddResources(piece, "StrawThread_bal", 10);
                AddResources(piece, "IronNails", 8);
                break;
            // The food prep extension costs food items as well as materials: 3 Bread, 4 RawMeat, 2
            // Garlic_bal and 6 Carrot alongside 10 HardWood_bal.
            case "foodprep_ext1_bal":
                ResetResources(piece);
                SetStation(piece, TableMapper.heavyWorkbench);
                piece.m_category = Piece.PieceCategory.Crafting;
                AddResources(piece, "HardWood_bal", 10);
                AddResources(piece, "Bread", 3);
                AddResources(piece, "RawMeat", 4);
                AddResources(piece, "Garlic_bal", 2);
                AddResources(piece, "Carrot", 6);
                break;
        }
        // The commit is shared by every switch path, matched or not. It writes the buffer only if
        // something reset or added to it, and disables the piece if any lookup or amount check
        // failed.
        CommitResources();
        // Runs after the commit, so it receives the piece with its final station, category, cost
        // and enabled flag.
        BuildPieceCategoryService.Apply(gameObject, piece);
    }

    /// <summary>
    /// Replaces a crate's Container default items with a fixed table chosen by prefab name. Names
    /// without a case are ignored.
    /// </summary>
    private void SetupBundleInChest(Piece piece)
    {

        switch (piece.gameObject.name)
        {
            // Each case builds its own new DropTable, so the container's previous default items
            // are replaced entirely rather than extended.
            case "BaseBundleCrate_bal":
                Container cont = piece.GetComponent<Container>();
                // Returns from the whole method, not just from the case, when the prefab has no
                // Container, so nothing else is set.
                if (cont == null) return;

                DropTable table = new DropTable();
                // The 1.0 set here does not last: the m_dropChance assignment at the end of the
                // case sets the container's table to 10.
                table.m_dropChance = 1.0f;
                PrepareForSpecificChest(table, "Straw_bal", 50);
                PrepareForSpecificChest(table, "Stone", 50);
                PrepareForSpecificChest(table, "Wood", 50);
                cont.m_defaultItems = table;

                // Minimum and maximum are equal, so the drop count is fixed at 3 rather than
                // rolled within a range.
                cont.m_defaultItems.m_dropMin = 3;
                cont.m_defaultItems.m_dropMax = 3;
                cont.m_defaultItems.m_oneOfEach = true;
                cont.m_defaultItems.m_dropChance = 10f;
                break;
            // Same layout as the case above: equally weighted entries with fixed stack sizes, and
            // a drop count fixed at 4. The entries are 12 GreydwarfEye, 16 FineWood and 2
            // SurtlingCore.
            case "PortalBundleCrate_bal":
                Container cont2 = piece.GetComponent<Container>();
                if (cont2 == null) return;

                DropTable table2 = new DropTable();
                table2.m_dropChance = 1.0f;
                PrepareForSpecificChest(table2, "GreydwarfEye", 12);
                PrepareForSpecificChest(table2, "FineWood", 16);
                PrepareForSpecificChest(table2, "SurtlingCore", 2);

                cont2.m_defaultItems = table2;
                cont2.m_defaultItems.m_dropMin = 4;
                cont2.m_defaultItems.m_dropMax = 4;
                cont2.m_defaultItems.m_oneOfEach = true;
                cont2.m_defaultItems.m_dropChance = 10f;
                break;
            // The stone crate lists four entries (GreydwarfEye, Grausten, MoltenCore and Iron),
            // again with a drop count fixed at 4.
            case "PortalStoneBundleCrate_bal":
                Container cont3 = piece.GetComponent<Container>();
                if (cont3 == null) return;

                DropTable table3 = new DropTable();
                table3.m_dropChance = 1.0f;
                PrepareForSpecificChest(table3, "GreydwarfEye", 10);
                PrepareForSpecificChest(table3, "Grausten", 30);
                PrepareForSpecificChest(table3, "MoltenCore", 2);
                PrepareForSpecificChest(table3, "Iron", 5);

                cont3.m_defaultItems = table3;
                cont3.m_defaultItems.m_dropMin = 4;
                cont3.m_defaultItems.m_dropMax = 4;
                cont3.m_defaultItems.m_oneOfEach = true;
                cont3.m_defaultItems.m_dropChance = 10f;
                break;

        }
    }

    /// <summary>
    /// Adds one entry with a fixed stack size, since stackMin equals stackMax: 50 Stone always
    /// yields 50. Every entry gets weight 10, so all entries added here are equally weighted. A
    /// null table or an unresolved item logs a warning and adds nothing, which leaves the crate
    /// with fewer entries than the caller listed.
    /// </summary>
    private void PrepareForSpecificChest(DropTable dropTable, string name, int amount)
    {
        if (dropTable == null)
        {
            ModLog.Warning("DropTable is null in PrepareForSpecificChest");
            return;
        }

        GameObject itemPrefab = FindItem(name);
        if (itemPrefab == null)
        {
            ModLog.Warning($"PrepareForSpecificChest: Could not find item {name}");
            return;
        }

        DropTable.DropData drop = new DropTable.DropData();

        drop.m_stackMin = amount;
        drop.m_stackMax = amount;
        // m_dontScale is true here, unlike createBundleDefaultItem below, which sets it to false.
        drop.m_dontScale = true;
        drop.m_weight = 10;
        drop.m_item = itemPrefab;

        dropTable.m_drops.Add(drop);
    }

    /// <summary>
    /// Builds the same kind of entry without adding it to any table. Unlike
    /// PrepareForSpecificChest, it does not check the lookup, so an unknown name yields an entry
    /// whose m_item is null; FindItem still records the miss.
    /// </summary>
    private DropTable.DropData createBundleDefaultItem(string name, int amount)
    {
        DropTable.DropData drop = new DropTable.DropData();

        drop.m_stackMin = amount;
        drop.m_stackMax = amount;
        drop.m_dontScale = false;
        drop.m_weight = 10;
        drop.m_item = FindItem(name);

        return drop;
    }

    /// <summary>
    /// Points a StationExtension at a station, or at nothing when station is null. A null object or
    /// a prefab without the component is a silent no-op.
    /// </summary>
    private static void SetStationExtension(GameObject gameObject, CraftingStation station)
    {
        if (gameObject == null) return;
        StationExtension ext = gameObject.GetComponent<StationExtension>();
        if (ext != null) ext.m_craftingStation = station;
    }

    /// <summary>
    /// Configures the fuel on the piece's Fireplace. Each failure (a null piece, no Fireplace, or a
    /// fuel item that cannot be resolved) logs a warning and leaves all fuel settings unchanged,
    /// because every assignment comes after the checks.
    /// </summary>
    private void SetCampfire(Piece piece, string itemName, int startFuel, int maxFuel, float secPerFuel)
    {
        if (piece == null)
        {
            ModLog.Warning("SetCampfire: Piece is null");
            return;
        }

        Fireplace fire = piece.GetComponent<Fireplace>();
        if (fire == null)
        {
            ModLog.Warning($"SetCampfire: Fireplace component not found on {piece.gameObject.name}");
            return;
        }

        GameObject fuelPrefab = FindItem(itemName);
        if (fuelPrefab == null)
        {
            ModLog.Warning("SetCampfire: Fuel item not found: " + itemName);
            return;
        }

        // The fuel item is the ItemDrop component of the resolved prefab. A prefab without one
        // leaves m_fuelItem null, while the numeric settings below are still applied.
        fire.m_fuelItem = fuelPrefab.GetComponent<ItemDrop>();
        fire.m_startFuel = startFuel;
        fire.m_maxFuel = maxFuel;
        fire.m_secPerFuel = secPerFuel;
    }

    /// <summary>
    /// Assigning null removes the station from the piece. The null-piece warning is the only
    /// difference from assigning m_craftingStation directly, as several switch cases do.
    /// </summary>
    private void SetStation(Piece piece, CraftingStation station)
    {
        if (piece == null)
        {
            ModLog.Warning("SetStation: Piece is null");
            return;
        }

        piece.m_craftingStation = station;
    }

    /// <summary>
    /// Queues one requirement built by ContentResolver.CreateRequirement. The requirement is
    /// created before the amount checks, so a bad amount and a missing item are handled alike.
    /// Nothing is written to the piece here; CommitResources decides later. For example,
    /// AddResources(piece, "Stone", 0) marks the piece invalid even though Stone exists.
    /// </summary>
    private void AddResources(Piece piece, string itemName, int amount, int amountPerLevel = 0, bool recover = true)
    {
        // Binds the buffer to this piece if needed. When nothing has been reset or added yet, it
        // seeds the buffer with the prefab's current requirements, so this call appends instead of
        // replacing.
        EnsurePieceBuffer(piece);
        Piece.Requirement requirement = ContentResolver.CreateRequirement(itemName, amount, amountPerLevel, recover);
        if (requirement == null || amount <= 0 || amountPerLevel < 0)
        {
            // Marks the whole piece invalid. The miss is recorded with a "BuildPiece:" context,
            // and ModLog.DebugOnce is keyed by piece and item name. A null piece or game object
            // shows up as <null> in those strings.
            _resourceInvalid = true;
            MissingItemFallbackRegistry.Record(itemName, "BuildPiece:" + (piece != null && piece.gameObject != null ? piece.gameObject.name : "<null>"));
            ModLog.DebugOnce("build-requirement-missing:" + (piece != null && piece.gameObject != null ? piece.gameObject.name : "<null>") + ":" + itemName, "Building",
                "Build requirement unresolved; piece will be disabled until the asset exists. Piece='" + (piece != null && piece.gameObject != null ? piece.gameObject.name : "<null>") + "', item='" + itemName + "'.");
            return;
        }

        // Marking the buffer dirty tells CommitResources to overwrite m_resources with it.
        _resourceBuffer.Add(requirement);
        _resourcesDirty = true;
    }

    /// <summary>
    /// Has the same contract as AddResources, but builds the Requirement itself from the ItemDrop
    /// returned by ContentResolver.FindItemDrop. Item, amount, per-level amount and recover flag
    /// are exactly what the caller passed. Failures mark the piece invalid, record the miss under
    /// "BuildPieceExact:" and log through WarningOnce.
    /// </summary>
    private void AddResourcesExact(Piece piece, string itemName, int amount, int amountPerLevel = 0, bool recover = true)
    {
        EnsurePieceBuffer(piece);
        ItemDrop item = ContentResolver.FindItemDrop(itemName);
        if (item == null || amount <= 0 || amountPerLevel < 0)
        {
            _resourceInvalid = true;
            MissingItemFallbackRegistry.Record(itemName, "BuildPieceExact:" + (piece != null ? piece.gameObject.name : "<null>"));
            ModLog.WarningOnce("build-exact-cost-invalid:" + (piece != null ? piece.gameObject.name : "<null>") + ":" + itemName,
                "RalneZo: build requirement missing or invalid: " + itemName + " for " + (piece != null ? piece.gameObject.name : "<null>") + "; piece disabled.");
            return;
        }

        _resourceBuffer.Add(new Piece.Requirement
        {
            m_resItem = item,
            m_amount = amount,
            m_amountPerLevel = amountPerLevel,
            m_recover = recover
        });
        _resourcesDirty = true;
    }
    /// <summary>
    /// Holds the pending requirements for _resourcePiece. They become the piece's m_resources array
    /// only at CommitResources; the initial capacity is 8.
    /// </summary>
    private readonly List<Piece.Requirement> _resourceBuffer = new List<Piece.Requirement>(8);
    /// <summary>
    /// The piece the buffer belongs to. It is compared by reference, so handing in a different
    /// piece restarts the buffer.
    /// </summary>
    private Piece _resourcePiece;
    /// <summary>
    /// Set once the buffer has been reset or added to; only then does CommitResources replace
    /// m_resources. It also stops EnsurePieceBuffer from seeding the prefab's old requirements a
    /// second time.
    /// </summary>
    private bool _resourcesDirty;
    /// <summary>
    /// Set by any failed lookup or bad amount. It stays set through later successful adds until the
    /// commit, so one bad item disables the whole piece.
    /// </summary>
    private bool _resourceInvalid;

    /// <summary>
    /// Accepts exactly piece_banner01 through piece_banner11. For example, piece_banner07 parses to
    /// 7 and passes, piece_banner12 parses to 12 and fails, piece_banner1 fails the length check,
    /// and piece_banner00 parses to 0 and fails.
    /// </summary>
    private static bool IsAuthoredBanner(string prefabName)
    {
        // Null, empty and names without the piece_banner prefix are rejected first, with an
        // ordinal comparison so culture settings cannot affect the match.
        if (string.IsNullOrEmpty(prefabName) || !prefabName.StartsWith("piece_banner", System.StringComparison.Ordinal))
        {
            return false;
        }
        // The length check against the 14-character template fixes the suffix at two characters,
        // so single-digit variants must be zero-padded.
        if (prefabName.Length != "piece_banner00".Length)
        {
            return false;
        }

        return int.TryParse(prefabName.Substring("piece_banner".Length), out int variant)
            && variant >= 1 && variant <= 11;
    }

    /// <summary>
    /// Starts a clean edit for the piece. It clears the buffer and both flags without touching the
    /// piece itself, so anything pending for an earlier piece is discarded.
    /// </summary>
    private void BeginPiece(Piece piece)
    {
        _resourcePiece = piece;
        _resourceBuffer.Clear();
        _resourcesDirty = false;
        _resourceInvalid = false;
    }

    private void EnsurePieceBuffer(Piece piece)
    {
        if (!ReferenceEquals(_resourcePiece, piece)) BeginPiece(piece);

        // Seeding only happens while the buffer is empty and not dirty, which is exactly the state
        // right after BeginPiece. Once ResetResources or an add has run, the existing requirements
        // are not reloaded. A null m_resources simply leaves the buffer empty.
        if (_resourceBuffer.Count == 0 && !_resourcesDirty && piece.m_resources != null)
        {
            _resourceBuffer.AddRange(piece.m_resources);
        }
    }

    /// <summary>
    /// Empties the buffer and marks it dirty, so a commit with no later adds writes an empty cost
    /// array instead of keeping the old one. Rebinding first makes the reset apply to this piece's
    /// buffer.
    /// </summary>
    private void ResetResources(Piece piece)
    {
        if (!ReferenceEquals(_resourcePiece, piece)) BeginPiece(piece);
        _resourceBuffer.Clear();
        _resourcesDirty = true;
    }

    /// <summary>
    /// Writes the pending cost and then clears all buffer state, even when no piece was bound.
    /// </summary>
    private void CommitResources()
    {
        if (_resourcePiece != null)
        {
            // An invalid piece is disabled, and its existing m_resources are left as they were,
            // not replaced by a partial list. Otherwise the buffer is copied only when dirty, so
            // edits that changed only stations or flags keep the prefab's cost.
            if (_resourceInvalid)
            {
                _resourcePiece.m_enabled = false;
            }
            else if (_resourcesDirty)
            {
                // ToArray copies the list, so clearing the buffer below does not empty the array
                // the piece now holds.
                _resourcePiece.m_resources = _resourceBuffer.ToArray();
            }
        }

        // The reset runs on every call, so the next piece starts from a clean buffer with both
        // flags false.
        _resourcePiece = null;
        _resourceBuffer.Clear();
        _resourcesDirty = false;
        _resourceInvalid = false;
    }


    /// <summary>
    /// Resolves a prefab by name through ContentResolver and records each miss under the
    /// BuildPieceBuilder.FindItem context. The null result is handed back for callers to check.
    /// </summary>
    private GameObject FindItem(string name)
    {
        GameObject item = ContentResolver.FindPrefab(name);
        if (item == null) MissingItemFallbackRegistry.Record(name, "BuildPieceBuilder.FindItem");
        return item;
    }
}
