using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Equipment;

/// <summary>
/// Logging facade for the equipment module.
/// </summary>
internal static class EquipmentLog
{
    /// <summary>
    /// Info goes through the "Equipment" diagnostic channel, while Warning and Error are passed on
    /// unfiltered.
    /// </summary>
    internal static void Info(string message) => ModLog.DiagnosticInfo("Equipment", message);
    internal static void Warning(string message) => ModLog.Warning(message);
    internal static void Error(string message) => ModLog.Error(message);

    /// <summary>Category-filtered lines, written only when full diagnostics are enabled.</summary>
    internal static void Debug(string category, string message)
    {
        // Nothing reaches ModLog unless full diagnostics are enabled.
        if (!UnboundConfig.FullDiagnosticsEnabled) return;
        ModLog.Debug(category, message);
    }

    internal static void Verbose(string category, string message)
    {
        if (!UnboundConfig.FullDiagnosticsEnabled) return;
        ModLog.Verbose(category, message);
    }
}
