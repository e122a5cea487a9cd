using System;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using Brivovel.Equipment;
using Brivovel.Status;

namespace Brivovel.Features {
    /// <summary>
    /// Wet/Cold runtime hooks: Waterproof tooltip on shoulder items,
    /// held-torch warmth, the Wet add guard and the wet-bed check.
    /// </summary>
    internal static class WetColdRuntimeService {
        private static readonly int WaterproofHash = BrivovelHashCompat.StableHash("Waterproof");

        private static readonly int WetHash = BrivovelHashCompat.StableHash("Wet");
        private static readonly int SoakedHash = BrivovelHashCompat.StableHash("SE_Soaked_bal");
        private static StatusEffect _cachedWaterproofEffect;

        internal static void AppendWaterproofTooltip(ItemDrop.ItemData item, ref string result) {
            if (!FeatureGate.Enabled(RuntimeFeature.Survival)
                || item == null || item.m_shared == null) return;
            // Only shoulder items get the line; nothing is added until ObjectDB can supply the
            // Waterproof effect.
            if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shoulder) return;
            var effect = GetWaterproofStatusEffect();
            if (effect == null) return;
            result += string.Format("\n<color=blue>{0}</color>: {1}", effect.m_name, effect.m_tooltip);
        }

        internal static void AdjustColdForTorch(ref bool result) {
            // result is only ever turned from true to false: a torch in either hand cancels cold
            // unless the environment is freezing.
            if (!FeatureGate.Enabled(RuntimeFeature.Survival) || result == false
                || QualityOfLifeConfig.WarmHeldTorches == null
                || !QualityOfLifeConfig.WarmHeldTorches.Value) return;
            // When another provider owns warm torches, NORLAZO leaves it to them.
            if (ExternalFeatureCompatibilityService.IsExternalProviderActive(ExternalFeature.WarmTorches)) {
                ExternalFeatureCompatibilityService.LogExternalSuppressionOnce(ExternalFeature.WarmTorches);
                return;
            }
            try {
                // If the freezing probe throws, it is treated as not freezing and the torch still
                // warms.
                if (EnvMan.instance != null && EnvMan.IsFreezing()) return;
            } catch (Exception e) {
                ModLog.DebugOnce("warm-torch-freezing-probe", "Survival",
                    "Freezing-environment probe failed: " + e.Message);
            }
            var player = Player.m_localPlayer;
            if (player == null) return;
            var right = player.m_rightItem != null && player.m_rightItem.m_shared != null
                && player.m_rightItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Torch;
            var left = player.m_leftItem != null && player.m_leftItem.m_shared != null
                && player.m_leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Torch;
            if (right || left) result = false;
        }

        /// <summary>
        /// Addition-side Wet guard. With equipment rules active, Wet is refused
        /// while Waterproof is present; with survival rules active, it is also
        /// refused for players that are Waterproof, Soaked or standing in
        /// deep liquid.
        /// </summary>
        internal static bool ShouldAddStatusEffect(SEMan seMan, int nameHash) {
            // Effects other than Wet, and a null SEMan, always pass.
            if (nameHash != WetHash || seMan == null) return true;
            var equipmentActive = FeatureGate.Enabled(RuntimeFeature.Equipment);
            var survivalActive = FeatureGate.Enabled(RuntimeFeature.Survival);
            if (!equipmentActive && !survivalActive) return true;
            // With only equipment rules active this applies to any character, not just players.
            if (equipmentActive && seMan.HaveStatusEffect(WaterproofHash)) return false;
            if (!survivalActive) return true;
            // Non-player characters are not refused by the survival rules.
            if (!(seMan.m_character is Player player)) return true;
            if (seMan.HaveStatusEffect(WaterproofHash) || seMan.HaveStatusEffect(SoakedHash)) return false;
            if (IsWaterWet(player)) return false;
            return true;
        }

        /// <summary>
        /// Bed check: wet or soaked players get the "$msg_bedwet" message and
        /// may not sleep; everyone else passes.
        /// </summary>
        internal static bool CheckBedWet(Player human, ref bool result) {
            // Returns true only when the feature is off; otherwise it returns false and result
            // carries the decision.
            if (!FeatureGate.Enabled(RuntimeFeature.Survival)) return true;
            // Without a player or SEMan the bed check passes.
            if (human == null) { result = true; return false; }
            var seMan = human.GetSEMan();
            if (seMan == null) { result = true; return false; }
            // Both vanilla Wet and NORLAZO's Soaked block sleeping.
            var wet = seMan.HaveStatusEffect(SEMan.s_statusEffectWet);
            var soaked = seMan.HaveStatusEffect(SoakedHash);
            if (!wet && !soaked) { result = true; return false; }
            human.Message(MessageHud.MessageType.Center, "$msg_bedwet");
            result = false;
            return false;
        }

        /// <summary>
        /// Liquid surface more than 0.75 above the player's position counts
        /// as wet; IsSwimming is the fallback.
        /// </summary>
        internal static bool IsWaterWet(Player player) {
            if (player == null) return false;
            try {
                var plane = player.GetLiquidLevel();
                var bodyY = player.transform.position.y;
                // Example: liquid at 10.9 with the player at y 10.0 gives 0.9 > 0.75, so wet; at
                // 10.5 the 0.5 gap fails and IsSwimming decides.
                if (plane - bodyY > 0.75f) return true;
            } catch (Exception e) {
                ModLog.DebugOnce("water-wet-liquid-level", "Survival",
                    "Liquid-level probe failed; falling back to IsSwimming: " + e.Message);
            }
            try {
                // Any exception here counts as not wet.
                return player.IsSwimming();
            } catch { return false; }
        }

        internal static void Reset() { _cachedWaterproofEffect = null; }

        private static StatusEffect GetWaterproofStatusEffect() {
            if (_cachedWaterproofEffect != null) return _cachedWaterproofEffect;
            // A null lookup is not cached, so a later call retries once ObjectDB exists.
            if (ObjectDB.instance == null) return null;
            _cachedWaterproofEffect = ObjectDB.instance.GetStatusEffect(WaterproofHash);
            return _cachedWaterproofEffect;
        }
    }
}
