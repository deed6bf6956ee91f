using System;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Configures the Python Extensions: their registration, their place in Python's search
    /// path and their Start menu maintenance shortcut.
    /// </summary>
    public class PythonExtensionsFunctions
    {
        /// <summary>
        /// The product name in Start menu folders and registry keys.
        /// </summary>
        private const string Product = "Python Extensions";

        /// <summary>
        /// The name of the Python path file in site-packages.
        /// </summary>
        private const string PathFileName = "torneTecPythonExtensions";

        /// <summary>
        /// Registers the Python Extensions with their installation folder
        /// (HKLM\SOFTWARE\torneTec\Python Extensions, InstallDir) or removes the registration.
        /// </summary>
        /// <param name="args">"remove" to remove the registration, else it is written.</param>
        public static void ConfigurePythonExtensions(string args)
        {
            ProductConfiguration.RegisterProduct(!args.Trim().Equals("remove", StringComparison.OrdinalIgnoreCase), Product);
        }

        /// <summary>
        /// Creates the maintenance shortcut in the Start menu folder of the version.
        /// </summary>
        public static void CreateMaintenanceShortcut(string version)
        {
            ProductConfiguration.CreateMaintenanceShortcut(Product, version);
        }

        /// <summary>
        /// Removes the maintenance shortcut from the Start menu folder of the version.
        /// </summary>
        public static void RemoveMaintenanceShortcut(string version)
        {
            ProductConfiguration.RemoveMaintenanceShortcut(Product, version);
        }

        /// <summary>
        /// Adds the installation folder to Python's search path: writes
        /// torneTecPythonExtensions.pth into site-packages.
        /// </summary>
        /// <param name="sitePackages">The site-packages folder of the Python installation.</param>
        public void ConfigurePythonSearchPath(string sitePackages)
        {
            try
            {
                ProductConfiguration.WritePythonPathFile(sitePackages, PathFileName, ProductConfiguration.TargetDir.TrimEnd('\\', '/'));
            }
            catch (Exception ex)
            {
                // the callers catch the ControlDesk exception for the Python search path functions
                throw new ControlDeskNGFunctionsException("Changing the Python search path in \"" + sitePackages + "\" failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Takes the installation folder out of Python's search path: deletes
        /// torneTecPythonExtensions.pth from site-packages.
        /// </summary>
        /// <param name="sitePackages">The site-packages folder of the Python installation.</param>
        public void CleanUpPythonSearchPath(string sitePackages)
        {
            try
            {
                ProductConfiguration.DeletePythonPathFile(sitePackages, PathFileName);
            }
            catch (Exception ex)
            {
                // the callers catch the ControlDesk exception for the Python search path functions
                throw new ControlDeskNGFunctionsException("Changing the Python search path in \"" + sitePackages + "\" failed: " + ex.Message, ex);
            }
        }
    }
}
