using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using torneTec.SetupGen.Bootstrapper.Tests.Support;
using Xunit;

namespace torneTec.SetupGen.Bootstrapper.Tests
{
    /// <summary>
    /// The jobs on an installed set, each run as a child process: modify, repair and uninstall
    /// started from the installed bootstrapper, and the jobs around them.
    /// </summary>
    public class MaintenanceJobTests
    {
        private const string ArpKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        private readonly BootstrapperRun m_run = new BootstrapperRun();
        private readonly InstallationSet m_set;
        private readonly string m_answers;

        public MaintenanceJobTests()
        {
            m_set = InstallationSet.Write(Path.Combine(m_run.Root, "Set"));
            m_answers = Path.Combine(m_run.Root, "answers.ini");
            File.WriteAllText(m_answers, "[SystemInfo]\nMAINPRODUCTCODE=" + InstallationSet.MainProductCode + "\n" +
                "[FeatureTreeSelectionDialog]\ng=true\nf=all\n");
        }

        /// <summary>The installed bootstrapper, as Add/Remove Programs starts it.</summary>
        private string InstalledProgram
        {
            get { return Path.Combine(m_run.InstalledBootstrapperFolder(InstallationSet.MainProductCode), "Bootstrapper.exe"); }
        }

        private BootstrapperRun.Result Install()
        {
            BootstrapperRun.Result result = m_run.Run("--install", "--nogui", "--load", m_answers, "--msisearchpath", m_set.Folder);
            Assert.True(result.GlobalReturn == 0, result.ToString());
            return result;
        }

        private string TargetFile(System.Guid package)
        {
            return Path.Combine(m_run.Folder("ProgramFiles"), "torneTec", "Sample", InstallationSet.FileName(package));
        }

        private string HostCalls()
        {
            string calls = Path.Combine(m_run.Folder("windir"), "host-calls.log");
            return File.Exists(calls) ? File.ReadAllText(calls) : string.Empty;
        }

        private void SetSetupInfo(string attribute)
        {
            string setupInfo = Path.Combine(m_set.Folder, "SetupInfo.xml");
            File.WriteAllText(setupInfo, File.ReadAllText(setupInfo).Replace("<SetupInfo ", "<SetupInfo " + attribute + " "));
        }

        private const string Next = "^&Next >$";

        /// <summary>
        /// Add/Remove Programs' Change: the maintenance page opens on Modify, the user chooses
        /// Uninstall and confirms; the products and the entry go.
        /// </summary>
        [Fact]
        public void MaintenancePageUninstalls()
        {
            Install();
            BootstrapperRun.Result result = m_run.Drive(InstalledProgram, () =>
            {
                Screen.Settled("^Program Maintenance$");
                Screen.Click(Screen.WaitFor("^&Uninstall$"));
                Screen.Click("^Program Maintenance$", Next);
                Screen.Click(Screen.Settled("^Yes$"));
                Screen.Click(Screen.Settled("^OK$"));
            }, "--modify", InstallationSet.MainProductCode);
            Assert.True(result.GlobalReturn == 0, result.ToString());
            Assert.Empty(m_run.InstalledProducts());
            Assert.False(m_run.RegistryKeyExists(ArpKey + InstallationSet.MainProductCode));
        }

        /// <summary>
        /// Master Setup mode (its registry key with at least two values): the key's EULA
        /// acceptance fills the wizard, and a restart an action asks for is only noted in the key.
        /// </summary>
        [Fact]
        public void MasterSetupTakesItsSettingsAndKeepsTheRestart()
        {
            const string masterSetup = @"Software\torneTec\MasterSetup\Settings";
            m_run.SetRegistryValue(masterSetup, "EULAaccepted", "1");
            m_run.SetRegistryValue(masterSetup, "LicServerPort", "0");
            m_set.AddActions(new object[] { "RestartAfter", "", 0, "ForceReboot", "", "", "", 0, 1, 11, 1 });
            BootstrapperRun.Result result = m_run.Drive(BootstrapperRun.Program, () =>
            {
                Screen.Click("^Welcome$", Next);
                Screen.Click("^License Agreement$", Next);
                Screen.Click("^Installation Folder$", Next);
                Screen.Click("^Select Features$", Next);
                Screen.Click("^Start Installation$", Next);
                Screen.Click(Screen.Settled("^OK$"));
            }, "--install", "--msisearchpath", m_set.Folder);
            Assert.True(result.GlobalReturn == 0, result.ToString());
            Assert.Contains(InstallationSet.MainProductCode, m_run.InstalledProducts());
            Assert.Equal("1", m_run.RegistryValue(masterSetup, "Reboot"));
            Assert.DoesNotContain("ExitWindowsEx", HostCalls());
        }

