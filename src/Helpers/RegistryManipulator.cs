namespace torneTec.SetupGen.Helpers
{
    using System;
    using System.IO;

    using Microsoft.Win32;

    using torneTec.SetupGen.Bootstrapper.DataStores;
    using torneTec.SetupGen.Helpers.Logging;

    /// <summary>
    /// Writes and removes the registry information the bootstrapper keeps about an installed product:
    /// the local licence storage and its map entry, the installation set entry and the install
    /// reference count of shared setups (all below HKLM).
    /// </summary>
    public static class RegistryManipulator
    {
        /// <summary>
        /// The key holding one sub key per installation set instance (value "InstallationRoot").
        /// </summary>
        internal const string InstallationInstancesKey = @"SOFTWARE\torneTec\InstallationInformation\InstallationInstances";

        /// <summary>
        /// The key mapping each product (clean main product code) to its local licence file.
        /// </summary>
        internal const string LicenseMapKey = @"SOFTWARE\torneTec\LicenseMap";

        /// <summary>
        /// The key holding the shared install reference counts, one sub key per CP_InstallRefCountPath.
        /// </summary>
        internal const string RefCountsKey = @"Software\torneTec\SetupRefCounts";

        /// <summary>
        /// Creates the local licence storage of the product, the folder
        /// [CommonAppDataFolder]torneTec\[CLEANMAINPRODUCTCODE], and maps the product to the licence
        /// file in it.
        /// </summary>
        public static void CreateLocalLicenseStorage()
        {
            string product = GetRequiredProperty("CLEANMAINPRODUCTCODE");
            string commonAppData = PropertyStore.GlobalProperties.GetProperty("CommonAppDataFolder");

            string storage = Path.Combine(Path.Combine(commonAppData, "torneTec"), product);
            try
            {
                Directory.CreateDirectory(storage);
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(LicenseMapKey))
                {
                    key.SetValue(product, Path.Combine(storage, "License.dsp"), RegistryValueKind.String);
                }

                Log.Logger.Trace("Local license storage of {0} is \"{1}\".", product, storage);
            }
            catch (Exception ex)
            {
                throw new RegistryManipulatorException(
                    string.Format("Failed to create the local license storage \"{0}\": {1}", storage, ex.Message), ex);
            }
        }

        /// <summary>
        /// Removes the product's entry from the licence map; the map key goes when it is empty.
        /// </summary>
        public static void RemoveLicenseMap()
        {
            string product = GetRequiredProperty("CLEANMAINPRODUCTCODE");
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(LicenseMapKey, true))
                {
                    if (key == null)
                    {
                        return;
                    }

                    key.DeleteValue(product, false);
                    if (key.ValueCount > 0 || key.SubKeyCount > 0)
                    {
                        return;
                    }
                }

                Registry.LocalMachine.DeleteSubKey(LicenseMapKey, false);
            }
            catch (Exception ex)
            {
                throw new RegistryManipulatorException(
                    string.Format("Failed to remove the license map entry of {0}: {1}", product, ex.Message), ex);
            }
        }

        /// <summary>
        /// Writes the installation set entry of the product (key named after MAINPRODUCTCODE): its
        /// root folder, maintenance bootstrapper folder, name and version.
        /// </summary>
        public static void CreateInstallationSetRegistryInfo()
        {
            string keyPath = InstallationInstancesKey + @"\" + GetRequiredProperty("MAINPRODUCTCODE");
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    SetValueFromProperty(key, "InstallationRoot", "DSTARGETDIR");
                    SetValueFromProperty(key, "BootstrapperPath", "InstalledBootstrapperPath");
                    SetValueFromProperty(key, "ProductName", "ProductName");
                    SetValueFromProperty(key, "Version", "ProductVersion");
                }

                Log.Logger.Trace("Installation set registry info written to \"{0}\".", keyPath);
            }
            catch (Exception ex)
            {
                throw new RegistryManipulatorException(
                    string.Format("Failed to write the installation set registry info \"{0}\": {1}", keyPath, ex.Message), ex);
            }
        }

        /// <summary>
        /// Removes the installation set entry of the product with all its product entries.
        /// </summary>
        public static void RemoveInstallationSetRegistryInfo()
        {
            string keyPath = InstallationInstancesKey + @"\" + GetRequiredProperty("MAINPRODUCTCODE");
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(keyPath, false);
                Log.Logger.Trace("Installation set registry info \"{0}\" removed.", keyPath);
            }
            catch (Exception ex)
            {
                throw new RegistryManipulatorException(
                    string.Format("Failed to remove the installation set registry info \"{0}\": {1}", keyPath, ex.Message), ex);
            }
        }

        /// <summary>
        /// Counts an install (_BsInstall=1) or an uninstall (_BsUninstall=1) of a setup shared by
        /// several installations, in SetupRefCounts\[CP_InstallRefCountPath] value "InstallRefCount".
        /// </summary>
        /// <param name="info">Empty, or the message of a failure.</param>
        /// <returns>0 when counting was all there was to do (the setup is already installed, or is
        /// still used by another installation) and the run can end; -1 on failure; otherwise a positive
        /// value and the setup goes on.</returns>
        public static int SetInstallRefCount(out string info)
        {
            info = string.Empty;

            string refCountName = PropertyStore.GlobalProperties.GetProperty("CP_InstallRefCountPath");
            if (string.IsNullOrEmpty(refCountName))
            {
                // no shared reference count for this setup
                Log.Logger.Trace("The custom property \"CP_InstallRefCountPath\" is not set, nothing to count.");
                return 1;
            }

            string keyPath = RefCountsKey + @"\" + refCountName;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    int count = Convert.ToInt32(key.GetValue("InstallRefCount", 0));

                    if ("1" == PropertyStore.GlobalProperties.GetProperty("_BsUninstall"))
                    {
                        int remaining = Math.Max(count - 1, 0);
                        key.SetValue("InstallRefCount", remaining, RegistryValueKind.DWord);
                        Log.Logger.Info("InstallRefCount of \"{0}\" decreased to {1}.", refCountName, remaining);
                        return remaining > 0 ? 0 : 1;
                    }

                    if ("1" == PropertyStore.GlobalProperties.GetProperty("_BsInstall"))
                    {
                        key.SetValue("InstallRefCount", count + 1, RegistryValueKind.DWord);
                        Log.Logger.Info("InstallRefCount of \"{0}\" increased to {1}.", refCountName, count + 1);
                        return count > 0 ? 0 : 1;
                    }

                    Log.Logger.Trace("InstallRefCount of \"{0}\" stays {1}.", refCountName, count);
                    return 1;
                }
            }
            catch (Exception ex)
            {
                info = string.Format("Failed to set the install reference count \"{0}\": {1}", keyPath, ex.Message);
                Log.Logger.Error(info);
                return -1;
            }
        }

        /// <summary>
        /// Returns a property that must be set.
        /// </summary>
        private static string GetRequiredProperty(string name)
        {
            string value = PropertyStore.GlobalProperties.GetProperty(name);
            if (string.IsNullOrEmpty(value))
            {
                throw new RegistryManipulatorException(string.Format("The property \"{0}\" is not set.", name));
            }

            return value;
        }

        /// <summary>
        /// Writes a property's value as a string value when the property is set.
        /// </summary>
        private static void SetValueFromProperty(RegistryKey key, string valueName, string propertyName)
        {
            string value = PropertyStore.GlobalProperties.GetProperty(propertyName);
            if (!string.IsNullOrEmpty(value))
            {
                key.SetValue(valueName, value, RegistryValueKind.String);
            }
        }
    }
}
