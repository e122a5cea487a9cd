/*
 * Binds the plugin's top-level configuration and runs every subsystem config's Initialize and
 * Reset from one place. Initialize creates the server lock entry, five feature toggles that are
 * both synced through ServerSyncBridge and registered with FeatureGate, four
 * equipment-classification string entries that are synced, and three diagnostics entries that are
 * not passed to ServerSyncBridge here. Toggle changes reach their callbacks through FeatureGate's
 * deferred path, while the equipment and debug entries react directly in their SettingChanged
 * handlers. Reset removes those subscriptions, resets each subsystem and FeatureGate, and nulls
 * every entry.
 */
namespace Brivovel.Core.Configuration;

using System;
using BepInEx.Configuration;

internal static class UnboundConfig {
    /// <summary>
    /// Each entry stays null until Initialize binds it and returns to null after Reset, so code
    /// reading these fields has to allow for null, as the two properties below do.
    /// </summary>
    internal static ConfigEntry<bool> LockConfiguration;
    internal static ConfigEntry<string> UnknownEquipmentOverrides;
    internal static ConfigEntry<string> CustomArmorTiers;
    internal static ConfigEntry<string> CustomWeaponTiers;
    internal static ConfigEntry<string> CustomShieldTiers;
    internal static ConfigEntry<bool> DebugMode;
    internal static ConfigEntry<bool> ExtendedDiagnostics;
    internal static ConfigEntry<bool> SuppressVanillaGetBiomeWarningSpam;

    /// <summary>
    /// False while DebugMode is unbound, so diagnostics stay off before Initialize and after Reset.
    /// </summary>
    internal static bool FullDiagnosticsEnabled => DebugMode != null && DebugMode.Value;

    /// <summary>
    /// Both flags are required: with Debug Mode off and Extended Diagnostics on, this yields false.
    /// </summary>
    internal static bool ExtendedDiagnosticsEnabled => FullDiagnosticsEnabled && ExtendedDiagnostics != null && ExtendedDiagnostics.Value;

