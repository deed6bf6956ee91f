using Microsoft.Win32;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// The folder of the running setup's log, kept in the registry
    /// (HKLM\SOFTWARE\torneTec\Setup, value LogDir) for the programs the setup starts.
    /// </summary>
    public static class LogInfoForRegistry
    {
        private const string SetupKey = @"SOFTWARE\torneTec\Setup";
        private const string LogDirValueName = "LogDir";

        /// <summary>
        /// The log folder kept in the registry, or null if there is none.
        /// </summary>
        public static string GetRegistryInfoForLog()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SetupKey))
            {
                return key == null ? null : key.GetValue(LogDirValueName) as string;
            }
        }

        /// <summary>
        /// Keeps the log folder in the registry; null or an empty folder removes the entry.
        /// </summary>
        public static void SetRegistryInfoForLog(string logDir)
        {
            if (string.IsNullOrEmpty(logDir))
            {
                RemoveRegistryInfoForLog();
                return;
            }
            Log.Logger.Trace("Registry info for the log: \"{0}\".", logDir);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SetupKey))
            {
                key.SetValue(LogDirValueName, logDir, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Removes the log folder from the registry.
        /// </summary>
        public static void RemoveRegistryInfoForLog()
        {
            Log.Logger.Trace("Removing the registry info for the log.");
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SetupKey, true))
            {
                if (key != null)
                {
                    key.DeleteValue(LogDirValueName, false);
                }
            }
        }
    }
}
