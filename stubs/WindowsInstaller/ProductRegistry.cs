// Stands in for the Windows Installer service: its product registrations in the registry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Microsoft.Win32;

namespace WindowsInstaller
{
    /// <summary>
    /// A product registered by the service: code, name, version, cached package, installed
    /// features and the properties it was installed with.
    /// </summary>
    internal class ProductRegistration
    {
        internal string ProductCode;
        internal string ProductName;
        internal string Version;
        internal string LocalPackage;
        internal string PackageName;
        /// <summary>
        /// The folder the package was installed from; null for a change, which keeps the source list.
        /// </summary>
        internal string SourceDirectory;
        internal List<string> Features = new List<string>();
        internal Dictionary<string, string> Properties = new Dictionary<string, string>(StringComparer.Ordinal);
    }

    /// <summary>
    /// Reads and writes registrations in the machine registry, as Windows Installer keeps them:
    /// <c>...\Installer\UserData\S-1-5-18\Products\&lt;packed code&gt;</c> (InstallProperties,
    /// Features, Properties) and <c>SOFTWARE\Classes\Installer\Products\&lt;packed code&gt;</c>
    /// (product name and source list).
    /// </summary>
    internal static class ProductRegistry
    {
        /// <summary>
        /// Only the LocalSystem (S-1-5-18) user data is read and written here, so every product is
        /// handled as installed per machine. The real service keeps per-user installations under
        /// the installing user's own SID instead.
        /// </summary>
        private const string UserDataProductsPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\";
        private const string ClassesProductsPath = @"SOFTWARE\Classes\Installer\Products\";

        /// <summary>
        /// The packed form of a product code ({12345678-9ABC-DEF0-1234-56789ABCDEF0} gives
        /// 87654321CBA90FED21436587A9CBEDF0), or null for no GUID.
        /// </summary>
        internal static string PackedCode(string productCode)
        {
            Guid guid;
            if (string.IsNullOrEmpty(productCode) || !Guid.TryParse(productCode, out guid))
            {
                return null;
            }
            string hex = guid.ToString("N").ToUpperInvariant();
            StringBuilder packed = new StringBuilder();
            packed.Append(Reverse(hex.Substring(0, 8))).Append(Reverse(hex.Substring(8, 4))).Append(Reverse(hex.Substring(12, 4)));
            for (int i = 16; i < 32; i += 2)
            {
                packed.Append(hex[i + 1]).Append(hex[i]);
            }
            return packed.ToString();
        }

        internal static ProductRegistration Read(string productCode)
        {
            string packed = PackedCode(productCode);
            if (packed == null)
            {
                return null;
            }
            using (RegistryKey product = Registry.LocalMachine.OpenSubKey(UserDataProductsPath + packed))
            {
                RegistryKey installProperties = product == null ? null : product.OpenSubKey("InstallProperties");
                if (installProperties == null)
                {
                    return null;
                }
                ProductRegistration registration = new ProductRegistration();
                registration.ProductCode = NormalizedCode(productCode);
                using (installProperties)
                {
                    registration.ProductName = (string)installProperties.GetValue("DisplayName", string.Empty);
                    registration.Version = (string)installProperties.GetValue("DisplayVersion", string.Empty);
                    registration.LocalPackage = (string)installProperties.GetValue("LocalPackage", string.Empty);
                }
                using (RegistryKey features = product.OpenSubKey("Features"))
                {
                    if (features != null)
                    {
                        registration.Features.AddRange(features.GetValueNames());
                    }
                }
                using (RegistryKey properties = product.OpenSubKey("Properties"))
                {
                    if (properties != null)
                    {
                        foreach (string name in properties.GetValueNames())
                        {
                            registration.Properties[name] = (string)properties.GetValue(name, string.Empty);
                        }
                    }
                }
                using (RegistryKey sourceList = Registry.LocalMachine.OpenSubKey(ClassesProductsPath + packed + @"\SourceList"))
                {
                    if (sourceList != null)
                    {
                        registration.PackageName = (string)sourceList.GetValue("PackageName", string.Empty);
                    }
                }
                return registration;
            }
        }

