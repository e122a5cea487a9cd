/*
 * Keeps a player's belt status effects in step with the item in the utility slot, and shows a
 * centre-screen warning when a belt's durability crosses 10%, 5% or zero. Refresh removes every
 * generated belt effect except the one wanted for the equipped belt. It then adds that effect, or,
 * for special belts, toggles the item's own equip effect. CheckDurabilityTransition keeps three
 * flags per item instance in a weak table, so each crossing is announced once until durability
 * climbs back above it. OnRepair re-arms those flags, then refreshes this service and
 * ArmorHarmonyService; Reset discards every flag.
 */
using System.Runtime.CompilerServices;
using BepInEx;
using UnityEngine;
using Brivovel.Core.Configuration;

namespace Brivovel.Equipment
{
    internal static class BeltRuntimeService
    {
        internal static bool IsBelt(ItemDrop.ItemData item, out BeltDefinition definition) => BeltDefinitionRegistry.TryGet(item, out definition);

        internal static bool IsFunctional(ItemDrop.ItemData item) => BeltDefinitionRegistry.IsFunctional(item);

        internal static void Refresh(Player player)
        {
            // Without a status effect manager there is nothing to add or remove, so a
            // half-initialised player is skipped.
            if (player == null || player.m_seman == null) return;

            ItemDrop.ItemData equipped = player.m_utilityItem;
            bool hasBelt = BeltDefinitionRegistry.TryGet(equipped, out BeltDefinition definition);
            // desired stays null for no belt, a special belt or a non-functional belt, and in
            // those cases the loop below strips every generated effect.
            SE_Stats desired = hasBelt && !definition.IsSpecial && IsFunctional(equipped) ? BeltStatusFactory.Get(definition.PrefabId) : null;

            // Removing all generated effects except the desired one drops the old bonus when belts
            // are swapped; skipping desired avoids removing and re-adding it on every call.
            foreach (SE_Stats generated in BeltStatusFactory.AllGenerated)
            {
                if (generated == null || generated == desired) continue;
                int hash = generated.NameHash();
                if (player.m_seman.HaveStatusEffect(hash)) player.m_seman.RemoveStatusEffect(hash, false);
            }

            // With no recognised belt, all generated effects have already been removed above and
            // nothing is added.
            if (!hasBelt) return;
            StatusEffect specialEffect = equipped != null && equipped.m_shared != null ? equipped.m_shared.m_equipStatusEffect : null;
            // Special belts never use a generated effect; their item's own equip status effect is
            // added while functional and removed otherwise.
            if (definition.IsSpecial)
            {
                if (specialEffect == null) return;
                if (IsFunctional(equipped))
                {
                    if (!player.m_seman.HaveStatusEffect(specialEffect.NameHash())) player.m_seman.AddStatusEffect(specialEffect);
                }
                else
                {
                    player.m_seman.RemoveStatusEffect(specialEffect.NameHash(), false);
                }

                return;
            }

            // The HaveStatusEffect check stops repeated refreshes from stacking the same effect.
            if (desired != null && !player.m_seman.HaveStatusEffect(desired.NameHash()))
            {
                player.m_seman.AddStatusEffect(desired);
            }
        }

