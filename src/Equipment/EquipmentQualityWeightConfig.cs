/*
 * Binds seven server-synchronized settings: an on/off switch and six per-quality weight
 * percentages for three armor types, shields and two weapon classes. Initialize binds each entry,
 * registers it with ServerSyncBridge, and then attaches one shared SettingChanged handler to all
 * of them, so any change requests an equipment balance reconcile. GetArmorScale and GetWeaponScale
 * turn a percentage into a per-step fraction and use the bound default when an entry is missing.
 * Reset detaches the handler and clears every entry so that Initialize can bind them again.
 */
using System;
using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Core.Configuration;

namespace Brivovel.Equipment
{
    internal static class EquipmentQualityWeightConfig
    {
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<float> LightArmorPercentPerQuality;
        internal static ConfigEntry<float> MediumArmorPercentPerQuality;
        internal static ConfigEntry<float> HeavyArmorPercentPerQuality;
        internal static ConfigEntry<float> ShieldPercentPerQuality;
        internal static ConfigEntry<float> StandardWeaponPercentPerQuality;
        internal static ConfigEntry<float> HeavyTwoHandedWeaponPercentPerQuality;

        internal static void Initialize(Launch plugin)
        {
            if (plugin == null) return;
            // The value is post-decremented for each binding, so the seven entries get orders 100
            // down to 94 in the sequence they are bound within the section.
            int order = 100;
            Enabled = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "12 - Equipment - Quality Weight", "Enable Quality Weight Scaling", true,
                "Increase the effective weight of upgradeable NORLAZO-managed equipment as quality rises. This is a small tradeoff for improved armor, damage and durability. Q1 is unchanged; every quality step above Q1 adds the configured percentage.", order--));
            LightArmorPercentPerQuality = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "12 - Equipment - Quality Weight", "Light Armor Weight Per Quality Percent", 1f,
                "Extra weight per quality step above Q1 for Light armor, including Light belts/capes when classified by NORLAZO. Q4 at 1% is 3% heavier than Q1.", order--,
                acceptableValues: new AcceptableValueRange<float>(0f, 5f), displayName: "Light Armor (% per quality)"));
            MediumArmorPercentPerQuality = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "12 - Equipment - Quality Weight", "Medium Armor Weight Per Quality Percent", 2f,
                "Extra weight per quality step above Q1 for Medium armor, including Medium belts/capes when classified by NORLAZO. Q4 at 2% is 6% heavier than Q1.", order--,
                acceptableValues: new AcceptableValueRange<float>(0f, 5f), displayName: "Medium Armor (% per quality)"));
            HeavyArmorPercentPerQuality = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "12 - Equipment - Quality Weight", "Heavy Armor Weight Per Quality Percent", 3f,
                "Extra weight per quality step above Q1 for Heavy armor, including Heavy belts/capes when classified by NORLAZO. Q4 at 3% is 9% heavier than Q1.", order--,
                acceptableValues: new AcceptableValueRange<float>(0f, 5f), displayName: "Heavy Armor (% per quality)"));
            ShieldPercentPerQuality = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "12 - Equipment - Quality Weight", "Shield Weight Per Quality Percent", 3f,
                "Extra weight per quality step above Q1 for NORLAZO-managed shields. Q4 at 3% is 9% heavier than Q1.", order--,
                acceptableValues: new AcceptableValueRange<float>(0f, 5f), displayName: "Shields (% per quality)"));
            StandardWeaponPercentPerQuality = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "12 - Equipment - Quality Weight", "Standard Weapon Weight Per Quality Percent", 2f,
                "Extra weight per quality step above Q1 for ordinary NORLAZO-managed weapons. Q4 at 2% is 6% heavier than Q1.", order--,
                acceptableValues: new AcceptableValueRange<float>(0f, 5f), displayName: "Standard Weapons (% per quality)"));
            HeavyTwoHandedWeaponPercentPerQuality = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "12 - Equipment - Quality Weight", "Heavy Two Handed Weapon Weight Per Quality Percent", 3f,
                "Extra weight per quality step above Q1 for true two-handed/heavy NORLAZO-managed weapons. Q4 at 3% is 9% heavier than Q1.", order--,
                acceptableValues: new AcceptableValueRange<float>(0f, 5f), displayName: "Heavy / Two-Handed Weapons (% per quality)"));
            // Handlers are attached only after all entries are bound and registered. Bind skips an
            // entry that is null.
            BindRuntimeHandlers();
        }
        /// <summary>
        /// Registers the entry for server synchronization and returns it unchanged, which lets it
        /// wrap each Bind call inline.
        /// </summary>
        private static ConfigEntry<T> Sync<T>(ConfigEntry<T> entry)
        {
            ServerSyncBridge.AddConfigEntry(entry);
            return entry;
        }
        private static void BindRuntimeHandlers()
        {
            Bind(Enabled);
            Bind(LightArmorPercentPerQuality);
            Bind(MediumArmorPercentPerQuality);
            Bind(HeavyArmorPercentPerQuality);
            Bind(ShieldPercentPerQuality);
            Bind(StandardWeaponPercentPerQuality);
            Bind(HeavyTwoHandedWeaponPercentPerQuality);
        }
        /// <summary>
        /// Removing the handler before adding it means that calling Initialize again without Reset
        /// does not stack subscriptions. One change then produces one reconcile request.
        /// </summary>
        private static void Bind<T>(ConfigEntry<T> entry)
        {
            if (entry == null) return;
            entry.SettingChanged -= SettingChanged;
            entry.SettingChanged += SettingChanged;
        }
        private static void Unbind<T>(ConfigEntry<T> entry)
        {
            if (entry != null) entry.SettingChanged -= SettingChanged;
        }
        /// <summary>
        /// All seven entries share this handler. It ignores which setting changed and only requests
        /// a balance reconcile.
        /// </summary>
        private static void SettingChanged(object sender, EventArgs args)
        {
            EquipmentConfigurationReconcileService.RequestBalanceChanged();
        }

        /// <summary>
        /// Unknown and any other armor type return 0, which adds no weight per step. Each fallback
        /// percentage matches that entry's bound default, so an unbound entry behaves like a fresh
        /// config.
        /// </summary>
        internal static float GetArmorScale(ResistanceUtils.ArmorType type)
        {
            switch (type)
            {
                case ResistanceUtils.ArmorType.Light: return PercentToScale(LightArmorPercentPerQuality, 1f);
                case ResistanceUtils.ArmorType.Medium: return PercentToScale(MediumArmorPercentPerQuality, 2f);
                case ResistanceUtils.ArmorType.Heavy: return PercentToScale(HeavyArmorPercentPerQuality, 3f);
                case ResistanceUtils.ArmorType.Shield: return PercentToScale(ShieldPercentPerQuality, 3f);
                default: return 0f;
            }
        }

        /// <summary>
        /// The flag selects the heavy two-handed entry (default 3%) or the standard entry (default
        /// 2%).
        /// </summary>
        internal static float GetWeaponScale(bool heavyTwoHanded)
        {
            return heavyTwoHanded ? PercentToScale(HeavyTwoHandedWeaponPercentPerQuality, 3f) : PercentToScale(StandardWeaponPercentPerQuality, 2f);
        }
        /// <summary>
        /// The result is a fraction per quality step: the percentage is clamped to 0–5, then
        /// divided by 100. For example, the Medium default of 2 gives 0.02. A value of 8 edited
        /// into the file is read as 5 and gives 0.05, and a negative value gives 0. The clamp
        /// repeats the config's acceptable range, so the bound holds whatever value arrives.
        /// </summary>
        private static float PercentToScale(ConfigEntry<float> entry, float fallbackPercent)
        {
            float value = entry != null ? entry.Value : fallbackPercent;
            return Math.Max(0f, Math.Min(5f, value)) / 100f;
        }

        /// <summary>
        /// Handlers are removed before the fields are nulled, because Unbind needs the live entry
        /// to unsubscribe. After Reset the scale getters return the fallback defaults until
        /// Initialize runs again.
        /// </summary>
        internal static void Reset()
        {
            Unbind(Enabled);
            Unbind(LightArmorPercentPerQuality);
            Unbind(MediumArmorPercentPerQuality);
            Unbind(HeavyArmorPercentPerQuality);
            Unbind(ShieldPercentPerQuality);
            Unbind(StandardWeaponPercentPerQuality);
            Unbind(HeavyTwoHandedWeaponPercentPerQuality);
            Enabled = null;
            LightArmorPercentPerQuality = null;
            MediumArmorPercentPerQuality = null;
            HeavyArmorPercentPerQuality = null;
            ShieldPercentPerQuality = null;
            StandardWeaponPercentPerQuality = null;
            HeavyTwoHandedWeaponPercentPerQuality = null;
        }
    }
}
