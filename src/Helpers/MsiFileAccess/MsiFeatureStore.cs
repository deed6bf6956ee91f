using System;
using System.Collections.Generic;
using torneTec.SetupGen.Helpers.MsInstallerInterface;

namespace torneTec.SetupGen.Helpers.MsiFileAccess
{
    /// <summary>
    /// The features of an MSI file with their sizes (the sizes of the files of their components).
    /// </summary>
    public class MsiFeatureStore
    {
        private static readonly MsInstallerDbTableDefinition FeatureTableFormat = new MsInstallerDbTableDefinition("Feature", "Feature");

        private static readonly MsInstallerDbTableDefinition FeatureComponentsTableFormat = new MsInstallerDbTableDefinition("FeatureComponents", "Feature_", "Component_");

        private static readonly MsInstallerDbTableDefinition FileTableFormat = new MsInstallerDbTableDefinition("File", "Component_", "FileSize");

        private readonly List<MsiFeature> m_Features = new List<MsiFeature>();

        /// <summary>
        /// Reads the features and their sizes.
        /// </summary>
        public MsiFeatureStore(MsInstallerConnector cnMsiDB)
        {
            Dictionary<string, long> sizes = ReadFeatureSizes(cnMsiDB);
            cnMsiDB.ReadTable(FeatureTableFormat, "SELECT `Feature` FROM `Feature`", null,
                delegate(WindowsInstaller.Record rowRecord)
                {
                    string featureId = rowRecord.get_StringData(1);
                    long size;
                    sizes.TryGetValue(featureId, out size);
                    m_Features.Add(new MsiFeature(featureId, size));
                    return true;
                });
        }

        /// <summary>
        /// The features in table order.
        /// </summary>
        public IEnumerable<MsiFeature> Features
        {
            get { return m_Features; }
        }

        /// <summary>
        /// Reads the sizes of the features of an MSI file whose identifiers carry the given GUIDs.
        /// </summary>
        /// <param name="msiPath">the MSI file</param>
        /// <param name="guids">the feature GUIDs (any GUID format)</param>
        /// <returns>size by GUID string as given, for the GUIDs the file has a feature of</returns>
        public static Dictionary<string, long> GetFeatureSizesBySql(string msiPath, IList<string> guids)
        {
            Dictionary<string, long> result = new Dictionary<string, long>();
            MsInstallerConnector cnMsiDB = new MsInstallerConnector(msiPath);
            try
            {
                Dictionary<string, long> sizes = ReadFeatureSizes(cnMsiDB);
                cnMsiDB.ReadTable(FeatureTableFormat, "SELECT `Feature` FROM `Feature`", null,
                    delegate(WindowsInstaller.Record rowRecord)
                    {
                        string featureId = rowRecord.get_StringData(1);
                        Guid featureGuid;
                        if (MsiFeature.FeatureIdToGuid(featureId, out featureGuid))
                        {
                            foreach (string guidString in guids)
                            {
                                Guid guid;
                                if (Guid.TryParse(guidString, out guid) && guid == featureGuid && !result.ContainsKey(guidString))
                                {
                                    long size;
                                    sizes.TryGetValue(featureId, out size);
                                    result.Add(guidString, size);
                                }
                            }
                        }
                        return true;
                    });
            }
            finally
            {
                cnMsiDB.Close();
            }
            return result;
        }

        /// <summary>
        /// Sums the file sizes of each feature's components (FeatureComponents and File tables);
        /// a package without these tables has no files, so its features have size 0.
        /// </summary>
        private static Dictionary<string, long> ReadFeatureSizes(MsInstallerConnector cnMsiDB)
        {
            Dictionary<string, long> componentSizes = new Dictionary<string, long>();
            Dictionary<string, long> featureSizes = new Dictionary<string, long>();
            try
            {
                cnMsiDB.ReadTable(FileTableFormat, "SELECT `Component_`, `FileSize` FROM `File`", null,
                    delegate(WindowsInstaller.Record rowRecord)
                    {
                        string component = rowRecord.get_StringData(1);
                        long size;
                        componentSizes.TryGetValue(component, out size);
                        componentSizes[component] = size + rowRecord.get_IntegerData(2);
                        return true;
                    });
                cnMsiDB.ReadTable(FeatureComponentsTableFormat, "SELECT `Feature_`, `Component_` FROM `FeatureComponents`", null,
                    delegate(WindowsInstaller.Record rowRecord)
                    {
                        string feature = rowRecord.get_StringData(1);
                        long featureSize;
                        long componentSize;
                        featureSizes.TryGetValue(feature, out featureSize);
                        componentSizes.TryGetValue(rowRecord.get_StringData(2), out componentSize);
                        featureSizes[feature] = featureSize + componentSize;
                        return true;
                    });
            }
            catch (MsiTableNotFoundException)
            {
                featureSizes.Clear();
            }
            return featureSizes;
        }
    }
}
