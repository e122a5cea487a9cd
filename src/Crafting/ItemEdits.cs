/*
 * Rewrites item prefab data in place: stack sizes, weights, values, teleport flags, food values,
 * status effects, quality caps, set metadata, localization tokens and magic weapon stats.
 * editItems is the only public entry point. It first walks the supplied list once, giving each
 * item floating physics, arrow or trophy settings, or the per-name edits in CheckStats. It then
 * runs a fixed sequence of passes that look prefabs up by exact name. Because later passes write
 * the same shared-data fields as earlier ones, the order of calls in editItems decides which value
 * wins. Lookups try the list first and fall back to ObjectDB.instance, so an edit can reach a
 * prefab that is missing from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using Brivovel.Equipment;
using Brivovel.Crafting;
using Brivovel.Building;
using Brivovel.Core.Assets;

namespace Brivovel.Crafting
{
    /// <summary>
    /// Its only public members are the addFloatTo array and editItems. All other members are
    /// private helpers that editItems reaches directly or through CheckStats and the pass methods.
    /// </summary>
    public class ItemEdits
    {
        /// <summary>
        /// Prefab names that get a Floating component copied from Wood. Matching uses LINQ Contains
        /// on the array, so a name must equal an entry exactly; substrings do not count. The array
        /// is public and not readonly, so its contents can be changed before editItems runs.
        /// </summary>
        public string[] addFloatTo = new string[6]
    {
        "LeatherScraps",
        "DeerHide",
        "LoxPelt",
        "WolfPelt",
        "BoarHide",
        "AskHide"
    };

        /// <summary>
        /// Set to the list from the most recent editItems call that had a non-null, non-empty list.
        /// </summary>
        private List<GameObject> items;

        /// <summary>
        /// Tries the list first, taking the first non-null entry whose name matches exactly, and
        /// then ObjectDB.instance.GetItemPrefab. A warning naming the item is logged only when both
        /// lookups fail. Unlike FindDrop, it returns the GameObject itself and does not require an
        /// ItemDrop component.
        /// </summary>
        private GameObject FindItem(List<GameObject> list, string name)
        {
            GameObject item = ((list != null) ? list.Find((GameObject x) => x != null && x.name == name) : null);
            if (item == null && ObjectDB.instance != null)
                item = ObjectDB.instance.GetItemPrefab(name);
            if (item != null)
                return item;
            ModLog.Warning("RalneZo: Item Not Found: " + name);
            return null;
        }

        /// <summary>
        /// Resolves the status effect by passing the StableHash of the name to
        /// ObjectDB.GetStatusEffect, and replaces the item's attack status effect with the result.
        /// Nothing is null-checked here. A missing ItemDrop or ObjectDB instance throws, and when
        /// the call comes from CheckStats, the per-item catch in editItems logs that exception.
        /// </summary>
        private void addAttackStatusEffect(GameObject gameObject, string name)
        {
            ItemDrop component = gameObject.GetComponent<ItemDrop>();
            component.m_itemData.m_shared.m_attackStatusEffect = ObjectDB.instance.GetStatusEffect(BrivovelHashCompat.StableHash(name));
        }

        /// <summary>
        /// Returns true when the prefab name contains any of the listed weapon, armor, shield or
        /// nail words, or contains "Meat". For example, "SwordIron" and "RawMeat" return true and
        /// "Wood" returns false. The test is case-sensitive substring matching.
        /// </summary>
        private bool IsGearOrMeatName(GameObject item)
        {
            return !(!item.name.Contains("Sword") && !item.name.Contains("Mace") && !item.name.Contains("Armor") && !item.name.Contains("Bow") && !item.name.Contains("Knife") && !item.name.Contains("Armor") && !item.name.Contains("Helmet") && !item.name.Contains("Axe") && !item.name.Contains("Spear") && !item.name.Contains("Atgeir") && !item.name.Contains("Nails") && !item.name.Contains("Shield")) || item.name.Contains("Meat");
        }

        /// <summary>
        /// Returns at once on a null or empty list, so items keeps its previous value in that case.
        /// Otherwise it runs the per-item pass, then the named passes, then the torch loop. Only
        /// the first loop catches exceptions; an exception thrown in a later pass propagates out of
        /// editItems and skips every pass after it.
        /// </summary>
        public void editItems(List<GameObject> list)
        {
            if (list == null || list.Count == 0)
                return;
            items = list;
            // Wood is looked up once, before the loop, and its Floating component becomes the
            // template for every addFloatTo item. If Wood or its Floating component is missing, no
            // item gains floating physics in this call.
            GameObject wood = FindItem(list, "Wood");
            Floating woodFloating = (wood != null) ? wood.GetComponent<Floating>() : null;
            // Indexed loop over the caller's list. Null entries are skipped rather than treated as
            // errors.
            for (int i = 0; i < list.Count; i++)
            {
                GameObject item = list[i];
                if (item == null)
                    continue;
                // Each item's edits run inside their own try block. A failing item is logged with
                // its name and the loop moves on to the next one, so one bad prefab cannot stop
                // the rest of the first pass.
                try
                {
                    // Floating is added only when the template exists, the item has no Floating
                    // yet, and its name is listed exactly. The presence check keeps a repeated
                    // call from stacking a second component. The five tuning values are copied one
                    // by one from Wood's component.
                    if (woodFloating != null && item.GetComponent<Floating>() == null && addFloatTo.Contains(item.name))
                    {
                        Floating floating = item.AddComponent<Floating>();
                        floating.m_waterLevelOffset = woodFloating.m_waterLevelOffset;
                        floating.m_forceDistance = woodFloating.m_forceDistance;
                        floating.m_force = woodFloating.m_force;
                        floating.m_balanceForceFraction = woodFloating.m_balanceForceFraction;
                        floating.m_damping = woodFloating.m_damping;
                    }
                    // Arrow is tested before Trophy, so a name containing both gets the arrow
                    // settings. Items caught by either branch never reach CheckStats, so they skip
                    // its quality cap and every per-name edit. Arrows end up at weight 0.05 with a
                    // stack of 500.
                    if (item.name.Contains("Arrow"))
                    {
                        editStackAndWeight(item, 0.05f, 500);
                    }
                    else if (item.name.Contains("Trophy"))
                    {
                        // A weight of -1 keeps the trophy's own weight, while the stack is always
                        // forced to 50. Trophy names not listed in editTrophyValue keep their
                        // value.
                        editStackAndWeight(item, -1f, 50);
                        editTrophyValue(item);
                    }
                    else
                    {
                        // Every remaining item goes through CheckStats, which caps quality and
                        // then applies whatever its exact-name switch holds.
                        CheckStats(item);
                    }
                }
                catch (Exception ex)
                {
                    ModLog.Error("RalneZo: ItemEdits general pass failed for '" + item.name + "': " + ex.ToString());
                }
            }

            // The passes below run in a fixed order, and a later write to the same field replaces
            // an earlier one. For example, CheckStats gives QueensJam food 15, stamina 45, eitr 0,
            // burn time 1200 and regen 3. ApplyBeekeepingFoodItems then sets 14, 42, 0, 1500 and
            // 2. Any catalog entry for QueensJam applied in ApplyCookingFoodItems would overwrite
            // those values again.
            ApplyBeekeepingFoodItems(list);
            ApplyCookingFoodItems(list);
            // Set partners are searched for only in this list, with no ObjectDB fallback. A helmet
            // whose matching chest or legs are missing from the list therefore loses its set
            // metadata.
            ClearOrphanedNorlazoHelmetSetMetadata(list);
            ApplyMarinatedPresentationTokens(list);
            ApplyAlchemyInputPresentationTokens(list);

            // SetTokens does nothing when a prefab resolves to no ItemDrop, so these calls are
            // harmless when the prefab is absent.
            SetTokens(list, "HaldorWhistle_bal", "$tag_haldorwhistle_bal", "$tag_haldorwhistle_bal_description");
            SetTokens(list, "HildirWhistle_bal", "$tag_hildirwhistle_bal", "$tag_hildirwhistle_bal_description");
            SetTokens(list, "BundleFletcherBench_bal", "$tag_bundle_fletcher_item_bal", "$tag_bundle_fletcher_item_bal_description");

            // The Ashlands token pass replaces only names and descriptions. It leaves alone the
            // stats written by CheckStats earlier in the call.
            ApplyAshlandsPresentationTokens(list);

            // The same token pattern is used for the three cupronickel armor pieces: "$tag_" plus
            // the lowercased prefab name, and that key plus "_description".
            SetTokens(list, "ArmorCupronickelChest_bal", "$tag_armorcupronickelchest_bal", "$tag_armorcupronickelchest_bal_description");
            SetTokens(list, "ArmorCupronickelLegs_bal", "$tag_armorcupronickellegs_bal", "$tag_armorcupronickellegs_bal_description");
            SetTokens(list, "HelmetCupronickel_bal", "$tag_helmetcupronickel_bal", "$tag_helmetcupronickel_bal_description");
            // The magic pass runs after all token passes, so its name and description tokens win
            // for any staff that an earlier pass also touched.
            ApplyAuthoredMagicItemStats(list);

            // A second loop over the list runs after every named pass, so the torch resistance
            // edit is the last write in the call.
            for (int i = 0; i < list.Count; i++)
            {
                GameObject item = list[i];
                if (item == null)
                    continue;
                // Exact name matches only. Other torch variants are left alone.
                if (item.name == "Torch" || item.name == "TorchMist" || item.name == "EternalTorch_bal")
                {
                    // Passes the shared data to ResistanceEditUtil.EnsureResistanceFloor with the
                    // Frost damage type and 1. When the prefab has no ItemDrop, it passes null
                    // instead.
                    ResistanceEditUtil.EnsureResistanceFloor(item.GetComponent<ItemDrop>() != null ? item.GetComponent<ItemDrop>().m_itemData.m_shared : null, HitData.DamageType.Frost, 1);
                }
            }
        }

        /// <summary>
        /// Removes set metadata from Helmet*_bal items that carry a set effect
        /// but do not belong to a complete two-, three- or four-piece set.
        /// </summary>
        private static void ClearOrphanedNorlazoHelmetSetMetadata(List<GameObject> allItems)
        {
            if (allItems == null)
                return;

            // Names of cleared helmets are collected here so that one summary line is logged
            // instead of one line per helmet.
            var cleared = new List<string>();
            for (int i = 0; i < allItems.Count; i++)
            {
                GameObject current = allItems[i];
                // Only names that start with "Helmet" and end with "_bal" are considered, using
                // ordinal, case-sensitive comparison.
                if (current == null
                    || !current.name.StartsWith("Helmet", StringComparison.Ordinal)
                    || !current.name.EndsWith("_bal", StringComparison.Ordinal))
                {
                    continue;
                }

                ItemDrop drop = current.GetComponent<ItemDrop>();
                // A null ItemDrop or m_itemData gives null shared data, and the check below then
                // skips the item.
                ItemDrop.ItemData.SharedData shared = drop != null && drop.m_itemData != null
                    ? drop.m_itemData.m_shared
                    : null;
                // Only helmet-type items that carry a set status effect are candidates. A helmet
                // with a set name but no status effect is left unchanged.
                if (shared == null
                    || shared.m_itemType != ItemDrop.ItemData.ItemType.Helmet
                    || shared.m_setStatusEffect == null)
                {
                    continue;
                }

                // Helmets that belong to a complete set keep all their metadata.
                if (HasCompleteNorlazoArmorSet(allItems, current, shared))
                    continue;

                // Set name, set size and status effect are cleared together, so the helmet no
                // longer takes part in any set.
                shared.m_setName = string.Empty;
                shared.m_setSize = 0;
                shared.m_setStatusEffect = null;
                cleared.Add(current.name);
            }

            // Nothing is logged when no helmet was cleared.
            if (cleared.Count > 0)
            {
                ModLog.DiagnosticInfo(
                    "Equipment",
                    "Removed orphaned set metadata from " + cleared.Count + " standalone NORLAZO helmet(s): "
                    + string.Join(", ", cleared.ToArray()));
            }
        }

        /// <summary>
        /// Counts distinct slot types among "_bal" items that share the helmet's set name and set
        /// size. The helmet itself counts as the Helmet type from the start. For example, with set
        /// size 3, finding one matching chest and one matching legs item gives the three types
        /// Helmet, Chest and Legs, so the result is true. Two matching chests still count as one
        /// type.
        /// </summary>
        private static bool HasCompleteNorlazoArmorSet(
            List<GameObject> allItems,
            GameObject helmet,
            ItemDrop.ItemData.SharedData helmetShared)
        {
            int setSize = helmetShared.m_setSize;
            // Set sizes outside 2 to 4, or an empty set name, are never treated as complete, so
            // such helmets are always cleared by the caller.
            if (setSize < 2 || setSize > 4 || string.IsNullOrEmpty(helmetShared.m_setName))
                return false;

            // The helmet occupies the Helmet slot before the scan, so other helmets in the same
            // set add nothing.
            var itemTypes = new HashSet<ItemDrop.ItemData.ItemType>
            {
                ItemDrop.ItemData.ItemType.Helmet
            };
            for (int i = 0; i < allItems.Count; i++)
            {
                GameObject current = allItems[i];
                // The helmet being tested is skipped, and partners must end with "_bal". Prefabs
                // without that suffix never complete a set, even when their set name matches.
                if (current == null || current == helmet || !current.name.EndsWith("_bal", StringComparison.Ordinal))
                    continue;

                ItemDrop drop = current.GetComponent<ItemDrop>();
                ItemDrop.ItemData.SharedData shared = drop != null && drop.m_itemData != null
                    ? drop.m_itemData.m_shared
                    : null;
                // The set name must match with ordinal comparison and the declared set size must
                // be equal. A partner declaring a different size does not count.
                if (shared == null
                    || !string.Equals(shared.m_setName, helmetShared.m_setName, StringComparison.Ordinal)
                    || shared.m_setSize != setSize)
                {
                    continue;
                }

                // Only Chest, Shoulder and Legs add a slot. Matching items of any other type are
                // ignored by this switch.
                switch (shared.m_itemType)
                {
                    case ItemDrop.ItemData.ItemType.Chest:
                    case ItemDrop.ItemData.ItemType.Shoulder:
                    case ItemDrop.ItemData.ItemType.Legs:
                        itemTypes.Add(shared.m_itemType);
                        break;
                }

                // Returns as soon as the distinct count reaches the set size, so the remaining
                // items are not examined.
                if (itemTypes.Count >= setSize)
                    return true;
            }

            // The scan ended without enough distinct slot types.
            return false;
        }

        /// <summary>
        /// Each marinated meat gets tokens built from its own prefab name. A prefab that cannot be
        /// resolved is skipped silently.
        /// </summary>
        private void ApplyMarinatedPresentationTokens(List<GameObject> list)
        {
            string[] meats = new string[]
            {
                "MarinatedNeckTail_bal",
                "MarinatedBoarMeat_bal",
                "MarinatedDeerMeat_bal",
                "MarinatedCrowMeat_bal",
                "MarinatedBearMeat_bal",
                "MarinatedTrollMeat_bal",
                "MarinatedWolfMeat_bal",
                "MarinatedDrakeMeat_bal"
            };
            for (int i = 0; i < meats.Length; i++)
            {
                // For example, "MarinatedBoarMeat_bal" becomes the key "marinatedboarmeat_bal",
                // which gives "$tag_marinatedboarmeat_bal" and
                // "$tag_marinatedboarmeat_bal_description". ToLowerInvariant keeps the key the
                // same whatever the current culture.
                string key = meats[i].ToLowerInvariant();
                SetTokens(list, meats[i], "$tag_" + key, "$tag_" + key + "_description");
            }
        }

        /// <summary>
        /// Assigns name and description tokens derived from the prefab name to
        /// each alchemy input item.
        /// </summary>
        private void ApplyAlchemyInputPresentationTokens(List<GameObject> list)
        {
            string[] inputs =
            {
                "RawMeadBase_Minor_bal", "RawMeadBase_Medium_bal", "RawMeadBase_Major_bal",
                "RawMeadBase_Tonic_bal", "RawMeadBase_Draught_bal", "RawMeadBase_Flask_bal",
                "MeadBase_Minor_bal", "MeadBase_Medium_bal", "MeadBase_Major_bal",
                "MeadBase_Tonic_bal", "MeadBase_Draught_bal", "MeadBase_Flask_bal",
                "VitalBinderRaw_bal", "VitalBinder_bal", "ElementalExtractRaw_bal",
                "ElementalExtract_bal", "OilBase_bal", "Oil_bal"
            };
            // For example, "RawMeadBase_Minor_bal" becomes "$tag_rawmeadbase_minor_bal" and
            // "$tag_rawmeadbase_minor_bal_description".
            for (int i = 0; i < inputs.Length; i++)
            {
                string key = inputs[i].ToLowerInvariant();
                SetTokens(list, inputs[i], "$tag_" + key, "$tag_" + key + "_description");
            }
        }

        /// <summary>
        /// The tokens are written out in full, but they follow the same lowercased-name rule as the
        /// looped token passes. A new entry that keeps to that rule needs no other change.
        /// </summary>
        private void ApplyAshlandsPresentationTokens(List<GameObject> list)
        {
            SetTokens(list, "AtgeirVanadium_bal", "$tag_atgeirvanadium_bal", "$tag_atgeirvanadium_bal_description");
            SetTokens(list, "BattleaxeVanadium_bal", "$tag_battleaxevanadium_bal", "$tag_battleaxevanadium_bal_description");
            SetTokens(list, "KnifeVanadium_bal", "$tag_knifevanadium_bal", "$tag_knifevanadium_bal_description");
            SetTokens(list, "SledgeVanadium_bal", "$tag_sledgevanadium_bal", "$tag_sledgevanadium_bal_description");
            SetTokens(list, "AxeAshclad_bal", "$tag_axeashclad_bal", "$tag_axeashclad_bal_description");
            SetTokens(list, "BowVanadium_bal", "$tag_bowvanadium_bal", "$tag_bowvanadium_bal_description");
            SetTokens(list, "HelmetVanadium_bal", "$tag_helmetvanadium_bal", "$tag_helmetvanadium_bal_description");
            SetTokens(list, "THSwordMuspellEdge_bal", "$tag_thswordmuspelledge_bal", "$tag_thswordmuspelledge_bal_description");
            SetTokens(list, "PickaxeVanadium_bal", "$tag_pickaxevanadium_bal", "$tag_pickaxevanadium_bal_description");

            SetTokens(list, "AtgeirFlametal_bal", "$tag_atgeirflametal_bal", "$tag_atgeirflametal_bal_description");
            SetTokens(list, "AtgeirFlametal_Blood_bal", "$tag_atgeirflametal_blood_bal", "$tag_atgeirflametal_blood_bal_description");
            SetTokens(list, "AtgeirFlametal_Lightning_bal", "$tag_atgeirflametal_lightning_bal", "$tag_atgeirflametal_lightning_bal_description");
            SetTokens(list, "AtgeirFlametal_Nature_bal", "$tag_atgeirflametal_nature_bal", "$tag_atgeirflametal_nature_bal_description");

            SetTokens(list, "BattleaxeFlametal_bal", "$tag_battleaxeflametal_bal", "$tag_battleaxeflametal_bal_description");
            SetTokens(list, "BattleaxeFlametal_Blood_bal", "$tag_battleaxeflametal_blood_bal", "$tag_battleaxeflametal_blood_bal_description");
            SetTokens(list, "BattleaxeFlametal_Lightning_bal", "$tag_battleaxeflametal_lightning_bal", "$tag_battleaxeflametal_lightning_bal_description");
            SetTokens(list, "BattleaxeFlametal_Nature_bal", "$tag_battleaxeflametal_nature_bal", "$tag_battleaxeflametal_nature_bal_description");

            SetTokens(list, "KnifeFlametal_bal", "$tag_knifeflametal_bal", "$tag_knifeflametal_bal_description");
            SetTokens(list, "KnifeFlametal_Blood_bal", "$tag_knifeflametal_blood_bal", "$tag_knifeflametal_blood_bal_description");
            SetTokens(list, "KnifeFlametal_Lightning_bal", "$tag_knifeflametal_lightning_bal", "$tag_knifeflametal_lightning_bal_description");
            SetTokens(list, "KnifeFlametal_Nature_bal", "$tag_knifeflametal_nature_bal", "$tag_knifeflametal_nature_bal_description");

            SetTokens(list, "SledgeFlametal_bal", "$tag_sledgeflametal_bal", "$tag_sledgeflametal_bal_description");
            SetTokens(list, "SledgeFlametal_Blood_bal", "$tag_sledgeflametal_blood_bal", "$tag_sledgeflametal_blood_bal_description");
            SetTokens(list, "SledgeFlametal_Lightning_bal", "$tag_sledgeflametal_lightning_bal", "$tag_sledgeflametal_lightning_bal_description");
            SetTokens(list, "SledgeFlametal_Nature_bal", "$tag_sledgeflametal_nature_bal", "$tag_sledgeflametal_nature_bal_description");

            SetTokens(list, "FistFlametal_bal", "$tag_fistflametal_bal", "$tag_fistflametal_bal_description");
            SetTokens(list, "FistFlametal_Blood_bal", "$tag_fistflametal_blood_bal", "$tag_fistflametal_blood_bal_description");
            SetTokens(list, "FistFlametal_Lightning_bal", "$tag_fistflametal_lightning_bal", "$tag_fistflametal_lightning_bal_description");
            SetTokens(list, "FistFlametal_Nature_bal", "$tag_fistflametal_nature_bal", "$tag_fistflametal_nature_bal_description");

            SetTokens(list, "MagmaStone_bal", "$tag_magmastone_bal", "$tag_magmastone_bal_description");
            SetTokens(list, "BarleySweetWort_bal", "$tag_barleysweetwort_bal", "$tag_barleysweetwort_bal_description");
            SetTokens(list, "VialElementalBrew_bal", "$tag_vialelementalbrew_bal", "$tag_vialelementalbrew_bal_description");
        }

        /// <summary>
        /// Sets the tokens, stack sizes, weights and food values of the
        /// beekeeping products.
        /// </summary>
        private void ApplyBeekeepingFoodItems(List<GameObject> list)
        {
            // Honeycomb becomes a consumable that stacks to 50 with auto-stacking and weighs 0.3.
            // SetFood then gives it food 6, stamina 22, regen 1 and a burn time of 900.
            // SetCoreResource has to run first, because SetFood leaves the item type unchanged.
            SetCoreResource(list, "HoneyComb_bal", "$tag_honeycomb_bal", "$tag_honeycomb_bal_description",
                ItemDrop.ItemData.ItemType.Consumable, 50, 0.3f);
            SetFood(list, "HoneyComb_bal", 6f, 22f, 1f, 900f);

            // Beeswax becomes a material stacking to 50 at weight 0.2. ClearFood zeroes any food
            // values it carried.
            SetCoreResource(list, "BeeWax_bal", "$tag_beewax_bal", "$tag_beewax_bal_description",
                ItemDrop.ItemData.ItemType.Material, 50, 0.2f);
            ClearFood(list, "BeeWax_bal");

            // Only the tokens change here. The consume status effect that CheckStats assigned to
            // Bandages_bal earlier in the same call stays in place.
            SetTokens(list, "Bandages_bal", "$tag_bandages_bal", "$tag_bandages_bal_description");
            // QueensJam keeps the item type it already has; only its five food fields are
            // rewritten.
            SetFood(list, "QueensJam", 14f, 42f, 2f, 1500f);
        }

        /// <summary>
        /// Forces the Consumable type and writes the four food values given, with eitr set to 0. A
        /// null or empty token leaves the existing name or description untouched, so a caller can
        /// change stats without changing text.
        /// </summary>
        private void SetConsumable(List<GameObject> list, string prefab,
            string nameToken, string descriptionToken,
            float health, float stamina, float regen, float duration)
        {
            ItemDrop item = FindDrop(list, prefab);
            if (item == null)
                return;
            ItemDrop.ItemData.SharedData data = item.m_itemData.m_shared;
            data.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
            if (!string.IsNullOrEmpty(nameToken)) data.m_name = nameToken;
            if (!string.IsNullOrEmpty(descriptionToken)) data.m_description = descriptionToken;
            data.m_food = health;
            data.m_foodStamina = stamina;
            data.m_foodEitr = 0f;
            data.m_foodRegen = regen;
            data.m_foodBurnTime = duration;
        }

        /// <summary>
        /// Eitr-bearing variant of SetConsumable.
        /// </summary>
        private void SetConsumable(List<GameObject> list, string prefab,
            string nameToken, string descriptionToken,
            float health, float stamina, float eitr, float regen, float duration)
        {
            ItemDrop item = FindDrop(list, prefab);
            if (item == null)
                return;
            ItemDrop.ItemData.SharedData data = item.m_itemData.m_shared;
            data.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
            // Same token rule as the overload above: an empty token keeps the prefab's current
            // text. The eitr value here is written as given instead of being zeroed.
            if (!string.IsNullOrEmpty(nameToken)) data.m_name = nameToken;
            if (!string.IsNullOrEmpty(descriptionToken)) data.m_description = descriptionToken;
            data.m_food = health;
            data.m_foodStamina = stamina;
            data.m_foodEitr = eitr;
            data.m_foodRegen = regen;
            data.m_foodBurnTime = duration;
        }

        /// <summary>
        /// Turns cooking intermediates into non-edible materials and applies the
        /// food balance catalog to finished, raw, special and vanilla foods.
        /// </summary>
        private void ApplyCookingFoodItems(List<GameObject> list)
        {
            // Intermediates are zeroed first. Any later step in this method that names the same
            // prefab, including catalog entries applied through SetConsumable, turns it back into
            // a consumable with that step's values.
            HardenProductionIntermediates(list);

            // Passing -1 for stack and -1f for weight leaves both unchanged, so only the type and
            // the tokens are written before the food values are cleared.
            SetCoreResource(list, "MeatScrap_bal", "$tag_meatscrap_bal", "$tag_meatscrap_bal_description",
                ItemDrop.ItemData.ItemType.Material, -1, -1f);
            ClearFood(list, "MeatScrap_bal");
            SetCoreResource(list, "MincedMeat_bal", "$tag_mincedmeat_bal", "$tag_mincedmeat_bal_description",
                ItemDrop.ItemData.ItemType.Material, -1, -1f);
            ClearFood(list, "MincedMeat_bal");
            SetCoreResource(list, "SpiceSet_bal", "$tag_spiceset_bal", "$tag_spiceset_bal_description",
                ItemDrop.ItemData.ItemType.Material, -1, -1f);
            ClearFood(list, "SpiceSet_bal");
            SetCoreResource(list, "WaxedCheeseBase_bal", "$tag_waxedcheesebase_bal", "$tag_waxedcheesebase_bal_description",
                ItemDrop.ItemData.ItemType.Material, -1, -1f);
            ClearFood(list, "WaxedCheeseBase_bal");

            // These prefabs become materials with all five food fields zeroed. Stack sizes set
            // earlier by CheckStats, such as 500 for Straw_bal, stay as they are.
            SetMaterialNoFood(list, "ClayPot_bal");
            SetMaterialNoFood(list, "PaintBucket_bal");
            SetMaterialNoFood(list, "Straw_bal");
            SetMaterialNoFood(list, "WaterJugEmpty_bal");
            SetMaterialNoFood(list, "LeechEgg_bal");
            foreach (string prefab in FoodBalanceCatalog.NonEdibleRawIngredients)
            {
                SetMaterialNoFood(list, prefab);
            }
            // Utility consumables keep the Consumable type but carry no food values.
            foreach (string prefab in FoodBalanceCatalog.NoFoodUtilityConsumables)
            {
                SetItemType(list, prefab, ItemDrop.ItemData.ItemType.Consumable);
                ClearFood(list, prefab);
            }
            // RawSteak_bal is only retyped here. Its food values come from whichever catalog entry
            // names it, if any.
            SetItemType(list, "RawSteak_bal", ItemDrop.ItemData.ItemType.Consumable);

            // Finished foods are applied before raw, special and vanilla entries. When a prefab
            // appears in more than one catalog, the entry applied last decides its values.
            ApplyFinalFoodBalanceLock(list);

            foreach (FoodBalanceEntry entry in FoodBalanceCatalog.RawEdibleFoods)
            {
                ApplyFoodBalanceEntry(list, entry);
            }

            foreach (FoodBalanceEntry entry in FoodBalanceCatalog.SpecialConsumables)
            {
                ApplyFoodBalanceEntry(list, entry);
            }

            foreach (FoodBalanceEntry entry in FoodBalanceCatalog.VanillaOverrides)
            {
                ApplyFoodBalanceEntry(list, entry);
            }
        }

        /// <summary>
        /// Applies the catalog values of every finished food.
        /// </summary>
        private void ApplyFinalFoodBalanceLock(List<GameObject> list)
        {
            foreach (FoodBalanceEntry entry in FoodBalanceCatalog.FinishedFoods)
            {
                ApplyFoodBalanceEntry(list, entry);
            }
        }

        /// <summary>
        /// Null catalog entries are skipped. The nine-argument SetConsumable overload is used, so
        /// the entry's eitr value is written, whereas SetFood always zeroes eitr.
        /// </summary>
        private void ApplyFoodBalanceEntry(List<GameObject> list, FoodBalanceEntry entry)
        {
            if (entry == null)
            {
                return;
            }

            SetConsumable(
                list,
                entry.PrefabId,
                entry.NameToken,
                entry.DescriptionToken,
                entry.Health,
                entry.Stamina,
                entry.Eitr,
                entry.Regen,
                entry.DurationSeconds);
        }

        /// <summary>
        /// Does two separate lookups. An unresolved prefab makes both calls do nothing.
        /// </summary>
        private void SetMaterialNoFood(List<GameObject> list, string prefab)
        {
            SetItemType(list, prefab, ItemDrop.ItemData.ItemType.Material);
            ClearFood(list, prefab);
        }

        /// <summary>
        /// Changes only the item type. Food values, stack, weight and tokens are left as they are.
        /// </summary>
        private void SetItemType(List<GameObject> list, string prefab, ItemDrop.ItemData.ItemType itemType)
        {
            ItemDrop item = FindDrop(list, prefab);
            if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null)
                return;
            item.m_itemData.m_shared.m_itemType = itemType;
        }

        /// <summary>
        /// Food values only: type and tokens are not touched, and eitr is always set to 0.
        /// </summary>
        private void SetFood(List<GameObject> list, string prefab,
            float health, float stamina, float regen, float duration)
        {
            ItemDrop item = FindDrop(list, prefab);
            if (item == null)
                return;
            ItemDrop.ItemData.SharedData data = item.m_itemData.m_shared;
            data.m_food = health;
            data.m_foodStamina = stamina;
            data.m_foodEitr = 0f;
            data.m_foodRegen = regen;
            data.m_foodBurnTime = duration;
        }

        /// <summary>
        /// Makes every production intermediate a material without food values.
        /// </summary>
        private void HardenProductionIntermediates(List<GameObject> list)
        {
            foreach (string prefab in ProductionConversionCatalog.MaterialOnlyPrefabIds)
            {
                ItemDrop item = FindDrop(list, prefab);
                // Prefabs that cannot be resolved or that lack item data are skipped without
                // logging.
                if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null)
                    continue;
                ItemDrop.ItemData.SharedData data = item.m_itemData.m_shared;
                data.m_itemType = ItemDrop.ItemData.ItemType.Material;
                data.m_food = 0f;
                data.m_foodStamina = 0f;
                data.m_foodEitr = 0f;
                data.m_foodRegen = 0f;
                data.m_foodBurnTime = 0f;
            }
        }

        /// <summary>
        /// Zeroes all five food fields. Type, tokens, stack and weight are kept.
        /// </summary>
        private void ClearFood(List<GameObject> list, string prefab)
        {
            ItemDrop item = FindDrop(list, prefab);
            if (item == null)
                return;
            ItemDrop.ItemData.SharedData data = item.m_itemData.m_shared;
            data.m_food = 0f;
            data.m_foodStamina = 0f;
            data.m_foodEitr = 0f;
            data.m_foodRegen = 0f;
            data.m_foodBurnTime = 0f;
        }

        /// <summary>
        /// Type and both tokens are always written. A stack of 0 or less leaves both the stack size
        /// and auto-stack untouched, and a negative weight keeps the current weight.
        /// </summary>
        private void SetCoreResource(List<GameObject> list, string prefab,
            string nameToken, string descriptionToken,
            ItemDrop.ItemData.ItemType itemType, int stack, float weight)
        {
            ItemDrop item = FindDrop(list, prefab);
            if (item == null)
                return;
            ItemDrop.ItemData.SharedData data = item.m_itemData.m_shared;
            data.m_itemType = itemType;
            // Unlike SetConsumable, a null or empty token is assigned as it is.
            data.m_name = nameToken;
            data.m_description = descriptionToken;
            // Auto-stacking is turned on only together with a new stack size.
            if (stack > 0)
            {
                data.m_maxStackSize = stack;
                data.m_autoStack = true;
            }
            if (weight >= 0f)
                data.m_weight = weight;
        }

        /// <summary>
        /// Overwrites both tokens without checking them. A prefab that resolves to no ItemDrop is
        /// skipped.
        /// </summary>
        private void SetTokens(List<GameObject> list, string prefab, string nameToken, string descriptionToken)
        {
            ItemDrop item = FindDrop(list, prefab);
            if (item == null)
                return;
            item.m_itemData.m_shared.m_name = nameToken;
            item.m_itemData.m_shared.m_description = descriptionToken;
        }

        /// <summary>
        /// Configures the staff and scepter prefabs in a fixed order. Some calls depend on that
        /// order: the gold staff's durability and block values come after ConfigureMagicWeapon, and
        /// the blood lightning donor contract comes after its weapon setup.
        /// </summary>
        private void ApplyAuthoredMagicItemStats(List<GameObject> list)
        {
            // A material that weighs 1, stacks to 10 and has a single quality level.
            ConfigureMagicMaterial(list, "MoldStaffGold_bal", "$tag_moldstaffgold_bal", "$tag_moldstaffgold_bal_description", 1f, 10);

            // Scepters are passed true for oneHanded and become OneHandedWeapon; staffs become
            // TwoHandedWeapon. The two damage arguments are base and per-level damage, and the
            // final number is the attack force. Here that means 28 lightning damage, plus 2 per
            // level, with a force of 12.
            ConfigureMagicWeapon(list, "ScepterStormbranch_bal", "$tag_scepterstormbranch_bal", "$tag_scepterstormbranch_bal_description", true, Skills.SkillType.ElementalMagic, MagicDamage(lightning: 28f), MagicDamage(lightning: 2f), 12f);
            ConfigureMagicWeapon(list, "StaffEmberroot_bal", "$tag_staffemberroot_bal", "$tag_staffemberroot_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(blunt: 8f, fire: 22f), MagicDamage(fire: 2f), 15f);
            ConfigureMagicWeapon(list, "StaffBarkward_bal", "$tag_staffbarkward_bal", "$tag_staffbarkward_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(blunt: 18f), MagicDamage(blunt: 2f), 30f);
            ConfigureMagicWeapon(list, "StaffDruid_bal", "$tag_staffdruid_bal", "$tag_staffdruid_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(pierce: 3f, poison: 5f, spirit: 1f), MagicDamage(poison: 1f), 5f);
            ConfigureMagicWeapon(list, "StaffMirefrost_bal", "$tag_staffmirefrost_bal", "$tag_staffmirefrost_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(frost: 28f), MagicDamage(frost: 2f), 12f);
            ConfigureMagicWeapon(list, "StaffThunderroot_bal", "$tag_staffthunderroot_bal", "$tag_staffthunderroot_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(lightning: 40f), MagicDamage(lightning: 3f), 22f);
            ConfigureMagicWeapon(list, "ScepterSkullface_bal", "$tag_scepterskullface_bal", "$tag_scepterskullface_bal_description", true, Skills.SkillType.ElementalMagic, MagicDamage(poison: 16f, spirit: 10f), MagicDamage(spirit: 2f), 4f);

            ConfigureMagicWeapon(list, "StaffCrystalRime_bal", "$tag_staffcrystalrime_bal", "$tag_staffcrystalrime_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(frost: 18f), MagicDamage(frost: 1f), 8f);
            ConfigureMagicWeapon(list, "StaffPyreglass_bal", "$tag_staffpyreglass_bal", "$tag_staffpyreglass_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(blunt: 3f, fire: 16f), MagicDamage(fire: 1f), 5f);
            ConfigureMagicWeapon(list, "ScepterMoonwell_bal", "$tag_sceptermoonwell_bal", "$tag_sceptermoonwell_bal_description", true, Skills.SkillType.ElementalMagic, MagicDamage(blunt: 28f, spirit: 8f), MagicDamage(blunt: 2f, spirit: 1f), 20f);
            ConfigureMagicWeapon(list, "ScepterDragon_bal", "$tag_scepterdragon_bal", "$tag_scepterdragon_bal_description", true, Skills.SkillType.ElementalMagic, MagicDamage(frost: 12f), MagicDamage(frost: 1f), 3f);
            ConfigureMagicWeapon(list, "ScepterCinderbreath_bal", "$tag_sceptercinderbreath_bal", "$tag_sceptercinderbreath_bal_description", true, Skills.SkillType.ElementalMagic, MagicDamage(fire: 14f), MagicDamage(fire: 1f), 2f);
            ConfigureMagicWeapon(list, "StaffChainstorm_bal", "$tag_staffchainstorm_bal", "$tag_staffchainstorm_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(lightning: 7f), MagicDamage(lightning: 1f), 6f);
            ConfigureMagicWeapon(list, "ScepterPitchbind_bal", "$tag_scepterpitchbind_bal", "$tag_scepterpitchbind_bal_description", true, Skills.SkillType.ElementalMagic, MagicDamage(blunt: 10f, poison: 8f), MagicDamage(blunt: 2f), 4f);
            ConfigureMagicWeapon(list, "StaffTotemward_bal", "$tag_stafftotemward_bal", "$tag_stafftotemward_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(blunt: 15f, spirit: 40f), MagicDamage(spirit: 3f), 20f);
            ConfigureMagicWeapon(list, "StaffVileSkull_bal", "$tag_staffvile_bal", "$tag_staffvile_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(blunt: 10f, spirit: 24f), MagicDamage(spirit: 2f), 8f);
            ConfigureMagicWeapon(list, "StaffDvergerFire_bal", "$tag_staffdvergerfire_bal", "$tag_staffdvergerfire_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(blunt: 10f, fire: 25f), MagicDamage(fire: 2f), 7f);
            ConfigureMagicWeapon(list, "StaffDvergerShield_bal", "$tag_staffdvergershield_bal", "$tag_staffdvergershield_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(blunt: 10f, poison: 20f), MagicDamage(poison: 2f), 2f);
            // An all-zero damage profile leaves the hit-friendly flags untouched in
            // ApplyMagicAttackPresentationContract. This staff is on the area-effect list, so it
            // still destroys its previous projectile.
            ConfigureMagicWeapon(list, "StaffDvergerHeal_bal", "$tag_staffdvergerheal_bal", "$tag_staffdvergerheal_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(), MagicDamage(), 0f);
            ConfigureMagicWeapon(list, "StaffCharred_bal", "$tag_staffcharred_bal", "$tag_staffcharred_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(blunt: 30f, spirit: 45f), MagicDamage(spirit: 5f), 20f);
            // The only entry using BloodMagic as its skill. Its damage is all zero, so friendly
            // hits are not changed either.
            ConfigureMagicWeapon(list, "StaffCharredRaiser_bal", "$tag_staffcharredraiser_bal", "$tag_staffcharredraiser_bal_description", false, Skills.SkillType.BloodMagic, MagicDamage(), MagicDamage(), 0f);
            ConfigureMagicWeapon(list, "StaffGold_bal", "$tag_staffgold_bal", "$tag_staffgold_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(blunt: 100f), MagicDamage(blunt: 10f), 35f);
            // Runs after ConfigureMagicWeapon, so the 200 default maximum durability written there
            // for a blank prefab is replaced here by 400.
            var goldStaff = FindDrop(list, "StaffGold_bal");
            if (goldStaff != null)
            {
                var data = goldStaff.m_itemData.m_shared;
                data.m_maxDurability = 400f;
                data.m_durabilityPerLevel = 50f;
                data.m_blockPower = 48f;
                data.m_timedBlockBonus = 2f;
                data.m_movementModifier = -0.05f;
                data.m_weight = 0.4f;
            }
            ConfigureMagicWeapon(list, "StaffGold_BloodLightning_bal", "$tag_staffgold_bloodlightning_bal", "$tag_staffgold_bloodlightning_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(lightning: 125f), MagicDamage(lightning: 10f), 10f);
            // The donor contract must follow ConfigureMagicWeapon. It overwrites only the attack
            // status effect, the effect chance and the missing-health multipliers, and keeps the
            // lightning damage set just above.
            ApplyBloodLightningStaticContract(list, "StaffGold_BloodLightning_bal");
            // An attack force of 0 is written as given; ConfigureMagicWeapon applies no default
            // for force.
            ConfigureMagicWeapon(list, "StaffGold_FrostFire_bal", "$tag_staffgold_frostfire_bal", "$tag_staffgold_frostfire_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(blunt: 45f, fire: 55f, frost: 55f), MagicDamage(fire: 5f, frost: 5f), 0f);
            ConfigureMagicWeapon(list, "StaffGold_Soulblight_bal", "$tag_staffgold_soulblight_bal", "$tag_staffgold_soulblight_bal_description", false, Skills.SkillType.ElementalMagic, MagicDamage(blunt: 35f, poison: 45f, spirit: 45f), MagicDamage(poison: 5f, spirit: 5f), 0f);
            SetTokens(list, "StaffFireballNew_bal", "$tag_stafffireballnew_bal", "$tag_stafffireballnew_bal_description");
        }

        /// <summary>
        /// Sets a material with quality capped at 1 and the stack size given. Auto-stacking is not
        /// changed. A prefab without item data is skipped.
        /// </summary>
        private void ConfigureMagicMaterial(List<GameObject> list, string prefab, string nameToken, string descriptionToken, float weight, int stack)
        {
            ItemDrop drop = FindDrop(list, prefab);
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) return;
            ItemDrop.ItemData.SharedData data = drop.m_itemData.m_shared;
            data.m_name = nameToken;
            data.m_description = descriptionToken;
            data.m_weight = weight;
            data.m_maxStackSize = stack;
            data.m_maxQuality = 1;
            data.m_itemType = ItemDrop.ItemData.ItemType.Material;
        }

        /// <summary>
        /// Sets tokens, the hand type from oneHanded, the skill, a quality cap of 4, base and
        /// per-level damage and the attack force, and turns durability use on. The prefab name is
        /// then passed on for the friendly-fire and area-effect rules.
        /// </summary>
        private void ConfigureMagicWeapon(List<GameObject> list, string prefab, string nameToken, string descriptionToken,
            bool oneHanded, Skills.SkillType skill, HitData.DamageTypes baseDamage, HitData.DamageTypes perLevelDamage, float attackForce)
        {
            ItemDrop drop = FindDrop(list, prefab);
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) return;
            ItemDrop.ItemData.SharedData data = drop.m_itemData.m_shared;
            data.m_name = nameToken;
            data.m_description = descriptionToken;
            data.m_itemType = oneHanded ? ItemDrop.ItemData.ItemType.OneHandedWeapon : ItemDrop.ItemData.ItemType.TwoHandedWeapon;
            data.m_skillType = skill;
            data.m_maxQuality = 4;
            data.m_damages = baseDamage;
            data.m_damagesPerLevel = perLevelDamage;
            data.m_attackForce = attackForce;
            data.m_useDurability = true;
            // Durability defaults apply only when the current value is 0 or less. A prefab that
            // already has durability, or that was edited earlier in the same call, keeps its
            // value.
            if (data.m_maxDurability <= 0f) data.m_maxDurability = 200f;
            if (data.m_durabilityPerLevel <= 0f) data.m_durabilityPerLevel = 50f;
            ApplyMagicAttackPresentationContract(prefab, data);
        }

        /// <summary>
        /// Copies attack behavior from an existing weapon onto the authored blood lightning staff.
        /// A missing target returns quietly; a missing donor is logged as a warning.
        /// </summary>
        private void ApplyBloodLightningStaticContract(List<GameObject> list, string targetPrefab)
        {
            ItemDrop target = FindDrop(list, targetPrefab);
            if (target == null || target.m_itemData == null || target.m_itemData.m_shared == null)
                return;

            // The first donor found supplies the attack status effect and the missing-health multipliers.
            string[] donors = { "SwordGold_BloodLightning", "AxeGold_BloodLightning", "StaffThunderBlood" };
            ItemDrop donor = null;
            // The loop stops at the first donor that resolves, so later names are tried only when
            // the earlier ones are absent.
            for (int i = 0; i < donors.Length && donor == null; i++)
                donor = FindDropQuiet(list, donors[i]);
            if (donor == null || donor.m_itemData == null || donor.m_itemData.m_shared == null)
            {
                ModLog.Warning("[ItemEdits] BloodLightning static donor not found for " + targetPrefab + ". Authored attack graph was left unchanged.");
                return;
            }

            var source = donor.m_itemData.m_shared;
            var authored = target.m_itemData.m_shared;
            authored.m_attackStatusEffect = source.m_attackStatusEffect;
            authored.m_attackStatusEffectChance = source.m_attackStatusEffectChance;
            // The health multipliers are copied only when both weapons have a primary attack. The
            // status effect and its chance are copied regardless.
            if (source.m_attack != null && authored.m_attack != null)
            {
                authored.m_attack.m_damageMultiplierPerMissingHP = source.m_attack.m_damageMultiplierPerMissingHP;
                authored.m_attack.m_damageMultiplierByTotalHealthMissing = source.m_attack.m_damageMultiplierByTotalHealthMissing;
            }
        }

        /// <summary>
        /// Same two-step lookup as FindDrop: the list by exact name first, then ObjectDB. Nothing
        /// is logged when the prefab is not found.
        /// </summary>
        private ItemDrop FindDropQuiet(List<GameObject> list, string prefab)
        {
            GameObject item = list != null ? list.Find(x => x != null && x.name == prefab) : null;
            if (item == null && ObjectDB.instance != null)
                item = ObjectDB.instance.GetItemPrefab(prefab);
            return item != null ? item.GetComponent<ItemDrop>() : null;
        }

        /// <summary>
        /// Damaging weapons do not hit friendly targets; the area-effect staffs
        /// destroy their previous projectile when a new one is fired.
        /// </summary>
        private static void ApplyMagicAttackPresentationContract(string prefab, ItemDrop.ItemData.SharedData shared)
        {
            if (shared == null) return;
            // Only base damage is checked, not per-level damage. A weapon that deals no base
            // damage keeps whatever hit-friendly setting its attacks already had.
            if (HasPositiveDamage(shared.m_damages))
            {
                ConfigureFriendlySafeAttack(shared.m_attack);
                ConfigureFriendlySafeAttack(shared.m_secondaryAttack);
            }
            // Exact-name list of the staffs treated as area-effect weapons. Two of them,
            // StaffDvergerShield_bal and StaffDvergerHeal_bal, deal no or only poison-and-blunt
            // damage, but the projectile rule applies to them all the same.
            bool aoe = prefab == "ScepterMoonwell_bal" || prefab == "StaffTotemward_bal"
                || prefab == "StaffDvergerShield_bal" || prefab == "StaffDvergerHeal_bal";
            if (aoe)
            {
                if (shared.m_attack != null) shared.m_attack.m_destroyPreviousProjectile = true;
                if (shared.m_secondaryAttack != null) shared.m_secondaryAttack.m_destroyPreviousProjectile = true;
            }
        }

        /// <summary>
        /// True when any of the eleven damage fields is above zero. Negative values count the same
        /// as zero.
        /// </summary>
        private static bool HasPositiveDamage(HitData.DamageTypes damage)
        {
            return damage.m_damage > 0f || damage.m_blunt > 0f || damage.m_slash > 0f
                || damage.m_pierce > 0f || damage.m_chop > 0f || damage.m_pickaxe > 0f
                || damage.m_fire > 0f || damage.m_frost > 0f || damage.m_lightning > 0f
                || damage.m_poison > 0f || damage.m_spirit > 0f;
        }

        /// <summary>
        /// A null attack, for example a missing secondary attack, is skipped.
        /// </summary>
        private static void ConfigureFriendlySafeAttack(Attack attack)
        {
            if (attack == null) return;
            attack.m_hitFriendly = false;
        }

        /// <summary>
        /// Copies a fixed set of shared-data fields, covering tokens, type, skill, quality, damage,
        /// block, durability, weight, movement and backstab, from one prefab to another. Nothing is
        /// copied unless both prefabs resolve with shared data. Fields outside this set, such as
        /// attacks and icons, stay as they are on the target.
        /// </summary>
        private void CopyStaticItemProfile(List<GameObject> list, string sourcePrefab, string targetPrefab)
        {
            ItemDrop source = FindDrop(list, sourcePrefab);
            ItemDrop target = FindDrop(list, targetPrefab);
            if (source == null || target == null || source.m_itemData == null || target.m_itemData == null ||
                source.m_itemData.m_shared == null || target.m_itemData.m_shared == null) return;
            var src = source.m_itemData.m_shared;
            var dst = target.m_itemData.m_shared;
            dst.m_name = src.m_name;
            dst.m_description = src.m_description;
            dst.m_itemType = src.m_itemType;
            dst.m_skillType = src.m_skillType;
            dst.m_maxQuality = src.m_maxQuality;
            dst.m_damages = src.m_damages;
            dst.m_damagesPerLevel = src.m_damagesPerLevel;
            dst.m_attackForce = src.m_attackForce;
            dst.m_blockPower = src.m_blockPower;
            dst.m_blockPowerPerLevel = src.m_blockPowerPerLevel;
            dst.m_deflectionForce = src.m_deflectionForce;
            dst.m_deflectionForcePerLevel = src.m_deflectionForcePerLevel;
            dst.m_timedBlockBonus = src.m_timedBlockBonus;
            dst.m_maxDurability = src.m_maxDurability;
            dst.m_durabilityPerLevel = src.m_durabilityPerLevel;
            dst.m_useDurability = src.m_useDurability;
            dst.m_weight = src.m_weight;
            dst.m_movementModifier = src.m_movementModifier;
            dst.m_backstabBonus = src.m_backstabBonus;
        }

        /// <summary>
        /// Builds a damage profile from named arguments and sets every field not passed to 0. For
        /// example, MagicDamage(blunt: 8f, fire: 22f) gives blunt 8, fire 22 and 0 in the other
        /// nine fields.
        /// </summary>
        private static HitData.DamageTypes MagicDamage(float damage = 0f, float blunt = 0f, float slash = 0f, float pierce = 0f,
            float chop = 0f, float pickaxe = 0f, float fire = 0f, float frost = 0f, float lightning = 0f,
            float poison = 0f, float spirit = 0f)
        {
            var result = new HitData.DamageTypes();
            result.m_damage = damage; result.m_blunt = blunt; result.m_slash = slash; result.m_pierce = pierce;
            result.m_chop = chop; result.m_pickaxe = pickaxe; result.m_fire = fire; result.m_frost = frost;
            result.m_lightning = lightning; result.m_poison = poison; result.m_spirit = spirit;
            return result;
        }

        /// <summary>
        /// Looks for the first non-null list entry with exactly this name, then falls back to
        /// ObjectDB.instance.GetItemPrefab. Returns null when neither is found or when the prefab
        /// has no ItemDrop, and logs nothing either way.
        /// </summary>
        private ItemDrop FindDrop(List<GameObject> list, string prefab)
        {
            GameObject item = list != null ? list.Find(x => x != null && x.name == prefab) : null;
            if (item == null && ObjectDB.instance != null)
                item = ObjectDB.instance.GetItemPrefab(prefab);
            return item != null ? item.GetComponent<ItemDrop>() : null;
        }
        /// <summary>
        /// Called only from the first loop of editItems, once per item. Null items and items
        /// without shared data return before any edit.
        /// </summary>
        private void CheckStats(GameObject gameObject)
        {
            if (gameObject == null)
                return;
            ItemDrop component = gameObject.GetComponent<ItemDrop>();
            if (component == null || component.m_itemData == null || component.m_itemData.m_shared == null)
                return;
            // With hasUpgrade set, only items that already allow more than one quality level are
            // capped at 5. Single-quality items stay at 1. The pickaxe cases below call editLevel
            // again without the flag, and that call sets 4 unconditionally.
            editLevel(gameObject, 5, true);
            // Exact, case-sensitive name matching. Names not listed only receive the quality cap
            // applied above.
            switch (gameObject.name)
            {
                // Each repair kit tier gets its own consume status effect, looked up by name when
                // this runs.
                case "RepairKitCrude_bal":
                    addConsumeStatusEffect(gameObject, "SE_RepairKit_T1_bal");
                    break;
                case "RepairKitFien_bal":
                    addConsumeStatusEffect(gameObject, "SE_RepairKit_T2_bal");
                    break;
                case "RepairKitAdvance_bal":
                    addConsumeStatusEffect(gameObject, "SE_RepairKit_T3_bal");
                    break;
                // The three blob attack prefabs share one attack status effect, resolved through
                // StableHash.
                case "blob_attack_aoe":
                case "blobelite_attack_aoe":
                case "blobLava_attack_aoe":
                    addAttackStatusEffect(gameObject, "SE_ArmorCorrosion_bal");
                    break;
                // The MedPack gets a consume effect, and its food, stamina, eitr, burn time and
                // regen are all set to 0.
                case "MedPack_bal":
                    addConsumeStatusEffect(gameObject, "SE_FirstAidKit_T2_bal");
                    editFoodStat(gameObject, 0, 0, 0, 0, 0);
                    break;
                case "Bandages_bal":
                    addConsumeStatusEffect(gameObject, "SE_FirstAidKit_T1_bal");
                    break;
                case "FirstAidKit_bal":
                    addConsumeStatusEffect(gameObject, "SE_FirstAidKit_T3_bal");
                    break;
                // Sets the value to 75. editValueAndTeleport's default leaves the item
                // teleportable.
                case "Ironpit":
                    editValueAndTeleport(gameObject, 75);
                    break;
                // editFoodStat takes food, stamina, eitr, burn time and regen in that order. Here
                // that means food 15, stamina 45, eitr 0, 1200 seconds and regen 3.
                case "QueensJam":
                    editFoodStat(gameObject, 15, 45, 0, 1200, 3);
                    break;
                case "SizzlingBerryBroth":
                    editFoodStat(gameObject, 30, 20, 80, 1600, 4);
                    break;
                case "CarrotSoup":
                    editFoodStat(gameObject, 20, 40, 0, 1700, 3);
                    break;
                case "TurnipStew":
                    editFoodStat(gameObject, 20, 60, 0, 1500, 2);
                    break;
                // Turnip is made consumable before it receives food values: food 12, stamina 38
                // and 800 seconds.
                case "Turnip":
                    gameObject.GetComponent<ItemDrop>().m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                    editFoodStat(gameObject, 12, 38, 0, 800, 1);
                    break;
                case "BlackSoup":
                    editFoodStat(gameObject, 50, 15, 15, 1200, 3);
                    break;
                case "FierySvinstew":
                    editFoodStat(gameObject, 90, 30, 20, 1500, 6);
                    break;
                case "OnionSoup":
                    editFoodStat(gameObject, 25, 65, 0, 1300, 1);
                    break;
                case "SerpentStew":
                    editFoodStat(gameObject, 80, 30, 0, 1900, 4);
                    break;
                case "SwordTaunt_bal":
                    addAttackStatusEffect(gameObject, "TauntAttack");
                    break;
                // A negative regen of -4 is written as given, and the consume status effect is
                // removed.
                case "RottenMeat":
                    editFoodStat(gameObject, 15, 5, 0, 2400, -4);
                    editRemoveStatusEffect(gameObject);
                    break;
                // These items get value 0 and become non-teleportable.
                case "WitheredBone":
                case "GoblinTotem":
                case "AncientSeed":
                case "Bell":
                case "DvergrKey":
                    editValueAndTeleport(gameObject, 0, false);
                    break;
                case "RustyBrokenSword_bal":
                    editValueAndTeleport(gameObject, 15);
                    break;
                case "Moss_bal":
                    editStackAndWeight(gameObject, 0.05f, 300);
                    break;
                // Sets fire damage to 15 and adds 15 to the current blunt damage.
                case "imp_fireball_attack":
                    editSurtlingDamageStat(gameObject, 15);
                    break;
                // editLevel(…, 4) overrides the earlier quality cap of 5 for pickaxes. editTool
                // sets the tool tier, from 1 for stone to 5 for black metal.
                case "PickaxeBlackMetal":
                    editTool(gameObject, 5);
                    editLevel(gameObject, 4);
                    break;
                case "PickaxeIron":
                    editTool(gameObject, 4);
                    editLevel(gameObject, 4);
                    break;
                case "PickaxeBronze":
                    editTool(gameObject, 3);
                    editLevel(gameObject, 4);
                    break;
                case "PickaxeAntler":
                    editTool(gameObject, 2);
                    editLevel(gameObject, 4);
                    break;
                case "PickaxeStone":
                    editTool(gameObject, 1);
                    editLevel(gameObject, 4);
                    editPickaxeStone(gameObject, 70, "Flint Pickaxe");
                    break;
                // Each hammer tier gets quality 5, weight 1, a movement modifier between 0.01 and
                // 0.04, and rising durability. Weight scaling and equip time are kept.
                case "Hammer":
                    editQualityValues(gameObject, 0, 5, 1f, 0.01f);
                    editDurability(gameObject, 300, 150, 1);
                    break;
                case "HammerIron":
                    editQualityValues(gameObject, 0, 5, 1f, 0.02f);
                    editDurability(gameObject, 400, 200, 1);
                    break;
                case "HammerBlackmetal":
                    editQualityValues(gameObject, 0, 5, 1f, 0.03f);
                    editDurability(gameObject, 500, 250, 1);
                    break;
                case "HammerDverger":
                    editQualityValues(gameObject, 0, 5, 1f, 0.04f);
                    editDurability(gameObject, 600, 300, 1);
                    break;
                // Sets spirit damage. None of these four names is in editSpiritDamageStat's blunt
                // list, so their blunt damage stays as it is.
                case "SpearElderbark":
                    editSpiritDamageStat(gameObject, 5);
                    break;
                case "BowSpineSnap":
                    editSpiritDamageStat(gameObject, 10);
                    break;
                case "KnifeCopper":
                    editSpiritDamageStat(gameObject, 5);
                    break;
                case "THSwordKrom":
                    editSpiritDamageStat(gameObject, 10);
                    break;
                // Weight per unit and maximum stack. Auto-stacking is switched on for every item
                // edited this way.
                case "Coins":
                    editStackAndWeight(gameObject, 0.01f, 999);
                    break;
                case "BoltBlackmetal":
                case "BoltBone":
                case "BoltCarapace":
                case "BoltIron":
                    editStackAndWeight(gameObject, 0.1f, 666);
                    break;
                case "Feathers":
                    editStackAndWeight(gameObject, 0.01f, 999);
                    break;
                case "LeatherScraps":
                case "ChickenEgg":
                case "LinenThread":
                case "BoneFragments":
                    editStackAndWeight(gameObject, 0.1f, 200);
                    break;
                case "Sap":
                    editStackAndWeight(gameObject, 0.1f, 100);
                    break;
                case "SurtlingCore":
                    editStackAndWeight(gameObject, 3f, 100);
                    break;
                case "Wood":
                    editStackAndWeight(gameObject, 1.25f, 200);
                    break;
                case "RoundLog":
                case "FineWood":
                    editStackAndWeight(gameObject, 1.5f, 100);
                    break;
                case "HardWood_bal":
                    editStackAndWeight(gameObject, 1.75f, 100);
                    break;
                case "Straw_bal":
                    editStackAndWeight(gameObject, 0.05f, 500);
                    break;
                case "YggdrasilWood":
                case "Stone":
                case "Obsidian":
                case "Flint":
                case "Gabro_bal":
                case "BlackMarble":
                    editStackAndWeight(gameObject, 1.75f, 150);
                    break;
                case "MushroomBzerker":
                case "Darkbul_bal":
                case "MushroomIcecap_bal":
                case "MushroomInkcap_bal":
                case "GrayMushroom_bal":
                case "MushroomBlueNew_bal":
                case "MushroomBlue_bal":
                case "MushroomBlue":
                case "MushroomYellow":
                case "Mushroom":
                case "MushroomJotunPuffs":
                    editStackAndWeight(gameObject, 0.1f, 100);
                    break;
                case "Resin":
                    editStackAndWeight(gameObject, 0.2f, 300);
                    break;
                case "Ooze":
                case "Guck":
                    editStackAndWeight(gameObject, 0.25f, 300);
                    break;
                case "Tar":
                    editStackAndWeight(gameObject, 1, 300);
                    break;
                // Throughout the metals, ores are passed false and become non-teleportable. Bars
                // and scraps are either passed true or rely on the default, which is also true.
                case "Tin":
                    editValueAndTeleport(gameObject, 0, true);
                    editStackAndWeight(gameObject, 5f, 50);
                    break;
                case "TinOre":
                    editValueAndTeleport(gameObject, 0, false);
                    editStackAndWeight(gameObject, 6f, 50);
                    break;
                case "Copper":
                    editValueAndTeleport(gameObject, 0);
                    editStackAndWeight(gameObject, 7f, 50);
                    break;
                case "GoldOre":
                    editValueAndTeleport(gameObject, 75, false);
                    editStackAndWeight(gameObject, 8f, 50);
                    break;
                case "CopperOre":
                    editValueAndTeleport(gameObject, 0, false);
                    editStackAndWeight(gameObject, 8f, 50);
                    break;
                case "CopperScrap":
                    // Replaces the first icon with one from AssetRegistry. An empty icon array
                    // throws here, and the catch in editItems logs the exception.
                    gameObject.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0] = AssetRegistry.GetIcon("ScrapCopper");
                    editValueAndTeleport(gameObject, 0);
                    editStackAndWeight(gameObject, 6f, 100);
                    break;
                case "Bronze":
                    editValueAndTeleport(gameObject, 0);
                    editStackAndWeight(gameObject, 8f, 50);
                    break;
                case "BronzeScrap":
                    editValueAndTeleport(gameObject, 0);
                    editStackAndWeight(gameObject, 7f, 100);
                    break;
                case "Iron":
                    editValueAndTeleport(gameObject, 0, true);
                    editStackAndWeight(gameObject, 8f, 50);
                    break;
                case "IronScrap":
                    editValueAndTeleport(gameObject, 0, true);
                    editStackAndWeight(gameObject, 7f, 100);
                    break;
                case "IronOre":
                    editValueAndTeleport(gameObject, 0, false);
                    editStackAndWeight(gameObject, 9f, 50);
                    break;
                case "Nickel_bal":
                    editValueAndTeleport(gameObject, 0);
                    editStackAndWeight(gameObject, 7f, 50);
                    break;
                case "NickelOre_bal":
                    editValueAndTeleport(gameObject, 0, false);
                    editStackAndWeight(gameObject, 8f, 50);
                    break;
                case "NickelScrap_bal":
                    editValueAndTeleport(gameObject, 0);
                    editStackAndWeight(gameObject, 6f, 100);
                    break;
                case "SilverOre":
                    editValueAndTeleport(gameObject, 0, false);
                    editStackAndWeight(gameObject, 7f, 50);
                    break;
                case "SilverScrap_bal":
                    editValueAndTeleport(gameObject, 0);
                    editStackAndWeight(gameObject, 6f, 100);
                    break;
                case "SilverPouch_bal":
                    editValueAndTeleport(gameObject, 20);
                    break;
                case "Gold":
                    editValueAndTeleport(gameObject, 150);
                    break;
                case "Silver":
                    editValueAndTeleport(gameObject, 30);
                    editStackAndWeight(gameObject, 6f, 50);
                    break;
                case "BlackMetal":
                    editValueAndTeleport(gameObject, 0, true);
                    editStackAndWeight(gameObject, 8f, 50);
                    break;
                case "BlackMetalOre_bal":
                    editValueAndTeleport(gameObject, 0, false);
                    editStackAndWeight(gameObject, 9f, 50);
                    break;
                case "BlackMetalScrap":
                    editValueAndTeleport(gameObject, 0, true);
                    editStackAndWeight(gameObject, 7f, 100);
                    break;
                case "GoldScrap_bal":
                    editValueAndTeleport(gameObject, 50);
                    editStackAndWeight(gameObject, 5f, 100);
                    break;
                case "FlametalScrap_bal":
                    editValueAndTeleport(gameObject, 0);
                    editStackAndWeight(gameObject, 7f, 100);
                    break;
                case "BrassScrap_bal":
                    editValueAndTeleport(gameObject, 0);
                    editStackAndWeight(gameObject, 7f, 100);
                    break;
                case "Flametal":
                    editValueAndTeleport(gameObject, 0);
                    // Renames the display token only; the prefab name is unchanged.
                    editItemName(gameObject, "$tag_cerium_bal");
                    editStackAndWeight(gameObject, 7f, 50);
                    break;
                case "FlametalNew":
                    editValueAndTeleport(gameObject, 0);
                    editStackAndWeight(gameObject, 9f, 50);
                    break;
                case "FlametalOre":
                    editValueAndTeleport(gameObject, 0, false);
                    editItemName(gameObject, "$tag_ceriumore_bal");
                    editStackAndWeight(gameObject, 8f, 50);
                    break;
                case "FlametalOreNew":
                    editValueAndTeleport(gameObject, 0, false);
                    editStackAndWeight(gameObject, 10f, 50);
                    break;
                case "Eldmetal_bal":
                    editValueAndTeleport(gameObject, 150, true);
                    editStackAndWeight(gameObject, 9f, 50);
                    break;
                case "Brass_bal":
                    editValueAndTeleport(gameObject, 0);
                    editStackAndWeight(gameObject, 9f, 50);
                    break;
                case "Thorium_bal":
                    editValueAndTeleport(gameObject, 0);
                    editItemName(gameObject, "$tag_thorium_bal");
                    editStackAndWeight(gameObject, 10f, 50);
                    break;
                case "DarkSteel_bal":
                    editValueAndTeleport(gameObject, 0, true);
                    editStackAndWeight(gameObject, 9f, 50);
                    break;
                case "ThoriumOre_bal":
                    editValueAndTeleport(gameObject, 0, false);
                    editItemName(gameObject, "$tag_thoriumore_bal");
                    editStackAndWeight(gameObject, 10f, 50);
                    break;
                case "ErythiumOre_bal":
                    editValueAndTeleport(gameObject, 0, false);
                    editItemName(gameObject, "$tag_erythiumore_bal");
                    editStackAndWeight(gameObject, 6f, 50);
                    break;
                case "Erythium_bal":
                    editValueAndTeleport(gameObject, 0);
                    editItemName(gameObject, "$tag_erythium_bal");
                    editStackAndWeight(gameObject, 6f, 50);
                    break;
                case "Aurametal_bal":
                    editValueAndTeleport(gameObject, 0, true);
                    editItemName(gameObject, "$tag_aurametal_bal");
                    editStackAndWeight(gameObject, 11f, 50);
                    break;
                case "TernarySilver_bal":
                    editValueAndTeleport(gameObject, 0, true);
                    editStackAndWeight(gameObject, 6f, 100);
                    break;
                case "AurametalScrap_bal":
                    editValueAndTeleport(gameObject, 0, true);
                    editItemName(gameObject, "$tag_aurametalscrap_bal");
                    editStackAndWeight(gameObject, 7f, 100);
                    break;
                case "CeriumScrap_bal":
                    editValueAndTeleport(gameObject, 0);
                    editItemName(gameObject, "$tag_ceriumscrap_bal");
                    editStackAndWeight(gameObject, 7f, 100);
                    break;
                case "ErythiumScrap_bal":
                    editValueAndTeleport(gameObject, 0);
                    editItemName(gameObject, "$tag_erythiumscrap_bal");
                    editStackAndWeight(gameObject, 7f, 100);
                    break;
                case "ThoriumScrap_bal":
                    editValueAndTeleport(gameObject, 0);
                    editItemName(gameObject, "$tag_thoriumscrap_bal");
                    editStackAndWeight(gameObject, 7f, 100);
                    break;
                // Clears set name, size and status effect, so the troll pieces no longer form a
                // set.
                case "ArmorTrollLeatherChest":
                case "ArmorTrollLeatherLegs":
                case "HelmetTrollLeather":
                case "CapeTrollHide":
                    clearArmorSetEffect(gameObject);
                    break;
                // Writes the heat resistance modifier directly; it is not scaled from the previous
                // value.
                case "CapeLox":
                    gameObject.GetComponent<ItemDrop>().m_itemData.m_shared.m_heatResistanceModifier = 0.2f;
                    break;
                // Only the set status effect is removed. The set name and size stay on the wolf
                // pieces.
                case "ArmorWolfChest":
                case "ArmorWolfLegs":
                    ItemDrop wolfArmor = gameObject.GetComponent<ItemDrop>();
                    wolfArmor.m_itemData.m_shared.m_setStatusEffect = null;
                    wolfArmor.m_itemData.m_shared.m_heatResistanceModifier = 0.1f;
                    break;
                case "ArmorBerserkerUndeadChest":
                case "ArmorBerserkerUndeadLegs1":
                case "ArmorFenringChest":
                case "ArmorFenringLegs":
                case "ArmorCarapaceChest":
                case "ArmorCarapaceLegs":
                case "ArmorMageChest":
                case "ArmorMageLegs":
                case "ArmorPaddedGreaves":
                case "ArmorPaddedCuirass":
                    gameObject.GetComponent<ItemDrop>().m_itemData.m_shared.m_heatResistanceModifier = 0.1f;
                    break;
                // All seeds get weight 0.01 and stack to 200.
                case "VineberrySeeds":
                case "FirCone":
                case "PineCone":
                case "OnionSeeds":
                case "BirchSeeds":
                case "BeechSeeds":
                case "Acorn":
                case "VineGreenSeeds":
                case "CarrotSeeds":
                case "TurnipSeeds":
                case "YggTreeSeed_bal":
                case "StrawSeeds_bal":
                case "RedwoodSeeds_bal":
                case "SwampTreeSeeds_bal":
                case "WaterLilySeeds_bal":
                case "WillowSeeds_bal":
                case "AcaiSeeds_bal":
                case "AppleSeeds_bal":
                case "BasicSeed_bal":
                case "CabbageSeeds_bal":
                case "CypressSeeds_bal":
                case "GarlicSeeds_bal":
                case "MapleSeeds_bal":
                case "PoplarSeeds_bal":
                    editStackAndWeight(gameObject, 0.01f, 200);
                    break;
                case "Cobalt_bal":
                    editValueAndTeleport(gameObject, 0, true);
                    editStackAndWeight(gameObject, 9f, 50);
                    break;
                case "CobaltOre_bal":
                    editValueAndTeleport(gameObject, 0, false);
                    editStackAndWeight(gameObject, 10f, 50);
                    break;
                case "Frosteel_bal":
                    editValueAndTeleport(gameObject, 0);
                    editStackAndWeight(gameObject, 11f, 50);
                    break;
                case "Coal":
                    editStackAndWeight(gameObject, 1f, 200);
                    break;
                case "DragonEgg":
                    editValueAndTeleport(gameObject, 0, false);
                    editStackAndWeight(gameObject, 75f, 10);
                    break;
                case "Honey":
                    editStackAndWeight(gameObject, 0.2f, 100);
                    break;
                case "Bearberry_bal":
                case "Bloodfruit_bal":
                case "Cloudberry":
                case "Blueberries":
                case "Raspberry":
                    editStackAndWeight(gameObject, 0.1f, 200);
                    break;
                // The CryptKey stack and weight are changed only when
                // ZenWorldSettingsCompatibility reports that it is not loaded.
                case "CryptKey":
                    if (!ZenWorldSettingsCompatibility.IsLoaded())
                    {
                        editStackAndWeight(gameObject, 0.25f, 50);
                    }
                    break;
                case "WoodNails_bal":
                    editStackAndWeight(gameObject, 0.01f, 999);
                    break;
                case "IronNails":
                    // The icon is replaced before the stack edit, from the same AssetRegistry
                    // source as CopperScrap.
                    gameObject.GetComponent<ItemDrop>().m_itemData.m_shared.m_icons[0] = AssetRegistry.GetIcon("IronNails");
                    editStackAndWeight(gameObject, 0.2f, 666);
                    break;
                // The eitr items stack to 100 at weight 1 and are not teleportable.
                case "CorruptedEitr_bal":
                case "EnrichedEitr_bal":
                case "Eitr":
                    editStackAndWeight(gameObject, 1f, 100);
                    editValueAndTeleport(gameObject, 0, false);
                    break;
                case "TinNails_bal":
                case "CopperNails_bal":
                case "BronzeNails":
                case "SilverNails_bal":
                case "GoldNails_bal":
                case "FlametalNails_bal":
                case "BlackMetalNails_bal":
                case "DarksteelNails_bal":
                    editStackAndWeight(gameObject, 0.2f, 666);
                    break;
                // Raw meats weigh 1 to 5 per unit and cooked meats 0.75 to 4. Every meat stacks to
                // 50.
                case "TrollMeat_bal":
                case "DrakeMeat_bal":
                case "FenringMeat_bal":
                    editStackAndWeight(gameObject, 2f, 50);
                    break;
                case "SharkMeat_bal":
                case "RawSteak_bal":
                case "SteakCooked_bal":
                case "GoatMeat_bal":
                case "BjornMeat":
                    editStackAndWeight(gameObject, 1.25f, 50);
                    break;
                case "BugMeat":
                case "HareMeat":
                    editStackAndWeight(gameObject, 1.25f, 50);
                    break;
                case "WolfMeat":
                    editStackAndWeight(gameObject, 1.25f, 50);
                    break;
                case "DeerMeat":
                    editStackAndWeight(gameObject, 1.25f, 50);
                    break;
                case "RawMeat":
                    editStackAndWeight(gameObject, 1.25f, 50);
                    break;
                case "DrakeSkin_bal":
                    editStackAndWeight(gameObject, 1f, 100);
                    break;
                case "NeckSkin_bal":
                    editStackAndWeight(gameObject, 0.5f, 100);
                    break;
                case "BoarHide_bal":
                case "DeerHide":
                    editStackAndWeight(gameObject, 0.75f, 100);
                    break;
                case "TrollHide":
                    editStackAndWeight(gameObject, 1.5f, 100);
                    break;
                case "WolfPelt":
                    editStackAndWeight(gameObject, 1f, 100);
                    break;
                case "LoxPelt":
                    editStackAndWeight(gameObject, 1.25f, 100);
                    break;
                case "BoneMawSerpentMeat":
                case "SerpentMeat":
                    editStackAndWeight(gameObject, 5f, 50);
                    break;
                case "CookedBoneMawSerpentMeat":
                case "SerpentMeatCooked":
                    editStackAndWeight(gameObject, 4f, 50);
                    break;
                case "RawCrowMeat_bal":
                case "ChickenMeat":
                    editStackAndWeight(gameObject, 1f, 50);
                    break;
                case "CookedBjornMeat":
                    editStackAndWeight(gameObject, 1f, 50);
                    break;
                case "TrollMeatCooked_bal":
                case "DrakeMeatCooked_bal":
                case "FenringMeatCooked_bal":
                    editStackAndWeight(gameObject, 1.5f, 50);
                    break;
                case "SharkMeatCooked_bal":
                case "GoatMeatCooked_bal":
                case "CookedBugMeat":
                case "CookedHareMeat":
                    editStackAndWeight(gameObject, 1f, 50);
                    break;
                case "CookedWolfMeat":
                    editStackAndWeight(gameObject, 1f, 50);
                    break;
                case "CookedDeerMeat":
                    editStackAndWeight(gameObject, 1f, 50);
                    break;
                case "CookedMeat":
                    editStackAndWeight(gameObject, 1f, 50);
                    break;
                case "CookedCrowMeat_bal":
                case "CookedChickenMeat":
                    editStackAndWeight(gameObject, 0.75f, 50);
                    break;
            }
        }

        /// <summary>
        /// Overwrites only the display name token. There is no null check, so a prefab without an
        /// ItemDrop throws.
        /// </summary>
        private void editItemName(GameObject gameObject, string name)
        {
            ItemDrop component = gameObject.GetComponent<ItemDrop>();
            component.m_itemData.m_shared.m_name = name;
        }

        /// <summary>
        /// Spirit damage is set, not added. For the two listed names, the same amount is also added
        /// on top of the current blunt damage.
        /// </summary>
        private void editSpiritDamageStat(GameObject gameObject, int spiritDamage)
        {
            ItemDrop component = gameObject.GetComponent<ItemDrop>();
            component.m_itemData.m_shared.m_damages.m_spirit = spiritDamage;
            if (gameObject.name == "skeleton_mace" || gameObject.name == "imp_fireball_attack")
            {
                component.m_itemData.m_shared.m_damages.m_blunt += spiritDamage;
            }
        }

        /// <summary>
        /// Fire damage is set, but blunt damage is increased. Each call adds fireDamage to whatever
        /// blunt value is there at the time.
        /// </summary>
        private void editSurtlingDamageStat(GameObject gameObject, int fireDamage)
        {
            ItemDrop component = gameObject.GetComponent<ItemDrop>();
            component.m_itemData.m_shared.m_damages.m_fire = fireDamage;
            component.m_itemData.m_shared.m_damages.m_blunt += fireDamage;
        }

        /// <summary>
        /// Writes the tool tier directly, so the pickaxes go from 1 for stone to 5 for black metal.
        /// </summary>
        private void editTool(GameObject gameObject, int lvl)
        {
            ItemDrop component = gameObject.GetComponent<ItemDrop>();
            component.m_itemData.m_shared.m_toolTier = lvl;
        }

        /// <summary>
        /// Unlike most of the edit helpers, this one checks for a null object, ItemDrop or shared
        /// data before writing.
        /// </summary>
        private void editLevel(GameObject gameObject, int lvl, bool hasUpgrade = false)
        {
            if (gameObject == null)
                return;
            ItemDrop component = gameObject.GetComponent<ItemDrop>();
            if (component == null || component.m_itemData == null || component.m_itemData.m_shared == null)
                return;
            if (hasUpgrade)
            {
                if (component.m_itemData.m_shared.m_maxQuality > 1)
                    component.m_itemData.m_shared.m_maxQuality = lvl;
            }
            else
            {
                component.m_itemData.m_shared.m_maxQuality = lvl;
            }
        }

        /// <summary>
        /// Always writes the flint pickaxe token, a maximum durability of 70 and a weight of 4.
        /// </summary>
        private void editPickaxeStone(GameObject gameObject, int durability, string name = "")
        {
            ItemDrop component = gameObject.GetComponent<ItemDrop>();
            component.m_itemData.m_shared.m_name = "$tag_flint_pickaxe_bal";
            component.m_itemData.m_shared.m_maxDurability = 70f;
            component.m_itemData.m_shared.m_weight = 4f;
        }

        /// <summary>
        /// Finds the status effect by exact name in ObjectDB.m_StatusEffects. Each warning is
        /// logged once per key, so repeated calls for the same item or effect do not flood the log.
        /// </summary>
        private void addConsumeStatusEffect(GameObject gameObject, string statusName)
        {
            ItemDrop item = gameObject != null ? gameObject.GetComponent<ItemDrop>() : null;
            if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null)
            {
                ModLog.WarningOnce("consume-status-item:" + (gameObject != null ? gameObject.name : "<null>"), "[RalneZo] Cannot assign consume status effect because ItemDrop/shared data is missing on " + (gameObject != null ? gameObject.name : "<null>"));
                return;
            }
            StatusEffect status = null;
            ObjectDB db = ObjectDB.m_instance;
            if (db != null && db.m_StatusEffects != null)
                status = db.m_StatusEffects.Find((StatusEffect x) => x != null && x.name == statusName);
            if (status == null)
            {
                ModLog.WarningOnce("consume-status-missing:" + statusName, "[RalneZo] Consume status effect was not found: " + statusName);
            }
            // Assigned even when the lookup failed, so a missing effect clears any consume effect
            // the item had before.
            item.m_itemData.m_shared.m_consumeStatusEffect = status;
        }

        /// <summary>
        /// Removes the consume status effect and leaves the food values alone.
        /// </summary>
        private void editRemoveStatusEffect(GameObject gameObject)
        {
            ItemDrop component = gameObject.GetComponent<ItemDrop>();
            component.m_itemData.m_shared.m_consumeStatusEffect = null;
        }

        /// <summary>
        /// -99 is the keep-current sentinel for every argument. Integer arguments are cast to float
        /// before they are stored. For example, RottenMeat's call (15, 5, 0, 2400, -4) writes food
        /// 15, stamina 5, eitr 0, burn time 2400 and regen -4.
        /// </summary>
        private void editFoodStat(GameObject gameObject, int hp = -99, int stam = -99, int eitr = -99, int time = -99, float regen = -99f)
        {
            ItemDrop component = gameObject.GetComponent<ItemDrop>();
            component.m_itemData.m_shared.m_food = hp == -99 ? component.m_itemData.m_shared.m_food : (float)hp;
            component.m_itemData.m_shared.m_foodStamina = stam == -99 ? component.m_itemData.m_shared.m_foodStamina : (float)stam;
            component.m_itemData.m_shared.m_foodEitr = eitr == -99 ? component.m_itemData.m_shared.m_foodEitr : (float)eitr;
            component.m_itemData.m_shared.m_foodRegen = regen == -99f ? component.m_itemData.m_shared.m_foodRegen : regen;
            component.m_itemData.m_shared.m_foodBurnTime = time == -99 ? component.m_itemData.m_shared.m_foodBurnTime : (float)time;
        }

        /// <summary>
        /// A weight of -1 keeps the current weight, but the stack size is always written and
        /// defaults to 1. Auto-stacking is always turned on. A missing ItemDrop is logged and
        /// skipped.
        /// </summary>
        private void editStackAndWeight(GameObject gameObject, float weight = -1f, int stack = 1)
        {
            ItemDrop component = gameObject.GetComponent<ItemDrop>();
            if (component == null)
            {
                ModLog.Warning("missing itemdrop on:" + gameObject.name);
                return;
            }
            component.m_itemData.m_shared.m_weight = weight == -1f ? component.m_itemData.m_shared.m_weight : weight;
            component.m_itemData.m_shared.m_autoStack = true;
            component.m_itemData.m_shared.m_maxStackSize = stack;
        }

        /// <summary>
        /// Empties the set name, sets the size to 0 and removes the status effect. A missing
        /// ItemDrop or shared data returns without logging.
        /// </summary>
        private void clearArmorSetEffect(GameObject gameObject)
        {
            ItemDrop component = gameObject.GetComponent<ItemDrop>();
            if (component == null || component.m_itemData == null || component.m_itemData.m_shared == null)
                return;
            component.m_itemData.m_shared.m_setName = string.Empty;
            component.m_itemData.m_shared.m_setSize = 0;
            component.m_itemData.m_shared.m_setStatusEffect = null;
        }

        /// <summary>
        /// Writes the set name and size and sets the set status effect to null.
        /// </summary>
        private void editArmorSetEffect(GameObject gameObject, int setSize, string statusName, string setName)
        {
            ItemDrop component = gameObject.GetComponent<ItemDrop>();
            component.m_itemData.m_shared.m_setName = setName;
            component.m_itemData.m_shared.m_setSize = setSize;
            component.m_itemData.m_shared.m_setStatusEffect = null;
        }

        /// <summary>
        /// A weightRatio of 0 keeps the current weight scaling, and an equipSpeed of -1 keeps the
        /// equip time. The movement modifier and max quality are always written.
        /// </summary>
        private void editQualityValues(GameObject gameObject, float weightRatio = 0f, int quality = 4, float weight = -1f,
            float speedDebuff = 0f, float equipSpeed = -1f)
        {
            // For example, Hammer's call (0, 5, 1f, 0.01f) keeps the weight scaling and equip
            // time, and sets weight 1, movement modifier 0.01 and maximum quality 5.
            ItemDrop component = gameObject.GetComponent<ItemDrop>();
            component.m_itemData.m_shared.m_weight = weight == -1f ? component.m_itemData.m_shared.m_weight : weight;
            component.m_itemData.m_shared.m_scaleWeightByQuality = weightRatio == 0f ? component.m_itemData.m_shared.m_scaleWeightByQuality : weightRatio;
            component.m_itemData.m_shared.m_equipDuration = equipSpeed == -1f ? component.m_itemData.m_shared.m_equipDuration : equipSpeed;
            component.m_itemData.m_shared.m_movementModifier = speedDebuff;
            component.m_itemData.m_shared.m_maxQuality = quality;
        }

        /// <summary>
        /// Writes the durability both to this prefab's item instance and to the shared maximum, so
        /// the stored item starts at full durability. -1 keeps each field.
        /// </summary>
        private void editDurability(GameObject gameObject, float durability = -1f, float durabilityPerLevel = -1f, float useDrain = -1f)
        {
            ItemDrop component = gameObject.GetComponent<ItemDrop>();
            component.m_itemData.m_durability = durability == -1f ? component.m_itemData.m_durability : durability;
            component.m_itemData.m_shared.m_maxDurability = durability == -1f ? component.m_itemData.m_shared.m_maxDurability : durability;
            component.m_itemData.m_shared.m_durabilityPerLevel = durabilityPerLevel == -1f ? component.m_itemData.m_shared.m_durabilityPerLevel : durabilityPerLevel;
            component.m_itemData.m_shared.m_useDurabilityDrain = useDrain == -1f ? component.m_itemData.m_shared.m_useDurabilityDrain : useDrain;
        }

        /// <summary>
        /// A value of -1 keeps the current value. The teleport flag is always written and defaults
        /// to true, so a call without the flag makes the item teleportable.
        /// </summary>
        private void editValueAndTeleport(GameObject gameObject, int newValue = -1, bool teleportable = true)
        {
            ItemDrop component = gameObject.GetComponent<ItemDrop>();
            component.m_itemData.m_shared.m_value = newValue != -1 ? newValue : component.m_itemData.m_shared.m_value;
            component.m_itemData.m_shared.m_teleportable = teleportable;
        }

        /// <summary>
        /// Gives fixed values for exact trophy names. Any other trophy keeps its value.
        /// </summary>
        private void editTrophyValue(GameObject gameObject)
        {
            ItemDrop component = gameObject.GetComponent<ItemDrop>();

            switch (gameObject.name)
            {
                case "TrophyKelpie_bal":
                    component.m_itemData.m_shared.m_value = 5;
                    break;
                case "TrophyAbomination":
                    component.m_itemData.m_shared.m_value = 12;
                    break;
                case "TrophyAbominationNew_bal":
                    component.m_itemData.m_shared.m_value = 12;
                    break;
                case "TrophyBearNew_bal":
                    component.m_itemData.m_shared.m_value = 5;
                    break;
                case "TrophyBlob":
                    component.m_itemData.m_shared.m_value = 6;
                    break;
                case "TrophyBoar":
                    component.m_itemData.m_shared.m_value = 2;
                    break;
                case "TrophyBonemass":
                    component.m_itemData.m_shared.m_value = 60;
                    break;
                case "TrophyCultist":
                    component.m_itemData.m_shared.m_value = 10;
                    break;
                case "TrophyDeathsquito":
                    component.m_itemData.m_shared.m_value = 10;
                    break;
                case "TrophyDeer":
                    component.m_itemData.m_shared.m_value = 2;
                    break;
                case "TrophyDevilWasp_bal":
                    component.m_itemData.m_shared.m_value = 5;
                    break;
                case "TrophyDragonQueen":
                    component.m_itemData.m_shared.m_value = 80;
                    break;
                case "TrophyDraugr":
                    component.m_itemData.m_shared.m_value = 6;
                    break;
                case "TrophyDraugrElite":
                    component.m_itemData.m_shared.m_value = 8;
                    break;
                case "TrophyDvergr":
                    component.m_itemData.m_shared.m_value = 10;
                    break;
                case "TrophyEikthyr":
                    component.m_itemData.m_shared.m_value = 20;
                    break;
                case "TrophyFenring":
                    component.m_itemData.m_shared.m_value = 10;
                    break;
                case "TrophyForsake_baln":
                    component.m_itemData.m_shared.m_value = 5;
                    break;
                case "TrophyFrostTroll":
                    component.m_itemData.m_shared.m_value = 5;
                    break;
                case "TrophyGjall":
                    component.m_itemData.m_shared.m_value = 20;
                    break;
                case "TrophyGoat_bal":
                    component.m_itemData.m_shared.m_value = 5;
                    break;
                case "TrophyGoblin":
                    component.m_itemData.m_shared.m_value = 10;
                    break;
                case "TrophyGoblinBrute":
                    component.m_itemData.m_shared.m_value = 15;
                    break;
                case "TrophyGoblinKing":
                    component.m_itemData.m_shared.m_value = 100;
                    break;
                case "TrophyGoblinShaman":
                    component.m_itemData.m_shared.m_value = 15;
                    break;
                case "TrophyGreydwarf":
                    component.m_itemData.m_shared.m_value = 4;
                    break;
                case "TrophyGreydwarfBrute":
                    component.m_itemData.m_shared.m_value = 6;
                    break;
                case "TrophyGreydwarfShaman":
                    component.m_itemData.m_shared.m_value = 5;
                    break;
                case "TrophyGreywatcher_bal":
                    component.m_itemData.m_shared.m_value = 8;
                    break;
                case "TrophyGrowth":
                    component.m_itemData.m_shared.m_value = 8;
                    break;
                case "TrophyHare":
                    component.m_itemData.m_shared.m_value = 5;
                    break;
                case "TrophyHatchling":
                    component.m_itemData.m_shared.m_value = 9;
                    break;
                case "TrophyHaugbui_bal":
                    component.m_itemData.m_shared.m_value = 10;
                    break;
                case "TrophyLeech":
                    component.m_itemData.m_shared.m_value = 7;
                    break;
                case "TrophyLox":
                    component.m_itemData.m_shared.m_value = 9;
                    break;
                case "TrophyNeck":
                    component.m_itemData.m_shared.m_value = 2;
                    break;
                case "TrophyNeckBrute":
                    component.m_itemData.m_shared.m_value = 3;
                    break;
                case "TrophyObsidianCrab_bal":
                    component.m_itemData.m_shared.m_value = 6;
                    break;
                case "TrophySeeker":
                    component.m_itemData.m_shared.m_value = 10;
                    break;
                case "TrophySeekerBrute":
                    component.m_itemData.m_shared.m_value = 15;
                    break;
                case "TrophySeekerQueen":
                    component.m_itemData.m_shared.m_value = 120;
                    break;
                case "TrophySerpent":
                    component.m_itemData.m_shared.m_value = 20;
                    break;
                case "TrophySGolem":
                    component.m_itemData.m_shared.m_value = 20;
                    break;
                case "TrophyShark_bal":
                    component.m_itemData.m_shared.m_value = 7;
                    break;
                case "TrophySkeleton":
                    component.m_itemData.m_shared.m_value = 4;
                    break;
                case "TrophySkeletonPoison":
                    component.m_itemData.m_shared.m_value = 6;
                    break;
                case "TrophySouling":
                    component.m_itemData.m_shared.m_value = 5;
                    break;
                case "TrophySpectre_bal":
                    component.m_itemData.m_shared.m_value = 12;
                    break;
                case "TrophyStormdrake_bal":
                    component.m_itemData.m_shared.m_value = 11;
                    break;
                case "TrophySurtling":
                    component.m_itemData.m_shared.m_value = 5;
                    break;
                case "TrophyTheElder":
                    component.m_itemData.m_shared.m_value = 40;
                    break;
                case "TrophyTick":
                    component.m_itemData.m_shared.m_value = 4;
                    break;
                case "TrophyUlv":
                    component.m_itemData.m_shared.m_value = 5;
                    break;
                case "TrophyVarsvin_bal":
                    component.m_itemData.m_shared.m_value = 10;
                    break;
                case "TrophyVarsvinBrute_bal":
                    component.m_itemData.m_shared.m_value = 15;
                    break;
                case "TrophyVarsvinHunter_bal":
                    component.m_itemData.m_shared.m_value = 12;
                    break;
                case "TrophyWolf":
                    component.m_itemData.m_shared.m_value = 5;
                    break;
                case "TrophyWraith":
                    component.m_itemData.m_shared.m_value = 10;
                    break;
            }
        }
    }
}
