/*
 * Holds hard-coded food stats keyed by prefab id and answers lookups against them. Four entry
 * arrays (finished foods, raw edible foods, special consumables and rows for ids without the _bal
 * suffix) are folded into one ordinal-keyed dictionary when the type is first initialized, and
 * TryGet reads only that dictionary. Two separate string arrays mark ids that get no food stats.
 * Those arrays are checked by a linear scan rather than through the index. The dictionary relies
 * on static initializers running in declaration order, so its field must stay declared after every
 * array it reads.
 */
using System;
using System.Collections.Generic;

namespace Brivovel.Crafting
{
    /// <summary>
    /// Editable food balance.
    /// </summary>
    internal static class FoodBalanceCatalog
    {
        internal static bool TryGet(string prefabId, out FoodBalanceEntry entry)
        {
            // A null or empty id returns false with a null entry before the dictionary is touched,
            // because the dictionary would throw on a null key.
            if (string.IsNullOrEmpty(prefabId))
            {
                entry = null;
                return false;
            }

            // The match is exact and case-sensitive because of the ordinal comparer, so
            // "applepie_bal" misses where "ApplePie_bal" hits. Ids that appear only in
            // NonEdibleRawIngredients or NoFoodUtilityConsumables are not indexed, so they also
            // return false here.
            return ByPrefabId.TryGetValue(prefabId, out entry);
        }

        /// <summary>
        /// Positional shorthand for the catalog rows. The floats map in order to health, stamina,
        /// eitr, regen and duration in seconds, so F("Apple_bal", null, null, 10f, 25f, 0f, 1f,
        /// 700f) gives 10 health, 25 stamina, no eitr, regen 1 and 700 seconds. Values are
        /// forwarded unchanged, and swapping two float arguments silently swaps those stats.
        /// </summary>
        private static FoodBalanceEntry F(string prefabId, string nameToken, string descriptionToken,
            float health, float stamina, float eitr, float regen, float durationSeconds)
        {
            return new FoodBalanceEntry(prefabId, nameToken, descriptionToken, health, stamina, eitr, regen,
                durationSeconds);
        }

        /// <summary>
        /// Runs once, from the ByPrefabId initializer. A later AddRange overwrites an earlier one
        /// on a repeated id, so the call order is the precedence order: a row in VanillaOverrides
        /// wins over the same id in any array added before it.
        /// </summary>
        private static Dictionary<string, FoodBalanceEntry> BuildIndex()
        {
            Dictionary<string, FoodBalanceEntry> map =
                new Dictionary<string, FoodBalanceEntry>(StringComparer.Ordinal);
            AddRange(map, FinishedFoods);
            AddRange(map, RawEdibleFoods);
            AddRange(map, SpecialConsumables);
            AddRange(map, VanillaOverrides);
            return map;
        }

        /// <summary>
        /// Maps entries to ids position for position, so the result has the same length as a
        /// non-empty input. A null slot yields an empty string rather than being skipped, and a
        /// null or empty array yields a new empty array. Every call allocates a fresh array.
        /// </summary>
        internal static string[] GetPrefabIds(FoodBalanceEntry[] entries)
        {
            if (entries == null || entries.Length == 0)
                return new string[0];
            string[] ids = new string[entries.Length];
            for (int i = 0; i < entries.Length; i++)
                ids[i] = entries[i] != null ? entries[i].PrefabId : string.Empty;
            return ids;
        }

        /// <summary>
        /// This is a membership test only and is independent of TryGet. A null or empty id is
        /// false.
        /// </summary>
        internal static bool IsNonEdibleRawIngredient(string prefabId)
        {
            return Contains(NonEdibleRawIngredients, prefabId);
        }

        /// <summary>
        /// Same membership test against the flask and tonic ids. A null or empty id is false.
        /// </summary>
        internal static bool IsNoFoodUtilityConsumable(string prefabId)
        {
            return Contains(NoFoodUtilityConsumables, prefabId);
        }

