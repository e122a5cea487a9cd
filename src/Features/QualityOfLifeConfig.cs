/*
 * Declares the plugin's quality-of-life settings as static BepInEx config entries, binds them all
 * in one pass and can clear them again. Initialize creates each entry through
 * ConfigurationManagerIntegration.Bind under a numbered section name and hands every call a shared
 * order counter that counts down. It wraps 23 of the 54 bound entries in Sync so ServerSyncBridge
 * also receives them: the crafting-station, path, survival, liquid, collision, area-repair and
 * runestone gameplay settings. The intro, interface, tooltip and hotkey entries are bound without
 * Sync and stay local. The fields are null until Initialize runs with a non-null plugin and become
 * null again after Reset, so reading a field's Value outside that window throws a
 * NullReferenceException.
 */
using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features;

/// <summary>
/// Being static, the class holds one set of entries that every reader shares; Initialize assigns
/// them and Reset clears them, and nothing else in the class writes to them.
/// </summary>
internal static class QualityOfLifeConfig
{
    /// <summary>
    /// Bound in its own "26 - Quality of Life - Crafting Stations" section and passed through Sync,
    /// with a default of true.
    /// </summary>
    internal static ConfigEntry<bool> LinkedCraftingStations;

    /// <summary>
    /// Path group: one switch plus a speed and a sprint-stamina multiplier for each of four surface
    /// kinds, all passed to Sync. The defaults pair speed 1.15 with stamina 0.8 for dirt paths and
    /// wood structures, and speed 1.4 with stamina 0.7 for stone paths and stone structures.
    /// </summary>
    internal static ConfigEntry<bool> PathTravel;
    internal static ConfigEntry<float> DirtPathSpeed;
    internal static ConfigEntry<float> DirtPathStamina;
    internal static ConfigEntry<float> StonePathSpeed;
    internal static ConfigEntry<float> StonePathStamina;
    internal static ConfigEntry<float> WoodStructureSpeed;
    internal static ConfigEntry<float> WoodStructureStamina;
    internal static ConfigEntry<float> StoneStructureSpeed;
    internal static ConfigEntry<float> StoneStructureStamina;

