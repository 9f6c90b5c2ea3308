/*
 * Holds the per-run folder and registry that every test class shares, and resets them between
 * tests. Before any test touches the registry, the static constructor points STANDIN_STATE and
 * MONO_REGISTRY_PATH into a folder named by a fresh GUID. Test parallelization is disabled because
 * all tests share this one folder and registry.
 */
using System;
using System.IO;
using HP.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxvevoClient.Tests
{
    /// <summary>
    /// The stand-ins' state folder and Mono's registry of this test run, with the Windows values
    /// and the program's key that the registry seed holds.
    /// </summary>
    internal static class TestState
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "IxvevoClient.Tests." + Guid.NewGuid().ToString("N"));
        public static readonly string ProgramKey = "SOFTWARE\\" + HPSACommon.Set64BitPath() + CommonUtils.GetHPPath() + "\\ZalneTo\\Resources\\TelteVel";

        static TestState()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("STANDIN_STATE", Folder);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
        }

        public static void Reset(string productName = "Windows 10 Pro")
        {
            // Only top-level files are deleted; subdirectories such as the registry folder
            // survive.
            foreach (string file in Directory.GetFiles(Folder)) { File.Delete(file); }
            RegistryKey currentVersion = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
            currentVersion.SetValue("CurrentBuildNumber", "19045");
            currentVersion.SetValue("ProductName", productName);
            // Deleting and recreating the program key drops values that earlier tests set, such as
            // the timeout or the forced failure flag.
            Registry.LocalMachine.DeleteSubKeyTree(ProgramKey, false);
            Registry.LocalMachine.CreateSubKey(ProgramKey);
        }

        public static string PathOf(string name) { return Path.Combine(Folder, name); }
    }
}
