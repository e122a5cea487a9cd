/*
 * Binds the server-synced switch for the elemental rework and turns every change of it into a
 * deferred reconcile request. Initialize removes the handler before adding it, so calling
 * Initialize more than once never stacks subscriptions. Reset unsubscribes and drops the entry,
 * after which Wanted reads false.
 */
using Brivovel.Core;
using Brivovel.Core.Configuration;
using Brivovel.Core.Compatibility;
using BepInEx.Configuration;

namespace Brivovel.Features.Combat {
  internal static class ElementalDamageReworkConfig {
    internal static ConfigEntry<bool> Enabled;

    internal static void Initialize(Launch plugin) {
      Enabled = ConfigurationManagerIntegration.Bind(plugin.Config, "32 - Combat - Elemental Damage",
        "Enable Elemental Damage Rework", true,
        "Use NORLAZO's five independent elemental statuses and split instant/over-time damage. Changes take effect during gameplay; disabling restores vanilla elemental damage and removes active NORLAZO-only elemental effects. Automatically inactive with Path of Valheiman. Server locked.",
        100, false, null, false, null, null, false);
      ServerSyncBridge.AddConfigEntry(Enabled);
      Enabled.SettingChanged -= EnabledSettingChanged;
      Enabled.SettingChanged += EnabledSettingChanged;
    }

    private static void EnabledSettingChanged(object sender, System.EventArgs args) {
      // The reconcile is queued through the coordinator instead of running inside the change
      // event.
      SynchronizedConfigRuntimeCoordinator.Request(ElementalDamageReworkService.ReconcileEnabledState);
    }

    internal static void Reset() {
      if (Enabled != null) Enabled.SettingChanged -= EnabledSettingChanged;
      Enabled = null;
    }

    /// <summary>
    /// Wanted reflects only the config and the compatibility check. Whether the rework really runs
    /// also depends on the IL match and on status registration, which Active adds on top.
    /// </summary>
    internal static bool Wanted => Enabled != null && Enabled.Value &&
      !PathOfValheimanCompatibility.IsPresent();
  }
}