    /// <summary>
    /// Warm torches, the lantern offhand effect, logout persistence, liquid recovery and both
    /// pass-through switches are synced gameplay settings bound in sections 21, 22, 24 and 25.
    /// </summary>
    internal static ConfigEntry<bool> WarmHeldTorches;
    internal static ConfigEntry<bool> LanternOffhandEitr;
    /// <summary>
    /// The area-repair toggle, radius and piece cap go through Sync, but AreaRepairSingleModifier
    /// is bound without it, so each client keeps its own modifier key.
    /// </summary>
    internal static ConfigEntry<bool> AreaRepair;
    internal static ConfigEntry<float> AreaRepairRadius;
    internal static ConfigEntry<int> AreaRepairMaxPieces;
    internal static ConfigEntry<KeyCode> AreaRepairSingleModifier;
    internal static ConfigEntry<bool> LogoutStatusPersistence;
    /// <summary>
    /// Holds the whole whitelist as one comma-separated string, defaulting to ten names; nothing in
    /// this class splits, trims or validates those names.
    /// </summary>
    internal static ConfigEntry<string> LogoutPersistentEffects;
    internal static ConfigEntry<bool> LiquidStateRecovery;
    internal static ConfigEntry<bool> ProjectilePassThrough;
    internal static ConfigEntry<bool> SmokePassThrough;
    /// <summary>
    /// Both intro skips are bound without Sync in section "26 - Quality of Life - Intro", which
    /// shares its number prefix with the crafting-station section but is a different section name.
    /// </summary>
    internal static ConfigEntry<bool> SkipStartupCinematic;
    internal static ConfigEntry<bool> SkipNewCharacterValkyrieIntro;
    /// <summary>
    /// From here the map, notification, food-slot and inventory-weight entries all live in section
    /// "27 - Quality of Life - Interface", and none of them is passed to Sync.
    /// </summary>
    internal static ConfigEntry<bool> ShowThrownWeaponMapPins;
    internal static ConfigEntry<bool> EnableCustomMapIcons;
    internal static ConfigEntry<bool> EnableMapPinSearch;
    internal static ConfigEntry<bool> TrackShipsOnMap;
    internal static ConfigEntry<bool> TrackCartsOnMap;
    internal static ConfigEntry<bool> RemoveDeathPinWhenTombstoneRecovered;
    internal static ConfigEntry<bool> ShowPlantGrowthProgress;
    internal static ConfigEntry<bool> ShowStationDetails;
    internal static ConfigEntry<bool> ShowNewUnlockMarkers;
    internal static ConfigEntry<bool> UnlockNotifications;
    internal static ConfigEntry<bool> PickupNotificationAggregation;
    internal static ConfigEntry<bool> HideNotificationStackInInventory;
    internal static ConfigEntry<bool> SkillXpNotifications;
    /// <summary>
    /// Defaults to KeyCode.U.
    /// </summary>
    internal static ConfigEntry<KeyCode> DismissUnlockQueueKey;
    internal static ConfigEntry<bool> NotificationStackAutoPosition;
    /// <summary>
    /// Offsets default to X 24 and Y -160. X accepts -2000 to 4000 and Y accepts -4000 to 1000, so
    /// the Y range reaches further down than up.
    /// </summary>
    internal static ConfigEntry<float> NotificationStackX;
    internal static ConfigEntry<float> NotificationStackY;
    internal static ConfigEntry<float> NotificationStackScale;
    /// <summary>
    /// Initialize assigns these two fields null rather than binding them, and Reset does the same,
    /// so they never hold an entry.
    /// </summary>
    internal static ConfigEntry<KeyCode> NotificationStackDragKey;
    internal static ConfigEntry<KeyCode> NotificationStackEditorKey;
    internal static ConfigEntry<bool> ColoredFoodSlots;
    /// <summary>
    /// Defaults to 0.55 within a declared range of 0 to 1.
    /// </summary>
    internal static ConfigEntry<float> FoodSlotColorStrength;
    internal static ConfigEntry<bool> ShowInventorySlotWeight;
    internal static ConfigEntry<bool> InspiredRunestones;
    /// <summary>
    /// Both runestone timings are synced floats in seconds: duration defaults to 600 s (ten
    /// minutes) and cooldown to 6000 s (100 minutes).
    /// </summary>
    internal static ConfigEntry<float> InspiredDurationSeconds;
    internal static ConfigEntry<float> InspiredRunestoneCooldownSeconds;
    /// <summary>
    /// The tooltip and crafting-UI entries are all local; the two "31 - Interface - Performance"
    /// entries are bound at opposite ends of Initialize but share one section name.
    /// </summary>
    internal static ConfigEntry<bool> CompactEquipmentCompare;
    internal static ConfigEntry<bool> CraftingUiRefreshCache;
    internal static ConfigEntry<bool> EnableNorlazoTooltipPresentation;
    internal static ConfigEntry<bool> AutoDisableNorlazoTooltipWithZenUi;
    /// <summary>
    /// Uses the NorlazoTooltipStyle enum as the entry type, defaulting to Iconic.
    /// </summary>
    internal static ConfigEntry<NorlazoTooltipStyle> NorlazoTooltipDisplayStyle;
    /// <summary>
    /// Defaults to KeyCode.LeftAlt, the same default key as AreaRepairSingleModifier.
    /// </summary>
    internal static ConfigEntry<KeyCode> NorlazoTooltipDetailsKey;
    internal static ConfigEntry<bool> NorlazoTooltipDetailsHint;

