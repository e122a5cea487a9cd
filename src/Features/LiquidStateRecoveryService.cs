/*
 * Clears a player's liquid state when it is stale. This covers three cases: the liquid object
 * behind a level no longer exists, the player has just teleported, or a probe at the player's
 * position finds no liquid although the player still reports some. -10000 serves as the "no
 * liquid" level throughout. Exceptions from the probe and from clearing are swallowed so they
 * cannot break the calling update.
 */
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features;

internal static class LiquidStateRecoveryService
{
    private const float NoLiquidLevel = -10000f;
    private const float ProbeInterval = 1f;
    private static float _nextProbe;

    internal static void SanitizeLiquidLevel(ref float level, Component liquidObj)
    {
        // ReferenceEquals catches a real null reference, while the later == null uses Unity's
        // overload, which is also true for a destroyed object. Only a level that points at a
        // destroyed liquid object gets reset. Writing the test as !(level > NoLiquidLevel) also
        // skips NaN levels.
        if (!(level > NoLiquidLevel) || ReferenceEquals(liquidObj, null)) return;
        if (!Enabled()) return;

        if (liquidObj == null) level = NoLiquidLevel;
    }

    internal static void AfterTeleport(Player player, bool succeeded)
    {
        if (!Enabled() || !succeeded || player == null || player != Player.m_localPlayer) return;
        ClearLiquid(player);
    }

    internal static void ProbeLocalPlayer(Player player)
    {
        // Probes at most once per second of unscaled time, so the check keeps running while the
        // game is paused or time-scaled.
        if (!Enabled() || player == null || player != Player.m_localPlayer || Time.unscaledTime < _nextProbe) return;

        _nextProbe = Time.unscaledTime + ProbeInterval;
        try
        {
            // Readings at or below -9999 count as "no liquid", which covers the -10000 marker.
            if (player.GetLiquidLevel() <= -9999f) return;
            float vanillaProbe = Floating.GetLiquidLevel(player.transform.position, 1f, LiquidType.All);
            if (vanillaProbe <= -9999f) ClearLiquid(player);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Zeroing the timer makes the next probe run right away.
    /// </summary>
    internal static void Reset() => _nextProbe = 0f;

    private static bool Enabled()
    {
        return FeatureGate.Enabled(RuntimeFeature.QualityOfLife) && QualityOfLifeConfig.LiquidStateRecovery != null && QualityOfLifeConfig.LiquidStateRecovery.Value;
    }

    private static void ClearLiquid(Player player)
    {
        if (player == null) return;
        try
        {
            player.SetLiquidLevel(NoLiquidLevel, LiquidType.Water, null);
            player.SetLiquidLevel(NoLiquidLevel, LiquidType.Tar, null);
            // After both liquid types are reset, the cached depth is invalidated so it is not read
            // back from before the clear.
            player.InvalidateCachedLiquidDepth();
        }
        catch
        {
        }
    }
}
