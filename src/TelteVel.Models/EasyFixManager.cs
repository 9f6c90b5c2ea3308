/*
 * Registers two audio diagnostics, one for playback and one for recording, keyed by their type. It
 * runs a requested diagnostic when the installed Windows version and build allow it. The
 * constructor first reads the script timeout from the registry, creating the value with a default
 * when it is absent, and passes it to each diagnostic. Run checks support through
 * IsEasyFixSupported, then either calls the diagnostic's own Run or returns a report carrying only
 * its version error message.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Threading;
using Microsoft.Win32;
using HP.SupportFramework.Common.Utilities;


namespace TelteVel.Models
{
    internal class AudioPlayerDiagnostic : EasyFixCab
    {
        public AudioPlayerDiagnostic(CancellationToken cancellationToken, double timeout)
        {
            _easyFixType = EasyFixType.AudioPlayerDiagnostic;
            // _cabName is assigned twice. "Audio" builds the package path under the system
            // diagnostics folder, and the next value becomes the Name and the answer file prefix,
            // giving AudioPlayerAnswerFile.xml.
            _cabName = "Audio"; _cabPath = _systemDiagnosticsPath + _cabName;
            _cabName = "AudioPlayer"; _cabAnswerFile = _cabName + _answerFile;
            _cabUserInteractionRequired = false;
            _cabSupportedWindowsVersion = SupportedWindowsVersion.Windows7;
            _cabSupportedWindowsBuild = WindowsSpecificBuildRequired.NotRequired;
            _windowsVersionErrorMessage = CommonUtils.GetTranslationFor("AC_Easy_Fix_Windows_7_Higher_Supported");
            _cabResultReport = null;
            _cancellationToken = cancellationToken;
            Timeout = timeout;
            // Render endpoints are the targets of the volume fixes for playback.
            DataFlow = EDataFlow.eRender;
        }
    }

    internal class AudioRecorderDiagnostic : EasyFixCab
    {
        public AudioRecorderDiagnostic(CancellationToken cancellationToken, double timeout)
        {
            _easyFixType = EasyFixType.AudioRecorderDiagnostic;
            _cabName = "Audio"; _cabPath = _systemDiagnosticsPath + _cabName;
            // Same layout as the playback diagnostic, with AudioRecorder as the name and capture
            // endpoints as the volume fix targets.
            _cabName = "AudioRecorder"; _cabAnswerFile = _cabName + _answerFile;
            _cabUserInteractionRequired = false;
            _cabSupportedWindowsVersion = SupportedWindowsVersion.Windows7;
            _cabSupportedWindowsBuild = WindowsSpecificBuildRequired.NotRequired;
            _windowsVersionErrorMessage = CommonUtils.GetTranslationFor("AC_Easy_Fix_Windows_7_Higher_Supported");
            _cabResultReport = null;
            _cancellationToken = cancellationToken;
            Timeout = timeout;
            DataFlow = EDataFlow.eCapture;
        }
    }
    
    public class EasyFixManager
    {
        /// <summary>
        /// Timeout in seconds, used when the registry value is absent or cannot be read.
        /// </summary>
        private const double _defaultTimeout = 180.0;

        public  double Timeout                                                     { get; set; }

        private Dictionary<EasyFixType, IEasyFixCab> _easyFixCabs = new Dictionary<EasyFixType,IEasyFixCab>();

        /// <summary>
        /// Timeout must be read before the diagnostics are built, because each one copies it. An
        /// exception partway through leaves the dictionary with only the entries added so far.
        /// </summary>
        public EasyFixManager(CancellationToken cancellationToken)
        {
            IEasyFixCab easyFix = null;
            try
            {
                GetTimeoutDefinition();

                _easyFixCabs.Clear();

                easyFix = new AudioPlayerDiagnostic(cancellationToken, Timeout);
                _easyFixCabs[easyFix.Type] = easyFix;

                easyFix = new AudioRecorderDiagnostic(cancellationToken, Timeout);
                _easyFixCabs[easyFix.Type] = easyFix;
            }
            catch (Exception e) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception creating EasyFixManager: " + e.Message, DebugLog.IndentType.None); } }
        }        

        private void GetTimeoutDefinition()
        {
            try
            {
                string hklmPath = "HKEY_LOCAL_MACHINE\\",
                       regPath  = "SOFTWARE\\" + HPSACommon.Set64BitPath() + CommonUtils.GetHPPath() + "\\ZalneTo\\Resources\\TelteVel";

                object timeoutValue = Registry.GetValue(hklmPath + regPath, "EasyfixScriptsTimeoutInSeconds", null);
                if (timeoutValue == null)
                {
                    // Writes the default back so later runs find it, which needs write access. If
                    // the key itself is missing, OpenSubKey returns null, the call throws, and the
                    // catch falls back to the default.
                    using (RegistryKey timeoutKey = Registry.LocalMachine.OpenSubKey(regPath, true)) { timeoutKey.SetValue("EasyfixScriptsTimeoutInSeconds", _defaultTimeout); }
                    timeoutValue = _defaultTimeout;
                }

                Timeout = Convert.ToDouble(timeoutValue);
            }
            catch (Exception e) 
            { 
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetTimeoutDefinition(): " + e.Message, DebugLog.IndentType.None); }
                Timeout = _defaultTimeout;
            }
        }

        /// <summary>
        /// Returns true on every path, so the outcome is in the report. The report stays null when
        /// the diagnostic's own Run returns false.
        /// </summary>
        public bool Run(EasyFixType easyFixType, out EasyFixResultReport easyFixResultReport)
        {
            bool success = true;
            easyFixResultReport = null;
            try
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Enter bool Run() => " + easyFixType.ToString(), DebugLog.IndentType.None); }

                if (IsEasyFixSupported(easyFixType))
                {
                    if (_easyFixCabs[easyFixType].Run()) { easyFixResultReport = _easyFixCabs[easyFixType].GetResults(); }
                }
                else
                {
                    // An unsupported type gets a new report holding only the translated version
                    // message.
                    easyFixResultReport = new EasyFixResultReport();
                    easyFixResultReport.WindowsVersionError = _easyFixCabs[easyFixType].WindowsVersionErrorMessage;
                }
            }
            catch (Exception e) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in bool Run(): " + e.Message, DebugLog.IndentType.None); } }

            return success;
        }

        /// <summary>
        /// Example: a ProductName of "Windows 8.1 Pro" keeps its first two words, "Windows 8.1".
        /// Splitting that on space, dot and hyphen gives 8 as the second field. That number and
        /// CurrentBuildNumber must each be at least the enum values the diagnostic declares. A
        /// one-word ProductName, a non-numeric field or an unregistered type throws and yields
        /// false.
        /// </summary>
        public bool IsEasyFixSupported(EasyFixType easyFixType)
        {
            bool isSupported = false;
            try
            {
                // get the windows version
                using RegistryKey currentVersionKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
                String   buildNumber = currentVersionKey.GetValue("CurrentBuildNumber").ToString();
                string[] osVersion   = currentVersionKey.GetValue("ProductName").ToString().Split(" ".ToCharArray());
                string   version     = osVersion[0] + " " + osVersion[1];
                uint     windowsBuild = uint.Parse(buildNumber);

                if ((uint)_easyFixCabs[easyFixType].GetSupportedWindowsVersion <= uint.Parse(version.Split(" .-".ToCharArray())[1]) &&
                     (uint)_easyFixCabs[easyFixType].GetSupportedWindowsBuild   <= windowsBuild)
                {
                    isSupported = true;
                }
            }
            catch (Exception e) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in bool IsEasyFixSupported(): " + e.Message, DebugLog.IndentType.None); } }

            return isSupported;
        }
    }
}
