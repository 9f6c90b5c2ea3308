/*
 * Runs EasyFixManager troubleshooters against an audio state written as JSON to audio.json, then
 * reads the state back to see which endpoints and sessions changed. In the shared Audio fixture,
 * the muted render endpoint has volume 0.8 and a muted session at 0.1. The muted capture endpoint
 * has volume 0.1 and an unmuted session at 0.1, so the player and recorder fixes can be told
 * apart. Other tests cover an older Windows product name, nothing to resolve, a missing answer
 * file and the timeout setting.
 */
using System.IO;
using System.Linq;
using System.Threading;
using CoreAudio;
using Microsoft.Win32;
using TelteVel.Models;
using Xunit;

namespace IxvevoClient.Tests
{
    public class EasyFixTests
    {
        private const string Audio =
            "{ 'endpoints': [ { 'name': 'Speakers', 'flow': 'render', 'mute': true, 'volume': 0.8, 'sessions': [ { 'name': 'Player', 'mute': true, 'volume': 0.1 } ] }," +
            "                 { 'name': 'Microphone', 'flow': 'capture', 'mute': true, 'volume': 0.1, 'sessions': [ { 'name': 'Recorder', 'mute': false, 'volume': 0.1 } ] } ] }";

        public EasyFixTests() { TestState.Reset(); }

        /// <summary>
        /// Run hands back its report through an out parameter and its return value is ignored here;
        /// the report may be null, as two tests expect.
        /// </summary>
        private static EasyFixResultReport Run(EasyFixType type, string audio = Audio)
        {
            File.WriteAllText(TestState.PathOf("audio.json"), audio);
            new EasyFixManager(CancellationToken.None).Run(type, out EasyFixResultReport report);
            return report;
        }

        private static AudioEndpoint Endpoint(string name) { return AudioState.Load().endpoints.Single(e => e.name == name); }

        [Fact]
        public void PlayerUnmutesAndRaisesTheRenderEndpointAndItsSessions()
        {
            EasyFixResultReport report = Run(EasyFixType.AudioPlayerDiagnostic);

            Assert.False(report.HasErrors);
            Assert.Equal(new[] { "Low volume raised", "Muted device or applications unmuted" }, report.Fixes);
            AudioEndpoint speakers = Endpoint("Speakers");
            Assert.False(speakers.mute);
            Assert.Equal(0.8f, speakers.volume);
            Assert.False(speakers.sessions[0].mute);
            // The session is expected to rise from 0.1 to 0.5 while the endpoint keeps 0.8, and
            // the capture endpoint is left muted.
            Assert.Equal(0.5f, speakers.sessions[0].volume);
            Assert.True(Endpoint("Microphone").mute);
        }

        [Fact]
        public void RecorderTouchesOnlyTheCaptureEndpointAndEnablesADisabledOne()
        {
            // Inserts "'enabled': false" right after the capture flow, so only the microphone
            // starts out disabled.
            EasyFixResultReport report = Run(EasyFixType.AudioRecorderDiagnostic, Audio.Replace("'capture',", "'capture', 'enabled': false,"));

            Assert.Contains(report.RootCauses, rootCause => rootCause.Detected && rootCause.Resolved);
            AudioEndpoint microphone = Endpoint("Microphone");
            Assert.True(microphone.enabled);
            Assert.False(microphone.mute);
            Assert.Equal(0.5f, microphone.volume);
            Assert.Equal(0.5f, microphone.sessions[0].volume);
            AudioEndpoint speakers = Endpoint("Speakers");
            Assert.True(speakers.mute);
            Assert.Equal(0.1f, speakers.sessions[0].volume);
        }

        [Fact]
        public void AnUnsupportedWindowsGivesOnlyTheTranslatedVersionError()
        {
            // Resetting with an older product name is expected to stop the run before any fix, so
            // no root causes are reported and Speakers stays muted.
            TestState.Reset("Windows Vista Business");

            EasyFixResultReport report = Run(EasyFixType.AudioPlayerDiagnostic);

            Assert.Equal("This troubleshooter runs only on Windows 7 or higher.", report.WindowsVersionError);
            Assert.Empty(report.RootCauses);
            Assert.True(Endpoint("Speakers").mute);
        }

        [Fact]
        public void AnUnresolvedRootCauseGivesNoReportAndNoFix()
        {
            // With only a render endpoint there is nothing for the recorder fix to resolve; the
            // test expects a null report and Speakers left muted.
            Assert.Null(Run(EasyFixType.AudioRecorderDiagnostic, "{ 'endpoints': [ { 'name': 'Speakers', 'flow': 'render', 'mute': true } ] }"));
            Assert.True(Endpoint("Speakers").mute);
        }

        [Fact]
        public void AMissingAnswerFileGivesNoReport()
        {
            string answerFile = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "AudioPlayerAnswerFile.xml");
            // The answer file beside the test binaries is moved aside and moved back in finally,
            // so later tests still find it even when the assertion fails.
            File.Move(answerFile, answerFile + ".moved");
            try { Assert.Null(Run(EasyFixType.AudioPlayerDiagnostic)); }
            finally { File.Move(answerFile + ".moved", answerFile); }
        }

        [Fact]
        public void TheTimeoutIsReadFromTheRegistryAndWrittenWhereItIsMissing()
        {
            // After Reset empties the key, the first read gives 180 and stores it as the string
            // "180"; a later value written as "42" is read back as 42.
            Assert.Equal(180.0, new EasyFixManager(CancellationToken.None).Timeout);
            Assert.Equal("180", Registry.LocalMachine.OpenSubKey(TestState.ProgramKey).GetValue("EasyfixScriptsTimeoutInSeconds").ToString());

            Registry.LocalMachine.OpenSubKey(TestState.ProgramKey, true).SetValue("EasyfixScriptsTimeoutInSeconds", "42");
            Assert.Equal(42.0, new EasyFixManager(CancellationToken.None).Timeout);
        }
    }
}
