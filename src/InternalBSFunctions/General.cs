namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    using Microsoft.Win32;

    using torneTec.SetupGen.Bootstrapper.DataStores;
    using torneTec.SetupGen.Helpers;
    using torneTec.SetupGen.Helpers.Logging;

    /// <summary>
    /// The general internal functions: folders, initial configuration folders, maintenance shortcuts,
    /// EULA files, the installation set of the installed packages, firewall rules and the
    /// registration-free manifest collectors of the installed product.
    /// </summary>
    public class General
    {
        /// <summary>
        /// The file name pattern of the registration-free COM manifest collectors.
        /// </summary>
        private const string ManifestCollectorPattern = "*ManifestCollector*.exe";

        /// <summary>
        /// The standard EULA files of an installation set.
        /// </summary>
        private static readonly string[] StandardEulaFiles = { "torneTec_EULA.txt", "torneTec_EULA.rtf" };

        /// <summary>
        /// The EULA file of ModelCompare.
        /// </summary>
        private const string MocEulaFile = "ModelCompare_License.txt";

        /// <summary>
        /// Initializes a new instance of the <see cref="General" /> class.
        /// </summary>
        public General()
        {
        }

        /// <summary>
        /// Adds an inbound firewall rule allowing a program, replacing a rule of the same name and program.
        /// </summary>
        /// <param name="exe">The program.</param>
        /// <param name="name">The rule name.</param>
        /// <param name="description">The rule description.</param>
        public void ConfigureFirewall(string exe, string name, string description)
        {
            string netsh = BootStrapperCascaded.GetSystemProgram("netsh.exe");

            // fails harmlessly when there is no such rule yet
            BootStrapperCascaded.StartAndWait(
                netsh, string.Format("advfirewall firewall delete rule name=\"{0}\" program=\"{1}\"", name, exe), null);

            int exitCode = BootStrapperCascaded.StartAndWait(
                netsh,
                string.Format(
                    "advfirewall firewall add rule name=\"{0}\" dir=in action=allow program=\"{1}\" enable=yes profile=any description=\"{2}\"",
                    name, exe, description),
                null);
            if (exitCode != 0)
            {
                throw new InvalidOperationException(
                    string.Format("Failed to add the firewall rule \"{0}\" for \"{1}\" (exit code {2}).", name, exe, exitCode));
            }
        }

        /// <summary>
        /// Creates a folder with its parents.
        /// </summary>
        /// <param name="folder">The folder.</param>
        public void CreateDirectory(string folder)
        {
            Directory.CreateDirectory(folder);
            Log.Logger.Trace("Created folder \"{0}\".", folder);
        }

        /// <summary>
        /// Deletes a folder with all its content; a missing folder is nothing to do.
        /// </summary>
        /// <param name="folder">The folder.</param>
        public void DeleteDirectory(string folder)
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
                Log.Logger.Trace("Deleted folder \"{0}\".", folder);
            }
        }

        /// <summary>
        /// Creates a product folder in the initial configuration folder (DSINITIALCONFIG).
        /// </summary>
        /// <param name="folder">The folder, relative to DSINITIALCONFIG unless rooted.</param>
        public void CreateInitialConfigDir(string folder)
        {
            CreateDirectory(GetInitialConfigDir(folder));
        }

        /// <summary>
        /// Deletes a product folder in the initial configuration folder (DSINITIALCONFIG).
        /// </summary>
        /// <param name="folder">The folder, relative to DSINITIALCONFIG unless rooted.</param>
        public void DeleteInitialConfigDir(string folder)
        {
            DeleteDirectory(GetInitialConfigDir(folder));
        }

        /// <summary>
        /// Runs every registration-free manifest collector found in a folder and its sub folders.
        /// </summary>
        /// <param name="folder">The folder.</param>
        public void ExecuteAllRegFreeManifestCollectorsInDir(string folder)
        {
            if (!Directory.Exists(folder))
            {
                Log.Logger.Warn("Folder \"{0}\" does not exist, no manifest collectors to execute.", folder);
                return;
            }

            foreach (string collector in Directory.GetFiles(folder, ManifestCollectorPattern, SearchOption.AllDirectories))
            {
                int exitCode = BootStrapperCascaded.StartAndWait(collector, string.Empty, Path.GetDirectoryName(collector));
                if (exitCode != 0)
                {
                    throw new InvalidOperationException(
                        string.Format("The manifest collector \"{0}\" failed with exit code {1}.", collector, exitCode));
                }
            }
        }

        /// <summary>
        /// Runs every registration-free manifest collector of the installed product (below DSTARGETDIR).
        /// </summary>
        public void ExecuteAllRegFreeManifestCollectors()
        {
            ExecuteAllRegFreeManifestCollectorsInDir(GetRequiredProperty("DSTARGETDIR"));
        }

        /// <summary>
        /// Sets _BsConfigureInstallationSetInstance to "1" when the target folder (DSTARGETDIR) belongs
        /// to an installation set instance (installation set file or registry entry), else to "0".
        /// </summary>
        public void CheckInstallationSetInstance()
        {
            string root = GetRequiredProperty("DSTARGETDIR");
            bool isInstance = File.Exists(Path.Combine(root, InstallationSetInstance.InfoFileRelativePath));

            using (RegistryKey instances = Registry.LocalMachine.OpenSubKey(RegistryManipulator.InstallationInstancesKey))
            {
                if (!isInstance && instances != null)
                {
                    foreach (string name in instances.GetSubKeyNames())
                    {
                        using (RegistryKey instance = instances.OpenSubKey(name))
                        {
                            string instanceRoot = instance == null ? null : instance.GetValue("InstallationRoot") as string;
                            if (instanceRoot != null && InstallationSetInstance.SamePath(instanceRoot, root))
                            {
                                isInstance = true;
                                break;
                            }
                        }
                    }
                }
            }

            PropertyStore.GlobalProperties.AddProperty("_BsConfigureInstallationSetInstance", isInstance ? "1" : "0");
            Log.Logger.Trace("\"{0}\" is {1}an installation set instance.", root, isInstance ? string.Empty : "not ");
        }

        /// <summary>
        /// Creates a start menu shortcut to the installed (maintenance) bootstrapper.
        /// </summary>
        /// <param name="shortcutName">The shortcut name.</param>
        /// <param name="description">The shortcut description.</param>
        /// <param name="menufolder">The start menu folder, relative to ProgramMenuFolder unless rooted.</param>
        public void CreateMaintenanceShortcut(string shortcutName, string description, string menufolder)
        {
            string folder = GetProgramMenuPath(menufolder);
            string bootstrapper = Path.Combine(GetRequiredProperty("InstalledBootstrapperPath"), "Bootstrapper.exe");

            Directory.CreateDirectory(folder);
            ShellLink link = new ShellLink();
            link.Target = bootstrapper;
            link.Description = description;
            link.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
            link.Save(Path.Combine(folder, shortcutName + ".lnk"));
        }

        /// <summary>
        /// Removes a maintenance shortcut, and its start menu folder when that is left empty.
        /// </summary>
        /// <param name="shortcutName">The shortcut name.</param>
        /// <param name="menufolder">The start menu folder, relative to ProgramMenuFolder unless rooted.</param>
        public void RemoveMaintenanceShortcut(string shortcutName, string menufolder)
        {
            string folder = GetProgramMenuPath(menufolder);
            string link = Path.Combine(folder, shortcutName + ".lnk");
            if (File.Exists(link))
            {
                File.Delete(link);
            }

            if (Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length == 0)
            {
                Directory.Delete(folder);
            }
        }

        /// <summary>
        /// Removes the empty folders the uninstall left in the target folder (DSTARGETDIR), the target
        /// folder included when it is empty then.
        /// </summary>
        public void CleanupTargetdirOnUninstall()
        {
            string root = GetRequiredProperty("DSTARGETDIR");
            if (Directory.Exists(root))
            {
                DeleteEmptyFolders(root);
            }
        }

        /// <summary>
        /// Copies the standard EULA files of the installation set (MsiSearchPath) to a folder.
        /// </summary>
        /// <param name="folder">The destination folder.</param>
        public void CopyStandardEULAFiles(string folder)
        {
            bool copied = false;
            foreach (string eulaFile in StandardEulaFiles)
            {
                string source = Path.Combine(GetRequiredProperty("MsiSearchPath"), eulaFile);
                if (File.Exists(source))
                {
                    CopyToFolder(source, folder);
                    copied = true;
                }
            }

            if (!copied)
            {
                throw new FileNotFoundException(
                    string.Format("No EULA file in \"{0}\".", PropertyStore.GlobalProperties.GetProperty("MsiSearchPath")));
            }
        }

        /// <summary>
        /// Copies the ModelCompare EULA file of the installation set (MsiSearchPath) to a folder.
        /// </summary>
        /// <param name="folder">The destination folder.</param>
        public void CopyMocEULAFile(string folder)
        {
            CopyToFolder(Path.Combine(GetRequiredProperty("MsiSearchPath"), MocEulaFile), folder);
        }

        /// <summary>
        /// Copies an EULA file to a folder and creates a shortcut to the copy.
        /// </summary>
        /// <param name="file">The EULA file, relative to MsiSearchPath unless rooted.</param>
        /// <param name="folder">The destination folder.</param>
        /// <param name="shortcutName">The shortcut, relative to ProgramMenuFolder unless rooted; ".lnk" is added when missing.</param>
        /// <param name="description">The shortcut description.</param>
        public void CopyEULAFile(string file, string folder, string shortcutName, string description)
        {
            string source = Path.IsPathRooted(file) ? file : Path.Combine(GetRequiredProperty("MsiSearchPath"), file);
            string copy = CopyToFolder(source, folder);

            string linkFile = GetProgramMenuPath(shortcutName);
            if (!linkFile.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
            {
                linkFile += ".lnk";
            }

            Directory.CreateDirectory(Path.GetDirectoryName(linkFile));
            ShellLink link = new ShellLink();
            link.Target = copy;
            link.Description = description;
            link.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
            link.Save(linkFile);
        }

        /// <summary>
        /// Records the install state of the packages in the current installation set instance: a
        /// package (mapped to products by the mapping file when one is given) counts as installed in
        /// the states "1" (to be added) and "2" (installed).
        /// </summary>
        /// <param name="packageInformation">Pairs of package name and install state.</param>
        /// <param name="mappingXmlPath">Empty, or a file (relative to MsiSearchPath unless rooted) of
        /// elements &lt;Package Name="package" UniqueName="product" /&gt;.</param>
        public void SetInstallationSet(string[][] packageInformation, string mappingXmlPath)
        {
            Dictionary<string, List<string>> mapping = null;
            if (!string.IsNullOrEmpty(mappingXmlPath))
            {
                string mappingFile = Path.IsPathRooted(mappingXmlPath)
                    ? mappingXmlPath
                    : Path.Combine(GetRequiredProperty("MsiSearchPath"), mappingXmlPath);
                mapping = ReadMapping(mappingFile);
            }

            string version = PropertyStore.GlobalProperties.GetProperty("ProductVersion");
            InstallationSetInstanceProduct products = new InstallationSetInstanceProduct();
            foreach (string[] package in packageInformation)
            {
                bool installed = "1".Equals(package[1]) || "2".Equals(package[1]);
                List<string> uniqueNames;
                if (mapping == null)
                {
                    uniqueNames = new List<string> { package[0] };
                }
                else if (!mapping.TryGetValue(package[0], out uniqueNames))
                {
                    Log.Logger.Trace("Package {0} is not part of the installation set mapping.", package[0]);
                    continue;
                }

                foreach (string uniqueName in uniqueNames)
                {
                    products.SetProductEntry(uniqueName, installed, version);
                }
            }
        }

        /// <summary>
        /// Reads the package to product mapping file.
        /// </summary>
        private static Dictionary<string, List<string>> ReadMapping(string mappingFile)
        {
            Dictionary<string, List<string>> mapping = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            XmlDocument doc = new XmlDocument();
            doc.Load(mappingFile);
            foreach (XmlElement package in doc.SelectNodes("//Package"))
            {
                string name = package.GetAttribute("Name");
                List<string> uniqueNames;
                if (!mapping.TryGetValue(name, out uniqueNames))
                {
                    uniqueNames = new List<string>();
                    mapping.Add(name, uniqueNames);
                }

                uniqueNames.Add(package.GetAttribute("UniqueName"));
            }

            return mapping;
        }

        /// <summary>
        /// Copies a file into a folder (created when missing), overwriting an older copy.
        /// </summary>
        /// <returns>The copy.</returns>
        private static string CopyToFolder(string source, string folder)
        {
            Directory.CreateDirectory(folder);
            string destination = Path.Combine(folder, Path.GetFileName(source));
            File.Copy(source, destination, true);
            Log.Logger.Trace("Copied \"{0}\" to \"{1}\".", source, destination);
            return destination;
        }

        /// <summary>
        /// Deletes the empty folders below a folder and the folder itself when it is empty then.
        /// </summary>
        private static void DeleteEmptyFolders(string folder)
        {
            foreach (string subFolder in Directory.GetDirectories(folder))
            {
                DeleteEmptyFolders(subFolder);
            }

            if (Directory.GetFileSystemEntries(folder).Length == 0)
            {
                Directory.Delete(folder);
                Log.Logger.Trace("Removed empty folder \"{0}\".", folder);
            }
        }

        /// <summary>
        /// Returns a folder of the initial configuration folder.
        /// </summary>
        private static string GetInitialConfigDir(string folder)
        {
            return Path.IsPathRooted(folder) ? folder : Path.Combine(GetRequiredProperty("DSINITIALCONFIG"), folder);
        }

        /// <summary>
        /// Returns a path in the all users' start menu programs folder (ProgramMenuFolder).
        /// </summary>
        private static string GetProgramMenuPath(string path)
        {
            if (Path.IsPathRooted(path))
            {
                return path;
            }

            string programMenu = PropertyStore.GlobalProperties.GetProperty("ProgramMenuFolder");
            if (string.IsNullOrEmpty(programMenu))
            {
                programMenu = ShortcutHelpers.GetAllUsersProgramFolder();
            }

            return Path.Combine(programMenu, path);
        }

        /// <summary>
        /// Returns a property that must be set.
        /// </summary>
        private static string GetRequiredProperty(string name)
        {
            string value = PropertyStore.GlobalProperties.GetProperty(name);
            if (string.IsNullOrEmpty(value))
            {
                throw new InvalidOperationException(string.Format("The property \"{0}\" is not set.", name));
            }

            return value;
        }
    }
}
