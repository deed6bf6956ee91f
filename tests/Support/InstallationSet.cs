using System;
using System.IO;
using System.Text;
using Mono.Data.Sqlite;

namespace torneTec.SetupGen.Bootstrapper.Tests.Support
{
    /// <summary>
    /// Writes a small installation set into a folder: two packages (SQLite databases with the
    /// tables the setup reads), their uncompressed source image and SetupInfo.xml.
    /// </summary>
    /// <remarks>
    /// Main.msi (install sequence 1) carries the features of packages A and C, the actions, the
    /// custom properties and the PackageDB and ActionDB data; Second.msi (sequence 2) the feature of
    /// package B. Feature identifiers carry the package GUIDs (F_xxxxxxxx_xxxx_...). Both packages
    /// carry the instance transforms "_Set 1" to "_Set 3". The features of A, B and C install one small file each
    /// (source Files\, target DSTARGETDIR). A and B require the package of the installed bootstrapper,
    /// whose feature in Main.msi installs the built BootStrapper.exe, as Bootstrapper.exe, with the
    /// assemblies it loads into [CommonFilesFolder]torneTec\Setup\[MAINPRODUCTCODE]\Bootstrapper (source
    /// Common\Bootstrapper\), whichever features are chosen. SetupInfo.xml names the MATLABs the set supports: 64-bit only, 9.0 at
    /// least, MATLAB 9.5.0 (R2018b) directly.
    /// </remarks>
    internal sealed class InstallationSet
    {
        public const string MainProductCode = "{5D2C8A41-7E3B-4F69-B1A2-9C4E7D3F2B10}";
        public const string MainUpgradeCode = "{0C7E2B55-1A9D-4E3C-8F26-7B4D1E9A6C30}";
        public const string SecondProductCode = "{8A3F6D12-4C7B-4B91-A5E8-3D2F9C1B7E40}";
        public const string SecondUpgradeCode = "{2E9B4C73-6D1A-4F85-B3C7-5A8E2D4F1B60}";
        public const string ProductVersion = "1.2.3";
        public const string DisplayName = "torneTec Sample";

        public static readonly Guid PackageA = new Guid("3B8D2F4E-9A1C-4E67-8B25-D4C7E1F9A2B3");
        public static readonly Guid PackageB = new Guid("7C1E5A9D-2B4F-4D83-9E61-A3B8C5D2F7E4");
        public static readonly Guid PackageC = new Guid("E4A7C2B9-5D3E-4F16-A8C9-1B6D4E7F3A25");

        /// <summary>The package of the installed bootstrapper, required by packages A and B.</summary>
        public static readonly Guid BootstrapperPackage = new Guid("6D4B9E27-8C3A-4F15-9B72-E1A5C8D3F604");

        /// <summary>The package whose state the MATLAB integration follows (a top-level package of Main.msi).</summary>
        public static readonly Guid MatlabIntegrationPackage = new Guid("9F2C6B1D-3E8A-4C57-B4D1-6A2E8F5C3B71");
        public const string MatlabIntegrationFeature = "GBL_MATLAB_Integration";

        private InstallationSet(string folder)
        {
            Folder = folder;
        }

        /// <summary>The folder of the set (the MSI search path).</summary>
        public string Folder { get; private set; }

        /// <summary>The package with install sequence 1.</summary>
        public string MainPackage
        {
            get { return Path.Combine(Folder, "Main.msi"); }
        }

        /// <summary>The package with install sequence 2.</summary>
        public string SecondPackage
        {
            get { return Path.Combine(Folder, "Second.msi"); }
        }

