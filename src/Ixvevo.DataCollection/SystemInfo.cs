/*
 * One shared instance for the process, reading the BIOS system SKU from the registry.
 */
using Microsoft.Win32;

namespace Ixvevo.DataCollection
{
    public sealed class SystemInfo
    {
        private static readonly SystemInfo _instance = new SystemInfo();

        public static SystemInfo GetInstance() { return _instance; }

        /// <summary>The SystemSKU of the BIOS; null when absent.</summary>
        public string GetSystemSKU()
        {
            // A value that is not a string, or a missing key, also gives null.
            return Registry.GetValue("HKEY_LOCAL_MACHINE\\HARDWARE\\DESCRIPTION\\System\\BIOS", "SystemSKU", null) as string;
        }
    }
}