    internal static void Initialize(Launch plugin) {
        // With no plugin every entry stays null, and FeatureGate keeps its built-in defaults.
        if (plugin == null) {
            return;
        }
        LockConfiguration = ConfigurationManagerIntegration.Bind(plugin.Config, "00 - Server", "Lock Configuration", true, "Lock synchronized RalneZo gameplay settings to the server configuration.", 100, false, null, false, null, null, false);
        // ServerSyncBridge.Initialize has to run first; otherwise this call throws
        // InvalidOperationException and nothing below is bound.
        ServerSyncBridge.AddLockingConfigEntry(LockConfiguration);
        // Each toggle passes the current value to Bind and then decrements it: Rings gets 100,
        // Portals 99, Fishing & Throwing 98, Buildable Traders 97 and Farming & Water 96.
        int order = 100;
        // None of these five features is in FeatureGate's core list, so without a registration
        // Enabled would report them off; once registered, the entry, which defaults to true,
        // decides.
        BindFeature(plugin, RuntimeFeature.Rings, "Rings", true, order--, FeatureExposureCoordinator.OnRingsChanged);
        BindFeature(plugin, RuntimeFeature.Portals, "Portals", true, order--, FeatureExposureCoordinator.OnPortalsChanged);
        BindFeature(plugin, RuntimeFeature.FishingThrowing, "Fishing & Throwing", true, order--, Brivovel.Features.FishingThrowing.FishingThrowingContent.OnFeatureChanged);
        BindFeature(plugin, RuntimeFeature.BuildableTraders, "Buildable Traders", true, order--, FeatureExposureCoordinator.OnBuildableTradersChanged);
        BindFeature(plugin, RuntimeFeature.FarmingUtility, "Farming & Water", true, order--, FeatureExposureCoordinator.OnFarmingChanged);
        // Each subsystem binds its own entries against the same plugin config, in the order listed
        // here.
        Brivovel.Features.FishingThrowing.FishingThrowingConfig.Initialize(plugin);
        Brivovel.Crafting.CookingContentConfig.Initialize(plugin);
        Brivovel.Equipment.QuarryStrikeConfig.Initialize(plugin);
        Brivovel.Equipment.EquipmentQualityWeightConfig.Initialize(plugin);
        Brivovel.Equipment.ArmorReductionConfig.Initialize(plugin);
        Brivovel.Equipment.ForgePotentialConfig.Initialize(plugin);
        Brivovel.Features.Interface.ForgePreviewUiService.Initialize(plugin);
        Brivovel.Equipment.ExplorationAccessoryConfig.Initialize(plugin);
        Brivovel.Features.FoodRuntimeConfig.Initialize(plugin);
        Brivovel.Features.QualityOfLifeConfig.Initialize(plugin);
        Brivovel.Features.InventoryStatusHudConfig.Initialize(plugin);
        Brivovel.Features.HudLayoutConfig.Initialize(plugin);
        Brivovel.Features.Farming.FarmingUtilityConfig.Initialize(plugin);
        Brivovel.Features.Movement.MovementConfig.Initialize(plugin);
        Brivovel.Features.Combat.CombatConfig.Initialize(plugin);
        Brivovel.Features.Combat.ElementalDamageReworkConfig.Initialize(plugin);
        Brivovel.Features.BiomeExposureConfig.Initialize(plugin);
        Brivovel.Features.Interface.MainMenuLogoService.Initialize(plugin);
        Brivovel.Features.ShareSleepConfig.Initialize(plugin);
        Brivovel.Features.SurvivalDebuffConfig.Initialize(plugin);
        Brivovel.Features.Traps.TrapConfig.Initialize(plugin);
        Brivovel.Locations.LocationNamingConfig.Initialize(plugin);
        Brivovel.Locations.OfferingCooldownConfig.Initialize(plugin);
        Brivovel.Features.Forsaken.HiddenCursePowerConfig.Initialize(plugin);
        // The four equipment string entries are each added to ServerSync straight after binding,
        // and their changes go to the handlers attached in BindRuntimeHandlers.
        UnknownEquipmentOverrides = ConfigurationManagerIntegration.Bind(plugin.Config, "10 - Equipment Classification", "Unknown Equipment Overrides", string.Empty, "Optional server-synchronized overrides for IDs not present in authoritative dictionaries. Format: Prefab=Weapon;Prefab=Armor;Prefab=Ring;Prefab=Ignore. Known IDs are never overridden.", 100, true, null, false, null, null, false);
        ServerSyncBridge.AddConfigEntry(UnknownEquipmentOverrides);
        CustomArmorTiers = ConfigurationManagerIntegration.Bind(plugin.Config, "10 - Equipment Classification", "Custom Armor Tiers", string.Empty, "Server-locked mappings. Format: PrefabID:StatsTier:ItemPerkTier:ArmorPerkTier,PrefabID2:A:B:C. Entries may override built-in mappings.", 90, true, null, false, null, null, false);
        ServerSyncBridge.AddConfigEntry(CustomArmorTiers);
        CustomWeaponTiers = ConfigurationManagerIntegration.Bind(plugin.Config, "10 - Equipment Classification", "Custom Weapon Tiers", string.Empty, "Server-locked mappings. Format: PrefabID:StatsTier:SkillPerkTier:SubtypePerkTier:Skill:Subtype. Entries may override built-in mappings.", 80, true, null, false, null, null, false);
        ServerSyncBridge.AddConfigEntry(CustomWeaponTiers);
        CustomShieldTiers = ConfigurationManagerIntegration.Bind(plugin.Config, "10 - Equipment Classification", "Custom Shield Tiers", string.Empty, "Server-locked mappings. Format: PrefabID:Tier:Archetype where archetype is Buckler, Round or Tower. Entries may override built-in mappings.", 70, true, null, false, null, null, false);
        ServerSyncBridge.AddConfigEntry(CustomShieldTiers);
        // The three diagnostics entries are bound but not passed to ServerSyncBridge, so each
        // machine keeps its own values.
        DebugMode = ConfigurationManagerIntegration.Bind(plugin.Config, "90 - Diagnostics", "Debug Mode", false, "Enables NORLAZO diagnostic commands, lightweight performance snapshots and startup timing capture. Normal gameplay does not run diagnostic scans when this is disabled.", 120, false, null, false, null, null, false);
        ExtendedDiagnostics = ConfigurationManagerIntegration.Bind(plugin.Config, "90 - Diagnostics", "Extended Diagnostics", false, "When Debug Mode is enabled, also allows the expensive content/design/location/shader audit exports. Keep this disabled during normal play and enable it only while investigating content problems.", 115, true, null, false, null, null, false);
        SuppressVanillaGetBiomeWarningSpam = ConfigurationManagerIntegration.Bind(plugin.Config, "90 - Diagnostics", "Suppress Vanilla GetBiome Warning Spam", true, "Suppress only the repetitive vanilla 'GetBiome error X -> Y' ZLog warning. Independent of Debug Mode; this does not alter biome calculation or world generation.", 110, true, null, false, null, null, false);
        Brivovel.Core.Assets.ShaderReplacment.SetRepairCandidateOptimization(true);
        // The shader debug flag is copied once here; DebugModeSettingChanged keeps it in step
        // afterwards, and Reset sets it back to false.
        Brivovel.Core.Assets.ShaderReplacment.debug = FullDiagnosticsEnabled;
        // Handlers are attached last, after every entry they touch has been bound.
        BindRuntimeHandlers();
    }

