/*
 * Declares and binds every fishing and throwing setting in one config section and exposes them as
 * static ConfigEntry fields for other code to read. Initialize must run before the entries are
 * used; before it, and after Reset, every field is null and readers such as FishingFeatureService
 * use their own defaults. Most entries pass through Sync, which registers them with
 * ServerSyncBridge; the message throttle and fight feedback entries skip it and stay per client.
 * Changes to the two entries that shape generated content request a content refresh through the
 * runtime coordinator instead of taking effect in place.
 */
using Brivovel.Core;
using Brivovel.Core.Configuration;
using BepInEx.Configuration;

namespace Brivovel.Features.FishingThrowing;

internal static class FishingThrowingConfig
{
    internal static ConfigEntry<float> ThrowXpOnLaunch;
    internal static ConfigEntry<float> ThrowXpOnHit;
    internal static ConfigEntry<float> RecoverableThrowableChance;
    internal static ConfigEntry<float> ArrowRecoveryChance;
    internal static ConfigEntry<float> FishingRodBonusPerQuality;
    internal static ConfigEntry<float> BasicBaitSpecialChance;
    /// <summary>
    /// Default 0.5 matches the fallback AwardSpearfishingXp uses while this field is null.
    /// </summary>
    internal static ConfigEntry<float> SpearfishingXp;
    internal static ConfigEntry<bool> AutoPickupOwnedThrownWeapons;
    internal static ConfigEntry<float> OwnedThrownWeaponPickupRadius;
    internal static ConfigEntry<bool> AutoEquipNextSpear;
    /// <summary>
    /// Master switch read by FishingFeatureService; a null entry counts as on.
    /// </summary>
    internal static ConfigEntry<bool> FishingEnhancements;
    internal static ConfigEntry<bool> FishingDeeperSwimming;
    /// <summary>
    /// Bound to 1 to 3; FishingFeatureService clamps to the same range again and uses 1.35 while
    /// this is null.
    /// </summary>
    internal static ConfigEntry<float> FishingDepthMultiplier;
    /// <summary>
    /// Default 0.15 matches the fallback in OnFishHooked, which adds this much stamina pressure per
    /// quality step above 1.
    /// </summary>
    internal static ConfigEntry<float> FishingDifficultyPerQuality;
    /// <summary>
    /// While null, ShouldSuppressMessage never suppresses anything.
    /// </summary>
    internal static ConfigEntry<bool> FishingMessageThrottle;
    /// <summary>
    /// Unlike the master switch, a null entry here counts as off, so OnFishEscape shows no cue.
    /// </summary>
    internal static ConfigEntry<bool> FishFightFeedback;
    internal static ConfigEntry<bool> FishingFloatTuning;
    internal static ConfigEntry<float> FishingPullSpeedMultiplier;
    internal static ConfigEntry<float> FishingMoveForceMultiplier;

