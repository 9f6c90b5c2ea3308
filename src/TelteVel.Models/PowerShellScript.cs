using System;
using System.IO;
using System.Management.Automation;
using System.Threading;
using HP.SupportFramework.Common.Utilities;

namespace TelteVel.Models
{
    /// <summary>
    /// Runs a troubleshooting pack unattended with its answer file, writing the results into a
    /// working folder of its own.
    /// </summary>
    internal class PowerShellScript
    {
        private readonly EasyFixCab _cab;

        /// <summary>A folder under the temp folder, ending with the separator.</summary>
        public string WorkingFolder { get; private set; }

        public PowerShellScript(EasyFixCab cab)
        {
            _cab = cab;
            WorkingFolder = Path.Combine(Path.GetTempPath(), "TelteVel", cab.Name) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(WorkingFolder);
        }

        /// <summary>
        /// True when the pack ends without errors within the cab's timeout; on time-out or
        /// cancellation the script is stopped and the result is false.
        /// </summary>
        public bool Run(CancellationToken cancellationToken)
        {
            using (PowerShell powerShell = PowerShell.Create())
            {
                powerShell.AddCommand("Get-TroubleshootingPack").AddParameter("Path", _cab.Path)
                          .AddCommand("Invoke-TroubleshootingPack").AddParameter("AnswerFile", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _cab.AnswerFile))
                                                                   .AddParameter("Result", WorkingFolder).AddParameter("Unattended");

                IAsyncResult invocation = powerShell.BeginInvoke();
                WaitHandle.WaitAny(new[] { invocation.AsyncWaitHandle, cancellationToken.WaitHandle }, TimeSpan.FromSeconds(_cab.Timeout));
                if (!invocation.IsCompleted)
                {
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Stopping the " + _cab.Name + " troubleshooter: timed out or cancelled.", DebugLog.IndentType.None); }
                    powerShell.Stop();
                    return false;
                }
                return !powerShell.HadErrors;
            }
        }
    }
}
