using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;

using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// What the product configuration functions share: the setup's folders, Start menu
    /// shortcuts, the product registry keys, installation set entries, machine environment
    /// values, Python search path files and the start of Windows programs.
    /// </summary>
    internal static class ProductConfiguration
    {
        /// <summary>
        /// The registry key under HKLM that holds the products' own keys.
        /// </summary>
        internal const string ProductsKey = @"SOFTWARE\torneTec";

        /// <summary>
        /// The registry key under HKLM that holds one key per installation set instance.
        /// </summary>
        internal const string InstallationInstancesKey = @"SOFTWARE\torneTec\InstallationInformation\InstallationInstances";

        /// <summary>
        /// The registry key under HKLM where Windows keeps the machine environment values.
        /// </summary>
        private const string MachineEnvironmentKey = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

        /// <summary>
        /// Matches a property reference such as [DSTARGETDIR].
        /// </summary>
        private static readonly Regex PropertyReference = new Regex(@"\[([A-Za-z_][A-Za-z0-9_.]*)\]");

        /// <summary>
        /// The value of a setup property, null if it is not set.
        /// </summary>
        internal static string Property(string name)
        {
            return PropertyStore.GlobalProperties.GetProperty(name);
        }

        /// <summary>
        /// The folder with exactly one path separator at its end.
        /// </summary>
        internal static string Folder(string path)
        {
            if (path.EndsWith("\\") || path.EndsWith("/"))
            {
                return path;
            }
            return path + "\\";
        }

        /// <summary>
        /// The target folder of the setup (DSTARGETDIR), ending with a separator.
        /// </summary>
        internal static string TargetDir
        {
            get { return Folder(Property("DSTARGETDIR")); }
        }

        /// <summary>
        /// The Start menu folder "torneTec &lt;product&gt; &lt;version&gt;" under ProgramMenuFolder,
        /// ending with a separator.
        /// </summary>
        internal static string ProductMenuFolder(string product, string version)
        {
            return Folder(Property("ProgramMenuFolder")) + "torneTec " + product + " " + version + "\\";
        }

        /// <summary>
        /// Writes a shortcut file to the target, creating its folder.
        /// </summary>
        internal static void CreateShortcut(string linkFile, string target, string description)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(linkFile.Replace('\\', Path.DirectorySeparatorChar)));

            ShellLink link = new ShellLink();
            link.Target = target;
            link.Description = description;
            link.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
            link.Save(linkFile);
            Log.Logger.Trace("Created shortcut \"{0}\" to \"{1}\".", linkFile, target);
        }

        /// <summary>
        /// Deletes a shortcut file, and its folder once that is empty.
        /// </summary>
        internal static void RemoveShortcut(string linkFile)
        {
            if (File.Exists(linkFile))
            {
                File.Delete(linkFile);
                Log.Logger.Trace("Deleted shortcut \"{0}\".", linkFile);
            }
            DeleteFolderIfEmpty(Path.GetDirectoryName(linkFile.Replace('\\', Path.DirectorySeparatorChar)));
        }

        /// <summary>
        /// Deletes the folder if it exists and holds nothing.
        /// </summary>
        internal static void DeleteFolderIfEmpty(string folder)
        {
            if (Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length == 0)
            {
                Directory.Delete(folder);
            }
        }

        /// <summary>
        /// Deletes the folder with all its content if it exists.
        /// </summary>
        internal static void DeleteFolder(string folder)
        {
            DirectoryInfo directory = new DirectoryInfo(folder);
            if (directory.Exists)
            {
                Filesystem.DeleteDirectoryRecursive(directory);
            }
        }

        /// <summary>
        /// The shortcut file in the product's Start menu folder that starts the installed
        /// bootstrapper to modify, repair or uninstall the product.
        /// </summary>
        private static string MaintenanceShortcutFile(string product, string version)
        {
            return ProductMenuFolder(product, version) + "Setup " + product + " " + version + ".lnk";
        }

        /// <summary>
        /// Creates the maintenance shortcut of the product in its Start menu folder.
        /// </summary>
        internal static void CreateMaintenanceShortcut(string product, string version)
        {
            CreateShortcut(MaintenanceShortcutFile(product, version),
                           Folder(Property("InstalledBootstrapperPath")) + "Bootstrapper.exe",
                           "Modify, repair or uninstall torneTec " + product + " " + version);
        }

        /// <summary>
        /// Removes the maintenance shortcut of the product from its Start menu folder.
        /// </summary>
        internal static void RemoveMaintenanceShortcut(string product, string version)
        {
            RemoveShortcut(MaintenanceShortcutFile(product, version));
        }

        /// <summary>
        /// Writes string values (name, value, name, value, ...) into the sub key, creating it.
        /// </summary>
        internal static void WriteRegistryValues(RegistryKey baseKey, string subKey, params string[] namesAndValues)
        {
            using (RegistryKey key = baseKey.CreateSubKey(subKey))
            {
                for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
                {
                    key.SetValue(namesAndValues[i], namesAndValues[i + 1]);
                }
            }
            Log.Logger.Trace("Wrote registry key \"{0}\".", subKey);
        }

        /// <summary>
        /// Deletes the key with its sub keys if it exists.
        /// </summary>
        internal static void DeleteRegistryKey(RegistryKey baseKey, string subKey)
        {
            baseKey.DeleteSubKeyTree(subKey, false);
            Log.Logger.Trace("Deleted registry key \"{0}\".", subKey);
        }

        /// <summary>
        /// Writes the product's key under HKLM\SOFTWARE\torneTec (registering the target folder
        /// as InstallDir and the given values) or deletes it.
        /// </summary>
        internal static void RegisterProduct(bool register, string productKey, params string[] namesAndValues)
        {
            string subKey = ProductsKey + "\\" + productKey;
            if (register)
            {
                WriteRegistryValues(Registry.LocalMachine, subKey, "InstallDir", TargetDir);
                WriteRegistryValues(Registry.LocalMachine, subKey, namesAndValues);
            }
            else
            {
                DeleteRegistryKey(Registry.LocalMachine, subKey);
            }
        }

        /// <summary>
        /// Registers the installation set shipped with a single product setup as the instance
        /// "&lt;unique name&gt; &lt;version&gt;" of the target folder, and sets setup build number and
        /// version in its file InstallationSet\Info\InstallationSetInstance.xml where there is one.
        /// </summary>
        internal static void WriteInstallationSetInfo(string uniqueName, string setupBuildNumber, string version)
        {
            string root = Property("DSTARGETDIR");
            string infoFile = Folder(root) + "InstallationSet\\Info\\InstallationSetInstance.xml";
            if (File.Exists(infoFile))
            {
                XmlDocument document = LoadXml(infoFile);
                document.DocumentElement.SetAttribute("SetupBuildNumber", setupBuildNumber);
                document.DocumentElement.SetAttribute("Version", version);
                SaveXml(document, infoFile);
            }

            WriteRegistryValues(Registry.LocalMachine, InstallationInstancesKey + "\\" + uniqueName + " " + version,
                                "InstallationRoot", root,
                                "InstallationSetInfo", infoFile,
                                "ProductName", uniqueName,
                                "Version", version,
                                "SetupBuildNumber", setupBuildNumber);
        }

        /// <summary>
        /// Deletes the installation set instance "&lt;unique name&gt; &lt;version&gt;".
        /// </summary>
        internal static void RemoveInstallationSetInfo(string uniqueName, string version)
        {
            DeleteRegistryKey(Registry.LocalMachine, InstallationInstancesKey + "\\" + uniqueName + " " + version);
        }

        /// <summary>
        /// The machine environment value, null if it is not set.
        /// </summary>
        internal static string GetMachineEnvironment(string name)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(MachineEnvironmentKey))
            {
                return key == null ? null : (string)key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            }
        }

        /// <summary>
        /// Sets a machine environment value; an empty or null value deletes it.
        /// </summary>
        internal static void SetMachineEnvironment(string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(MachineEnvironmentKey))
            {
                if (string.IsNullOrEmpty(value))
                {
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value, value.Contains("%") ? RegistryValueKind.ExpandString : RegistryValueKind.String);
                }
            }
            Log.Logger.Trace("Machine environment {0}=\"{1}\".", name, value);
        }

        /// <summary>
        /// Writes the Python path file "&lt;name&gt;.pth" into site-packages, which adds the
        /// folder to Python's search path.
        /// </summary>
        internal static void WritePythonPathFile(string sitePackages, string name, string folder)
        {
            Directory.CreateDirectory(sitePackages);
            File.WriteAllText(Folder(sitePackages) + name + ".pth", folder + "\r\n");
            Log.Logger.Trace("Added \"{0}\" to the Python search path in \"{1}\".", folder, sitePackages);
        }

        /// <summary>
        /// Deletes the Python path file "&lt;name&gt;.pth" from site-packages.
        /// </summary>
        internal static void DeletePythonPathFile(string sitePackages, string name)
        {
            string file = Folder(sitePackages) + name + ".pth";
            if (File.Exists(file))
            {
                File.Delete(file);
                Log.Logger.Trace("Deleted \"{0}\".", file);
            }
        }

        /// <summary>
        /// Replaces every reference [NAME] of a set property by the property's value.
        /// </summary>
        internal static string ExpandProperties(string text)
        {
            return PropertyReference.Replace(text, match => Property(match.Groups[1].Value) ?? match.Value);
        }

        /// <summary>
        /// Replaces every property reference in the attributes and texts of the XML file.
        /// </summary>
        internal static void ExpandPropertiesInXmlFile(string file)
        {
            XmlDocument document = LoadXml(file);
            foreach (XmlNode node in document.SelectNodes("//@* | //text()"))
            {
                node.Value = ExpandProperties(node.Value);
            }
            SaveXml(document, file);
            Log.Logger.Trace("Configured \"{0}\".", file);
        }

        /// <summary>
        /// Reads the XML file, keeping its white space.
        /// </summary>
        internal static XmlDocument LoadXml(string file)
        {
            XmlDocument document = new XmlDocument();
            document.PreserveWhitespace = true;
            using (Stream stream = File.OpenRead(file))
            {
                document.Load(stream);
            }
            return document;
        }

        /// <summary>
        /// Writes the XML document to the file.
        /// </summary>
        internal static void SaveXml(XmlDocument document, string file)
        {
            using (Stream stream = File.Create(file))
            {
                document.Save(stream);
            }
        }

        /// <summary>
        /// Starts a Windows program, waits for its end and returns its exit code.
        /// </summary>
        internal static int RunProgram(string fileName, string arguments)
        {
            Log.Logger.Info("Starting \"{0}\" {1}", fileName, arguments);
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
                Log.Logger.Info("\"{0}\" returned {1}.", fileName, process.ExitCode);
                return process.ExitCode;
            }
        }

        /// <summary>
        /// The display names of the products registered for Add/Remove Programs whose display
        /// name holds the given text, leaving out the product of this setup.
        /// </summary>
        internal static List<string> FindOtherInstalledProducts(string displayNamePart)
        {
            List<string> found = new List<string>();
            string ownProductCode = Property("MAINPRODUCTCODE");
            using (RegistryKey uninstall = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                if (uninstall == null)
                {
                    return found;
                }
                foreach (string entry in uninstall.GetSubKeyNames())
                {
                    if (entry.Equals(ownProductCode, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    using (RegistryKey key = uninstall.OpenSubKey(entry))
                    {
                        string displayName = key == null ? null : key.GetValue("DisplayName") as string;
                        if (displayName != null && displayName.IndexOf(displayNamePart, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            found.Add(displayName);
                        }
                    }
                }
            }
            return found;
        }
    }
}
