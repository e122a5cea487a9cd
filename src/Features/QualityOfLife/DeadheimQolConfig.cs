/*
 * Binds the quality-of-life settings for fire colors, chest labels, chest sorting and device
 * details into the plugin's config file through ConfigurationManagerIntegration.Bind. Each entry
 * is kept in a static field that the feature code reads. Initialize must run before any of these
 * fields is read. Until then they are null, and the chest code treats a null toggle as disabled.
 */
using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features.QualityOfLife;

internal static class DeadheimQolConfig
{
    internal static ConfigEntry<bool> FireColors;
    internal static ConfigEntry<KeyboardShortcut> FireKey;
    internal static ConfigEntry<float> FireRefreshInterval;
    internal static ConfigEntry<bool> ChestLabels;
    internal static ConfigEntry<KeyboardShortcut> LabelKey;
    internal static ConfigEntry<int> MaxLabelLength;
    internal static ConfigEntry<bool> ChestSorting;
    internal static ConfigEntry<bool> SortButton;
    internal static ConfigEntry<KeyboardShortcut> SortKey;
    internal static ConfigEntry<bool> DeviceDetails;

    /// <summary>
    /// Every Bind call writes into plugin.Config. The ServerSyncBridge calls come last, after all
    /// the entries they receive have been created.
    /// </summary>
    internal static void Initialize(Launch plugin)
    {
        // The trailing integer is passed to Bind along with section, key, default and description.
        // Within each section these values descend in the order the entries are bound.
        FireColors = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Fire Colors", "Enable Fire Colors", true, "Enable optional per-fireplace flame tint selection, persisted in its own ZDO.", 20);
        FireKey = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Fire Colors", "Cycle Fire Color Key", new KeyboardShortcut(KeyCode.F, KeyCode.LeftAlt), "While looking at a fireplace, cycle its visual flame color. Does not change fuel, heat, or damage.", 19);
        FireRefreshInterval = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Fire Colors", "Color Sync Poll Interval Seconds", 2.5f, "Client visual-only ZDO refresh (1–10 seconds); callbacks are staggered across fireplaces to avoid load spikes. Applied when fireplaces are enabled.", 18);
        ChestLabels = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Chests", "Enable Chest Labels", true, "Permit custom names (up to the configured character limit) on accessible stationary chests.", 30);
        LabelKey = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Chests", "Rename Chest Key", new KeyboardShortcut(KeyCode.N, KeyCode.LeftAlt), "Look at an accessible stationary chest to open vanilla text input.", 29);
        // The value is not limited here. The chest code clamps it to 1–64 wherever it is read, so
        // a setting of 0 acts as 1 and 100 acts as 64.
        MaxLabelLength = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Chests", "Max Chest Label Length", 32, "Maximum length of chest names, clamped to 1-64.", 28);
        ChestSorting = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Chests", "Enable Chest Sorting", true, "Enable manual alphabetical sorting for an opened chest. Does not move items between inventories.", 27);
        SortButton = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Chests", "Show Chest Sort Button", true, "Show a Sort button alongside the existing take-all/stack-all controls.", 26);
        SortKey = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Chests", "Sort Chest Key", new KeyboardShortcut(KeyCode.O, KeyCode.LeftAlt), "Sort the currently opened chest, provided this client owns its ZDO.", 25);
        DeviceDetails = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Enable Extended Device Information", true, "Master toggle for NORLAZO station/device details; the existing Show Station Details option must also be enabled.", 15);
        // Only these four entries are handed to ServerSyncBridge. The shortcut keys, poll
        // interval, sort-button toggle and device-details toggle are not passed to it.
        ServerSyncBridge.AddConfigEntry(FireColors);
        ServerSyncBridge.AddConfigEntry(ChestLabels);
        ServerSyncBridge.AddConfigEntry(MaxLabelLength);
        ServerSyncBridge.AddConfigEntry(ChestSorting);
    }
}
