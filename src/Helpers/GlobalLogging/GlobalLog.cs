using System;
using System.Globalization;
using System.IO;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Helpers.GlobalLogging
{
    /// <summary>
    /// The log of all setup runs on this computer: one line per run in
    /// %ProgramData%\torneTec\torneTecInstaller\GlobalSetupLog.txt.
    /// </summary>
    public class GlobalLog
    {
        private const string LogFileName = "GlobalSetupLog.txt";

        /// <summary>
        /// Appends the entry of a setup run: time, user, product, version, kind of run and the
        /// folder of its detailed logs, separated by tabs.
        /// </summary>
        /// <param name="product">The product name.</param>
        /// <param name="version">The version (or kind) of the setup.</param>
        /// <param name="mode">Install, Modify, Repair or Uninstall.</param>
        /// <param name="logDir">The folder of the run's logs.</param>
        public void CreateGlobalLogEntry(string product, string version, string mode, string logDir)
        {
            string entry = String.Join("\t", new string[]
            {
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                Environment.UserName,
                product,
                version,
                mode,
                logDir
            });
            string folder = Environment.GetEnvironmentVariable("ProgramData");
            try
            {
                folder = Path.Combine(folder, "torneTec", "torneTecInstaller");
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, LogFileName), entry + Environment.NewLine);
                Log.Logger.Trace("Global log entry written: {0}", entry);
            }
            catch (Exception ex)
            {
                Log.Logger.Warn("Can't write the global log entry to \"{0}\": {1}", folder, ex.Message);
            }
        }
    }
}
