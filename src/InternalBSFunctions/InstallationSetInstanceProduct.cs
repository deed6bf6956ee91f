namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    using System;
    using System.IO;

    using Microsoft.Win32;

    using torneTec.SetupGen.Bootstrapper.DataStores;
    using torneTec.SetupGen.Helpers;
    using torneTec.SetupGen.Helpers.Logging;

    /// <summary>
    /// The product entries of the current installation set instance: registry sub keys
    /// ...\InstallationInstances\&lt;instance&gt;\Products\&lt;unique name&gt; (values Installed, Version),
    /// mirrored in the Installed flags of the instance's installation set file.
    /// </summary>
    public class InstallationSetInstanceProduct
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstallationSetInstanceProduct" /> class.
        /// </summary>
        public InstallationSetInstanceProduct()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallationSetInstanceProduct" /> class and
        /// writes the product entry the arguments "un=unique name[;ver=version][;installed=0|1]" give
        /// (version defaults to ProductVersion, installed to 1).
        /// </summary>
        /// <param name="args">The ';'-separated arguments.</param>
        public InstallationSetInstanceProduct(string args)
        {
            CmdArgParser parsedCommandLine = new CmdArgParser((args ?? string.Empty).Split(';'));
            if (null == parsedCommandLine["un"] || null == parsedCommandLine["un"][0])
            {
                throw new InstallationSetInstanceProductException("Parameter un (unique name of the product) missing.");
            }

            string version = PropertyStore.GlobalProperties.GetProperty("ProductVersion");
            if (null != parsedCommandLine["ver"] && null != parsedCommandLine["ver"][0])
            {
                version = parsedCommandLine["ver"][0].ToString();
            }

            bool installed = true;
            if (null != parsedCommandLine["installed"] && null != parsedCommandLine["installed"][0])
            {
                installed = !"0".Equals(parsedCommandLine["installed"][0].ToString());
            }

            SetProductEntry(parsedCommandLine["un"][0].ToString(), installed, version);
        }

        /// <summary>
        /// Marks a product of the current installation set as installed in the version of this setup.
        /// </summary>
        /// <param name="uniqueName">The product's unique name.</param>
        public void ChangeProductEntry(string uniqueName)
        {
            SetProductEntry(uniqueName, true, PropertyStore.GlobalProperties.GetProperty("ProductVersion"));
        }

        /// <summary>
        /// Removes a product's entry from the current installation set and clears its Installed flag
        /// in the installation set file.
        /// </summary>
        /// <param name="uniqueName">The product's unique name.</param>
        public void RemoveProductEntry(string uniqueName)
        {
            string instanceKey = GetInstanceKeyPath();
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(instanceKey + @"\Products\" + uniqueName, false);
                Log.Logger.Trace("Product entry {0} removed from \"{1}\".", uniqueName, instanceKey);
                SetFlagInInfoFile(instanceKey, uniqueName, false);
            }
            catch (Exception ex)
            {
                throw new InstallationSetInstanceProductException(
                    string.Format("Failed to remove the product entry {0}: {1}", uniqueName, ex.Message), ex);
            }
        }

        /// <summary>
        /// Writes a product entry of the current installation set and its flag in the installation set file.
        /// </summary>
        /// <param name="uniqueName">The product's unique name.</param>
        /// <param name="installed">Whether the product is installed.</param>
        /// <param name="version">The product's version, or null to leave it.</param>
        internal void SetProductEntry(string uniqueName, bool installed, string version)
        {
            string instanceKey = GetInstanceKeyPath();
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(instanceKey + @"\Products\" + uniqueName))
                {
                    key.SetValue("Installed", installed ? 1 : 0, RegistryValueKind.DWord);
                    if (!string.IsNullOrEmpty(version))
                    {
                        key.SetValue("Version", version);
                    }
                }

                Log.Logger.Trace("Product entry {0} of \"{1}\": installed {2}.", uniqueName, instanceKey, installed);
                SetFlagInInfoFile(instanceKey, uniqueName, installed);
            }
            catch (Exception ex)
            {
                throw new InstallationSetInstanceProductException(
                    string.Format("Failed to write the product entry {0}: {1}", uniqueName, ex.Message), ex);
            }
        }

        /// <summary>
        /// Returns the registry path of the current installation set instance.
        /// </summary>
        private static string GetInstanceKeyPath()
        {
            try
            {
                return RegistryManipulator.InstallationInstancesKey + @"\" + InstallationSetInstance.FindInstanceName();
            }
            catch (Exception ex)
            {
                throw new InstallationSetInstanceProductException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Sets the product's Installed flag in the instance's installation set file when the file
        /// exists and lists the product.
        /// </summary>
        private static void SetFlagInInfoFile(string instanceKey, string uniqueName, bool installed)
        {
            string infoFile = null;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(instanceKey))
            {
                if (key != null)
                {
                    infoFile = key.GetValue("InstallationSetInfo") as string;
                }
            }

            if (!string.IsNullOrEmpty(infoFile) && File.Exists(infoFile))
            {
                new InstallationSetInstance().SetProductInstalledFlagISIxml(infoFile, uniqueName, installed);
            }
        }
    }
}
