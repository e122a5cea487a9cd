/*
 * Holds two server-synchronized toggles that decide whether the vanilla Wishbone and Wisplight are
 * reworked. Any change is queued through the config coordinator to
 * AccessoryItemService.ApplyConfigurationChange. Reset detaches the handlers, clears the entries
 * and drops the accessory snapshots.
 */
using BepInEx.Configuration;
using Brivovel.Core.Configuration;

namespace Brivovel.Equipment
{
    /// <summary>Server-locked exploration accessory compatibility settings.</summary>
    internal static class ExplorationAccessoryConfig
    {
        internal static ConfigEntry<bool> ModifyWishbone;
        internal static ConfigEntry<bool> ModifyWisplight;

        /// <summary>
        /// An unbound entry counts as enabled, matching the entry's default of true.
        /// </summary>
        internal static bool WishboneEnabled
        {
            get { return ModifyWishbone == null || ModifyWishbone.Value; }
        }

        internal static bool WisplightEnabled
        {
            get { return ModifyWisplight == null || ModifyWisplight.Value; }
        }

        internal static void Initialize(Core.Launch plugin)
        {
            // Order 100 versus 90 lists Wishbone above Wisplight within the section.
            ModifyWishbone = ConfigurationManagerIntegration.Bind(plugin.Config, "12 - Equipment - Vanilla Exploration Accessories", "Enable NORLAZO Wishbone Changes", true, "Convert vanilla Wishbone to a Trinket and apply NORLAZO bonuses/description. Disable to leave its vanilla slot and effects alone. Server-locked. Re-equip the item after changes.", 100);
            ModifyWisplight = ConfigurationManagerIntegration.Bind(plugin.Config, "12 - Equipment - Vanilla Exploration Accessories", "Enable NORLAZO Wisplight Changes", true, "Convert vanilla Wisplight (Demister) to a Trinket and enable NORLAZO quality, bonuses, range and upgrade recipe. Disable for vanilla behaviour. Server-locked. Re-equip after changes.", 90);
            ServerSyncBridge.AddConfigEntry(ModifyWishbone);
            ServerSyncBridge.AddConfigEntry(ModifyWisplight);
            // Initialize adds handlers without removing earlier ones, so Reset must run before a
            // second Initialize to avoid double notifications.
            ModifyWishbone.SettingChanged += OnChanged;
            ModifyWisplight.SettingChanged += OnChanged;
        }

        private static void OnChanged(object sender, System.EventArgs args)
        {
            // The change is routed through the coordinator instead of being applied inside the
            // event.
            SynchronizedConfigRuntimeCoordinator.Request(AccessoryItemService.ApplyConfigurationChange);
        }

        internal static void Reset()
        {
            // A restarted dedicated server in the same process must not inherit
            // the first selected world database or its event subscriptions.
            if (ModifyWishbone != null) ModifyWishbone.SettingChanged -= OnChanged;
            if (ModifyWisplight != null) ModifyWisplight.SettingChanged -= OnChanged;
            ModifyWishbone = null;
            ModifyWisplight = null;
            // Snapshots are cleared together with the entries, so the next Initialize starts from
            // a clean state.
            AccessoryItemService.ResetSnapshots();
        }
    }
}
