/*
 * Holds one installable feature per package: the package it wraps, its install size, its license
 * and selection flags, and links to the features it requires or offers as optional children.
 * FeatureStore creates these objects, fills the child lists through the two add methods and later
 * sets the selection flags. The properties ending in 4Xml give a flattened, get-only view of the
 * same state under XML names. Three boolean states are kept apart: ToBeInstalled is the working
 * choice, OldInstallationState is the baseline of an existing installation, and NewSelectionState
 * is the target that is compared against that baseline.
 */
using System;
using System.Collections.Generic;
using torneTec.SetupGen.PackageDB;
using System.Diagnostics;
using System.Xml.Serialization;
using torneTec.SetupGen.Bootstrapper.DataStores.Interfaces;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// The debugger shows the wrapped package instead of the type name.
    /// </summary>
    [DebuggerDisplay("{Package}")]
    public class Feature : IFeature
    {
        #region Fields

        private Package m_Package = null;
        /// <summary>
        /// Links to child features. The add methods below do not check for duplicates, so
        /// FeatureStore checks Contains before each add.
        /// </summary>
        private IList<Feature> m_RequiredFeatures = new List<Feature>();
        private IList<Feature> m_OptionalFeatures = new List<Feature>();
        /// <summary>
        /// False until the creator sets it. FeatureStore sets it to true only when the package has
        /// no license information entries.
        /// </summary>
        private bool m_LicenseOk = false;
        private bool m_ToBeInstalled = false;
        private long m_Size = 0;

        /// <summary>
        /// Initial selection state, based on the default attribute, or the state when toggled.
        /// </summary>
        private bool m_InitialSelectedOrTwinSelectedState = false;

        /// <summary>
        /// Represents the feature selection state, if there is an existing installation. Is set by demand and can then be used
        /// to search features with a state change (aka action delta). This state is the baseline for installation, pre-selection
        /// and deselection, and the PackageListProvider.
        /// </summary>
        private bool m_OldInstallationState;

        /// <summary>
        /// The actually user selected feature selection state. Intermediate field for action delta.
        /// </summary>
        private bool m_NewSelectionState;

        #endregion

        #region Properties

        [XmlIgnore]
        public Package Package
        {
            get { return m_Package; }
            // The setter is private and rejects null, so only the constructor can assign a
            // package.
            private set
            {
                if (null == value)
                {
                    throw new ArgumentNullException("value", "value must not be null.");
                }
                m_Package = value;
            }
        }

        [XmlIgnore]
        public Guid PackageGuid
        {
            get
            {
                // Returns Guid.Empty only for an instance made by the parameterless constructor,
                // which never sets a package.
                return (null != Package ? Package.GUID : Guid.Empty);
            }
        }

        [XmlIgnore]
        public ICollection<Feature> RequiredFeatures
        {
            // Returns the live list, so adding to this collection changes the feature's links
            // directly.
            get { return m_RequiredFeatures; }
        }

        public void addRequiredFeature(Feature value)
        {
            m_RequiredFeatures.Add(value);
        }

        [XmlIgnore]
        public ICollection<Feature> OptionalFeatures
        {
            get { return m_OptionalFeatures; }
        }

        public void addOptionalFeature(Feature value)
        {
            m_OptionalFeatures.Add(value);
        }

        [XmlIgnore]
        public bool? ForceByPackageData
        {
            get
            {
                // Passes Package.Visible straight through. Null means the package data does not
                // force visibility either way.
                return Package.Visible != null ? Package.Visible : null;
            }
        }

        [XmlIgnore]
        public bool LicenseOk
        {
            get { return m_LicenseOk; }
            set { m_LicenseOk = value; }
        }

        [XmlIgnore]
        public bool ToBeInstalled
        {
            get { return m_ToBeInstalled; }
            set { m_ToBeInstalled = value; }
        }

        [XmlIgnore]
        public long Size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        [XmlIgnore]
        public bool InitialSelectedOrTwinSelectedState
        {
            get { return m_InitialSelectedOrTwinSelectedState; }
            // Only code in the same assembly can change the three selection states. FeatureStore
            // writes OldInstallationState and NewSelectionState.
            internal set { m_InitialSelectedOrTwinSelectedState = value; }
        }

        [XmlIgnore]
        public bool OldInstallationState
        {
            get { return m_OldInstallationState; }
            internal set { m_OldInstallationState = value; }
        }

        [XmlIgnore]
        public bool NewSelectionState
        {
            get { return m_NewSelectionState; }
            internal set { m_NewSelectionState = value; }
        }
        #endregion Properties

        /// <summary>
        /// The package must not be null. The size is stored unchecked, and FeatureStore passes the
        /// value from its size table, which is 0 when no sizes were supplied.
        /// </summary>
        public Feature(Package package, long size)
        {
            if (null == package)
            {
                throw new ArgumentNullException("package", "package must not be null.");
            }
            Package = package;
            Size = size;
        }

        /// <summary>
        /// Parameterless constructor. It leaves Package null and both child lists empty.
        /// </summary>
        private Feature()
        {
        }

        #region Serialization

        [XmlAttribute("Selected")]
        public bool Selected4Xml
        {
            get
            {
                // Reports ToBeInstalled under the XML attribute name Selected.
                return this.ToBeInstalled;
            }
        }

        [XmlAttribute("LicenseOk")]
        public bool LicenseOk4Xml
        {
            get
            {
                return this.LicenseOk;
            }
        }

        [XmlElement("ForceByPackageData")]
        public string ForceByPackageData4Xml
        {
            get
            {
                // Maps the tri-state to text: null gives "Unspecified", true gives "Force
                // Visible", false gives "Force Hide".
                if (!this.ForceByPackageData.HasValue)
                {
                    return "Unspecified";
                }
                else
                {
                    if (this.ForceByPackageData.Value && this.ForceByPackageData.HasValue)
                    {
                        return "Force Visible";
                    }
                    else
                    {
                        return "Force Hide";
                    }
                }
            }
        }

        [XmlElement("PackageGuid")]
        public string Guid4Xml
        {
            get
            {
                // Gives Guid.Empty as text when there is no package.
                return PackageGuid.ToString();
            }
        }

        [XmlElement("Size")]
        public string Size4Xml
        {
            get
            {
                return this.Size.ToString();
            }
        }
        #endregion
    }

}
