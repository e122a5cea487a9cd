/*
 * Exposes the terrain path-assistance entry points without any behaviour: every counter reports 0,
 * the reset, registration and ObjectDB hooks do nothing, and ClassifyConfiguredPaint returns -1
 * for any colour.
 */
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Features.Terrain
{
    internal static class PathsideAssistanceService
    {
        internal enum TravelClass
        {
            None = 0,
            Dirt = 1,
            Paved = 2
        }

        internal static int GeneratedWide { get { return 0; } }
        internal static int GeneratedPaintOnly { get { return 0; } }
        internal static int GeneratedMixedPaints { get { return 0; } }

        internal static void Reset() {}

        internal static void RegisterRuntimePrefabs(
            ZNetScene scene,
            PrefabRegistrationService.Session registration) {}

        internal static void ApplyObjectDb(ObjectDB db) {}

        /// <summary>
        /// -1 lies outside the TravelClass values 0 to 2.
        /// </summary>
        internal static int ClassifyConfiguredPaint(Color mask)
        {
            return -1;
        }
    }

    internal sealed class MixedTerrainPaintBehaviour : MonoBehaviour
    {
        internal static void ResetDiagnostics() {}
    }
}
