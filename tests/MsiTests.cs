using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.Tests.Support;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using Xunit;

namespace torneTec.SetupGen.Bootstrapper.Tests
{
    /// <summary>
    /// The installation set read into the global stores (Globals.InitFromMsiFiles) and its packages
    /// installed and uninstalled through Windows Installer in one transaction
    /// (InstallerFileStore.Install and Uninstall), in-process as a silent cascaded run (no message
    /// boxes). Every test leaves no product, entry or installed file behind.
    /// </summary>
    public class MsiTests : IDisposable
    {
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "MsiTests-" + Guid.NewGuid().ToString("N"));
        private InstallationSet m_Set;

        public MsiTests()
        {
            CommandLine.Parse("--install", "--nogui", "--cascaded", "--load", "Setup.ini");
            m_Set = InstallationSet.Write(Path.Combine(m_Folder, "set"));
            BackgroundWindow.backgroundForm = new MainBackgroundForm();
            IntPtr handle = BackgroundWindow.backgroundForm.Handle;
        }

        public void Dispose()
        {
            // what the installs left: the products of both instances with their files, and the entries
            foreach (string productCode in new[] { InstallationSet.MainProductCode, InstallationSet.SecondProductCode })
            {
                foreach (string code in new[] { productCode, Instance1(productCode) })
                {
                    MsInstallerComInterop.MsiConfigureProductEx(code, MsInstallerComInterop.InstallLevel.INSTALLLEVEL_DEFAULT,
                        MsInstallerComInterop.MsiInstallState.INSTALLSTATE_ABSENT, string.Empty);
                }
            }
            foreach (string code in new[] { InstallationSet.MainProductCode, Instance1(InstallationSet.MainProductCode) })
            {
                Registry.LocalMachine.DeleteSubKeyTree(Constants.ArpRegistryRootPath + @"\" + code, false);
            }
            BackgroundWindow.backgroundForm.Dispose();
            BackgroundWindow.backgroundForm = null;
            Globals.ClearGlobals();
            ErrorState.PreMsiErrorLevel_3 = 0;
            ErrorState.ExecuteErrorLevel_4 = 0;
            Directory.Delete(m_Folder, true);
        }

        /// <summary>
        /// The stores hold the actions of the main package, the features of both packages, the
        /// product properties and the info of the main package.
        /// </summary>
        [Fact]
        public void InitFromMsiFilesReadsActionsFeaturesPropertiesAndInfo()
        {
            Read();

            Assert.True(Globals.GlobalsInitialized);
            Assert.Equal(0, ErrorState.PreMsiErrorLevel_3);
            Assert.Contains("SetSamplePre", Names(Globals.Actions.PreMsiActions.Values));
            Assert.Equal(new[] { "SetSamplePost" }, Names(Globals.Actions.PostMsiActions.Values));
            Assert.Equal(new[] { InstallationSet.PackageA, InstallationSet.BootstrapperPackage, InstallationSet.PackageC, InstallationSet.PackageB },
                new List<Guid>(Globals.FeatureSizes.Keys));
            Assert.Equal(2, Globals.InstallerFiles.InstallerFileInfos.Count);
            Assert.Equal(InstallationSet.SecondProductCode, Globals.InstallerFiles.InstallerFileInfos[1].ProductCode);
            Assert.Equal(InstallationSet.MainProductCode, Globals.Properties.GetProperty("MAINPRODUCTCODE"));
            Assert.Equal(InstallationSet.SecondProductCode, Globals.Properties.GetProperty("ProductCode_Seq2"));
            Assert.Equal("2026-A", Globals.Properties.GetProperty("RELEASEVERSION"));
            Assert.Equal("sample", Globals.Properties.GetProperty("CP_SampleProperty"));
            Assert.Equal(InstallationSet.DisplayName, Globals.InfoStore.Info["DisplayName"]);
            Assert.Equal("1", Globals.InfoStore.Info["MsiInstallSequence"]);
        }

        /// <summary>
        /// Both packages are installed in one transaction with all their features, their files
        /// (BootStrapper.exe among them) are laid down, and the Add/Remove Programs entry lists
        /// both products, main product first.
        /// </summary>
        [Fact]
        public void InstallInstallsBothPackagesAndWritesTheEntry()
        {
            Read();

            string entry = Install();

            Assert.EndsWith(InstallationSet.MainProductCode, entry, StringComparison.OrdinalIgnoreCase);
            Assert.Equal("1", Globals.Properties.GetProperty("_BsMsiInstallSuccessful"));
            Assert.Equal(0, ErrorState.PreMsiErrorLevel_3);
            Assert.True(Installed(InstallationSet.MainProductCode));
            Assert.True(Installed(InstallationSet.SecondProductCode));
            Assert.True(File.Exists(Globals.InstalledBootstrapperPathName));
            ArpMainEntry arpEntry = new ArpMainEntry(InstallationSet.MainProductCode);
            Assert.Equal(new[] { InstallationSet.MainProductCode, InstallationSet.SecondProductCode },
                arpEntry.InstalledMsiProductCodes);
            Assert.Equal(Globals.Properties.GetProperty("DSTARGETDIR"), arpEntry.InstallLocation);
            Assert.True(arpEntry.IsActiveInstance);
        }

        /// <summary>
        /// The second package fails (1603): the transaction is rolled back, so the main package
        /// installed before it is gone again with its files, and no entry is written.
        /// </summary>
        [Fact]
        public void FailingPackageRollsTheTransactionBack()
        {
            m_Set = InstallationSet.Write(m_Set.Folder, "1603");
            Read();

            Assert.Equal(string.Empty, Install());

            Assert.Equal("1", Globals.Properties.GetProperty("_BsMsiInstallFailed"));
            Assert.Equal(-100, ErrorState.PreMsiErrorLevel_3);
            Assert.False(Installed(InstallationSet.MainProductCode));
            Assert.False(Installed(InstallationSet.SecondProductCode));
            Assert.False(Directory.Exists(Path.GetDirectoryName(Globals.InstalledBootstrapperPathName)));
            Assert.False(EntryExists(InstallationSet.MainProductCode));
        }

        /// <summary>
        /// Uninstall removes the products of the entry, their files and the entry.
        /// </summary>
        [Fact]
        public void UninstallRemovesTheProductsAndTheEntry()
        {
            Read();
            Install();

            string mainProduct = InstallerFileStore.Uninstall(InstallationSet.MainProductCode, "torneTec Setup Uninstall");

            Assert.Equal(InstallationSet.MainProductCode, mainProduct);
            Assert.False(Installed(InstallationSet.MainProductCode));
            Assert.False(Installed(InstallationSet.SecondProductCode));
            Assert.False(File.Exists(Globals.InstalledBootstrapperPathName));
            Assert.False(Directory.Exists(Globals.Properties.GetProperty("DSTARGETDIR")));
            Assert.False(EntryExists(InstallationSet.MainProductCode));
        }

        /// <summary>
        /// An instance (main product code ending in 1) installs its packages under their codes with
        /// that digit (instance transform ":_Set 1", new instance) and has its own entry; the
        /// products of the first instance are not touched.
        /// </summary>
        [Fact]
        public void InstanceIsInstalledUnderItsOwnProductCodes()
        {
            Globals.ClearGlobals();
            Globals.Properties.AddProperty("MAINPRODUCTCODE", Instance1(InstallationSet.MainProductCode));
            Read(false);

            Install();

            Assert.True(Installed(Instance1(InstallationSet.MainProductCode)));
            Assert.True(Installed(Instance1(InstallationSet.SecondProductCode)));
            Assert.False(Installed(InstallationSet.MainProductCode));
            Assert.False(Installed(InstallationSet.SecondProductCode));
            Assert.Equal(new[] { Instance1(InstallationSet.MainProductCode), Instance1(InstallationSet.SecondProductCode) },
                new ArpMainEntry(Instance1(InstallationSet.MainProductCode)).InstalledMsiProductCodes);
            Assert.False(EntryExists(InstallationSet.MainProductCode));
        }

        /// <summary>
        /// When the main product (removed last) fails to uninstall, the transaction is rolled back:
        /// the second product and its file are back and the entry stays.
        /// </summary>
        [Fact]
        public void FailingUninstallRollsTheTransactionBack()
        {
            Read();
            Install();
            string cachedMainPackage;
            MsInstallerComInterop.MsiGetProductInfo(InstallationSet.MainProductCode, "LocalPackage", out cachedMainPackage);
            m_Set.Change(cachedMainPackage, "INSERT INTO `Property` VALUES ('FORCERESULT', '1603')");
            try
            {
                Assert.Throws<MsiInstallException>(
                    () => InstallerFileStore.Uninstall(InstallationSet.MainProductCode, "torneTec Setup Uninstall"));

                Assert.Equal(-100, ErrorState.PreMsiErrorLevel_3);
                Assert.True(Installed(InstallationSet.MainProductCode));
                Assert.True(Installed(InstallationSet.SecondProductCode));
                string fileOfB = Path.Combine(Globals.Properties.GetProperty("DSTARGETDIR"), InstallationSet.FileName(InstallationSet.PackageB));
                Assert.True(File.Exists(fileOfB));
                Assert.True(new ArpMainEntry(InstallationSet.MainProductCode).IsActiveInstance);
            }
            finally
            {
                m_Set.Change(cachedMainPackage, "DELETE FROM `Property` WHERE `Property` = 'FORCERESULT'");
            }
        }

        /// <summary>
        /// A set whose install sequences are not 1..n without repeats, or whose package lacks a
        /// sequence or MAINPRODUCTCODE, is refused.
        /// </summary>
        [Theory]
        [InlineData("UPDATE `CT_BS_Info` SET `Value` = '1' WHERE `Name` = 'MsiInstallSequence'")]
        [InlineData("UPDATE `CT_BS_Info` SET `Value` = '3' WHERE `Name` = 'MsiInstallSequence'")]
        [InlineData("UPDATE `CT_BS_Info` SET `Value` = '0' WHERE `Name` = 'MsiInstallSequence'")]
        [InlineData("DELETE FROM `CT_BS_Info` WHERE `Name` = 'MsiInstallSequence'")]
        [InlineData("DELETE FROM `Property` WHERE `Property` = 'MAINPRODUCTCODE'")]
        public void SetWithBadSecondPackageIsRefused(string change)
        {
            m_Set.Change(m_Set.SecondPackage, change);

            Assert.Throws<MsiAccessException>(() => Read());

            Assert.False(Globals.GlobalsInitialized);
            Assert.Equal(-100, ErrorState.PreMsiErrorLevel_3);
        }

        /// <summary>
        /// Product and upgrade codes must end in '0' (the digit that instances replace).
        /// </summary>
        [Theory]
        [InlineData("ProductCode", "{8A3F6D12-4C7B-4B91-A5E8-3D2F9C1B7E45}")]
        [InlineData("UpgradeCode", "{2E9B4C73-6D1A-4F85-B3C7-5A8E2D4F1B6A}")]
        public void CodeNotEndingInZeroIsRefused(string property, string code)
        {
            m_Set.Change(m_Set.SecondPackage, "UPDATE `Property` SET `Value` = ? WHERE `Property` = ?", code, property);

            Assert.Throws<MsiAccessException>(() => Read());

            Assert.Equal(-100, ErrorState.PreMsiErrorLevel_3);
        }

        /// <summary>
        /// Reads the set as the program's start does (into the cleared stores unless told otherwise).
        /// </summary>
        private void Read(bool clear = true)
        {
            if (clear)
            {
                Globals.ClearGlobals();
            }
            Globals.Properties.AddProperty("MsiSearchPath", m_Set.Folder + Path.DirectorySeparatorChar);
            Globals.InitFromMsiFiles(m_Set.Folder);
            Globals.Properties.AddProperty("_BsInstall", "1");
        }

        /// <summary>
        /// Installs all features as the install run does; returns the entry's key name.
        /// </summary>
        private static string Install()
        {
            return InstallerFileStore.Install(Globals.Properties.GetProperty("MAINPRODUCTCODE"), "torneTec Setup Install",
                Globals.Properties.NonBootstrapperProperties, null, Globals.InstalledBootstrapperPathName);
        }

        /// <summary>
        /// The code with the digit of instance 1 in place of its last '0'.
        /// </summary>
        private static string Instance1(string code)
        {
            return code.Substring(0, code.Length - 2) + "1}";
        }

        private static bool EntryExists(string mainProductCode)
        {
            using (RegistryKey entry = Registry.LocalMachine.OpenSubKey(Constants.ArpRegistryRootPath + @"\" + mainProductCode))
            {
                return entry != null;
            }
        }

        private static bool Installed(string productCode)
        {
            string version;
            return 0 == MsInstallerComInterop.MsiGetProductInfo(productCode, "VersionString", out version);
        }

        private static List<string> Names(IEnumerable<DataStores.Action> actions)
        {
            List<string> names = new List<string>();
            foreach (DataStores.Action action in actions)
            {
                names.Add(action.Name);
            }
            return names;
        }
    }
}
