using System;
using System.Collections.Generic;

namespace Brivovel.Core.Diagnostics
{
    /// <summary>
    /// Handles a failing CircleProjector.CreateSegments: the failure is counted and logged once per
    /// object name, and swallowed so the projector's owner keeps working without its ring.
    /// </summary>
    internal static class CircleProjectorDiagnosticsService
    {
        private static readonly HashSet<string> Reported = new HashSet<string>(StringComparer.Ordinal);
        private static int _failures;

        /// <summary>
        /// Returns the exception for Harmony to rethrow, or null to suppress it. No exception
        /// gives null.
        /// </summary>
        internal static Exception HandleFailure(CircleProjector projector, Exception exception)
        {
            if (exception == null) return null;
            _failures++;
            string name = projector != null ? projector.name : "(null)";
            if (Reported.Add(name ?? string.Empty))
            {
                ModLog.Warning("[Diagnostics] CircleProjector.CreateSegments failed on '" + name + "' and was suppressed (" +
                    _failures + " failure(s) this session): " + exception.GetBaseException().Message);
            }
            return null;
        }

        internal static void Reset()
        {
            Reported.Clear();
            _failures = 0;
        }
    }
}
