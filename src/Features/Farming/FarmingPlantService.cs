/*
 * Gives each networked plant a watering RPC, and watering applies a one-time growth bonus by
 * moving the plant's stored planting time back. OnPlantAwake must run for the RPC to exist, and it
 * also attaches pollination behaviour when that feature is enabled. RequestWaterPlant sends the
 * RPC. The owner's RpcWaterPlant checks the request again, validates the sender, shifts the time
 * and sets the watered flag.
 */
using Brivovel.Core.Networking;
using System;
using UnityEngine;

namespace Brivovel.Features.Farming
{
    internal static class FarmingPlantService
    {
        private const string WaterPlantRpc = "NORLAZO_WaterPlant";
        private const string WateredKey = "norlazo_plant_watered";

        /// <summary>
        /// Returns false while ZNetView initialisation is forced off, as well as for plants without
        /// a valid view and ZDO.
        /// </summary>
        internal static bool IsNetworkedPlant(Plant plant) { return plant != null && !ZNetView.m_forceDisableInit && plant.m_nview != null && plant.m_nview.IsValid() && plant.m_nview.GetZDO() != null; }
        /// <summary>
        /// The RPC is registered even when the feature is off. The handler checks Enabled on each
        /// call.
        /// </summary>
        internal static void OnPlantAwake(Plant plant) { if (!IsNetworkedPlant(plant)) return; if (FarmingUtilityService.Enabled() && FarmingUtilityConfig.EnableBeehivePollination != null && FarmingUtilityConfig.EnableBeehivePollination.Value) FarmingPollinationService.EnsurePlantBehaviour(plant); plant.m_nview.Register(WaterPlantRpc, delegate(long sender) { RpcWaterPlant(plant, sender); }); }
        internal static void RequestWaterPlant(Plant plant)
        {
            if (!FarmingUtilityService.Enabled() || plant == null || plant.m_nview == null || !plant.m_nview.IsValid()) return;
            // Only one watering bonus per ZDO; a later click does not change the timestamp.
            if (!IsWatered(plant)) plant.m_nview.InvokeRPC(WaterPlantRpc, Array.Empty<object>());
        }

        internal static bool IsWatered(Plant plant)
        {
            if (plant == null || plant.m_nview == null || !plant.m_nview.IsValid()) return false;
            var zdo = plant.m_nview.GetZDO();
            return zdo != null && zdo.GetBool(WateredKey, false);
        }

        private static void RpcWaterPlant(Plant plant, long sender)
        {
            // Only the ZDO owner writes. Other peers that receive the RPC ignore it.
            if (!FarmingUtilityService.Enabled() || plant == null || plant.m_nview == null || !plant.m_nview.IsValid() || !plant.m_nview.IsOwner()) return;
            var plantZdo = plant.m_nview.GetZDO();
            // Rechecks the flag here, because several requests can arrive before the flag set by
            // the first one has synced.
            if (plantZdo == null || plantZdo.GetBool(WateredKey, false)) return;
            if (!NetworkInteractionGuard.IsWateringSender(sender, plant.transform.position, plantZdo)) return;
            // The bonus is clamped to 0–3600 s and defaults to 300 s without config. Clamp passes
            // NaN through, so the next line rejects it.
            float bonusSeconds = FarmingUtilityConfig.WateringGrowthBonusSeconds != null ? Mathf.Clamp(FarmingUtilityConfig.WateringGrowthBonusSeconds.Value, 0f, 3600f) : 300f;
            if (float.IsNaN(bonusSeconds)) return;
            long plantTime = plantZdo.GetLong(ZDOVars.s_plantTime, 0L);
            // With no planting time, the plant is not marked watered, so a later request can still
            // apply the bonus. A zero bonus skips this check.
            if (bonusSeconds > 0f && plantTime <= 0L) return;
            // 300 s is 3,000,000,000 ticks, and the result is floored at 0 so it never goes
            // negative.
            var deductTicks = TimeSpan.FromSeconds(bonusSeconds).Ticks;
            if (deductTicks > 0L) plantZdo.Set(ZDOVars.s_plantTime, Math.Max(0L, plantTime - deductTicks));
            // The flag is set even when nothing was deducted, which blocks any further watering.
            plantZdo.Set(WateredKey, true);
        }
    }
}
