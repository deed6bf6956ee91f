/*
 * Reads SetupInfo.xml once, in the static constructor, and fills process-wide state: which MATLAB
 * bitness the setup targets, the least supported 32- and 64-bit versions, and the list of
 * supported MATLAB versions. All of this lives in static fields, so every MatlabStore instance
 * reads and writes the same values through its properties. Later calls ask the query shim for
 * local MATLAB installations that match the platform filter. Those installations, or roots the
 * user picks, are then registered with an integration info shim. MATLABVersion pairs a version
 * text with a bitness flag and fills the supported list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using torneTec.SetupGen.Helpers.Logging;
using Logging = torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Bootstrapper.MATLABIntegrationHelper;
using System.Xml;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// Most instance properties are thin wrappers over static fields, so two instances never hold
    /// different settings. The static constructor has filled those fields before any instance
    /// member runs.
    /// </summary>
    public class MatlabStore
    {
        // status variables
        #region properties

        private static List<MATLABVersion> supportedMatlabVersionList = new List<MATLABVersion>();

        /// <summary>
        /// Holds the roots passed to AddMatlabVersionToIntegrateWithInstSet, in call order. The
        /// same root can appear more than once because nothing checks for duplicates.
        /// </summary>
        private static IList<string> matlabVersionsToIntegrateWithInstSet = new List<string>();

        /// <summary>
        /// Stays "0.0" unless a SupportedMatlab element selects 32-bit or both and carries a
        /// non-empty LeastSupportedMatlabVersion32 attribute.
        /// </summary>
        private static string lsmv32 = "0.0";
        public string LeastSupportedMatlabVersion32
        {
            get { return lsmv32; }
            set { lsmv32 = value; }
        }

        private static string lsmv64 = "0.0";
        public string LeastSupportedMatlabVersion64
        {
            get { return lsmv64; }
            set { lsmv64 = value; }
        }

        /// <summary>
        /// Set true for "64" and also for "both", so it means 64-bit is allowed, not 64-bit only.
        /// </summary>
        private static bool m_Ml64BitFlag = false;
        public bool Ml64BitFlag
        {
            get { return m_Ml64BitFlag; }
            set { m_Ml64BitFlag = value; }
        }

        /// <summary>
        /// Defaults to both platforms. Once a SupportedMatlab element has a MatlabBitSize
        /// attribute, it narrows to x86 unless the value is "64" or "both".
        /// </summary>
        private static MatlabPlatformFilter m_platformFilterMatlab = MatlabPlatformFilter.MatlabX86 | MatlabPlatformFilter.MatlabX64;
        internal MatlabPlatformFilter PlatformFilterMatlab
        {
            get { return m_platformFilterMatlab; }
        }

        public IList<MATLABVersion> SupportedMatlabVersionList
        {
            get { return supportedMatlabVersionList; }
        }

        /// <summary>
        /// directory where files are installed; taken from property DSTARGETDIR
        /// </summary>
        private static string instSetDir = Globals.Properties.GetProperty("DSTARGETDIR");

        /// <summary>
        /// get or set the installation set directory
        /// </summary>
        public string InstallationSetDirectory
        {
            get { return instSetDir; }
            set { instSetDir = value; }
        }
        #endregion

        /// <summary>
        /// These per-instance shims are used by InitMatlabInstallList.
        /// AddMatlabVersionToIntegrateWithInstSet is static and creates its own shims, so roots it
        /// registers go to a different integration info object.
        /// </summary>
        internal readonly MatlabQueryShim matlabQuery = new MatlabQueryShim();
        internal readonly MatlabIntegrationInfoShim matlabIntegrationInfo = new MatlabIntegrationInfoShim();

        /// <summary>
        /// Static field initializers, including the DSTARGETDIR lookup, run before this body, so
        /// the install directory is read before SetupInfo.xml.
        /// </summary>
        static MatlabStore()
        {
            ReadMatlabVersionsFromFile();
        }

        /// <summary>
        /// Compares the root to local installations case-insensitively, so "C:\MATLAB" matches
        /// "c:\matlab". Only an unknown root is registered with the integration info, but every
        /// root is appended to the integration list.
        /// </summary>
        public static void AddMatlabVersionToIntegrateWithInstSet(string matlabRoot)
        {
            MatlabQueryShim localMatlabQuery = new MatlabQueryShim();
            // Takes the filter through Globals.MATLABStore, which returns the same static value
            // any instance would.
            IList<string> localMatlabInstallations = localMatlabQuery.GetLocalMatlabInstallations(Globals.MATLABStore.PlatformFilterMatlab);

            MatlabIntegrationInfoShim integrationInfo = new MatlabIntegrationInfoShim();
            bool matlabRootExists = false;
            foreach (string tmpMatlabRoot in localMatlabInstallations)
            {
                if (matlabRoot.ToLower().Equals(tmpMatlabRoot.ToLower()))
                {
                    matlabRootExists = true;
                    break;
                }
            }
            if (!matlabRootExists)
                integrationInfo.AddMatlabInstallation(matlabRoot);
            matlabVersionsToIntegrateWithInstSet.Add(matlabRoot);
        }

        /// <summary>
        /// Each SupportedMatlab element overwrites the shared bitness, filter and version fields
        /// instead of merging them, so the last element processed wins.
        /// </summary>
        private static void ReadMatlabVersionsFromFile()
        {
            // get parent directory of running bootstrapper
            string setupInfoPath = string.Empty;

            // If "_BsInstall" equals "1", SetupInfo.xml is taken from MsiSearchPath. Any other
            // value, including empty or missing, uses RunningBootstrapperPath.
            string bsInstall = Globals.Properties.GetProperty("_BsInstall");
            if (!string.IsNullOrEmpty(bsInstall) && bsInstall.Equals("1"))
                setupInfoPath = Globals.Properties.GetProperty("MsiSearchPath"); //get folder for external bootstrapping
            else
                setupInfoPath = Globals.Properties.GetProperty("RunningBootstrapperPath");

            setupInfoPath = setupInfoPath + Path.DirectorySeparatorChar + "SetupInfo.xml";
            FileInfo setupInfoFileInfo = new FileInfo(setupInfoPath);

            // A missing file is logged and leaves every default in place: filter on both
            // platforms, flag false, both least versions "0.0" and an empty list.
            if (!setupInfoFileInfo.Exists)
            {
                Logging.Log.Logger.Error("\"{0}\" not found!", setupInfoPath);
                return;
            }

            XmlDocument infoDocument = new XmlDocument();
            // A null resolver keeps Load from fetching external DTDs or entities that the file
            // references.
            infoDocument.XmlResolver = null;
            infoDocument.Load(setupInfoFileInfo.FullName);

            // GetElementsByTagName finds matching elements at any depth in the document.
            XmlNodeList xmlNodesSupportedMatlab = infoDocument.GetElementsByTagName("SupportedMatlab");
            if (xmlNodesSupportedMatlab.Count < 1)
            {
                Logging.Log.Logger.Info("No MATLAB information available in SetupInfo.xml");
                return;
            }

            foreach (XmlNode xmlNodeMatlabBitSize in xmlNodesSupportedMatlab)
            {
                try
                {
                    XmlAttribute xmlMatlabBitSizeAttribute = xmlNodeMatlabBitSize.Attributes["MatlabBitSize"];
                    if (xmlMatlabBitSizeAttribute != null)
                    {
                        // Resets to 32-bit first, so an empty or unrecognised MatlabBitSize value,
                        // such as "128", ends as 32-bit.
                        m_Ml64BitFlag = false;
                        m_platformFilterMatlab = MatlabPlatformFilter.MatlabX86;
                        Globals.Properties.AddProperty("MATLABBitSize", "32");
                        if (!string.IsNullOrEmpty(xmlMatlabBitSizeAttribute.InnerText))
                        {
                            string matlabBitSize = xmlMatlabBitSizeAttribute.InnerText.Trim();
                            if (matlabBitSize.Equals("64", StringComparison.OrdinalIgnoreCase))
                            {
                                m_Ml64BitFlag = true;
                                m_platformFilterMatlab = MatlabPlatformFilter.MatlabX64;
                                Globals.Properties.AddProperty("MATLABBitSize", "64");
                            }
                            else if (matlabBitSize.Equals("both", StringComparison.OrdinalIgnoreCase))
                            {
                                m_Ml64BitFlag = true;
                                m_platformFilterMatlab = MatlabPlatformFilter.MatlabX86 | MatlabPlatformFilter.MatlabX64;
                                Globals.Properties.AddProperty("MATLABBitSize", "both");
                            }
                        }
                    }


                    // Reads the MATLABBitSize property rather than the attribute. For an element
                    // without MatlabBitSize, the value left by an earlier element, or set
                    // elsewhere, decides which versions are read.
                    if (Globals.Properties.GetProperty("MATLABBitSize").Equals("32") || Globals.Properties.GetProperty("MATLABBitSize").Equals("both"))
                    {
                        XmlAttribute xmlLsmv32NodeAttribute = xmlNodeMatlabBitSize.Attributes["LeastSupportedMatlabVersion32"];
                        // A missing attribute gives null here, and InnerText then throws
                        // NullReferenceException, which the catch below logs. With "both", a
                        // missing 32-bit attribute also skips reading the 64-bit one.
                        if (!string.IsNullOrEmpty(xmlLsmv32NodeAttribute.InnerText))
                            lsmv32 = xmlLsmv32NodeAttribute.InnerText.Trim();
                    }

                    if (Globals.Properties.GetProperty("MATLABBitSize").Equals("64") || Globals.Properties.GetProperty("MATLABBitSize").Equals("both"))
                    {
                        XmlAttribute xmlLsmv64NodeAttribute = xmlNodeMatlabBitSize.Attributes["LeastSupportedMatlabVersion64"];
                        if (!string.IsNullOrEmpty(xmlLsmv64NodeAttribute.InnerText))
                            lsmv64 = xmlLsmv64NodeAttribute.InnerText.Trim();
                    }

                }
                catch (NullReferenceException)
                {
                    // After logging, the loop moves on to the next SupportedMatlab element. Fields
                    // already set keep their values.
                    Logging.Log.Logger.Error("SetupInfo.xml does not contain all LeastSupportedMatlabVersion attributes.");
                }
            }


            // Version elements are collected separately from the SupportedMatlab loop, from
            // anywhere in the document.
            XmlNodeList xmlNodesMATLABVersion = infoDocument.GetElementsByTagName("Version");
            foreach (XmlNode xmlNodesMATLABVersionNode in xmlNodesMATLABVersion)
            {
                XmlAttribute xmlMatlabVersionAttribute = xmlNodesMATLABVersionNode.Attributes["MatlabVersion"];
                if (xmlMatlabVersionAttribute != null && !string.IsNullOrEmpty(xmlMatlabVersionAttribute.Value))
                {
                    MATLABVersion mv = new MATLABVersion();
                    mv.Version = xmlNodesMATLABVersionNode.Attributes["MatlabVersion"].Value;
                    XmlAttribute xmlNative64BitAttribute = xmlNodesMATLABVersionNode.Attributes["Native64Bit"];
                    // Only the text "true", in any case, marks a version as 64-bit. "1", "yes" or
                    // a missing attribute give 32-bit.
                    if (xmlNative64BitAttribute != null && !string.IsNullOrEmpty(xmlNative64BitAttribute.Value) &&
                        xmlNative64BitAttribute.Value.Equals("true", StringComparison.OrdinalIgnoreCase))
                        mv.Is64Bit = true;
                    else
                        mv.Is64Bit = false;
                    // There is no duplicate check, so a version listed twice appears twice.
                    supportedMatlabVersionList.Add(mv);
                }
            }
        }

        /// <summary>
        /// adds all local MATLAB installations matching the platform filter
        /// to the internally used integration info
        /// </summary>
        public void InitMatlabInstallList()
        {
            // Each call registers every installation matching the shared platform filter with this
            // instance's integration info.
            IList<string> localMatlabInstallations = matlabQuery.GetLocalMatlabInstallations(Globals.MATLABStore.PlatformFilterMatlab);
            foreach (string matlabRoot in localMatlabInstallations)
            {
                matlabIntegrationInfo.AddMatlabInstallation(matlabRoot);
            }
        }
    }

    /// <summary>
    /// Two versions are equal only if their Version text matches exactly, case-sensitively, and
    /// their bitness matches. So "9.5" 32-bit and "9.5" 64-bit are different entries.
    /// </summary>
    public class MATLABVersion : IEquatable<MATLABVersion>
    {
        public MATLABVersion()
        {
            this.Version = "";
            this.Is64Bit = false;
        }
        public MATLABVersion(string Version, bool Is64Bit)
        {
            this.Version = Version;
            this.Is64Bit = Is64Bit;
        }
        public string Version { get; set; }
        public bool Is64Bit { get; set; }

        public override string ToString()
        {
            // For example, Version "9.5" with Is64Bit true gives "9.5 (64-bit)".
            string text = this.Version;
            if (this.Is64Bit)
                text += " (64-bit)";
            else
                text += " (32-bit)";
            return text;
        }

        /// <summary>
        /// Null and objects that are not MATLABVersion compare unequal. Anything else goes to the
        /// typed Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            MATLABVersion other = obj as MATLABVersion;
            if (other == null)
                return false;
            return this.Equals(other);
        }

        public bool Equals(MATLABVersion mv)
        {
            if (mv == null)
                return false;
            // Throws if this instance's Version is null. The default constructor sets "", so only
            // an explicit null causes this.
            if (this.Version.Equals(mv.Version) && this.Is64Bit == mv.Is64Bit)
                return true;
            return false;
        }
    }
}
