using System.Collections.Generic;
using torneTec.SetupGen.Helpers.MsInstallerInterface;

namespace torneTec.SetupGen.Helpers.MsiFileAccess
{
    /// <summary>
    /// The properties of the Property table of an MSI file.
    /// </summary>
    public class MsiPropertyStore
    {
        private static readonly MsInstallerDbTableDefinition PropertyTableFormat = new MsInstallerDbTableDefinition("Property", "Property", "Value");

        /// <summary>
        /// The prefix of the product properties that the setup itself sets for the packages
        /// (DSTARGETDIR and the like).
        /// </summary>
        private const string SpecialPropertyPrefix = "DS";

        private readonly Dictionary<string, string> m_Properties = new Dictionary<string, string>();

        private readonly Dictionary<string, string> m_SpecialProperties = new Dictionary<string, string>();

        /// <summary>
        /// Reads the Property table.
        /// </summary>
        public MsiPropertyStore(MsInstallerConnector cnMsiDB)
        {
            cnMsiDB.ReadTable(PropertyTableFormat, "SELECT `Property`, `Value` FROM `Property`", null,
                delegate(WindowsInstaller.Record rowRecord)
                {
                    string name = rowRecord.get_StringData(1);
                    string value = rowRecord.get_StringData(2);
                    m_Properties[name] = value;
                    // public (upper case) properties of the product prefix are set by the setup
                    if (name.StartsWith(SpecialPropertyPrefix) && name == name.ToUpperInvariant())
                    {
                        m_SpecialProperties[name] = value;
                    }
                    return true;
                });
        }

        /// <summary>
        /// All properties (name, value).
        /// </summary>
        public Dictionary<string, string> Properties
        {
            get { return m_Properties; }
        }

        /// <summary>
        /// The product properties that go into the setup's global property store: the public
        /// properties whose names begin with "DS" (e.g. DSTARGETDIR).
        /// </summary>
        public Dictionary<string, string> SpecialProperties
        {
            get { return m_SpecialProperties; }
        }
    }
}
