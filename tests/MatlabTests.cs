using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.MATLABIntegrationHelper;
using torneTec.SetupGen.Bootstrapper.Tests.Support;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using torneTec.SetupGen.Bootstrapper.UserInterface.MatlabIntegration;
using Xunit;

namespace torneTec.SetupGen.Bootstrapper.Tests
{
    /// <summary>
    /// MATLAB integration: the start-up search for the install-service assembly, the MATLAB
    /// selection dialog and the ConfigureMatlab action, in-process against stand-in MATLABs and an
    /// installation set whose SetupInfo.xml supports 64-bit MATLABs from 9.0 on and 9.5.0 directly.
    /// MatlabStore reads SetupInfo.xml once per process (static constructor), from MsiSearchPath
    /// in an install run: every installation set of the tests names the same MATLABs and every
    /// test creates the store in an install run from a set, so whichever does it first, it reads these.
    /// </summary>
    public class MatlabTests : IDisposable
    {
        // MATLAB versions whose registry keys (9.5, 9.3, 9.1, 9.0, 8.6) no other test uses
        private const string Supported = "9.5.0.944444";
        /// <summary>
        /// A 64-bit MATLAB newer than 9.0 that SetupInfo.xml does not name; it is listed in the
        /// dialog but left unchecked.
        /// </summary>
        private const string Unlisted = "9.3.0.713579";
        private const string Broken = "9.1.0.441655";
        /// <summary>
        /// Created with native64Bit false, so the 64-bit installation set leaves it out of the
        /// dialog.
        /// </summary>
        private const string Bit32 = "9.0.0.341360";
        /// <summary>
        /// Below the 9.0 minimum, so the dialog does not list it.
        /// </summary>
        private const string TooOld = "8.6.0.267246";

        /// <summary>
        /// The GUID in "N" format is 32 hex digits, giving each test instance its own folder;
        /// Dispose deletes the whole tree.
        /// </summary>
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "MatlabTests-" + Guid.NewGuid().ToString("N"));
        private readonly string m_TargetDir;
        /// <summary>
        /// Versions registered through AddMatlab; the registrations live outside m_Root, so Dispose
        /// unregisters each one.
        /// </summary>
        private readonly List<string> m_Registered = new List<string>();

        public MatlabTests()
        {
            // The set must contain the MATLAB integration feature, which the ConfigureMatlab tests
            // select through InstallationSet.MatlabIntegrationFeature.
            InstallationSet set = InstallationSet.Write(Path.Combine(m_Root, "set"), matlabIntegration: true);
            CommandLine.Parse("--install", "--msisearchpath", set.Folder);
            m_TargetDir = Path.Combine(m_Root, "target");

            // Globals is static, so it is cleared before any property is added; the install flag
            // and search path are set before InitFromMsiFiles reads the set.
            Globals.ClearGlobals();
            Globals.Properties.AddProperty("_BsInstall", "1");
            Globals.Properties.AddProperty("MsiSearchPath", set.Folder + Path.DirectorySeparatorChar);
            // Passed with a trailing separator, like the MsiSearchPath property above.
            Globals.InitFromMsiFiles(set.Folder + Path.DirectorySeparatorChar);
            Globals.Properties.AddProperty("DSTARGETDIR", m_TargetDir);
            // Points at the install-service assembly beside the test assembly; the start-up test
            // shows the program refuses to run without it.
            Globals.Properties.AddProperty("_BsMLServiceAssemblyPath",
                Path.Combine(Path.GetDirectoryName(typeof(MatlabTests).Assembly.Location), "CmnDsMLInstallServiceBootstrapper.dll"));
            // Created only after the install flag and search path are in place, since the store
            // reads SetupInfo.xml from MsiSearchPath in an install run.
            Globals.CreateMatlabStore();
            string result;
            // The integration is keyed by m_TargetDir, which is also the folder the
            // MatlabQueryShim checks later ask about.
            InternalBsActionStore.ExecuteFunction("SetMatlabIntegrationInstallationSetDirectory", m_TargetDir, out result);
        }