        /// <summary>
        /// Uninstall as Add/Remove Programs starts it: the products, their files, the entry and
        /// (with --deletefolder) the target folder go; the installed bootstrapper's folder is left
        /// to the clean-up batch, which cmd.exe runs after the program's end.
        /// </summary>
        [Fact]
        public void SilentUninstallRemovesEverything()
        {
            Install();
            // a file of the user's in the target folder, which only --deletefolder removes
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(TargetFile(InstallationSet.PackageA)), "notes.txt"), "mine");
            BootstrapperRun.Result result = m_run.RunProgram(InstalledProgram, "--uninstall", InstallationSet.MainProductCode, "--nogui", "--deletefolder", "--noreboot");
            Assert.True(result.GlobalReturn == 0, result.ToString());
            Assert.Empty(m_run.InstalledProducts());
            Assert.False(m_run.RegistryKeyExists(ArpKey + InstallationSet.MainProductCode));
            Assert.False(Directory.Exists(Path.GetDirectoryName(TargetFile(InstallationSet.PackageA))));
            Assert.False(File.Exists(Path.Combine(m_run.InstalledBootstrapperFolder(InstallationSet.MainProductCode), "Bootstrapper.data")));
            Assert.Contains("ClearUpBootStrapper.bat", HostCalls());
            Assert.DoesNotContain("ExitWindowsEx", HostCalls());
        }

        [Fact]
        public void SilentRepairRestoresAMissingFile()
        {
            Install();
            File.Delete(TargetFile(InstallationSet.PackageB));
            BootstrapperRun.Result result = m_run.RunProgram(InstalledProgram, "--repair", InstallationSet.MainProductCode, "--nogui");
            Assert.True(result.GlobalReturn == 0, result.ToString());
            Assert.True(File.Exists(TargetFile(InstallationSet.PackageB)));
        }

        /// <summary>
        /// A silent uninstall or repair whose products fail ends with an error instead of waiting
        /// for a click on a message; the products stay.
        /// </summary>
        [Theory]
        [InlineData("--uninstall")]
        [InlineData("--repair")]
        public void SilentMaintenanceOfFailingProductsEndsWithoutAsking(string job)
        {
            Install();
            foreach (string package in Directory.GetFiles(Path.Combine(m_run.Folder("windir"), "Installer"), "*.msi"))
            {
                m_set.Change(package, "INSERT INTO Property VALUES (?, ?)", "FORCERESULT", "1603");
            }
            BootstrapperRun.Result result = m_run.RunProgram(InstalledProgram, job, InstallationSet.MainProductCode, "--nogui", "--noreboot");
            Assert.True(result.GlobalReturn < 0, result.ToString());
            Assert.Contains(InstallationSet.MainProductCode, m_run.InstalledProducts());
        }

        /// <summary>A modify keeps the products and saves the property given on its command line.</summary>
        [Fact]
        public void SilentModifySavesItsProperties()
        {
            Install();
            BootstrapperRun.Result result = m_run.RunProgram(InstalledProgram, "--modify", InstallationSet.MainProductCode, "--nogui", "--property", "SAMPLEMODIFY=done");
            Assert.True(result.GlobalReturn == 0, result.ToString());
            Assert.Contains(InstallationSet.SecondProductCode, m_run.InstalledProducts());
            Assert.Contains("p=SAMPLEMODIFY=done", File.ReadAllText(Path.Combine(m_run.InstalledBootstrapperFolder(InstallationSet.MainProductCode), "Bootstrapper.data")));
        }

        [Fact]
        public void RepairOfAProductNotInstalledIsRefused()
        {
            Install();
            BootstrapperRun.Result result = m_run.RunProgram(InstalledProgram, "--repair", InstallationSet.SecondProductCode, "--nogui");
            Assert.True(result.GlobalReturn == -10, result.ToString());
            Assert.Contains(InstallationSet.MainProductCode, m_run.InstalledProducts());
        }

        /// <summary>
        /// With transformations on, a second silent install whose answers name instance 2 installs
        /// beside the first (instance 1) with its own product codes and entry.
        /// </summary>
        [Fact]
        public void SecondInstanceInstallsBesideTheFirst()
        {
            foreach (string package in new[] { m_set.MainPackage, m_set.SecondPackage })
            {
                m_set.Change(package, "INSERT INTO Property VALUES (?, ?)", "Transformations", "1");
            }
            m_set.Change(m_set.MainPackage, "INSERT INTO CT_BS_Info VALUES (?, ?)", "Transformations", "1");
            m_set.AddActions(new object[] { "SelectProductInstanceToInstallDialog", "", 1, "SelectProductInstanceToInstallDialog", "", "", "", 1, 0, 7, 0 });
            Install();
            // the slot of a silent install: the product code its answers give to the instance page;
            // the second instance goes into a folder of its own
            File.AppendAllText(m_answers, "[SelectProductInstanceToInstallDialog]\ng=true\np=SetProperty MAINPRODUCTCODE=\"" + Instance(InstallationSet.MainProductCode, '2') + "\"\n" +
                "[GetInstallPathDialog]\ng=true\np=SetProperty DSTARGETDIR=\"" + Path.Combine(m_run.Root, "Second instance") + "\"\n");
            Install();
            foreach (char instance in new[] { '1', '2' })
            {
                Assert.True(m_run.RegistryKeyExists(ArpKey + Instance(InstallationSet.MainProductCode, instance)), "instance " + instance);
                Assert.Contains(Instance(InstallationSet.SecondProductCode, instance), m_run.InstalledProducts());
            }
        }

        private static string Instance(string productCode, char instance)
        {
            return productCode.Substring(0, productCode.Length - 2) + instance + "}";
        }

        /// <summary>A set of kind "GR" with a newer version updates the installed one.</summary>
        [Fact]
        public void UpdateSetInstallsItsNewerVersion()
        {
            Install();
            InstallationSet.Write(m_set.Folder, productVersion: "1.3.0");
            SetSetupInfo("SetupKind=\"GR\"");
            Install();
            Assert.Equal("1.3.0", m_run.RegistryValue(ArpKey + InstallationSet.MainProductCode, "DisplayVersion"));
        }

        /// <summary>
        /// A post-install action of the set runs the bootstrapper of another set (here: a
        /// modify of the product from a copy of the set) as a cascaded child; the child logs into
        /// a folder of its own, whose log the end of the child adds to the product's log.
        /// </summary>
        [Fact]
        public void CascadedSetupRunsAsChild()
        {
            InstallationSet child = InstallationSet.Write(Path.Combine(m_run.Root, "Child"));
            // only when installing: the child's modify runs the saved actions again
            m_set.AddActions(new object[] { "RunChild", "[_BsInstall]==1", 0, "RunBootstrapperSetup",
                "folder=" + child.Folder + ";cmd=--modify " + InstallationSet.MainProductCode + " --nogui", "", "", 1, 1, 20, 1 });
            BootstrapperRun.Result result = Install();
            Assert.Single(Directory.GetDirectories(Path.Combine(m_run.Folder("TEMP"), "torneTecInstaller_cascaded")));
            Assert.Contains("--cascaded --msisearchpath \"" + child.Folder + "\"", result.Log);
            Assert.Contains("ended with exit code 0.", result.Log);
            Assert.Equal(2, Regex.Matches(result.Log, "BOOTSTRAPPER_GLOBALRETURN: 0").Count);
        }

        /// <summary>
        /// Windows Installer asks for a restart (3010); --noreboot leaves it to the user: nothing
        /// restarts, the run succeeds.
        /// </summary>
        [Fact]
        public void NoRebootLeavesTheRestartRequestAlone()
        {
            InstallationSet.Write(m_set.Folder, "3010");
            BootstrapperRun.Result result = m_run.Run("--install", "--nogui", "--noreboot", "--load", m_answers, "--msisearchpath", m_set.Folder);
            Assert.True(result.GlobalReturn == 0, result.ToString());
            Assert.Contains("msiFileRebootRequired == true", result.Log);
            Assert.DoesNotContain("ExitWindowsEx", HostCalls());
        }

        /// <summary>
        /// The setup author's actions: an external program from --searchpath whose output sets a
        /// property, and internal actions before and after the installation whose conditions
        /// read it; the properties reach the saved settings.
        /// </summary>
        [Fact]
        public void AuthorActionsSetProperties()
        {
            string tools = AskTool("SetProperty SAMPLEEXTERNAL = \"yes\"");
            m_set.AddActions(
                new object[] { "AskTool", "", 0, "ask.sh", "", "", "", 1, 0, 7, 0 },
                new object[] { "SetWhenAsked", "[SAMPLEEXTERNAL]==yes", 0, "SetDefaultProperty", "property=SAMPLEASKED;value=1", "", "", 0, 1, 11, 1 },
                new object[] { "SetWhenNotAsked", "[SAMPLEEXTERNAL]==no", 0, "SetDefaultProperty", "property=SAMPLENOTASKED;value=1", "", "", 0, 1, 12, 1 });
            BootstrapperRun.Result result = m_run.Run("--install", "--nogui", "--load", m_answers, "--msisearchpath", m_set.Folder, "--searchpath", tools);
            Assert.True(result.GlobalReturn == 0, result.ToString());
            string saved = File.ReadAllText(Path.Combine(m_run.InstalledBootstrapperFolder(InstallationSet.MainProductCode), "Bootstrapper.data"));
            Assert.Contains("p=SAMPLEEXTERNAL=yes", saved);
            Assert.Contains("p=SAMPLEPRE=1", saved);
            Assert.Contains("p=SAMPLEASKED=1", saved);
            Assert.DoesNotContain("SAMPLENOTASKED", saved);
        }

        /// <summary>
        /// An error that the author's vital program reports stops the installation, also when a
        /// later line of its output sets a property.
        /// </summary>
        [Fact]
        public void AuthorActionErrorStopsTheInstall()
        {
            string tools = AskTool("Error \"Disk full\" (\"Need 2 GB\")", "SetProperty SAMPLEEXTERNAL = \"yes\"");
            m_set.AddActions(new object[] { "AskTool", "", 0, "ask.sh", "", "", "", 1, 0, 7, 0 });
            BootstrapperRun.Result result = m_run.Run("--install", "--nogui", "--load", m_answers, "--msisearchpath", m_set.Folder, "--searchpath", tools);
            Assert.True(result.GlobalReturn < 0, result.ToString());
            Assert.Empty(m_run.InstalledProducts());
        }

        /// <summary>
        /// Writes the author's program ask.sh, which prints the given lines, into a folder of its
        /// own; returns the folder.
        /// </summary>
        private string AskTool(params string[] lines)
        {
            string tools = Path.Combine(m_run.Root, "Tools");
            Directory.CreateDirectory(tools);
            string program = Path.Combine(tools, "ask.sh");
            StringBuilder script = new StringBuilder("#!/bin/sh\n");
            foreach (string line in lines)
            {
                script.Append("echo '").Append(line).Append("'\n");
            }
            File.WriteAllText(program, script.ToString());
            Process.Start("chmod", "+x " + program).WaitForExit();
            return tools;
        }
    }
}
