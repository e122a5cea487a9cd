using System;
using System.Collections.Generic;

namespace Brivovel.Locations
{
    /// <summary>
    /// Name pools for generated dungeon and cave names, keyed by prefab name or cave pool key
    /// (for example "FenringCave" or "TrollCave"). A key without a pool falls back to the generic
    /// cave name in LocationNameRuntimeService.
    /// </summary>
    internal static class DungeonNameGenList
    {
        internal static readonly Dictionary<string, string[]> dungeonNameList =
            new Dictionary<string, string[]>(StringComparer.Ordinal);
    }
}