        /// <summary>
        /// Returns false for a null list or a null or empty value before scanning. Otherwise it
        /// compares case-sensitively item by item, which is cheap here because the two lists hold
        /// two and nine ids.
        /// </summary>
        private static bool Contains(string[] values, string value)
        {
            if (values == null || string.IsNullOrEmpty(value))
                return false;
            for (int i = 0; i < values.Length; i++)
                if (string.Equals(values[i], value, StringComparison.Ordinal))
                    return true;
            return false;
        }

        /// <summary>
        /// Skips null rows and rows with a null or empty PrefabId, since those cannot be keys. The
        /// indexer is used instead of Add, so a repeated id replaces the earlier row instead of
        /// throwing. The array itself must be non-null, or entries.Length throws.
        /// </summary>
        private static void AddRange(Dictionary<string, FoodBalanceEntry> map, FoodBalanceEntry[] entries)
        {
            for (int i = 0; i < entries.Length; i++)
            {
                FoodBalanceEntry e = entries[i];
                if (e == null || string.IsNullOrEmpty(e.PrefabId))
                    continue;
                map[e.PrefabId] = e;
            }
        }

        /// <summary>
        /// These are cooked and prepared foods. Rows with tokens carry "$tag_..." localization
        /// keys, and rows with null tokens pass null straight to FoodBalanceEntry. The index is
        /// built once, so replacing a slot of this array at runtime does not change what TryGet
        /// returns.
        /// </summary>
        internal static readonly FoodBalanceEntry[] FinishedFoods = new FoodBalanceEntry[]
        {
            F("ApplePie_bal", null, null, 40f, 66f, 15f, 4f, 1500f),
            F("AppleVinegar_bal", null, null, 5f, 15f, 0f, 1f, 1000f),
            F("Apple_bal", null, null, 10f, 25f, 0f, 1f, 700f),
            F("AshlandCurry_bal", null, null, 70f, 37f, 10f, 6f, 2000f),
            F("BatWingCooked_bal", null, null, 28f, 24f, 0f, 2f, 1000f),
            F("Bearberry_bal", null, null, 10f, 35f, 0f, 1f, 900f),
            F("Blackberries_bal", null, null, 15f, 20f, 0f, 1f, 600f),
            F("BlackBerryJuice_bal", null, null, 22f, 33f, 22f, 2f, 1000f),
            F("BloodfruitSoup_bal", null, null, 88f, 22f, 33f, 3f, 1300f),
            F("Bloodfruit_bal", null, null, 20f, 10f, 10f, 1f, 900f),
            F("BloodyBearJerky_bal", null, null, 33f, 33f, 0f, 3f, 2000f),
            F("BloodyCreamPie_bal", null, null, 30f, 65f, 30f, 4f, 1800f),
            F("BloodyVial_bal", null, null, 1f, 5f, 20f, 1f, 1000f),
            F("BlueberryPie_bal", null, null, 44f, 78f, 0f, 2f, 1800f),
            F("Breakfast_bal", null, null, 99f, 66f, 0f, 3f, 2000f),
            F("Bulion_bal", null, null, 20f, 20f, 0f, 2f, 1200f),
            F("Burger_bal", null, null, 99f, 88f, 0f, 4f, 2000f),
            F("CabbageSoup_bal", null, null, 44f, 44f, 0f, 2f, 1800f),
            F("CabbageWrapDrake_bal", null, null, 28f, 38f, 34f, 3f, 1800f),
            F("Cabbage_bal", null, null, 20f, 30f, 0f, 1f, 1200f),
            F("CarrotCrowSalad_bal",
                "$tag_carrotcrowsalad_bal", "$tag_carrotcrowsalad_bal_description",
                22f, 48f, 0f, 2f, 1500f),
            F("CarrotFries_bal", null, null, 37f, 43f, 0f, 2f, 1500f),
            F("Cheese_bal",
                "$tag_cheese_bal", "$tag_cheese_bal_description", 34f, 34f, 0f, 3f, 1800f),
            F("ChickenMarsala_bal", null, null, 58f, 58f, 20f, 4f, 1800f),
            F("ChickenNuggets_bal", null, null, 44f, 66f, 0f, 3f, 1800f),
            F("CookedCrowMeat_bal", null, null, 32f, 20f, 0f, 2f, 1200f),
            F("CookedDragonRibs_bal", null, null, 35f, 70f, 0f, 3f, 1800f),
            F("CookedMeatScrap_bal", null, null, 12f, 12f, 0f, 1f, 700f),
            F("Cotlet_bal", null, null, 48f, 37f, 0f, 3f, 1700f),
            F("CrabLegsCooked_bal", null, null, 15f, 15f, 5f, 1f, 1000f),
            F("CrustedMeat_bal",
                "$tag_crustedmeat_bal", "$tag_crustedmeat_bal_description",
                50f, 55f, 0f, 4f, 1800f),
            F("DragonfireBarbecue_bal", null, null, 100f, 80f, 0f, 5f, 2100f),
            F("DrakeMeatCooked_bal", null, null, 30f, 10f, 15f, 2f, 1300f),
            F("EitrPills_bal", null, null, 5f, 5f, 35f, 2f, 900f),
            F("FenringMeatCooked_bal", null, null, 24f, 24f, 28f, 2f, 1500f),
            F("FishSkewer_bal", null, null, 56f, 33f, 0f, 3f, 1400f),
            F("FruitPunch_bal", null, null, 15f, 30f, 15f, 4f, 800f),
            F("FruitSalad_bal", null, null, 11f, 44f, 11f, 4f, 1500f),
            F("Garlic_bal", null, null, 13f, 40f, 0f, 1f, 900f),
            F("GoatMeatCooked_bal", null, null, 35f, 15f, 0f, 4f, 1100f),
            F("GoatStew_bal", null, null, 55f, 41f, 0f, 5f, 1600f),
            F("GrayMushroom_bal", null, null, 12f, 12f, 12f, 1f, 1000f),
            F("GrilledCheese_bal",
                "$tag_grilledcheese_bal", "$tag_grilledcheese_bal_description", 40f, 40f, 0f, 4f, 1800f),
            F("GrilledShrooms_bal", null, null, 33f, 33f, 0f, 3f, 1500f),
            F("HappyMeal_bal", null, null, 100f, 90f, 10f, 5f, 1800f),
            F("HoneyGlazedApple_bal",
                "$tag_honeyglazedapple_bal", "$tag_honeyglazedapple_bal_description", 18f, 32f, 0f, 2f, 1200f),
            F("IceBerryPancake_bal", null, null, 35f, 100f, 0f, 4f, 1800f),
            F("Iceberry_bal", null, null, 13f, 40f, 0f, 1f, 900f),
            F("KingsJam_bal",
                "$tag_kingsjam_bal", "$tag_kingsjam_bal_description", 20f, 52f, 0f, 3f, 1800f),
            F("Liverwurst_bal", null, null, 60f, 32f, 0f, 3f, 1800f),
            F("MagmaCoctail_bal", null, null, 20f, 40f, 80f, 6f, 1600f),
            F("MagnaTarta_bal", null, null, 15f, 15f, 70f, 3f, 1800f),
            F("MeatBalls_bal",
                "$tag_meatballs_bal", "$tag_meatballs_bal_description", 68f, 32f, 0f, 4f, 1800f),
            F("MeatRoll_bal", null, null, 58f, 72f, 0f, 4f, 1800f),
            F("Milk_bal", null, null, 0f, 20f, 10f, 2f, 700f),
            F("MincedFenringStew_bal",
                "$tag_mincedfenringstew_bal", "$tag_mincedfenringstew_bal_description",
                50f, 22f, 32f, 4f, 1800f),
            F("Mint_bal", null, null, 5f, 5f, 5f, 1f, 300f),
            F("MushroomIcecap_bal", null, null, 18f, 28f, 22f, 1f, 900f),
            F("NumbMeal_bal", null, null, 15f, 15f, 0f, 1f, 900f),
            F("RatDinner_bal",
                "$tag_ratdinner_bal", "$tag_ratdinner_bal_description", 18f, 18f, 0f, 1f, 600f),
            F("RedStew_bal", null, null, 34f, 48f, 18f, 4f, 1500f),
            F("RoastedFish_bal", null, null, 62f, 55f, 0f, 5f, 1800f),
            F("RostedTrollBits_bal",
                "$tag_rostedtrollbits_bal", "$tag_rostedtrollbits_bal_description", 30f, 15f, 30f, 3f, 1200f),
            F("SeaFoodPlatter_bal", null, null, 85f, 55f, 20f, 5f, 2100f),
            F("SharkMeatCooked_bal", null, null, 55f, 28f, 0f, 3f, 1400f),
            F("ShrededMeat_bal", null, null, 58f, 38f, 0f, 3f, 1600f),
            F("SpiecedDrakeChop_bal", null, null, 34f, 58f, 18f, 3f, 1800f),
            F("SteakCooked_bal", null, null, 30f, 15f, 0f, 2f, 1500f),
            F("Surstromming_bal", null, null, 39f, 51f, 0f, 3f, 2400f),
            F("SwampSkause_bal", null, null, 41f, 44f, 0f, 3f, 1200f),
            F("TeaMint_bal",
                "$tag_teamint_bal", "$tag_teamint_bal_description", 12f, 38f, 0f, 2f, 1200f),
            F("TrollMeatCooked_bal", null, null, 26f, 14f, 20f, 2f, 1200f),
            F("VegetablePuree_bal", null, null, 55f, 35f, 0f, 3f, 1500f),
            F("VegetableSoup_bal", null, null, 28f, 51f, 10f, 2f, 1800f),
            F("VineBerryJuice_bal", null, null, 15f, 80f, 45f, 4f, 1800f),
            F("WaterJugEnchanted_bal", null, null, 5f, 5f, 15f, 1f, 900f),
            F("WaterJug_bal", null, null, 5f, 15f, 0f, 1f, 600f),
            F("WhiteCheese_bal", null, null, 34f, 28f, 0f, 3f, 1800f),
            F("WinterStew_bal", null, null, 80f, 85f, 0f, 6f, 2100f),
            F("PrincesJam_bal",
                "$tag_princesjam_bal", "$tag_princesjam_bal_description",
                18f, 38f, 0f, 2f, 1500f),
            F("MarinatedNeckTail_bal",
                "$tag_marinatednecktail_bal", "$tag_marinatednecktail_bal_description",
                30f, 12f, 0f, 2f, 1200f),
            F("MarinatedBoarMeat_bal",
                "$tag_marinatedboarmeat_bal", "$tag_marinatedboarmeat_bal_description",
                35f, 14f, 0f, 2f, 1200f),
            F("MarinatedDeerMeat_bal",
                "$tag_marinateddeermeat_bal", "$tag_marinateddeermeat_bal_description",
                40f, 16f, 0f, 2f, 1200f),
            F("MarinatedCrowMeat_bal",
                "$tag_marinatedcrowmeat_bal", "$tag_marinatedcrowmeat_bal_description",
                32f, 22f, 0f, 2f, 1200f),
            F("MarinatedBearMeat_bal",
                "$tag_marinatedbearmeat_bal", "$tag_marinatedbearmeat_bal_description",
                52f, 22f, 0f, 3f, 1500f),
            F("MarinatedTrollMeat_bal",
                "$tag_marinatedtrollmeat_bal", "$tag_marinatedtrollmeat_bal_description",
                40f, 18f, 20f, 3f, 1200f),
            F("HoneyGlazedSausages_bal",
                "$tag_honeyglazedsausages_bal", "$tag_honeyglazedsausages_bal_description",
                60f, 26f, 0f, 4f, 1500f),
            F("MarinatedWolfMeat_bal",
                "$tag_marinatedwolfmeat_bal", "$tag_marinatedwolfmeat_bal_description",
                55f, 20f, 0f, 3f, 1200f),
            F("MarinatedDrakeMeat_bal",
                "$tag_marinateddrakemeat_bal", "$tag_marinateddrakemeat_bal_description",
                58f, 24f, 0f, 4f, 1500f),
            F("GreycapBroth_bal",
                "$tag_greycapbroth_bal", "$tag_greycapbroth_bal_description",
                12f, 18f, 28f, 2f, 1200f),
            F("TrollRootStew_bal",
                "$tag_trollrootstew_bal", "$tag_trollrootstew_bal_description",
                52f, 18f, 28f, 4f, 1500f),
            F("StuffedCabbage_bal",
                "$tag_stuffedcabbage_bal", "$tag_stuffedcabbage_bal_description",
                50f, 50f, 0f, 4f, 1800f),
            F("HunterPatties_bal",
                "$tag_hunterpatties_bal", "$tag_hunterpatties_bal_description",
                58f, 36f, 0f, 3f, 1800f),
            F("MountainMinceHash_bal",
                "$tag_mountainmincehash_bal", "$tag_mountainmincehash_bal_description",
                34f, 42f, 0f, 6f, 1500f),
            F("PepperLoxSteak_bal",
                "$tag_pepperloxsteak_bal", "$tag_pepperloxsteak_bal_description",
                80f, 34f, 0f, 4f, 1800f),
            F("SeekerMushroomStew_bal",
                "$tag_seekermushroomstew_bal", "$tag_seekermushroomstew_bal_description",
                50f, 28f, 42f, 5f, 1800f),
            F("BonemawChowder_bal",
                "$tag_bonemawchowder_bal", "$tag_bonemawchowder_bal_description",
                82f, 28f, 38f, 6f, 2100f),
            F("HabrokLiverPate_bal",
                "$tag_habrokliverpate_bal", "$tag_habrokliverpate_bal_description",
                58f, 50f, 0f, 4f, 1800f),
            F("CrowEggOmelette_bal",
                "$tag_croweggomelette_bal", "$tag_croweggomelette_bal_description",
                38f, 58f, 0f, 3f, 1800f),
            F("ClamKelpSalad_bal",
                "$tag_clamkelpsalad_bal", "$tag_clamkelpsalad_bal_description",
                34f, 64f, 0f, 3f, 1800f),
            F("BjornRootPotRoast_bal",
                "$tag_bjornrootpotroast_bal", "$tag_bjornrootpotroast_bal_description",
                72f, 28f, 0f, 4f, 1800f),
            F("BearberryBjornRoast_bal",
                "$tag_bearberrybjornroast_bal", "$tag_bearberrybjornroast_bal_description",
                68f, 42f, 0f, 4f, 1800f),
            F("TrollMushroomPie_bal",
                "$tag_trollmushroompie_bal", "$tag_trollmushroompie_bal_description",
                58f, 30f, 32f, 4f, 1800f),
            F("MountainHunterStew_bal",
                "$tag_mountainhunterstew_bal", "$tag_mountainhunterstew_bal_description",
                56f, 34f, 18f, 4f, 1800f),
            F("CrowRootPie_bal",
                "$tag_crowrootpie_bal", "$tag_crowrootpie_bal_description",
                45f, 65f, 0f, 4f, 1800f),
            F("SharkKelpSteak_bal",
                "$tag_sharkkelpsteak_bal", "$tag_sharkkelpsteak_bal_description",
                60f, 55f, 0f, 4f, 1800f),
            F("CrabCheeseBake_bal",
                "$tag_crabcheesebake_bal", "$tag_crabcheesebake_bal_description",
                48f, 62f, 0f, 4f, 1800f),
            F("DragonGlazedRibs_bal",
                "$tag_dragonglazedribs_bal", "$tag_dragonglazedribs_bal_description",
                88f, 34f, 22f, 5f, 1800f),
            F("GoatCheeseRoast_bal",
                "$tag_goatcheeseroast_bal", "$tag_goatcheeseroast_bal_description",
                62f, 42f, 0f, 4f, 1800f),
            F("FenringSausage_bal",
                "$tag_fenringsausage_bal", "$tag_fenringsausage_bal_description",
                30f, 54f, 20f, 3f, 1800f)
        };

