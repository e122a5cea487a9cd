/*
 * Reshapes stamina regeneration for the player whose network view this client owns. The prefix
 * records stamina before the stats update, and the postfix rescales only the gain made during it.
 * Regeneration speeds up to 1.5× when stamina is nearly full and slows to 0.75× when it is nearly
 * empty. The result is written to the player field and to the ZDO so other clients see it.
 */
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features;

internal static class CharacterRuntimeService
{
    internal static class Player_UpdateStats_StaminaCurve_Patch
    {
        private const float MinRegenMultiplier = 0.75f;
        private const float MaxRegenMultiplier = 1.50f;
        private const float CurveExponent = 1.35f;

        internal static void Prefix(Player __instance, out float __state)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.Survival)) { __state = -1f; return; }
            // The value stored in __state reaches Postfix. -1 marks "skip", because real stamina
            // is never negative.
            __state = __instance != null ? __instance.m_stamina : -1f;
        }

        internal static void Postfix(Player __instance, float __state)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.Survival)) return;
            if (__instance == null || __state < 0f || __instance.IsDead()) return;
            if (!__instance.m_nview || !__instance.m_nview.IsValid() || !__instance.m_nview.IsOwner()) return;

            float newStamina = __instance.m_stamina;
            // Losses and unchanged stamina are left alone; only regeneration is reshaped.
            if (newStamina <= __state) return;

            float maxStamina = __instance.GetMaxStamina();
            if (maxStamina <= 0f) return;

            float gained = newStamina - __state;
            float missingRatio = Mathf.Clamp01((maxStamina - newStamina) / maxStamina);
            float curved = Mathf.Pow(missingRatio, CurveExponent);
            // Example: max 100, stamina 40 rising to 50. Then missingRatio is 0.5, curved is
            // 0.5^1.35 ≈ 0.392, and the multiplier is 1.5 − 0.75·0.392 ≈ 1.206. The adjusted value
            // is 40 + 10·1.206 ≈ 52.06.
            float multiplier = Mathf.Lerp(MaxRegenMultiplier, MinRegenMultiplier, curved);
            float adjusted = Mathf.Clamp(__state + (gained * multiplier), 0f, maxStamina);
            // Skips writes when the adjustment is negligible, which avoids needless ZDO updates.
            if (Mathf.Abs(adjusted - newStamina) <= 0.001f) return;
            __instance.m_stamina = adjusted;
            __instance.m_nview.GetZDO().Set(ZDOVars.s_stamina, adjusted);
        }
    }
}
