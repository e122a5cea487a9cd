/*
 * Tracks which reagents and formulas a player has learned as flags in the player's m_customData,
 * under prefixed keys whose strings Key memoizes for each kind. A lookup counts an entry as known
 * only when its value is exactly "1". The Learn methods create m_customData when it is null and
 * write that value.
 */
using System;
using System.Collections.Generic;

namespace Brivovel.Alchemy
{
 internal static class AlchemyKnowledgeStore
 {
  private static readonly Dictionary<string, string> ReagentKeys = new Dictionary<string, string>(StringComparer.Ordinal);
  private static readonly Dictionary<string, string> FormulaKeys = new Dictionary<string, string>(StringComparer.Ordinal);
  private const string ReagentPrefix = "norlazo_alchemy_research.";
  private const string FormulaPrefix = "norlazo_alchemy_formula.";
  /// <summary>
  /// Past this many ids the cache stops growing. Later keys are rebuilt on each call, giving the
  /// same string, e.g. "x" becomes "norlazo_alchemy_formula.x".
  /// </summary>
  private const int MaxCachedKeys = 1024;

  /// <summary>
  /// Returns the cached key when there is one, otherwise joins prefix and id. Each kind has its own
  /// cache and prefix, so a reagent and a formula with the same id get different keys.
  /// </summary>
  private static string Key(Dictionary<string, string> cache, string prefix, string id)
  {
   if (cache.TryGetValue(id, out var key)) return key;
   key = prefix + id;
   if (cache.Count < MaxCachedKeys) cache.Add(id, key);
   return key;
  }

  internal static void ResetCache() { ReagentKeys.Clear(); FormulaKeys.Clear(); }

  /// <summary>
  /// Returns false for a null player, missing data or an empty id before Key is reached, so those
  /// inputs never add to the cache.
  /// </summary>
  internal static bool IsReagentKnown(Player player, string prefabId)
   => player != null && player.m_customData != null && !string.IsNullOrEmpty(prefabId) && player.m_customData.TryGetValue(Key(ReagentKeys, ReagentPrefix, prefabId), out var v) && v == "1";

  internal static bool IsFormulaKnown(Player player, string formulaId)
   => player != null && player.m_customData != null && !string.IsNullOrEmpty(formulaId) && player.m_customData.TryGetValue(Key(FormulaKeys, FormulaPrefix, formulaId), out var v) && v == "1";

  internal static void LearnFormula(Player player, string formulaId)
  {
   if (player == null || string.IsNullOrEmpty(formulaId)) return;
   if (player.m_customData == null) player.m_customData = new Dictionary<string, string>();
   player.m_customData[Key(FormulaKeys, FormulaPrefix, formulaId)] = "1";
  }

  internal static void LearnReagent(Player player, string prefabId)
  {
   if (player == null || string.IsNullOrEmpty(prefabId)) return;
   if (player.m_customData == null) player.m_customData = new Dictionary<string, string>();
   player.m_customData[Key(ReagentKeys, ReagentPrefix, prefabId)] = "1";
  }
 }
}
