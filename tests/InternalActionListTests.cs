/*
 * Writes a sample installation set to disk, adds internal action rows to the action list of its
 * first package, loads the set through Globals.InitFromMsiFiles and runs the post-MSI point with
 * Globals.Actions.Execute. The tests then check the effects on disk, in the registry and in
 * Globals.Properties, together with the internal action error level. Globals and ErrorState are
 * static, so each test clears them before loading and again in its finally block.
 */
using System.IO;
using System.Xml;
using Microsoft.Win32;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.Tests.Support;
using Xunit;

namespace torneTec.SetupGen.Bootstrapper.Tests
{
    /// <summary>
    /// The internal actions of CT_BS_Action as the program runs them: the action list of the first
    /// package of an installation set, read by Globals.InitFromMsiFiles and run by ActionStore.
    /// </summary>
    public class InternalActionListTests
    {
        /// <summary>
        /// Key under which CreateInstallationSetInstance registers an instance as a subkey named by
        /// its un= value; the test deletes that subkey afterwards.
        /// </summary>
        private const string InstancesKey = @"SOFTWARE\torneTec\InstallationInformation\InstallationInstances";

        /// <summary>
        /// A post-MSI internal action row: Name, Query, IsUI, Executable, TrueActionArguments,
        /// FalseActionArguments, UiErrorMessage, IsVital, PreMsiInstall, Index, IsInternal.
        /// </summary>
        private static object[] Internal(string name, string query, string function, string arguments, bool vital, int index)
        {
            // The columns follow the order in the summary: IsUI 0, empty false arguments and UI
            // error message, PreMsiInstall 1, IsInternal 1, and vital mapped to 1 or 0. Example:
            // Internal("X", "", "General", "a", true, 20) gives { X, "", 0, General, a, "", "", 1,
            // 1, 20, 1 }.
            return new object[] { name, query, 0, function, arguments, "", "", vital ? 1 : 0, 1, index, 1 };
        }

        /// <summary>
        /// Reads the set as the program does: its folder is the MSI search path.
        /// </summary>
        private static void Init(InstallationSet set)
        {
            // The path is given a trailing separator, the form the command line parsing produces
            // for MsiSearchPath.
            string searchPath = set.Folder + Path.DirectorySeparatorChar;
            // Cleared before loading, so no actions or properties from an earlier test are run or
            // read.
            Globals.ClearGlobals();
            ErrorState.InternalBSActionStoreErrorLevel_5 = 0;
            Globals.Properties.AddProperty("MsiSearchPath", searchPath);
            Globals.InitFromMsiFiles(searchPath);
        }

        [Fact]
        public void PostMsiListRunsItsInternalFunctions()
        {
            InProcess.Start();
            string root = InProcess.NewFolder();
            string target = Path.Combine(root, "Target");
            InstallationSet set = InstallationSet.Write(Path.Combine(root, "Set"));
            set.AddActions(
                Internal("MakeData", "", "General", "CreateFolder;folder=" + Path.Combine(target, "Data"), true, 20),
                Internal("SkipData", "[_BsUninstall]==1", "General", "CreateFolder;folder=" + Path.Combine(target, "Skipped"), true, 21),
                Internal("CopySample", "", "SetDefaultProperty", "property=SAMPLECOPY;value=[CP_SampleProperty]", true, 22),
                Internal("Register", "", "CreateInstallationSetInstance", "un=Sample Test;root=" + target + ";sbn=42", true, 23));
            Init(set);
            try
            {
                // Execute returns true here because no vital action fails.
                Assert.True(Globals.Actions.Execute(ActionExecutePoint.PostMsi));

                Assert.True(Directory.Exists(Path.Combine(target, "Data")));
                // SkipData's query [_BsUninstall]==1 does not hold during this install run, so its
                // folder must not be created.
                Assert.False(Directory.Exists(Path.Combine(target, "Skipped")));
                // None of the four rows added here sets SAMPLEPOST; the value comes from the
                // sample set's own action list.
                Assert.Equal("1", Globals.Properties.GetProperty("SAMPLEPOST"));
                // CopySample resolves [CP_SampleProperty] before storing it, so SAMPLECOPY holds
                // that property's value and not the bracketed name.
                Assert.Equal("sample", Globals.Properties.GetProperty("SAMPLECOPY"));
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstancesKey + @"\Sample Test"))
                {
                    Assert.Equal(target, key.GetValue("InstallationRoot"));
                    Assert.Equal("42", key.GetValue("SetupBuildNumber"));
                }
                XmlDocument info = new XmlDocument();
                info.Load(Path.Combine(target, "InstallationSet", "Info", "InstallationSetInstance.xml"));
                Assert.Equal("Sample Test", info.DocumentElement.GetAttribute("UniqueName"));
                // Zero shows that none of the internal actions reported a failure.
                Assert.Equal(0, ErrorState.InternalBSActionStoreErrorLevel_5);
            }
            finally
            {
                // Passing false avoids an exception when the run failed before the key was
                // created.
                Registry.LocalMachine.DeleteSubKeyTree(InstancesKey + @"\Sample Test", false);
                ErrorState.InternalBSActionStoreErrorLevel_5 = 0;
                Globals.ClearGlobals();
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// The rows cover General with no sub-function, both vital and non-vital, and General with
        /// the unknown sub-function MakeFolder; in each case the first action fails.
        /// </summary>
        [Theory]
        [InlineData("CreateFolder", true)]
        [InlineData("CreateFolder", false)]
        [InlineData("MakeFolder;folder=Data", true)]
        public void FailingInternalActionStopsTheListOnlyWhenVital(string generalArguments, bool vital)
        {
            InProcess.Start();
            string root = InProcess.NewFolder();
            InstallationSet set = InstallationSet.Write(Path.Combine(root, "Set"));
            set.AddActions(
                Internal("Failing", "", "General", generalArguments, vital, 20),
                Internal("SetAfter", "", "SetDefaultProperty", "property=SAMPLEAFTER;value=1", true, 21));
            Init(set);
            try
            {
                // A vital failure makes Execute return false and stops the list, so SetAfter never
                // runs; a non-vital failure lets the list go on, and Execute returns true.
                Assert.Equal(!vital, Globals.Actions.Execute(ActionExecutePoint.PostMsi));
                Assert.Equal(vital ? null : "1", Globals.Properties.GetProperty("SAMPLEAFTER"));
                // In both cases the failure is recorded as -10000 in the internal action error
                // level.
                Assert.Equal(-10000, ErrorState.InternalBSActionStoreErrorLevel_5);
            }
            finally
            {
                ErrorState.InternalBSActionStoreErrorLevel_5 = 0;
                Globals.ClearGlobals();
                Directory.Delete(root, true);
            }
        }
    }
}
