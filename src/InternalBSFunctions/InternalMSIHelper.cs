using System;
using System.IO;
using System.Text;
using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Helpers.MsiFileAccess;
using torneTec.SetupGen.Helpers.MsInstallerInterface;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Reads the codes and versions of MSI files and installs, repairs and uninstalls single MSI
    /// files for the internal actions, apart from the setup's own packages.
    /// </summary>
    public class InternalMSIHelper
    {
        private const uint ErrorSuccessRebootInitiated = 1641;

        private const uint ErrorSuccessRebootRequired = 3010;

        #region Static methods

        /// <summary>
        /// The ProductVersion property of an MSI file.
        /// </summary>
        /// <exception cref="InternalMSIHelperException">the file can't be read or has no ProductVersion</exception>
        public static string GetMsiProductVersionProperty(string msiFilePath)
        {
            return GetMsiProperty(msiFilePath, "ProductVersion");
        }

        /// <summary>
        /// The ProductCode property of an MSI file.
        /// </summary>
        /// <exception cref="InternalMSIHelperException">the file can't be read or has no ProductCode</exception>
        public static string GetMsiProductCodeProperty(string msiFilePath)
        {
            return GetMsiProperty(msiFilePath, "ProductCode");
        }

        /// <summary>
        /// The version of an installed product, or null if it is not installed.
        /// </summary>
        public static string GetInstalledProductVersion(string productCode)
        {
            string version;
            uint result = MsInstallerComInterop.MsiGetProductInfo(productCode, "VersionString", out version);
            Log.Logger.Trace("MsiGetProductInfo(\"{0}\", VersionString) returns {1}: \"{2}\".", productCode, result, version);
            return 0 == result ? version : null;
        }

        #endregion

        #region Instance methods

        /// <summary>
        /// Installs an MSI file (a name in the MSI search path or a full path) for all users; an
        /// installed product is left as it is unless <paramref name="forceRepair"/> asks to repair it.
        /// </summary>
        /// <param name="fileName">the MSI file</param>
        /// <param name="additionalFiles">files that must lie beside the MSI file (e.g. its cabinets); empty slots are skipped</param>
        /// <param name="targetDir">the TARGETDIR to install to, or empty</param>
        /// <param name="forceRepair">repair the product if it is installed</param>
        public void InstallSingleMSIFile(string fileName, string[] additionalFiles, string targetDir, bool forceRepair)
        {
            string msiFilePath = ResolveMsiFile(fileName);
            string folder = Path.GetDirectoryName(msiFilePath);
            foreach (string additionalFile in additionalFiles)
            {
                if (string.IsNullOrEmpty(additionalFile))
                {
                    continue;
                }
                string additionalFilePath = Path.Combine(folder, additionalFile);
                if (!File.Exists(additionalFilePath))
                {
                    throw new InternalMSIHelperException(string.Format("The additional file \"{0}\" of MSI file \"{1}\" does not exist.", additionalFilePath, msiFilePath));
                }
            }

            string productCode = GetMsiProductCodeProperty(msiFilePath);
            StringBuilder commandLine = new StringBuilder("ALLUSERS=1");
            if (!string.IsNullOrEmpty(targetDir))
            {
                commandLine.AppendFormat(" TARGETDIR=\"{0}\"", targetDir);
            }
            if (null != GetInstalledProductVersion(productCode))
            {
                if (!forceRepair)
                {
                    Log.Logger.Info("Product \"{0}\" of MSI file \"{1}\" is already installed.", productCode, msiFilePath);
                    return;
                }
                commandLine.Append(" REINSTALL=ALL REINSTALLMODE=vomus");
            }

            Log.Logger.Info("Installing MSI file \"{0}\": {1}", msiFilePath, commandLine);
            CheckResult(MsInstallerComInterop.MsiInstallProduct(msiFilePath, commandLine.ToString()), "Installing", msiFilePath);
        }

        /// <summary>
        /// Repairs the installed product of an MSI file (a name in the MSI search path or a full path).
        /// </summary>
        public void RepairMsiFile(string packageName)
        {
            string msiFilePath = ResolveMsiFile(packageName);
            string productCode = GetMsiProductCodeProperty(msiFilePath);
            if (null == GetInstalledProductVersion(productCode))
            {
                throw new InternalMSIHelperException(string.Format("Product \"{0}\" of MSI file \"{1}\" is not installed and can't be repaired.", productCode, msiFilePath));
            }

            Log.Logger.Info("Repairing product \"{0}\" of MSI file \"{1}\".", productCode, msiFilePath);
            CheckResult(MsInstallerComInterop.MsiConfigureProductEx(productCode, MsInstallerComInterop.InstallLevel.INSTALLLEVEL_DEFAULT,
                MsInstallerComInterop.MsiInstallState.INSTALLSTATE_DEFAULT, "REINSTALL=ALL REINSTALLMODE=omus"), "Repairing", msiFilePath);
        }

        /// <summary>
        /// Installs the setup's update MSI file if its product is not installed in this or a newer version.
        /// </summary>
        /// <param name="msiFilePath">the update MSI file</param>
        /// <param name="targetDir">the TARGETDIR to install to, or empty</param>
        /// <returns>0 if the update was installed (the setup has nothing left to do), 1 if the product is up to date</returns>
        public int PrepareUpdateBsMsi(string msiFilePath, string targetDir)
        {
            string productCode = GetMsiProductCodeProperty(msiFilePath);
            Version packageVersion = ParseVersion(GetMsiProductVersionProperty(msiFilePath), msiFilePath);
            string installedVersion = GetInstalledProductVersion(productCode);
            StringBuilder commandLine = new StringBuilder("ALLUSERS=1");
            if (!string.IsNullOrEmpty(targetDir))
            {
                commandLine.AppendFormat(" TARGETDIR=\"{0}\"", targetDir);
            }
            if (null != installedVersion)
            {
                if (ParseVersion(installedVersion, productCode).CompareTo(packageVersion) >= 0)
                {
                    Log.Logger.Info("Product \"{0}\" is installed in version {1}; MSI file \"{2}\" has version {3}: no update.", productCode, installedVersion, msiFilePath, packageVersion);
                    return 1;
                }
                commandLine.Append(" REINSTALL=ALL REINSTALLMODE=vomus");
            }

            Log.Logger.Info("Updating with MSI file \"{0}\": {1}", msiFilePath, commandLine);
            CheckResult(MsInstallerComInterop.MsiInstallProduct(msiFilePath, commandLine.ToString()), "Updating with", msiFilePath);
            return 0;
        }

        /// <summary>
        /// Uninstalls the old driver packages: the MSI file at <paramref name="path"/>, or the MSI
        /// files in the folder <paramref name="path"/>, as far as they are installed.
        /// </summary>
        /// <param name="path">an MSI file or a folder of MSI files</param>
        /// <param name="reboot">a reboot is wanted after a driver was uninstalled</param>
        /// <returns>true if a reboot is needed</returns>
        public bool UnInstallOldDriver(string path, bool reboot)
        {
            string[] msiFiles;
            if (File.Exists(path))
            {
                msiFiles = new string[] { path };
            }
            else if (Directory.Exists(path))
            {
                msiFiles = Directory.GetFiles(path, "*.msi", SearchOption.TopDirectoryOnly);
            }
            else
            {
                throw new InternalMSIHelperException(string.Format("The driver package path \"{0}\" does not exist.", path));
            }

            bool rebootNeeded = false;
            foreach (string msiFile in msiFiles)
            {
                string productCode = GetMsiProductCodeProperty(msiFile);
                if (null == GetInstalledProductVersion(productCode))
                {
                    Log.Logger.Info("Driver package \"{0}\" ({1}) is not installed.", msiFile, productCode);
                    continue;
                }
                Log.Logger.Info("Uninstalling driver package \"{0}\" ({1}).", msiFile, productCode);
                rebootNeeded |= CheckResult(MsInstallerComInterop.MsiConfigureProductEx(productCode, MsInstallerComInterop.InstallLevel.INSTALLLEVEL_DEFAULT,
                    MsInstallerComInterop.MsiInstallState.INSTALLSTATE_ABSENT, string.Empty), "Uninstalling", msiFile) || reboot;
            }
            return rebootNeeded;
        }

        #endregion

        #region Private methods

        private static string GetMsiProperty(string msiFilePath, string name)
        {
            try
            {
                using (MsiFile msiFile = new MsiFile(msiFilePath))
                {
                    string value;
                    if (msiFile.MsiPropertyStore.Properties.TryGetValue(name, out value) && !string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InternalMSIHelperException(string.Format("Can't read MSI file \"{0}\".", msiFilePath), ex);
            }
            throw new InternalMSIHelperException(string.Format("MSI file \"{0}\" has no property \"{1}\".", msiFilePath, name));
        }

        /// <summary>
        /// A full path as given, else the file in the MSI search path.
        /// </summary>
        private static string ResolveMsiFile(string fileName)
        {
            string msiFilePath = Path.IsPathRooted(fileName) ? fileName
                : Path.Combine(DataStores.PropertyStore.GlobalProperties.GetProperty("MsiSearchPath") ?? string.Empty, fileName);
            if (!File.Exists(msiFilePath))
            {
                throw new InternalMSIHelperException(string.Format("MSI file \"{0}\" does not exist.", msiFilePath));
            }
            return msiFilePath;
        }

        private static Version ParseVersion(string version, string of)
        {
            Version parsed;
            if (!Version.TryParse(version, out parsed))
            {
                throw new InternalMSIHelperException(string.Format("Invalid version \"{0}\" of \"{1}\".", version, of));
            }
            return parsed;
        }

        /// <summary>
        /// Throws on a failure; a success that needs a reboot sets _BsMsiRebootNeeded.
        /// </summary>
        /// <returns>true if a reboot is needed</returns>
        private static bool CheckResult(uint result, string operation, string msiFilePath)
        {
            Log.Logger.Info("{0} MSI file \"{1}\" returns {2}.", operation, msiFilePath, result);
            if (ErrorSuccessRebootInitiated == result || ErrorSuccessRebootRequired == result)
            {
                DataStores.PropertyStore.GlobalProperties.AddProperty("_BsMsiRebootNeeded", "1");
                return true;
            }
            if (0 != result)
            {
                throw new InternalMSIHelperException(string.Format("{0} MSI file \"{1}\" failed with error code {2}.", operation, msiFilePath, result));
            }
            return false;
        }

        #endregion
    }
}
