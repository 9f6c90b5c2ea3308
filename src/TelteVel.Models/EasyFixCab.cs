/*
 * Runs a diagnostic package through a PowerShell script, then repairs low and muted volume on the
 * audio endpoints of the configured data flow. Run hands this object to PowerShellScript and
 * adopts its working folder. If the script succeeds, Run parses ResultReport.xml from that folder,
 * applies the volume fixes and records them in the report, then deletes the result files. Derived
 * classes fill the protected fields in their constructors, and the accessors expose them through
 * IEasyFixCab. Run and both volume fixes catch and log exceptions, so failures show only as false
 * results or an unchanged report.
 */
using System;
using System.IO;
using System.Management;
using System.Threading;
using HP.SupportFramework.Common.Utilities;

namespace TelteVel.Models
{
    internal class EasyFixCab : IEasyFixCab
    {
        #region Members

        protected EasyFixType                  _easyFixType;
        protected string                       _cabName;
        protected string                       _cabPath;
        protected string                       _cabAnswerFile;
        protected bool                         _cabUserInteractionRequired;
        protected SupportedWindowsVersion      _cabSupportedWindowsVersion;
        protected WindowsSpecificBuildRequired _cabSupportedWindowsBuild;
        protected string                       _windowsVersionErrorMessage = "";
        protected EasyFixResultReport          _cabResultReport;
        protected CancellationToken            _cancellationToken;
        /// <summary>
        /// Static initializers run in textual order, so this field must stay above
        /// _systemDiagnosticsPath. Otherwise that path would be built from null and become a
        /// relative path.
        /// </summary>
        protected static string                _diagnosticsPath            = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\diagnostics\\";
        protected static string                _systemDiagnosticsPath      = _diagnosticsPath + "system\\";
        /// <summary>
        /// Suffix appended to a cab name to form its answer file name.
        /// </summary>
        protected static string                _answerFile                 = "AnswerFile.xml";
        private string                         _workingFolder;
        private const int                      _lowLevelVolumeBoundary     = 20;  /* I chose 20% because there is an issue that the sound gets corrupted.
                                                                                   * It doesn't go lower than 20% that's why i use it.           */ 

        #endregion Members

        #region Accessors

        public double Timeout  { get; set; }

        /// <summary>
        /// Null until Run has parsed a result report. A later failed script run leaves the previous
        /// report in place.
        /// </summary>
        public EasyFixResultReport GetResults() { return _cabResultReport;  }

        #region IEasyFixCab Elements 
        
        public EasyFixType Type         { get { return _easyFixType;  }  set { _easyFixType = value; } }
        public string      Name         { get { return     _cabName;        } }
        public string      Path         { get { return     _cabPath;        } }
        public string      AnswerFile   { get { return    _cabAnswerFile;   } }
        /// <summary>
        /// Run overwrites this with the script's working folder. ClearResultFiles and the report
        /// path append file names to it directly, so it must end with a path separator.
        /// </summary>
        public string      WorkingFolder {get { return _workingFolder;     }
                                          set { _workingFolder =  value; }
        }
        protected bool ParseResults() { return true; }

        public SupportedWindowsVersion      GetSupportedWindowsVersion      { get {  return _cabSupportedWindowsVersion;    } }
        public WindowsSpecificBuildRequired GetSupportedWindowsBuild        { get {  return _cabSupportedWindowsBuild;      } }
        public string                       WindowsVersionErrorMessage      { get {  return _windowsVersionErrorMessage;    } }
        /// <summary>
        /// Passed, together with a role, to every AudioController that the volume fixes create.
        /// </summary>
        public EDataFlow DataFlow { get; set; }

        #endregion IEasyFixCab Elements 

        #endregion Accessors

        #region Methods

        public EasyFixCab() {}

        /// <summary>
        /// File.Delete does not throw for a missing file, so any of these outputs may be absent. A
        /// missing folder throws, and the caller's catch absorbs that.
        /// </summary>
        protected void ClearResultFiles()
        {
            File.Delete(WorkingFolder + "DebugReport.xml");
            File.Delete(WorkingFolder + "results.xsl");
            File.Delete(WorkingFolder + "ResultReport.xml");
            File.Delete(WorkingFolder + "Registry log.txt");
        }

        /// <summary>
        /// Returns true only when the script succeeds and the parsed report has no errors. The
        /// volume fixes run between parsing and the HasErrors check.
        /// </summary>
        public virtual bool Run()
        {
            bool success = false;

            try
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Enter virtual bool Run() => " + _easyFixType.ToString(), DebugLog.IndentType.None); }

                // PowerShellScript receives this object and supplies the working folder, which
                // must be adopted before the report path below is built.
                PowerShellScript script = new PowerShellScript(this);
                WorkingFolder = script.WorkingFolder;

                // Cancellation is handed to the script through the token stored at construction.
                success = script.Run(_cancellationToken);
                if (success) 
                { 
                    _cabResultReport = new EasyFixResultReport(WorkingFolder + "ResultReport.xml");
                    
                    FixMuteAndLowLevelVolume();
  
                    success = !_cabResultReport.HasErrors; 
                }

                // Runs after a failed script as well, but not when an exception skipped past it.
                ClearResultFiles();
            }
            catch(Exception e) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in virtual bool Run(): " + e.Message, DebugLog.IndentType.None); } }

