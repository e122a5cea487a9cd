/*
 * Provides an optional integration with the loot plugin that runs entirely through reflection
 * against its public EpicLoot.API type. IsLoaded caches whether the plugin's GUID is present.
 * ResolveApi binds each API method by exact signature, and a method that is not found stays null.
 * Initialize runs once: it logs the reported versions and subscribes a change listener that
 * invalidates an interface comparison cache. Every query first passes EnsureApi and
 * EndpointAvailable, and it returns false or does nothing on any failure. Reset unsubscribes the
 * listener and clears all cached state, so Initialize and resolution can run again.
 */
using System;
using System.Reflection;
using BepInEx.Bootstrap;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Core.Compatibility
{
    internal static class EpicLootCompatibilityService
    {
        internal const string PluginGuid = "randyknapp.mods.epicloot";

        /// <summary>
        /// The assembly-qualified form makes Type.GetType load the type from that named assembly
        /// instead of searching only the calling assembly.
        /// </summary>
        private const string ApiTypeName = "EpicLoot.API, EpicLoot";

        private static bool _loadedChecked;
        private static bool _loaded;
        private static bool _initialized;
        private static bool _loggedUnavailableApi;

        private static Type _apiType;
        private static MethodInfo _hasEndpoint;
        private static MethodInfo _getApiVersion;
        private static MethodInfo _getPluginVersion;
        private static MethodInfo _applyMagicItemBackground;
        private static MethodInfo _isMagicItem;
        private static MethodInfo _isUnidentified;
        private static MethodInfo _addMagicItemChangedListener;
        private static MethodInfo _removeMagicItemChangedListener;
        /// <summary>
        /// Kept so that removal receives the same delegate instance that was added.
        /// </summary>
        private static Action<ItemDrop.ItemData, string> _magicItemChangedListener;
        private static bool _listenerRegistered;

        internal static bool IsLoaded
        {
            get
            {
                // Checked once and cached. If this first runs before the plugin appears in the
                // Chainloader, it stays false until Reset.
                if (!_loadedChecked)
                {
                    _loaded = Chainloader.PluginInfos != null && Chainloader.PluginInfos.ContainsKey(PluginGuid);
                    _loadedChecked = true;
                }

                return _loaded;
            }
        }

        internal static void Initialize()
        {
            if (_initialized)
                return;

            // Set before any check, so a missing plugin or missing API is not retried by later
            // Initialize calls until Reset clears the flag.
            _initialized = true;
            if (!IsLoaded)
                return;

            ResolveApi();
            if (_apiType == null)
            {
                LogApiUnavailableOnce();
                return;
            }

            try
            {
                // Either version method may be missing, in which case its part is simply left out
                // of the log line.
                object apiVersion = _getApiVersion != null
                    ? _getApiVersion.Invoke(null, null)
                    : null;
                object pluginVersion = _getPluginVersion != null
                    ? _getPluginVersion.Invoke(null, null)
                    : null;
                ModLog.DiagnosticInfo(
                    "Compatibility",
                    "Epic Loot detected. Supported API integration active" +
                    (pluginVersion != null ? " (Epic Loot " + pluginVersion + ")" : string.Empty) +
                    (apiVersion != null ? ", API " + apiVersion + "." : "."));
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce(
                    "epicloot-api-version-query-failed",
                    "NORLAZO: Epic Loot API was detected but version diagnostics failed: " + ex.GetBaseException().Message);
            }

            // Runs even after a failed version query, since the two steps are independent.
            RegisterMagicItemChangedListener();
        }

        internal static bool IsMagicItem(ItemDrop.ItemData item)
        {
            // Queries work without Initialize, because EnsureApi resolves the API lazily. Any
            // unavailable piece makes the answer false.
            if (item == null || !EnsureApi() || !EndpointAvailable("IsMagicItem") || _isMagicItem == null)
                return false;

            try
            {
                // A non-bool result throws InvalidCastException, which the catch below turns into
                // false just like an invocation failure.
                return (bool)_isMagicItem.Invoke(null, new object[] { item });
            }
            catch
            {
                return false;
            }
        }

        internal static bool IsUnidentified(ItemDrop.ItemData item)
        {
            if (item == null || !EnsureApi() || !EndpointAvailable("IsUnidentified") || _isUnidentified == null)
                return false;

            try
            {
                return (bool)_isUnidentified.Invoke(null, new object[] { item });
            }
            catch
            {
                return false;
            }
        }

        internal static void ApplyMagicItemBackground(UnityEngine.GameObject slotRoot, ItemDrop.ItemData item, bool inventoryGrid)
        {
            if (slotRoot == null || !EnsureApi() || !EndpointAvailable("ApplyMagicItemBackground") ||
                _applyMagicItemBackground == null)
                return;

            try
            {
                // The second argument is the item's equipped state, false for a null item; the
                // item itself is passed through even when it is null.
                _applyMagicItemBackground.Invoke(
                    null,
                    new object[] { slotRoot, item != null && item.m_equipped, item, inventoryGrid });
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce(
                    "epicloot-slot-decoration-failed",
                    "NORLAZO: Epic Loot slot decoration failed safely; NORLAZO UI remains usable: " + ex.GetBaseException().Message);
            }
        }

        internal static void Reset()
        {
            // Removal errors are swallowed so that the field reset below always completes.
            if (_listenerRegistered && _removeMagicItemChangedListener != null && _magicItemChangedListener != null)
            {
                try
                {
                    _removeMagicItemChangedListener.Invoke(null, new object[] { _magicItemChangedListener });
                }
                catch
                {
                }
            }

            _listenerRegistered = false;
            _magicItemChangedListener = null;
            _initialized = false;
            _apiType = null;
            _hasEndpoint = null;
            _getApiVersion = null;
            _getPluginVersion = null;
            _applyMagicItemBackground = null;
            _isMagicItem = null;
            _isUnidentified = null;
            _addMagicItemChangedListener = null;
            _removeMagicItemChangedListener = null;
            // Clearing this lets the unavailable-API message path run again after a reset;
            // ModLog.WarningOnce applies its own key on top of it.
            _loggedUnavailableApi = false;
            _loadedChecked = false;
            _loaded = false;
        }

        private static bool EnsureApi()
        {
            if (!IsLoaded)
                return false;

            if (_apiType == null)
                ResolveApi();

            if (_apiType == null)
            {
                LogApiUnavailableOnce();
                return false;
            }

            return true;
        }

        private static void ResolveApi()
        {
            // Returns early when the type is already bound, so the method lookups run at most once
            // per reset.
            if (_apiType != null || !IsLoaded)
                return;

            _apiType = Type.GetType(ApiTypeName, throwOnError: false);
            if (_apiType == null)
                return;

            // Each lookup asks for an exact public static signature. A method whose parameters
            // differ stays null, and its callers skip that feature.
            _hasEndpoint = _apiType.GetMethod("HasEndpoint", BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(string) }, null);
            _getApiVersion = _apiType.GetMethod("GetApiVersion", BindingFlags.Public | BindingFlags.Static, null,
                Type.EmptyTypes, null);
            _getPluginVersion = _apiType.GetMethod("GetPluginVersion", BindingFlags.Public | BindingFlags.Static, null,
                Type.EmptyTypes, null);
            _applyMagicItemBackground = _apiType.GetMethod("ApplyMagicItemBackground", BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(UnityEngine.GameObject), typeof(bool), typeof(ItemDrop.ItemData), typeof(bool) }, null);
            _isMagicItem = _apiType.GetMethod("IsMagicItem", BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(ItemDrop.ItemData) }, null);
            _isUnidentified = _apiType.GetMethod("IsUnidentified", BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(ItemDrop.ItemData) }, null);
            _addMagicItemChangedListener = _apiType.GetMethod("AddMagicItemChangedListener", BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(Action<ItemDrop.ItemData, string>) }, null);
            _removeMagicItemChangedListener = _apiType.GetMethod("RemoveMagicItemChangedListener", BindingFlags.Public | BindingFlags.Static, null,
                new[] { typeof(Action<ItemDrop.ItemData, string>) }, null);
        }

        /// <summary>
        /// Without a HasEndpoint method every endpoint is assumed to be available; if the check
        /// itself throws, the endpoint is treated as unavailable.
        /// </summary>
        private static bool EndpointAvailable(string name)
        {
            if (_hasEndpoint == null)
                return true;

            try
            {
                return (bool)_hasEndpoint.Invoke(null, new object[] { name });
            }
            catch
            {
                return false;
            }
        }

        private static void RegisterMagicItemChangedListener()
        {
            // Skips the subscription when it already happened, when the add method is missing, or
            // when the API reports no such endpoint.
            if (_listenerRegistered || _addMagicItemChangedListener == null || !EndpointAvailable("AddMagicItemChangedListener"))
                return;

            try
            {
                _magicItemChangedListener = OnMagicItemChanged;
                _addMagicItemChangedListener.Invoke(null, new object[] { _magicItemChangedListener });
                // Set only after Invoke returns, so a failed subscription leaves the flag false
                // and Reset does not try to remove anything.
                _listenerRegistered = true;
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce(
                    "epicloot-magic-change-listener-failed",
                    "NORLAZO: Epic Loot change-listener registration failed safely: " + ex.GetBaseException().Message);
                _magicItemChangedListener = null;
            }
        }

        /// <summary>
        /// Both arguments are ignored; any change to any item clears the whole comparison cache.
        /// </summary>
        private static void OnMagicItemChanged(ItemDrop.ItemData item, string reason)
        {
            Brivovel.Features.Interface.InterfacePerformanceCache.InvalidateComparisonCache();
        }

        private static void LogApiUnavailableOnce()
        {
            if (_loggedUnavailableApi)
                return;

            _loggedUnavailableApi = true;
            ModLog.WarningOnce(
                "epicloot-api-unavailable",
                "NORLAZO: Epic Loot is loaded but EpicLoot.API could not be resolved. NORLAZO will use fail-soft coexistence only; no Epic Loot internals are patched.");
        }
    }
}
