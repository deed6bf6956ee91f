using System;
using System.IO;
using torneTec.SetupGen.Helpers.MsInstallerInterface;

namespace torneTec.SetupGen.Helpers.MsiFileAccess
{
    /// <summary>
    /// An MSI file: its properties and features, read when it is opened, and the PackageDB and
    /// ActionDB data of its Binary table.
    /// </summary>
    public class MsiFile : IDisposable
    {
        private static readonly MsInstallerDbTableDefinition BinaryTableFormat = new MsInstallerDbTableDefinition("Binary", "Name", "Data");

        private const string PackageDbBinaryName = "PackageDB";

        private const string ActionDbBinaryName = "ActionDB";

        private bool m_Disposed;

        /// <summary>
        /// Opens the MSI file and reads its Property and Feature tables.
        /// </summary>
        /// <param name="fileName">the MSI file</param>
        public MsiFile(string fileName)
        {
            FileInfo = new FileInfo(fileName);
            MsInstallerConnector = new MsInstallerConnector(fileName);
            MsiPropertyStore = new MsiPropertyStore(MsInstallerConnector);
            MsiFeatures = new MsiFeatureStore(MsInstallerConnector);
        }

        /// <summary>
        /// For derived classes that open no file.
        /// </summary>
        protected MsiFile()
        {
        }

        /// <summary>
        /// The MSI file.
        /// </summary>
        public FileInfo FileInfo { get; private set; }

        /// <summary>
        /// The opened database; null after <see cref="CloseMsiFile"/>.
        /// </summary>
        public MsInstallerConnector MsInstallerConnector { get; private set; }

        /// <summary>
        /// The properties of the Property table.
        /// </summary>
        public MsiPropertyStore MsiPropertyStore { get; private set; }

        /// <summary>
        /// The features of the Feature table.
        /// </summary>
        public MsiFeatureStore MsiFeatures { get; private set; }

        /// <summary>
        /// The PackageDB data (the package tree) of the Binary table, or null if there is none.
        /// </summary>
        public byte[] GetPackageDbData()
        {
            return ReadBinary(PackageDbBinaryName);
        }

        /// <summary>
        /// The ActionDB data of the Binary table, or null if there is none.
        /// </summary>
        public byte[] GetActionDbData()
        {
            return ReadBinary(ActionDbBinaryName);
        }

        /// <summary>
        /// Closes the database; what was read stays available.
        /// </summary>
        public void CloseMsiFile()
        {
            if (MsInstallerConnector != null)
            {
                MsInstallerConnector.Close();
                MsInstallerConnector = null;
            }
        }

        /// <summary>
        /// Throws if the file was disposed.
        /// </summary>
        protected void CheckDisposed()
        {
            if (m_Disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        /// <summary>
        /// Closes the database.
        /// </summary>
        public void Dispose()
        {
            if (!m_Disposed)
            {
                CloseMsiFile();
                m_Disposed = true;
            }
        }

        private byte[] ReadBinary(string name)
        {
            CheckDisposed();
            if (MsInstallerConnector == null)
            {
                throw new InvalidOperationException(string.Format("The MSI file \"{0}\" is closed.", FileInfo == null ? null : FileInfo.FullName));
            }
            byte[] data = null;
            MsInstallerConnector.ReadTable(BinaryTableFormat, "SELECT `Name`, `Data` FROM `Binary`", null,
                delegate(WindowsInstaller.Record rowRecord)
                {
                    if (rowRecord.get_StringData(1) != name)
                    {
                        return true;
                    }
                    string bytes = rowRecord.ReadStream(2, rowRecord.get_DataSize(2), WindowsInstaller.MsiReadStream.msiReadStreamBytes);
                    data = new byte[bytes.Length];
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        data[i] = (byte)bytes[i];
                    }
                    return false;
                });
            return data;
        }
    }
}
