namespace Brivovel.Crafting
{
    /// <summary>
    /// One ingredient line of an authored recipe: item prefab, flat amount and per-level amount.
    /// </summary>
    internal sealed class RequirementSpec
    {
        internal readonly string Item;
        internal readonly int Amount;
        internal readonly int PerLevel;

        internal RequirementSpec(string item, int amount, int perLevel)
        {
            Item = item;
            Amount = amount;
            PerLevel = perLevel;
        }
    }

    /// <summary>
    /// An authored recipe row: station key and level, output amount, enabled flag, the ingredient
    /// lines and whether any single ingredient is enough.
    /// </summary>
    internal sealed class RecipeSpec
    {
        internal readonly string Station;
        internal readonly int StationLevel;
        internal readonly int Amount;
        internal bool Enabled;
        internal readonly RequirementSpec[] Requirements;
        internal readonly bool RequireOnlyOneIngredient;

        internal RecipeSpec(string station, int stationLevel, int amount, bool enabled, RequirementSpec[] requirements, bool requireOnlyOneIngredient = false)
        {
            Station = station;
            StationLevel = stationLevel;
            Amount = amount;
            Enabled = enabled;
            Requirements = requirements ?? new RequirementSpec[0];
            RequireOnlyOneIngredient = requireOnlyOneIngredient;
        }
    }

    /// <summary>
    /// A named recipe from an authoring catalog: recipe name, output prefab and its spec.
    /// </summary>
    internal sealed class AuthoredRecipeDefinition
    {
        internal readonly string RecipeName;
        internal readonly string OutputPrefab;
        internal readonly RecipeSpec Spec;

        internal AuthoredRecipeDefinition(string recipeName, string outputPrefab, RecipeSpec spec)
        {
            RecipeName = recipeName;
            OutputPrefab = outputPrefab;
            Spec = spec;
        }
    }
}
