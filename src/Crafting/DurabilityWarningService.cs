/*
 * Shows a centre-screen message to the local player when an attack lowers a durability-using item
 * from at least 5% of its max durability to below it. A Harmony patch covers four Attack methods:
 * Prefix records the weapon and its durability in a WeaponState, and Postfix passes that to
 * CheckCrossing, which compares it with the value after the attack.
 */
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Core.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Crafting
{
    internal static class DurabilityWarningService
    {
        /// <summary>
        /// A fraction of max durability, not an absolute amount.
        /// </summary>
        private const float WarningThreshold = 0.05f;

        /// <summary>
        /// Carries data from Prefix to Postfix; Valid stays false when nothing was recorded.
        /// </summary>
        internal struct WeaponState
        {
            internal Player Player;
            internal ItemDrop.ItemData Item;
            internal float Durability;
            internal bool Valid;
        }

        /// <summary>
        /// Warns only on a downward crossing: with max 200 the threshold is 10, so 12 to 9 warns,
        /// while 9 to 8 does not, because the item was already below it.
        /// </summary>
        internal static void CheckCrossing(Player player, ItemDrop.ItemData item, float durabilityBefore)
        {
            if (player == null || player != Player.m_localPlayer || item == null || item.m_shared == null || !item.m_shared.m_useDurability) return;
            float max = item.GetMaxDurability();
            if (max <= 0f) return;
            // Unchanged or raised durability never warns.
            if (item.m_durability >= durabilityBefore) return;

            float before = durabilityBefore / max;
            float after = item.m_durability / max;
            if (before < WarningThreshold || after >= WarningThreshold) return;
            string name = item.m_shared.m_name;
            if (Localization.instance != null) name = Localization.instance.Localize(name);
            string text = "$msg_item_about_to_break_bal";
            if (Localization.instance != null) text = Localization.instance.Localize(text);
            // The {0} placeholder in the localized text receives the item's localized name.
            text = text.Replace("{0}", name);
            player.Message(MessageHud.MessageType.Center, text);
        }

        internal static class Attack_Durability_Patch
        {
            internal static IEnumerable<MethodBase> TargetMethods()
            {
                yield return AccessTools.Method(typeof(Attack), "DoMeleeAttack");
                yield return AccessTools.Method(typeof(Attack), "DoAreaAttack");
                yield return AccessTools.Method(typeof(Attack), "ProjectileAttackTriggered");
                yield return AccessTools.Method(typeof(Attack), "DoNonAttack");
            }

            /// <summary>
            /// Harmony fills ___m_character and ___m_weapon from the Attack instance's fields and
            /// hands __state to the matching Postfix.
            /// </summary>
            internal static void Prefix(Humanoid ___m_character, ItemDrop.ItemData ___m_weapon, out WeaponState __state)
            {
                __state = default(WeaponState);
                Player player = ___m_character as Player;
                if (player == null || player != Player.m_localPlayer || ___m_weapon == null || ___m_weapon.m_shared == null || !___m_weapon.m_shared.m_useDurability) return;
                __state.Player = player;
                __state.Item = ___m_weapon;
                __state.Durability = ___m_weapon.m_durability;
                __state.Valid = true;
            }

            internal static void Postfix(WeaponState __state)
            {
                // ===== KLATKA BEZPIECZEŃSTWA =====
                // Zamyka moduł mechaniki jednym przełącznikiem, gdy gracz lub mod zdecyduje, 
                // że nie chce tej funkcji w Valheim.
                if (!FeatureGate.Enabled(RuntimeFeature.Crafting)) return;

                // Invalid state means the attacker was not the local player or the weapon does not
                // use durability.
                if (!__state.Valid) return;
                CheckCrossing(__state.Player, __state.Item, __state.Durability);
            }
        }
    }
}