        public void Dispose()
        {
            foreach (string version in m_Registered)
            {
                MatlabHost.Unregister(version);
            }
            // The integration file sits under ProgramData, outside m_Root, so a saved integration
            // would otherwise carry over into the next test.
            string integrationFolder = Path.GetDirectoryName(IntegrationFile);
            if (Directory.Exists(integrationFolder))
            {
                Directory.Delete(integrationFolder, true);
            }
            // The tests create the background form through ShowBackgroundWindow; it is disposed
            // and set back to null so no form outlives the test.
            if (BackgroundWindow.backgroundForm != null)
            {
                BackgroundWindow.backgroundForm.Dispose();
                BackgroundWindow.backgroundForm = null;
            }
            // These error levels are static fields; resetting them lets the next test's 0 or -100
            // assertions reflect only its own run.
            ErrorState.PreMsiErrorLevel_3 = 0;
            ErrorState.InternalBSActionStoreErrorLevel_5 = 0;
            Globals.ClearGlobals();
            Directory.Delete(m_Root, true);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StartNeedsTheInstallServiceAssemblyNextToTheProgram(bool withAssembly)
        {
            // A copy of the test output folder serves as the program folder; with withAssembly
            // false, only CmnDsMLInstallServiceBootstrapper.dll is left out.
            string program = Path.Combine(m_Root, "program");
            Directory.CreateDirectory(program);
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(typeof(MatlabTests).Assembly.Location)))
            {
                if (withAssembly || Path.GetFileName(file) != "CmnDsMLInstallServiceBootstrapper.dll")
                {
                    File.Copy(file, Path.Combine(program, Path.GetFileName(file)));
                }
            }
            string answers = Path.Combine(m_Root, "answers.ini");
            // The answers file loaded by --load holds only an empty [SystemInfo] section.
            File.WriteAllText(answers, "[SystemInfo]\r\n");
            // an empty installation set: a start that gets past the assembly search ends soon after
            string noSet = Directory.CreateDirectory(Path.Combine(m_Root, "noset")).FullName;

            // Starts the real program as a separate process, without a GUI.
            BootstrapperRun.Result run = new BootstrapperRun().RunProgram(Path.Combine(program, "BootStrapper.exe"),
                "--install", "--nogui", "--load", answers, "--msisearchpath", noSet);