    internal static void Initialize(Launch plugin)
    {
        // Without a plugin nothing is bound and every field stays null.
        if (plugin == null) return;
        // Every entry shares this one section; the two category strings go into a separate
        // argument, and the last three entries pass null there.
        const string Section = "30 - Fishing and Throwing";
        const string ThrowingCategory = "30 - Fishing & Throwing - Throwing";
        const string FishingCategory = "30 - Fishing & Throwing - Fishing";
        // Each Bind receives the current value and then decrements it, so entries get 100, 99, 98
        // and onward in declaration order; inserting an entry shifts the numbers of every entry
        // after it.
        int order = 100;

        ThrowXpOnLaunch = Sync(ConfigurationManagerIntegration.Bind<float>(plugin.Config, Section, "Throw XP On Launch", 0.1f,
            "Throwing skill XP awarded when a qualifying projectile throw is launched.", order--, true, new AcceptableValueRange<float>(0f, 10f), false, null, ThrowingCategory, false));
        ThrowXpOnHit = Sync(ConfigurationManagerIntegration.Bind<float>(plugin.Config, Section, "Throw XP On Hit", 0.1f,
            "Additional Throwing skill XP awarded when the qualifying projectile directly hits a character target.", order--, true, new AcceptableValueRange<float>(0f, 10f), false, null, ThrowingCategory, false));
        RecoverableThrowableChance = Sync(ConfigurationManagerIntegration.Bind<float>(plugin.Config, Section, "Recoverable Throwable Chance", 0.1f,
            "Recovery chance for stackable recoverable thrown items such as Stone and Flint. Bombs are never recoverable.", order--, true, new AcceptableValueRange<float>(0f, 1f), true, null, ThrowingCategory, false));
        ArrowRecoveryChance = Sync(ConfigurationManagerIntegration.Bind<float>(plugin.Config, Section, "Arrow Recovery Chance", 0.1f,
            "Recovery chance for player-fired arrows and Fletcher arrows/bolts when the projectile impacts the environment (not a character). Native recovery is not duplicated.", order--, true, new AcceptableValueRange<float>(0f, 1f), true, null, ThrowingCategory, false));
        // The default comes from FishingThrowingContent, and a change to this entry triggers a
        // content refresh through the handler attached below.
        FishingRodBonusPerQuality = Sync(ConfigurationManagerIntegration.Bind<float>(plugin.Config, Section, "Fishing Rod Skill Bonus Per Quality", FishingThrowingContent.DefaultFishingBonusPerQuality,
            "Temporary Fishing skill bonus granted by FishingRod quality. Does not add permanent Fishing XP.", order--, true, new AcceptableValueRange<float>(0f, 100f), false, null, FishingCategory, false));
        BasicBaitSpecialChance = Sync(ConfigurationManagerIntegration.Bind<float>(plugin.Config, Section, "Basic Bait Special Fish Chance", FishingThrowingContent.DefaultBasicBaitSpecialChance,
            "Chance that ordinary FishingBait satisfies fish that normally require a special bait.", order--, true, new AcceptableValueRange<float>(0f, 1f), true, null, FishingCategory, false));
        SpearfishingXp = Sync(ConfigurationManagerIntegration.Bind<float>(plugin.Config, Section, "Spearfishing XP", 0.5f,
            "Fishing skill XP awarded when a thrown spear successfully catches a fish. This trains Fishing rather than the Throwing skill.", order--, true, new AcceptableValueRange<float>(0f, 5f), false, null, FishingCategory, false));
        AutoPickupOwnedThrownWeapons = Sync(ConfigurationManagerIntegration.Bind<bool>(plugin.Config, Section, "Auto Pickup Owned Thrown Weapons", true,
            "Allow only the original local owner to use vanilla auto-pickup for NORLAZO-tracked permanent thrown weapons when close enough. Other clients keep auto-pickup disabled.", order--, false, null, false, null, ThrowingCategory, false));
        OwnedThrownWeaponPickupRadius = Sync(ConfigurationManagerIntegration.Bind<float>(plugin.Config, Section, "Owned Thrown Weapon Pickup Radius", 1.6f,
            "Distance in metres at which the original owner may auto-pick up a NORLAZO-tracked permanent thrown weapon.", order--, true, new AcceptableValueRange<float>(0.5f, 4f), false, null, ThrowingCategory, false));
        AutoEquipNextSpear = Sync(ConfigurationManagerIntegration.Bind<bool>(plugin.Config, Section, "Auto Equip Next Matching Spear", true,
            "After throwing a permanent spear, equip the next matching spear from the local player's inventory when safe. NORLAZO yields this behavior to ZenCombat and BrivovelDualMastery.", order--, false, null, false, null, ThrowingCategory, false));
        // The key stays Enable Fishing Experience while a separate display string is passed;
        // existing config files store the value under the key, so renaming the key would drop
        // saved values.
        FishingEnhancements = Sync(ConfigurationManagerIntegration.Bind<bool>(plugin.Config, Section, "Enable Fishing Experience", true,
            "Enable NORLAZO fishing interaction improvements. Fishing skill and XP remain owned by BrivovelExtraSkills.", order--, false, null, false, "Enable Fishing Enhancements", FishingCategory, false));
        FishingDeeperSwimming = Sync(ConfigurationManagerIntegration.Bind<bool>(plugin.Config, Section, "Deeper Fish Swimming", true,
            "Allow existing fish to use deeper water without changing SpawnData.", order--, false, null, false, null, FishingCategory, false));
        FishingDepthMultiplier = Sync(ConfigurationManagerIntegration.Bind<float>(plugin.Config, Section, "Fish Maximum Depth Multiplier", 1.35f,
            "Maximum swim depth multiplier. Does not spawn additional fish.", order--, true, new AcceptableValueRange<float>(1f, 3f), false, null, FishingCategory, false));
        FishingDifficultyPerQuality = Sync(ConfigurationManagerIntegration.Bind<float>(plugin.Config, Section, "Hook Difficulty Per Quality", 0.15f,
            "Additional stamina pressure per fish quality above 1.", order--, true, new AcceptableValueRange<float>(0f, 3f), false, null, FishingCategory, false));
        // Not wrapped in Sync, so this entry is never registered with ServerSyncBridge and each
        // client keeps its own value; the same holds for the next entry.
        FishingMessageThrottle = ConfigurationManagerIntegration.Bind<bool>(plugin.Config, Section, "Reduce Fishing Message Spam", true,
            "Local-only suppression of repeated identical fishing messages.", order--, false, null, false, null, FishingCategory, false);
        FishFightFeedback = ConfigurationManagerIntegration.Bind<bool>(plugin.Config, Section, "Fish Fight Feedback", true,
            "Local-only center message and water cue when the currently hooked fish enters an escape/fight cycle.", order--, false, null, false, null, FishingCategory, false);
        FishingFloatTuning = Sync(ConfigurationManagerIntegration.Bind<bool>(plugin.Config, Section, "Enable Fishing Float Tuning", true,
            "Baseline rod handling from A Reason To Fish; effectively disabled whenever ExtraSkills or the reference mod is present. Does not change Fishing skill or XP.", order--, false, null, false, null, null, false));
        FishingPullSpeedMultiplier = Sync(ConfigurationManagerIntegration.Bind<float>(plugin.Config, Section, "Fishing Pull Speed Multiplier", 1f,
            "Native pull speed multiplier.", order--, false, new AcceptableValueRange<float>(0.5f, 3f), false, null, null, false));
        FishingMoveForceMultiplier = Sync(ConfigurationManagerIntegration.Bind<float>(plugin.Config, Section, "Fishing Float Movement Force Multiplier", 1f,
            "Native float movement force multiplier.", order--, false, new AcceptableValueRange<float>(0.5f, 3f), false, null, null, false));

        // Removing before adding keeps a repeated Initialize from attaching the handler twice;
        // only these two entries trigger a content rebuild.
        FishingRodBonusPerQuality.SettingChanged -= StructuralSettingChanged;
        FishingRodBonusPerQuality.SettingChanged += StructuralSettingChanged;
        BasicBaitSpecialChance.SettingChanged -= StructuralSettingChanged;
        BasicBaitSpecialChance.SettingChanged += StructuralSettingChanged;
    }

