using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Clutter
{
    /// <summary>
    /// Builds ground clutter records for the mod's clutter prefabs (ClutterList) and adds them to
    /// the game's clutter system, like the vegetation builder does for vegetation.
    /// </summary>
    public class ClutterBuilder
    {
        /// <summary>
        /// One record per clutter prefab name, kept so a clutter system that starts later can
        /// still take them.
        /// </summary>
        public static readonly List<ClutterSystem.Clutter> Clutters = new List<ClutterSystem.Clutter>();

        public void createClutterObjects(List<GameObject> clutterList)
        {
            if (clutterList == null) return;
            foreach (GameObject prefab in clutterList)
            {
                if (prefab == null || string.IsNullOrEmpty(prefab.name)) continue;
                if (Clutters.Exists(x => string.Equals(x.m_name, prefab.name, StringComparison.Ordinal))) continue;
                Clutters.Add(new ClutterSystem.Clutter { m_name = prefab.name, m_prefab = prefab, m_enabled = true });
            }

            AddTo(ClutterSystem.instance);
        }

        /// <summary>
        /// Appends the records the clutter system lacks, matched by name.
        /// </summary>
        internal static void AddTo(ClutterSystem system)
        {
            if (system == null) return;
            if (system.m_clutter == null) system.m_clutter = new List<ClutterSystem.Clutter>();
            foreach (ClutterSystem.Clutter clutter in Clutters)
            {
                if (system.m_clutter.Exists(x => x != null && string.Equals(x.m_name, clutter.m_name, StringComparison.Ordinal))) continue;
                system.m_clutter.Add(clutter);
            }
        }
    }

    /// <summary>
    /// A clutter system that wakes after the plug-in's start takes the kept records.
    /// </summary>
    [HarmonyPatch(typeof(ClutterSystem), "Awake")]
    internal static class ClutterSystemAwakePatch
    {
        private static void Postfix(ClutterSystem __instance) => ClutterBuilder.AddTo(__instance);
    }
}
