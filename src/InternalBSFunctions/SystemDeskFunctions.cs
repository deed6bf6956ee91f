using System;
using System.IO;
using System.Runtime.Serialization;
using Microsoft.Win32;

using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Configures SystemDesk and its Offline Simulator: registrations, installation set
    /// entries, the SKV file and the SQL Server instance SystemDesk works with.
    /// </summary>
    public class SystemDeskFunctions
    {
        /// <summary>
        /// The SQL Server instance SystemDesk works with.
        /// </summary>
        private const string SqlInstanceName = "SYSTEMDESK";

        /// <summary>
        /// Installs the SQL Server instance SYSTEMDESK with the SQL Server setup of the media
        /// (MsiSearchPath\SQLServer\setup.exe), unless the instance is already installed.
        /// Exit code 3010 asks for a reboot (_BsActionRebootNeeded).
        /// </summary>
        /// <exception cref="SystemDeskFunctionsException">The setup failed.</exception>
        public void InstallSQLServer()
        {
            using (RegistryKey instances = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL"))
            {
                if (instances != null && instances.GetValue(SqlInstanceName) != null)
                {
                    Log.Logger.Info("SQL Server instance {0} is already installed.", SqlInstanceName);
                    return;
                }
            }

            string setup = ProductConfiguration.Folder(ProductConfiguration.Property("MsiSearchPath")) + "SQLServer\\setup.exe";
            int exitCode;
            try
            {
                exitCode = ProductConfiguration.RunProgram(setup,
                    "/Q /IACCEPTSQLSERVERLICENSETERMS /ACTION=Install /FEATURES=SQLENGINE /INSTANCENAME=" + SqlInstanceName
                    + " /SQLSYSADMINACCOUNTS=\"BUILTIN\\Administrators\"");
            }
            catch (Exception ex)
            {
                throw new SystemDeskFunctionsException("SQL Server setup \"" + setup + "\" could not be started: " + ex.Message, ex);
            }

            if (exitCode == 3010)
            {
                PropertyStore.GlobalProperties.AddProperty("_BsActionRebootNeeded", "1");
            }
            else if (exitCode != 0)
            {
                throw new SystemDeskFunctionsException("SQL Server setup failed with exit code " + exitCode + ".");
            }
        }

        /// <summary>
        /// Writes the SKV file of the version, which tells the SystemDesk version and its
        /// installation folder: CommonAppDataFolder\torneTec\SystemDesk\&lt;version&gt;\SystemDesk.skv.
        /// </summary>
        public void CreateSKVFile(string version)
        {
            Do("Creating the SKV file", () =>
            {
                string file = SkvFile(version);
                Directory.CreateDirectory(Path.GetDirectoryName(file.Replace('\\', Path.DirectorySeparatorChar)));
                File.WriteAllText(file, "[SystemDesk]\r\nVersion=" + version + "\r\nInstallDir=" + ProductConfiguration.TargetDir + "\r\n");
                Log.Logger.Trace("Wrote \"{0}\".", file);
            });
        }

        /// <summary>
        /// Deletes the SKV file of the version, and its folder once that is empty.
        /// </summary>
        public void RemoveSKVFile(string version)
        {
            Do("Removing the SKV file", () =>
            {
                string file = SkvFile(version);
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
                ProductConfiguration.DeleteFolderIfEmpty(Path.GetDirectoryName(file.Replace('\\', Path.DirectorySeparatorChar)));
            });
        }

        /// <summary>
        /// Registers the installation set of SystemDesk as instance "SystemDesk &lt;version&gt;".
        /// </summary>
        public void CreateSDInstallationSetInfo(string setupBuildNumber, string version)
        {
            Do("Writing the SystemDesk installation set entry", () =>
                ProductConfiguration.WriteInstallationSetInfo("SystemDesk", setupBuildNumber, version));
        }

        /// <summary>
        /// Registers the installation set of the SystemDesk Offline Simulator as instance
        /// "DSOffSim &lt;version&gt;", or deletes that instance.
        /// </summary>
        public void ConfigureDSOffSimInstallationSetInstance(string version, string setupBuildNumber, bool install)
        {
            Do("Configuring the Offline Simulator installation set entry", () =>
            {
                if (install)
                {
                    ProductConfiguration.WriteInstallationSetInfo("DSOffSim", setupBuildNumber, version);
                }
                else
                {
                    ProductConfiguration.RemoveInstallationSetInfo("DSOffSim", version);
                }
            });
        }

        /// <summary>
        /// Registers the installation set of the SimKernel Server (Offline Simulator) as instance
        /// "SimKernelServer &lt;version&gt;".
        /// </summary>
        public void ConfigureSimKernelServerInstallationSetInstance(string setupBuildNumber, string version)
        {
            Do("Writing the SimKernel Server installation set entry", () =>
                ProductConfiguration.WriteInstallationSetInfo("SimKernelServer", setupBuildNumber, version));
        }

        /// <summary>
        /// Registers SystemDesk Standard (HKLM\SOFTWARE\torneTec\SystemDesk\&lt;version&gt;,
        /// InstallDir, Edition) or removes the registration.
        /// </summary>
        public void ConfigureSystemDeskStandard(bool install, string version)
        {
            Do("Configuring SystemDesk " + version, () =>
                ProductConfiguration.RegisterProduct(install, "SystemDesk\\" + version, "Edition", "Standard"));
        }

        /// <summary>
        /// Registers the Offline Simulator (HKLM\SOFTWARE\torneTec\Offline Simulator\&lt;version&gt;,
        /// InstallDir) or removes the registration.
        /// </summary>
        public void ConfigureOfflineSimulator(string version, bool install)
        {
            Do("Configuring the Offline Simulator " + version, () =>
                ProductConfiguration.RegisterProduct(install, "Offline Simulator\\" + version));
        }

        /// <summary>
        /// Sets _BsSDIsInstalled to "1" if a SystemDesk version is registered, else to "0".
        /// </summary>
        public void CheckSDInstalled()
        {
            bool installed;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductConfiguration.ProductsKey + "\\SystemDesk"))
            {
                installed = key != null && key.SubKeyCount > 0;
            }
            PropertyStore.GlobalProperties.AddProperty("_BsSDIsInstalled", installed ? "1" : "0");
            Log.Logger.Info("SystemDesk installed: {0}.", installed);
        }

        /// <summary>
        /// The SKV file of the version.
        /// </summary>
        private static string SkvFile(string version)
        {
            return ProductConfiguration.Folder(ProductConfiguration.Property("CommonAppDataFolder"))
                + "torneTec\\SystemDesk\\" + version + "\\SystemDesk.skv";
        }

        /// <summary>
        /// Runs the work; a failure becomes a SystemDeskFunctionsException. The ControlDesk shortcut
        /// functions use it too: their callers catch that exception.
        /// </summary>
        internal static void Do(string what, System.Action work)
        {
            try
            {
                work();
            }
            catch (Exception ex)
            {
                throw new SystemDeskFunctionsException(what + " failed: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Thrown when a SystemDesk configuration fails.
    /// </summary>
    [Serializable]
    public class SystemDeskFunctionsException : Exception
    {
        public SystemDeskFunctionsException(string message) : base(message) { }
        public SystemDeskFunctionsException(string message, Exception inner) : base(message, inner) { }
        protected SystemDeskFunctionsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
