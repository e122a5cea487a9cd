/*
 * Applies a biome exposure status effect to the local player while they stand in Ashlands without
 * Fire resistance, or in Deep North without Frost resistance and without the frost mead effect.
 * BiomeExposureConfig binds the switches and registers each entry with ServerSyncBridge.
 * BiomeExposureService.Update is called with a player and reads those entries each time it runs.
 * Null entries, for example after Reset, count as disabled. The service remembers one owning
 * player in a static field. When a different local player shows up, it strips the effects from the
 * old one before adopting the new one.
 */
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using BepInEx.Configuration;
using UnityEngine;

namespace Brivovel.Features;

internal static class BiomeExposureConfig
{
    private const string SectionName = "21 - Survival - Biome Exposure";

    /// <summary>
    /// The service checks each of these entries for null, so calling Reset turns the feature off
    /// until Initialize runs again.
    /// </summary>
    internal static ConfigEntry<bool> Enabled;
    internal static ConfigEntry<bool> Ashlands;
    internal static ConfigEntry<bool> DeepNorth;
    internal static ConfigEntry<float> StaminaRegenPenalty;

    internal static void Initialize(Brivovel.Core.Launch plugin)
    {
        // The number passed last is the display order. The entries count down from 90 to 87, so
        // they are listed in declaration order.
        Enabled = Bind(plugin, SectionName, "Enable Biome Exposure", true, "Show a small non-damaging exposure penalty in Ashlands and Deep North when elemental resistance is missing.", 90);
        Ashlands = Bind(plugin, SectionName, "Ashlands Requires Fire Resistance", true, "Apply Ashlands exposure only when the player lacks Fire resistance.", 89);
        DeepNorth = Bind(plugin, SectionName, "Deep North Requires Frost Resistance", true, "Apply Deep North exposure only when the player lacks Frost resistance. Never replaces vanilla Freezing.", 88);
        StaminaRegenPenalty = ConfigurationManagerIntegration.Bind(plugin.Config, SectionName, "Unprotected Stamina Regen Penalty", 0.08f, "Small stamina regeneration reduction while unprotected. No new DoT or environmental damage; 0 disables penalty.", 87, true, new AcceptableValueRange<float>(0f, 0.3f), true, null, null, false);
        ServerSyncBridge.AddConfigEntry(StaminaRegenPenalty);
    }

    private static ConfigEntry<bool> Bind(Brivovel.Core.Launch plugin, string section, string key, bool defaultValue, string description, int order)
    {
        var entry = ConfigurationManagerIntegration.Bind(plugin.Config, section, key, defaultValue, description, order, false, null, false, null, null, false);
        ServerSyncBridge.AddConfigEntry(entry);
        return entry;
    }

    internal static void Reset()
    {
        // Nulling the entries makes BiomeExposureService treat exposure as disabled. Update then
        // clears the effects on its next call.
        Enabled = null;
        Ashlands = null;
        DeepNorth = null;
        StaminaRegenPenalty = null;
    }
}

internal static class BiomeExposureService
{
    /// <summary>
    /// Effects are identified by stable hashes of their names. Set only adds one if ObjectDB knows
    /// that hash.
    /// </summary>
    private static readonly int AshlandsHash = BrivovelHashCompat.StableHash("SE_AshlandsExposure_bal");
    private static readonly int DeepNorthHash = BrivovelHashCompat.StableHash("SE_DeepNorthExposure_bal");
    private static readonly int FrostMeadHash = BrivovelHashCompat.StableHash("Potion_frostresist");
    /// <summary>
    /// Last player that Update ran for. It lets the effects be removed from a previous local player
    /// and lets Reset clear whoever has them now.
    /// </summary>
    private static Player _owner;

    internal static void Update(Player player)
    {
        // Only the local player is handled. Calls for any other player, or for one without an
        // SEMan, do nothing at all.
        if (player == null || player.m_seman == null || player != Player.m_localPlayer) return;
        if (_owner != null && _owner != player) Clear(_owner);
        _owner = player;

        // A disabled feature or a dead player clears both effects rather than leaving a stale one
        // attached.
        if (!FeatureGate.Enabled(RuntimeFeature.Survival) || BiomeExposureConfig.Enabled == null || !BiomeExposureConfig.Enabled.Value || player.IsDead())
        {
            Clear(player);
            return;
        }

        Heightmap.Biome biome = Heightmap.FindBiome(player.transform.position);
        bool ashlands = biome == Heightmap.Biome.AshLands && BiomeExposureConfig.Ashlands != null && BiomeExposureConfig.Ashlands.Value && !HasResistance(player, HitData.DamageType.Fire);
        // Deep North exposure is also suppressed while the frost mead status effect is active,
        // even if the gear gives no Frost resistance.
        bool deepNorth = biome == Heightmap.Biome.DeepNorth && BiomeExposureConfig.DeepNorth != null && BiomeExposureConfig.DeepNorth.Value && !HasResistance(player, HitData.DamageType.Frost) && !player.m_seman.HaveStatusEffect(FrostMeadHash);
        // Both effects are set on every call, so leaving a biome removes its effect on the next
        // update.
        Set(player.m_seman, AshlandsHash, ashlands);
        Set(player.m_seman, DeepNorthHash, deepNorth);
    }

    internal static void Clear(Player player)
    {
        if (player != null && player.m_seman != null)
        {
            Set(player.m_seman, AshlandsHash, false);
            Set(player.m_seman, DeepNorthHash, false);
        }
    }

    internal static void Reset()
    {
        Clear(_owner);
        _owner = null;
    }

    /// <summary>
    /// Counts SlightlyResistant through Ignore as protection. Any other modifier, such as Normal or
    /// a weakness, leaves the player exposed.
    /// </summary>
    internal static bool HasResistance(Player player, HitData.DamageType damageType)
    {
        var modifier = player.GetDamageModifier(damageType);
        return modifier == HitData.DamageModifier.SlightlyResistant
            || modifier == HitData.DamageModifier.Resistant
            || modifier == HitData.DamageModifier.VeryResistant
            || modifier == HitData.DamageModifier.Immune
            || modifier == HitData.DamageModifier.Ignore;
    }

    /// <summary>
    /// Applies an effect only when the enabled state differs from what the SEMan already has. This
    /// avoids re-adding an effect every update, which would restart it.
    /// </summary>
    private static void Set(SEMan seMan, int hash, bool enabled)
    {
        bool active = seMan.HaveStatusEffect(hash);
        if (enabled && !active)
        {
            // If the effect is not registered in ObjectDB, or ObjectDB does not exist yet, nothing
            // is added. The next Update tries again.
            if (ObjectDB.instance != null && ObjectDB.instance.GetStatusEffect(hash) != null) seMan.AddStatusEffect(hash);
        }
        else if (!enabled && active) seMan.RemoveStatusEffect(hash);
    }
}
