/*
 * Build only logs a one-time diagnostic saying no generated food substitutes are made; _reported
 * suppresses repeats until Reset clears it.
 */
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Crafting
{
    internal static class GeneratedFoodPrefabBuilder
    {
        private static bool _reported;

        internal static void Build()
        {
            if (_reported) return;
            _reported = true;
            ModLog.DiagnosticInfo("Crafting",
                "Generic generated culinary fallback builder is retired; missing authored food/material items are not substituted.");
        }

        internal static void Reset()
        {
            _reported = false;
        }
    }
}
