/*
 * Replaces the player's armor math with equipment-gated versions written as Harmony prefix and
 * postfix methods; when the Equipment feature is off, each patch returns early or defers to the
 * original method. Damage resistances are rebuilt from a weighted gear snapshot, status effects
 * are layered on top, and a held weapon can lift a type that ends up Normal. Body armor is
 * re-summed from specific slots, damage is reduced along a per-profile curve, and armor durability
 * loss is split across the equipped pieces. The durability patch keeps two profile caches that are
 * tied to ResistanceUtils.ArmorTypeMapVersion and are cleared by Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Brivovel.Core.Configuration;

namespace Brivovel.Equipment
{
    internal static class ArmorRuntimeService
    {
        /// <summary>
        /// Clears the durability profile caches and every cached weighted-resistance snapshot, so
        /// the next hit or resistance query rebuilds them from current data.
        /// </summary>
        internal static void Reset()
        {
            Player_DamageArmorDurability_Patch.Reset();
            ResistanceUtils.ClearAllWeightedResistanceCache();
        }

        // ============================================================
        // PATCH — Weighted resistances
        // ============================================================
        private static readonly HitData.DamageType[] CachedDamageTypes = new[]
        {
            HitData.DamageType.Blunt,
            HitData.DamageType.Slash,
            HitData.DamageType.Pierce,
            HitData.DamageType.Chop,
            HitData.DamageType.Pickaxe,
            HitData.DamageType.Fire,
            HitData.DamageType.Frost,
            HitData.DamageType.Lightning,
            HitData.DamageType.Poison,
            HitData.DamageType.Spirit
        };

        /// <summary>
        /// Recomputes the player's damage modifiers for the ten listed damage types from weighted
        /// gear values, status effects and held weapons.
        /// </summary>
        public static class WeightedResistancePatch
        {
            /// <summary>
            /// Fields of __result outside the ten cached types keep whatever the original method
            /// produced; the ten listed types are overwritten on every call that passes the guard.
            /// </summary>
            public static void GetDamageModifiers_Postfix(Character __instance, WeakSpot weakspot, ref HitData.DamageModifiers __result)
            {
                Player player = __instance as Player;
                // Non-player characters, and all characters while the feature is off, keep the
                // original result unchanged.
                if (player == null || !FeatureGate.Enabled(RuntimeFeature.Equipment)) return;

                // Starts from a default modifier set and fills in every cached type from the
                // snapshot, so nothing from the original result leaks into the gear baseline.
                HitData.DamageModifiers bodyArmorMods = new HitData.DamageModifiers();

                // The snapshot holds one normalized float per damage type; FloatToModifier turns
                // each value back into the game's modifier enum.
                ResistanceUtils.WeightedResistanceSnapshot normalizedSnapshot = ResistanceUtils.GetWeightedResistanceSnapshot(player);
                foreach (HitData.DamageType type in CachedDamageTypes)
                {
                    float normalizedValue = normalizedSnapshot.Get(type);
                    HitData.DamageModifier mod = ResistanceUtils.FloatToModifier(normalizedValue);
                    SetModifier(ref bodyArmorMods, type, mod);
                }

                // equipmentMods starts from the gear-only modifiers and has status effects applied
                // to it, while bodyArmorMods is still read below as the gear-only baseline.
                HitData.DamageModifiers equipmentMods = bodyArmorMods;

                // Status effects apply on top of body armor/equipment.
                if (player.m_seman != null)
                {
                    player.m_seman.ApplyDamageMods(ref equipmentMods);
                }

                // For each type, the gear and status values are merged by CombineGearAndStatus and
                // the merged float is turned back into a single modifier.
                foreach (HitData.DamageType type in CachedDamageTypes)
                {
                    // Here gearValue holds the gear-only value and statusValue holds the value after
                    // status effects.
                    float gearValue = ResistanceUtils.ModifierToFloat(GetModifier(bodyArmorMods, type));
                    float statusValue = ResistanceUtils.ModifierToFloat(GetModifier(equipmentMods, type));
                    float summedResistance = ResistanceUtils.CombineGearAndStatus(gearValue, statusValue);
                    HitData.DamageModifier mod = ResistanceUtils.FloatToModifier(summedResistance);

                    // The held-weapon floor is consulted only when the merged result is Normal, so
                    // any non-Normal outcome from gear or status effects, including a weakness,
                    // takes precedence over the weapon.
                    if (mod == HitData.DamageModifier.Normal)
                    {
                        float weaponFloor = GetHeldWeaponResistanceFloor(player, type);
                        // Only a positive floor replaces Normal; a weapon with no resistance or a
                        // negative one leaves the type at Normal.
                        if (weaponFloor > 0f)
                            mod = ResistanceUtils.FloatToModifier(weaponFloor);
                    }

                    SetModifier(ref __result, type, mod);
                }
            }

            /// <summary>
            /// Returns the larger of the two hands' floors; for example, a left-hand value of 0.2
            /// and a right-hand value of 0.5 give 0.5.
            /// </summary>
            private static float GetHeldWeaponResistanceFloor(Player player, HitData.DamageType type)
            {
                if (player == null) return 0f;
                float leftFloor = GetHandResistanceFloor(player.m_leftItem, type);
                // When both hands hold the same item, as happens with a two-handed weapon, it is
                // read once and the right-hand floor is treated as 0.
                float rightFloor = player.m_leftItem == player.m_rightItem
                    ? 0f
                    : GetHandResistanceFloor(player.m_rightItem, type);
                return Mathf.Max(leftFloor, rightFloor);
            }

            /// <summary>
            /// Only weapon, bow, atgeir and torch item types contribute a floor; shields, armor and
            /// every other type return 0.
            /// </summary>
            private static float GetHandResistanceFloor(ItemDrop.ItemData item, HitData.DamageType type)
            {
                if (item == null || item.m_shared == null)
                    return 0f;

                switch (item.m_shared.m_itemType)
                {
                    case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                    case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                    case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                    case ItemDrop.ItemData.ItemType.Bow:
                    case ItemDrop.ItemData.ItemType.Attach_Atgeir:
                    case ItemDrop.ItemData.ItemType.Torch:
                        break;
                    default:
                        return 0f;
                }

                // Negative values are clamped to 0, so a held item can never introduce a weakness
                // through this path.
                return Mathf.Max(0f, ResistanceUtils.GetModifierFloatForDamageType(item, type));
            }

            /// <summary>
            /// Maps a damage type to its field; any type outside the ten handled here reads as
            /// Ignore.
            /// </summary>
            private static HitData.DamageModifier GetModifier(HitData.DamageModifiers mods, HitData.DamageType type)
            {
                switch (type)
                {
                    case HitData.DamageType.Blunt: return mods.m_blunt;
                    case HitData.DamageType.Slash: return mods.m_slash;
                    case HitData.DamageType.Pierce: return mods.m_pierce;
                    case HitData.DamageType.Chop: return mods.m_chop;
                    case HitData.DamageType.Pickaxe: return mods.m_pickaxe;
                    case HitData.DamageType.Fire: return mods.m_fire;
                    case HitData.DamageType.Frost: return mods.m_frost;
                    case HitData.DamageType.Lightning: return mods.m_lightning;
                    case HitData.DamageType.Poison: return mods.m_poison;
                    case HitData.DamageType.Spirit: return mods.m_spirit;
                }
                return HitData.DamageModifier.Ignore;
            }

            /// <summary>
            /// Writes a damage type into its field; a type outside the ten handled here leaves the
            /// set unchanged.
            /// </summary>
            private static void SetModifier(ref HitData.DamageModifiers mods, HitData.DamageType type, HitData.DamageModifier value)
            {
                switch (type)
                {
                    case HitData.DamageType.Blunt: mods.m_blunt = value; break;
                    case HitData.DamageType.Slash: mods.m_slash = value; break;
                    case HitData.DamageType.Pierce: mods.m_pierce = value; break;
                    case HitData.DamageType.Chop: mods.m_chop = value; break;
                    case HitData.DamageType.Pickaxe: mods.m_pickaxe = value; break;
                    case HitData.DamageType.Fire: mods.m_fire = value; break;
                    case HitData.DamageType.Frost: mods.m_frost = value; break;
                    case HitData.DamageType.Lightning: mods.m_lightning = value; break;
                    case HitData.DamageType.Poison: mods.m_poison = value; break;
                    case HitData.DamageType.Spirit: mods.m_spirit = value; break;
                }
            }
        }

        /// <summary>
        /// Runs before a player object is destroyed and drops that player's cached
        /// weighted-resistance snapshot, so the cache stops holding an entry for it.
        /// </summary>
        public static class Player_OnDestroy_ResistanceCache_Patch
        {
            internal static void Prefix(Player __instance)
            {
                ResistanceUtils.ClearWeightedResistanceCache(__instance);
            }
        }

        // ============================================================
        // PATCH — Body armor
        // ============================================================
        public static class BodyArmorPatch
        {
            /// <summary>
            /// Replaces the body armor total entirely: four armor slots, a functional belt, a
            /// left-hand shield and a share of a right-hand weapon's block power are added up, then
            /// status effects adjust the sum. Returning false skips the original method.
            /// </summary>
            public static bool Prefix(Player __instance, ref float __result)
            {
                if (!FeatureGate.Enabled(RuntimeFeature.Equipment))
                    return true; // original method
                if (__instance == null)
                    return true;

                float totalArmor = 0f;

                if (__instance.m_chestItem != null)
                    totalArmor += __instance.m_chestItem.GetArmor();
                if (__instance.m_legItem != null)
                    totalArmor += __instance.m_legItem.GetArmor();
                if (__instance.m_helmetItem != null)
                    totalArmor += __instance.m_helmetItem.GetArmor();
                if (__instance.m_shoulderItem != null)
                    totalArmor += __instance.m_shoulderItem.GetArmor();

                // Only functional belts add their armor as utility gear.
                if (__instance.m_utilityItem != null
                    && __instance.m_utilityItem.m_shared != null
                    && __instance.m_utilityItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Utility
                    && BeltRuntimeService.IsFunctional(__instance.m_utilityItem))
                {
                    totalArmor += __instance.m_utilityItem.GetArmor();
                }

                // Only a shield in the left hand adds armor; other left-hand items add nothing
                // here.
                if (__instance.m_leftItem != null
                    && __instance.m_leftItem.m_shared != null
                    && __instance.m_leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
                {
                    totalArmor += __instance.m_leftItem.GetArmor();
                }

                // Only one- and two-handed weapons in the right hand count; bows,
                // TwoHandedWeaponLeft and other types add nothing.
                if (__instance.m_rightItem != null
                    && __instance.m_rightItem.m_shared != null
                    && (__instance.m_rightItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon
                    || __instance.m_rightItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon))
                {
                    float skillFactor = __instance.GetSkillFactor(Skills.SkillType.Blocking);
                    float weaponBlockValue = __instance.m_rightItem.GetBlockPower(skillFactor);
                    // Adds 5% of the block power, rounded to the nearest 0.25; the final
                    // two-decimal round tidies float error. For a block power of 37: 37 × 0.05 =
                    // 1.85, × 4 = 7.4, which rounds to 7, and 7 / 4 gives 1.75 armor.
                    totalArmor += (float)System.Math.Round(Mathf.Round(weaponBlockValue * 0.05f * 4f) / 4f, 2);
                }

                if (__instance.m_seman != null)
                {
                    __instance.m_seman.ApplyArmorMods(ref totalArmor);
                }

                __result = totalArmor;
                return false; // skip the original method
            }
        }

        // ============================================================
        // PATCH — Damage reduction formula, profiles A / B / C
        // ============================================================
        public static class DamageTypesPatch
        {
            /// <summary>
            /// Replaces the damage-after-armor formula with reduction = 0.75 × r^e / (r^e + d),
            /// where r = armor / damage, so reduction never exceeds 75%. With the Balanced profile,
            /// armor 50 and damage 100, r = 0.5 and 0.5^1.7 ≈ 0.308, giving about 0.105 reduction
            /// and about 89.5 damage.
            /// </summary>
            public static bool ApplyArmor_Prefix(ref float __result, float dmg, float ac)
            {
                if (!FeatureGate.Enabled(RuntimeFeature.Equipment))
                    return true; // original method

                // Zero or negative damage always yields 0, so negative input is never passed
                // through.
                if (dmg <= 0f)
                {
                    __result = 0f;
                    return false;
                }

                // Without positive armor, the damage passes through unchanged.
                if (ac <= 0f)
                {
                    __result = dmg;
                    return false;
                }

                float ratio = ac / dmg;
                // With damage and armor both positive at this point, a NaN ratio only comes from
                // NaN inputs, which fail both comparisons above; such cases go to the original
                // formula.
                if (float.IsNaN(ratio))
                    return true; // fall back to vanilla

                // Exponent and divisor per profile.
                float exponent;
                float divisor;
                // At r = 1 the three profiles reduce damage by about 25.9% for Balanced (0.75 /
                // 2.9), 23.8% for Conservative (0.75 / 3.15) and 26.8% for Bulwark (0.75 / 2.8).
                // Any unlisted profile value uses the Balanced constants.
                switch (ArmorReductionConfig.Current)
                {
                    case ArmorReductionProfile.Conservative:
                        exponent = 1.7f;
                        divisor = 2.15f;
                        break;
                    case ArmorReductionProfile.Bulwark:
                        exponent = 1.85f;
                        divisor = 1.8f;
                        break;
                    case ArmorReductionProfile.Balanced:
                    default:
                        exponent = 1.7f;
                        divisor = 1.9f;
                        break;
                }

                // Reduction fraction ι ∈ [0, 0.75]
                float reductionFraction;
                // An infinite ratio, which a tiny positive damage value can produce, is set
                // straight to the 0.75 cap instead of being passed to Pow. At r ≥ 10000 the curve
                // is already indistinguishable from the cap.
                if (float.IsInfinity(ratio) || ratio >= 10000f)
                {
                    // Saturation: extreme ratios take the capped reduction.
                    reductionFraction = 0.75f;
                }
                else
                {
                    float powered = Mathf.Pow(ratio, exponent);
                    reductionFraction = 0.75f * (powered / (powered + divisor));
                }

                // Keeps the fraction in [0, 0.75] even if Pow returns an extreme value.
                reductionFraction = Mathf.Clamp(reductionFraction, 0f, 0.75f);

                __result = dmg * (1f - reductionFraction);
                return false; // skip the original method entirely
            }
        }

        // ============================================================
        // PATCH — Armor durability by damage type and armor class
        // ============================================================
        public static class Player_DamageArmorDurability_Patch
        {
            /// <summary>
            /// Profile caches keyed by drop prefab and by shared item data; they are cleared
            /// whenever the armor type map version changes.
            /// </summary>
            private static readonly Dictionary<GameObject, DurabilityProfile> DurabilityProfileByPrefab = new Dictionary<GameObject, DurabilityProfile>();
            private static readonly Dictionary<ItemDrop.ItemData.SharedData, DurabilityProfile> DurabilityProfileBySharedData = new Dictionary<ItemDrop.ItemData.SharedData, DurabilityProfile>();
            /// <summary>
            /// Version of the armor type map that the caches were built against; Reset sets it back
            /// to -1.
            /// </summary>
            private static int _durabilityArmorTypeMapVersion = -1;

            /// <summary>
            /// Pre-hit durability snapshot of the local player's armor and belts, handed from
            /// Prefix to Postfix through Harmony's __state.
            /// </summary>
            internal sealed class ArmorWarningState
            {
                internal readonly List<ArmorWarningItemState> Items = new List<ArmorWarningItemState>(4);
            }

            /// <summary>
            /// Multipliers that scale physical and elemental hit damage into durability loss for
            /// one item.
            /// </summary>
            private struct DurabilityProfile
            {
                public DurabilityProfile(float physicalMultiplier, float elementalMultiplier)
                {
                    PhysicalMultiplier = physicalMultiplier;
                    ElementalMultiplier = elementalMultiplier;
                }

                public float PhysicalMultiplier;
                public float ElementalMultiplier;
            }

            /// <summary>
            /// One item together with its durability value before the hit.
            /// </summary>
            internal struct ArmorWarningItemState
            {
                internal ItemDrop.ItemData Item;
                internal float Durability;
            }

            /// <summary>
            /// Replaces the original durability loss when the feature is on and the hit carries
            /// damage; returns true to let the original run when there is no player, no hit, no
            /// counted items or no damage.
            /// </summary>
            internal static bool Prefix(Player __instance, HitData hit, out ArmorWarningState __state)
            {
                // The warning snapshot is taken before every early return, so the postfix still
                // gets a pre-hit state even when the original method runs.
                __state = CaptureWarningState(__instance);
                if (!FeatureGate.Enabled(RuntimeFeature.Equipment))
                    return true;
                if (__instance == null || hit == null)
                    return true;

                // This count is the divisor that spreads the hit's wear evenly across every
                // counted piece.
                int equippedItemCount = CountDurabilityArmorItems(__instance);
                if (equippedItemCount <= 0)
                    return true;

                float physicalDamage = hit.GetTotalPhysicalDamage();
                float elementalDamage = hit.GetTotalElementalDamage();
                if (physicalDamage <= 0f && elementalDamage <= 0f)
                    return true;

                // With four pieces, 40 physical and 20 elemental damage, a Heavy chest loses (40 ×
                // 0.75 + 20 × 1.25) / 4 = 13.75 durability.
                DamageDurability(__instance.m_chestItem, physicalDamage, elementalDamage, equippedItemCount);
                DamageDurability(__instance.m_legItem, physicalDamage, elementalDamage, equippedItemCount);
                DamageDurability(__instance.m_helmetItem, physicalDamage, elementalDamage, equippedItemCount);
                DamageDurability(__instance.m_shoulderItem, physicalDamage, elementalDamage, equippedItemCount);

                ItemDrop.ItemData leftItem = __instance.m_leftItem;
                if (leftItem != null && leftItem.m_shared != null && leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
                {
                    DamageDurability(leftItem, physicalDamage, elementalDamage, equippedItemCount);
                }

                ItemDrop.ItemData utilityItem = __instance.m_utilityItem;
                if (IsDurabilityBelt(utilityItem))
                    DamageDurability(utilityItem, physicalDamage, elementalDamage, equippedItemCount);

                // Returning false keeps the original method from applying its own durability loss
                // on top of this one.
                return false;
            }

            /// <summary>
            /// For the local player, compares each item's pre-hit durability with its current
            /// value; belts go to the belt transition check and other armor to the durability
            /// warning crossing check, then the belt and armor-set state is refreshed.
            /// </summary>
            internal static void Postfix(Player __instance, ArmorWarningState __state)
            {
                // A null state means capture was skipped because the feature was off, the player
                // was not local or there was no inventory.
                if (!FeatureGate.Enabled(RuntimeFeature.Equipment) || __state == null || __instance == null || __instance != Player.m_localPlayer)
                    return;

                for (int i = 0; i < __state.Items.Count; i++)
                {
                    ArmorWarningItemState itemState = __state.Items[i];
                    BeltDefinition belt;
                    if (BeltRuntimeService.IsBelt(itemState.Item, out belt))
                        BeltRuntimeService.CheckDurabilityTransition(__instance, itemState.Item, itemState.Durability);
                    else
                        Brivovel.Crafting.DurabilityWarningService.CheckCrossing(__instance, itemState.Item, itemState.Durability);
                }

                BeltRuntimeService.Refresh(__instance);
                ArmorHarmonyService.Refresh(__instance);
            }

            /// <summary>
            /// Records only equipped items that use durability and are helmet, chest, leg or
            /// shoulder armor, or registered belts; shields are not recorded, so the postfix runs
            /// no crossing check for them.
            /// </summary>
            private static ArmorWarningState CaptureWarningState(Player player)
            {
                if (!FeatureGate.Enabled(RuntimeFeature.Equipment) || player == null || player != Player.m_localPlayer)
                    return null;

                Inventory inventory = player.GetInventory();
                if (inventory == null)
                    return null;

                ArmorWarningState state = new ArmorWarningState();
                List<ItemDrop.ItemData> equipped = inventory.GetEquippedItems();
                for (int i = 0; i < equipped.Count; i++)
                {
                    ItemDrop.ItemData item = equipped[i];
                    if (item == null || item.m_shared == null || !item.m_shared.m_useDurability)
                        continue;

                    switch (item.m_shared.m_itemType)
                    {
                        case ItemDrop.ItemData.ItemType.Helmet:
                        case ItemDrop.ItemData.ItemType.Chest:
                        case ItemDrop.ItemData.ItemType.Legs:
                        case ItemDrop.ItemData.ItemType.Shoulder:
                            state.Items.Add(new ArmorWarningItemState { Item = item, Durability = item.m_durability });
                            break;

                        case ItemDrop.ItemData.ItemType.Utility:
                            BeltDefinition belt;
                            if (BeltRuntimeService.IsBelt(item, out belt))
                                state.Items.Add(new ArmorWarningItemState { Item = item, Durability = item.m_durability });
                            break;
                    }
                }

                return state;
            }

            /// <summary>
            /// A filled armor slot counts whatever its item is, while a shield or belt counts only
            /// when it passes the same checks the prefix uses before damaging it.
            /// </summary>
            private static int CountDurabilityArmorItems(Player player)
            {
                int count = 0;
                if (player.m_chestItem != null)
                    count++;
                if (player.m_legItem != null)
                    count++;
                if (player.m_helmetItem != null)
                    count++;
                if (player.m_shoulderItem != null)
                    count++;
                if (player.m_leftItem != null && player.m_leftItem.m_shared != null && player.m_leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
                    count++;
                if (IsDurabilityBelt(player.m_utilityItem))
                    count++;
                return count;
            }

            /// <summary>
            /// A utility item counts as a durability belt only if it uses durability and has an
            /// entry in BeltDefinitionRegistry.
            /// </summary>
            private static bool IsDurabilityBelt(ItemDrop.ItemData item)
            {
                BeltDefinition belt;
                return item != null
                    && item.m_shared != null
                    && item.m_shared.m_useDurability
                    && BeltDefinitionRegistry.TryGet(item, out belt);
            }

            /// <summary>
            /// Applies one item's share of the loss and floors durability at 0; a zero or negative
            /// share changes nothing.
            /// </summary>
            private static void DamageDurability(ItemDrop.ItemData item, float physicalDamage, float elementalDamage, int equippedItemCount)
            {
                if (item == null || equippedItemCount <= 0)
                    return;

                DurabilityProfile profile = GetDurabilityProfile(item);
                float damageLoss = ((physicalDamage * profile.PhysicalMultiplier)
                                    + (elementalDamage * profile.ElementalMultiplier)) / equippedItemCount;
                if (damageLoss <= 0f)
                    return;

                item.m_durability = Mathf.Max(0f, item.m_durability - damageLoss);
            }

            /// <summary>
            /// Resolves the profile in order: special belts use Medium, shields use Shield, then
            /// the prefab cache or a prefab lookup, then the shared-data cache or lookup, and
            /// finally Medium.
            /// </summary>
            private static DurabilityProfile GetDurabilityProfile(ItemDrop.ItemData item)
            {
                // A changed armor type map can reclassify items, so both caches are emptied and
                // rebuilt lazily under the new version.
                if (_durabilityArmorTypeMapVersion != ResistanceUtils.ArmorTypeMapVersion)
                {
                    DurabilityProfileByPrefab.Clear();
                    DurabilityProfileBySharedData.Clear();
                    _durabilityArmorTypeMapVersion = ResistanceUtils.ArmorTypeMapVersion;
                }

                // Durability multipliers by armor class. Special belts count as
                // medium-durability utility gear.
                if (item == null)
                    return CreateDurabilityProfile(ResistanceUtils.ArmorType.Unknown);

                BeltDefinition belt;
                if (BeltDefinitionRegistry.TryGet(item, out belt) && belt != null && belt.IsSpecial)
                    return CreateDurabilityProfile(ResistanceUtils.ArmorType.Medium);

                if (item.m_shared != null && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
                {
                    return CreateDurabilityProfile(ResistanceUtils.ArmorType.Shield);
                }

                if (item.m_dropPrefab != null)
                {
                    DurabilityProfile cachedProfile;
                    if (DurabilityProfileByPrefab.TryGetValue(item.m_dropPrefab, out cachedProfile))
                        return cachedProfile;

                    ResistanceUtils.ArmorType prefabArmorType;
                    string prefabId = ResistanceUtils.NormalizePrefabId(item.m_dropPrefab.name);
                    // Only a successful prefab lookup is cached here; a miss moves on to the
                    // shared-data path.
                    if (!string.IsNullOrEmpty(prefabId) && ResistanceUtils.TryGetArmorType(prefabId, out prefabArmorType))
                    {
                        DurabilityProfile profile = CreateDurabilityProfile(prefabArmorType);
                        DurabilityProfileByPrefab[item.m_dropPrefab] = profile;
                        return profile;
                    }
                }

                if (item.m_shared != null)
                {
                    DurabilityProfile cachedProfile;
                    if (DurabilityProfileBySharedData.TryGetValue(item.m_shared, out cachedProfile))
                        return cachedProfile;

                    // Items with no armor type found default to Medium, and that default is cached
                    // for their shared data as well.
                    ResistanceUtils.ArmorType armorType = ResistanceUtils.ArmorType.Medium;
                    string prefabId;
                    ResistanceUtils.ArmorType sharedArmorType;
                    if (EquipmentRuntime.TryGetPrefabId(item, out prefabId) && ResistanceUtils.TryGetArmorType(prefabId, out sharedArmorType))
                    {
                        armorType = sharedArmorType;
                    }

                    DurabilityProfile profile = CreateDurabilityProfile(armorType);
                    DurabilityProfileBySharedData[item.m_shared] = profile;
                    return profile;
                }

                return CreateDurabilityProfile(ResistanceUtils.ArmorType.Medium);
            }

            /// <summary>
            /// Empties both caches and forgets the recorded map version.
            /// </summary>
            internal static void Reset()
            {
                DurabilityProfileByPrefab.Clear();
                DurabilityProfileBySharedData.Clear();
                _durabilityArmorTypeMapVersion = -1;
            }

            /// <summary>
            /// Heavy armor wears less from physical and more from elemental damage, Light does the
            /// reverse, Medium and Shield wear evenly at 0.95, and any other type wears at 1.10 for
            /// both.
            /// </summary>
            private static DurabilityProfile CreateDurabilityProfile(ResistanceUtils.ArmorType armorType)
            {
                switch (armorType)
                {
                    case ResistanceUtils.ArmorType.Heavy:
                        return new DurabilityProfile(0.75f, 1.25f);
                    case ResistanceUtils.ArmorType.Medium:
                        return new DurabilityProfile(0.95f, 0.95f);
                    case ResistanceUtils.ArmorType.Light:
                        return new DurabilityProfile(1.25f, 0.75f);
                    case ResistanceUtils.ArmorType.Shield:
                        return new DurabilityProfile(0.95f, 0.95f);
                    default:
                        return new DurabilityProfile(1.10f, 1.10f);
                }
            }
        }
    }
}
