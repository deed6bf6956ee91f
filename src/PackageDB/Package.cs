using System;
using System.Collections.Generic;

namespace torneTec.SetupGen.PackageDB
{
    /// <summary>
    /// A package of the package tree: one selectable part of the product with its texts, the licences
    /// it needs and its child packages.
    /// </summary>
    public class Package
    {
        #region Private data
        private readonly Guid m_GUID;
        private readonly string m_Name;
        private readonly string m_UIName;
        private readonly string m_UIDescription;
        private readonly bool? m_Visible;
        private readonly List<string> m_LicenseInformation = new List<string>();
        private readonly List<PackageRelation> m_RelatedChilds = new List<PackageRelation>();
        #endregion

        #region Public data
        /// <summary>
        /// The GUID of the package; the Windows Installer feature of the package carries it.
        /// </summary>
        public Guid GUID
        {
            get { return m_GUID; }
        }

        /// <summary>
        /// The name by which setup authors and the command line address the package.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// The name shown in the feature tree.
        /// </summary>
        public string UIName
        {
            get { return m_UIName; }
        }

        /// <summary>
        /// The description shown in the feature tree.
        /// </summary>
        public string UIDescription
        {
            get { return m_UIDescription; }
        }

        /// <summary>
        /// True or false when the package data forces the package to be shown or hidden, null when
        /// it does not say.
        /// </summary>
        public bool? Visible
        {
            get { return m_Visible; }
        }

        /// <summary>
        /// The licences the package needs, as "name,version"; empty when it needs none.
        /// </summary>
        public ICollection<string> LicenseInformation
        {
            get { return m_LicenseInformation; }
        }

        /// <summary>
        /// The relations to the child packages.
        /// </summary>
        public IEnumerable<PackageRelation> RelatedChilds
        {
            get { return m_RelatedChilds; }
        }
        #endregion

        internal Package(Guid guid, string name, string uiName, string uiDescription, bool? visible)
        {
            m_GUID = guid;
            m_Name = name;
            m_UIName = uiName;
            m_UIDescription = uiDescription;
            m_Visible = visible;
        }

        internal void AddChild(PackageRelation relation)
        {
            m_RelatedChilds.Add(relation);
        }

        /// <summary>
        /// The package name; the log and the debugger show packages by it.
        /// </summary>
        public override string ToString()
        {
            return m_Name;
        }
    }
}