        /// <summary>
        /// A raw item that still gets food stats. It is kept apart from FinishedFoods but is
        /// indexed the same way.
        /// </summary>
        internal static readonly FoodBalanceEntry[] RawEdibleFoods = new FoodBalanceEntry[]
        {
            F("FenringMeat_bal", null, null, 18f, 8f, 12f, 1f, 900f)
        };

        /// <summary>
        /// Indexed like the food arrays. Some rows give no health or stamina (SpiritDust_bal gives
        /// only 10 eitr), and Larva_bal carries a negative regen of -2. These values reach
        /// FoodBalanceEntry exactly as written.
        /// </summary>
        internal static readonly FoodBalanceEntry[] SpecialConsumables = new FoodBalanceEntry[]
        {
            // Magic system ingredient and custom consumables.
            F("SpiritDust_bal", null, null, 0f, 0f, 10f, 0f, 600f),
            F("Larva_bal", null, null, 5f, 5f, 5f, -2f, 1000f),
            F("MeadTasty_bal", null, null, 10f, 20f, 0f, 1f, 900f),
            F("BarleyWine_bal", null, null, 20f, 30f, 0f, 2f, 1200f),
            F("Cider_bal", null, null, 15f, 35f, 0f, 4f, 1100f),
            F("AshlandsWine_bal", null, null, 25f, 25f, 20f, 2f, 1400f),
            F("Moonshine_bal", null, null, 10f, 30f, 15f, 1f, 1200f)
        };

