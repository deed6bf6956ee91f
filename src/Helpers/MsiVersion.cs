using System;
using System.Globalization;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// A version number of the form major.minor.build.revision as Windows Installer and file
    /// versions use it; missing parts count as 0.
    /// </summary>
    public class MsiVersion
    {
        private readonly int[] m_Parts = new int[4];

        /// <summary>
        /// Reads a version string of one to four dot-separated numbers, e.g. "7.0.123".
        /// </summary>
        /// <exception cref="FormatException">The string is not such a version.</exception>
        public MsiVersion(string version)
        {
            string[] parts = version.Trim().Split('.');
            if (parts.Length > m_Parts.Length)
            {
                throw new FormatException(String.Format("\"{0}\" is not a version of at most four parts.", version));
            }
            for (int i = 0; i < parts.Length; i++)
            {
                m_Parts[i] = Int32.Parse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The first part.
        /// </summary>
        public int MajorVersion
        {
            get { return m_Parts[0]; }
        }

        /// <summary>
        /// The second part.
        /// </summary>
        public int MinorVersion
        {
            get { return m_Parts[1]; }
        }

        /// <summary>
        /// The third part.
        /// </summary>
        public int BuildNumber
        {
            get { return m_Parts[2]; }
        }

        /// <summary>
        /// The fourth part.
        /// </summary>
        public int RevisionNumber
        {
            get { return m_Parts[3]; }
        }

        /// <summary>
        /// Compares part by part: less than 0 if this version is lower than the other, 0 if both
        /// are equal, greater than 0 if this version is higher.
        /// </summary>
        public int CompareTo(MsiVersion other)
        {
            for (int i = 0; i < m_Parts.Length; i++)
            {
                int result = m_Parts[i].CompareTo(other.m_Parts[i]);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        /// <summary>
        /// The version as major.minor.build.revision.
        /// </summary>
        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}",
                m_Parts[0], m_Parts[1], m_Parts[2], m_Parts[3]);
        }
    }
}
