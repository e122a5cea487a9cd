/*
 * Rewrites the shared Wet SE_Stats object in the given ObjectDB. It sets lighter regeneration
 * multipliers and sets to Normal the modifier of each damage type whose Keep flag is false; with
 * the flags as set, only Frost changes. Running it again writes the same values.
 */
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Features
{
    /// <summary>Tunes the vanilla Wet SE_Stats object in the loaded ObjectDB:
    /// lighter regeneration penalties and, where not kept, neutral elemental
    /// modifiers. The object is changed in place.</summary>
    internal static class WetTuningService
    {
        /// <summary>
        /// Regeneration multipliers applied while Wet, e.g. 0.9 keeps 90 percent of health
        /// regeneration.
        /// </summary>
        private const float LesserWetHealthRegenMult = 0.9f;
        private const float LesserWetStaminaRegenMult = 0.95f;
        private const float LesserWetEitrRegenMult = 0.95f;

        private static readonly int WetHash = BrivovelHashCompat.StableHash("Wet");
        private static readonly bool KeepFireResist = true;
        private static readonly bool KeepFrostWeak = false;
        private static readonly bool KeepLightningWeak = true;

        internal static void Apply(ObjectDB db)
        {
            if (db == null) return;
            // Returns quietly when Wet is missing or is not an SE_Stats.
            if (!(db.GetStatusEffect(WetHash) is SE_Stats wet)) return;
            wet.m_healthRegenMultiplier = LesserWetHealthRegenMult;
            wet.m_staminaRegenMultiplier = LesserWetStaminaRegenMult;
            wet.m_eitrRegenMultiplier = LesserWetEitrRegenMult;
            if (!KeepFireResist) SetDamageMod(wet, HitData.DamageType.Fire, HitData.DamageModifier.Normal);
            if (!KeepFrostWeak) SetDamageMod(wet, HitData.DamageType.Frost, HitData.DamageModifier.Normal);
            if (!KeepLightningWeak) SetDamageMod(wet, HitData.DamageType.Lightning, HitData.DamageModifier.Normal);
        }

        private static void SetDamageMod(SE_Stats se, HitData.DamageType type, HitData.DamageModifier mod)
        {
            // Changes only the first pair for the type and stops, leaving any later pair of that
            // type untouched; if no pair matches, a new one is appended.
            for (var i = 0; i < se.m_mods.Count; i++) {
                if (se.m_mods[i].m_type != type) continue;
                // The pair is read out, edited and stored back at index i, so the edit reaches the
                // list even if the element is handed out as a copy.
                var pair = se.m_mods[i];
                pair.m_modifier = mod;
                se.m_mods[i] = pair;
                return;
            }
            se.m_mods.Add(new HitData.DamageModPair { m_type = type, m_modifier = mod });
        }
    }
}
