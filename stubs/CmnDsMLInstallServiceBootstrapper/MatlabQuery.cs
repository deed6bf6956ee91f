// Replaces the MATLAB query of the MATLAB install-service assembly: the MATLAB installations of this computer and version comparisons.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace torneTec.Common.MLInstallService
{
    /// <summary>
    /// The members through which the bootstrapper reaches a MATLAB query.
    /// </summary>
    public interface IMatlabQuery
    {
        string ActiveMatlab();
        bool AreVersionsEqual(string sourceVersion, string destinationVersion);
        bool GetMatlabInstallationForClassicTornetecInstallation(string tornetecRoot, out string matlabRoot);
        bool IsSourceVersionGreaterDestinationVersion(string sourceVersion, string destinationVersion);
        IList<string> GetLocalMatlabInstallations(int platformFilter);
    }

    /// <summary>
    /// Query over the MATLAB installations registered under HKLM\SOFTWARE\MathWorks\MATLAB\&lt;version&gt;
    /// (value MATLABROOT). Platform filters are flags: 1 = 32-bit, 2 = 64-bit; the caller's enum
    /// arrives as its number.
    /// </summary>
    public class MatlabQuery : IMatlabQuery
    {
        internal const int X86 = 1;
        internal const int X64 = 2;
        internal const int AllPlatforms = X86 | X64;

        /// <summary>
        /// The root of the MATLAB that starts from the command line: the first MATLAB whose bin
        /// folder is on PATH; empty when there is none.
        /// </summary>
        public string ActiveMatlab()
        {
            string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            foreach (string folder in path.Split(Path.PathSeparator))
            {
                if (folder.Length == 0)
                {
                    continue;
                }
                DirectoryInfo bin = new DirectoryInfo(folder);
                if (bin.Parent != null && new InstallService(bin.Parent.FullName).VerifyMatlabInstallation())
                {
                    return bin.Parent.FullName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// True when both versions have the same numbers; missing parts count as 0 ("9.4" equals "9.4.0").
        /// </summary>
        public bool AreVersionsEqual(string sourceVersion, string destinationVersion)
        {
            return CompareVersions(sourceVersion, destinationVersion) == 0;
        }

        /// <summary>
        /// The MATLAB that the installation set at the given root is integrated with: its preferred
        /// MATLAB, else the first one integrated.
        /// </summary>
        /// <param name="tornetecRoot">Root of the installation set.</param>
        /// <param name="matlabRoot">Out: that MATLAB's root, null when there is none.</param>
        /// <returns>True when the installation set is integrated with a MATLAB.</returns>
        public bool GetMatlabInstallationForClassicTornetecInstallation(string tornetecRoot, out string matlabRoot)
        {
            MatlabIntegrationInfo integrationInfo = new MatlabIntegrationInfo();
            integrationInfo.Initialize();
            matlabRoot = integrationInfo.GetPreferredMatlabInstallation(tornetecRoot);
            if (matlabRoot == null)
            {
                IList<string> associated = integrationInfo.GetAssociatedMatlabInstallations(tornetecRoot);
                matlabRoot = associated.Count > 0 ? associated[0] : null;
            }
            return matlabRoot != null;
        }

        /// <summary>
        /// True when the source version is higher than the destination version, part by part ("7.14" is higher than "7.5").
        /// </summary>
        public bool IsSourceVersionGreaterDestinationVersion(string sourceVersion, string destinationVersion)
        {
            return CompareVersions(sourceVersion, destinationVersion) > 0;
        }

        /// <summary>
        /// The roots of the MATLAB installations registered on this computer for the given platforms.
        /// </summary>
        /// <param name="platformFilter">1 = 32-bit, 2 = 64-bit, 3 = both.</param>
        public IList<string> GetLocalMatlabInstallations(int platformFilter)
        {
            List<string> roots = new List<string>();
            using (RegistryKey matlabKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MathWorks\MATLAB"))
            {
                if (matlabKey == null)
                {
                    return roots;
                }
                foreach (string version in matlabKey.GetSubKeyNames())
                {
                    using (RegistryKey versionKey = matlabKey.OpenSubKey(version))
                    {
                        string root = versionKey.GetValue("MATLABROOT") as string;
                        if (!string.IsNullOrEmpty(root) && IsOnPlatform(root, platformFilter)
                            && !roots.Exists(r => string.Equals(r, root, StringComparison.OrdinalIgnoreCase)))
                        {
                            roots.Add(root);
                        }
                    }
                }
            }
            return roots;
        }

        /// <summary>
        /// True when the MATLAB at the root is of one of the platforms in the filter.
        /// </summary>
        internal static bool IsOnPlatform(string matlabRoot, int platformFilter)
        {
            return (platformFilter & (new InstallService(matlabRoot).IsNative64Bit ? X64 : X86)) != 0;
        }

        /// <summary>
        /// Compares dotted versions part by part as numbers; missing parts count as 0.
        /// </summary>
        private static int CompareVersions(string left, string right)
        {
            string[] leftParts = left.Split('.');
            string[] rightParts = right.Split('.');
            for (int i = 0; i < Math.Max(leftParts.Length, rightParts.Length); i++)
            {
                int leftPart = i < leftParts.Length ? int.Parse(leftParts[i]) : 0;
                int rightPart = i < rightParts.Length ? int.Parse(rightParts[i]) : 0;
                if (leftPart != rightPart)
                {
                    return leftPart.CompareTo(rightPart);
                }
            }
            return 0;
        }
    }
}
