/*
 * Blocks boss summoning at an altar for a configured number of seconds after each allowed
 * offering, through a prefix on InitiateSpawnBoss.
 */
using Brivovel.Core.Configuration;
using HarmonyLib;

namespace Brivovel.Locations
{
    /// <summary>
    /// Offering-bowl cooldown. The cooldown end timestamp is stored on the bowl's ZDO and
    /// is checked and set only by the ZDO owner, using the network time.
    /// </summary>
    internal static class OfferingCooldownService
    {
        private const string EndKey = "NORLAZO_OfferingCooldownEnd_v1";

        /// <summary>
        /// Allows the spawn when the feature is off, the cooldown is zero or less, the bowl has no
        /// boss, there is no network or valid ZDO, or this peer is not the owner. On the owner, an
        /// unexpired end time blocks the spawn and tells the interacting user the seconds left,
        /// rounded up; otherwise it stores now plus the cooldown and allows. Example: an end of
        /// 125400 ms at a now of 120000 ms gives ceil(5.4), so 6 s.
        /// </summary>
        internal static bool CanInitiate(OfferingBowl bowl)
        {
            if (OfferingCooldownConfig.Enabled?.Value != true
                || (OfferingCooldownConfig.CooldownSeconds?.Value ?? 0) <= 0
                || bowl == null
                || bowl.m_bossPrefab == null
                || ZNet.instance == null
                || bowl.m_nview == null
                || !bowl.m_nview.IsValid())
            {
                return true;
            }

            if (!bowl.m_nview.IsOwner())
            {
                return true;
            }

            ZDO zdo = bowl.m_nview.GetZDO();
            if (zdo == null)
            {
                return true;
            }

            double timeSeconds = ZNet.instance.GetTimeSeconds();
            long endTime = zdo.GetLong(EndKey, 0L);
            // Times are kept as long milliseconds, and the cooldown multiply uses 1000L so large
            // cooldowns do not overflow int.
            long nowMs = (long)(timeSeconds * 1000.0);
            if (endTime > nowMs)
            {
                if (bowl.m_interactUser != null)
                {
                    int remainingSeconds = (int)System.Math.Ceiling((endTime - nowMs) / 1000.0);
                    bowl.m_interactUser.Message(MessageHud.MessageType.Center,
                        "This altar is resting (" + remainingSeconds + "s remaining).", 0, null, false);
                }

                return false;
            }

            int cooldownSeconds = OfferingCooldownConfig.CooldownSeconds.Value;
            zdo.Set(EndKey, nowMs + cooldownSeconds * 1000L);
            return true;
        }
    }

    /// <summary>
    /// A blocked offering starts no boss spawn.
    /// </summary>
    [HarmonyPatch(typeof(OfferingBowl), "InitiateSpawnBoss")]
    internal static class OfferingBowlInitiateSpawnBossPatch
    {
        private static bool Prefix(OfferingBowl __instance) => OfferingCooldownService.CanInitiate(__instance);
    }
}
