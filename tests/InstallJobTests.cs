using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using torneTec.SetupGen.Bootstrapper.Tests.Support;
using Xunit;

namespace torneTec.SetupGen.Bootstrapper.Tests
{
    /// <summary>
    /// The install jobs of BootStrapper.exe, each run as a child process on the sample
    /// installation set: silent install, response file, help, log copies and the guards.
    /// </summary>
    public class InstallJobTests
    {
        private readonly BootstrapperRun m_run = new BootstrapperRun();
        private readonly InstallationSet m_set;
        private readonly string m_answers;

        public InstallJobTests()
        {
            m_set = InstallationSet.Write(Path.Combine(m_run.Root, "Set"));
            m_answers = Path.Combine(m_run.Root, "answers.ini");
            // the answers of a silent install: the product, all features
            File.WriteAllText(m_answers, "[SystemInfo]\nMAINPRODUCTCODE=" + InstallationSet.MainProductCode + "\n" +
                "[FeatureTreeSelectionDialog]\ng=true\nf=all\n");
        }

        private string[] SilentInstall(params string[] more)
        {
            string[] args = { "--install", "--nogui", "--load", m_answers, "--msisearchpath", m_set.Folder };
            string[] all = new string[args.Length + more.Length];
            args.CopyTo(all, 0);
            more.CopyTo(all, args.Length);
            return all;
        }

        /// <summary>
        /// Checks what a complete install leaves: both products, the Add/Remove Programs entry,
        /// the files beside the installed bootstrapper and the log folder.
        /// </summary>
        internal static void AssertInstalled(BootstrapperRun run, BootstrapperRun.Result result)
        {
            Assert.True(result.GlobalReturn == 0 && result.ExitCode == 0, result.ToString());
            Assert.Contains(InstallationSet.MainProductCode, run.InstalledProducts());
            Assert.Contains(InstallationSet.SecondProductCode, run.InstalledProducts());
            Assert.Equal(InstallationSet.DisplayName, run.RegistryValue(
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + InstallationSet.MainProductCode, "DisplayName"));
            string bootstrapper = run.InstalledBootstrapperFolder(InstallationSet.MainProductCode);
            foreach (string file in new[] { "Bootstrapper.data", "SetupInfo.xml", "programs.txt" })
            {
                Assert.True(File.Exists(Path.Combine(bootstrapper, file)), file);
            }
            Assert.True(File.Exists(Path.Combine(run.LogFolder(InstallationSet.MainProductCode), "torneTecInstaller.log")));
        }

        private const string Next = "^&Next >$";

        /// <summary>
        /// Goes through the wizard pages of the set with Next: welcome, EULA (accepted here when
        /// asked), install path, feature selection, summary.
        /// </summary>
        private static void Wizard(bool acceptEula)
        {
            Screen.Click("^Welcome$", Next);
            if (acceptEula)
            {
                Screen.Settled("^License Agreement$");
                Screen.Click(Screen.WaitFor("^I &accept"));
            }
            Screen.Click("^License Agreement$", Next);
            Screen.Click("^Installation Folder$", Next);
            Screen.Click("^Select Features$", Next);
        }

        /// <summary>
        /// The wizard, then the start of the installation on the summary page and the finish message.
        /// </summary>
        private static void WizardInstall(bool acceptEula)
        {
            Wizard(acceptEula);
            Screen.Click("^Start Installation$", Next);
            Screen.Click(Screen.Settled("^OK$"));
        }

        [Fact]
        public void WizardInstallsTheSet()
        {
            AssertInstalled(m_run, m_run.Drive(BootstrapperRun.Program, () => WizardInstall(true), "--install", "--msisearchpath", m_set.Folder));
        }

        [Fact]
        public void RunWithoutArgumentsFromTheSetInstallsIt()
        {
            string exe = BootstrapperRun.CopyProgramTo(m_set.Folder);
            AssertInstalled(m_run, m_run.Drive(exe, () => WizardInstall(true)));
        }