    private static void BindRuntimeHandlers() {
        // Removing before adding keeps exactly one subscription per entry if Initialize runs
        // again, since removing a handler that is not attached does nothing.
        UnknownEquipmentOverrides.SettingChanged -= EquipmentClassificationSettingChanged;
        UnknownEquipmentOverrides.SettingChanged += EquipmentClassificationSettingChanged;
        CustomArmorTiers.SettingChanged -= EquipmentTierSettingChanged;
        CustomArmorTiers.SettingChanged += EquipmentTierSettingChanged;
        CustomWeaponTiers.SettingChanged -= EquipmentTierSettingChanged;
        CustomWeaponTiers.SettingChanged += EquipmentTierSettingChanged;
        CustomShieldTiers.SettingChanged -= EquipmentTierSettingChanged;
        CustomShieldTiers.SettingChanged += EquipmentTierSettingChanged;
        DebugMode.SettingChanged -= DebugModeSettingChanged;
        DebugMode.SettingChanged += DebugModeSettingChanged;
    }

    private static void DebugModeSettingChanged(object sender, EventArgs args) {
        // Reads the current DebugMode value through the property instead of the event arguments.
        Brivovel.Core.Assets.ShaderReplacment.debug = FullDiagnosticsEnabled;
    }

    private static void EquipmentClassificationSettingChanged(object sender, EventArgs args) {
        // Runs inside the SettingChanged event itself, without the coordinator's deferral that
        // feature toggles use.
        Brivovel.Equipment.EquipmentConfigurationReconcileService.RequestMappingsChanged();
    }

    private static void EquipmentTierSettingChanged(object sender, EventArgs args) {
        // Shared by the armor, weapon and shield entries; a change to any of the three makes the
        // same reconcile request.
        Brivovel.Equipment.EquipmentConfigurationReconcileService.RequestMappingsChanged();
    }

    private static void BindFeature(Launch plugin, RuntimeFeature feature, string key, bool defaultValue, int order, Action<bool> transition = null) {
        string description;
        // Portals and Buildable Traders get their own descriptions; every other toggle gets a
        // generic one built from its key.
        if (feature == RuntimeFeature.Portals) {
            description = "Allow metal scrap items to be carried through normal Valheim portals. NORLAZO does not patch portal routing, custom portal hashes, inventories or third-party portal rules.";
        } else if (feature == RuntimeFeature.BuildableTraders) {
            description = "Expose the buildable-trader whistle items in trader inventories. Trader network prefabs stay registered for save/network safety when disabled.";
        } else {
            description = "Enable the " + key + " subsystem. This option is exposed only for features with an implemented runtime transition.";
        }
        ConfigEntry<bool> entry = ConfigurationManagerIntegration.Bind(plugin.Config, "01 - Features", key, defaultValue, description, order, false, null, false, null, null, false);
        // The entry is synced first and then registered, so FeatureGate watches the same entry
        // that ServerSync updates, and its transition also runs when a server value arrives.
        ServerSyncBridge.AddConfigEntry(entry);
        FeatureGate.Register(feature, entry, transition);
    }

