/*
 * Keeps per-id diagnostics about generated alchemy assets in five static, ordinally keyed
 * collections: missing templates with the prefabs that asked for them, generation failures,
 * templates that fell back to runtime metadata, visual shader fallbacks, and icon failures. Record
 * methods ignore null or empty ids. The entry properties expose the collections for reporting, and
 * Reset empties all five.
 */
using System.Collections.Generic;

namespace Brivovel.Alchemy
{
 internal static class AlchemyGeneratedAssetState
 {
  /// <summary>
  /// Maps a template id to the set of prefab ids that requested it. The set stays empty when no
  /// target was given.
  /// </summary>
  private static readonly Dictionary<string, HashSet<string>> MissingTemplates = new Dictionary<string, HashSet<string>>(System.StringComparer.Ordinal);
  private static readonly Dictionary<string, string> Failures = new Dictionary<string, string>(System.StringComparer.Ordinal);
  private static readonly HashSet<string> RuntimeMetadataFallbackTemplates = new HashSet<string>(System.StringComparer.Ordinal);
  private static readonly Dictionary<string, string> VisualShaderFallbacks = new Dictionary<string, string>(System.StringComparer.Ordinal);
  private static readonly Dictionary<string, string> IconFailures = new Dictionary<string, string>(System.StringComparer.Ordinal);

  /// <summary>
  /// These return the underlying collections, not copies, so they show later records. Changing a
  /// collection while it is being enumerated makes the enumerator throw.
  /// </summary>
  internal static IEnumerable<KeyValuePair<string, HashSet<string>>> MissingTemplateEntries => MissingTemplates;
  internal static IEnumerable<KeyValuePair<string, string>> FailureEntries => Failures;
  internal static IEnumerable<string> RuntimeMetadataFallbackEntries => RuntimeMetadataFallbackTemplates;
  internal static IEnumerable<KeyValuePair<string, string>> VisualShaderFallbackEntries => VisualShaderFallbacks;
  internal static IEnumerable<KeyValuePair<string, string>> IconFailureEntries => IconFailures;

  internal static void RecordMissingTemplate(string templateId, string targetPrefabId)
  {
   if (string.IsNullOrEmpty(templateId)) return;
   // The template is registered even when targetPrefabId is empty, so it still appears among the
   // entries.
   if (!MissingTemplates.TryGetValue(templateId, out var targets)) { targets = new HashSet<string>(System.StringComparer.Ordinal); MissingTemplates.Add(templateId, targets); }
   if (!string.IsNullOrEmpty(targetPrefabId)) targets.Add(targetPrefabId);
  }

  internal static void RecordGenerationFailure(string prefabId, string reason)
  {
   if (string.IsNullOrEmpty(prefabId)) return;
   // For a repeated prefab id the last reason wins, and a null reason is stored as an empty
   // string.
   Failures[prefabId] = reason ?? string.Empty;
  }

  internal static void RecordRuntimeMetadataFallback(string templateId)
  {
   if (!string.IsNullOrEmpty(templateId)) RuntimeMetadataFallbackTemplates.Add(templateId);
  }

  internal static void RecordVisualShaderFallback(string prefabId, string reason)
  {
   if (string.IsNullOrEmpty(prefabId)) return;
   VisualShaderFallbacks[prefabId] = reason ?? string.Empty;
  }

  internal static void RecordIconFailure(string prefabId, string reason)
  {
   if (string.IsNullOrEmpty(prefabId)) return;
   IconFailures[prefabId] = reason ?? string.Empty;
  }

  internal static void ClearIconFailure(string prefabId)
  {
   if (!string.IsNullOrEmpty(prefabId)) IconFailures.Remove(prefabId);
  }

  internal static void Reset()
  {
   MissingTemplates.Clear();
   Failures.Clear();
   RuntimeMetadataFallbackTemplates.Clear();
   VisualShaderFallbacks.Clear();
   IconFailures.Clear();
  }
 }
}
