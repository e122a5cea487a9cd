/*
 * Rewrites the inventory GUI's item and player tooltips when the Equipment runtime feature is
 * enabled, and leaves vanilla output alone when it is off. Showing and hiding the inventory
 * invalidates the interface caches. The damage-modifier tooltip replacement turns each meaningful
 * modifier into a number with a descriptor. The main tooltip postfix copies the text already built
 * by the game and appends or inserts several kinds of extra text: belt armour, weapon subtype and
 * tier, armour type and tier with resistance values combined with the player's status effects, a
 * quality perk bonus, and ring gem effects. The player tooltip prefix redraws equipment modifier
 * lines with more decimals and falls back to vanilla rendering if anything throws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Equipment
{
    internal static class EquipmentGuiService
    {
        /// <summary>
        /// Returns the token unchanged when Localization.instance is null, so tooltips built before
        /// localization exists show raw tokens instead of throwing.
        /// </summary>
        private static string L(string token) => Localization.instance != null ? Localization.instance.Localize(token) : token;
        public static class InventoryGui_Show_Patch
        {
            /// <summary>
            /// Runs after the inventory opens, so the next recipe check recomputes its signature
            /// instead of reusing one from the previous session.
            /// </summary>
            internal static void Postfix()
            {
                Features.Interface.InterfacePerformanceCache.InvalidateRecipeSignature();
            }
        }

        public static class InventoryGui_Hide_Patch
        {
            /// <summary>
            /// Clears both the recipe signature and the comparison cache before the inventory
            /// closes, so nothing cached carries over to the next time it opens.
            /// </summary>
            internal static void Prefix()
            {
                Features.Interface.InterfacePerformanceCache.InvalidateRecipeSignature();
                Features.Interface.InterfacePerformanceCache.InvalidateComparisonCache();
            }
        }

        public static class SE_Stats_GetDamageModifiersTooltipString_Patch
        {
            /// <summary>
            /// As a Harmony prefix, returning true lets the original method build the string, and
            /// returning false makes __result the final text.
            /// </summary>
            public static bool Prefix(List<HitData.DamageModPair> mods, ref string __result)
            {
                if (!Core.Configuration.FeatureGate.Enabled(Core.Configuration.RuntimeFeature.Equipment))
                    return true;

                // A null or empty list yields an empty string rather than the vanilla text, so
                // callers that strip this paragraph remove nothing.
                if (mods == null || mods.Count == 0)
                {
                    __result = "";
                    return false;
                }

                var sb = new System.Text.StringBuilder();
                // The leading blank line separates this block from whatever text precedes it in
                // the tooltip.
                sb.AppendLine();

                foreach (var pair in mods)
                {
                    // hide Ignore + Normal as they spam tooltips
                    if (pair.m_modifier == HitData.DamageModifier.Ignore || pair.m_modifier == HitData.DamageModifier.Normal) continue;

                    var number = ResistanceUtils.ModifierToFloat(pair.m_modifier);
                    var descriptor = ResistanceUtils.ResistanceDescriptor(number);
                    var translated = EquipmentDisplayLocalization.DamageType(pair.m_type);

                    // The localized format receives the translated damage type as {0}, the numeric
                    // modifier as {1} and the descriptor text as {2}.
                    sb.AppendLine(
                        string.Format(EquipmentGuiService.L("$tag_equipment_damage_modifier_line_bal"),
                            translated, number, descriptor
                        )
                    );
                }

                __result = sb.ToString();
                return false;
            }
        }

        public static class TooltipLinesPatch
        {
            // Unmanaged items are left alone unless they are Hands items with a ring definition.
            internal static void Postfix(
                ItemDrop.ItemData item,
                int qualityLevel,
                bool crafting,
                float worldLevel,
                int stackOverride,
                ref string __result)
            {
                // Each check returns without touching __result, so the game's own tooltip stays as
                // built.
                if (!Core.Configuration.FeatureGate.Enabled(Core.Configuration.RuntimeFeature.Equipment)) return;
                if (item == null || item.m_shared == null) return;

                var localPlayer = Player.m_localPlayer;
                if (localPlayer == null) return;

                var type = item.m_shared.m_itemType;
                // Only items whose spawn-time prefab ID is tracked and managed count as managed.
                // The ID can still be filled in when this returns false.
                bool isManagedItem = TryGetManagedPrefabId(item, out var managedPrefabId);

                // An unmanaged Hands item gets past this point only with a ring definition. Every
                // later block except the Hands block is guarded by isManagedItem, so such a ring
                // gets only the ring section.
                if (!isManagedItem)
                {
                    if (type != ItemDrop.ItemData.ItemType.Hands)
                        return;

                    string ringPrefabId;
                    RingDefinition ringDef;
                    if (!EquipmentRuntime.TryGetPrefabId(item, out ringPrefabId) ||
                        !RingBootstrap.RingLookup.TryGetValue(ringPrefabId, out ringDef) ||
                        ringDef == null)
                        return;
                }

                // All edits go into this copy and are written back to __result at the end. A null
                // __result starts the builder empty.
                var sb = new System.Text.StringBuilder(__result);

                if (isManagedItem && type == ItemDrop.ItemData.ItemType.Utility && BeltDefinitionRegistry.IsBelt(managedPrefabId))
                {
                    string armourLine = string.Format(EquipmentGuiService.L("$tag_equipment_belt_armour_line_bal"), item.GetArmor(qualityLevel, worldLevel), item.m_shared.m_armorPerLevel);

                    // Prefer inserting after the first description paragraph/block.
                    string description = item.m_shared.m_description ?? string.Empty;
                    string existing = __result ?? string.Empty;

                    // insertAt is measured on the unedited text, which matches the builder only
                    // because this insert is the first edit made to it.
                    int insertAt;
                    // If the tooltip starts with the description, the armour line goes right after
                    // it. Otherwise it goes in front of the first newline: for "Abc\nXyz" the
                    // index is 3, giving "Abc\n<armour>\nXyz". With no newline, IndexOf gives -1
                    // and Max turns it into 0, so the line lands at the very start.
                    if (existing.StartsWith(description, StringComparison.Ordinal))
                        insertAt = description.Length;
                    else
                        insertAt = Math.Max(0, existing.IndexOf('\n'));

                    sb.Insert(insertAt, "\n" + armourLine);
                }

                if (IsWeapon(type) && isManagedItem)
                {
                    // Remove Valheim's vanilla damage-modifier paragraph.
                    if (item.m_shared.m_damageModifiers != null && item.m_shared.m_damageModifiers.Count > 0)
                    {
                        string dmgTooltip = SE_Stats.GetDamageModifiersTooltipString(item.m_shared.m_damageModifiers);
                        // Replace removes every occurrence of the regenerated paragraph and does
                        // nothing if it is absent. The per-type lines below then take its place at
                        // the end.
                        if (!string.IsNullOrEmpty(dmgTooltip)) sb.Replace(dmgTooltip, string.Empty);

                        foreach (var pair in item.m_shared.m_damageModifiers)
                        {
                            // hide Ignore + Normal as they spam tooltips
                            if (pair.m_modifier == HitData.DamageModifier.Ignore || pair.m_modifier == HitData.DamageModifier.Normal) continue;

                            var num = ResistanceUtils.ModifierToFloat(pair.m_modifier);
                            sb.AppendLine(string.Format(EquipmentGuiService.L("$tag_equipment_weapon_resistance_line_bal"),
                                    EquipmentDisplayLocalization.DamageType(pair.m_type), num, EquipmentDisplayLocalization.ResistanceDescriptor(num)
                                )
                            );
                        }
                    }
                    // Add weapon subtype/tier
                    string subtype = WeaponDisplayUtils.GetSubtypeText(managedPrefabId);
                    // The "0.#" format below shows at most one decimal, so a tier of 3 prints "3"
                    // and 1.5 prints "1.5".
                    float tier = WeaponDisplayUtils.GetTier(managedPrefabId);
                    sb.AppendLine();
                    sb.AppendLine(EquipmentGuiService.L("$tag_equipment_subtype_bal") + ": <color=orange>" + subtype + "</color>");
                    sb.AppendLine(EquipmentGuiService.L("$tag_equipment_tier_bal") + ": <color=orange>" + tier.ToString("0.#") + "</color>");
                }

                // Utility (belts) and Shield count as armour-like here, so a belt gets both its
                // inserted armour line and this section.
                bool isArmorLike =
                    isManagedItem && (
                    type == ItemDrop.ItemData.ItemType.Helmet ||
                    type == ItemDrop.ItemData.ItemType.Chest ||
                    type == ItemDrop.ItemData.ItemType.Legs ||
                    type == ItemDrop.ItemData.ItemType.Shoulder ||
                    type == ItemDrop.ItemData.ItemType.Utility ||
                    type == ItemDrop.ItemData.ItemType.Shield
                );
                if (isArmorLike)
                {
                    string text = SE_Stats.GetDamageModifiersTooltipString(item.m_shared.m_damageModifiers);
                    // Unlike the weapon branch, this strips the paragraph only after confirming
                    // that it appears in the original tooltip.
                    if (!string.IsNullOrEmpty(text) &&
                        !string.IsNullOrEmpty(__result) &&
                        __result.IndexOf(text, System.StringComparison.Ordinal) >= 0)
                    {
                        sb.Replace(text, "");
                    }

                    sb.AppendLine();

                    string prefab = managedPrefabId;
                    // An empty prefab ID, or one missing from the lookups, leaves tier 0 and the
                    // localized unknown type text.
                    float tier = 0f;
                    string typeText = EquipmentGuiService.L("$tag_equipment_unknown_bal");

                    if (!string.IsNullOrEmpty(prefab))
                    {
                        if (type == ItemDrop.ItemData.ItemType.Shield)
                        {
                            // Shield lookups go through ShieldTierIndex, which normalizes the
                            // prefab ID. Other armour uses the armour-type map and the average
                            // tier for the prefab.
                            if (ShieldTierIndex.TryGet(prefab, out var shieldData))
                            {
                                tier = shieldData.Tier;
                                typeText = EquipmentDisplayLocalization.ShieldArchetypeText(shieldData.Archetype);
                            }
                        }
                        else
                        {
                            if (ResistanceUtils.ArmorTypeByPrefab.TryGetValue(prefab, out var armorType))
                                typeText = EquipmentDisplayLocalization.ArmorType(armorType);
                            tier = ArmorTierIndex.GetAverageTier(prefab);
                        }
                    }

                    if (type == ItemDrop.ItemData.ItemType.Shield)
                    {
                        // Only shields get an explicit armour line. It uses GetArmor() with no
                        // quality or world level arguments.
                        sb.AppendLine(EquipmentGuiService.L("$tag_equipment_armour_bal") + ": <color=orange>" + item.GetArmor().ToString() + "</color>");
                    }

                    sb.AppendLine(EquipmentGuiService.L("$tag_equipment_armor_type_bal") + ": <color=orange>" + typeText + "</color>");
                    // Here the tier uses the default float format rather than the weapon branch's
                    // "0.#", so a value like 2.25 keeps all of its digits.
                    sb.AppendLine(EquipmentGuiService.L("$tag_equipment_tier_bal") + ": <color=orange>" + tier.ToString() + "</color>");
                    sb.AppendLine();

                    // The slot weight scales this item's own modifier, while the comparison
                    // snapshot gives the player's current weighted resistance for each damage
                    // type.
                    float weight = ResistanceUtils.GetSlotWeight(item);
                    ResistanceUtils.WeightedResistanceSnapshot comparison =
                        ResistanceUtils.GetWeightedResistanceSnapshot(localPlayer);

                    // Only Normal is skipped in this loop, so Ignore entries do produce a line
                    // here, unlike in the other two loops.
                    foreach (var pair in item.m_shared.m_damageModifiers)
                    {
                        if (pair.m_modifier == HitData.DamageModifier.Normal)
                            continue;

                        float gearValue = ResistanceUtils.ModifierToFloat(pair.m_modifier) * weight;
                        float baseVal = comparison.Get(pair.m_type);

                        // A single-type probe carrying the gear baseline is passed by ref through
                        // the player's status effects. Reading it back gives the status-effect
                        // value, which is then combined with the baseline.
                        var probe = ResistanceUtils.BuildSingleTypeMods(pair.m_type, baseVal);
                        localPlayer.m_seman.ApplyDamageMods(ref probe);

                        float seVal = ResistanceUtils.ModifierToFloat(probe.GetModifier(pair.m_type));
                        float final = ResistanceUtils.CombineGearAndStatus(baseVal, seVal);
                        string desc = ResistanceUtils.ResistanceDescriptor(final);

                        // The format receives the damage type, then this item's weighted value,
                        // then the combined final value, then the descriptor for the final value.
                        sb.AppendLine(string.Format(EquipmentGuiService.L("$tag_equipment_resistance_line_bal"),
                            EquipmentDisplayLocalization.DamageType(pair.m_type),
                            gearValue,
                            final,
                            desc
                        ));
                    }
                }

                // Belts (Utility) and Hands items are left out, so only managed weapons, body
                // armour and shields show the quality perk line.
                if (isManagedItem &&
                    type != ItemDrop.ItemData.ItemType.Hands &&
                    type != ItemDrop.ItemData.ItemType.Utility &&
                    (IsWeapon(type) ||
                     type == ItemDrop.ItemData.ItemType.Helmet ||
                     type == ItemDrop.ItemData.ItemType.Chest ||
                     type == ItemDrop.ItemData.ItemType.Legs ||
                     type == ItemDrop.ItemData.ItemType.Shoulder ||
                     type == ItemDrop.ItemData.ItemType.Shield))
                {
                    // A positive qualityLevel argument wins over the item's own quality, and the
                    // result is clamped to 1..12.
                    int displayedQuality = Mathf.Clamp(qualityLevel > 0 ? qualityLevel : item.m_quality, 1, 12);
                    // With a step factor of 0.05, quality 3 gives (3-1)*0.05*100 = 10, shown as
                    // "+10%". Quality 1 always gives 0, so no line is added.
                    float qualityBonusPercent = (displayedQuality - 1) * ForgePotentialConfig.GetPerkStepFactor() * 100f;
                    if (qualityBonusPercent > 0f)
                        sb.AppendLine("Quality perk effectiveness: <color=orange>+" + qualityBonusPercent.ToString("0.#") + "%</color>");
                }

                // This block repeats the ring lookup because it also runs for managed Hands items,
                // which never went through the lookup above.
                if (type == ItemDrop.ItemData.ItemType.Hands)
                {
                    string ringPrefabId;
                    RingDefinition def;
                    if (EquipmentRuntime.TryGetPrefabId(item, out ringPrefabId) &&
                        RingBootstrap.RingLookup.TryGetValue(ringPrefabId, out def) &&
                        def != null)
                    {
                        // Ring quality is clamped to 1..4 before the gem effects are looked up.
                        // Either lookup may return null, and that section is then omitted.
                        int quality = Mathf.Clamp(item.m_quality, 1, 4);
                        GemEffect passive = GemLibrary.GetPassive(def.PassiveGem, quality);
                        GemEffect surge = GemLibrary.GetSurge(def.SurgeGem, quality, def.SurgeType);

                        sb.AppendLine(EquipmentGuiService.L("$tag_equipment_tier_bal") + ": <color=orange>" + def.Tier + "</color>");
                        sb.AppendLine("Quality: <color=orange>Q" + quality + "</color>");

                        if (passive != null)
                        {
                            sb.AppendLine("<color=orange>Passive — " + EquipmentGuiService.L(passive.Name) + "</color>");
                            sb.AppendLine(passive.BuildTooltip());
                        }

                        if (surge != null)
                        {
                            sb.AppendLine("<color=orange>Last Stand — " + EquipmentGuiService.L(surge.Name) + "</color>");
                            sb.AppendLine(surge.BuildTooltip());
                            // Threshold is a fraction, so 0.3 is passed to the format as 30.
                            sb.AppendLine(string.Format(EquipmentGuiService.L("$tag_equipment_triggers_below_health_bal"), surge.Threshold * 100f));
                            sb.AppendLine("Duration: <color=yellow>" + surge.Duration.ToString("0") + "s</color>");
                            sb.AppendLine(string.Format(EquipmentGuiService.L("$tag_equipment_cooldown_bal"), surge.Cooldown));
                            sb.AppendLine("<color=#888888>" + EquipmentGuiService.L("$tag_equipment_passive_suppressed_bal") + "</color>");
                        }
                    }
                }

                __result = sb.ToString();
            }

            /// <summary>
            /// Returns true only if the item has a spawn-time prefab ID that the item pipeline
            /// reports as managed.
            /// </summary>
            private static bool TryGetManagedPrefabId(ItemDrop.ItemData item, out string prefabId)
            {
                prefabId = null;
                if (item == null || item.m_shared == null)
                    return false;

                // Prefer the spawn-time identity over the live, potentially
                // renamed game object, while still refusing untracked vanilla items.
                if (!EquipmentRuntime.TryGetPrefabId(item, out prefabId))
                    return false;

                return EquipmentItemPipeline.IsManaged(prefabId);
            }

            /// <summary>
            /// Torches and atgeirs count as weapons, so they get the subtype, tier and resistance
            /// lines too.
            /// </summary>
            private static bool IsWeapon(ItemDrop.ItemData.ItemType type)
            {
                return type == ItemDrop.ItemData.ItemType.OneHandedWeapon ||
                       type == ItemDrop.ItemData.ItemType.TwoHandedWeapon ||
                       type == ItemDrop.ItemData.ItemType.Bow ||
                       type == ItemDrop.ItemData.ItemType.Torch ||
                       type == ItemDrop.ItemData.ItemType.Attach_Atgeir ||
                       type == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft;
            }
        }

        public static class PlayerTooltipPrecisionPatch
        {
            /// <summary>
            /// As a Harmony prefix, returning false replaces the game's modifier-line loop
            /// entirely, and returning true lets it run.
            /// </summary>
            public static bool Prefix(Player __instance, ItemDrop.ItemData item, StringBuilder sb)
            {
                // The detailed value lines describe gear modifiers, so leave
                // the vanilla player tooltip untouched when that capability is
                // disabled.
                if (!Core.Configuration.FeatureGate.Enabled(Core.Configuration.RuntimeFeature.Equipment))
                    return true;

                // Preserve vanilla behavior if Valheim reorders Player internals.
                try
                {
                    // The loop treats the player's modifier value array, the source field array
                    // and the tooltip label array as parallel by index. Each source field is read
                    // by reflection from the item's shared data.
                    for (int index = 0; index < __instance.m_equipmentModifierValues.Length; index++)
                    {
                        object rawValue = Player.s_equipmentModifierSourceFields[index].GetValue(item.m_shared);
                        // A field that is not a float, or whose magnitude is at most 0.0001, adds
                        // no line.
                        if (!(rawValue is float itemDelta) ||
                            Mathf.Abs(itemDelta) <= 0.0001f)
                            continue;

                        // The total includes status effects, so it differs from the item's own
                        // delta only when other gear or effects contribute.
                        float totalDelta = __instance.GetEquipmentModifierPlusSE(index);
                        string label = Player.s_equipmentModifierTooltips[index];
                        // The format always shows a sign and two decimals, so 0.05 becomes
                        // "+5.00%" and -0.1 becomes "-10.00%".
                        string itemText = (itemDelta * 100f).ToString("+0.00;-0.00") + "%";
                        string totalText = (totalDelta * 100f).ToString("+0.00;-0.00") + "%";

                        // The first ten modifier indices are shown as percentages. Higher indices
                        // print the raw delta to three decimals with no percent sign.
                        if (index < 10)
                        {
                            // Preserve vanilla's compact percentage grammar.
                            sb.AppendLine("\n" + label + ": <color=orange>" + itemText + "</color>");
                            // The total goes in parentheses only when it differs from the item's
                            // own delta by more than 0.0001.
                            if (Mathf.Abs(totalDelta - itemDelta) > 0.0001f)
                                sb.Append("($item_total:<color=yellow>" + totalText + "</color>)");
                        }
                        else
                        {
                            // Flat carry/stamina values need more precision.
                            sb.AppendLine("\n" + string.Format("{0}: <color=orange>{1:F3}</color>", label, itemDelta));
                        }
                    }

                    return false;
                }
                catch (Exception error)
                {
                    // Partial text cannot be rolled back in a StringBuilder,
                    // but keeping the item visible is the least disruptive
                    // fallback for future Valheim internal changes.
                    Core.Diagnostics.ModLog.WarningOnce(
                        "equipment-tooltip-precision-fallback",
                        string.Format(
                            "Tooltip precision override failed; vanilla tooltip rendering will be used instead: {0}",
                            error));
                    // WarningOnce is keyed by a fixed ID, so repeated failures log only one
                    // warning while every tooltip falls back to vanilla rendering.
                    return true;
                }
            }
        }
    }
}