        /// <summary>
        /// Plain ids reported by IsNonEdibleRawIngredient. They have no stats and never enter the
        /// index.
        /// </summary>
        internal static readonly string[] NonEdibleRawIngredients = new string[]
        {
            "CrowEgg_bal",
            "RawDragonRibs_bal"
        };

        /// <summary>
        /// Five flask and four tonic ids reported by IsNoFoodUtilityConsumable. Like the
        /// raw-ingredient list, they are not indexed, so TryGet returns false for them.
        /// </summary>
        internal static readonly string[] NoFoodUtilityConsumables = new string[]
        {
            "FlaskAgility_bal", "FlaskIntelect_bal", "FlaskStrength_bal",
            "FlaskVigor_bal", "FlaskWisdom_bal",
            "TonicBladeWard_bal", "TonicSkyFall_bal", "TonicStealth_bal", "TonicStoneSkin_bal"
        };

        /// <summary>
        /// These rows are keyed by ids without the _bal suffix. They are added to the index last,
        /// so they override any earlier row with the same id.
        /// </summary>
        internal static readonly FoodBalanceEntry[] VanillaOverrides = new FoodBalanceEntry[]
        {
            F("PulledBear", null, null, 55f, 24f, 0f, 4f, 1800f),
            F("OatmealLingonberryJam", null, null, 40f, 80f, 70f, 5f, 1800f)
        };

        /// <summary>
        /// This must stay the last static field. C# runs static initializers in textual order, so
        /// moving it above any entry array would run BuildIndex while that array is still null.
        /// Type initialization would then fail, and every member of the class would throw
        /// TypeInitializationException.
        /// </summary>
        private static readonly Dictionary<string, FoodBalanceEntry> ByPrefabId = BuildIndex();
    }
}
