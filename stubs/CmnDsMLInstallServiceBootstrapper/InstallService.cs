// Replaces the install service of the MATLAB install-service assembly: one MATLAB installation, its versions and its hook file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace torneTec.Common.MLInstallService
{
    /// <summary>
    /// The members through which the bootstrapper reaches an install service.
    /// </summary>
    public interface IInstallService
    {
        void AddDsMatlabHook();
        void RemoveDsMatlabHook();
        IList<string> GetMatlabSearchPaths();
        bool VerifyMatlabInstallation();
        bool CanAddDsMatlabHook { get; }
        bool CanRemoveDsMatlabHook { get; }
        bool IsDSMatlabHookInstalled { get; }
        bool IsLocalInstallation { get; }
        bool IsNative64Bit { get; }
        string MatlabRelease { get; }
        string MatlabRootFullPath { get; }
        string MatlabVersionLong { get; }
        string MatlabVersionNormal { get; }
        string MatlabVersionShort { get; }
        string RealTimeWorkshopVersionLong { get; }
        string RealTimeWorkshopVersionNormal { get; }
        string RealTimeWorkshopVersionShort { get; }
        string SimulinkVersionLong { get; }
        string SimulinkVersionNormal { get; }
        string SimulinkVersionShort { get; }
        string StateflowVersionLong { get; }
        string StateflowVersionNormal { get; }
        string StateflowVersionShort { get; }
    }

    /// <summary>
    /// Install service of one MATLAB root. MATLAB names its version and release in VersionInfo.xml
    /// in the root, and each product its version in toolbox/&lt;product&gt;/&lt;product&gt;/Contents.m;
    /// a 64-bit MATLAB has bin/win64. The hook is the file toolbox/tornetec/dsmatlab.mdl.
    /// </summary>
    public class InstallService : IInstallService
    {
        private readonly string m_MatlabRoot;

        /// <summary>
        /// Creates the service of the given MATLAB root.
        /// </summary>
        /// <param name="matlabRoot">MATLAB installation root.</param>
        public InstallService(string matlabRoot)
        {
            m_MatlabRoot = matlabRoot;
        }

        private string HookFolder
        {
            get { return Path.Combine(m_MatlabRoot, "toolbox", "tornetec"); }
        }

        private string HookFile
        {
            get { return Path.Combine(HookFolder, "dsmatlab.mdl"); }
        }

        /// <summary>
        /// Writes the hook file; it names the file that lists the installation sets integrated
        /// with this MATLAB.
        /// </summary>
        public void AddDsMatlabHook()
        {
            Directory.CreateDirectory(HookFolder);
            File.WriteAllText(HookFile, "Model {\r\n  Name \"dsmatlab\"\r\n  Description \""
                + MatlabIntegrationInfo.IntegrationFile.Replace("\\", "\\\\") + "\"\r\n}\r\n");
        }

        /// <summary>
        /// Deletes the hook file, and its folder when nothing else is left in it.
        /// </summary>
        public void RemoveDsMatlabHook()
        {
            File.Delete(HookFile);
            if (Directory.GetFileSystemEntries(HookFolder).Length == 0)
            {
                Directory.Delete(HookFolder);
            }
        }

        /// <summary>
        /// The toolbox folders of this MATLAB that hold a Contents.m, as MATLAB's default search path.
        /// </summary>
        /// <returns>The full paths of those folders.</returns>
        public IList<string> GetMatlabSearchPaths()
        {
            List<string> paths = new List<string>();
            foreach (string folder in Directory.GetDirectories(Path.Combine(m_MatlabRoot, "toolbox"), "*", SearchOption.AllDirectories))
            {
                if (File.Exists(Path.Combine(folder, "Contents.m")) || File.Exists(Path.Combine(folder, "contents.m")))
                {
                    paths.Add(Path.GetFullPath(folder));
                }
            }
            return paths;
        }

        /// <summary>
        /// True when the root holds a MATLAB: VersionInfo.xml with a version, and toolbox/matlab/general/contents.m.
        /// </summary>
        public bool VerifyMatlabInstallation()
        {
            try
            {
                Version version;
                return File.Exists(Path.Combine(m_MatlabRoot, "toolbox", "matlab", "general", "contents.m"))
                    && Version.TryParse(ReadVersionInfo("version"), out version);
            }
            catch (XmlException)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the hook can be written: the toolbox folder exists and takes new files.
        /// </summary>
        public bool CanAddDsMatlabHook
        {
            get { return IsWritable(Path.Combine(m_MatlabRoot, "toolbox")); }
        }

        /// <summary>
        /// True when the hook file exists and its folder lets files be deleted.
        /// </summary>
        public bool CanRemoveDsMatlabHook
        {
            get { return File.Exists(HookFile) && IsWritable(HookFolder); }
        }

        /// <summary>
        /// True when the hook file exists.
        /// </summary>
        public bool IsDSMatlabHookInstalled
        {
            get { return File.Exists(HookFile); }
        }

        /// <summary>
        /// True when this root is registered as a MATLAB installation of this computer.
        /// </summary>
        public bool IsLocalInstallation
        {
            get
            {
                foreach (string root in new MatlabQuery().GetLocalMatlabInstallations(MatlabQuery.AllPlatforms))
                {
                    if (string.Equals(Path.GetFullPath(root), MatlabRootFullPath, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True for a 64-bit MATLAB (it has bin/win64).
        /// </summary>
        public bool IsNative64Bit
        {
            get { return Directory.Exists(Path.Combine(m_MatlabRoot, "bin", "win64")); }
        }

        /// <summary>
        /// The release from VersionInfo.xml, e.g. "R2018a".
        /// </summary>
        public string MatlabRelease
        {
            get { return ReadVersionInfo("release"); }
        }

        /// <summary>
        /// The full path of the root.
        /// </summary>
        public string MatlabRootFullPath
        {
            get { return Path.GetFullPath(m_MatlabRoot); }
        }

        /// <summary>
        /// The version from VersionInfo.xml as written there, e.g. "9.4.0.813654".
        /// </summary>
        public string MatlabVersionLong
        {
            get { return ReadVersionInfo("version"); }
        }

        /// <summary>
        /// The first three parts of the version, e.g. "9.4.0".
        /// </summary>
        public string MatlabVersionNormal
        {
            get { return VersionParts(MatlabVersionLong, 3); }
        }

        /// <summary>
        /// The normal version from R2018a on, major and minor before, e.g. "9.3".
        /// </summary>
        public string MatlabVersionShort
        {
            get { return ShortVersion(MatlabVersionLong); }
        }

        public string RealTimeWorkshopVersionLong
        {
            get { return ReadProductVersion("rtw"); }
        }

        public string RealTimeWorkshopVersionNormal
        {
            get { return VersionParts(RealTimeWorkshopVersionLong, 3); }
        }

        public string RealTimeWorkshopVersionShort
        {
            get { return ShortVersion(RealTimeWorkshopVersionLong); }
        }

        public string SimulinkVersionLong
        {
            get { return ReadProductVersion("simulink"); }
        }

        public string SimulinkVersionNormal
        {
            get { return VersionParts(SimulinkVersionLong, 3); }
        }

        public string SimulinkVersionShort
        {
            get { return ShortVersion(SimulinkVersionLong); }
        }

        public string StateflowVersionLong
        {
            get { return ReadProductVersion("stateflow"); }
        }

        public string StateflowVersionNormal
        {
            get { return VersionParts(StateflowVersionLong, 3); }
        }

        public string StateflowVersionShort
        {
            get { return ShortVersion(StateflowVersionLong); }
        }

        /// <summary>
        /// The text of an element of VersionInfo.xml; null when the file or the element is missing.
        /// </summary>
        private string ReadVersionInfo(string element)
        {
            string versionInfo = Path.Combine(m_MatlabRoot, "VersionInfo.xml");
            if (!File.Exists(versionInfo))
            {
                return null;
            }
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(versionInfo);
            XmlNode node = document.DocumentElement.SelectSingleNode(element);
            return node == null ? null : node.InnerText.Trim();
        }

        /// <summary>
        /// The version on the "% Version x.y ..." line of a product's Contents.m; null when the
        /// product is not installed.
        /// </summary>
        private string ReadProductVersion(string product)
        {
            string contents = Path.Combine(m_MatlabRoot, "toolbox", product, product, "Contents.m");
            if (!File.Exists(contents))
            {
                return null;
            }
            Match match = Regex.Match(File.ReadAllText(contents), @"^%\s*Version\s+([0-9.]+)", RegexOptions.Multiline);
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>
        /// The version cut to major and minor, or to the normal version from R2018a on.
        /// </summary>
        private string ShortVersion(string version)
        {
            string release = MatlabRelease;
            bool from2018a = release != null && string.CompareOrdinal(release, "R2018a") >= 0;
            return VersionParts(version, from2018a ? 3 : 2);
        }

        /// <summary>
        /// The first parts of a dotted version; null stays null.
        /// </summary>
        private static string VersionParts(string version, int count)
        {
            if (version == null)
            {
                return null;
            }
            string[] parts = version.Split('.');
            return string.Join(".", parts, 0, Math.Min(count, parts.Length));
        }

        /// <summary>
        /// True when a file can be created in the folder (it is deleted again at once).
        /// </summary>
        private static bool IsWritable(string folder)
        {
            try
            {
                using (new FileStream(Path.Combine(folder, Path.GetRandomFileName()), FileMode.CreateNew,
                                      FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
