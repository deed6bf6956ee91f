/*
 * Holds one MATLAB installation row for the integration grid: its release, version, root, bitness,
 * a local flag and whether it is selected. Changing the selection also records the change on the
 * shared integration info object for the current installation set, keyed by the root folder.
 */
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.UserInterface.MatlabIntegration
{
    public class MatlabIntegrationData
    {
        private bool select;
        private string matlabRelease;
        private bool matlab64Bit;
        private string matlabVersion;
        private string matlabRoot;
        private bool isLocal;
        /// <summary>
        /// This info object and the installation set name are used only by the Select setter, to
        /// record the selection outside this row.
        /// </summary>
        private MATLABIntegrationHelper.MatlabIntegrationInfoShim matlabIntegrationInfo;
        private string currentInstallationSet;

        internal MatlabIntegrationData(bool select, string matlabRelease, bool matlab64Bit, string matlabVersion,
            string matlabRoot, bool isLocal, MATLABIntegrationHelper.MatlabIntegrationInfoShim matlabIntegrationInfo, string currentInstallationSet)
        {
            this.select = select;
            this.matlabRelease = matlabRelease;
            this.matlab64Bit = matlab64Bit;
            this.matlabVersion = matlabVersion;
            this.matlabRoot = matlabRoot;
            this.isLocal = isLocal;
            this.matlabIntegrationInfo = matlabIntegrationInfo;
            this.currentInstallationSet = currentInstallationSet;
        }

        public bool Select 
        { 
            get { return select; } 
            set 
            { 
                // The field is set before the info object is updated, so the row shows the new
                // value even if the update call fails. True calls SetIntegrated and false calls
                // ClearIntegrated, each passing currentInstallationSet and matlabRoot, so both
                // values must be set first.
                select = value;
                if (value)
                {
                    matlabIntegrationInfo.SetIntegrated(currentInstallationSet, matlabRoot);
                }
                else
                {
                    matlabIntegrationInfo.ClearIntegrated(currentInstallationSet, matlabRoot);
                }
            } 
        }
        public string MlRelease { get { return matlabRelease; } set { matlabRelease = value; } }
        public bool Matlab64Bit { get { return matlab64Bit; } set { matlab64Bit = value; } }
        public string MlVersion { get { return matlabVersion; } set { matlabVersion = value; } }
        public string MatlabRoot { get { return matlabRoot; } set { matlabRoot = value; } }
        public bool IsLocal { get { return isLocal; } set { isLocal = value; } }

        /// <summary>
        /// Shows the release name, which is what a control that displays the item by text will
        /// show.
        /// </summary>
        public override string ToString()
        {
            return MlRelease;
        }
    }
}
