/*
 * Reinstalls drivers for the present devices of one device setup class through SetupAPI and
 * newdev.dll. UpdateDriver opens a device information set with SetupDiGetClassDevs and walks it
 * with SetupDiEnumDeviceInfo. For each device it reads the description through
 * GetDeviceDescription, which is used only for logging, and then calls DiInstallDevice. Errors are
 * collected in a list and written to the debug log after the set is destroyed. The boolean result
 * depends only on how the enumeration ended.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using HP.SupportFramework.Common.Utilities;

namespace TelteVel.Models
{
    #region Internal used classes, structures and enums.

    internal class AudioDeviceDriver    //For Windows 7
    {
        /// <summary>
        /// Sentinel that SetupDiGetClassDevs returns on failure. The handle starts with this value,
        /// so both the guard and the final cleanup skip the set when it was never opened.
        /// </summary>
        private static IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        /// <summary>
        /// Win32 code that SetupDiEnumDeviceInfo reports once the index passes the last device. It
        /// is the only loop ending that UpdateDriver counts as success.
        /// </summary>
        private static int ERROR_NO_MORE_ITEMS = 259;
        /// <summary>
        /// The registry property code of the device description (SPDRP_DEVICEDESC).
        /// </summary>
        private const UInt32 DeviceDescription = 0;

        /// <summary>
        /// Flag for SetupDiGetClassDevs that limits the set to devices currently present in the
        /// system.
        /// </summary>
        private const int DIGCF_PRESENT = 0x00000002;
        /// <summary>
        /// Win32 code telling GetDeviceDescription that the buffer was too small and that
        /// RequiredSize holds the needed size.
        /// </summary>
        private const int ERROR_INSUFFICIENT_BUFFER = 0x7A;

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, UInt32 flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVINFO_DATA
        {
            public UInt32 cbSize;
            public Guid ClassGuid;
            public UInt32 DevInst;
            public IntPtr Reserved;
        }

        [DllImport("setupapi.dll", SetLastError = true)]
        internal static extern bool SetupDiEnumDeviceInfo(IntPtr DeviceInfoSet, UInt32 MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool SetupDiGetDeviceRegistryProperty(IntPtr DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, UInt32 Property, out UInt32 PropertyRegDataType, StringBuilder PropertyBuffer, Int32 PropertyBufferSize, out Int32 RequiredSize);

        [DllImport("newdev.dll", SetLastError = true)]
        internal static extern bool DiInstallDevice(IntPtr hParent, IntPtr lpInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, IntPtr DriverInfoData, UInt32 Flags, ref bool NeedReboot);

        /// <summary>
        /// Setup class GUID that filters the device set opened in UpdateDriver. It is passed by
        /// reference.
        /// </summary>
        Guid _AudioDevicesGUID = new Guid("{4d36e96c-e325-11ce-bfc1-08002be10318}");

        #endregion 

        #region Driver Installation methods.
        public AudioDeviceDriver() { }

        /// <summary>
        /// Reads a device description in two calls. The first call uses a small buffer; on
        /// ERROR_INSUFFICIENT_BUFFER the buffer is grown to the reported size and the call is
        /// repeated. Any other failure, or a failing second call, yields a fixed placeholder text,
        /// so the out value is never null.
        /// </summary>
        private void GetDeviceDescription(IntPtr audioDeviceHandler, ref SP_DEVINFO_DATA deviceInfo, out string deviceDescription)
        {
            StringBuilder descriptionBuffer = new StringBuilder("");

            uint propertyType = 0;
            int requiredSize = 0;

            // The first call uses the empty builder's default capacity, so a longer description
            // fails here with ERROR_INSUFFICIENT_BUFFER.
            bool getPropertyResult = SetupDiGetDeviceRegistryProperty(audioDeviceHandler, ref deviceInfo, DeviceDescription, out propertyType,
                                                         descriptionBuffer, descriptionBuffer.Capacity, out requiredSize);
            if (getPropertyResult == false && Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
            {
                // Growing the capacity to RequiredSize lets the second call pass that same number
                // as the buffer size.
                descriptionBuffer.Capacity = requiredSize;
                getPropertyResult = SetupDiGetDeviceRegistryProperty(audioDeviceHandler, ref deviceInfo, DeviceDescription, out propertyType,
                                                         descriptionBuffer, descriptionBuffer.Capacity, out requiredSize);
            }

            deviceDescription = getPropertyResult ? descriptionBuffer.ToString() : "Device has no description";
        }

        /// <summary>
        /// Returns true only when enumeration stopped with ERROR_NO_MORE_ITEMS. Install failures
        /// are logged but do not change the result, because the enumeration call that ends the loop
        /// overwrites lastError. If the set cannot be opened, lastError stays 0 and the result is
        /// false. An exception also ends with false.
        /// </summary>
        public bool UpdateDriver()
        {
            // A test hook can force a false result before any device is touched.
            if (TestHelper.ForceFailureForTesting("ForceDriverRepairFailure")) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Driver Repair has being forced to fail.", DebugLog.IndentType.None); } return false;}  // Testing

            IntPtr audioDevicesHandler = INVALID_HANDLE_VALUE;
            int lastError = 0;
            List<string> deviceInfoErrors = new List<string>();

            try
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Enter UpdateDriver()", DebugLog.IndentType.None); }

                // Get the sound devices device information for the device set
                audioDevicesHandler = SetupDiGetClassDevs(ref _AudioDevicesGUID, IntPtr.Zero, IntPtr.Zero, DIGCF_PRESENT);
                if (audioDevicesHandler != INVALID_HANDLE_VALUE)
                {
                    SP_DEVINFO_DATA deviceInfo = new SP_DEVINFO_DATA();
                    // SetupAPI requires cbSize to match the structure size before enumeration. The
                    // same structure is reused for every index, so it is set once.
                    deviceInfo.cbSize = (UInt32)Marshal.SizeOf(deviceInfo);

                    // Iterate through all of the filtered devices
                    UInt32 deviceIndex = 0;
                    while (true)
                    {
                        // The index is post-incremented, so indices 0, 1, 2 and onward are
                        // requested in turn until the call fails.
                        if (SetupDiEnumDeviceInfo(audioDevicesHandler, deviceIndex++, ref deviceInfo) == false)
                        {
                            // Collect an errors and exit the loop
                            lastError = Marshal.GetLastWin32Error();
                            if (lastError == ERROR_NO_MORE_ITEMS) { deviceInfoErrors.Add("Exiting device enumerator. No more items"); }
                            else { deviceInfoErrors.Add("Exiting device enumerator. Error = " + lastError); }
                            break;
                        }

                        // Receives the reboot request from DiInstallDevice for this device, and is
                        // reset for each device.
                        bool needsReboot = false;

                        // Obtain the audio device description
                        string deviceDescription = "";
                        GetDeviceDescription(audioDevicesHandler, ref deviceInfo, out deviceDescription);

                        // Try to upgrade its driver
                        if(DebugLog.IsDebug) { DebugLog.LogDebugMessage(string.Format("Start installing {0} device driver.", deviceDescription), DebugLog.IndentType.None); }
                        // Start timing
                        Stopwatch stopWatch = Stopwatch.StartNew();

                        // A failure is recorded with its Win32 code and the loop continues with
                        // the next index, so one failing device does not stop the others.
                        if (DiInstallDevice(IntPtr.Zero, audioDevicesHandler, ref deviceInfo, IntPtr.Zero, 0, ref needsReboot) == false)
                        {
                            lastError = Marshal.GetLastWin32Error();
                            deviceInfoErrors.Add("Error installing driver. Error = " + lastError);
                        }

                        // Stop timing
                        stopWatch.Stop();
                        if (DebugLog.IsDebug) 
                        { 
                            DebugLog.LogDebugMessage(string.Format("Finished installing {0} device driver.", deviceDescription), DebugLog.IndentType.None);
                            DebugLog.LogDebugMessage("Elapsed time = " + stopWatch.Elapsed, DebugLog.IndentType.None);
                        }
                    }
                }
            }
            catch (Exception e) { if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception on UpdateDriver() => " + e.Message, DebugLog.IndentType.None); } }

            // Clean up and return
            if (audioDevicesHandler != INVALID_HANDLE_VALUE) { SetupDiDestroyDeviceInfoList(audioDevicesHandler); }

            // Example: devices sit at indices 0 to 2 and index 3 fails with 259, so the result is
            // true even if an install failed. A failure with any other code gives false.
            bool result = (lastError == ERROR_NO_MORE_ITEMS);

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("START -> UpdateDriver() error list:", DebugLog.IndentType.None);
                deviceInfoErrors.ForEach(delegate(string error)
                {
                    DebugLog.LogDebugMessage("\t => " + error, DebugLog.IndentType.None);
                });
                DebugLog.LogDebugMessage("END -> UpdateDriver() error list.", DebugLog.IndentType.None);
            }

            return result;
        }
        #endregion
    }
}
