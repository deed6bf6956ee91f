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
        /// <summary>
        /// The machine environment block; TORNETEC_ROOT and the Path entries set by the HIL
        /// functions are read back from here.
        /// </summary>
        private const string EnvironmentKey = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

        private readonly string m_root;

        public InternalActionTests()
        {
            InProcess.Start();
            // A new folder per test instance; all targets, menus, site-packages and files of the
            // test lie beneath it.
            m_root = InProcess.NewFolder();
            // DSTARGETDIR ends with a separator, and bracketed [DSTARGETDIR] in configured files
            // is replaced by exactly this text, so "Root=[DSTARGETDIR]Bin" becomes
            // "Root=<root>/Target/Bin" with a separator before Bin.
            Globals.Properties.AddProperty("DSTARGETDIR", Path.Combine(m_root, "Target") + Path.DirectorySeparatorChar);
            // The program menu root; product menu folders are created beneath it (see Menu).
            Globals.Properties.AddProperty("ProgramMenuFolder", Path.Combine(m_root, "Menu"));
            // Maintenance shortcuts point into this folder, with "\Bootstrapper.exe" appended as
            // their target.
            Globals.Properties.AddProperty("InstalledBootstrapperPath", Path.Combine(m_root, "Setup"));
        }

        public void Dispose()
        {
            Globals.ClearGlobals();
            // Reset because failing calls, as in the theory, leave this static level at -10000.
            ErrorState.InternalBSActionStoreErrorLevel_5 = 0;
            Directory.Delete(m_root, true);
        }

        /// <summary>
        /// The target folder without the trailing separator that DSTARGETDIR carries.
        /// </summary>
        private string Target
        {
            get { return Path.Combine(m_root, "Target"); }
        }

        private string Menu(string product, string version)
        {
            // A product's program menu folder: for "HIL API" and "2026-A" it is
            // <root>/Menu/torneTec HIL API 2026-A.
            return Path.Combine(m_root, "Menu", "torneTec " + product + " " + version);
        }

        private static void Run(string function, string arguments)
        {
            string result;
            // The out result carries the function's error text; the return value is not used by
            // these helpers.
            InternalBsActionStore.ExecuteFunction(function, arguments, out result);
            // Success means an empty or null result; the assert message names the call and its
            // error text.
            Assert.True(string.IsNullOrEmpty(result), function + " " + arguments + ": " + result);
        }

        private static string Fail(string function, string arguments)
        {
            string result;
            InternalBsActionStore.ExecuteFunction(function, arguments, out result);
            // A refused call must leave a non-empty result, which is returned so the test can
            // compare the exact text.
            Assert.False(string.IsNullOrEmpty(result), function + " " + arguments + " succeeded.");
            return result;
        }

        private static string HostCalls
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("windir"), "host-calls.log"); }
        }

        /// <summary>
        /// The shortcut exists and its link information names the target.
        /// </summary>
        private static void AssertShortcut(string linkFile, string target)
        {
            // The link file is turned into dash-separated hex text so the search below works on
            // raw bytes.
            string link = BitConverter.ToString(File.ReadAllBytes(linkFile));
            // The target is searched for as UTF-16 with a terminating NUL; for example, the target
            // "C" is searched for as "43-00-00-00".
            Assert.Contains(BitConverter.ToString(System.Text.Encoding.Unicode.GetBytes(target + "\0")), link);
        }

        private static object Value(string key, string name)
        {
            // OpenSubKey gives null for a missing key, so Value returns null for a missing key and
            // a missing value alike, and removal asserts can use Assert.Null for both.
            using (RegistryKey opened = Registry.LocalMachine.OpenSubKey(key))
            {
                return opened == null ? null : opened.GetValue(name);
            }
        }

        [Fact]
        public void HilFunctionsConfigureAndRemoveTheSet()
        {
            // The release key of the master setup; it gets a subkey named after the target folder
            // ("Target"), and its ActiveSet value names that subkey.
            string masterSetup = @"Software\torneTec\torneTec Master Setup\2026-A";
            string rtt = @"SOFTWARE\torneTec\RealTimeTesting\5.1";
            string manifest = Path.Combine(m_root, "Manifest.xml");
            // Only known properties are replaced: [DSTARGETDIR] becomes the target path, while
            // [UNKNOWN] stays as written, as the assert on the manifest checks.
            File.WriteAllText(manifest, "<Implementation Path=\"[DSTARGETDIR]XIL\"><Keep>[UNKNOWN]</Keep></Implementation>");

            string programFolder = Path.Combine(m_root, "Menu", "torneTec HIL");
            // This shortcut folder exists in advance so that DeleteMotionDeskShortcuts has a
            // folder to remove.
            Directory.CreateDirectory(Path.Combine(programFolder, "MotionDesk 4.2"));
            // These are the target subfolders that the CleanUp sub-functions of RCPHIL act on; by
            // the end, Target itself must be gone.
            foreach (string folder in new[] { "ASM", "MotionDesk", "Bypass", Path.Combine("ConfigurationDesk", "Configuration"), Path.Combine("ConfigurationDesk", "Implementation") })
            {
                Directory.CreateDirectory(Path.Combine(Target, folder));
            }
            // CreateCustomObjectsDir creates the folder named by CUSTOMOBJECTS.
            Globals.Properties.AddProperty("CUSTOMOBJECTS", Path.Combine(m_root, "CustomObjects"));

            // Arguments name a sub-function first, then ';' separated key=value parameters, as in
            // "MasterSetupReg;programFolder=torneTec HIL;release=2026-A".
            Run("RCPHIL", "CreateConfigWorkDir");
            Run("RCPHIL", "CreateCustomObjectsDir");
            Run("RCPHIL", "SetEnvironment");
            Run("RCPHIL", "MasterSetupReg;programFolder=torneTec HIL;release=2026-A");
            Run("XILAPI", "ConfigureImplementationManifest;file=" + manifest);
            // Creates "Setup HIL API 2026-A.lnk" in the HIL API 2026-A menu folder, pointing at
            // the installed bootstrapper.
            Run("CreateHILAPIMaintenanceShortcut", "ver=2026-A");
            // x64 is a bare flag with no '=' value.
            Run("RTTConfigureRtt", "ver=5.1;x64");

            string target = Target + Path.DirectorySeparatorChar;
            Assert.True(Directory.Exists(Path.Combine(Target, "Config")));
            Assert.Equal(target, Value(EnvironmentKey, "TORNETEC_ROOT"));
            // Path only has to contain the target's Exe folder; other entries may stay in it.
            Assert.Contains(target + "Exe", (string)Value(EnvironmentKey, "Path"));
            Assert.Equal(target, Value(masterSetup + @"\Target", "torneTecPath"));
            Assert.Equal("Target", Value(masterSetup, "ActiveSet"));
            Assert.Equal("<Implementation Path=\"" + target + "XIL\"><Keep>[UNKNOWN]</Keep></Implementation>", File.ReadAllText(manifest));
            AssertShortcut(Path.Combine(Menu("HIL API", "2026-A"), "Setup HIL API 2026-A.lnk"), Path.Combine(m_root, "Setup") + "\\Bootstrapper.exe");
            Assert.Equal(target, Value(rtt, "InstallDir"));
            Assert.True(Directory.Exists(Path.Combine(m_root, "CustomObjects")));

            // Removal goes roughly in reverse order: shortcuts, RTT, menu folders, the active set,
            // the master setup key, well-known paths and the environment, then the target
            // subfolders.
            Run("RemoveHILAPIMaintenanceShortcut", "ver=2026-A");
            Run("RTTCleanupRtt", "ver=5.1;x64");
            Run("RCPHIL", "DeleteMotionDeskShortcuts;release=2026-A;version=4.2");
            Assert.False(Directory.Exists(Path.Combine(programFolder, "MotionDesk 4.2")));
            Run("RCPHIL", "CleanupShortcuts;release=2026-A");
            // Deactivating clears ActiveSet only; the Target subkey with torneTecPath stays until
            // RemoveMasterSetupReg.
            Run("RCPHIL", "DeactivateTornetecSet");
            Assert.Null(Value(masterSetup, "ActiveSet"));
            Run("RCPHIL", "RemoveMasterSetupReg;release=2026-A");
            Run("RCPHIL", "RemoveWellKnownPaths");
            foreach (string cleanUp in new[] { "CleanUpASM", "CleanUpMotionDesk", "CleanUpBypass", "CleanUpCFGCFG", "CleanUpCFGImpl", "CleanUpUninstall" })
            {
                Run("RCPHIL", cleanUp);
            }

            Assert.False(Directory.Exists(Menu("HIL API", "2026-A")));
            Assert.Null(Value(rtt, "InstallDir"));
            Assert.Null(Value(EnvironmentKey, "TORNETEC_ROOT"));
            // ?? "" covers the case where Path is gone entirely and the cast yields null.
            Assert.DoesNotContain(target, (string)Value(EnvironmentKey, "Path") ?? "");
            Assert.False(Directory.Exists(programFolder));
            Assert.Null(Value(masterSetup + @"\Target", "torneTecPath"));
            // After the clean-up sub-functions have run, not even the emptied Target folder is
            // left.
            Assert.False(Directory.Exists(Target));

            // a set of the second instance gets the folder name of its instance
            Globals.Properties.AddProperty("MAINPRODUCTCODE", "{5D2C8A41-7E3B-4F69-B1A2-9C4E7D3F2B12}");
            // ReplacePath must see this second value, so this AddProperty takes the place of the
            // DSTARGETDIR set in the constructor.
            Globals.Properties.AddProperty("DSTARGETDIR", Path.Combine(m_root, "Sample (2)"));
            Globals.Properties.AddProperty("UIINSTANCE", " (2)");
            // The instance suffix in the folder name is rewritten: "<root>/Sample (2)" becomes
            // "<root>/Sample Set2".
            Run("RCPHIL", "ReplacePath");
            Assert.Equal(Path.Combine(m_root, "Sample Set2"), Globals.Properties.GetProperty("DSTARGETDIR"));
        }

        [Fact]
        public void ControlDeskAndPythonExtensionsFunctionsConfigureAndRemoveTheProducts()
        {
            // CommonFilesFolder roots the Python 2.5 site-packages and the HelpDesk path;
            // DSPYTHON27ROOT roots the Python 2.7 site-packages.
            Globals.Properties.AddProperty("CommonFilesFolder", Path.Combine(m_root, "Common"));
            Globals.Properties.AddProperty("DSPYTHON27ROOT", Path.Combine(m_root, "Python27"));
            // ControlDeskNGInstallDSCANApi takes the package from this folder; the recorded
            // msiexec call names <root>/Set/DSCAN API.msi.
            Globals.Properties.AddProperty("MsiSearchPath", Path.Combine(m_root, "Set") + Path.DirectorySeparatorChar);
            string target = Target + Path.DirectorySeparatorChar;
            string configXml = Path.Combine(m_root, "In2softConfig.xml");
            File.WriteAllText(configXml, "<Config><Root>[DSTARGETDIR]</Root></Config>");
            string pduapiIni = Path.Combine(m_root, "PDUAPI_IN2SOFT.ini");
            // The commented line keeps its placeholder while the active Root line is replaced, as
            // the assert after configuration checks.
            File.WriteAllLines(pduapiIni, new[] { "[PDUAPI]", "; Root=[DSTARGETDIR]", "Root=[DSTARGETDIR]Bin" });
            string menu = Menu("ControlDesk", "2026-A");
            string cdngSitePackages = Path.Combine(m_root, "Common", "torneTec", "Python25", "Lib", "site-packages");
            string extensionsSitePackages = Path.Combine(m_root, "Python27", "Lib", "site-packages");
            // Cleared so that the msiexec call found later comes from this test.
            File.Delete(HostCalls);

            // ConfigureControlDeskNG takes a single command word; "install;remove" is refused in
            // the theory below.
            Run("ConfigureControlDeskNG", "install");
            Run("CDNGConfigureIn2softConfigXml", "file=" + configXml);
            Run("CDNGConfigureIn2softPduapiIni", "file=" + pduapiIni);
            Run("CDNGCreatePlatformManagerShortcut", "ver=2026-A");
            Run("CreateCDNGHelpDeskShortcut", "ver=2026-A;release=2026-A");
            Run("ControlDeskNGInstallDSCANApi", "ver=3.0;filename=DSCAN API.msi");
            // An empty argument string: these search path functions take no parameters.
            Run("CDNGConfigurePythonSearchPath", "");
            Run("ConfigurePythonExtensions", "install");
            Run("ConfigurePythonExtensionsSearchPath", "");
            Run("PythonExtensionsCreateMaintenanceShortcut", "ver=2.1");

            Assert.Equal(target, Value(@"SOFTWARE\torneTec\ControlDesk", "InstallDir"));
            Assert.Equal("<Config><Root>" + target + "</Root></Config>", File.ReadAllText(configXml));
            Assert.Equal(new[] { "[PDUAPI]", "; Root=[DSTARGETDIR]", "Root=" + target + "Bin" }, File.ReadAllLines(pduapiIni));
            AssertShortcut(Path.Combine(menu, "Platform Manager.lnk"), target + "Bin\\PlatformManager.exe");
            AssertShortcut(Path.Combine(menu, "ControlDesk HelpDesk.lnk"), Path.Combine(m_root, "Common") + "\\torneTec\\HelpDesk 2026-A\\torneTecHelpDesk.exe");
            Assert.Contains("msiexec.exe /i \"" + Path.Combine(m_root, "Set", "DSCAN API.msi") + "\" /qn", File.ReadAllText(HostCalls));
            Assert.NotNull(Value(@"SOFTWARE\torneTec\DSCAN API\3.0", "Package"));
            // Each .pth file holds one path line ending in CRLF: the ControlDesk file names the
            // target's Python folder, the extensions file the target itself without a trailing
            // separator.
            Assert.Equal(target + "Python\r\n", File.ReadAllText(Path.Combine(cdngSitePackages, "torneTecControlDesk.pth")));
            Assert.Equal(target, Value(@"SOFTWARE\torneTec\Python Extensions", "InstallDir"));
            Assert.Equal(Target + "\r\n", File.ReadAllText(Path.Combine(extensionsSitePackages, "torneTecPythonExtensions.pth")));
            AssertShortcut(Path.Combine(Menu("Python Extensions", "2.1"), "Setup Python Extensions 2.1.lnk"), Path.Combine(m_root, "Setup") + "\\Bootstrapper.exe");

            // Removal runs in reverse order of configuration and ends with the ControlDesk
            // registry key.
            Run("PythonExtensionsRemoveMaintenanceShortcut", "ver=2.1");
            Run("CleanUpPythonExtensionsSearchPath", "");
            Run("ConfigurePythonExtensions", "remove");
            Run("CDNGCleanUpPythonSearchPath", "");
            Run("RemoveCDNGHelpDeskShortcut", "ver=2026-A");
            Run("ConfigureControlDeskNG", "remove");

            Assert.False(Directory.Exists(Menu("Python Extensions", "2.1")));
            Assert.False(File.Exists(Path.Combine(extensionsSitePackages, "torneTecPythonExtensions.pth")));
            Assert.Null(Value(@"SOFTWARE\torneTec\Python Extensions", "InstallDir"));
            Assert.False(File.Exists(Path.Combine(cdngSitePackages, "torneTecControlDesk.pth")));
            Assert.False(File.Exists(Path.Combine(menu, "ControlDesk HelpDesk.lnk")));
            Assert.Null(Value(@"SOFTWARE\torneTec\ControlDesk", "InstallDir"));
            // None of the remove calls deletes the DSCAN API key, so the test deletes it itself;
            // false tolerates a missing key.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\torneTec\DSCAN API", false);
        }

        [Fact]
        public void SystemDeskModelCompareAndTargetLinkFunctionsConfigureAndRemoveTheProducts()
        {
            string products = @"SOFTWARE\torneTec\";
            string instances = @"SOFTWARE\torneTec\InstallationInformation\InstallationInstances\";
            // The uninstall entry of another product; it is created only later, to make
            // CheckOldMOC fail.
            string uninstall = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{0C7E2B55-1A9D-4E3C-8F26-7B4D1E9A6C39}";
            Globals.Properties.AddProperty("CommonAppDataFolder", Path.Combine(m_root, "ProgramData"));
            Globals.Properties.AddProperty("MsiSearchPath", Path.Combine(m_root, "Set") + Path.DirectorySeparatorChar);
            Globals.Properties.AddProperty("MAINPRODUCTCODE", "{5D2C8A41-7E3B-4F69-B1A2-9C4E7D3F2B12}");
            Directory.CreateDirectory(Path.Combine(m_root, "Set", "SQLServer"));
            // The copied program records its calls under its own file name, which is why the SQL
            // Server assert expects "setup.exe" at the start of the line.
            File.Copy(Path.Combine(Environment.GetEnvironmentVariable("windir"), "System32", "cmd.exe"), Path.Combine(m_root, "Set", "SQLServer", "setup.exe"));
            File.Delete(HostCalls);
            // The .skv file lies in a version folder under CommonAppDataFolder; after
            // SDRemoveSKVFile, even that folder must be gone.
            string skv = Path.Combine(m_root, "ProgramData", "torneTec", "SystemDesk", "5.3", "SystemDesk.skv");
            try
            {
                // These functions take three argument forms: blank-separated words, ';' separated
                // key=value pairs, and a bare version.
                Run("InstallSQLServer", "");
                Run("SDCreateSKVFile", "5.3");
                Run("ConfigureSystemDeskStandard", "install ver=5.3");
                // CheckSDInstalled reports through the _BsSDIsInstalled property: "1" after the
                // standard configuration and "0" after its removal.
                Run("CheckSDInstalled", "");
                Run("ConfigurePredefinedInstallationSetInfo", "un=SystemDesk sbn=77 ver=5.3");
                Run("ConfigurePredefinedInstallationSetInfoDSOffSim", "sbn=77 ver=5.3 install");
                Run("ConfigureOfflineSimulator", "install ver=5.3");
                // With no older ModelCompare registered, CheckOldMOC passes here.
                Run("CheckOldMOC", "");
                Run("ConfigureModelCompare", "install;version=3.2;bitsize=64");
                Run("ConfigureTargetLink", "install;version=6.1;bitsize=64;blockset=1");
                Run("ConfigurePredefinedInstallationSetInfo", "un=TargetLink;sbn=78;ver=6.1");
                Run("ConfigureDataDictionaryManager", "install");

                Assert.Contains("setup.exe /Q /IACCEPTSQLSERVERLICENSETERMS /ACTION=Install /FEATURES=SQLENGINE /INSTANCENAME=SYSTEMDESK", File.ReadAllText(HostCalls));
                Assert.Contains("Version=5.3", File.ReadAllText(skv));
                Assert.Equal("Standard", Value(products + @"SystemDesk\5.3", "Edition"));
                Assert.Equal("1", Globals.Properties.GetProperty("_BsSDIsInstalled"));
                Assert.Equal("77", Value(instances + "SystemDesk 5.3", "SetupBuildNumber"));
                Assert.Equal("77", Value(instances + "DSOffSim 5.3", "SetupBuildNumber"));
                Assert.NotNull(Value(products + @"Offline Simulator\5.3", "InstallDir"));
                Assert.Equal("64", Value(products + @"ModelCompare\3.2", "BitSize"));
                Assert.Equal("6.1", Value(products + @"TargetLink\Blockset 6.1(2)", "Version"));
                Assert.Equal("78", Value(instances + "TargetLink 6.1", "SetupBuildNumber"));
                Assert.NotNull(Value(products + "Data Dictionary Manager", "InstallDir"));

                // An uninstall entry whose DisplayName names an older ModelCompare makes
                // CheckOldMOC fail, and its error text names that product.
                using (RegistryKey other = Registry.LocalMachine.CreateSubKey(uninstall))
                {
                    other.SetValue("DisplayName", "torneTec ModelCompare 2.9");
                }
                Assert.Contains("torneTec ModelCompare 2.9", Fail("CheckOldMOC", ""));

                // Removal runs in reverse order of configuration; the predefined info of
                // SystemDesk and TargetLink is not removed here.
                Run("ConfigureDataDictionaryManager", "remove");
                Run("ConfigureTargetLink", "remove;version=6.1;bitsize=64;blockset=1");
                Run("ConfigureModelCompare", "remove;version=3.2;bitsize=64");
                Run("ConfigureOfflineSimulator", "remove ver=5.3");
                Run("ConfigurePredefinedInstallationSetInfoDSOffSim", "sbn=77 ver=5.3 remove");
                Run("ConfigureSystemDeskStandard", "remove ver=5.3");
                Run("CheckSDInstalled", "");
                Run("SDRemoveSKVFile", "5.3");

                Assert.Null(Value(products + "Data Dictionary Manager", "InstallDir"));
                Assert.Null(Value(products + @"TargetLink\Blockset 6.1(2)", "Version"));
                Assert.Null(Value(products + @"ModelCompare\3.2", "BitSize"));
                Assert.Null(Value(products + @"Offline Simulator\5.3", "InstallDir"));
                Assert.Null(Value(instances + "DSOffSim 5.3", "SetupBuildNumber"));
                Assert.Null(Value(products + @"SystemDesk\5.3", "Edition"));
                Assert.Equal("0", Globals.Properties.GetProperty("_BsSDIsInstalled"));
                Assert.False(Directory.Exists(Path.GetDirectoryName(skv)));
            }
            finally
            {
                // The finally block deletes the keys left behind, with false so that an assert
                // failing before they were created raises nothing.
                Registry.LocalMachine.DeleteSubKeyTree(uninstall, false);
                Registry.LocalMachine.DeleteSubKeyTree(instances + "SystemDesk 5.3", false);
                Registry.LocalMachine.DeleteSubKeyTree(instances + "TargetLink 6.1", false);
            }
        }

        [Fact]
        public void AutomationDeskFunctionsConfigureAndRemoveTheProduct()
        {
            string product = @"SOFTWARE\torneTec\AutomationDesk";
            string python = @"SOFTWARE\Python\PythonCore\2.7\InstallPath";
            string doors = @"SOFTWARE\Telelogic\DOORS\9.6\Config";
            string pythonFolder = Path.Combine(m_root, "Python27");
            Directory.CreateDirectory(pythonFolder);
            // The copy records its call as "python.exe <script>", which the assert below looks
            // for.
            File.Copy(Path.Combine(Environment.GetEnvironmentVariable("windir"), "System32", "cmd.exe"), Path.Combine(pythonFolder, "python.exe"));
            string script = Path.Combine(m_root, "configure.py");
            File.WriteAllText(script, "pass\n");
            string obsolete = Path.Combine(m_root, "obsolete.txt");
            File.WriteAllText(obsolete, "");
            // The file is made read-only, yet AUDDeleteFile must still remove it.
            File.SetAttributes(obsolete, FileAttributes.ReadOnly);
            // The InstallationSet folder under the target is what DeleteInstallationSetDir
            // removes.
            Directory.CreateDirectory(Path.Combine(Target, "InstallationSet"));
            string menu = Menu("AutomationDesk", "6.4");
            File.Delete(HostCalls);
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(python))
                {
                    // The empty name sets the key's default value.
                    key.SetValue("", pythonFolder);
                }

                Run("AutomationDesk", "ConfigureInstall");
                Run("AutomationDesk", "CreateMaintenanceShortcut;ver=6.4");
                Run("AUDCreateShortcuts", "ver=6.4");
                // The script runs through the registered python.exe and is deleted afterwards, as
                // the asserts check.
                Run("AutomationDesk", "CallPythonFiles;pyFile=" + script);
                // AUDDeleteFile takes the bare file path as its whole argument.
                Run("AUDDeleteFile", obsolete);
                Run("AUDConnectAndSync", "DeleteInstallationSetDir");
                // CheckDoors fails with exactly this text while no DOORS key exists.
                Assert.Equal("No DOORS installation found.", Fail("AUDConnectAndSync", "CheckDoors"));
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(doors))
                {
                    key.SetValue("INSTALLDIR", Path.Combine(m_root, "DOORS"));
                }
                // With the key present, CheckDoors succeeds and sets DSTARGETDIR to the DOORS
                // INSTALLDIR value.
                Run("AUDConnectAndSync", "CheckDoors");

                // InstallDir was written by ConfigureInstall before DSTARGETDIR changed, so it
                // still holds the original target.
                Assert.Equal(Target + Path.DirectorySeparatorChar, Value(product, "InstallDir"));
                AssertShortcut(Path.Combine(menu, "Setup AutomationDesk 6.4.lnk"), Path.Combine(m_root, "Setup") + "\\Bootstrapper.exe");
                AssertShortcut(Path.Combine(menu, "AutomationDesk 6.4.lnk"), Target + Path.DirectorySeparatorChar + "Bin\\AutomationDesk.exe");
                Assert.Contains("python.exe " + script, File.ReadAllText(HostCalls));
                Assert.False(File.Exists(script));
                Assert.False(File.Exists(obsolete));
                Assert.False(Directory.Exists(Path.Combine(Target, "InstallationSet")));
                Assert.Equal(Path.Combine(m_root, "DOORS"), Globals.Properties.GetProperty("DSTARGETDIR"));

                Run("AutomationDesk", "RemoveMaintenanceShortcut;ver=6.4");
                Run("AUDRemoveShortcuts", "ver=6.4");
                // ConfigureRemove runs after both shortcut removals and takes away the InstallDir
                // value.
                Run("AutomationDesk", "ConfigureRemove");

                Assert.False(Directory.Exists(menu));
                Assert.Null(Value(product, "InstallDir"));
            }
            finally
            {
                // Deletes the whole Python and Telelogic trees created for the test; false
                // tolerates keys that were never created.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Python", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Telelogic", false);
            }
        }

        [Fact]
        public void ConfigurationDeskAndFlashToolFunctionsRegisterTheProducts()
        {
            string product = @"SOFTWARE\torneTec\ConfigurationDesk\7.1";
            string progId = "torneTec.ECUFlashProgrammingTool.Project";
            try
            {
                // Called with the version alone; whether it configures or removes depends on the
                // _BsUninstall property.
                Run("ConfigureConfigurationDesk", "7.1");
                // Registers .efp with the ProgID and an open command that quotes both the exe path
                // and %1.
                Run("ECUFlashProgrammingToolCreateFileAssociations", "targetdir=" + Target);

                Assert.Equal(Target + Path.DirectorySeparatorChar, Value(product, "InstallDir"));
                using (RegistryKey extension = Registry.ClassesRoot.OpenSubKey(".efp"))
                using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command"))
                {
                    Assert.Equal(progId, extension.GetValue(""));
                    Assert.Equal("\"" + Target + "\\ECUFlashProgrammingTool.exe\" \"%1\"", command.GetValue(""));
                }

                // With _BsUninstall set to "1", the same call removes the InstallDir value
                // instead.
                Globals.Properties.AddProperty("_BsUninstall", "1");
                Run("ConfigureConfigurationDesk", "7.1");

                Assert.Null(Value(product, "InstallDir"));
            }
            finally
            {
                // No call here removes the class registrations, so the finally block deletes them.
                Registry.ClassesRoot.DeleteSubKeyTree(".efp", false);
                Registry.ClassesRoot.DeleteSubKeyTree(progId, false);
            }
        }

        /// <summary>
        /// Each row calls a function with a required parameter missing, or with conflicting or
        /// empty arguments, and expects the exact error text of the branch that refuses it.
        /// </summary>
        [Theory]
        [InlineData("RCPHIL", "MasterSetupReg;release=2026-A", "No parameter programFolder issued.")]
        [InlineData("XILAPI", "ConfigureImplementationManifest", "No parameter file issued.")]
        [InlineData("RTTConfigureRtt", "x64", "No parameter ver issued.")]
        [InlineData("ControlDeskNGInstallDSCANApi", "ver=3.0", "No parameter filename issued.")]
        [InlineData("ConfigureControlDeskNG", "install;remove", "Only one of -install, -modify, -repair or -remove must be specified as parameter.")]
        [InlineData("ConfigurePredefinedInstallationSetInfo", "un=SystemDesk ver=5.3", "Missing parameter setup build number.")]
        [InlineData("ConfigureOfflineSimulator", "install", "No Offline Simulator version specified.")]
        [InlineData("ConfigureModelCompare", "version=3.2;bitsize=64", "Neither install nor remove have been specified as valid command.")]
        [InlineData("ConfigureTargetLink", "install;version=6.1;bitsize=64", "No parameter blockset issued.")]
        [InlineData("SDCreateSKVFile", "", "No arguments given. Action will not be executed.")]
        [InlineData("AutomationDesk", "CallPythonFiles", "No parameter pyFile issued.")]
        [InlineData("AUDConnectAndSync", "", "Don't call action with FalseActionArgument.")]
        [InlineData("ECUFlashProgrammingToolCreateFileAssociations", "", "No parameter targetdir issued.")]
        public void MissingArgumentGivesTheBranchError(string function, string arguments, string error)
        {
            Assert.Equal(error, Fail(function, arguments));
            // Each refused call also sets the internal action error level to -10000, the value the
            // action list tests expect for a failed action.
            Assert.Equal(-10000, ErrorState.InternalBSActionStoreErrorLevel_5);
        }
    }
}
