using System;
using System.IO;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Helpers.SystemInfo
{
    /// <summary>
    /// Facts about the disks of this computer.
    /// </summary>
    public static class HardwareInfo
    {
        /// <summary>
        /// The space on the volume that holds the given folder, in bytes.
        /// </summary>
        /// <param name="directoryName">A folder on the volume, e.g. its root "C:\".</param>
        /// <param name="freeBytesAvailable">Free bytes the current user may use.</param>
        /// <param name="totalNumberOfBytes">Size of the volume.</param>
        /// <param name="totalNumberOfFreeBytes">Free bytes on the volume.</param>
        /// <returns>False, with all values 0, if the volume can't be found or read.</returns>
        public static bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable,
            out ulong totalNumberOfBytes, out ulong totalNumberOfFreeBytes)
        {
            freeBytesAvailable = 0;
            totalNumberOfBytes = 0;
            totalNumberOfFreeBytes = 0;
            try
            {
                DriveInfo drive = FindDrive(directoryName);
                if (drive == null)
                {
                    Log.Logger.Warn("No volume holds \"{0}\".", directoryName);
                    return false;
                }
                freeBytesAvailable = (ulong)drive.AvailableFreeSpace;
                totalNumberOfBytes = (ulong)drive.TotalSize;
                totalNumberOfFreeBytes = (ulong)drive.TotalFreeSpace;
                return true;
            }
            catch (Exception ex)
            {
                Log.Logger.Warn("Can't read the free space of the volume of \"{0}\": {1}", directoryName, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The volume whose root is the longest start of the full path, or null.
        /// </summary>
        internal static DriveInfo FindDrive(string path)
        {
            string fullPath = Filesystem.EndWithPathSeperator(Path.GetFullPath(path));
            DriveInfo found = null;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string root = Filesystem.EndWithPathSeperator(drive.RootDirectory.FullName);
                if (fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase)
                    && (found == null || root.Length > Filesystem.EndWithPathSeperator(found.RootDirectory.FullName).Length))
                {
                    found = drive;
                }
            }
            return found;
        }
    }
}