    /// <summary>
    /// Registers the entry with ServerSyncBridge and returns the same entry, so binding and
    /// registration fit into one expression.
    /// </summary>
    private static ConfigEntry<T> Sync<T>(ConfigEntry<T> entry)
    {
        ServerSyncBridge.AddConfigEntry(entry);
        return entry;
    }

    private static void StructuralSettingChanged(object sender, System.EventArgs args)
    {
        // Hands the refresh to the coordinator instead of calling
        // FishingThrowingContent.RefreshConfigDrivenContent directly, so the coordinator decides
        // when the rebuild runs.
        SynchronizedConfigRuntimeCoordinator.Request(FishingThrowingContent.RefreshConfigDrivenContent);
    }
    internal static void Reset()
    {
        // Handlers are removed before the fields are cleared, since afterwards they could no
        // longer be reached for removal; once cleared, every reader falls back to its defaults and
        // Initialize can bind again.
        if (FishingRodBonusPerQuality != null) FishingRodBonusPerQuality.SettingChanged -= StructuralSettingChanged;
        if (BasicBaitSpecialChance != null) BasicBaitSpecialChance.SettingChanged -= StructuralSettingChanged;
        ThrowXpOnLaunch = null; ThrowXpOnHit = null; RecoverableThrowableChance = null; ArrowRecoveryChance = null;
        FishingRodBonusPerQuality = null; BasicBaitSpecialChance = null; SpearfishingXp = null;
        AutoPickupOwnedThrownWeapons = null; OwnedThrownWeaponPickupRadius = null; AutoEquipNextSpear = null; FishingEnhancements = null;
        FishingDeeperSwimming = null; FishingDepthMultiplier = null; FishingDifficultyPerQuality = null;
        FishingMessageThrottle = null; FishFightFeedback = null; FishingFloatTuning = null;
        FishingPullSpeedMultiplier = null; FishingMoveForceMultiplier = null;
    }
}