        /// <summary>
        /// Changes a package of the set: runs an SQL statement whose '?' markers take the values.
        /// </summary>
        public void Change(string package, string sql, params object[] values)
        {
            using (SqliteConnection db = new SqliteConnection("Data Source=" + package))
            {
                db.Open();
                using (SqliteCommand command = new SqliteCommand(sql, db))
                {
                    foreach (object value in values)
                    {
                        command.Parameters.Add(new SqliteParameter { Value = value });
                    }
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Writes the set into <paramref name="folder"/>.
        /// </summary>
        /// <param name="folder">the folder, created if needed</param>
        /// <param name="secondPackageResult">a Windows Installer return code (e.g. "1603") that
        /// every operation on the second package gives (its FORCERESULT property), or null</param>
        /// <param name="packageCLicence">the licence ("name,version") that package C needs, or null</param>
        /// <param name="matlabIntegration">true to add the package GBL_MATLAB_Integration</param>
        /// <param name="productVersion">the version of both packages</param>
        public static InstallationSet Write(string folder, string secondPackageResult = null, string packageCLicence = null,
            bool matlabIntegration = false, string productVersion = ProductVersion)
        {
            Directory.CreateDirectory(folder);
            InstallationSet set = new InstallationSet(folder);

            using (SqliteConnection db = Create(set.MainPackage))
            {
                WriteProperties(db, MainProductCode, MainUpgradeCode, null, productVersion);
                Insert(db, "Property", "DSTARGETDIR", @"[ProgramFilesFolder]torneTec\Sample");
                WriteFeatures(db, folder, matlabIntegration ? new object[] { PackageA, 1000, PackageC, 500, MatlabIntegrationPackage, 100 }
                    : new object[] { PackageA, 1000, PackageC, 500 });
                // the installed bootstrapper, the feature of the package that A and B require
                Insert(db, "Property", "BOOTSTRAPPERDIR", @"[CommonFilesFolder]torneTec\Setup\[MAINPRODUCTCODE]\Bootstrapper\");
                Insert(db, "Directory", "CommonFilesFolder", "TARGETDIR", ".:Common");
                Insert(db, "Directory", "BOOTSTRAPPERDIR", "CommonFilesFolder", "Bootstrapper");
                Insert(db, "Feature", FeatureId(BootstrapperPackage), null, FeatureId(BootstrapperPackage), null, 0, 1, "TARGETDIR", 0);
                Insert(db, "Component", "CBootstrapper", "BOOTSTRAPPERDIR");
                Insert(db, "FeatureComponents", FeatureId(BootstrapperPackage), "CBootstrapper");
                // the program folder with the assemblies the program loads; the program named as the
                // maintenance command lines name it (Globals.InstalledBootstrapperPathName)
                string bootstrapperFolder = Path.Combine(folder, "Common", "Bootstrapper");
                Directory.CreateDirectory(bootstrapperFolder);
                foreach (string file in Directory.GetFiles(BootstrapperRun.ProgramFolder))
                {
                    string name = Path.GetFileName(file);
                    if (name.EndsWith(".pdb", StringComparison.Ordinal))
                    {
                        continue;
                    }
                    if (name.StartsWith("BootStrapper.", StringComparison.Ordinal))
                    {
                        name = "Bootstrapper" + name.Substring("BootStrapper".Length);
                    }
                    File.Copy(file, Path.Combine(bootstrapperFolder, name), true);
                    Insert(db, "File", "File" + name, "CBootstrapper", name, new FileInfo(file).Length);
                }
                WriteInfo(db, 1, productVersion);
                CreateTable(db, "CT_Custom_Properties", "`Name` TEXT PRIMARY KEY", "`Value` TEXT");
                Insert(db, "CT_Custom_Properties", "CP_SampleProperty", "sample");
                CreateTable(db, "CT_BS_Action", "`Name` TEXT PRIMARY KEY", "`Query` TEXT", "`IsUI` INTEGER", "`Executable` TEXT",
                    "`TrueActionArguments` TEXT", "`FalseActionArguments` TEXT", "`UiErrorMessage` TEXT", "`IsVital` INTEGER",
                    "`PreMsiInstall` INTEGER", "`Index` INTEGER", "`IsInternal` INTEGER");
                // Name, Query, IsUI, Executable, True/False arguments, UiErrorMessage, IsVital, PreMsiInstall (1 = post-MSI), Index, IsInternal
                Insert(db, "CT_BS_Action", "SetSamplePre", "[_BsInstall]==1", 0, "SetDefaultProperty", "property=SAMPLEPRE;value=1", "", "", 0, 0, 0, 1);
                // the wizard pages, in the order the GUI shows them, each with the runs that show it:
                // the maintenance page in a modify, repair or uninstall, the feature page in an install or modify
                string[,] pages = {
                    { "ModifyRepairOrUninstallDialog", "[_BsInstall]!=1" },
                    { "WelcomeDialog", "[_BsInstall]==1" },
                    { "EulaDialog", "[_BsInstall]==1" },
                    { "GetInstallPathDialog", "[_BsInstall]==1" },
                    { "FeatureTreeSelectionDialog", "[_BsRepair]!=1&&[_BsUninstall]!=1" },
                    { "StartCopyDialog", "[_BsInstall]==1" } };
                for (int i = 0; i < pages.GetLength(0); i++)
                {
                    Insert(db, "CT_BS_Action", pages[i, 0], pages[i, 1], 1, pages[i, 0], "", "", "", 1, 0, 1 + i, 0);
                }
                Insert(db, "CT_BS_Action", "SetSamplePost", "", 0, "SetDefaultProperty", "property=SAMPLEPOST;value=1", "", "", 0, 1, 10, 1);
                CreateTable(db, "Binary", "`Name` TEXT PRIMARY KEY", "`Data` BLOB");
                Insert(db, "Binary", "PackageDB", Encoding.UTF8.GetBytes(PackageTreeXml(packageCLicence, matlabIntegration)));
                Insert(db, "Binary", "ActionDB", Encoding.UTF8.GetBytes("<ActionDB Product=\"" + DisplayName + "\" />"));
            }

            using (SqliteConnection db = Create(set.SecondPackage))
            {
                WriteProperties(db, SecondProductCode, SecondUpgradeCode, secondPackageResult, productVersion);
                WriteFeatures(db, folder, PackageB, 2000);
                WriteInfo(db, 2, productVersion);
                CreateTable(db, "CT_Custom_Properties", "`Name` TEXT PRIMARY KEY", "`Value` TEXT");
            }

            File.WriteAllText(Path.Combine(folder, "SetupInfo.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
                "<SetupInfo ReleaseVersion=\"2026-A\" DefaultTargetDir=\"[%ProgramFiles]\\torneTec\\Sample\" MainProductCode=\"" + MainProductCode + "\"" +
                " DisplayName=\"" + DisplayName + "\" Subtitle=\"Sample set\" MsiPlatform=\"x64\" PreRelease=\"false\">\n" +
                "  <SupportedMatlab MatlabBitSize=\"64\" LeastSupportedMatlabVersion64=\"9.0\" />\n" +
                "  <Version MatlabVersion=\"9.5.0\" Native64Bit=\"true\" />\n" +
                "</SetupInfo>\n");
            File.WriteAllText(Path.Combine(folder, "torneTec_EULA.txt"), "Sample licence agreement.\n");
            // programs that must not run during the setup: none
            File.WriteAllText(Path.Combine(folder, "programs.txt"), "[GUI]\n[GUIless]\n");
            return set;
        }

        /// <summary>
        /// Adds rows to the CT_BS_Action table of the main package.
        /// </summary>
        /// <param name="actions">the rows, each with the 11 columns of the table</param>
        public void AddActions(params object[][] actions)
        {
            using (SqliteConnection db = new SqliteConnection("Data Source=" + MainPackage))
            {
                db.Open();
                foreach (object[] action in actions)
                {
                    Insert(db, "CT_BS_Action", action);
                }
            }
        }

        /// <summary>
        /// The package tree as PackageTree.SerializePackageTree writes it: package A with its
        /// child C (needing the given licence, if any), and package B (and the MATLAB integration package);
        /// A and B require the package of the installed bootstrapper, which the tree folds into them.
        /// </summary>
        private static string PackageTreeXml(string packageCLicence, bool matlabIntegration)
        {
            string matlabPackage = matlabIntegration
                ? "<Package GUID=\"" + MatlabIntegrationPackage + "\" Name=\"" + MatlabIntegrationFeature + "\" UIName=\"MATLAB integration\" UIDescription=\"Integrates with MATLAB\" />" +
                  "<TopLevelPackage GUID=\"" + MatlabIntegrationPackage + "\" />"
                : "";
            string bootstrapper = "<Child GUID=\"" + BootstrapperPackage + "\" IsRequired=\"true\" IsOptional=\"false\" />";
            return "<PackageTree Name=\"" + DisplayName + "\">" +
                "<Package GUID=\"" + PackageA + "\" Name=\"PackageA\" UIName=\"Package A\" UIDescription=\"The main part\">" +
                "<Child GUID=\"" + PackageC + "\" IsRequired=\"false\" IsOptional=\"true\" />" + bootstrapper + "</Package>" +
                "<Package GUID=\"" + PackageC + "\" Name=\"PackageC\" UIName=\"Package C\" UIDescription=\"An option of A\">" +
                (packageCLicence == null ? "" : "<LicenseInformation>" + packageCLicence + "</LicenseInformation>") + "</Package>" +
                "<Package GUID=\"" + PackageB + "\" Name=\"PackageB\" UIName=\"Package B\" UIDescription=\"The second part\">" + bootstrapper + "</Package>" +
                "<Package GUID=\"" + BootstrapperPackage + "\" Name=\"Bootstrapper\" UIName=\"Setup program\" UIDescription=\"The installed setup program\" />" +
                "<TopLevelPackage GUID=\"" + PackageA + "\" /><TopLevelPackage GUID=\"" + PackageB + "\" />" +
                matlabPackage + "</PackageTree>";
        }

        private static void WriteProperties(SqliteConnection db, string productCode, string upgradeCode, string forcedResult, string productVersion)
        {
            CreateTable(db, "Property", "`Property` TEXT PRIMARY KEY", "`Value` TEXT NOT NULL");
            Insert(db, "Property", "ProductCode", productCode);
            Insert(db, "Property", "UpgradeCode", upgradeCode);
            Insert(db, "Property", "MAINPRODUCTCODE", MainProductCode);
            Insert(db, "Property", "ProductName", DisplayName);
            Insert(db, "Property", "ProductVersion", productVersion);
            Insert(db, "Property", "Manufacturer", "torneTec");
            if (forcedResult != null)
            {
                Insert(db, "Property", "FORCERESULT", forcedResult);
            }
            // embedded instance transforms ":_Set 1" to ":_Set 3": the product code with the instance digit
            CreateTable(db, "_TransformProperty", "`Transform` TEXT", "`Property` TEXT", "`Value` TEXT");
            for (int instance = 1; instance <= 3; instance++)
            {
                Insert(db, "_TransformProperty", "_Set " + instance, "ProductCode", productCode.Substring(0, productCode.Length - 2) + instance + "}");
            }
        }

        /// <summary>
        /// One feature per (package GUID, size) pair; the size is that of one file of one component,
        /// written into the source image (Files\<see cref="FileName"/>).
        /// </summary>
        private static void WriteFeatures(SqliteConnection db, string folder, params object[] guidsAndSizes)
        {
            CreateTable(db, "Feature", "`Feature` TEXT PRIMARY KEY", "`Feature_Parent` TEXT", "`Title` TEXT", "`Description` TEXT",
                "`Display` INTEGER", "`Level` INTEGER NOT NULL", "`Directory_` TEXT", "`Attributes` INTEGER NOT NULL");
            CreateTable(db, "Directory", "`Directory` TEXT PRIMARY KEY", "`Directory_Parent` TEXT", "`DefaultDir` TEXT NOT NULL");
            CreateTable(db, "Component", "`Component` TEXT PRIMARY KEY", "`Directory_` TEXT NOT NULL");
            CreateTable(db, "FeatureComponents", "`Feature_` TEXT", "`Component_` TEXT");
            CreateTable(db, "File", "`File` TEXT PRIMARY KEY", "`Component_` TEXT", "`FileName` TEXT", "`FileSize` INTEGER");
            Insert(db, "Directory", "TARGETDIR", null, "SourceDir");
            // the files go into the target folder the setup gives (DSTARGETDIR), their sources are in Files\
            Insert(db, "Directory", "DSTARGETDIR", "TARGETDIR", ".:Files");
            Directory.CreateDirectory(Path.Combine(folder, "Files"));
            for (int i = 0; i < guidsAndSizes.Length; i += 2)
            {
                string id = FeatureId((Guid)guidsAndSizes[i]);
                string fileName = FileName((Guid)guidsAndSizes[i]);
                Insert(db, "Feature", id, null, id, null, 2 * i + 1, 1, "TARGETDIR", 0);
                Insert(db, "Component", "C" + id, "DSTARGETDIR");
                Insert(db, "FeatureComponents", id, "C" + id);
                Insert(db, "File", "File" + id, "C" + id, fileName, guidsAndSizes[i + 1]);
                File.WriteAllText(Path.Combine(folder, "Files", fileName), new string('x', (int)guidsAndSizes[i + 1]));
            }
        }

        private static void WriteInfo(SqliteConnection db, int installSequence, string productVersion)
        {
            CreateTable(db, "CT_BS_Info", "`Name` TEXT PRIMARY KEY", "`Value` TEXT");
            Insert(db, "CT_BS_Info", "MsiInstallSequence", installSequence.ToString());
            Insert(db, "CT_BS_Info", "DisplayName", DisplayName);
            Insert(db, "CT_BS_Info", "DisplayVersion", productVersion);
            Insert(db, "CT_BS_Info", "Publisher", "torneTec");
            Insert(db, "CT_BS_Info", "Subtitle", "Sample set");
        }

        /// <summary>
        /// The name of the file that the feature of a package installs.
        /// </summary>
        public static string FileName(Guid package)
        {
            return package.ToString("N").Substring(0, 8) + ".txt";
        }

        /// <summary>
        /// The feature identifier carrying a package GUID.
        /// </summary>
        public static string FeatureId(Guid package)
        {
            return "F_" + package.ToString("D").ToUpperInvariant().Replace('-', '_');
        }

        private static SqliteConnection Create(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            SqliteConnection db = new SqliteConnection("Data Source=" + path);
            db.Open();
            return db;
        }

        private static void CreateTable(SqliteConnection db, string table, params string[] columns)
        {
            using (SqliteCommand command = new SqliteCommand("CREATE TABLE `" + table + "` (" + string.Join(", ", columns) + ")", db))
            {
                command.ExecuteNonQuery();
            }
        }

        private static void Insert(SqliteConnection db, string table, params object[] values)
        {
            string[] markers = new string[values.Length];
            for (int i = 0; i < markers.Length; i++)
            {
                markers[i] = "?";
            }
            using (SqliteCommand command = new SqliteCommand("INSERT INTO `" + table + "` VALUES (" + string.Join(", ", markers) + ")", db))
            {
                foreach (object value in values)
                {
                    command.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
