using System;
using System.IO;
using Microsoft.Win32;
using torneTec.SetupGen.Helpers.SystemInfo;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// File system settings of the volumes.
    /// </summary>
    public static class DeviceIoControl
    {
        private const string FileSystemKey = @"SYSTEM\CurrentControlSet\Control\FileSystem";
        private const string Disable8dot3ValueName = "NtfsDisable8dot3NameCreation";

        /// <summary>
        /// True if Windows creates short (8.3) names for new files on the volume of the path. The
        /// setting NtfsDisable8dot3NameCreation in the registry decides: 0 (or none) creates them
        /// on all volumes, 1 on none, 2 as each volume is set (volumes create them unless set
        /// otherwise, and no volume of this machine keeps such a setting), 3 on the system volume
        /// only.
        /// </summary>
        /// <param name="path">A path on the volume, e.g. the installation folder.</param>
        public static bool Is8dot3Enabled(string path)
        {
            int setting = 0;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(FileSystemKey))
            {
                if (key != null)
                {
                    setting = Convert.ToInt32(key.GetValue(Disable8dot3ValueName, 0));
                }
            }

            bool enabled;
            switch (setting)
            {
                case 1:
                    enabled = false;
                    break;
                case 3:
                    enabled = String.Equals(GetVolumeRoot(path), GetVolumeRoot(Environment.GetEnvironmentVariable("windir")),
                        StringComparison.OrdinalIgnoreCase);
                    break;
                default:
                    enabled = true;
                    break;
            }
            Log.Logger.Trace("8.3 name creation on the volume of \"{0}\": {1} ({2}={3}).",
                path, enabled ? "enabled" : "disabled", Disable8dot3ValueName, setting);
            return enabled;
        }

        /// <summary>
        /// The root folder of the volume that holds the path; empty if there is none.
        /// </summary>
        private static string GetVolumeRoot(string path)
        {
            DriveInfo drive = String.IsNullOrEmpty(path) ? null : HardwareInfo.FindDrive(path);
            return drive == null ? String.Empty : drive.RootDirectory.FullName;
        }
    }
}
