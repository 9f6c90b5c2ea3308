/*
 * Appends timestamped lines of the form "time LEVEL text" to one file in the temp folder. Every
 * helper goes through Write, whose lock keeps lines from this process's threads from interleaving;
 * it does nothing between processes.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Ixvevo.CDMDataEventHandler.Utils
{
    /// <summary>
    /// Telemetry log in the temp folder.
    /// </summary>
    public static class LoggerUtil
    {
        public static readonly string FilePath = Path.Combine(Path.GetTempPath(), "IxvevoCDMDataEventHandler.log");
        private static readonly object _lock = new object();

        /// <summary>
        /// The compiler fills in the caller's member name, so LogEntry() called inside
        /// SendTelemetry writes "ENTRY SendTelemetry".
        /// </summary>
        public static void LogEntry([CallerMemberName] string method = "") { Write("ENTRY", method); }
        public static void LogExit([CallerMemberName] string method = "") { Write("EXIT", method); }
        public static void LogInfo(string message) { Write("INFO", message); }
        public static void LogError(string message) { Write("ERROR", message); }
        public static void LogException(Exception ex) { Write("EXCEPTION", ex.ToString()); }

        private static void Write(string level, string message)
        {
            // File errors, such as a locked file, are not caught and reach the caller.
            lock (_lock) { File.AppendAllText(FilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + level + " " + message + Environment.NewLine); }
        }
    }
}
