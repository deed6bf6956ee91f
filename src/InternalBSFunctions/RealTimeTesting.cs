using Microsoft.Win32;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Configures Real-Time Testing: its registration and its Start menu shortcuts.
    /// </summary>
    public static class RealTimeTesting
    {
        /// <summary>
        /// The product name in Start menu folders.
        /// </summary>
        private const string Product = "Real-Time Testing";

        /// <summary>
        /// Removes the maintenance shortcut from the Start menu folder of the version.
        /// </summary>
        public static void RemoveMaintenanceShortcut(string version)
        {
            ProductConfiguration.RemoveMaintenanceShortcut(Product, version);
        }

        /// <summary>
        /// Registers the version with the installation folder:
        /// HKLM\SOFTWARE\torneTec\RealTimeTesting\&lt;version&gt; (InstallDir, Version) in the 64-bit
        /// or 32-bit registry view.
        /// </summary>
        public static void ConfigureRtt(string version, bool x64install)
        {
            using (RegistryKey machine = MachineKey(x64install))
            {
                ProductConfiguration.WriteRegistryValues(machine, RegistryKeyName(version),
                                                         "InstallDir", ProductConfiguration.TargetDir,
                                                         "Version", version);
            }
        }

        /// <summary>
        /// Deletes the registration of the version (in the 64-bit or 32-bit registry view) and
        /// its Start menu folder.
        /// </summary>
        public static void CleanupRtt(string version, bool x64install)
        {
            using (RegistryKey machine = MachineKey(x64install))
            {
                ProductConfiguration.DeleteRegistryKey(machine, RegistryKeyName(version));
            }
            ProductConfiguration.DeleteFolder(ProductConfiguration.ProductMenuFolder(Product, version));
        }

        /// <summary>
        /// HKLM in the 64-bit or 32-bit registry view.
        /// </summary>
        private static RegistryKey MachineKey(bool x64install)
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, x64install ? RegistryView.Registry64 : RegistryView.Registry32);
        }

        /// <summary>
        /// The registration key of the version under HKLM.
        /// </summary>
        private static string RegistryKeyName(string version)
        {
            return ProductConfiguration.ProductsKey + "\\RealTimeTesting\\" + version;
        }
    }
}
