/*
 * Detects several optional inventory and crafting plugins through the BepInEx Chainloader and
 * registers a "Ring" equipment slot with the extended-inventory plugin's API, found by reflection.
 * ReconcileRingSlot does the registration and records the outcome in three static fields.
 * UseAzuEpiRingSlot reads those fields, and GetEquippedRing uses it to choose its lookup. Because
 * of that split, a failed or skipped registration turns ring lookup back into the player's hands
 * item without any other caller having to check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using Brivovel.Core.Diagnostics;
using Brivovel.Equipment;

namespace Brivovel.Core.Compatibility
{
    internal static class AzumattCompatibilityService
    {
        internal const string AzuEpiGuid = "Azumatt.AzuExtendedPlayerInventory";
        internal const string AaaCraftingGuid = "Azumatt.AzuAntiArthriticCrafting";
        internal const string CraftyBoxesGuid = "Azumatt.AzuCraftyBoxes";
        internal const string RecycleReclaimGuid = "Azumatt.Recycle_N_Reclaim";
        internal const string RingSlotName = "Ring";

        /// <summary>
        /// These three fields change together. ClearRingSlotRegistration resets all of them, and
        /// only ReconcileRingSlot sets them.
        /// </summary>
        private static bool _ringSlotAttempted;
        private static bool _ringSlotRegistered;
        private static string _ringSlotFailure = string.Empty;

        internal static bool AzuEpiLoaded => IsPluginLoaded(AzuEpiGuid);
        internal static bool AaaCraftingLoaded => IsPluginLoaded(AaaCraftingGuid);
        internal static bool CraftyBoxesLoaded => IsPluginLoaded(CraftyBoxesGuid);
        internal static bool RecycleReclaimLoaded => IsPluginLoaded(RecycleReclaimGuid);
        /// <summary>
        /// Both conditions are needed: a registration from an earlier run does not count once the
        /// plugin is no longer in the Chainloader's table.
        /// </summary>
        internal static bool UseAzuEpiRingSlot => _ringSlotRegistered && AzuEpiLoaded;
        internal static bool RingSlotRegistrationAttempted => _ringSlotAttempted;
        internal static bool RingSlotRegistered => _ringSlotRegistered;
        internal static string RingSlotFailure => _ringSlotFailure ?? string.Empty;

        /// <summary>
        /// Brings the registration in line with the running plugins. It clears state when AzuEPI is
        /// absent and registers the Ring slot once rings are known. Any failure leaves NORLAZO on its
        /// Hands-slot fallback.
        /// </summary>
        internal static void ReconcileRingSlot()
        {
            if (!AzuEpiLoaded)
            {
                ClearRingSlotRegistration();
                return;
            }

            // Registration waits until ring prefabs are known, because the slot is registered with
            // their IDs. Returning here leaves every flag unchanged, so a later call can try
            // again.
            if (RingBootstrap.RingLookup == null || RingBootstrap.RingLookup.Count == 0)
                return;

            // This is set before the try, so RingSlotRegistrationAttempted reports true even when
            // a step below throws.
            _ringSlotAttempted = true;
            try
            {
                if (!(Chainloader.PluginInfos != null &&
                    Chainloader.PluginInfos.TryGetValue(AzuEpiGuid, out var info)
                    && info != null
                    && info.Instance != null))
                    throw new InvalidOperationException("The running AzuEPI plugin instance is not available.");

                // The API type is looked up in the assembly of the running plugin instance, not by
                // name across all assemblies. A false second argument makes GetType return null
                // rather than throw, which the next check turns into a logged failure.
                Type apiType = info.Instance.GetType().Assembly.GetType("AzuEPI.API", false);
                if (apiType == null)
                    throw new MissingMemberException("AzuEPI.API is missing from the running AzuEPI assembly.");

                MethodInfo isLoaded = apiType.GetMethod("IsLoaded",
                    BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
                // Equals with a boxed true fails for a null or non-bool result, so any answer
                // other than true aborts the registration.
                if (isLoaded == null || !Equals(isLoaded.Invoke(null, null), true))
                    throw new InvalidOperationException("The running AzuEPI.API.IsLoaded() returned false.");

                // This is the short path on repeat calls: once a registration succeeded and the
                // slot can still be found, AddSlot is not called again.
                if (_ringSlotRegistered && IsRegisteredSlotPresent(apiType))
                    return;

                // The overload is matched by shape, not by a single signature: it must return bool
                // and take a string, then either IEnumerable<string> or string[], then an int.
                // Either form accepts the string[] built below.
                MethodInfo addSlot = apiType.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m =>
                    {
                        if (!string.Equals(m.Name, "AddSlot", StringComparison.Ordinal) ||
                            m.ReturnType != typeof(bool))
                            return false;
                        ParameterInfo[] p = m.GetParameters();
                        return p.Length == 3 &&
                            p[0].ParameterType == typeof(string) &&
                            (p[1].ParameterType == typeof(IEnumerable<string>) ||
                             p[1].ParameterType == typeof(string[])) &&
                            p[2].ParameterType == typeof(int);
                    });
                if (addSlot == null)
                    throw new MissingMethodException("AzuEPI.API.AddSlot(string, IEnumerable<string>, int) was not found.");

                // Ordinal sorting gives the same ID order on every run whatever the dictionary
                // order is. For example, keys "b" and "A" become ["A", "b"], because uppercase
                // letters sort before lowercase ones in ordinal order.
                string[] prefabIds = RingBootstrap.RingLookup.Keys
                    .OrderBy(x => x, StringComparer.Ordinal)
                    .ToArray();
                object registered = addSlot.Invoke(null, new object[] { RingSlotName, prefabIds, -1 });
                if (!Equals(registered, true))
                    throw new InvalidOperationException("AzuEPI rejected the Ring slot (check AzuEPI removed/disabled slots configuration).");

                _ringSlotRegistered = true;
                _ringSlotFailure = string.Empty;
                ModLog.DiagnosticInfo("Compatibility",
                    "AzuEPI Ring slot registered for " + prefabIds.Length.ToString() +
                    " canonical NORLAZO ring prefab IDs.");
            }
            catch (Exception ex)
            {
                // Clearing the flag makes UseAzuEpiRingSlot false, so GetEquippedRing goes back to
                // the hands item.
                _ringSlotRegistered = false;
                // Reflection Invoke wraps exceptions thrown by the target in
                // TargetInvocationException, so the innermost exception is taken to get a useful
                // message.
                Exception inner = ex.GetBaseException();
                _ringSlotFailure = inner.Message;
                ModLog.WarningOnce("azuepi-ring-slot-registration-failed",
                    "[Compatibility] AzuEPI is loaded, but NORLAZO could not register the Ring slot. NORLAZO will keep its internal Hands-slot fallback. " +
                    inner.Message);
            }
        }

        /// <summary>
        /// Returns true when the query method is missing or throws. In those cases an existing
        /// registration is treated as still present and is not added again.
        /// </summary>
        private static bool IsRegisteredSlotPresent(Type api)
        {
            MethodInfo query = api.GetMethod("TryGetSlotIndexByName",
                BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(string), typeof(int).MakeByRefType(), typeof(bool) }, null);
            if (query == null)
                return true;

            try
            {
                // The second element stands in for the out int parameter. Invoke writes the slot
                // index back into args, and that value is not read here.
                object[] args = { RingSlotName, -1, false };
                return Equals(query.Invoke(null, args), true);
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("azuepi-ring-slot-query-failed",
                    "[Compatibility] Could not query the existing AzuEPI Ring slot: " + ex.GetBaseException().Message);
                return true;
            }
        }

        private static void ClearRingSlotRegistration()
        {
            _ringSlotAttempted = false;
            _ringSlotRegistered = false;
            _ringSlotFailure = string.Empty;
        }

        /// <summary>
        /// Returns null for a null player or inventory. Without an active ring slot it returns the
        /// hands item; otherwise it returns an equipped item that RingBootstrap recognizes.
        /// </summary>
        internal static ItemDrop.ItemData GetEquippedRing(Player player)
        {
            if (player == null || player.m_inventory == null)
                return null;

            if (!UseAzuEpiRingSlot)
                return player.GetHandsItem();

            // The scan goes through the whole inventory, because the code does not rely on any
            // fixed grid position for the slot.
            System.Collections.Generic.List<ItemDrop.ItemData> items = player.m_inventory.GetAllItems();
            ItemDrop.ItemData selected = null;
            int equippedRingCount = 0;
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData item = items[i];
                if (item == null ||
                    !item.m_equipped ||
                    !RingBootstrap.TryGet(item, out _))
                    continue;

                equippedRingCount++;
                // The first match in GetAllItems order is kept. Later equipped rings are only
                // counted, and the count drives the warning below.
                if (selected == null)
                    selected = item;
            }

            if (equippedRingCount > 1)
            {
                ModLog.WarningOnce("azuepi-multiple-equipped-rings",
                    "[Compatibility] More than one NORLAZO ring is marked equipped while AzuEPI owns the Ring slot. AzuEPI should reconcile the inventory slot state; NORLAZO will use the first equipped canonical ring until it does.");
            }

            return selected;
        }

        /// <summary>
        /// Returns "not loaded" when the GUID is absent or its metadata is null, and "unknown" when
        /// metadata exists but carries no version.
        /// </summary>
        internal static string GetPluginVersion(string guid)
        {
            if (Chainloader.PluginInfos != null &&
                Chainloader.PluginInfos.TryGetValue(guid, out BepInEx.PluginInfo info) &&
                info != null &&
                info.Metadata != null)
                return info.Metadata.Version != null ? info.Metadata.Version.ToString() : "unknown";
            return "not loaded";
        }

        /// <summary>
        /// Clears nothing while the plugin is still loaded, so an existing slot registration
        /// survives a reset.
        /// </summary>
        internal static void Reset()
        {
            if (!AzuEpiLoaded)
                ClearRingSlotRegistration();
        }

        private static bool IsPluginLoaded(string guid)
        {
            return Chainloader.PluginInfos != null &&
                   Chainloader.PluginInfos.ContainsKey(guid);
        }
    }
}
