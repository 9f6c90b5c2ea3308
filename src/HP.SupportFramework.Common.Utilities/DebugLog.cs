using System;
using System.Configuration;
using System.IO;

namespace HP.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Debug log in the temp folder, written only when the program's settings say IsDebug.
    /// </summary>
    public static class DebugLog
    {
        public enum IndentType { None }

        public static readonly string FilePath = Path.Combine(Path.GetTempPath(), "TelteVelDebug.log");

        public static bool IsDebug { get; } =
            bool.TryParse(ConfigurationManager.OpenExeConfiguration(typeof(DebugLog).Assembly.Location).AppSettings.Settings["IsDebug"]?.Value, out bool isDebug) && isDebug;

        public static void LogDebugMessage(string message, IndentType indentType)
        {
            File.AppendAllText(FilePath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message + Environment.NewLine);
        }
    }
}
