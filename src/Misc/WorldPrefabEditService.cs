/*
 * Applies fixed tweaks chosen by exact prefab name, and does nothing unless the World feature is
 * enabled. The rune tablet gets a localization tag as its text, and the cart's item weight mass
 * factor is set. The two leviathans get different leave delays, and both guck sack variants have
 * their physical damage modifiers reset to normal.
 */
using Brivovel.Core.Configuration;
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Misc
{
    internal static class WorldPrefabEditService
    {
        internal static void ApplySingle(PrefabEditContext context)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.World) || context == null || context.Prefab == null) return;
            switch (context.Name)
            {
                case "RuneTablet_Eikthyr":
                {
                    var rune = context.Get<RuneStone>();
                    if (rune != null) rune.m_text = "$tag_runetablet_eikthyr_bal";
                    break;
                }
                case "Cart":
                {
                    var cart = context.Get<Vagon>();
                    if (cart != null) cart.m_itemWeightMassFactor = 0.02f;
                    break;
                }
                case "Leviathan":
                {
                    var levi = context.Get<Leviathan>();
                    // Leviathan and LeviathanLava differ only in this delay value: 25 versus 40.
                    if (levi != null) levi.m_leaveDelay = 25;
                    break;
                }
                case "LeviathanLava":
                {
                    var levi = context.Get<Leviathan>();
                    if (levi != null) levi.m_leaveDelay = 40;
                    break;
                }
                case "GuckSack":
                case "GuckSack_small":
                    NormalizeGuckPhysicalResistances(context);
                    break;
            }
        }

        /// <summary>
        /// Each of the three component types is checked on its own, so a prefab carrying several
        /// has all of them reset, and a missing one does not stop the others.
        /// </summary>
        private static void NormalizeGuckPhysicalResistances(PrefabEditContext context)
        {
            if (context == null) return;
            var destructible = context.Get<Destructible>();
            if (destructible != null) SetPhysicalDamageNormal(ref destructible.m_damages);
            var mineRock = context.Get<MineRock5>();
            if (mineRock != null) SetPhysicalDamageNormal(ref mineRock.m_damageModifiers);
            var wearNTear = context.Get<WearNTear>();
            if (wearNTear != null) SetPhysicalDamageNormal(ref wearNTear.m_damages);
        }

        /// <summary>
        /// Passed by ref so the assignments land in the component's own field rather than in a
        /// copy. Only the five physical damage types change; every other modifier keeps its value.
        /// </summary>
        private static void SetPhysicalDamageNormal(ref HitData.DamageModifiers modifiers)
        {
            modifiers.m_blunt = HitData.DamageModifier.Normal;
            modifiers.m_slash = HitData.DamageModifier.Normal;
            modifiers.m_pierce = HitData.DamageModifier.Normal;
            modifiers.m_chop = HitData.DamageModifier.Normal;
            modifiers.m_pickaxe = HitData.DamageModifier.Normal;
        }
    }
}
