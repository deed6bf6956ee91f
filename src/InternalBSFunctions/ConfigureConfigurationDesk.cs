using System;
using System.Runtime.Serialization;

using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Configures ConfigurationDesk: registers the installed version with its installation
    /// folder, or removes the registration when the setup uninstalls.
    /// </summary>
    public class ConfigureConfigurationDesk
    {
        /// <summary>
        /// The ConfigurationDesk version (the first ';'-separated part of the arguments).
        /// </summary>
        private readonly string m_Version;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigureConfigurationDesk" /> class.
        /// </summary>
        /// <param name="args">The ConfigurationDesk version, e.g. "6.4".</param>
        public ConfigureConfigurationDesk(string args)
        {
            m_Version = args.Split(';')[0].Trim();
        }

        /// <summary>
        /// Writes HKLM\SOFTWARE\torneTec\ConfigurationDesk\&lt;version&gt; with InstallDir, or deletes
        /// it when the setup uninstalls (_BsUninstall is "1").
        /// </summary>
        /// <exception cref="ConfigureConfigurationDeskException">The registry could not be changed.</exception>
        public void DoConfiguration()
        {
            bool uninstall = ProductConfiguration.Property("_BsUninstall") == "1";
            try
            {
                ProductConfiguration.RegisterProduct(!uninstall, "ConfigurationDesk\\" + m_Version);
                Log.Logger.Info("ConfigurationDesk {0} {1}.", m_Version, uninstall ? "unregistered" : "registered");
            }
            catch (Exception ex)
            {
                throw new ConfigureConfigurationDeskException("Configuring ConfigurationDesk " + m_Version + " failed: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Thrown when the configuration of ConfigurationDesk fails.
    /// </summary>
    [Serializable]
    public class ConfigureConfigurationDeskException : Exception
    {
        public ConfigureConfigurationDeskException(string message, Exception inner) : base(message, inner) { }
        protected ConfigureConfigurationDeskException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