            return success;
        }

        /// <summary>
        /// Reports whether anything was unmuted. If either the multimedia or the communications
        /// role is muted, both are unmuted. Then every application of each role whose mute state is
        /// true is unmuted; a null state counts as not muted.
        /// </summary>
        private bool MuteVolumeIssueFixed()
        {
            bool wasFixed = false;

            try
            {
                AudioController multimediaAudioController     = new AudioController(DataFlow, ERole.eMultimedia),
                                communicationsAudioController = new AudioController(DataFlow, ERole.eCommunications);

                // Unmute the audio device.
                bool fixMute = multimediaAudioController.GetMasterVolumeMute() || communicationsAudioController.GetMasterVolumeMute();
                if (fixMute)
                {
                    multimediaAudioController.SetMasterVolumeMute(false);
                    communicationsAudioController.SetMasterVolumeMute(false);
                    wasFixed = true;
                }

                // Unmute the audio applications.
                int audioApplicationsGenericCount = multimediaAudioController.GetApplicationsCount();
                for (int index = 0; index < audioApplicationsGenericCount; index++)
                {
                    bool? isMute = multimediaAudioController.GetApplicationMute(index);
                    if (isMute != null && isMute == true)
                    {
                        multimediaAudioController.SetApplicationMute(index, false);
                        wasFixed = true;
                    }
                }

                int audioApplicationsCommunicationsCount = communicationsAudioController.GetApplicationsCount();
                for (int index = 0; index < audioApplicationsCommunicationsCount; index++)
                {
                    bool? isMute = communicationsAudioController.GetApplicationMute(index);
                    if (isMute != null && isMute == true)
                    {
                        communicationsAudioController.SetApplicationMute(index, false);
                        wasFixed = true;
                    }
                }
            }
            catch (Exception e) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception on MuteVolumeIssueFixed() => " + e.Message, DebugLog.IndentType.None); } }

            return wasFixed;
        }

        /// <summary>
        /// Volumes are compared on a 0 to 100 scale: any master or application level from 0 up to
        /// and including the boundary is raised to 50. Example: 15 and 20 become 50, while 21 is
        /// left alone. A null or negative reading fails the comparison and is skipped.
        /// </summary>
        public virtual bool LowLevelVolumeIssueFixed()
        {
            bool wasFixed = false;

            try
            {
                AudioController multimediaAudioController     = new AudioController(DataFlow, ERole.eMultimedia),
                                communicationsAudioController = new AudioController(DataFlow, ERole.eCommunications);

                float? masterVolumeMultimedia = multimediaAudioController.GetMasterVolume(),
                       masterVolumeCommunication = communicationsAudioController.GetMasterVolume();

                // Master volume: fix low values.
                if (masterVolumeMultimedia >= 0.0 && masterVolumeMultimedia <= _lowLevelVolumeBoundary)
                {
                    multimediaAudioController.SetMasterVolume(50.0F);
                    wasFixed = true;
                }

                if (masterVolumeCommunication >= 0.0 && masterVolumeCommunication <= _lowLevelVolumeBoundary)
                {
                    communicationsAudioController.SetMasterVolume(50.0F);
                    wasFixed = true;
                }

                // Application volume.
                int applicationsCountMultimedia      = multimediaAudioController.GetApplicationsCount();
                // The count is read once, so applications that appear during the loop are not
                // visited.
                for (int index = 0; index < applicationsCountMultimedia; index++)
                {
                    float? applicationVolumeLevel = multimediaAudioController.GetApplicationVolume(index);
                    if (applicationVolumeLevel >= 0.0 && applicationVolumeLevel <= _lowLevelVolumeBoundary)
                    {
                        multimediaAudioController.SetApplicationVolume(index, 50.0F);
                        wasFixed = true;
                    }
                }

                int applicationsCountCommunications  = communicationsAudioController.GetApplicationsCount();
                for (int index = 0; index < applicationsCountCommunications; index++)
                {
                    float? applicationVolumeLevel = communicationsAudioController.GetApplicationVolume(index);
                    if (applicationVolumeLevel >= 0.0 && applicationVolumeLevel <= _lowLevelVolumeBoundary)
                    {
                        communicationsAudioController.SetApplicationVolume(index, 50.0F);
                        wasFixed = true;
                    }
                }
            }
            catch (Exception e) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception on LowLevelVolumeIssueFixed() => " + e.Message, DebugLog.IndentType.None); } }

            return wasFixed;
        }

        /// <summary>
        /// Expects _cabResultReport to be set, as Run does just before calling it. A report that
        /// already has errors gets no fixes. Otherwise the low-volume fix runs before the unmute
        /// fix, and each is recorded only when it changed something.
        /// </summary>
        public void FixMuteAndLowLevelVolume()
        {
            if (!_cabResultReport.HasErrors)
            {
                // Low Level Volume fix.
                if (LowLevelVolumeIssueFixed()) { _cabResultReport.FixLowLevelVolumeResult(); }

                // Mute Volume fix.
                if (MuteVolumeIssueFixed()) { _cabResultReport.FixApplicationMuteVolumeResult(); }
            }
        }

        #endregion Methods
    }
}
