namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// The custom tables the setup packages carry.
    /// </summary>
    public static class MsiContainerConstants
    {
        private static readonly MsInstallerDbTableDefinition m_BSActionsCustomTableFormat = new MsInstallerDbTableDefinition(
            "CT_BS_Action", "Name", "Query", "IsUI", "Executable", "TrueActionArguments", "FalseActionArguments",
            "UiErrorMessage", "IsVital", "PreMsiInstall", "Index", "IsInternal");

        private static readonly MsInstallerDbTableDefinition m_BSInfoCustomTableFormat = new MsInstallerDbTableDefinition(
            "CT_BS_Info", "Name", "Value");

        private static readonly MsInstallerDbTableDefinition m_CustomPropertyTableFormat = new MsInstallerDbTableDefinition(
            "CT_Custom_Properties", "Name", "Value");

        /// <summary>
        /// The column of the property name in CT_Custom_Properties.
        /// </summary>
        public const int PkgSetupGenMsidCustomPropertiesCol_Name = 1;

        /// <summary>
        /// The column of the property value in CT_Custom_Properties.
        /// </summary>
        public const int PkgSetupGenMsidCustomPropertiesCol_Value = 2;

        /// <summary>
        /// CT_BS_Action: the bootstrapper actions (Name, Query, IsUI, Executable, TrueActionArguments,
        /// FalseActionArguments, UiErrorMessage, IsVital, PreMsiInstall, Index, IsInternal).
        /// </summary>
        public static MsInstallerDbTableDefinition BSActionsCustomTableFormat
        {
            get { return m_BSActionsCustomTableFormat; }
        }

        /// <summary>
        /// CT_BS_Info: the setup information (Name, Value).
        /// </summary>
        public static MsInstallerDbTableDefinition BSInfoCustomTableFormat
        {
            get { return m_BSInfoCustomTableFormat; }
        }

        /// <summary>
        /// CT_Custom_Properties: the custom properties (Name, Value).
        /// </summary>
        public static MsInstallerDbTableDefinition CustomPropertyTableFormat
        {
            get { return m_CustomPropertyTableFormat; }
        }
    }
}
