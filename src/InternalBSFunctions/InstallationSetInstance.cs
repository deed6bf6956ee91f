namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    using System;
    using System.IO;
    using System.Xml;

    using Microsoft.Win32;

    using torneTec.SetupGen.Bootstrapper.DataStores;
    using torneTec.SetupGen.Helpers;
    using torneTec.SetupGen.Helpers.Logging;

    /// <summary>
    /// An installation set instance: the registry entry
    /// HKLM\SOFTWARE\torneTec\InstallationInformation\InstallationInstances\&lt;name&gt; (values
    /// InstallationRoot, ProductName, Version, SetupBuildNumber, InstallationSetInfo) and the
    /// installation set file &lt;root&gt;\InstallationSet\Info\InstallationSetInstance.xml:
    /// &lt;InstallationSetInstance UniqueName="" Version="" SetupBuildNumber=""&gt;&lt;Products&gt;
    /// &lt;Product UniqueName="" Installed="1" /&gt;...&lt;/Products&gt;&lt;/InstallationSetInstance&gt;.
    /// </summary>
    public class InstallationSetInstance
    {
        /// <summary>
        /// The installation set file below the installation root.
        /// </summary>
        internal static readonly string InfoFileRelativePath = Path.Combine("InstallationSet", "Info", "InstallationSetInstance.xml");

        private string m_name;
        private string m_root;
        private string m_displayName;
        private string m_version;
        private string m_setupBuildNumber;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallationSetInstance" /> class for the
        /// installation set of the current run (see <see cref="FindInstanceName" />).
        /// </summary>
        public InstallationSetInstance()
        {
            m_root = PropertyStore.GlobalProperties.GetProperty("DSTARGETDIR");
            m_displayName = PropertyStore.GlobalProperties.GetProperty("ProductName");
            m_version = PropertyStore.GlobalProperties.GetProperty("ProductVersion");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallationSetInstance" /> class from the
        /// arguments "un=name;root=folder;name=display name;ver=version;sbn=setup build number", all
        /// optional: the name defaults to MAINPRODUCTCODE, the root to DSTARGETDIR, the display name to
        /// ProductName and the version to ProductVersion.
        /// </summary>
        /// <param name="args">The ';'-separated arguments.</param>
        public InstallationSetInstance(string args)
            : this()
        {
            CmdArgParser parsedCommandLine = new CmdArgParser((args ?? string.Empty).Split(';'));
            m_name = GetArgument(parsedCommandLine, "un", PropertyStore.GlobalProperties.GetProperty("MAINPRODUCTCODE"));
            m_root = GetArgument(parsedCommandLine, "root", m_root);
            m_displayName = GetArgument(parsedCommandLine, "name", m_displayName);
            m_version = GetArgument(parsedCommandLine, "ver", m_version);
            m_setupBuildNumber = GetArgument(parsedCommandLine, "sbn", null);

            if (string.IsNullOrEmpty(m_name))
            {
                throw new InstallationSetInstanceException("No name of the installation set instance (un or MAINPRODUCTCODE) given.");
            }

            if (string.IsNullOrEmpty(m_root))
            {
                throw new InstallationSetInstanceException("No installation root (root or DSTARGETDIR) given.");
            }
        }

        /// <summary>
        /// Writes the registry entry of the instance and creates its installation set file when there
        /// is none yet.
        /// </summary>
        public void CreateRegistryEntry()
        {
            string infoFile = Path.Combine(m_root, InfoFileRelativePath);
            WriteRegistryEntry(m_name, m_root, m_displayName, m_version, m_setupBuildNumber);

            try
            {
                if (!File.Exists(infoFile))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(infoFile));
                    XmlDocument doc = new XmlDocument();
                    XmlElement instance = doc.CreateElement("InstallationSetInstance");
                    instance.SetAttribute("UniqueName", m_name);
                    instance.SetAttribute("Version", m_version ?? string.Empty);
                    instance.SetAttribute("SetupBuildNumber", m_setupBuildNumber ?? string.Empty);
                    instance.AppendChild(doc.CreateElement("Products"));
                    doc.AppendChild(instance);
                    doc.Save(infoFile);
                    Log.Logger.Trace("Created installation set file \"{0}\".", infoFile);
                }
            }
            catch (Exception ex)
            {
                throw new InstallationSetInstanceException(
                    string.Format("Failed to create the installation set file \"{0}\": {1}", infoFile, ex.Message), ex);
            }
        }

        /// <summary>
        /// Sets setup build number and version in the installation set file shipped with a single
        /// setup and registers that installation set (named "&lt;UniqueName&gt; &lt;version&gt;" after the
        /// file, else MAINPRODUCTCODE) with the current installation root.
        /// </summary>
        /// <param name="file">The installation set file.</param>
        /// <param name="setupBuildNumber">The setup build number.</param>
        /// <param name="version">The version.</param>
        public void AlterPredefinedInstallationSetInfoGlobalResource(string file, string setupBuildNumber, string version)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                XmlElement instance = doc.DocumentElement;
                instance.SetAttribute("SetupBuildNumber", setupBuildNumber);
                instance.SetAttribute("Version", version);
                doc.Save(file);

                string name = instance.GetAttribute("UniqueName");
                if (string.IsNullOrEmpty(name))
                {
                    name = PropertyStore.GlobalProperties.GetProperty("MAINPRODUCTCODE");
                }
                else
                {
                    name = name + " " + version;
                }

                WriteRegistryEntry(name, m_root, instance.GetAttribute("UniqueName"), version, setupBuildNumber);
            }
            catch (InstallationSetInstanceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new InstallationSetInstanceException(
                    string.Format("Failed to alter the installation set file \"{0}\": {1}", file, ex.Message), ex);
            }
        }

        /// <summary>
        /// Sets the Version of an installation set file to the ProductVersion of the setup.
        /// </summary>
        /// <param name="file">The installation set file.</param>
        /// <returns>True on success.</returns>
        public bool SetVersionStringForISIxml(string file)
        {
            if (string.IsNullOrEmpty(m_version))
            {
                Log.Logger.Error("The property \"ProductVersion\" is not set.");
                return false;
            }

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                doc.DocumentElement.SetAttribute("Version", m_version);
                doc.Save(file);
                Log.Logger.Trace("Version of \"{0}\" set to {1}.", file, m_version);
                return true;
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Failed to set the version in \"{0}\": {1}", file, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Sets the Installed flag of a product listed in an installation set file.
        /// </summary>
        /// <param name="file">The installation set file.</param>
        /// <param name="uniqueName">The product's unique name.</param>
        /// <param name="installed">The new flag.</param>
        /// <returns>True on success, false when the file cannot be changed or does not list the product.</returns>
        public bool SetProductInstalledFlagISIxml(string file, string uniqueName, bool installed)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                foreach (XmlElement product in doc.DocumentElement.SelectNodes("Products/Product"))
                {
                    if (string.Equals(product.GetAttribute("UniqueName"), uniqueName, StringComparison.OrdinalIgnoreCase))
                    {
                        product.SetAttribute("Installed", installed ? "1" : "0");
                        doc.Save(file);
                        Log.Logger.Trace("Installed flag of {0} in \"{1}\" set to {2}.", uniqueName, file, installed);
                        return true;
                    }
                }

                Log.Logger.Warn("\"{0}\" lists no product {1}.", file, uniqueName);
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Failed to set the installed flag of {0} in \"{1}\": {2}", uniqueName, file, ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Finds the installation set instance of the current run: the one whose InstallationRoot is
        /// DSTARGETDIR, else the one named after MAINPRODUCTCODE.
        /// </summary>
        /// <returns>The name of the instance's registry key.</returns>
        internal static string FindInstanceName()
        {
            string root = PropertyStore.GlobalProperties.GetProperty("DSTARGETDIR");
            if (!string.IsNullOrEmpty(root))
            {
                using (RegistryKey instances = Registry.LocalMachine.OpenSubKey(RegistryManipulator.InstallationInstancesKey))
                {
                    if (instances != null)
                    {
                        foreach (string name in instances.GetSubKeyNames())
                        {
                            using (RegistryKey instance = instances.OpenSubKey(name))
                            {
                                string instanceRoot = instance == null ? null : instance.GetValue("InstallationRoot") as string;
                                if (instanceRoot != null && SamePath(instanceRoot, root))
                                {
                                    return name;
                                }
                            }
                        }
                    }
                }
            }

            string mainProductCode = PropertyStore.GlobalProperties.GetProperty("MAINPRODUCTCODE");
            if (string.IsNullOrEmpty(mainProductCode))
            {
                throw new InstallationSetInstanceException("No installation set instance found for the current installation.");
            }

            return mainProductCode;
        }

        /// <summary>
        /// Tells whether two folder names name the same folder (case and a trailing separator do not matter).
        /// </summary>
        internal static bool SamePath(string first, string second)
        {
            char[] separators = { '\\', '/' };
            return string.Equals(first.TrimEnd(separators), second.TrimEnd(separators), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes the registry entry of an installation set instance.
        /// </summary>
        private static void WriteRegistryEntry(string name, string root, string displayName, string version, string setupBuildNumber)
        {
            string keyPath = RegistryManipulator.InstallationInstancesKey + @"\" + name;
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    if (!string.IsNullOrEmpty(root))
                    {
                        key.SetValue("InstallationRoot", root);
                        key.SetValue("InstallationSetInfo", Path.Combine(root, InfoFileRelativePath));
                    }

                    if (!string.IsNullOrEmpty(displayName))
                    {
                        key.SetValue("ProductName", displayName);
                    }

                    if (!string.IsNullOrEmpty(version))
                    {
                        key.SetValue("Version", version);
                    }

                    if (!string.IsNullOrEmpty(setupBuildNumber))
                    {
                        key.SetValue("SetupBuildNumber", setupBuildNumber);
                    }
                }

                Log.Logger.Trace("Installation set instance \"{0}\" written.", keyPath);
            }
            catch (Exception ex)
            {
                throw new InstallationSetInstanceException(
                    string.Format("Failed to write the installation set instance \"{0}\": {1}", keyPath, ex.Message), ex);
            }
        }

        /// <summary>
        /// Returns the value of an argument, or the default when it is absent or has no value.
        /// </summary>
        private static string GetArgument(CmdArgParser parsedCommandLine, string name, string defaultValue)
        {
            if (null != parsedCommandLine[name] && null != parsedCommandLine[name][0])
            {
                return parsedCommandLine[name][0].ToString();
            }

            return defaultValue;
        }
    }
}
