using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Configures TargetLink and its Data Dictionary Manager: registrations, installation set
    /// entries and the check for other TargetLink installations.
    /// </summary>
    public static class TargetLinkFunctions
    {
        /// <summary>
        /// Fails if another TargetLink product is registered for Add/Remove Programs.
        /// </summary>
        /// <exception cref="TargetLinkFunctionsException">Another installation was found.</exception>
        public static void CheckOldTL()
        {
            List<string> found;
            try
            {
                found = ProductConfiguration.FindOtherInstalledProducts("TargetLink");
            }
            catch (Exception ex)
            {
                throw new TargetLinkFunctionsException("Checking for other TargetLink installations failed: " + ex.Message, ex);
            }

            if (found.Count > 0)
            {
                throw new TargetLinkFunctionsException("Found the installation \"" + string.Join("\", \"", found.ToArray())
                    + "\". Uninstall it before installing this TargetLink.");
            }
            Log.Logger.Info("No other TargetLink installation found.");
        }

        /// <summary>
        /// Registers the Data Dictionary Manager (HKLM\SOFTWARE\torneTec\Data Dictionary Manager,
        /// InstallDir) or removes the registration.
        /// </summary>
        public static void ConfigureDataDictionaryManager(bool install)
        {
            ProductConfiguration.RegisterProduct(install, "Data Dictionary Manager");
        }

        /// <summary>
        /// Registers the TargetLink installation (HKLM\SOFTWARE\torneTec\TargetLink\&lt;blockset&gt;&lt;version&gt;&lt;instance&gt;,
        /// e.g. "Blockset 4.3 (2)", with InstallDir, Version and BitSize) or removes the registration.
        /// </summary>
        /// <param name="install">True to register, false to remove.</param>
        /// <param name="version">The TargetLink version.</param>
        /// <param name="bitSize">"32" or "64".</param>
        /// <param name="blockset">"Blockset " for the blockset, else empty.</param>
        /// <param name="displayInstance">The instance as shown, e.g. " (2)", or empty.</param>
        public static void ConfigureTargetLink(bool install, string version, string bitSize, string blockset, string displayInstance)
        {
            try
            {
                ProductConfiguration.RegisterProduct(install, "TargetLink\\" + blockset + version + displayInstance,
                                                     "Version", version,
                                                     "BitSize", bitSize);
            }
            catch (Exception ex)
            {
                throw new TargetLinkFunctionsException("Configuring TargetLink " + blockset + version + " failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Registers the installation set of TargetLink (full featured) as instance "TargetLink &lt;version&gt;".
        /// </summary>
        public static void CreateTLFFInstallationSetInfo(string setupBuildNumber, string version)
        {
            WriteInstallationSetInfo("TargetLink", setupBuildNumber, version);
        }

        /// <summary>
        /// Registers the installation set of the TargetLink Blockset as instance "TargetLinkBS &lt;version&gt;".
        /// </summary>
        public static void CreateTLBSInstallationSetInfo(string setupBuildNumber, string version)
        {
            WriteInstallationSetInfo("TargetLinkBS", setupBuildNumber, version);
        }

        /// <summary>
        /// Registers the installation set; a failure becomes a TargetLinkFunctionsException.
        /// </summary>
        private static void WriteInstallationSetInfo(string product, string setupBuildNumber, string version)
        {
            try
            {
                ProductConfiguration.WriteInstallationSetInfo(product, setupBuildNumber, version);
            }
            catch (Exception ex)
            {
                throw new TargetLinkFunctionsException("Writing the " + product + " installation set entry failed: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Thrown when a TargetLink configuration fails.
    /// </summary>
    [Serializable]
    public class TargetLinkFunctionsException : Exception
    {
        public TargetLinkFunctionsException(string message) : base(message) { }
        public TargetLinkFunctionsException(string message, Exception inner) : base(message, inner) { }
        protected TargetLinkFunctionsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