    /// <summary>
    /// Binds every entry in a fixed sequence; the sequence matters only for the order numbers,
    /// because each Bind call takes the counter's current value before it is decremented.
    /// </summary>
    internal static void Initialize(Launch plugin)
    {
        // A null plugin leaves every field exactly as it was, which is null if Initialize never
        // ran or Reset was called last.
        if (plugin == null) return;
        // Post-decrement hands 100 to LinkedCraftingStations, 99 to PathTravel, 98 to
        // DirtPathSpeed and so on down to 47 for CraftingUiRefreshCache, the 54th call. The
        // numbers follow call order, not section order.
        var order = 100;
        // Sync returns the same entry it receives, so registration with ServerSyncBridge and
        // assignment to the field happen in one expression.
        LinkedCraftingStations = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "26 - Quality of Life - Crafting Stations", "Enable Linked Crafting Stations", true,
            "A crafting station can be used from the build range of another connected station; overlapping station ranges form a network. Changes take effect for all players via ServerSync. Disabled automatically if Dreich LinkedStations is installed.",
            order--));
        PathTravel = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "20 - Quality of Life - Paths", "Enable Path Travel", true,
            "Apply surface-dependent movement and sprint stamina modifiers on paths and supported constructions.",
            order--));
        // Every speed and stamina multiplier declares an AcceptableValueRange of 0.05 to 5. For
        // example, the stone default 1.4 lies inside it, while 0 or 10 would fall outside.
        DirtPathSpeed = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "20 - Quality of Life - Paths", "Dirt Path Speed", 1.15f,
            "Movement multiplier on dirt paths.",
            order--, true, new AcceptableValueRange<float>(0.05f, 5f)));
        DirtPathStamina = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "20 - Quality of Life - Paths", "Dirt Path Stamina", 0.8f,
            "Sprint stamina multiplier on dirt paths.",
            order--, true, new AcceptableValueRange<float>(0.05f, 5f)));
        StonePathSpeed = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "20 - Quality of Life - Paths", "Stone Path Speed", 1.4f,
            "Movement multiplier on paved/stone paths.",
            order--, true, new AcceptableValueRange<float>(0.05f, 5f)));
        StonePathStamina = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "20 - Quality of Life - Paths", "Stone Path Stamina", 0.7f,
            "Sprint stamina multiplier on paved/stone paths.",
            order--, true, new AcceptableValueRange<float>(0.05f, 5f)));
        WoodStructureSpeed = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "20 - Quality of Life - Paths", "Wood Structure Speed", 1.15f,
            "Movement multiplier on wood/core-wood structures.",
            order--, true, new AcceptableValueRange<float>(0.05f, 5f)));
        WoodStructureStamina = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "20 - Quality of Life - Paths", "Wood Structure Stamina", 0.8f,
            "Sprint stamina multiplier on wood/core-wood structures.",
            order--, true, new AcceptableValueRange<float>(0.05f, 5f)));
        StoneStructureSpeed = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "20 - Quality of Life - Paths", "Stone Structure Speed", 1.4f,
            "Movement multiplier on stone/iron/marble/grausten structures.",
            order--, true, new AcceptableValueRange<float>(0.05f, 5f)));
        StoneStructureStamina = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "20 - Quality of Life - Paths", "Stone Structure Stamina", 0.7f,
            "Sprint stamina multiplier on stone/iron/marble/grausten structures.",
            order--, true, new AcceptableValueRange<float>(0.05f, 5f)));

        // The survival section binds four synced entries in a row, taking order values 90 down to
        // 87.
        WarmHeldTorches = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "21 - Quality of Life - Survival", "Warm Held Torches", true,
            "A held torch-type item protects from ordinary Cold weather but never suppresses Freezing environments.",
            order--));
        LanternOffhandEitr = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "21 - Quality of Life - Survival", "Lantern Offhand Eitr Utility", true,
            "Holding the vanilla Lantern in the offhand refreshes NORLAZO's Lantern Eitr utility status (+15% Eitr regeneration). This gives one-handed weapon + utility-offhand builds a distinct exploration/combat role.",
            order--));
        LogoutStatusPersistence = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "21 - Quality of Life - Survival", "Persist Selected Status Effects On Logout", true,
            "Persist a conservative whitelist of temporary status effects through logout/reconnect. Environmental and equipment-derived effects are never persisted automatically.",
            order--));
        // Unlike the boolean neighbours around it, this string entry passes an extra true after
        // its order value; its range argument is omitted.
        LogoutPersistentEffects = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "21 - Quality of Life - Survival", "Persistent Status Effect Names", "Rested,Inspired,Poison,Burning,Spirit,Frost,Lightning,Tared,Slimed,Immobilized",
            "Comma-separated StatusEffect object names allowed for logout persistence. This is a strict whitelist; NORLAZO does not auto-persist arbitrary potion, equipment or environmental effects.",
            order--, true));

        // Liquid recovery, projectile pass-through and smoke pass-through each get a separate
        // numbered section (22, 24, 25) but follow the same Sync pattern.
        LiquidStateRecovery = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "22 - Quality of Life - Liquid", "Liquid State Recovery", true,
            "Recover stale water/tar state after teleports and reject positive liquid callbacks carrying destroyed Unity components.",
            order--));
        ProjectilePassThrough = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "24 - Quality of Life - Projectile Collision", "Enable Projectile Collision Assist", true,
            "Allow player-owned projectiles to pass through NORLAZO's conservative built-in set of thin grate/floor/wall prefabs. The safety list is internal rather than exposed as tuning clutter.",
            order--));
        SmokePassThrough = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "25 - Quality of Life - Smoke Collision", "Enable Smoke Collision Assist", true,
            "Allow smoke and fireplace clearance checks to ignore NORLAZO's conservative built-in set of thin/decorative structure prefabs. Smoke lifetime, amount, velocity, force and size remain vanilla.",
            order--));

        // From here on, the result of Bind is assigned directly without Sync, so these entries are
        // not given to ServerSyncBridge.
        SkipStartupCinematic = ConfigurationManagerIntegration.Bind(plugin.Config, "26 - Quality of Life - Intro", "Skip Startup Cinematic", true,
            "Skip the startup intro cinematic/video while preserving CinematicsManager initialization.",
            order--);
        SkipNewCharacterValkyrieIntro = ConfigurationManagerIntegration.Bind(plugin.Config, "26 - Quality of Life - Intro", "Skip New Character Valkyrie Intro", true,
            "Skip the Valkyrie arrival flight while retaining Valheim's resolved spawn point.",
            order--);
        // The map-related switches that follow (thrown-weapon pins, icon picker, pin search, ship
        // and cart tracking, death-pin removal) are all plain local booleans defaulting to true.
        ShowThrownWeaponMapPins = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Show Thrown Weapon Map Pins", true,
            "Show a temporary local map pin for recoverable permanent thrown weapons owned by this player.",
            order--);
        EnableCustomMapIcons = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Enable NORLAZO Map Icon Picker", true,
            "Show NORLAZO-authored MinimapIconList sprites as additional hand-placeable map-pin choices on the large map. Local UI only.",
            order--);
        EnableMapPinSearch = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Enable Map Pin Search", true,
            "Show a lightweight search field on the large map. While text is entered, nonmatching pin names are hidden locally; saved pin data is never modified.",
            order--);
        TrackShipsOnMap = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Track Loaded Ships", true,
            "Show temporary local pins for currently loaded ships. No world scanning or persistent auto-pinning is performed.",
            order--);
        TrackCartsOnMap = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Track Loaded Carts", true,
            "Show temporary local pins for currently loaded carts. No world scanning or persistent auto-pinning is performed.",
            order--);
        RemoveDeathPinWhenTombstoneRecovered = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Remove Death Pin When Tombstone Is Recovered", true,
            "Remove the local death pin after successfully recovering the matching tombstone.",
            order--);
        ShowPlantGrowthProgress = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Show Plant Growth Progress", true,
            "Append approximate growth percentage to vanilla Plant hover text.",
            order--);
        ShowStationDetails = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Show Station Details", true,
            "Append read-only operational details to supported vanilla station hover text.",
            order--);
        ShowNewUnlockMarkers = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Show New Unlock Markers", true,
            "Prefix newly unlocked recipes and build-piece tooltips with an exclamation mark for the current session.",
            order--);
        UnlockNotifications = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Unlock Notifications", true,
            "Show new recipe/piece discoveries in NORLAZO's compact aggregated notification stack instead of the large vanilla popup queue.",
            order--);
        PickupNotificationAggregation = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Aggregate Pickup Notifications", true,
            "Route ordinary item pickup messages through NORLAZO's existing pooled notification stack; repeated pickups are accumulated.",
            order--);
        HideNotificationStackInInventory = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Hide Notifications In Inventory", true,
            "Temporarily conceal NORLAZO's notification rows when the inventory window is open.",
            order--);
        SkillXpNotifications = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Skill XP Notifications", true,
            "Show compact aggregated skill XP gains in the NORLAZO notification stack.",
            order--);
        // A KeyCode entry, defaulting to U and bound with no value range.
        DismissUnlockQueueKey = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Dismiss Unlock Queue Key", KeyCode.U,
            "Local hotkey that dismisses the current unlock popup and clears queued unlock popup messages.",
            order--);
        NotificationStackAutoPosition = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Notification Stack Auto Position", true,
            "Automatically place the unified NORLAZO notification stack below nearby HUD elements. Disable to use the X/Y offsets or drag the stack.",
            order--);
        // X and Y pass true after their order value and declare their ranges, like the synced
        // float entries do.
        NotificationStackX = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Notification Stack X", 24f,
            "Local X offset in HUD canvas units from the top-left anchor. Can also be changed by dragging the stack.",
            order--, true, new AcceptableValueRange<float>(-2000f, 4000f));
        NotificationStackY = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Notification Stack Y", -160f,
            "Local Y offset in HUD canvas units from the top-left anchor. Negative moves down. Can also be changed by dragging the stack.",
            order--, true, new AcceptableValueRange<float>(-4000f, 1000f));
        // Scale declares a range of 0.5 to 2 and defaults to 1. It passes false where the other
        // ranged entries in this method pass true.
        NotificationStackScale = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Notification Stack Scale", 1f,
            "Local scale of the complete notification stack (item pickups, unlocks and NORLAZO skill XP).",
            order--, false, new AcceptableValueRange<float>(0.5f, 2f));
        NotificationStackDragKey = null;
        NotificationStackEditorKey = null;
        ColoredFoodSlots = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Colored Food Slots", true,
            "Tint active vanilla food-slot backgrounds using the food's final runtime Health/Stamina/Eitr balance. Local UI only.",
            order--);
        // Strength declares a 0 to 1 range with default 0.55 and, alone among the bindings here,
        // adds a further trailing true after the range.
        FoodSlotColorStrength = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Food Slot Color Strength", 0.55f,
            "Blend strength used by Colored Food Slots.",
            order--, true, new AcceptableValueRange<float>(0f, 1f), true);
        ShowInventorySlotWeight = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Interface", "Show Inventory Slot Weight", true,
            "Show the total weight of each occupied inventory stack as a small local number in the slot corner. No slot darkening is applied.",
            order--);

        // Area repair returns to the Sync pattern for its three gameplay values, while the
        // modifier key bound just after them is left unsynced.
        AreaRepair = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "29 - Quality of Life - Area Repair", "Enable Area Repair", true,
            "After repairing one building piece with a tool, repair nearby valid damaged pieces while normal access, station, stamina and durability rules permit it.",
            order--));
        AreaRepairRadius = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "29 - Quality of Life - Area Repair", "Area Repair Radius", 20f,
            "Maximum radius in metres for one area-repair action.",
            order--, true, new AcceptableValueRange<float>(1f, 100f)));
        // An int entry: default 200, declared range 1 to 2000, so the smallest accepted cap is one
        // extra piece.
        AreaRepairMaxPieces = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "29 - Quality of Life - Area Repair", "Area Repair Max Pieces", 200,
            "Safety cap for additional pieces repaired by one click.",
            order--, true, new AcceptableValueRange<int>(1, 2000)));
        // Bound without Sync and defaulting to KeyCode.LeftAlt, the same default as
        // NorlazoTooltipDetailsKey.
        AreaRepairSingleModifier = ConfigurationManagerIntegration.Bind(plugin.Config, "29 - Quality of Life - Area Repair", "Single Repair Modifier", KeyCode.LeftAlt,
            "Local modifier that forces one normal repair and suppresses the NORLAZO area-repair batch.",
            order--);

        InspiredRunestones = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "30 - Exploration - Runestones", "Enable Inspired Runestones", true,
            "Reading supported wilderness Runestones grants the Inspired status effect when that physical stone is available for the current character.",
            order--));
        // Declares 1 to 86400 seconds, so the longest configurable duration is 24 × 3600 s, one
        // day. Uses the displayName named argument for a label with units.
        InspiredDurationSeconds = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "30 - Exploration - Runestones", "Inspired Duration Seconds", 600f,
            "Base Inspired duration granted by one available Runestone. If Inspired is already active, the full duration is added to the remaining time instead of resetting it.",
            order--, true, new AcceptableValueRange<float>(1f, 86400f), displayName: "Inspired Duration (seconds)"));
        // Declares 0 to 604800 seconds, i.e. 7 × 86400 s or seven days; 0 is inside the range.
        InspiredRunestoneCooldownSeconds = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "30 - Exploration - Runestones", "Runestone Cooldown Seconds", 6000f,
            "Per-character, per-physical-Runestone cooldown before that same stone can grant Inspired again.",
            order--, true, new AcceptableValueRange<float>(0f, 604800f), displayName: "Runestone Cooldown (seconds)"));

        // The remaining tooltip and performance entries are local; their descriptions mention
        // other UI mods, but this method only binds the switches and performs no detection of
        // those mods.
        CompactEquipmentCompare = ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Interface - Performance", "Enable Compact Equipment Compare", true,
            "Append a small comparison block to equipment tooltips. This is a local UI preference and is never server-synchronized.",
            order--);
        EnableNorlazoTooltipPresentation = ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Interface - Tooltips", "Enable NORLAZO Tooltip Presentation", true,
            "Allow NORLAZO to append its own tooltip presentation sections. Gameplay data and item mutations remain active even when this is disabled.",
            order--);
        AutoDisableNorlazoTooltipWithZenUi = ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Interface - Tooltips", "Auto Disable NORLAZO Tooltip With ZenUI", true,
            "When ZenUI is loaded, let ZenUI own tooltip presentation so NORLAZO does not compete with its Abstract/Iconic/Detailed renderer.",
            order--);
        // The default style is NorlazoTooltipStyle.Iconic; this class does not check whether ZenUI
        // is loaded.
        NorlazoTooltipDisplayStyle = ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Interface - Tooltips", "NORLAZO Tooltip Display Style", NorlazoTooltipStyle.Iconic,
            "NORLAZO tooltip presentation style when ZenUI is not the active owner. Abstract/Iconic compact the entire vanilla tooltip; Detailed keeps the full tooltip. Runeforging/Epic Loot automatically disable base-tooltip compaction so their sections are never stripped.",
            order--);
        // Bound with the same KeyCode.LeftAlt default as the area-repair modifier, in a different
        // section.
        NorlazoTooltipDetailsKey = ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Interface - Tooltips", "NORLAZO Tooltip Details Key", KeyCode.LeftAlt,
            "Local key that temporarily expands the complete NORLAZO-owned item tooltip to Detailed while held. Ignored when ZenUI owns tooltip presentation.",
            order--);
        NorlazoTooltipDetailsHint = ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Interface - Tooltips", "Show NORLAZO Tooltip Details Hint", true,
            "Show a compact hold-key hint whenever NORLAZO is presenting a folded Abstract/Iconic tooltip.",
            order--);
        // Bound last, taking order value 47; after this call the local counter holds 46, which is
        // never used.
        CraftingUiRefreshCache = ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Interface - Performance", "Enable Crafting UI Refresh Cache", true,
            "Avoid rebuilding the entire vanilla Craft/Upgrade recipe list when its effective contents and craftability inputs did not change. Automatically yields to AAA Crafting and Craft From Containers integrations.",
            order--);

    }

    /// <summary>
    /// Registers an entry with ServerSyncBridge and hands the same reference back, so Initialize
    /// can wrap a Bind call inline. Only the 23 entries passed through it are registered.
    /// </summary>
    private static ConfigEntry<T> Sync<T>(ConfigEntry<T> entry)
    {
        // Registration happens before the caller stores the entry, so by the time a synced field
        // is assigned, ServerSyncBridge already has it.
        ServerSyncBridge.AddConfigEntry(entry);
        // Returning the argument unchanged keeps the field and the registered entry the same
        // object.
        return entry;
    }

    /// <summary>
    /// Nulls every field, including the two key fields that Initialize never binds. It does not
    /// call ServerSyncBridge, so anything registered earlier is left to that bridge.
    /// </summary>
    internal static void Reset()
    {
        // After this sequence, any Value read on these fields throws until Initialize runs again
        // with a non-null plugin.
        LinkedCraftingStations = null;
        PathTravel = null;
        DirtPathSpeed = null;
        DirtPathStamina = null;
        StonePathSpeed = null;
        StonePathStamina = null;
        WoodStructureSpeed = null;
        WoodStructureStamina = null;
        StoneStructureSpeed = null;
        StoneStructureStamina = null;
        WarmHeldTorches = null;
        LanternOffhandEitr = null;
        AreaRepair = null;
        AreaRepairRadius = null;
        AreaRepairMaxPieces = null;
        AreaRepairSingleModifier = null;
        LogoutStatusPersistence = null;
        LogoutPersistentEffects = null;
        LiquidStateRecovery = null;
        ProjectilePassThrough = null;
        SmokePassThrough = null;
        SkipStartupCinematic = null;
        SkipNewCharacterValkyrieIntro = null;
        ShowThrownWeaponMapPins = null;
        EnableCustomMapIcons = null;
        EnableMapPinSearch = null;
        TrackShipsOnMap = null;
        TrackCartsOnMap = null;
        RemoveDeathPinWhenTombstoneRecovered = null;
        ShowPlantGrowthProgress = null;
        ShowStationDetails = null;
        ShowNewUnlockMarkers = null;
        UnlockNotifications = null;
        PickupNotificationAggregation = null;
        HideNotificationStackInInventory = null;
        SkillXpNotifications = null;
        DismissUnlockQueueKey = null;
        NotificationStackAutoPosition = null;
        NotificationStackX = null;
        NotificationStackY = null;
        NotificationStackScale = null;
        NotificationStackDragKey = null;
        NotificationStackEditorKey = null;
        ColoredFoodSlots = null;
        FoodSlotColorStrength = null;
        ShowInventorySlotWeight = null;
        InspiredRunestones = null;
        InspiredDurationSeconds = null;
        InspiredRunestoneCooldownSeconds = null;
        CompactEquipmentCompare = null;
        EnableNorlazoTooltipPresentation = null;
        AutoDisableNorlazoTooltipWithZenUi = null;
        NorlazoTooltipDisplayStyle = null;
        NorlazoTooltipDetailsKey = null;
        NorlazoTooltipDetailsHint = null;
        CraftingUiRefreshCache = null;
    }
}
