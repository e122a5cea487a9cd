/*
 * Manages a single stats status effect identified by a stable hash of its name. Ensure finds the
 * template in ObjectDB or creates and registers it, then rewrites its text, category, duration and
 * stamina regen from config. Grant calls Ensure and then either adds the effect to the player or
 * extends the running one, up to a configured maximum. Reset only drops the cached template
 * reference.
 */
using UnityEngine;

namespace Brivovel.Crafting
{
    internal static class GoodMealStatusService
    {
        internal const string EffectName = "GoodMeal_bal";
        private static readonly int EffectHash = Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash(EffectName);
        private static SE_Stats _template;

        internal static void Ensure(ObjectDB db)
        {
            if (db == null)
                return;

            // Looking the effect up first lets repeated calls reuse the registered effect instead
            // of registering a second one. The settings below are reapplied on every call, so
            // config changes reach the template each time Grant runs.
            _template = db.GetStatusEffect(EffectHash) as SE_Stats;
            if (_template == null)
            {
                _template = ScriptableObject.CreateInstance<SE_Stats>();
                _template.name = EffectName;
                _template.m_nameHash = EffectHash;
                Brivovel.Core.Launch.databaseAddMethods.AddStatusEffects(db, new StatusEffect[] { _template });
            }

            _template.m_name = "$tag_status_goodmeal_bal";
            _template.m_tooltip = "$tag_status_goodmeal_bal_description";
            _template.m_category = "norlazo_good_meal";
            _template.m_ttl = CookingContentConfig.EffectiveGoodMealDurationSeconds;
            _template.m_staminaRegenMultiplier =
                CookingContentConfig.EffectiveGoodMealStaminaRegenMultiplier;
            _template.m_healthRegenMultiplier = 1.0f;
            _template.m_eitrRegenMultiplier = 1.0f;
            _template.m_icon = Brivovel.Status.StatusEffectFactory.GetPlaceholderIcon();
        }

        internal static void Grant(Player player)
        {
            if (player == null || player.GetSEMan() == null)
                return;

            Ensure(ObjectDB.instance);
            StatusEffect existing = player.GetSEMan().GetStatusEffect(EffectHash);
            float duration = CookingContentConfig.EffectiveGoodMealDurationSeconds;
            float cap = CookingContentConfig.EffectiveGoodMealMaxDurationSeconds;

            if (existing == null)
            {
                existing = player.GetSEMan().AddStatusEffect(EffectHash, true);
                if (existing == null)
                    return;
                existing.m_time = 0f;
                existing.m_ttl = Mathf.Min(cap, duration);
                return;
            }

            // A running effect is extended by adding the new duration to the time left, capped at
            // the maximum. For example, with 100 s elapsed of a 300 s ttl, a duration of 600 and a
            // cap of 800, remaining is 200, so ttl becomes 100 + min(800, 800) = 900. A newly
            // added effect gets min(cap, duration) counted from zero.
            float remaining = Mathf.Max(0f, existing.m_ttl - existing.m_time);
            existing.m_ttl =
                existing.m_time + Mathf.Min(cap, remaining + duration);
        }

        /// <summary>
        /// Clears only the cached reference. The effect stays registered, and the next Ensure finds
        /// it again by hash if that database still holds it.
        /// </summary>
        internal static void Reset()
        {
            _template = null;
        }
    }
}
