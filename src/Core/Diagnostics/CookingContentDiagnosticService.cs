/*
 * Writes two diagnostic reports about cooking content, and only when full diagnostics are enabled.
 * It builds one name-keyed map of the ObjectDB item prefabs and passes it to both report builders.
 * The tab-separated eligibility report lists each consumable that restores health, stamina or
 * eitr, and records whether CookingLeftoversService.TryQualifyAsFood accepts it. The text summary
 * records cooking config values, whether the Leftovers_bal and RatDinner_bal prefabs and recipes
 * are present, counts from the same food filter, and a list of runtime contract blockers. Any
 * exception is logged as a warning and swallowed, so the game keeps running.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace Brivovel.Core.Diagnostics;

internal static class CookingContentDiagnosticService
{
    private const string SummaryFileName = "NORLAZO_CookingFeatureAudit.txt";
    private const string EligibilityFileName = "NORLAZO_LeftoversEligibility.tsv";

    internal static void Write(ObjectDB db)
    {
        // Returns silently if full diagnostics are off or ObjectDB has no item or recipe lists.
        if (!Core.Configuration.UnboundConfig.FullDiagnosticsEnabled || db == null || db.m_items == null || db.m_recipes == null) return;
        try
        {
            // The report directory must exist before either File.WriteAllText call.
            DiagnosticReportPaths.EnsureDirectory();
            // Both builders read this one map, so duplicate prefab names resolve the same way in
            // both reports.
            var items = BuildItemMap(db.m_items);
            // The eligibility file is written first, so if building the summary throws, this file
            // stays on disk without its summary.
            File.WriteAllText(DiagnosticReportPaths.GetPath(EligibilityFileName), BuildEligibilityReport(items, db.m_recipes), Encoding.UTF8);
            File.WriteAllText(DiagnosticReportPaths.GetPath(SummaryFileName), BuildSummary(items, db.m_recipes), Encoding.UTF8);
        }
        catch (Exception ex)
        {
            // Goes through ModLog.WarningOnce under a fixed key, and the exception is not rethrown
            // to the caller.
            ModLog.WarningOnce("cooking-content-diagnostic-failed", $"Cooking feature audit failed; gameplay continues: {ex.Message}");
        }
    }

    private static string BuildSummary(Dictionary<string, GameObject> items, IList<Recipe> recipes)
    {
        var sb = new StringBuilder();
        sb.AppendLine("RALNEZO - COOKING FEATURE AUDIT");
        sb.AppendLine("GeneratedUtc=" + DateTime.UtcNow.ToString("O"));
        sb.AppendLine("ReadOnly=true");
        // Leftovers count as enabled from the effective chance alone, so a chance of 0 prints
        // false here and 0 on the next line.
        sb.AppendLine("LeftoversEnabled=" + (Crafting.CookingContentConfig.EffectiveChance > 0f ? "true" : "false"));
        sb.AppendLine("LeftoversChance=" + Crafting.CookingContentConfig.EffectiveChance.ToString("0.###", CultureInfo.InvariantCulture));
        sb.AppendLine("PerfectMealsEnabled=" + (Crafting.CookingContentConfig.PerfectMealsEnabled ? "true" : "false"));
        sb.AppendLine("CookingSkillAvailable=" + (Crafting.CookingSkillResolver.IsAvailable ? "true" : "false"));
        sb.AppendLine("PerfectMealMaxChance=" + Crafting.CookingContentConfig.EffectivePerfectMealMaxChance.ToString("0.###", CultureInfo.InvariantCulture));
        sb.AppendLine("PerfectMealStatMultiplier=" + Crafting.CookingContentConfig.EffectivePerfectMealStatMultiplier.ToString("0.###", CultureInfo.InvariantCulture));
        sb.AppendLine("PerfectMealGeneratedPrefabs=" + Crafting.PerfectMealService.GeneratedPrefabs.Count.ToString(CultureInfo.InvariantCulture));
        sb.AppendLine();

        bool leftoversLoaded = items.TryGetValue("Leftovers_bal", out GameObject leftovers) && leftovers != null;
        bool ratDinnerLoaded = items.TryGetValue("RatDinner_bal", out GameObject ratDinner) && ratDinner != null;
        // FindRecipe returns only the first recipe that outputs the prefab, so later recipes for
        // the same output are not described.
        Recipe ratDinnerRecipe = FindRecipe(recipes, "RatDinner_bal");
        Recipe compostRecipe = FindRecipe(recipes, "CompostBundle_bal");

        sb.AppendLine("Leftovers_bal.Loaded=" + Bool(leftoversLoaded));
        sb.AppendLine("RatDinner_bal.Loaded=" + Bool(ratDinnerLoaded));
        sb.AppendLine("RatDinner.Recipe=" + DescribeRecipe(ratDinnerRecipe));
        // Prints 0 both when the recipe is missing and when it has no Leftovers_bal requirement.
        sb.AppendLine("RatDinner.LeftoversCost=" + RequirementAmount(ratDinnerRecipe, "Leftovers_bal"));
        sb.AppendLine("CompostBundle.Recipe=" + DescribeRecipe(compostRecipe));
        // Prints false when the compost recipe is missing, not only when the flag is off.
        sb.AppendLine("CompostBundle.RequireOnlyOne=" + Bool(compostRecipe != null && compostRecipe.m_requireOnlyOneIngredient));
        sb.AppendLine("CompostBundle.LeftoversCost=" + RequirementAmount(compostRecipe, "Leftovers_bal"));

        int consumableFood = 0;
        int eligible = 0;
        int catalogEligible = 0;
        int drinkOrPotionRejected = 0;
        int loopGuardCount = 0;
        foreach (var item in items)
        {
            var drop = item.Value != null ? item.Value.GetComponent<ItemDrop>() : null;
            var shared = drop != null && drop.m_itemData != null ? drop.m_itemData.m_shared : null;
            // Applies the same filter as the eligibility report: the item must be a Consumable
            // with health, stamina or eitr above zero. For example, food 0, stamina 0 and eitr 5
            // passes.
            if (shared == null || shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable ||
                (shared.m_food <= 0f && shared.m_foodStamina <= 0f && shared.m_foodEitr <= 0f)) continue;
            consumableFood++;

            string reason;
            // The catalog count is a subset of the eligible count, and other rejection reasons
            // fall into no bucket, so the rejected counters need not sum to non-eligible items.
            if (Crafting.CookingLeftoversService.TryQualifyAsFood(item.Key, shared, out reason)) { eligible++; if (string.Equals(reason, "norlazo-food-catalog", StringComparison.Ordinal)) catalogEligible++; }
            else if (string.Equals(reason, "drink-or-potion-identity", StringComparison.Ordinal)) drinkOrPotionRejected++;
            else if (string.Equals(reason, "rat-dinner-loop-guard", StringComparison.Ordinal)) loopGuardCount++;
        }

        sb.AppendLine();
        sb.AppendLine("FoodStatConsumables=" + consumableFood.ToString(CultureInfo.InvariantCulture));
        sb.AppendLine("LeftoversEligible=" + eligible.ToString(CultureInfo.InvariantCulture));
        sb.AppendLine("NORLAZOFoodCatalogEligible=" + catalogEligible.ToString(CultureInfo.InvariantCulture));
        sb.AppendLine("DrinkPotionIdentityRejected=" + drinkOrPotionRejected.ToString(CultureInfo.InvariantCulture));
        sb.AppendLine("RatDinnerLoopGuardCount=" + loopGuardCount.ToString(CultureInfo.InvariantCulture));

        // The else-if pairs mean a missing recipe adds one blocker, and its Leftovers requirement
        // is checked only when the recipe exists.
        var blockers = new List<string>();
        if (!leftoversLoaded) blockers.Add("Leftovers_bal is not present in ObjectDB.");
        if (!ratDinnerLoaded) blockers.Add("RatDinner_bal is not present in ObjectDB.");
        if (ratDinnerRecipe == null) blockers.Add("RatDinner_bal has no runtime recipe.");
        else if (RequirementAmount(ratDinnerRecipe, "Leftovers_bal") <= 0) blockers.Add("RatDinner recipe does not consume Leftovers_bal.");
        if (compostRecipe == null) blockers.Add("CompostBundle_bal has no runtime recipe.");
        else if (RequirementAmount(compostRecipe, "Leftovers_bal") <= 0) blockers.Add("CompostBundle recipe does not accept Leftovers_bal.");

        sb.AppendLine();
        sb.AppendLine("[RUNTIME CONTRACT BLOCKERS]");
        // NONE is printed when every runtime check passed.
        if (blockers.Count == 0) sb.AppendLine("NONE");
        else for (int i = 0; i < blockers.Count; i++) sb.AppendLine(blockers[i]);
        sb.AppendLine();
        sb.AppendLine("NOTE=Rat Dinner recipe/stats and Leftovers chance are provisional balance values until the Food pass.");
        return sb.ToString();
    }

    private static string BuildEligibilityReport(Dictionary<string, GameObject> items, IList<Recipe> recipes)
    {
        var sb = new StringBuilder();
        sb.AppendLine("PrefabId\tNORLAZOOwned\tItemType\tHealth\tStamina\tEitr\tQuestItem\tEligibleForLeftovers\tReason\tDirectRecipeCount");
        var ids = new List<string>(items.Keys);
        // Ordinal sorting gives a culture-independent row order for the output.
        ids.Sort(StringComparer.Ordinal);
        for (int i = 0; i < ids.Count; i++)
        {
            var id = ids[i];
            var go = items[id];
            var drop = go != null ? go.GetComponent<ItemDrop>() : null;
            var shared = drop != null && drop.m_itemData != null ? drop.m_itemData.m_shared : null;
            if (shared == null || shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable ||
                (shared.m_food <= 0f && shared.m_foodStamina <= 0f && shared.m_foodEitr <= 0f)) continue;
            string reason;
            // The reason from TryQualifyAsFood is written for accepted items as well as rejected
            // ones.
            bool qualified = Crafting.CookingLeftoversService.TryQualifyAsFood(id, shared, out reason);
            // NORLAZOOwned is judged only by the "_bal" name suffix.
            AppendTsv(sb, id, Bool(id.EndsWith("_bal", StringComparison.Ordinal)), shared.m_itemType.ToString(), F(shared.m_food), F(shared.m_foodStamina), F(shared.m_foodEitr),
                Bool(shared.m_questItem), Bool(qualified), reason, CountRecipes(recipes, id).ToString(CultureInfo.InvariantCulture));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Skips null prefabs and empty names, and on a duplicate name keeps the first prefab in
    /// ObjectDB order.
    /// </summary>
    private static Dictionary<string, GameObject> BuildItemMap(IList<GameObject> source)
    {
        var dict = new Dictionary<string, GameObject>(StringComparer.Ordinal);
        for (int i = 0; i < source.Count; i++)
        {
            var go = source[i];
            if (go == null || string.IsNullOrEmpty(go.name) || dict.ContainsKey(go.name)) continue;
            dict.Add(go.name, go);
        }
        return dict;
    }

    /// <summary>
    /// Matches on the name of the output item's GameObject and skips recipes whose output is null.
    /// </summary>
    private static Recipe FindRecipe(IList<Recipe> recipes, string outputId)
    {
        if (recipes == null || string.IsNullOrEmpty(outputId)) return null;
        for (int i = 0; i < recipes.Count; i++)
        {
            var recipe = recipes[i];
            if (recipe == null || recipe.m_item == null || recipe.m_item.gameObject == null) continue;
            if (string.Equals(recipe.m_item.gameObject.name, outputId, StringComparison.Ordinal)) return recipe;
        }
        return null;
    }

    /// <summary>
    /// Counts every recipe with this output, unlike FindRecipe, which stops at the first; this
    /// gives the DirectRecipeCount column.
    /// </summary>
    private static int CountRecipes(IList<Recipe> recipes, string outputId)
    {
        int count = 0;
        if (recipes == null) return count;
        for (int i = 0; i < recipes.Count; i++)
        {
            var recipe = recipes[i];
            if (recipe != null && recipe.m_item != null && recipe.m_item.gameObject != null &&
                string.Equals(recipe.m_item.gameObject.name, outputId, StringComparison.Ordinal)) count++;
        }
        return count;
    }

    /// <summary>
    /// Returns the amount of the first requirement whose item prefab matches, and 0 when there is
    /// no recipe, no resources or no match.
    /// </summary>
    private static int RequirementAmount(Recipe recipe, string prefabId)
    {
        if (recipe == null || recipe.m_resources == null) return 0;
        for (int i = 0; i < recipe.m_resources.Length; i++)
        {
            var req = recipe.m_resources[i];
            if (req == null || req.m_resItem == null || req.m_resItem.gameObject == null) continue;
            if (string.Equals(req.m_resItem.gameObject.name, prefabId, StringComparison.Ordinal)) return req.m_amount;
        }
        return 0;
    }

    /// <summary>
    /// Produces "recipeName @ stationName L&lt;minStationLevel&gt;", with "none" when there is no
    /// station and "&lt;missing&gt;" when there is no recipe.
    /// </summary>
    private static string DescribeRecipe(Recipe recipe)
    {
        if (recipe == null) return "<missing>";
        string station = recipe.m_craftingStation != null && recipe.m_craftingStation.gameObject != null ? recipe.m_craftingStation.gameObject.name : "none";
        return (recipe.name ?? "<unnamed>") + " @ " + station + " L" + recipe.m_minStationLevel.ToString(CultureInfo.InvariantCulture);
    }

    private static string Bool(bool value) { return value ? "true" : "false"; }
    /// <summary>
    /// Gives up to three decimals with invariant culture, for example 1.23456 becomes "1.235" and
    /// 20 stays "20".
    /// </summary>
    private static string F(float value) { return value.ToString("0.###", CultureInfo.InvariantCulture); }

    /// <summary>
    /// Joins the values with tabs and ends the row, passing each value through Safe.
    /// </summary>
    private static void AppendTsv(StringBuilder sb, params string[] values)
    {
        for (int i = 0; i < values.Length; i++) { if (i > 0) sb.Append('\t'); sb.Append(Safe(values[i])); }
        sb.AppendLine();
    }

    /// <summary>
    /// Turns null into an empty string and replaces tabs and line breaks with spaces, so one value
    /// cannot shift columns or split a row.
    /// </summary>
    private static string Safe(string value) { return (value ?? string.Empty).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' '); }
}
