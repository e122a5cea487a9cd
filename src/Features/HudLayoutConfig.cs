/*
 * Binds the client-local HUD settings: the key that toggles the layout editor, an offset X, offset
 * Y and scale for each named HUD element, and the position, scale and enabled switch of the
 * inventory status panel. The HUD elements are kept in order in Native, and each one carries its
 * own config entries. When a position or scale of the inventory panel changes,
 * InventoryStatusHudService.ApplyConfiguredLayout runs. Both classes pair Initialize with a Reset
 * that clears what Initialize set up.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Brivovel.Core.Configuration;
using Brivovel.Core;
using UnityEngine;

namespace Brivovel.Features
{
    /// <summary>
    /// Runtime HUD layout preferences. These are client-local settings only.
    /// </summary>
    internal static class HudLayoutConfig
    {
        /// <summary>
        /// One HUD element. Id is the prefix of its config keys, and Label is the text added to
        /// their descriptions.
        /// </summary>
        internal sealed class Placement
        {
            internal string Id;
            internal string Label;
            internal ConfigEntry<float> X;
            internal ConfigEntry<float> Y;
            internal ConfigEntry<float> Scale;
        }

        /// <summary>
        /// Filled by Initialize in the order of the Add calls below, ten elements in all.
        /// </summary>
        internal static readonly List<Placement> Native = new List<Placement>(9);
        internal static ConfigEntry<KeyCode> EditorKey;

        internal static void Initialize(Launch plugin)
        {
            if (plugin == null) return;
            EditorKey = ConfigurationManagerIntegration.Bind(plugin.Config, "32 - Interface - HUD Layout Editor", "Toggle Layout Editor", KeyCode.PageUp, "Local key to edit vanilla and NORLAZO HUD positions and scales. Default PageUp. Esc or the same key closes the editor. Local setting; no ServerSync.", 100);
            // A stored F8 is replaced with PageUp and written back through the config entry.
            if (EditorKey != null && EditorKey.Value == KeyCode.F8)
                EditorKey.Value = KeyCode.PageUp;
            // Cleared first so that a repeated Initialize does not add the elements twice.
            Native.Clear();
            Add(plugin, "32 - Interface - HUD Layout Editor", "Health", "Health bar", 90);
            Add(plugin, "32 - Interface - HUD Layout Editor", "Food", "Food bars and food icons", 80);
            Add(plugin, "32 - Interface - HUD Layout Editor", "Stamina", "Stamina bar", 70);
            Add(plugin, "32 - Interface - HUD Layout Editor", "Eitr", "Eitr bar", 60);
            Add(plugin, "32 - Interface - HUD Layout Editor", "Adrenaline", "Adrenaline bar", 50);
            Add(plugin, "32 - Interface - HUD Layout Editor", "GuardianPower", "Guardian Power", 40);
            Add(plugin, "32 - Interface - HUD Layout Editor", "StatusEffects", "Status effect icons", 30);
            Add(plugin, "32 - Interface - HUD Layout Editor", "SmallMinimap", "Small minimap only (not the full map)", 20);
            Add(plugin, "32 - Interface - HUD Layout Editor", "MapCoordinates", "Map Coordinates", 15);
            Add(plugin, "32 - Interface - HUD Layout Editor", "ExtraSkillsXP", "Extra Skills XP / Total Level", 10);
        }

        /// <summary>
        /// Binds three entries per element with descending order values. For example, Health with
        /// order 90 gives "Health Offset X" at 90, "Health Offset Y" at 89 and "Health Scale" at
        /// 88. Offsets may range from -3000 to 3000 and scale from 0.5 to 2.5.
        /// </summary>
        private static void Add(Launch plugin, string section, string id, string label, int order)
        {
            Placement p = new Placement { Id = id, Label = label };
            p.X = ConfigurationManagerIntegration.Bind(plugin.Config, section, id + " Offset X", 0f, "Local offset relative to Valheim\u0027s original HUD position: " + label, order, true, new AcceptableValueRange<float>(-3000f, 3000f));
            p.Y = ConfigurationManagerIntegration.Bind(plugin.Config, section, id + " Offset Y", 0f, "Local offset relative to Valheim\u0027s original HUD position: " + label, order - 1, true, new AcceptableValueRange<float>(-3000f, 3000f));
            p.Scale = ConfigurationManagerIntegration.Bind(plugin.Config, section, id + " Scale", 1f, "Local scale for " + label, order - 2, true, new AcceptableValueRange<float>(0.5f, 2.5f));
            Native.Add(p);
        }

        /// <summary>
        /// Drops the key entry and empties the list; it does not unbind anything from the config
        /// file.
        /// </summary>
        internal static void Reset() { EditorKey = null; Native.Clear(); }
    }

    internal static class InventoryStatusHudConfig
    {
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<float> PositionX;
        internal static ConfigEntry<float> PositionY;
        internal static ConfigEntry<float> Scale;

        internal static void Initialize(Launch plugin)
        {
            if (plugin == null) return;
            Enabled = ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Interface - Inventory Status HUD",
                "Enable Inventory Status HUD", true,
                "Show a compact two-line weight and occupied-inventory-slots panel. Local display option; does not change carry capacity or inventory size.", 100);
            PositionX = ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Interface - Inventory Status HUD", "Position X", 160f,
                "Local HUD X position. Open the configurable HUD Layout Editor (default PageUp) and drag this panel to move it.",
                90, true);
            PositionY = ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Interface - Inventory Status HUD", "Position Y", 112f,
                "Local HUD Y position from the lower left. Open the HUD Layout Editor and drag this panel to move it.",
                80, true);
            Scale = ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Interface - Inventory Status HUD", "Scale", 1f,
                "Local HUD scale. Open the HUD Layout Editor and use the mouse wheel over the selected panel to change its scale.",
                70, true, new AcceptableValueRange<float>(0.5f, 2.5f));
            // Removing the handlers before adding them keeps each entry at exactly one handler,
            // even when Initialize runs more than once.
            PositionX.SettingChanged -= OnLayoutChanged;
            PositionY.SettingChanged -= OnLayoutChanged;
            Scale.SettingChanged -= OnLayoutChanged;
            PositionX.SettingChanged += OnLayoutChanged;
            PositionY.SettingChanged += OnLayoutChanged;
            Scale.SettingChanged += OnLayoutChanged;
        }
        internal static void Reset()
        {
            // The null checks let Reset run safely before Initialize or run twice.
            if (PositionX != null) PositionX.SettingChanged -= OnLayoutChanged;
            if (PositionY != null) PositionY.SettingChanged -= OnLayoutChanged;
            if (Scale != null) Scale.SettingChanged -= OnLayoutChanged;
            Enabled = null; PositionX = null; PositionY = null; Scale = null;
        }
        /// <summary>
        /// Fires on changes to position or scale only; the Enabled entry has no handler.
        /// </summary>
        private static void OnLayoutChanged(object sender, System.EventArgs args) { Features.Interface.InventoryStatusHudService.ApplyConfiguredLayout(); }
    }
}
