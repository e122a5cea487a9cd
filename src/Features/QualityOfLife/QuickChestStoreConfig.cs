/*
 * Binds the quick store options. The enable flag and distance are server-synced, while the
 * shortcut stays per player. Active is true only when the enable flag is on and the Path of
 * Valheiman compatibility check reports the mod absent, so a null entry counts as off.
 */
using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Core.Configuration;
using UnityEngine;
using Brivovel.Core.Compatibility;

namespace Brivovel.Features.QualityOfLife
{
    /// <summary>
    /// The 2–8 distance range named in the description is applied where the value is read, not at
    /// binding time.
    /// </summary>
    internal static class QuickChestStoreConfig { internal static ConfigEntry<bool> Enable;internal static ConfigEntry<KeyboardShortcut> Shortcut;internal static ConfigEntry<float> MaxDistance;internal static bool Active=>(Enable?.Value??false)&&!PathOfValheimanCompatibility.IsPresent(); internal static void Initialize(Launch plugin){ Enable=ConfigurationManagerIntegration.Bind(plugin.Config,"27 - Quality of Life - Quick Store","Enable Quick Store",true,"Deposit whole unequipped stacks from your inventory into empty slots of an accessible stationary chest. Never pull from chests or mutate item data. Items carrying custom data are always excluded. Automatically inactive with Path of Valheiman.",20);MaxDistance=ConfigurationManagerIntegration.Bind(plugin.Config,"27 - Quality of Life - Quick Store","Maximum Distance",5f,"Maximum range to the chest in metres, clamped to 2-8.",19);Shortcut=ConfigurationManagerIntegration.Bind(plugin.Config,"27 - Quality of Life - Quick Store","Quick Store Shortcut",new KeyboardShortcut(KeyCode.S,KeyCode.LeftAlt),"Look at an accessible chest or open its inventory, then use the Quick Store button or press the configured shortcut.",17);ServerSyncBridge.AddConfigEntry(Enable);ServerSyncBridge.AddConfigEntry(MaxDistance);} }
}
