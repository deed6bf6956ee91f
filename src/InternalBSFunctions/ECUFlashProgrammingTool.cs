using Microsoft.Win32;

using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Configures the ECU Flash Programming Tool.
    /// </summary>
    public static class ECUFlashProgrammingTool
    {
        /// <summary>
        /// The file type of the tool's project files under HKCR.
        /// </summary>
        private const string ProgId = "torneTec.ECUFlashProgrammingTool.Project";

        /// <summary>
        /// The extension of the tool's project files.
        /// </summary>
        private const string Extension = ".efp";

        /// <summary>
        /// Associates the tool's project files (.efp) with ECUFlashProgrammingTool.exe in the
        /// target folder: HKCR\.efp names the file type, whose DefaultIcon and shell\open\command
        /// point at the program.
        /// </summary>
        /// <param name="targetdir">The folder holding ECUFlashProgrammingTool.exe.</param>
        public static void CreateFileAssociations(string targetdir)
        {
            string program = ProductConfiguration.Folder(targetdir) + "ECUFlashProgrammingTool.exe";

            ProductConfiguration.WriteRegistryValues(Registry.ClassesRoot, Extension, "", ProgId);
            ProductConfiguration.WriteRegistryValues(Registry.ClassesRoot, ProgId, "", "ECU Flash Programming Tool Project");
            ProductConfiguration.WriteRegistryValues(Registry.ClassesRoot, ProgId + "\\DefaultIcon", "", "\"" + program + "\",0");
            ProductConfiguration.WriteRegistryValues(Registry.ClassesRoot, ProgId + "\\shell\\open\\command", "", "\"" + program + "\" \"%1\"");
            Log.Logger.Info("Associated \"{0}\" files with \"{1}\".", Extension, program);
        }
    }
}
