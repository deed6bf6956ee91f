using System;
using System.IO;
using Microsoft.Win32;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.Tests.Support;
using Xunit;

namespace torneTec.SetupGen.Bootstrapper.Tests
{
    /// <summary>
    /// The product configuration functions, run through InternalBsActionStore.ExecuteFunction as
    /// ActionStore runs an internal action: one test per group of related classes, each configuring
    /// and then removing what it configured.
    /// </summary>
    public class InternalActionTests : IDisposable
    {
        private const string EnvironmentKey = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

        private readonly string m_root;

        public InternalActionTests()
        {
            InProcess.Start();
            m_root = InProcess.NewFolder();
            Globals.Properties.AddProperty("DSTARGETDIR", Path.Combine(m_root, "Target") + Path.DirectorySeparatorChar);
            Globals.Properties.AddProperty("ProgramMenuFolder", Path.Combine(m_root, "Menu"));
            Globals.Properties.AddProperty("InstalledBootstrapperPath", Path.Combine(m_root, "Setup"));
        }

        public void Dispose()
        {
            Globals.ClearGlobals();
            ErrorState.InternalBSActionStoreErrorLevel_5 = 0;
            Directory.Delete(m_root, true);
        }

        private string Target
        {
            get { return Path.Combine(m_root, "Target"); }
        }

        private string Menu(string product, string version)
        {
            return Path.Combine(m_root, "Menu", "torneTec " + product + " " + version);
        }

        private static void Run(string function, string arguments)
        {
            string result;
            InternalBsActionStore.ExecuteFunction(function, arguments, out result);
            Assert.True(string.IsNullOrEmpty(result), function + " " + arguments + ": " + result);
        }

        private static object Value(string key, string name)
        {
            using (RegistryKey opened = Registry.LocalMachine.OpenSubKey(key))
            {
                return opened == null ? null : opened.GetValue(name);
            }
        }

        [Fact]
        public void HilFunctionsConfigureAndRemoveTheSet()
        {
            string masterSetup = @"Software\torneTec\torneTec Master Setup\2026-A";
            string rtt = @"SOFTWARE\torneTec\RealTimeTesting\5.1";
            string manifest = Path.Combine(m_root, "Manifest.xml");
            File.WriteAllText(manifest, "<Implementation Path=\"[DSTARGETDIR]XIL\"><Keep>[UNKNOWN]</Keep></Implementation>");

            Run("RCPHIL", "CreateConfigWorkDir");
            Run("RCPHIL", "SetEnvironment");
            Run("RCPHIL", "MasterSetupReg;programFolder=torneTec HIL;release=2026-A");
            Run("XILAPI", "ConfigureImplementationManifest;file=" + manifest);
            Run("CreateHILAPIMaintenanceShortcut", "ver=2026-A");
            Run("RTTConfigureRtt", "ver=5.1;x64");

            string target = Target + Path.DirectorySeparatorChar;
            Assert.True(Directory.Exists(Path.Combine(Target, "Config")));
            Assert.Equal(target, Value(EnvironmentKey, "TORNETEC_ROOT"));
            Assert.Contains(target + "Exe", (string)Value(EnvironmentKey, "Path"));
            Assert.Equal(target, Value(masterSetup + @"\Target", "torneTecPath"));
            Assert.Equal("Target", Value(masterSetup, "ActiveSet"));
            Assert.Equal("<Implementation Path=\"" + target + "XIL\"><Keep>[UNKNOWN]</Keep></Implementation>", File.ReadAllText(manifest));
            Assert.True(File.Exists(Path.Combine(Menu("HIL API", "2026-A"), "Setup HIL API 2026-A.lnk")));
            Assert.Equal(target, Value(rtt, "InstallDir"));

            Run("RemoveHILAPIMaintenanceShortcut", "ver=2026-A");
            Run("RTTCleanupRtt", "ver=5.1;x64");
            Run("RCPHIL", "RemoveMasterSetupReg;release=2026-A");
            Run("RCPHIL", "RemoveWellKnownPaths");
            Run("RCPHIL", "CleanUpUninstall");

            Assert.False(Directory.Exists(Menu("HIL API", "2026-A")));
            Assert.Null(Value(rtt, "InstallDir"));
            Assert.Null(Value(masterSetup, "ActiveSet"));
            Assert.Null(Value(EnvironmentKey, "TORNETEC_ROOT"));
            Assert.DoesNotContain(target, (string)Value(EnvironmentKey, "Path") ?? "");
            Assert.False(Directory.Exists(Target));
        }
    }
}
