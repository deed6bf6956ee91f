// Stands in for the Windows Installer service: the Installer object of its automation interface.
using System.IO;
using System.Runtime.InteropServices;

namespace WindowsInstaller
{
    /// <summary>
    /// Open modes of <see cref="Installer.OpenDatabase"/>.
    /// </summary>
    public enum MsiOpenDatabaseMode
    {
        msiOpenDatabaseModeReadOnly = 0
    }

    /// <summary>
    /// The Installer object: the version of the service and access to package databases.
    /// </summary>
    public class Installer
    {
        /// <summary>
        /// The version of the installer service (major.minor.build.revision).
        /// </summary>
        public string Version
        {
            get { return InstallerService.ServiceVersion; }
        }

        /// <summary>
        /// Opens a package database (an SQLite database file).
        /// </summary>
        public Database OpenDatabase(string DatabasePath, MsiOpenDatabaseMode OpenMode)
        {
            if (!File.Exists(DatabasePath))
            {
                throw new COMException(string.Format("OpenDatabase,DatabasePath,OpenMode: cannot open \"{0}\".", DatabasePath), unchecked((int)0x80004005));
            }
            return new Database(DatabasePath);
        }
    }
}
