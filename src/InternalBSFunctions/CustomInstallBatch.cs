namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    using System;
    using System.IO;

    using torneTec.SetupGen.Helpers.Logging;

    /// <summary>
    /// The custom batch file an installation set may carry (CustomInstall.bat next to the packages).
    /// </summary>
    public class CustomInstallBatch
    {
        /// <summary>
        /// The file name of the custom batch file.
        /// </summary>
        internal const string BatchFileName = "CustomInstall.bat";

        private string m_searchPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomInstallBatch" /> class.
        /// </summary>
        /// <param name="searchPath">The folder of the installation set.</param>
        public CustomInstallBatch(string searchPath)
        {
            m_searchPath = searchPath;
        }

        /// <summary>
        /// Runs the custom batch file with cmd.exe in the installation set folder and waits for it;
        /// a set without the file has nothing to run.
        /// </summary>
        public void Execute()
        {
            string batchFile = Path.Combine(m_searchPath, BatchFileName);
            if (!File.Exists(batchFile))
            {
                Log.Logger.Info("No custom batch file \"{0}\", nothing to execute.", batchFile);
                return;
            }

            string commandProcessor = Environment.GetEnvironmentVariable("ComSpec");
            if (string.IsNullOrEmpty(commandProcessor))
            {
                commandProcessor = BootStrapperCascaded.GetSystemProgram("cmd.exe");
            }

            int exitCode;
            try
            {
                exitCode = BootStrapperCascaded.StartAndWait(commandProcessor, string.Format("/c \"\"{0}\"\"", batchFile), m_searchPath);
            }
            catch (Exception ex)
            {
                throw new CustomInstallBatchException(
                    string.Format("Failed to run the custom batch file \"{0}\": {1}", batchFile, ex.Message), ex);
            }

            if (exitCode != 0)
            {
                throw new CustomInstallBatchException(
                    string.Format("The custom batch file \"{0}\" failed with exit code {1}.", batchFile, exitCode));
            }
        }
    }
}
