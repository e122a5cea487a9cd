namespace Brivovel.Crafting
{
    /// <summary>
    /// Authoring catalog for the idol recipes at the upgrade station ("Recipe_NORLAZO_" plus an
    /// Upgrader id, station "upgradeStation"), read by RecipeFactory.EnsureIdolCraftingRecipes.
    /// The source holds no ingredient rows for them, so it is empty.
    /// </summary>
    internal static class IdolCraftingRecipeCatalog
    {
        internal static readonly AuthoredRecipeDefinition[] Recipes = new AuthoredRecipeDefinition[0];
    }
}
