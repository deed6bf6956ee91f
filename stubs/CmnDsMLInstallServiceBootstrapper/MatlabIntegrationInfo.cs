// Replaces the integration info of the MATLAB install-service assembly: which installation set is integrated with which MATLAB, kept in an XML file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace torneTec.Common.MLInstallService
{
    /// <summary>
    /// The members through which the bootstrapper reaches an integration info.
    /// </summary>
    public interface IMatlabIntegrationInfo
    {
        void AddMatlabInstallation(string matlabRoot);
        void SetPreferredMatlabInstallation(string installationSetRoot, string matlabRoot);
        void ClearIntegrated(string installationSetRoot, string matlabRoot);
        void SetIntegrated(string installationSetRoot, string matlabRoot);
        bool IsIntegrated(string installationSetRoot, string matlabRoot);
        IList<string> GetAssociatedInstallationsSets(string matlabRoot);
        IList<string> GetMatlabInstallations(int platforms);
        IList<string> GetAssociatedMatlabInstallations(string installationSetRoot);
        void Initialize();
        void Clear();
        void RemoveMatlabInstallation(string matlabRoot);
        void SaveChanges();
        IList<string> InstallationSets { get; }
    }

    /// <summary>
    /// The MATLAB installations known to the integration, the installation sets integrated with
    /// each and the preferred MATLAB of each set. Initialize reads them from matlabintegration.xml
    /// in the common application data folder, SaveChanges writes them back. Roots compare
    /// without regard to case, as Windows paths do.
    /// </summary>
    public class MatlabIntegrationInfo : IMatlabIntegrationInfo
    {
        private List<string> m_MatlabInstallations = new List<string>();
        private Dictionary<string, List<string>> m_Integrations = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> m_Preferred = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Roots whose integration was cleared or removed since Initialize; SaveChanges looks at their hooks.
        /// </summary>
        private List<string> m_Cleared = new List<string>();

        /// <summary>
        /// The file that keeps the integrations: %ProgramData%\torneTec\MatlabIntegration\matlabintegration.xml.
        /// </summary>
        internal static string IntegrationFile
        {
            get
            {
                string commonAppData = Environment.GetEnvironmentVariable("ProgramData");
                if (string.IsNullOrEmpty(commonAppData))
                {
                    commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                }
                return Path.Combine(commonAppData, "torneTec", "MatlabIntegration", "matlabintegration.xml");
            }
        }

        /// <summary>
        /// Adds a MATLAB root to the known installations (once).
        /// </summary>
        public void AddMatlabInstallation(string matlabRoot)
        {
            if (IndexOf(m_MatlabInstallations, matlabRoot) < 0)
            {
                m_MatlabInstallations.Add(matlabRoot);
            }
        }

        /// <summary>
        /// Makes the MATLAB the preferred one of the installation set.
        /// </summary>
        public void SetPreferredMatlabInstallation(string installationSetRoot, string matlabRoot)
        {
            m_Preferred[installationSetRoot] = matlabRoot;
            if (!m_Integrations.ContainsKey(installationSetRoot))
            {
                m_Integrations.Add(installationSetRoot, new List<string>());
            }
        }

        /// <summary>
        /// Ends the integration of the installation set with the MATLAB; a set left with no MATLAB is dropped.
        /// </summary>
        public void ClearIntegrated(string installationSetRoot, string matlabRoot)
        {
            List<string> matlabRoots;
            if (m_Integrations.TryGetValue(installationSetRoot, out matlabRoots))
            {
                int index = IndexOf(matlabRoots, matlabRoot);
                if (index >= 0)
                {
                    matlabRoots.RemoveAt(index);
                }
                string preferred;
                if (m_Preferred.TryGetValue(installationSetRoot, out preferred)
                    && string.Equals(preferred, matlabRoot, StringComparison.OrdinalIgnoreCase))
                {
                    m_Preferred.Remove(installationSetRoot);
                }
                if (matlabRoots.Count == 0)
                {
                    m_Integrations.Remove(installationSetRoot);
                    m_Preferred.Remove(installationSetRoot);
                }
            }
            m_Cleared.Add(matlabRoot);
        }

        /// <summary>
        /// Integrates the installation set with the MATLAB.
        /// </summary>
        public void SetIntegrated(string installationSetRoot, string matlabRoot)
        {
            List<string> matlabRoots;
            if (!m_Integrations.TryGetValue(installationSetRoot, out matlabRoots))
            {
                matlabRoots = new List<string>();
                m_Integrations.Add(installationSetRoot, matlabRoots);
            }
            if (IndexOf(matlabRoots, matlabRoot) < 0)
            {
                matlabRoots.Add(matlabRoot);
            }
        }

        /// <summary>
        /// True when the installation set is integrated with the MATLAB.
        /// </summary>
        public bool IsIntegrated(string installationSetRoot, string matlabRoot)
        {
            return IndexOf(GetAssociatedMatlabInstallations(installationSetRoot), matlabRoot) >= 0;
        }

        /// <summary>
        /// The installation sets integrated with the MATLAB.
        /// </summary>
        public IList<string> GetAssociatedInstallationsSets(string matlabRoot)
        {
            List<string> installationSets = new List<string>();
            foreach (KeyValuePair<string, List<string>> integration in m_Integrations)
            {
                if (IndexOf(integration.Value, matlabRoot) >= 0)
                {
                    installationSets.Add(integration.Key);
                }
            }
            return installationSets;
        }

        /// <summary>
        /// The known MATLAB installations of the given platforms (1 = 32-bit, 2 = 64-bit; the
        /// caller's enum arrives as its number).
        /// </summary>
        public IList<string> GetMatlabInstallations(int platforms)
        {
            return m_MatlabInstallations.FindAll(root => MatlabQuery.IsOnPlatform(root, platforms));
        }

        /// <summary>
        /// The MATLAB installations the installation set is integrated with.
        /// </summary>
        public IList<string> GetAssociatedMatlabInstallations(string installationSetRoot)
        {
            List<string> matlabRoots;
            return m_Integrations.TryGetValue(installationSetRoot, out matlabRoots)
                ? new List<string>(matlabRoots) : new List<string>();
        }

        /// <summary>
        /// The preferred MATLAB of the installation set; null when none is set.
        /// </summary>
        internal string GetPreferredMatlabInstallation(string installationSetRoot)
        {
            string preferred;
            return m_Preferred.TryGetValue(installationSetRoot, out preferred) ? preferred : null;
        }

        /// <summary>
        /// Reads the stored integrations; with no file there are none. A damaged file throws XmlException.
        /// </summary>
        public void Initialize()
        {
            m_MatlabInstallations.Clear();
            m_Integrations.Clear();
            m_Preferred.Clear();
            m_Cleared.Clear();
            if (!File.Exists(IntegrationFile))
            {
                return;
            }
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(IntegrationFile);
            foreach (XmlElement installation in document.DocumentElement.SelectNodes("MatlabInstallation"))
            {
                AddMatlabInstallation(installation.GetAttribute("Root"));
            }
            foreach (XmlElement installationSet in document.DocumentElement.SelectNodes("InstallationSet"))
            {
                string installationSetRoot = installationSet.GetAttribute("Root");
                foreach (XmlElement integrated in installationSet.SelectNodes("IntegratedMatlab"))
                {
                    SetIntegrated(installationSetRoot, integrated.GetAttribute("Root"));
                }
                if (installationSet.HasAttribute("PreferredMatlab"))
                {
                    SetPreferredMatlabInstallation(installationSetRoot, installationSet.GetAttribute("PreferredMatlab"));
                }
            }
        }

        /// <summary>
        /// Forgets every installation and integration and deletes the stored file.
        /// </summary>
        public void Clear()
        {
            m_MatlabInstallations.Clear();
            m_Integrations.Clear();
            m_Preferred.Clear();
            File.Delete(IntegrationFile);
        }

        /// <summary>
        /// Removes the MATLAB from the known installations and from every integration.
        /// </summary>
        public void RemoveMatlabInstallation(string matlabRoot)
        {
            int index = IndexOf(m_MatlabInstallations, matlabRoot);
            if (index >= 0)
            {
                m_MatlabInstallations.RemoveAt(index);
            }
            foreach (string installationSetRoot in GetAssociatedInstallationsSets(matlabRoot))
            {
                ClearIntegrated(installationSetRoot, matlabRoot);
            }
            m_Cleared.Add(matlabRoot);
        }

        /// <summary>
        /// Writes the integrations to the file, then removes the hook from every known or cleared
        /// MATLAB that no installation set is integrated with any more.
        /// </summary>
        public void SaveChanges()
        {
            XmlDocument document = new XmlDocument();
            XmlElement integrationRoot = document.CreateElement("MatlabIntegration");
            document.AppendChild(integrationRoot);
            foreach (string matlabRoot in m_MatlabInstallations)
            {
                XmlElement installation = document.CreateElement("MatlabInstallation");
                installation.SetAttribute("Root", matlabRoot);
                integrationRoot.AppendChild(installation);
            }
            foreach (KeyValuePair<string, List<string>> integration in m_Integrations)
            {
                XmlElement installationSet = document.CreateElement("InstallationSet");
                installationSet.SetAttribute("Root", integration.Key);
                string preferred = GetPreferredMatlabInstallation(integration.Key);
                if (preferred != null)
                {
                    installationSet.SetAttribute("PreferredMatlab", preferred);
                }
                foreach (string matlabRoot in integration.Value)
                {
                    XmlElement integrated = document.CreateElement("IntegratedMatlab");
                    integrated.SetAttribute("Root", matlabRoot);
                    installationSet.AppendChild(integrated);
                }
                integrationRoot.AppendChild(installationSet);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(IntegrationFile));
            document.Save(IntegrationFile);

            List<string> matlabRoots = new List<string>(m_MatlabInstallations);
            matlabRoots.AddRange(m_Cleared);
            foreach (string matlabRoot in matlabRoots)
            {
                InstallService installService = new InstallService(matlabRoot);
                if (GetAssociatedInstallationsSets(matlabRoot).Count == 0 && installService.CanRemoveDsMatlabHook)
                {
                    installService.RemoveDsMatlabHook();
                }
            }
            m_Cleared.Clear();
        }

        /// <summary>
        /// All installation sets integrated with a MATLAB.
        /// </summary>
        public IList<string> InstallationSets
        {
            get { return new List<string>(m_Integrations.Keys); }
        }

        /// <summary>
        /// The index of a root in the list, ignoring case; -1 when it is not there.
        /// </summary>
        private static int IndexOf(IList<string> roots, string matlabRoot)
        {
            for (int i = 0; i < roots.Count; i++)
            {
                if (string.Equals(roots[i], matlabRoot, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