        /// <summary>
        /// before is the durability value from just before the change that triggered this call.
        /// </summary>
        internal static void CheckDurabilityTransition(Player player, ItemDrop.ItemData item, float before)
        {
            if (player == null || item == null || item.m_shared == null || !item.m_shared.m_useDurability) return;
            if (!BeltDefinitionRegistry.TryGet(item, out _)) return;
            float maximum = item.GetMaxDurability();
            // A non-positive maximum would make the ratio division meaningless, so such items are
            // ignored.
            if (maximum <= 0f) return;
            float current = Mathf.Max(0f, item.m_durability);
            // Worked example: maximum 200, before 22, current 19 gives ratios 0.11 and 0.095, so
            // only the 10% message fires.
            float beforeRatio = Mathf.Clamp01(before / maximum);
            float currentRatio = Mathf.Clamp01(current / maximum);
            // State is created lazily per item instance; the weak table lets an entry vanish once
            // its item is no longer referenced.
            if (!States.TryGetValue(item, out ThresholdState state))
            {
                state = new ThresholdState();
                States.Add(item, state);
            }

            // The message needs both a real downward crossing and a clear flag, so a crossing is
            // never repeated while durability stays low.
            if (beforeRatio > 0.10f && currentRatio <= 0.10f && !state.Below10)
            {
                Message(player, "$msg_belt_durability_low_bal", item);
                state.Below10 = true;
            }

            if (beforeRatio > 0.05f && currentRatio <= 0.05f && !state.Below5)
            {
                Message(player, "$msg_belt_durability_critical_bal", item);
                state.Below5 = true;
            }

            // Breakage compares raw durability rather than ratios, so it fires only when
            // durability actually reaches zero.
            if (before > 0f && current <= 0f && !state.Broken)
            {
                Message(player, "$msg_belt_broken_bal", item);
                state.Broken = true;
            }

            // Flags re-arm once durability rises above their threshold, so a later drop is
            // announced again.
            if (currentRatio > 0.10f)
            {
                state.Below10 = false;
            }

            if (currentRatio > 0.05f)
            {
                state.Below5 = false;
            }

            if (current > 0f)
            {
                state.Broken = false;
            }
        }

        /// <summary>
        /// Only the item in the utility slot has its flags re-armed; flags on other tracked items
        /// are left unchanged.
        /// </summary>
        internal static void OnRepair(Player player)
        {
            if (player == null) return;
            ItemDrop.ItemData item = player.m_utilityItem;
            if (item != null && States.TryGetValue(item, out ThresholdState state) && item.m_durability > 0f)
            {
                float maximum = item.GetMaxDurability();
                // With a zero maximum the ratio is taken as 1, which clears both threshold flags.
                float ratio = maximum > 0f ? item.m_durability / maximum : 1f;
                if (ratio > 0.10f)
                {
                    state.Below10 = false;
                }

                if (ratio > 0.05f)
                {
                    state.Below5 = false;
                }

                // Broken can be cleared unconditionally because this branch runs only when
                // durability is above zero.
                state.Broken = false;
            }

            // Effects are re-evaluated after the flags change, both for belts here and through the
            // armor service.
            Refresh(player);
            ArmorHarmonyService.Refresh(player);
        }

        internal static void Reset()
        {
            // A fresh table replaces the old one, and every item starts again with all flags
            // cleared.
            States = new ConditionalWeakTable<ItemDrop.ItemData, ThresholdState>();
        }

        private static void Message(Player player, string key, ItemDrop.ItemData item)
        {
            // Only the local player sees messages, but flags still change for other players, so
            // their crossings stay consumed.
            if (player != Player.m_localPlayer) return;
            string localizedKey = Localization.instance != null ? Localization.instance.Localize(key) : key;
            string itemName = item != null && item.m_shared != null
                ? Localization.instance != null ? Localization.instance.Localize(item.m_shared.m_name) : item.m_shared.m_name
                : "Belt";
            // The localized text's {0} placeholder gets the localized item name, or "Belt" when
            // the item has no shared data.
            localizedKey = localizedKey.Replace("{0}", itemName);
            player.Message(MessageHud.MessageType.Center, localizedKey);
        }

        private static ConditionalWeakTable<ItemDrop.ItemData, ThresholdState> States = new ConditionalWeakTable<ItemDrop.ItemData, ThresholdState>();
        /// <summary>
        /// The three flags record whether the 10%, 5% and broken messages have already fired for
        /// one item instance.
        /// </summary>
        private sealed class ThresholdState { internal bool Below10, Below5, Broken; }
    }
}