        [Fact]
        public void SaveWithConfigOnlyWritesTheAnswersAndInstallsNothing()
        {
            string saved = Path.Combine(m_run.Root, "saved.ini");
            BootstrapperRun.Result result = m_run.Drive(BootstrapperRun.Program, () =>
            {
                Wizard(true);
                Screen.Click("^Start Installation$", "^&Save$");
            }, "--install", "--save", saved, "--configonly", "--msisearchpath", m_set.Folder);
            Assert.True(result.GlobalReturn == 0, result.ToString());
            Assert.Empty(m_run.InstalledProducts());
            string answers = File.ReadAllText(saved);
            Assert.Contains("[FeatureTreeSelectionDialog]", answers);
            Assert.Contains("EULAACCEPTED", answers);
            Assert.Contains("MAINPRODUCTCODE=" + InstallationSet.MainProductCode, answers);
        }

        /// <summary>
        /// The loaded answers accept the EULA (Next works without a click on accept) and choose
        /// another install folder.
        /// </summary>
        [Fact]
        public void LoadedAnswersFillTheWizard()
        {
            string target = Path.Combine(m_run.Root, "Other");
            File.WriteAllText(m_answers, "[EulaDialog]\ng=true\np=SetProperty EULAACCEPTED=\"1\"\n" +
                "[GetInstallPathDialog]\ng=true\np=SetProperty DSTARGETDIR=\"" + target + "\"\n" +
                "[SystemInfo]\nMAINPRODUCTCODE=" + InstallationSet.MainProductCode + "\n");
            BootstrapperRun.Result result = m_run.Drive(BootstrapperRun.Program, () => WizardInstall(false), "--install", "--load", m_answers, "--msisearchpath", m_set.Folder);
            AssertInstalled(m_run, result);
            Assert.Equal(target, m_run.RegistryValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + InstallationSet.MainProductCode, "InstallLocation"));
        }

        [Fact]
        public void SilentInstallWithLoadedAnswersInstallsTheSet()
        {
            AssertInstalled(m_run, m_run.Run(SilentInstall()));
        }

        /// <summary>
        /// Answers that deselect package C: A and B are installed without C's file, and with them
        /// the installed bootstrapper, which both require.
        /// </summary>
        [Fact]
        public void SilentInstallLeavesOutADeselectedFeature()
        {
            File.WriteAllText(m_answers, File.ReadAllText(m_answers).Replace("f=all", "f=custom") +
                "[CustomFeatureTreeDeSelection]\nc=Package A\\\\Package C\n");
            AssertInstalled(m_run, m_run.Run(SilentInstall()));
            string target = Path.Combine(m_run.Folder("ProgramFiles"), "torneTec", "Sample");
            Assert.True(File.Exists(Path.Combine(target, InstallationSet.FileName(InstallationSet.PackageA))));
            Assert.False(File.Exists(Path.Combine(target, InstallationSet.FileName(InstallationSet.PackageC))));
        }

        /// <summary>
        /// A package that fails to install: the transaction is rolled back and the run ends with a
        /// negative code.
        /// </summary>
        [Fact]
        public void SilentInstallOfAFailingPackageEndsWithAnError()
        {
            InstallationSet.Write(m_set.Folder, "1603");
            BootstrapperRun.Result result = m_run.Run(SilentInstall());
            Assert.True(result.GlobalReturn < 0, result.ToString());
            Assert.Empty(m_run.InstalledProducts());
        }

        /// <summary>
        /// The second package asks for a restart (3010): a silent run asks no one and restarts
        /// (through the stand-in, which only records the call).
        /// </summary>
        [Fact]
        public void SilentInstallNeedingRestartRestartsWithoutAsking()
        {
            InstallationSet.Write(m_set.Folder, "3010");
            BootstrapperRun.Result result = m_run.Run(SilentInstall());
            Assert.True(result.GlobalReturn == 0, result.ToString());
            Assert.Contains("ExitWindowsEx", File.ReadAllText(Path.Combine(m_run.Folder("windir"), "host-calls.log")));
        }

