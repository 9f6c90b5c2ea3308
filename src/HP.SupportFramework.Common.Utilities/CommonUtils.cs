using System;
using IXVEVO.SupportAssistant.Engine;
using Microsoft.Win32;

namespace HP.SupportFramework.Common.Utilities
{
    public static class CommonUtils
    {
        public static string GetTranslationFor(string key) { return Translations.GetTranslation(key); }

        /// <summary>The vendor folder under SOFTWARE in the registry.</summary>
        public static string GetHPPath() { return "Ixvevo"; }
    }

    public static class HPSACommon
    {
        public static string Set64BitPath() { return Environment.Is64BitOperatingSystem ? "WOW6432Node\\" : ""; }
    }

    public static class TestHelper
    {
        /// <summary>True when a non-zero value of that name is set under the program's HKLM key.</summary>
        public static bool ForceFailureForTesting(string name)
        {
            object value = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\" + HPSACommon.Set64BitPath() + CommonUtils.GetHPPath() + "\\ZalneTo\\Resources\\TelteVel", name, null);
            return value != null && Convert.ToInt32(value) != 0;
        }
    }
}
