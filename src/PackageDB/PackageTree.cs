using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace torneTec.SetupGen.PackageDB
{
    /// <summary>
    /// The packages of a product, their relations to child packages and the root (top-level)
    /// packages. An installation set carries it in its first package as the PackageDB data.
    /// </summary>
    /// <remarks>
    /// The serialized form is UTF-8 XML:
    /// <code>
    /// &lt;PackageTree Name="tree name"&gt;
    ///   &lt;Package GUID="{guid}" Name="name" UIName="shown name" UIDescription="shown description" Visible="true"&gt;
    ///     &lt;LicenseInformation&gt;name,version&lt;/LicenseInformation&gt;
    ///     &lt;Child GUID="{guid of a child package}" IsRequired="true" IsOptional="false" /&gt;
    ///   &lt;/Package&gt;
    ///   &lt;TopLevelPackage GUID="{guid of a root package}" /&gt;
    /// &lt;/PackageTree&gt;
    /// </code>
    /// Every package is one <c>Package</c> element directly under the root, in tree order; a package
    /// with several parents is written once and named by the <c>Child</c> element of each parent.
    /// <c>GUID</c> is required; <c>Name</c>, <c>UIName</c> and <c>UIDescription</c> default to the
    /// empty string. <c>Visible</c> (true or false) is left out when the package data does not
    /// force the package shown or hidden. A package has zero or more <c>LicenseInformation</c>
    /// elements and zero or more <c>Child</c> elements, whose <c>IsRequired</c> and
    /// <c>IsOptional</c> default to false. <c>TopLevelPackage</c> elements name the root packages in
    /// their order. GUIDs are read in any form <see cref="Guid"/> accepts and written as
    /// "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx".
    /// </remarks>
    public class PackageTree
    {
        #region Private data
        private const string TreeElement = "PackageTree";
        private const string PackageElement = "Package";
        private const string LicenseInformationElement = "LicenseInformation";
        private const string ChildElement = "Child";
        private const string TopLevelPackageElement = "TopLevelPackage";

        private readonly string m_Name;
        private readonly List<Package> m_Packages = new List<Package>();
        private readonly List<Package> m_TopLevelPackages = new List<Package>();
        private readonly Dictionary<Guid, Package> m_PackagesByGuid = new Dictionary<Guid, Package>();
        #endregion

        #region Public data
        /// <summary>
        /// The name of the tree.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// All packages of the tree, root or child.
        /// </summary>
        public ICollection<Package> Packages
        {
            get { return m_Packages; }
        }

        /// <summary>
        /// The root packages, in tree order.
        /// </summary>
        public IEnumerable<Package> TopLevelPackages
        {
            get { return m_TopLevelPackages; }
        }
        #endregion

        private PackageTree(string name)
        {
            m_Name = name;
        }

        #region Public methods
        /// <summary>
        /// The package with the GUID, or null.
        /// </summary>
        public Package GetPackageByGuid(Guid guid)
        {
            Package package;
            m_PackagesByGuid.TryGetValue(guid, out package);
            return package;
        }

        /// <summary>
        /// The first package with exactly this name, or null.
        /// </summary>
        public Package GetPackageByName(string name)
        {
            foreach (Package package in m_Packages)
            {
                if (string.Equals(package.Name, name, StringComparison.Ordinal))
                {
                    return package;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the tree as XML in the form described with the class.
        /// </summary>
        public static byte[] SerializePackageTree(PackageTree packageTree)
        {
            if (null == packageTree)
            {
                throw new ArgumentNullException("packageTree", "packageTree must not be null.");
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            settings.Indent = true;

            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                {
                    writer.WriteStartElement(TreeElement);
                    writer.WriteAttributeString("Name", packageTree.Name);

                    foreach (Package package in packageTree.m_Packages)
                    {
                        writer.WriteStartElement(PackageElement);
                        writer.WriteAttributeString("GUID", package.GUID.ToString());
                        writer.WriteAttributeString("Name", package.Name);
                        writer.WriteAttributeString("UIName", package.UIName);
                        writer.WriteAttributeString("UIDescription", package.UIDescription);
                        if (package.Visible.HasValue)
                        {
                            writer.WriteAttributeString("Visible", XmlConvert.ToString(package.Visible.Value));
                        }

                        foreach (string licenseInformation in package.LicenseInformation)
                        {
                            writer.WriteElementString(LicenseInformationElement, licenseInformation);
                        }

                        foreach (PackageRelation relation in package.RelatedChilds)
                        {
                            writer.WriteStartElement(ChildElement);
                            writer.WriteAttributeString("GUID", relation.DestinationPackage.GUID.ToString());
                            writer.WriteAttributeString("IsRequired", XmlConvert.ToString(relation.IsRequired));
                            writer.WriteAttributeString("IsOptional", XmlConvert.ToString(relation.IsOptional));
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                    }

                    foreach (Package package in packageTree.m_TopLevelPackages)
                    {
                        writer.WriteStartElement(TopLevelPackageElement);
                        writer.WriteAttributeString("GUID", package.GUID.ToString());
                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads a tree from XML in the form described with the class.
        /// </summary>
        /// <exception cref="XmlException">the data is no XML, or a GUID names no package.</exception>
        public static PackageTree DeSerializePackageTree(byte[] serializedPackageTree)
        {
            if (null == serializedPackageTree)
            {
                throw new ArgumentNullException("serializedPackageTree", "serializedPackageTree must not be null.");
            }

            XmlDocument document = new XmlDocument();
            using (MemoryStream stream = new MemoryStream(serializedPackageTree))
            {
                document.Load(stream);
            }

            XmlElement root = document.DocumentElement;
            PackageTree packageTree = new PackageTree(root.GetAttribute("Name"));

            foreach (XmlElement packageElement in root.SelectNodes(PackageElement))
            {
                bool? visible = null;
                if (packageElement.HasAttribute("Visible"))
                {
                    visible = XmlConvert.ToBoolean(packageElement.GetAttribute("Visible"));
                }

                Package package = new Package(
                    ReadGuid(packageElement),
                    packageElement.GetAttribute("Name"),
                    packageElement.GetAttribute("UIName"),
                    packageElement.GetAttribute("UIDescription"),
                    visible);

                foreach (XmlElement licenseElement in packageElement.SelectNodes(LicenseInformationElement))
                {
                    package.LicenseInformation.Add(licenseElement.InnerText);
                }

                packageTree.m_PackagesByGuid.Add(package.GUID, package);
                packageTree.m_Packages.Add(package);
            }

            // children may come after their parents, so relations are resolved once all packages are known
            foreach (XmlElement packageElement in root.SelectNodes(PackageElement))
            {
                Package package = packageTree.m_PackagesByGuid[ReadGuid(packageElement)];
                foreach (XmlElement childElement in packageElement.SelectNodes(ChildElement))
                {
                    package.AddChild(new PackageRelation(
                        packageTree.ResolvePackage(childElement),
                        ReadBool(childElement, "IsRequired"),
                        ReadBool(childElement, "IsOptional")));
                }
            }

            foreach (XmlElement topLevelElement in root.SelectNodes(TopLevelPackageElement))
            {
                packageTree.m_TopLevelPackages.Add(packageTree.ResolvePackage(topLevelElement));
            }

            return packageTree;
        }
        #endregion

        #region Private helper methods
        private Package ResolvePackage(XmlElement element)
        {
            Guid guid = ReadGuid(element);
            Package package = GetPackageByGuid(guid);
            if (null == package)
            {
                throw new XmlException(string.Format("<{0} GUID=\"{1}\"> names no package of the tree.", element.Name, guid));
            }
            return package;
        }

        private static Guid ReadGuid(XmlElement element)
        {
            return new Guid(element.GetAttribute("GUID"));
        }

        private static bool ReadBool(XmlElement element, string name)
        {
            return element.HasAttribute(name) && XmlConvert.ToBoolean(element.GetAttribute(name));
        }
        #endregion
    }
}
