/*
 * Accepts a recipe only when it yields at least one item and every requirement names an item with
 * a non-negative cost that is not entirely zero.
 */
namespace Brivovel.Crafting;

internal static class RecipeRequirementValidator
{
    internal static bool HasCompleteNonFreeCost(Recipe recipe)
    {
        if (recipe == null || recipe.m_amount <= 0 || recipe.m_resources == null || recipe.m_resources.Length == 0) return false;
        foreach (Piece.Requirement resource in recipe.m_resources)
        {
            if (resource == null || resource.m_resItem == null || resource.m_amount < 0 || resource.m_amountPerLevel < 0) return false;
            // A requirement with both amounts at zero would make the recipe free.
            if (resource.m_amount == 0 && resource.m_amountPerLevel == 0) return false;
        }
        return true;
    }
}
