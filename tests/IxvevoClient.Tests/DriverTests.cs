/*
 * Drives AudioDeviceDriver.UpdateDriver with a device list in the shared state folder and checks
 * what it records: one "reinstalled:" line per device in driver.log, and progress or error lines
 * in the debug log. Each test resets the registry and state folder and deletes the debug log
 * first, so the assertions see only that test's output.
 */
using System.IO;
using HP.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using TelteVel.Models;
using Xunit;

namespace IxvevoClient.Tests
{
    public class DriverTests
    {
        public DriverTests()
        {
            TestState.Reset();
            File.Delete(DebugLog.FilePath);
        }

        private static bool UpdateDriver(params string[] devices)
        {
            // Replaces devices.txt with the given descriptions, one per line, before a fresh
            // driver object runs the update.
            File.WriteAllLines(TestState.PathOf("devices.txt"), devices);
            return new AudioDeviceDriver().UpdateDriver();
        }

        [Fact]
        public void EachDeviceIsReinstalledAndLoggedByItsDescription()
        {
            Assert.True(UpdateDriver("High Definition Audio Device", "USB Microphone Array Device"));

            Assert.Equal(new[] { "reinstalled: High Definition Audio Device", "reinstalled: USB Microphone Array Device" },
                File.ReadAllLines(TestState.PathOf("driver.log")));
            string debugLog = File.ReadAllText(DebugLog.FilePath);
            Assert.Contains("Finished installing High Definition Audio Device device driver.", debugLog);
            Assert.Contains("Finished installing USB Microphone Array Device device driver.", debugLog);
        }

        [Fact]
        public void AFailedInstallIsOnlyLogged()
        {
            // The test expects the "!"-prefixed entry to fail and only be logged, while the other
            // device still installs and the overall result stays true.
            Assert.True(UpdateDriver("!Realtek Digital Output Device", "USB Microphone Array Device"));

            Assert.Contains("reinstalled: USB Microphone Array Device", File.ReadAllLines(TestState.PathOf("driver.log")));
            Assert.Contains("Error installing driver. Error = -536870389", File.ReadAllText(DebugLog.FilePath));
        }

        [Fact]
        public void TheForcedFailureGivesFalseAndReinstallsNothing()
        {
            // Reset leaves the program key empty, so this value is the only one there; the test
            // expects it to make the update return false before any device is reinstalled, so
            // driver.log is never created.
            Registry.LocalMachine.OpenSubKey(TestState.ProgramKey, true).SetValue("ForceDriverRepairFailure", 1);

            Assert.False(UpdateDriver("High Definition Audio Device"));

            Assert.False(File.Exists(TestState.PathOf("driver.log")));
        }
    }
}
