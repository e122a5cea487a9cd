/*
 * Routes the mod's log messages to a BepInEx ManualLogSource once Initialize has supplied one, and
 * otherwise to Unity's Debug log with a "[RalneZo] " tag. Info, Debug, Verbose and the Diagnostic
 * methods are dropped unless UnboundConfig.FullDiagnosticsEnabled is set, while Warning and Error
 * always log. Most messages pass through Normalize, which strips known leading prefixes. The Once
 * variants share one lock-guarded key set, so a given key logs a single time until Reset clears
 * both that set and the logger.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;

namespace Brivovel.Core.Diagnostics
{
    /// <summary>
    /// Единый вход логирования.
    ///
    /// Известные префиксы мода удаляются из сообщений, чтобы не дублировать
    /// префикс источника, который BepInEx уже добавляет в строки лога.
    /// </summary>
    internal static class ModLog
    {
        /// <summary>
        /// Keys already logged by the Once methods; the comparison is ordinal, so "Key" and "key"
        /// count as different keys.
        /// </summary>
        private static readonly HashSet<string> OnceKeys = new HashSet<string>(StringComparer.Ordinal);
        private static readonly object OnceLock = new object();

        /// <summary>
        /// Null until Initialize is called with a logger, and null again after Reset; while it is
        /// null, every method falls back to UnityEngine.Debug.
        /// </summary>
        private static ManualLogSource _logger;

        internal static void Initialize(ManualLogSource logger)
        {
            // A null argument is ignored rather than clearing the current logger, so only Reset
            // clears it.
            if (logger != null)
                _logger = logger;
        }

        /// <summary>
        /// Сбрасывает ключи однократных сообщений и отключает текущий логгер.
        /// </summary>
        internal static void Reset()
        {
            lock (OnceLock)
                OnceKeys.Clear();
            // After this, messages go to UnityEngine.Debug with the fallback tag until Initialize
            // is called again.
            _logger = null;
        }

        internal static void Info(string message)
        {
            if (!Brivovel.Core.Configuration.UnboundConfig.FullDiagnosticsEnabled) return;
            message = Normalize(message);
            if (_logger != null)
                _logger.LogInfo(message);
            else
                UnityEngine.Debug.Log(FallbackPrefix(message));
        }

        internal static void Warning(string message)
        {
            message = Normalize(message);
            if (_logger != null)
                _logger.LogWarning(message);
            else
                UnityEngine.Debug.LogWarning(FallbackPrefix(message));
        }

        internal static void Error(string message)
        {
            message = Normalize(message);
            if (_logger != null)
                _logger.LogError(message);
            else
                UnityEngine.Debug.LogError(FallbackPrefix(message));
        }

        internal static void Debug(string category, string message)
        {
            if (!Brivovel.Core.Configuration.UnboundConfig.FullDiagnosticsEnabled) return;
            var text = FormatCategory(category, Normalize(message));
            if (_logger != null)
                _logger.LogDebug(text);
            else
                UnityEngine.Debug.Log(FallbackPrefix(text));
        }

        internal static void Verbose(string category, string message)
        {
            if (!Brivovel.Core.Configuration.UnboundConfig.FullDiagnosticsEnabled) return;
            // The "[Verbose] " tag is added before Debug normalizes the text, so Normalize sees
            // the tag at the start and leaves any mod prefix that follows it in place.
            Debug(category, "[Verbose] " + message);
        }

        /// <summary>Информативная диагностика, только при включённой полной диагностике.</summary>
        internal static void DiagnosticInfo(string category, string message)
        {
            if (!Brivovel.Core.Configuration.UnboundConfig.FullDiagnosticsEnabled) return;
            Debug(category, message);
        }

        internal static void DiagnosticWarning(string category, string message)
        {
            if (!Brivovel.Core.Configuration.UnboundConfig.FullDiagnosticsEnabled) return;
            // The category is formatted first, so Normalize inside Warning sees the "[category] "
            // text rather than the start of the message; with an empty category the message is
            // normalized as usual.
            Warning(FormatCategory(category, message));
        }

        internal static void DebugOnce(string key, string category, string message)
        {
            // The flag is tested first so that a suppressed call does not use up the key. The
            // "debug:" namespace keeps these keys apart from WarningOnce and ErrorOnce keys, and a
            // null key becomes "debug:", which is non-empty and so still logs only once.
            if (!Brivovel.Core.Configuration.UnboundConfig.FullDiagnosticsEnabled || !TryRegisterOnce("debug:" + (key ?? string.Empty))) return;
            Debug(category, message);
        }

        internal static void WarningOnce(string key, string message)
        {
            // A null or empty key is never registered, so WarningOnce("", m) logs on every call,
            // just like Warning.
            if (!TryRegisterOnce(key)) return;
            Warning(message);
        }

        internal static void ErrorOnce(string key, string message)
        {
            if (!TryRegisterOnce(key)) return;
            Error(message);
        }

        private static bool TryRegisterOnce(string key)
        {
            // Add returns false when the key is already present, which suppresses the repeat; the
            // lock lets several threads register keys at the same time.
            if (string.IsNullOrEmpty(key)) return true;
            lock (OnceLock)
                return OnceKeys.Add(key);
        }

        private static string FormatCategory(string category, string message)
        {
            if (string.IsNullOrEmpty(category))
                return message ?? string.Empty;
            return "[" + category + "] " + (message ?? string.Empty);
        }

        private static string FallbackPrefix(string message)
        {
            return "[RalneZo] " + (message ?? string.Empty);
        }

        private static string Normalize(string message)
        {
            // Null and empty input both become an empty string, so the logger never receives null.
            if (string.IsNullOrEmpty(message)) return string.Empty;
            // Each prefix is stripped at most once, in this order. "[RalneZo] [Brivovel] x"
            // becomes "x", but "[Brivovel] [RalneZo] x" becomes "[RalneZo] x".
            var value = message.TrimEnd();
            value = StripPrefix(value, "[RalneZo] ");
            value = StripPrefix(value, "RalneZo: ");
            value = StripPrefix(value, "[BrivovelArsenal] ");
            value = StripPrefix(value, "[Brivovel] ");
            value = StripPrefix(value, "Amazing Nature: ");
            return value;
        }

        private static string StripPrefix(string value, string prefix)
        {
            return value.StartsWith(prefix, StringComparison.Ordinal)
                ? value.Substring(prefix.Length)
                : value;
        }
    }
}