            // Without the assembly, the log shows the find-module error, the background window is
            // never created, and the exit code is 255; with it, the reverse holds.
            Assert.Equal(!withAssembly, run.Log.Contains(Resources.Msg_Error_FindMLServiceModule));
            Assert.Equal(withAssembly, run.Log.Contains("Creating the global background window."));
            if (!withAssembly)
            {
                Assert.Equal(255, run.ExitCode);
            }
        }

        [Fact]
        public void SelectionDialogListsTheLocalMatlabsWithTheirSupportState()
        {
            string supported = AddMatlab(Supported, "R2018b", true);
            string unlisted = AddMatlab(Unlisted, "R2017b", true);
            AddMatlab(Bit32, "R2016a", false);
            AddMatlab(TooOld, "R2015b", true);
            // The same store runs both dialogs, so the preferred-MATLAB action sees the selection
            // the first dialog made.
            UIActionStore store = new UIActionStore();
            string[] rows = ShowSelectionDialog(store);
            string result;
            // No timer is running here, so this call must return without input; with one MATLAB
            // chosen, PREFERREDMATLAB becomes that MATLAB.
            Assert.Equal(UIAction.UIActionResult.Next, store.Actions["AskPreferredMatlabSupportDialog"].ShowWithArgs(out result, null));

            // the 32-bit MATLAB (64-bit set) and the one older than 9.0 are not listed; the one
            // SetupInfo.xml names is checked
            Assert.Equal(new[] { "R2018b (64-bit) True " + supported, "R2017b (64-bit) False " + unlisted }, rows);
            // _BsMatlabSets holds MATLAB roots separated by ';', with a ';' at both ends, for
            // example ";<root of R2018b>;".
            Assert.Equal(";" + supported + ";", Globals.Properties.GetProperty("_BsMatlabSets"));
            Assert.Equal(supported, Globals.Properties.GetProperty("PREFERREDMATLAB"));
        }

        [Fact]
        public void ConfigureMatlabHooksTheChosenMatlabAndUninstallRemovesTheHook()
        {
            string supported = AddMatlab(Supported, "R2018b", true);
            string unlisted = AddMatlab(Unlisted, "R2017b", true);
            string broken = AddMatlab(Broken, "R2016b", true);
            File.Delete(Path.Combine(broken, "VersionInfo.xml"));
            // the selection of a run without GUI: the dialog integrates the supported MATLABs
            CmdLineOptions.ClOptions.NoGui = true;
            BackgroundWindow.ShowBackgroundWindow();
            string result;
            new UIActionStore().Actions["AskMatlabSupportDialog"].ShowWithArgs(out result, null);
            // Set by hand because this test runs no preferred-MATLAB dialog.
            Globals.Properties.AddProperty("PREFERREDMATLAB", supported);
            Feature feature = Globals.Features.GetFeature(InstallationSet.MatlabIntegrationFeature);
            // The feature is selected for install, so ConfigureMatlab adds hooks rather than
            // removing them.
            feature.NewSelectionState = true;

            // Success is judged only by the static error level staying 0 and by the hook files.
            InternalBsActionStore.ExecuteFunction("ConfigureMatlab", string.Empty, out result);

            Assert.Equal(0, ErrorState.InternalBSActionStoreErrorLevel_5);
            Assert.True(File.Exists(Hook(supported)));
            Assert.False(File.Exists(Hook(unlisted)));
            Assert.False(File.Exists(Hook(broken)));
            string preferred;
            // Reads back the preferred MATLAB that ConfigureMatlab saved for m_TargetDir.
            Assert.True(new MatlabQueryShim().GetMatlabInstallationForClassicTornetecInstallation(m_TargetDir, out preferred));
            Assert.Equal(supported, preferred);

            // the uninstall run: a new MATLAB store reads the saved integration
            Globals.CreateMatlabStore();
            Globals.Properties.DeleteProperty("_BsMatlabIntegrationInfoInitielized");
            // Installed before but deselected now: a removal, which must delete the hook and the
            // saved preference.
            feature.OldInstallationState = true;
            feature.NewSelectionState = false;

            InternalBsActionStore.ExecuteFunction("ConfigureMatlab", string.Empty, out result);

            Assert.Equal(0, ErrorState.InternalBSActionStoreErrorLevel_5);
            Assert.False(File.Exists(Hook(supported)));
            Assert.False(new MatlabQueryShim().GetMatlabInstallationForClassicTornetecInstallation(m_TargetDir, out preferred));
        }

        [Fact]
        public void ConfigureMatlabHooksAnUnlistedMatlabTheUserChose()
        {
            AddMatlab(Supported, "R2018b", true);
            string unlisted = AddMatlab(Unlisted, "R2017b", true);
            // The user's choice is written directly: only the MATLAB that SetupInfo.xml does not
            // name.
            Globals.Properties.AddProperty("_BsMatlabSets", ";" + unlisted + ";");
            CmdLineOptions.ClOptions.NoGui = true;
            BackgroundWindow.ShowBackgroundWindow();
            string result;
            new UIActionStore().Actions["AskMatlabSupportDialog"].ShowWithArgs(out result, null);
            Globals.Features.GetFeature(InstallationSet.MatlabIntegrationFeature).NewSelectionState = true;

            InternalBsActionStore.ExecuteFunction("ConfigureMatlab", string.Empty, out result);

            Assert.True(File.Exists(Hook(unlisted)));
        }

        [Theory]
        [InlineData(true, 0)]
        [InlineData(false, -100)]
        public void SilentMatlabPathMustBeAnExistingFolder(bool exists, int errorLevel)
        {
            // The missing case uses a folder under m_Root that is never created.
            string root = exists ? AddMatlab(Supported, "R2018b", true) : Path.Combine(m_Root, "MATLAB", "none");
            Globals.Properties.AddProperty("MATLABPATH", root);
            CmdLineOptions.ClOptions.NoGui = true;
            BackgroundWindow.ShowBackgroundWindow();
            string result;

            // Both cases continue with Next; a missing folder shows up only as -100 in
            // PreMsiErrorLevel_3, and MATLABPATH keeps the given value in both.
            Assert.Equal(UIAction.UIActionResult.Next, new UIActionStore().Actions["GetMATLABPathDialog"].ShowWithArgs(out result, null));
            Assert.Equal(errorLevel, ErrorState.PreMsiErrorLevel_3);
            Assert.Equal(root, Globals.Properties.GetProperty("MATLABPATH"));
        }

        [Fact]
        public void CorruptIntegrationFileIsStartedAfresh()
        {
            string supported = AddMatlab(Supported, "R2018b", true);
            Directory.CreateDirectory(Path.GetDirectoryName(IntegrationFile));
            // Truncated XML with an unclosed element.
            File.WriteAllText(IntegrationFile, "<MatlabIntegration><MatlabInstallation");
            string result;

            // Despite the corrupt file, the error level stays 0 and the info lists only the one
            // registered 64-bit MATLAB.
            InternalBsActionStore.ExecuteFunction("InitializeMatlabIntegrationInfo", string.Empty, out result);

            Assert.Equal(0, ErrorState.InternalBSActionStoreErrorLevel_5);
            Assert.Equal(new[] { supported }, Globals.MATLABStore.matlabIntegrationInfo.GetMatlabInstallations(Globals.MATLABStore.PlatformFilterMatlab));
        }

        [Fact]
        public void SelectionDialogOfAModifyRunShowsTheSavedIntegration()
        {
            string supported = AddMatlab(Supported, "R2018b", true);
            string unlisted = AddMatlab(Unlisted, "R2017b", true);
            // Saves, through the shim, an integration of the unlisted MATLAB for m_TargetDir
            // before the dialog runs.
            MatlabIntegrationInfoShim saved = new MatlabIntegrationInfoShim();
            saved.Initialize();
            saved.AddMatlabInstallation(unlisted);
            saved.SetIntegrated(m_TargetDir, unlisted);
            saved.SaveChanges();
            // Turns the run into a modify run, so the dialog checks the saved integration instead
            // of the MATLAB that SetupInfo.xml names.
            Globals.Properties.AddProperty("_BsInstall", "0");
            Globals.Properties.AddProperty("_BsModify", "1");

            string[] rows = ShowSelectionDialog(new UIActionStore());

            Assert.Equal(new[] { "R2018b (64-bit) False " + supported, "R2017b (64-bit) True " + unlisted }, rows);
            Assert.Equal(";" + unlisted + ";", Globals.Properties.GetProperty("_BsMatlabSets"));
        }

        [Fact]
        public void PreferredMatlabIsAskedAmongSeveralChosenOnes()
        {
            string supported = AddMatlab(Supported, "R2018b", true);
            string unlisted = AddMatlab(Unlisted, "R2017b", true);
            // The roots are stored unlisted first, yet the combo box lists R2018b first, so index
            // 1 picks R2017b and yields version "9.3".
            Globals.Properties.AddProperty("_BsMatlabSets", ";" + unlisted + ";" + supported + ";");
            string[] items = null;

            ShowDialog<TornetecAskPreferredMatlabVersionsDialog>(new UIActionStore(), "AskPreferredMatlabSupportDialog", dialog =>
            {
                ComboBox choice = Find<ComboBox>(dialog, "cbSelectMatlab");
                items = choice.Items.Cast<string>().ToArray();
                choice.SelectedIndex = 1;
            });

            Assert.Equal(new[] { "MATLAB R2018b (64-bit) (9.5.0)", "MATLAB R2017b (64-bit) (9.3)" }, items);
            Assert.Equal(unlisted, Globals.Properties.GetProperty("PREFERREDMATLAB"));
            Assert.Equal("9.3", Globals.Properties.GetProperty("PREFERREDMATLABVERSION"));
        }

        /// <summary>
        /// Runs the UI action AskMatlabSupportDialog with its dialog shown and leaves it by Next.
        /// </summary>
        /// <returns>the rows the dialog lists: release, checked, MATLAB root</returns>
        private static string[] ShowSelectionDialog(UIActionStore store)
        {
            string[] rows = null;
            ShowDialog<TornetecAskMatlabVersionsDialog>(store, "AskMatlabSupportDialog", dialog =>
            {
                // A null name takes the first MatlabIntegrationControl; each row becomes, for
                // example, "R2018b (64-bit) True <root>".
                rows = Find<MatlabIntegrationControl>(dialog, null).MatlabIntegrationData
                    .Select(row => row.MlRelease + " " + row.Select + " " + row.MatlabRoot).ToArray();
            });
            return rows;
        }

        /// <summary>
        /// Runs a UI action with its dialog shown; once the dialog is up, hands it to
        /// <paramref name="onShown"/> and then presses Next.
        /// </summary>
        private static void ShowDialog<TDialog>(UIActionStore store, string action, Action<TDialog> onShown) where TDialog : Form
        {
            // The dialog must actually be shown here, and NoGui stays false after this helper
            // returns.
            CmdLineOptions.ClOptions.NoGui = false;
            BackgroundWindow.ShowBackgroundWindow();
            // The WinForms Timer ticks through the thread's message loop, so it fires only while
            // ShowWithArgs runs a loop for the dialog; it polls every 100 ms.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    TDialog dialog = Application.OpenForms.OfType<TDialog>().FirstOrDefault();
                    // A form can be in OpenForms before it is shown, so the callback waits until
                    // it is visible.
                    if (dialog != null && dialog.Visible)
                    {
                        // Stopped first so that the callback and the click happen only once.
                        timer.Stop();
                        onShown(dialog);
                        Find<Button>(dialog, "btnNext").PerformClick();
                    }
                };
                timer.Start();
                string result;
                // Kept inside the using block, so the timer is disposed only after the action has
                // returned.
                Assert.Equal(UIAction.UIActionResult.Next, store.Actions[action].ShowWithArgs(out result, null));
            }
        }

        /// <summary>
        /// The file in which the install service keeps the integrations.
        /// </summary>
        private static string IntegrationFile
        {
            // A machine-wide location taken from the ProgramData environment variable, not under
            // m_Root.
            get { return Path.Combine(Environment.GetEnvironmentVariable("ProgramData"), "torneTec", "MatlabIntegration", "matlabintegration.xml"); }
        }

        /// <summary>
        /// The hook file the integration puts into a MATLAB root.
        /// </summary>
        private static string Hook(string matlabRoot)
        {
            return Path.Combine(matlabRoot, "toolbox", "tornetec", "dsmatlab.mdl");
        }

        private string AddMatlab(string version, string release, bool native64Bit)
        {
            // The version is recorded before Create, so Dispose unregisters it even if Create
            // fails partway.
            m_Registered.Add(version);
            return MatlabHost.Create(Path.Combine(m_Root, "MATLAB", release), version, release, native64Bit);
        }

        /// <summary>
        /// A depth-first search in Controls order: it returns the first T whose name matches (any
        /// name when name is null), or null when none does.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                T found = child as T;
                if (found != null && (name == null || found.Name == name))
                {
                    return found;
                }
                // Descends into every child, including children that are not a T, so nested panels
                // are searched too.
                found = Find<T>(child, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
