/*
 * Binds the quality-of-life config entries through ConfigurationManagerIntegration.Bind into
 * sections prefixed "27 - QoL", each with a default, a description and a trailing ordering number.
 * The fields stay null until Initialize runs, so callers must run it before reading them. Only the
 * four hoe-radius entries are registered with ServerSyncBridge. Every other entry, including the
 * hoe modifier key, stays local.
 */
using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features.QualityOfLife
{
    internal static class NextQolConfig
    {
        /// <summary>
        /// Hoe-radius switch, synced through ServerSyncBridge.
        /// </summary>
        internal static ConfigEntry<bool> HoeRadius;
        /// <summary>
        /// Radius bounds and per-notch step in metres. Their descriptions mention clamps, but
        /// nothing here clamps the values.
        /// </summary>
        internal static ConfigEntry<float> HoeMinRadius, HoeMaxRadius, HoeStep;
        /// <summary>
        /// Key held together with the mouse wheel. It is not registered for syncing.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> HoeModifier;
        /// <summary>
        /// Inventory split and discard switches, each paired with its own shortcut below.
        /// </summary>
        internal static ConfigEntry<bool> AutoSplitStack;
        internal static ConfigEntry<KeyboardShortcut> SplitKey;
        internal static ConfigEntry<bool> DiscardItem;
        internal static ConfigEntry<KeyboardShortcut> DiscardKey;
        /// <summary>
        /// Coordinate overlay switch and which coordinates it shows.
        /// </summary>
        internal static ConfigEntry<bool> MapCoordinates, ShowPlayerCoords, ShowCursorCoords;
        /// <summary>
        /// Font size for the overlay. Its description gives a 10–24 range that is not enforced
        /// here.
        /// </summary>
        internal static ConfigEntry<int> MapCoordinatesFontSize;
        /// <summary>
        /// Hammer health display and its optional support readout.
        /// </summary>
        internal static ConfigEntry<bool> BuildingHealth, BuildingSupport;
        internal static ConfigEntry<bool> MovableInventory;
        internal static ConfigEntry<KeyboardShortcut> MoveWindowModifier;
        /// <summary>
        /// Saved window anchors. All four default to (-1, -1).
        /// </summary>
        internal static ConfigEntry<Vector2> PlayerWindowPosition, ContainerWindowPosition, CraftWindowPosition, InfoWindowPosition;

        internal static void Initialize(Brivovel.Core.Launch plugin)
        {
            // The final argument is the ordering value passed to Bind. Within each section the
            // values count down.
            HoeRadius = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Hoe Radius", "Enabled", true, "Alt + mouse wheel adjusts only the local player's selected hoe terrain operation; no prefab/world defaults are rewritten.", 20);
            HoeModifier = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Hoe Radius", "Modifier", new KeyboardShortcut(KeyCode.LeftAlt), "Hold to adjust radius using the mouse wheel.", 19);
            HoeMinRadius = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Hoe Radius", "Minimum Radius", 0.5f, "Lower bound in metres (clamped >= 0.5).", 18);
            HoeMaxRadius = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Hoe Radius", "Maximum Radius", 8f, "Upper bound in metres (clamped <= 8).", 17);
            HoeStep = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Hoe Radius", "Wheel Step", 0.3f, "Radius adjustment per wheel notch (0.05–2 m).", 16);
            // Registration happens after binding, so the synced entries already exist when they
            // are added.
            ServerSyncBridge.AddConfigEntry(HoeRadius); ServerSyncBridge.AddConfigEntry(HoeMinRadius); ServerSyncBridge.AddConfigEntry(HoeMaxRadius); ServerSyncBridge.AddConfigEntry(HoeStep);

            // Inventory entries use ordering values 30 down to 27, starting higher than the other
            // sections.
            AutoSplitStack = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Inventory", "Enable Auto Split Stack", true, "Hold Shift and right-click a stack to drag half (uses vanilla inventory drag). Automatically inactive with Path of Valheiman.", 30);
            SplitKey = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Inventory", "Split Modifier", new KeyboardShortcut(KeyCode.LeftShift), "Modifier for split-on-right-click.", 29);
            // The two-press delete confirmation and the protection for items with custom data are
            // described here, but they are not implemented in this method.
            DiscardItem = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Inventory", "Enable Discard Item", true, "While dragging an item from your own inventory, click the trash icon twice or press Delete twice within 2 seconds to permanently destroy the dragged quantity. No materials refunded. Items with custom data are always protected. Automatically inactive with Path of Valheiman.", 28);
            DiscardKey = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Inventory", "Discard Shortcut", new KeyboardShortcut(KeyCode.Delete), "Press twice to confirm irreversible item deletion.", 27);

            // Map coordinate entries, all local to the client.
            MapCoordinates = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Map Coordinates", "Enable Coordinates Overlay", true, "Client-only coordinates below minimap; reposition using HUD Layout Editor or SeneaL UI.", 20);
            ShowPlayerCoords = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Map Coordinates", "Show Player Position", true, "Show X / Y / Z player position.", 19);
            ShowCursorCoords = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Map Coordinates", "Show Map Cursor", true, "Show X / Z under the pointer when the large map is open.", 18);
            MapCoordinatesFontSize = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Map Coordinates", "Text Size", 15, "Font size, clamped 10–24.", 16);

            // Health display entries, bound with on-by-default values.
            BuildingHealth = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Building Health", "Enable Hammer Health Display", true, "Show targeted piece health only with the vanilla Hammer equipped.", 20);
            BuildingSupport = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Building Health", "Show Support", true, "Also display piece support when available.", 19);

            // Movable window toggle and its drag modifier key.
            MovableInventory = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Inventory Windows", "Enable Movable Windows", true, "Hold Ctrl and drag the panel background to reposition vanilla inventory windows.", 20);
            MoveWindowModifier = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Inventory Windows", "Drag Modifier", new KeyboardShortcut(KeyCode.LeftControl), "Modifier held while dragging a panel background.", 19);
            // Shared sentinel. The descriptions state that (-1, -1) means the default window
            // placement.
            var unset = new Vector2(-1, -1);
            PlayerWindowPosition = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Inventory Windows", "Player Window Anchor", unset, "Saved local anchor; -1/-1 = vanilla.", 18);
            ContainerWindowPosition = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Inventory Windows", "Container Window Anchor", unset, "Saved local anchor; -1/-1 = vanilla.", 17);
            CraftWindowPosition = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Inventory Windows", "Craft Window Anchor", unset, "Saved local anchor; -1/-1 = vanilla.", 16);
            InfoWindowPosition = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - QoL - Inventory Windows", "Info Window Anchor", unset, "Saved local anchor; -1/-1 = vanilla.", 15);
        }
    }
}
