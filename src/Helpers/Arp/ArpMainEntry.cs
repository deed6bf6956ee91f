using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Helpers.MsInstallerInterface;

namespace torneTec.SetupGen.Helpers.Arp
{
    /// <summary>
    /// The Add/Remove Programs entry of an installed product instance: the key named by the main
    /// product code (with the instance digit) under <c>HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall</c>,
    /// holding the setup's information values and, in <c>torneTecCreated</c>, the product codes
    /// of its packages as <c>({code1})({code2})...</c>.
    /// </summary>
    public class ArpMainEntry
    {
        private readonly string m_MainProductCode;

        private readonly Dictionary<string, string> m_Info = new Dictionary<string, string>();

        private readonly List<string> m_ProductCodes = new List<string>();

        private readonly bool m_Exists;

        /// <summary>
        /// Reads the entry of the product instance; an absent entry gives an inactive instance
        /// without values.
        /// </summary>
        /// <param name="mainProductCode">the main product code with the instance digit</param>
        public ArpMainEntry(string mainProductCode)
        {
            m_MainProductCode = mainProductCode;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Constants.ArpRegistryRootPath + @"\" + mainProductCode))
            {
                if (key == null)
                {
                    Log.Logger.Trace("No ARP entry for product \"{0}\".", mainProductCode);
                    return;
                }
                m_Exists = true;
                foreach (string name in key.GetValueNames())
                {
                    m_Info[name] = Convert.ToString(key.GetValue(name));
                }
            }
            string productCodes;
            if (m_Info.TryGetValue(Constants.ArpTornetecCreatedRegistryKeyName, out productCodes))
            {
                foreach (Match match in Regex.Matches(productCodes, Constants.TornetecCreatedArpFlagToInstalledProductCodesRegex))
                {
                    m_ProductCodes.Add(match.Groups[Constants.ProductCodesMatchGroupsIndex].Value);
                }
            }
        }

        /// <summary>
        /// Creates the entry to write for a product instance.
        /// </summary>
        /// <param name="mainProductCode">the main product code with the instance digit</param>
        /// <param name="info">the values of the entry (DisplayName, DisplayVersion, InstallLocation, ...)</param>
        /// <param name="productCodes">the product codes of the installed packages, main package first</param>
        public ArpMainEntry(string mainProductCode, IDictionary<string, string> info, IList<string> productCodes)
        {
            m_MainProductCode = mainProductCode;
            foreach (KeyValuePair<string, string> item in info)
            {
                m_Info[item.Key] = item.Value;
            }
            m_ProductCodes.AddRange(productCodes);
        }

        /// <summary>
        /// The name of the entry's key: the main product code with the instance digit.
        /// </summary>
        public string ArpRegistryKeyName
        {
            get { return m_MainProductCode; }
        }

        /// <summary>
        /// The installation folder, or null.
        /// </summary>
        public string InstallLocation
        {
            get
            {
                string installLocation;
                m_Info.TryGetValue("InstallLocation", out installLocation);
                return installLocation;
            }
        }

        /// <summary>
        /// The product codes of the installed packages, main package first.
        /// </summary>
        public List<string> InstalledMsiProductCodes
        {
            get { return m_ProductCodes; }
        }

        /// <summary>
        /// Whether the instance is installed: the entry exists and Windows Installer has its main
        /// package installed.
        /// </summary>
        public bool IsActiveInstance
        {
            get
            {
                if (!m_Exists || m_ProductCodes.Count == 0)
                {
                    return false;
                }
                string version;
                uint result = MsInstallerComInterop.MsiGetProductInfo(m_ProductCodes[0], "VersionString", out version);
                Log.Logger.Trace("Main package \"{0}\" of ARP entry \"{1}\": MsiGetProductInfo returns {2}.", m_ProductCodes[0], m_MainProductCode, result);
                return 0 == result;
            }
        }

        /// <summary>
        /// The version of the instance: DisplayVersion of the entry, else the version of the
        /// installed main package; null if neither is known.
        /// </summary>
        public MsiVersion Version
        {
            get
            {
                string version;
                if (m_Info.TryGetValue("DisplayVersion", out version) && !string.IsNullOrEmpty(version))
                {
                    return new MsiVersion(version);
                }
                if (m_ProductCodes.Count > 0 && 0 == MsInstallerComInterop.MsiGetProductInfo(m_ProductCodes[0], "VersionString", out version))
                {
                    return new MsiVersion(version);
                }
                return null;
            }
        }

        /// <summary>
        /// The entries of all installed instances of the product: the keys named by the main
        /// product code with any instance digit that were written by this setup.
        /// </summary>
        /// <param name="mainProductCode">the main product code (any instance digit)</param>
        public static List<ArpMainEntry> GetAllInstalledInstances(string mainProductCode)
        {
            List<ArpMainEntry> instances = new List<ArpMainEntry>();
            // the code without its instance digit and closing brace
            string codeStem = mainProductCode.Substring(0, mainProductCode.Length - 2);
            using (RegistryKey root = Registry.LocalMachine.OpenSubKey(Constants.ArpRegistryRootPath))
            {
                if (root == null)
                {
                    return instances;
                }
                foreach (string name in root.GetSubKeyNames())
                {
                    if (name.Length != mainProductCode.Length || !name.EndsWith("}")
                        || !name.StartsWith(codeStem, StringComparison.OrdinalIgnoreCase) || !Uri.IsHexDigit(name[name.Length - 2]))
                    {
                        continue;
                    }
                    // the registry may give key names in other case; product codes are upper case
                    ArpMainEntry entry = new ArpMainEntry(name.ToUpperInvariant());
                    if (entry.m_Info.ContainsKey(Constants.ArpTornetecCreatedRegistryKeyName))
                    {
                        Log.Logger.Trace("Installed instance found: \"{0}\".", name);
                        instances.Add(entry);
                    }
                }
            }
            return instances;
        }

        /// <summary>
        /// Writes the entry: its values, the product codes, and the commands that modify and
        /// uninstall the instance with the installed bootstrapper.
        /// </summary>
        /// <param name="bootstrapperPathName">the installed BootStrapper.exe</param>
        /// <returns>the full name of the entry's key</returns>
        public string WriteArpEntryToRegistry(string bootstrapperPathName)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Constants.ArpRegistryRootPath + @"\" + m_MainProductCode))
            {
                foreach (KeyValuePair<string, string> item in m_Info)
                {
                    key.SetValue(item.Key, item.Value ?? string.Empty);
                }
                key.SetValue("UninstallString", string.Format("\"{0}\" --uninstall {1}", bootstrapperPathName, m_MainProductCode));
                key.SetValue("ModifyPath", string.Format("\"{0}\" --modify {1}", bootstrapperPathName, m_MainProductCode));
                StringBuilder productCodes = new StringBuilder();
                foreach (string productCode in m_ProductCodes)
                {
                    productCodes.Append("(").Append(productCode).Append(")");
                }
                key.SetValue(Constants.ArpTornetecCreatedRegistryKeyName, productCodes.ToString());
                return key.Name;
            }
        }

        /// <summary>
        /// Removes the entry.
        /// </summary>
        public void RemoveArpEntryFromRegistry()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Constants.ArpRegistryRootPath + @"\" + m_MainProductCode, false);
        }
    }
}
