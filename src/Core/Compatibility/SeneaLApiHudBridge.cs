/*
 * Looks up the SeneaL API plugin by GUID at runtime and binds, by reflection, a static HUD Add
 * method, a matching Remove method and an optional Placed property on Add's return type. Resolve
 * runs lazily through HasHudProvider, and Register goes through that property before calling Add,
 * so IsPlaced and Remove depend on an earlier successful resolution. Each successful Register
 * stores the returned handle in Handles under its id. IsPlaced reads Placed from that handle, and
 * Remove passes it back to SeneaL. Failures are logged once and reported as false instead of
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Core.Compatibility
{
    /// <summary>
    /// Resolves SeneaL's runtime API late and reflectively, avoiding a hard compile
    /// dependency on SeneaL.
    /// </summary>
    internal static class SeneaLApiHudBridge
    {
        private const string ApiGuid = "seneaL.valheim.api";
        /// <summary>
        /// Maps a caller's panel id to the handle object that SeneaL's Add returned. Keys are
        /// ordinal, so ids that differ only in case are separate registrations.
        /// </summary>
        private static readonly Dictionary<string, object> Handles =
            new Dictionary<string, object>(StringComparer.Ordinal);
        /// <summary>
        /// Set only once the API plugin is found, so earlier calls keep retrying detection. After
        /// that point a failed binding is never retried, and _supported stays false.
        /// </summary>
        private static bool _resolved;
        private static bool _supported;
        private static MethodInfo _add;
        private static MethodInfo _remove;
        private static PropertyInfo _placed;

        internal static bool HasHudProvider
        {
            get
            {
                Resolve();
                return _supported;
            }
        }

        private static void Resolve()
        {
            if (_resolved) return;

            // While SeneaL UI or the API plugin is absent, this returns without marking the bridge
            // resolved, so a later call can still bind once the plugin appears in PluginInfos.
            if (!SeneaLUiCompatibility.IsLoaded ||
                BepInEx.Bootstrap.Chainloader.PluginInfos == null ||
                !BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(ApiGuid))
            {
                return;
            }

            // Marked before the reflective work, so an exception or a missing member leaves the
            // bridge unsupported instead of repeating the lookup on every call.
            _resolved = true;
            try
            {
                Assembly apiAssembly = BepInEx.Bootstrap.Chainloader
                    .PluginInfos[ApiGuid].Instance.GetType().Assembly;
                Type apiType = apiAssembly.GetType("SeneaL.API.Api", false);
                Type hudType = apiAssembly.GetType("SeneaL.API.HudElements", false);
                if (apiType == null || hudType == null) return;

                MethodInfo has = apiType.GetMethod(
                    "Has",
                    BindingFlags.Public | BindingFlags.Static,
                    null,
                    new[] { typeof(string) },
                    null);
                // The API must report the "hud" capability through its static Has(string) before
                // any HUD member is bound.
                if (has == null || !(bool)has.Invoke(null, new object[] { "hud" })) return;

                // Accepts any static Add that takes three strings and a parameter a RectTransform
                // can be passed as. If several overloads match, the last one enumerated wins.
                foreach (MethodInfo candidate in hudType.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    ParameterInfo[] parameters = candidate.GetParameters();
                    if (candidate.Name == "Add" && parameters.Length == 4 &&
                        parameters[0].ParameterType == typeof(string) &&
                        parameters[1].ParameterType == typeof(string) &&
                        parameters[2].ParameterType == typeof(string) &&
                        typeof(RectTransform).IsAssignableFrom(parameters[3].ParameterType))
                    {
                        _add = candidate;
                    }
                }
                // A void Add returns no handle to keep, so the bridge stays unsupported.
                if (_add == null || _add.ReturnType == typeof(void)) return;

                foreach (MethodInfo candidate in hudType.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    ParameterInfo[] parameters = candidate.GetParameters();
                    // Remove must take one parameter that Add's handle type can be assigned to.
                    if (candidate.Name == "Remove" && parameters.Length == 1 &&
                        parameters[0].ParameterType.IsAssignableFrom(_add.ReturnType))
                    {
                        _remove = candidate;
                    }
                }
                if (_remove == null) return;

                // Placed is optional. A null result here still leaves the bridge supported, and
                // IsPlaced then answers false.
                _placed = _add.ReturnType.GetProperty(
                    "Placed",
                    BindingFlags.Public | BindingFlags.Instance);
                _supported = true;
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("norlazo-seneal-api-hud-bridge",
                    "SeneaL HUD API is unavailable; using NORLAZO fallback layout: " + ex.Message);
            }
        }

        internal static bool Register(string id, string title, RectTransform rect)
        {
            // Any earlier registration under the same id is removed first, so SeneaL is not left
            // holding two handles for one panel.
            if (!HasHudProvider || rect == null || string.IsNullOrEmpty(id)) return false;
            Remove(id);

            try
            {
                object handle = _add.Invoke(null, new object[]
                {
                    "brivovel.beldevio.RalneZo",
                    id,
                    title,
                    rect
                });
                // A null handle counts as a failed registration, and nothing is stored.
                if (handle == null) return false;
                Handles[id] = handle;
                return true;
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("norlazo-seneal-register-hud",
                    "SeneaL HUD registration failed; NORLAZO panel remains visible: " + ex.Message);
                return false;
            }
        }

        internal static bool IsPlaced(string id)
        {
            // Does not call Resolve, so this answers false until resolution has succeeded. A
            // Placed property whose type is not bool is also read as not placed.
            if (!_supported || _placed == null ||
                _placed.PropertyType != typeof(bool))
            {
                return false;
            }

            object handle;
            if (!Handles.TryGetValue(id, out handle)) return false;

            try
            {
                return (bool)_placed.GetValue(handle, null);
            }
            catch
            {
                return false;
            }
        }

        internal static void Remove(string id)
        {
            object handle;
            // Unknown or empty ids do nothing, which lets Register call this unconditionally
            // before adding.
            if (string.IsNullOrEmpty(id) || !Handles.TryGetValue(id, out handle)) return;

            // The registration is dropped locally even if SeneaL rejects the handle.
            Handles.Remove(id);
            try
            {
                if (_remove != null) _remove.Invoke(null, new object[] { handle });
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("norlazo-seneal-remove-hud",
                    "SeneaL HUD unregister failed: " + ex.Message);
            }
        }
    }
}
