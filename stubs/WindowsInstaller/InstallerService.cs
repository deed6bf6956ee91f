// Stands in for the Windows Installer service: the product engine behind the msi.dll functions.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace WindowsInstaller
{
    /// <summary>
    /// Installs, configures and uninstalls products from packages, alone or inside a named
    /// transaction that is committed or rolled back as a whole, and answers for the registered
    /// products. It returns Windows Installer's codes. It lays down the files of the installed
    /// features from the uncompressed source image beside the package and removes them again
    /// (<see cref="PackageFiles"/>), caches the package and registers the product.
    /// </summary>
    /// <remarks>
    /// A package may set the property <c>FORCERESULT</c> (in its Property table or on the command
    /// line) to a return code: an error code makes the operation fail without a change, 1641 or
    /// 3010 make it succeed with a reboot request.
    /// </remarks>
    public static class InstallerService
    {
        /// <summary>
        /// A fixed version, which Installer.Version also reports; the real service reports the
        /// version of the msi.dll installed on the machine.
        /// </summary>
        internal const string ServiceVersion = "5.0.0.0";

        private const uint ERROR_SUCCESS = 0;
        private const uint ERROR_INVALID_PARAMETER = 87;
        private const uint ERROR_INSTALL_FAILURE = 1603;
        private const uint ERROR_UNKNOWN_PRODUCT = 1605;
        private const uint ERROR_UNKNOWN_PROPERTY = 1608;
        private const uint ERROR_INVALID_HANDLE_STATE = 1609;
        private const uint ERROR_INSTALL_SOURCE_ABSENT = 1612;
        private const uint ERROR_INSTALL_ALREADY_RUNNING = 1618;
        private const uint ERROR_INSTALL_PACKAGE_OPEN_FAILED = 1619;
        private const uint ERROR_INSTALL_PACKAGE_INVALID = 1620;
        private const uint ERROR_INSTALL_TRANSFORM_FAILURE = 1624;
        private const uint ERROR_INVALID_COMMAND_LINE = 1639;
        private const uint ERROR_SUCCESS_REBOOT_INITIATED = 1641;
        private const uint ERROR_SUCCESS_REBOOT_REQUIRED = 3010;

        private const int MSITRANSACTIONSTATE_ROLLBACK = 0;
        private const int MSITRANSACTIONSTATE_COMMIT = 1;
        private const int INSTALLSTATE_ABSENT = 2;
        private const int INSTALLSTATE_DEFAULT = 5;
        private const int INSTALLUILEVEL_NOCHANGE = 0;
        private const int INSTALLUILEVEL_DEFAULT = 1;
        private const int INSTALLLOGATTRIBUTES_APPEND = 1;
        private const int INSTALLLOGMODE_VERBOSE = 0x1000;
        private const int MSIINSTALLCONTEXT_MACHINE = 4;

        private const string InProgressKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\InProgress";

        private static readonly object s_Lock = new object();
        private static Transaction s_Transaction;
        private static uint s_LastTransactionHandle;
        private static int s_UILevel = INSTALLUILEVEL_DEFAULT;
        private static string s_LogFile;
        private static int s_LogMode;
        private static int s_LogAttributes;

        /// <summary>
        /// The folder properties the service sets itself, from the environment variables of the folders.
        /// </summary>
        private static readonly string[,] s_SystemFolders =
        {
            { "ProgramFilesFolder", "ProgramFiles" }, { "ProgramFiles64Folder", "ProgramW6432" },
            { "CommonFilesFolder", "CommonProgramFiles" }, { "CommonFiles64Folder", "CommonProgramW6432" },
            { "CommonAppDataFolder", "ProgramData" }, { "WindowsFolder", "windir" }, { "TempFolder", "TEMP" }
        };

        /// <summary>
        /// An open transaction: what to undo on rollback and what to finish on commit, and the log
        /// lines of its operations, written with its end.
        /// </summary>
        private class Transaction
        {
            internal string Name;
            internal uint Handle;
            internal readonly List<string> Log = new List<string>();
            internal readonly List<Action> Rollback = new List<Action>();
            internal readonly List<Action> Commit = new List<Action>();
            internal bool RebootRequired;
        }

        /// <summary>
        /// A package opened for an operation: its properties (after transforms), features and files.
        /// </summary>
        private class Package
        {
            internal string Path;
            /// <summary>The folder of the source image: the package's, or the product's last used source.</summary>
            internal string SourceFolder;
            internal PackageFiles Files;
            internal readonly Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.Ordinal);
            internal readonly List<string> AllFeatures = new List<string>();
            internal readonly List<string> DefaultFeatures = new List<string>();
        }

        #region Transactions

        /// <summary>
        /// Begins a named transaction, or joins the open one of the same name.
        /// </summary>
        public static uint MsiBeginTransaction(string szName, int dwTransactionAttributes, out uint phTransactionHandle, out IntPtr phChangeOfOwnerEvent)
        {
            lock (s_Lock)
            {
                phTransactionHandle = 0;
                // The change-of-owner event is always a null handle here and
                // dwTransactionAttributes is ignored. The real MsiBeginTransaction returns a
                // handle to an event for a change of the transaction's owner and honors the
                // attribute flags.
                phChangeOfOwnerEvent = IntPtr.Zero;
                if (string.IsNullOrEmpty(szName))
                {
                    return ERROR_INVALID_PARAMETER;
                }
                if (s_Transaction != null)
                {
                    if (s_Transaction.Name != szName)
                    {
                        return ERROR_INSTALL_ALREADY_RUNNING;
                    }
                    phTransactionHandle = s_Transaction.Handle;
                    return ERROR_SUCCESS;
                }
                if (IsInstallationInProgress())
                {
                    return ERROR_INSTALL_ALREADY_RUNNING;
                }
                s_Transaction = new Transaction { Name = szName, Handle = ++s_LastTransactionHandle };
                SetInProgress(szName);
                phTransactionHandle = s_Transaction.Handle;
                return ERROR_SUCCESS;
            }
        }

        /// <summary>
        /// Commits (1) or rolls back (0) the open transaction. A commit after an operation that
        /// asked for a reboot returns 3010.
        /// </summary>
        public static uint MsiEndTransaction(int dwTransactionState)
        {
            lock (s_Lock)
            {
                if (dwTransactionState != MSITRANSACTIONSTATE_COMMIT && dwTransactionState != MSITRANSACTIONSTATE_ROLLBACK)
                {
                    return ERROR_INVALID_PARAMETER;
                }
                if (s_Transaction == null)
                {
                    return ERROR_INVALID_HANDLE_STATE;
                }
                Transaction transaction = s_Transaction;
                s_Transaction = null;
                List<string> log = transaction.Log;
                try
                {
                    if (dwTransactionState == MSITRANSACTIONSTATE_COMMIT)
                    {
                        foreach (Action action in transaction.Commit)
                        {
                            action();
                        }
                        log.Add(string.Format("Transaction \"{0}\" committed.", transaction.Name));
                    }
                    else
                    {
                        for (int i = transaction.Rollback.Count - 1; i >= 0; i--)
                        {
                            transaction.Rollback[i]();
                        }
                        log.Add(string.Format("Transaction \"{0}\" rolled back.", transaction.Name));
                    }
                }
                finally
                {
                    ClearInProgress();
                    WriteLog(log);
                }
                return dwTransactionState == MSITRANSACTIONSTATE_COMMIT && transaction.RebootRequired ? ERROR_SUCCESS_REBOOT_REQUIRED : ERROR_SUCCESS;
            }
        }

        /// <summary>
        /// Whether an installation or a transaction is running (in this or another process).
        /// </summary>
        public static bool IsInstallationInProgress()
        {
            using (RegistryKey inProgress = Registry.LocalMachine.OpenSubKey(InProgressKeyPath))
            {
                if (inProgress == null)
                {
                    return false;
                }
                object processId = inProgress.GetValue("ProcessId");
                if (processId == null)
                {
                    return false;
                }
                try
                {
                    using (Process process = Process.GetProcessById(Convert.ToInt32(processId, CultureInfo.InvariantCulture)))
                    {
                        return !process.HasExited;
                    }
                }
                catch (ArgumentException)
                {
                    // the process that left the key has ended
                    return false;
                }
            }
        }

        private static void SetInProgress(string name)
        {
            using (RegistryKey inProgress = Registry.LocalMachine.CreateSubKey(InProgressKeyPath))
            {
                inProgress.SetValue("ProcessId", Process.GetCurrentProcess().Id, RegistryValueKind.DWord);
                inProgress.SetValue("Name", name);
            }
        }

        private static void ClearInProgress()
        {
            using (RegistryKey inProgress = Registry.LocalMachine.OpenSubKey(InProgressKeyPath))
            {
                if (inProgress == null)
                {
                    return;
                }
            }
            Registry.LocalMachine.DeleteSubKeyTree(InProgressKeyPath);
        }

        #endregion

        #region Products

        /// <summary>
        /// Installs the package, or changes the installed product of the package
        /// (<c>ADDLOCAL</c>, <c>REMOVE</c>, <c>REINSTALL</c>, <c>MSIINSTANCEGUID</c>,
        /// <c>MSINEWINSTANCE</c> with <c>TRANSFORMS</c>).
        /// </summary>
        public static uint MsiInstallProduct(string szPackagePath, string szCommandLine)
        {
            lock (s_Lock)
            {
                Dictionary<string, string> commandLine;
                if (!ParseCommandLine(szCommandLine, out commandLine))
                {
                    return ERROR_INVALID_COMMAND_LINE;
                }
                Package package;
                uint result = OpenPackage(szPackagePath, commandLine, out package);
                if (result != ERROR_SUCCESS)
                {
                    return result;
                }
                string productCode;
                if (!commandLine.TryGetValue("MSIINSTANCEGUID", out productCode))
                {
                    package.Properties.TryGetValue("ProductCode", out productCode);
                }
                return RunOperation(package, commandLine, productCode, false);
            }
        }

        /// <summary>
        /// Uninstalls (INSTALLSTATE_ABSENT = 2) or configures (INSTALLSTATE_DEFAULT = 5, e.g. a
        /// repair with <c>REINSTALL=ALL</c>) an installed product from its cached package.
        /// </summary>
        public static uint MsiConfigureProductEx(string szProduct, int iInstallLevel, int eInstallState, string szCommandLine)
        {
            lock (s_Lock)
            {
                // Only INSTALLSTATE_ABSENT and INSTALLSTATE_DEFAULT are accepted in this stub.
                // Other states that the real MsiConfigureProductEx takes, such as
                // INSTALLSTATE_LOCAL or INSTALLSTATE_ADVERTISED, give ERROR_INVALID_PARAMETER
                // here.
                if (ProductRegistry.PackedCode(szProduct) == null || (eInstallState != INSTALLSTATE_ABSENT && eInstallState != INSTALLSTATE_DEFAULT))
                {
                    return ERROR_INVALID_PARAMETER;
                }
                ProductRegistration registration = ProductRegistry.Read(szProduct);
                if (registration == null)
                {
                    return ERROR_UNKNOWN_PRODUCT;
                }
                Dictionary<string, string> commandLine;
                if (!ParseCommandLine(szCommandLine, out commandLine))
                {
                    return ERROR_INVALID_COMMAND_LINE;
                }
                if (iInstallLevel != 0 && !commandLine.ContainsKey("INSTALLLEVEL"))
                {
                    commandLine["INSTALLLEVEL"] = iInstallLevel.ToString(CultureInfo.InvariantCulture);
                }
                Package package;
                if (OpenPackage(registration.LocalPackage, commandLine, out package) != ERROR_SUCCESS)
                {
                    return ERROR_INSTALL_SOURCE_ABSENT;
                }
                package.SourceFolder = ProductRegistry.ReadLastUsedSource(szProduct) ?? package.SourceFolder;
                return RunOperation(package, commandLine, szProduct, eInstallState == INSTALLSTATE_ABSENT);
            }
        }

        /// <summary>
        /// A property of an installed product: <c>LocalPackage</c>, <c>VersionString</c>,
        /// <c>ProductName</c>/<c>InstalledProductName</c> or another value of its InstallProperties.
        /// </summary>
        public static uint MsiGetProductInfo(string szProduct, string szProperty, out string lpValueBuf)
        {
            lock (s_Lock)
            {
                lpValueBuf = string.Empty;
                if (ProductRegistry.PackedCode(szProduct) == null || string.IsNullOrEmpty(szProperty))
                {
                    return ERROR_INVALID_PARAMETER;
                }
                if (ProductRegistry.Read(szProduct) == null)
                {
                    return ERROR_UNKNOWN_PRODUCT;
                }
                string name = szProperty;
                if (szProperty == "VersionString")
                {
                    name = "DisplayVersion";
                }
                else if (szProperty == "ProductName" || szProperty == "InstalledProductName")
                {
                    name = "DisplayName";
                }
                string value = ProductRegistry.ReadInstallProperty(szProduct, name);
                if (value == null)
                {
                    return ERROR_UNKNOWN_PROPERTY;
                }
                lpValueBuf = value;
                return ERROR_SUCCESS;
            }
        }

        /// <summary>
        /// Sets <c>LastUsedSource</c> (type from the options: 1 network, 2 URL, 4 media) or
        /// <c>PackageName</c> in the source list of a product installed for the machine.
        /// </summary>
        public static uint MsiSourceListSetInfo(string szProductCodeOrPatchCode, string szUserSid, int dwContext, uint dwOptions, string szProperty, string szValue)
        {
            lock (s_Lock)
            {
                if (ProductRegistry.PackedCode(szProductCodeOrPatchCode) == null || szValue == null)
                {
                    return ERROR_INVALID_PARAMETER;
                }
                // Only the machine context with a null user SID is handled, and only for a product
                // registered here. The per-user contexts that the real MsiSourceListSetInfo
                // supports give ERROR_UNKNOWN_PRODUCT in this stub, and so does a patch code.
                if (dwContext != MSIINSTALLCONTEXT_MACHINE || szUserSid != null || ProductRegistry.Read(szProductCodeOrPatchCode) == null)
                {
                    return ERROR_UNKNOWN_PRODUCT;
                }
                // Only LastUsedSource and PackageName are stored. Other source-list properties
                // that the real function sets, such as MediaPackagePath or DiskPrompt, give
                // ERROR_UNKNOWN_PROPERTY in this stub.
                if (szProperty == "LastUsedSource")
                {
                    string type = (dwOptions & 2) != 0 ? "u" : (dwOptions & 4) != 0 ? "m" : "n";
                    ProductRegistry.SetSourceListValue(szProductCodeOrPatchCode, szProperty, type + ";1;" + szValue);
                    return ERROR_SUCCESS;
                }
                if (szProperty == "PackageName")
                {
                    ProductRegistry.SetSourceListValue(szProductCodeOrPatchCode, szProperty, szValue);
                    return ERROR_SUCCESS;
                }
                return ERROR_UNKNOWN_PROPERTY;
            }
        }

        #endregion

        #region UI and log

        /// <summary>
        /// Sets the UI level of later operations and returns the previous one (0 keeps it).
        /// There is no UI here; the level is kept for the log.
        /// </summary>
        public static int MsiSetInternalUI(int dwUILevel, ref IntPtr phWnd)
        {
            lock (s_Lock)
            {
                // phWnd is neither read nor changed here. The real MsiSetInternalUI makes that
                // window the owner of the user interface and passes back the previous owner.
                int previous = s_UILevel;
                if (dwUILevel != INSTALLUILEVEL_NOCHANGE)
                {
                    s_UILevel = dwUILevel;
                }
                return previous;
            }
        }

        /// <summary>
        /// Logs later operations to the file (mode 0 or no file: no log); without the append
        /// attribute (1) each transaction, or operation outside one, starts the file anew. The
        /// verbose mode (0x1000) adds the properties, features and files of each operation.
        /// </summary>
        public static uint MsiEnableLog(int dwLogMode, string szLogFile, int dwLogAttributes)
        {
            lock (s_Lock)
            {
                s_LogFile = string.IsNullOrEmpty(szLogFile) ? null : szLogFile;
                s_LogMode = dwLogMode;
                s_LogAttributes = dwLogAttributes;
                return ERROR_SUCCESS;
            }
        }

        /// <summary>
        /// The system's text for a return code of the service.
        /// </summary>
        public static string FormatMessage(uint code)
        {
            switch (code)
            {
                case ERROR_SUCCESS: return "The operation completed successfully.";
                case ERROR_INVALID_PARAMETER: return "The parameter is incorrect.";
                case ERROR_INSTALL_FAILURE: return "Fatal error during installation.";
                case ERROR_UNKNOWN_PRODUCT: return "This action is only valid for products that are currently installed.";
                case ERROR_UNKNOWN_PROPERTY: return "Unknown property.";
                case ERROR_INVALID_HANDLE_STATE: return "Handle is in an invalid state.";
                case ERROR_INSTALL_SOURCE_ABSENT: return "The installation source for this product is not available. Verify that the source exists and that you can access it.";
                case ERROR_INSTALL_ALREADY_RUNNING: return "Another installation is already in progress. Complete that installation before proceeding with this install.";
                case ERROR_INSTALL_PACKAGE_OPEN_FAILED: return "This installation package could not be opened. Verify that the package exists and that you can access it, or contact the application vendor to verify that this is a valid Windows Installer package.";
                case ERROR_INSTALL_PACKAGE_INVALID: return "This installation package could not be opened. Contact the application vendor to verify that this is a valid Windows Installer package.";
                case ERROR_INSTALL_TRANSFORM_FAILURE: return "Error applying transforms. Verify that the specified transform paths are valid.";
                case ERROR_INVALID_COMMAND_LINE: return "Invalid command line argument. Consult the Windows Installer SDK for detailed command line help.";
                case ERROR_SUCCESS_REBOOT_INITIATED: return "The requested operation completed successfully. The system will be restarted so the changes can take effect.";
                case ERROR_SUCCESS_REBOOT_REQUIRED: return "The requested operation is successful. Changes will not be effective until the system is rebooted.";
                default: return new Win32Exception((int)code).Message;
            }
        }

        #endregion

        #region Operation

        /// <summary>
        /// Installs, changes or removes the product <paramref name="productCode"/> of the package.
        /// </summary>
        private static uint RunOperation(Package package, Dictionary<string, string> commandLine, string productCode, bool uninstall)
        {
            // outside a transaction the operation itself is the running installation
            bool alone = s_Transaction == null;
            if (alone)
            {
                if (IsInstallationInProgress())
                {
                    return ERROR_INSTALL_ALREADY_RUNNING;
                }
                SetInProgress(package.Path);
            }
            List<string> log = new List<string>();
            log.Add(string.Format("Package: {0}, command line properties: {1}, UI level: {2}.", package.Path, string.Join(" ", ToStrings(commandLine)), s_UILevel));
            try
            {
                uint result = Apply(package, commandLine, productCode, uninstall, log);
                log.Add(string.Format("Installation success or error status: {0}. {1}", result, FormatMessage(result)));
                return result;
            }
            finally
            {
                if (alone)
                {
                    ClearInProgress();
                    WriteLog(log);
                }
                else
                {
                    s_Transaction.Log.AddRange(log);
                }
            }
        }

        private static uint Apply(Package package, Dictionary<string, string> commandLine, string productCode, bool uninstall, List<string> log)
        {
            if (ProductRegistry.PackedCode(productCode) == null)
            {
                log.Add(string.Format("Invalid product code \"{0}\".", productCode));
                return ERROR_INSTALL_FAILURE;
            }
            ProductRegistration existing = ProductRegistry.Read(productCode);
            if (existing == null && (uninstall || commandLine.ContainsKey("MSIINSTANCEGUID")))
            {
                return ERROR_UNKNOWN_PRODUCT;
            }

            // properties: package, then those the product was installed with, then the command line
            Dictionary<string, string> properties = new Dictionary<string, string>(package.Properties, StringComparer.Ordinal);
            if (existing != null)
            {
                foreach (KeyValuePair<string, string> property in existing.Properties)
                {
                    properties[property.Key] = property.Value;
                }
            }
            foreach (KeyValuePair<string, string> property in commandLine)
            {
                properties[property.Key] = property.Value;
            }
            properties["ProductCode"] = new Guid(productCode).ToString("B").ToUpperInvariant();
            for (int i = 0; i < s_SystemFolders.GetLength(0); i++)
            {
                string folder = Environment.GetEnvironmentVariable(s_SystemFolders[i, 1]);
                if (!string.IsNullOrEmpty(folder) && !properties.ContainsKey(s_SystemFolders[i, 0]))
                {
                    properties[s_SystemFolders[i, 0]] = folder.TrimEnd('\\', '/') + "\\";
                }
            }
            bool verbose = (s_LogMode & INSTALLLOGMODE_VERBOSE) != 0;
            if (verbose)
            {
                foreach (KeyValuePair<string, string> property in properties)
                {
                    log.Add(string.Format("Property(S): {0} = {1}", property.Key, property.Value));
                }
            }

            uint forced = ERROR_SUCCESS;
            string forcedText;
            if (properties.TryGetValue("FORCERESULT", out forcedText) && !uint.TryParse(forcedText, out forced))
            {
                forced = ERROR_INSTALL_FAILURE;
            }
            if (forced != ERROR_SUCCESS && forced != ERROR_SUCCESS_REBOOT_INITIATED && forced != ERROR_SUCCESS_REBOOT_REQUIRED)
            {
                log.Add(string.Format("FORCERESULT={0}: the operation fails, nothing is changed.", forced));
                return forced;
            }

            // features: installed ones (or the package defaults), plus ADDLOCAL, minus REMOVE
            List<string> features = new List<string>();
            string addLocal;
            string remove;
            bool hasAddLocal = commandLine.TryGetValue("ADDLOCAL", out addLocal);
            bool hasRemove = commandLine.TryGetValue("REMOVE", out remove);
            if (!uninstall)
            {
                if (existing != null)
                {
                    features.AddRange(existing.Features);
                }
                else if (!hasAddLocal)
                {
                    features.AddRange(package.DefaultFeatures);
                }
                if (hasAddLocal)
                {
                    foreach (string feature in FeatureList(addLocal, package))
                    {
                        if (!package.AllFeatures.Contains(feature))
                        {
                            log.Add(string.Format("ADDLOCAL: unknown feature \"{0}\".", feature));
                            return ERROR_INSTALL_FAILURE;
                        }
                        if (!features.Contains(feature))
                        {
                            features.Add(feature);
                        }
                    }
                }
                if (hasRemove)
                {
                    foreach (string feature in FeatureList(remove, package))
                    {
                        if (!package.AllFeatures.Contains(feature))
                        {
                            log.Add(string.Format("REMOVE: unknown feature \"{0}\".", feature));
                            return ERROR_INSTALL_FAILURE;
                        }
                        features.Remove(feature);
                    }
                }
            }
            if (verbose)
            {
                foreach (string feature in package.AllFeatures)
                {
                    log.Add(string.Format("Feature: {0}; Installed: {1}; Action: {2}.", feature,
                        existing != null && existing.Features.Contains(feature) ? "Local" : "Absent", features.Contains(feature) ? "Local" : "Absent"));
                }
            }

            string name;
            string version;
            properties.TryGetValue("ProductName", out name);
            properties.TryGetValue("ProductVersion", out version);
            Action restore = ProductRegistry.Snapshot(productCode);
            Transaction transaction = s_Transaction;
            List<Action> commit = transaction != null ? transaction.Commit : new List<Action>();

            // files: those of the features gained (or reinstalled) are laid down, those of the features lost removed
            string reinstall;
            List<string> reinstallFeatures = new List<string>();
            if (!uninstall && commandLine.TryGetValue("REINSTALL", out reinstall))
            {
                reinstallFeatures.AddRange(FeatureList(reinstall, package));
            }
            List<Action> undo = new List<Action>();
            List<Action> done = new List<Action>();
            if (!package.Files.Apply(existing != null ? existing.Features : new List<string>(), features, reinstallFeatures,
                properties, package.SourceFolder, undo, done, log, verbose))
            {
                for (int i = undo.Count - 1; i >= 0; i--)
                {
                    undo[i]();
                }
                return ERROR_INSTALL_FAILURE;
            }
            commit.AddRange(done);
            if (transaction != null)
            {
                transaction.Rollback.AddRange(undo);
            }

            if (existing != null && features.Count == 0)
            {
                // the last feature goes: the product is removed, its cached package at the end
                ProductRegistry.Delete(productCode);
                string cached = existing.LocalPackage;
                commit.Add(delegate { if (File.Exists(cached)) File.Delete(cached); });
                log.Add(string.Format("Product: {0} -- Removal completed successfully.", name));
                if (transaction != null)
                {
                    transaction.Rollback.Add(restore);
                }
            }
            else
            {
                ProductRegistration registration = new ProductRegistration();
                registration.ProductCode = properties["ProductCode"];
                registration.ProductName = name;
                registration.Version = version;
                registration.Features = features;
                registration.PackageName = Path.GetFileName(package.Path);
                registration.SourceDirectory = existing != null ? null : Path.GetDirectoryName(Path.GetFullPath(package.Path)) + Path.DirectorySeparatorChar;
                foreach (KeyValuePair<string, string> property in properties)
                {
                    // public properties are the ones in capitals
                    if (property.Key == property.Key.ToUpperInvariant())
                    {
                        registration.Properties[property.Key] = property.Value;
                    }
                }
                string newCache = null;
                if (existing != null && File.Exists(existing.LocalPackage))
                {
                    registration.LocalPackage = existing.LocalPackage;
                    registration.PackageName = existing.PackageName;
                }
                else
                {
                    newCache = CachePackage(package.Path);
                    registration.LocalPackage = newCache;
                }
                ProductRegistry.Write(registration);
                if (transaction != null)
                {
                    transaction.Rollback.Add(restore);
                    if (newCache != null)
                    {
                        transaction.Rollback.Add(delegate { if (File.Exists(newCache)) File.Delete(newCache); });
                    }
                }
                log.Add(string.Format("Product: {0} -- {1} completed successfully. Version: {2}. Features: {3}.", name, existing == null ? "Installation" : "Configuration", version, string.Join(",", features.ToArray())));
            }

            if (transaction == null)
            {
                foreach (Action action in commit)
                {
                    action();
                }
            }
            else if (forced != ERROR_SUCCESS)
            {
                transaction.RebootRequired = true;
            }
            return forced;
        }

        private static IEnumerable<string> FeatureList(string list, Package package)
        {
            if (list == "ALL")
            {
                return package.AllFeatures;
            }
            List<string> features = new List<string>();
            foreach (string feature in list.Split(','))
            {
                if (feature.Trim().Length > 0)
                {
                    features.Add(feature.Trim());
                }
            }
            return features;
        }

        /// <summary>
        /// Copies the package into the installer cache (<c>%windir%\Installer</c>).
        /// </summary>
        private static string CachePackage(string packagePath)
        {
            string cacheFolder = Path.Combine(WindowsFolder(), "Installer");
            Directory.CreateDirectory(cacheFolder);
            Random random = new Random();
            string cached;
            do
            {
                cached = Path.Combine(cacheFolder, random.Next(0x1000000, int.MaxValue).ToString("x", CultureInfo.InvariantCulture) + ".msi");
            }
            while (File.Exists(cached));
            File.Copy(packagePath, cached);
            return cached;
        }

        /// <summary>
        /// The Windows folder (<c>%windir%</c>), or the temp folder where it is not set.
        /// </summary>
        internal static string WindowsFolder()
        {
            string windows = Environment.GetEnvironmentVariable("windir");
            return string.IsNullOrEmpty(windows) ? Path.GetTempPath() : windows;
        }

        /// <summary>
        /// Reads the Property and Feature tables and the tables of the files, and applies the embedded
        /// transforms named in <c>TRANSFORMS</c> (":name"; rows of the table <c>_TransformProperty</c>:
        /// Transform, Property, Value).
        /// </summary>
        private static uint OpenPackage(string path, Dictionary<string, string> commandLine, out Package package)
        {
            package = null;
            Database database;
            try
            {
                database = new Installer().OpenDatabase(path, MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);
            }
            catch (Exception)
            {
                return ERROR_INSTALL_PACKAGE_OPEN_FAILED;
            }
            using (database)
            {
                Package opened = new Package { Path = path, SourceFolder = Path.GetDirectoryName(Path.GetFullPath(PackageFiles.HostPath(path))) };
                try
                {
                    foreach (Record record in Rows(database, "SELECT `Property`, `Value` FROM `Property`", null))
                    {
                        opened.Properties[record.get_StringData(1)] = record.get_StringData(2);
                    }
                    string installLevelText;
                    int installLevel;
                    if (!commandLine.TryGetValue("INSTALLLEVEL", out installLevelText) || !int.TryParse(installLevelText, out installLevel))
                    {
                        installLevel = 1;
                    }
                    foreach (Record record in Rows(database, "SELECT `Feature`, `Level` FROM `Feature`", null))
                    {
                        opened.AllFeatures.Add(record.get_StringData(1));
                        int level = record.get_IntegerData(2);
                        if (level > 0 && level <= installLevel)
                        {
                            opened.DefaultFeatures.Add(record.get_StringData(1));
                        }
                    }
                    opened.Files = PackageFiles.Read(database);
                }
                catch (Exception)
                {
                    return ERROR_INSTALL_PACKAGE_INVALID;
                }

                string transforms;
                if (commandLine.TryGetValue("TRANSFORMS", out transforms))
                {
                    foreach (string transform in transforms.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        // Only embedded transforms written as ":name" are accepted, and they can
                        // only set properties from rows of _TransformProperty. The real service
                        // also applies transform files from disk, and a real transform can change
                        // any table.
                        if (!transform.StartsWith(":") || database.get_TablePersistent("_TransformProperty") != MsiEvaluateCondition.msiEvaluateConditionTrue)
                        {
                            return ERROR_INSTALL_TRANSFORM_FAILURE;
                        }
                        int rows = 0;
                        foreach (Record record in Rows(database, "SELECT `Property`, `Value` FROM `_TransformProperty` WHERE `Transform` = ?", transform.Substring(1)))
                        {
                            opened.Properties[record.get_StringData(1)] = record.get_StringData(2);
                            rows++;
                        }
                        if (rows == 0)
                        {
                            return ERROR_INSTALL_TRANSFORM_FAILURE;
                        }
                    }
                }
                package = opened;
                return ERROR_SUCCESS;
            }
        }

        internal static List<Record> Rows(Database database, string sql, string parameter)
        {
            List<Record> rows = new List<Record>();
            View view = database.OpenView(sql);
            view.Execute(parameter == null ? null : new RowRecord(new object[] { parameter }));
            for (Record record = view.Fetch(); record != null; record = view.Fetch())
            {
                rows.Add(record);
            }
            view.Close();
            return rows;
        }

        /// <summary>
        /// Splits <c>NAME=value NAME="value with ""quotes"""</c>; names are upper-cased as
        /// Windows Installer does.
        /// </summary>
        private static bool ParseCommandLine(string commandLine, out Dictionary<string, string> properties)
        {
            properties = new Dictionary<string, string>(StringComparer.Ordinal);
            string text = commandLine ?? string.Empty;
            int i = 0;
            while (true)
            {
                while (i < text.Length && char.IsWhiteSpace(text[i]))
                {
                    i++;
                }
                if (i >= text.Length)
                {
                    return true;
                }
                int nameStart = i;
                while (i < text.Length && text[i] != '=' && !char.IsWhiteSpace(text[i]))
                {
                    i++;
                }
                if (i >= text.Length || text[i] != '=' || i == nameStart)
                {
                    return false;
                }
                string name = text.Substring(nameStart, i - nameStart).ToUpperInvariant();
                i++;
                StringBuilder value = new StringBuilder();
                while (i < text.Length && !char.IsWhiteSpace(text[i]))
                {
                    if (text[i] == '"')
                    {
                        i++;
                        while (i < text.Length && !(text[i] == '"' && (i + 1 >= text.Length || text[i + 1] != '"')))
                        {
                            if (text[i] == '"')
                            {
                                i++;
                            }
                            value.Append(text[i]);
                            i++;
                        }
                        i++;
                    }
                    else
                    {
                        value.Append(text[i]);
                        i++;
                    }
                }
                properties[name] = value.ToString();
            }
        }

        private static IEnumerable<string> ToStrings(Dictionary<string, string> properties)
        {
            foreach (KeyValuePair<string, string> property in properties)
            {
                yield return property.Key + "=\"" + property.Value + "\"";
            }
        }

        private static void WriteLog(List<string> lines)
        {
            if (s_LogFile == null || s_LogMode == 0)
            {
                return;
            }
            StringBuilder text = new StringBuilder();
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "=== Logging started: {0:dd.MM.yyyy HH:mm:ss} ===", DateTime.Now));
            foreach (string line in lines)
            {
                text.AppendLine(string.Format(CultureInfo.InvariantCulture, "MSI (s) ({0:HH:mm:ss}): {1}", DateTime.Now, line));
            }
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, "=== Logging stopped: {0:dd.MM.yyyy HH:mm:ss} ===", DateTime.Now));
            try
            {
                if ((s_LogAttributes & INSTALLLOGATTRIBUTES_APPEND) != 0)
                {
                    File.AppendAllText(s_LogFile, text.ToString());
                }
                else
                {
                    File.WriteAllText(s_LogFile, text.ToString());
                }
            }
            catch (IOException)
            {
                // as Windows Installer does, an operation goes on when its log cannot be written
            }
        }

        #endregion
    }
}
