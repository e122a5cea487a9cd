using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;

namespace Brivovel.Features {
    /// <summary>
    /// Owns NORLAZO's visible sleep-state handoff in either order: bedtime
    /// transitions Vanilla Tired→WellSlept and triggers the optional
    /// cross-player vote; the next login/heartbeat, or delayed bed entry,
    /// assigns a missing NotTired baseline.
    /// </summary>
    internal static class SleepStateService {
        /// <summary>
        /// Effects are looked up by these hashes only, so a change to any name string stops
        /// matching that effect without error.
        /// </summary>
        private static readonly int Rested = BrivovelHashCompat.StableHash("Rested");
        private static readonly int Tired = BrivovelHashCompat.StableHash("SE_Tired_bal");
        private static readonly int NotTired = BrivovelHashCompat.StableHash("SE_NotTired_bal");
        private static readonly int NoSleep = BrivovelHashCompat.StableHash("SE_NoSleep_bal");
        private static readonly int WellSlept = BrivovelHashCompat.StableHash("SE_WellSlept_bal");

        /// <summary>
        /// Local bedtime transition. When cross-player voting is enabled the
        /// vanilla local jump is coupled to the server's visible world advance;
        /// before a one-player session exists, vanilla sleep remains untouched.
        /// </summary>
        internal static void OnSleepingChanged(Player player) {
            if (!FeatureGate.Enabled(RuntimeFeature.Survival)
                || player == null || player.m_seman == null) return;
            if (!player.IsSleeping()) return;
            // With voting on in a multi-player session, bedtime awards nothing here; the marker
            // waits for AwardWellSlept after time has advanced.
            if (ShareSleepConfig.Voting && !ShareSleepService.IsSoloSession) return;
            var seMan = player.m_seman;
            // Clearing the other sleep states first keeps at most one of them active, and
            // WellSlept is added only when absent, so it is never added twice.
            seMan.RemoveStatusEffect(Tired, false);
            seMan.RemoveStatusEffect(NotTired, false);
            seMan.RemoveStatusEffect(NoSleep, false);
            if (!seMan.HaveStatusEffect(WellSlept))
                seMan.AddStatusEffect(WellSlept, false, 0, 0f);
        }

        /// <summary>Completes a majority/solo vote after the consequence
        /// applier has advanced time; bedtime alone cannot award the marker.</summary>
        internal static void AwardWellSlept(Player player) {
            if (!FeatureGate.Enabled(RuntimeFeature.Survival)
                || player == null || player.m_seman == null) return;
            var seMan = player.m_seman;
            // Same cleanup as at bedtime, so a vote result and a solo bedtime leave identical
            // status sets.
            seMan.RemoveStatusEffect(Tired, false);
            seMan.RemoveStatusEffect(NotTired, false);
            seMan.RemoveStatusEffect(NoSleep, false);
            if (!seMan.HaveStatusEffect(WellSlept))
                seMan.AddStatusEffect(WellSlept, false, 0, 0f);
        }

        /// <summary>Assign NotTired only. WellSlept decays to it and vanilla
        /// Tired→Rested remains untouched.</summary>
        internal static void EnsureSleepState(Player player) {
            if (!FeatureGate.Enabled(RuntimeFeature.Survival)
                || player == null || player.m_seman == null) return;
            var seMan = player.m_seman;

            // All flags are read before any removal, so both branches judge the state as it was on
            // entry.
            bool isRested = seMan.HaveStatusEffect(Rested);
            bool hasNotTired = seMan.HaveStatusEffect(NotTired);
            bool hasTired = seMan.HaveStatusEffect(Tired);
            bool hasNoSleep = seMan.HaveStatusEffect(NoSleep);
            bool hasWellSlept = seMan.HaveStatusEffect(WellSlept);

            // Priority: active Rested is authoritative.
            if (isRested) {
                // Rested displaces NotTired and Tired only; WellSlept and NoSleep are left as they
                // are.
                seMan.RemoveStatusEffect(NotTired, false);
                seMan.RemoveStatusEffect(Tired, false);
            } else if (!hasTired && !hasNoSleep && !hasNotTired && !hasWellSlept) {
                // The baseline goes in only when no sleep state at all is present, so repeated
                // login or heartbeat calls never stack it.
                seMan.AddStatusEffect(NotTired, false, 0, 0f);
            }
        }
    }
}