        [Fact]
        public void ResponseFileGivesTheOptions()
        {
            string responseFile = Path.Combine(m_run.Root, "options.txt");
            File.WriteAllLines(responseFile, new[] { "--comment \"silent install of the sample\"" });
            File.AppendAllLines(responseFile, SilentInstall());
            AssertInstalled(m_run, m_run.Run("@" + responseFile));
        }

        private static string MsiLog(string folder)
        {
            return File.ReadAllText(Assert.Single(Directory.GetFiles(folder, "MSI*.log")));
        }

        /// <summary>
        /// The MSI log holds the operations of the transaction; with --verbose it also names the
        /// files laid down, without it not.
        /// </summary>
        [Fact]
        public void LogfileAndVerboseCopyTheLogs()
        {
            string logs = Path.Combine(m_run.Root, "Logs");
            Directory.CreateDirectory(logs);
            BootstrapperRun.Result result = m_run.Run(SilentInstall("--logfile", logs, "--verbose"));
            Assert.True(result.GlobalReturn == 0, result.ToString());
            Assert.True(File.Exists(Path.Combine(logs, "torneTecInstaller.log")));
            string fileOfA = InstallationSet.FileName(InstallationSet.PackageA);
            string verbose = MsiLog(logs);
            Assert.Contains("Installation completed successfully", verbose);
            Assert.Contains(fileOfA, verbose);

            BootstrapperRun other = new BootstrapperRun();
            result = other.Run(SilentInstall());
            Assert.True(result.GlobalReturn == 0, result.ToString());
            string reduced = MsiLog(other.LogFolder(InstallationSet.MainProductCode));
            Assert.Contains("Installation completed successfully", reduced);
            Assert.DoesNotContain(fileOfA, reduced);
        }

        [Fact]
        public void HelpWithoutGuiPrintsTheUsageAndEnds()
        {
            BootstrapperRun.Result result = m_run.Run("--help", "--nogui");
            Assert.Equal(255, result.ExitCode);
            Assert.Contains("--msisearchpath", result.Output);
            Assert.Contains("@", result.Output);
        }

        /// <summary>
        /// Mono's named mutexes are seen only inside one process: the copy that runs first is
        /// this test process, the second is the program's start called in it.
        /// </summary>
        [Fact]
        public void SecondRunningCopyEnds()
        {
            MethodInfo main = Assembly.Load("BootStrapper").GetType("torneTec.SetupGen.Bootstrapper.Bootstrapper")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            using (Mutex first = new Mutex(true, "nameMutex"))
            {
                Assert.Equal(-1, main.Invoke(null, new object[] { new[] { "--install", "--nogui", "--load", m_answers, "--msisearchpath", m_set.Folder } }));
                first.ReleaseMutex();
            }
        }

        [Fact]
        public void BadLoadFileEndsTheRun()
        {
            BootstrapperRun.Result result = m_run.Run("--install", "--nogui", "--load", Path.Combine(m_run.Root, "missing.ini"), "--msisearchpath", m_set.Folder);
            Assert.Equal(255, result.ExitCode);
            Assert.Empty(m_run.InstalledProducts());
        }

        [Fact]
        public void RunningInstallationEndsTheRun()
        {
            // another process (this one) holds the Windows Installer
            m_run.SetRegistryValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\InProgress", "ProcessId", Process.GetCurrentProcess().Id.ToString());
            BootstrapperRun.Result result = m_run.Run(SilentInstall());
            Assert.True(result.GlobalReturn == -2, result.ToString());
            Assert.Empty(m_run.InstalledProducts());
        }

        [Fact]
        public void ListedProgramRunningEndsSilentRun()
        {
            using (Process sleep = Process.Start("sleep", "120"))
            {
                try
                {
                    File.WriteAllText(Path.Combine(m_set.Folder, "programs.txt"), "[GUI]\nsleep.exe\n");
                    BootstrapperRun.Result result = m_run.Run(SilentInstall());
                    Assert.True(result.GlobalReturn == -10, result.ToString());
                    Assert.Empty(m_run.InstalledProducts());
                }
                finally
                {
                    sleep.Kill();
                }
            }
        }
    }
}
