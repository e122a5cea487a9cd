// Stand-in for the BepInEx loader's library, written from this plug-in's calls.
using System;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel
    {
        None = 0,
        Fatal = 1,
        Error = 2,
        Warning = 4,
        Message = 8,
        Info = 16,
        Debug = 32,
        All = Fatal | Error | Warning | Message | Info | Debug
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName)
        {
            return new ManualLogSource(sourceName);
        }
    }

    /// <summary>
    /// Writes each line to the console as "[Level: Source] message".
    /// </summary>
    public class ManualLogSource
    {
        private static readonly object WriteLock = new object();

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void Log(LogLevel level, object data)
        {
            lock (WriteLock)
            {
                // Writes straight to the console. The library's log source only raises an event,
                // and its listeners decide where the line goes.
                Console.WriteLine("[" + level + ": " + SourceName + "] " + data);
            }
        }

        public void LogFatal(object data)
        {
            Log(LogLevel.Fatal, data);
        }

        public void LogError(object data)
        {
            Log(LogLevel.Error, data);
        }

        public void LogWarning(object data)
        {
            Log(LogLevel.Warning, data);
        }

        public void LogInfo(object data)
        {
            Log(LogLevel.Info, data);
        }

        public void LogDebug(object data)
        {
            Log(LogLevel.Debug, data);
        }
    }
}
