using System;
using Microsoft.Win32;

using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Finds the DOORS installation that AutomationDesk DOORS Connect&amp;Sync goes into and
    /// keeps the setup's target folder there.
    /// </summary>
    public class AUDConnectAndSync
    {
        /// <summary>
        /// The key under HKLM with one sub key per installed DOORS version, whose Config key
        /// holds the installation folder as INSTALLDIR.
        /// </summary>
        private const string DoorsKey = @"SOFTWARE\Telelogic\DOORS";

        /// <summary>
        /// The folder found by GetDoorsPath.
        /// </summary>
        private string m_DoorsPath;

        /// <summary>
        /// The DOORS installation folder found by GetDoorsPath, null before.
        /// </summary>
        public string DoorsPath
        {
            get { return m_DoorsPath; }
        }

        /// <summary>
        /// Finds the installation folder of the newest installed DOORS version.
        /// </summary>
        /// <exception cref="InvalidOperationException">No DOORS installation is registered.</exception>
        public void GetDoorsPath()
        {
            m_DoorsPath = FindDoorsPath();
            if (m_DoorsPath == null)
            {
                throw new InvalidOperationException("No DOORS installation found.");
            }
            Log.Logger.Info("DOORS installation found in \"{0}\".", m_DoorsPath);
        }

        /// <summary>
        /// Deletes the installation set folder from the target folder: Connect&amp;Sync lives in
        /// the DOORS folder, which keeps no installation set.
        /// </summary>
        public void DeleteInstallationSetDir()
        {
            ProductConfiguration.DeleteFolder(ProductConfiguration.TargetDir + "InstallationSet");
        }

        /// <summary>
        /// Sets the target folder (DSTARGETDIR) to the folder of the newest installed DOORS
        /// version; without DOORS it stays as it is.
        /// </summary>
        public void SetTargetDir()
        {
            string doorsPath = FindDoorsPath();
            if (doorsPath != null)
            {
                PropertyStore.GlobalProperties.AddProperty("DSTARGETDIR", doorsPath);
                Log.Logger.Info("DSTARGETDIR set to the DOORS folder \"{0}\".", doorsPath);
            }
            else
            {
                Log.Logger.Warn("No DOORS installation found; DSTARGETDIR stays \"{0}\".", ProductConfiguration.Property("DSTARGETDIR"));
            }
        }

        /// <summary>
        /// The INSTALLDIR of the highest DOORS version registered, null if there is none.
        /// </summary>
        private static string FindDoorsPath()
        {
            using (RegistryKey doors = Registry.LocalMachine.OpenSubKey(DoorsKey))
            {
                if (doors == null)
                {
                    return null;
                }

                string found = null;
                Version foundVersion = null;
                foreach (string versionName in doors.GetSubKeyNames())
                {
                    Version version;
                    if (!Version.TryParse(versionName.Contains(".") ? versionName : versionName + ".0", out version))
                    {
                        continue;
                    }
                    using (RegistryKey config = doors.OpenSubKey(versionName + "\\Config"))
                    {
                        string installDir = config == null ? null : config.GetValue("INSTALLDIR") as string;
                        if (!string.IsNullOrEmpty(installDir) && (foundVersion == null || version > foundVersion))
                        {
                            found = installDir;
                            foundVersion = version;
                        }
                    }
                }
                return found;
            }
        }
    }
}
