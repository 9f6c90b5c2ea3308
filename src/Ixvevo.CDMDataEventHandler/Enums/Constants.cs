/*
 * Holds the fixed strings that describe telemetry events and their originator, and a table of
 * service names to base URLs read once from the application settings of this assembly's own config
 * file. Both are static fields, filled when the class is first used, so a failure while reading
 * the config surfaces as a TypeInitializationException at that first use.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

namespace Ixvevo.CDMDataEventHandler.Enums
{
    public static class Constants
    {
        /// <summary>The version and type of each tracked event, and the originator's id and version.</summary>
        public static readonly Dictionary<string, string> EventProperty = new Dictionary<string, string>
        {
            { "Originator_id", "com.ixvevo.cdm.originator.client" },
            { "Originator_version", "1.0.0" },
            { "sysInfoBase_version", "1.0.0" },
            { "sysInfoBase_type", "com.ixvevo.cdm.event.sysInfoBase.type.sysInfoBase" },
            { "psdrSystemInformation_version", "1.0.0" },
            { "psdrSystemInformation_type", "com.ixvevo.cdm.event.psdrSystemInformation.type.psdrSystemInformation" },
        };

        /// <summary>Service name to base URL, from the "TelemetryServiceUrl.NAME" entries of the program's settings.</summary>
        public static readonly Dictionary<string, string> TelemetryServiceUrlMap = ReadTelemetryServiceUrlMap();

        /// <summary>
        /// Keeps only settings whose key starts with the prefix, compared ordinally so case must
        /// match, and strips the prefix off. For example, a setting TelemetryServiceUrl.Prod with
        /// value V gives the entry Prod → V.
        /// </summary>
        private static Dictionary<string, string> ReadTelemetryServiceUrlMap()
        {
            var map = new Dictionary<string, string>();
            const string prefix = "TelemetryServiceUrl.";
            foreach (KeyValueConfigurationElement setting in ConfigurationManager.OpenExeConfiguration(typeof(Constants).Assembly.Location).AppSettings.Settings)
            {
                if (setting.Key.StartsWith(prefix, StringComparison.Ordinal)) { map[setting.Key.Substring(prefix.Length)] = setting.Value; }
            }
            return map;
        }
    }
}
