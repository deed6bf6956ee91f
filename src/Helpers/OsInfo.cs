using System;
using System.IO;
using Microsoft.Win32;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// The Windows version the setup runs on.
    /// </summary>
    public static class OsInfo
    {
        private const string ProductOptionsKey = @"SYSTEM\CurrentControlSet\Control\ProductOptions";

        /// <summary>
        /// The short name of the Windows version, e.g. "WindowsXP", "Windows7", "Windows10" or
        /// "WindowsServer2019", from the version of the system's kernel32.dll and the product type
        /// in the registry; "Unknown" if the version can't be read.
        /// </summary>
        public static string GetOSString()
        {
            MsiVersion version;
            try
            {
                string windowsFolder = Environment.GetEnvironmentVariable("windir");
                version = Filesystem.GetFileVersionInfo(Path.Combine(windowsFolder, "System32", "kernel32.dll"));
            }
            catch (Exception ex)
            {
                Log.Logger.Warn("Can't read the Windows version: {0}", ex.Message);
                return "Unknown";
            }

            bool server = false;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductOptionsKey))
            {
                if (key != null)
                {
                    string productType = key.GetValue("ProductType") as string;
                    server = productType != null && !productType.Equals("WinNT", StringComparison.OrdinalIgnoreCase);
                }
            }

            int major = version.MajorVersion;
            int minor = version.MinorVersion;
            int build = version.BuildNumber;
            if (major == 5 && minor == 0)
            {
                return "Windows2000";
            }
            if (major == 5 && minor == 1)
            {
                return "WindowsXP";
            }
            if (major == 5 && minor == 2)
            {
                return server ? "WindowsServer2003" : "WindowsXP";
            }
            if (major == 6 && minor == 0)
            {
                return server ? "WindowsServer2008" : "WindowsVista";
            }
            if (major == 6 && minor == 1)
            {
                return server ? "WindowsServer2008R2" : "Windows7";
            }
            if (major == 6 && minor == 2)
            {
                return server ? "WindowsServer2012" : "Windows8";
            }
            if (major == 6 && minor == 3)
            {
                return server ? "WindowsServer2012R2" : "Windows81";
            }
            if (major == 10 && minor == 0)
            {
                if (server)
                {
                    return build >= 20348 ? "WindowsServer2022" : build >= 17763 ? "WindowsServer2019" : "WindowsServer2016";
                }
                return build >= 22000 ? "Windows11" : "Windows10";
            }
            return String.Format("Windows{0}.{1}", major, minor);
        }

        /// <summary>
        /// 64 or 32 for the bit size of Windows, from the processor architecture Windows sets in
        /// the environment; 0 if it can't be told.
        /// </summary>
        public static int GetOsBitSize()
        {
            // A 32-bit process on 64-bit Windows sees the real architecture in PROCESSOR_ARCHITEW6432.
            string architecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432");
            if (String.IsNullOrEmpty(architecture))
            {
                architecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            }
            if (String.IsNullOrEmpty(architecture))
            {
                return Environment.Is64BitOperatingSystem ? 64 : 32;
            }
            switch (architecture.ToUpperInvariant())
            {
                case "AMD64":
                case "IA64":
                case "ARM64":
                    return 64;
                case "X86":
                case "ARM":
                    return 32;
                default:
                    return 0;
            }
        }
    }
}
