/*
 * Creates BepInEx config entries that carry a ConfigurationManagerAttributes object as a
 * description tag, so settings UIs that read such tags can get the order, category, display name
 * and default. Bind wraps ConfigFile.Bind and builds that object from its optional arguments.
 */
using System;
using BepInEx.Configuration;

namespace Brivovel.Core.Configuration
{
    /// <summary>
    /// The nullable fields let an option stay unset (null) rather than false or empty. Bind sets
    /// only Order, IsAdvanced, ShowRangeAsPercent, DefaultValue, DispName, Category and
    /// HideDefaultButton.
    /// </summary>
    internal sealed class ConfigurationManagerAttributes
    {
        public int? Order;
        public bool? IsAdvanced;
        public bool? ShowRangeAsPercent;
        public bool? Browsable;
        public string Category;
        public object DefaultValue;
        public bool? HideDefaultButton;
        public bool? HideSettingName;
        public string Description;
        public string DispName;
        public Func<object, string> ObjToStr;
        public Func<string, object> StrToObj;
        public Action<ConfigEntryBase> CustomDrawer;
    }

    internal static class ConfigurationManagerIntegration
    {
        /// <summary>
        /// Binds a normal config entry and decorates it for ConfigurationManager.
        /// </summary>
        internal static ConfigEntry<T> Bind<T>(
            ConfigFile config,
            string section,
            string key,
            T defaultValue,
            string description,
            int order = 0,
            bool advanced = false,
            AcceptableValueBase acceptableValues = null,
            bool showRangeAsPercent = false,
            string displayName = null,
            string category = null,
            bool hideDefaultButton = false)
        {
            // A false flag or an empty display name or category becomes null, so only options that
            // were actually requested are recorded. Order is always set and is 0 by default.
            var attributes = new ConfigurationManagerAttributes
            {
                Order = order,
                IsAdvanced = advanced ? true : (bool?)null,
                ShowRangeAsPercent = showRangeAsPercent ? true : (bool?)null,
                DefaultValue = defaultValue,
                DispName = string.IsNullOrEmpty(displayName) ? null : displayName,
                Category = string.IsNullOrEmpty(category) ? null : category,
                HideDefaultButton = hideDefaultButton ? true : (bool?)null,
            };

            // When acceptableValues is null, the entry has no range or list constraint.
            return config.Bind(
                section,
                key,
                defaultValue,
                new ConfigDescription(description, acceptableValues, attributes));
        }
    }
}
