using System;
using System.Reflection;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.UserInterface;

namespace torneTec.SetupGen.Bootstrapper.Tests.Support
{
    /// <summary>
    /// The state the wizard pages need in-process, as the program sets it up before its actions
    /// run: the command line parsed (empty), Globals with its default properties and the shown
    /// background window that owns the pages. Dispose puts it back: Globals cleared again (fresh
    /// default properties), no MATLAB store, no background window, GUI mode, an empty last result.
    /// </summary>
    internal sealed class WizardHost : IDisposable
    {
        private static readonly Type Globals = typeof(UIActionStore).Assembly.GetType("torneTec.SetupGen.Bootstrapper.DataStores.Globals");

        public WizardHost()
        {
            if (!CmdLineOptions.IsInitialized)
            {
                CmdLineOptions.ParseCommandLine(new string[0], false);
            }
            CallGlobals("ClearGlobals");
            BackgroundWindow.ShowBackgroundWindow();
        }

        /// <summary>The global property store.</summary>
        public PropertyStore Properties
        {
            get { return PropertyStore.GlobalProperties; }
        }

        /// <summary>
        /// Creates Globals' MATLAB store as the program does at start (the pages that take a folder
        /// tell it the installation folder); the MATLAB service assembly is the one beside the tests.
        /// </summary>
        public void CreateMatlabStore()
        {
            Properties.AddProperty("_BsMLServiceAssemblyPath", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CmnDsMLInstallServiceBootstrapper.dll"));
            CallGlobals("CreateMatlabStore");
        }

        public void Dispose()
        {
            BackgroundWindow.backgroundForm.Dispose();
            BackgroundWindow.backgroundForm = null;
            CmdLineOptions.ClOptions.NoGui = false;
            UIActionStore.LastDlgResult = new UIActionStore.AsyncShowDialogResult();
            Globals.GetProperty("MATLABStore", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            CallGlobals("ClearGlobals");
        }

        private static void CallGlobals(string method)
        {
            Globals.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        }
    }
}
