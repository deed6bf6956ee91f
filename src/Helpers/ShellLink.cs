using System;
using System.IO;
using System.Text;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// A Windows shortcut (.lnk file) to a file, written in the Shell Link binary file format.
    /// </summary>
    public class ShellLink
    {
        #region Public types
        /// <summary>
        /// How the target's window is shown when the shortcut is opened.
        /// </summary>
        public enum LinkDisplayMode
        {
            /// <summary>Normal window (SW_SHOWNORMAL).</summary>
            edmNormal = 1
        }
        #endregion

        #region Private data
        private const int HeaderSize = 0x4C;
        private static readonly Guid LinkClsid = new Guid("00021401-0000-0000-C000-000000000046");

        // LinkFlags
        private const uint HasLinkInfo = 0x00000002;
        private const uint HasName = 0x00000004;
        private const uint IsUnicode = 0x00000080;

        // LinkInfoFlags
        private const uint VolumeIDAndLocalBasePath = 0x00000001;

        /// <summary>
        /// Size of a LinkInfo header that holds the offsets of the Unicode paths.
        /// </summary>
        private const int LinkInfoHeaderSize = 0x24;

        /// <summary>
        /// Size of a VolumeID without its label.
        /// </summary>
        private const int VolumeIDHeaderSize = 0x10;

        private string m_Target;
        private string m_Description;
        private LinkDisplayMode m_DisplayMode = LinkDisplayMode.edmNormal;
        #endregion

        #region Public data
        /// <summary>
        /// The full path of the file the shortcut opens.
        /// </summary>
        public string Target
        {
            set { m_Target = value; }
        }

        /// <summary>
        /// The description (tool tip) of the shortcut.
        /// </summary>
        public string Description
        {
            set { m_Description = value; }
        }

        /// <summary>
        /// How the target's window is shown.
        /// </summary>
        public LinkDisplayMode DisplayMode
        {
            set { m_DisplayMode = value; }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Writes the shortcut file; the target's attributes, times and size are taken from the
        /// file. The folder of the shortcut must exist.
        /// </summary>
        /// <param name="linkFile">The full path of the .lnk file.</param>
        public void Save(string linkFile)
        {
            Log.Logger.Trace("Saving shortcut \"{0}\" to \"{1}\".", linkFile, m_Target);
            FileInfo target = new FileInfo(m_Target);

            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                uint linkFlags = HasLinkInfo | IsUnicode;
                if (!String.IsNullOrEmpty(m_Description))
                {
                    linkFlags |= HasName;
                }

                // ShellLinkHeader
                writer.Write(HeaderSize);
                writer.Write(LinkClsid.ToByteArray());
                writer.Write(linkFlags);
                if (target.Exists)
                {
                    writer.Write((uint)target.Attributes);
                    writer.Write(target.CreationTimeUtc.ToFileTimeUtc());
                    writer.Write(target.LastAccessTimeUtc.ToFileTimeUtc());
                    writer.Write(target.LastWriteTimeUtc.ToFileTimeUtc());
                    writer.Write((uint)target.Length);
                }
                else
                {
                    writer.Write((uint)0);
                    writer.Write(0L);
                    writer.Write(0L);
                    writer.Write(0L);
                    writer.Write((uint)0);
                }
                writer.Write(0);                     // IconIndex
                writer.Write((uint)m_DisplayMode);   // ShowCommand
                writer.Write((ushort)0);             // HotKey
                writer.Write((ushort)0);             // Reserved1
                writer.Write(0);                     // Reserved2
                writer.Write(0);                     // Reserved3

                WriteLinkInfo(writer, m_Target);

                // StringData
                if ((linkFlags & HasName) != 0)
                {
                    writer.Write((ushort)m_Description.Length);
                    writer.Write(Encoding.Unicode.GetBytes(m_Description));
                }

                // TerminalBlock of the (empty) ExtraData
                writer.Write(0);

                writer.Flush();
                File.WriteAllBytes(linkFile, stream.ToArray());
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Writes the LinkInfo structure: the target as a local path on a volume, in ANSI and in
        /// Unicode.
        /// </summary>
        private static void WriteLinkInfo(BinaryWriter writer, string targetPath)
        {
            byte[] volumeLabel = { 0 };
            byte[] localBasePath = Encoding.Default.GetBytes(targetPath + "\0");
            byte[] commonPathSuffix = { 0 };
            byte[] localBasePathUnicode = Encoding.Unicode.GetBytes(targetPath + "\0");
            byte[] commonPathSuffixUnicode = { 0, 0 };

            int volumeIdOffset = LinkInfoHeaderSize;
            int volumeIdSize = VolumeIDHeaderSize + volumeLabel.Length;
            int localBasePathOffset = volumeIdOffset + volumeIdSize;
            int commonPathSuffixOffset = localBasePathOffset + localBasePath.Length;
            int localBasePathOffsetUnicode = commonPathSuffixOffset + commonPathSuffix.Length;
            int commonPathSuffixOffsetUnicode = localBasePathOffsetUnicode + localBasePathUnicode.Length;
            int linkInfoSize = commonPathSuffixOffsetUnicode + commonPathSuffixUnicode.Length;

            writer.Write(linkInfoSize);
            writer.Write(LinkInfoHeaderSize);
            writer.Write(VolumeIDAndLocalBasePath);
            writer.Write(volumeIdOffset);
            writer.Write(localBasePathOffset);
            writer.Write(0);                         // CommonNetworkRelativeLinkOffset
            writer.Write(commonPathSuffixOffset);
            writer.Write(localBasePathOffsetUnicode);
            writer.Write(commonPathSuffixOffsetUnicode);

            // VolumeID
            writer.Write(volumeIdSize);
            writer.Write(GetDriveType(targetPath));
            writer.Write(0);                         // DriveSerialNumber
            writer.Write(VolumeIDHeaderSize);        // VolumeLabelOffset
            writer.Write(volumeLabel);

            writer.Write(localBasePath);
            writer.Write(commonPathSuffix);
            writer.Write(localBasePathUnicode);
            writer.Write(commonPathSuffixUnicode);
        }

        /// <summary>
        /// The DRIVE_* type of the volume that holds the path (the values of DriveType).
        /// </summary>
        private static int GetDriveType(string path)
        {
            DriveInfo drive = SystemInfo.HardwareInfo.FindDrive(path);
            return drive == null ? (int)DriveType.Unknown : (int)drive.DriveType;
        }
        #endregion
    }
}
