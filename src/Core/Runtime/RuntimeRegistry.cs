using System;
using System.Collections.Generic;

namespace Brivovel.Core.Runtime
{
    /// <summary>
    /// The session's runtime look-ups: prefabs of the active ZNetScene and recipes of the active
    /// ObjectDB, both by exact name. Reset clears both.
    /// </summary>
    internal static class RuntimeRegistry
    {
        internal static readonly PrefabRuntimeIndex Prefabs = new PrefabRuntimeIndex();
        internal static readonly RecipeRuntimeIndex Recipes = new RecipeRuntimeIndex();

        internal static void Reset()
        {
            Prefabs.Clear();
            Recipes.Clear();
        }
    }

    /// <summary>
    /// Exact-name recipe index over ObjectDB.m_recipes. When two recipes share a name, the first
    /// one in the list wins.
    /// </summary>
    internal sealed class RecipeRuntimeIndex
    {
        private readonly Dictionary<string, Recipe> _byName = new Dictionary<string, Recipe>(StringComparer.Ordinal);

        internal void Clear()
        {
            _byName.Clear();
        }

        internal void Rebuild(ObjectDB db)
        {
            Clear();
            if (db == null || db.m_recipes == null)
                return;

            for (int i = 0; i < db.m_recipes.Count; i++)
            {
                Recipe recipe = db.m_recipes[i];
                if (recipe == null || string.IsNullOrEmpty(recipe.name) || _byName.ContainsKey(recipe.name))
                    continue;
                _byName.Add(recipe.name, recipe);
            }
        }
    }
}
