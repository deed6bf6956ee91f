namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Configures the HIL API: its Start menu maintenance shortcut.
    /// </summary>
    public class HILAPIFunctions
    {
        /// <summary>
        /// The product name in Start menu folders.
        /// </summary>
        private const string Product = "HIL API";

        /// <summary>
        /// Creates the maintenance shortcut in the Start menu folder of the version.
        /// </summary>
        public void CreateMaintenanceShortcut(string version)
        {
            ProductConfiguration.CreateMaintenanceShortcut(Product, version);
        }

        /// <summary>
        /// Removes the maintenance shortcut from the Start menu folder of the version.
        /// </summary>
        public void RemoveMaintenanceShortcut(string version)
        {
            ProductConfiguration.RemoveMaintenanceShortcut(Product, version);
        }
    }
}