    internal static void Reset() {
        // The null checks let Reset run even when Initialize returned early or never ran.
        if (UnknownEquipmentOverrides != null) {
            UnknownEquipmentOverrides.SettingChanged -= EquipmentClassificationSettingChanged;
        }
        if (CustomArmorTiers != null) {
            CustomArmorTiers.SettingChanged -= EquipmentTierSettingChanged;
        }
        if (CustomWeaponTiers != null) {
            CustomWeaponTiers.SettingChanged -= EquipmentTierSettingChanged;
        }
        if (CustomShieldTiers != null) {
            CustomShieldTiers.SettingChanged -= EquipmentTierSettingChanged;
        }
        if (DebugMode != null) {
            DebugMode.SettingChanged -= DebugModeSettingChanged;
        }
        // These subsystem resets run before FeatureGate.Reset and before the entries here are
        // nulled.
        Brivovel.Features.FishingThrowing.FishingThrowingConfig.Reset();
        Brivovel.Crafting.CookingContentConfig.Reset();
        Brivovel.Features.QualityOfLifeConfig.Reset();
        Brivovel.Features.InventoryStatusHudConfig.Reset();
        Brivovel.Features.HudLayoutConfig.Reset();
        Brivovel.Features.Farming.FarmingUtilityConfig.Reset();
        Brivovel.Features.Movement.MovementConfig.Reset();
        Brivovel.Features.Combat.CombatConfig.Reset();
        Brivovel.Features.Combat.ElementalDamageReworkConfig.Reset();
        Brivovel.Features.QualityOfLife.NorlazoAdminProtection.ResetConfig();
        Brivovel.Features.QualityOfLife.NorlazoCorpseRunConfig.ResetConfig();
        Brivovel.Features.QualityOfLife.CaveMushroomStatusConfig.ResetConfig();
        Brivovel.Features.QualityOfLife.YggdrasilQolConfig.ResetConfig();
        Brivovel.Features.QualityOfLife.NorlazoAdvancedQol.ResetConfig();
        Brivovel.Features.BiomeExposureConfig.Reset();
        Brivovel.Features.Interface.MainMenuLogoService.Reset();
        Brivovel.Features.Traps.TrapConfig.Reset();
        Brivovel.Equipment.QuarryStrikeConfig.Reset();
        Brivovel.Equipment.EquipmentQualityWeightConfig.Reset();
        Brivovel.Equipment.ArmorReductionConfig.Reset();
        Brivovel.Features.Interface.ForgePreviewUiService.Reset();
        Brivovel.Equipment.ForgePotentialConfig.Reset();
        Brivovel.Equipment.ExplorationAccessoryConfig.Reset();
        Brivovel.Features.FoodRuntimeConfig.Reset();
        Brivovel.Features.ShareSleepConfig.Reset();
        Brivovel.Features.SurvivalDebuffConfig.Reset();
        Brivovel.Locations.LocationNamingConfig.Reset();
        Brivovel.Locations.OfferingCooldownConfig.Reset();
        Brivovel.Features.Forsaken.HiddenCursePowerConfig.Reset();
        // Unhooks the toggle handlers and drops the registrations, so FeatureGate.Enabled falls
        // back to its built-in defaults.
        FeatureGate.Reset();
        // Nulling the entries turns both diagnostics properties false and lets a later Initialize
        // bind fresh entries.
        LockConfiguration = null;
        UnknownEquipmentOverrides = null;
        CustomArmorTiers = null;
        CustomWeaponTiers = null;
        CustomShieldTiers = null;
        DebugMode = null;
        ExtendedDiagnostics = null;
        SuppressVanillaGetBiomeWarningSpam = null;
        // Repair-candidate tracking is set back to true directly on the field, and shader debug is
        // turned off.
        Brivovel.Core.Assets.ShaderReplacment.optimizeRepairCandidateTracking = true;
        Brivovel.Core.Assets.ShaderReplacment.debug = false;
    }
}
