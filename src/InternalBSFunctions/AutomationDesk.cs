using System.IO;

using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Configures AutomationDesk: its registration, its Start menu shortcuts and files to
    /// delete after the installation.
    /// </summary>
    public class AutomationDesk
    {
        /// <summary>
        /// The product name in Start menu folders and registry keys.
        /// </summary>
        private const string Product = "AutomationDesk";

        /// <summary>
        /// Registers AutomationDesk with its installation folder (HKLM\SOFTWARE\torneTec\AutomationDesk,
        /// InstallDir) or removes the registration.
        /// </summary>
        /// <param name="mode">"install" to register, "remove" to remove.</param>
        public static void ConfigureAutomationDesk(string mode)
        {
            ProductConfiguration.RegisterProduct(mode == "install", Product);
        }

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

        /// <summary>
        /// Creates the shortcut to the installed AutomationDesk.exe in the Start menu folder of
        /// the version.
        /// </summary>
        public void CreateAutomationDesk_exe_Shortcut(string version)
        {
            ProductConfiguration.CreateShortcut(ExeShortcutFile(version),
                                                ProductConfiguration.TargetDir + "Bin\\AutomationDesk.exe",
                                                "torneTec " + Product + " " + version);
        }

        /// <summary>
        /// Removes the shortcut to AutomationDesk.exe from the Start menu folder of the version.
        /// </summary>
        public void RemoveAutomationDesk_exe_Shortcut(string version)
        {
            ProductConfiguration.RemoveShortcut(ExeShortcutFile(version));
        }

        /// <summary>
        /// Deletes the file, also when it is read-only; a missing file is left as it is.
        /// </summary>
        public static void DeleteFile(string file)
        {
            if (File.Exists(file))
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
                Log.Logger.Trace("Deleted \"{0}\".", file);
            }
            else
            {
                Log.Logger.Trace("\"{0}\" does not exist.", file);
            }
        }

        /// <summary>
        /// The shortcut file to AutomationDesk.exe.
        /// </summary>
        private static string ExeShortcutFile(string version)
        {
            return ProductConfiguration.ProductMenuFolder(Product, version) + Product + " " + version + ".lnk";
        }
    }
}
