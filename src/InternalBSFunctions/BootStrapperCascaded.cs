namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    using System;
    using System.Diagnostics;
    using System.IO;

    using torneTec.SetupGen.Bootstrapper.DataStores;
    using torneTec.SetupGen.Helpers.Logging;

    /// <summary>
    /// Runs the bootstrapper of another installation set as a cascaded child of this one.
    /// </summary>
    public class BootStrapperCascaded
    {
        /// <summary>
        /// The file name of the bootstrapper.
        /// </summary>
        internal const string BootstrapperFileName = "BootStrapper.exe";

        /// <summary>
        /// Runs "BootStrapper.exe &lt;cmd&gt; --cascaded --msisearchpath &lt;folder&gt;" for the arguments
        /// "folder=installation set folder[;cmd=options]" (a relative folder lies in MsiSearchPath; cmd
        /// defaults to "--install") and waits for it. The installation set's own BootStrapper.exe is
        /// used, else this one.
        /// </summary>
        /// <param name="args">The ';'-separated arguments.</param>
        /// <returns>The child's exit code, or -1 when it could not be started.</returns>
        public int ExecuteBootstrapperSetup(string args)
        {
            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));
            if (null == parsedCommandLine["folder"] || null == parsedCommandLine["folder"][0])
            {
                Log.Logger.Error("No parameter folder issued.");
                return -1;
            }

            string folder = parsedCommandLine["folder"][0].ToString();
            if (!Path.IsPathRooted(folder))
            {
                folder = Path.Combine(PropertyStore.GlobalProperties.GetProperty("MsiSearchPath") ?? string.Empty, folder);
            }

            string options = "--install";
            if (null != parsedCommandLine["cmd"] && null != parsedCommandLine["cmd"][0])
            {
                options = parsedCommandLine["cmd"][0].ToString();
            }

            string bootstrapper = Path.Combine(folder, BootstrapperFileName);
            if (!File.Exists(bootstrapper))
            {
                bootstrapper = typeof(BootStrapperCascaded).Assembly.Location;
            }

            try
            {
                return StartAndWait(
                    bootstrapper,
                    string.Format("{0} --cascaded --msisearchpath \"{1}\"", options, folder),
                    Path.GetDirectoryName(bootstrapper));
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Failed to start \"{0}\": {1}", bootstrapper, ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Starts a program without window, logs its output and waits for it to end.
        /// </summary>
        /// <param name="fileName">The program.</param>
        /// <param name="arguments">Its command line arguments.</param>
        /// <param name="workingDirectory">Its working folder, or null for the current one.</param>
        /// <returns>The program's exit code.</returns>
        internal static int StartAndWait(string fileName, string arguments, string workingDirectory)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            if (!string.IsNullOrEmpty(workingDirectory))
            {
                startInfo.WorkingDirectory = workingDirectory;
            }

            Log.Logger.Info("Starting \"{0}\" {1}", fileName, arguments);
            using (Process process = new Process())
            {
                process.StartInfo = startInfo;
                process.OutputDataReceived += (sender, e) => { if (e.Data != null) Log.Logger.Trace("{0}", e.Data); };
                process.ErrorDataReceived += (sender, e) => { if (e.Data != null) Log.Logger.Warn("{0}", e.Data); };
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();

                Log.Logger.Info("\"{0}\" ended with exit code {1}.", fileName, process.ExitCode);
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Returns the path of a Windows program in %windir%\System32.
        /// </summary>
        /// <param name="fileName">The program's file name, e.g. "netsh.exe".</param>
        /// <returns>The path.</returns>
        internal static string GetSystemProgram(string fileName)
        {
            return Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("windir") ?? string.Empty, "System32"), fileName);
        }
    }
}
