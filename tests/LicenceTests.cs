using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.Tests.Support;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using Xunit;

namespace torneTec.SetupGen.Bootstrapper.Tests
{
    /// <summary>
    /// The licence pages in silent mode (--nogui), in-process: package C of the installation set
    /// needs a licence, packages A and B need none. No key file passes the check.
    /// </summary>
    public class LicenceTests : IDisposable
    {
        private readonly string m_Folder;

        public LicenceTests()
        {
            CommandLine.Parse("--install", "--nogui", "--load", "Setup.ini");
            ErrorState.PreMsiErrorLevel_3 = 0;
            ErrorState.GuiMsiErrorLevel_6 = 0;

            m_Folder = Path.Combine(Path.GetTempPath(), "LicenceTests-" + Guid.NewGuid().ToString("N"));
            InstallationSet set = InstallationSet.Write(Path.Combine(m_Folder, "set"), null, "SAMPLE_LIC,1.0");
            Globals.ClearGlobals();
            Globals.Properties.AddProperty("MsiSearchPath", set.Folder + Path.DirectorySeparatorChar);
            Globals.InitFromMsiFiles(set.Folder);
            Globals.Properties.AddProperty("_BsInstall", "1");

            BackgroundWindow.backgroundForm = new MainBackgroundForm();
            IntPtr handle = BackgroundWindow.backgroundForm.Handle;
        }

        public void Dispose()
        {
            BackgroundWindow.backgroundForm.Dispose();
            BackgroundWindow.backgroundForm = null;
            DataStores.Helpers.ClearUpZipCache();
            Globals.ClearGlobals();
            UIActionStore.LastDlgResult = new UIActionStore.AsyncShowDialogResult();
            UIActionStore.CanCopySelectionStateFromFeature = false;
            ErrorState.PreMsiErrorLevel_3 = 0;
            ErrorState.GuiMsiErrorLevel_6 = 0;
            Directory.Delete(m_Folder, true);
        }

        /// <summary>
        /// A key folder, a Keys.dsp file and a zip holding keys.dsp (unpacked first) name a key
        /// folder whose key file is refused; a zip without keys.dsp, another file or a missing
        /// path name none. The page cancels and the licensed feature stays off.
        /// </summary>
        [Theory]
        [InlineData("folder")]
        [InlineData("Keys.dsp")]
        [InlineData("keys.zip")]
        [InlineData("other.zip")]
        [InlineData("other.txt")]
        [InlineData("missing")]
        public void KeyFileIsRefusedAndLicensedFeatureStaysOff(string given)
        {
            string keys = Path.Combine(m_Folder, "folder");
            Directory.CreateDirectory(keys);
            File.WriteAllText(Path.Combine(keys, "Keys.dsp"), "key file");
            File.WriteAllText(Path.Combine(m_Folder, "Keys.dsp"), "key file");
            File.WriteAllText(Path.Combine(m_Folder, "other.txt"), "key file");
            WriteZip(Path.Combine(m_Folder, "keys.zip"), "keys.dsp");
            WriteZip(Path.Combine(m_Folder, "other.zip"), "other.txt");
            Globals.Properties.AddProperty("LICENSEFILE", Path.Combine(m_Folder, given));

            string result;
            UIAction.UIActionResult action = Show("GetLicenseFilePathDialog", out result);

            Assert.Equal(UIAction.UIActionResult.Cancel, action);
            Assert.Equal(string.Empty, result);
            Assert.Equal(-100, ErrorState.PreMsiErrorLevel_3);
            AssertLicensedFeatureOff();
            string expectedKeyFolder = given == "folder" ? keys
                : given == "Keys.dsp" ? m_Folder
                : given == "keys.zip" ? Path.Combine(Path.GetTempPath(), "torneTecInstaller", "UnzippedKeys", "keys")
                : given == "missing" ? null : string.Empty;
            Assert.Equal(expectedKeyFolder, Globals.Properties.GetProperty("_BsTemp_LicenseDir"));
            if (given == "keys.zip")
            {
                Assert.True(File.Exists(Path.Combine(expectedKeyFolder, "keys.dsp")));
            }
        }

        /// <summary>
        /// Skip (LICENSEFILE_SKIPPED=1, no LICENSEFILE) goes on with the unlicensed features only,
        /// and the licence server page then has nothing to ask.
        /// </summary>
        [Fact]
        public void SkipGoesOnWithUnlicensedFeaturesOnly()
        {
            Globals.Properties.AddProperty("LICENSEFILE_SKIPPED", "1");

            string result;
            UIAction.UIActionResult action = Show("GetLicenseFilePathSkipDialog", out result);

            Assert.Equal(UIAction.UIActionResult.Skip, action);
            Assert.Equal("SetProperty LICENSEFILE=\"\"" + Environment.NewLine
                + "SetProperty LICENSEFILE_SKIPPED=\"1\"" + Environment.NewLine, result);
            Assert.Equal(0, ErrorState.ErrorLevelCollected);
            AssertLicensedFeatureOff();

            Assert.Equal(UIAction.UIActionResult.Next, Show("GetLicenseServerDialog", out result));
            Assert.Equal(string.Empty, result);
        }

        /// <summary>
        /// The licence server page opens the stored key folder again: the refused key file stops it.
        /// </summary>
        [Fact]
        public void LicenceServerPageRefusesStoredKeyFolder()
        {
            File.WriteAllText(Path.Combine(m_Folder, "Keys.dsp"), "key file");
            Globals.Properties.AddProperty("_BsTemp_LicenseDir", m_Folder);

            string result;
            Assert.Throws<DataStores.Exceptions.KeyStoreInitializationException>(() => Show("GetLicenseServerDialog", out result));
        }

        /// <summary>
        /// Without LICENSEFILE (and, on the Skip page, without LICENSEFILE_SKIPPED) the silent
        /// run cancels; on the Skip page a refused key file cancels too.
        /// </summary>
        [Theory]
        [InlineData("GetLicenseFilePathDialog", false)]
        [InlineData("GetLicenseFilePathSkipDialog", false)]
        [InlineData("GetLicenseFilePathSkipDialog", true)]
        public void MissingOrRefusedKeyFileCancels(string page, bool keyFolder)
        {
            if (keyFolder)
            {
                File.WriteAllText(Path.Combine(m_Folder, "Keys.dsp"), "key file");
                Globals.Properties.AddProperty("LICENSEFILE", m_Folder);
            }

            string result;
            UIAction.UIActionResult action = Show(page, out result);

            Assert.Equal(UIAction.UIActionResult.Cancel, action);
            Assert.Equal(string.Empty, result);
            Assert.Equal(-100000, ErrorState.GuiMsiErrorLevel_6);
            AssertLicensedFeatureOff();
        }

        private static UIAction.UIActionResult Show(string page, out string result)
        {
            return Globals.Actions.UIActions.Actions[page].ShowWithArgs(out result, null);
        }

        private static void AssertLicensedFeatureOff()
        {
            Assert.True(Globals.Features.GetFeature(InstallationSet.PackageA.ToString()).LicenseOk);
            Assert.True(Globals.Features.GetFeature(InstallationSet.PackageB.ToString()).LicenseOk);
            Assert.False(Globals.Features.GetFeature(InstallationSet.PackageC.ToString()).LicenseOk);
        }

        private static void WriteZip(string path, string entry)
        {
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(path)))
            {
                zip.PutNextEntry(new ZipEntry(entry));
                byte[] data = System.Text.Encoding.ASCII.GetBytes("key file");
                zip.Write(data, 0, data.Length);
                zip.CloseEntry();
            }
        }
    }
}
