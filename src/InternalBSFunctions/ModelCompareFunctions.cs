using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Configures ModelCompare: its registration and installation set entry, and the check for
    /// other ModelCompare installations.
    /// </summary>
    public static class ModelCompareFunctions
    {
        /// <summary>
        /// Fails if another ModelCompare product is registered for Add/Remove Programs.
        /// </summary>
        /// <exception cref="ModelCompareFunctionsException">Another installation was found.</exception>
        public static void CheckOldMOC()
        {
            List<string> found;
            try
            {
                found = ProductConfiguration.FindOtherInstalledProducts("ModelCompare");
            }
            catch (Exception ex)
            {
                throw new ModelCompareFunctionsException("Checking for other ModelCompare installations failed: " + ex.Message, ex);
            }

            if (found.Count > 0)
            {
                throw new ModelCompareFunctionsException("Found the installation \"" + string.Join("\", \"", found.ToArray())
                    + "\". Uninstall it before installing this ModelCompare.");
            }
            Log.Logger.Info("No other ModelCompare installation found.");
        }

        /// <summary>
        /// Registers the version (HKLM\SOFTWARE\torneTec\ModelCompare\&lt;version&gt;, InstallDir,
        /// BitSize) or removes the registration.
        /// </summary>
        public static void ConfigureModelCompare(bool install, string version, string bitSize)
        {
            try
            {
                ProductConfiguration.RegisterProduct(install, "ModelCompare\\" + version, "BitSize", bitSize);
            }
            catch (Exception ex)
            {
                throw new ModelCompareFunctionsException("Configuring ModelCompare " + version + " failed: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Registers the installation set of ModelCompare as instance "ModelCompare &lt;version&gt;".
        /// </summary>
        public static void CreateMOCInstallationSetInfo(string setupBuildNumber, string version)
        {
            try
            {
                ProductConfiguration.WriteInstallationSetInfo("ModelCompare", setupBuildNumber, version);
            }
            catch (Exception ex)
            {
                throw new ModelCompareFunctionsException("Writing the ModelCompare installation set entry failed: " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Thrown when a ModelCompare configuration fails.
    /// </summary>
    [Serializable]
    public class ModelCompareFunctionsException : Exception
    {
        public ModelCompareFunctionsException(string message) : base(message) { }
        public ModelCompareFunctionsException(string message, Exception inner) : base(message, inner) { }
        protected ModelCompareFunctionsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
