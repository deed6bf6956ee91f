using System;
using System.Text.RegularExpressions;

namespace torneTec.SetupGen.Helpers.MsiFileAccess
{
    /// <summary>
    /// A feature of an MSI file: its identifier and the size of its files.
    /// </summary>
    public class MsiFeature
    {
        /// <summary>
        /// A GUID inside a feature identifier: 32 hex digits, the groups optionally separated by
        /// '_' (identifiers can hold neither '{' nor '-'), e.g. F_1B4E28BA_2FA1_11D2_883F_0016D3CCA427.
        /// </summary>
        private static readonly Regex GuidInFeatureId = new Regex(
            "(?<![0-9A-Fa-f])([0-9A-Fa-f]{8})_?([0-9A-Fa-f]{4})_?([0-9A-Fa-f]{4})_?([0-9A-Fa-f]{4})_?([0-9A-Fa-f]{12})(?![0-9A-Fa-f])");

        internal MsiFeature(string featureId, long size)
        {
            FeatureID = featureId;
            Size = size;
        }

        /// <summary>
        /// The identifier (Feature column).
        /// </summary>
        public string FeatureID { get; private set; }

        /// <summary>
        /// The size of the feature's files in bytes.
        /// </summary>
        public long Size { get; private set; }

        /// <summary>
        /// Gets the GUID that the feature identifier carries.
        /// </summary>
        /// <returns>true if the identifier carries a GUID</returns>
        public static bool FeatureIdToGuid(string featureId, out Guid guid)
        {
            guid = Guid.Empty;
            Match match = GuidInFeatureId.Match(featureId ?? string.Empty);
            if (!match.Success)
            {
                return false;
            }
            guid = new Guid(match.Groups[1].Value + match.Groups[2].Value + match.Groups[3].Value + match.Groups[4].Value + match.Groups[5].Value);
            return true;
        }
    }
}
