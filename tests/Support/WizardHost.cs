using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.Helpers.MsInstallerInterface;

namespace torneTec.SetupGen.Bootstrapper.Tests.Support
{
    /// <summary>
    /// The state the wizard pages need in-process, as the program sets it up before its actions
    /// run: an empty command line parsed, Globals with its default properties and the shown
    /// background window that owns the pages. Dispose puts it back: Globals cleared again (fresh
    /// default properties), no MATLAB store, no installed instances, no background window, an
    /// empty last result, and the installation set folder deleted.
    /// </summary>
    internal sealed class WizardHost : IDisposable
    {
        private string m_SetFolder;
        private string m_InstalledFolder;

        public WizardHost()
        {
            CommandLine.Parse();
            Globals.ClearGlobals();
            BackgroundWindow.ShowBackgroundWindow();
        }

        /// <summary>The global property store.</summary>
        public PropertyStore Properties
        {
            get { return PropertyStore.GlobalProperties; }
        }

        /// <summary>
        /// Writes the sample installation set into a new folder and reads Globals from it, as the
        /// program does for an installation from that folder (MsiSearchPath).
        /// </summary>
        public InstallationSet LoadInstallationSet()
        {
            m_SetFolder = Path.Combine(Path.GetTempPath(), "wizard-" + Guid.NewGuid().ToString("N"));
            InstallationSet set = InstallationSet.Write(m_SetFolder);
            // as the command line gives it: with a separator at the end
            Properties.AddProperty("MsiSearchPath", m_SetFolder + Path.DirectorySeparatorChar);
            Properties.AddProperty("SearchPath", m_SetFolder + Path.DirectorySeparatorChar);
            Globals.InitFromMsiFiles(m_SetFolder);
            return set;
        }

        /// <summary>
        /// Installs the main package of the sample set, written with the given version, through
        /// Windows Installer; Dispose removes it again.
        /// </summary>
        public void InstallProduct(string version)
        {
            m_InstalledFolder = Path.Combine(Path.GetTempPath(), "installed-" + Guid.NewGuid().ToString("N"));
            InstallationSet installed = InstallationSet.Write(m_InstalledFolder, productVersion: version);
            Check(MsInstallerComInterop.MsiInstallProduct(installed.MainPackage, string.Empty));
        }

        /// <summary>
        /// Creates Globals' MATLAB store as the program does at the start of an install, once the
        /// installation set is read (pages that take the installation folder tell it to the store);
        /// the MATLAB service assembly is the one beside the tests. The first store of the process
        /// reads the set's SetupInfo.xml (MatlabStore's static constructor), so the supported
        /// MATLABs are the sample set's whichever test creates a store first.
        /// </summary>
        public void CreateMatlabStore()
        {
            if (m_SetFolder == null)
            {
                LoadInstallationSet();
            }
            Properties.AddProperty("_BsInstall", "1");
            Properties.AddProperty("_BsMLServiceAssemblyPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CmnDsMLInstallServiceBootstrapper.dll"));
            Globals.CreateMatlabStore();
        }

        /// <summary>
        /// Runs a registered action of a new UIActionStore as ActionStore does (its arguments,
        /// when there are any, as the one string of an object array), with one step per dialog.
        /// </summary>
        public Shown Show(string action, string arguments, params Action<Form>[] steps)
        {
            Shown shown = new Shown();
            UIAction uiAction = new UIActionStore().Actions[action];
            shown.Dialogs = DialogDriver.Run(
                () => shown.Result = uiAction.ShowWithArgs(out shown.ResultString, arguments == null ? null : new object[] { arguments }),
                steps);
            return shown;
        }

        public void Dispose()
        {
            BackgroundWindow.backgroundForm.Dispose();
            BackgroundWindow.backgroundForm = null;
            CmdLineOptions.ClOptions.NoGui = false;
            UIActionStore.LastDlgResult = new UIActionStore.AsyncShowDialogResult();
            UIActionStore.ReadDefaultTargetDir = true;
            InstanceStore.InstalledInstances = new List<ArpMainEntry>();
            Globals.MATLABStore = null;
            Globals.ClearGlobals();
            if (m_InstalledFolder != null)
            {
                Check(MsInstallerComInterop.MsiConfigureProductEx(InstallationSet.MainProductCode, MsInstallerComInterop.InstallLevel.INSTALLLEVEL_DEFAULT, MsInstallerComInterop.MsiInstallState.INSTALLSTATE_ABSENT, string.Empty));
                Directory.Delete(m_InstalledFolder, true);
            }
            if (m_SetFolder != null)
            {
                Directory.Delete(m_SetFolder, true);
            }
        }

        private static void Check(uint result)
        {
            if (result != 0)
            {
                throw new InvalidOperationException("Windows Installer returned " + result);
            }
        }

        /// <summary>What an action gave back and the dialogs it showed.</summary>
        internal sealed class Shown
        {
            public UIAction.UIActionResult Result;
            public string ResultString;
            public List<Form> Dialogs;
        }
    }
}
