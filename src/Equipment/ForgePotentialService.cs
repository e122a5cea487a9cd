/*
 * Writes refinement success chances into the upgrader prefabs' shared item data by reflection, and
 * briefly forces a chance of 1 for one admin refinement. Apply reads each tier's chance from
 * ForgePotentialConfig and writes it to that tier's weapon and armor upgrader. The DoCrafting
 * patch opens an AdminChanceScope in its prefix, which saves the original chance. Its finalizer
 * restores that chance whether or not crafting threw.
 */
using System.Reflection;
using HarmonyLib;
using Brivovel.Core.Diagnostics;
using Brivovel.Crafting;

namespace Brivovel.Equipment;

/// <summary>
/// Applies the configured refinement success chances to the upgrader items.
/// </summary>
internal static class ForgePotentialService
{
    /// <summary>
    /// The lookup runs once and finds the field whether it is public or not. If it is null, Apply
    /// only warns, and BeginAdminChance never returns a scope.
    /// </summary>
    private static readonly FieldInfo UpgradeChanceField =
        typeof(ItemDrop.ItemData.SharedData).GetField("m_upgradeChance", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

    internal static void ApplyCurrent() => Apply(ObjectDB.instance);

    internal static void Apply(ObjectDB db)
    {
        if (db == null) return;
        if (UpgradeChanceField == null)
        {
            ModLog.WarningOnce("forge-upgrade-chance-field-missing", "Forge of Potential: upgrade chance field is unavailable in this Valheim version; upgrade values were not modified.");
            return;
        }
        // Tiers 0 to 7 give names such as "Upgrader3Weapon" and "Upgrader3Armor", and both
        // upgraders of a tier get the same chance.
        for (int i = 0; i < 8; i++)
        {
            float chance = ForgePotentialConfig.GetUpgradeChance(i);
            ApplyOne(db, "Upgrader" + i + "Weapon", chance);
            ApplyOne(db, "Upgrader" + i + "Armor", chance);
        }
    }

    private static void ApplyOne(ObjectDB db, string prefabId, float chance)
    {
        var prefab = db.GetItemPrefab(prefabId);
        var itemDrop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        var shared = itemDrop != null && itemDrop.m_itemData != null ? itemDrop.m_itemData.m_shared : null;
        // Prefabs missing from ObjectDB or lacking item data are skipped without logging.
        if (shared == null) return;
        // A failed write is logged once per prefab id, and the loop goes on to the next prefab.
        try { UpgradeChanceField.SetValue(shared, chance); }
        catch (System.Exception ex)
        {
            ModLog.DebugOnce("forge-potential-chance:" + prefabId, "Equipment", "Could not update Forge upgrade chance for " + prefabId + ": " + ex.Message);
        }
    }

    /// <summary>
    /// Holds the shared data that was changed, its chance before forcing, and whether a restore is
    /// still due.
    /// </summary>
    internal sealed class AdminChanceScope
    {
        internal ItemDrop.ItemData.SharedData Shared;
        internal float OriginalChance;
        internal bool Active;
    }

    internal static AdminChanceScope BeginAdminChance(InventoryGui gui, Player player)
    {
        // Null is returned, and nothing changes, unless admin mode guarantees the craft, the
        // upgrade tab is open at an upgrade station, and both an item and a recipe are selected.
        if (!ForgeAdminModeService.GuaranteesCraft(player) || gui == null || gui.InCraftTab() ||
            !UpgradeStationCraftingService.IsUpgradeStation(player.GetCurrentCraftingStation()) ||
            gui.m_craftUpgradeItem == null || gui.m_craftRecipe == null) return null;
        var resources = gui.m_craftRecipe.m_resources;
        if (resources == null) return null;
        for (int i = 0; i < resources.Length; i++)
        {
            var req = resources[i];
            // Only the first resource that passes this filter matters, because every path after it
            // returns.
            if (req == null || !req.m_upgraderResource || req.m_resItem == null || req.m_resItem.gameObject == null ||
                !EquipmentUpgradeRequirementService.IsUpgraderId(req.m_resItem.gameObject.name)) continue;
            var resourceData = req.m_resItem.m_itemData;
            var shared = resourceData != null ? resourceData.m_shared : null;
            if (shared == null || UpgradeChanceField == null)
            {
                ModLog.WarningOnce("forge-admin-upgrade-chance-unavailable", "Forge of Potential: admin 100% upgrade guarantee unavailable (upgrade chance field/prefab missing).");
                return null;
            }
            try
            {
                // The original value is read before 1f is written, so EndAdminChance can put back
                // the configured chance.
                var scope = new AdminChanceScope { Shared = shared, OriginalChance = (float)UpgradeChanceField.GetValue(shared), Active = true };
                UpgradeChanceField.SetValue(shared, 1f);
                ModLog.DebugOnce("forge-admin-guaranteed-upgrade", "Equipment", "Forge of Potential: local debug/nocost refinement uses 100% success chance.");
                return scope;
            }
            catch (System.Exception ex)
            {
                ModLog.WarningOnce("forge-admin-upgrade-chance-exception", "Forge of Potential: failed to force admin success chance: " + ex.Message);
                return null;
            }
        }
        return null;
    }

    internal static void EndAdminChance(AdminChanceScope scope)
    {
        // A null scope from a declined Begin, or one already restored, makes this call do nothing,
        // so repeated calls are harmless.
        if (scope == null || !scope.Active) return;
        // Active is cleared in the finally block even if the write fails, so a failed restore is
        // never retried.
        try { UpgradeChanceField.SetValue(scope.Shared, scope.OriginalChance); }
        catch (System.Exception ex)
        { ModLog.WarningOnce("forge-admin-upgrade-chance-restore-failed", "Forge of Potential: could not restore configured upgrade chance: " + ex.Message); }
        finally { scope.Active = false; }
    }

    internal static void Reset() { }
}

/// <summary>
/// The admin guarantee holds for the refinement in progress only. The low priority lets the forge
/// transaction swap in the step's upgrader first.
/// </summary>
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.DoCrafting), new[] { typeof(Player) })]
internal static class ForgePotentialAdminChancePatch
{
    [HarmonyPriority(Priority.Low)]
    private static void Prefix(InventoryGui __instance, Player player, out ForgePotentialService.AdminChanceScope __state)
        => __state = ForgePotentialService.BeginAdminChance(__instance, player);

    // A Harmony finalizer runs even when DoCrafting throws, so the forced chance does not outlast
    // this one refinement.
    private static void Finalizer(ForgePotentialService.AdminChanceScope __state) => ForgePotentialService.EndAdminChance(__state);
}
