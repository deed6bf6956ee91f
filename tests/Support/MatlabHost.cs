using System.IO;
using Microsoft.Win32;

namespace torneTec.SetupGen.Bootstrapper.Tests.Support
{
    /// <summary>
    /// Stand-in for a MATLAB installation: a MATLAB root of the real layout (VersionInfo.xml,
    /// toolbox/matlab/general/contents.m, bin/win64 or bin/win32) registered under
    /// HKLM\SOFTWARE\MathWorks\MATLAB\&lt;version&gt; (MATLABROOT). Callers point Mono's registry
    /// at a folder of their own (MONO_REGISTRY_PATH) before the registry is first used.
    /// </summary>
    public static class MatlabHost
    {
        /// <summary>
        /// Makes a MATLAB root in the folder and registers it.
        /// </summary>
        /// <param name="folder">Folder of the MATLAB root, e.g. &lt;temp&gt;/MATLAB/R2018a.</param>
        /// <param name="version">Version as in VersionInfo.xml, e.g. "9.4.0.813654".</param>
        /// <param name="release">Release, e.g. "R2018a".</param>
        /// <param name="native64Bit">True for a 64-bit MATLAB.</param>
        /// <returns>The MATLAB root.</returns>
        public static string Create(string folder, string version, string release, bool native64Bit)
        {
            Directory.CreateDirectory(Path.Combine(folder, "bin", native64Bit ? "win64" : "win32"));
            File.WriteAllText(Path.Combine(folder, "VersionInfo.xml"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<MathWorks_version_info>\n  <version>" + version
                + "</version>\n  <release>" + release + "</release>\n  <description/>\n</MathWorks_version_info>\n");
            string[] parts = version.Split('.');
            string general = Path.Combine(folder, "toolbox", "matlab", "general");
            Directory.CreateDirectory(general);
            File.WriteAllText(Path.Combine(general, "contents.m"), "% General purpose commands.\n% MATLAB Version "
                + parts[0] + "." + parts[1] + " (" + release + ")\n");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\MathWorks\MATLAB\" + parts[0] + "." + parts[1]))
            {
                key.SetValue("MATLABROOT", folder);
            }
            return folder;
        }

        /// <summary>
        /// Removes the registration of a MATLAB made by Create.
        /// </summary>
        /// <param name="version">Version as given to Create.</param>
        public static void Unregister(string version)
        {
            string[] parts = version.Split('.');
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\MathWorks\MATLAB\" + parts[0] + "." + parts[1], false);
        }
    }
}
