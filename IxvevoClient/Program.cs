/*
 * Command-line front end: the first argument picks one of four actions, and the argument count
 * must match exactly. Otherwise the usage text is printed and the exit code is 1. translate prints
 * a lookup result. easyfix runs the audio player or recorder troubleshooter and prints its report.
 * driver prints the result of an audio driver update. telemetry sets up the shared event tracker
 * with five values and then sends. A matched action returns 0 once its calls come back.
 */
using System;
using System.Threading;
using HP.SupportFramework.Common.Utilities;
using Ixvevo.CDMDataEventHandler.Tracker;
using TelteVel.Models;

namespace IxvevoClient
{
    internal static class Program
    {
        private const string Usage = "usage: IxvevoClient translate KEY | easyfix player|recorder | driver | telemetry VERSION DEPLOYED-UUID SERVICE-VERSION SYSTEM-UUID OS";

        private static int Main(string[] args)
        {
            // With no arguments the command is the empty string, which matches no branch and so
            // ends in the usage text.
            string command = args.Length > 0 ? args[0] : "";
            if (command == "translate" && args.Length == 2)
            {
                // A null lookup prints a placeholder instead of an empty line.
                Console.WriteLine(CommonUtils.GetTranslationFor(args[1]) ?? "(no translation)");
            }
            else if (command == "easyfix" && args.Length == 2 && (args[1] == "player" || args[1] == "recorder"))
            {
                // player maps to AudioPlayerDiagnostic; the only other value that passed the
                // check, recorder, maps to AudioRecorderDiagnostic. CancellationToken.None means
                // nothing here can cancel the run, and the report comes back through the out
                // parameter.
                new EasyFixManager(CancellationToken.None).Run(args[1] == "player" ? EasyFixType.AudioPlayerDiagnostic : EasyFixType.AudioRecorderDiagnostic, out EasyFixResultReport report);
                PrintReport(report);
            }
            else if (command == "driver" && args.Length == 1)
            {
                Console.WriteLine(new AudioDeviceDriver().UpdateDriver());
            }
            else if (command == "telemetry" && args.Length == 6)
            {
                // The arguments go on in usage order (VERSION, DEPLOYED-UUID, SERVICE-VERSION,
                // SYSTEM-UUID, OS). Initialization comes first, on the same shared tracker
                // instance that SendTelemetry then uses.
                EventTracker.GetInstance().InitializeTelemetry(args[1], args[2], args[3], args[4], args[5]);
                EventTracker.GetInstance().SendTelemetry();
                Console.WriteLine("telemetry sent");
            }
            else
            {
                Console.WriteLine(Usage);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Prints only the version error when one is set. Otherwise it prints every root cause and
        /// then every fix, one per line, e.g. "Root cause: X (detected: True, resolved: False)".
        /// </summary>
        private static void PrintReport(EasyFixResultReport report)
        {
            if (report == null) { Console.WriteLine("No report."); return; }
            if (report.WindowsVersionError != null) { Console.WriteLine("Windows version error: " + report.WindowsVersionError); return; }
            foreach (RootCause rootCause in report.RootCauses)
            {
                Console.WriteLine("Root cause: " + rootCause.Name + " (detected: " + rootCause.Detected + ", resolved: " + rootCause.Resolved + ")");
            }
            foreach (string fix in report.Fixes) { Console.WriteLine("Fix: " + fix); }
        }
    }
}