        /// <summary>
        /// A value of the product's InstallProperties key, or null.
        /// </summary>
        internal static string ReadInstallProperty(string productCode, string name)
        {
            using (RegistryKey installProperties = Registry.LocalMachine.OpenSubKey(UserDataProductsPath + PackedCode(productCode) + @"\InstallProperties"))
            {
                object value = installProperties == null ? null : installProperties.GetValue(name);
                return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The folder of the product's last used source ("n;1;folder" in its source list), or null.
        /// </summary>
        internal static string ReadLastUsedSource(string productCode)
        {
            using (RegistryKey sourceList = Registry.LocalMachine.OpenSubKey(ClassesProductsPath + PackedCode(productCode) + @"\SourceList"))
            {
                string value = sourceList == null ? null : sourceList.GetValue("LastUsedSource") as string;
                string[] parts = value == null ? new string[0] : value.Split(new char[] { ';' }, 3);
                return parts.Length == 3 && parts[2].Length > 0 ? PackageFiles.HostPath(parts[2]) : null;
            }
        }

        internal static void Write(ProductRegistration registration)
        {
            string packed = PackedCode(registration.ProductCode);
            KeyCopy sourceListCopy = null;
            if (registration.SourceDirectory == null)
            {
                // a change keeps the source list the product had
                using (RegistryKey sourceList = Registry.LocalMachine.OpenSubKey(ClassesProductsPath + packed + @"\SourceList"))
                {
                    sourceListCopy = sourceList == null ? null : KeyCopy.Take(sourceList);
                }
            }
            Delete(registration.ProductCode);
            using (RegistryKey product = Registry.LocalMachine.CreateSubKey(UserDataProductsPath + packed))
            {
                // Only these five InstallProperties values are written. The real service writes
                // further values here, such as Publisher and InstallLocation. It also adds an
                // Add/Remove Programs entry under CurrentVersion\Uninstall, which this stub never
                // creates.
                using (RegistryKey installProperties = product.CreateSubKey("InstallProperties"))
                {
                    installProperties.SetValue("DisplayName", registration.ProductName ?? string.Empty);
                    installProperties.SetValue("DisplayVersion", registration.Version ?? string.Empty);
                    installProperties.SetValue("LocalPackage", registration.LocalPackage ?? string.Empty);
                    installProperties.SetValue("InstallDate", DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                    installProperties.SetValue("UninstallString", "MsiExec.exe /X" + registration.ProductCode);
                }
                using (RegistryKey features = product.CreateSubKey("Features"))
                {
                    foreach (string feature in registration.Features)
                    {
                        features.SetValue(feature, string.Empty);
                    }
                }
                using (RegistryKey properties = product.CreateSubKey("Properties"))
                {
                    foreach (KeyValuePair<string, string> property in registration.Properties)
                    {
                        properties.SetValue(property.Key, property.Value ?? string.Empty);
                    }
                }
            }
            using (RegistryKey classes = Registry.LocalMachine.CreateSubKey(ClassesProductsPath + packed))
            {
                // ProductName is the only value this stub writes on the Classes product key. The
                // real service also stores values there such as PackageCode and Language.
                classes.SetValue("ProductName", registration.ProductName ?? string.Empty);
                using (RegistryKey sourceList = classes.CreateSubKey("SourceList"))
                {
                    if (sourceListCopy != null)
                    {
                        sourceListCopy.Restore(sourceList);
                    }
                    else
                    {
                        sourceList.SetValue("PackageName", registration.PackageName ?? string.Empty);
                        // Here the folder is recorded only in LastUsedSource. The real service
                        // also lists each source in a Net subkey of SourceList, which this stub
                        // does not create.
                        sourceList.SetValue("LastUsedSource", "n;1;" + registration.SourceDirectory);
                    }
                }
            }
        }

        /// <summary>
        /// Sets a value of the product's source list (<c>LastUsedSource</c>, <c>PackageName</c>).
        /// </summary>
        internal static void SetSourceListValue(string productCode, string name, string value)
        {
            using (RegistryKey sourceList = Registry.LocalMachine.CreateSubKey(ClassesProductsPath + PackedCode(productCode) + @"\SourceList"))
            {
                sourceList.SetValue(name, value);
            }
        }

        internal static void Delete(string productCode)
        {
            string packed = PackedCode(productCode);
            DeleteTree(UserDataProductsPath + packed);
            DeleteTree(ClassesProductsPath + packed);
        }

        /// <summary>
        /// Takes a copy of both keys of the product; the returned action puts them back as they were.
        /// </summary>
        internal static Action Snapshot(string productCode)
        {
            string packed = PackedCode(productCode);
            string[] paths = { UserDataProductsPath + packed, ClassesProductsPath + packed };
            KeyCopy[] copies = new KeyCopy[paths.Length];
            for (int i = 0; i < paths.Length; i++)
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(paths[i]))
                {
                    copies[i] = key == null ? null : KeyCopy.Take(key);
                }
            }
            return delegate
            {
                for (int i = 0; i < paths.Length; i++)
                {
                    DeleteTree(paths[i]);
                    if (copies[i] != null)
                    {
                        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(paths[i]))
                        {
                            copies[i].Restore(key);
                        }
                    }
                }
            };
        }

        private static void DeleteTree(string path)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                if (key == null)
                {
                    return;
                }
            }
            Registry.LocalMachine.DeleteSubKeyTree(path);
        }

        private static string NormalizedCode(string productCode)
        {
            return new Guid(productCode).ToString("B").ToUpperInvariant();
        }

        private static string Reverse(string text)
        {
            char[] chars = text.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        /// <summary>
        /// The values and subkeys of a registry key, held in memory.
        /// </summary>
        private class KeyCopy
        {
            private readonly List<KeyValuePair<string, object>> m_Values = new List<KeyValuePair<string, object>>();
            private readonly List<RegistryValueKind> m_Kinds = new List<RegistryValueKind>();
            private readonly Dictionary<string, KeyCopy> m_SubKeys = new Dictionary<string, KeyCopy>();

            internal static KeyCopy Take(RegistryKey key)
            {
                KeyCopy copy = new KeyCopy();
                foreach (string name in key.GetValueNames())
                {
                    copy.m_Values.Add(new KeyValuePair<string, object>(name, key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames)));
                    copy.m_Kinds.Add(key.GetValueKind(name));
                }
                foreach (string name in key.GetSubKeyNames())
                {
                    using (RegistryKey subKey = key.OpenSubKey(name))
                    {
                        copy.m_SubKeys[name] = Take(subKey);
                    }
                }
                return copy;
            }

            internal void Restore(RegistryKey key)
            {
                for (int i = 0; i < m_Values.Count; i++)
                {
                    key.SetValue(m_Values[i].Key, m_Values[i].Value, m_Kinds[i]);
                }
                foreach (KeyValuePair<string, KeyCopy> subKey in m_SubKeys)
                {
                    using (RegistryKey created = key.CreateSubKey(subKey.Key))
                    {
                        subKey.Value.Restore(created);
                    }
                }
            }
        }
    }
}
