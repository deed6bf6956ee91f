using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Microsoft.Win32;

using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Configures ControlDesk: its registration, installation set entry, Start menu shortcuts,
    /// plugin list, In2soft D-PDU API configuration files, Python search path and the DSCAN API.
    /// </summary>
    public class ControlDeskNGFunctions
    {
        /// <summary>
        /// The product name in Start menu folders, registry keys and installation set entries.
        /// </summary>
        private const string Product = "ControlDesk";

        /// <summary>
        /// The name of the Python path file in site-packages.
        /// </summary>
        private const string PathFileName = "torneTecControlDesk";

        /// <summary>
        /// The name of the plugin list of ControlDesk.
        /// </summary>
        private const string PluginsFileName = "Plugins.xml";

        /// <summary>
        /// Registers the installation set of ControlDesk as instance "ControlDeskNG &lt;version&gt;".
        /// </summary>
        public void CreateCDNGInstallationSetInfo(string setupBuildNumber, string version)
        {
            Do("Writing the ControlDesk installation set entry", () =>
                ProductConfiguration.WriteInstallationSetInfo("ControlDeskNG", setupBuildNumber, version));
        }

        /// <summary>
        /// Registers ControlDesk (HKLM\SOFTWARE\torneTec\ControlDesk, InstallDir) on install,
        /// modify and repair, and removes the registration on remove.
        /// </summary>
        /// <param name="maintenanceMode">"install", "modify", "repair" or "remove".</param>
        public void ConfigureControlDeskNG(string maintenanceMode)
        {
            Do("Configuring ControlDesk (" + maintenanceMode + ")", () =>
                ProductConfiguration.RegisterProduct(maintenanceMode != "remove", Product));
        }

        /// <summary>
        /// Creates the shortcut to the Platform Manager (Bin\PlatformManager.exe) in the Start
        /// menu folder of the version.
        /// </summary>
        public void CreatePlatformManagerShortcut(string version)
        {
            SystemDeskFunctions.Do("Creating the Platform Manager shortcut", () =>
                ProductConfiguration.CreateShortcut(ProductConfiguration.ProductMenuFolder(Product, version) + "Platform Manager.lnk",
                                                    ProductConfiguration.TargetDir + "Bin\\PlatformManager.exe",
                                                    "torneTec Platform Manager " + version));
        }

        /// <summary>
        /// Creates the HelpDesk shortcut in the Start menu folder of the version that opens the
        /// HelpDesk of the release through its loader (torneTecHelpDeskLoader.exe).
        /// </summary>
        public void CreateCDNGLoaaderHelpDeskShortcut(string version, string release)
        {
            CreateHelpDeskShortcut(version, release, "torneTecHelpDeskLoader.exe");
        }

        /// <summary>
        /// Creates the HelpDesk shortcut in the Start menu folder of the version that opens the
        /// HelpDesk of the release (torneTecHelpDesk.exe).
        /// </summary>
        public void CreateCDNGHelpDeskShortcut(string version, string release)
        {
            CreateHelpDeskShortcut(version, release, "torneTecHelpDesk.exe");
        }

        /// <summary>
        /// Removes the HelpDesk shortcut from the Start menu folder of the version.
        /// </summary>
        public void RemoveHelpDeskShortcut(string version)
        {
            SystemDeskFunctions.Do("Removing the HelpDesk shortcut", () => ProductConfiguration.RemoveShortcut(HelpDeskShortcutFile(version)));
        }

        /// <summary>
        /// Installs the DSCAN API package of the version with Windows Installer
        /// (%windir%\System32\msiexec.exe), unless that version is registered
        /// (HKLM\SOFTWARE\torneTec\DSCAN API\&lt;version&gt;), and registers it.
        /// </summary>
        /// <param name="version">The DSCAN API version.</param>
        /// <param name="fileName">The package, relative to the media folder (MsiSearchPath).</param>
        /// <exception cref="ControlDeskNGFunctionsException">The installation failed.</exception>
        public void InstallDSCANApi(string version, string fileName)
        {
            string registration = ProductConfiguration.ProductsKey + "\\DSCAN API\\" + version;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registration))
            {
                if (key != null)
                {
                    Log.Logger.Info("DSCAN API {0} is already installed.", version);
                    return;
                }
            }

            string package = Path.IsPathRooted(fileName) || fileName.Contains(":")
                ? fileName
                : ProductConfiguration.Folder(ProductConfiguration.Property("MsiSearchPath")) + fileName;
            string msiexec = ProductConfiguration.Folder(Environment.GetEnvironmentVariable("windir")) + "System32\\msiexec.exe";

            int exitCode = 0;
            Do("Starting the DSCAN API installation", () =>
                exitCode = ProductConfiguration.RunProgram(msiexec, "/i \"" + package + "\" /qn"));

            if (exitCode == 3010)
            {
                PropertyStore.GlobalProperties.AddProperty("_BsActionRebootNeeded", "1");
            }
            else if (exitCode != 0)
            {
                throw new ControlDeskNGFunctionsException("Installing DSCAN API \"" + package + "\" failed with exit code " + exitCode + ".");
            }

            Do("Registering the DSCAN API", () =>
                ProductConfiguration.WriteRegistryValues(Registry.LocalMachine, registration, "Package", package));
        }

        /// <summary>
        /// Fills the installed In2soft configuration (XML): every property reference such as
        /// [DSTARGETDIR] in its attributes and texts gets the property's value.
        /// </summary>
        public void ConfigureIn2softConfigXml(string file)
        {
            Do("Configuring \"" + file + "\"", () => ProductConfiguration.ExpandPropertiesInXmlFile(file));
        }

        /// <summary>
        /// Fills the installed In2soft D-PDU API INI file: every property reference such as
        /// [DSTARGETDIR] in its values gets the property's value.
        /// </summary>
        public void ConfigureIn2softPduapiIni(string file)
        {
            Do("Configuring \"" + file + "\"", () =>
            {
                string[] lines = File.ReadAllLines(file, Encoding.Default);
                for (int i = 0; i < lines.Length; i++)
                {
                    int separator = lines[i].IndexOf('=');
                    if (separator > 0 && !lines[i].TrimStart().StartsWith(";"))
                    {
                        lines[i] = lines[i].Substring(0, separator + 1) + ProductConfiguration.ExpandProperties(lines[i].Substring(separator + 1));
                    }
                }
                File.WriteAllLines(file, lines, Encoding.Default);
                Log.Logger.Trace("Configured \"{0}\".", file);
            });
        }

        /// <summary>
        /// Writes the plugin list Plugins.xml of the source folder into the destination folder,
        /// without the plugins (elements with a Name attribute) of the features not installed.
        /// </summary>
        /// <param name="sourceDir">The folder of the full plugin list.</param>
        /// <param name="removePlugins">The names of the plugins to leave out.</param>
        /// <param name="destDir">The folder the plugin list goes to.</param>
        public void ConfigureControlDeskNGPluginsXml(string sourceDir, StringCollection removePlugins, string destDir)
        {
            Do("Configuring " + PluginsFileName, () =>
            {
                XmlDocument plugins = ProductConfiguration.LoadXml(ProductConfiguration.Folder(sourceDir) + PluginsFileName);
                foreach (XmlElement plugin in plugins.SelectNodes("//*[@Name]").Cast<XmlElement>().ToList())
                {
                    foreach (string removePlugin in removePlugins)
                    {
                        if (removePlugin.Equals(plugin.GetAttribute("Name"), StringComparison.OrdinalIgnoreCase))
                        {
                            plugin.ParentNode.RemoveChild(plugin);
                            Log.Logger.Trace("Plugin \"{0}\" removed.", removePlugin);
                            break;
                        }
                    }
                }
                Directory.CreateDirectory(destDir);
                ProductConfiguration.SaveXml(plugins, ProductConfiguration.Folder(destDir) + PluginsFileName);
            });
        }

        /// <summary>
        /// Adds ControlDesk's Python folder (Python in the target folder) to Python's search
        /// path: writes torneTecControlDesk.pth into site-packages.
        /// </summary>
        public void ConfigurePythonSearchPath(string sitePackages)
        {
            Do("Configuring the Python search path", () =>
                ProductConfiguration.WritePythonPathFile(sitePackages, PathFileName, ProductConfiguration.TargetDir + "Python"));
        }

        /// <summary>
        /// Takes ControlDesk's Python folder out of Python's search path: deletes
        /// torneTecControlDesk.pth from site-packages.
        /// </summary>
        public void CleanUpPythonSearchPath(string sitePackages)
        {
            Do("Cleaning up the Python search path", () =>
                ProductConfiguration.DeletePythonPathFile(sitePackages, PathFileName));
        }

        /// <summary>
        /// Creates the HelpDesk shortcut of the version to the program of the release's HelpDesk
        /// (CommonFilesFolder\torneTec\HelpDesk &lt;release&gt;).
        /// </summary>
        private static void CreateHelpDeskShortcut(string version, string release, string program)
        {
            SystemDeskFunctions.Do("Creating the HelpDesk shortcut", () =>
                ProductConfiguration.CreateShortcut(HelpDeskShortcutFile(version),
                    ProductConfiguration.Folder(ProductConfiguration.Property("CommonFilesFolder")) + "torneTec\\HelpDesk " + release + "\\" + program,
                    "torneTec HelpDesk " + release));
        }

        /// <summary>
        /// The HelpDesk shortcut file of the version.
        /// </summary>
        private static string HelpDeskShortcutFile(string version)
        {
            return ProductConfiguration.ProductMenuFolder(Product, version) + "ControlDesk HelpDesk.lnk";
        }

        /// <summary>
        /// Runs the work; a failure becomes a ControlDeskNGFunctionsException.
        /// </summary>
        private static void Do(string what, System.Action work)
        {
            try
            {
                work();
            }
            catch (Exception ex)
            {
                throw new ControlDeskNGFunctionsException(what + " failed: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Thrown when a ControlDesk configuration fails.
    /// </summary>
    [Serializable]
    public class ControlDeskNGFunctionsException : Exception
    {
        public ControlDeskNGFunctionsException(string message) : base(message) { }
        public ControlDeskNGFunctionsException(string message, Exception inner) : base(message, inner) { }
        protected ControlDeskNGFunctionsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
