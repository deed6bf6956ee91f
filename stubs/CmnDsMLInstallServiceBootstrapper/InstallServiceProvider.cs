// Replaces the install-service provider of the MATLAB install-service assembly: it hands out the services below.
namespace torneTec.Common.MLInstallService
{
    /// <summary>
    /// Entry point of the MATLAB install service: creates the service for one MATLAB root, the
    /// MATLAB query and the integration info.
    /// </summary>
    public class InstallServiceProvider
    {
        /// <summary>
        /// Creates the install service of the MATLAB installation at the given root. The root is
        /// not checked here; VerifyMatlabInstallation tells whether it holds a MATLAB.
        /// </summary>
        /// <param name="matlabRoot">MATLAB installation root.</param>
        /// <returns>The install service of that root.</returns>
        public IInstallService CreateInstallService(string matlabRoot)
        {
            return new InstallService(matlabRoot);
        }

        /// <summary>
        /// Creates a query over the MATLAB installations of this computer.
        /// </summary>
        /// <returns>A new MATLAB query.</returns>
        public IMatlabQuery CreateMatlabQuery()
        {
            return new MatlabQuery();
        }

        /// <summary>
        /// Creates an integration info; call Initialize on it to read the stored integrations.
        /// </summary>
        /// <returns>A new, empty integration info.</returns>
        public IMatlabIntegrationInfo CreateMatlabIntegrationInfo()
        {
            return new MatlabIntegrationInfo();
        }
    }
}
