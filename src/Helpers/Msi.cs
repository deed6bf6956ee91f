namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Windows Installer: its version, its error messages and product source lists.
    /// </summary>
    public static class Msi
    {
        /// <summary>
        /// The version of the installed Windows Installer.
        /// </summary>
        public static MsiVersion GetMsiVersion()
        {
            return new MsiVersion(new WindowsInstaller.Installer().Version);
        }

        /// <summary>
        /// The system's message for a Windows Installer return code.
        /// </summary>
        public static string MsiErrorMessage(uint errorCode)
        {
            return WindowsInstaller.InstallerService.FormatMessage(errorCode);
        }

        /// <summary>
        /// Sets a property (e.g. <c>LastUsedSource</c>) of the source list of a product.
        /// </summary>
        /// <param name="szProductCodeOrPatchCode">the product code</param>
        /// <param name="szUserSid">null for a product installed for the machine</param>
        /// <param name="dwContext">the install context (4: machine)</param>
        /// <param name="dwOptions">the source type (1: network, 2: URL, 4: media)</param>
        /// <param name="szProperty">the source list property</param>
        /// <param name="szValue">the value</param>
        /// <returns>the Windows Installer return code (0 on success)</returns>
        public static uint MsiSourceListSetInfo(string szProductCodeOrPatchCode, string szUserSid, int dwContext, uint dwOptions, string szProperty, string szValue)
        {
            return WindowsInstaller.InstallerService.MsiSourceListSetInfo(szProductCodeOrPatchCode, szUserSid, dwContext, dwOptions, szProperty, szValue);
        }
    }
}
