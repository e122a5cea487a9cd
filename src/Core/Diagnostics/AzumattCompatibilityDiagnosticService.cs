/*
 * Writes a plain-text report on four external plugins and the ring-slot integration, overwriting
 * it on each call. Write builds the text in one pass: a header with the UTC time and build
 * identity, then a block per plugin from AppendPlugin with its load flag, version and ownership
 * contract. Next come ring-slot registration details and, only when a local player with an
 * inventory exists, the count of equipped recognised rings and the active ring's prefab name. Any
 * exception while building or writing is caught and logged once under a fixed key instead of
 * propagating.
 */
using System;
using System.IO;
using System.Text;
using Brivovel.Core.Compatibility;
using UnityEngine;

namespace Brivovel.Core.Diagnostics
{
    internal static class AzumattCompatibilityDiagnosticService
    {
        internal const string FileName = "NORLAZO_AzumattCompatibility.txt";

        internal static void Write()
        {
            try
            {
                DiagnosticReportPaths.EnsureDirectory();
                StringBuilder sb = new StringBuilder(2048);
                sb.AppendLine("RALNEZO - AZUMATT COMPATIBILITY");
                sb.AppendLine("GeneratedUtc=" + DateTime.UtcNow.ToString("o"));
                sb.AppendLine(RuntimeBuildIdentity.Describe());
                sb.AppendLine();
                AppendPlugin(sb, "AzuExtendedPlayerInventory", "Azumatt.AzuExtendedPlayerInventory",
                    AzumattCompatibilityService.AzuEpiLoaded,
                    "Active adapter: AzuEPI owns the visible Ring equipment slot; NORLAZO owns ring effects/stat runtime.");
                sb.AppendLine("  RingSlotName=Ring");
                sb.AppendLine("  RingSlotAttempted=" + AzumattCompatibilityService.RingSlotRegistrationAttempted);
                sb.AppendLine("  RingSlotRegistered=" + AzumattCompatibilityService.RingSlotRegistered);
                // Shows whether the external plugin's slot is used or the hands fallback.
                sb.AppendLine("  RingSlotMode=" + (AzumattCompatibilityService.UseAzuEpiRingSlot ? "AzuEPI" : "NORLAZO_HANDS_FALLBACK"));
                if (!string.IsNullOrEmpty(AzumattCompatibilityService.RingSlotFailure))
                    sb.AppendLine("  RingSlotFailure=" + AzumattCompatibilityService.RingSlotFailure);
                // Reports the number of ring lookup entries, or 0 when the lookup is null.
                sb.AppendLine("  CanonicalRingIds=" + (Equipment.RingBootstrap.RingLookup != null ? Equipment.RingBootstrap.RingLookup.Count : 0));
                sb.AppendLine();
                AppendPlugin(sb, "AAA_Crafting", "Azumatt.AzuAntiArthriticCrafting",
                    AzumattCompatibilityService.AaaCraftingLoaded,
                    "UI ownership: AAA owns crafting recipe grid/order/filtering; NORLAZO recipe sorting and NEW recipe markers yield when AAA is loaded.");
                sb.AppendLine();
                AppendPlugin(sb, "AzuCraftyBoxes", "Azumatt.AzuCraftyBoxes",
                    AzumattCompatibilityService.CraftyBoxesLoaded,
                    "Native integration: NORLAZO Recipe/Piece requirement contracts remain vanilla-compatible; no NORLAZO container pull implementation is injected.");
                sb.AppendLine();
                AppendPlugin(sb, "Recycle_N_Reclaim", "Azumatt.Recycle_N_Reclaim",
                    AzumattCompatibilityService.RecycleReclaimLoaded,
                    "Native integration: NORLAZO keeps ordinary Recipe requirements; equipped Ring state is delegated to AzuEPI when that mod owns the slot.");
                Player local = Player.m_localPlayer;
                // Skipped when there is no local player or inventory, so the runtime lines are
                // then absent from the report.
                if (local != null && local.m_inventory != null)
                {
                    int equipped = 0;
                    var items = local.m_inventory.GetAllItems();
                    for (int i = 0; i < items.Count; i++)
                    {
                        ItemDrop.ItemData item = items[i];
                        // Counts only equipped items that the ring bootstrap recognises;
                        // unequipped rings and other equipment are ignored.
                        if (item != null && item.m_equipped && Equipment.RingBootstrap.TryGet(item, out _)) equipped++;
                    }
                    sb.AppendLine();
                    sb.AppendLine("RuntimeEquippedCanonicalRings=" + equipped);
                    ItemDrop.ItemData active = AzumattCompatibilityService.GetEquippedRing(local);
                    sb.AppendLine("NORLAZOActiveRing=" + (active != null && active.m_dropPrefab != null ? active.m_dropPrefab.name : "<none>"));
                }
                File.WriteAllText(DiagnosticReportPaths.GetPath(FileName), sb.ToString());
            }
            catch (Exception ex)
            {
                // Logs once per key, so repeated failures do not flood the log. Only the exception
                // message is logged.
                ModLog.WarningOnce("azumatt-compat-diagnostic-failed", "[Diagnostics] Could not write Azumatt compatibility report: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes a bracketed section header followed by four indented key=value lines. The version
        /// comes from the compatibility service, looked up by the plugin id.
        /// </summary>
        private static void AppendPlugin(StringBuilder sb, string displayName, string guid, bool loaded, string contract)
        {
            sb.AppendLine("[" + displayName + "]");
            sb.AppendLine("  GUID=" + guid);
            sb.AppendLine("  Loaded=" + loaded);
            sb.AppendLine("  Version=" + AzumattCompatibilityService.GetPluginVersion(guid));
            sb.AppendLine("  Contract=" + contract);
        }
    }
}
