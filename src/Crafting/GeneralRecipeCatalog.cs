namespace Brivovel.Crafting
{
    /// <summary>
    /// Authoring catalog for general recipes, read first by RecipeFactory.CreateRecipes. The
    /// source holds no rows for it, so it is empty.
    /// </summary>
    internal static class GeneralRecipeCatalog
    {
        internal static readonly AuthoredRecipeDefinition[] Recipes = new AuthoredRecipeDefinition[0];
    }
}
